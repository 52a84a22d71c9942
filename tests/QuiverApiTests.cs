/*
 * Exercises the quiver API's queries and its named ammo validators against an archer whose quiver
 * holds wood and flint stacks. A validator filters which stored arrows count as usable, while the
 * raw lookup ignores validators. Dispose unregisters both validator names and then checks and
 * resets the shared host, so no registration or error reaches the next test.
 */
using System;
using BepInEx.Logging;
using Vikings_Archer;
using Xunit;
using static Plugin.Tests.QuiverTests;
using Api = Vikings_Archer.VikingsArcherQuiverAPI;

namespace Plugin.Tests;

public class QuiverApiTests : IDisposable
{
    private const string Arrows = "$ammo_arrows";

    public void Dispose()
    {
        // The results are ignored because the test body may already have removed these validators.
        // Removing them here still stops one left by a failed assertion from filtering arrows in
        // later tests.
        Api.UnregisterAmmoValidator("no wood");
        Api.UnregisterAmmoValidator("throws");
        // Any error the host recorded fails the test. Reset runs in finally, so the next test
        // starts clean even when that assertion throws.
        try { Assert.Empty(UnityEngine.Host.Errors); }
        finally { UnityEngine.Host.Reset(); }
    }

    [Fact]
    public void ValidatorsDecideUsableArrows()
    {
        Player player = Archer(out QuiverItemData quiver);
        ItemDrop.ItemData wood = Put(quiver, Wood, 10, 0, 0), flint = Put(quiver, Flint, 10, 1, 0);
        Assert.True(Api.IsQuiver(quiver.Item) && !Api.IsQuiver(wood) && Api.IsArrow(wood) && !Api.IsArrow(quiver.Item));
        Assert.True(quiver.TryToggleAmmoSelection(wood, out _));

        // The validator rejects every item with the wood stack's shared name, which leaves flint
        // as the only usable arrow.
        Assert.True(Api.RegisterAmmoValidator("no wood", item => item.m_shared.m_name != wood.m_shared.m_name));
        // The raw lookup still returns the selected wood stack, while the filtered lookup below
        // falls through to flint.
        Assert.True(Api.TryFindRawEquippedQuiverAmmo(player, Arrows, out ItemDrop.ItemData raw));
        Assert.Same(wood, raw);
        Assert.True(Api.TryFindEquippedQuiverAmmo(player, Arrows, out ItemDrop.ItemData usable) && usable == flint);
        Assert.False(quiver.TryToggleAmmoSelection(wood, out _));
        // The shot draws from flint instead of the selected wood, so wood stays at 10 and flint
        // goes from 10 to 9.
        Shoot();
        Assert.Equal((10, 9), (wood.m_stack, flint.m_stack));

        Assert.True(Api.RegisterAmmoValidator("throws", _ => throw new InvalidOperationException("broken")));
        // A throwing validator makes the arrows count as unusable. Two checks still leave only one
        // warning line that carries the exception message.
        Assert.False(Api.HasQuiverAmmo(player, Arrows));
        Assert.False(Api.HasQuiverAmmo(player, Arrows));
        Assert.Single(Logger.GetHistory(), line => line.Level == LogLevel.Warning && line.Data.ToString().Contains("broken"));

        Assert.True(Api.UnregisterAmmoValidator("throws") && Api.UnregisterAmmoValidator("no wood"));
        Assert.True(Api.HasQuiverAmmo(player, Arrows));
        Assert.True(quiver.TryToggleAmmoSelection(wood, out _));
    }

    [Fact]
    public void ClearInvalidEquippedArrowOnlyClearsStale()
    {
        Player player = Archer(out QuiverItemData quiver);
        ItemDrop.ItemData carried = player.GetInventory().GetItem(Wood, -1, true);
        // An inventory stack and a quiver stack both count as valid equipped ammo and are left in
        // place.
        foreach (ItemDrop.ItemData kept in new[] { carried, Put(quiver, Flint, 5, 0, 0) })
        {
            player.m_ammoItem = kept;
            Assert.False(Api.ClearInvalidEquippedArrow(player));
            Assert.Same(kept, player.m_ammoItem);
        }
        // A clone is a different object from every stack the player holds, so it counts as stale
        // and is cleared to null.
        player.m_ammoItem = carried.Clone();
        Assert.True(Api.ClearInvalidEquippedArrow(player));
        Assert.Null(player.m_ammoItem);
    }
}
