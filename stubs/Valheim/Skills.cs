// Stand-in for the game's Skills (not the real game): the skill types and a character's skill levels (0..100). Runs set
// levels with SetSkillLevel; RaiseSkill gains a level each time the accumulated gain reaches the next level's number.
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
        public float m_accumulator;
        public Skill(SkillType type) { m_type = type; }
        public float GetNextLevelRequirement() => Mathf.Floor(m_level) + 1f;
    }

    public const float MaxSkillLevel = 100f;
    public Player m_player;
    public Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public void Awake()
    {
        m_player = GetComponent<Player>();
        m_skillData = new Dictionary<SkillType, Skill>();
    }

    private Skill GetSkill(SkillType type)
    {
        if (!m_skillData.TryGetValue(type, out Skill skill)) m_skillData[type] = skill = new Skill(type);
        return skill;
    }

    public float GetSkillLevel(SkillType skillType) => m_skillData.TryGetValue(skillType, out Skill skill) ? skill.m_level : 0f;
    public float GetSkillFactor(SkillType skillType) => Mathf.Clamp01(GetSkillLevel(skillType) / MaxSkillLevel);

    public void SetSkillLevel(SkillType skillType, float level)
    {
        if (skillType == SkillType.None) return;
        if (skillType == SkillType.All)
        {
            foreach (SkillType type in (SkillType[])Enum.GetValues(typeof(SkillType)))
                if (type != SkillType.None && type != SkillType.All) SetSkillLevel(type, level);
            return;
        }
        Skill skill = GetSkill(skillType);
        skill.m_level = Mathf.Clamp(level, 0f, MaxSkillLevel);
        skill.m_accumulator = 0f;
    }

    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        if (skillType == SkillType.None || factor <= 0f) return;
        Skill skill = GetSkill(skillType);
        if (skill.m_level >= MaxSkillLevel) return;
        skill.m_accumulator += factor;
        while (skill.m_level < MaxSkillLevel && skill.m_accumulator >= skill.GetNextLevelRequirement())
        {
            skill.m_accumulator -= skill.GetNextLevelRequirement();
            skill.m_level = Mathf.Min(MaxSkillLevel, Mathf.Floor(skill.m_level) + 1f);
        }
    }

    public void Save(ZPackage pkg)
    {
        pkg.Write(m_skillData.Count);
        foreach (Skill skill in m_skillData.Values)
        {
            pkg.Write((int)skill.m_type);
            pkg.Write(skill.m_level);
            pkg.Write(skill.m_accumulator);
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
            skill.m_accumulator = pkg.ReadSingle();
        }
    }
}
