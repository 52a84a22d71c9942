// Stand-in for the game's Humanoid (not the real game): a Character with an inventory, equipment slots filled by item
// type, equipment status effects kept through SEMan, attacks started from the current weapon, pickup and drop.
using System.Collections.Generic;
using UnityEngine;

public partial class Humanoid : Character
{
    public Inventory m_inventory;
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public ItemDrop.ItemData m_chestItem;
    public ItemDrop.ItemData m_legItem;
    public ItemDrop.ItemData m_helmetItem;
    public ItemDrop.ItemData m_shoulderItem;
    public ItemDrop.ItemData m_utilityItem;
    public ItemDrop.ItemData m_trinketItem;
    public ItemDrop.ItemData m_ammoItem;
    public Attack m_currentAttack;
    public Attack m_previousAttack;
    public float m_timeSinceLastAttack = 999f;
    public float m_attackDrawTime = -1f;
    public HashSet<StatusEffect> m_equipStatusEffects = new HashSet<StatusEffect>();
    public VisEquipment m_visEquipment;
    public ZSyncAnimation m_zanim;
    public CharacterAnimEvent m_animEvent;
    public EffectList m_pickupEffects = new EffectList();
    public EffectList m_equipEffects = new EffectList();

    public override void Awake()
    {
        base.Awake();
        m_visEquipment = GetComponent<VisEquipment>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_animEvent = GetComponentInChildren<CharacterAnimEvent>();
        m_inventory = new Inventory("Inventory", null, 8, 4);
        m_equipStatusEffects = new HashSet<StatusEffect>();
    }

    public virtual void Start() { }

    public override void OnDestroy() => base.OnDestroy();

    public override void Update()
    {
        base.Update();
        float dt = Time.deltaTime;
        m_timeSinceLastAttack += dt;
        UpdateAttack(dt);
    }

    public void UpdateAttack(float dt)
    {
        if (m_currentAttack == null) return;
        m_currentAttack.Update(dt);
        if (m_currentAttack != null && m_currentAttack.IsDone()) m_currentAttack = null;
    }

    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetLeftItem() => m_leftItem;
    public ItemDrop.ItemData GetAmmoItem() => m_ammoItem;

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        if (m_rightItem != null && m_rightItem.IsWeapon()) return m_rightItem;
        if (m_leftItem != null && m_leftItem.IsWeapon() && m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Torch) return m_leftItem;
        if (m_rightItem != null && m_rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Tool) return m_rightItem;
        return null;
    }

    // The equipment slots in one place, for the plain loops below.
    public List<ItemDrop.ItemData> GetEquippedSlotItems()
    {
        var list = new List<ItemDrop.ItemData>();
        foreach (ItemDrop.ItemData item in new[] { m_rightItem, m_leftItem, m_chestItem, m_legItem, m_helmetItem, m_shoulderItem, m_utilityItem, m_trinketItem, m_ammoItem })
            if (item != null && !list.Contains(item)) list.Add(item);
        return list;
    }

    public bool IsItemEquiped(ItemDrop.ItemData item)
    {
        return item != null && GetEquippedSlotItems().Contains(item);
    }

    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return false;
        if (IsItemEquiped(item)) return true;
        if (m_inventory != null && !m_inventory.ContainsItem(item)) return false;
        if (!item.IsEquipable()) return false;
        if (InAttack()) return false;
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.OneHandedWeapon:
            case ItemDrop.ItemData.ItemType.Tool:
            case ItemDrop.ItemData.ItemType.Attach_Atgeir:
                UnequipItem(m_rightItem, false);
                if (m_leftItem != null && m_leftItem.IsTwoHanded()) UnequipItem(m_leftItem, false);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Torch:
                if (m_rightItem == null || m_rightItem.IsTwoHanded()) { UnequipItem(m_rightItem, false); m_rightItem = item; }
                else { UnequipItem(m_leftItem, false); m_leftItem = item; }
                break;
            case ItemDrop.ItemData.ItemType.Shield:
                UnequipItem(m_leftItem, false);
                if (m_rightItem != null && m_rightItem.IsTwoHanded()) UnequipItem(m_rightItem, false);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Bow:
            case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                UnequipItem(m_rightItem, false);
                UnequipItem(m_leftItem, false);
                m_leftItem = item;
                break;
            case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                UnequipItem(m_rightItem, false);
                UnequipItem(m_leftItem, false);
                m_rightItem = item;
                break;
            case ItemDrop.ItemData.ItemType.Chest: UnequipItem(m_chestItem, false); m_chestItem = item; break;
            case ItemDrop.ItemData.ItemType.Legs: UnequipItem(m_legItem, false); m_legItem = item; break;
            case ItemDrop.ItemData.ItemType.Helmet: UnequipItem(m_helmetItem, false); m_helmetItem = item; break;
            case ItemDrop.ItemData.ItemType.Shoulder: UnequipItem(m_shoulderItem, false); m_shoulderItem = item; break;
            case ItemDrop.ItemData.ItemType.Utility: UnequipItem(m_utilityItem, false); m_utilityItem = item; break;
            case ItemDrop.ItemData.ItemType.Trinket: UnequipItem(m_trinketItem, false); m_trinketItem = item; break;
            case ItemDrop.ItemData.ItemType.Ammo: UnequipItem(m_ammoItem, false); m_ammoItem = item; break;
            default: return false;
        }
        item.m_equipped = true;
        SetupEquipment();
        if (triggerEquipEffects) TriggerEquipEffect(item);
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) return;
        bool found = false;
        void Clear(ref ItemDrop.ItemData slot) { if (slot == item) { slot = null; found = true; } }
        Clear(ref m_rightItem); Clear(ref m_leftItem); Clear(ref m_chestItem); Clear(ref m_legItem); Clear(ref m_helmetItem);
        Clear(ref m_shoulderItem); Clear(ref m_utilityItem); Clear(ref m_trinketItem); Clear(ref m_ammoItem);
        if (!found) return;
        item.m_equipped = false;
        if (item.IsWeapon()) { m_attackDrawTime = -1f; }
        SetupEquipment();
        if (triggerEquipEffects) TriggerEquipEffect(item);
    }

    public void UnequipAllItems()
    {
        foreach (ItemDrop.ItemData item in GetEquippedSlotItems()) UnequipItem(item, false);
    }

    // Puts the equipped items (flagged in the inventory, e.g. after a load) back into their slots.
    public void EquipInventoryItems()
    {
        if (m_inventory == null) return;
        foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(m_inventory.GetEquippedItems()))
        {
            item.m_equipped = false;
            EquipItem(item, false);
        }
    }

    public float GetEquipmentWeight()
    {
        float weight = 0f;
        foreach (ItemDrop.ItemData item in GetEquippedSlotItems()) weight += item.m_shared.m_weight;
        return weight;
    }

    public int GetSetCount(string setName)
    {
        if (string.IsNullOrEmpty(setName)) return 0;
        int count = 0;
        foreach (ItemDrop.ItemData item in GetEquippedSlotItems())
            if (item.m_shared.m_setName == setName) count++;
        return count;
    }

    public void SetupEquipment()
    {
        // Only the equipment status effects are refreshed here. The game's SetupEquipment also
        // updates the visible equipment through VisEquipment, but nothing in this stub changes
        // what the character shows.
        UpdateEquipmentStatusEffects();
    }

    // Each equipped item's effect, and each set's effect once enough of it is worn; one copy each, no stacking.
    public void UpdateEquipmentStatusEffects()
    {
        if (m_seman == null) return;
        var wanted = new HashSet<StatusEffect>();
        foreach (ItemDrop.ItemData item in GetEquippedSlotItems())
        {
            ItemDrop.ItemData.SharedData shared = item.m_shared;
            if (shared.m_equipStatusEffect != null) wanted.Add(shared.m_equipStatusEffect);
            if (shared.m_setStatusEffect != null && !string.IsNullOrEmpty(shared.m_setName) && GetSetCount(shared.m_setName) >= shared.m_setSize)
                wanted.Add(shared.m_setStatusEffect);
        }
        foreach (StatusEffect se in m_equipStatusEffects)
            if (!wanted.Contains(se)) m_seman.RemoveStatusEffect(se.NameHash(), true);
        foreach (StatusEffect se in wanted)
            if (!m_equipStatusEffects.Contains(se) || m_seman.GetStatusEffect(se.NameHash()) == null) m_seman.AddStatusEffect(se, false);
        m_equipStatusEffects = wanted;
    }

    public void TriggerEquipEffect(ItemDrop.ItemData item)
    {
        if (item == null) return;
        m_equipEffects.Create(transform.position, Quaternion.identity);
    }

    // As from the inventory: anything with a consume effect is used up; anything else is equipped, or unequipped when it
    // is equipped (EquipItem refuses what has no slot).
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (inventory == null) inventory = m_inventory;
        if (item == null || !inventory.ContainsItem(item)) return;
        if (item.m_shared.m_consumeStatusEffect != null && m_seman != null)
        {
            m_seman.AddStatusEffect(item.m_shared.m_consumeStatusEffect, true);
            inventory.RemoveOneItem(item);
            return;
        }
        if (inventory == m_inventory && !InAttack())
        {
            if (IsItemEquiped(item)) UnequipItem(item);
            else EquipItem(item);
        }
    }

    public bool DropItem(Inventory inventory, ItemDrop.ItemData item, int amount)
    {
        if (inventory == null) inventory = m_inventory;
        if (item == null || amount <= 0 || !inventory.ContainsItem(item)) return false;
        amount = Mathf.Min(amount, item.m_stack);
        Vector3 pos = transform.position + transform.forward * 2.5f + Vector3.up * 0.5f;
        ItemDrop drop = ItemDrop.DropItem(item, amount, pos, Quaternion.identity);
        if (drop == null) return false;
        if (IsItemEquiped(item)) UnequipItem(item, false);
        item.m_equipped = false;
        if (amount >= item.m_stack) inventory.RemoveItem(item);
        else inventory.RemoveItem(item, amount);
        return true;
    }

    public bool Pickup(GameObject go, bool autoequip = true, bool autoPickupDelay = true)
    {
        if (go == null || IsDead()) return false;
        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (drop == null || !drop.CanPickup(autoPickupDelay)) return false;
        drop.Load();
        ItemDrop.ItemData item = drop.m_itemData;
        if (item.m_dropPrefab == null && ObjectDB.instance != null) item.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(go));
        if (!m_inventory.CanAddItem(item)) { Message(MessageHud.MessageType.Center, "$msg_noroom"); return false; }
        int stack = item.m_stack;
        item.m_equipped = false;
        if (!m_inventory.AddItem(item)) return false;
        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(go);
        else Destroy(go);
        if (autoequip && item.IsWeapon() && m_rightItem == null && m_leftItem == null && m_inventory.ContainsItem(item)) EquipItem(item);
        m_pickupEffects.Create(transform.position, Quaternion.identity, null, 1f, -1, GetZDOID());
        ShowPickupMessage(item, stack);
        return true;
    }

    public override bool InAttack() => m_currentAttack != null;
    public bool IsDrawingBow() => m_attackDrawTime >= 0f;

    public float GetAttackDrawPercentage()
    {
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        Attack attack = weapon?.m_shared?.m_attack;
        if (attack == null || !attack.m_bowDraw || m_attackDrawTime < 0f) return 0f;
        return attack.m_drawDurationMin <= 0f ? 1f : Mathf.Clamp01(m_attackDrawTime / attack.m_drawDurationMin);
    }

    public static bool HaveAttack(Attack attack) => attack != null && !string.IsNullOrEmpty(attack.m_attackAnimation) && attack.m_attackType != Attack.AttackType.None;
    public bool HaveSecondaryAttack(ItemDrop.ItemData weapon) => weapon?.m_shared != null && HaveAttack(weapon.m_shared.m_secondaryAttack);

    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (InAttack() || IsDead()) return false;
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon?.m_shared == null) return false;
        Attack template = secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (!HaveAttack(template)) return false;
        Attack attack = template.Clone();
        if (!attack.Start(this, m_body, m_zanim, m_animEvent, m_visEquipment, weapon, m_previousAttack, m_timeSinceLastAttack, GetAttackDrawPercentage()))
            return false;
        m_currentAttack = attack;
        m_previousAttack = attack;
        m_timeSinceLastAttack = 0f;
        return true;
    }

    public void AbortAttack()
    {
        m_currentAttack?.Stop();
        m_currentAttack = null;
        m_attackDrawTime = -1f;
    }
}
