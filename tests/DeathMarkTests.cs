/*
 * Tests the death mark. A bow hit with the manual spawns an area that follows its target and
 * raises the damage taken by creatures inside, with a skull over their HUD, until the area expires
 * or the target dies. Hit measures what a plain 10 pierce hit removes, so 12 means 20% more
 * damage.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vikings_Archer;
using Xunit;
using static Plugin.Tests.Ability;

namespace Plugin.Tests;

public class DeathMarkTests
{
    private static DeathMarkArea Area() => Object.FindObjectsOfType<DeathMarkArea>().SingleOrDefault();

    // Health a plain 10 pierce hit takes off, as any other source would deal it.
    private static float Hit(Character c)
    {
        float before = c.GetHealth();
        c.Damage(new HitData { m_damage = new HitData.DamageTypes { m_pierce = 10f } });
        return before - c.GetHealth();
    }

    private static Transform Skull(Character c) =>
        EnemyHud.instance.m_huds.TryGetValue(c, out EnemyHud.HudData hud) ? hud.m_gui.transform.Find("rda_deathmark_skull") : null;

    /// <summary>
    /// After the target moves to (2,10), the 12 m area is centred on it. near at (8,10) is 6 m away
    /// and is marked; far at (-14,10) is 16 m away and is not. The aggravatable deer, 6 m away, is
    /// still unmarked. Seven more seconds end the area, hide the skull and bring near back to 10.
    /// </summary>
    [Fact]
    public void HitSpawnsFollowingAreaThatMarksCreaturesForMoreDamageAndASkull()
    {
        try
        {
            Player p = Archer("RD_instructions_deathmark_01");
            Character target = Creature("Greyling", V(0, 10));
            Character near = Creature("Greyling", V(8, 10));
            Character far = Creature("Greyling", V(-14, 10));
            Character deer = Creature("Deer", V(-4, 10));
            deer.GetBaseAI().m_aggravatable = true;
            Shoot(p, target.GetCenterPoint());
            Assert.Equal(59, Arrows(p));
            Assert.True(AbilityCooldown.DeathMark.IsOnCooldown(p, out float left) && left > 20f);
            Assert.NotNull(Area());
            target.transform.position = V(2, 10);
            Host.Run(0.5f);
            Assert.Equal(target.transform.position, Area().transform.position);
            Assert.Equal(12f, Area().GetComponent<CircleProjector>().m_radius);

            Assert.Equal(12f, Hit(target), 3);
            Assert.Equal(12f, Hit(near), 3);
            Assert.Equal(10f, Hit(far), 3);
            Assert.Equal(10f, Hit(deer), 3);
            Transform skull = Skull(near);
            Assert.True(skull.gameObject.activeSelf);
            Assert.Equal("deathmark_skull_overhead", skull.GetComponent<Image>().sprite.name);
            Assert.Null(Skull(far));

            Host.Run(7f);
            Assert.Null(Area());
            Assert.False(skull.gameObject.activeSelf);
            Assert.Equal(10f, Hit(near), 3);
        }
        finally { End(); }
    }

    [Fact]
    public void AreaEndsWhenItsTargetDiesAndAMissSpawnsNone()
    {
        try
        {
            Player p = Archer("RD_instructions_deathmark_01");
            Character target = Creature("Greyling", V(0, 10));
            Shoot(p, target.GetCenterPoint());
            Assert.NotNull(Area());
            target.SetHealth(0f);
            Host.Step();
            Assert.Null(Area());

            p = Archer("RD_instructions_deathmark_01");
            Creature("Greyling", V(1.5f, 10));
            // Aiming at (0,10), beside the Greyling at (1.5,10), is a miss: the arrow is spent but
            // no area appears.
            Shoot(p, V(0, 10));
            Assert.Equal(59, Arrows(p));
            Assert.Null(Area());
        }
        finally { End(); }
    }

    [Fact]
    public void SecondMarkRaisesTierAndTimeEachOnItsOwnUntilTheMarkExpires()
    {
        try
        {
            StartedPlugin.LoadScene();
            Character c = Creature("Greyling", V(0, 10));
            // SendMark takes a tier and seconds. Tier 1 for 10 s, then tier 3 for 2 s and tier 2
            // for 1 s, give 12.7, the highest tier. It lasts past 5 s to just past 10 s, the
            // longest time. A new mark after that starts again at tier 1's 12.
            DeathMarkAbility.SendMark(c, 1, 10f);
            Assert.Equal(12f, Hit(c), 3);
            DeathMarkAbility.SendMark(c, 3, 2f);
            DeathMarkAbility.SendMark(c, 2, 1f);
            Assert.Equal(12.7f, Hit(c), 3);
            Host.Run(5f);
            Assert.Equal(12.7f, Hit(c), 3);
            Host.Run(5.1f);
            Assert.Equal(10f, Hit(c), 3);
            DeathMarkAbility.SendMark(c, 1, 10f);
            Assert.Equal(12f, Hit(c), 3);
        }
        finally { End(); }
    }
}
