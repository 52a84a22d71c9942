// Stand-in for the extended player inventory plugin (not the real plugin): its BepInEx plugin, its API of named custom
// slots, and its rule that one utility item is equipped at a time (UtilityExclusivity), enforced when one is equipped.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using UnityEngine;

namespace AzuExtendedPlayerInventory
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class AzuExtendedPlayerInventoryPlugin : BaseUnityPlugin
    {
        public const string ModGUID = "Azumatt.AzuExtendedPlayerInventory";
        public const string ModName = "AzuExtendedPlayerInventory";
        public const string ModVersion = "1.0.0";

        public static AzuExtendedPlayerInventoryPlugin instance;
        private readonly HashSet<ItemDrop.ItemData> seenUtility = new HashSet<ItemDrop.ItemData>();

        private void Awake()
        {
            instance = this;
            API.Slots.Clear();
        }

        // Watches the local player's equipped utility items; a newly equipped one is kept and the others unequipped.
        private void Update()
        {
            Player player = Player.m_localPlayer;
            if (player == null) { seenUtility.Clear(); return; }
            List<ItemDrop.ItemData> equipped = AzuEPI.Game.Slots.UtilityExclusivity.EquippedUtilityItems(player);
            ItemDrop.ItemData added = equipped.LastOrDefault(item => !seenUtility.Contains(item));
            if (added != null) AzuEPI.Game.Slots.UtilityExclusivity.Enforce(player, added);
            seenUtility.Clear();
            seenUtility.UnionWith(AzuEPI.Game.Slots.UtilityExclusivity.EquippedUtilityItems(player));
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }

    public class SlotInfo
    {
        public string Name;
        public Func<Player, ItemDrop.ItemData> GetItem;
    }

    public static class API
    {
        internal static readonly List<SlotInfo> Slots = new List<SlotInfo>();

        public static bool IsLoaded() => AzuExtendedPlayerInventoryPlugin.instance != null;

        public static bool AddSlot(string slotName, Func<Player, ItemDrop.ItemData> getItem, Func<ItemDrop.ItemData, bool> isValid, int index = -1)
        {
            if (!IsLoaded() || string.IsNullOrEmpty(slotName) || getItem == null || isValid == null) return false;
            if (Slots.Any(slot => slot.Name == slotName)) return false;
            var info = new SlotInfo { Name = slotName, GetItem = getItem };
            if (index < 0 || index >= Slots.Count) Slots.Add(info);
            else Slots.Insert(index, info);
            return true;
        }

        public static bool RemoveSlot(string slotName) => Slots.RemoveAll(slot => slot.Name == slotName) > 0;

        public static IReadOnlyList<SlotInfo> GetSlots() => Slots.ToList();

        public static ItemDrop.ItemData GetSlotItem(Player player, string slotName) =>
            Slots.FirstOrDefault(slot => slot.Name == slotName)?.GetItem(player);
    }
}

namespace AzuEPI.Game.Slots
{
    public static class UtilityExclusivity
    {
        public static List<ItemDrop.ItemData> EquippedUtilityItems(Player player)
        {
            var items = player.GetInventory().GetAllItems()
                .Where(item => item != null && item.m_equipped && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Utility).ToList();
            if (player.m_utilityItem != null && !items.Contains(player.m_utilityItem)) items.Add(player.m_utilityItem);
            return items;
        }

        // Unequips every other utility item the player has equipped, keeping `keep`.
        public static void Enforce(Player player, ItemDrop.ItemData keep)
        {
            if (player == null) return;
            foreach (ItemDrop.ItemData item in EquippedUtilityItems(player))
                if (!ReferenceEquals(item, keep)) player.UnequipItem(item, false);
        }
    }
}
