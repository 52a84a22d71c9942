/*
 * Loads sprites and prefabs from the rd_archer asset bundle and routes the bundle's audio sources
 * into the game's master mixer. It also holds config-backed settings for four abilities: Multi
 * Shot, Barrage, Ricochet and Sentinel. Each profile registers its entries through plugin.config
 * under a given section, with the constructor arguments as defaults. It clamps every value when
 * read and builds tooltip lines from the clamped values with AbilityTooltipFormat. Audio routing
 * runs from Initialize and again after each AudioMan Awake, skipping a mixer it has already
 * routed.
 */
using BepInEx.Configuration;
using HarmonyLib;
using System.Text;
using UnityEngine;
using UnityEngine.Audio;

namespace Vikings_Archer;

internal static class ArcherAssets
{
    internal const string BundleName = "rd_archer";

    /// <summary>
    /// Each read calls ItemManager.PrefabManager.RegisterAssetBundle with the bundle name and
    /// "assets"; Load and the mixer code read it whenever they need the bundle.
    /// </summary>
    internal static AssetBundle Bundle => ItemManager.PrefabManager.RegisterAssetBundle(BundleName, "assets");

    internal static Sprite GetSprite(string name) => Load<Sprite>(name);

    internal static GameObject GetPrefab(string name) => Load<GameObject>(name);

    /// <summary>
    /// Keyed by name only, so a name missing as a Sprite and then as a GameObject warns once in
    /// total.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> ReportedMissing = new();

    /// <summary>
    /// Returns null without logging when the bundle is missing or the name is blank. A missing
    /// asset also returns null, with a warning the first time that name fails.
    /// </summary>
    private static T Load<T>(string name) where T : Object
    {
        var bundle = Bundle;
        if (bundle == null || string.IsNullOrWhiteSpace(name))
            return null;

        var asset = bundle.LoadAsset<T>(name);
        if (asset == null && ReportedMissing.Add(name))
            ArcherLog.Warning($"[Assets] {typeof(T).Name} '{name}' not found in bundle {BundleName}.");
        return asset;
    }
}

internal static class ArcherAudioMixer
{
    /// <summary>
    /// Group used when a source's current group name has no match in the master mixer. If the
    /// master mixer lacks this group, Route does nothing.
    /// </summary>
    private const string FallbackGroup = "SFX";

    /// <summary>
    /// Set only by Initialize. It marks that initialization succeeded, and Route needs it before
    /// doing anything.
    /// </summary>
    private static AssetBundle _bundle;
    /// <summary>
    /// Master mixer that Route last finished routing to. Route skips that mixer, but runs again if
    /// AudioMan supplies a different one.
    /// </summary>
    private static AudioMixer _appliedMixer;

    /// <summary>
    /// Returns early in batch mode, for a null plugin, or once _bundle is set. If the bundle is not
    /// loaded, it warns and leaves _bundle null, so a later call can try again.
    /// </summary>
    internal static void Initialize(BepInEx.BaseUnityPlugin plugin)
    {
        if (plugin == null || Application.isBatchMode || _bundle != null)
            return;

        var bundle = ArcherAssets.Bundle;
        if (bundle == null)
        {
            ArcherLog.Warning("[AudioMixer] Asset bundle not loaded; audio routing skipped.");
            return;
        }

        _bundle = bundle;
        Route();
    }

    /// <summary>
    /// Collects every AudioSource in the bundle's prefabs, including inactive children, and the
    /// mixers they output to. It then adds any loaded source whose group belongs to one of those
    /// mixers rather than the master. Each collected source moves to the master group with the same
    /// name, ignoring case, or to SFX. For example, a source on a bundle group named "Impact" goes
    /// to a master "Impact" group if there is one, otherwise to SFX.
    /// </summary>
    private static void Route()
    {
        var mixer = AudioMan.instance != null ? AudioMan.instance.m_masterMixer : null;
        if (_bundle == null || mixer == null || mixer == _appliedMixer)
            return;

        var groups = GetGroupsByName(mixer);
        if (!groups.TryGetValue(FallbackGroup, out var fallbackGroup))
            return;

        var sources = new System.Collections.Generic.HashSet<AudioSource>();
        var mixers = new System.Collections.Generic.HashSet<AudioMixer>();

        foreach (var prefab in _bundle.LoadAllAssets<GameObject>())
        {
            if (prefab == null)
                continue;

            foreach (var source in prefab.GetComponentsInChildren<AudioSource>(true))
            {
                if (source == null)
                    continue;

                sources.Add(source);
                var group = source.outputAudioMixerGroup;
                if (group != null && group.audioMixer != null)
                    mixers.Add(group.audioMixer);
            }
        }

        // FindObjectsOfTypeAll also returns inactive and already instantiated sources, so copies
        // spawned from bundle prefabs before routing are moved too.
        foreach (var source in Resources.FindObjectsOfTypeAll<AudioSource>())
        {
            if (source == null)
                continue;

            var group = source.outputAudioMixerGroup;
            // Sources already on the master mixer are skipped; only those on the bundle's own
            // mixers are added.
            if (group != null && group.audioMixer != mixer && mixers.Contains(group.audioMixer))
                sources.Add(source);
        }

        foreach (var source in sources)
        {
            if (source == null)
                continue;

            var current = source.outputAudioMixerGroup;
            source.outputAudioMixerGroup =
                current != null && groups.TryGetValue(current.name, out var targetGroup)
                    ? targetGroup
                    : fallbackGroup;
        }

        // Recorded only after all sources are moved. The early return when SFX is missing leaves
        // it unset, so the next AudioMan Awake tries again.
        _appliedMixer = mixer;
    }

    private static System.Collections.Generic.Dictionary<string, AudioMixerGroup> GetGroupsByName(AudioMixer mixer)
    {
        // Lookup ignores case. The empty sub-path lists the mixer's groups, and when two groups
        // share a name the first one found is kept.
        var map = new System.Collections.Generic.Dictionary<string, AudioMixerGroup>(System.StringComparer.OrdinalIgnoreCase);
        foreach (var group in mixer.FindMatchingGroups(string.Empty))
        {
            if (group != null && !map.ContainsKey(group.name))
                map[group.name] = group;
        }

        return map;
    }

    [HarmonyPatch(typeof(AudioMan), "Awake")]
    private static class Patch_AudioMan_Awake
    {
        /// <summary>
        /// A new AudioMan brings a master mixer that may differ from _appliedMixer, so routing runs
        /// again. Route itself returns if Initialize has not set _bundle.
        /// </summary>
        private static void Postfix()
        {
            if (!Application.isBatchMode)
                Route();
        }
    }
}

/// <summary>
/// Multi Shot settings. Every property clamps on each read, so hand-edited config values stay in
/// range: Projectiles 0 becomes 1 and 50 becomes 20, and Spread 60 becomes 45.
/// </summary>
internal sealed class MultiShotProfile
{
    private readonly ConfigEntry<int> _projectiles;
    private readonly ConfigEntry<float> _spread;
    private readonly ConfigEntry<float> _damageMultiplier;
    private readonly ConfigEntry<float> _cooldown;
    private readonly ConfigEntry<int> _arrowCost;

    internal MultiShotProfile(
        Vikings_ArcherPlugin plugin,
        string section,
        int projectiles,
        float spread,
        float damageMultiplier,
        float cooldown,
        int arrowCost)
    {
        _projectiles = plugin.config(section, "Multi Shot Projectiles", projectiles, "Number of projectiles fired by Multi Shot.");
        _spread = plugin.config(section, "Multi Shot Spread", spread, "Angle in degrees between neighboring arrows of the Multi Shot fan.");
        _damageMultiplier = plugin.config(section, "Multi Shot Damage Multiplier", damageMultiplier, "Damage multiplier applied to each Multi Shot projectile.");
        _cooldown = plugin.config(section, "Multi Shot Cooldown", cooldown, "Cooldown in seconds for Multi Shot.");
        _arrowCost = plugin.config(section, "Multi Shot Arrow Cost", arrowCost, "Arrow cost for each Multi Shot use.");
    }

    internal int Projectiles => Mathf.Clamp(_projectiles.Value, 1, 20);

    internal float Spread => Mathf.Clamp(_spread.Value, 0f, 45f);

    internal float DamageMultiplier => Mathf.Clamp(_damageMultiplier.Value, 0f, 10f);

    /// <summary>
    /// No upper bound; a negative cooldown reads as 0.
    /// </summary>
    internal float Cooldown => Mathf.Max(0f, _cooldown.Value);

    internal int ArrowCost => Mathf.Clamp(_arrowCost.Value, 1, 20);

    /// <summary>
    /// Builds one line per setting, in a fixed order, each from its clamped value. The damage
    /// multiplier is shown through AbilityTooltipFormat.Percent.
    /// </summary>
    internal string BuildTooltip()
    {
        var sb = new StringBuilder();
        AbilityTooltipFormat.Line(sb, "$varcher_stat_projectiles", AbilityTooltipFormat.Count(Projectiles));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_spread", AbilityTooltipFormat.Degrees(Spread));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_damage_per_arrow", AbilityTooltipFormat.Percent(DamageMultiplier));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_cooldown", AbilityTooltipFormat.Seconds(Cooldown));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_arrow_cost", AbilityTooltipFormat.Count(ArrowCost));
        return sb.ToString();
    }
}

/// <summary>
/// Barrage settings, clamped on each read. HuntChance 1.5 reads as 1 and -0.2 as 0. AreaRadius and
/// MaxCastRange have a floor of 1 and no ceiling. ArrowCost allows up to 60, where the other
/// profiles stop at 20.
/// </summary>
internal sealed class BarrageProfile
{
    private readonly ConfigEntry<int> _arrowCount;
    private readonly ConfigEntry<float> _huntChance;
    private readonly ConfigEntry<float> _aimSpread;
    private readonly ConfigEntry<float> _areaRadius;
    private readonly ConfigEntry<float> _maxCastRange;
    private readonly ConfigEntry<float> _damageMultiplier;
    private readonly ConfigEntry<float> _cooldown;
    private readonly ConfigEntry<int> _arrowCost;

    internal BarrageProfile(
        Vikings_ArcherPlugin plugin,
        string section,
        int arrowCount,
        float huntChance,
        float aimSpread,
        float areaRadius,
        float maxCastRange,
        float damageMultiplier,
        float cooldown,
        int arrowCost)
    {
        _arrowCount = plugin.config(section, "Barrage Arrow Count", arrowCount, "Number of arrows that fall during Barrage.");
        _huntChance = plugin.config(section, "Barrage Hunt Chance", huntChance, "Chance (0-1) that each arrow hunts a target inside the circle instead of falling at a random spot.");
        _aimSpread = plugin.config(section, "Barrage Aim Spread", aimSpread, "Random aim error in meters around the predicted target position for hunting arrows.");
        _areaRadius = plugin.config(section, "Barrage Area Radius", areaRadius, "Radius in meters of the Barrage impact area.");
        _maxCastRange = plugin.config(section, "Barrage Max Cast Range", maxCastRange, "Maximum range in meters for Barrage.");
        _damageMultiplier = plugin.config(section, "Barrage Damage Multiplier", damageMultiplier, "Damage multiplier applied to each Barrage projectile.");
        _cooldown = plugin.config(section, "Barrage Cooldown", cooldown, "Cooldown in seconds for Barrage.");
        _arrowCost = plugin.config(section, "Barrage Arrow Cost", arrowCost, "Arrow cost for each Barrage use.");
    }

    internal int ArrowCount => Mathf.Clamp(_arrowCount.Value, 1, 100);

    internal float HuntChance => Mathf.Clamp01(_huntChance.Value);

    /// <summary>
    /// Aim error in meters, held between 0 and 10.
    /// </summary>
    internal float AimSpread => Mathf.Clamp(_aimSpread.Value, 0f, 10f);

    internal float AreaRadius => Mathf.Max(1f, _areaRadius.Value);

    internal float MaxCastRange => Mathf.Max(1f, _maxCastRange.Value);

    internal float DamageMultiplier => Mathf.Clamp(_damageMultiplier.Value, 0f, 10f);

    internal float Cooldown => Mathf.Max(0f, _cooldown.Value);

    internal int ArrowCost => Mathf.Clamp(_arrowCost.Value, 1, 60);

    internal string BuildTooltip()
    {
        var sb = new StringBuilder();
        AbilityTooltipFormat.Line(sb, "$varcher_stat_arrows", AbilityTooltipFormat.Count(ArrowCount));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_area_radius", AbilityTooltipFormat.Meters(AreaRadius));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_max_range", AbilityTooltipFormat.Meters(MaxCastRange));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_damage_per_arrow", AbilityTooltipFormat.Percent(DamageMultiplier));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_cooldown", AbilityTooltipFormat.Seconds(Cooldown));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_arrow_cost", AbilityTooltipFormat.Count(ArrowCost));
        return sb.ToString();
    }
}

/// <summary>
/// Ricochet settings, clamped on each read. Bounces stays between 1 and 20, and BounceRange between
/// 1 and 40 meters.
/// </summary>
internal sealed class RicochetProfile
{
    private readonly ConfigEntry<int> _bounces;
    private readonly ConfigEntry<float> _bounceRange;
    private readonly ConfigEntry<float> _damageFalloff;
    private readonly ConfigEntry<float> _cooldown;
    private readonly ConfigEntry<int> _arrowCost;

    internal RicochetProfile(
        Vikings_ArcherPlugin plugin,
        string section,
        int bounces,
        float bounceRange,
        float damageFalloff,
        float cooldown,
        int arrowCost)
    {
        _bounces = plugin.config(section, "Ricochet Bounces", bounces, "Number of times the arrow jumps to another enemy after the first hit.");
        _bounceRange = plugin.config(section, "Ricochet Bounce Range", bounceRange, "Maximum distance in meters to find the next enemy.");
        _damageFalloff = plugin.config(section, "Ricochet Damage Falloff", damageFalloff, "Damage lost on each bounce (0.3 = 30% less than the previous hit).");
        _cooldown = plugin.config(section, "Ricochet Cooldown", cooldown, "Cooldown in seconds for Ricochet.");
        _arrowCost = plugin.config(section, "Ricochet Arrow Cost", arrowCost, "Arrow cost for each Ricochet use.");
    }

    internal int Bounces => Mathf.Clamp(_bounces.Value, 1, 20);

    internal float BounceRange => Mathf.Clamp(_bounceRange.Value, 1f, 40f);

    /// <summary>
    /// Capped at 0.95. By the entry's description, each bounce then keeps at least 5% of the
    /// previous hit; at 0.3, hits run 100%, 70%, 49%.
    /// </summary>
    internal float DamageFalloff => Mathf.Clamp(_damageFalloff.Value, 0f, 0.95f);

    internal float Cooldown => Mathf.Max(0f, _cooldown.Value);

    internal int ArrowCost => Mathf.Clamp(_arrowCost.Value, 1, 20);

    internal string BuildTooltip()
    {
        var sb = new StringBuilder();
        AbilityTooltipFormat.Line(sb, "$varcher_stat_bounces", AbilityTooltipFormat.Count(Bounces));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_bounce_range", AbilityTooltipFormat.Meters(BounceRange));
        // Falloff is shown with a leading "-" through SignedPercent, since it is a loss per
        // bounce.
        AbilityTooltipFormat.Line(sb, "$varcher_stat_damage_per_bounce", AbilityTooltipFormat.SignedPercent("-", DamageFalloff));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_cooldown", AbilityTooltipFormat.Seconds(Cooldown));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_arrow_cost", AbilityTooltipFormat.Count(ArrowCost));
        return sb.ToString();
    }
}

/// <summary>
/// Sentinel settings, clamped on each read. Count is 1 to 5, Duration 1 to 120 seconds,
/// FireInterval 0.2 to 10 seconds, and Range 3 to 60 meters. An interval of 0.05 reads as 0.2.
/// </summary>
internal sealed class SentinelProfile
{
    private readonly ConfigEntry<int> _count;
    private readonly ConfigEntry<float> _duration;
    private readonly ConfigEntry<float> _fireInterval;
    private readonly ConfigEntry<float> _damageMultiplier;
    private readonly ConfigEntry<float> _range;
    private readonly ConfigEntry<float> _cooldown;
    private readonly ConfigEntry<int> _arrowCost;

    internal SentinelProfile(
        Vikings_ArcherPlugin plugin,
        string section,
        int count,
        float duration,
        float fireInterval,
        float damageMultiplier,
        float range,
        float cooldown,
        int arrowCost)
    {
        _count = plugin.config(section, "Sentinel Count", count, "Number of Sentinels placed per use. Extra Sentinels appear in a circle around the aimed point.");
        _duration = plugin.config(section, "Sentinel Duration", duration, "Seconds the Sentinel stays on the ground.");
        _fireInterval = plugin.config(section, "Sentinel Fire Interval", fireInterval, "Seconds between Sentinel shots.");
        _damageMultiplier = plugin.config(section, "Sentinel Damage Multiplier", damageMultiplier, "Damage of each Sentinel shot relative to the owner's bow and arrow (0.3 = 30%).");
        _range = plugin.config(section, "Sentinel Range", range, "Distance in meters the Sentinel can see and shoot enemies.");
        _cooldown = plugin.config(section, "Sentinel Cooldown", cooldown, "Cooldown in seconds for Sentinel.");
        _arrowCost = plugin.config(section, "Sentinel Arrow Cost", arrowCost, "Arrow cost to place the Sentinel.");
    }

    internal int Count => Mathf.Clamp(_count.Value, 1, 5);

    internal float Duration => Mathf.Clamp(_duration.Value, 1f, 120f);

    internal float FireInterval => Mathf.Clamp(_fireInterval.Value, 0.2f, 10f);

    internal float DamageMultiplier => Mathf.Clamp(_damageMultiplier.Value, 0f, 10f);

    internal float Range => Mathf.Clamp(_range.Value, 3f, 60f);

    internal float Cooldown => Mathf.Max(0f, _cooldown.Value);

    internal int ArrowCost => Mathf.Clamp(_arrowCost.Value, 1, 20);

    /// <summary>
    /// Lists the sentinel count first, then timing, damage per shot, range, cooldown and arrow
    /// cost, each from its clamped value.
    /// </summary>
    internal string BuildTooltip()
    {
        var sb = new StringBuilder();
        AbilityTooltipFormat.Line(sb, "$varcher_stat_turrets", AbilityTooltipFormat.Count(Count));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_duration", AbilityTooltipFormat.Seconds(Duration));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_fire_interval", AbilityTooltipFormat.Seconds(FireInterval));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_damage_per_shot", AbilityTooltipFormat.Percent(DamageMultiplier));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_range", AbilityTooltipFormat.Meters(Range));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_cooldown", AbilityTooltipFormat.Seconds(Cooldown));
        AbilityTooltipFormat.Line(sb, "$varcher_stat_arrow_cost", AbilityTooltipFormat.Count(ArrowCost));
        return sb.ToString();
    }
}
