/*
 * Shows a cosmetic copy of each player's equipped quiver on their back, driven by two values
 * replicated in the player's ZDO. A postfix on Player.Update runs a tick every UpdateInterval for
 * each player. On that tick the owning client first writes the equipped quiver's prefab name and
 * an any-arrows flag. Then every client, the owner included, reads both values back to build,
 * re-parent or hide its own local model. A static dictionary holds per-player State caching the
 * ZNetView, attach bone, spawned model and its arrow child, and the OnDestroy prefix destroys the
 * model and drops that entry.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace Vikings_Archer
{
    internal static class QuiverBackVisual
    {
        // Keep this sparse: local inventory state is checked every 0.25s and broadcast only when it changes.
        private const float UpdateInterval = 0.25f;
        /// <summary>
        /// Every client reads both keys from what the owner wrote, so all clients must use the same
        /// strings.
        /// </summary>
        private const string ZdoKeyQuiverPrefab = "varcher_quiver_back_visual_prefab";
        private const string ZdoKeyHasArrows = "varcher_quiver_back_visual_has_arrows";
        /// <summary>
        /// Appended to the synced name to pick the display prefab: a quiver prefab named Q is shown
        /// as QViewOnly.
        /// </summary>
        private const string ViewOnlySuffix = "ViewOnly";
        private const string AttachPoint = "BackShield_attach";
        private const string InventoryVisualName = "item_inventory";
        /// <summary>
        /// Uniform local scale applied on every attach, relative to the attach bone's own scale.
        /// </summary>
        private const float VisualScale = 0.01f;

        // Runtime-only tracking for every loaded player; nothing is saved or networked outside replicated ZDO keys.
        private static readonly Dictionary<Player, State> States = new Dictionary<Player, State>();

        /// <summary>
        /// Runs after vanilla Update for every Player instance, local or remote.
        /// </summary>
        [HarmonyPatch(typeof(Player), "Update")]
        private static class Patch_Player_Update
        {
            [HarmonyPostfix]
            static void Postfix(Player __instance)
            {
                QuiverBackVisual.Update(__instance, Time.deltaTime);
            }
        }

        [HarmonyPatch(typeof(Player), "OnDestroy")]
        private static class Patch_Player_OnDestroy
        {
            /// <summary>
            /// Prefix, so the model and the dictionary entry are removed before the Player object
            /// itself goes away.
            /// </summary>
            [HarmonyPrefix]
            static void Prefix(Player __instance)
            {
                QuiverBackVisual.Release(__instance);
            }
        }

        static void Update(Player player, float dt)
        {
            // Main visual lifecycle coordinator.
            State state;
            // A new State starts with Timer 0, so 0 - dt is not above zero and the first tick runs
            // on the very first frame.
            if (!States.TryGetValue(player, out state))
            {
                state = new State();
                States[player] = state;
            }

            state.Timer -= dt;
            if (state.Timer > 0f) return;
            // Reset rather than accumulated: at 60 fps (dt about 0.0167) a tick runs roughly every
            // 15 frames.
            state.Timer = UpdateInterval;

            if (state.View == null) state.View = player.GetComponent<ZNetView>();
            ZNetView view = state.View;
            // An invalid view yields no ZDO, which is treated like having no player data: the
            // model is removed and the check is retried next tick.
            ZDO zdo = view != null && view.IsValid() ? view.GetZDO() : null;
            if (view == null || zdo == null)
            {
                DestroyVisual(state);
                return;
            }

            // The owner writes before the read below, so its own change shows on the same tick.
            if (view.IsOwner()) SyncOwnerQuiver(player, zdo);

            string prefabName = zdo.GetString(ZdoKeyQuiverPrefab, string.Empty);
            // The local setting is checked as well, so a client with the feature off shows no
            // quivers even when other players publish them.
            if (!Vikings_ArcherPlugin.CE_QuiverBackVisual_Enabled.Value || string.IsNullOrWhiteSpace(prefabName))
            {
                DestroyVisual(state);
                return;
            }

            Transform attach = GetAttach(player, state);
            if (attach == null)
            {
                // No attach point available yet. Retry later instead of parenting to stale transforms.
                DestroyVisual(state);
                return;
            }

            // A new prefab name replaces the old model; if CreateVisual fails, PrefabName stays
            // empty and creation is retried on every tick.
            if (state.Visual == null || state.PrefabName != prefabName)
            {
                DestroyVisual(state);
                if (!CreateVisual(state, attach, prefabName)) return;
            }
            else if (state.Visual.transform.parent != attach)
            {
                ApplyTransform(state.Visual.transform, attach);
            }

            // Toggle only a non-interactive `item_inventory` child from replicated arrow state.
            bool hasArrows = zdo.GetBool(ZdoKeyHasArrows, false);
            // InventoryVisual is null when the prefab has no such child, and then the arrow state
            // has no effect.
            if (state.InventoryVisual != null && state.InventoryVisual.gameObject.activeSelf != hasArrows)
            {
                state.InventoryVisual.gameObject.SetActive(hasArrows);
            }
        }

        static void Release(Player player)
        {
            State state;
            if (!States.TryGetValue(player, out state)) return;

            DestroyVisual(state);
            States.Remove(player);
        }

        /// <summary>
        /// Attach and View survive DestroyVisual; Unity's null check makes a destroyed cached
        /// Transform or view compare null, so they are looked up again.
        /// </summary>
        private sealed class State
        {
            internal float Timer;
            internal ZNetView View;
            internal Transform Attach;
            internal GameObject Visual;
            internal Transform InventoryVisual;
            internal string PrefabName = string.Empty;
        }

        static void DestroyVisual(State state)
        {
            // Full visual cleanup, including state cache, so it can be rebuilt cleanly later.
            if (state.Visual != null) UnityEngine.Object.Destroy(state.Visual);
            state.Visual = null;
            state.InventoryVisual = null;
            state.PrefabName = string.Empty;
        }

        /// <summary>
        /// With the feature off locally, the owner publishes an empty name, which hides its quiver
        /// on every client.
        /// </summary>
        static void SyncOwnerQuiver(Player player, ZDO zdo)
        {
            // Only the owning player checks local inventory; remote players just observe booleans already in ZDO.
            string prefabName = string.Empty;
            bool hasArrows = false;
            ItemDrop.ItemData equipped =
                Vikings_ArcherPlugin.CE_QuiverBackVisual_Enabled.Value
                    ? ArcherCustomSlot.Quiver.GetEquipped(player)
                    : null;

            if (equipped != null)
            {
                prefabName = QuiverItemData.GetPrefabName(equipped);
                QuiverItemData data = ItemDataManager.ItemExtensions.Data(equipped).Get<QuiverItemData>();
                hasArrows = data != null && HasAnyStoredArrow(data);
            }

            // Skip unchanged values so passive checks do not generate network writes.
            if (zdo.GetString(ZdoKeyQuiverPrefab, string.Empty) != prefabName) zdo.Set(ZdoKeyQuiverPrefab, prefabName);
            if (zdo.GetBool(ZdoKeyHasArrows, false) != hasArrows) zdo.Set(ZdoKeyHasArrows, hasArrows);
        }

        /// <summary>
        /// Linear scan that stops at the first match; an empty inventory gives false.
        /// </summary>
        static bool HasAnyStoredArrow(QuiverItemData data)
        {
            // Conservative arrow detection: any non-empty stack classified as an arrow by game item rules.
            List<ItemDrop.ItemData> items = data.Inventory.GetAllItems();
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                if (item != null && item.m_stack > 0 && QuiverItemData.IsArrowByGameRules(item)) return true;
            }

            return false;
        }

        static Transform GetAttach(Player player, State state)
        {
            if (state.Attach == null) state.Attach = Utils.FindChild(player.transform, AttachPoint);
            return state.Attach;
        }

        static bool CreateVisual(State state, Transform attach, string prefabName)
        {
            GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName + ViewOnlySuffix) : null;
            if (prefab == null) return false;

            GameObject visual;

            // The prior value is saved and restored in finally so the global flag is reset even if
            // Instantiate throws; while it is set, the copied ZNetView does not initialize as a
            // networked object.
            bool previousInitMode = ZNetView.m_forceDisableInit;
            try
            {
                ZNetView.m_forceDisableInit = true;
                visual = UnityEngine.Object.Instantiate(prefab, attach.position, attach.rotation, attach);
            }
            finally
            {
                ZNetView.m_forceDisableInit = previousInitMode;
            }

            visual.name = "RDA_QuiverBackVisual_" + prefabName;
            // Removes components from the whole hierarchy, inactive children included;
            // Object.Destroy takes effect at the end of the frame.
            StripComponents<Collider>(visual);
            StripComponents<Rigidbody>(visual);
            StripComponents<ZNetView>(visual);
            StripComponents<ItemDrop>(visual);
            ApplyTransform(visual.transform, attach);
            // Activated explicitly, whatever the prefab's saved active state.
            visual.SetActive(true);

            state.Visual = visual;
            state.PrefabName = prefabName;
            state.InventoryVisual = Utils.FindChild(visual.transform, InventoryVisualName);
            return true;
        }

        static void ApplyTransform(Transform visual, Transform attach)
        {
            // Normalize local placement/scale after reparenting.
            if (visual.parent != attach) visual.SetParent(attach, false);
            visual.localPosition = Vector3.zero;
            visual.localRotation = Quaternion.identity;
            visual.localScale = Vector3.one * VisualScale;
        }

        static void StripComponents<T>(GameObject go) where T : Component
        {
            foreach (T component in go.GetComponentsInChildren<T>(true))
            {
                if (component != null) UnityEngine.Object.Destroy(component);
            }
        }
    }
}
