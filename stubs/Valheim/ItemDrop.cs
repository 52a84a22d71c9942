// Stand-in for the game's ItemDrop (not the real game): an item lying in the world (its ItemData kept in its ZDO) and
// the ItemData/SharedData every carried item has. A prefab's ItemData is the template: instances clone it on Awake and
// share the prefab's SharedData.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public partial class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();
    public ZNetView m_nview;
    public bool m_autoPickup = true;
    public float m_autoPickupDelay = 0.5f;
    public float m_spawnTime;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_spawnTime = Time.time;
        // The field still points at the source's item data after Instantiate: take a copy of our own.
        ItemData template = m_itemData ?? new ItemData();
        m_itemData = template.Clone();
        GameObject prefab = FindPrefab(Utils.GetPrefabName(gameObject));
        ItemDrop prefabDrop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (prefab != null) m_itemData.m_dropPrefab = prefab;
        if (prefabDrop != null && prefabDrop != this && prefabDrop.m_itemData?.m_shared != null) m_itemData.m_shared = prefabDrop.m_itemData.m_shared;
        if (m_nview == null || !m_nview.IsValid()) return;
        ZDO zdo = m_nview.GetZDO();
        if (zdo.GetInt(ZDOVars.s_stack, -1) < 0)
        {
            if (m_nview.IsOwner())
            {
                OnCreateNew(m_itemData);
                Save();
            }
        }
        else Load();
    }

    private static GameObject FindPrefab(string name)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
        if (prefab == null && ZNetScene.instance != null) prefab = ZNetScene.instance.GetPrefab(name);
        return prefab;
    }

    // A fresh item made from a prefab: whole, at the prefab's quality.
    public static void OnCreateNew(ItemData itemData)
    {
        if (itemData == null) return;
        if (itemData.m_quality < 1) itemData.m_quality = 1;
        itemData.m_durability = itemData.GetMaxDurability();
    }

    public void Save()
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(ZDOVars.s_durability, m_itemData.m_durability);
        zdo.Set(ZDOVars.s_stack, m_itemData.m_stack);
        zdo.Set(ZDOVars.s_quality, m_itemData.m_quality);
        zdo.Set(ZDOVars.s_variant, m_itemData.m_variant);
        zdo.Set(ZDOVars.s_crafterID, m_itemData.m_crafterID);
        zdo.Set(ZDOVars.s_crafterName, m_itemData.m_crafterName ?? "");
        zdo.Set(ZDOVars.s_worldLevel, m_itemData.m_worldLevel);
        zdo.Set(ZDOVars.s_pickedUp, m_itemData.m_pickedUp);
        var pkg = new ZPackage();
        Dictionary<string, string> data = m_itemData.m_customData ?? new Dictionary<string, string>();
        pkg.Write(data.Count);
        foreach (KeyValuePair<string, string> pair in data) { pkg.Write(pair.Key); pkg.Write(pair.Value ?? ""); }
        zdo.Set(ZDOVars.s_customData, pkg.GetArray());
    }

    public void Load()
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        ZDO zdo = m_nview.GetZDO();
        m_itemData.m_durability = zdo.GetFloat(ZDOVars.s_durability, m_itemData.m_durability);
        m_itemData.m_stack = zdo.GetInt(ZDOVars.s_stack, m_itemData.m_stack);
        m_itemData.m_quality = zdo.GetInt(ZDOVars.s_quality, m_itemData.m_quality);
        m_itemData.m_variant = zdo.GetInt(ZDOVars.s_variant, m_itemData.m_variant);
        m_itemData.m_crafterID = zdo.GetLong(ZDOVars.s_crafterID, m_itemData.m_crafterID);
        m_itemData.m_crafterName = zdo.GetString(ZDOVars.s_crafterName, m_itemData.m_crafterName);
        m_itemData.m_worldLevel = zdo.GetInt(ZDOVars.s_worldLevel, m_itemData.m_worldLevel);
        m_itemData.m_pickedUp = zdo.GetBool(ZDOVars.s_pickedUp, m_itemData.m_pickedUp);
        byte[] bytes = zdo.GetByteArray(ZDOVars.s_customData);
        if (bytes != null)
        {
            var pkg = new ZPackage(bytes);
            var data = new Dictionary<string, string>();
            int count = pkg.ReadInt();
            for (int i = 0; i < count; i++) { string key = pkg.ReadString(); data[key] = pkg.ReadString(); }
            m_itemData.m_customData = data;
        }
        if (m_itemData.m_dropPrefab == null) m_itemData.m_dropPrefab = FindPrefab(Utils.GetPrefabName(gameObject));
    }

    public bool CanPickup(bool autoPickupDelay = true)
    {
        if (m_nview == null || !m_nview.IsValid()) return true;
        if (autoPickupDelay && Time.time - m_spawnTime < m_autoPickupDelay) return false;
        return m_nview.IsOwner();
    }

    public void SetStack(int stack)
    {
        if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) return;
        m_itemData.m_stack = Mathf.Clamp(stack, 1, Mathf.Max(1, m_itemData.m_shared.m_maxStackSize));
        Save();
    }

    // Puts amount of the item (its whole stack for amount <= 0) into the world as a new object.
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item == null || item.m_dropPrefab == null) return null;
        GameObject go = Instantiate(item.m_dropPrefab, position, rotation);
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop == null) return null;
        ItemData data = item.Clone();
        data.m_equipped = false;
        data.m_dropPrefab = item.m_dropPrefab;
        if (amount > 0) data.m_stack = amount;
        drop.m_itemData = data;
        drop.Save();
        return drop;
    }

    [Serializable]
    public partial class ItemData
    {
        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public int m_worldLevel;
        public long m_crafterID;
        public string m_crafterName = "";
        public bool m_pickedUp;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public GameObject m_lastProjectile;
        public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public SharedData m_shared = new SharedData();

        public enum ItemType
        {
            None = 0, Material = 1, Consumable = 2, OneHandedWeapon = 3, Bow = 4, Shield = 5, Helmet = 6, Chest = 7,
            Ammo = 9, Customization = 10, Legs = 11, Hands = 12, Trophy = 13, TwoHandedWeapon = 14, Torch = 15,
            Misc = 16, Shoulder = 17, Utility = 18, Tool = 19, Attach_Atgeir = 20, Fish = 21, TwoHandedWeaponLeft = 22,
            AmmoNonEquipable = 23, Trinket = 24
        }

        // Same SharedData, own copy of everything else (custom data included).
        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = m_customData != null ? new Dictionary<string, string>(m_customData) : new Dictionary<string, string>();
            return copy;
        }

        public bool IsWeapon()
        {
            ItemType t = m_shared.m_itemType;
            return t == ItemType.OneHandedWeapon || t == ItemType.Bow || t == ItemType.TwoHandedWeapon ||
                   t == ItemType.TwoHandedWeaponLeft || t == ItemType.Torch || t == ItemType.Attach_Atgeir;
        }

        public bool IsEquipable()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.Tool: case ItemType.OneHandedWeapon: case ItemType.TwoHandedWeapon: case ItemType.TwoHandedWeaponLeft:
                case ItemType.Bow: case ItemType.Shield: case ItemType.Helmet: case ItemType.Chest: case ItemType.Legs:
                case ItemType.Shoulder: case ItemType.Ammo: case ItemType.Torch: case ItemType.Utility: case ItemType.Trinket:
                case ItemType.Attach_Atgeir: case ItemType.Hands:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsTwoHanded() => m_shared.m_itemType == ItemType.TwoHandedWeapon || m_shared.m_itemType == ItemType.TwoHandedWeaponLeft || m_shared.m_itemType == ItemType.Bow;
        public int GetMaxStackSize() => Mathf.Max(1, m_shared.m_maxStackSize);
        public float GetWeight() => m_shared.m_weight * m_stack;
        public float GetMaxDurability() => GetMaxDurability(m_quality);
        public float GetMaxDurability(int quality) => m_shared.m_maxDurability + Mathf.Max(0, quality - 1) * m_shared.m_durabilityPerLevel;

        public HitData.DamageTypes GetDamage() => GetDamage(m_quality, m_worldLevel);
        /// <summary>
        /// Both arguments are ignored here, so every quality gives the same copy of the base
        /// damages; the game adds extra damage for each quality level above 1.
        /// </summary>
        public HitData.DamageTypes GetDamage(int quality, float worldLevel) => m_shared.m_damages.Clone();

        /// <summary>
        /// With no icons this gives null, and an out-of-range variant is clamped to the first or
        /// last icon; the game indexes the icon array by the variant directly.
        /// </summary>
        public Sprite GetIcon()
        {
            Sprite[] icons = m_shared.m_icons;
            if (icons == null || icons.Length == 0) return null;
            return icons[Mathf.Clamp(m_variant, 0, icons.Length - 1)];
        }

        public string GetTooltip() => GetTooltip(-1);
        public string GetTooltip(int stackOverride) => GetTooltip(this, m_quality, false, m_worldLevel, stackOverride);

        // Plain English lines for the stats an item of its kind has, after its localized description.
        public static string GetTooltip(ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride = -1)
        {
            if (item == null) return "";
            SharedData s = item.m_shared;
            CultureInfo c = CultureInfo.InvariantCulture;
            var sb = new StringBuilder(Localization.instance.Localize(s.m_description ?? ""));
            void Line(string label, string value) => (sb.Length > 0 ? sb.Append('\n') : sb).Append(label).Append(": ").Append(value);
            int stack = stackOverride >= 0 ? stackOverride : item.m_stack;
            if (!string.IsNullOrEmpty(item.m_crafterName)) Line("Crafted by", item.m_crafterName);
            if (s.m_maxStackSize > 1) Line("Stack", stack + "/" + s.m_maxStackSize);
            Line("Weight", (stackOverride >= 0 ? s.m_weight * stack : item.GetWeight()).ToString("0.0", c));
            if (s.m_useDurability) Line("Durability", Mathf.CeilToInt(crafting ? item.GetMaxDurability(qualityLevel) : item.m_durability) + "/" + Mathf.CeilToInt(item.GetMaxDurability(qualityLevel)));
            if (item.IsWeapon() || s.m_itemType == ItemType.Ammo || s.m_itemType == ItemType.AmmoNonEquipable)
                Line("Damage", item.GetDamage(qualityLevel, worldLevel).ToString());
            if (s.m_equipStatusEffect != null)
            {
                // The equip effect's name, then its own tooltip text.
                if (!string.IsNullOrEmpty(s.m_equipStatusEffect.m_name)) Line("Effect", Localization.instance.Localize(s.m_equipStatusEffect.m_name));
                string effect = Localization.instance.Localize(s.m_equipStatusEffect.GetTooltipString());
                if (effect.Length > 0) sb.Append('\n').Append(effect);
            }
            if (!string.IsNullOrEmpty(s.m_setName) && s.m_setSize > 0) Line("Set", s.m_setName + " (" + s.m_setSize + " pieces)");
            return sb.ToString();
        }

        // Not [Serializable] here, so Instantiate shares it: every item made from one prefab has the same SharedData.
        public partial class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public bool m_questItem;
            public PieceTable m_buildPieces;
            public string m_setName = "";
            public int m_setSize;
            public StatusEffect m_setStatusEffect;
            public StatusEffect m_equipStatusEffect;
            public StatusEffect m_consumeStatusEffect;
            public bool m_useDurability;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public bool m_dodgeable;
            public bool m_blockable;
            public Skills.SkillType m_skillType = Skills.SkillType.Swords;
            public int m_toolTier;
            public HitData.DamageTypes m_damages = new HitData.DamageTypes();
            public float m_attackForce = 30f;
            public float m_backstabBonus = 4f;
            public StatusEffect m_attackStatusEffect;
            public float m_attackStatusEffectChance = 1f;
            public string m_ammoType = "";
            public Attack m_attack;
            public Attack m_secondaryAttack;
        }
    }
}
