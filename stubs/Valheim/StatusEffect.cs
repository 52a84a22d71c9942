// Stand-in for the game's status effects (not the real game): StatusEffect (a timed effect known by the hash of its
// asset name), SE_Stats (one carrying stat modifiers) and SEMan (a character's running effects, counted down by Update).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

public partial class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_category = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    public float m_time;
    public EffectList m_startEffects = new EffectList();
    public EffectList m_stopEffects = new EffectList();
    public Character m_character;
    public int m_nameHash;
    public int m_itemLevel;
    public float m_skillLevel;

    public int NameHash()
    {
        if (m_nameHash == 0) m_nameHash = Utils.GetPrefabName(name).GetStableHashCode();
        return m_nameHash;
    }

    public virtual void Setup(Character character)
    {
        m_character = character;
        m_time = 0f;
        if (character != null && m_startEffects != null) m_startEffects.Create(character.transform.position, character.transform.rotation, character.transform);
    }

    public virtual void SetLevel(int itemLevel, float skillLevel)
    {
        m_itemLevel = itemLevel;
        m_skillLevel = skillLevel;
    }

    public virtual void UpdateStatusEffect(float dt) => m_time += dt;
    public virtual bool IsDone() => m_ttl > 0f && m_time >= m_ttl;
    public virtual void ResetTime() => m_time = 0f;
    public float GetRemaningTime() => m_ttl - m_time;
    public float GetRemainingTime() => GetRemaningTime();

    public virtual void Stop()
    {
        if (m_character != null && m_stopEffects != null) m_stopEffects.Create(m_character.transform.position, m_character.transform.rotation);
    }

    public virtual string GetTooltipString() => m_tooltip ?? "";

    public virtual string GetIconText() => m_ttl > 0f ? Mathf.CeilToInt(Mathf.Max(0f, GetRemaningTime())).ToString(CultureInfo.InvariantCulture) + "s" : "";

    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
    public virtual void ModifyStealth(float baseStealth, ref float stealth) { }
    public virtual void ModifyNoise(float baseNoise, ref float noise) { }
    public virtual void ModifySkillLevel(Skills.SkillType skill, ref float level) { }

    // A copy that keeps the asset's name (and so its name hash) and every field of its own type.
    public virtual StatusEffect Clone()
    {
        var copy = (StatusEffect)CreateInstance(GetType());
        for (Type type = GetType(); type != null && type != typeof(ScriptableObject); type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                field.SetValue(copy, field.GetValue(this));
        copy.name = name;
        return copy;
    }
}

public partial class SE_Stats : StatusEffect
{
    public float m_stealthModifier;
    public float m_noiseModifier;
    public Skills.SkillType m_skillLevel = Skills.SkillType.None;
    public float m_skillLevelModifier;
    public Skills.SkillType m_modifyAttackSkill = Skills.SkillType.None;
    public float m_damageModifier = 1f;

    private static bool Matches(Skills.SkillType wanted, Skills.SkillType skill) =>
        wanted != Skills.SkillType.None && (wanted == Skills.SkillType.All || wanted == skill);

    public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        if (Matches(m_modifyAttackSkill, skill) && m_damageModifier != 1f) hitData.m_damage.Modify(m_damageModifier);
    }
    public override void ModifyStealth(float baseStealth, ref float stealth) => stealth += baseStealth * m_stealthModifier;
    public override void ModifyNoise(float baseNoise, ref float noise) => noise += baseNoise * m_noiseModifier;
    public override void ModifySkillLevel(Skills.SkillType skill, ref float level) { if (Matches(m_skillLevel, skill)) level += m_skillLevelModifier; }

    private static string Percent(float v) => (v >= 0f ? "+" : "") + (v * 100f).ToString("0", CultureInfo.InvariantCulture) + "%";

    // The effect's own text, then one plain line for each modifier it carries.
    public override string GetTooltipString()
    {
        var sb = new StringBuilder();
        string own = Localization.instance.Localize(m_tooltip ?? "");
        if (own.Length > 0) sb.Append(own).Append('\n');
        if (m_stealthModifier != 0f) sb.Append("Stealth: ").Append(Percent(m_stealthModifier)).Append('\n');
        if (m_noiseModifier != 0f) sb.Append("Noise: ").Append(Percent(m_noiseModifier)).Append('\n');
        if (m_skillLevel != Skills.SkillType.None && m_skillLevelModifier != 0f)
            sb.Append(m_skillLevel).Append(" skill: ").Append(m_skillLevelModifier.ToString("+0;-0", CultureInfo.InvariantCulture)).Append('\n');
        if (m_modifyAttackSkill != Skills.SkillType.None && m_damageModifier != 1f)
            sb.Append(m_modifyAttackSkill).Append(" damage: ").Append(Percent(m_damageModifier - 1f)).Append('\n');
        return sb.ToString().TrimEnd('\n');
    }
}

public partial class SEMan
{
    public List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    public Character m_character;
    public ZNetView m_nview;

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
        m_nview = nview;
    }

    // Runs a copy of the effect; one already running under that name hash is kept (its time reset on request).
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        if (statusEffect == null) return null;
        StatusEffect running = GetStatusEffect(statusEffect.NameHash());
        if (running != null)
        {
            if (resetTime) running.ResetTime();
            return running;
        }
        StatusEffect copy = statusEffect.Clone();
        m_statusEffects.Add(copy);
        copy.Setup(m_character);
        copy.SetLevel(itemLevel, skillLevel);
        return copy;
    }

    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        if (nameHash == 0) return null;
        StatusEffect running = GetStatusEffect(nameHash);
        if (running != null)
        {
            if (resetTime) running.ResetTime();
            return running;
        }
        StatusEffect template = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return template == null ? null : AddStatusEffect(template, resetTime, itemLevel, skillLevel);
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false) => RemoveStatusEffect(GetStatusEffect(nameHash), quiet);

    public bool RemoveStatusEffect(StatusEffect se, bool quiet = false)
    {
        if (se == null || !m_statusEffects.Remove(se)) return false;
        se.Stop();
        return true;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_statusEffects)
            if (se != null && se.NameHash() == nameHash) return se;
        return null;
    }

    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;
    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public void Update(float dt)
    {
        foreach (StatusEffect se in m_statusEffects.ToArray())
        {
            se.UpdateStatusEffect(dt);
            if (se.IsDone()) RemoveStatusEffect(se, false);
        }
    }

    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { foreach (StatusEffect se in m_statusEffects) se.ModifyAttack(skill, ref hitData); }
    public void ModifyStealth(float baseStealth, ref float stealth) { foreach (StatusEffect se in m_statusEffects) se.ModifyStealth(baseStealth, ref stealth); }
    public void ModifyNoise(float baseNoise, ref float noise) { foreach (StatusEffect se in m_statusEffects) se.ModifyNoise(baseNoise, ref noise); }
    public void ModifySkillLevel(Skills.SkillType skill, ref float level) { foreach (StatusEffect se in m_statusEffects) se.ModifySkillLevel(skill, ref level); }
}
