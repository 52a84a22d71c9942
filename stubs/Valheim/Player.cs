// Stand-in for the game's Player (not the real game): the local player reads ZInput each frame and hands it to
// SetControls; a bow draws while attack is held and fires on release; it walks, crouches, aims (m_lookYaw/m_lookPitch or
// SetLookDir), pulls nearby items in (AutoPickup), shows messages through MessageHud and saves to a ZPackage.
using System.Collections.Generic;
using UnityEngine;

public partial class Player : Humanoid
{
    public static Player m_localPlayer;
    public static readonly List<Player> s_players = new List<Player>();
    public const int SaveVersion = 1;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public Skills m_skills;
    public long m_playerID;
    public string m_playerName = "";
    public bool m_pvp;
    public bool m_crouchToggled;
    public bool m_teleporting;
    public float m_autoPickupRange = 2f;
    public int m_autoPickupMask;
    public float m_runSpeed = 7f;
    public float m_crouchSpeed = 2f;
    public float m_speed = 4f;
    public float m_lookYaw;
    public float m_lookPitch;
    public GameObject m_hovering;
    public float m_maxInteractDistance = 5f;

    public Vector3 m_moveInput;
    public bool m_attack, m_attackHold, m_secondaryAttack, m_run, m_autoRun;

    public static List<Player> GetAllPlayers() => s_players;

    public override void Awake()
    {
        base.Awake();
        m_skills = GetComponent<Skills>();
        m_customData = new Dictionary<string, string>();
        if (m_autoPickupMask == 0) m_autoPickupMask = LayerMask.GetMask("item");
        Vector3 forward = transform.forward;
        m_lookYaw = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
        m_lookPitch = 0f;
        if (!s_players.Contains(this)) s_players.Add(this);
    }

    public override void OnDestroy()
    {
        s_players.Remove(this);
        if (m_localPlayer == this) m_localPlayer = null;
        base.OnDestroy();
    }

    public override void Update()
    {
        float dt = Time.deltaTime;
        if (this == m_localPlayer && !IsDead())
        {
            if (GameCamera.instance != null) GameCamera.instance.UpdateCamera();
            UpdateHover();
            if (TakeInput())
            {
                if (ZInput.GetButtonDown("Use")) Interact(m_hovering, false, ZInput.GetKey(KeyCode.LeftAlt));
                Vector3 move = Vector3.zero;
                if (ZInput.GetButton("Forward")) move.z += 1f;
                if (ZInput.GetButton("Backward")) move.z -= 1f;
                if (ZInput.GetButton("Left")) move.x -= 1f;
                if (ZInput.GetButton("Right")) move.x += 1f;
                SetControls(move, ZInput.GetButtonDown("Attack"), ZInput.GetButton("Attack"), ZInput.GetButtonDown("SecondaryAttack"),
                    ZInput.GetButton("SecondaryAttack"), ZInput.GetButtonDown("Block"), ZInput.GetButton("Block"), ZInput.GetButtonDown("Jump"),
                    ZInput.GetButtonDown("Crouch"), ZInput.GetButton("Run"), ZInput.GetButtonDown("AutoRun"), ZInput.GetButtonDown("Dodge"));
            }
            else SetControls(Vector3.zero, false, false, false, false, false, false, false, false, false, false, false);
            UpdateMovement(dt);
            UpdateAttackInput(dt);
        }
        base.Update();
        if (this == m_localPlayer && !IsDead()) AutoPickup(dt);
    }

    public void SetControls(Vector3 movedir, bool attack, bool attackHold, bool secondaryAttack, bool secondaryAttackHold, bool block, bool blockHold,
        bool jump, bool crouch, bool run, bool autoRun, bool dodge)
    {
        m_moveInput = movedir;
        m_attack = attack;
        m_attackHold = attackHold;
        m_secondaryAttack = secondaryAttack;
        m_run = run;
        if (autoRun) m_autoRun = !m_autoRun;
        if (crouch) m_crouchToggled = !m_crouchToggled;
        if (run && movedir.sqrMagnitude > 0f) m_crouchToggled = false;
    }

    public void UpdateMovement(float dt)
    {
        Vector3 input = m_moveInput;
        if (m_autoRun && input.sqrMagnitude == 0f) input = Vector3.forward;
        Quaternion yaw = Quaternion.Euler(0f, m_lookYaw, 0f);
        transform.rotation = yaw;
        m_moveDir = input.sqrMagnitude > 0f ? yaw * input.normalized : Vector3.zero;
        if (m_moveDir.sqrMagnitude == 0f || IsDrawingBow() && m_run) return;
        float speed = IsCrouching() ? m_crouchSpeed : m_run ? m_runSpeed : m_speed;
        // This stub moves the transform straight along m_moveDir, so colliders and slopes don't
        // stop it; the game's player moves through its physics body instead.
        transform.position += m_moveDir * (speed * dt);
    }

    // Bow weapons draw while attack is held and shoot on release; other weapons attack on the press. A secondary press
    // uses the weapon's secondary attack when it has one.
    public void UpdateAttackInput(float dt)
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        Attack primary = weapon?.m_shared?.m_attack;
        if (primary != null && primary.m_bowDraw)
        {
            if (m_attackHold && !InAttack())
            {
                if (m_attackDrawTime < 0f) m_attackDrawTime = 0f;
                else m_attackDrawTime += dt;
            }
            else if (m_attackDrawTime >= 0f)
            {
                if (!m_attackHold) StartAttack(null, false);
                m_attackDrawTime = -1f;
            }
        }
        else
        {
            m_attackDrawTime = -1f;
            if (m_attack || m_attackHold && !InAttack() && m_timeSinceLastAttack > 0.2f) StartAttack(null, false);
        }
        if (m_secondaryAttack && HaveSecondaryAttack(weapon)) StartAttack(null, true);
    }

    // What the player looks at from the camera: the object within reach to use, and any creature on the line.
    public void UpdateHover()
    {
        m_hovering = null;
        Vector3 origin = GameCamera.instance != null ? GameCamera.instance.transform.position : GetEyePoint();
        int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "item", "character", "character_net",
            "character_noenv", "vehicle", "terrain");
        RaycastHit best = default;
        bool found = false;
        foreach (RaycastHit hit in Physics.RaycastAll(origin, GetLookDir(), 50f, mask, QueryTriggerInteraction.Collide))
            if (hit.collider != null && !hit.collider.transform.IsChildOf(transform) && (!found || hit.distance < best.distance)) { best = hit; found = true; }
        if (!found) return;
        GameObject go = Projectile.FindHitObject(best.collider);
        Character creature = go != null ? go.GetComponent<Character>() : null;
        if (creature != null && EnemyHud.instance != null && !creature.IsPlayer() &&
            Vector3.Distance(transform.position, creature.transform.position) <= EnemyHud.instance.m_maxShowDistance)
            EnemyHud.instance.ShowHud(creature);
        if (Vector3.Distance(GetEyePoint(), best.point) <= m_maxInteractDistance) m_hovering = go;
    }

    // Use on what is looked at: a container opens, a turret is loaded, an item is picked up.
    public void Interact(GameObject go, bool hold, bool alt)
    {
        if (go == null || InAttack()) return;
        // This stub knows only containers, turrets and items to use; the game looks up any
        // Interactable component on the object and calls that.
        Container container = go.GetComponentInParent<Container>();
        if (container != null) { container.Interact(this, hold, alt); return; }
        Turret turret = go.GetComponentInParent<Turret>();
        if (turret != null) { turret.Interact(this, hold, alt); return; }
        ItemDrop drop = go.GetComponentInParent<ItemDrop>();
        if (drop != null && !hold) Pickup(drop.gameObject, true, false);
    }

    public void AutoPickup(float dt)
    {
        if (IsTeleporting() || m_inventory == null) return;
        Vector3 center = transform.position + Vector3.up;
        foreach (Collider collider in Physics.OverlapSphere(center, m_autoPickupRange, m_autoPickupMask))
        {
            ItemDrop drop = collider.attachedRigidbody != null ? collider.attachedRigidbody.GetComponent<ItemDrop>() : collider.GetComponentInParent<ItemDrop>();
            if (drop == null || !drop.m_autoPickup || !drop.CanPickup()) continue;
            if (!m_inventory.CanAddItem(drop.m_itemData)) continue;
            Vector3 to = center - drop.transform.position;
            if (to.magnitude < 0.5f) { Pickup(drop.gameObject); continue; }
            drop.transform.position += to.normalized * Mathf.Min(to.magnitude, 15f * dt);
        }
    }

    public override bool IsPlayer() => true;
    public override bool IsPVPEnabled() => m_pvp;
    public void SetPVP(bool enabled) { m_pvp = enabled; if (m_nview != null && m_nview.IsValid()) m_nview.GetZDO().Set("pvp", enabled); }
    public bool InInterior() => transform.position.y > 3000f;
    public override bool IsCrouching() => m_crouchToggled && !IsDead();
    public bool IsTeleporting() => m_teleporting;
    /// <summary>
    /// Always false in this stub, where the game's player reports true while an intro or cutscene
    /// animation plays.
    /// </summary>
    public bool InCutscene() => false;
    /// <summary>
    /// The game's check also blocks input while chat, the console, text input or other panels are
    /// open; this stub checks only death, inventory, menu and map.
    /// </summary>
    public bool TakeInput() => !IsDead() && !InventoryGui.IsVisible() && !Menu.IsVisible() && !Minimap.IsOpen();
    public Skills GetSkills() => m_skills;

    public long GetPlayerID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetLong("playerID", m_playerID) : m_playerID;
    public string GetPlayerName() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetString("playerName", m_playerName) : m_playerName;
    public override string GetHoverName() => GetPlayerName();

    public void SetPlayerID(long playerID, string name)
    {
        m_playerID = playerID;
        m_playerName = name ?? "";
        if (m_nview == null || !m_nview.IsValid()) return;
        m_nview.GetZDO().Set("playerID", playerID);
        m_nview.GetZDO().Set("playerName", m_playerName);
    }

    public override Vector3 GetLookDir() => Quaternion.Euler(m_lookPitch, m_lookYaw, 0f) * Vector3.forward;

    public override void SetLookDir(Vector3 dir)
    {
        if (dir.sqrMagnitude < 0.0001f) return;
        dir.Normalize();
        m_lookYaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        m_lookPitch = -Mathf.Asin(Mathf.Clamp(dir.y, -1f, 1f)) * Mathf.Rad2Deg;
        m_lookDir = dir;
        transform.rotation = Quaternion.Euler(0f, m_lookYaw, 0f);
    }

    public void LookAt(Vector3 point) => SetLookDir(point - GetEyePoint());

    public override float GetSkillLevel(Skills.SkillType skill)
    {
        float level = m_skills != null ? m_skills.GetSkillLevel(skill) : 0f;
        m_seman?.ModifySkillLevel(skill, ref level);
        return level;
    }

    // Seen by creatures: halved when crouching.
    public float GetStealthFactor()
    {
        // The game works stealth out from light and the sneak skill; this stub uses fixed numbers,
        // so a run gives 1.5, which Clamp01 cuts to 1 unless status effects lower it.
        float factor = IsCrouching() ? 0.5f : 1f;
        if (m_moveDir.sqrMagnitude > 0f && m_run && !IsCrouching()) factor *= 1.5f;
        float stealth = factor;
        m_seman?.ModifyStealth(factor, ref stealth);
        return Mathf.Clamp01(stealth);
    }

    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (this != m_localPlayer || MessageHud.instance == null) return;
        MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }

    public override void ShowPickupMessage(ItemDrop.ItemData item, int amount)
    {
        if (item == null) return;
        Message(MessageHud.MessageType.TopLeft, "$msg_added " + item.m_shared.m_name, amount, item.GetIcon());
    }

    public void OnSpawned(bool spawnValkyrie)
    {
        // spawnValkyrie is ignored in this stub, where the game sends the valkyrie ride when it is
        // true.
        m_teleporting = false;
    }

    public override void OnDeath()
    {
        AbortAttack();
        UnequipAllItems();
        base.OnDeath();
    }

    public void Save(ZPackage pkg)
    {
        // This stub's record holds only version, health, custom data, inventory and skills, while
        // the game's also keeps stamina, known recipes and food, among more.
        pkg.Write(SaveVersion);
        pkg.Write(GetMaxHealth());
        pkg.Write(GetHealth());
        pkg.Write(m_customData.Count);
        foreach (KeyValuePair<string, string> pair in m_customData) { pkg.Write(pair.Key); pkg.Write(pair.Value ?? ""); }
        m_inventory.Save(pkg);
        pkg.Write(m_skills != null);
        if (m_skills != null) m_skills.Save(pkg);
    }

    public void Load(ZPackage pkg)
    {
        int version = pkg.ReadInt();
        if (version > SaveVersion) return;
        float maxHealth = pkg.ReadSingle();
        float health = pkg.ReadSingle();
        m_customData.Clear();
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++) { string key = pkg.ReadString(); m_customData[key] = pkg.ReadString(); }
        UnequipAllItems();
        m_inventory.Load(pkg);
        if (pkg.ReadBool() && m_skills != null) m_skills.Load(pkg);
        SetMaxHealth(maxHealth);
        SetHealth(Mathf.Max(1f, health));
        EquipInventoryItems();
    }
}
