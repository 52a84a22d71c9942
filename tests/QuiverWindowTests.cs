/*
 * Drives the inventory screen with simulated keys and mouse positions to test the quiver window.
 * LeftAlt+E over the equipped quiver opens it in the container panel. There arrows are moved in,
 * selected by right click, taken or stacked with the panel buttons, and closed by a close tab.
 * Frame presses keys for one step and releases them the next, and Point, Click and Press first aim
 * the mouse at a grid cell or button centre. Other tests check that only an equipped quiver opens,
 * only arrows go in, changes update the saved value, and the view closes when the inventory
 * closes, the quiver moves or drops, or a chest opens.
 */
using System.Linq;
using ItemDataManager;
using UnityEngine;
using Vikings_Archer;
using Xunit;

namespace Plugin.Tests;

public class QuiverWindowTests
{
    private static void Frame(params KeyCode[] keys)
    {
        // Keys go down for one step and up for the next, so the code under test sees both the
        // press and the release.
        foreach (KeyCode key in keys) Input.SetKey(key, true);
        Host.Step(1f / 60f);
        foreach (KeyCode key in keys) Input.SetKey(key, false);
        Host.Step(1f / 60f);
    }

    private static void Point(InventoryGrid grid, Vector2i pos) => Input.mousePosition = grid.GetElementScreenPosition(pos.x, pos.y);

    private static void Click(InventoryGrid grid, ItemDrop.ItemData item, params KeyCode[] keys)
    {
        Point(grid, item.m_gridPos);
        Frame(keys);
    }

    private static void Press(Component button)
    {
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so averaging
        // corners 0 and 2 gives the button's centre.
        var corners = new Vector3[4];
        ((RectTransform)button.transform).GetWorldCorners(corners);
        Input.mousePosition = (corners[0] + corners[2]) / 2f;
        Frame(KeyCode.Mouse0);
    }

    private static string LastMessage() => MessageHud.instance.m_log.Last().m_text;

    [Fact]
    public void AltEOverTheEquippedQuiverOpensItsWindowWhereArrowsAreMovedSelectedAndTaken()
    {
        Player player = StartedPlugin.SpawnArcher(30);
        ItemDrop.ItemData quiver = StartedPlugin.GiveAndUse(player, "RDA_quiver_01");
        string name = quiver.m_shared.m_name;
        quiver.m_shared.m_name = "$varcher_slot_quiver"; // the blank placeholder bundle names no item
        try
        {
            QuiverItemData data = quiver.Data().Get<QuiverItemData>();
            InventoryGui gui = InventoryGui.instance;
            // Tab opens the inventory screen so the quiver's cell can be clicked.
            Frame(KeyCode.Tab);
            // The window opens in the container panel, titled Quiver with weight 0, and with the
            // added close tab shown.
            Click(gui.m_playerGrid, quiver, KeyCode.LeftAlt, KeyCode.E);
            Assert.True(gui.m_container.gameObject.activeSelf);
            Assert.Equal("Quiver", gui.m_containerName.text);
            Assert.Equal("0", gui.m_containerWeight.text);
            Assert.True(gui.m_container.Find("VikingsArcherQuiverCloseTab").gameObject.activeSelf);

            ItemDrop.ItemData arrows = player.GetInventory().GetAllItems().First(i => i.m_shared.m_name == "$item_arrow_wood");
            // Shift-click moves the same 30-arrow wood object into (0,0), and the shown weight
            // becomes 3 (30 at 0.1).
            Click(gui.m_playerGrid, arrows, KeyCode.LeftShift, KeyCode.Mouse0);
            Assert.Same(arrows, data.Inventory.GetItemAt(0, 0));
            Assert.Equal("3", gui.m_containerWeight.text);
            // The saved value is kept here to show that the selection below changes it.
            string saved = data.Value;

            // A right click selects the stored stack, which marks it equipped, spawns the select
            // sound and shows a message. A second right click clears the selection.
            Click(gui.m_containerGrid, arrows, KeyCode.Mouse1);
            Assert.True(arrows.m_equipped);
            Assert.NotNull(GameObject.Find("sfx_varcher_quiver_arrow_select_rd_archer(Clone)"));
            Assert.Equal("Selected arrow: " + Localization.instance.Localize("$item_arrow_wood"), LastMessage());
            Assert.NotEqual(saved, data.Value);
            Click(gui.m_containerGrid, arrows, KeyCode.Mouse1);
            Assert.False(arrows.m_equipped);

            // Two stacks, the second selected: nothing arrives in the pack marked equipped.
            ItemDrop.ItemData flint = data.Inventory.AddItem("ArrowFlint", 20, 100f, new Vector2i(2, 0), false, 1, 0, 0L, "", null, 0, false);
            Click(gui.m_containerGrid, flint, KeyCode.Mouse1);
            Assert.True(flint.m_equipped);
            // Take all empties the quiver into the pack. Every pack item's equipped flag then
            // matches the player's own view, so the selected flint does not arrive marked
            // equipped.
            Press(gui.m_takeAllButton);
            Assert.Empty(data.Inventory.GetAllItems());
            Assert.Equal(30, player.GetInventory().CountItems("$item_arrow_wood"));
            Assert.Equal(20, player.GetInventory().CountItems("$item_arrow_flint"));
            Assert.All(player.GetInventory().GetAllItems(), item => Assert.Equal(player.IsItemEquiped(item), item.m_equipped));

            // With 10 wood in the quiver, stack all pulls the pack's 30 wood in, giving 40 in the
            // quiver and none in the pack.
            data.Inventory.AddItem("ArrowWood", 10, 1, 0, 0L, "");
            Press(gui.m_stackAllButton);
            Assert.Equal(40, data.Inventory.CountItems("$item_arrow_wood"));
            Assert.Equal(0, player.GetInventory().CountItems("$item_arrow_wood"));

            // The close button shuts the quiver view and the container panel but leaves the
            // inventory visible.
            Press(gui.m_container.Find("VikingsArcherQuiverCloseTab/VikingsArcherQuiverCloseButton"));
            Assert.False(QuiverContainerGui.IsOpen());
            Assert.False(gui.m_container.gameObject.activeSelf);
            Assert.True(InventoryGui.IsVisible());
        }
        finally
        {
            // The item name is restored even if an assertion fails.
            quiver.m_shared.m_name = name;
            Host.Reset();
        }
    }

    [Fact]
    public void OnlyTheEquippedQuiverOpensAndTheKeyOverThePlayerGridKeepsTheInventoryOpen()
    {
        Player player = StartedPlugin.SpawnArcher();
        try
        {
            // The quiver is added but not equipped, so the key only shows a message and the
            // container stays hidden.
            ItemDrop.ItemData quiver = player.GetInventory().AddItem("RDA_quiver_01", 1, 1, 0, 0L, "");
            InventoryGui gui = InventoryGui.instance;
            Frame(KeyCode.Tab);
            Click(gui.m_playerGrid, quiver, KeyCode.LeftAlt, KeyCode.E);
            Assert.Equal("Equip the quiver to open it", LastMessage());
            Assert.False(gui.m_container.gameObject.activeSelf);
            Assert.True(InventoryGui.IsVisible());

            player.UseItem(player.GetInventory(), quiver, true);
            int logged = MessageHud.instance.m_log.Count;
            // With the quiver equipped, the key over the weapon cell and then over (7,3) opens
            // nothing, logs nothing and keeps the inventory visible.
            Click(gui.m_playerGrid, player.GetCurrentWeapon(), KeyCode.LeftAlt, KeyCode.E);
            Point(gui.m_playerGrid, new Vector2i(7, 3));
            Frame(KeyCode.LeftAlt, KeyCode.E);
            Assert.False(QuiverContainerGui.IsOpen());
            Assert.True(InventoryGui.IsVisible());
            Assert.Equal(logged, MessageHud.instance.m_log.Count);

            // With the mouse outside the grids, the same keys close the inventory screen instead.
            Input.mousePosition = new Vector3(-500f, -500f, 0f);
            Frame(KeyCode.LeftAlt, KeyCode.E);
            Assert.False(InventoryGui.IsVisible());
        }
        finally { Host.Reset(); }
    }

    [Fact]
    public void OnlyArrowsGoInByShiftClickOrDragAndEachChangeIsSaved()
    {
        Player player = StartedPlugin.SpawnArcher(30);
        try
        {
            ItemDrop.ItemData quiver = StartedPlugin.GiveAndUse(player, "RDA_quiver_01");
            QuiverItemData data = quiver.Data().Get<QuiverItemData>();
            // Plain Wood serves as the non-arrow item for the shift-click and drag attempts.
            ItemDrop.ItemData wood = player.GetInventory().AddItem("Wood", 10, 1, 0, 0L, "");
            ItemDrop.ItemData arrows = player.GetInventory().GetAllItems().First(i => i.m_shared.m_name == "$item_arrow_wood");
            InventoryGui gui = InventoryGui.instance;
            Frame(KeyCode.Tab);
            Click(gui.m_playerGrid, quiver, KeyCode.LeftAlt, KeyCode.E);

            Click(gui.m_playerGrid, wood, KeyCode.LeftShift, KeyCode.Mouse0);
            Assert.Equal("Only arrows fit in the quiver", LastMessage());
            // The log is cleared here, so the next message is known to come from the drag-drop
            // onto (1,0).
            MessageHud.instance.m_log.Clear();
            Click(gui.m_playerGrid, wood, KeyCode.Mouse0);
            Point(gui.m_containerGrid, new Vector2i(1, 0));
            Frame(KeyCode.Mouse0);
            Assert.Equal("Only arrows fit in the quiver", LastMessage());
            Assert.Empty(data.Inventory.GetAllItems());
            Assert.True(player.GetInventory().ContainsItem(wood));

            Click(gui.m_playerGrid, wood, KeyCode.Mouse0); // puts the dragged wood back
            string saved = data.Value;
            // Dragging the 30 arrows to (1,0) stores them and changes the saved value.
            Click(gui.m_playerGrid, arrows, KeyCode.Mouse0);
            Point(gui.m_containerGrid, new Vector2i(1, 0));
            Frame(KeyCode.Mouse0);
            Assert.Equal(30, data.Inventory.GetItemAt(1, 0).m_stack);
            Assert.NotEqual(saved, data.Value);
        }
        finally { Host.Reset(); }
    }

    [Fact]
    public void TheViewClosesWhenTheInventoryClosesTheQuiverMovesOrIsDroppedOrAChestOpens()
    {
        Player player = StartedPlugin.SpawnArcher();
        try
        {
            ItemDrop.ItemData quiver = StartedPlugin.GiveAndUse(player, "RDA_quiver_01");
            InventoryGui gui = InventoryGui.instance;
            Frame(KeyCode.Tab);
            Click(gui.m_playerGrid, quiver, KeyCode.LeftAlt, KeyCode.E);
            // Closing the inventory closes the quiver view with it.
            Frame(KeyCode.Tab);
            Assert.False(QuiverContainerGui.IsOpen());

            Frame(KeyCode.Tab);
            Click(gui.m_playerGrid, quiver, KeyCode.LeftAlt, KeyCode.E);
            // Dragging the quiver to (7,3) closes the view and the container panel.
            Click(gui.m_playerGrid, quiver, KeyCode.Mouse0);
            Point(gui.m_playerGrid, new Vector2i(7, 3));
            Frame(KeyCode.Mouse0);
            Assert.False(QuiverContainerGui.IsOpen());
            Assert.False(gui.m_container.gameObject.activeSelf);

            // The quiver is read again from its new cell before reopening it.
            quiver = player.GetInventory().GetItemAt(7, 3);
            Click(gui.m_playerGrid, quiver, KeyCode.LeftAlt, KeyCode.E);
            Assert.True(QuiverContainerGui.IsOpen());
            GameObject chest = StartedPlugin.Spawn("piece_chest_wood", player.transform.position + Vector3.forward * 2f, Quaternion.identity);
            chest.GetComponent<Container>().GetInventory().AddItem("Wood", 5, 1, 0, 0L, "");
            // Opening a chest replaces the quiver view, and take all then acts on the chest's 5
            // wood.
            player.Interact(chest, false, false);
            Host.Step(1f / 60f);
            Assert.False(QuiverContainerGui.IsOpen());
            Assert.Equal("Chest", gui.m_containerName.text);
            Press(gui.m_takeAllButton);
            Assert.Equal(5, player.GetInventory().CountItems("$item_wood"));

            // The inventory is closed and reopened before the quiver is opened again.
            Frame(KeyCode.Tab);
            Frame(KeyCode.Tab);
            Click(gui.m_playerGrid, quiver, KeyCode.LeftAlt, KeyCode.E);
            Assert.True(QuiverContainerGui.IsOpen());
            Click(gui.m_playerGrid, quiver, KeyCode.Mouse0);
            // Dropping the quiver outside the grids removes it from the pack and closes the view.
            Input.mousePosition = new Vector3(-500f, -500f, 0f);
            Frame(KeyCode.Mouse0);
            Assert.False(player.GetInventory().ContainsItem(quiver));
            Assert.False(QuiverContainerGui.IsOpen());
        }
        finally { Host.Reset(); }
    }
}
