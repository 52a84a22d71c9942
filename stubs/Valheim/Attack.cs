// Stand-in for the game's Attack (not the real game): one swing or shot of a weapon. Start checks it can run; its first
// Update is the trigger: the start noise is raised, then a ranged attack spends ammo (UseAmmo) and fires its projectiles
// (FireProjectileBurst), a melee one hits what is in reach. Also the empty ZSyncAnimation, CharacterAnimEvent and
// VisEquipment components Humanoid passes to Start (stand-ins too).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial class Attack
{
    public enum AttackType { Horizontal, Vertical, Projectile, None, Area, TriggerProjectile }

    public AttackType m_attackType = AttackType.Horizontal;
    public string m_attackAnimation = "";
    public float m_attackStartNoise = 10f;
    public float m_attackHitNoise = 30f;
    public float m_damageMultiplier = 1f;
    public float m_damageMultiplierPerMissingHP;
    public float m_damageMultiplierByTotalHealthMissing;
    public float m_attackHealthReturnHit;
    public float m_forceMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_raiseSkillAmount = 1f;
    public float m_attackRange = 1.5f;
    public float m_attackHeight = 0.6f;
    public float m_attackAngle = 90f;
    public float m_triggerTime = 0.2f;
    public bool m_bowDraw;
    public float m_drawDurationMin;
    public GameObject m_attackProjectile;
    public float m_projectileVel = 10f;
    public float m_projectileVelMin = 2f;
    public float m_projectileAccuracy = 10f;
    public float m_projectileAccuracyMin = 20f;
    public int m_projectiles = 1;

    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;
    public ItemDrop.ItemData m_ammoItem;
    public float m_attackDrawPercentage;
    public float m_time;
    public bool m_wasTriggered;
    public bool m_done;
    public List<Character> m_hitCharacters = new List<Character>();

    public Attack Clone()
    {
        var copy = (Attack)MemberwiseClone();
        copy.m_hitCharacters = new List<Character>();
        return copy;
    }

    public ItemDrop.ItemData GetWeapon() => m_weapon;
    public bool IsDone() => m_done;
    public void Stop() => m_done = true;
    public bool IsRanged() => m_attackType == AttackType.Projectile || m_attackType == AttackType.TriggerProjectile;

    public bool Start(Humanoid character, Rigidbody body, ZSyncAnimation zanim, CharacterAnimEvent animEvent, VisEquipment visEquipment,
        ItemDrop.ItemData weapon, Attack previousAttack, float timeSinceLastAttack, float attackDrawPercentage)
    {
        if (character == null || weapon == null) return false;
        m_character = character;
        m_weapon = weapon;
        m_attackDrawPercentage = attackDrawPercentage;
        m_time = 0f;
        m_wasTriggered = false;
        m_done = false;
        if (IsRanged() && !string.IsNullOrEmpty(weapon.m_shared.m_ammoType))
        {
            // The ammo about to be shot becomes the equipped ammo when the equipped one does not fit.
            ItemDrop.ItemData ammo = FindAmmo(character, weapon);
            if (ammo == null)
            {
                character.Message(MessageHud.MessageType.Center, "$msg_outof " + weapon.m_shared.m_ammoType);
                return false;
            }
            if (character.GetAmmoItem() != ammo && ammo.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Ammo) character.EquipItem(ammo, false);
        }
        return true;
    }

    // Ammo the attack could spend: the equipped ammo when it fits, else any of the weapon's ammo type in the inventory.
    public static ItemDrop.ItemData FindAmmo(Humanoid character, ItemDrop.ItemData weapon)
    {
        string ammoType = weapon.m_shared.m_ammoType;
        Inventory inventory = character.GetInventory();
        if (inventory == null) return null;
        ItemDrop.ItemData ammo = character.GetAmmoItem();
        if (ammo != null && (!inventory.ContainsItem(ammo) || ammo.m_shared.m_ammoType != ammoType)) ammo = null;
        return ammo ?? inventory.GetAmmoItem(ammoType, null);
    }

    public bool UseAmmo(out ItemDrop.ItemData ammoItem)
    {
        ammoItem = null;
        if (string.IsNullOrEmpty(m_weapon.m_shared.m_ammoType)) return true;
        ItemDrop.ItemData ammo = FindAmmo(m_character, m_weapon);
        if (ammo == null)
        {
            m_character.Message(MessageHud.MessageType.Center, "$msg_outof " + m_weapon.m_shared.m_ammoType);
            return false;
        }
        if (!m_character.GetInventory().RemoveItem(ammo, 1)) return false;
        ammoItem = ammo;
        return true;
    }

    public void Update(float dt)
    {
        if (m_done) return;
        m_time += dt;
        float triggerTime = IsRanged() ? 0f : m_triggerTime;
        if (!m_wasTriggered && m_time >= triggerTime)
        {
            m_wasTriggered = true;
            OnAttackTrigger();
        }
        if (m_wasTriggered && m_time >= triggerTime + (IsRanged() ? 0f : m_triggerTime)) m_done = true;
    }

    public void OnAttackTrigger()
    {
        if (m_character == null) { m_done = true; return; }
        m_character.AddNoise(m_attackStartNoise);
        if (IsRanged())
        {
            if (!UseAmmo(out ItemDrop.ItemData ammoItem)) { m_done = true; return; }
            if (ammoItem != null) m_ammoItem = ammoItem;
            FireProjectileBurst();
        }
        else if (m_attackType != AttackType.None) DoMeleeAttack();
    }

    public HitData BuildHit(ItemDrop.ItemData ammo, Vector3 point, Vector3 dir)
    {
        ItemDrop.ItemData.SharedData shared = m_weapon.m_shared;
        var hit = new HitData();
        hit.m_damage = m_weapon.GetDamage();
        if (ammo != null) hit.m_damage.Add(ammo.GetDamage());
        hit.m_toolTier = (short)shared.m_toolTier;
        hit.m_pushForce = shared.m_attackForce * m_forceMultiplier;
        hit.m_backstabBonus = shared.m_backstabBonus;
        hit.m_staggerMultiplier = m_staggerMultiplier;
        hit.m_dodgeable = shared.m_dodgeable;
        hit.m_blockable = shared.m_blockable;
        hit.m_skill = shared.m_skillType;
        hit.m_skillLevel = m_character.GetSkillLevel(shared.m_skillType);
        hit.m_skillRaiseAmount = m_raiseSkillAmount;
        hit.m_itemLevel = (short)m_weapon.m_quality;
        hit.m_itemWorldLevel = (byte)m_weapon.m_worldLevel;
        hit.m_statusEffectHash = shared.m_attackStatusEffect != null ? shared.m_attackStatusEffect.NameHash() : 0;
        hit.m_healthReturn = m_attackHealthReturnHit;
        hit.m_point = point;
        hit.m_dir = dir;
        hit.m_ranged = IsRanged();
        hit.m_hitType = m_character.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit;
        hit.SetAttacker(m_character);
        float factor = m_character.GetRandomSkillFactor(shared.m_skillType);
        hit.m_pushForce *= factor;
        hit.m_damage.Modify(factor);
        if (m_damageMultiplier != 1f) hit.m_damage.Modify(m_damageMultiplier);
        m_character.GetSEMan()?.ModifyAttack(shared.m_skillType, ref hit);
        return hit;
    }

    public void FireProjectileBurst()
    {
        if (m_character == null || m_weapon == null) return;
        ItemDrop.ItemData ammo = m_ammoItem;
        Attack ammoAttack = ammo?.m_shared?.m_attack;
        GameObject prefab = ammoAttack != null && ammoAttack.m_attackProjectile != null ? ammoAttack.m_attackProjectile : m_attackProjectile;
        if (prefab == null) return;
        float draw = m_bowDraw ? m_attackDrawPercentage : 1f;
        float speed = Mathf.Lerp(m_projectileVelMin, m_projectileVel, draw) + (ammoAttack != null ? ammoAttack.m_projectileVel : 0f);
        float accuracy = Mathf.Lerp(m_projectileAccuracyMin, m_projectileAccuracy, draw);
        float hitNoise = m_attackHitNoise + (ammoAttack != null && ammoAttack.m_attackProjectile != null ? ammoAttack.m_attackHitNoise : 0f);
        Vector3 spawn = m_character.GetEyePoint();
        Vector3 aim = m_character.GetAimDir(spawn);
        Quaternion aimRot = Quaternion.LookRotation(aim, Vector3.up);
        HitData template = BuildHit(ammo, spawn, aim);
        int count = Mathf.Max(1, m_projectiles);
        for (int i = 0; i < count; i++)
        {
            Quaternion spread = Quaternion.Euler(UnityEngine.Random.Range(-accuracy, accuracy), UnityEngine.Random.Range(-accuracy, accuracy), 0f);
            Vector3 dir = aimRot * spread * Vector3.forward;
            GameObject go = UnityEngine.Object.Instantiate(prefab, spawn, Quaternion.LookRotation(dir, Vector3.up));
            HitData hit = template.Clone();
            hit.m_dir = dir;
            IProjectile projectile = go.GetComponent<IProjectile>();
            projectile?.Setup(m_character, dir * speed, hitNoise, hit, m_weapon, ammo);
            m_weapon.m_lastProjectile = go;
        }
    }

    // Everything on the character layers within reach and inside the swing's angle in front of the attacker.
    public void DoMeleeAttack()
    {
        Vector3 origin = m_character.transform.position + Vector3.up * m_attackHeight;
        Vector3 forward = m_character.GetLookDir();
        forward.y = 0f;
        if (forward.sqrMagnitude < 0.001f) forward = m_character.transform.forward;
        forward.Normalize();
        int mask = LayerMask.GetMask("character", "character_net", "character_noenv", "hitbox", "piece", "Default", "static_solid");
        foreach (Collider collider in Physics.OverlapSphere(origin, m_attackRange, mask, QueryTriggerInteraction.Ignore))
        {
            GameObject go = Projectile.FindHitObject(collider);
            if (go == null || go == m_character.gameObject) continue;
            Vector3 to = go.transform.position - m_character.transform.position;
            to.y = 0f;
            if (to.sqrMagnitude > 0.001f && Vector3.Angle(forward, to) > m_attackAngle * 0.5f) continue;
            Character target = go.GetComponent<Character>();
            if (target != null && (m_hitCharacters.Contains(target) || !BaseAI.IsEnemy(m_character, target) && target.IsPlayer())) continue;
            IDestructible destructible = go.GetComponent<IDestructible>();
            if (destructible == null) continue;
            if (target != null) m_hitCharacters.Add(target);
            Vector3 point = collider.ClosestPoint(origin);
            HitData hit = BuildHit(null, point, forward);
            destructible.Damage(hit);
            m_character.AddNoise(m_attackHitNoise);
        }
    }
}

public partial class ZSyncAnimation : MonoBehaviour
{
}

public partial class CharacterAnimEvent : MonoBehaviour
{
}

public partial class VisEquipment : MonoBehaviour
{
}
