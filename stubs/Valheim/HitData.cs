// Stand-in for the game's HitData (not the real game): one hit's damage by type and what came with it (point,
// direction, push, attacker, skill...). Damage lands through Character.Damage; the object itself rides the local RPC.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

[Serializable]
public partial class HitData
{
    /// <summary>
    /// Lists fewer kinds than the game's enum, which also has edge-of-world, cart and tree hits
    /// among others, so the byte values from Impact on need not match the game's.
    /// </summary>
    public enum HitType : byte { Undefined, EnemyHit, PlayerHit, Fall, Drowning, Burning, Freezing, Poisoned, Water, Smoke, Impact, Self, Turret }

    [Serializable]
    public partial struct DamageTypes
    {
        public float m_damage, m_blunt, m_slash, m_pierce, m_chop, m_pickaxe, m_fire, m_frost, m_lightning, m_poison, m_spirit;

        public DamageTypes Clone() => this;

        public void Add(DamageTypes other, int multiplier = 1)
        {
            m_damage += other.m_damage * multiplier; m_blunt += other.m_blunt * multiplier; m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier; m_chop += other.m_chop * multiplier; m_pickaxe += other.m_pickaxe * multiplier;
            m_fire += other.m_fire * multiplier; m_frost += other.m_frost * multiplier; m_lightning += other.m_lightning * multiplier;
            m_poison += other.m_poison * multiplier; m_spirit += other.m_spirit * multiplier;
        }

        public void Modify(float multiplier)
        {
            m_damage *= multiplier; m_blunt *= multiplier; m_slash *= multiplier; m_pierce *= multiplier; m_chop *= multiplier;
            m_pickaxe *= multiplier; m_fire *= multiplier; m_frost *= multiplier; m_lightning *= multiplier; m_poison *= multiplier;
            m_spirit *= multiplier;
        }

        // What a creature takes: every type but the tool ones (chop, pickaxe), which only trees and rocks feel.
        public float GetTotalDamage() => m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;

        public override string ToString()
        {
            var sb = new StringBuilder();
            void Part(string n, float v) { if (v != 0f) sb.Append(sb.Length > 0 ? ", " : "").Append(n).Append(' ').Append(v.ToString("0.#", CultureInfo.InvariantCulture)); }
            Part("damage", m_damage); Part("blunt", m_blunt); Part("slash", m_slash); Part("pierce", m_pierce); Part("chop", m_chop);
            Part("pickaxe", m_pickaxe); Part("fire", m_fire); Part("frost", m_frost); Part("lightning", m_lightning);
            Part("poison", m_poison); Part("spirit", m_spirit);
            return sb.Length > 0 ? sb.ToString() : "0";
        }
    }

    public DamageTypes m_damage;
    public bool m_dodgeable;
    public bool m_blockable;
    public bool m_ranged;
    public short m_toolTier;
    public float m_pushForce;
    public float m_backstabBonus = 1f;
    public float m_staggerMultiplier = 1f;
    public Vector3 m_point = Vector3.zero;
    public Vector3 m_dir = Vector3.zero;
    public int m_statusEffectHash;
    public ZDOID m_attacker = ZDOID.None;
    public Skills.SkillType m_skill;
    public float m_skillLevel;
    public float m_skillRaiseAmount = 1f;
    public short m_itemLevel;
    public byte m_itemWorldLevel;
    public float m_healthReturn;
    public HitType m_hitType = HitType.Undefined;

    public HitData Clone() => (HitData)MemberwiseClone();

    public float GetTotalDamage() => m_damage.GetTotalDamage();

    public void ApplyModifier(float multiplier)
    {
        m_damage.Modify(multiplier);
        m_pushForce *= multiplier;
    }

    public void SetAttacker(Character attacker) => m_attacker = attacker != null ? attacker.GetZDOID() : ZDOID.None;

    public Character GetAttacker()
    {
        if (m_attacker == ZDOID.None || ZNetScene.instance == null) return null;
        GameObject go = ZNetScene.instance.FindInstance(m_attacker);
        return go != null ? go.GetComponent<Character>() : null;
    }

    public bool HaveAttacker() => m_attacker != ZDOID.None;
}
