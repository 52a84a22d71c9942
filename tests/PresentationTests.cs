/*
 * Tests what the plugin shows and changes around a player: the quiver ammo label drawn through
 * GUI, the quiver model on the back for local and remote players, bow zoom, noise and stealth
 * scaling by skill, and the routing of the asset bundle's sounds to the game's mixer groups. Tests
 * that change a config entry set it back in finally before Host.Reset.
 */
using System.Linq;
using ItemDataManager;
using UnityEngine;
using UnityEngine.Audio;
using Vikings_Archer;
using Xunit;

namespace Plugin.Tests;

public class PresentationTests
{
    /// <summary>
    /// The player has no arrows outside the quiver, so all counted ammo is in it. The ArrowWood
    /// stack is toggled as the selected ammo, and the ArrowFlint stack stays unselected.
    /// </summary>
    private static (Player, ItemDrop.ItemData, QuiverItemData) ArcherWithQuiver(int selected, int other)
    {
        Player player = StartedPlugin.SpawnArcher(0);
        ItemDrop.ItemData quiver = StartedPlugin.GiveAndUse(player, "RDA_quiver_01");
        QuiverItemData data = quiver.Data().Get<QuiverItemData>();
        if (selected > 0) data.TryToggleAmmoSelection(data.Inventory.AddItem("ArrowWood", selected, 1, 0, 0L, ""), out _);
        if (other > 0) data.Inventory.AddItem("ArrowFlint", other, 1, 0, 0L, "");
        Host.Step();
        return (player, quiver, data);
    }

    private static GUIDrawn[] Hud()
    {
        Host.Step();
        // Steps a frame first so the label reflects the current state; only labels containing " /
        // " are the ammo readout.
        return GUI.Drawn.Where(d => d.kind == "Label" && d.text.Contains(" / ")).ToArray();
    }

    [Fact]
    public void AmmoHudShowsSelectedOverTotalRightOfCentre()
    {
        try
        {
            ArcherWithQuiver(20, 15);
            GUIDrawn label = Hud().Last();
            // 20 selected arrows over 35 in the quiver, drawn right of the screen centre at
            // mid-height, and white while the selection has arrows.
            Assert.Equal("20 / 35", label.text);
            Assert.True(label.rect.x > Screen.width / 2f && Mathf.Abs(label.rect.center.y - Screen.height / 2f) < 1f);
            Assert.Equal(Color.white, label.color);
        }
        finally { Host.Reset(); }
    }

    [Fact]
    public void AmmoHudColoursByStateAndHidesBehindMenusAndConfig()
    {
        try
        {
            // The label is amber when arrows exist but none are selected and red once the quiver
            // is empty. It disappears for the inventory, the menu, a user-hidden HUD, the config
            // switch and an empty weapon hand. It returns once the config switch is back on.
            var (player, _, data) = ArcherWithQuiver(0, 15);
            Assert.Equal(new Color(1f, 0.72f, 0.25f, 0.9f), Hud().Last().color);
            data.Inventory.RemoveAll();
            Assert.Equal(new Color(0.95f, 0.2f, 0.15f, 0.9f), Hud().Last().color);

            InventoryGui.instance.Show(null);
            Assert.Empty(Hud());
            InventoryGui.instance.Hide();
            Menu.instance.Show();
            Assert.Empty(Hud());
            Menu.instance.Hide();
            global::Hud.instance.SetUserHidden(true);
            Assert.Empty(Hud());
            global::Hud.instance.SetUserHidden(false);
            Vikings_ArcherPlugin.CE_QuiverAmmoHud_Enabled.Value = false;
            Assert.Empty(Hud());
            Vikings_ArcherPlugin.CE_QuiverAmmoHud_Enabled.Value = true;
            Assert.NotEmpty(Hud());
            player.UnequipItem(player.GetCurrentWeapon());
            Assert.Empty(Hud());
        }
        finally { Vikings_ArcherPlugin.CE_QuiverAmmoHud_Enabled.Value = true; Host.Reset(); }
    }

    private static Transform BackVisual(Player player) =>
        Utils.FindChild(player.transform, "BackShield_attach").Cast<Transform>().FirstOrDefault(t => t.name.StartsWith("RDA_QuiverBackVisual_"));

    [Fact]
    public void QuiverOnTheBackFollowsTheSlotAndItsArrows()
    {
        try
        {
            // The model is named after the quiver prefab, scaled to 0.01, and carries no collider,
            // rigidbody, ZNetView or ItemDrop. Its arrows child shows only once the quiver holds
            // arrows, and unequipping the quiver removes the model.
            var (player, quiver, data) = ArcherWithQuiver(0, 0);
            Host.Run(0.3f);
            Transform visual = BackVisual(player);
            Assert.Equal("RDA_QuiverBackVisual_RDA_quiver_01", visual.name);
            Assert.Equal(Vector3.one * 0.01f, visual.localScale);
            Assert.DoesNotContain(visual.GetComponentsInChildren<Component>(true), c => c is Collider || c is Rigidbody || c is ZNetView || c is ItemDrop);
            Transform arrows = Utils.FindChild(visual, "item_inventory");
            Assert.False(arrows.gameObject.activeSelf);
            data.Inventory.AddItem("ArrowWood", 5, 1, 0, 0L, "");
            Host.Run(0.3f);
            Assert.True(arrows.gameObject.activeSelf);
            player.UnequipItem(quiver);
            Host.Run(0.3f);
            Assert.Null(BackVisual(player));
        }
        finally { Host.Reset(); }
    }

    [Fact]
    public void RemotePlayersShowTheQuiverTheirZdoNamesUnlessTheOptionIsOff()
    {
        try
        {
            StartedPlugin.SpawnArcher(0);
            Player remote = StartedPlugin.Spawn("Player", new Vector3(3f, 0f, 0f), Quaternion.identity).GetComponent<Player>();
            ZDO zdo = remote.GetComponent<ZNetView>().GetZDO();
            // Another owner id makes this player remote, and the prefab name in its ZDO is the
            // only source of its quiver. Turning the option off removes the model.
            zdo.SetOwner(424242L);
            zdo.Set("varcher_quiver_back_visual_prefab", "RDA_quiver_02");
            Host.Run(0.3f);
            Assert.Equal("RDA_QuiverBackVisual_RDA_quiver_02", BackVisual(remote).name);
            Vikings_ArcherPlugin.CE_QuiverBackVisual_Enabled.Value = false;
            Host.Run(0.3f);
            Assert.Null(BackVisual(remote));
        }
        finally { Vikings_ArcherPlugin.CE_QuiverBackVisual_Enabled.Value = true; Host.Reset(); }
    }

    [Fact]
    public void DrawingTheBowZoomsInAndEasesBackAfterTheRelease()
    {
        try
        {
            StartedPlugin.SpawnArcher();
            Camera camera = GameCamera.instance.m_camera;
            // Holding the draw, the FOV is between 30 and 65 at 0.1 s and sits at 30 by 1.6 s,
            // with the sky camera kept equal. It stays at 30 for the first 0.08 s after release,
            // is above 31 by 0.18 s, and is back at the resting 65 after 2 s more. With zoom off,
            // a draw leaves it at 65.
            Input.SetKey(KeyCode.Mouse0, true);
            Host.Run(0.1f);
            Assert.InRange(camera.fieldOfView, 30.5f, 64.5f);
            Host.Run(1.5f);
            Assert.Equal(30f, camera.fieldOfView, 0.5f);
            Assert.Equal(camera.fieldOfView, GameCamera.instance.m_skyCamera.fieldOfView);
            Input.SetKey(KeyCode.Mouse0, false);
            Host.Run(0.08f);
            Assert.Equal(30f, camera.fieldOfView, 0.5f);
            Host.Run(0.1f);
            Assert.True(camera.fieldOfView > 31f);
            Host.Run(2f);
            Assert.Equal(65f, camera.fieldOfView);

            Vikings_ArcherPlugin.CE_BowZoom_Enabled.Value = false;
            Input.SetKey(KeyCode.Mouse0, true);
            Host.Run(0.5f);
            Assert.Equal(65f, camera.fieldOfView);
        }
        finally { Input.SetKey(KeyCode.Mouse0, false); Vikings_ArcherPlugin.CE_BowZoom_Enabled.Value = true; Host.Reset(); }
    }

    [Fact]
    public void BowShotNoiseIsScaledBySkillKeepingTheArrowsOwnPart()
    {
        try
        {
            Player player = StartedPlugin.SpawnArcher();
            player.GetSkills().SetSkillLevel(Skills.SkillType.Bows, 50f);
            Input.SetKey(KeyCode.Mouse0, true);
            Host.Run(0.9f);
            Input.SetKey(KeyCode.Mouse0, false);
            Host.Run(0.1f);
            Attack shot = player.m_previousAttack;
            // At Bows 50, the start noise is 0.55 of the bow's 10, which is 5.5.
            Assert.Equal(10f * 0.55f, shot.m_attackStartNoise, 4);
            // The game's hit noise is the bow's 20 plus the arrow's 10; 0.55 of it, less the arrow's 10 it adds back.
            Assert.Equal(30f * 0.55f - 10f, shot.m_attackHitNoise, 4);
            // The projectile carries the whole scaled 16.5.
            Assert.Equal(30f * 0.55f, Object.FindObjectsOfType<Projectile>().Single().m_hitNoise, 4);
        }
        finally { Input.SetKey(KeyCode.Mouse0, false); Host.Reset(); }
    }

    [Fact]
    public void KnifeAndCreatureAttacksKeepTheGamesNoise()
    {
        try
        {
            Player player = StartedPlugin.SpawnArcher();
            player.GetSkills().SetSkillLevel(Skills.SkillType.Bows, 50f);
            player.GetSkills().SetSkillLevel(Skills.SkillType.Knives, 50f);
            player.EquipItem(StartedPlugin.GiveAndUse(player, "KnifeFlint"));
            Input.SetKey(KeyCode.Mouse0, true);
            Host.Step();
            Input.SetKey(KeyCode.Mouse0, false);
            Host.Step();
            // A flint knife's 5 and 15 keep the game's values even with both skills at 50.
            Assert.Equal(5f, player.m_previousAttack.m_attackStartNoise);
            Assert.Equal(15f, player.m_previousAttack.m_attackHitNoise);

            // A bare Humanoid with a bow and arrows is not a Player, and its shot keeps 10 and 20.
            Humanoid creature = new GameObject("Skeleton").AddComponent<Humanoid>();
            ItemDrop.ItemData bow = creature.GetInventory().AddItem("Bow", 1, 1, 0, 0L, "");
            creature.GetInventory().AddItem("ArrowWood", 10, 1, 0, 0L, "");
            creature.EquipItem(bow);
            Assert.True(creature.StartAttack(null, false));
            Assert.Equal(10f, creature.m_currentAttack.m_attackStartNoise);
            Assert.Equal(20f, creature.m_currentAttack.m_attackHitNoise);
        }
        finally { Input.SetKey(KeyCode.Mouse0, false); Host.Reset(); }
    }

    [Fact]
    public void CrouchingWithBowOrKnifeLowersStealthBySkill()
    {
        try
        {
            Player player = StartedPlugin.SpawnArcher();
            player.GetSkills().SetSkillLevel(Skills.SkillType.Bows, 50f);
            player.GetSkills().SetSkillLevel(Skills.SkillType.Knives, 20f);
            Assert.Equal(1f, player.GetStealthFactor());
            // One press and release of LeftControl switches the player to crouching.
            Input.SetKey(KeyCode.LeftControl, true);
            Host.Step();
            Input.SetKey(KeyCode.LeftControl, false);
            Host.Step();
            Assert.True(player.IsCrouching());
            // The game halves the factor when crouching; Bows 50 at max 0.9 takes off 45 % of that.
            Assert.Equal(0.5f * 0.55f, player.GetStealthFactor(), 4);
            player.EquipItem(StartedPlugin.GiveAndUse(player, "KnifeFlint"));
            // With the knife drawn, Knives 20 applies instead and leaves 0.82 of the halved
            // factor; with no weapon, only the game's halving remains.
            Assert.Equal(0.5f * 0.82f, player.GetStealthFactor(), 4);
            player.UnequipItem(player.GetCurrentWeapon());
            Assert.Equal(0.5f, player.GetStealthFactor());
        }
        finally { Host.Reset(); }
    }

    [Fact]
    public void BundleSoundsOutputToTheGameMixerGroupsOncePerMixer()
    {
        StartedPlugin.LoadScene();
        // Loaded before the try, so the finally can clear the group this test sets on it.
        AudioSource draw = ArcherAssets.Bundle.LoadAsset<GameObject>("sfx_bow_draw_rd_archer").GetComponent<AudioSource>();
        try
        {
            // Every AudioSource in the bundle, inactive children included, outputs to the one SFX
            // group of the game's master mixer.
            AudioMixerGroup sfx = AudioMan.instance.m_masterMixer.FindMatchingGroups("SFX").Single();
            Assert.All(ArcherAssets.Bundle.LoadAllAssets<GameObject>().SelectMany(p => p.GetComponentsInChildren<AudioSource>(true)),
                source => Assert.Same(sfx, source.outputAudioMixerGroup));

            // A second AudioMan on the same mixer routes nothing again; a new mixer matches a source's group by name.
            draw.outputAudioMixerGroup = new AudioMixer("Bundle", "Bundle/Music").FindMatchingGroups("Music").Single();
            Object.Instantiate(AudioMan.instance.gameObject);
            Assert.Equal("Bundle", draw.outputAudioMixerGroup.audioMixer.name);
            StartedPlugin.LoadScene();
            Assert.Same(AudioMan.instance.m_masterMixer.FindMatchingGroups("Music").Single(), draw.outputAudioMixerGroup);
        }
        finally { draw.outputAudioMixerGroup = null; Host.Reset(); }
    }
}
