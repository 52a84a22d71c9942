/*
 * Carries the Death Mark shot from input to effect. While the held weapon has a Death Mark
 * profile, a SetControls prefix hands draw input to AbilityInput. A StartAttack postfix tags the
 * resulting secondary Attack with that profile, UseAmmo then charges its arrow cost and cooldown,
 * and FireProjectileBurst passes the tag on to the spawned Projectile. When that projectile hits a
 * valid character, SpawnArea writes the settings onto a new area's ZDO. The area calls SendMark,
 * and RPC_Mark stores expiry and tier on the victim's ZDO, where the damage and HUD patches read
 * them back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Vikings_Archer;

/// <summary>
/// Death Mark: a secondary shot that spawns an area on the character it hits. The area follows that
/// character and marks every valid character inside it over a routed RPC. Marked characters take
/// extra damage and show a skull above their health bar until the mark expires.
/// </summary>
internal static class DeathMarkAbility
{
    /// <summary>
    /// SpawnArea looks this prefab up in ZNetScene, and so does the ZNetScene.Awake patch that
    /// attaches DeathMarkArea, so both must resolve the same prefab.
    /// </summary>
    internal const string AreaPrefab = "RDA_deathmark_area";
    /// <summary>
    /// The same name is used to register the handler and to invoke it, so a mismatch would send
    /// marks that nobody handles.
    /// </summary>
    private const string RpcName = "RDA_DeathMark";

    // Skull image shown above the name on a marked character's health bar.
    private const string HudSkullName = "rda_deathmark_skull";
    private const string HudSkullSprite = "deathmark_skull_overhead";
    private const float HudSkullSize = 28f;
    private const float HudSkullOffset = 52f;           // height above the name
    /// <summary>
    /// RPC_Mark drops any tier outside 1 to Tiers before touching the target.
    /// </summary>
    private const int Tiers = 7;

    /// <summary>
    /// The first five keys live on the area's ZDO; the two keys after them live on the marked
    /// character's ZDO.
    /// </summary>
    internal const string KeyTarget = "rda_deathmark_target";
    internal const string KeyExpire = "rda_deathmark_expire";
    internal const string KeyRadius = "rda_deathmark_radius";
    internal const string KeyTier = "rda_deathmark_tier";
    internal const string KeyOwner = "rda_deathmark_owner";
    /// <summary>
    /// The expiry is stored in milliseconds of network time, matching KeyExpire, and GetMarkedTier
    /// compares it against now times 1000.
    /// </summary>
    private const string KeyMarkedUntil = "rda_deathmark_until";
    private const string KeyMarkedTier = "rda_deathmark_marktier";

    /// <summary>
    /// Records which ZRoutedRpc instance already holds the handler, so registering happens once per
    /// instance and happens again when ZRoutedRpc.instance is replaced.
    /// </summary>
    private static ZRoutedRpc? _registeredRpc;

    /// <summary>
    /// Players currently drawing a Death Mark shot; AbilityInput reads and updates it. Players are
    /// removed when the weapon loses its profile, when the player is destroyed, and after every
    /// StartAttack.
    /// </summary>
    private static readonly HashSet<Player> DrawingPlayers = new();
    /// <summary>
    /// Weak keys let entries disappear with their Attack, so nothing has to clear them; the tag
    /// links StartAttack to the later UseAmmo and FireProjectileBurst calls of the same attack.
    /// </summary>
    private static readonly ConditionalWeakTable<Attack, DeathMarkProfile> ActiveAttacks = new();
    /// <summary>
    /// Holds a projectile's profile from the moment it is fired until its first OnHit consumes it.
    /// </summary>
    private static readonly ConditionalWeakTable<Projectile, DeathMarkProfile> MarkedArrows = new();

    private static void SpawnArea(Player player, Character target, DeathMarkProfile profile)
    {
        // Without the prefab, or without a valid networked target, there is nothing to bind the
        // area to, so the shot has no effect.
        GameObject? prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(AreaPrefab) : null;
        ZNetView? targetView = target.m_nview;
        if (prefab == null || targetView == null || !targetView.IsValid())
            return;

        // The area spawns at the target's position; DeathMarkArea then moves it to follow the
        // target every frame.
        GameObject area = UnityEngine.Object.Instantiate(prefab, target.transform.position, prefab.transform.rotation);
        ZNetView? view = area.GetComponent<ZNetView>();
        if (view == null || !view.IsValid())
            return;

        // All settings go onto the area's ZDO so that whichever machine owns the area can run it
        // without local state.
        ZDO zdo = view.GetZDO();
        zdo.Set(KeyTarget, targetView.GetZDO().m_uid);
        // Absolute expiry in milliseconds; for example, network time 100 s with an 8 s duration
        // stores 108000.
        zdo.Set(KeyExpire, (long)((ZNet.instance.GetTimeSeconds() + profile.Duration) * 1000.0));
        zdo.Set(KeyRadius, profile.Radius);
        zdo.Set(KeyTier, profile.Tier);
        // DeathMarkArea turns this ID back into a Player through FindOwner and uses that player
        // for target checks.
        zdo.Set(KeyOwner, player.GetPlayerID());
    }

    /// <summary>
    /// Sends a mark request for one character; the area calls it once per character it finds inside
    /// its radius.
    /// </summary>
    internal static void SendMark(Character target, int tier, float duration)
    {
        ZNetView? view = target.m_nview;
        if (view == null || !view.IsValid() || ZRoutedRpc.instance is null)
            return;

        // The handler is registered first so this machine can also handle its own broadcast.
        EnsureRpcRegistered();
        // Target 0 addresses every peer, so RPC_Mark itself filters down to the machine that owns
        // the character.
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcName, view.GetZDO().m_uid, tier, duration);
    }

    private static void EnsureRpcRegistered()
    {
        ZRoutedRpc? rpc = ZRoutedRpc.instance;
        if (rpc is null || ReferenceEquals(_registeredRpc, rpc))
            return;

        // The generic argument order ZDOID, int, float must match the argument order of
        // InvokeRoutedRPC in SendMark.
        rpc.Register<ZDOID, int, float>(RpcName, RPC_Mark);
        _registeredRpc = rpc;
    }

    // Only the owner of the marked character writes its mark; a stronger or longer mark wins.
    private static void RPC_Mark(long sender, ZDOID targetId, int tier, float duration)
    {
        if (tier < 1 || tier > Tiers || ZNetScene.instance == null)
            return;

        GameObject? instance = ZNetScene.instance.FindInstance(targetId);
        Character? target = instance != null ? instance.GetComponent<Character>() : null;
        // Only the owner may write the character's ZDO, so the other receivers of the broadcast
        // return here.
        if (target == null || target.IsDead() || target.m_nview == null || !target.m_nview.IsOwner())
            return;

        ZDO zdo = target.m_nview.GetZDO();
        // Durations below 0.5 s are lifted to 0.5 s; for example, a 0.2 s request at network time
        // 50 s stores 50500.
        long until = (long)((ZNet.instance.GetTimeSeconds() + Mathf.Max(0.5f, duration)) * 1000.0);
        // Expiry and tier are each only raised, independently, so a long weak mark and a short
        // strong one combine into the strongest tier lasting the longest. An expired mark's tier
        // reads as 0, so a new mark after it starts from its own tier.
        int currentTier = GetMarkedTier(target);
        if (until > zdo.GetLong(KeyMarkedUntil))
            zdo.Set(KeyMarkedUntil, until);
        if (tier > currentTier)
            zdo.Set(KeyMarkedTier, tier);
    }

    /// <summary>
    /// Returns the tier only while the mark is active, and 0 otherwise. For example, with until
    /// 108000 and a network time of exactly 108.0 s, 108000 &lt;= 108000 holds, so the result is 0.
    /// </summary>
    private static int GetMarkedTier(Character character)
    {
        ZNetView? view = character.m_nview;
        if (view == null || !view.IsValid() || ZNet.instance == null)
            return 0;

        ZDO zdo = view.GetZDO();
        if (zdo.GetLong(KeyMarkedUntil) <= ZNet.instance.GetTimeSeconds() * 1000.0)
            return 0;

        return zdo.GetInt(KeyMarkedTier);
    }

    /// <summary>
    /// Converts the active tier into a fractional bonus through the tier's profile; it returns 0
    /// when there is no mark or the tier has no profile.
    /// </summary>
    private static float GetDamageBonus(Character character)
    {
        int tier = GetMarkedTier(character);
        return tier > 0 && AbilityProfiles.TryGetDeathMarkTier(tier, out DeathMarkProfile profile) ? profile.DamageBonus : 0f;
    }

    /// <summary>
    /// Returns null when the sprite is not available, so the caller simply retries on later HUD
    /// updates.
    /// </summary>
    private static Transform? CreateHudSkull(EnemyHud.HudData hud)
    {
        Sprite? sprite = ArcherAssets.GetSprite(HudSkullSprite);
        if (sprite == null)
            return null;

        // The HUD patch finds the skull again by this name, so the name makes sure only one skull
        // is created per HUD.
        GameObject skull = new GameObject(HudSkullName, typeof(RectTransform), typeof(Image));
        RectTransform rect = (RectTransform)skull.transform;
        // Passing false keeps the local layout, so the size and anchored position below are
        // relative to the HUD.
        rect.SetParent(hud.m_gui.transform, false);
        rect.sizeDelta = new Vector2(HudSkullSize, HudSkullSize);

        // Positions the skull relative to the name label; a name at (0, 20) puts the skull at (0,
        // 72).
        Vector2 origin = hud.m_name != null ? ((RectTransform)hud.m_name.transform).anchoredPosition : Vector2.zero;
        rect.anchoredPosition = origin + new Vector2(0f, HudSkullOffset);

        Image image = skull.GetComponent<Image>();
        image.sprite = sprite;
        image.preserveAspect = true;
        // Keeps the skull from catching UI pointer events.
        image.raycastTarget = false;
        return skull.transform;
    }

    [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
    private static class Patch_Player_SetControls
    {
        /// <summary>
        /// Runs before SetControls, so AbilityInput can rewrite the control flags by ref before the
        /// game reads them.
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
            ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
            // A weapon without a Death Mark profile leaves the input untouched and ends any draw
            // in progress.
            if (!AbilityProfiles.TryGetDeathMark(__instance, weapon, out DeathMarkProfile profile))
            {
                DrawingPlayers.Remove(__instance);
                return;
            }

            AbilityInput.HandleDrawControls(
                __instance,
                weapon,
                DrawingPlayers,
                AbilityCooldown.DeathMark,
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

    [HarmonyPatch(typeof(Player), nameof(Player.OnDestroy))]
    private static class Patch_Player_OnDestroy
    {
        /// <summary>
        /// Drops a destroyed player so the set does not keep a reference to it.
        /// </summary>
        private static void Prefix(Player __instance) => DrawingPlayers.Remove(__instance);
    }

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack), new Type[] { typeof(Character), typeof(bool) })]
    private static class Patch_Humanoid_StartAttack
    {
        // Returning false skips the original StartAttack and reports false. This happens only when
        // AbilityInput.ShouldBlockStart asks for it, and that call may also rewrite
        // secondaryAttack.
        private static bool Prefix(Humanoid __instance, ref bool secondaryAttack, ref bool __result)
        {
            if (__instance is not Player player)
                return true;

            ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
            if (!AbilityProfiles.TryGetDeathMark(__instance, weapon, out _))
                return true;

            if (!AbilityInput.ShouldBlockStart(player, weapon, DrawingPlayers, AbilityCooldown.DeathMark, ref secondaryAttack))
                return true;

            __result = false;
            return false;
        }

        // Harmony runs this postfix after every StartAttack, including ones the prefix skipped, so
        // the draw state is always cleared.
        private static void Postfix(Humanoid __instance, bool secondaryAttack, bool __result)
        {
            if (__instance is not Player player)
                return;

            DrawingPlayers.Remove(player);

            // Only a secondary attack that actually started is tagged as a Death Mark shot.
            if (!__result || !secondaryAttack)
                return;

            if (!AbilityProfiles.TryGetDeathMark(__instance, __instance.GetCurrentWeapon(), out DeathMarkProfile profile))
                return;

            if (__instance.m_currentAttack is not Attack attack)
                return;

            // ConditionalWeakTable.Add throws on an existing key, so the old entry is removed
            // first.
            ActiveAttacks.Remove(attack);
            ActiveAttacks.Add(attack, profile);
        }
    }

    [HarmonyPatch(typeof(Attack), nameof(Attack.UseAmmo))]
    private static class Patch_Attack_UseAmmo
    {
        /// <summary>
        /// Runs first among the UseAmmo prefixes. Only tagged attacks by a player holding a weapon
        /// replace the original ammo use; everything else falls through.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(Attack __instance, ref ItemDrop.ItemData? ammoItem, ref bool __result)
        {
            if (!ActiveAttacks.TryGetValue(__instance, out DeathMarkProfile profile))
                return true;

            if (__instance.m_character is not Player player)
                return true;

            ItemDrop.ItemData? weapon = __instance.GetWeapon();
            if (weapon is null)
                return true;

            // AbilityAmmo pays the arrow cost and starts the Death Mark cooldown, and whether it
            // succeeded becomes UseAmmo's result.
            __result = AbilityAmmo.TryPayForAttack(
                __instance,
                player,
                weapon,
                profile.ArrowCost,
                requireProjectile: true,
                AbilityCooldown.DeathMark,
                profile.Cooldown,
                ref ammoItem,
                out _);
            return false;
        }
    }

    [HarmonyPatch(typeof(Attack), nameof(Attack.FireProjectileBurst))]
    private static class Patch_Attack_FireProjectileBurst
    {
        private static void Postfix(Attack __instance)
        {
            if (!ActiveAttacks.TryGetValue(__instance, out DeathMarkProfile profile))
                return;

            // Only the projectile the weapon recorded last receives the tag.
            GameObject? spawned = __instance.GetWeapon()?.m_lastProjectile;
            if (spawned == null || !spawned.TryGetComponent(out Projectile projectile))
                return;

            // The old entry is removed before adding, for the same reason as in the StartAttack
            // postfix.
            MarkedArrows.Remove(projectile);
            MarkedArrows.Add(projectile, profile);
        }
    }

    [HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
    private static class Patch_Projectile_OnHit
    {
        private static void Postfix(Projectile __instance, Collider? collider)
        {
            if (!MarkedArrows.TryGetValue(__instance, out DeathMarkProfile profile))
                return;

            // The tag is used up on the first hit, whatever was hit, so each projectile can spawn
            // at most one area.
            MarkedArrows.Remove(__instance);

            if (collider == null || __instance.m_owner is not Player shooter)
                return;

            // Resolves the collider to the object that was hit, so a character is found even when
            // a child collider was struck.
            GameObject? hitObject = Projectile.FindHitObject(collider);
            Character? target = hitObject != null ? hitObject.GetComponent<Character>() : null;
            if (target == null || !AbilityTargets.IsValidTarget(shooter, target))
                return;

            SpawnArea(shooter, target, profile);
        }
    }

    // Registers the mark RPC and gives the area prefab its behaviour.
    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
    private static class Patch_ZNetScene_Awake
    {
        /// <summary>
        /// Registers the RPC for the new scene and adds DeathMarkArea to the prefab once, so every
        /// area instantiated on any machine carries the behaviour.
        /// </summary>
        private static void Postfix(ZNetScene __instance)
        {
            EnsureRpcRegistered();

            GameObject? prefab = __instance.GetPrefab(AreaPrefab);
            if (prefab != null && prefab.GetComponent<DeathMarkArea>() == null)
                prefab.AddComponent<DeathMarkArea>();
        }
    }

    /// <summary>Shows the skull above the health bar of every marked character and hides it when the mark ends.</summary>
    [HarmonyPatch(typeof(EnemyHud), nameof(EnemyHud.UpdateHuds))]
    private static class Patch_EnemyHud_UpdateHuds
    {
        private static void Postfix(EnemyHud __instance)
        {
            foreach (var pair in __instance.m_huds)
            {
                EnemyHud.HudData hud = pair.Value;
                if (hud?.m_gui == null || hud.m_character == null)
                    continue;

                int tier = GetMarkedTier(hud.m_character);
                // Looks up a skull created on an earlier update, so it can be reused instead of
                // created again.
                Transform? skull = hud.m_gui.transform.Find(HudSkullName);
                if (tier <= 0)
                {
                    // Unmarked or expired: hide the skull.
                    if (skull != null && skull.gameObject.activeSelf)
                        skull.gameObject.SetActive(false);
                    continue;
                }

                // Keep the bar visible while marked.
                hud.m_hoverTimer = 0f;

                // Created on first sight of the hud, reactivated if it was hidden.
                if (skull == null)
                    skull = CreateHudSkull(hud);
                if (skull != null && !skull.gameObject.activeSelf)
                    skull.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>Preloads the skull sprite before the first marked enemy needs it.</summary>
    [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    private static class Patch_Player_OnSpawned
    {
        /// <summary>
        /// Only the local player's spawn triggers the preload, because only that machine draws the
        /// HUD.
        /// </summary>
        private static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer)
                return;

            ArcherAssets.GetSprite(HudSkullSprite);
        }
    }

    /// <summary>Applies the mark's damage bonus on the machine that owns the marked character.</summary>
    [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
    private static class Patch_Character_RPC_Damage
    {
        /// <summary>
        /// Applies the bonus only on the owner, where the damage is processed, so it is applied
        /// once. With a 0.25 bonus, ApplyModifier(1.25) turns 40 damage into 50.
        /// </summary>
        private static void Prefix(Character __instance, HitData? hit)
        {
            if (hit is null || __instance.m_nview == null || !__instance.m_nview.IsOwner())
                return;

            float bonus = GetDamageBonus(__instance);
            if (bonus > 0f)
                hit.ApplyModifier(1f + bonus);
        }
    }
}
