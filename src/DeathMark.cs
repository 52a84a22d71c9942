/*
 * Binds configurable profiles for each tier of five ability manuals and stores them in
 * case-insensitive dictionaries keyed by the manual's item name. The TryGet lookups take the
 * prefab name of the manual in the archer manual slot and return its profile, but only while the
 * weapon has a bow-draw attack. Bind must run before any lookup, because until then the
 * dictionaries are empty and every lookup returns false. A status-effect tooltip patch maps effect
 * names that start with "SE_" back to manual names, so the effect icon and the manual item show
 * the same tooltip.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Vikings_Archer
{
    /// <summary>
    /// Configurable parameters for one Death Mark manual: mark duration/radius, the
    /// extra damage taken by marked enemies, cooldown and arrow cost. Per-manual so
    /// stronger manuals can both stamp a larger, longer mark and add more damage.
    /// </summary>
    internal sealed class DeathMarkProfile
    {
        /// <summary>
        /// These hold the raw config values. The properties below clamp them on every read, so
        /// edits made while the game runs take effect at once.
        /// </summary>
        private readonly ConfigEntry<float> _duration, _radius, _damageBonus, _cooldown;
        private readonly ConfigEntry<int> _arrowCost;
        /// <summary>
        /// The tier number matches the two-digit suffix of the manual's item name, which lets
        /// TryGetDeathMarkTier find the profile again by number.
        /// </summary>
        internal readonly int Tier;

        /// <summary>
        /// Each manual gets its own config section, so every tier has its own set of Death Mark
        /// entries. The numbers passed in are only default values.
        /// </summary>
        internal DeathMarkProfile(Vikings_ArcherPlugin plugin, string section, int tier, float duration, float radius,
            float damageBonus, float cooldown, int arrowCost)
        {
            Tier = tier;
            _duration = plugin.config(section, "Death Mark Duration", duration, "Seconds the marked area lasts. Marked enemies keep the mark until the area ends.", true);
            _radius = plugin.config(section, "Death Mark Radius", radius, "Radius in meters of the area around the marked target.", true);
            _damageBonus = plugin.config(section, "Death Mark Damage Bonus", damageBonus, "Extra damage marked enemies take from every source (0.15 = +15%).", true);
            _cooldown = plugin.config(section, "Death Mark Cooldown", cooldown, "Cooldown in seconds for Death Mark.", true);
            _arrowCost = plugin.config(section, "Death Mark Arrow Cost", arrowCost, "Arrow cost for each Death Mark use.", true);
        }

        /// <summary>
        /// Values outside the allowed range are clamped, not rejected. A duration of 30 reads as
        /// 25, and a damage bonus of -1 reads as 0.
        /// </summary>
        internal float Duration => Mathf.Clamp(_duration.Value, 1, 25);
        internal float Radius => Mathf.Clamp(_radius.Value, 1, 30);
        internal float DamageBonus => Mathf.Clamp(_damageBonus.Value, 0, 5);
        /// <summary>
        /// Cooldown has only a floor at zero and no upper limit.
        /// </summary>
        internal float Cooldown => Mathf.Max(0, _cooldown.Value);
        /// <summary>
        /// An arrow cost of 0 reads as 1, so every use costs at least one arrow.
        /// </summary>
        internal int ArrowCost => Mathf.Clamp(_arrowCost.Value, 1, 20);

        /// <summary>Builds the hover tooltip for this manual (shared by effect stats and the manual slot).</summary>
        internal string BuildTooltip()
        {
            // The line order here sets the order shown in the tooltip. The labels are localization
            // tokens that start with "$".
            StringBuilder text = new StringBuilder();
            AbilityTooltipFormat.Line(text, "$varcher_stat_area_duration", AbilityTooltipFormat.Seconds(Duration));
            AbilityTooltipFormat.Line(text, "$varcher_stat_area_radius", AbilityTooltipFormat.Meters(Radius));
            // The bonus is shown with an explicit plus sign, so 0.20 shows as "+20%".
            AbilityTooltipFormat.Line(text, "$varcher_stat_extra_damage_taken", AbilityTooltipFormat.SignedPercent("+", DamageBonus));
            AbilityTooltipFormat.Line(text, "$varcher_stat_cooldown", AbilityTooltipFormat.Seconds(Cooldown));
            AbilityTooltipFormat.Line(text, "$varcher_stat_arrow_cost", AbilityTooltipFormat.Count(ArrowCost));
            return text.ToString();
        }
    }

    /// <summary>
    /// Ability profiles keyed by manual item name:
    /// - Bind: binds the config of every manual tier.
    /// - TryGet*: resolve the equipped manual's profile while a bow with a draw attack is used.
    /// - TryBuildTooltip: per-manual tooltip builder shared by the manual's status effect
    ///   and the manual item hover.
    /// </summary>
    internal static class AbilityProfiles
    {
        /// <summary>
        /// Adding a two-digit tier to this prefix rebuilds a Death Mark manual's item name, as
        /// TryGetDeathMarkTier does.
        /// </summary>
        private const string DeathMarkManualPrefix = "RD_instructions_deathmark_";
        /// <summary>Name prefix shared by every ability manual's status effect.</summary>
        private const string ManualEffectPrefix = "SE_";

        /// <summary>
        /// Fills every profile dictionary, one entry per manual tier. Running it again replaces the
        /// entries with the same keys and creates new profile objects.
        /// </summary>
        internal static void Bind(Vikings_ArcherPlugin plugin)
        {
            // The arguments after the section name are the default values for that profile's
            // constructor, which decides what each one means.
            MultiShot["RD_instructions_multishot_01"] = new MultiShotProfile(plugin, "Multi Shot Manual I", 5, 4f, 0.5f, 14f, 1);
            MultiShot["RD_instructions_multishot_02"] = new MultiShotProfile(plugin, "Multi Shot Manual II", 6, 4f, 0.48f, 13f, 1);
            MultiShot["RD_instructions_multishot_03"] = new MultiShotProfile(plugin, "Multi Shot Manual III", 7, 4f, 0.47f, 12f, 2);
            MultiShot["RD_instructions_multishot_04"] = new MultiShotProfile(plugin, "Multi Shot Manual IV", 8, 4f, 0.45f, 11f, 2);
            MultiShot["RD_instructions_multishot_05"] = new MultiShotProfile(plugin, "Multi Shot Manual V", 9, 4f, 0.43f, 10f, 2);
            MultiShot["RD_instructions_multishot_06"] = new MultiShotProfile(plugin, "Multi Shot Manual VI", 10, 4f, 0.42f, 9f, 3);
            MultiShot["RD_instructions_multishot_07"] = new MultiShotProfile(plugin, "Multi Shot Manual VII", 11, 4f, 0.40f, 8f, 3);
            Barrage["RD_instructions_barrage_01"] = new BarrageProfile(plugin, "Barrage Manual I", 20, 0.75f, 1f, 8f, 40f, 0.40f, 26f, 2);
            Barrage["RD_instructions_barrage_02"] = new BarrageProfile(plugin, "Barrage Manual II", 26, 0.75f, 1f, 9f, 44f, 0.38f, 24f, 3);
            Barrage["RD_instructions_barrage_03"] = new BarrageProfile(plugin, "Barrage Manual III", 32, 0.75f, 1f, 10f, 48f, 0.37f, 23f, 3);
            Barrage["RD_instructions_barrage_04"] = new BarrageProfile(plugin, "Barrage Manual IV", 38, 0.75f, 1f, 11f, 53f, 0.35f, 21f, 4);
            Barrage["RD_instructions_barrage_05"] = new BarrageProfile(plugin, "Barrage Manual V", 45, 0.75f, 1f, 12f, 57f, 0.33f, 19f, 5);
            Barrage["RD_instructions_barrage_06"] = new BarrageProfile(plugin, "Barrage Manual VI", 52, 0.75f, 1f, 13f, 61f, 0.32f, 18f, 5);
            Barrage["RD_instructions_barrage_07"] = new BarrageProfile(plugin, "Barrage Manual VII", 60, 0.75f, 1f, 14f, 65f, 0.30f, 16f, 6);
            Ricochet["RD_instructions_ricochet_01"] = new RicochetProfile(plugin, "Ricochet Manual I", 3, 16f, 0.2f, 14f, 1);
            Ricochet["RD_instructions_ricochet_02"] = new RicochetProfile(plugin, "Ricochet Manual II", 4, 18f, 0.18f, 13f, 1);
            Ricochet["RD_instructions_ricochet_03"] = new RicochetProfile(plugin, "Ricochet Manual III", 5, 20f, 0.17f, 12f, 2);
            Ricochet["RD_instructions_ricochet_04"] = new RicochetProfile(plugin, "Ricochet Manual IV", 6, 22f, 0.15f, 11f, 2);
            Ricochet["RD_instructions_ricochet_05"] = new RicochetProfile(plugin, "Ricochet Manual V", 7, 24f, 0.13f, 10f, 2);
            Ricochet["RD_instructions_ricochet_06"] = new RicochetProfile(plugin, "Ricochet Manual VI", 8, 26f, 0.12f, 9f, 3);
            Ricochet["RD_instructions_ricochet_07"] = new RicochetProfile(plugin, "Ricochet Manual VII", 9, 28f, 0.10f, 8f, 3);
            Sentinel["RD_instructions_sentinel_01"] = new SentinelProfile(plugin, "Sentinel Manual I", 1, 15f, 1.2f, 0.4f, 18f, 30f, 2);
            Sentinel["RD_instructions_sentinel_02"] = new SentinelProfile(plugin, "Sentinel Manual II", 1, 18f, 1.1f, 0.42f, 20f, 29f, 3);
            Sentinel["RD_instructions_sentinel_03"] = new SentinelProfile(plugin, "Sentinel Manual III", 2, 20f, 1.0f, 0.4f, 21f, 27f, 3);
            Sentinel["RD_instructions_sentinel_04"] = new SentinelProfile(plugin, "Sentinel Manual IV", 2, 23f, 0.9f, 0.4f, 23f, 26f, 4);
            Sentinel["RD_instructions_sentinel_05"] = new SentinelProfile(plugin, "Sentinel Manual V", 3, 25f, 0.8f, 0.38f, 25f, 25f, 4);
            Sentinel["RD_instructions_sentinel_06"] = new SentinelProfile(plugin, "Sentinel Manual VI", 4, 28f, 0.7f, 0.36f, 26f, 23f, 5);
            Sentinel["RD_instructions_sentinel_07"] = new SentinelProfile(plugin, "Sentinel Manual VII", 5, 30f, 0.6f, 0.35f, 28f, 22f, 5);
            // The tier argument matches the name suffix, so 1 goes with "_01". If they did not
            // match, TryGetDeathMarkTier would return the wrong manual or none.
            DeathMark["RD_instructions_deathmark_01"] = new DeathMarkProfile(plugin, "Death Mark Manual I", 1, 8f, 12f, 0.20f, 22f, 1);
            DeathMark["RD_instructions_deathmark_02"] = new DeathMarkProfile(plugin, "Death Mark Manual II", 2, 9f, 15f, 0.23f, 21f, 2);
            DeathMark["RD_instructions_deathmark_03"] = new DeathMarkProfile(plugin, "Death Mark Manual III", 3, 11f, 18f, 0.27f, 19f, 2);
            DeathMark["RD_instructions_deathmark_04"] = new DeathMarkProfile(plugin, "Death Mark Manual IV", 4, 12f, 20f, 0.30f, 18f, 3);
            DeathMark["RD_instructions_deathmark_05"] = new DeathMarkProfile(plugin, "Death Mark Manual V", 5, 13f, 23f, 0.33f, 17f, 3);
            DeathMark["RD_instructions_deathmark_06"] = new DeathMarkProfile(plugin, "Death Mark Manual VI", 6, 15f, 25f, 0.37f, 15f, 4);
            DeathMark["RD_instructions_deathmark_07"] = new DeathMarkProfile(plugin, "Death Mark Manual VII", 7, 16f, 28f, 0.40f, 14f, 4);
        }

        /// <summary>
        /// Builds the hover tooltip for the manual with the given item name (<c>RD_instructions_*_NN</c>)
        /// from its bound profile -- the inventory-slot counterpart of the effect status tooltip.
        /// Returns false for non-manual item names.
        /// </summary>
        internal static bool TryBuildTooltip(string manualName, out string tooltip)
        {
            // The search starts from an empty string, and the first dictionary that holds the name
            // wins. The dictionaries are checked in a fixed order.
            tooltip = string.Empty;
            if (MultiShot.TryGetValue(manualName, out MultiShotProfile multiShotProfile))
            {
                tooltip = multiShotProfile.BuildTooltip();
            }
            else if (Barrage.TryGetValue(manualName, out BarrageProfile barrageProfile))
            {
                tooltip = barrageProfile.BuildTooltip();
            }
            else if (Ricochet.TryGetValue(manualName, out RicochetProfile ricochetProfile))
            {
                tooltip = ricochetProfile.BuildTooltip();
            }
            else if (Sentinel.TryGetValue(manualName, out SentinelProfile sentinelProfile))
            {
                tooltip = sentinelProfile.BuildTooltip();
            }
            else if (DeathMark.TryGetValue(manualName, out DeathMarkProfile deathMarkProfile))
            {
                tooltip = deathMarkProfile.BuildTooltip();
            }

            // Success is judged by the tooltip's length, so an unknown name returns false. A
            // profile whose tooltip builds empty would also return false.
            return tooltip.Length > 0;
        }

        internal static bool TryGetMultiShot(Humanoid owner, ItemDrop.ItemData weapon, out MultiShotProfile profile)
        {
            profile = null;
            // The out value is set to null first because the short-circuit skips TryGetValue when
            // the weapon is not a bow draw. With no manual equipped, the name is empty and no
            // bound key matches.
            return IsBowDraw(weapon) && MultiShot.TryGetValue(GetEquippedManualName(owner), out profile);
        }

        internal static bool TryGetBarrage(Humanoid owner, ItemDrop.ItemData weapon, out BarrageProfile profile)
        {
            profile = null;
            return IsBowDraw(weapon) && Barrage.TryGetValue(GetEquippedManualName(owner), out profile);
        }

        internal static bool TryGetRicochet(Humanoid owner, ItemDrop.ItemData weapon, out RicochetProfile profile)
        {
            profile = null;
            return IsBowDraw(weapon) && Ricochet.TryGetValue(GetEquippedManualName(owner), out profile);
        }

        internal static bool TryGetSentinel(Humanoid owner, ItemDrop.ItemData weapon, out SentinelProfile profile)
        {
            profile = null;
            return IsBowDraw(weapon) && Sentinel.TryGetValue(GetEquippedManualName(owner), out profile);
        }

        internal static bool TryGetDeathMark(Humanoid owner, ItemDrop.ItemData weapon, out DeathMarkProfile profile)
        {
            profile = null;
            return IsBowDraw(weapon) && DeathMark.TryGetValue(GetEquippedManualName(owner), out profile);
        }

        /// <summary>True when the equipped manual grants an ability used from a bow draw (Sentinel excluded).</summary>
        internal static bool HasDrawAbility(Humanoid owner, ItemDrop.ItemData weapon)
        {
            // The checks run in order and stop at the first match. Sentinel is left out, so a
            // Sentinel manual alone returns false.
            return TryGetMultiShot(owner, weapon, out _)
                || TryGetBarrage(owner, weapon, out _)
                || TryGetRicochet(owner, weapon, out _)
                || TryGetDeathMark(owner, weapon, out _);
        }

        internal static bool TryGetDeathMarkTier(int tier, out DeathMarkProfile profile)
        {
            // Tier 7 builds the name "RD_instructions_deathmark_07". Tiers that were never bound,
            // such as 0 or 10, simply return false.
            return DeathMark.TryGetValue(DeathMarkManualPrefix + tier.ToString("00", System.Globalization.CultureInfo.InvariantCulture), out profile);
        }

        private static string GetEquippedManualName(Humanoid owner)
        {
            // The manual is read from the archer's manual slot. A manual with no drop prefab is
            // treated the same as having no manual.
            ItemDrop.ItemData manual = ArcherCustomSlot.Manual.GetEquipped(owner);
            if (manual == null || manual.m_dropPrefab == null)
            {
                return string.Empty;
            }
            // The dictionary keys are prefab names, so the lookup uses the prefab name and not the
            // item's display name.
            return Utils.GetPrefabName(manual.m_dropPrefab.name);
        }

        /// <summary>
        /// The weapon counts only if its primary attack is a bow draw. A null weapon or missing
        /// shared data gives false.
        /// </summary>
        private static bool IsBowDraw(ItemDrop.ItemData weapon)
        {
            return weapon?.m_shared?.m_attack != null && weapon.m_shared.m_attack.m_bowDraw;
        }

        /// <summary>
        /// Case-insensitive keys let item names match whatever their letter case.
        /// </summary>
        private static readonly Dictionary<string, MultiShotProfile> MultiShot = new Dictionary<string, MultiShotProfile>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, BarrageProfile> Barrage = new Dictionary<string, BarrageProfile>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, RicochetProfile> Ricochet = new Dictionary<string, RicochetProfile>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, SentinelProfile> Sentinel = new Dictionary<string, SentinelProfile>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, DeathMarkProfile> DeathMark = new Dictionary<string, DeathMarkProfile>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Tooltip seam: SE_Stats.GetTooltipString routes a hovered manual effect icon ('SE_' prefixed
        /// names) to the same per-manual tooltip the inventory slot shows.
        /// </summary>
        [HarmonyPatch(typeof(SE_Stats), nameof(SE_Stats.GetTooltipString))]
        private static class Patch_SE_Stats_GetTooltipString
        {
            private static void Postfix(SE_Stats __instance, ref string __result)
            {
                // For example, "SE_RD_instructions_deathmark_03" becomes
                // "RD_instructions_deathmark_03" once the prefix is removed, which gives the
                // tooltip for Death Mark Manual III.
                string effectName = Utils.GetPrefabName(__instance.name);
                // The prefix check is case-sensitive, even though the dictionary lookup that
                // follows is not.
                if (!effectName.StartsWith(ManualEffectPrefix, StringComparison.Ordinal))
                {
                    return;
                }
                // Effects that do not map to a bound manual keep the game's own tooltip unchanged.
                if (AbilityProfiles.TryBuildTooltip(effectName.Substring(ManualEffectPrefix.Length), out string manualTooltip))
                {
                    __result = manualTooltip;
                }
            }
        }
    }
}
