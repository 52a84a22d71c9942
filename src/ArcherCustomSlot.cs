using System;
using System.Collections.Generic;

namespace Vikings_Archer;

/// <summary>
/// Custom equipment slot for the extended player inventory: matches items by prefab name prefix and
/// caches the equipped item per player, resyncing from the inventory when the cache is stale.
/// </summary>
internal sealed class ArcherCustomSlot
{
    /// <summary>
    /// Prefixes are matched case-sensitively against the prefab name without clone suffix.
    /// </summary>
    internal static readonly ArcherCustomSlot Manual = new("$varcher_slot_manual", "RD_instructions_");
    internal static readonly ArcherCustomSlot Quiver = new("$varcher_slot_quiver", "RDA_quiver_");
    internal static readonly ArcherCustomSlot[] All = { Manual, Quiver };

    internal readonly string SlotName;
    private readonly string _prefabPrefix;
    /// <summary>
    /// A cached null means a known empty slot; entries stay until Forget.
    /// </summary>
    private readonly Dictionary<Player, ItemDrop.ItemData?> _equipped = new();

    private ArcherCustomSlot(string slotName, string prefabPrefix)
    {
        SlotName = slotName;
        _prefabPrefix = prefabPrefix;
    }

    /// <summary>The slot an item belongs to, if any.</summary>
    internal static ArcherCustomSlot? For(ItemDrop.ItemData? item)
    {
        // Manual is tested before Quiver, so an item matching both goes to Manual.
        for (int i = 0; i < All.Length; i++)
        {
            if (All[i].Matches(item))
                return All[i];
        }

        return null;
    }

    /// <summary>Compares the drop prefab's name, without clone suffix, against the slot's prefix.</summary>
    internal bool Matches(ItemDrop.ItemData? item)
    {
        if (item?.m_dropPrefab == null)
            return false;

        return Utils.GetPrefabName(item.m_dropPrefab.name).StartsWith(_prefabPrefix, StringComparison.Ordinal);
    }

    internal ItemDrop.ItemData? GetEquipped(Humanoid? humanoid)
    {
        if (humanoid is not Player player)
            return null;

        // A cached null is trusted without rescanning; a cached item is rechecked each call and a
        // rescan follows once it is unequipped or gone from the inventory.
        if (_equipped.TryGetValue(player, out ItemDrop.ItemData? item) && (item is null || IsValid(player, item)))
            return item;

        return Resync(player);
    }

    internal void SetEquipped(Player player, ItemDrop.ItemData? item)
    {
        _equipped[player] = item;
    }

    internal void ClearIfMatches(Player player, ItemDrop.ItemData? item)
    {
        // Clears only when the same instance is cached, so removing another item never empties the
        // slot.
        if (_equipped.TryGetValue(player, out ItemDrop.ItemData? current) && ReferenceEquals(current, item))
            _equipped[player] = null;
    }

    internal void Forget(Player player)
    {
        _equipped.Remove(player);
    }

    /// <summary>Finds the first equipped matching item in the player's inventory and caches it.</summary>
    internal ItemDrop.ItemData? Resync(Player player)
    {
        ItemDrop.ItemData? found = null;
        Inventory inventory = player.GetInventory();
        if (inventory is not null)
        {
            foreach (ItemDrop.ItemData? item in inventory.GetAllItems())
            {
                if (item is null || !item.m_equipped || !Matches(item))
                    continue;

                // The first equipped match wins; further matches are ignored.
                found = item;
                break;
            }
        }

        _equipped[player] = found;
        return found;
    }

    private bool IsValid(Player player, ItemDrop.ItemData item)
    {
        if (!item.m_equipped || !Matches(item))
            return false;

        Inventory inventory = player.GetInventory();
        return inventory is not null && inventory.ContainsItem(item);
    }

    /// <summary>Adds the items equipped in all custom slots of a player.</summary>
    internal static void CollectEquipped(Humanoid humanoid, List<ItemDrop.ItemData?> items)
    {
        if (humanoid is not Player)
            return;

        for (int i = 0; i < All.Length; i++)
        {
            ItemDrop.ItemData? item = All[i].GetEquipped(humanoid);
            if (item is not null)
                items.Add(item);
        }
    }
}
