// Stand-in for the ItemManager library compiled into the plugin (not the real library): loads item prefabs from the
// plugin's embedded asset bundles, puts them into ZNetScene and ObjectDB when those wake, and builds their recipes.
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ItemManager
{
    public class Requirement
    {
        public string itemName = "";
        public int amount = 1;
    }

    public class RequiredResourceList
    {
        public readonly List<Requirement> Requirements = new List<Requirement>();

        public void Add(string itemName, int amount) =>
            Requirements.Add(new Requirement { itemName = itemName, amount = amount });
    }

    // A crafting station named by its prefab.
    public class CraftingStationConfig
    {
        public int level = 1;
        /// <summary>
        /// Only a custom station prefab name is held in this stub. The real CraftingStationConfig
        /// also carries a CraftingTable value for the game's own stations, which the real
        /// Crafting.Add accepts and which cannot be given here.
        /// </summary>
        public string custom;
    }

    public class CraftingStationList
    {
        public readonly List<CraftingStationConfig> Stations = new List<CraftingStationConfig>();

        public void Add(string customTable, int level) =>
            Stations.Add(new CraftingStationConfig { level = level, custom = customTable });
    }

    public class Item
    {
        internal static readonly List<Item> registeredItems = new List<Item>();
        internal static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("ItemManager");
        private static readonly HashSet<string> warned = new HashSet<string>();

        // Each distinct problem is logged once per ObjectDB, however often recipes are rebuilt.
        internal static void Warn(string message)
        {
            if (warned.Add(message)) Log.LogWarning(message);
        }

        public readonly GameObject Prefab;
        public readonly RequiredResourceList RequiredItems = new RequiredResourceList();
        public readonly RequiredResourceList RequiredUpgradeItems = new RequiredResourceList();
        public readonly CraftingStationList Crafting = new CraftingStationList();
        public int CraftAmount = 1;

        // Recipes this item put into each ObjectDB, so a rebuild replaces them instead of adding more.
        private readonly List<Recipe> activeRecipes = new List<Recipe>();

        public static IReadOnlyList<Item> RegisteredItems => registeredItems;

        public Item(string assetBundleFileName, string prefabName, string folderName = "assets")
            : this(PrefabManager.RegisterAssetBundle(assetBundleFileName, folderName), prefabName) { }

        public Item(AssetBundle bundle, string prefabName)
        {
            PrefabManager.EnsurePatched();
            Prefab = PrefabManager.RegisterPrefab(bundle, prefabName);
            if (Prefab == null) throw new ArgumentException($"Item prefab '{prefabName}' not found in asset bundle '{bundle?.name}'");
            ItemDrop drop = Prefab.GetComponent<ItemDrop>();
            if (drop != null && drop.m_itemData != null && drop.m_itemData.m_dropPrefab == null) drop.m_itemData.m_dropPrefab = Prefab;
            registeredItems.Add(this);
        }

        internal static CraftingStation FindStation(string prefabName)
        {
            if (string.IsNullOrEmpty(prefabName)) return null;
            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName) : null;
            if (prefab == null) prefab = PrefabManager.FindLoadedPrefab(prefabName);
            return prefab != null ? prefab.GetComponent<CraftingStation>() : null;
        }

        // RequiredItems give each resource's craft amount, RequiredUpgradeItems its amount per quality level; one entry per item name.
        private Piece.Requirement[] BuildResources(ObjectDB objectDB)
        {
            var byName = new Dictionary<string, Piece.Requirement>();
            var order = new List<string>();
            void Collect(RequiredResourceList list, bool upgrade)
            {
                foreach (Requirement requirement in list.Requirements)
                {
                    if (string.IsNullOrEmpty(requirement.itemName)) continue;
                    if (!byName.TryGetValue(requirement.itemName, out Piece.Requirement resource))
                    {
                        GameObject itemPrefab = objectDB.GetItemPrefab(requirement.itemName);
                        ItemDrop resItem = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
                        if (resItem == null)
                        {
                            Warn($"The required item '{requirement.itemName}' for item '{Prefab.name}' does not exist in ObjectDB; it is left out of the recipe.");
                            byName[requirement.itemName] = null;
                            continue;
                        }
                        resource = new Piece.Requirement { m_resItem = resItem, m_amount = 0, m_amountPerLevel = 0, m_recover = true };
                        byName[requirement.itemName] = resource;
                        order.Add(requirement.itemName);
                    }
                    if (resource == null) continue;
                    if (upgrade) resource.m_amountPerLevel += requirement.amount;
                    else resource.m_amount += requirement.amount;
                }
            }
            Collect(RequiredItems, false);
            Collect(RequiredUpgradeItems, true);
            return order.Select(name => byName[name]).ToArray();
        }

        // Builds one recipe per crafting entry of this item and puts them into the ObjectDB, replacing earlier ones.
        private void registerRecipesInObjectDB(ObjectDB objectDB)
        {
            if (objectDB == null) return;
            ItemDrop itemDrop = Prefab.GetComponent<ItemDrop>();
            objectDB.m_recipes.RemoveAll(recipe => recipe == null || activeRecipes.Contains(recipe) ||
                                                   (recipe.m_item == itemDrop && recipe.name != null && recipe.name.StartsWith("Recipe_" + Prefab.name, StringComparison.Ordinal)));
            activeRecipes.Clear();
            if (itemDrop == null) return;

            int index = 0;
            foreach (CraftingStationConfig station in Crafting.Stations)
            {
                CraftingStation craftingStation = FindStation(station.custom);
                if (craftingStation == null)
                    Warn($"The crafting station '{station.custom}' for item '{Prefab.name}' was not found.");

                Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
                recipe.name = "Recipe_" + Prefab.name + (index > 0 ? "_" + index : "");
                recipe.m_item = itemDrop;
                recipe.m_amount = CraftAmount > 0 ? CraftAmount : 1;
                recipe.m_enabled = true;
                recipe.m_craftingStation = craftingStation;
                recipe.m_minStationLevel = Math.Max(1, station.level);
                recipe.m_resources = BuildResources(objectDB);
                objectDB.m_recipes.Add(recipe);
                activeRecipes.Add(recipe);
                index++;
            }
        }

        // Rebuilds this item's recipes from its current settings.
        private void UpdateCraftConfig()
        {
            if (ObjectDB.instance != null) registerRecipesInObjectDB(ObjectDB.instance);
        }

        private static ObjectDB lastObjectDB;

        internal static void RegisterInObjectDB(ObjectDB objectDB)
        {
            if (objectDB == null) return;
            if (objectDB != lastObjectDB) warned.Clear();
            lastObjectDB = objectDB;
            bool added = false;
            foreach (Item item in registeredItems)
            {
                if (objectDB.m_items.Contains(item.Prefab)) continue;
                objectDB.m_items.Add(item.Prefab);
                added = true;
            }
            if (added) objectDB.UpdateRegisters();
            foreach (Item item in registeredItems) item.registerRecipesInObjectDB(objectDB);
        }
    }

    public static class PrefabManager
    {
        private static readonly Dictionary<string, AssetBundle> bundleCache = new Dictionary<string, AssetBundle>();
        private static readonly List<GameObject> prefabs = new List<GameObject>();
        private static readonly List<AssetBundle> loadedBundles = new List<AssetBundle>();
        private static bool patched;

        // Loads "<folder>.<file>" embedded in the plugin's assembly once and keeps it.
        public static AssetBundle RegisterAssetBundle(string assetBundleFileName, string folderName = "assets")
        {
            string key = folderName + "." + assetBundleFileName;
            if (bundleCache.TryGetValue(key, out AssetBundle cached) && cached != null) return cached;

            Assembly assembly = typeof(PrefabManager).Assembly;
            string resourceName = assembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(key, StringComparison.Ordinal));
            if (resourceName == null) throw new FileNotFoundException($"No embedded asset bundle ending in '{key}' in {assembly.GetName().Name}");
            AssetBundle bundle = AssetBundle.GetAllLoadedAssetBundles().FirstOrDefault(b => b != null && b.name == assetBundleFileName);
            if (bundle == null)
            {
                using Stream stream = assembly.GetManifestResourceStream(resourceName);
                bundle = AssetBundle.LoadFromStream(stream);
            }
            bundleCache[key] = bundle;
            if (!loadedBundles.Contains(bundle)) loadedBundles.Add(bundle);
            return bundle;
        }

        public static GameObject RegisterPrefab(string assetBundleFileName, string prefabName) =>
            RegisterPrefab(RegisterAssetBundle(assetBundleFileName), prefabName);

        // The prefab goes into ZNetScene when it wakes (or now, if it is awake already).
        public static GameObject RegisterPrefab(AssetBundle assets, string prefabName)
        {
            EnsurePatched();
            if (assets != null && !loadedBundles.Contains(assets)) loadedBundles.Add(assets);
            GameObject prefab = assets != null ? assets.LoadAsset<GameObject>(prefabName) : null;
            if (prefab == null)
            {
                Item.Warn($"The prefab '{prefabName}' was not found in asset bundle '{assets?.name}'.");
                return null;
            }
            if (!prefabs.Contains(prefab)) prefabs.Add(prefab);
            if (ZNetScene.instance != null) AddToZNetScene(ZNetScene.instance, prefab);
            return prefab;
        }

        internal static GameObject FindLoadedPrefab(string name)
        {
            GameObject registered = prefabs.FirstOrDefault(p => p != null && p.name == name);
            if (registered != null) return registered;
            foreach (AssetBundle bundle in loadedBundles)
            {
                if (bundle == null || !bundle.Contains(name)) continue;
                GameObject prefab = bundle.LoadAsset<GameObject>(name);
                if (prefab != null) return prefab;
            }
            return null;
        }

        internal static void AddToZNetScene(ZNetScene scene, GameObject prefab)
        {
            if (!scene.m_prefabs.Contains(prefab)) scene.m_prefabs.Add(prefab);
            scene.m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }

        internal static void EnsurePatched()
        {
            if (patched) return;
            patched = true;
            var harmony = new Harmony("org.stand-in.itemmanager");
            var first = new HarmonyMethod(typeof(PrefabManager), nameof(Patch_ZNetSceneAwake)) { priority = Priority.First };
            harmony.Patch(AccessTools.DeclaredMethod(typeof(ZNetScene), "Awake"), postfix: first);
            var objectDb = new HarmonyMethod(typeof(PrefabManager), nameof(Patch_ObjectDBInit)) { priority = Priority.First };
            harmony.Patch(AccessTools.DeclaredMethod(typeof(ObjectDB), "Awake"), postfix: objectDb);
        }

        private static void Patch_ZNetSceneAwake(ZNetScene __instance)
        {
            foreach (GameObject prefab in prefabs)
                if (prefab != null) AddToZNetScene(__instance, prefab);
        }

        private static void Patch_ObjectDBInit(ObjectDB __instance) => Item.RegisterInObjectDB(__instance);
    }
}
