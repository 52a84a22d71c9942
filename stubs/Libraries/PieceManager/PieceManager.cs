// Stand-in for the PieceManager library compiled into the plugin (not the real library): loads build-piece prefabs from
// the plugin's embedded asset bundles and, when the game's scene wakes, puts them into ZNetScene and the Hammer's piece
// table with their resources, category and crafting station.
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace PieceManager
{
    public enum CraftingTable
    {
        None, Workbench, Cauldron, Forge, ArtisanTable, StoneCutter, MageTable, BlackForge, FoodPreparationTable,
        MeadKetill, Custom
    }

    public class Requirement
    {
        public string itemName = "";
        public int amount = 1;
        public bool recover;
    }

    public class BuildingPieceRequirements
    {
        public readonly List<Requirement> Requirements = new List<Requirement>();

        public void Add(string itemName, int amount, bool recover) =>
            Requirements.Add(new Requirement { itemName = itemName, amount = amount, recover = recover });
    }

    public class CraftingStationList
    {
        public CraftingTable Table = CraftingTable.None;

        /// <summary>
        /// Only Workbench gives a station prefab name in this stub, so any other table leaves the
        /// piece with no crafting station. The PieceManager library instead maps each table to its
        /// own station prefab.
        /// </summary>
        public void Set(CraftingTable table) => Table = table;

        // The station prefab of each table the plugin sets.
        internal string PrefabName => Table == CraftingTable.Workbench ? "piece_workbench" : null;
    }

    public class BuildPieceCategoryList
    {
        public string custom;

        public void Set(string customCategory) => custom = customCategory;
    }

    public struct SpecialProperties
    {
        public bool AdminOnly;
    }

    public class BuildPiece
    {
        internal static readonly List<BuildPiece> registeredPieces = new List<BuildPiece>();
        internal static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("PieceManager");
        private static readonly HashSet<string> warned = new HashSet<string>();

        // Each distinct problem is logged once per ObjectDB woken.
        internal static void Warn(string message)
        {
            if (warned.Add(message)) Log.LogWarning(message);
        }
        private static readonly Dictionary<string, AssetBundle> bundleCache = new Dictionary<string, AssetBundle>();
        private static readonly Dictionary<string, Piece.PieceCategory> customCategories = new Dictionary<string, Piece.PieceCategory>();
        private static bool patched;

        public readonly GameObject Prefab;
        public readonly BuildingPieceRequirements RequiredItems = new BuildingPieceRequirements();
        public readonly CraftingStationList Crafting = new CraftingStationList();
        public readonly BuildPieceCategoryList Category = new BuildPieceCategoryList();
        public SpecialProperties SpecialProperties;

        public BuildPiece(string assetBundleFileName, string prefabName, string folderName = "assets")
            : this(LoadAssetBundle(assetBundleFileName, folderName), prefabName) { }

        public BuildPiece(AssetBundle bundle, string prefabName)
        {
            EnsurePatched();
            Prefab = bundle != null ? bundle.LoadAsset<GameObject>(prefabName) : null;
            if (Prefab == null) throw new ArgumentException($"Piece prefab '{prefabName}' not found in asset bundle '{bundle?.name}'");
            if (Prefab.GetComponent<Piece>() == null) throw new ArgumentException($"Piece prefab '{prefabName}' has no Piece component");
            registeredPieces.Add(this);
            if (ZNetScene.instance != null) Apply(ZNetScene.instance, ObjectDB.instance);
        }

        // Loads "<folder>.<file>" embedded in the plugin's assembly once; a bundle already loaded under that name is reused.
        public static AssetBundle LoadAssetBundle(string assetBundleFileName, string folderName = "assets")
        {
            string key = folderName + "." + assetBundleFileName;
            if (bundleCache.TryGetValue(key, out AssetBundle cached) && cached != null) return cached;
            AssetBundle bundle = AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(b => b != null && b.name == assetBundleFileName);
            if (bundle == null)
            {
                Assembly assembly = typeof(BuildPiece).Assembly;
                string resourceName = assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(key, StringComparison.Ordinal));
                if (resourceName == null) throw new FileNotFoundException($"No embedded asset bundle ending in '{key}' in {assembly.GetName().Name}");
                using Stream stream = assembly.GetManifestResourceStream(resourceName);
                bundle = AssetBundle.LoadFromStream(stream);
            }
            return bundleCache[key] = bundle;
        }

        // A custom category gets its own value past the game's categories; its label is kept with the piece table.
        public static Piece.PieceCategory GetCategory(string name)
        {
            if (Enum.TryParse(name, out Piece.PieceCategory builtIn) && Enum.IsDefined(typeof(Piece.PieceCategory), builtIn)) return builtIn;
            if (customCategories.TryGetValue(name, out Piece.PieceCategory value)) return value;
            int next = Enum.GetValues(typeof(Piece.PieceCategory)).Cast<Piece.PieceCategory>()
                .Where(c => c.ToString() != "All").Select(c => (int)c).DefaultIfEmpty(0).Max() + 1;
            while (Enum.IsDefined(typeof(Piece.PieceCategory), next) || customCategories.ContainsValue((Piece.PieceCategory)next)) next++;
            return customCategories[name] = (Piece.PieceCategory)next;
        }


        private static void EnsurePatched()
        {
            if (patched) return;
            patched = true;
            var harmony = new Harmony("org.stand-in.piecemanager");
            harmony.Patch(AccessTools.DeclaredMethod(typeof(ZNetScene), "Awake"),
                postfix: new HarmonyMethod(typeof(BuildPiece), nameof(Patch_ZNetSceneAwake)) { priority = Priority.First });
            harmony.Patch(AccessTools.DeclaredMethod(typeof(ObjectDB), "Awake"),
                postfix: new HarmonyMethod(typeof(BuildPiece), nameof(Patch_ObjectDBAwake)) { priority = Priority.First });
        }

        private static void Patch_ZNetSceneAwake(ZNetScene __instance)
        {
            foreach (BuildPiece piece in registeredPieces) piece.Apply(__instance, ObjectDB.instance);
        }

        private static ObjectDB lastObjectDB;

        private static void Patch_ObjectDBAwake(ObjectDB __instance)
        {
            if (__instance != lastObjectDB) warned.Clear();
            lastObjectDB = __instance;
            foreach (BuildPiece piece in registeredPieces) piece.Apply(ZNetScene.instance, __instance);
        }

        // Puts the prefab into ZNetScene and, once ObjectDB holds the Hammer, sets the piece up and adds it to its piece table.
        private void Apply(ZNetScene scene, ObjectDB objectDB)
        {
            if (scene != null)
            {
                if (!scene.m_prefabs.Contains(Prefab)) scene.m_prefabs.Add(Prefab);
                scene.m_namedPrefabs[Prefab.name.GetStableHashCode()] = Prefab;
            }
            if (objectDB == null) return;

            Piece piece = Prefab.GetComponent<Piece>();
            piece.m_resources = RequiredItems.Requirements.Select(requirement =>
            {
                GameObject itemPrefab = objectDB.GetItemPrefab(requirement.itemName);
                ItemDrop resItem = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
                if (resItem == null)
                    Warn($"The required item '{requirement.itemName}' for piece '{Prefab.name}' does not exist in ObjectDB; it is left out.");
                return resItem == null ? null : new Piece.Requirement { m_resItem = resItem, m_amount = requirement.amount, m_recover = requirement.recover };
            }).Where(r => r != null).ToArray();
            piece.m_category = GetCategory(Category.custom ?? "Misc");

            string stationName = Crafting.PrefabName;
            GameObject stationPrefab = !string.IsNullOrEmpty(stationName) && scene != null ? scene.GetPrefab(stationName) : null;
            piece.m_craftingStation = stationPrefab != null ? stationPrefab.GetComponent<CraftingStation>() : null;
            if (!string.IsNullOrEmpty(stationName) && piece.m_craftingStation == null && scene != null)
                Warn($"The crafting station '{stationName}' for piece '{Prefab.name}' was not found.");

            GameObject hammer = objectDB.GetItemPrefab("Hammer");
            PieceTable table = hammer != null ? hammer.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces : null;
            if (table == null)
            {
                Warn($"No Hammer piece table in ObjectDB for piece '{Prefab.name}'.");
                return;
            }
            if (!table.m_pieces.Contains(Prefab)) table.m_pieces.Add(Prefab);
            if (Category.custom != null && !table.m_categories.Contains(piece.m_category))
            {
                // Labels run parallel to the categories; a table without labels for its own gets their names first.
                while (table.m_categoryLabels.Count < table.m_categories.Count)
                    table.m_categoryLabels.Add(table.m_categories[table.m_categoryLabels.Count].ToString());
                table.m_categories.Add(piece.m_category);
                table.m_categoryLabels.Add(Category.custom);
            }
        }
    }
}
