/*
 * Adds a secondary-attack ability that places a stand of turrets built on the game's Turret
 * component, with each turret's settings stored in its networked ZDO. When the local player
 * presses secondary attack with a weapon that has a sentinel profile, TryPlace checks the cooldown
 * and ammo, consumes the arrows and replaces the player's previous stand. It then spawns one
 * turret at the aimed point and the rest on a ring around it, remembering the spawned ids and the
 * weapon and ammo per player id. Harmony patches on Turret retune each sentinel on Awake, restrict
 * target picking to the placing client with results broadcast by RPC, and build shots from the
 * remembered weapon and ammo. Other patches switch off hover text and item interaction. A
 * SentinelRuntime component on each turret reads the ZDO settings, paces shots and removes the
 * turret when it expires or is no longer held by its placer.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Vikings_Archer
{
    // A stand of sentinels riding the game's own <see cref="Turret"/>, with their
    // own targeting, pace, range and damage.
    internal static class SentinelAbility
    {
        /// <summary>
        /// Sentinels are recognised only by this prefab name, through IsSentinel, so every patch
        /// below leaves other turrets untouched.
        /// </summary>
        internal const string TurretPrefab = "RDA_sentinel_turret";
        internal const string RavenPrefab = "fx_raven_despawn_rd_archer";

        // Custom ZDO vars riding the turret over the network.
        internal const string KeyOwner = "rda_sentinel_owner";
        /// <summary>
        /// The expiry is stored as network time in milliseconds, in a long.
        /// </summary>
        internal const string KeyExpire = "rda_sentinel_expire";
        internal const string KeyInterval = "rda_sentinel_interval";
        internal const string KeyRange = "rda_sentinel_range";
        internal const string KeyDamage = "rda_sentinel_damage";
        internal const string KeySpeed = "rda_sentinel_speed";

        internal const float DefaultArrowSpeed = 40f;

        /// <summary>
        /// ZDOIDs of the stand each player last placed on this client, keyed by player id;
        /// DespawnActive reads and removes an entry before a new stand replaces it.
        /// </summary>
        private static readonly Dictionary<long, List<ZDOID>> ActiveByPlayer = new Dictionary<long, List<ZDOID>>();
        /// <summary>
        /// Weapon and ammo the stand fires with, keyed by player id and overwritten on each
        /// placement; the shoot patch returns without firing when this client holds no entry.
        /// </summary>
        private static readonly Dictionary<long, ShotSource> SourceByPlayer = new Dictionary<long, ShotSource>();
        /// <summary>
        /// Shared hit buffer for the line-of-sight raycast; hits beyond its 16 slots are not
        /// returned.
        /// </summary>
        private static readonly RaycastHit[] LineHits = new RaycastHit[16];

        // Camera hits farther than this from the player fall back to a point
        // just in front of the character.
        private const float MaxPlaceDistance = 20f;
        /// <summary>
        /// Length of the camera ray; FallbackDistance is how far ahead of the character the
        /// fallback point lies.
        /// </summary>
        private const float PlaceRayDistance = 100f;
        private const float FallbackDistance = 2.5f;

        /// <summary>
        /// Ring turrets stand 10 m from the center; each ground ray starts 3 m above its point and
        /// reaches 13 m down in total.
        /// </summary>
        private const float RingRadius = 10f;
        private const float RingRayHeight = 3f;
        private const float RingRayDepth = 10f;

        /// <summary>
        /// Written into the Turret fields of the same names when a sentinel wakes.
        /// </summary>
        private const float FullCircle = 180f;
        private const float TurnRate = 180f;

        /// <summary>
        /// RetargetInterval serves both as the game's near and far update intervals and as the
        /// owner's own retarget timer.
        /// </summary>
        private const float ShootWhenAimDiff = 0.998f;
        private const float RetargetInterval = 0.25f;

        /// <summary>
        /// Holds the weapon and ammo items a stand fires with, captured at placement.
        /// </summary>
        private sealed class ShotSource
        {
            internal readonly ItemDrop.ItemData Weapon;
            internal readonly ItemDrop.ItemData Ammo;

            internal ShotSource(ItemDrop.ItemData weapon, ItemDrop.ItemData ammo)
            {
                Weapon = weapon;
                Ammo = ammo;
            }
        }

        /// <summary>
        /// The cooldown, ammo and prefab checks all run before ammo is consumed, so a missing
        /// prefab costs nothing. After consuming, the old stand is despawned, the new one is
        /// spawned and recorded, and the cooldown starts.
        /// </summary>
        private static void TryPlace(Player player, ItemDrop.ItemData weapon, SentinelProfile profile)
        {
            if (AbilityCooldown.Sentinel.IsOnCooldown(player, out _)) return;
            if (!AbilityAmmo.HasEnough(player, weapon, profile.ArrowCost, true, true)) return;

            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(TurretPrefab) : null;
            if (prefab == null) return;

            // The ammo item from the consume context is what every turret of this stand and its
            // shots use.
            if (!AbilityAmmo.TryConsume(player, weapon, profile.ArrowCost, true, out AbilityAmmoContext ammoContext)) return;

            Vector3 center = FindPlacePoint(player);
            // Facing is flattened to the ground plane; a near-vertical forward falls back to world
            // forward so LookRotation never gets a zero vector.
            Vector3 facing = player.transform.forward;
            facing.y = 0f;
            if (facing.sqrMagnitude < 0.01f) facing = Vector3.forward;
            Quaternion rotation = Quaternion.LookRotation(facing.normalized, Vector3.up);

            long playerId = player.GetPlayerID();
            // The previous stand goes first, so a player has at most one stand recorded here.
            DespawnActive(playerId);

            List<ZDOID> spawned = new List<ZDOID>();
            int count = profile.Count;
            for (int i = 0; i < count; i++)
            {
                // Turret 0 stands at the center and the others share the ring. With a count of 4,
                // ring indexes 0 to 2 of 3 sit 120 degrees apart. A count of 1 never reaches the
                // ring, so the division there never sees zero.
                Vector3 point = i == 0 ? center : GetRingPoint(center, i - 1, count - 1);
                ZDOID uid = SpawnTurret(prefab, point, rotation, playerId, weapon, ammoContext.Ammo, profile);
                // A turret without a ZDO is left out of the list, but its raven still spawns.
                if (uid != ZDOID.None) spawned.Add(uid);
                SpawnRaven(point);
            }

            ActiveByPlayer[playerId] = spawned;
            SourceByPlayer[playerId] = new ShotSource(weapon, ammoContext.Ammo);
            AbilityCooldown.Sentinel.Start(player, weapon, profile.Cooldown);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
        private static class Patch_Player_SetControls
        {
            /// <summary>
            /// Runs for every SetControls call, for remote characters too, and returns at once
            /// unless a secondary attack is pressed or held.
            /// </summary>
            private static void Prefix(
                Player __instance,
                ref bool attack,
                ref bool attackHold,
                ref bool secondaryAttack,
                ref bool secondaryAttackHold,
                ref bool block,
                ref bool blockHold)
            {
                if (!secondaryAttack && !secondaryAttackHold) return;

                ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
                if (!AbilityProfiles.TryGetSentinel(__instance, weapon, out SentinelProfile profile)) return;

                // The press is read before the flags are handed by reference to Block.
                bool cast = secondaryAttack;

                // Both press and hold are handed to Block for any character whose weapon has a
                // sentinel profile.
                AbilityInput.Block(ref attack, ref attackHold, ref secondaryAttack, ref secondaryAttackHold, ref block, ref blockHold);

                // Only a fresh press by the local player places a stand; holding alone does not.
                if (!cast || __instance != Player.m_localPlayer) return;
                TryPlace(__instance, weapon, profile);
            }
        }

        [HarmonyPatch(typeof(Turret), nameof(Turret.Awake))]
        private static class Patch_Turret_Awake
        {
            /// <summary>
            /// Zero attack cooldown leaves the pace to SentinelRuntime. Aim prediction starts at
            /// the default speed until Configure reads the stored one.
            /// </summary>
            private static void Postfix(Turret __instance)
            {
                if (!IsSentinel(__instance)) return;

                __instance.m_horizontalAngle = FullCircle;
                __instance.m_attackCooldown = 0f;
                __instance.m_turnRate = TurnRate;
                __instance.m_shootWhenAimDiff = ShootWhenAimDiff;
                __instance.m_updateTargetIntervalNear = RetargetInterval;
                __instance.m_updateTargetIntervalFar = RetargetInterval;
                SetAimPredictionSpeed(__instance, DefaultArrowSpeed);

                // Guards against adding a second runtime component.
                if (__instance.GetComponent<SentinelRuntime>() == null)
                    __instance.gameObject.AddComponent<SentinelRuntime>();
            }
        }

        // Only the owner's client picks targets; everyone else follows the RPC.
        [HarmonyPatch(typeof(Turret), nameof(Turret.UpdateTarget))]
        private static class Patch_Turret_UpdateTarget
        {
            /// <summary>
            /// Always skips the original for sentinels. Clients other than the placer do nothing
            /// here and get their target only through RPC_SetTarget.
            /// </summary>
            private static bool Prefix(Turret __instance, float dt)
            {
                if (!IsSentinel(__instance)) return true;

                ZNetView nview = __instance.m_nview;
                if (nview == null || !nview.IsValid()) return false;

                Player local = Player.m_localPlayer;
                if (local == null || local.GetPlayerID() != nview.GetZDO().GetLong(KeyOwner, 0L)) return false;

                // Counts down by frame time and resets to 0.25 s, so the owner retargets about
                // four times a second.
                __instance.m_updateTargetTimer -= dt;
                if (__instance.m_updateTargetTimer <= 0f)
                {
                    __instance.m_updateTargetTimer = RetargetInterval;
                    Character target = FindClosestTarget(__instance, local);
                    // Effects and the RPC fire only when the chosen target changes, keeping
                    // network traffic down.
                    if (target != __instance.m_target)
                    {
                        Transform t = __instance.transform;
                        if (target != null)
                            __instance.m_newTargetEffect.Create(t.position, t.rotation);
                        else
                            __instance.m_lostTargetEffect.Create(t.position, t.rotation);

                        nview.InvokeRPC(ZNetView.Everybody, "RPC_SetTarget",
                            target != null ? target.GetZDOID() : ZDOID.None);
                    }
                }

                // Checked every frame, so a dead or vanished target is cleared without waiting for
                // the timer.
                if (__instance.m_haveTarget && (__instance.m_target == null || __instance.m_target.IsDead()))
                    nview.InvokeRPC(ZNetView.Everybody, "RPC_SetTarget", ZDOID.None);

                return false;
            }
        }

        /// <summary>
        /// Writes all settings into the new object's ZDO right after instantiating and returns its
        /// id, or ZDOID.None when there is no ZDO.
        /// </summary>
        private static ZDOID SpawnTurret(
            GameObject prefab,
            Vector3 point,
            Quaternion rotation,
            long playerId,
            ItemDrop.ItemData weapon,
            ItemDrop.ItemData ammo,
            SentinelProfile profile)
        {
            GameObject go = Object.Instantiate(prefab, point, rotation);

            ZNetView nview = go.GetComponent<ZNetView>();
            ZDO zdo = nview != null ? nview.GetZDO() : null;
            if (zdo == null) return ZDOID.None;

            zdo.Set(KeyOwner, playerId);
            // For example, network time 1000.5 s and a 30 s duration store 1030500.
            zdo.Set(KeyExpire, (long)((ZNet.instance.GetTimeSeconds() + profile.Duration) * 1000.0));
            zdo.Set(KeyInterval, profile.FireInterval);
            zdo.Set(KeyRange, profile.Range);
            zdo.Set(KeyDamage, profile.DamageMultiplier);
            // Stores the combined launch speed that the runtime and the shot patch read back.
            zdo.Set(KeySpeed, GetArrowSpeed(weapon, ammo));

            // Also writes the ammo's drop prefab name into the game's own ammo-type var when the
            // ammo has one.
            if (ammo.m_dropPrefab != null)
                zdo.Set(ZDOVars.s_ammoType, Utils.GetPrefabName(ammo.m_dropPrefab));

            return zdo.m_uid;
        }

        // Points spread evenly on a ring around the center, snapped to the
        // ground where the ray finds it.
        private static Vector3 GetRingPoint(Vector3 center, int index, int total)
        {
            // Even angular spacing: total 3 and index 1 give 2π/3, 120 degrees.
            float angle = index * Mathf.PI * 2f / total;
            Vector3 p = center + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * RingRadius;

            // Snaps to the first ground hit on a ray that starts 3 m above the point and reaches
            // 13 m down.
            if (Physics.Raycast(
                p + Vector3.up * RingRayHeight, Vector3.down, out RaycastHit hit,
                RingRayHeight + RingRayDepth,
                AbilityLayers.Ground, QueryTriggerInteraction.Ignore))
                return hit.point;

            // Without a hit, the terrain height is used when the zone system exists; otherwise the
            // center's height is kept.
            if (ZoneSystem.instance != null) p.y = ZoneSystem.instance.GetGroundHeight(p);
            return p;
        }

        /// <summary>
        /// The camera ray reaches 100 m on ground layers but is accepted only within 20 m of the
        /// player. Otherwise the point 2.5 m ahead is snapped down from 5 m above. If that ray also
        /// misses, the unsnapped point is used.
        /// </summary>
        private static Vector3 FindPlacePoint(Player player)
        {
            GameCamera cam = GameCamera.instance;
            if (cam != null)
            {
                Transform cameraTransform = cam.transform;
                if (Physics.Raycast(cameraTransform.position, cameraTransform.forward, out RaycastHit hit, PlaceRayDistance,
                    AbilityLayers.Ground, QueryTriggerInteraction.Ignore))
                {
                    if (Vector3.Distance(player.transform.position, hit.point) <= MaxPlaceDistance)
                        return hit.point;
                }
            }

            Vector3 fallback = player.transform.position + player.transform.forward * FallbackDistance;
            if (Physics.Raycast(fallback + Vector3.up * 5f, Vector3.down, out RaycastHit groundHit,
                MaxPlaceDistance, AbilityLayers.Ground, QueryTriggerInteraction.Ignore))
                return groundHit.point;

            return fallback;
        }

        private static void DespawnActive(long playerId)
        {
            // The entry is removed before the scene check, so the list is dropped even when no
            // scene exists.
            if (!ActiveByPlayer.TryGetValue(playerId, out List<ZDOID> previous)) return;
            ActiveByPlayer.Remove(playerId);

            ZNetScene scene = ZNetScene.instance;
            if (scene == null) return;

            foreach (ZDOID uid in previous)
            {
                GameObject go = scene.FindInstance(uid);
                if (go == null) continue;

                ZNetView nview = go.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) continue;

                // Every turret found and valid gets a raven at its spot, and this client claims
                // ownership before destroying it through the scene.
                SpawnRaven(go.transform.position);
                nview.ClaimOwnership();
                scene.Destroy(go);
            }
        }

        /// <summary>
        /// Plain local Instantiate, not networked; nothing happens when the prefab is missing.
        /// </summary>
        internal static void SpawnRaven(Vector3 position)
        {
            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(RavenPrefab) : null;
            if (prefab != null)
                Object.Instantiate(prefab, position, Quaternion.identity);
        }

        /// <summary>
        /// Replaces the turret's m_lastAmmo with a bare item that carries only a projectile
        /// velocity, clamped to at least 1.
        /// </summary>
        internal static void SetAimPredictionSpeed(Turret turret, float speed)
        {
            turret.m_lastAmmo = new ItemDrop.ItemData
            {
                m_shared = new ItemDrop.ItemData.SharedData
                {
                    m_attack = new Attack { m_projectileVel = Mathf.Max(1f, speed) }
                }
            };
        }

        /// <summary>
        /// Weapon speed plus ammo speed, with ammo skipped when it has no attack. For example, 60 +
        /// 5 gives 65, and a zero total becomes 1.
        /// </summary>
        private static float GetArrowSpeed(ItemDrop.ItemData weapon, ItemDrop.ItemData ammo)
        {
            float speed = weapon.m_shared.m_attack.m_projectileVel;
            Attack ammoAttack = ammo.m_shared?.m_attack;
            if (ammoAttack != null) speed += ammoAttack.m_projectileVel;
            return Mathf.Max(1f, speed);
        }

        /// <summary>
        /// GetPrefabName lets spawned clones match the prefab name.
        /// </summary>
        internal static bool IsSentinel(Component component)
        {
            return Utils.GetPrefabName(component.gameObject) == TurretPrefab;
        }

        /// <summary>
        /// Skips AnimalsVeg, targets AbilityTargets rejects and sleeping AI. Distance is measured
        /// from the turret's base and line of sight from its eye, and the nearest wins, with ties
        /// keeping the earlier one. The range check runs before the costlier raycast.
        /// </summary>
        private static Character FindClosestTarget(Turret turret, Player owner)
        {
            Vector3 origin = turret.transform.position;
            Vector3 eye = turret.m_eye.transform.position;
            float range = turret.m_viewDistance;

            Character best = null;
            float bestDistance = float.MaxValue;

            foreach (Character character in Character.GetAllCharacters())
            {
                if (character == null || character.GetFaction() == Character.Faction.AnimalsVeg) continue;
                if (!AbilityTargets.IsValidTarget(owner, character)) continue;

                BaseAI ai = character.GetBaseAI();
                if (ai != null && ai.IsSleeping()) continue;

                float distance = Vector3.Distance(origin, character.transform.position);
                if (distance > range || distance >= bestDistance) continue;
                if (IsBlocked(turret.transform, eye, character.GetCenterPoint())) continue;

                best = character;
                bestDistance = distance;
            }

            return best;
        }

        /// <summary>
        /// Casts from the eye to the target's center on the solid layers. Colliders under the
        /// turret's own transform are ignored, and any other hit counts as blocking; points under
        /// 0.01 m apart are never blocked.
        /// </summary>
        private static bool IsBlocked(Transform turret, Vector3 from, Vector3 to)
        {
            Vector3 delta = to - from;
            float length = delta.magnitude;
            if (length < 0.01f) return false;

            int count = Physics.RaycastNonAlloc(from, delta / length, LineHits, length,
                AbilityLayers.Solid, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                Collider collider = LineHits[i].collider;
                if (collider != null && !collider.transform.IsChildOf(turret))
                    return true;
            }

            return false;
        }

        [HarmonyPatch(typeof(Turret), nameof(Turret.GetHoverText), new System.Type[0])]
        private static class Patch_Turret_GetHoverText
        {
            /// <summary>
            /// An empty hover text for sentinels.
            /// </summary>
            private static bool Prefix(Turret __instance, ref string __result)
            {
                if (!IsSentinel(__instance)) return true;
                __result = string.Empty;
                return false;
            }
        }

        [HarmonyPatch(typeof(Turret), nameof(Turret.GetHoverName), new System.Type[0])]
        private static class Patch_Turret_GetHoverName
        {
            private static bool Prefix(Turret __instance, ref string __result)
            {
                if (!IsSentinel(__instance)) return true;
                __result = string.Empty;
                return false;
            }
        }

        /// <summary>
        /// This and the UseItem, TryGetItems and CanUseItems patches report false for sentinels, so
        /// players cannot interact with them or load items into them.
        /// </summary>
        [HarmonyPatch(typeof(Turret), nameof(Turret.Interact))]
        private static class Patch_Turret_Interact
        {
            private static bool Prefix(Turret __instance, ref bool __result)
            {
                if (!IsSentinel(__instance)) return true;
                __result = false;
                return false;
            }
        }

        [HarmonyPatch(typeof(Turret), nameof(Turret.UseItem))]
        private static class Patch_Turret_UseItem
        {
            private static bool Prefix(Turret __instance, ref bool __result)
            {
                if (!IsSentinel(__instance)) return true;
                __result = false;
                return false;
            }
        }

        [HarmonyPatch(typeof(Turret), nameof(Turret.TryGetItems))]
        private static class Patch_Turret_TryGetItems
        {
            /// <summary>
            /// The out list is assigned before the filter because C# requires it on every return
            /// path.
            /// </summary>
            private static bool Prefix(Turret __instance, out List<string> items, ref bool __result)
            {
                items = new List<string>();
                if (!IsSentinel(__instance)) return true;
                __result = false;
                return false;
            }
        }

        [HarmonyPatch(typeof(Turret), nameof(Turret.CanUseItems))]
        private static class Patch_Turret_CanUseItems
        {
            private static bool Prefix(Turret __instance, ref bool __result)
            {
                if (!IsSentinel(__instance)) return true;
                __result = false;
                return false;
            }
        }

        [HarmonyPatch(typeof(Turret), nameof(Turret.ShootProjectile))]
        private static class Patch_Turret_ShootProjectile
        {
            /// <summary>
            /// Replaces the game's shot for sentinels. A shot slot is taken from the runtime before
            /// the owner check, and only the placing client, which holds the ShotSource, spawns the
            /// arrow.
            /// </summary>
            private static bool Prefix(Turret __instance)
            {
                if (!IsSentinel(__instance)) return true;

                ZNetView nview = __instance.m_nview;
                if (nview == null || !nview.IsValid()) return false;

                // The runtime sets the pace.
                SentinelRuntime runtime = __instance.GetComponent<SentinelRuntime>();
                if (runtime == null || !runtime.TryConsumeShot()) return false;

                ZDO zdo = nview.GetZDO();
                Player local = Player.m_localPlayer;
                long owner = zdo.GetLong(KeyOwner, 0L);
                if (local == null || local.GetPlayerID() != owner) return false;

                if (!SourceByPlayer.TryGetValue(owner, out ShotSource source)) return false;
                // Both the ammo's projectile prefab and the weapon's attack must exist, or no
                // arrow is fired.
                GameObject arrowPrefab = source.Ammo.m_shared?.m_attack?.m_attackProjectile;
                Attack weaponAttack = source.Weapon.m_shared?.m_attack;
                if (arrowPrefab == null || weaponAttack == null) return false;

                Transform eye = __instance.m_eye.transform;
                __instance.m_shootEffect.Create(
                    eye.position, eye.rotation);

                // The arrow flies along the eye's current forward.
                Vector3 direction = eye.forward;
                GameObject arrow = Object.Instantiate(
                    arrowPrefab, eye.position, Quaternion.LookRotation(direction, Vector3.up));

                HitData hit = AbilityTargets.BuildHitData(
                    local, source.Weapon, source.Ammo, weaponAttack, eye.position, direction);
                // Scales every damage type by the stored multiplier, so 0.5 halves each one; a
                // missing var reads as 0.
                hit.m_damage.Modify(zdo.GetFloat(KeyDamage, 0f));

                float speed = zdo.GetFloat(KeySpeed, DefaultArrowSpeed);
                // Velocity is direction times the stored speed; an arrow with no IProjectile is
                // spawned but not set up.
                arrow.GetComponent<IProjectile>()?.Setup(
                    local, direction * speed, weaponAttack.m_attackHitNoise, hit, source.Weapon, source.Ammo);

                return false;
            }
        }
    }

    /// <summary>
    /// Per-turret component that applies the ZDO settings on every client, paces shots and removes
    /// the turret on its ZDO owner's client.
    /// </summary>
    internal sealed class SentinelRuntime : MonoBehaviour
    {
        private Turret _turret;
        private ZNetView _nview;
        /// <summary>
        /// Set only after a positive range is read. Until then Configure retries every frame and
        /// TryConsumeShot refuses.
        /// </summary>
        private bool _configured;

        private float _interval;
        private float _nextShot;

        private void Awake()
        {
            _turret = GetComponent<Turret>();
            _nview = GetComponent<ZNetView>();
        }

        /// <summary>
        /// Configuration runs on every client, but only the ZDO owner removes turrets. An unset
        /// expiry of 0 keeps it alive. The owner destroys the turret once it expires, or at once
        /// when that owner is not the placing player, for example after ownership passes to another
        /// client.
        /// </summary>
        private void Update()
        {
            if (_turret == null || _nview == null || !_nview.IsValid()) return;

            ZDO zdo = _nview.GetZDO();
            if (!_configured) Configure(_turret, zdo);

            if (!_nview.IsOwner() || ZNet.instance == null || ZNetScene.instance == null) return;

            Player local = Player.m_localPlayer;
            bool placedByLocalPlayer = local != null && local.GetPlayerID() == zdo.GetLong(SentinelAbility.KeyOwner, 0L);

            long expire = zdo.GetLong(SentinelAbility.KeyExpire, 0L);
            if (expire <= 0) return;

            bool expired = ZNet.instance.GetTimeSeconds() * 1000.0 >= expire;
            if (placedByLocalPlayer && !expired) return;

            SentinelAbility.SpawnRaven(transform.position);
            ZNetScene.instance.Destroy(gameObject);
        }

        /// <summary>
        /// A range of zero or below means the settings have not arrived, so nothing is applied and
        /// _configured stays false.
        /// </summary>
        private void Configure(Turret turret, ZDO zdo)
        {
            float range = zdo.GetFloat(SentinelAbility.KeyRange, 0f);
            if (range <= 0f) return;

            turret.m_viewDistance = range;
            _interval = zdo.GetFloat(SentinelAbility.KeyInterval, 0f);
            SentinelAbility.SetAimPredictionSpeed(turret,
                zdo.GetFloat(SentinelAbility.KeySpeed, SentinelAbility.DefaultArrowSpeed));

            // The marker radius is kept equal to the firing range.
            if (turret.m_marker != null)
                turret.m_marker.m_radius = range;

            _configured = true;
        }

        /// <summary>
        /// Allows one shot per stored interval by Time.time. An interval of 0.5 allows at most two
        /// shots a second, and an interval of 0 allows every call.
        /// </summary>
        internal bool TryConsumeShot()
        {
            if (!_configured || Time.time < _nextShot) return false;
            _nextShot = Time.time + _interval;
            return true;
        }
    }
}
