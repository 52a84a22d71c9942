/*
 * Turns the bow's secondary attack into a fan of arrows when AbilityProfiles yields a MultiShot
 * profile for the player's weapon. The SetControls prefix hands input to AbilityInput while
 * DrawingPlayers tracks the player. The StartAttack postfix tags the started secondary Attack with
 * its profile, and the UseAmmo prefix sends payment for tagged attacks to AbilityAmmo. The
 * FireProjectileBurst prefix forces one accurate, damage-scaled arrow, and its postfix splits that
 * arrow into the fan. The fields the prefix overwrites are saved in OriginalBursts and put back by
 * the finalizer.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace Vikings_Archer;

internal static class MultiShotAbility
{
    /// <summary>
    /// Shared with AbilityInput and cleared on a weapon change, on any start attempt and when the
    /// player is destroyed.
    /// </summary>
    private static readonly HashSet<Player> DrawingPlayers = new();
    /// <summary>
    /// A ConditionalWeakTable, so tagged Attack objects can still be collected without explicit
    /// removal.
    /// </summary>
    private static readonly ConditionalWeakTable<Attack, MultiShotProfile> ActiveAttacks = new();
    /// <summary>
    /// A strong dictionary, so the finalizer has to remove every entry after its burst.
    /// </summary>
    private static readonly Dictionary<Attack, BurstState> OriginalBursts = new();

    /// <summary>
    /// The Attack values from before the prefix changed them, plus the weapon's last projectile,
    /// which lets the postfix tell whether a new arrow was spawned.
    /// </summary>
    private sealed class BurstState
    {
        internal GameObject PreviousProjectile;
        internal int Projectiles;
        internal float Accuracy;
        internal float AccuracyMin;
        internal float DamageMultiplier;
    }

    [HarmonyPatch(typeof(Player), "SetControls")]
    private static class Patch_Player_SetControls
    {
        private static void Prefix(
            Player __instance,
            ref bool attack,
            ref bool attackHold,
            ref bool secondaryAttack,
            ref bool secondaryAttackHold,
            ref bool block,
            ref bool blockHold)
        {
            ItemDrop.ItemData currentWeapon = __instance.GetCurrentWeapon();
            // With no profile for the current weapon, tracking stops and the input is left
            // untouched.
            if (!AbilityProfiles.TryGetMultiShot(__instance, currentWeapon, out MultiShotProfile profile))
            {
                DrawingPlayers.Remove(__instance);
                return;
            }

            AbilityInput.HandleDrawControls(
                __instance,
                currentWeapon,
                DrawingPlayers,
                AbilityCooldown.MultiShot,
                profile.ArrowCost,
                requireProjectile: false,
                ref attack,
                ref attackHold,
                ref secondaryAttack,
                ref secondaryAttackHold,
                ref block,
                ref blockHold);
        }
    }

    [HarmonyPatch(typeof(Player), "OnDestroy")]
    private static class Patch_Player_OnDestroy
    {
        private static void Prefix(Player __instance)
        {
            DrawingPlayers.Remove(__instance);
        }
    }

    [HarmonyPatch(typeof(Humanoid), "StartAttack", new[] { typeof(Character), typeof(bool) })]
    private static class Patch_Humanoid_StartAttack
    {
        // Cancels the start, reporting failure, only when ShouldBlockStart says so. That call may
        // also rewrite secondaryAttack before the original method runs.
        private static bool Prefix(Humanoid __instance, ref bool secondaryAttack, ref bool __result)
        {
            if (__instance is not Player player)
            {
                return true;
            }

            ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
            if (!AbilityProfiles.TryGetMultiShot(__instance, weapon, out _))
            {
                return true;
            }

            if (!AbilityInput.ShouldBlockStart(player, weapon, DrawingPlayers, AbilityCooldown.MultiShot, ref secondaryAttack))
            {
                return true;
            }

            __result = false;
            return false;
        }

        private static void Postfix(Humanoid __instance, bool secondaryAttack, bool __result)
        {
            if (__instance is not Player player)
            {
                return;
            }

            // Harmony runs this postfix even when the prefix skipped the original, so tracking
            // ends on every start attempt.
            DrawingPlayers.Remove(player);

            if (!__result || !secondaryAttack)
            {
                return;
            }

            if (!AbilityProfiles.TryGetMultiShot(__instance, __instance.GetCurrentWeapon(), out MultiShotProfile profile))
            {
                return;
            }

            Attack attack = __instance.m_currentAttack;
            if (attack == null)
            {
                return;
            }

            // Remove comes before Add because ConditionalWeakTable.Add throws on a key that is
            // already present.
            ActiveAttacks.Remove(attack);
            ActiveAttacks.Add(attack, profile);
        }
    }

    [HarmonyPatch(typeof(Attack), "UseAmmo")]
    private static class Patch_Attack_UseAmmo
    {
        /// <summary>
        /// Runs ahead of other UseAmmo prefixes. For a tagged attack it replaces the original
        /// entirely, and its result decides whether the shot proceeds.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(Attack __instance, ref ItemDrop.ItemData ammoItem, ref bool __result)
        {
            if (!ActiveAttacks.TryGetValue(__instance, out MultiShotProfile profile))
            {
                return true;
            }

            if (__instance.m_character is not Player player)
            {
                return true;
            }

            ItemDrop.ItemData weapon = __instance.GetWeapon();
            if (weapon == null)
            {
                return true;
            }

            // Passes the profile's arrow cost, the MultiShot cooldown and the profile's cooldown
            // length to AbilityAmmo.
            __result = AbilityAmmo.TryPayForAttack(
                __instance,
                player,
                weapon,
                profile.ArrowCost,
                false,
                AbilityCooldown.MultiShot,
                profile.Cooldown,
                ref ammoItem,
                out _);
            return false;
        }
    }

    [HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
    private static class Patch_Attack_FireProjectileBurst
    {
        private static void Prefix(Attack __instance)
        {
            if (!ActiveAttacks.TryGetValue(__instance, out MultiShotProfile profile))
            {
                return;
            }

            // Saves nothing if a state is already held, so values this prefix has already changed
            // are never stored as originals.
            if (OriginalBursts.ContainsKey(__instance))
            {
                return;
            }

            OriginalBursts[__instance] = new BurstState
            {
                PreviousProjectile = __instance.GetWeapon()?.m_lastProjectile,
                Projectiles = __instance.m_projectiles,
                Accuracy = __instance.m_projectileAccuracy,
                AccuracyMin = __instance.m_projectileAccuracyMin,
                DamageMultiplier = __instance.m_damageMultiplier
            };

            // Fires one arrow with no spread, and the fan is built from it afterwards. The damage
            // multiplier compounds, so 1.0 with a profile value of 0.6 gives 0.6 for this burst.
            __instance.m_projectiles = 1;
            __instance.m_projectileAccuracy = 0.0f;
            __instance.m_projectileAccuracyMin = 0.0f;
            __instance.m_damageMultiplier *= profile.DamageMultiplier;
        }

        private static void Postfix(Attack __instance)
        {
            if (!ActiveAttacks.TryGetValue(__instance, out MultiShotProfile profile))
            {
                return;
            }

            if (!OriginalBursts.TryGetValue(__instance, out BurstState state))
            {
                return;
            }

            // Builds a fan only when the weapon's last projectile changed during the burst,
            // meaning a new arrow was actually spawned.
            GameObject current = __instance.GetWeapon()?.m_lastProjectile;
            if (current == null ||
                current == state.PreviousProjectile ||
                !current.TryGetComponent(out Projectile center))
            {
                return;
            }

            SpreadIntoFan(center, profile.Projectiles, profile.Spread);
        }

        /// <summary>
        /// Harmony runs finalizers even when the original throws, so the Attack always gets its
        /// values back and the saved state is dropped.
        /// </summary>
        private static void Finalizer(Attack __instance)
        {
            if (!OriginalBursts.TryGetValue(__instance, out BurstState state))
            {
                return;
            }

            __instance.m_projectiles = state.Projectiles;
            __instance.m_projectileAccuracy = state.Accuracy;
            __instance.m_projectileAccuracyMin = state.AccuracyMin;
            __instance.m_damageMultiplier = state.DamageMultiplier;
            OriginalBursts.Remove(__instance);
        }
    }

    /// <summary>
    /// Keeps the fired arrow as the first member of the fan and adds count - 1 clones around the
    /// world up axis, angleBetween degrees apart and centred on the original direction. For
    /// example, count 3 with 10 degrees gives -10, 0 and 10. Count 1 gives only 0, so nothing
    /// changes.
    /// </summary>
    private static void SpreadIntoFan(
        Projectile center,
        int count,
        float angleBetween)
    {
        GameObject projectilePrefab = center.m_ammo?.m_shared?.m_attack?.m_attackProjectile;
        HitData hitData = center.m_originalHitData;
        Vector3 baseVelocity = center.m_vel;
        float firstAngle = -(count - 1) * angleBetween * 0.5f;

        AimProjectile(center, Quaternion.AngleAxis(firstAngle, Vector3.up) * baseVelocity);
        // The fired arrow is re-aimed before this check, so with no prefab or hit data it flies
        // alone at the first angle.
        if (projectilePrefab == null || hitData == null)
        {
            return;
        }

        for (int i = 1; i < count; i++)
        {
            Vector3 velocity = Quaternion.AngleAxis(firstAngle + (i * angleBetween), Vector3.up) * baseVelocity;
            GameObject go = Object.Instantiate(
                projectilePrefab,
                center.transform.position,
                Quaternion.LookRotation(velocity, Vector3.up));
            if (!go.TryGetComponent(out Projectile projectile))
            {
                continue;
            }

            // Each extra arrow gets its own clone of the centre arrow's original hit data, along
            // with the same owner, noise, weapon and ammo.
            projectile.Setup(
                center.m_owner,
                velocity,
                center.m_hitNoise,
                hitData.Clone(),
                center.m_weapon,
                center.m_ammo);
        }
    }

    private static void AimProjectile(Projectile projectile, Vector3 velocity)
    {
        projectile.m_vel = velocity;
        // Rotation changes only for a non-trivial velocity, because LookRotation has no meaningful
        // result for a near-zero vector.
        if (velocity.sqrMagnitude > 0.01f)
        {
            projectile.transform.rotation = Quaternion.LookRotation(velocity, Vector3.up);
        }
    }
}
