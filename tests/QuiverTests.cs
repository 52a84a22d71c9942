/*
 * Plays the quiver through simulated input and the host's frame loop. Archer spawns a player, adds
 * flint and equips a quiver. Other helpers move arrows into quiver cells, fire, press the cycle
 * key and build saved inventory strings. The tests check weight and tooltips, reload after logout,
 * the three value layouts, locking on values that cannot load, shooting order, cycling, pickup
 * into the quiver and the set tooltip. Dispose releases the fire button and then checks and resets
 * the host, so no state carries between tests.
 */
using System;
using System.Linq;
using ItemDataManager;
using UnityEngine;
using Vikings_Archer;
using Xunit;

namespace Plugin.Tests;

public class QuiverTests : IDisposable
{
    internal const string Wood = "ArrowWood", Flint = "ArrowFlint";

    public void Dispose()
    {
        // The fire button is released first, so a test that fails while holding it does not leave
        // it pressed for the next test.
        Input.SetKey(KeyCode.Mouse0, false);
        try { Assert.Empty(Host.Errors); }
        finally { Host.Reset(); }
    }

    // The archer holding the Bow with the quiver equipped, and wood and flint arrows in the inventory.
    internal static Player Archer(out QuiverItemData quiver, string prefab = "RDA_quiver_01", int arrows = 30)
    {
        Player player = StartedPlugin.SpawnArcher(arrows);
        // Flint is added only when arrows is positive, so passing arrows: 0 adds no flint here.
        if (arrows > 0) player.GetInventory().AddItem(Flint, arrows, 1, 0, 0L, "");
        // The quiver state is read from the item that GiveAndUse returns.
        quiver = StartedPlugin.GiveAndUse(player, prefab).Data().Get<QuiverItemData>();
        return player;
    }

    // Moves arrows from the inventory into a quiver cell, as a drop on the quiver grid does.
    internal static ItemDrop.ItemData Put(QuiverItemData quiver, string prefab, int amount, int x, int y)
    {
        // This always draws from the local player's inventory, so Archer must have run first. The
        // assert fails the test if the move is refused.
        Inventory inventory = Player.m_localPlayer.GetInventory();
        Assert.True(quiver.Inventory.MoveItemToThis(inventory, inventory.GetItem(prefab, -1, true), amount, x, y));
        // Tests keep this returned stack and later compare its m_stack or identity.
        return quiver.Inventory.GetItemAt(x, y);
    }

    internal static void Shoot(KeyCode key = KeyCode.Mouse0)
    {
        // The key is held for a full second and then released, and 0.2 seconds more are run. The
        // release and its effects are therefore done before the test reads stack counts.
        Input.SetKey(key, true);
        Host.Run(1f);
        Input.SetKey(key, false);
        Host.Run(0.2f);
    }

    private static void Press(bool shift)
    {
        // Shift is held in the same frame as Y to step backward. Both keys are then released for
        // one more frame, so the next Press starts from released keys.
        Input.SetKey(KeyCode.LeftShift, shift);
        Input.SetKey(KeyCode.Y, true);
        Host.Step(1f / 60f);
        Input.SetKey(KeyCode.Y, false);
        Input.SetKey(KeyCode.LeftShift, false);
        Host.Step(1f / 60f);
    }

    /// <summary>
    /// Text of the newest HUD log entry; LINQ's Last throws if the log is empty.
    /// </summary>
    private static string LastMessage => MessageHud.instance.m_log.Last().m_text;

    /// <summary>
    /// Stack sizes are summed per prefab name, so several stacks of one arrow count together.
    /// </summary>
    private static int Count(Inventory inventory, string prefab) =>
        inventory.GetAllItems().Where(item => QuiverItemData.GetPrefabName(item) == prefab).Sum(item => item.m_stack);

    /// <summary>
    /// The selection is encoded as prefab name plus grid column, e.g. ArrowFlint1 for flint in
    /// column 1, or an empty string when nothing is selected.
    /// </summary>
    private static string Selected(QuiverItemData quiver) =>
        quiver.TryGetSelectedAmmo(out ItemDrop.ItemData ammo) ? QuiverItemData.GetPrefabName(ammo) + ammo.m_gridPos.x : "";

    // A saved inventory with items as given: unknown prefabs, cells off the grid and shared cells too.
    private static string Blob(int width, int height, params (string prefab, int x, int y, int stack)[] items)
    {
        var inventory = new Inventory("saved", null, width, height);
        foreach ((string prefab, int x, int y, int stack) in items)
        {
            // An unknown name gets a bare GameObject with no ItemDrop. The item then falls back to
            // empty ItemData that carries only the drop prefab, stack and position set below.
            GameObject go = ObjectDB.instance.GetItemPrefab(prefab) ?? new GameObject(prefab);
            ItemDrop.ItemData item = go.GetComponent<ItemDrop>()?.m_itemData.Clone() ?? new ItemDrop.ItemData();
            (item.m_dropPrefab, item.m_stack, item.m_gridPos) = (go, stack, new Vector2i(x, y));
            // Adding to m_inventory directly skips the inventory's own placement, which is what
            // lets off-grid and shared cells into the save.
            inventory.m_inventory.Add(item);
        }
        // The saved bytes become Base64, which is the last field of every quiver value the tests
        // build.
        var package = new ZPackage();
        inventory.Save(package);
        return Convert.ToBase64String(package.GetArray());
    }

    private static void Load(QuiverItemData quiver, string value)
    {
        // Load reads Value, so Value has to be assigned before the call.
        quiver.Value = value;
        quiver.Load();
    }

    [Fact]
    public void StoredArrowsStayWeighAndShowHints()
    {
        Player player = Archer(out QuiverItemData quiver);
        float empty = quiver.Item.GetWeight();
        Put(quiver, Wood, 20, 0, 0);
        // Half a second of frames checks that per-frame updates leave the stored stack at 20.
        Host.Run(0.5f);
        Assert.Equal(20, quiver.Inventory.GetItemAt(0, 0).m_stack);
        // The baseline is the empty quiver, and 20 wood arrows at 0.1 each add 2.0, compared to
        // three decimals.
        Assert.Equal(empty + 20 * 0.1f, quiver.Item.GetWeight(), 3);
        string open = "Press <color=yellow><b>LeftAlt + E</b></color> to open the quiver";
        Assert.EndsWith(open + "\nPress <color=yellow><b>Y</b></color> to select the next arrow (hold Shift for the previous one)</align>",
            quiver.Item.GetTooltip());
        // With cycling off the tooltip ends after the open hint. The shared config value is
        // restored in finally.
        Vikings_ArcherPlugin.CE_QuiverCycle_Enabled.Value = false;
        try { Assert.EndsWith(open + "</align>", quiver.Item.GetTooltip()); }
        finally { Vikings_ArcherPlugin.CE_QuiverCycle_Enabled.Value = true; }

        ItemDrop.ItemData knife = player.GetInventory().AddItem("KnifeFlint", 1, 1, 0, 0L, "");
        // The knife is refused with a HUD message, and the quiver keeps only its wood stack.
        Assert.False(quiver.Inventory.MoveItemToThis(player.GetInventory(), knife, 1, 1, 0));
        Assert.Equal("Only arrows fit in the quiver", LastMessage);
        Assert.Single(quiver.Inventory.GetAllItems());
    }

    [Fact]
    public void PlayerSaveAndLoadKeepContents()
    {
        Player player = Archer(out QuiverItemData quiver, "RDA_quiver_02");
        Put(quiver, Wood, 5, 0, 1);
        // Flint in column 1 is selected before logout, so the reload has to restore both the
        // selection and its cell.
        Assert.True(quiver.TryToggleAmmoSelection(Put(quiver, Flint, 7, 1, 0), out _));
        float total = player.GetInventory().GetTotalWeight();
        // Logout and SpawnPlayer, each followed by a host step, rebuild the player and give a new
        // quiver data object.
        Game.instance.Logout();
        Host.Step();
        player = Game.instance.SpawnPlayer(Vector3.zero);
        Host.Step();

        QuiverItemData loaded = player.GetInventory().GetItem("RDA_quiver_02", -1, true).Data().Get<QuiverItemData>();
        Assert.NotSame(quiver, loaded);
        // This expects two stacks, with wood 5 at (0,1) and flint 7 at (1,0).
        Assert.Equal((2, 5, 7), (loaded.Inventory.NrOfItems(), loaded.Inventory.GetItemAt(0, 1).m_stack, loaded.Inventory.GetItemAt(1, 0).m_stack));
        Assert.Equal("ArrowFlint1", Selected(loaded));
        // The pack's total counts the loaded quiver's arrows.
        Assert.Equal(total, player.GetInventory().GetTotalWeight(), 3);
    }

    [Fact]
    public void LoadReadsThreeFormatsAndFitsSize()
    {
        Archer(out QuiverItemData quiver);
        string blob = Blob(3, 1, (Wood, 0, 0, 5), (Wood, 1, 0, 6));
        // A bare size selects nothing. Adding a prefab name selects the first wood in grid order
        // (column 0), and adding a column and row selects the wood at column 1.
        Load(quiver, "3;1;" + blob);
        Assert.Equal("", Selected(quiver));
        Load(quiver, "3;1;ArrowWood;" + blob);
        Assert.Equal("ArrowWood0", Selected(quiver));
        Load(quiver, "3;1;ArrowWood;1;0;" + blob);
        Assert.Equal("ArrowWood1", Selected(quiver));
        // Open succeeding shows that the longest layout left the quiver usable.
        Assert.True(quiver.Open());

        // Items inside the 3x1 quiver keep their cell; the others take the free cells in grid order, in their saved order.
        Load(quiver, "3;3;-;-1;-1;" + Blob(3, 3, (Flint, 2, 2, 7), (Wood, 1, 0, 5), (Wood, 0, 1, 4)));
        Assert.Equal(new[] { 7, 5, 4 }, Enumerable.Range(0, 3).Select(x => quiver.Inventory.GetItemAt(x, 0).m_stack));
    }

    [Fact]
    public void UnloadableValueIsKeptAndLocksQuiver()
    {
        Archer(out QuiverItemData quiver);
        string Saved(params (string, int, int, int)[] items) => "3;1;" + Blob(3, 1, items);
        // Each value here must fail to load. The cases are: bad selection fields, sizes 0, 65 and
        // x, text that is not Base64, an unknown prefab, an off-grid cell, two items in one cell,
        // an empty stack, a non-arrow, and four stacks that cannot fit three cells.
        string[] rejected =
        {
            "3;1;a;b;" + Blob(3, 1), "0;1;" + Blob(3, 1), "65;1;" + Blob(3, 1), "x;1;" + Blob(3, 1), "3;1;not base64!",
            Saved(("NoSuchArrow", 0, 0, 5)), Saved((Wood, 3, 0, 5)), Saved((Wood, 0, 0, 5), (Flint, 0, 0, 5)),
            Saved((Wood, 0, 0, 0)), Saved(("KnifeFlint", 0, 0, 1)),
            "2;2;" + Blob(2, 2, (Wood, 0, 0, 5), (Flint, 1, 0, 5), (Wood, 0, 1, 5), (Flint, 1, 1, 5)),
        };
        foreach (string value in rejected)
        {
            // Each round first loads a good value and confirms the quiver opens, so the lock seen
            // afterwards comes from the bad value alone.
            Load(quiver, Saved((Wood, 0, 0, 5)));
            Assert.True(quiver.Open());
            Load(quiver, value);
            // Saving after a failed load writes the bad value back unchanged, and the quiver then
            // refuses both to open and to supply arrows.
            quiver.Save();
            Assert.Equal(value, quiver.Value);
            Assert.False(quiver.Open());
            Assert.False(quiver.TryFindAmmo("$ammo_arrows", false, out _));
        }
    }

    [Fact]
    public void TheBowAndAbilitiesShootFromTheQuiverFirst()
    {
        Player player = Archer(out QuiverItemData quiver);
        // This uses the item that lets Mouse2 below fire Multi Shot.
        StartedPlugin.GiveAndUse(player, "RD_instructions_multishot_03");
        ItemDrop.ItemData wood = Put(quiver, Wood, 10, 2, 0), one = Put(quiver, Flint, 1, 1, 0), flint = Put(quiver, Flint, 5, 0, 0);
        // With nothing selected, the shot takes from the first flint in grid order at (0,0),
        // leaving 4, and announces the flint selection.
        Shoot();
        Assert.Equal(4, flint.m_stack);
        Assert.Contains(MessageHud.instance.m_log, message => message.m_text == "Selected arrow: Flint arrow");
        Assert.True(quiver.TryToggleAmmoSelection(wood, out _));
        Shoot();
        Assert.Equal(9, wood.m_stack);
        // Multi Shot's cost of 2: the selected stack first, then the quiver's other stacks of that arrow.
        Assert.True(quiver.TryToggleAmmoSelection(one, out _));
        Shoot(KeyCode.Mouse2);
        // The one-arrow stack is emptied and removed, and flint at (0,0) goes from 4 to 3, leaving
        // 2 stacks in the quiver.
        Assert.Equal((3, 2), (flint.m_stack, quiver.Inventory.NrOfItems()));
        // The pack's stacks only lost what was moved: 30 wood minus 10 is 20, and 30 flint minus 6
        // is 24.
        Assert.Equal((20, 24), (Count(player.GetInventory(), Wood), Count(player.GetInventory(), Flint)));
    }

    [Fact]
    public void CycleKeyStepsKindsInGridOrder()
    {
        Archer(out QuiverItemData quiver);
        Put(quiver, Flint, 5, 2, 0);
        Put(quiver, Wood, 5, 1, 0);
        Put(quiver, Flint, 5, 0, 0);
        // Back from no selection gives the last kind; one stack a kind, the first in grid order.
        Assert.Equal(new[] { "ArrowWood1", "ArrowFlint0", "ArrowWood1", "ArrowFlint0" },
            new[] { true, false, false, true }.Select(shift => { Press(shift); return Selected(quiver); }).ToArray());
        Assert.Equal("Selected arrow: Flint arrow", LastMessage);

        // The cycle press comes while the fire button is held, and flint stays selected. The
        // button is then released and time is run before the next step.
        Input.SetKey(KeyCode.Mouse0, true);
        Host.Step(1f / 60f);
        Press(false);
        Assert.Equal("ArrowFlint0", Selected(quiver));
        Input.SetKey(KeyCode.Mouse0, false);
        Host.Run(0.2f);

        // Removing the wood at (1,0) leaves only flint, so a press keeps flint selected and
        // reports that there is no other arrow.
        quiver.Inventory.RemoveItem(quiver.Inventory.GetItemAt(1, 0));
        Press(false);
        Assert.Equal("ArrowFlint0", Selected(quiver));
        Assert.Equal("No other arrow to select in the quiver", LastMessage);
    }

    [Fact]
    public void WalkedOverArrowsGoIntoQuiver()
    {
        Player player = Archer(out QuiverItemData quiver, arrows: 0);
        // The pack is filled with knives until no slot is empty, so the spawned wood can only be
        // picked up into the quiver.
        Inventory inventory = player.GetInventory();
        while (inventory.HaveEmptySlot()) inventory.AddItem("KnifeFlint", 1, 1, 0, 0L, "");
        Vector3 near = player.transform.position + Vector3.forward;
        StartedPlugin.Spawn(Wood, near, Quaternion.identity).GetComponent<ItemDrop>().SetStack(12);
        // Two seconds of frames allow the pickup. The 12 arrows land in the quiver, and the
        // message reports amount 12.
        Host.Run(2f);
        Assert.Equal(12, Count(quiver.Inventory, Wood));
        Assert.Contains(MessageHud.instance.m_log, message => message.m_text == "Added Wood arrow" && message.m_amount == 12);

        // Two cells freed: a knife, and an arrow with collecting off, go to the inventory.
        inventory.RemoveItem(inventory.GetItemAt(7, 3));
        inventory.RemoveItem(inventory.GetItemAt(6, 3));
        StartedPlugin.Spawn("KnifeFlint", near, Quaternion.identity);
        Host.Run(2f);
        // With collecting off, the flint goes to a freed pack cell instead of the quiver. The
        // setting is restored in finally.
        Vikings_ArcherPlugin.CE_QuiverAutoCollect_Enabled.Value = false;
        StartedPlugin.Spawn(Flint, near, Quaternion.identity);
        try { Host.Run(2f); }
        finally { Vikings_ArcherPlugin.CE_QuiverAutoCollect_Enabled.Value = true; }
        // The pack ends with 1 flint and 29 knives, and the quiver still holds only its wood.
        Assert.Equal((1, 29), (Count(inventory, Flint), Count(inventory, "KnifeFlint")));
        Assert.Single(quiver.Inventory.GetAllItems());
    }

    [Fact]
    public void EpicLootSetTooltipOfQuiver()
    {
        Archer(out QuiverItemData quiver);
        ItemDrop.ItemData.SharedData shared = quiver.Item.m_shared;
        (string name, int size) = (shared.m_setName, shared.m_setSize);
        // With the quiver's own set fields the tooltip is empty. Setting a name and size 2 makes
        // it list the set, and the m_shared fields are put back in finally.
        Assert.Equal("", EpicLoot.ItemDataExtensions.GetMundaneSetTooltip(quiver.Item));
        (shared.m_setName, shared.m_setSize) = ("archer", 2);
        try { Assert.Contains("Set: archer (", EpicLoot.ItemDataExtensions.GetMundaneSetTooltip(quiver.Item)); }
        finally { (shared.m_setName, shared.m_setSize) = (name, size); }
    }
}
