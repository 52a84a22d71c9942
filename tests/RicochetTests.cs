/*
 * Checks the ricochet manual: a hit jumps on to other creatures with less damage at each bounce,
 * picks its next target by distance, creature kind and line of sight, and a hit on the ground
 * starts no chain. Archer, Creature, Shoot, Arrows, V and End come from the shared Ability
 * helpers, and each test calls End in finally. Lost treats 1000 as full health, so every
 * creature's loss is compared as a ratio of the first hit's.
 */
using System.Linq;
using UnityEngine;
using Vikings_Archer;
using Xunit;
using static Plugin.Tests.Ability;

namespace Plugin.Tests;

public class RicochetTests
{
    private static float Lost(Character c) => 1000f - c.GetHealth();

    [Fact]
    public void HitJumpsToNearestOtherCreatureLosingDamageEachBounce()
    {
        try
        {
            Player p = Archer("RD_instructions_ricochet_01");
            Character[] row = Enumerable.Range(0, 5).Select(i => Creature("Greyling", new Vector3(5f * i, 0f, 10f))).ToArray();
            Shoot(p, row[0].GetCenterPoint());
            // The whole chain costs one arrow, leaving 59.
            Assert.Equal(59, Arrows(p));
            Assert.True(AbilityCooldown.Ricochet.IsOnCooldown(p, out float left) && left > 12f);
            Assert.True(Lost(row[0]) > 0f);
            // Each bounce keeps 0.8 of the damage before it: 0.8, 0.8² = 0.64, 0.8³ = 0.512 of the
            // first hit.
            Assert.Equal(0.8f, Lost(row[1]) / Lost(row[0]), 3);
            Assert.Equal(0.64f, Lost(row[2]) / Lost(row[0]), 3);
            Assert.Equal(0.512f, Lost(row[3]) / Lost(row[0]), 3);
            // The fifth creature takes nothing, so the chain stops after three bounces.
            Assert.Equal(0f, Lost(row[4]));
        }
        finally { End(); }
    }

    [Fact]
    public void NextTargetIsNearestValidCreatureInRangeWithClearLineAndGroundEndsChain()
    {
        try
        {
            Player p = Archer("RD_instructions_ricochet_01");
            // Seen from first at (0, 10): the deer is 2 m away, walled 4 m behind the wall at x =
            // 2, far 17 m, so clear at 7 m takes the bounce.
            Character first = Creature("Greyling", V(0, 10));
            Character deer = Creature("Deer", V(0, 12));
            Character walled = Creature("Greyling", V(4, 10));
            Character clear = Creature("Greyling", V(-7, 10));
            Character far = Creature("Greyling", V(0, 27));
            var wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("static_solid") };
            wall.transform.position = new Vector3(2f, 1.5f, 10f);
            wall.AddComponent<BoxCollider>().size = new Vector3(0.2f, 3f, 4f);
            Shoot(p, first.GetCenterPoint());
            Assert.True(Lost(first) > 0f);
            Assert.Equal(0.8f, Lost(clear) / Lost(first), 3);
            Assert.Equal(0f, Lost(deer) + Lost(walled) + Lost(far));

            // A fresh archer shoots the ground at (0, 12): one arrow is spent, but a creature
            // about 2.2 m away is never hit.
            p = Archer("RD_instructions_ricochet_01");
            Character near = Creature("Greyling", V(-1, 14));
            Shoot(p, V(0, 12));
            Assert.Equal(59, Arrows(p));
            Assert.Equal(0f, Lost(near));
        }
        finally { End(); }
    }
}
