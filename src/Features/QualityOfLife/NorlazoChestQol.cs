/*
 * Adds custom names, in-place alphabetical sorting and extra panel buttons for stationary chests.
 * The local client validates a label in LabelReceiver and sends RenameRpc. The handler registered
 * on Container.Awake writes the label to the chest's ZDO, but only on the owning peer. Each peer
 * applies the label in a prefix on Container.GetHoverText by swapping m_name, and keeps the old
 * name in a NorlazoOriginalChestName component. UpdateSortButton runs after each
 * InventoryGui.Update and manages the Sort and Quick Store buttons.
 */
using HarmonyLib;
using Brivovel.Core.Networking;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Brivovel.Features.QualityOfLife;

/// <summary>
/// Holds the chest's m_name from before the first custom label, so that clearing the label can
/// restore it.
/// </summary>
internal sealed class NorlazoOriginalChestName : MonoBehaviour
{
    internal string Name;
}

internal static class NorlazoChestQol
{
    private const string LabelKey = "norlazo_chest_label_v1";
    private const string RenameRpc = "NORLAZO_ChestRename_v1";
    private static Button sortButton, quickButton;
    private static InventoryGui buttonGui;
    /// <summary>
    /// Caches the StationaryChest result for the open container, so the parent lookups run again
    /// only when a different container opens.
    /// </summary>
    private static Container _buttonContainer;
    private static bool _buttonStationary;
    internal static void Reset() { if (sortButton != null) Object.Destroy(sortButton.gameObject); if (quickButton != null) Object.Destroy(quickButton.gameObject); sortButton = null; quickButton = null; buttonGui = null; _buttonContainer = null; _buttonStationary = false; }
    /// <summary>
    /// The 25f limit is on squared distance, so the player must be within 5 units. Container access
    /// and ward access at the chest's position must also pass.
    /// </summary>
    private static bool CanInteract(Container c) => c != null && Player.m_localPlayer is Player p && p != null && !p.IsDead() && !p.IsTeleporting() && (c.transform.position - p.transform.position).sqrMagnitude <= 25f && c.GetInventory() != null && c.CheckAccess(p.GetPlayerID()) && PrivateArea.CheckAccess(c.transform.position, 0f, false, false);
    private static ZNetView View(Container c) => c != null ? c.GetComponent<ZNetView>() : null;
    /// <summary>
    /// Chests on carts or ships are excluded. A Piece on the object or on a parent is required.
    /// </summary>
    private static bool StationaryChest(Container c) => c != null && c.GetComponentInParent<Vagon>() == null && c.GetComponentInParent<Ship>() == null && (c.GetComponent<Piece>() != null || c.GetComponentInParent<Piece>() != null);
    internal static void RegisterRename(Container c)
    {
        if (!StationaryChest(c)) return;
        var v = View(c);
        if (v == null || !v.IsValid()) return;
        // The handler is registered on every peer's view, but it returns early unless that peer
        // owns the ZDO.
        v.Register<string>(RenameRpc, (sender, value) => ApplyRename(c, v, sender, value));
    }
    private static void ApplyRename(Container c, ZNetView view, long sender, string value)
    {
        // The receiving side repeats every check. Length is tested before trimming, against the
        // same 1–64 clamp. The sender is resolved through NetworkInteractionGuard within 25 units
        // and must have container and ward access. Any failure drops the request silently.
        if (DeadheimQolConfig.ChestLabels == null || !DeadheimQolConfig.ChestLabels.Value || c == null || view == null || !view.IsValid() || !view.IsOwner() || c.IsInUse() || value == null || value.Length > Mathf.Clamp(DeadheimQolConfig.MaxLabelLength.Value, 1, 64) || !NetworkInteractionGuard.TryResolveNearby(sender, c.transform.position, 25f, out var p) || !c.CheckAccess(p.GetPlayerID()) || !NetworkInteractionGuard.HasWardAccess(p, c.transform.position)) return;
        var z = view.GetZDO();
        if (z == null) return;
        value = value.Trim();
        if (z.GetString(LabelKey, "") == value) return;
        z.Set(LabelKey, value);
        UpdateLabel(c);
    }

    internal static Container Current()
    {
        var gui = InventoryGui.instance;
        return gui != null && InventoryGui.IsVisible() ? gui.m_currentContainer : null;
    }

    internal static void UpdateLabel(Container c)
    {
        if (!StationaryChest(c)) return;
        var view = View(c);
        if (view == null || !view.IsValid()) return;
        // With labels disabled, the custom value counts as empty, which reverts a renamed chest to
        // its stored original name.
        var custom = DeadheimQolConfig.ChestLabels != null && DeadheimQolConfig.ChestLabels.Value ? view.GetZDO().GetString(LabelKey, "") : "";
        var original = c.GetComponent<NorlazoOriginalChestName>();
        if (original == null)
        {
            // The original-name component is added only when a label first appears, so chests that
            // were never renamed get none.
            if (string.IsNullOrEmpty(custom)) return;
            original = c.gameObject.AddComponent<NorlazoOriginalChestName>();
            original.Name = c.m_name;
        }
        // An empty label means reset. For example, the label "Ore" shows Ore, and clearing it
        // shows original.Name again.
        var target = string.IsNullOrEmpty(custom) ? original.Name : custom;
        if (c.m_name != target) c.m_name = target;
    }

    internal static void Hover(Container c, ref string text)
    {
        if (!StationaryChest(c)) return;
        // Hints appear only when the range and access test that guards the actions would pass.
        if (!CanInteract(c)) return;
        if (DeadheimQolConfig.ChestLabels != null && DeadheimQolConfig.ChestLabels.Value) text += "\n[<color=yellow><b>" + DeadheimQolConfig.LabelKey.Value + "</b></color>] Rename chest";
        if (DeadheimQolConfig.ChestSorting != null && DeadheimQolConfig.ChestSorting.Value) text += "\n[<color=yellow><b>" + DeadheimQolConfig.SortKey.Value + "</b></color>] Sort (when opened)";
        if (QuickChestStoreConfig.Active && QuickChestStoreConfig.Shortcut != null) text += "\n[<color=yellow><b>" + QuickChestStoreConfig.Shortcut.Value + "</b></color>] Quick Store";
    }
    internal static void UpdateInput(Player p)
    {
        if (p == null || p != Player.m_localPlayer || Menu.IsVisible() || p.IsDead() || p.IsTeleporting() || TextInput.IsVisible()) return;
        // Renaming needs the inventory closed and sorting needs it open, so one frame never
        // triggers both. That is why the early return below does not cost the sort branch
        // anything.
        if (DeadheimQolConfig.ChestLabels != null && DeadheimQolConfig.ChestLabels.Value && DeadheimQolConfig.LabelKey.Value.IsDown() && TextInput.instance != null && !InventoryGui.IsVisible())
        {
            var hover = p.GetHoverObject();
            var c = hover != null ? hover.GetComponentInParent<Container>() : null;
            if (!StationaryChest(c) || !CanInteract(c)) return;
            // The prompt's character limit uses the same 1–64 clamp that SetText and ApplyRename
            // enforce.
            TextInput.instance.RequestText(new LabelReceiver(c), "Chest name (empty resets)", Mathf.Clamp(DeadheimQolConfig.MaxLabelLength.Value, 1, 64));
        }
        if (DeadheimQolConfig.ChestSorting != null && DeadheimQolConfig.ChestSorting.Value && DeadheimQolConfig.SortKey.Value.IsDown() && InventoryGui.IsVisible()) SortCurrent();
    }
    internal static void SortCurrent()
    {
        if (DeadheimQolConfig.ChestSorting == null || !DeadheimQolConfig.ChestSorting.Value) return;
        var gui = InventoryGui.instance;
        if (gui == null || gui.m_dragItem != null || TextInput.IsVisible()) return;
        var c = Current();
        if (!StationaryChest(c) || !CanInteract(c)) return;
        var view = View(c);
        // Item positions are written directly into the local inventory, so this client must own
        // the chest's ZDO. Otherwise the player is told to reopen the chest.
        if (view == null || !view.IsValid() || !view.IsOwner()) { Player.m_localPlayer?.Message(MessageHud.MessageType.Center, "Chest ownership not ready; reopen chest and retry"); return; }
        var inv = c.GetInventory(); if (inv == null) return; var sorted = inv.GetAllItemsSortedByName();
        var width = inv.GetWidth();
        // The sorted list must hold exactly the chest's items and must fit the grid. An 8x4 chest,
        // for example, takes at most 32 items. The product is computed as long so that width times
        // height cannot overflow.
        if (sorted == null || sorted.Count != inv.GetAllItems().Count || width <= 0 || inv.GetHeight() <= 0 || (long)sorted.Count > (long)width * inv.GetHeight()) return;
        // Null or repeated entries abort the sort, since each item needs its own slot.
        var seen = new HashSet<ItemDrop.ItemData>(); for (var i = 0; i < sorted.Count; i++) if (sorted[i] == null || !seen.Add(sorted[i])) return;
        // Ownership, the open container and interaction range are checked a second time, just
        // before any position is written.
        if (!view.IsValid() || !view.IsOwner() || Current() != c || !CanInteract(c)) return;
        var changed = false;
        // Slots are filled row by row: index i goes to (i % width, i / width). With width 8, i =
        // 10 lands at (2, 1). Items only move within this inventory.
        for (var i = 0; i < sorted.Count; i++) { var item = sorted[i]; var pos = new Vector2i(i % width, i / width); if (item.m_gridPos.x != pos.x || item.m_gridPos.y != pos.y) { item.m_gridPos = pos; changed = true; } }
        // Changed is called only if some position moved, so an already sorted chest triggers no
        // update.
        if (changed) inv.Changed();
    }

    internal static void UpdateSortButton(InventoryGui gui)
    {
        // The buttons belong to one InventoryGui instance. A new instance destroys them, so they
        // are recreated on its container panel.
        if (gui == null) return; if (buttonGui != gui) { Reset(); buttonGui = gui; }
        var c = Current(); var showSort = (DeadheimQolConfig.ChestSorting?.Value ?? false) && DeadheimQolConfig.SortButton?.Value == true; var showStore = QuickChestStoreConfig.Active;
        if (_buttonContainer != c) { _buttonContainer = c; _buttonStationary = StationaryChest(c); }
        if (!(showSort || showStore) || c == null || !_buttonStationary) { SetVisible(sortButton, false); SetVisible(quickButton, false); return; }
        // The stack-all button is the preferred template, with take-all as the fallback. Without
        // either, nothing is created this frame.
        var sample = gui.m_stackAllButton != null ? gui.m_stackAllButton : gui.m_takeAllButton; if (sample == null || gui.m_container == null) return;
        if (showSort && sortButton == null) sortButton = CreateButton(gui.m_container, sample, "NORLAZO_SortChest", "Sort", () => SortCurrent(), 0);
        if (showStore && quickButton == null) quickButton = CreateButton(gui.m_container, sample, "NORLAZO_QuickStore", "Quick Store", () => QuickChestStoreRuntime.StoreCurrent(), 1);
        SetVisible(sortButton, showSort);
        SetVisible(quickButton, showStore);
    }
    private static void SetVisible(Button button, bool visible) { if (button != null && button.gameObject.activeSelf != visible) button.gameObject.SetActive(visible); }

    /// <summary>
    /// Clones the sample under the container panel. The clone starts inactive, and SetVisible turns
    /// it on.
    /// </summary>
    private static Button CreateButton(RectTransform panel, Button sample, string name, string title, UnityAction action, int row)
    {
        var r = sample.transform as RectTransform; if (r == null) return null;
        var o = Object.Instantiate(sample.gameObject, panel); o.SetActive(false); o.name = name;
        var b = o.GetComponent<Button>(); if (b == null) { Object.Destroy(o); return null; }
        // A fresh ButtonClickedEvent replaces the cloned one, so the sample's listeners do not
        // fire from the copy.
        b.onClick = new Button.ButtonClickedEvent(); b.onClick.AddListener(action);
        b.interactable = true;
        // ignoreLayout stops any layout group on the panel from moving the button away from the
        // position set below.
        var l = o.GetComponent<LayoutElement>() ?? o.AddComponent<LayoutElement>(); l.ignoreLayout = true;
        var t = o.transform as RectTransform; var w = Mathf.Max(110f, r.rect.width); var h = Mathf.Max(28f, r.rect.height);
        t.anchorMin = t.anchorMax = new Vector2(.5f, 0); t.pivot = new Vector2(.5f, 1); t.localScale = Vector3.one; t.sizeDelta = new Vector2(w, h);
        // A top pivot anchored at the panel's bottom center hangs the button 4 units below the
        // panel. Row 0 goes left and row 1 goes right. With w = 110, the centers sit at -58 and
        // +58, which leaves a 6-unit gap between the buttons.
        t.anchoredPosition = new Vector2((row == 0 ? -1f : 1f) * (w + 6f) * .5f, -4f); t.SetAsLastSibling();
        foreach (var m in o.GetComponentsInChildren<TMPro.TMP_Text>(true)) m.text = title;
        foreach (var m in o.GetComponentsInChildren<Text>(true)) m.text = title;
        return b;
    }
    private sealed class LabelReceiver : TextReceiver
    {
        private readonly Container container;
        internal LabelReceiver(Container c) => container = c;
        public string GetText() { var v = View(container); return v != null && v.IsValid() ? v.GetZDO().GetString(LabelKey, "") : ""; }
        public void SetText(string name)
        {
            // These local checks drop invalid input before any RPC is sent. The owner repeats them
            // in ApplyRename.
            if (DeadheimQolConfig.ChestLabels == null || !DeadheimQolConfig.ChestLabels.Value || !StationaryChest(container) || !CanInteract(container) || container.IsInUse()) return;
            var view = View(container); if (view == null || !view.IsValid()) return;
            // Null becomes empty and the text is trimmed. An empty result is sent and acts as a
            // reset.
            var n = (name ?? "").Trim();
            if (n.Length > Mathf.Clamp(DeadheimQolConfig.MaxLabelLength.Value, 1, 64)) return;
            view.InvokeRPC(RenameRpc, n);
        }
    }
}

[HarmonyPatch(typeof(Container), "Awake")]
internal static class NorlazoChestRenameRegistrationPatch
{ private static void Postfix(Container __instance) => NorlazoChestQol.RegisterRename(__instance); }

[HarmonyPatch(typeof(Container), "GetHoverText")]
internal static class NorlazoChestLabelHoverPatch
{
    /// <summary>
    /// Refreshing first means m_name matches the chest's current ZDO label before the original
    /// hover method runs.
    /// </summary>
    private static void Prefix(Container __instance) => NorlazoChestQol.UpdateLabel(__instance);
    private static void Postfix(Container __instance, ref string __result) => NorlazoChestQol.Hover(__instance, ref __result);
}

[HarmonyPatch(typeof(InventoryGui), "Update")]
internal static class NorlazoChestSortButtonPatch { private static void Postfix(InventoryGui __instance) => NorlazoChestQol.UpdateSortButton(__instance); }
