/*
 * Checks that the started plugin registers its build pieces, items, recipes, upgrader costs and
 * English tokens in the loaded game scene. Most checks run inside InScene, which loads the scene
 * through StartedPlugin and resets the host in finally, even when an assertion throws. RecipeOf
 * and Amount read ObjectDB recipes by item name. The upgrader check patches ObjectDB.Awake with a
 * Harmony prefix to inject upgrader items. It then reruns the private UpdateCraftConfig through
 * reflection, and must unpatch and restore the static WeaponTiers table so later tests see the
 * plugin untouched.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Item = ItemManager.Item;

namespace Plugin.Tests;

public class RegistrationTests
{
    /// <summary>
    /// The host is reset in finally, so a failed assertion leaves no scene behind; parallel runs
    /// are off, so this shared scene is never used by two tests at once.
    /// </summary>
    private static void InScene(System.Action run)
    {
        try { StartedPlugin.LoadScene(); run(); }
        finally { Host.Reset(); }
    }

    /// <summary>
    /// Single throws when an item has no recipe or more than one, so each lookup is also a check
    /// that exactly one exists.
    /// </summary>
    private static Recipe RecipeOf(string item) => ObjectDB.instance.m_recipes.Single(r => r.m_item.name == item);

    /// <summary>
    /// Sums every requirement naming the item, so duplicate entries add up; perLevel switches from
    /// the crafting amount to the per-upgrade amount.
    /// </summary>
    private static int Amount(Piece.Requirement[] resources, string item, bool perLevel = false) =>
        resources.Where(r => r.m_resItem.name == item).Sum(r => perLevel ? r.m_amountPerLevel : r.m_amount);

    [Fact]
    public void HammerHoldsTheArcherTablesNeedingTheWorkbench()
    {
        InScene(() =>
        {
            // The build pieces hang off the Hammer's shared item data, so the table is reached
            // through its ItemDrop.
            PieceTable table = ObjectDB.instance.GetItemPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces;
            string[] names = { "RDA_archer_table_01", "RDA_archer_table_01_ext_01", "RDA_archer_table_01_ext_02", "RDA_archer_table_01_ext_03",
                "RDA_archer_table_01_ext_04", "RDA_archer_table_02", "RDA_archer_table_02_ext_01", "RDA_archer_table_02_ext_02", "RDA_archer_table_02_ext_03" };
            foreach (string name in names)
            {
                Piece piece = table.m_pieces.Single(p => p.name == name).GetComponent<Piece>();
                // The label shown is the one at the same index in m_categoryLabels as the piece's
                // category in m_categories.
                Assert.Equal("Archer Mastery", table.m_categoryLabels[table.m_categories.IndexOf(piece.m_category)]);
                Assert.Equal("piece_workbench", piece.m_craftingStation.name);
                // Each piece must also be in ZNetScene so it can be spawned by name.
                Assert.NotNull(ZNetScene.instance.GetPrefab(name));
            }
            // names[^1] is the last table in the list; its costs are compared in order as "name
            // amount" strings.
            Piece last = table.m_pieces.Single(p => p.name == names[^1]).GetComponent<Piece>();
            Assert.Equal(new[] { "Eitr 8", "Blackwood 10", "FlametalNew 10" }, last.m_resources.Select(r => r.m_resItem.name + " " + r.m_amount));
            Assert.All(last.m_resources, r => Assert.True(r.m_recover));
        });
    }

    [Fact]
    public void ObjectDBHoldsEveryItemWithItsRecipe()
    {
        InScene(() =>
        {
            // The count only shows that the item list loaded; the loop checks that ObjectDB and
            // ZNetScene return the very same prefab object.
            Assert.True(Item.RegisteredItems.Count > 60);
            foreach (Item item in Item.RegisteredItems)
            {
                Assert.Same(item.Prefab, ObjectDB.instance.GetItemPrefab(item.Prefab.name));
                Assert.Same(item.Prefab, ZNetScene.instance.GetPrefab(item.Prefab.name));
            }
            Recipe manual = RecipeOf("RD_instructions_03");
            Assert.Equal(("RDA_archer_table_01", 3), (manual.m_craftingStation.name, manual.m_minStationLevel));
            Assert.Equal(20, RecipeOf("RDA_bforest_blunt_arrow").m_amount);
            Piece.Requirement[] cape = RecipeOf("RD_arc_cape_meadows").m_resources;
            // The tuple is (DeerHide to craft, DeerHide per level, BoneFragments per level).
            Assert.Equal((5, 4, 4), (Amount(cape, "DeerHide"), Amount(cape, "DeerHide", true), Amount(cape, "BoneFragments", true)));
            Assert.Equal("RDA_archer_table_02", RecipeOf("RDA_quiver_03").m_craftingStation.name);
        });
    }

    // Another plugin's upgrader items, put into ObjectDB before it wakes.
    private static void AddUpgraders(ObjectDB __instance)
    {
        // As a Harmony prefix this runs before every ObjectDB.Awake while the patch is active;
        // Harmony binds __instance to the ObjectDB being woken.
        foreach (string name in new[] { "Upgrader3Armor", "Upgrader4Weapon" })
        {
            var go = new GameObject(name);
            // The GameObject name given here is what UpgradersOf later reads off each requirement.
            go.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = name;
            __instance.m_items.Add(go);
        }
    }

    /// <summary>
    /// Each upgrader requirement becomes "name amount perLevel", e.g. "Upgrader3Armor 1 0": one to
    /// craft, none per upgrade.
    /// </summary>
    private static string[] UpgradersOf(string item) =>
        RecipeOf(item).m_resources.Where(r => r.m_upgraderResource).Select(r => $"{r.m_resItem.name} {r.m_amount} {r.m_amountPerLevel}").ToArray();

    /// <summary>
    /// UpdateCraftConfig is not public, so AccessTools finds it by name and it is invoked on the
    /// one registered item with that prefab name.
    /// </summary>
    private static void UpdateCraftConfig(string item) =>
        AccessTools.Method(typeof(Item), "UpdateCraftConfig").Invoke(Item.RegisteredItems.Single(i => i.Prefab.name == item), null);

    [Fact]
    public void EachArmourAndBowRecipeHoldsOneUpgraderOfItsTier()
    {
        var harmony = new Harmony("tests.upgraders");
        // DeclaredMethod takes the Awake declared on ObjectDB itself.
        harmony.Patch(AccessTools.DeclaredMethod(typeof(ObjectDB), "Awake"), prefix: new HarmonyMethod(typeof(RegistrationTests), nameof(AddUpgraders)));
        // The static table is read by reflection so an entry can be added below; being static, it
        // outlives the test and is removed in finally.
        var weaponTiers = (Dictionary<string, int>)AccessTools.Field(typeof(Vikings_Archer.Registrations_Upgraders), "WeaponTiers").GetValue(null);
        try
        {
            StartedPlugin.LoadScene();
            // Awake is run again on the live ObjectDB so the prefix injects the upgraders; the two
            // recipes are then rebuilt to pick them up.
            ObjectDB.instance.Awake();
            UpdateCraftConfig("RD_arc_legs_mountain");
            UpdateCraftConfig("RDA_bow_plains");
            Assert.Equal(new[] { "Upgrader3Armor 1 0" }, UpgradersOf("RD_arc_legs_mountain"));
            Assert.Equal(new[] { "Upgrader4Weapon 1 0" }, UpgradersOf("RDA_bow_plains"));
            // The upgrader is added beside the recipe's normal resources rather than replacing
            // them.
            Assert.True(RecipeOf("RD_arc_legs_mountain").m_resources.Length > 1);
            // The tier comes from the item's name: other tiers find no upgrader of theirs.
            Assert.Empty(UpgradersOf("RD_arc_legs_meadows"));
            Assert.Empty(UpgradersOf("RDA_bow_mountain"));
            // A name in both tables gets the armour upgrader.
            weaponTiers["RD_arc_legs_mountain"] = 4;
            UpdateCraftConfig("RD_arc_legs_mountain");
            Assert.Equal(new[] { "Upgrader3Armor 1 0" }, UpgradersOf("RD_arc_legs_mountain"));

            // With the patch gone, a fresh scene load wakes ObjectDB without the upgraders, so the
            // bow recipe finds none.
            harmony.UnpatchAll("tests.upgraders");
            StartedPlugin.LoadScene();
            Assert.Empty(UpgradersOf("RDA_bow_plains"));
        }
        finally
        {
            // Unpatching again does no harm when the body already did.
            harmony.UnpatchAll("tests.upgraders");
            weaponTiers.Remove("RD_arc_legs_mountain");
            Host.Reset();
        }
    }

    [Fact]
    public void TokensShowEnglishText()
    {
        // Reading Instance starts the plugin once and makes its tokens available; no scene is
        // loaded here.
        _ = StartedPlugin.Instance;
        Assert.Equal("Not enough arrows for this ability", Localization.instance.Localize("$varcher_not_enough_arrows"));
        Assert.Equal("Press {0} to open the quiver", Localization.instance.Localize("$varcher_quiver_open_hint"));
    }
}
