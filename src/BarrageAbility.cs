/*
 * Implements a barrage. While the secondary attack is drawn, a marker previews the aim point. When
 * the attack starts, that point and the profile are stored against the Attack. When the game asks
 * that Attack to use ammo, the arrow cost is paid, the cooldown starts and a coroutine drops
 * arrows on the area, and the normal projectile burst is skipped. DrawingPlayers is shared with
 * AbilityInput, and barrages are refused indoors.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace Vikings_Archer;

internal static class BarrageAbility
{
    private static readonly HashSet<Player> DrawingPlayers = new HashSet<Player>();
    /// <summary>
    /// A ConditionalWeakTable drops entries once their Attack is collected, so finished attacks
    /// need no explicit cleanup.
    /// </summary>
    private static readonly ConditionalWeakTable<Attack, BarrageAttackState> ActiveAttacks =
        new ConditionalWeakTable<Attack, BarrageAttackState>();

    private const string BlockedHereToken = "$varcher_barrage_blocked_here";
    /// <summary>
    /// Arrows spawn 35 units above their impact point and move at 65, so a flight takes about 0.54
    /// s; this time is used to lead moving targets.
    /// </summary>
    internal const float SpawnHeight = 35f;
    internal const float ArrowVelocity = 65f;
    internal const float Duration = 3f;
    /// <summary>
    /// StartDelay plus Duration, 5 s in all, is also the lifetime of a promoted marker.
    /// </summary>
    internal const float StartDelay = 2f;
    private const float AimRayDistance = 120f;

    /// <summary>
    /// Only the height is replaced, using the terrain height at that spot; without a ZoneSystem
    /// instance the point is returned unchanged.
    /// </summary>
    internal static Vector3 GetGroundPoint(Vector3 point)
    {
        if (ZoneSystem.instance != null)
            point.y = ZoneSystem.instance.GetGroundHeight(point);
        return point;
    }

    /// <summary>
    /// Casts a ray from the camera up to 120 units on the Aim layers. A hit within MaxCastRange
    /// horizontally is used as it is. A farther hit is pulled back along its horizontal direction
    /// to MaxCastRange and dropped to the ground: with a range of 30 and a hit 50 away, the point
    /// lands 30 away in the same direction.
    /// </summary>
    private static Vector3 GetAimPoint(Player player, BarrageProfile profile)
    {
        Vector3 origin = player.transform.position;
        if (GameCamera.instance != null)
        {
            Transform cameraTransform = GameCamera.instance.transform;
            if (Physics.Raycast(cameraTransform.position, cameraTransform.forward,
                out RaycastHit hit, AimRayDistance, AbilityLayers.Aim, QueryTriggerInteraction.Ignore))
            {
                Vector3 offset = hit.point - origin;
                offset.y = 0f;
                return offset.magnitude <= profile.MaxCastRange
                    ? hit.point
                    : GetGroundPoint(origin + offset.normalized * profile.MaxCastRange);
            }
        }

        // With no camera or no hit, the flattened look direction is used at full range. A
        // near-vertical look leaves almost nothing after flattening, so the body's forward
        // direction is used instead.
        Vector3 direction = player.GetLookDir();
        direction.y = 0f;
        if (direction.sqrMagnitude < 0.01f)
            direction = player.transform.forward;
        return GetGroundPoint(origin + direction.normalized * profile.MaxCastRange);
    }

    /// <summary>
    /// Removes the marker and the drawing flag together so they stay in step.
    /// </summary>
    private static void CancelDraw(Player player)
    {
        BarrageMarker.DestroyPreviewMarker(player);
        DrawingPlayers.Remove(player);
    }

    [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
    private static class Patch_Player_SetControls
    {
        private static void Prefix(Player __instance,
            ref bool attack, ref bool attackHold, ref bool secondaryAttack,
            ref bool secondaryAttackHold, ref bool block, ref bool blockHold)
        {
            ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
            if (!AbilityProfiles.TryGetBarrage(__instance, weapon, out BarrageProfile profile))
            {
                CancelDraw(__instance);
                return;
            }

            // Indoors, the message is shown only on the press, and all inputs are cleared so no
            // attack or block goes through.
            if ((secondaryAttack || secondaryAttackHold) && __instance.InInterior())
            {
                if (secondaryAttack)
                    __instance.Message(MessageHud.MessageType.Center, BlockedHereToken);
                CancelDraw(__instance);
                AbilityInput.Block(ref attack, ref attackHold, ref secondaryAttack,
                    ref secondaryAttackHold, ref block, ref blockHold);
                return;
            }

            bool drawing = AbilityInput.HandleDrawControls(__instance, weapon, DrawingPlayers,
                AbilityCooldown.Barrage, profile.ArrowCost, true,
                ref attack, ref attackHold, ref secondaryAttack,
                ref secondaryAttackHold, ref block, ref blockHold);

            // The marker follows the aim while drawing. After a plain release the player is still
            // marked as drawing, so the marker is kept for the attack start to promote.
            if (drawing)
                BarrageMarker.UpdatePreviewMarker(__instance, profile, GetAimPoint(__instance, profile));
            else if (!DrawingPlayers.Contains(__instance))
                BarrageMarker.DestroyPreviewMarker(__instance);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.OnDestroy))]
    private static class Patch_Player_OnDestroy
    {
        /// <summary>
        /// Clears the static state for a player that is being destroyed.
        /// </summary>
        private static void Prefix(Player __instance) => CancelDraw(__instance);
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack),
        new[] { typeof(Character), typeof(bool) })]
    private static class Patch_Humanoid_StartAttack
    {
        private static bool Prefix(Humanoid __instance, ref bool secondaryAttack, ref bool __result)
        {
            if (!(__instance is Player player))
                return true;
            ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
            if (!AbilityProfiles.TryGetBarrage(__instance, weapon, out _))
                return true;
            // ShouldBlockStart may set secondaryAttack to true for a drawing player; because it is
            // passed by ref, the original method and the postfix see that value. The start is
            // refused while on cooldown, or for a secondary attack indoors.
            if (!AbilityInput.ShouldBlockStart(player, weapon, DrawingPlayers, AbilityCooldown.Barrage,
                ref secondaryAttack) && !(secondaryAttack && player.InInterior()))
                return true;
            CancelDraw(player);
            __result = false;
            return false;
        }

        private static void Postfix(Humanoid __instance, bool secondaryAttack, bool __result)
        {
            if (!(__instance is Player player))
                return;
            // The drawing flag is cleared on every start, whether it succeeds or fails.
            bool wasDrawing = DrawingPlayers.Remove(player);
            if (!__result)
            {
                BarrageMarker.DestroyPreviewMarker(player);
                return;
            }
            // Only secondary starts, or starts that follow a draw, become barrages.
            if (!secondaryAttack && !wasDrawing)
                return;
            if (!AbilityProfiles.TryGetBarrage(__instance, __instance.GetCurrentWeapon(), out BarrageProfile profile))
                return;
            Attack attack = __instance.m_currentAttack;
            if (attack == null)
                return;

            // The previewed point is used, so the barrage lands where the marker showed; without a
            // marker the aim is computed again.
            if (!BarrageMarker.TryGetPreviewPoint(player, out Vector3 center))
                center = GetAimPoint(player, profile);
            // ConditionalWeakTable.Add throws on an existing key, so any earlier entry for this
            // Attack is removed first.
            ActiveAttacks.Remove(attack);
            ActiveAttacks.Add(attack, new BarrageAttackState(profile, center));
            BarrageMarker.PromotePreviewMarker(player, profile, center);
        }
    }

    [HarmonyPatch(typeof(Attack), nameof(Attack.UseAmmo))]
    private static class Patch_Attack_UseAmmo
    {
        /// <summary>
        /// Handles only attacks registered as barrages. Paying here replaces the game's own ammo
        /// use, because returning false skips the original. A failed payment makes UseAmmo report
        /// false.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(Attack __instance,
            ref ItemDrop.ItemData ammoItem, ref bool __result)
        {
            if (!ActiveAttacks.TryGetValue(__instance, out BarrageAttackState state))
                return true;
            if (!(__instance.m_character is Player player))
                return true;
            ItemDrop.ItemData weapon = __instance.GetWeapon();
            if (weapon == null)
                return true;

            BarrageProfile profile = state.Profile;
            if (!AbilityAmmo.TryPayForAttack(__instance, player, weapon, profile.ArrowCost, true,
                AbilityCooldown.Barrage, profile.Cooldown, ref ammoItem, out AbilityAmmoContext context))
            {
                __result = false;
                return false;
            }

            __instance.m_damageMultiplier *= profile.DamageMultiplier;
            // Targets are taken at release; the coroutine adds any that enter the area later.
            List<Character> targets = BarrageProjectiles.FindTargetsInArea(player, state.Center, profile);
            player.StartCoroutine(BarrageProjectiles.SpawnBarrageRoutine(player, weapon, context,
                __instance, profile, state.Center, targets));
            __result = true;
            return false;
        }
    }

    [HarmonyPatch(typeof(Attack), nameof(Attack.FireProjectileBurst))]
    private static class Patch_Attack_FireProjectileBurst
    {
        /// <summary>
        /// Skipping the burst for barrage attacks means only the arrows from the coroutine are
        /// fired.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(Attack __instance)
            => !ActiveAttacks.TryGetValue(__instance, out _);
    }
}
