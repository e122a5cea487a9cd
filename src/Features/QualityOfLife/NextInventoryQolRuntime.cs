/*
 * Adds two inventory UI actions: right-click with the split key picks up half a stack, and a
 * dragged item can be destroyed through a trash icon or a discard key after a second confirming
 * action within 2 seconds. Harmony patches on InventoryGui forward into NextInventoryQolRuntime.
 * UpdateTrash runs after each Update to build, show or hide the icon and expire a stale
 * confirmation, while the UpdateItemDrag prefix and postfix handle icon clicks and the key. The
 * pending confirmation sits in the _confirm fields, and separate fault flags switch off each
 * action until ResetAll. Both actions stay off while PathOfValheimanCompatibility reports itself
 * present.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Brivovel.Features.QualityOfLife {
    [HarmonyPatch(typeof(InventoryGui), "OnRightClickItem")]
    internal static class NorlazoAutoSplitStackPatch {
        private static bool Prefix(InventoryGui __instance,
            InventoryGrid grid, ItemDrop.ItemData item, int ___m_dragAmount) {
            // Returning false skips the native right-click only when AutoSplit picked up the half
            // stack; on an error, split is faulted and native handling runs.
            try { return !NextInventoryQolRuntime.AutoSplit(__instance, grid, item, ___m_dragAmount); }
            catch (Exception ex) { NextInventoryQolRuntime.FaultSplit(ex); return true; }
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "UpdateItemDrag")]
    internal static class NorlazoDiscardInventoryItemPatch {
        private static bool Prefix(InventoryGui __instance,
            ItemDrop.ItemData ___m_dragItem, Inventory ___m_dragInventory, int ___m_dragAmount,
            out bool __state) {
            __state = false;
            // A true state means the trash icon took this press or release, so the native drag
            // update and the postfix are both skipped; an error also skips native handling.
            try { __state = NextInventoryQolRuntime.HandleTrash(__instance, ___m_dragItem, ___m_dragInventory, ___m_dragAmount); return !__state; }
            catch (Exception ex) { __state = true; NextInventoryQolRuntime.FaultDiscard(ex); return false; }
        }

        private static void Postfix(InventoryGui __instance,
            ItemDrop.ItemData ___m_dragItem, Inventory ___m_dragInventory, int ___m_dragAmount, bool __state) {
            // The key path runs after the native drag update, and only when the trash icon did not
            // take the click.
            if (__state) return;
            try { NextInventoryQolRuntime.Discard(__instance, ___m_dragItem, ___m_dragInventory, ___m_dragAmount); }
            catch (Exception ex) { NextInventoryQolRuntime.FaultDiscard(ex); }
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "Update")]
    internal static class NorlazoTrashUiPatch {
        private static void Postfix(InventoryGui __instance) {
            try { NextInventoryQolRuntime.UpdateTrash(__instance); }
            catch (Exception ex) { NextInventoryQolRuntime.FaultDiscard(ex); }
        }
    }

    internal static class NextInventoryQolRuntime {
        /// <summary>
        /// Invoked by reflection to put an item on the cursor; passing a null item and inventory
        /// clears the drag.
        /// </summary>
        private static readonly MethodInfo? SetupDragItem = AccessTools.Method(typeof(InventoryGui), "SetupDragItem", [typeof(ItemDrop.ItemData), typeof(Inventory), typeof(int)]);
        private static readonly FieldInfo? WeightField = AccessTools.Field(typeof(InventoryGui), "m_weight");
        private static bool _splitFaulted, _discardFaulted;
        /// <summary>
        /// The icon is tied to the InventoryGui it was built under; the camera is null for an
        /// overlay canvas, which the hit test in HandleTrash expects.
        /// </summary>
        private static RectTransform? _trash;
        private static InventoryGui? _trashGui;
        private static Camera? _trashCamera;
        private static bool DiscardEnabled => !PathOfValheimanCompatibility.IsPresent() && NextQolConfig.DiscardItem?.Value == true;
        /// <summary>
        /// A pending discard: the item, inventory and amount that must match on the second action,
        /// and a deadline in unscaled time.
        /// </summary>
        private static ItemDrop.ItemData? _confirmItem;
        private static Inventory? _confirmInventory;
        private static int _confirmAmount;
        private static float _confirmDeadline;

        /// <summary>
        /// Clears only the pending confirmation and leaves the fault flags and the icon as they
        /// are.
        /// </summary>
        internal static void Reset() {
            _confirmItem = null; _confirmInventory = null; _confirmAmount = 0; _confirmDeadline = 0f;
        }
        internal static void ResetAll() {
            // Also clears both fault flags and destroys the icon, so it is rebuilt on the next
            // UpdateTrash.
            Reset(); _splitFaulted = false; _discardFaulted = false; DestroyTrash();
        }
        internal static void FaultSplit(Exception ex) {
            _splitFaulted = true;
            ModLog.WarningOnce("norlazo-qol-autosplit-failed", "AutoSplit was disabled for this session after an unexpected UI error: " + ex.Message);
        }
        internal static void FaultDiscard(Exception ex) {
            _discardFaulted = true; Reset();
            ModLog.WarningOnce("norlazo-qol-discard-failed", "Discard was disabled for this session after an unexpected UI error: " + ex.Message);
        }

        private static void DestroyTrash() {
            if (_trash != null) UnityEngine.Object.Destroy(_trash.gameObject);
            _trash = null; _trashGui = null; _trashCamera = null;
        }
        internal static void UpdateTrash(InventoryGui gui) {
            if (gui == null) return;
            // A different InventoryGui instance gets a fresh icon, since the old one was parented
            // under the previous instance.
            if (_trashGui != gui) { DestroyTrash(); _trashGui = gui; }
            bool active = !_discardFaulted && DiscardEnabled && InventoryGui.IsVisible() && Player.m_localPlayer != null && !Menu.IsVisible();
            // While inactive, the icon is hidden and any pending confirmation is dropped.
            if (!active) {
                if (_trash != null && _trash.gameObject.activeSelf) _trash.gameObject.SetActive(false);
                Reset(); return;
            }
            if (_trash == null) {
                // The icon sits beside the weight display, anchored at its right middle, and falls
                // back to the bottom-right corner of the player panel.
                UnityEngine.Component? weight = WeightField != null ? WeightField.GetValue(gui) as UnityEngine.Component : null;
                RectTransform? host = weight != null ? weight.transform as RectTransform : null;
                if (host == null) host = gui.m_player;
                if (host == null) return;
                GameObject go = new("NORLAZO_Trash", typeof(RectTransform), typeof(Image));
                go.transform.SetParent(host, false);
                _trash = (RectTransform)go.transform;
                _trash.anchorMin = _trash.anchorMax = weight != null ? new Vector2(1f, 0.5f) : new Vector2(1f, 0f);
                // With the pivot at the icon's left middle and an 8-unit offset, the 33x33 square
                // starts just right of the anchor.
                _trash.pivot = new Vector2(0f, 0.5f);
                _trash.anchoredPosition = new Vector2(8f, 0f);
                _trash.sizeDelta = new Vector2(33f, 33f);
                go.GetComponent<Image>().color = new Color(0.12f, 0.10f, 0.08f, 0.92f);
                AddBar(_trash, "Bin", new Vector2(0f, -2f), new Vector2(13f, 15f));
                AddBar(_trash, "Lid", new Vector2(0f, 8f), new Vector2(19f, 3f));
                AddBar(_trash, "Handle", new Vector2(0f, 11f), new Vector2(7f, 3f));
                Canvas? canvas = _trash.GetComponentInParent<Canvas>();
                // World or camera-space canvases need their camera for screen-point hit tests.
                _trashCamera = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            }
            if (!_trash.gameObject.activeSelf) _trash.gameObject.SetActive(true);
            // A confirmation lapses once its deadline passes or the cursor holds a different item.
            if (_confirmItem != null && (Time.unscaledTime > _confirmDeadline || gui.m_dragItem != _confirmItem)) Reset();
        }

        private static void AddBar(RectTransform parent, string name, Vector2 position, Vector2 size) {
            GameObject go = new(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = position; rt.sizeDelta = size;
            Image image = go.GetComponent<Image>();
            image.color = new Color(0.9f, 0.8f, 0.65f, 1f);
            // The bars ignore raycasts, so clicks land on the icon's own Image.
            image.raycastTarget = false;
        }

        internal static bool HandleTrash(InventoryGui gui, ItemDrop.ItemData? item, Inventory? inventory, int amount) {
            // Both press and release over the icon return true, so native drag handling never acts
            // on either one. Only the release starts a discard, marked as coming from the icon.
            if (_discardFaulted || _trash == null || !_trash.gameObject.activeInHierarchy || item == null || !DiscardEnabled || !(Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0)) || !RectTransformUtility.RectangleContainsScreenPoint(_trash, Input.mousePosition, _trashCamera)) return false;
            if (Input.GetMouseButtonUp(0)) Discard(gui, item, inventory, amount, true);
            return true;
        }

        internal static bool AutoSplit(InventoryGui gui, InventoryGrid grid, ItemDrop.ItemData item,
            int draggedAmount) {
            // Right-clicks during an active drag, single items and clicks without the split key
            // held all fall through to native code.
            if (PathOfValheimanCompatibility.IsPresent() || _splitFaulted || NextQolConfig.AutoSplitStack?.Value != true || NextQolConfig.SplitKey?.Value.IsPressed() != true
                || gui == null || grid == null || item == null || item.m_stack < 2 || gui.m_dragItem != null
                || SetupDragItem == null || Player.m_localPlayer == null || !InventoryGui.IsVisible()) return false;
            Inventory inventory = grid.GetInventory();
            if (inventory == null || !inventory.ContainsItem(item)) return false;
            // Integer halving: a stack of 7 drags 3 and leaves 4. A right-click during an active
            // drag (a drag item is set) is left to native code.
            int half = item.m_stack / 2;
            if (half < 1) return false;
            // Only half a stack is placed on the cursor and the inventory is left unchanged.
            SetupDragItem.Invoke(gui, new object[] { item, inventory, half });
            return true;
        }

        internal static void Discard(InventoryGui gui, ItemDrop.ItemData? item,
            Inventory? inventory, int amount, bool fromIcon = false) {
            // The key path needs the discard key pressed this frame; the icon path skips that
            // check.
            if (!fromIcon && NextQolConfig.DiscardKey?.Value.IsDown() != true) return;
            // Any failed check also drops a pending confirmation, so a stale request cannot be
            // confirmed later.
            if (_discardFaulted || !DiscardEnabled || NextQolConfig.DiscardKey == null || gui == null || item == null || inventory == null || Player.m_localPlayer == null
                || !InventoryGui.IsVisible() || Player.m_localPlayer.IsDead() || Player.m_localPlayer.IsTeleporting()
                || Menu.IsVisible() || TextInput.IsVisible() || inventory != Player.m_localPlayer.GetInventory()
                || !inventory.ContainsItem(item) || amount <= 0 || amount > item.m_stack || SetupDragItem == null) {
                Reset(); return;
            }
            // Items with custom data are never discarded; the warning shows only for icon clicks.
            if (item.m_customData is { Count: > 0 }) {
                if (fromIcon) Player.m_localPlayer.Message(MessageHud.MessageType.Center, "This item is protected by custom data");
                Reset(); return;
            }
            // The first request arms a confirmation and a second matching one before the deadline
            // destroys the item. Armed at 10.0s, the deadline is 12.0s: a repeat at 11.5s
            // discards, while one at 12.1s only re-arms.
            if (_confirmItem != item || _confirmInventory != inventory || _confirmAmount != amount || Time.unscaledTime > _confirmDeadline) {
                _confirmItem = item; _confirmInventory = inventory; _confirmAmount = amount;
                _confirmDeadline = Time.unscaledTime + 2f;
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, "Click trash or press discard again to destroy item (no refund)");
                return;
            }
            Reset();
            Player player = Player.m_localPlayer;
            // The drag is cleared before removal, then the player, inventory, stack and custom
            // data are checked again.
            SetupDragItem.Invoke(gui, new object?[] { null, null, 1 });
            if (player == null || player != Player.m_localPlayer || inventory != player.GetInventory() || !inventory.ContainsItem(item) || amount > item.m_stack || (item.m_customData is { Count: > 0 })) return;
            // A whole stack drops its equip action and is unequipped first, rechecked, then
            // removed as a whole; a partial amount is taken off the stack.
            if (amount == item.m_stack) {
                player.RemoveEquipAction(item);
                if (player.IsItemEquiped(item)) player.UnequipItem(item, false);
                if (player != Player.m_localPlayer || inventory != player.GetInventory() || !inventory.ContainsItem(item) || amount != item.m_stack || (item.m_customData is { Count: > 0 })) return;
                inventory.RemoveItem(item);
            } else inventory.RemoveItem(item, amount);
        }
    }
}
