/*
 * Makes a secondary bow shot bounce from each character it hits to the nearest valid character in
 * range. Input, start gating, attack tagging and ammo payment follow the same Harmony pattern as
 * MultiShot, keyed by a RicochetProfile. After the burst, the spawned arrow gets a BounceState.
 * When that arrow hits a character, OnHit takes the state, finds the closest visible target, and
 * spawns a new arrow toward it with one bounce fewer. All arrows of one chain share a single Hit
 * set, so no character is picked twice as a bounce target.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace Vikings_Archer;

internal static class RicochetAbility
{
    private static readonly HashSet<Player> DrawingPlayers = new();
    private static readonly ConditionalWeakTable<Attack, RicochetProfile> ActiveAttacks = new();
    private static readonly ConditionalWeakTable<Projectile, BounceState> BouncingArrows = new();
    /// <summary>
    /// A buffer shared by every overlap query, so only the first 128 colliders in range are
    /// considered.
    /// </summary>
    private static readonly Collider[] TargetHits = new Collider[128];
    /// <summary>
    /// Bounce arrows fly at least this fast, even when the first arrow was slower.
    /// </summary>
    private const float MinBounceSpeed = 30.0f;
    /// <summary>
    /// Bounce arrows start this far from the hit point, along the direction to the new target.
    /// </summary>
    private const float SpawnOffset = 0.6f;

    /// <summary>
    /// Never changed after creation. Each bounce makes a new state that shares the same Hit set and
    /// has one bounce fewer.
    /// </summary>
    private sealed class BounceState
    {
        internal readonly HashSet<Character> Hit;
        internal readonly int BouncesLeft;
        internal readonly float Range;
        internal readonly float Falloff;
        internal readonly float Speed;

        internal BounceState(HashSet<Character> hit, int bouncesLeft, float range, float falloff, float speed)
        {
            Hit = hit;
            BouncesLeft = bouncesLeft;
            Range = range;
            Falloff = falloff;
            Speed = speed;
        }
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
            if (!AbilityProfiles.TryGetRicochet(__instance, currentWeapon, out RicochetProfile profile))
            {
                DrawingPlayers.Remove(__instance);
                return;
            }

            // Unlike MultiShot, this passes requireProjectile: true.
            AbilityInput.HandleDrawControls(
                __instance,
                currentWeapon,
                DrawingPlayers,
                AbilityCooldown.Ricochet,
                profile.ArrowCost,
                requireProjectile: true,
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
        private static bool Prefix(Humanoid __instance, ref bool secondaryAttack, ref bool __result)
        {
            if (__instance is not Player player)
            {
                return true;
            }

            ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
            if (!AbilityProfiles.TryGetRicochet(__instance, weapon, out _))
            {
                return true;
            }

            if (!AbilityInput.ShouldBlockStart(player, weapon, DrawingPlayers, AbilityCooldown.Ricochet, ref secondaryAttack))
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

            if (!AbilityProfiles.TryGetRicochet(__instance, __instance.GetCurrentWeapon(), out RicochetProfile profile))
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
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(Attack __instance, ref ItemDrop.ItemData ammoItem, ref bool __result)
        {
            if (!ActiveAttacks.TryGetValue(__instance, out RicochetProfile profile))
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

            // Passes true where MultiShot passes false; otherwise payment and cooldown are handed
            // over the same way.
            __result = AbilityAmmo.TryPayForAttack(
                __instance,
                player,
                weapon,
                profile.ArrowCost,
                true,
                AbilityCooldown.Ricochet,
                profile.Cooldown,
                ref ammoItem,
                out _);
            return false;
        }
    }

    [HarmonyPatch(typeof(Attack), "FireProjectileBurst")]
    private static class Patch_Attack_FireProjectileBurst
    {
        /// <summary>
        /// The burst fires normally, and only the arrow it spawned is recorded. Its speed is raised
        /// to at least 30, so a speed of 20 becomes 30 for every bounce.
        /// </summary>
        private static void Postfix(Attack __instance)
        {
            if (!ActiveAttacks.TryGetValue(__instance, out RicochetProfile profile))
            {
                return;
            }

            GameObject spawned = __instance.GetWeapon()?.m_lastProjectile;
            if (spawned == null || !spawned.TryGetComponent(out Projectile projectile))
            {
                return;
            }

            float speed = Mathf.Max(MinBounceSpeed, projectile.m_vel.magnitude);
            BouncingArrows.Remove(projectile);
            BouncingArrows.Add(projectile, new BounceState(
                new HashSet<Character>(),
                profile.Bounces,
                profile.BounceRange,
                profile.DamageFalloff,
                speed));
        }
    }

    [HarmonyPatch(typeof(Projectile), "OnHit")]
    private static class Patch_Projectile_OnHit
    {
        private static void Postfix(Projectile __instance, Collider collider, Vector3 hitPoint)
        {
            if (!BouncingArrows.TryGetValue(__instance, out BounceState state))
            {
                return;
            }

            // The state is consumed on any hit, so each arrow bounces at most once, including when
            // it strikes terrain or has no bounces left.
            BouncingArrows.Remove(__instance);
            // Bounces 2 gives the first arrow (2), then bounce arrows carrying 1 and 0; the arrow
            // carrying 0 ends the chain.
            if (collider == null || state.BouncesLeft <= 0)
            {
                return;
            }

            if (__instance.m_owner is not Player player)
            {
                return;
            }

            GameObject hitObject = Projectile.FindHitObject(collider);
            Character struck = hitObject != null ? hitObject.GetComponent<Character>() : null;
            if (struck == null)
            {
                return;
            }

            // Added before the search, so the struck character cannot be chosen as the next
            // target.
            state.Hit.Add(struck);

            Character target = FindNextTarget(player, hitPoint, state);
            if (target == null)
            {
                return;
            }

            SpawnBounce(__instance, player, hitPoint, target, state);
        }
    }

    /// <summary>
    /// Picks the closest character whose centre is within range and has no Solid-layer obstruction
    /// on the straight line from the hit point. It skips characters already in the Hit set and
    /// those IsValidTarget rejects, and returns null when none qualify.
    /// </summary>
    private static Character FindNextTarget(Player player, Vector3 from, BounceState state)
    {
        Character best = null;
        float bestDistance = float.MaxValue;
        int count = Physics.OverlapSphereNonAlloc(from, state.Range, TargetHits, AbilityLayers.Characters, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count; i++)
        {
            Collider hitCollider = TargetHits[i];
            if (hitCollider == null)
            {
                continue;
            }

            Character candidate = hitCollider.GetComponentInParent<Character>();
            if (candidate == null || state.Hit.Contains(candidate) || !AbilityTargets.IsValidTarget(player, candidate))
            {
                continue;
            }

            Vector3 point = candidate.GetCenterPoint();
            float distance = Vector3.Distance(from, point);
            // The sphere query also matches colliders that only touch the range, so the centre
            // distance is checked again. Candidates no closer than the current best skip the more
            // costly linecast.
            if (distance > state.Range || distance >= bestDistance)
            {
                continue;
            }

            if (Physics.Linecast(from, point, AbilityLayers.Solid, QueryTriggerInteraction.Ignore))
            {
                continue;
            }

            best = candidate;
            bestDistance = distance;
        }

        return best;
    }

    /// <summary>
    /// Spawns a bounce arrow from the source arrow's ammo prefab. Its damage is the source's
    /// original hit data scaled by 1 - Falloff, so a falloff of 0.25 turns 40 into 30.
    /// </summary>
    private static void SpawnBounce(
        Projectile source,
        Player player,
        Vector3 from,
        Character target,
        BounceState state)
    {
        ItemDrop.ItemData ammo = source.m_ammo;
        GameObject projectilePrefab = ammo?.m_shared?.m_attack?.m_attackProjectile;
        if (projectilePrefab == null || source.m_originalHitData == null)
        {
            return;
        }

        Vector3 direction = (target.GetCenterPoint() - from).normalized;
        // Stops when the target's centre coincides with the hit point, since there is then no
        // direction to fly.
        if (direction.sqrMagnitude < 0.01f)
        {
            return;
        }

        Vector3 spawnPoint = from + (direction * SpawnOffset);
        GameObject go = Object.Instantiate(
            projectilePrefab,
            spawnPoint,
            Quaternion.LookRotation(direction, Vector3.up));
        if (!go.TryGetComponent(out Projectile projectile))
        {
            return;
        }

        HitData hitData = source.m_originalHitData.Clone();
        hitData.m_damage.Modify(1.0f - state.Falloff);
        hitData.m_point = spawnPoint;
        hitData.m_dir = direction;

        // The given player owns the bounce arrow, which flies at the chain's fixed speed.
        projectile.Setup(player, direction * state.Speed, source.m_hitNoise, hitData, source.m_weapon, ammo);
        // Passing the same Hit set lets the exclusion list grow along the whole chain.
        BouncingArrows.Add(projectile, new BounceState(
            state.Hit,
            state.BouncesLeft - 1,
            state.Range,
            state.Falloff,
            state.Speed));
    }
}
