// Stand-in for the game's Character (not the real game): any creature or player in the world: faction, health kept on
// its ZDO, status effects, look direction, noise, and damage that lands through its ZNetView's "RPC_Damage".
using System.Collections.Generic;
using UnityEngine;

public partial interface IDestructible
{
    void Damage(HitData hit);
}

public partial class Character : MonoBehaviour, IDestructible
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters, Boss, MistlandsMonsters, Dverger, PlayerSpawned, TrainingDummy }

    public static readonly List<Character> s_characters = new List<Character>();
    private const string HealthKey = "health";

    public string m_name = "";
    public Faction m_faction = Faction.AnimalsVeg;
    public bool m_tamed;
    public int m_level = 1;
    public float m_health = 10f;
    public Transform m_eye;
    public ZNetView m_nview;
    public SEMan m_seman;
    public Rigidbody m_body;
    public CapsuleCollider m_collider;
    public BaseAI m_baseAI;
    public bool m_dead;
    public float m_localHealth = -1f;
    public Vector3 m_lookDir = Vector3.forward;
    public Vector3 m_moveDir = Vector3.zero;
    public Vector3 m_currentVel = Vector3.zero;
    public Vector3 m_lastPosition;
    public bool m_havePosition;
    public float m_noiseRange;
    public HitData m_lastHit;

    public static List<Character> GetAllCharacters() => s_characters;

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        m_collider = GetComponent<CapsuleCollider>();
        m_baseAI = GetComponent<BaseAI>();
        m_seman = new SEMan(this, m_nview);
        m_lookDir = transform.forward;
        if (!s_characters.Contains(this)) s_characters.Add(this);
        if (m_nview != null && m_nview.IsValid())
        {
            m_nview.Register<HitData>("RPC_Damage", RPC_Damage);
            ZDO zdo = m_nview.GetZDO();
            if (m_nview.IsOwner() && zdo.GetFloat(HealthKey, -1f) < 0f) zdo.Set(HealthKey, GetMaxHealth());
        }
    }

    public virtual void OnDestroy() => s_characters.Remove(this);

    public virtual void Update()
    {
        float dt = Time.deltaTime;
        UpdateVelocity(dt);
        if (m_seman != null && !IsDead()) m_seman.Update(dt);
        if (m_noiseRange > 0f) m_noiseRange = Mathf.Max(0f, m_noiseRange - dt * 20f);
    }

    // Speed as seen from frame to frame (the stand-in has no physics step); a jump of more than 10 m is a teleport.
    public void UpdateVelocity(float dt)
    {
        Vector3 pos = transform.position;
        if (m_havePosition && dt > 0f)
        {
            Vector3 step = pos - m_lastPosition;
            m_currentVel = step.magnitude > 10f ? Vector3.zero : step / dt;
        }
        m_lastPosition = pos;
        m_havePosition = true;
    }

    public virtual bool IsPlayer() => false;
    public virtual bool IsTamed() => m_tamed;
    public virtual bool IsPVPEnabled() => false;
    public Faction GetFaction() => IsTamed() ? Faction.Players : m_faction;
    public int GetLevel() => m_level;
    public BaseAI GetBaseAI() => m_baseAI != null ? m_baseAI : (m_baseAI = GetComponent<BaseAI>());
    public SEMan GetSEMan() => m_seman;
    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
    public virtual string GetHoverName() => Localization.instance.Localize(m_name);

    public virtual bool IsDead()
    {
        if (m_dead) return true;
        return m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool("dead", false);
    }

    public float GetMaxHealth() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetFloat("max_health", m_health) : m_health;
    public void SetMaxHealth(float health)
    {
        m_health = health;
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("max_health", health);
        if (GetHealth() > health) SetHealth(health);
    }

    public float GetHealth()
    {
        if (m_nview != null && m_nview.IsValid()) return m_nview.GetZDO().GetFloat(HealthKey, GetMaxHealth());
        return m_localHealth < 0f ? GetMaxHealth() : m_localHealth;
    }

    public void SetHealth(float health)
    {
        health = Mathf.Clamp(health, 0f, GetMaxHealth());
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set(HealthKey, health);
        else m_localHealth = health;
        if (health <= 0f && !IsDead()) OnDeath();
    }

    public float GetHealthPercentage() { float max = GetMaxHealth(); return max <= 0f ? 0f : GetHealth() / max; }

    public Vector3 GetCenterPoint() => m_collider != null ? m_collider.transform.TransformPoint(m_collider.center) : transform.position + Vector3.up;
    public Vector3 GetTopPoint() => m_collider != null ? m_collider.transform.TransformPoint(m_collider.center + Vector3.up * (m_collider.height * 0.5f)) : transform.position + Vector3.up * 2f;
    public Vector3 GetEyePoint() => m_eye != null ? m_eye.position : transform.position + Vector3.up * 1.6f;
    public Vector3 GetVelocity() => m_currentVel;
    public virtual Vector3 GetLookDir() => m_lookDir.sqrMagnitude > 0.0001f ? m_lookDir.normalized : transform.forward;
    public virtual void SetLookDir(Vector3 dir) { if (dir.sqrMagnitude > 0.0001f) m_lookDir = dir.normalized; }
    public virtual Vector3 GetAimDir(Vector3 fromPoint) => GetLookDir();

    public virtual float GetSkillLevel(Skills.SkillType skill) => 0f;

    // How much of its damage a hit of this skill does: 40% untrained rising to 100% at level 100 (no dice in the stand-in).
    public virtual float GetRandomSkillFactor(Skills.SkillType skill) => Mathf.Lerp(0.4f, 1f, Mathf.Clamp01(GetSkillLevel(skill) / 100f));

    public virtual bool InAttack() => false;
    public virtual bool IsCrouching() => false;
    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { }
    public virtual void ShowPickupMessage(ItemDrop.ItemData item, int amount) { }

    public void AddNoise(float range) { if (range > m_noiseRange) m_noiseRange = range; }
    public float GetNoiseRange() => m_noiseRange;

    public void Damage(HitData hit)
    {
        if (hit == null) return;
        if (m_nview != null && m_nview.IsValid()) m_nview.InvokeRPC("RPC_Damage", hit);
        else RPC_Damage(0L, hit);
    }

    public void RPC_Damage(long sender, HitData hit)
    {
        if (hit == null || IsDead()) return;
        if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) return;
        Character attacker = hit.GetAttacker();
        m_lastHit = hit;
        if (hit.m_statusEffectHash != 0 && m_seman != null) m_seman.AddStatusEffect(hit.m_statusEffectHash, true, hit.m_itemLevel, hit.m_skillLevel);
        float damage = hit.GetTotalDamage();
        BaseAI ai = GetBaseAI();
        if (ai != null) ai.OnDamaged(damage, attacker);
        if (EnemyHud.instance != null && !IsPlayer() && Player.m_localPlayer != null &&
            Vector3.Distance(Player.m_localPlayer.transform.position, transform.position) <= EnemyHud.instance.m_maxShowDistance)
            EnemyHud.instance.ShowHud(this);
        if (damage > 0f) SetHealth(GetHealth() - damage);
    }

    public virtual void OnDeath()
    {
        m_dead = true;
        m_localHealth = 0f;
        if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("dead", true);
        if (!IsPlayer())
        {
            if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject);
            else Destroy(gameObject);
        }
    }
}
