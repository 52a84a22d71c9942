/*
 * Shows the quiver item's own inventory in the game's container panel and keeps the rest of the
 * inventory screen in step with it. The static _openQuiver is the shared state. The
 * UpdateContainer prefix calls Open when the open key is held over the quiver in the quiver slot,
 * and RefreshOpen redraws the panel from that quiver on each container update. CloseOpenQuiver
 * clears it when the screen hides, the container closes, the close tab is clicked or the item
 * leaves its slot. While a quiver is open, Harmony patches send the panel's selection, weight,
 * stack-all and take-all work to the quiver inventory. Other patches keep non-arrows out of every
 * quiver inventory and make right-click in a quiver grid select ammo.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx.Configuration;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Vikings_Archer;

/// <summary>
/// Adapts the vanilla container UI to the quiver inventory. Only the quiver equipped
/// in the quiver slot can be opened.
/// </summary>
internal static class QuiverContainerGui
{
    /// <summary>
    /// Looked up by name in ZNetScene on first use and cached by ResolveSelectionSfxPrefab.
    /// </summary>
    private const string SelectionSfxPrefabName = "sfx_varcher_quiver_arrow_select_rd_archer";

    /// <summary>
    /// Rewrites the panel's item-selection handler. While a quiver is open, it reads the quiver
    /// inventory instead of the current container's inventory and treats the container as present.
    /// </summary>
    [HarmonyPatch]
    private static class Patch_InventoryGui_OnSelectedItem
    {
        private static IEnumerable<MethodInfo> TargetMethods()
        {
            MethodInfo[] methods =
            {
                AccessTools.DeclaredMethod(typeof(InventoryGui), nameof(InventoryGui.OnSelectedItem)),
            };

            for (int i = 0; i < methods.Length; i++)
            {
                MethodInfo method = methods[i];
                // A missing target is logged with its index and left out, so Harmony receives only
                // resolved methods.
                if (method == null)
                    ArcherLog.Warning($"[Quiver] Quiver container bridge target method not found at index {i}");
                else
                    yield return method;
            }
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructionsList, ILGenerator ilg, MethodBase __originalMethod)
        {
            MethodInfo containerGetInventory = AccessTools.DeclaredMethod(typeof(Container), nameof(Container.GetInventory));
            MethodInfo getOpenInventory = AccessTools.DeclaredMethod(typeof(QuiverContainerGui), nameof(GetOpenInventory));
            MethodInfo popSecondValue = AccessTools.DeclaredMethod(typeof(QuiverContainerGui), nameof(PopSecondValue));
            MethodInfo isOpen = AccessTools.DeclaredMethod(typeof(QuiverContainerGui), nameof(IsOpen));
            FieldInfo containerField = AccessTools.DeclaredField(typeof(InventoryGui), "m_currentContainer");
            MethodInfo objectInequality = AccessTools.DeclaredMethod(typeof(Object), "op_Inequality");
            MethodInfo objectEquality = AccessTools.DeclaredMethod(typeof(Object), "op_Equality");
            MethodInfo objectImplicit = AccessTools.DeclaredMethod(typeof(Object), "op_Implicit");

            // If any member cannot be resolved, the method comes back unchanged and
            // _selectedItemBridgeReady is never set, so CanOpenByKey refuses to open quivers.
            if (containerGetInventory == null || getOpenInventory == null || popSecondValue == null ||
                isOpen == null || containerField == null || objectInequality == null ||
                objectEquality == null || objectImplicit == null)
            {
                ArcherLog.Warning($"[Quiver] Quiver container bridge failed to resolve required IL members for {__originalMethod.Name}");
                foreach (CodeInstruction instruction in instructionsList)
                    yield return instruction;
                yield break;
            }

            int inventoryBridgeCount = 0;
            int containerStateBridgeCount = 0;
            List<CodeInstruction> instructions = instructionsList.ToList();
            for (int i = 0; i < instructions.Count; i++)
            {
                CodeInstruction instruction = instructions[i];
                // Each Container.GetInventory call, whose receiver is already on the stack,
                // becomes a branch. With a quiver open: [container], then GetOpenInventory gives
                // [container, inv], Dup gives [container, inv, inv], and Brtrue jumps to
                // PopSecondValue, which consumes both and leaves [inv]. With none open, Brtrue
                // falls through with [container, null], Pop leaves [container], the original
                // callvirt yields the container's inventory, and Br skips PopSecondValue. Both
                // paths join at the next original instruction.
                if (instruction.opcode == OpCodes.Callvirt && instruction.OperandIs(containerGetInventory))
                {
                    inventoryBridgeCount++;
                    yield return new CodeInstruction(OpCodes.Call, getOpenInventory);
                    yield return new CodeInstruction(OpCodes.Dup);
                    Label onQuiverInventory = ilg.DefineLabel();
                    yield return new CodeInstruction(OpCodes.Brtrue, onQuiverInventory);
                    yield return new CodeInstruction(OpCodes.Pop);
                    yield return instruction;
                    Label onInventoryFetched = ilg.DefineLabel();
                    yield return new CodeInstruction(OpCodes.Br, onInventoryFetched);
                    CodeInstruction pop = new(OpCodes.Call, popSecondValue);
                    pop.labels.Add(onQuiverInventory);
                    yield return pop;
                    // The join label goes on the next original instruction, which has not been
                    // yielded yet; this is why the input was copied into a list before the loop.
                    if (i + 1 < instructions.Count)
                        instructions[i + 1].labels.Add(onInventoryFetched);
                }
                else if ((instruction.opcode == OpCodes.Call && instruction.OperandIs(objectInequality) &&
                          i >= 2 && instructions[i - 2].opcode == OpCodes.Ldfld && instructions[i - 2].OperandIs(containerField)) ||
                         (instruction.opcode == OpCodes.Call && instruction.OperandIs(objectImplicit) && i >= 1 &&
                          instructions[i - 1].opcode == OpCodes.Ldfld && instructions[i - 1].OperandIs(containerField)))
                {
                    // Matches m_currentContainer != null (field load, null load, op_Inequality)
                    // and the implicit bool test of the field. ORing IsOpen() into the result
                    // makes these checks read true while a quiver is open, even with no vanilla
                    // container.
                    containerStateBridgeCount++;
                    yield return instruction;
                    yield return new CodeInstruction(OpCodes.Call, isOpen);
                    yield return new CodeInstruction(OpCodes.Or);
                }
                else if (instruction.opcode == OpCodes.Call && instruction.OperandIs(objectEquality) &&
                         i >= 2 && instructions[i - 2].opcode == OpCodes.Ldfld && instructions[i - 2].OperandIs(containerField))
                {
                    // For m_currentContainer == null, the result is ANDed with the bitwise Not of
                    // IsOpen(). Not of 1 has every bit set except the lowest, so 1 AND it gives 0
                    // and the check reads false while a quiver is open. Not of 0 is all ones,
                    // which leaves the original result unchanged.
                    containerStateBridgeCount++;
                    yield return instruction;
                    yield return new CodeInstruction(OpCodes.Call, isOpen);
                    yield return new CodeInstruction(OpCodes.Not);
                    yield return new CodeInstruction(OpCodes.And);
                }
                else
                {
                    yield return instruction;
                }
            }

            // Opening needs both rewrites. This assignment follows the iterator's loop, so it only
            // runs once Harmony has consumed the whole rewritten sequence.
            _selectedItemBridgeReady = inventoryBridgeCount > 0 && containerStateBridgeCount > 0;
            if (!_selectedItemBridgeReady)
                ArcherLog.Error($"[Quiver] Could not adapt {__originalMethod.Name} to this game version; opening the quiver is disabled.");
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.IsContainerOpen))]
    private static class Patch_InventoryGui_IsContainerOpen
    {
        private static void Postfix(ref bool __result)
        {
            // A true result from the original is left as it is; an open quiver only turns false
            // into true.
            if (!__result && _openQuiver != null)
                __result = true;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateContainerWeight))]
    private static class Patch_InventoryGui_UpdateContainerWeight
    {
        private static bool Prefix(InventoryGui __instance)
        {
            if (_openQuiver == null) return true;
            // Shows the quiver inventory's total weight rounded up, so 12.3 shows as 13, and skips
            // the original.
            __instance.m_containerWeight.text =
                Mathf.CeilToInt(_openQuiver.Inventory.GetTotalWeight()).ToString();
            return false;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnStackAll))]
    private static class Patch_InventoryGui_OnStackAll
    {
        private static bool Prefix(InventoryGui __instance)
        {
            if (_openQuiver == null) return true;
            Player player = Player.m_localPlayer;
            // With a quiver open the original never runs, so a missing or teleporting player makes
            // the button do nothing.
            if (player == null || player.IsTeleporting()) return false;
            __instance.SetupDragItem(null, null, 1);
            // Stacks from the player's inventory into the quiver inventory, after any dragged item
            // has been cleared.
            _openQuiver.Inventory.StackAll(player.GetInventory(), false);
            return false;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTakeAll))]
    private static class Patch_InventoryGui_OnTakeAll
    {
        private static bool Prefix(InventoryGui __instance)
        {
            if (_openQuiver == null) return true;
            Player player = Player.m_localPlayer;
            if (player == null || player.IsTeleporting()) return false;
            __instance.SetupDragItem(null, null, 1);
            // The equipped flag is cleared before moving, and the quiver's change handlers wait
            // until every stack has moved, so arrows arriving in the player inventory are not
            // marked equipped. The quiver's change then re-marks whatever stays in it.
            Inventory quiver = _openQuiver.Inventory;
            foreach (ItemDrop.ItemData item in quiver.GetAllItems())
                item.m_equipped = false;
            System.Action onChanged = quiver.m_onChanged;
            quiver.m_onChanged = null;
            // MoveAll is called on the player inventory with the quiver as its argument, so items
            // flow out of the quiver.
            player.GetInventory().MoveAll(quiver);
            // The saved delegate is put back before Changed(), so the handlers that were held
            // back, SaveOpenQuiver among them, run after the whole move.
            quiver.m_onChanged = onChanged;
            quiver.Changed();
            return false;
        }
    }


    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Awake))]
    private static class Patch_InventoryGui_Awake
    {
        /// <summary>
        /// Runs after higher-priority Awake postfixes. EnsureCloseTab does nothing if the tab
        /// exists or the weight label or upgrade tab is missing, and UpdateContainer calls it again
        /// to cover that last case.
        /// </summary>
        [HarmonyPriority(Priority.VeryLow)]
        private static void Postfix(InventoryGui __instance)
        {
            EnsureCloseTab(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateContainer))]
    private static class Patch_InventoryGui_UpdateContainer
    {
        /// <summary>
        /// Runs ahead of other prefixes. A false return from RefreshOpen skips the vanilla
        /// container update while the quiver is drawn. A true return lets the update run: when no
        /// quiver is open, when opening fails, or when the quiver just closed because its item left
        /// its slot.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static bool Prefix(InventoryGui __instance)
        {
            EnsureCloseTab(__instance);
            if (CanOpenByKey(__instance, out ItemDrop.ItemData requestedQuiver))
                return Open(__instance, requestedQuiver);

            // Open with a null item goes straight to RefreshOpen for the quiver already shown.
            if (_openQuiver != null)
                return Open(__instance, null);

            return true;
        }

        /// <summary>
        /// Harmony runs postfixes even when a prefix skipped the original. With that compatibility
        /// flag set, the quiver view is therefore redrawn last, after everything else that touched
        /// the panel in this update.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static void Postfix(InventoryGui __instance)
        {
            if (_openQuiver != null && EpicLootCompatibility.IsPresent)
                RefreshOpen(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
    private static class Patch_InventoryGui_Hide
    {
        private static void Prefix(InventoryGui __instance)
        {
            // Clears the quiver state without hiding the panel or resetting the first-update flag,
            // leaving both to the original method.
            CloseCurrent(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.CloseContainer))]
    private static class Patch_InventoryGui_CloseContainer
    {
        private static void Prefix(InventoryGui __instance)
        {
            // Same quiver close as before Hide, run ahead of the original method.
            CloseCurrent(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
    private static class Patch_InventoryGui_Update
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructionsList, MethodBase __originalMethod)
        {
            MethodInfo buttonReset = AccessTools.DeclaredMethod(typeof(ZInput), nameof(ZInput.ResetButtonStatus));
            MethodInfo shouldPrevent = AccessTools.DeclaredMethod(typeof(QuiverContainerGui), nameof(ShouldPreventInventoryClose));
            if (buttonReset == null || shouldPrevent == null)
            {
                ArcherLog.Warning($"[Quiver] Quiver inventory close prevention failed to resolve required IL members for {__originalMethod.Name}");
                foreach (CodeInstruction instruction in instructionsList)
                    yield return instruction;
                yield break;
            }

            bool first = true;
            bool patched = false;
            List<CodeInstruction> instructions = instructionsList.ToList();
            for (int i = 0; i < instructions.Count; i++)
            {
                // Only the first instruction followed by a ZInput.ResetButtonStatus call is
                // patched. From that instruction the scan walks back to the nearest branch and
                // reuses its target. Ldarg_0 (the InventoryGui), the check call and Brtrue go in
                // front of the instruction, so a true check jumps where that branch would, without
                // reaching the reset call.
                if (first && i + 1 < instructions.Count &&
                    instructions[i + 1].opcode == OpCodes.Call && instructions[i + 1].OperandIs(buttonReset))
                {
                    first = false;
                    Label target = default;
                    bool foundTarget = false;
                    for (int j = i; j >= 0; j--)
                    {
                        if (instructions[j].Branches(out Label? branchTarget) && branchTarget.HasValue)
                        {
                            target = branchTarget.Value;
                            foundTarget = true;
                            break;
                        }
                    }

                    if (foundTarget)
                    {
                        patched = true;
                        yield return new CodeInstruction(OpCodes.Ldarg_0);
                        yield return new CodeInstruction(OpCodes.Call, shouldPrevent);
                        yield return new CodeInstruction(OpCodes.Brtrue, target);
                    }
                }
                yield return instructions[i];
            }
            // Without a branch to borrow, the method is left as it was and only a warning is
            // logged.
            if (!patched)
                ArcherLog.Warning($"[Quiver] Quiver inventory close prevention made no IL changes in {__originalMethod.Name}");
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem), new[] { typeof(ItemDrop.ItemData) })]
    private static class Patch_Inventory_AddItem
    {
        private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
        {
            // Adding a non-arrow to a quiver inventory fails with the only-arrows message and
            // skips the original. Every other inventory is left to the original.
            if (CanAddToQuiverInventory(__instance, item)) return true;
            Reject();
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.AddItem),
        new[] { typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int), typeof(bool) })]
    private static class Patch_Inventory_AddItemAtPosition
    {
        private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
        {
            // Same rule for the overload that places an item at a grid position.
            if (CanAddToQuiverInventory(__instance, item)) return true;
            Reject();
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.DropItem))]
    private static class Patch_InventoryGrid_DropItem
    {
        private static bool Prefix(InventoryGrid __instance, Inventory fromInventory, ItemDrop.ItemData item,
            ref int amount, Vector2i pos, ref bool __result)
        {
            // Only drops onto a quiver grid are checked, and the item alone decides, whichever
            // inventory it came from.
            if (!QuiverItemData.IsQuiverInventory(__instance.GetInventory())) return true;
            if (QuiverItemData.IsArrowByGameRules(item)) return true;
            Reject();
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(InventoryGrid), nameof(InventoryGrid.UpdateInventory))]
    private static class Patch_InventoryGrid_UpdateInventory
    {
        private static void Postfix(InventoryGrid __instance, Inventory inventory)
        {
            // Binding hints are cleared after each redraw of a quiver grid.
            if (!QuiverItemData.IsQuiverInventory(inventory)) return;
            ClearSlotBindings(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "OnRightClickItem")]
    private static class Patch_InventoryGui_OnRightClickItem
    {
        private static bool Prefix(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
        {
            // Grids of other inventories keep the game's right-click. In a quiver grid the
            // original is skipped whether or not the toggle succeeds.
            if (grid == null || item == null) return true;
            Inventory inventory = grid.GetInventory();
            if (!QuiverItemData.TryGetQuiverInventory(inventory, out QuiverItemData quiver)) return true;
            if (!quiver.TryToggleAmmoSelection(item, out bool selectedNow))
            {
                Reject();
                return false;
            }

            // The sound plays on both select and deselect; the centered message appears only when
            // the arrow became selected.
            PlaySelectionSound(item);
            if (selectedNow)
                ShowArrowSelectedMessage(item);
            return false;
        }
    }

    internal static void NotifyArrowSelected(ItemDrop.ItemData item)
    {
        // Entry for selections made outside the right-click path; a null item gives neither sound
        // nor message.
        if (item == null) return;

        PlaySelectionSound(item);
        ShowArrowSelectedMessage(item);
    }

    internal static void OnAmmoAutoSelected(QuiverItemData quiver, ItemDrop.ItemData ammo)
    {
        if (Player.m_localPlayer == null) return;

        ItemDrop.ItemData equippedQuiverItem = ArcherCustomSlot.Quiver.GetEquipped(Player.m_localPlayer);
        // Notifies only when the given quiver is the data attached to the item in the local
        // player's quiver slot, compared by reference, so automatic picks in other quivers stay
        // silent.
        if (quiver != equippedQuiverItem?.Data().Get<QuiverItemData>()) return;

        NotifyArrowSelected(ammo);
    }

    private static void ShowArrowSelectedMessage(ItemDrop.ItemData item)
    {
        // The localized template is used as a string.Format pattern whose first argument is the
        // localized item name.
        string itemName = Localization.instance.Localize(item.m_shared.m_name);
        string message = string.Format(Localization.instance.Localize("$varcher_quiver_arrow_selected"), itemName);
        Player.m_localPlayer?.Message(MessageHud.MessageType.Center, message, icon: item.GetIcon());
    }

    private static void PlaySelectionSound(ItemDrop.ItemData item)
    {
        if (item == null) return;
        Player player = Player.m_localPlayer;
        if (player == null) return;
        GameObject sfxPrefab = ResolveSelectionSfxPrefab();
        if (sfxPrefab == null) return;

        // This instantiate is a local UI sound only; it must not allocate a network
        // ZDO or become part of the registered prefab state.
        bool previousForceDisableInit = ZNetView.m_forceDisableInit;
        // The finally block restores the flag even if Instantiate throws, so later instantiations
        // are not affected.
        try
        {
            ZNetView.m_forceDisableInit = true;
            Object.Instantiate(sfxPrefab, player.transform.position, Quaternion.identity);
        }
        finally
        {
            ZNetView.m_forceDisableInit = previousForceDisableInit;
        }
    }

    /// <summary>
    /// Lookup cache. _selectionSfxResolved marks a finished lookup whose result, found or null, is
    /// kept in _selectionSfxPrefab. The missing-prefab warning is logged at most once.
    /// </summary>
    private static GameObject? _selectionSfxPrefab;
    private static bool _selectionSfxResolved;
    private static bool _selectionSfxMissingLogged;

    private static GameObject? ResolveSelectionSfxPrefab()
    {
        if (_selectionSfxResolved) return _selectionSfxPrefab;

        _selectionSfxResolved = true;
        if (ZNetScene.instance == null)
        {
            // The scene may be created before the first bow selection. Never cache
            // a transient null as an authoritative lookup miss.
            _selectionSfxResolved = false;
            return null;
        }

        // A null result here is cached as final, so a missing prefab is looked up and reported
        // once rather than on every selection.
        _selectionSfxPrefab = ZNetScene.instance.GetPrefab(SelectionSfxPrefabName);
        if (_selectionSfxPrefab == null && !_selectionSfxMissingLogged)
        {
            _selectionSfxMissingLogged = true;
            ArcherLog.Warning("[Quiver] Quiver selection SFX prefab not found in ZNetScene: " +
                              SelectionSfxPrefabName);
        }

        return _selectionSfxPrefab;
    }

    private static bool CanAddToQuiverInventory(Inventory inventory, ItemDrop.ItemData item)
    {
        if (!QuiverItemData.IsQuiverInventory(inventory)) return true;
        return QuiverItemData.IsArrowByGameRules(item);
    }

    /// <summary>
    /// Binding-hint texts per grid, so the child search runs once per grid until one of its cached
    /// texts is destroyed.
    /// </summary>
    private static readonly Dictionary<InventoryGrid, TMP_Text[]> BindingTextCache = new();

    private static void ClearSlotBindings(InventoryGrid grid)
    {
        if (grid == null) return;

        TMP_Text[] texts = GetBindingTexts(grid);
        foreach (TMP_Text text in texts)
        {
            if (text == null) continue;
            // The quiver grid has no slot binding map, so clear any binding hint.
            text.text = string.Empty;
            text.enabled = false;
            text.gameObject.SetActive(false);
        }
    }

    private static TMP_Text[] GetBindingTexts(InventoryGrid grid)
    {
        // Unity reports a destroyed text as null. An entry holding one is rebuilt from the grid's
        // current children.
        if (BindingTextCache.TryGetValue(grid, out TMP_Text[] cached) && IsBindingCacheValid(cached))
            return cached;

        // Inactive children are searched too. A text is kept when its object name contains
        // "binding" in any letter case.
        TMP_Text[] all = grid.GetComponentsInChildren<TMP_Text>(true);
        List<TMP_Text> matches = new();
        foreach (TMP_Text text in all)
        {
            if (text == null) continue;
            if (text.name.IndexOf("binding", System.StringComparison.OrdinalIgnoreCase) < 0)
                continue;
            matches.Add(text);
        }

        TMP_Text[] result = matches.ToArray();
        BindingTextCache[grid] = result;
        return result;
    }

    private static bool IsBindingCacheValid(TMP_Text[] texts)
    {
        // A null array or any destroyed element invalidates the entry; an empty array counts as
        // valid and stays cached.
        if (texts == null) return false;
        for (int i = 0; i < texts.Length; i++)
            if (texts[i] == null) return false;
        return true;
    }

    internal static void CloseIfOpen(ItemDrop.ItemData item)
    {
        if (item == null) return;
        if (_openQuiver == null) return;
        // Items other than the open quiver's are ignored. With no InventoryGui only the quiver
        // state is cleared; otherwise the panel is also hidden and the next refresh resets the
        // grid view.
        if (_openQuiver.Item != item) return;

        InventoryGui gui = InventoryGui.instance;
        if (gui == null)
            CloseOpenQuiver(null, false, false);
        else
            CloseOpenQuiver(gui, hideContainer: true, resetFirstContainerUpdate: true);
    }

    /// <summary>
    /// Called by the IL inserted into OnSelectedItem to adjust its container-state checks.
    /// </summary>
    internal static bool IsOpen() => _openQuiver != null;

    /// <summary>
    /// Null when no quiver is open, which makes the rewritten IL fall back to the container's own
    /// GetInventory.
    /// </summary>
    internal static Inventory? GetOpenInventory() => _openQuiver?.Inventory;

    /// <summary>
    /// Added to the open quiver inventory's m_onChanged in Open and removed in CloseOpenQuiver, so
    /// each change calls Save on the quiver while it is shown.
    /// </summary>
    private static void SaveOpenQuiver() => _openQuiver?.Save();

    /// <summary>
    /// Discards the container value left beneath the quiver inventory on the stack
    /// and returns the quiver inventory.
    /// </summary>
    private static Inventory PopSecondValue(object _, Inventory inventory) => inventory;

    /// <summary>
    /// Shows the only-arrows message for every rejected add, drop and failed selection toggle.
    /// </summary>
    private static void Reject() => Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "$varcher_quiver_only_arrows");

    /// <summary>
    /// The quiver currently shown in the container panel, or null; every patch here treats non-null
    /// as a quiver being open.
    /// </summary>
    private static QuiverItemData? _openQuiver;
    /// <summary>
    /// Close-button panel built by EnsureCloseTab; shown only by RefreshOpen and hidden on every
    /// close.
    /// </summary>
    private static GameObject? _containerCloseTab;
    /// <summary>
    /// Set by the OnSelectedItem transpiler when both rewrites were applied; CanOpenByKey refuses
    /// to open while it is false.
    /// </summary>
    private static bool _selectedItemBridgeReady;

    private static void SetCloseTabVisible(bool visible)
    {
        if (_containerCloseTab == null) return;
        _containerCloseTab.SetActive(visible);
    }

    private static void CloseOpenQuiver(InventoryGui? gui, bool hideContainer, bool resetFirstContainerUpdate)
    {
        // With nothing open, the call still restores both buttons and hides the tab. Only an open
        // quiver is closed, unsubscribed from saving and cleared.
        QuiverItemData? quiver = _openQuiver;
        if (gui != null)
        {
            gui.m_takeAllButton.gameObject.SetActive(true);
            gui.m_stackAllButton.gameObject.SetActive(true);
        }
        SetCloseTabVisible(false);
        if (quiver != null)
        {
            quiver.Close();
            quiver.Inventory.m_onChanged -= SaveOpenQuiver;
            _openQuiver = null;
        }

        if (gui == null) return;
        // Closes started here (close tab, moved item, CloseIfOpen) pass true for both flags. Hide,
        // CloseContainer and Open pass false and leave the panel as it is. A set
        // m_firstContainerUpdate makes the next RefreshOpen call ResetView.
        if (hideContainer) gui.m_container.gameObject.SetActive(false);
        if (resetFirstContainerUpdate) gui.m_firstContainerUpdate = true;
    }

    private static void CloseByButton(InventoryGui gui)
    {
        if (gui == null) return;
        // Clears any dragged item before the quiver closes.
        gui.SetupDragItem(null, null, 1);
        CloseOpenQuiver(gui, hideContainer: true, resetFirstContainerUpdate: true);
    }

    private static void EnsureCloseTab(InventoryGui gui)
    {
        if (gui == null) return;
        if (_containerCloseTab != null) return;
        // Unity compares a destroyed object equal to null, so the tab is built again if it was
        // destroyed. Otherwise it is built once.
        if (gui.m_containerWeight == null || gui.m_tabUpgrade == null) return;

        Transform weightParent = gui.m_containerWeight.transform.parent;
        if (weightParent == null || weightParent.parent == null) return;

        // Copies the panel that holds the weight label, makes it the next sibling, and lifts it
        // 140 units in local space.
        _containerCloseTab = Object.Instantiate(weightParent.gameObject, weightParent.parent);
        _containerCloseTab.name = "VikingsArcherQuiverCloseTab";
        _containerCloseTab.transform.localPosition = new Vector3(
            _containerCloseTab.transform.localPosition.x,
            _containerCloseTab.transform.localPosition.y + 140f,
            _containerCloseTab.transform.localPosition.z);
        _containerCloseTab.transform.SetSiblingIndex(weightParent.GetSiblingIndex() + 1);

        // Strips the copy down to its child named bkg.
        for (int i = _containerCloseTab.transform.childCount - 1; i >= 0; i--)
        {
            Transform child = _containerCloseTab.transform.GetChild(i);
            if (child == null) continue;
            if (child.name == "bkg") continue;
            Object.Destroy(child.gameObject);
        }

        GameObject button = Object.Instantiate(gui.m_tabUpgrade.gameObject, _containerCloseTab.transform);
        button.name = "VikingsArcherQuiverCloseButton";
        RectTransform? buttonRect = button.GetComponent<RectTransform>();
        if (buttonRect != null)
        {
            // Makes the button square from its height; a 120 by 40 size becomes 40 by 40.
            buttonRect.sizeDelta = new Vector2(buttonRect.sizeDelta.y, buttonRect.sizeDelta.y);
            buttonRect.localPosition = new Vector3(2f, 0f, 0f);
        }

        TMP_Text[] labels = button.GetComponentsInChildren<TMP_Text>(true);
        for (int i = 0; i < labels.Length; i++)
        {
            TMP_Text? label = labels[i];
            if (label == null) continue;
            label.text = "X";
        }

        Button? closeButton = button.GetComponent<Button>();
        if (closeButton != null)
        {
            // A new click event discards the listeners copied from the upgrade tab, so only
            // CloseByButton runs. The lambda keeps the gui passed when the tab was built.
            closeButton.onClick = new Button.ButtonClickedEvent();
            closeButton.onClick.AddListener(() => CloseByButton(gui));
        }

        // Stays hidden until RefreshOpen shows it.
        _containerCloseTab.SetActive(false);
    }

    internal static bool RefreshOpen(InventoryGui gui)
    {
        // The return value feeds the UpdateContainer prefix: false after the quiver is drawn, so
        // the original is skipped, and true when nothing was drawn.
        if (_openQuiver == null) return true;
        ItemDrop.ItemData item = _openQuiver.Item;
        // The quiver closes when the player-grid cell at the item's stored position no longer
        // holds this exact item, as after it was moved or removed.
        if (gui.m_playerGrid.GetInventory().GetItemAt(item.m_gridPos.x, item.m_gridPos.y) != item)
        {
            CloseOpenQuiver(gui, hideContainer: true, resetFirstContainerUpdate: true);
            return true;
        }

        InventoryGrid? grid = gui.m_containerGrid;
        if (grid == null) return true;

        _openQuiver.ApplySelectionFlags();

        gui.m_stackAllButton.gameObject.SetActive(true);
        gui.m_container.gameObject.SetActive(true);
        SetCloseTabVisible(true);
        grid.UpdateInventory(_openQuiver.Inventory, Player.m_localPlayer, gui.m_dragItem);
        ClearSlotBindings(grid);
        gui.m_containerName.text = _openQuiver.GetContainerTitle();
        // The view is reset only on the first draw after the flag was set, then the flag is
        // cleared.
        if (gui.m_firstContainerUpdate)
        {
            grid.ResetView();
            gui.m_firstContainerUpdate = false;
        }

        return false;
    }

    internal static bool Open(InventoryGui gui, ItemDrop.ItemData? item)
    {
        EnsureCloseTab(gui);

        // A null item, or one without quiver data, just refreshes whatever quiver is open.
        QuiverItemData? quiver = item?.Data().Get<QuiverItemData>();
        if (quiver != null)
        {
            // Asking for the quiver already shown only redraws it.
            if (_openQuiver != null && _openQuiver.Item == item)
                return RefreshOpen(gui);

            // A vanilla container is closed first. That also runs the CloseContainer prefix, which
            // closes any quiver already open.
            if (gui.IsContainerOpen()) gui.CloseContainer();
            // If quiver.Open() fails, returning true lets the vanilla update run.
            if (!quiver.Open()) return true;

            // Clears anything left of a previous quiver before the new one is stored and
            // subscribed for saving.
            CloseOpenQuiver(gui, hideContainer: false, resetFirstContainerUpdate: false);
            _openQuiver = quiver;
            _openQuiver.Inventory.m_onChanged += SaveOpenQuiver;
        }

        return RefreshOpen(gui);
    }

    internal static void CloseCurrent(InventoryGui gui)
    {
        CloseOpenQuiver(gui, hideContainer: false, resetFirstContainerUpdate: false);
    }

    private static bool IsOpenKeyHeld()
    {
        // The main key and every listed modifier must be held; a main key of None never counts as
        // held.
        KeyboardShortcut key = Vikings_ArcherPlugin.CE_QuiverOpen_Key.Value;
        if (key.MainKey == KeyCode.None || !ZInput.GetKey(key.MainKey)) return false;
        foreach (KeyCode modifier in key.Modifiers)
            if (!ZInput.GetKey(modifier)) return false;
        return true;
    }

    private static bool IsOpenKeyDown()
    {
        // Checks only the main key's press frame, so the messages in CanOpenByKey appear once per
        // press rather than on every check while the key is held.
        KeyCode key = Vikings_ArcherPlugin.CE_QuiverOpen_Key.Value.MainKey;
        return key != KeyCode.None && ZInput.GetKeyDown(key);
    }

    internal static string GetOpenKeyText()
    {
        // Modifiers come first and the main key last, joined with " + "; a LeftShift modifier with
        // main key Q gives "LeftShift + Q".
        KeyboardShortcut key = Vikings_ArcherPlugin.CE_QuiverOpen_Key.Value;
        List<string> parts = new();
        foreach (KeyCode modifier in key.Modifiers)
            parts.Add(modifier.ToString());
        parts.Add(key.MainKey.ToString());
        return string.Join(" + ", parts);
    }

    private static ItemDrop.ItemData? GetPointedPlayerItem(InventoryGui gui)
    {
        // A gamepad uses the grid's selected slot. Otherwise the pointer position is rounded to
        // whole coordinates and passed to the grid's item lookup.
        if (ZInput.IsGamepadActive())
            return gui.m_playerGrid.GetGamepadSelectedItem();

        Vector3 pointer = ZInput.pointerPosition;
        return gui.m_playerGrid.GetItem(new Vector2i(Mathf.RoundToInt(pointer.x), Mathf.RoundToInt(pointer.y)));
    }

    internal static bool ShouldPreventInventoryClose(InventoryGui gui)
    {
        // With a mouse, holding the open key anywhere over the player grid is enough, even over an
        // empty slot. Otherwise the pointed item must carry quiver data.
        if (!IsOpenKeyHeld()) return false;
        if (!ZInput.IsGamepadActive() &&
            RectTransformUtility.RectangleContainsScreenPoint(gui.m_playerGrid.m_gridRoot, ZInput.pointerPosition))
            return true;

        ItemDrop.ItemData? pointed = GetPointedPlayerItem(gui);
        return pointed?.Data().Get<QuiverItemData>() != null;
    }

    internal static bool CanOpenByKey(InventoryGui gui, out ItemDrop.ItemData? item)
    {
        item = null;
        // The checks run in order: key held, pointed item is a quiver, IL bridge ready, pointed
        // item is the one in the quiver slot. Only the last two show a message, and only on the
        // press frame. Any failure leaves item null.
        if (!IsOpenKeyHeld()) return false;

        ItemDrop.ItemData? pointed = GetPointedPlayerItem(gui);
        if (pointed?.Data().Get<QuiverItemData>() == null) return false;
        if (!_selectedItemBridgeReady)
        {
            if (IsOpenKeyDown())
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "$varcher_quiver_unavailable");
            return false;
        }
        if (ArcherCustomSlot.Quiver.GetEquipped(Player.m_localPlayer) != pointed)
        {
            if (IsOpenKeyDown())
                Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "$varcher_quiver_equip_to_open");
            return false;
        }

        item = pointed;
        return true;
    }
}
