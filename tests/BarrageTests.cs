/*
 * Tests the barrage ability through a simulated frame loop. The Ability helpers spawn an archer
 * who has used a manual, spawn creatures, and hold or release the middle mouse button. Each test
 * then reads the marker, arrow count, cooldown and projectiles the plugin leaves in the scene.
 * Every test ends through End, which lets go of the button before Host.Reset, so a failed
 * assertion cannot leave the key held for the next test.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Vikings_Archer;
using Xunit;
using static Plugin.Tests.Ability;

namespace Plugin.Tests;

// Shared by the ability tests: the archer with a manual, creatures, and the secondary press.
public static class Ability
{
    public static Player Archer(string manual, int arrows = 60)
    {
        Player player = StartedPlugin.SpawnArcher(arrows);
        StartedPlugin.GiveAndUse(player, manual);
        return player;
    }

    /// <summary>
    /// Health is set to 1000, so three creatures start at 3000 together: the total the first
    /// barrage test checks has fallen.
    /// </summary>
    public static Character Creature(string prefab, Vector3 at)
    {
        Character c = StartedPlugin.Spawn(prefab, at, Quaternion.identity).GetComponent<Character>();
        c.SetMaxHealth(1000f);
        c.SetHealth(1000f);
        return c;
    }

    public static void Press(float seconds) { Input.SetKey(KeyCode.Mouse2, true); Host.Run(seconds); }
    public static void Release() { Input.SetKey(KeyCode.Mouse2, false); Host.Step(); }
    public static Vector3 V(float x, float z) => new Vector3(x, 0f, z);
    /// <summary>
    /// Looks at the point, holds one second, releases, then runs `after` seconds so that
    /// projectiles spawned late are in the scene.
    /// </summary>
    public static void Shoot(Player p, Vector3 at, float after = 1f) { p.LookAt(at); Press(1f); Release(); Host.Run(after); }
    public static int Arrows(Player p) => p.GetInventory().CountItems("$item_arrow_wood");
    public static void End() { Input.SetKey(KeyCode.Mouse2, false); Host.Reset(); }
}

public class BarrageTests
{
    /// <summary>
    /// SingleOrDefault gives null when no marker exists and throws when two do, so each call also
    /// checks that there is at most one.
    /// </summary>
    private static CircleProjector Marker() => Object.FindObjectsOfType<CircleProjector>().SingleOrDefault();

    private static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;

    /// <summary>
    /// The seed fixes the random spread so the counts below repeat. a at (0,20) and b at (3,21) lie
    /// inside the 8 m circle around (5,20). late at (5,35) is 15 m out until frame 60 moves it to
    /// (9,23), 5 m from the centre, so arrows aimed at it show that targets are still picked while
    /// the volley falls.
    /// </summary>
    [Fact]
    public void HeldAimPlacesMarkerAndReleaseRainsArrowsOnCreaturesInside()
    {
        try
        {
            Random.InitState(1);
            Player p = Archer("RD_instructions_barrage_01");
            Character a = Creature("Greyling", V(0, 20));
            Character b = Creature("Greyling", V(3, 21));
            Character late = Creature("Greyling", V(5, 35));
            p.LookAt(V(0, 20));
            Press(1f);
            Assert.Equal(8f, Marker().m_radius);
            p.LookAt(V(5, 20));
            Host.Step();
            Vector3 center = Marker().transform.position;
            Assert.True(Vector3.Distance(center, V(5, 20)) < 0.2f);

            Release();
            // The release costs 2 of the 60 arrows and starts a cooldown of more than 25 s, yet no
            // arrow exists until after the 1.95 s run.
            Assert.Equal(58, Arrows(p));
            Assert.True(AbilityCooldown.Barrage.IsOnCooldown(p, out float left) && left > 25f);
            Assert.Empty(Object.FindObjectsOfType<Projectile>());
            Host.Run(1.95f);
            Assert.Empty(Object.FindObjectsOfType<Projectile>());
            var seen = new HashSet<Projectile>();
            var hunted = new Dictionary<Character, int> { [a] = 0, [b] = 0, [late] = 0 };
            // With markerFrames starting at 117 and the range of 299 to 301 below, the marker must
            // show in 182 to 184 of the 200 stepped frames.
            int ground = 0, markerFrames = 117;
            for (int i = 0; i < 200; i++)
            {
                if (Marker() != null) markerFrames++;
                if (i == 60) late.transform.position = V(9, 23);
                Host.Step();
                foreach (Projectile arrow in Object.FindObjectsOfType<Projectile>().Where(seen.Add))
                {
                    Vector3 at = arrow.transform.position;
                    // A new arrow counts as aimed at a creature when it is above 35.5 and within
                    // 1.01 m of that creature's centre horizontally. Any other arrow must start at
                    // exactly 35 and inside the 8 m circle, as a shot at open ground.
                    Character target = hunted.Keys.FirstOrDefault(c => at.y > 35.5f && Flat(at - c.GetCenterPoint()) <= 1.01f);
                    if (target != null) hunted[target]++;
                    else { Assert.Equal(35f, at.y, 2); Assert.True(Flat(at - center) <= 8.01f); ground++; }
                }
            }
            Assert.InRange(markerFrames, 299, 301);
            Assert.Equal(20, seen.Count);
            // Of the 20 arrows, 2 to 8 go to open ground, and a and b get shares within one of
            // each other.
            Assert.InRange(ground, 2, 8);
            Assert.InRange(hunted[a] - hunted[b], -1, 1);
            Assert.True(hunted[late] > 0);
            Assert.True(a.GetHealth() + b.GetHealth() + late.GetHealth() < 3000f);
        }
        finally { End(); }
    }

    /// <summary>
    /// Aiming at (36,48), 60 m away, puts the marker at (24,32): 40 m along the same (0.6,0.8)
    /// heading.
    /// </summary>
    [Fact]
    public void AimPointFartherThanRangeIsPulledBackOnSameHeading()
    {
        try
        {
            Player p = Archer("RD_instructions_barrage_01");
            p.LookAt(V(36, 48));
            Press(0.2f);
            Assert.True(Vector3.Distance(Marker().transform.position, V(24, 32)) < 0.05f);
        }
        finally { End(); }
    }

    /// <summary>
    /// Around (0,5) with the 8 m radius the first test's marker shows: the Greyling at (6,8), 6.7 m
    /// away, counts and the one at (0,15), 10 m away, does not. The plain deer is skipped while the
    /// aggravatable one counts. The Greyling at zero health is skipped. The other player counts
    /// only once the archer has PvP on.
    /// </summary>
    [Fact]
    public void OnlyLivingHostileOrAggravatableCreaturesInsideAreHunted()
    {
        try
        {
            Player p = Archer("RD_instructions_barrage_01");
            AbilityProfiles.TryGetBarrage(p, p.GetCurrentWeapon(), out BarrageProfile profile);
            Vector3 center = V(0, 5);
            Character inside = Creature("Greyling", V(6, 8));
            Creature("Greyling", V(0, 15));
            Creature("Deer", V(-3, 5));
            Character angryDeer = Creature("Deer", V(3, 5));
            angryDeer.GetBaseAI().m_aggravatable = true;
            Creature("Greyling", V(0, 7)).SetHealth(0f);
            Character other = StartedPlugin.Spawn("Player", V(1, 3), Quaternion.identity).GetComponent<Character>();
            Assert.Equal(new[] { inside, angryDeer }.ToHashSet(), BarrageProjectiles.FindTargetsInArea(p, center, profile).ToHashSet());
            p.SetPVP(true);
            Assert.Contains(other, BarrageProjectiles.FindTargetsInArea(p, center, profile));
        }
        finally { End(); }
    }

    /// <summary>
    /// A height of 4000 is all that sets the first press apart from the one at the origin. That
    /// press is refused with a message, shows no marker, spends no arrows and starts no cooldown.
    /// </summary>
    [Fact]
    public void RefusedIndoorsAndOnCooldownAndDroppedOnWeaponSwitch()
    {
        try
        {
            Player p = Archer("RD_instructions_barrage_01");
            p.transform.position = new Vector3(0f, 4000f, 0f);
            p.LookAt(new Vector3(0f, 3990f, 20f));
            Press(0.5f);
            Release();
            Assert.Equal("Barrage cannot be used here", MessageHud.instance.m_log.Last().m_text);
            Assert.Null(Marker());
            Assert.Equal(60, Arrows(p));
            Assert.False(AbilityCooldown.Barrage.IsOnCooldown(p, out _));

            p.transform.position = Vector3.zero;
            p.LookAt(V(0, 20));
            Press(0.5f);
            Assert.NotNull(Marker());
            ItemDrop.ItemData bow = p.GetCurrentWeapon();
            // Switching to the knife while the button is held drops the marker, and the release
            // that follows spends nothing.
            StartedPlugin.GiveAndUse(p, "KnifeFlint");
            Host.Step();
            Assert.Null(Marker());
            Release();
            Assert.Equal(60, Arrows(p));

            p.EquipItem(bow);
            Press(0.5f);
            Release();
            Assert.Equal(58, Arrows(p));
            // This press falls inside the cooldown of the paid barrage, so the count stays at 58.
            Press(0.5f);
            Release();
            Assert.Equal(58, Arrows(p));
        }
        finally { End(); }
    }
}
