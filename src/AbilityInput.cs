/*
 * Turns a bow's secondary attack input into the trigger for a drawn ability. The first time it
 * sees a weapon's shared data, it clones the primary attack into the secondary slot and remembers
 * that data. While secondary is pressed or held, HandleDrawControls checks the cooldown and
 * arrows, marks the player as drawing and rewrites the input into a primary attack.
 * ShouldBlockStart and the StartAttack prefix then decide whether a secondary attack may start.
 * Each ability passes its own drawing set and cooldown.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Vikings_Archer;

internal static class AbilityInput
{
    /// <summary>
    /// Keyed by shared item data, so every item that uses the same shared data is configured only
    /// once.
    /// </summary>
    private static readonly HashSet<ItemDrop.ItemData.SharedData> ConfiguredWeapons =
        new HashSet<ItemDrop.ItemData.SharedData>();

    internal static void EnsureSecondaryAttack(ItemDrop.ItemData weapon)
    {
        ItemDrop.ItemData.SharedData shared = weapon.m_shared;
        if (shared?.m_attack == null)
            return;
        // HashSet.Add returns false for a repeat, so the clone happens once; later changes to
        // m_attack do not reach the secondary copy.
        if (!ConfiguredWeapons.Add(shared))
            return;
        shared.m_secondaryAttack = shared.m_attack.Clone();
    }

    internal static bool HandleDrawControls(Player player, ItemDrop.ItemData weapon,
        HashSet<Player> drawingPlayers, AbilityCooldown cooldown, int arrowCost,
        bool requireProjectile, ref bool attack, ref bool attackHold,
        ref bool secondaryAttack, ref bool secondaryAttackHold,
        ref bool block, ref bool blockHold)
    {
        EnsureSecondaryAttack(weapon);
        if (!secondaryAttack && !secondaryAttackHold)
        {
            // With no secondary input, any other attack or block input ends a draw. A plain
            // release of secondary leaves the player marked as drawing so the attack that follows
            // can still count as the ability.
            if (attack || attackHold || block || blockHold)
                drawingPlayers.Remove(player);
            return false;
        }

        // The last argument passes secondaryAttack as showMessage, so the message appears only on
        // the press, not on every held frame. Failing either check clears all inputs so nothing
        // fires.
        if (cooldown.IsOnCooldown(player, out _) ||
            !AbilityAmmo.HasEnough(player, weapon, arrowCost, requireProjectile, secondaryAttack))
        {
            drawingPlayers.Remove(player);
            Block(ref attack, ref attackHold, ref secondaryAttack,
                ref secondaryAttackHold, ref block, ref blockHold);
            return false;
        }

        drawingPlayers.Add(player);
        // Secondary press and hold become primary press and hold, and blocking is cleared.
        RedirectToPrimary(ref attack, ref attackHold, ref secondaryAttack,
            ref secondaryAttackHold, ref block, ref blockHold);
    return true;
    }

    /// <summary>
    /// A start with no secondary flag from a player still marked as drawing is treated as
    /// secondary, so the cooldown check also covers the redirected primary attack. Returns true
    /// only for a secondary start while on cooldown.
    /// </summary>
    internal static bool ShouldBlockStart(Player player, ItemDrop.ItemData weapon,
        HashSet<Player> drawingPlayers, AbilityCooldown cooldown, ref bool secondaryAttack)
    {
        EnsureSecondaryAttack(weapon);
        if (!secondaryAttack && drawingPlayers.Contains(player))
            secondaryAttack = true;
        return secondaryAttack && cooldown.IsOnCooldown(player, out _);
    }

    internal static void Block(ref bool attack, ref bool attackHold,
        ref bool secondaryAttack, ref bool secondaryAttackHold,
        ref bool block, ref bool blockHold)
    {
        attack = false;
        attackHold = false;
        secondaryAttack = false;
        secondaryAttackHold = false;
        block = false;
        blockHold = false;
    }

    private static void RedirectToPrimary(ref bool attack, ref bool attackHold,
        ref bool secondaryAttack, ref bool secondaryAttackHold,
        ref bool block, ref bool blockHold)
    {
        attack = secondaryAttack;
        attackHold = secondaryAttackHold;
        secondaryAttack = false;
        secondaryAttackHold = false;
        block = false;
        blockHold = false;
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack),
        new[] { typeof(Character), typeof(bool) })]
    private static class Patch_Humanoid_StartAttack
    {
        // For a player whose weapon was configured here, a secondary attack is refused
        // (StartAttack returns false) unless a profile grants a draw ability. Every other case
        // runs the original.
        private static bool Prefix(Humanoid __instance, bool secondaryAttack, ref bool __result)
        {
            if (!secondaryAttack || !(__instance is Player player))
                return true;
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            ItemDrop.ItemData.SharedData shared = weapon?.m_shared;
            if (shared == null || !ConfiguredWeapons.Contains(shared))
                return true;
            if (AbilityProfiles.HasDrawAbility(player, weapon))
                return true;

            __result = false;
            return false;
        }
    }
}
