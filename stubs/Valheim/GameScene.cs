// Stand-in for the game's main scene load (not the real game; a host driving call): Load() builds what the scene holds
// (ZNet, ZNetScene with the game's own prefabs, ObjectDB, Game, GameCamera, Hud, Menu, Minimap, MessageHud, InventoryGui,
// EnemyHud, AudioMan, ZoneSystem with flat ground) so their Awake runs. The game's prefabs are assets made once and kept:
// the player, a Bow, two arrow kinds and their projectile, a knife, a leather chest, a utility belt, the Hammer with its
// piece table, the Workbench, a wood chest, the materials the plugin's recipes name, a hostile Greyling and a passive Deer.
// Safe to call again after Host.Reset.
using System.Collections.Generic;
using UnityEngine;

public static partial class GameScene
{
    public static readonly string[] Materials =
    {
        "AskHide", "BlackCore", "BlackMetal", "Blackwood", "BoneFragments", "Bronze", "Carapace", "CelestialFeather", "Coal", "DeerHide",
        "Eitr", "ElderBark", "Entrails", "Feathers", "FineWood", "FlametalNew", "FreezeGland", "GoblinTotem", "Guck", "HardAntler", "Iron",
        "LeatherScraps", "LinenThread", "LoxPelt", "Mandible", "MorgenSinew", "Resin", "Root", "RoundLog", "ScaleHide", "Silver", "Tin",
        "TrollHide", "TrophyCultist", "TrophyDraugrElite", "TrophyHatchling", "TrophySGolem", "TrophyWolf", "WolfFang", "WolfHairBundle",
        "WolfPelt", "Wood", "YggdrasilWood",
    };

    private static List<GameObject> s_netPrefabs;
    private static List<GameObject> s_items;
    private static GameObject s_playerPrefab;

    public static IReadOnlyList<GameObject> Prefabs => s_netPrefabs;

    public static void Load()
    {
        if (s_netPrefabs == null) CreatePrefabs();
        ZInput.Initialize();
        Scene<ZNet>("_ZNet");
        var sceneGo = new GameObject("_NetScene");
        sceneGo.SetActive(false);
        ZNetScene scene = sceneGo.AddComponent<ZNetScene>();
        scene.m_prefabs = new List<GameObject>(s_netPrefabs);
        sceneGo.SetActive(true);
        var dbGo = new GameObject("_ObjectDB");
        dbGo.SetActive(false);
        ObjectDB db = dbGo.AddComponent<ObjectDB>();
        db.m_items = new List<GameObject>(s_items);
        dbGo.SetActive(true);
        Scene<ZoneSystem>("_ZoneSystem");
        Scene<AudioMan>("_AudioMan");
        var gameGo = new GameObject("_Game");
        gameGo.SetActive(false);
        gameGo.AddComponent<Game>().m_playerPrefab = s_playerPrefab;
        gameGo.SetActive(true);
        Scene<GameCamera>("_GameCamera");
        Scene<Hud>("_Hud");
        Scene<MessageHud>("_MessageHud");
        Scene<InventoryGui>("_InventoryGui");
        Scene<EnemyHud>("_EnemyHud");
        Scene<Menu>("_Menu");
        Scene<Minimap>("_Minimap");
    }

    private static T Scene<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    private static void CreatePrefabs()
    {
        s_netPrefabs = new List<GameObject>();
        s_items = new List<GameObject>();
        int character = LayerMask.NameToLayer("character");

        // The player: network view first (its ZDO is ready when Character wakes), a capsule on the character layer, an eye
        // and the attach points of its visual.
        GameObject player = Host.NewPrefab("Player");
        player.layer = character;
        player.AddComponent<ZNetView>().m_persistent = true;
        player.AddComponent<Rigidbody>();
        Capsule(player, 0.4f, 1.8f);
        player.AddComponent<Skills>();
        player.AddComponent<ZSyncAnimation>();
        player.AddComponent<VisEquipment>();
        Transform eye = Child(player.transform, "EyePos", new Vector3(0f, 1.6f, 0f));
        Transform visual = Child(player.transform, "Visual", Vector3.zero);
        Transform spine = Child(Child(Child(visual, "Armature", Vector3.zero), "Hips", new Vector3(0f, 1f, 0f)), "Spine", new Vector3(0f, 0.3f, 0f));
        Child(spine, "BackShield_attach", new Vector3(0f, 0.2f, -0.2f));
        Child(spine, "BackTool_attach", new Vector3(0f, 0.2f, -0.25f));
        Child(Child(spine, "RightHand", new Vector3(0.4f, 0f, 0f)), "RightHand_Attach", Vector3.zero);
        Child(Child(spine, "LeftHand", new Vector3(-0.4f, 0f, 0f)), "LeftHand_Attach", Vector3.zero);
        visual.gameObject.AddComponent<CharacterAnimEvent>();
        Player p = player.AddComponent<Player>();
        p.m_name = "Human";
        p.m_faction = Character.Faction.Players;
        p.m_health = 25f;
        p.m_eye = eye;
        s_playerPrefab = player;
        s_netPrefabs.Add(player);

        GameObject projectile = Host.NewPrefab("bow_projectile");
        projectile.AddComponent<ZNetView>();
        Projectile proj = projectile.AddComponent<Projectile>();
        proj.m_gravity = 5f;
        proj.m_ttl = 4f;
        s_netPrefabs.Add(projectile);

        Item("Bow", ItemDrop.ItemData.ItemType.Bow, "$item_bow", 1, 1f, s =>
        {
            s.m_skillType = Skills.SkillType.Bows;
            s.m_ammoType = "$ammo_arrows";
            s.m_damages.m_pierce = 22f;
            s.m_attackForce = 20f;
            s.m_backstabBonus = 3f;
            s.m_useDurability = true;
            s.m_attack = new Attack
            {
                m_attackType = Attack.AttackType.Projectile, m_attackAnimation = "bow_fire", m_bowDraw = true, m_drawDurationMin = 0.8f,
                m_projectileVel = 60f, m_projectileVelMin = 2f, m_projectileAccuracy = 1f, m_projectileAccuracyMin = 20f,
                m_attackStartNoise = 10f, m_attackHitNoise = 20f,
            };
        });
        Arrow("ArrowWood", "$item_arrow_wood", 22f, 0f);
        Arrow("ArrowFlint", "$item_arrow_flint", 27f, 0f);
        Item("KnifeFlint", ItemDrop.ItemData.ItemType.OneHandedWeapon, "$item_knife_flint", 1, 0.3f, s =>
        {
            s.m_skillType = Skills.SkillType.Knives;
            s.m_damages.m_slash = 10f;
            s.m_damages.m_pierce = 5f;
            s.m_backstabBonus = 10f;
            s.m_useDurability = true;
            s.m_attack = new Attack { m_attackType = Attack.AttackType.Horizontal, m_attackAnimation = "knife_stab", m_attackRange = 1.6f, m_attackStartNoise = 5f, m_attackHitNoise = 15f };
        });

        GameObject workbench = Host.NewPrefab("piece_workbench");
        workbench.layer = LayerMask.NameToLayer("piece");
        workbench.AddComponent<ZNetView>().m_persistent = true;
        workbench.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 1f);
        Piece benchPiece = workbench.AddComponent<Piece>();
        benchPiece.m_name = "$piece_workbench";
        benchPiece.m_category = Piece.PieceCategory.Crafting;
        workbench.AddComponent<CraftingStation>().m_name = "$piece_workbench";
        s_netPrefabs.Add(workbench);

        GameObject chest = Host.NewPrefab("piece_chest_wood");
        chest.layer = workbench.layer;
        chest.AddComponent<ZNetView>().m_persistent = true;
        chest.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1f, 1f);
        Container chestBox = chest.AddComponent<Container>();
        chestBox.m_name = "$piece_chestwood";
        chestBox.m_width = 5;
        s_netPrefabs.Add(chest);

        GameObject tableGo = Host.NewPrefab("_HammerPieceTable");
        PieceTable table = tableGo.AddComponent<PieceTable>();
        // The hammer's table holds only the workbench, where the game's hammer builds many more
        // pieces, the wood chest among them.
        table.m_pieces.Add(workbench);
        table.m_categories.Add(Piece.PieceCategory.Misc);
        table.m_categories.Add(Piece.PieceCategory.Crafting);
        Item("Hammer", ItemDrop.ItemData.ItemType.Tool, "$item_hammer", 1, 2f, s =>
        {
            s.m_skillType = Skills.SkillType.None;
            s.m_buildPieces = table;
            s.m_useDurability = true;
        });

        Item("ArmorLeatherChest", ItemDrop.ItemData.ItemType.Chest, "$item_chest_leather", 1, 5f, null);
        Item("BeltStrength", ItemDrop.ItemData.ItemType.Utility, "$item_beltstrength", 1, 1f, null);

        foreach (string name in Materials)
        {
            // Every material stacks to 50 and weighs 1, or 2 for trophies, where the game sets
            // these per item; trophies, for one, stack to 20 there.
            Item(name, ItemDrop.ItemData.ItemType.Material, "$item_" + name.ToLowerInvariant(), 50, name.StartsWith("Trophy") ? 2f : 1f, null);
            // Gives each token an English word made by splitting the prefab name wherever a
            // lower-case letter meets an upper-case one: BoneFragments becomes "Bone Fragments"
            // and TrophySGolem becomes "Trophy SGolem". The game reads its words from its
            // translation files, so shown names can differ.
            Localization.instance.AddWord("item_" + name.ToLowerInvariant(), System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " "));
        }

        s_netPrefabs.Add(Creature("Greyling", "$enemy_greyling", Character.Faction.ForestMonsters, 40f, true));
        s_netPrefabs.Add(Creature("Deer", "$enemy_deer", Character.Faction.AnimalsVeg, 10f, false));
    }

    private static Transform Child(Transform parent, string name, Vector3 localPosition)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        go.layer = parent.gameObject.layer;
        return go.transform;
    }

    private static void Capsule(GameObject go, float radius, float height)
    {
        CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
        capsule.radius = radius;
        capsule.height = height;
        capsule.center = new Vector3(0f, height * 0.5f, 0f);
    }

    private static GameObject Item(string name, ItemDrop.ItemData.ItemType type, string token, int maxStack, float weight, System.Action<ItemDrop.ItemData.SharedData> setup)
    {
        GameObject go = Host.NewPrefab(name);
        go.layer = LayerMask.NameToLayer("item");
        go.AddComponent<ZNetView>();
        go.AddComponent<Rigidbody>();
        go.AddComponent<SphereCollider>().radius = 0.2f;
        ItemDrop drop = go.AddComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
        shared.m_name = token;
        shared.m_description = token + "_description";
        shared.m_itemType = type;
        shared.m_maxStackSize = maxStack;
        shared.m_weight = weight;
        // Every item gets a blank 2x2 texture as its only icon, named after the prefab, where the
        // game's items carry drawn icon sprites.
        shared.m_icons = new[] { Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), new Vector2(0.5f, 0.5f)) };
        shared.m_icons[0].name = name;
        setup?.Invoke(shared);
        drop.m_itemData.m_dropPrefab = go;
        s_netPrefabs.Add(go);
        s_items.Add(go);
        return go;
    }

    private static void Arrow(string name, string token, float pierce, float fire)
    {
        Item(name, ItemDrop.ItemData.ItemType.Ammo, token, 100, 0.1f, s =>
        {
            s.m_skillType = Skills.SkillType.Bows;
            s.m_ammoType = "$ammo_arrows";
            s.m_damages.m_pierce = pierce;
            s.m_damages.m_fire = fire;
            s.m_attack = new Attack
            {
                m_attackType = Attack.AttackType.Projectile, m_attackProjectile = s_netPrefabs.Find(p => p.name == "bow_projectile"),
                m_projectileVel = 5f, m_attackHitNoise = 10f, m_attackStartNoise = 0f,
            };
        });
    }

    private static GameObject Creature(string name, string token, Character.Faction faction, float health, bool hostile)
    {
        GameObject go = Host.NewPrefab(name);
        go.layer = LayerMask.NameToLayer("character");
        go.AddComponent<ZNetView>().m_persistent = true;
        go.AddComponent<Rigidbody>();
        Capsule(go, hostile ? 0.5f : 0.6f, hostile ? 1.4f : 1.5f);
        Transform eye = Child(go.transform, "EyePos", new Vector3(0f, hostile ? 1.2f : 1.3f, 0.2f));
        Character c = go.AddComponent<Character>();
        c.m_name = token;
        c.m_faction = faction;
        c.m_health = health;
        c.m_eye = eye;
        BaseAI ai = hostile ? go.AddComponent<MonsterAI>() : (BaseAI)go.AddComponent<AnimalAI>();
        ai.m_viewRange = hostile ? 30f : 20f;
        ai.m_aggravatable = false;
        return go;
    }
}
