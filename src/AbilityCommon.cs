/*
 * Provides the pieces shared by the bow abilities: a target filter and a hit builder for arrows
 * that ability code spawns itself, plus one cooldown object per ability. AbilityCooldown keeps
 * each player's last-use time and duration in dictionaries keyed by player ID. It also writes them
 * into the player's m_customData as invariant-culture strings, so IsOnCooldown can read them back
 * when the in-memory entry is missing. Start records a use and shows a timed status effect. A
 * Harmony postfix on Player.OnSpawned preloads each template and icon and shows the effect again
 * for any cooldown still running.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using UnityEngine;

namespace Vikings_Archer;

internal static class AbilityTargets
{
    /// <summary>
    /// Rejects the shooter itself and dead characters, and rejects other players unless the shooter
    /// has PVP on. Anything BaseAI.IsEnemy calls hostile is accepted. Any other character counts
    /// only if it has a BaseAI that reports itself aggravatable.
    /// </summary>
    internal static bool IsValidTarget(Player player, Character target)
    {
        if (target == player || target.IsDead())
        {
            return false;
        }

        if (target.IsPlayer() && !player.IsPVPEnabled())
        {
            return false;
        }

        if (BaseAI.IsEnemy(player, target))
        {
            return true;
        }

        BaseAI ai = target.GetBaseAI();
        return ai != null && ai.IsAggravatable();
    }

    /// <summary>
    /// Builds a ranged PlayerHit for an arrow created outside the normal attack flow. Damage is
    /// weapon plus ammo, then scaled in this order: the random skill factor (also applied to push
    /// force), the character-level bonus, the attack's flat multiplier and the two missing-health
    /// multipliers. Status-effect modifiers run last.
    /// </summary>
    internal static HitData BuildHitData(
        Player player,
        ItemDrop.ItemData weapon,
        ItemDrop.ItemData ammo,
        Attack attack,
        Vector3 point,
        Vector3 dir)
    {
        ItemDrop.ItemData.SharedData shared = weapon.m_shared;
        HitData hit = new HitData();
        // The effect applies only when the weapon has one and either its chance is exactly 1 or a
        // roll in 0..1 falls below the chance. The exact-1 test keeps a roll of 1.0 from missing,
        // and a chance of 0 never applies.
        bool hasStatus = shared.m_attackStatusEffect &&
                         (shared.m_attackStatusEffectChance == 1.0f ||
                          UnityEngine.Random.Range(0.0f, 1.0f) < shared.m_attackStatusEffectChance);

        hit.m_toolTier = (short)shared.m_toolTier;
        hit.m_statusEffectHash = hasStatus ? shared.m_attackStatusEffect.NameHash() : 0;
        hit.m_skillLevel = player.GetSkillLevel(shared.m_skillType);
        hit.m_itemLevel = (short)weapon.m_quality;
        hit.m_itemWorldLevel = (byte)weapon.m_worldLevel;
        hit.m_pushForce = shared.m_attackForce * attack.m_forceMultiplier;
        hit.m_backstabBonus = shared.m_backstabBonus;
        hit.m_staggerMultiplier = attack.m_staggerMultiplier;
        hit.m_dodgeable = shared.m_dodgeable;
        hit.m_blockable = shared.m_blockable;
        hit.m_skill = shared.m_skillType;
        hit.m_skillRaiseAmount = attack.m_raiseSkillAmount;
        hit.m_damage = weapon.GetDamage();
        hit.m_damage.Add(ammo.GetDamage());
        hit.m_point = point;
        hit.m_dir = dir;
        hit.m_ranged = true;
        hit.m_healthReturn = attack.m_attackHealthReturnHit;
        hit.SetAttacker(player);
        hit.m_hitType = HitData.HitType.PlayerHit;

        float factor = player.GetRandomSkillFactor(shared.m_skillType);
        hit.m_pushForce *= factor;
        hit.m_damage.Modify(factor);
        // Adds 50% per level above 1: GetLevel() 3 gives 1 + 2 * 0.5 = 2x, while level 1 or lower
        // gives 1x.
        hit.m_damage.Modify(1.0f + (Mathf.Max(0, player.GetLevel() - 1) * 0.5f));

        if (attack.m_damageMultiplier != 1.0f)
        {
            hit.m_damage.Modify(attack.m_damageMultiplier);
        }

        if (attack.m_damageMultiplierPerMissingHP > 0.0f)
        {
            // Scales by missing hit points: with max 100, health 60 and factor 0.01, damage is
            // multiplied by 1 + 40 * 0.01 = 1.4.
            hit.m_damage.Modify(1.0f + ((player.GetMaxHealth() - player.GetHealth()) *
                attack.m_damageMultiplierPerMissingHP));
        }

        if (attack.m_damageMultiplierByTotalHealthMissing > 0.0f)
        {
            // Scales by the missing fraction: at 25% health and factor 2, the multiplier is 1 +
            // 0.75 * 2 = 2.5.
            hit.m_damage.Modify(1.0f + ((1.0f - player.GetHealthPercentage()) *
                attack.m_damageMultiplierByTotalHealthMissing));
        }

        // Passed by ref after every multiplier, so whatever ModifyAttack leaves in the variable is
        // what gets returned.
        player.GetSEMan().ModifyAttack(shared.m_skillType, ref hit);
        return hit;
    }
}

/// <summary>
/// Only the static fields below create instances. Each has its own custom-data keys, status-effect
/// name, localisation token and icon name.
/// </summary>
internal sealed class AbilityCooldown
{
    /// <summary>
    /// The first string becomes part of the custom-data keys. The second is the status-effect name,
    /// and its hash identifies the shown effect.
    /// </summary>
    internal static readonly AbilityCooldown MultiShot = new(
        "bow_multishot_secondary",
        "SE_VARCHER_CD_BOW_MULTISHOT_SECONDARY",
        "$se_cooldown_bow_multishot",
        "bow_multishot_cooldown_icon");

    internal static readonly AbilityCooldown Barrage = new(
        "bow_barrage_secondary",
        "SE_VARCHER_CD_BOW_BARRAGE_SECONDARY",
        "$se_cooldown_bow_barrage",
        "bow_barrage_cooldown_icon");

    internal static readonly AbilityCooldown Ricochet = new(
        "bow_ricochet_secondary",
        "SE_VARCHER_CD_BOW_RICOCHET_SECONDARY",
        "$se_cooldown_bow_ricochet",
        "bow_ricochet_cooldown_icon");

    internal static readonly AbilityCooldown Sentinel = new(
        "bow_sentinel_secondary",
        "SE_VARCHER_CD_BOW_SENTINEL_SECONDARY",
        "$se_cooldown_bow_sentinel",
        "bow_sentinel_cooldown_icon");

    internal static readonly AbilityCooldown DeathMark = new(
        "bow_deathmark_secondary",
        "SE_VARCHER_CD_BOW_DEATHMARK_SECONDARY",
        "$se_cooldown_bow_deathmark",
        "bow_deathmark_cooldown_icon");

    /// <summary>
    /// The spawn patch preloads and restores only the cooldowns listed here.
    /// </summary>
    private static readonly AbilityCooldown[] All = { MultiShot, Barrage, Ricochet, Sentinel, DeathMark };

    private readonly string _customDataKeyLast;
    private readonly string _customDataKeyDuration;
    private readonly string _seName;
    private readonly string _seToken;
    private readonly string _iconName;
    private readonly int _seHash;
    /// <summary>
    /// Last-use times in seconds of network time, keyed by player ID and cached in front of
    /// m_customData.
    /// </summary>
    private readonly Dictionary<long, double> _lastUse = new();
    private readonly Dictionary<long, float> _duration = new();
    /// <summary>
    /// Created once and reused for every application; its icon and ttl are overwritten each time.
    /// </summary>
    private SE_Stats _template;
    private Sprite _icon;

    [HarmonyPatch(typeof(Player), "OnSpawned")]
    private static class Patch_Player_OnSpawned
    {
        /// <summary>
        /// Runs on every spawn, so a cooldown stored in custom data is shown again with its
        /// remaining time.
        /// </summary>
        private static void Postfix(Player __instance)
        {
            foreach (AbilityCooldown c in All)
            {
                c.Preload();
                c.RestoreStatusEffect(__instance);
            }
        }
    }

    private AbilityCooldown(string id, string seName, string seToken, string iconName)
    {
        // For example, "bow_barrage_secondary" gives the keys
        // "varcher_cd_bow_barrage_secondary_last" and "varcher_cd_bow_barrage_secondary_duration".
        _customDataKeyLast = "varcher_cd_" + id + "_last";
        _customDataKeyDuration = "varcher_cd_" + id + "_duration";
        _seName = seName;
        _seToken = seToken;
        _iconName = iconName;
        // Matches the template name set in GetTemplate, so lookups and removals by this hash find
        // the effect this class adds.
        _seHash = seName.GetStableHashCode();
    }

    /// <summary>
    /// Returns true with the remaining seconds while a cooldown runs; a null player, player ID 0 or
    /// no network time all read as not running. A non-positive duration, a clock behind the stored
    /// time or an expired cooldown clears the stored state and the shown effect. Example: last use
    /// 1000 s, duration 30 and now 1012 give 18 s remaining.
    /// </summary>
    internal bool IsOnCooldown(Player player, out float remaining)
    {
        remaining = 0.0f;
        if (player == null)
        {
            return false;
        }

        long playerId = player.GetPlayerID();
        if (playerId == 0L)
        {
            return false;
        }

        // The cache wins; custom data is parsed only when no entry exists, and is then cached.
        if (!_lastUse.TryGetValue(playerId, out double last))
        {
            if (!TryReadCustomData(player, _customDataKeyLast, out last))
            {
                return false;
            }

            _lastUse[playerId] = last;
        }

        if (!_duration.TryGetValue(playerId, out float duration))
        {
            // A last-use time with no readable duration is discarded along with everything else
            // for this player.
            if (!TryReadCustomData(player, _customDataKeyDuration, out double savedDuration))
            {
                Clear(player);
                return false;
            }

            duration = (float)savedDuration;
            _duration[playerId] = duration;
        }

        // Without network time, nothing is cleared and the cooldown is reported as not running.
        double now = GetNow();
        if (double.IsNaN(now))
        {
            return false;
        }

        double elapsed = now - last;
        if (duration <= 0.0f || elapsed < 0.0 || elapsed >= duration)
        {
            Clear(player);
            return false;
        }

        remaining = (float)(duration - elapsed);
        return remaining > 0.0f;
    }

    /// <summary>
    /// Records the use before showing the effect. The stored duration is clamped at zero, while the
    /// shown one is rounded up to whole seconds.
    /// </summary>
    internal void Start(Player player, ItemDrop.ItemData weapon, float duration)
    {
        RegisterUse(player, duration);
        ApplyStatusEffect(player, weapon, duration);
    }

    private void RegisterUse(Player player, float duration)
    {
        if (player == null)
        {
            return;
        }

        long playerId = player.GetPlayerID();
        if (playerId == 0L)
        {
            return;
        }

        double now = GetNow();
        if (double.IsNaN(now))
        {
            return;
        }

        // A negative duration is stored as 0, which IsOnCooldown then treats as expired and
        // clears.
        duration = Mathf.Max(0.0f, duration);
        _lastUse[playerId] = now;
        _duration[playerId] = duration;
        // Written with the invariant culture so TryReadCustomData parses it the same way under any
        // locale.
        player.m_customData[_customDataKeyLast] = now.ToString(CultureInfo.InvariantCulture);
        player.m_customData[_customDataKeyDuration] = duration.ToString(CultureInfo.InvariantCulture);
    }

    private void ApplyStatusEffect(Player player, ItemDrop.ItemData weapon, float duration)
    {
        // Rounded up, so 12.3 s shows as 13 s; a duration of zero or less shows nothing.
        duration = Mathf.Ceil(duration);
        if (player == null || duration <= 0.0f)
        {
            return;
        }

        SEMan seMan = player.GetSEMan();
        if (seMan == null)
        {
            return;
        }

        // Any existing copy is removed first, so the shown effect carries the new ttl.
        if (seMan.GetStatusEffect(_seHash) != null)
        {
            seMan.RemoveStatusEffect(_seHash, true);
        }

        // The one shared template is handed to AddStatusEffect after its icon and ttl are changed.
        SE_Stats template = GetTemplate();
        template.m_icon = GetIcon(weapon);
        template.m_ttl = duration;
        seMan.AddStatusEffect(template, true);
    }

    private void Preload()
    {
        GetTemplate();

        if (_icon == null)
        {
            _icon = ArcherAssets.GetSprite(_iconName);
        }
    }

    private void RestoreStatusEffect(Player player)
    {
        // Acts only while the stored cooldown runs and no matching effect is shown; the remaining
        // time becomes the ttl.
        if (!IsOnCooldown(player, out float remaining))
        {
            return;
        }

        SEMan seMan = player.GetSEMan();
        if (seMan == null || seMan.GetStatusEffect(_seHash) != null)
        {
            return;
        }

        ApplyStatusEffect(player, player.GetCurrentWeapon(), remaining);
    }

    /// <summary>
    /// Drops the cache entries, the custom-data keys and the shown effect together, so no later
    /// check reloads the old values.
    /// </summary>
    private void Clear(Player player)
    {
        long playerId = player.GetPlayerID();
        _lastUse.Remove(playerId);
        _duration.Remove(playerId);
        player.m_customData.Remove(_customDataKeyLast);
        player.m_customData.Remove(_customDataKeyDuration);

        SEMan seMan = player.GetSEMan();
        if (seMan != null && seMan.GetStatusEffect(_seHash) != null)
        {
            seMan.RemoveStatusEffect(_seHash, true);
        }
    }

    private SE_Stats GetTemplate()
    {
        if (_template != null)
        {
            return _template;
        }

        _template = ScriptableObject.CreateInstance<SE_Stats>();
        _template.name = _seName;
        _template.m_name = _seToken;
        return _template;
    }

    /// <summary>
    /// Retries the asset lookup if it failed before. If the sprite is still missing, it falls back
    /// to the weapon's first icon, or null when the weapon or its icons are absent.
    /// </summary>
    private Sprite GetIcon(ItemDrop.ItemData weapon)
    {
        if (_icon == null)
        {
            _icon = ArcherAssets.GetSprite(_iconName);
        }

        if (_icon != null)
        {
            return _icon;
        }

        Sprite[] icons = weapon?.m_shared?.m_icons;
        return icons != null && icons.Length > 0 ? icons[0] : null;
    }

    /// <summary>
    /// Fails, with value 0, when the key is missing or the text is not an invariant-culture number.
    /// </summary>
    private static bool TryReadCustomData(Player player, string key, out double value)
    {
        value = 0.0;
        return player.m_customData.TryGetValue(key, out string raw) &&
               double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Network time as seconds in a double. It is NaN without a ZNet instance, and callers then
    /// skip all cooldown work.
    /// </summary>
    private static double GetNow()
    {
        return ZNet.instance == null
            ? double.NaN
            : ZNet.instance.GetTime().Ticks / (double)TimeSpan.TicksPerSecond;
    }
}
