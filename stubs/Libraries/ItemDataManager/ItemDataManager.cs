// Stand-in for the ItemDataManager library compiled into the plugin (not the real library): typed data objects attached
// to game items. Each data object keeps its text Value in the item's m_customData under its type's full name, so it
// travels with the game's own saving; every item made from a prefab whose item data had Add<T>() carries its own T.
#nullable disable
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace ItemDataManager
{
    public abstract class ItemData
    {
        [ThreadStatic] private static ItemDrop.ItemData constructingItem;

        public ItemDrop.ItemData Item { get; }
        public string CustomDataKey => GetType().FullName;

        // Item is set before the derived constructor body runs, so a subclass may read it there.
        protected ItemData()
        {
            Item = constructingItem;
        }

        internal static ItemData Create(Type type, ItemInfo info)
        {
            ItemDrop.ItemData previousItem = constructingItem;
            constructingItem = info.ItemData;
            try { return (ItemData)Activator.CreateInstance(type, true); }
            finally { constructingItem = previousItem; }
        }

        public bool HasValue => Item.m_customData != null && Item.m_customData.ContainsKey(CustomDataKey);

        public string Value
        {
            get => Item.m_customData != null && Item.m_customData.TryGetValue(CustomDataKey, out string value) ? value : null;
            set
            {
                Item.m_customData ??= new Dictionary<string, string>();
                if (value == null) Item.m_customData.Remove(CustomDataKey);
                else Item.m_customData[CustomDataKey] = value;
            }
        }

        // A new item without a saved value.
        public virtual void FirstLoad() { }
        // The item carries a saved value.
        public virtual void Load() { }
        public virtual void Save() { }
    }

    public sealed class ItemInfo : IEnumerable<ItemData>
    {
        public readonly ItemDrop.ItemData ItemData;
        private readonly Dictionary<Type, ItemData> data = new Dictionary<Type, ItemData>();

        internal ItemInfo(ItemDrop.ItemData itemData) => ItemData = itemData;

        public T Add<T>() where T : ItemData, new()
        {
            ItemExtensions.RegisterForKind(ItemData, typeof(T));
            if (data.TryGetValue(typeof(T), out ItemData existing)) return (T)existing;
            T added = (T)Attach(typeof(T));
            // The prefab's own item data is a template: items made from it start new, without its value.
            if (ItemExtensions.IsTemplate(ItemData)) added.Value = null;
            return added;
        }

        public T Get<T>() where T : class => data.TryGetValue(typeof(T), out ItemData exact) ? exact as T : null;

        public void Save()
        {
            foreach (ItemData itemData in data.Values.ToList()) itemData.Save();
        }

        internal bool Has(Type type) => data.ContainsKey(type);

        internal ItemData Attach(Type type)
        {
            ItemData created = ItemDataManager.ItemData.Create(type, this);
            data[type] = created;
            if (created.HasValue) created.Load();
            else created.FirstLoad();
            return created;
        }

        // The item's saved values changed underneath (loaded from a ZDO or a save): each data object loads again.
        internal void Reload()
        {
            List<ItemData> existing = data.Values.ToList();
            foreach (Type type in ItemExtensions.TypesFor(ItemData))
                if (!data.ContainsKey(type)) Attach(type);
            foreach (ItemData itemData in existing)
                if (itemData.HasValue) itemData.Load();
        }

        public IEnumerator<ItemData> GetEnumerator() => data.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class ItemExtensions
    {
        private static readonly ConditionalWeakTable<ItemDrop.ItemData, ItemInfo> infos = new ConditionalWeakTable<ItemDrop.ItemData, ItemInfo>();
        private static readonly Dictionary<string, List<Type>> typesByPrefab = new Dictionary<string, List<Type>>();
        private static readonly ConditionalWeakTable<ItemDrop.ItemData.SharedData, List<Type>> typesByShared = new ConditionalWeakTable<ItemDrop.ItemData.SharedData, List<Type>>();
        private static readonly HashSet<Type> knownTypes = new HashSet<Type>();
        private static bool patched;

        public static ItemInfo Data(this ItemDrop.ItemData item)
        {
            if (item == null) return null;
            EnsurePatched();
            if (infos.TryGetValue(item, out ItemInfo info)) return info;
            info = new ItemInfo(item);
            infos.Add(item, info);
            foreach (Type type in TypesFor(item)) info.Attach(type);
            return info;
        }

        internal static string PrefabName(ItemDrop.ItemData item)
        {
            GameObject drop = item?.m_dropPrefab;
            if (drop == null) return null;
            string name = drop.name;
            int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
            return (clone >= 0 ? name.Substring(0, clone) : name).Trim();
        }

        internal static bool IsTemplate(ItemDrop.ItemData item)
        {
            ItemDrop drop = item?.m_dropPrefab != null ? item.m_dropPrefab.GetComponent<ItemDrop>() : null;
            return drop != null && ReferenceEquals(drop.m_itemData, item);
        }

        internal static void RegisterForKind(ItemDrop.ItemData item, Type type)
        {
            knownTypes.Add(type);
            if (!IsTemplate(item) && item.m_dropPrefab != null) return;
            string prefab = PrefabName(item);
            if (prefab != null)
            {
                if (!typesByPrefab.TryGetValue(prefab, out List<Type> list)) typesByPrefab[prefab] = list = new List<Type>();
                if (!list.Contains(type)) list.Add(type);
            }
            if (item.m_shared != null)
            {
                List<Type> shared = typesByShared.GetOrCreateValue(item.m_shared);
                if (!shared.Contains(type)) shared.Add(type);
            }
        }

        // The types an item carries: those added to its prefab's item data, and any known type it holds a saved value for.
        internal static List<Type> TypesFor(ItemDrop.ItemData item)
        {
            var result = new List<Type>();
            string prefab = PrefabName(item);
            if (prefab != null && typesByPrefab.TryGetValue(prefab, out List<Type> byPrefab)) result.AddRange(byPrefab);
            if (item.m_shared != null && typesByShared.TryGetValue(item.m_shared, out List<Type> byShared)) result.AddRange(byShared);
            if (item.m_customData != null)
                result.AddRange(knownTypes.Where(type => item.m_customData.ContainsKey(type.FullName)));
            return result.Distinct().ToList();
        }

        private static void EnsurePatched()
        {
            if (patched) return;
            patched = true;
            var harmony = new Harmony("org.stand-in.itemdatamanager");
            void Postfix(MethodInfo target, string patch)
            {
                if (target != null) harmony.Patch(target, postfix: new HarmonyMethod(typeof(ItemExtensions), patch));
            }
            void Prefix(MethodInfo target, string patch)
            {
                if (target != null) harmony.Patch(target, prefix: new HarmonyMethod(typeof(ItemExtensions), patch));
            }
            // Data objects write their values before the item's custom data is copied or serialized.
            Prefix(AccessTools.DeclaredMethod(typeof(ItemDrop.ItemData), "Clone"), nameof(Patch_SaveItem));
            Prefix(AccessTools.DeclaredMethod(typeof(ItemDrop), "Save"), nameof(Patch_SaveItemDrop));
            Prefix(AccessTools.DeclaredMethod(typeof(Inventory), "Save"), nameof(Patch_SaveInventory));
            Postfix(AccessTools.DeclaredMethod(typeof(ItemDrop.ItemData), "Clone"), nameof(Patch_Clone));
            Postfix(AccessTools.DeclaredMethod(typeof(ItemDrop), "Awake"), nameof(Patch_ItemDropAwake));
            Postfix(AccessTools.DeclaredMethod(typeof(ItemDrop), "Load"), nameof(Patch_ItemDropLoaded));
            // A saved item's data objects load as Inventory.Load puts it back, before the loaded inventory's weight is taken.
            Postfix(AccessTools.DeclaredMethod(typeof(Inventory), "AddItem", new[] { typeof(string), typeof(int), typeof(float), typeof(Vector2i),
                typeof(bool), typeof(int), typeof(int), typeof(long), typeof(string), typeof(Dictionary<string, string>), typeof(int), typeof(bool) }),
                nameof(Patch_LoadedItem));
        }

        // A prefab's template item keeps no values, so items made from it start new.
        private static void Patch_SaveItem(ItemDrop.ItemData __instance)
        {
            if (!IsTemplate(__instance) && infos.TryGetValue(__instance, out ItemInfo info)) info.Save();
        }

        private static void Patch_SaveItemDrop(ItemDrop __instance)
        {
            if (__instance.m_itemData != null) Patch_SaveItem(__instance.m_itemData);
        }

        private static void Patch_SaveInventory(Inventory __instance)
        {
            foreach (ItemDrop.ItemData item in __instance.GetAllItems()) Patch_SaveItem(item);
        }

        // A clone gets its own custom data and its own data objects, loaded from the values it copied.
        private static void Patch_Clone(ItemDrop.ItemData __instance, ItemDrop.ItemData __result)
        {
            if (__result == null || ReferenceEquals(__result, __instance)) return;
            if (__instance.m_customData != null && ReferenceEquals(__result.m_customData, __instance.m_customData))
                __result.m_customData = new Dictionary<string, string>(__instance.m_customData);
            if (infos.TryGetValue(__instance, out ItemInfo source) && !infos.TryGetValue(__result, out _))
            {
                ItemInfo info = Data(__result);
                foreach (ItemData itemData in source)
                    if (!info.Has(itemData.GetType())) info.Attach(itemData.GetType());
            }
            else Data(__result);
        }

        private static void Patch_ItemDropAwake(ItemDrop __instance)
        {
            ItemDrop.ItemData item = __instance.m_itemData;
            if (item != null && !IsTemplate(item) && !__instance.gameObject.IsAsset) Data(item);
        }

        private static void Patch_ItemDropLoaded(ItemDrop __instance)
        {
            ItemDrop.ItemData item = __instance.m_itemData;
            if (item != null && !IsTemplate(item) && !__instance.gameObject.IsAsset) Patch_LoadedItem(item);
        }

        // An item whose saved values were just read: its data objects load again (or are made, loading them).
        private static void Patch_LoadedItem(ItemDrop.ItemData __result)
        {
            if (__result == null) return;
            if (infos.TryGetValue(__result, out ItemInfo info)) info.Reload();
            else Data(__result);
        }
    }
}
