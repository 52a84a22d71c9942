/*
 * Checks the tier III sentinel manual. A middle-button press spends arrows and places turret
 * stands with raven effects; the stands aim at the nearest valid enemy, refuse player use, and
 * vanish after their lifetime. Archer equips the manual and sets Bows to 100; Press aims and taps
 * the key over two frames; Host.Run advances simulated time. WithConfig swaps one entry of the
 * manual's config section for one test and restores it before resetting the host. Turret, raven
 * and arrow counts are read from the whole scene, so each test ends with a reset.
 */
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using Vikings_Archer;
using Xunit;

namespace Plugin.Tests;

public class SentinelTests
{
    private const string Section = "Sentinel Manual III";
    private static readonly Vector3 Aimed = new(0f, 0f, 8f);

    // The local archer with a bow, wood arrows and the tier III manual (2 sentinels, 20 s, 1.0 s, 0.4, 21 m, 27 s, cost 3).
    private static Player Archer(int arrows = 10)
    {
        Player player = StartedPlugin.SpawnArcher(arrows);
        StartedPlugin.GiveAndUse(player, "RD_instructions_sentinel_03");
        // Bows at 100 fixes the turret damage the first test expects.
        player.GetSkills().SetSkillLevel(Skills.SkillType.Bows, 100f);
        return player;
    }

    private static void Press(Player player, Vector3 aim)
    {
        // Stands are placed where the player looks, so aim is set first; the key is held one frame
        // and released the next to make a single press.
        player.LookAt(aim);
        Input.SetKey(KeyCode.Mouse2, true);
        Host.Step(1f / 60f);
        Input.SetKey(KeyCode.Mouse2, false);
        Host.Step(1f / 60f);
    }

    private static Turret[] Turrets() => Object.FindObjectsOfType<Turret>();
    private static Turret TurretAt(Vector3 point) => Turrets().Single(t => Vector3.Distance(t.transform.position, point) < 0.01f);
    /// <summary>
    /// Counts every transform whose name starts with the raven prefab, so ravens from placing and
    /// from vanishing add up together.
    /// </summary>
    private static int Ravens() => Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith(SentinelAbility.RavenPrefab));
    private static int Arrows(Player player) => player.GetInventory().CountItems("$item_arrow_wood");

    private static Character Spawn(string name, Vector3 position) =>
        StartedPlugin.Spawn(name, position, Quaternion.identity).GetComponent<Character>();

    private static void WithConfig<T>(string key, T value, System.Action run)
    {
        // The entry is found by section and key and cast to its own type; a wrong T throws here,
        // before any value changes.
        var entry = (ConfigEntry<T>)StartedPlugin.Instance.Config[Section, key];
        T old = entry.Value;
        entry.Value = value;
        try { run(); }
        finally { entry.Value = old; Host.Reset(); }
    }

    [Fact]
    public void PressPlacesTwoSentinelsThatShootANearCreatureOnceASecondAndVanish()
    {
        Player player = Archer();
        try
        {
            Character greyling = Spawn("Greyling", new Vector3(0f, 0f, 18f));
            greyling.SetMaxHealth(1000f);
            greyling.SetHealth(1000f);
            Press(player, Aimed);

            // 10 − 3 = 7 arrows remain; one stand stands at the aim and the other 10 m to its
            // side.
            Assert.Equal(7, Arrows(player));
            Assert.Equal(2, Turrets().Length);
            TurretAt(Aimed);
            TurretAt(Aimed + new Vector3(10f, 0f, 0f));
            Assert.Equal(2, Ravens());
            Assert.True(AbilityCooldown.Sentinel.IsOnCooldown(player, out float remaining));
            // The 27 s cooldown has lost at most a frame or two.
            Assert.InRange(remaining, 26.9f, 27f);

            // The greyling is 10 m beyond the aim, inside range, so both stands take it as target
            // within 1.5 s.
            Host.Run(1.5f);
            Assert.All(Turrets(), t => Assert.Equal(greyling, t.m_target));
            float health = greyling.GetHealth();
            Host.Run(5f);
            float shot = 0.4f * (22f + 22f); // 0.4 of the bow's and the wood arrow's pierce at Bows skill 100
            Assert.Equal(shot, greyling.m_lastHit.m_damage.m_pierce, 3);
            // Two stands firing once a second for 5 s land about 10 shots.
            Assert.InRange((health - greyling.GetHealth()) / shot, 9.9f, 10.1f);

            // A press while on cooldown costs no arrows and adds no ravens.
            Press(player, Aimed);
            Assert.Equal(7, Arrows(player));
            Assert.Equal(2, Ravens());

            Turret turret = Turrets()[0];
            // The stand refuses every use: no hover text, no interaction, no loading arrows, no
            // taking items, and the arrow count stays 7.
            Assert.Equal("", turret.GetHoverText());
            Assert.Equal("", turret.GetHoverName());
            Assert.False(turret.Interact(player, false, false));
            Assert.False(turret.UseItem(player, player.GetInventory().GetAllItems().First(i => i.m_shared.m_name == "$item_arrow_wood")));
            Assert.False(turret.TryGetItems(player, out var items));
            Assert.Empty(items);
            Assert.False(turret.CanUseItems(player, true));
            Assert.Equal(7, Arrows(player));

            // After about 1.5 + 5 + 13.4 = 19.9 s the stands remain; 0.2 s later both are gone and
            // each has added one raven.
            Host.Run(13.4f);
            Assert.Equal(2, Turrets().Length);
            Host.Run(0.2f);
            Assert.Empty(Turrets());
            Assert.Equal(4, Ravens());
        }
        finally
        {
            Host.Reset();
        }
    }

    [Fact]
    public void TooFewArrowsPlaceNothing()
    {
        // Two arrows are below the cost of three, so the press places nothing, spends nothing,
        // starts no cooldown and logs the shared message.
        Player player = Archer(2);
        try
        {
            Press(player, Aimed);
            Assert.Empty(Turrets());
            Assert.Equal(2, Arrows(player));
            Assert.False(AbilityCooldown.Sentinel.IsOnCooldown(player, out _));
            Assert.Equal("Not enough arrows for this ability", MessageHud.instance.m_log.Last().m_text);
        }
        finally
        {
            Host.Reset();
        }
    }

    [Fact]
    public void PlacingAgainReplacesTheFirstStandAtOnce() => WithConfig("Sentinel Cooldown", 5f, () =>
    {
        // With a 5 s cooldown, the press after 6 s is allowed: arrows fall 10 − 3 − 3 = 4 and the
        // new pair replaces the old at once, so two stands remain and ravens reach 6.
        Player player = Archer();
        Press(player, Aimed);
        Host.Run(6f);
        Press(player, new Vector3(0f, 0f, 4f));
        Assert.Equal(4, Arrows(player));
        Assert.Equal(2, Turrets().Length);
        TurretAt(new Vector3(0f, 0f, 4f));
        Assert.Equal(6, Ravens());
    });

    // Four sentinels: one at the centre, three on the 10 m ring at 0°, 120° and 240°; an aim farther than 20 m puts the
    // centre 2.5 m in front of the player.
    [Fact]
    public void RingPointsSpreadEvenlyAroundTheCentre() => WithConfig("Sentinel Count", 4, () =>
    {
        Player player = Archer();
        Press(player, new Vector3(0f, 0f, 30f));
        Vector3 centre = new(0f, 0f, 2.5f);
        TurretAt(centre);
        foreach (float degrees in new[] { 0f, 120f, 240f })
        {
            // Ring point = centre + (cos a, 0, sin a) × 10: 0° gives (10, 0, 2.5), 120° gives (−5,
            // 0, about 11.16).
            float a = degrees * Mathf.Deg2Rad;
            TurretAt(centre + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 10f);
        }
    });

    // Nearer creatures that sleep, stand behind a wall or are animals, and one beyond range, are passed over.
    [Fact]
    public void TargetIsTheClosestAwakeVisibleEnemyInRange()
    {
        Player player = Archer();
        try
        {
            // From the aim: a sleeper at 3 m, a greyling 4 m away behind a workbench at 2 m, a
            // deer at 2 m, and a greyling 30 m away, past the 21 m range.
            Spawn("Greyling", Aimed + new Vector3(3f, 0f, 0f)).GetBaseAI().m_sleeping = true;
            Spawn("Greyling", Aimed + new Vector3(0f, 0f, 4f));
            StartedPlugin.Spawn("piece_workbench", Aimed + new Vector3(0f, 0f, 2f), Quaternion.identity);
            Spawn("Deer", Aimed + new Vector3(0f, 0f, -2f));
            Spawn("Greyling", Aimed + new Vector3(-30f, 0f, 0f));
            Press(player, Aimed);
            Host.Run(1f);
            Turret centre = TurretAt(Aimed);
            Assert.Null(centre.m_target);

            // Two awake greylings at 6 m and 8 m; within half a second the nearer is chosen.
            Character near = Spawn("Greyling", Aimed + new Vector3(-6f, 0f, 0f));
            Spawn("Greyling", Aimed + new Vector3(-8f, 0f, 0f));
            Host.Run(0.5f);
            Assert.Equal(near, centre.m_target);
        }
        finally
        {
            Host.Reset();
        }
    }
}
