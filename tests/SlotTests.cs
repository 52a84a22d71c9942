/*
 * Checks the manual and quiver slots: each holds one item beside the normal gear, counts toward
 * sets, applies its status effect once and is cleared on drop, unequip-all and player destroy. It
 * also covers the slot cache rules of ArcherCustomSlot and the extended inventory's slots and
 * utility exclusivity. WithArcher gives each test a player holding a bow and runs the optional
 * cleanup before resetting the host, so global changes such as a set name or a destroyed plugin
 * are undone even on failure. Cached and ReinitializeSlots reach into private state and config to
 * watch or rebuild the slots.
 */
using System;
using System.Collections;
using System.Linq;
using AzuEPI.Game.Slots;
using AzuExtendedPlayerInventory;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using Vikings_Archer;
using Xunit;
using static Plugin.Tests.StartedPlugin;
using ItemData = ItemDrop.ItemData;
using Object = UnityEngine.Object;

namespace Plugin.Tests;

public class SlotTests
{
    /// <summary>
    /// Adds without equipping, unlike GiveAndUse, so flags can be set or the item used by hand.
    /// </summary>
    private static ItemData Add(Player player, string prefab) => player.GetInventory().AddItem(prefab, 1, 1, 0, 0L, "");

    private static void Use(Player player, ItemData item) => player.UseItem(player.GetInventory(), item, true);

    private static void WithArcher(Action<Player> run, Action cleanup = null)
    {
        try { run(SpawnArcher()); }
        finally { cleanup?.Invoke(); Host.Reset(); }
    }

    [Fact]
    public void ManualAndQuiverTakeTheirOwnSlots()
    {
        WithArcher(player =>
        {
            // Weight is read after bow and chest, so the two slot items' weights can be checked as
            // added on top.
            ItemData bow = player.GetLeftItem(), chest = GiveAndUse(player, "ArmorLeatherChest");
            float weight = player.GetEquipmentWeight();
            ItemData manual = GiveAndUse(player, "RD_instructions_01"), quiver = GiveAndUse(player, "RDA_quiver_01");
            Assert.True(player.IsItemEquiped(manual) && player.IsItemEquiped(quiver));
            Assert.True(player.IsItemEquiped(bow) && player.IsItemEquiped(chest));
            Assert.Equal(weight + manual.m_shared.m_weight + quiver.m_shared.m_weight, player.GetEquipmentWeight());

            // A second manual takes the slot and unequips the first; using it again empties the
            // slot without touching quiver or bow.
            ItemData second = GiveAndUse(player, "RD_instructions_02");
            Assert.True(player.IsItemEquiped(second));
            Assert.False(manual.m_equipped || player.IsItemEquiped(manual));
            Use(player, second);
            Assert.False(second.m_equipped || player.IsItemEquiped(second));
            Assert.True(player.IsItemEquiped(quiver) && player.IsItemEquiped(bow));
        });
    }

    /// <summary>
    /// Only effects named after a manual are kept, so other effects on the player don't disturb the
    /// comparison.
    /// </summary>
    private static string[] ManualEffects(Player player) =>
        player.m_seman.GetStatusEffects().Select(se => se.name).Where(name => name.StartsWith("SE_RD_instructions_")).ToArray();

    [Fact]
    public void SlotItemsCountInSetsAndApplyTheirEffectOnce()
    {
        ItemData manual = null;
        WithArcher(player =>
        {
            manual = Add(player, "RD_instructions_multishot_02");
            // Set name lives on shared item data, so cleanup clears it to keep it out of later
            // tests.
            manual.m_shared.m_setName = "TestArcherSet";
            Use(player, manual);
            GiveAndUse(player, "RDA_quiver_01");
            Assert.Equal(1, player.GetSetCount("TestArcherSet"));
            // The quiver has no set name, yet the empty name counts nothing.
            Assert.Equal(0, player.GetSetCount(""));
            // Updated twice, yet the effect must appear only once.
            player.UpdateEquipmentStatusEffects();
            player.UpdateEquipmentStatusEffects();
            Assert.Equal(new[] { "SE_RD_instructions_multishot_02" }, ManualEffects(player));

            // Equipping another manual swaps its effect in; unequipping it leaves no manual
            // effect.
            ItemData ricochet = GiveAndUse(player, "RD_instructions_ricochet_03");
            Assert.Equal(new[] { "SE_RD_instructions_ricochet_03" }, ManualEffects(player));
            Use(player, ricochet);
            Assert.Empty(ManualEffects(player));
        }, () => { if (manual != null) manual.m_shared.m_setName = ""; });
    }

    /// <summary>
    /// Reads the private _equipped dictionary and matches keys by reference, bypassing Unity's
    /// overloaded equality.
    /// </summary>
    private static bool Cached(ArcherCustomSlot slot, Player player) =>
        ((IDictionary)AccessTools.Field(typeof(ArcherCustomSlot), "_equipped").GetValue(slot)).Keys.Cast<object>().Any(key => ReferenceEquals(key, player));

    [Fact]
    public void DropUnequipAllAndDestroyEmptyTheSlots()
    {
        WithArcher(player =>
        {
            ItemData manual = GiveAndUse(player, "RD_instructions_01"), quiver = GiveAndUse(player, "RDA_quiver_01");
            // Dropping must clear both the item's flag and the slot cache.
            Assert.True(player.DropItem(player.GetInventory(), quiver, 1));
            Assert.False(quiver.m_equipped);
            Assert.Null(ArcherCustomSlot.Quiver.GetEquipped(player));

            quiver = GiveAndUse(player, "RDA_quiver_02");
            player.UnequipAllItems();
            Assert.False(player.IsItemEquiped(manual) || player.IsItemEquiped(quiver) || manual.m_equipped || quiver.m_equipped);

            // The cache keeps the player after unequip; only destroying the player, which takes
            // effect after a frame, removes it from both slots.
            Assert.True(Cached(ArcherCustomSlot.Manual, player));
            Object.Destroy(player.gameObject);
            Host.Step(1f / 60f);
            Assert.False(Cached(ArcherCustomSlot.Manual, player) || Cached(ArcherCustomSlot.Quiver, player));
        });
    }

    [Fact]
    public void SlotRulesFirstMatchCachedEmptyAndStaleItem()
    {
        WithArcher(player =>
        {
            ItemData first = Add(player, "RD_instructions_01"), second = Add(player, "RD_instructions_02");
            first.m_equipped = second.m_equipped = true;
            // With two manuals flagged equipped, a resync returns the first in inventory order.
            Assert.Same(first, ArcherCustomSlot.Manual.Resync(player));

            // A cached empty slot is trusted; a cached item no longer equipped is rescanned.
            ArcherCustomSlot.Manual.SetEquipped(player, null);
            Assert.Null(ArcherCustomSlot.Manual.GetEquipped(player));
            ArcherCustomSlot.Manual.SetEquipped(player, first);
            first.m_equipped = false;
            Assert.Same(second, ArcherCustomSlot.Manual.GetEquipped(player));
        });
    }

    /// <summary>
    /// Sets both enable flags, removes every archer slot and runs Initialize again, returning the
    /// slot names now present; the flags stay changed until the cleanup calls this with both true.
    /// </summary>
    private static string[] ReinitializeSlots(bool manual, bool quiver)
    {
        Vikings_ArcherPlugin.CE_ManualSlot_Enabled.Value = manual;
        Vikings_ArcherPlugin.CE_QuiverSlot_Enabled.Value = quiver;
        foreach (ArcherCustomSlot slot in ArcherCustomSlot.All) API.RemoveSlot(slot.SlotName);
        ArcherAzuSlots.Initialize();
        return API.GetSlots().Select(slot => slot.Name).ToArray();
    }

    [Fact]
    public void ExtendedInventoryGetsManualAndQuiverSlots()
    {
        WithArcher(player =>
        {
            ItemData manual = GiveAndUse(player, "RD_instructions_01"), quiver = GiveAndUse(player, "RDA_quiver_01");
            Assert.Same(manual, API.GetSlotItem(player, "$varcher_slot_manual"));
            Assert.Same(quiver, API.GetSlotItem(player, "$varcher_slot_quiver"));
            Assert.Equal(new[] { "$varcher_slot_quiver" }, ReinitializeSlots(false, true));
            Assert.Equal(new[] { "$varcher_slot_manual" }, ReinitializeSlots(true, false));

            // Without the extended inventory plugin (its object destroyed) no slot is added.
            Object.Destroy(AzuExtendedPlayerInventoryPlugin.instance);
            // Destroy only takes effect after a frame, so the step comes before reinitializing.
            Host.Step(1f / 60f);
            Assert.Empty(ReinitializeSlots(true, true));
        }, () =>
        {
            // Puts the plugin component back if it was destroyed, then re-adds both slots for
            // later tests.
            if (AzuExtendedPlayerInventoryPlugin.instance == null) Chainloader.ManagerObject.AddComponent<AzuExtendedPlayerInventoryPlugin>();
            ReinitializeSlots(true, true);
        });
    }

    [Fact]
    public void UtilityExclusivityNeverUnequipsManualOrQuiver()
    {
        WithArcher(player =>
        {
            ItemData manual = GiveAndUse(player, "RD_instructions_01"), quiver = GiveAndUse(player, "RDA_quiver_01");
            Host.Step(1f / 60f);
            // As utility items, the extended inventory's exclusivity reaches them.
            Assert.Equal(new[] { manual, quiver }, UtilityExclusivity.EquippedUtilityItems(player));
            // otherBelt stays unequipped, to be passed to Enforce as the newly equipped item.
            ItemData belt = GiveAndUse(player, "BeltStrength"), otherBelt = Add(player, "BeltStrength");
            Host.Step(1f / 60f);
            Assert.True(player.IsItemEquiped(manual) && player.IsItemEquiped(quiver) && player.IsItemEquiped(belt));

            // Enforcing for the quiver keeps the belt; enforcing for another belt unequips the
            // first, and manual and quiver survive both.
            UtilityExclusivity.Enforce(player, quiver);
            Assert.True(player.IsItemEquiped(belt));
            UtilityExclusivity.Enforce(player, otherBelt);
            Assert.False(player.IsItemEquiped(belt));
            Assert.True(player.IsItemEquiped(manual) && player.IsItemEquiped(quiver));

            // A throwing Enforce leaves no kept item behind to block the next unequip or a plain click.
            player.EquipItem(belt);
            // A null inventory makes Enforce throw; afterwards unequipping the belt and a plain
            // use of the manual must still work.
            Inventory inventory = player.m_inventory;
            player.m_inventory = null;
            Assert.ThrowsAny<Exception>(() => UtilityExclusivity.Enforce(player, manual));
            player.m_inventory = inventory;
            player.UnequipItem(belt);
            Use(player, manual);
            Assert.False(player.IsItemEquiped(belt) || player.IsItemEquiped(manual));
        });
    }
}
