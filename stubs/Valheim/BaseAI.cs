// Stand-in for the game's creature AI (not the real game): BaseAI decides who is an enemy by faction, can be
// aggravated, alerted by noise and damage, and (MonsterAI) sleep until something wakes it. Creatures here stand still:
// the AI keeps state, runs move them.
using System.Collections.Generic;
using UnityEngine;

public partial class BaseAI : MonoBehaviour
{
    public static readonly List<BaseAI> s_instances = new List<BaseAI>();

    public float m_viewRange = 50f;
    public float m_viewAngle = 90f;
    public bool m_aggravatable;
    public bool m_aggravated;
    public bool m_alerted;
    public bool m_sleeping;
    public Character m_character;

    public virtual void Awake()
    {
        m_character = GetComponent<Character>();
        if (!s_instances.Contains(this)) s_instances.Add(this);
    }

    public virtual void OnDestroy() => s_instances.Remove(this);

    public virtual void Update()
    {
        if (m_character == null || m_character.IsDead() || IsSleeping()) return;
        UpdateTarget();
    }

    // An enemy it can see or hear alerts the creature.
    public void UpdateTarget()
    {
        foreach (Character other in Character.GetAllCharacters())
        {
            if (other == null || other == m_character || other.IsDead() || !IsEnemy(other)) continue;
            float distance = Vector3.Distance(transform.position, other.transform.position);
            bool seen = distance <= m_viewRange && CanSeeTarget(other);
            bool heard = distance <= other.GetNoiseRange();
            if (seen || heard) { SetAlerted(true); return; }
        }
    }

    public bool CanSeeTarget(Character target)
    {
        Vector3 eye = m_character != null ? m_character.GetEyePoint() : transform.position + Vector3.up;
        Vector3 to = target.GetCenterPoint() - eye;
        if (Vector3.Angle(transform.forward, new Vector3(to.x, 0f, to.z)) > m_viewAngle && !m_alerted) return false;
        int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");
        return !Physics.Raycast(eye, to.normalized, to.magnitude, mask, QueryTriggerInteraction.Ignore);
    }

    public static bool IsEnemy(Character a, Character b)
    {
        if (a == null || b == null || a == b) return false;
        Character.Faction fa = a.GetFaction(), fb = b.GetFaction();
        bool playerA = fa == Character.Faction.Players || fa == Character.Faction.PlayerSpawned;
        bool playerB = fb == Character.Faction.Players || fb == Character.Faction.PlayerSpawned;
        if (a.IsPlayer() && b.IsPlayer()) return a.IsPVPEnabled() || b.IsPVPEnabled();
        if (fa == fb || (playerA && playerB)) return false;
        if (fa == Character.Faction.AnimalsVeg || fb == Character.Faction.AnimalsVeg) return false;
        if (fa == Character.Faction.Dverger) return playerB && IsAggravated(a);
        if (fb == Character.Faction.Dverger) return playerA && IsAggravated(b);
        if (fa == Character.Faction.TrainingDummy || fb == Character.Faction.TrainingDummy) return playerA || playerB;
        return playerA || playerB;
    }

    private static bool IsAggravated(Character c) { BaseAI ai = c.GetBaseAI(); return ai != null && ai.IsAggravated(); }

    public bool IsEnemy(Character other) => IsEnemy(m_character, other);

    public bool IsAggravatable() => m_aggravatable;
    public bool IsAggravated() => m_aggravated;
    public void SetAggravated(bool aggro) { if (m_aggravatable) m_aggravated = aggro; }
    public virtual bool IsSleeping() => m_sleeping;
    public void Wakeup() => m_sleeping = false;
    public bool IsAlerted() => m_alerted;

    public void SetAlerted(bool alert) => m_alerted = alert;

    public virtual void OnDamaged(float damage, Character attacker)
    {
        Wakeup();
        if (attacker != null && attacker.IsPlayer() && m_aggravatable) SetAggravated(true);
        SetAlerted(true);
    }

    // A projectile landing makes noise: awake creatures within its range that are hostile to the shooter are alerted.
    public static void DoProjectileHitNoise(Vector3 center, float range, Character attacker)
    {
        foreach (BaseAI ai in s_instances.ToArray())
        {
            if (ai == null || ai.m_character == null || ai.IsSleeping()) continue;
            if (Vector3.Distance(ai.transform.position, center) > range) continue;
            if (attacker != null && !ai.IsEnemy(attacker)) continue;
            ai.SetAlerted(true);
        }
    }
}

public partial class MonsterAI : BaseAI
{
    public float m_wakeupRange = 5f;

    // A sleeper wakes when an enemy comes close or makes enough noise near it.
    public override void Update()
    {
        if (m_sleeping && m_character != null && !m_character.IsDead())
            foreach (Character other in Character.GetAllCharacters())
            {
                if (other == null || other.IsDead() || !IsEnemy(other)) continue;
                float distance = Vector3.Distance(transform.position, other.transform.position);
                if (distance <= m_wakeupRange || distance <= other.GetNoiseRange() * 0.5f) { Wakeup(); break; }
            }
        base.Update();
    }
}

public partial class AnimalAI : BaseAI
{
}
