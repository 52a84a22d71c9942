// Stand-in for the game's Turret (not the real game): a placed shooter loaded with ammo. Each frame its owner picks a
// target (UpdateTarget, shared through "RPC_SetTarget"), it turns toward the target at m_turnRate and, once aimed within
// m_shootWhenAimDiff and off cooldown, calls ShootProjectile. Players load it by Interact or UseItem.
using System.Collections.Generic;
using UnityEngine;

public partial class Turret : MonoBehaviour
{
    public const string AmmoKey = "ammo";

    public string m_name = "Turret";
    public Transform m_eye;
    public float m_turnRate = 45f;
    public float m_horizontalAngle = 50f;
    public float m_viewDistance = 10f;
    public float m_attackCooldown = 1f;
    public float m_hitNoise = 10f;
    public float m_shootWhenAimDiff = 0.9f;
    public float m_updateTargetIntervalNear = 1f;
    public float m_updateTargetIntervalFar = 10f;
    public int m_maxAmmo = 40;
    public string m_ammoType = "$ammo_arrows";
    public bool m_targetPlayers;
    public bool m_targetTamed = true;
    public bool m_targetEnemies = true;
    public EffectList m_shootEffect = new EffectList();
    public EffectList m_newTargetEffect = new EffectList();
    public EffectList m_lostTargetEffect = new EffectList();
    public CircleProjector m_marker;

    public ZNetView m_nview;
    public Character m_target;
    public bool m_haveTarget;
    public float m_aimDiffToTarget = -1f;
    public float m_updateTargetTimer;
    public float m_lastUseTime = -9999f;
    public ItemDrop.ItemData m_lastAmmo;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_eye == null) m_eye = transform;
        if (m_marker != null) m_marker.m_radius = m_viewDistance;
        if (m_nview == null || !m_nview.IsValid()) return;
        m_nview.Register<ZDOID>("RPC_SetTarget", RPC_SetTarget);
        m_nview.Register<string>("RPC_AddAmmo", RPC_AddAmmo);
        m_nview.Register("RPC_UseAmmo", RPC_UseAmmo);
    }

    public void Update()
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        float dt = Time.deltaTime;
        if (m_nview.IsOwner()) UpdateTarget(dt);
        UpdateTurretRotation(dt);
        if (m_nview.IsOwner()) UpdateAttack();
    }

    public void UpdateTarget(float dt)
    {
        m_updateTargetTimer -= dt;
        if (m_updateTargetTimer > 0f) return;
        m_updateTargetTimer = m_haveTarget ? m_updateTargetIntervalNear : m_updateTargetIntervalFar;
        Character target = FindTarget();
        if (target == m_target && m_haveTarget == (target != null)) return;
        if (target != null) m_newTargetEffect.Create(transform.position, transform.rotation);
        else m_lostTargetEffect.Create(transform.position, transform.rotation);
        m_nview.InvokeRPC(ZNetView.Everybody, "RPC_SetTarget", target != null ? target.GetZDOID() : ZDOID.None);
    }

    // The nearest character it is set to shoot at, in range and in plain sight of its eye.
    public Character FindTarget()
    {
        Character best = null;
        float bestDistance = float.MaxValue;
        int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");
        foreach (Character c in Character.GetAllCharacters())
        {
            if (c == null || c.IsDead()) continue;
            bool player = c.IsPlayer(), tamed = c.IsTamed(), enemy = !player && !tamed && c.GetFaction() != Character.Faction.Players && c.GetFaction() != Character.Faction.AnimalsVeg;
            if (!(player && m_targetPlayers || tamed && m_targetTamed || enemy && m_targetEnemies)) continue;
            float distance = Vector3.Distance(transform.position, c.transform.position);
            if (distance > m_viewDistance || distance >= bestDistance) continue;
            Vector3 to = c.GetCenterPoint() - m_eye.position;
            bool blocked = false;
            foreach (RaycastHit hit in Physics.RaycastAll(m_eye.position, to.normalized, to.magnitude, mask, QueryTriggerInteraction.Ignore))
                if (hit.collider != null && !hit.collider.transform.IsChildOf(transform)) { blocked = true; break; }
            if (blocked) continue;
            best = c;
            bestDistance = distance;
        }
        return best;
    }

    public void RPC_SetTarget(long sender, ZDOID character)
    {
        GameObject go = character != ZDOID.None && ZNetScene.instance != null ? ZNetScene.instance.FindInstance(character) : null;
        m_target = go != null ? go.GetComponent<Character>() : null;
        m_haveTarget = m_target != null;
    }

    // Turns the turret toward where the target will be when a shot of the loaded ammo's speed arrives.
    public void UpdateTurretRotation(float dt)
    {
        if (!m_haveTarget || m_target == null) { m_aimDiffToTarget = -1f; return; }
        Vector3 targetPoint = m_target.GetCenterPoint();
        float speed = m_lastAmmo?.m_shared?.m_attack != null ? Mathf.Max(1f, m_lastAmmo.m_shared.m_attack.m_projectileVel) : 0f;
        if (speed > 0f)
        {
            float time = Vector3.Distance(m_eye.position, targetPoint) / speed;
            targetPoint += m_target.GetVelocity() * time;
        }
        Vector3 to = targetPoint - m_eye.position;
        if (to.sqrMagnitude < 0.0001f) return;
        Quaternion wanted = Quaternion.LookRotation(to.normalized, Vector3.up);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, wanted, m_turnRate * dt);
        m_aimDiffToTarget = Vector3.Dot(m_eye.forward, to.normalized);
    }

    public void UpdateAttack()
    {
        if (!m_haveTarget || m_target == null || m_target.IsDead()) return;
        if (m_aimDiffToTarget < m_shootWhenAimDiff) return;
        if (Time.time - m_lastUseTime < m_attackCooldown) return;
        ShootProjectile();
        m_lastUseTime = Time.time;
    }

    public int GetAmmo() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetInt(AmmoKey, 0) : 0;
    public string GetAmmoType() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetString(ZDOVars.s_ammoType, "") : "";

    public ItemDrop.ItemData GetAmmoItem()
    {
        string name = GetAmmoType();
        GameObject prefab = name.Length > 0 && ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        return drop != null ? drop.m_itemData : null;
    }

    public void ShootProjectile()
    {
        ItemDrop.ItemData ammo = GetAmmoItem();
        if (ammo == null || GetAmmo() <= 0) return;
        Attack attack = ammo.m_shared.m_attack;
        GameObject prefab = attack?.m_attackProjectile;
        if (prefab == null) return;
        Vector3 dir = m_eye.forward;
        m_shootEffect.Create(m_eye.position, m_eye.rotation);
        GameObject go = Instantiate(prefab, m_eye.position, Quaternion.LookRotation(dir, Vector3.up));
        var hit = new HitData { m_damage = ammo.GetDamage(), m_pushForce = ammo.m_shared.m_attackForce, m_ranged = true, m_hitType = HitData.HitType.Turret,
            m_skill = ammo.m_shared.m_skillType, m_point = m_eye.position, m_dir = dir, m_toolTier = (short)ammo.m_shared.m_toolTier };
        go.GetComponent<IProjectile>()?.Setup(null, dir * Mathf.Max(1f, attack.m_projectileVel), m_hitNoise, hit, null, ammo);
        m_lastAmmo = ammo;
        m_nview.InvokeRPC("RPC_UseAmmo");
    }

    public void RPC_UseAmmo(long sender)
    {
        if (!m_nview.IsOwner()) return;
        int ammo = GetAmmo();
        if (ammo > 0) m_nview.GetZDO().Set(AmmoKey, ammo - 1);
    }

    public bool IsItemAllowed(string itemName)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(itemName) : null;
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        ItemDrop.ItemData.ItemType type = drop != null ? drop.m_itemData.m_shared.m_itemType : ItemDrop.ItemData.ItemType.None;
        return (type == ItemDrop.ItemData.ItemType.Ammo || type == ItemDrop.ItemData.ItemType.AmmoNonEquipable) && drop.m_itemData.m_shared.m_ammoType == m_ammoType;
    }

    public void RPC_AddAmmo(long sender, string name)
    {
        if (!m_nview.IsOwner() || !IsItemAllowed(name)) return;
        ZDO zdo = m_nview.GetZDO();
        if (zdo.GetString(ZDOVars.s_ammoType, "") != name) zdo.Set(AmmoKey, 0);
        zdo.Set(ZDOVars.s_ammoType, name);
        zdo.Set(AmmoKey, Mathf.Min(m_maxAmmo, GetAmmo() + 1));
    }

    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (user == null || item == null) return false;
        string name = Utils.GetPrefabName(item.m_dropPrefab);
        if (!IsItemAllowed(name)) { user.Message(MessageHud.MessageType.Center, "$msg_wontwork"); return false; }
        if (GetAmmo() >= m_maxAmmo && GetAmmoType() == name) { user.Message(MessageHud.MessageType.Center, "$msg_itsfull"); return false; }
        if (!user.GetInventory().RemoveItem(item, 1)) return false;
        m_nview.InvokeRPC("RPC_AddAmmo", name);
        user.Message(MessageHud.MessageType.Center, "$msg_added " + item.m_shared.m_name);
        return true;
    }

    // Use loads the first allowed ammo the character carries.
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || character == null) return false;
        foreach (ItemDrop.ItemData item in character.GetInventory().GetAllItems())
            if (item.m_dropPrefab != null && IsItemAllowed(Utils.GetPrefabName(item.m_dropPrefab))) return UseItem(character, item);
        character.Message(MessageHud.MessageType.Center, "$msg_noammo");
        return false;
    }

    public string GetHoverName() => Localization.instance.Localize(m_name);

    public string GetHoverText()
    {
        string ammo = GetAmmo() > 0 ? GetAmmo() + " " + Localization.instance.Localize(GetAmmoItem()?.m_shared.m_name ?? "") : "empty";
        return GetHoverName() + " (" + ammo + ")\n[E] Load ammo";
    }

    public bool CanUseItems(Player player, bool sendErrorMessage = true)
    {
        bool room = GetAmmo() < m_maxAmmo;
        if (!room && sendErrorMessage && player != null) player.Message(MessageHud.MessageType.Center, "$msg_itsfull");
        return room;
    }

    // Names of the carried items it could be loaded with.
    public bool TryGetItems(Player player, out List<string> items)
    {
        items = new List<string>();
        if (player == null) return false;
        foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
        {
            string name = Utils.GetPrefabName(item.m_dropPrefab);
            if (item.m_dropPrefab != null && IsItemAllowed(name) && !items.Contains(name)) items.Add(name);
        }
        return items.Count > 0;
    }
}
