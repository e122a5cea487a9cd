/*
 * Every 0.2 s of unscaled time, shows the player's rounded world coordinates under the minimap.
 * While the large map is open, it also shows them there together with the world point under the
 * cursor. Text objects are built under the minimap's "small" and "large" roots, located by trying
 * several HUD paths, and missing roots are searched for again every 2 s. The small text is
 * registered with SeneaLApiHudBridge under "MapCoordinates" when a HUD provider exists. Lines are
 * rebuilt only when the rounded coordinates change, and Apply writes to TextMeshPro only on a
 * difference. Reset destroys both texts and clears the cached lines.
 */
using System;
using System.Reflection;
using Brivovel.Core.Compatibility;
using TMPro;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife
{
    internal static class NextMapCoordinateOverlay
    {
    /// <summary>
    /// Minimap.ScreenToWorldPoint(Vector3) is found by reflection. Tick tries once to bind it to a
    /// fast delegate and otherwise uses Invoke.
    /// </summary>
    private static readonly MethodInfo ScreenToWorld = AccessTools.Method(typeof(Minimap), "ScreenToWorldPoint", new[] { typeof(Vector3) });
    private static Func<Minimap, Vector3, Vector3> _screenToWorldFast;
    /// <summary>
    /// Reset does not clear _bindingAttempted, so the delegate is bound at most once. _cursorFailed
    /// stops cursor lookups after an exception until Reset.
    /// </summary>
    private static bool _bindingAttempted, _cursorFailed;
    private static float _nextSmallDiscovery, _nextLargeDiscovery;
    private static string _playerLine = "";
    private static string _cursorLine = "";
    private static string _largePlayerLine = "";
    private static string _largeCursorLine = "";
    private static string _largeLine = "";
        private static Minimap _map;
        private static Hud _hud;
        private static TextMeshProUGUI _smallText;
        private static TextMeshProUGUI _largeText;
        private static float _nextUpdate;
        private static bool _hasPlayer, _hasCursor;
        private static Vector3Int _playerPos, _cursorPos;

        /// <summary>
        /// Exposes the small text's rect for layout. It is null until that text has been created.
        /// </summary>
        internal static RectTransform LayoutPanel { get { return _smallText != null ? _smallText.rectTransform : null; } }

        internal static void Reset()
        {
            SeneaLApiHudBridge.Remove("MapCoordinates");
            if (_smallText != null) UnityEngine.Object.Destroy(_smallText.gameObject);
            if (_largeText != null) UnityEngine.Object.Destroy(_largeText.gameObject);
            _smallText = null; _largeText = null; _map = null; _hud = null; _nextLargeDiscovery = _nextSmallDiscovery = _nextUpdate = 0f; _hasPlayer = _hasCursor = false;
            _cursorFailed = false; _largeLine = _largeCursorLine = _largePlayerLine = _playerLine = _cursorLine = ""; 
        }
        private static RectTransform FindMapRoot(string name)
        {
            Transform t = _hud.transform;
            // The first path that resolves wins. The last option looks the name up directly under
            // the minimap's own transform.
            return (t.Find("hudroot/MiniMap/" + name) ??
                    t.Find("MiniMap/" + name) ??
                    t.Find("HUD/hudroot/MiniMap/" + name) ??
                    _map.transform.Find(name)) as RectTransform;
        }
        private static TextMeshProUGUI Create(RectTransform root, string name, float y, int height)
        {
            if (root == null) return null;
            // The template only supplies the font and material. Inactive children are included,
            // and any TMP text on the HUD is the fallback.
            TMP_Text template = root.GetComponentInChildren<TMP_Text>(true);
            if (template == null || template.font == null)
                template = _hud.GetComponentInChildren<TMP_Text>(true);
            if (template == null || template.font == null) return null;

            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(root, false);
            var rt = (RectTransform)go.transform;
            // Anchored to the root's bottom-right corner with a top-right pivot. So y -5 places
            // the small text's top edge 5 units below the root, and y 48 lifts the large text's
            // top 48 units above its bottom.
            rt.anchorMin = rt.anchorMax = new Vector2(1f, 0f);
            rt.pivot = new Vector2(1f, 1f);
            rt.anchoredPosition = new Vector2(0f, y);
            rt.sizeDelta = new Vector2(290f, height);

            var text = go.AddComponent<TextMeshProUGUI>();
            text.font = template.font;
            text.fontSharedMaterial = template.fontSharedMaterial;
            text.color = Color.white;
            text.alignment = TextAlignmentOptions.TopRight;
            text.raycastTarget = false;
            text.enableWordWrapping = false;
            text.richText = false;
            text.text = "";
            go.SetActive(true);
            return text;
        }
        internal static void Tick()
        {
            // Throttles all the work below, including discovery and the coordinate math, to five
            // times a second.
            if (Time.unscaledTime < _nextUpdate) return;
            _nextUpdate = Time.unscaledTime + 0.2f;
            Player player = Player.m_localPlayer;
            Minimap map = Minimap.instance;
            Hud hud = Hud.instance;
            if (player == null || map == null || hud == null || NextQolConfig.MapCoordinates == null || !NextQolConfig.MapCoordinates.Value)
            {
                // Resets only when something has been created, so a disabled feature does not call
                // the bridge's Remove on every tick.
                if (_smallText != null || _largeText != null) Reset();
                return;
            }

            if (_map != map || _hud != hud)
            {
                // Sets the throttle again because Reset zeroed _nextUpdate.
                Reset(); _map = map; _hud = hud; _nextUpdate = Time.unscaledTime + 0.2f;
            }
            // If the small root or a font template is missing, the search is repeated every 2 s.
            if (_smallText == null && Time.unscaledTime >= _nextSmallDiscovery)
            {
                _nextSmallDiscovery = Time.unscaledTime + 2f;
                _smallText = Create(FindMapRoot("small"), "NORLAZO_MapCoordinates", -5f, 28);
                if (_smallText != null && SeneaLApiHudBridge.HasHudProvider)
                    SeneaLApiHudBridge.Register("MapCoordinates", "Map Coordinates", _smallText.rectTransform);
            }
            // The large text is searched for only while the large map is open.
            if (_largeText == null && Minimap.IsOpen() && Time.unscaledTime >= _nextLargeDiscovery)
            {
                _nextLargeDiscovery = Time.unscaledTime + 2f;
                _largeText = Create(FindMapRoot("large"), "NORLAZO_LargeMapCoordinates", 48f, 48);
            }

            Vector3 playerPosition = player.transform.position;
            // Each axis is rounded to the nearest integer. For example, (12.6, 30.2, -7.7) gives
            // "X: 13  Y: 30  Z: -8".
            var newPlayerPos = new Vector3Int(Mathf.RoundToInt(playerPosition.x), Mathf.RoundToInt(playerPosition.y), Mathf.RoundToInt(playerPosition.z));
            if (NextQolConfig.ShowPlayerCoords != null && NextQolConfig.ShowPlayerCoords.Value)
            {
                // The string is rebuilt only when the rounded position moves or after the line was
                // cleared.
                if (!_hasPlayer || newPlayerPos != _playerPos)
                {
                    _playerPos = newPlayerPos; _hasPlayer = true;
                    _playerLine = "X: " + newPlayerPos.x + "  Y: " + newPlayerPos.y + "  Z: " + newPlayerPos.z;
                }
            }
            else { _hasPlayer = false; _playerLine = ""; }

            bool largeOpen = Minimap.IsOpen();
            if (largeOpen && NextQolConfig.ShowCursorCoords != null && NextQolConfig.ShowCursorCoords.Value && !_cursorFailed)
            {
                if (!_bindingAttempted)
                {
                    _bindingAttempted = true;
                    if (ScreenToWorld != null)
                    {
                        // Builds an open-instance delegate that takes the map as its first
                        // argument. Passing false returns null instead of throwing when the
                        // signature does not match.
                        try { _screenToWorldFast = Delegate.CreateDelegate(typeof(Func<Minimap, Vector3, Vector3>), ScreenToWorld, false) as Func<Minimap, Vector3, Vector3>; }
                        catch (Exception) { _screenToWorldFast = null; }
                    }
                }
                if (_screenToWorldFast != null || ScreenToWorld != null)
                {
                    try
                    {
                        // Any exception here turns cursor coordinates off until Reset.
                        Vector3 world = _screenToWorldFast != null
                            ? _screenToWorldFast(map, Input.mousePosition)
                            : (Vector3)ScreenToWorld.Invoke(map, new object[] { Input.mousePosition });
                        // Y is set to 0 because only X and Z are shown for the cursor.
                        var newCursor = new Vector3Int(Mathf.RoundToInt(world.x), 0, Mathf.RoundToInt(world.z));
                        if (!_hasCursor || newCursor != _cursorPos)
                        {
                            _cursorPos = newCursor; _hasCursor = true;
                            _cursorLine = "Cursor X: " + newCursor.x + "  Z: " + newCursor.z;
                        }
                    }
                    catch (Exception) { _cursorFailed = true; _hasCursor = false; _cursorLine = ""; }
                }
            }
            else { _hasCursor = false; _cursorLine = ""; }

            // The configured font size is clamped to between 10 and 24.
            int size = Mathf.Clamp(NextQolConfig.MapCoordinatesFontSize.Value, 10, 24);
            Apply(_smallText, _playerLine, size);
            // The condition is true only when the small text's active state needs to flip.
            if (_smallText != null && _smallText.gameObject.activeSelf == largeOpen)
                _smallText.gameObject.SetActive(!largeOpen); // never show two map overlays simultaneously
            if (_largeText != null)
            {
                if (_largePlayerLine != _playerLine || _largeCursorLine != _cursorLine)
                {
                    _largePlayerLine = _playerLine; _largeCursorLine = _cursorLine;
                    // Empty lines are skipped, so with both present the large text shows the
                    // player line above the cursor line.
                    _largeLine = _playerLine.Length == 0 ? _cursorLine : _cursorLine.Length == 0 ? _playerLine : _playerLine + "\n" + _cursorLine;
                }
                Apply(_largeText, _largeLine, size);
            }
        }
        private static void Apply(TextMeshProUGUI text, string value, int size)
        {
            if (text == null) return;
            // Writes only on change to avoid marking the TextMeshPro text dirty on every tick.
            if (text.fontSize != size) text.fontSize = size;
            if (text.text != value) text.text = value;
        }
    }
}
