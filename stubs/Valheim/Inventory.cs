// Stand-in for the game's Inventory (not the real game): a grid of item stacks that really stacks, moves, weighs, saves
// and loads. Saved form (version 108): int version, ushort count, then per item its prefab name, stack, durability,
// cell, equipped flag, quality, variant, crafter id and name, custom data, world level and picked-up flag. Loading makes
// each item from its prefab in ObjectDB; an unknown prefab or a cell off the grid is left out.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Inventory
{
    public const int CurrentVersion = 108;

    public string m_name = "";
    public Sprite m_bkg;
    public int m_width = 4;
    public int m_height = 4;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    public Action m_onChanged;
    public float m_totalWeight;

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_name = name;
        m_bkg = bkg;
        m_width = w;
        m_height = h;
    }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public int NrOfItems() => m_inventory.Count;
    public bool IsInside(int x, int y) => x >= 0 && y >= 0 && x < m_width && y < m_height;

    private static bool SameKind(ItemDrop.ItemData a, ItemDrop.ItemData b) =>
        a != null && b != null && a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality && a.m_worldLevel == b.m_worldLevel;

    // Room left in the stacks already holding this kind of item.
    private int FreeStackSpace(ItemDrop.ItemData item)
    {
        int free = 0;
        foreach (ItemDrop.ItemData stack in m_inventory)
            if (!ReferenceEquals(stack, item) && SameKind(stack, item)) free += Mathf.Max(0, item.GetMaxStackSize() - stack.m_stack);
        return free;
    }

    private bool HasRoomFor(ItemDrop.ItemData item, int stack) =>
        FreeStackSpace(item) + GetEmptySlots() * item.GetMaxStackSize() >= stack;

    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (item == null) return false;
        if (stack <= 0) stack = item.m_stack;
        return HasRoomFor(item, stack);
    }

    // The whole stack goes in (filling stacks of its kind first, then empty cells) or nothing does. Where it lands in a
    // cell of its own the item object itself is kept.
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || !HasRoomFor(item, item.m_stack)) return false;
        int remaining = item.m_stack;
        int max = item.GetMaxStackSize();
        if (max > 1)
            foreach (ItemDrop.ItemData stack in m_inventory)
            {
                if (remaining <= 0) break;
                if (ReferenceEquals(stack, item) || !SameKind(stack, item)) continue;
                int take = Mathf.Min(max - stack.m_stack, remaining);
                if (take <= 0) continue;
                stack.m_stack += take;
                remaining -= take;
            }
        while (remaining > 0)
        {
            Vector2i cell = FindEmptySlot(TopFirst(item));
            if (cell.x < 0) break;
            int portion = Mathf.Min(max, remaining);
            remaining -= portion;
            ItemDrop.ItemData placed = remaining > 0 ? item.Clone() : item;
            placed.m_stack = portion;
            placed.m_gridPos = cell;
            m_inventory.Add(placed);
        }
        Changed();
        return true;
    }

    // amount of the item into cell (x, y): a copy into an empty cell, or onto a stack of its kind there with room for it.
    public bool AddItem(ItemDrop.ItemData item, int amount, int x, int y, bool mergeStacks = true)
    {
        if (item == null || amount <= 0 || !IsInside(x, y)) return false;
        ItemDrop.ItemData there = GetItemAt(x, y);
        if (there == null)
        {
            ItemDrop.ItemData copy = item.Clone();
            copy.m_stack = amount;
            copy.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(copy);
        }
        else
        {
            if (!mergeStacks || ReferenceEquals(there, item) || !SameKind(there, item) || there.m_stack + amount > item.GetMaxStackSize()) return false;
            there.m_stack += amount;
        }
        Changed();
        return true;
    }

    // The item itself into an empty cell.
    public bool AddItem(ItemDrop.ItemData item, Vector2i pos)
    {
        if (item == null || !IsInside(pos.x, pos.y) || GetItemAt(pos.x, pos.y) != null) return false;
        item.m_gridPos = pos;
        m_inventory.Add(item);
        Changed();
        return true;
    }

    // A new item made from the prefab of that name in ObjectDB, added as AddItem(item) adds it.
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName, int worldLevel = 0, bool pickedUp = false)
    {
        ItemDrop.ItemData item = NewItem(name);
        if (item == null) return null;
        item.m_stack = Mathf.Max(1, stack);
        item.m_quality = Mathf.Max(1, quality);
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName ?? "";
        item.m_worldLevel = worldLevel;
        item.m_pickedUp = pickedUp;
        ItemDrop.OnCreateNew(item);
        return AddItem(item) ? item : null;
    }

    // A saved item put back into its cell.
    public ItemDrop.ItemData AddItem(string name, int stack, float durability, Vector2i pos, bool equipped, int quality, int variant,
        long crafterID, string crafterName, Dictionary<string, string> customData, int worldLevel, bool pickedUp)
    {
        if (!IsInside(pos.x, pos.y) || GetItemAt(pos.x, pos.y) != null) return null;
        ItemDrop.ItemData item = NewItem(name);
        if (item == null) return null;
        item.m_stack = stack;
        item.m_durability = durability;
        item.m_equipped = equipped;
        item.m_quality = quality;
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName ?? "";
        item.m_customData = customData ?? new Dictionary<string, string>();
        item.m_worldLevel = worldLevel;
        item.m_pickedUp = pickedUp;
        item.m_gridPos = pos;
        m_inventory.Add(item);
        return item;
    }

    private static ItemDrop.ItemData NewItem(string name)
    {
        GameObject prefab = ObjectDB.instance != null && !string.IsNullOrEmpty(name) ? ObjectDB.instance.GetItemPrefab(name) : null;
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null) return null;
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_equipped = false;
        return item;
    }

    public bool RemoveItem(ItemDrop.ItemData item)
    {
        if (item == null || !m_inventory.Remove(item)) return false;
        Changed();
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item, int amount)
    {
        if (item == null || amount <= 0 || !m_inventory.Contains(item)) return false;
        item.m_stack -= Mathf.Min(amount, item.m_stack);
        if (item.m_stack <= 0) m_inventory.Remove(item);
        Changed();
        return true;
    }

    public bool RemoveOneItem(ItemDrop.ItemData item) => RemoveItem(item, 1);

    public void RemoveAll()
    {
        m_inventory.Clear();
        Changed();
    }

    public bool ContainsItem(ItemDrop.ItemData item) => item != null && m_inventory.Contains(item);

    public int CountItems(string name, int quality = -1)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
            if ((name == null || item.m_shared.m_name == name) && (quality < 0 || item.m_quality == quality)) count += item.m_stack;
        return count;
    }

    public ItemDrop.ItemData GetItem(string name, int quality = -1, bool isPrefabName = false)
    {
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            string itemName = isPrefabName ? (item.m_dropPrefab != null ? Utils.GetPrefabName(item.m_dropPrefab) : "") : item.m_shared.m_name;
            if (itemName == name && (quality < 0 || item.m_quality == quality)) return item;
        }
        return null;
    }

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (ItemDrop.ItemData item in m_inventory) if (item.m_gridPos.x == x && item.m_gridPos.y == y) return item;
        return null;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.FindAll(i => i.m_equipped);

    // The first ammo of that ammo type in grid order (of that prefab, when one is named).
    public ItemDrop.ItemData GetAmmoItem(string ammoName, string matchPrefabName = null)
    {
        var items = new List<ItemDrop.ItemData>(m_inventory);
        items.Sort((a, b) => (a.m_gridPos.y * m_width + a.m_gridPos.x).CompareTo(b.m_gridPos.y * m_width + b.m_gridPos.x));
        foreach (ItemDrop.ItemData item in items)
        {
            ItemDrop.ItemData.ItemType type = item.m_shared.m_itemType;
            if (type != ItemDrop.ItemData.ItemType.Ammo && type != ItemDrop.ItemData.ItemType.AmmoNonEquipable && type != ItemDrop.ItemData.ItemType.Consumable) continue;
            if (item.m_shared.m_ammoType != ammoName) continue;
            if (!string.IsNullOrEmpty(matchPrefabName) && (item.m_dropPrefab == null || Utils.GetPrefabName(item.m_dropPrefab) != matchPrefabName)) continue;
            return item;
        }
        return null;
    }

    // Every stack that fits moves over, into its own cell here when that is free.
    public void MoveAll(Inventory fromInventory)
    {
        foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(fromInventory.m_inventory))
        {
            bool moved = GetItemAt(item.m_gridPos.x, item.m_gridPos.y) == null && IsInside(item.m_gridPos.x, item.m_gridPos.y)
                ? AddItem(item, item.m_stack, item.m_gridPos.x, item.m_gridPos.y)
                : AddItem(item);
            if (moved) fromInventory.RemoveItem(item);
        }
        Changed();
    }

    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        if (fromInventory == null || item == null || !AddItem(item)) return false;
        fromInventory.RemoveItem(item);
        Changed();
        return true;
    }

    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        if (fromInventory == null || item == null) return false;
        amount = Mathf.Min(amount, item.m_stack);
        if (!AddItem(item, amount, x, y)) return false;
        fromInventory.RemoveItem(item, amount);
        return true;
    }

    // Items of kinds this inventory already holds move over as far as there is room; equipped items stay.
    public int StackAll(Inventory fromInventory, bool animation = false)
    {
        int moved = 0;
        foreach (ItemDrop.ItemData item in new List<ItemDrop.ItemData>(fromInventory.m_inventory))
        {
            if (item.m_equipped || item.GetMaxStackSize() <= 1 || !m_inventory.Exists(i => SameKind(i, item))) continue;
            int room = FreeStackSpace(item) + GetEmptySlots() * item.GetMaxStackSize();
            int amount = Mathf.Min(room, item.m_stack);
            if (amount <= 0) continue;
            ItemDrop.ItemData part = item.Clone();
            part.m_stack = amount;
            if (!AddItem(part)) continue;
            fromInventory.RemoveItem(item, amount);
            moved += amount;
        }
        return moved;
    }

    public float GetTotalWeight() => m_totalWeight;

    public void UpdateTotalWeight()
    {
        float weight = 0f;
        foreach (ItemDrop.ItemData item in m_inventory) weight += item.GetWeight();
        m_totalWeight = weight;
    }

    public void Changed()
    {
        UpdateTotalWeight();
        m_onChanged?.Invoke();
    }

    public int GetEmptySlots() => Mathf.Max(0, m_width * m_height - CountOccupiedCells());
    public bool HaveEmptySlot() => GetEmptySlots() > 0;

    private int CountOccupiedCells()
    {
        var cells = new HashSet<Vector2i>();
        foreach (ItemDrop.ItemData item in m_inventory) if (IsInside(item.m_gridPos.x, item.m_gridPos.y)) cells.Add(item.m_gridPos);
        return cells.Count;
    }

    // Weapons, tools and gear fill from the top row (the hotbar) down, everything else from the bottom row up.
    public bool TopFirst(ItemDrop.ItemData item)
    {
        ItemDrop.ItemData.ItemType t = item.m_shared.m_itemType;
        return item.IsWeapon() || t == ItemDrop.ItemData.ItemType.Tool || t == ItemDrop.ItemData.ItemType.Shield || t == ItemDrop.ItemData.ItemType.Utility;
    }

    public Vector2i FindEmptySlot(bool topFirst)
    {
        for (int row = 0; row < m_height; row++)
        {
            int y = topFirst ? row : m_height - 1 - row;
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        }
        return new Vector2i(-1, -1);
    }

    public void Save(ZPackage pkg)
    {
        var saved = m_inventory.FindAll(i => i.m_dropPrefab != null);
        pkg.Write(CurrentVersion);
        pkg.Write((ushort)saved.Count);
        foreach (ItemDrop.ItemData item in saved)
        {
            pkg.Write(Utils.GetPrefabName(item.m_dropPrefab));
            pkg.Write(item.m_stack);
            pkg.Write(item.m_durability);
            pkg.Write(item.m_gridPos);
            pkg.Write(item.m_equipped);
            pkg.Write(item.m_quality);
            pkg.Write(item.m_variant);
            pkg.Write(item.m_crafterID);
            pkg.Write(item.m_crafterName ?? "");
            Dictionary<string, string> data = item.m_customData ?? new Dictionary<string, string>();
            pkg.Write(data.Count);
            foreach (KeyValuePair<string, string> pair in data) { pkg.Write(pair.Key); pkg.Write(pair.Value ?? ""); }
            pkg.Write(item.m_worldLevel);
            pkg.Write(item.m_pickedUp);
        }
    }

    // Versions before 108 count the items with an int; the items themselves are read the same way.
    public void Load(ZPackage pkg)
    {
        int version = pkg.ReadInt();
        int count = version >= 108 ? pkg.ReadUShort() : pkg.ReadInt();
        m_inventory.Clear();
        // Every field below is read for every version. The game's Inventory.Load reads some fields
        // only for save versions that have them.
        for (int i = 0; i < count; i++)
        {
            string name = pkg.ReadString();
            int stack = pkg.ReadInt();
            float durability = pkg.ReadSingle();
            Vector2i pos = pkg.ReadVector2i();
            bool equipped = pkg.ReadBool();
            int quality = pkg.ReadInt();
            int variant = pkg.ReadInt();
            long crafterID = pkg.ReadLong();
            string crafterName = pkg.ReadString();
            var data = new Dictionary<string, string>();
            int dataCount = pkg.ReadInt();
            for (int d = 0; d < dataCount; d++) { string key = pkg.ReadString(); data[key] = pkg.ReadString(); }
            int worldLevel = pkg.ReadInt();
            bool pickedUp = pkg.ReadBool();
            if (AddItem(name, stack, durability, pos, equipped, quality, variant, crafterID, crafterName, data, worldLevel, pickedUp) == null)
                Debug.LogWarning("Inventory " + m_name + ": saved item '" + name + "' at " + pos + " could not be loaded");
        }
        Changed();
    }
}
