// Stand-in for the game's Projectile and IProjectile (not the real game): a shot that, once Setup gives it a velocity,
// flies each frame under gravity, tests the path it covers against solid and character colliders, and on the first one
// it meets calls OnHit, which damages what it struck (through Character.Damage for a creature) and removes the shot.
using UnityEngine;

public partial interface IProjectile
{
    void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo);
}

public partial class Projectile : MonoBehaviour, IProjectile
{
    private static int s_rayMask;

    public HitData.DamageTypes m_damage;
    public HitData m_originalHitData;
    public float m_attackForce;
    public float m_backstabBonus = 1f;
    public int m_statusEffectHash;
    public float m_gravity = 5f;
    public float m_ttl = 4f;
    public Vector3 m_vel = Vector3.zero;
    public Character m_owner;
    public ItemDrop.ItemData m_weapon;
    public ItemDrop.ItemData m_ammo;
    public float m_hitNoise;
    public bool m_didHit;
    public bool m_haveStarted;
    public float m_time;
    public ZNetView m_nview;

    public static int RayMask => s_rayMask != 0 ? s_rayMask : s_rayMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain",
        "vehicle", "character", "character_net", "character_ghost", "hitbox", "character_noenv");

    public void Awake() => m_nview = GetComponent<ZNetView>();

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        m_hitNoise = hitNoise;
        m_weapon = item;
        m_ammo = ammo;
        m_originalHitData = hitData;
        if (hitData != null)
        {
            m_damage = hitData.m_damage;
            m_attackForce = hitData.m_pushForce;
            m_backstabBonus = hitData.m_backstabBonus;
            m_statusEffectHash = hitData.m_statusEffectHash;
        }
        m_haveStarted = true;
        m_time = 0f;
        if (velocity.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(velocity, Vector3.up);
    }

    public void Update()
    {
        if (!m_haveStarted || m_didHit) return;
        float dt = Time.deltaTime;
        if (dt <= 0f) return;
        m_time += dt;
        if (m_time > m_ttl) { Remove(); return; }
        m_vel += Vector3.down * (m_gravity * dt);
        Vector3 from = transform.position;
        Vector3 step = m_vel * dt;
        float length = step.magnitude;
        // This stub tests a thin ray along the step, where the game casts a sphere when the shot
        // has a ray radius.
        if (length > 0f && FindFirstHit(from, step / length, length, out RaycastHit hit))
        {
            transform.position = hit.point;
            OnHit(hit.collider, hit.point, false, hit.normal);
            return;
        }
        transform.position = from + step;
        if (m_vel.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(m_vel, Vector3.up);
    }

    // The nearest collider on the path that is not the shooter's own or the shot's own.
    public bool FindFirstHit(Vector3 from, Vector3 dir, float length, out RaycastHit best)
    {
        best = default;
        bool found = false;
        foreach (RaycastHit hit in Physics.RaycastAll(from, dir, length, RayMask, QueryTriggerInteraction.Ignore))
        {
            Collider collider = hit.collider;
            if (collider == null || collider.transform.IsChildOf(transform)) continue;
            if (m_owner != null && collider.transform.IsChildOf(m_owner.transform)) continue;
            if (found && hit.distance >= best.distance) continue;
            best = hit;
            found = true;
        }
        return found;
    }

    /// <summary>
    /// water is ignored in this stub; the game uses it to play water-hit effects instead of the
    /// usual ones.
    /// </summary>
    public void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        if (m_didHit) return;
        m_didHit = true;
        GameObject hitObject = collider != null ? FindHitObject(collider) : null;
        IDestructible destructible = hitObject != null ? hitObject.GetComponent<IDestructible>() : null;
        if (destructible != null)
        {
            HitData hit = m_originalHitData != null ? m_originalHitData.Clone() : new HitData();
            hit.m_damage = m_damage;
            hit.m_pushForce = m_attackForce;
            hit.m_backstabBonus = m_backstabBonus;
            hit.m_statusEffectHash = m_statusEffectHash;
            hit.m_point = hitPoint;
            hit.m_dir = m_vel.sqrMagnitude > 0f ? m_vel.normalized : transform.forward;
            hit.m_ranged = true;
            if (m_owner != null && !hit.HaveAttacker()) hit.SetAttacker(m_owner);
            destructible.Damage(hit);
        }
        if (m_hitNoise > 0f) BaseAI.DoProjectileHitNoise(hitPoint, m_hitNoise, m_owner);
        Remove();
    }

    public void Remove()
    {
        if (ZNetScene.instance != null && m_nview != null && m_nview.GetZDO() != null) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }

    // The object a collider belongs to for damage: the nearest parent that is a Character or can be damaged.
    public static GameObject FindHitObject(Collider collider)
    {
        if (collider == null) return null;
        for (Transform t = collider.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<Character>() != null) return t.gameObject;
            if (t.GetComponent<IDestructible>() != null) return t.gameObject;
        }
        Rigidbody body = collider.attachedRigidbody;
        return body != null ? body.gameObject : collider.gameObject;
    }
}
