// Stand-in for the game's status effects (not the real game): StatusEffect (a timed effect known by the hash of its
// asset name), SE_Stats (the stats effect; its tooltip is its localized text) and SEMan (a character's running effects,
// counted down by Update).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public partial class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    public float m_ttl;
    public float m_time;
    public Character m_character;
    public int m_nameHash;

    public int NameHash()
    {
        // The hash comes from this stub's GetStableHashCode, which is not the game's string hash,
        // so an effect's name hash here differs from the one the game gives the same name.
        if (m_nameHash == 0) m_nameHash = Utils.GetPrefabName(name).GetStableHashCode();
        return m_nameHash;
    }

    public virtual void Setup(Character character)
    {
        m_character = character;
        m_time = 0f;
    }

    public virtual void UpdateStatusEffect(float dt) => m_time += dt;
    public virtual bool IsDone() => m_ttl > 0f && m_time >= m_ttl;
    public virtual void ResetTime() => m_time = 0f;

    public virtual string GetTooltipString() => m_tooltip ?? "";

    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
    public virtual void ModifyStealth(float baseStealth, ref float stealth) { }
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
    // The effect's own text, localized.
    public override string GetTooltipString() => Localization.instance.Localize(m_tooltip ?? "");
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
        return se != null && m_statusEffects.Remove(se);
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_statusEffects)
            if (se != null && se.NameHash() == nameHash) return se;
        return null;
    }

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
    public void ModifySkillLevel(Skills.SkillType skill, ref float level) { foreach (StatusEffect se in m_statusEffects) se.ModifySkillLevel(skill, ref level); }
}
