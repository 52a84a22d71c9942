// Stand-in for the game's creature AI (not the real game): BaseAI decides who is an enemy by faction, can be
// aggravated, alerted by noise and damage, and (MonsterAI) sleep until something wakes it. Creatures here stand still:
// the AI keeps state and picks a target, runs move them.
using System.Collections.Generic;
using UnityEngine;

public partial class BaseAI : MonoBehaviour
{
    public static readonly List<BaseAI> s_instances = new List<BaseAI>();

    public float m_viewRange = 50f;
    public float m_viewAngle = 90f;
    public float m_hearRange = 9999f;
    public bool m_passiveAggresive;
    public bool m_aggravatable;
    public bool m_aggravated;
    public bool m_alerted;
    public bool m_sleeping;
    public Character m_character;
    public ZNetView m_nview;
    public Character m_targetCreature;
    public float m_timeSinceHurt = 99999f;
    public EffectList m_alertedEffects = new EffectList();
    public EffectList m_wakeupEffects = new EffectList();

    public static List<BaseAI> GetAllInstances() => s_instances;

    public virtual void Awake()
    {
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
        if (!s_instances.Contains(this)) s_instances.Add(this);
    }

    public virtual void OnDestroy() => s_instances.Remove(this);

    public virtual void Update()
    {
        m_timeSinceHurt += Time.deltaTime;
        if (m_character == null || m_character.IsDead() || IsSleeping()) return;
        UpdateTarget();
    }

    // Nearest enemy it can see or hear; sighting one alerts the creature.
    public void UpdateTarget()
    {
        if (m_targetCreature != null && (m_targetCreature.IsDead() || !IsEnemy(m_targetCreature))) m_targetCreature = null;
        Character best = null;
        float bestDistance = float.MaxValue;
        foreach (Character other in Character.GetAllCharacters())
        {
            if (other == null || other == m_character || other.IsDead() || !IsEnemy(other)) continue;
            float distance = Vector3.Distance(transform.position, other.transform.position);
            bool seen = distance <= m_viewRange && CanSeeTarget(other);
            bool heard = distance <= Mathf.Min(m_hearRange, other.GetNoiseRange());
            if ((seen || heard) && distance < bestDistance) { best = other; bestDistance = distance; }
        }
        if (best != null)
        {
            m_targetCreature = best;
            SetAlerted(true);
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
    public void Wakeup() { if (!m_sleeping) return; m_sleeping = false; m_wakeupEffects.Create(transform.position, transform.rotation); }
    public bool IsAlerted() => m_alerted;
    public Character GetTargetCreature() => m_targetCreature;
    public float GetTimeSinceHurt() => m_timeSinceHurt;

    public void SetAlerted(bool alert)
    {
        if (alert == m_alerted) return;
        m_alerted = alert;
        if (alert) m_alertedEffects.Create(transform.position, transform.rotation);
    }

    public virtual void OnDamaged(float damage, Character attacker)
    {
        m_timeSinceHurt = 0f;
        Wakeup();
        if (attacker != null && attacker.IsPlayer() && m_aggravatable) SetAggravated(true);
        if (attacker != null && IsEnemy(attacker)) m_targetCreature = attacker;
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
    public float m_alertRange = 9999f;
    public float m_wakeupRange = 5f;
    public bool m_noiseWakeup = true;

    // A sleeper wakes when an enemy comes close or makes enough noise near it.
    public override void Update()
    {
        if (m_sleeping && m_character != null && !m_character.IsDead())
            foreach (Character other in Character.GetAllCharacters())
            {
                if (other == null || other.IsDead() || !IsEnemy(other)) continue;
                float distance = Vector3.Distance(transform.position, other.transform.position);
                if (distance <= m_wakeupRange || (m_noiseWakeup && distance <= other.GetNoiseRange() * 0.5f)) { Wakeup(); break; }
            }
        base.Update();
    }
}

public partial class AnimalAI : BaseAI
{
}
