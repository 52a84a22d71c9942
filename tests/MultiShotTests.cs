/*
 * Tests the multishot secondary attack by pressing buttons through the host and comparing the
 * projectiles in the scene before and after. SpawnWithManual faces the archer along world forward,
 * so fan angles are measured from it.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Plugin.Tests;

public class MultiShotTests
{
    internal const string Manual = "RD_instructions_multishot_03";

    // Holds a mouse button about a second, releases it and returns the projectiles that left.
    internal static Projectile[] Shoot(KeyCode key = KeyCode.Mouse2)
    {
        Projectile[] before = Object.FindObjectsOfType<Projectile>();
        Input.SetKey(key, true);
        Host.Run(1f);
        Input.SetKey(key, false);
        Host.Run(0.05f);
        // Except drops projectiles that were already flying, so only those from this press are
        // returned.
        return Object.FindObjectsOfType<Projectile>().Except(before).ToArray();
    }

    internal static Player SpawnWithManual(int arrows)
    {
        Player player = StartedPlugin.SpawnArcher(arrows);
        StartedPlugin.GiveAndUse(player, Manual);
        player.SetLookDir(Vector3.forward);
        Host.Step();
        return player;
    }

    internal static int Arrows(Player player) => player.GetInventory().CountItems("$item_arrow_wood");

    [Fact]
    public void MultiShotFiresAFanOfWeakerArrowsForItsCost()
    {
        try
        {
            Player player = SpawnWithManual(50);
            Projectile plain = Assert.Single(Shoot(KeyCode.Mouse0));
            Assert.Equal(49, Arrows(player));

            // Sorted by sideways velocity, the seven arrows leave at -12 to 12 degrees in steps of
            // 4. Each carries 0.47 of the plain shot's damage, and together they cost 2 arrows,
            // taking 49 to 47.
            Projectile[] fan = Shoot().OrderBy(p => p.m_vel.x).ToArray();
            Assert.Equal(new[] { -12f, -8f, -4f, 0f, 4f, 8f, 12f },
                fan.Select(p => Mathf.Round(Vector3.SignedAngle(Vector3.forward, new Vector3(p.m_vel.x, 0f, p.m_vel.z), Vector3.up))));
            Assert.All(fan, p => Assert.Equal(0.47f, p.m_originalHitData.GetTotalDamage() / plain.m_originalHitData.GetTotalDamage(), 3));
            Assert.Equal(47, Arrows(player));
        }
        finally { Host.Reset(); }
    }

    /// <summary>
    /// With 1 or 0 arrows against a cost of 2, the press fires nothing, keeps the arrows and logs
    /// the matching message.
    /// </summary>
    [Theory]
    [InlineData(1, "Not enough arrows for this ability")]
    [InlineData(0, "No arrows for this ability")]
    public void TooFewArrowsRefuseThePressWithAMessage(int arrows, string message)
    {
        try
        {
            Player player = SpawnWithManual(arrows);
            Assert.Empty(Shoot());
            Assert.Equal(arrows, Arrows(player));
            Assert.Contains(MessageHud.instance.m_log, m => m.m_text == message);
        }
        finally { Host.Reset(); }
    }

    [Fact]
    public void TheCostIsTakenAcrossStacksOfTheSameArrow()
    {
        try
        {
            Player player = SpawnWithManual(1);
            // A single arrow in a second slot makes up the cost of 2, and both stacks are emptied.
            player.GetInventory().AddItem("ArrowWood", 1, 50f, new Vector2i(7, 3), false, 1, 0, 0L, "", null, 0, false);
            Assert.Equal(7, Shoot().Length);
            Assert.Equal(0, Arrows(player));
        }
        finally { Host.Reset(); }
    }

    [Fact]
    public void WithoutTheManualASecondaryPressStartsNothing()
    {
        try
        {
            Player player = SpawnWithManual(50);
            // Using the manual a second time leaves the secondary press firing and spending
            // nothing.
            player.UseItem(player.GetInventory(), player.GetInventory().GetAllItems().First(i => i.m_dropPrefab.name == Manual), true);
            Assert.Empty(Shoot());
            Assert.Equal(50, Arrows(player));
        }
        finally { Host.Reset(); }
    }
}
