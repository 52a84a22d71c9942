/*
 * Chooses targets for barrage arrows and spawns them. FindTargetsInArea takes the valid characters
 * at release. The coroutine waits StartDelay, then spawns ArrowCount arrows spread over Duration
 * and scans the area again before each one. Each arrow either hunts a target, with chance
 * HuntChance, or falls at a random point in the circle. Hunting arrows go to the targets that have
 * had the fewest arrows so far.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Vikings_Archer;

internal static class BarrageProjectiles
{
    /// <summary>
    /// One shared buffer, so each scan sees at most 512 colliders.
    /// </summary>
    private static readonly Collider[] TargetHits = new Collider[512];
    private const float TargetEdgePadding = 1f;

    internal static List<Character> FindTargetsInArea(Player player, Vector3 center, BarrageProfile profile)
    {
        var targets = new List<Character>();
        AddTargetsInArea(player, center, profile, targets, new HashSet<Character>());
        return targets;
    }

    private static void AddTargetsInArea(Player player, Vector3 center, BarrageProfile profile,
        List<Character> targets, HashSet<Character> known)
    {
        // The 1-unit padding widens the area: an AreaRadius of 8 searches out to 9.
        float searchRadius = profile.AreaRadius + TargetEdgePadding;
        int count = Physics.OverlapSphereNonAlloc(center, searchRadius, TargetHits,
            AbilityLayers.Characters, QueryTriggerInteraction.Ignore);

        for (int i = 0; i < count; i++)
        {
            Collider hit = TargetHits[i];
            if (hit == null)
                continue;
            // Colliders on child objects map to their owning character, and the known set stops a
            // character with several colliders from being added twice.
            Character target = hit.GetComponentInParent<Character>();
            if (target == null || known.Contains(target) ||
                !AbilityTargets.IsValidTarget(player, target))
                continue;

            // A collider can touch the sphere while the character's position lies outside it, so
            // the position's horizontal distance must also be within the search radius.
            Vector3 offset = target.transform.position - center;
            offset.y = 0f;
            if (offset.magnitude > searchRadius)
                continue;

            known.Add(target);
            targets.Add(target);
        }
    }

    internal static IEnumerator SpawnBarrageRoutine(Player player, ItemDrop.ItemData weapon,
        AbilityAmmoContext ammoContext, Attack attack, BarrageProfile profile,
        Vector3 center, List<Character> targets)
    {
        // Without a projectile prefab the routine ends and no arrows spawn.
        if (ammoContext.ProjectilePrefab == null)
            yield break;

        yield return new WaitForSeconds(BarrageAbility.StartDelay);

        int arrowCount = profile.ArrowCount;
        // Arrows are spaced evenly, for example 3 s / 12 arrows = 0.25 s apart. A single arrow
        // needs no interval, and there is no wait after the last arrow.
        var interval = arrowCount > 1 ? new WaitForSeconds(BarrageAbility.Duration / arrowCount) : null;
        // Seeding with the initial targets means later scans add only newcomers.
        var known = new HashSet<Character>(targets);
        var arrowsPerTarget = new Dictionary<Character, int>();
        for (int i = 0; i < arrowCount; i++)
        {
            // A destroyed player compares equal to null, which stops the barrage.
            if (player == null)
                yield break;
            AddTargetsInArea(player, center, profile, targets, known);
            SpawnArrow(player, weapon, ammoContext, attack, profile, center, targets, arrowsPerTarget);
            if (interval != null && i + 1 < arrowCount)
                yield return interval;
        }
    }

    /// <summary>
    /// Walks backwards so RemoveAt can drop destroyed or dead targets without skipping any. Ties on
    /// the fewest arrows are broken by reservoir sampling: the k-th tied target replaces the pick
    /// with chance 1/k, so with three tied targets each is picked with chance 1/3. An empty list
    /// returns null.
    /// </summary>
    private static Character PickTarget(List<Character> targets, Dictionary<Character, int> arrowsPerTarget)
    {
        Character picked = null;
        int fewestArrows = int.MaxValue;
        int ties = 0;
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            Character target = targets[i];
            if (target == null || target.IsDead())
            {
                targets.RemoveAt(i);
                continue;
            }
            int count = arrowsPerTarget.TryGetValue(target, out int c) ? c : 0;
            if (count < fewestArrows)
            {
                picked = target;
                fewestArrows = count;
                ties = 1;
            }
            else if (count == fewestArrows && Random.Range(0, ++ties) == 0)
            {
                picked = target;
            }
        }
        return picked;
    }

    private static Vector3 PickImpactPoint(Vector3 center, BarrageProfile profile,
        List<Character> targets, Dictionary<Character, int> arrowsPerTarget)
    {
        // Only hunting arrows are counted per target. The lead uses horizontal velocity over 35/65
        // s, so a target moving 6 units/s is led by about 3.2 units. The spread is horizontal
        // only, and the height comes from the target's center point.
        if (Random.value < profile.HuntChance && PickTarget(targets, arrowsPerTarget) is Character target)
        {
            arrowsPerTarget[target] =
                (arrowsPerTarget.TryGetValue(target, out int c) ? c : 0) + 1;
            const float arrowFlightTime = BarrageAbility.SpawnHeight / BarrageAbility.ArrowVelocity;
            Vector3 velocity = target.GetVelocity();
            velocity.y = 0f;
            Vector3 predicted = target.GetCenterPoint() + velocity * arrowFlightTime;
            Vector2 spread = Random.insideUnitCircle * profile.AimSpread;
            return new Vector3(predicted.x + spread.x, predicted.y, predicted.z + spread.y);
        }

        // A non-hunting arrow lands at a random point inside the area's disc, dropped to the
        // ground there.
        Vector2 offset = Random.insideUnitCircle * profile.AreaRadius;
        return BarrageAbility.GetGroundPoint(center + new Vector3(offset.x, 0f, offset.y));
    }

    private static void SpawnArrow(Player player, ItemDrop.ItemData weapon,
        AbilityAmmoContext ammoContext, Attack attack, BarrageProfile profile,
        Vector3 center, List<Character> targets, Dictionary<Character, int> arrowsPerTarget)
    {
        Vector3 impactPoint = PickImpactPoint(center, profile, targets, arrowsPerTarget);
        // The arrow starts straight above its impact point, so it always flies straight down; the
        // check below covers a zero-length direction.
        Vector3 start = impactPoint + Vector3.up * BarrageAbility.SpawnHeight;
        Vector3 direction = (impactPoint - start).normalized;
        if (direction.sqrMagnitude < 0.01f)
            direction = Vector3.down;

        GameObject projectileObject = Object.Instantiate(ammoContext.ProjectilePrefab, start,
            Quaternion.LookRotation(direction, Vector3.up));
        HitData hit = AbilityTargets.BuildHitData(player, weapon, ammoContext.Ammo, attack,
            impactPoint, direction);
        // Setup runs only if the spawned object has an IProjectile component. The arrow's noise is
        // the attack's noise plus the ammo's, and the last arrow spawned becomes the weapon's
        // m_lastProjectile.
        projectileObject.GetComponent<IProjectile>()?.Setup(
            player,
            direction * BarrageAbility.ArrowVelocity,
            attack.m_attackHitNoise + ammoContext.HitNoise,
            hit,
            weapon,
            ammoContext.Ammo);
        weapon.m_lastProjectile = projectileObject;
    }
}
