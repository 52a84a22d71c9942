/*
 * Covers the multishot cooldown and its tooltips. A status effect shows the cooldown's time and
 * blocks reuse. The cooldown's start and length are kept in the player's custom data, so a relog
 * resumes it. The manual's stats appear in the tooltips. These tests reuse the MultiShotTests
 * helpers.
 */
using System;
using System.Globalization;
using UnityEngine;
using Vikings_Archer;
using Xunit;
using static Plugin.Tests.MultiShotTests;

namespace Plugin.Tests;

public class CooldownTests
{
    /// <summary>
    /// Custom data keys holding the cooldown's start, in network-clock seconds, and its length.
    /// </summary>
    private const string Last = "varcher_cd_bow_multishot_secondary_last", Duration = "varcher_cd_bow_multishot_secondary_duration";
    private static readonly int CooldownHash = "SE_VARCHER_CD_BOW_MULTISHOT_SECONDARY".GetStableHashCode();

    [Fact]
    public void CooldownBlocksReuseShowsItsIconAndEnds()
    {
        try
        {
            Player player = SpawnWithManual(50);
            Assert.Equal(7, Shoot().Length);
            StatusEffect icon = player.GetSEMan().GetStatusEffect(CooldownHash);
            Assert.Equal("$se_cooldown_bow_multishot", icon.m_name);
            Assert.Equal(12f, icon.m_ttl);

            // Counted from the release, 0.05 s plus 9 s plus the next press's 1.05 s is still
            // under 12 s, so that press is refused and only the first shot's 2 arrows are gone.
            // Two more seconds pass 12 s, and the effect ends.
            Host.Run(9f);
            Assert.Empty(Shoot());
            Assert.Equal(48, Arrows(player));
            Host.Run(2f);
            Assert.Null(player.GetSEMan().GetStatusEffect(CooldownHash));
            Assert.Equal(7, Shoot().Length);
        }
        finally { Host.Reset(); }
    }

    [Fact]
    public void CooldownSurvivesARelog()
    {
        try
        {
            SpawnWithManual(50);
            Shoot();
            Host.Run(3.5f);
            Game.instance.Logout();
            Host.Step();
            Player player = Game.instance.SpawnPlayer(Vector3.zero);
            player.SetLookDir(Vector3.forward);
            Host.Step();
            StatusEffect icon = player.GetSEMan().GetStatusEffect(CooldownHash);
            // A ttl of 9 rather than 12 shows that the effect rebuilt after the relog counts only
            // the time still left.
            Assert.Equal(9f, icon.m_ttl);
            Assert.Empty(Shoot());
            Host.Run(8f);
            Assert.Equal(7, Shoot().Length);
        }
        finally { Host.Reset(); }
    }

    /// <summary>
    /// now is the ZNet time in seconds. A start 3 s ago with a length of 12 leaves 9 s; 20 s ago
    /// has run out; a start 100 s ahead is not taken as a cooldown; no length means none. The start
    /// key is kept only while the cooldown holds.
    /// </summary>
    [Theory]
    [InlineData(-3.0, "12", true)]
    [InlineData(-20.0, "12", false)]
    [InlineData(100.0, "12", false)]
    [InlineData(-3.0, null, false)]
    public void SavedCooldownIsJudgedByTheNetworkClock(double startOffset, string duration, bool onCooldown)
    {
        try
        {
            StartedPlugin.LoadScene();
            Player player = Game.instance.SpawnPlayer(Vector3.zero);
            double now = ZNet.instance.GetTime().Ticks / (double)TimeSpan.TicksPerSecond;
            player.m_customData[Last] = (now + startOffset).ToString(CultureInfo.InvariantCulture);
            if (duration != null) player.m_customData[Duration] = duration;
            Assert.Equal(onCooldown, AbilityCooldown.MultiShot.IsOnCooldown(player, out float remaining));
            Assert.Equal(onCooldown ? 9f : 0f, remaining, 2);
            Assert.Equal(onCooldown, player.m_customData.ContainsKey(Last));
        }
        finally { Host.Reset(); }
    }

    [Fact]
    public void ManualEffectAndItemTooltipShowTheManualsStats()
    {
        try
        {
            Player player = StartedPlugin.SpawnArcher();
            ItemDrop.ItemData manual = StartedPlugin.GiveAndUse(player, "RD_instructions_multishot_02");
            StatusEffect effect = player.GetSEMan().GetStatusEffect("SE_RD_instructions_multishot_02".GetStableHashCode());
            // The stats of the second multishot manual: the same text makes up the effect's
            // tooltip and ends the item's tooltip.
            const string stats = "Projectiles: <color=orange>6</color>\nSpread: <color=orange>4°</color>\nDamage per arrow: <color=orange>48%</color>\n" +
                "Cooldown: <color=orange>13s</color>\nArrow cost: <color=orange>1</color>";
            Assert.Equal(stats, Localization.instance.Localize(effect.GetTooltipString()));
            Assert.EndsWith("\n" + stats, manual.GetTooltip());

            // Any other effect keeps its own text.
            var other = ScriptableObject.CreateInstance<SE_Stats>();
            other.name = "SE_Rested";
            other.m_tooltip = "Resting";
            Assert.Equal("Resting", other.GetTooltipString());
        }
        finally { Host.Reset(); }
    }
}
