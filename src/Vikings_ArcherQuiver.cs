/*
 * Adds a quiver item that stores bow ammunition in its own grid inventory, remembers one selected
 * ammo stack, and lets the local player's weapon draw and consume that ammo as if it sat in the
 * main inventory. QuiverItemData owns the quiver's Inventory and the selection (prefab name, grid
 * cell and cached item reference), serialises both into its Value string, and repairs the
 * selection whenever contents change. Harmony patches on Humanoid and Inventory send ammo lookup,
 * ContainsItem and RemoveItem to the equipped quiver, while QuiverData supplies grid sizes and
 * adds content weight and an open hint to the quiver item. A hotkey patch on Player.Update cycles
 * the selection, and static weak registries map inventories and stored items back to live quivers
 * without keeping them alive.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using ItemDataManager;
using UnityEngine;

namespace Vikings_Archer
{
    /// <summary>
    /// Reads the configured cycle shortcut each frame for the local player and steps the equipped
    /// quiver's selection forward, or backward while Shift is held.
    /// </summary>
    internal static class QuiverCycleHotkey
    {
        private const string NoOtherArrowToken = "$varcher_quiver_no_other_arrow";

        /// <summary>
        /// The main key must go down on this frame, so holding it does not repeat. Every modifier
        /// only has to be held. A shortcut with no main key never fires.
        /// </summary>
        private static bool IsPressed(KeyboardShortcut shortcut)
        {
            if (shortcut.MainKey == KeyCode.None || !ZInput.GetKeyDown(shortcut.MainKey)) return false;

            foreach (KeyCode modifier in shortcut.Modifiers)
                if (!ZInput.GetKey(modifier))
                    return false;

            return true;
        }

        /// <summary>
        /// Shift reverses the cycle direction only when Shift is not already one of the shortcut's
        /// own modifiers. Otherwise every press of a Shift-based shortcut would count as reversed.
        /// </summary>
        private static bool IsShiftHeld(KeyboardShortcut shortcut)
        {
            foreach (KeyCode modifier in shortcut.Modifiers)
                if (modifier == KeyCode.LeftShift || modifier == KeyCode.RightShift)
                    return false;

            return ZInput.GetKey(KeyCode.LeftShift) || ZInput.GetKey(KeyCode.RightShift);
        }

        private static void TryCycle(Player player, int direction)
        {
            // Cycling is skipped while the player cannot take input or is drawing or attacking, so
            // the ammo cannot change in the middle of a shot.
            if (!player.TakeInput()) return;
            if (player.IsDrawingBow() || player.InAttack()) return;

            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            // The ammo type comes from the weapon in hand. With no weapon, or a weapon that uses
            // no ammo, there is nothing to cycle.
            string ammoType = weapon?.m_shared?.m_ammoType;
            if (string.IsNullOrWhiteSpace(ammoType)) return;

            QuiverItemData quiver = ArcherCustomSlot.Quiver.GetEquipped(player)?.Data().Get<QuiverItemData>();
            if (quiver == null) return;

            // On success the GUI is told which stack is now selected. A false result, for example
            // one matching prefab that is already selected, shows the localisation token as a
            // centre message.
            if (quiver.TryCycleSelection(ammoType, direction, out ItemDrop.ItemData selected))
                QuiverContainerGui.NotifyArrowSelected(selected);
            else
                player.Message(MessageHud.MessageType.Center, NoOtherArrowToken);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Update))]
        private static class Patch_Player_Update
        {
            private static void Postfix(Player __instance)
            {
                // The patch runs for every Player, so remote players are filtered out and only the
                // local player's keyboard drives the cycle.
                if (__instance != Player.m_localPlayer) return;
                if (!Vikings_ArcherPlugin.CE_QuiverCycle_Enabled.Value) return;

                KeyboardShortcut key = Vikings_ArcherPlugin.CE_QuiverCycle_Key.Value;
                if (!IsPressed(key)) return;

                TryCycle(__instance, IsShiftHeld(key) ? -1 : 1);
            }
        }
    }

    /// <summary>
    /// Per-item data for a quiver. It holds a private grid Inventory and one selected ammo stack,
    /// identified by prefab name, grid cell and a cached item reference. Both are persisted in the
    /// string Value. After a failed load the object refuses to open, search or save, so the stored
    /// Value is left untouched.
    /// </summary>
    public sealed class QuiverItemData : ItemData
    {
        private const string InventoryName = "Quiver";
        /// <summary>
        /// Written in place of an empty prefab name so the six-field Value never has an empty
        /// field. Load maps it back to string.Empty.
        /// </summary>
        private const string EmptySelectedPrefab = "-";

        /// <summary>
        /// _ammoDatabase and _ammoDatabaseItemCount record which ObjectDB instance, and how many
        /// items it had, the BowAmmoTypes cache was built from. A change in either forces a
        /// rebuild.
        /// </summary>
        private static ObjectDB _ammoDatabase;
        private static int _ammoDatabaseItemCount;
        private static bool _bowAmmoTypesBuilt;

        public readonly Inventory Inventory;

        /// <summary>
        /// The three selection fields together name the selected stack. The prefab is empty and
        /// both coordinates are -1 when nothing is selected.
        /// </summary>
        private string _selectedAmmoPrefab = string.Empty;
        private int _selectedAmmoX = -1;
        private int _selectedAmmoY = -1;
        /// <summary>
        /// Set when Load throws. While true, Save returns early and the saved Value is kept instead
        /// of being overwritten by an empty inventory.
        /// </summary>
        private bool _loadFailed;
        /// <summary>
        /// A cached reference to the selected stack. It may go stale after loads or moves;
        /// RepairSelection finds it again by prefab and position.
        /// </summary>
        private ItemDrop.ItemData _selectedAmmoItem;

        /// <summary>
        /// Ammo type strings used by at least one Bow-type item in ObjectDB, built lazily by
        /// EnsureBowAmmoTypes.
        /// </summary>
        private static readonly HashSet<string> BowAmmoTypes =
            new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Maps each quiver Inventory to its owner so IsQuiverInventory can recognise it. The weak
        /// table does not keep inventories or quivers alive.
        /// </summary>
        private static readonly ConditionalWeakTable<Inventory, QuiverItemData> QuiverInventoryOwners =
            new ConditionalWeakTable<Inventory, QuiverItemData>();

        /// <summary>
        /// Weak references to every constructed quiver, scanned by TryGetOwnerOfStoredItem. Dead
        /// entries are pruned on construction and during scans.
        /// </summary>
        private static readonly List<WeakReference<QuiverItemData>> LiveQuivers = new List<WeakReference<QuiverItemData>>();

        /// <summary>
        /// Raised by TryFindAmmo when it falls back to the first valid stack and that stack's
        /// prefab differs from the previous selection.
        /// </summary>
        internal static event Action<QuiverItemData, ItemDrop.ItemData> AmmoAutoSelected;

        public QuiverItemData()
        {
            // The grid size comes from the quiver prefab through QuiverData. Unknown prefabs get a
            // 1x1 grid.
            Vector2i size = QuiverData.GetSize(Item);
            Sprite background = Player.m_localPlayer != null ? Player.m_localPlayer.GetInventory().m_bkg : null;
            Inventory = new Inventory(InventoryName, background, size.x, size.y);
            // Every content change repairs the selection, refreshes equipped flags and
            // recalculates the player's weight.
            Inventory.m_onChanged += OnInventoryChanged;
            // Registration comes before the pruning and list add so that lookups by inventory and
            // by stored item both see this quiver at once.
            QuiverInventoryOwners.Add(Inventory, this);
            LiveQuivers.RemoveAll(reference => !reference.TryGetTarget(out _));
            LiveQuivers.Add(new WeakReference<QuiverItemData>(this));
        }

        public string GetContainerTitle()
        {
            return Localization.instance.Localize(Item.m_shared.m_name);
        }

        public string GetPressOpenText()
        {
            // The open key, and the cycle key when cycling is enabled, are wrapped in colour and
            // bold tags and placed into localised hint strings. The two hints are joined by a
            // newline.
            string key = "<color=yellow><b>" + QuiverContainerGui.GetOpenKeyText() + "</b></color>";
            string hint = string.Format(Localization.instance.Localize("$varcher_quiver_open_hint"), key);
            if (!Vikings_ArcherPlugin.CE_QuiverCycle_Enabled.Value) return hint;

            string cycleKey = "<color=yellow><b>" +
                              Vikings_ArcherPlugin.CE_QuiverCycle_Key.Value + "</b></color>";
            string cycleHint = string.Format(Localization.instance.Localize("$varcher_quiver_cycle_hint"), cycleKey);
            return hint + "\n" + cycleHint;
        }

        public bool Open()
        {
            // A quiver whose data failed to load cannot be opened. On success the equipped flags
            // are refreshed so the grid shows which stack is selected.
            if (_loadFailed) return false;
            ApplySelectionFlags();
            return true;
        }

        public void Close()
        {
            Save();
        }

        /// <summary>
        /// Clicking the selected stack again clears the selection. Clicking another stack selects
        /// it, but only if the API allows that arrow. The return value tells whether anything
        /// changed, and selected tells whether a stack is now chosen. Items outside this quiver,
        /// and items that are not bow ammo, are refused.
        /// </summary>
        public bool TryToggleAmmoSelection(ItemDrop.ItemData item, out bool selected)
        {
            selected = false;
            if (item == null || !HoldsItem(item) || !IsArrowByGameRules(item)) return false;

            // A stack counts as the same selection if it is the cached reference, or if it sits in
            // the saved cell with the saved prefab, which covers a cache that went stale after a
            // reload.
            bool sameSelection = ReferenceEquals(_selectedAmmoItem, item) ||
                                 (!string.IsNullOrWhiteSpace(_selectedAmmoPrefab) &&
                                  _selectedAmmoX == item.m_gridPos.x &&
                                  _selectedAmmoY == item.m_gridPos.y &&
                                  GetPrefabName(item) == _selectedAmmoPrefab);
            if (sameSelection)
            {
                ClearSelection();
                ApplySelectionFlags();
                Save();
                return true;
            }

            // The usability check only gates new selections; clearing is always allowed.
            if (!VikingsArcherQuiverAPI.CanUseArrow(item)) return false;

            SetSelection(item);
            selected = true;
            ApplySelectionFlags();
            Save();
            return true;
        }

        public bool TryGetSelectedAmmo(out ItemDrop.ItemData ammo)
        {
            ammo = null;
            if (_loadFailed) return false;

            // The selection is repaired first, so a stack that moved or was reloaded is still
            // returned. A selection whose prefab is no longer present yields false.
            RepairSelection();
            if (_selectedAmmoItem == null) return false;

            ammo = _selectedAmmoItem;
            return true;
        }

        /// <summary>
        /// Prefers the selected stack if it matches the ammo type (and is usable when requireUsable
        /// is set). Otherwise it takes the matching stack nearest the top-left in grid order and
        /// makes it the new selection.
        /// </summary>
        public bool TryFindAmmo(string ammoType, bool requireUsable, out ItemDrop.ItemData ammo)
        {
            ammo = null;
            if (_loadFailed || string.IsNullOrWhiteSpace(ammoType)) return false;

            // The prefab is captured before the search so the event fires only when the fallback
            // really switches to a different prefab.
            string previousSelection = _selectedAmmoPrefab;
            if (TryFindSelectedAmmo(ammoType, requireUsable, out ammo)) return true;
            if (!TryFindFirstAmmo(ammoType, requireUsable, out ammo)) return false;

            if (GetPrefabName(ammo) != previousSelection) AmmoAutoSelected?.Invoke(this, ammo);
            return true;
        }

        /// <summary>
        /// Cycles through distinct ammo prefabs of the given type in grid order, skipping extra
        /// stacks of a prefab already listed.
        /// </summary>
        internal bool TryCycleSelection(string ammoType, int direction, out ItemDrop.ItemData selected)
        {
            selected = null;
            if (_loadFailed || string.IsNullOrWhiteSpace(ammoType)) return false;

            RepairSelection();
            List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>(Inventory.GetAllItems());
            // Items are sorted by row-major grid index, so the order of candidates matches the
            // on-screen order. In a 3-wide grid, the cell (2,0) has index 2 and comes before (1,1)
            // with index 4.
            items.Sort((a, b) => GridIndex(a).CompareTo(GridIndex(b)));

            List<ItemDrop.ItemData> candidates = new List<ItemDrop.ItemData>();
            HashSet<string> prefabs = new HashSet<string>(StringComparer.Ordinal);
            foreach (ItemDrop.ItemData item in items)
            {
                if (!IsValidAmmo(item, ammoType, true)) continue;
                // Only the first stack of each prefab in grid order becomes a candidate, so two
                // stacks of the same arrow count as one step.
                if (!prefabs.Add(GetPrefabName(item))) continue;
                candidates.Add(item);
            }

            if (candidates.Count == 0) return false;

            int currentIndex =
                candidates.FindIndex(item => GetPrefabName(item) == _selectedAmmoPrefab);
            // When the only candidate is already selected there is nothing to switch to. A single
            // candidate with no current selection still gets selected below.
            if (currentIndex >= 0 && candidates.Count == 1) return false;

            int nextIndex;
            if (currentIndex < 0)
            {
                // With no current match, forward starts at the first candidate and backward at the
                // last.
                nextIndex = direction >= 0 ? 0 : candidates.Count - 1;
            }
            else
            {
                // Adding Count keeps the value non-negative before the modulo. With 3 candidates,
                // index 0 going backward gives (0 - 1 + 3) % 3 = 2.
                nextIndex = (currentIndex + (direction >= 0 ? 1 : -1) + candidates.Count) % candidates.Count;
            }

            selected = candidates[nextIndex];
            SetSelection(selected);
            ApplySelectionFlags();
            Save();
            return true;
        }

        /// <summary>
        /// Removes part or all of a stored stack on behalf of the patched player-inventory
        /// RemoveItem. Requests larger than the stack are refused rather than clamped.
        /// </summary>
        internal bool TryRemoveStoredItem(ItemDrop.ItemData item, int amount)
        {
            if (_loadFailed || item == null || amount <= 0) return false;
            if (!HoldsItem(item) || amount > item.m_stack) return false;
            // This call reaches the patched RemoveItem as well. The prefix lets it through,
            // because the quiver's inventory is not the local player's inventory.
            if (!Inventory.RemoveItem(item, amount)) return false;

            Save();
            // The quiver's weight includes its contents through the GetWeight patch, so the
            // player's total must be recalculated after ammo leaves.
            Player.m_localPlayer?.GetInventory().UpdateTotalWeight();
            return true;
        }

        public override void FirstLoad()
        {
            // A new quiver writes its empty inventory at once, so Value is never blank after first
            // creation.
            Save();
        }

        public override void Load()
        {
            // A blank Value leaves the inventory as it was built in the constructor.
            if (string.IsNullOrWhiteSpace(Value)) return;

            try
            {
                // Splitting on ';' is safe because the base64 blob contains no semicolons. Three
                // layouts are accepted: width;height;blob, width;height;prefab;blob, and
                // width;height;prefab;x;y;blob. Save always writes the six-field form.
                string[] parts = Value.Split(';');
                if (parts.Length != 3 && parts.Length != 4 && parts.Length != 6)
                    throw new FormatException("Unsupported quiver data format.");

                // Saved dimensions must be between 1 and 64 on each axis. They only bound the
                // positions checked below; the final grid size comes from the quiver prefab.
                if (!int.TryParse(parts[0], out int width) ||
                    !int.TryParse(parts[1], out int height) ||
                    width <= 0 || height <= 0 || width > 64 || height > 64)
                    throw new FormatException("Invalid quiver dimensions.");

                string selectedPrefab = EmptySelectedPrefab;
                string inventoryBlob;
                // The four-field form carries a prefab but no cell, so the coordinates stay -1 and
                // RepairSelection finds the first stack of that prefab.
                int selectedX = -1;
                int selectedY = -1;
                if (parts.Length == 6)
                {
                    selectedPrefab = parts[2];
                    if (!int.TryParse(parts[3], out selectedX)) selectedX = -1;
                    if (!int.TryParse(parts[4], out selectedY)) selectedY = -1;
                    inventoryBlob = parts[5];
                }
                else if (parts.Length == 4)
                {
                    selectedPrefab = parts[2];
                    inventoryBlob = parts[3];
                }
                else
                {
                    inventoryBlob = parts[2];
                }

                // Contents are loaded into a scratch inventory first, so a failure partway through
                // leaves the live inventory unchanged.
                Inventory loadedInventory = new Inventory(InventoryName, Inventory.m_bkg, width, height);
                byte[] bytes = Convert.FromBase64String(inventoryBlob);
                ZPackage package = new ZPackage(bytes);
                int version = package.ReadInt();
                // The header is read from a separate package only to get the stored item count.
                // The package's version value decides whether that count is a ushort or an int.
                // The full blob is then parsed again from the start by Inventory.Load.
                int expectedCount = version >= 108 ? package.ReadUShort() : package.ReadInt();
                loadedInventory.Load(new ZPackage(bytes));

                // A lower count than stored means some items were dropped while loading, and the
                // load is rejected rather than losing arrows without notice.
                if (loadedInventory.m_inventory.Count != expectedCount)
                    throw new FormatException("Some saved arrows could not be loaded (missing item prefabs or " +
                                              "invalid positions).");

                HashSet<Vector2i> gridPositions = new HashSet<Vector2i>();
                foreach (ItemDrop.ItemData item in loadedInventory.m_inventory)
                {
                    // Each item must have a positive stack, lie inside the saved grid, occupy a
                    // cell no other item uses, and still be bow ammo under the current ObjectDB.
                    if (item == null || item.m_stack <= 0 ||
                        item.m_gridPos.x < 0 || item.m_gridPos.y < 0 ||
                        item.m_gridPos.x >= width || item.m_gridPos.y >= height ||
                        !gridPositions.Add(item.m_gridPos) ||
                        !IsArrowByGameRules(item))
                        throw new FormatException("Quiver contains invalid or currently unavailable arrows.");
                }

                Vector2i size = QuiverData.GetSize(Item);
                // When the current prefab grid is smaller than the saved one, out-of-range items
                // are moved into free cells. The load fails if they cannot all fit.
                if (!FitToSize(loadedInventory.m_inventory, size))
                    throw new FormatException($"Saved arrows do not fit in a {size.x}x{size.y} quiver.");

                // The loaded items are copied into the existing Inventory instead of replacing it.
                // That object is readonly, registered in QuiverInventoryOwners and carries the
                // change handler.
                Inventory.m_inventory.Clear();
                Inventory.m_inventory.AddRange(loadedInventory.m_inventory);
                Inventory.m_width = size.x;
                Inventory.m_height = size.y;

                _selectedAmmoPrefab = selectedPrefab == EmptySelectedPrefab ? string.Empty : selectedPrefab;
                _selectedAmmoX = selectedX;
                _selectedAmmoY = selectedY;
                _selectedAmmoItem = null;
                _loadFailed = false;
                Inventory.UpdateTotalWeight();
                // The cached reference is cleared just above, so repair finds the selection again
                // by cell and prefab among the newly loaded items.
                RepairSelection();
                ApplySelectionFlags();
            }
            catch (Exception ex)
            {
                // The exception is logged, and _loadFailed blocks every later save, search and
                // open, so the original Value survives for a later attempt.
                _loadFailed = true;
                ArcherLog.Error($"[Quiver] Quiver data could not be loaded; saved data was preserved: {ex}");
            }
        }

        public override void Save()
        {
            if (_loadFailed) return;

            // The selection is repaired before writing, so a stale or vanished selection is never
            // persisted.
            RepairSelection();
            ApplySelectionFlags();
            ZPackage package = new ZPackage();
            Inventory.Save(package);
            string selectedPrefab = string.IsNullOrWhiteSpace(_selectedAmmoPrefab) ? EmptySelectedPrefab : _selectedAmmoPrefab;
            // Width and height are written from the live inventory, which after Load matches the
            // prefab size rather than the saved size.
            Value = Inventory.m_width + ";" + Inventory.m_height + ";" + selectedPrefab + ";" +
                    _selectedAmmoX + ";" + _selectedAmmoY + ";" +
                    Convert.ToBase64String(package.GetArray());
        }

        /// <summary>
        /// Marks as equipped each stored item that sits in the selected cell with the selected
        /// prefab, and unmarks every other item. This flag is what the grid uses to show the
        /// selection.
        /// </summary>
        internal void ApplySelectionFlags()
        {
            foreach (ItemDrop.ItemData item in Inventory.GetAllItems())
            {
                if (item == null)
                    continue;

                item.m_equipped = !string.IsNullOrWhiteSpace(_selectedAmmoPrefab) &&
                                  item.m_gridPos.x == _selectedAmmoX &&
                                  item.m_gridPos.y == _selectedAmmoY &&
                                  GetPrefabName(item) == _selectedAmmoPrefab;
            }
        }

        /// <summary>
        /// Items already inside the new bounds keep their cells. Each out-of-range item goes to the
        /// first free cell in row-major order. In a 2x2 grid with (0,0) taken, an item saved at
        /// (2,2) moves to (1,0). Returns false as soon as one item finds no free cell, and item
        /// positions may already be partly changed by then.
        /// </summary>
        private static bool FitToSize(List<ItemDrop.ItemData> items, Vector2i size)
        {
            HashSet<Vector2i> occupied = new HashSet<Vector2i>();
            List<ItemDrop.ItemData> overflow = new List<ItemDrop.ItemData>();
            foreach (ItemDrop.ItemData item in items)
            {
                if (item.m_gridPos.x < size.x && item.m_gridPos.y < size.y)
                    occupied.Add(item.m_gridPos);
                else
                    overflow.Add(item);
            }

            foreach (ItemDrop.ItemData item in overflow)
            {
                bool placed = false;
                for (int y = 0; y < size.y && !placed; ++y)
                {
                    for (int x = 0; x < size.x && !placed; ++x)
                    {
                        Vector2i position = new Vector2i(x, y);
                        // HashSet.Add returns false for a taken cell, so one call both tests the
                        // cell and claims it.
                        if (!occupied.Add(position)) continue;

                        item.m_gridPos = position;
                        placed = true;
                    }
                }

                if (!placed) return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the stored selection, filtered by ammo type and usability, and refreshes the
        /// cached reference and cell. It does not save and does not update the equipped flags.
        /// </summary>
        private bool TryFindSelectedAmmo(string ammoType, bool requireUsable, out ItemDrop.ItemData ammo)
        {
            ammo = null;
            if (_loadFailed) return false;

            RepairSelection();
            ItemDrop.ItemData selected = LocateSelection(ammoType, requireUsable);
            if (selected == null) return false;

            SetSelection(selected);
            ammo = selected;
            return true;
        }

        /// <summary>
        /// Picks the matching stack with the lowest grid index. The quiver is saved only when the
        /// chosen stack differs from the current selection, which avoids rewriting Value on every
        /// shot.
        /// </summary>
        private bool TryFindFirstAmmo(string ammoType, bool requireUsable, out ItemDrop.ItemData ammo)
        {
            ammo = null;
            ItemDrop.ItemData first = null;
            foreach (ItemDrop.ItemData item in Inventory.GetAllItems())
            {
                if (!IsValidAmmo(item, ammoType, requireUsable)) continue;
                if (first == null || GridIndex(item) < GridIndex(first)) first = item;
            }

            if (first == null) return false;
            bool changedSelection = _selectedAmmoItem != first || _selectedAmmoX != first.m_gridPos.x ||
                                    _selectedAmmoY != first.m_gridPos.y || _selectedAmmoPrefab != GetPrefabName(first);
            SetSelection(first);
            ApplySelectionFlags();
            if (changedSelection) Save();
            ammo = first;
            return true;
        }

        /// <summary>
        /// Lookup order: the cached reference, then whatever item is in the saved cell, then the
        /// first stored stack of the saved prefab. This lets the selection follow a stack that was
        /// reloaded or moved.
        /// </summary>
        private ItemDrop.ItemData LocateSelection(string ammoType, bool requireUsable)
        {
            if (string.IsNullOrWhiteSpace(_selectedAmmoPrefab)) return null;

            if (IsSelectionCandidate(_selectedAmmoItem, ammoType, requireUsable)) return _selectedAmmoItem;

            if (_selectedAmmoX >= 0 && _selectedAmmoY >= 0)
            {
                ItemDrop.ItemData atPosition = Inventory.GetItemAt(_selectedAmmoX, _selectedAmmoY);
                if (IsSelectionCandidate(atPosition, ammoType, requireUsable)) return atPosition;
            }

            foreach (ItemDrop.ItemData item in Inventory.GetAllItems())
                if (IsSelectionCandidate(item, ammoType, requireUsable))
                    return item;

            return null;
        }

        /// <summary>
        /// A null ammoType, as passed by RepairSelection, checks only that the item is bow ammo. A
        /// non-null ammoType also requires the exact type and, if asked, usability.
        /// </summary>
        private bool IsSelectionCandidate(ItemDrop.ItemData item, string ammoType, bool requireUsable)
        {
            return item is {m_stack: > 0} && HoldsItem(item) &&
                   GetPrefabName(item) == _selectedAmmoPrefab &&
                   (ammoType == null ? IsArrowByGameRules(item) : IsValidAmmo(item, ammoType, requireUsable));
        }

        private bool IsValidAmmo(ItemDrop.ItemData item, string ammoType, bool requireUsable)
        {
            if (item is not {m_stack: > 0}) return false;
            if (!IsArrowByGameRules(item)) return false;
            if (item.m_shared.m_ammoType != ammoType) return false;
            // Usability is decided by VikingsArcherQuiverAPI.CanUseArrow, and only when
            // requireUsable is true.
            return !requireUsable || VikingsArcherQuiverAPI.CanUseArrow(item);
        }

        /// <summary>
        /// Keeps the selection fields pointing at a real stored stack. If none of the saved prefab
        /// remains, the selection is cleared. If the selection moved to another item, the old
        /// item's equipped flag is dropped first.
        /// </summary>
        private void RepairSelection()
        {
            ItemDrop.ItemData selected = LocateSelection(null, false);
            if (selected == null)
            {
                ClearSelection();
                return;
            }

            if (_selectedAmmoItem != null && !ReferenceEquals(_selectedAmmoItem, selected))
                _selectedAmmoItem.m_equipped = false;
            SetSelection(selected);
        }

        private void SetSelection(ItemDrop.ItemData item)
        {
            _selectedAmmoItem = item;
            _selectedAmmoPrefab = GetPrefabName(item);
            _selectedAmmoX = item.m_gridPos.x;
            _selectedAmmoY = item.m_gridPos.y;
        }

        private void ClearSelection()
        {
            if (_selectedAmmoItem != null)
                _selectedAmmoItem.m_equipped = false;
            _selectedAmmoItem = null;
            _selectedAmmoPrefab = string.Empty;
            _selectedAmmoX = -1;
            _selectedAmmoY = -1;
        }

        private void OnInventoryChanged()
        {
            RepairSelection();
            ApplySelectionFlags();
            Player.m_localPlayer?.GetInventory().UpdateTotalWeight();
        }

        /// <summary>
        /// The check is by reference against the inventory's own list, so an equal but separate
        /// ItemData does not count as stored.
        /// </summary>
        private bool HoldsItem(ItemDrop.ItemData item) => Inventory.m_inventory.Contains(item);

        /// <summary>
        /// Row-major index: in a 3-wide grid, (1,1) gives 1 * 3 + 1 = 4.
        /// </summary>
        private int GridIndex(ItemDrop.ItemData item) => item.m_gridPos.y * Inventory.m_width + item.m_gridPos.x;

        public static bool IsQuiverInventory(Inventory inventory)
        {
            return inventory != null && QuiverInventoryOwners.TryGetValue(inventory, out _);
        }

        public static bool TryGetQuiverInventory(Inventory inventory, out QuiverItemData data)
        {
            data = null;
            return inventory != null && QuiverInventoryOwners.TryGetValue(inventory, out data);
        }

        /// <summary>
        /// Scans live quivers from newest to oldest, removing dead weak references as it goes. It
        /// returns the first quiver whose inventory holds this exact item.
        /// </summary>
        internal static bool TryGetOwnerOfStoredItem(ItemDrop.ItemData item, out QuiverItemData data)
        {
            data = null;
            if (item == null) return false;

            for (int i = LiveQuivers.Count - 1; i >= 0; --i)
            {
                if (!LiveQuivers[i].TryGetTarget(out QuiverItemData candidate))
                {
                    LiveQuivers.RemoveAt(i);
                    continue;
                }

                if (!candidate.HoldsItem(item)) continue;
                data = candidate;
                return true;
            }

            return false;
        }

        /// <summary>
        /// An item counts as an arrow only if it is Ammo or AmmoNonEquipable and its ammo type is
        /// used by some Bow in ObjectDB. Before ObjectDB has items, the set is empty and this
        /// returns false.
        /// </summary>
        public static bool IsArrowByGameRules(ItemDrop.ItemData item)
        {
            ItemDrop.ItemData.SharedData shared = item?.m_shared;
            if (shared == null) return false;

            string ammoType = shared.m_ammoType;
            if (string.IsNullOrWhiteSpace(ammoType)) return false;

            ItemDrop.ItemData.ItemType type = shared.m_itemType;
            if (type != ItemDrop.ItemData.ItemType.Ammo &&
                type != ItemDrop.ItemData.ItemType.AmmoNonEquipable)
                return false;

            EnsureBowAmmoTypes();
            return BowAmmoTypes.Contains(ammoType);
        }

        internal static string GetPrefabName(ItemDrop.ItemData item)
        {
            return item?.m_dropPrefab == null ? string.Empty : Utils.GetPrefabName(item.m_dropPrefab.name);
        }

        private static void EnsureBowAmmoTypes()
        {
            ObjectDB database = ObjectDB.instance;
            // With no loaded ObjectDB the cache is left as it is, so calls made this early see
            // whatever set was built before.
            if (database == null || database.m_items == null || database.m_items.Count == 0) return;
            // The cache is reused only while it was built non-empty from this same ObjectDB
            // instance with the same item count. Any added or removed items trigger a rebuild.
            if (_bowAmmoTypesBuilt && _ammoDatabase == database && _ammoDatabaseItemCount == database.m_items.Count) return;

            BowAmmoTypes.Clear();
            foreach (GameObject prefab in database.m_items)
            {
                if (prefab == null) continue;

                ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
                ItemDrop.ItemData.SharedData shared = itemDrop != null ? itemDrop.m_itemData?.m_shared : null;
                if (shared == null || shared.m_itemType != ItemDrop.ItemData.ItemType.Bow) continue;
                if (string.IsNullOrWhiteSpace(shared.m_ammoType)) continue;

                BowAmmoTypes.Add(shared.m_ammoType);
            }

            _ammoDatabase = database;
            _ammoDatabaseItemCount = database.m_items.Count;
            // An empty result is not marked as built, so the next call tries again once bows are
            // registered.
            _bowAmmoTypesBuilt = BowAmmoTypes.Count > 0;
        }
    }

    /// <summary>
    /// Maps quiver prefab names to grid sizes and patches the quiver item's weight and tooltip to
    /// reflect what is stored inside.
    /// </summary>
    internal static class QuiverData
    {
        /// <summary>
        /// Used for any prefab name missing from Sizes, including an empty name when the item has
        /// no drop prefab.
        /// </summary>
        private static readonly Vector2i DefaultSize = new(1, 1);

        private static readonly Dictionary<string, Vector2i> Sizes =
            new Dictionary<string, Vector2i>(StringComparer.Ordinal)
            {
                ["RDA_quiver_01"] = new(3, 1),
                ["RDA_quiver_02"] = new(2, 2),
                ["RDA_quiver_03"] = new(3, 3),
            };

        internal static bool IsQuiver(ItemDrop.ItemData item)
        {
            return Sizes.ContainsKey(QuiverItemData.GetPrefabName(item));
        }

        internal static Vector2i GetSize(ItemDrop.ItemData item)
        {
            string name = QuiverItemData.GetPrefabName(item);
            return Sizes.TryGetValue(name, out Vector2i size) ? size : DefaultSize;
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetWeight))]
        private static class Patch_ItemData_GetWeight
        {
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                if (!IsQuiver(__instance)) return;

                QuiverItemData data = __instance.Data().Get<QuiverItemData>();
                if (data == null) return;

                // The base weight from the game is kept, and the total weight of stored ammo is
                // added on top.
                __result += data.Inventory.GetTotalWeight();
            }
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), new Type[] {typeof(int)})]
        private static class Patch_ItemData_GetTooltip
        {
            private static void Postfix(ItemDrop.ItemData __instance, ref string __result)
            {
                if (!IsQuiver(__instance)) return;

                QuiverItemData data = __instance.Data().Get<QuiverItemData>();
                if (data == null) return;

                // The hint naming the open key, and the cycle key when enabled, is appended
                // centred below the normal tooltip.
                __result += "\n\n<align=center>" + data.GetPressOpenText() + "</align>";
            }
        }
    }

    /// <summary>
    /// Makes the local player's inventory behave as if it also held the equipped quiver's ammo.
    /// Ammo lookups return the quiver's selection, ContainsItem reports quiver items as present,
    /// and RemoveItem takes from the quiver instead.
    /// </summary>
    internal static class QuiverInventoryUse
    {
        private static bool TryGetLocalPlayerInventory(Inventory inventory, out Player player)
        {
            player = null;
            if (inventory == null) return false;
            if (Player.m_localPlayer == null) return false;
            if (inventory != Player.m_localPlayer.GetInventory()) return false;

            player = Player.m_localPlayer;
            return true;
        }

        /// <summary>
        /// Asks the equipped quiver for usable ammo of the given type. When matchPrefabName is set,
        /// the result must also be that prefab, otherwise the call fails and the game's own result
        /// stands.
        /// </summary>
        private static bool TryFindEquippedQuiverAmmo(Humanoid humanoid, string ammoType, string matchPrefabName,
            out ItemDrop.ItemData ammo)
        {
            ammo = null;
            if (humanoid == null) return false;
            if (string.IsNullOrWhiteSpace(ammoType)) return false;

            if (!QuiverAmmo.TryFindEquippedQuiverAmmo(humanoid, ammoType, true, out QuiverItemData _,
                    out ItemDrop.ItemData candidate))
                return false;

            if (!string.IsNullOrWhiteSpace(matchPrefabName) &&
                QuiverItemData.GetPrefabName(candidate) != matchPrefabName)
                return false;

            ammo = candidate;
            return true;
        }

        /// <summary>
        /// True only for an item that is not in the player's real inventory but is stored in the
        /// quiver currently equipped by the local player. Ammo inside unequipped quivers is never
        /// treated as present.
        /// </summary>
        private static bool IsItemFromEquippedQuiver(Inventory inventory, ItemDrop.ItemData item,
            out QuiverItemData quiver)
        {
            quiver = null;
            if (item == null) return false;
            if (!TryGetLocalPlayerInventory(inventory, out Player player)) return false;
            // Items that really are in the player's inventory take the game's normal path.
            if (inventory.m_inventory.Contains(item)) return false;

            // only accept items currently stored in a LIVE QuiverItemData's Inventory.
            if (!QuiverItemData.TryGetOwnerOfStoredItem(item, out QuiverItemData ownerQuiver)) return false;

            // the owner must belong to the equipped quiver item.
            ItemDrop.ItemData equippedQuiverItem = ArcherCustomSlot.Quiver.GetEquipped(player);
            if (equippedQuiverItem == null) return false;

            QuiverItemData equippedQuiver = equippedQuiverItem.Data().Get<QuiverItemData>();
            if (equippedQuiver == null) return false;
            // The owner matches if it is the same data object as the equipped quiver's, or if both
            // belong to the same item instance.
            if (!ReferenceEquals(equippedQuiver, ownerQuiver) && !ReferenceEquals(equippedQuiver.Item, ownerQuiver.Item))
                return false;

            quiver = ownerQuiver;
            return true;
        }

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.GetAmmoItem))]
        private static class Patch_Humanoid_GetAmmoItem
        {
            /// <summary>
            /// Running last lets the quiver's choice replace the result left by the game and by any
            /// earlier postfixes. When the quiver has no matching ammo, the result is left as it
            /// was.
            /// </summary>
            [HarmonyPriority(Priority.Last)]
            private static void Postfix(Humanoid __instance, ref ItemDrop.ItemData __result)
            {
                if (__instance == null) return;
                if (Player.m_localPlayer == null) return;
                if (__instance != Player.m_localPlayer) return;

                ItemDrop.ItemData weapon = __instance.GetCurrentWeapon();
                if (weapon == null) return;
                if (weapon.m_shared == null) return;
                if (string.IsNullOrWhiteSpace(weapon.m_shared.m_ammoType)) return;

                if (!TryFindEquippedQuiverAmmo(__instance, weapon.m_shared.m_ammoType, string.Empty, out ItemDrop.ItemData quiverAmmo))
                    return;

                __result = quiverAmmo;
            }
        }

        [HarmonyPatch(typeof(Inventory), nameof(Inventory.GetAmmoItem), typeof(string), typeof(string))]
        private static class Patch_Inventory_GetAmmoItem
        {
            /// <summary>
            /// Runs last so that, for the local player's inventory, the quiver's selected ammo wins
            /// over any stack found in the main inventory.
            /// </summary>
            [HarmonyPriority(Priority.Last)]
            private static void Postfix(Inventory __instance, string ammoName, string matchPrefabName,
                ref ItemDrop.ItemData __result)
            {
                if (!TryGetLocalPlayerInventory(__instance, out Player player)) return;

                if (!TryFindEquippedQuiverAmmo(player, ammoName, matchPrefabName, out ItemDrop.ItemData quiverAmmo)) return;

                __result = quiverAmmo;
            }
        }

        [HarmonyPatch(typeof(Inventory), nameof(Inventory.ContainsItem), typeof(ItemDrop.ItemData))]
        private static class Patch_Inventory_ContainsItem
        {
            /// <summary>
            /// Runs first and skips the original method only for equipped-quiver items. Every other
            /// call falls through unchanged.
            /// </summary>
            [HarmonyPriority(Priority.First)]
            private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
            {
                if (!IsItemFromEquippedQuiver(__instance, item, out _)) return true;

                __result = true;
                return false;
            }
        }

        [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), typeof(ItemDrop.ItemData), typeof(int))]
        private static class Patch_Inventory_RemoveItemAmount
        {
            /// <summary>
            /// The removal is handled entirely by the quiver, which refuses amounts larger than the
            /// stack. Its result becomes the method's return value.
            /// </summary>
            [HarmonyPriority(Priority.First)]
            private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, int amount, ref bool __result)
            {
                if (!IsItemFromEquippedQuiver(__instance, item, out QuiverItemData quiver)) return true;

                __result = quiver.TryRemoveStoredItem(item, amount);
                return false;
            }
        }

        [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), typeof(ItemDrop.ItemData))]
        private static class Patch_Inventory_RemoveItem
        {
            /// <summary>
            /// The single-argument overload removes the whole stack, so the item's current stack
            /// size is passed as the amount.
            /// </summary>
            [HarmonyPriority(Priority.First)]
            private static bool Prefix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
            {
                if (!IsItemFromEquippedQuiver(__instance, item, out QuiverItemData quiver)) return true;

                __result = quiver.TryRemoveStoredItem(item, item.m_stack);
                return false;
            }
        }
    }
}
