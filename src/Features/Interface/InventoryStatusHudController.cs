/*
 * Shows a small on-screen panel with the local player's carried weight against carry limit and
 * used inventory slots against grid capacity. Update drives everything each frame: it hides the
 * panel when the feature is off or no player exists, builds the panel once a usable game font can
 * be found, then calls Sample at most four times a second. Sample caches the last shown values so
 * text is only rebuilt when a number changes. The icon sprites and textures are generated in code,
 * owned by this component and destroyed in Release.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brivovel.Features.Interface
{
    /// <summary>
    /// Unity component whose panel, icons and cached display values live only as long as this
    /// instance; Release tears them down so a later Update can rebuild from scratch.
    /// </summary>
    internal sealed class InventoryStatusHudController : MonoBehaviour
    {
        private RectTransform _panel;
        private CanvasGroup _group;
        private TextMeshProUGUI _weightText;
        private TextMeshProUGUI _slotsText;
        private float _nextSample;
        private float _nextFontAttempt;
        private bool _fontWarning;
        private Sprite _weightIcon;
        private Sprite _bagIcon;
        private Texture2D _weightTexture;
        private Texture2D _bagTexture;
        internal RectTransform LayoutPanel { get { return _panel; } }
        /// <summary>
        /// The -1 and int.MinValue starting values cannot match a real sample, so the first Sample
        /// after creation always writes both lines of text.
        /// </summary>
        private int _lastSlots = -1;
        private int _lastCapacity = -1;
        private int _lastWeightTenths = int.MinValue;
        private int _lastMaxWeightTenths = int.MinValue;
        private void Update()
        {
            // While the compatibility layer reports loaded, this component draws nothing and only
            // resets the shared service each frame.
            if (SeneaLUiCompatibility.IsLoaded) { InventoryStatusHudService.Reset(); return; }
            bool wanted = InventoryStatusHudConfig.Enabled != null && InventoryStatusHudConfig.Enabled.Value;
            Player player = Player.m_localPlayer;
            if (!wanted || player == null)
            {
                // Hides rather than destroys, so re-enabling the setting or a player spawning
                // reuses the same panel.
                if (_panel != null && _panel.gameObject.activeSelf) _panel.gameObject.SetActive(false);
                return;
            }
            if (_panel == null)
            {
                // Font lookup scans the whole HUD hierarchy, so failed attempts are retried at
                // most every 3 seconds, and the warning below is logged only once.
                if (Time.unscaledTime < _nextFontAttempt) return;
                _nextFontAttempt = Time.unscaledTime + 3f;
                TMP_FontAsset font = FindGameFont();
                if (font == null) { if (!_fontWarning) { _fontWarning = true; ModLog.DiagnosticInfo("Inventory HUD", "Waiting for a live Valheim TMP font."); } return; }
                CreatePanel(font);
            }
            // CreatePanel can return without building anything, so the panel is checked again
            // here.
            if (_panel == null) return;
            if (!_panel.gameObject.activeSelf) _panel.gameObject.SetActive(true);
            // Re-applied every frame so the panel never blocks pointer input meant for the game UI
            // beneath it.
            if (_group != null) _group.blocksRaycasts = false;
            if (Time.unscaledTime < _nextSample) return;
            _nextSample = Time.unscaledTime + 0.25f;
            // Sampling failures are logged once under a fixed key and swallowed; the panel keeps
            // the last text it showed.
            try { Sample(player); }
            catch (Exception ex) { ModLog.WarningOnce("norlazo-inventory-hud-sampling", "Inventory HUD could not read current inventory stats: " + ex.Message); }
        }

        /// <summary>
        /// Searches inactive HUD text too, skips fonts missing a material or atlas texture, and
        /// returns the first usable font whose name contains "norse" in any case, else the first
        /// usable font found, else null.
        /// </summary>
        private static TMP_FontAsset FindGameFont()
        {
            Hud hud = Hud.instance;
            if (hud == null) return null;
            TMP_Text[] texts = hud.GetComponentsInChildren<TMP_Text>(true);
            TMP_FontAsset fallback = null;
            for (int i = 0; i < texts.Length; i++)
            {
                TMP_FontAsset font = texts[i] != null ? texts[i].font : null;
                if (font == null || font.material == null || font.atlasTexture == null) continue;
                if (fallback == null) fallback = font;
                if (font.name.IndexOf("norse", StringComparison.OrdinalIgnoreCase) >= 0) return font;
            }
            return fallback;
        }

        /// <summary>
        /// Builds the object tree while the root is inactive and activates it only after layout is
        /// applied. The root is anchored and pivoted at the HUD's bottom-left corner, so the
        /// configured position is an offset from that corner.
        /// </summary>
        private void CreatePanel(TMP_FontAsset font)
        {
            Hud hud = Hud.instance;
            if (hud == null || font == null) return;
            GameObject root = new GameObject("NORLAZO_InventoryStatusHUD", typeof(RectTransform), typeof(CanvasGroup), typeof(Image));
            root.SetActive(false);
            root.transform.SetParent(hud.transform, false);
            _panel = root.GetComponent<RectTransform>();
            _panel.anchorMin = _panel.anchorMax = new Vector2(0f, 0f);
            _panel.pivot = new Vector2(0f, 0f);
            _panel.sizeDelta = new Vector2(174f, 55f);
            _group = root.GetComponent<CanvasGroup>(); _group.alpha = 1f; _group.blocksRaycasts = false; _group.interactable = true;
            Image bg = root.GetComponent<Image>(); bg.color = new Color(0.06f, 0.075f, 0.09f, 0.72f); bg.raycastTarget = true;
            _weightIcon = CreateIcon(true, out _weightTexture);
            _bagIcon = CreateIcon(false, out _bagTexture);
            // Children hang from the panel's top-left: each icon sits 1 pixel above its text row
            // (-5 against -4, -30 against -29), with icons at x 7 and text starting at x 35.
            AddImage(root.transform, "WeightIcon", _weightIcon, -5f);
            AddImage(root.transform, "SlotsIcon", _bagIcon, -30f);
            _weightText = AddText(root.transform, "WeightValue", font, -4f);
            _slotsText = AddText(root.transform, "SlotsValue", font, -29f);
            // Resets the change-detection cache because a fresh panel has empty text.
            _lastSlots = -1; _lastCapacity = -1; _lastWeightTenths = int.MinValue; _lastMaxWeightTenths = int.MinValue;
            ApplyConfiguredLayout();
            root.SetActive(true);
            // Zero makes the very next Update sample immediately instead of waiting up to 0.25 s.
            _nextSample = 0f;
        }

        /// <summary>
        /// Configures the label while inactive, then activates it; raycastTarget is off so text
        /// never catches clicks.
        /// </summary>
        private static TextMeshProUGUI AddText(Transform parent, string name, TMP_FontAsset font, float y)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(35f, y);
            rt.sizeDelta = new Vector2(133f, 24f);
            TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
            tmp.font = font;
            if (font.material != null) tmp.fontSharedMaterial = font.material;
            tmp.fontSize = 17f;
            tmp.color = Color.white;
            tmp.alignment = TextAlignmentOptions.Left;
            tmp.raycastTarget = false;
            tmp.text = "";
            go.SetActive(true);
            return tmp;
        }

        private static void AddImage(Transform parent, string name, Sprite sprite, float y)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(7f, y);
            rt.sizeDelta = new Vector2(23f, 23f);
            Image image = go.GetComponent<Image>();
            image.sprite = sprite;
            // The icon pixels are white, so this tint alone sets their displayed colour.
            image.color = new Color(0.92f, 0.78f, 0.47f, 1f);
            image.raycastTarget = false;
        }

        /// <summary>
        /// Does nothing if the player has no inventory. Weights are compared in tenths to match the
        /// "0.#" display: 12.34 kg gives key 123, so a change to 12.36 (key 124) rewrites the text
        /// as "12.4 / …", while 12.33 leaves it untouched.
        /// </summary>
        private void Sample(Player player)
        {
            Inventory inventory = player.GetInventory();
            if (inventory == null) return;
            float weight = Mathf.Max(0f, inventory.GetTotalWeight());
            float maxWeight = Mathf.Max(0f, player.GetMaxCarryWeight());
            // Counts item stacks held, not summed stack sizes, against the width × height grid.
            int slots = inventory.GetAllItems().Count;
            int capacity = Mathf.Max(0, inventory.GetWidth() * inventory.GetHeight());
            int weightKey = Mathf.RoundToInt(weight * 10f);
            int maxWeightKey = Mathf.RoundToInt(maxWeight * 10f);
            if (weightKey != _lastWeightTenths || maxWeightKey != _lastMaxWeightTenths)
            {
                _lastWeightTenths = weightKey; _lastMaxWeightTenths = maxWeightKey;
                _weightText.text = weight.ToString("0.#", CultureInfo.CurrentCulture) + " / " + maxWeight.ToString("0.#", CultureInfo.CurrentCulture) + " kg";
            }
            if (slots != _lastSlots || capacity != _lastCapacity)
            {
                _lastSlots = slots; _lastCapacity = capacity;
                _slotsText.text = slots.ToString(CultureInfo.CurrentCulture) + " / " + capacity.ToString(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Does nothing until the panel exists. Scale is clamped to 0.5–2.5, so a configured 3
        /// becomes 2.5.
        /// </summary>
        internal void ApplyConfiguredLayout()
        {
            if (_panel == null || InventoryStatusHudConfig.PositionX == null) return;
            float x = InventoryStatusHudConfig.PositionX.Value, y = InventoryStatusHudConfig.PositionY.Value;
            // An exact configured position of (34, -238) is replaced by (160, 112) before being
            // applied.
            if (Mathf.Approximately(x, 34f) && Mathf.Approximately(y, -238f)) { x = 160f; y = 112f; }
            _panel.anchoredPosition = new Vector2(x, y);
            _panel.localScale = Vector3.one * Mathf.Clamp(InventoryStatusHudConfig.Scale.Value, 0.5f, 2.5f);
        }

        /// <summary>
        /// Safe to call repeatedly, since every destroy is null-checked and the fields are cleared;
        /// after it, Update will build a new panel.
        /// </summary>
        internal void Release()
        {
            SeneaLApiHudBridge.Remove("InventoryStatus");
            if (_panel != null) UnityEngine.Object.Destroy(_panel.gameObject);
            _panel = null;
            if (_weightIcon != null) UnityEngine.Object.Destroy(_weightIcon);
            if (_bagIcon != null) UnityEngine.Object.Destroy(_bagIcon);
            if (_weightTexture != null) UnityEngine.Object.Destroy(_weightTexture);
            if (_bagTexture != null) UnityEngine.Object.Destroy(_bagTexture);
            _weightIcon = _bagIcon = null; _weightTexture = _bagTexture = null;
        }

        private void OnDestroy() { Release(); }

        /// <summary>
        /// Draws strokes into a zeroed 32×32 buffer, leaving every untouched pixel fully
        /// transparent. Unity reads the array row by row from the bottom, so y 5 sits near the
        /// bottom edge of the icon.
        /// </summary>
        private static Sprite CreateIcon(bool weight, out Texture2D texture)
        {
            Color32[] pixels = new Color32[32 * 32];
            Color32 ink = new Color32(255, 255, 255, 255);
            if (weight)
            {
                Line(pixels, 16, 5, 16, 25, ink); Line(pixels, 7, 23, 25, 23, ink); Line(pixels, 12, 5, 20, 5, ink);
                Line(pixels, 5, 20, 27, 20, ink); Line(pixels, 9, 20, 5, 11, ink); Line(pixels, 9, 20, 13, 11, ink);
                Line(pixels, 23, 20, 19, 11, ink); Line(pixels, 23, 20, 27, 11, ink); Line(pixels, 4, 11, 14, 11, ink); Line(pixels, 18, 11, 28, 11, ink);
            }
            else
            {
                Line(pixels, 8, 6, 8, 23, ink); Line(pixels, 24, 6, 24, 23, ink); Line(pixels, 8, 6, 24, 6, ink);
                Line(pixels, 8, 23, 24, 23, ink); Line(pixels, 13, 23, 13, 27, ink); Line(pixels, 13, 27, 19, 27, ink); Line(pixels, 19, 27, 19, 23, ink);
                Line(pixels, 10, 10, 22, 10, ink); Line(pixels, 10, 15, 22, 15, ink);
            }
            texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            // Apply with makeNoLongerReadable set uploads the pixels and drops the CPU copy; the
            // texture is kept through the out parameter so Release can destroy it.
            texture.SetPixels32(pixels); texture.filterMode = FilterMode.Bilinear; texture.wrapMode = TextureWrapMode.Clamp; texture.Apply(false, true);
            return Sprite.Create(texture, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// Bresenham line walk, writing only pixels inside the 32×32 grid. For (16,5) to (16,25):
        /// dx 0, dy -20, err -20; each pass e2 is -40, which fails e2 &gt;= dy but passes e2 &lt;=
        /// dx, so only y steps, giving 21 pixels in one column.
        /// </summary>
        private static void Line(Color32[] pixels, int x0, int y0, int x1, int y1, Color32 ink)
        {
            int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0), sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1, err = dx + dy;
            while (true)
            {
                if (x0 >= 0 && x0 < 32 && y0 >= 0 && y0 < 32) pixels[y0 * 32 + x0] = ink;
                if (x0 == x1 && y0 == y1) break;
                int e2 = err * 2;
                if (e2 >= dy) { err += dy; x0 += sx; }
                if (e2 <= dx) { err += dx; y0 += sy; }
            }
        }
    }
}
