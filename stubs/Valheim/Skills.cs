// Stand-in for the game's Skills (not the real game): the skill types and a character's skill levels (0..100). Runs set
// levels with SetSkillLevel.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Skills : MonoBehaviour
{
    public enum SkillType
    {
        None = 0, Swords = 1, Knives = 2, Clubs = 3, Polearms = 4, Spears = 5, Blocking = 6, Axes = 7, Bows = 8,
        ElementalMagic = 9, BloodMagic = 10, Unarmed = 11, Pickaxes = 12, WoodCutting = 13, Crossbows = 14,
        Jump = 100, Sneak = 101, Run = 102, Swim = 103, Fishing = 104, Cooking = 105, Farming = 106, Crafting = 107,
        Ride = 110, All = 999
    }

    [Serializable]
    public partial class Skill
    {
        public SkillType m_type;
        public float m_level;
        public Skill(SkillType type) { m_type = type; }
    }

    public const float MaxSkillLevel = 100f;
    public Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public void Awake()
    {
        m_skillData = new Dictionary<SkillType, Skill>();
    }

    private Skill GetSkill(SkillType type)
    {
        if (!m_skillData.TryGetValue(type, out Skill skill)) m_skillData[type] = skill = new Skill(type);
        return skill;
    }

    public float GetSkillLevel(SkillType skillType) => m_skillData.TryGetValue(skillType, out Skill skill) ? skill.m_level : 0f;

    public void SetSkillLevel(SkillType skillType, float level)
    {
        if (skillType == SkillType.None) return;
        Skill skill = GetSkill(skillType);
        skill.m_level = Mathf.Clamp(level, 0f, MaxSkillLevel);
    }

    /// <summary>
    /// This stub writes no version number and no progress toward the next level; the game's save
    /// writes both.
    /// </summary>
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_skillData.Count);
        foreach (Skill skill in m_skillData.Values)
        {
            pkg.Write((int)skill.m_type);
            pkg.Write(skill.m_level);
        }
    }

    public void Load(ZPackage pkg)
    {
        m_skillData.Clear();
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            Skill skill = GetSkill((SkillType)pkg.ReadInt());
            skill.m_level = pkg.ReadSingle();
        }
    }
}
