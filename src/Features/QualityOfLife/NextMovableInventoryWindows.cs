/*
 * Lets the player drag the player, container, crafting and info panels of InventoryGui with the
 * left mouse button while a configured modifier is held, and stores each position in config. A
 * Harmony postfix on InventoryGui.Update calls Tick every frame. Tick attaches to the GUI, which
 * captures native anchors and applies saved positions, then follows a drag across frames. The
 * parallel arrays share one index: 0 player, 1 container, 2 crafting, 3 info.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Brivovel.Features.QualityOfLife;

internal static class NextMovableInventoryWindows
{
    private static readonly RectTransform[] Panels = new RectTransform[4];
    private static readonly Vector2[] Originals = new Vector2[4];
    private static readonly Vector2[] OriginalMax = new Vector2[4];
    /// <summary>
    /// Holds the last anchor this code wrote for each panel. RestoreNative compares against it, so
    /// a panel whose anchors were changed elsewhere afterwards is left as it is.
    /// </summary>
    private static readonly Vector2[] Applied = new Vector2[4];
    private static readonly bool[] Touched = new bool[4];
    private static readonly List<RaycastResult> Hits = new(16);
    private static InventoryGui _gui;
    private static int _dragIndex = -1;
    private static Vector3 _previousMouse;
    private static bool _wasEnabled;

    private static BepInEx.Configuration.ConfigEntry<Vector2> Setting(int i) => i switch { 0 => NextQolConfig.PlayerWindowPosition, 1 => NextQolConfig.ContainerWindowPosition, 2 => NextQolConfig.CraftWindowPosition, _ => NextQolConfig.InfoWindowPosition };
    /// <summary>
    /// Crafting has no field on InventoryGui, so it is found as a child named Crafting under the
    /// player panel's parent.
    /// </summary>
    private static RectTransform Panel(InventoryGui gui, int i) => gui == null ? null : i == 0 ? gui.m_player : i == 1 ? gui.m_container : i == 2 ? gui.m_player != null && gui.m_player.parent != null ? gui.m_player.parent.Find("Crafting") as RectTransform : null : gui.m_infoPanel != null ? gui.m_infoPanel.GetComponent<RectTransform>() : null;
    internal static void Reset() { RestoreNative(); for (var i = 0; i < 4; i++) { Panels[i] = null; Touched[i] = false; } _gui = null; _dragIndex = -1; _wasEnabled = false; Hits.Clear(); }

    private static void RestoreNative() { for (var i = 0; i < 4; i++) if (Panels[i] != null && Touched[i] && Vector2.Distance(Panels[i].anchorMin, Applied[i]) < .0001f && Vector2.Distance(Panels[i].anchorMax, Applied[i]) < .0001f) { Panels[i].anchorMin = Originals[i]; Panels[i].anchorMax = OriginalMax[i]; } }
    private static void Attach(InventoryGui gui)
    {
        // Attaching again to the same GUI is skipped, so saved positions are applied once per GUI
        // instance. A new instance first restores and clears the old one through Reset.
        if (_gui == gui && Panels[0] != null) return;
        Reset(); _gui = gui;
        for (var i = 0; i < 4; i++)
        {
            Panels[i] = Panel(gui, i); if (Panels[i] == null) continue; Originals[i] = Panels[i].anchorMin; OriginalMax[i] = Panels[i].anchorMax;
            // A negative coordinate means no saved position, and the native anchors stay.
            // Otherwise both anchors collapse to the saved normalized point, for example (0.5,
            // 0.5) for the middle of the parent.
            var p = Setting(i).Value; if (p.x >= 0 && p.y >= 0) { Panels[i].anchorMin = Panels[i].anchorMax = p; Applied[i] = p; Touched[i] = true; }
        }
    }
    private static int FindPanelUnderMouse()
    {
        // Hits is a shared buffer and is cleared on every exit, so no references are kept between
        // calls.
        if (EventSystem.current == null) return -1; Hits.Clear(); var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
        try
        {
            EventSystem.current.RaycastAll(data, Hits);
            for (var h = 0; h < Hits.Count; h++)
            {
                // Only hits on objects named Bkg count, so clicks on slots or buttons inside a
                // panel do not start a drag.
                var t = Hits[h].gameObject != null ? Hits[h].gameObject.transform : null; if (t == null || t.name != "Bkg") continue;
                for (var i = 0; i < 4; i++) if (Panels[i] != null && (t == Panels[i] || t.IsChildOf(Panels[i]))) return i;
            }
            return -1;
        }
        finally { Hits.Clear(); }
    }
    internal static void Tick(InventoryGui gui)
    {
        if (gui == null) return; var enabled = NextQolConfig.MovableInventory != null && NextQolConfig.MovableInventory.Value;
        if (!enabled) { if (_wasEnabled) Reset(); return; } Attach(gui); _wasEnabled = true;
        if (!InventoryGui.IsVisible()) { StopDrag(); return; }
        if (!Input.GetMouseButton(0) || NextQolConfig.MoveWindowModifier == null || !NextQolConfig.MoveWindowModifier.Value.IsPressed()) { StopDrag(); return; }
        if (_dragIndex < 0)
        {
            // A drag can begin only on the frame of the press. If that press hit no panel,
            // _dragIndex stays -1 and nothing moves until the button is released and pressed
            // again.
            if (!Input.GetMouseButtonDown(0)) return; _dragIndex = FindPanelUnderMouse(); _previousMouse = Input.mousePosition; return;
        }
        // _previousMouse advances before the threshold check, so moves under 0.1 pixel are dropped
        // rather than added up.
        var mouse = Input.mousePosition; var delta = mouse - _previousMouse; _previousMouse = mouse; if (delta.sqrMagnitude < .01f || Panels[_dragIndex] == null) return;
        // Pixel movement is divided by the screen size to get anchor units. On a 1920-wide screen,
        // a 96-pixel move adds 0.05 to x. Max(1, …) keeps the divisor above zero.
        var p = Panels[_dragIndex]; var anchor = p.anchorMin + new Vector2(delta.x / Mathf.Max(1, Screen.width), delta.y / Mathf.Max(1, Screen.height));
        anchor.x = Mathf.Clamp01(anchor.x); anchor.y = Mathf.Clamp01(anchor.y); p.anchorMin = p.anchorMax = anchor; Applied[_dragIndex] = anchor; Touched[_dragIndex] = true;
    }
    /// <summary>
    /// The position is saved to config only once, when the drag ends, and only for a panel this
    /// code has positioned.
    /// </summary>
    private static void StopDrag() { if (_dragIndex < 0) return; if (Panels[_dragIndex] != null && Touched[_dragIndex]) Setting(_dragIndex).Value = Panels[_dragIndex].anchorMin; _dragIndex = -1; }
}

[HarmonyPatch(typeof(InventoryGui), "Update")] internal static class NorlazoMovableInventoryWindowsPatch { private static void Postfix(InventoryGui __instance) => NextMovableInventoryWindows.Tick(__instance); }
