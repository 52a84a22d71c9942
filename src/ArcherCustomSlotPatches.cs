/*
 * Lets a Player hold items in extra equipment slots kept by ArcherCustomSlot, outside the game's
 * own equipment fields, by patching Humanoid with Harmony. For any item that ArcherCustomSlot.For
 * maps to a slot, the equip and unequip calls are taken over. The slot records the item,
 * m_equipped is set, and for the local player the equipment is rebuilt. Weight, set counts, the
 * equipped check, unequip-all and drop are extended so slot items count like worn gear. Status
 * effects from slot items are tracked per player in AppliedEffects, so each refresh removes what
 * it added last time before adding again.
 */
using System.Collections.Generic;
using HarmonyLib;

namespace Vikings_Archer;

internal static class ArcherCustomSlotPatches
{
    /// <summary>
    /// Scratch list that CollectEquipped reuses on every call. Its contents stay valid only until
    /// the next CollectEquipped call, so callers that loop while nested calls may run copy it
    /// first.
    /// </summary>
    private static readonly List<ItemDrop.ItemData> EquippedBuffer = new();
    /// <summary>
    /// Status effect hashes added for each player's slot items by the last
    /// UpdateEquipmentStatusEffects, kept so they can be removed before reapplying. An entry is
    /// dropped when a player ends up with none, or when the player is destroyed.
    /// </summary>
    private static readonly Dictionary<Player, List<int>> AppliedEffects = new();

    [HarmonyPatch(typeof(Humanoid), "Start")]
    private static class Patch_Humanoid_Start
    {
        /// <summary>
        /// Once a Player starts, each custom slot resyncs its state for that player. Other
        /// humanoids are ignored.
        /// </summary>
        private static void Postfix(Humanoid __instance)
        {
            if (__instance is not Player player)
                return;

            foreach (var slot in ArcherCustomSlot.All)
                slot.Resync(player);
        }
    }

    [HarmonyPatch(typeof(Humanoid), "OnDestroy")]
    private static class Patch_Humanoid_OnDestroy
    {
        /// <summary>
        /// Removes the player's slot state and tracked effect IDs when it is destroyed, so the
        /// static collections do not keep destroyed players.
        /// </summary>
        private static void Postfix(Humanoid __instance)
        {
            if (__instance is not Player player)
                return;

            foreach (var slot in ArcherCustomSlot.All)
                slot.Forget(player);
            AppliedEffects.Remove(player);
        }
    }

    [HarmonyPatch(typeof(Humanoid), "EquipItem")]
    private static class Patch_Humanoid_EquipItem
    {
        /// <summary>
        /// Replaces EquipItem for items that map to a custom slot: returning false skips the
        /// original, and __result reports success. Equipping the item already in the slot only
        /// keeps m_equipped true, with no refresh. Otherwise the previous item is marked unequipped
        /// and replaced; if the slot is the quiver, its container window is closed first. The old
        /// item gets no unequip call of its own, because the single RefreshRuntimeEquipment covers
        /// both items. Non-players and items without a slot go to the game's method.
        /// </summary>
        private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, bool triggerEquipEffects, ref bool __result)
        {
            if (__instance is not Player player)
                return true;

            var slot = ArcherCustomSlot.For(item);
            if (slot == null)
                return true;

            var currentEquipped = slot.GetEquipped(player);
            if (ReferenceEquals(currentEquipped, item))
            {
                item.m_equipped = true;
                __result = true;
                return false;
            }

            if (currentEquipped != null)
            {
                if (ReferenceEquals(slot, ArcherCustomSlot.Quiver))
                    QuiverContainerGui.CloseIfOpen(currentEquipped);

                currentEquipped.m_equipped = false;
            }

            slot.SetEquipped(player, item);
            item.m_equipped = true;
            RefreshRuntimeEquipment(player, item, triggerEquipEffects);

            __result = true;
            return false;
        }
    }

    [HarmonyPatch(typeof(Humanoid), "UnequipItem")]
    private static class Patch_Humanoid_UnequipItem
    {
        /// <summary>
        /// Handles only the item currently held in its slot for this player; any other item goes to
        /// the original. Returns false without acting if an earlier prefix already skipped the
        /// original.
        /// </summary>
        private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item, bool triggerEquipEffects, bool __runOriginal)
        {
            if (!__runOriginal)
                return false;

            if (__instance is not Player player)
                return true;

            var slot = ArcherCustomSlot.For(item);
            if (slot == null)
                return true;

            if (!ReferenceEquals(slot.GetEquipped(player), item))
                return true;

            if (ReferenceEquals(slot, ArcherCustomSlot.Quiver))
                QuiverContainerGui.CloseIfOpen(item);

            slot.SetEquipped(player, null);
            item.m_equipped = false;
            RefreshRuntimeEquipment(player, item, triggerEquipEffects);
            return false;
        }
    }

    [HarmonyPatch(typeof(Humanoid), "IsItemEquiped")]
    private static class Patch_Humanoid_IsItemEquiped
    {
        /// <summary>
        /// Runs only when the game said the item is not equipped and the humanoid is a Player, then
        /// also counts the item held in its custom slot.
        /// </summary>
        private static void Postfix(Humanoid __instance, ItemDrop.ItemData item, ref bool __result)
        {
            if (__result || __instance is not Player)
                return;

            var slot = ArcherCustomSlot.For(item);
            if (slot != null && ReferenceEquals(slot.GetEquipped(__instance), item))
                __result = true;
        }
    }

    [HarmonyPatch(typeof(Humanoid), "GetEquipmentWeight")]
    private static class Patch_Humanoid_GetEquipmentWeight
    {
        /// <summary>
        /// Has no Player check: whatever ArcherCustomSlot.CollectEquipped yields for this humanoid
        /// adds its shared weight to the game's total.
        /// </summary>
        private static void Postfix(Humanoid __instance, ref float __result)
        {
            var list = CollectEquipped(__instance);
            for (var i = 0; i < list.Count; i++)
                __result += list[i].m_shared.m_weight;
        }
    }

    [HarmonyPatch(typeof(Humanoid), "GetSetCount")]
    private static class Patch_Humanoid_GetSetCount
    {
        /// <summary>
        /// Adds each slot item whose set name matches. For example, if the game counts 2 and one
        /// slot item shares the set, the result is 3. A null or empty name returns early, so items
        /// without a set never match it.
        /// </summary>
        private static void Postfix(Humanoid __instance, string setName, ref int __result)
        {
            if (string.IsNullOrEmpty(setName))
                return;

            var list = CollectEquipped(__instance);
            for (var i = 0; i < list.Count; i++)
                if (list[i].m_shared?.m_setName == setName)
                    __result++;
        }
    }

    [HarmonyPatch(typeof(Humanoid), "UnequipAllItems")]
    private static class Patch_Humanoid_UnequipAllItems
    {
        /// <summary>
        /// Runs before the game's own unequip-all. It unequips each slot item through UnequipItem
        /// with effects off. The buffer is copied so the loop stays stable if nested calls refill
        /// EquippedBuffer.
        /// </summary>
        private static void Prefix(Humanoid __instance)
        {
            var list = new List<ItemDrop.ItemData>(CollectEquipped(__instance));
            for (var i = 0; i < list.Count; i++)
                __instance.UnequipItem(list[i], false);
        }
    }

    [HarmonyPatch(typeof(Humanoid), "DropItem")]
    private static class Patch_Humanoid_DropItem
    {
        /// <summary>
        /// Before the game drops the item, its slot is cleared if it holds this item, and the item
        /// is marked unequipped, so the slot no longer lists it after the drop.
        /// </summary>
        private static void Prefix(Humanoid __instance, ItemDrop.ItemData item)
        {
            if (__instance is not Player player)
                return;

            var slot = ArcherCustomSlot.For(item);
            if (slot == null)
                return;

            if (ReferenceEquals(slot, ArcherCustomSlot.Quiver))
                QuiverContainerGui.CloseIfOpen(item);

            slot.ClearIfMatches(player, item);
            item.m_equipped = false;
        }
    }

    [HarmonyPatch(typeof(Humanoid), "UpdateEquipmentStatusEffects")]
    private static class Patch_Humanoid_UpdateEquipmentStatusEffects
    {
        /// <summary>
        /// Runs only for the local player while Game, ZNet and ZDOMan exist. It removes the effects
        /// it added last time, then adds them again from the current slot items. The copy on the
        /// later line is needed because ApplyItemEffects calls GetSetCount, whose postfix clears
        /// and refills EquippedBuffer.
        /// </summary>
        private static void Postfix(Humanoid __instance)
        {
            if (!IsLocalRuntimePlayer(__instance, out var player))
                return;

            var seman = player.m_seman;
            if (seman == null)
                return;

            if (AppliedEffects.TryGetValue(player, out var effectIds))
            {
                foreach (var id in effectIds)
                    seman.RemoveStatusEffect(id, false);
                effectIds.Clear();
            }
            else
            {
                effectIds = new List<int>();
            }

            var equipped = new List<ItemDrop.ItemData>(CollectEquipped(player));
            foreach (var item in equipped)
                ApplyItemEffects(player, seman, item, effectIds);

            if (effectIds.Count > 0)
                AppliedEffects[player] = effectIds;
            else
                AppliedEffects.Remove(player);
        }
    }

    /// <summary>
    /// Returns the shared buffer itself, not a new list.
    /// </summary>
    private static List<ItemDrop.ItemData> CollectEquipped(Humanoid humanoid)
    {
        EquippedBuffer.Clear();
        ArcherCustomSlot.CollectEquipped(humanoid, EquippedBuffer);
        return EquippedBuffer;
    }

    /// <summary>
    /// True only when Game, ZNet and ZDOMan all exist and the humanoid is the local player.
    /// Otherwise player is left null.
    /// </summary>
    private static bool IsLocalRuntimePlayer(Humanoid humanoid, out Player player)
    {
        player = null;
        if (Game.instance == null || ZNet.instance == null || ZDOMan.instance == null)
            return false;
        if (Player.m_localPlayer == null || humanoid != Player.m_localPlayer)
            return false;

        player = Player.m_localPlayer;
        return true;
    }

    /// <summary>
    /// Rebuilds the local player's equipment with SetupEquipment, then plays the item's equip
    /// effect when asked. It does nothing for any other humanoid.
    /// </summary>
    private static void RefreshRuntimeEquipment(Humanoid humanoid, ItemDrop.ItemData item, bool triggerEquipEffects)
    {
        if (!IsLocalRuntimePlayer(humanoid, out var player))
            return;

        player.SetupEquipment();

        if (triggerEquipEffects)
            player.TriggerEquipEffect(item);
    }

    /// <summary>
    /// Adds the equip effect and, once GetSetCount reaches m_setSize, the set effect, both at the
    /// item's quality and keyed by the hash of the effect's name. Each added hash is recorded in
    /// applied. For example, with m_setSize 3 and a count of 2, only the equip effect is added.
    /// </summary>
    private static void ApplyItemEffects(Player player, SEMan seman, ItemDrop.ItemData item, List<int> applied)
    {
        var shared = item.m_shared;
        if (shared == null)
            return;

        if (shared.m_equipStatusEffect != null)
        {
            var id = shared.m_equipStatusEffect.name.GetStableHashCode();
            seman.AddStatusEffect(id, false, item.m_quality);
            applied.Add(id);
        }

        if (shared.m_setStatusEffect == null || string.IsNullOrEmpty(shared.m_setName))
            return;

        if (player.GetSetCount(shared.m_setName) < shared.m_setSize)
            return;

        var setEffectId = shared.m_setStatusEffect.name.GetStableHashCode();
        seman.AddStatusEffect(setEffectId, false, item.m_quality);
        applied.Add(setEffectId);
    }
}
