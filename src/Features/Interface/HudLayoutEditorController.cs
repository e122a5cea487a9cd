/*
 * Lets the player move and rescale HUD panels at runtime through a mouse-driven overlay, and
 * reapplies saved layouts to the built-in panels every frame while the overlay is closed.
 * LateUpdate drives everything: it toggles the editor on the configured key, calls
 * ApplyNativeLayout while closed, and while open runs Refresh (panel discovery), HandleInput
 * (edits the selected part's X, Y and Scale) and then Apply on each part. Native parts store
 * offsets from positions captured at discovery, while the notification and inventory parts store
 * absolute anchored positions. SavePending pushes edits into config entries through Commit and
 * saves the config file, and OnGUI draws outlines plus a label palette whose cells PaletteRect
 * also uses for click tests.
 */
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.UI;

namespace Brivovel.Features.Interface;

/// <summary>
/// The high execution order makes Unity run this LateUpdate after scripts with lower order, so the
/// positions written here come after theirs within the same frame.
/// </summary>
[DefaultExecutionOrder(32000)]
internal sealed class HudLayoutEditorController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake from the same GameObject; LateUpdate closes the editor unless this is also the
    /// current Hud.instance.
    /// </summary>
    private Hud? _hud;
    private bool _open;
    private bool _dragging;
    /// <summary>
    /// Set by SavePending when any part commits, and cleared once the config has been saved.
    /// </summary>
    private bool _dirtyConfig;
    /// <summary>
    /// Captured in Open before the cursor is freed, and restored by Close unless a menu or the
    /// sleep vote UI is showing.
    /// </summary>
    private CursorLockMode _previousLock;
    private bool _previousCursorVisible;
    internal bool IsEditing => _open;
    /// <summary>
    /// True only while the notification part is selected and Adjusting, which BeginDrag sets and
    /// SavePending or mouse release clears.
    /// </summary>
    internal bool IsEditingNotifications => _open && _selected is { IsNotification: true, Adjusting: true };
    /// <summary>
    /// A part's index here is also its palette cell index, so list order decides palette layout.
    /// </summary>
    private readonly System.Collections.Generic.List<Part> _parts = new(10);
    /// <summary>
    /// Shared buffer that ScreenRect refills through GetWorldCorners for each rect, so its contents
    /// are only meaningful right after that call.
    /// </summary>
    private static readonly Vector3[] ScreenCorners = new Vector3[4];
    /// <summary>
    /// One editable panel: one or more RectTransforms moved together, its saved X/Y/Scale and the
    /// baseline captured when it was added.
    /// </summary>
    private sealed class Part
    {
        internal string Id = null!;
        internal string Title = null!;
        /// <summary>
        /// Rects[0] is Main; OriginalPositions and OriginalScales are parallel arrays filled by
        /// Add.
        /// </summary>
        internal RectTransform[] Rects = null!;
        internal Vector2[] OriginalPositions = null!;
        internal Vector3[] OriginalScales = null!;
        /// <summary>
        /// The first rect's original position; scaling spreads every rect away from this point.
        /// </summary>
        internal Vector2 OriginalPivot;
        /// <summary>
        /// Config descriptor with X, Y and Scale entries; null for the notification and inventory
        /// parts.
        /// </summary>
        internal HudLayoutConfig.Placement? Native;
        internal bool IsNotification, IsInventory;
        /// <summary>
        /// For native parts an offset from the baseline (0, 0, 1 means untouched); for the other
        /// two the absolute anchored position and scale.
        /// </summary>
        internal float X, Y, Scale;
        /// <summary>
        /// Dirty marks edits not yet committed. Adjusting lets Apply write the notification or
        /// inventory panel while it is being dragged.
        /// </summary>
        internal bool Dirty, Adjusting;
        /// <summary>
        /// Whether a non-identity layout is currently on the rects, so a return to identity still
        /// gets written back once.
        /// </summary>
        internal bool HasAppliedLayout;
        internal bool IsValid => Rects != null && Rects.Length > 0 && Rects[0] != null;
        internal RectTransform? Main => IsValid ? Rects[0] : null;
        /// <summary>
        /// Native parts read their entries; notification and inventory parts use fixed fallbacks
        /// when an entry is missing; a part of neither kind keeps its current values.
        /// </summary>
        internal void ReadConfig()
        {
            if (Native != null) { X = Native.X.Value; Y = Native.Y.Value; Scale = Native.Scale.Value; return; }
            if (IsNotification)
            {
                X = QualityOfLifeConfig.NotificationStackX != null ? QualityOfLifeConfig.NotificationStackX.Value : 24f;
                Y = QualityOfLifeConfig.NotificationStackY != null ? QualityOfLifeConfig.NotificationStackY.Value : -160f;
                Scale = QualityOfLifeConfig.NotificationStackScale != null ? QualityOfLifeConfig.NotificationStackScale.Value : 1f;
            }
            else if (IsInventory)
            {
                X = InventoryStatusHudConfig.PositionX != null ? InventoryStatusHudConfig.PositionX.Value : 160f;
                Y = InventoryStatusHudConfig.PositionY != null ? InventoryStatusHudConfig.PositionY.Value : 112f;
                Scale = InventoryStatusHudConfig.Scale != null ? InventoryStatusHudConfig.Scale.Value : 1f;
            }
        }
        /// <summary>
        /// Native parts transform every rect relative to its baseline; notification and inventory
        /// parts set Main to absolute values only while dirty or being adjusted.
        /// </summary>
        internal void Apply()
        {
            if (!IsValid) return;
            if (!IsNotification && !IsInventory)
            {
                // An untouched part (0, 0, 1) that never had a layout is skipped, so the panel
                // keeps whatever the game gives it; the first identity pass after a real layout
                // restores the baseline and then stops further writes.
                var isIdentity = Mathf.Approximately(X, 0f) && Mathf.Approximately(Y, 0f) && Mathf.Approximately(Scale, 1f);
                if (isIdentity && !HasAppliedLayout) return;
                HasAppliedLayout = !isIdentity;
                for (var i = 0; i < Rects.Length; i++)
                {
                    if (Rects[i] == null) continue;
                    // Scales about the pivot, then offsets. Example: original (100, 50), pivot
                    // (80, 50), X=10, Y=0, Scale=1.5 gives 100+10+20*0.5 = 120 for x and 50 for y.
                    var position = OriginalPositions[i] + new Vector2(X, Y) + (OriginalPositions[i] - OriginalPivot) * (Scale - 1f);
                    // Assigning only when the value differs leaves the rect untouched on frames
                    // where nothing changed.
                    if (Rects[i].anchoredPosition != position) Rects[i].anchoredPosition = position;
                    // The original scale is multiplied rather than replaced, so rects that started
                    // at a non-unit scale keep their proportions.
                    var newScale = OriginalScales[i] * Scale;
                    if (Rects[i].localScale != newScale) Rects[i].localScale = newScale;
                }
                return;
            }
            if (!Dirty && !Adjusting) return; // native owner moves its own panel for free
            // Unlike native parts this ignores the baseline: X/Y become the anchored position and
            // Scale a uniform local scale.
            var rect = Main!; var absolutePosition = new Vector2(X, Y);
            if (rect.anchoredPosition != absolutePosition) rect.anchoredPosition = absolutePosition;
            var scale = Vector3.one * Scale;
            if (rect.localScale != scale) rect.localScale = scale;
        }
        /// <summary>
        /// Writes the values back to config only when Dirty. Turning off auto positioning makes the
        /// notification stack use the stored X/Y from then on.
        /// </summary>
        internal void Commit()
        {
            // Dirty is cleared before the writes, so a second call does nothing until a new edit.
            if (!Dirty) return; Dirty = false;
            if (Native != null) { Native.X.Value = X; Native.Y.Value = Y; Native.Scale.Value = Scale; }
            else if (IsNotification)
            {
                if (QualityOfLifeConfig.NotificationStackAutoPosition != null) QualityOfLifeConfig.NotificationStackAutoPosition.Value = false;
                if (QualityOfLifeConfig.NotificationStackX != null) QualityOfLifeConfig.NotificationStackX.Value = X;
                if (QualityOfLifeConfig.NotificationStackY != null) QualityOfLifeConfig.NotificationStackY.Value = Y;
                if (QualityOfLifeConfig.NotificationStackScale != null) QualityOfLifeConfig.NotificationStackScale.Value = Scale;
            }
            else if (IsInventory)
            {
                if (InventoryStatusHudConfig.PositionX != null) InventoryStatusHudConfig.PositionX.Value = X;
                if (InventoryStatusHudConfig.PositionY != null) InventoryStatusHudConfig.PositionY.Value = Y;
                if (InventoryStatusHudConfig.Scale != null) InventoryStatusHudConfig.Scale.Value = Scale;
            }
        }
    }
    private GUIStyle? _boxStyle;
    private GUIStyle? _paletteStyle;
    private GUIStyle? _selectedPaletteStyle;
    private Part? _selected;
    private GameObject? _inputShield;
    private const float PaletteCellWidth = 132f;
    private const float PaletteCellHeight = 29f;
    private const float PaletteCellGap = 5f;
    private const float PaletteTop = 79f;
    private Vector2 _startPointer, _startOffset;
    private float _nextDiscover;
    /// <summary>
    /// Cached once; everything later checks it against Hud.instance before acting.
    /// </summary>
    private void Awake() { _hud = GetComponent<Hud>(); }
    private void LateUpdate()
    {
        // Any of these conditions closes the editor (a no-op when already closed), which also
        // saves pending edits and restores the cursor.
        if (Core.Launch.IsDedicatedServer() || _hud == null || Hud.instance != _hud || Player.m_localPlayer == null || !_hud.isActiveAndEnabled) { Close(); return; }
        // Falls back to PageUp when the entry is missing; KeyCode.None disables the toggle.
        var key = HudLayoutConfig.EditorKey != null ? HudLayoutConfig.EditorKey.Value : KeyCode.PageUp;
        if (key != KeyCode.None && Input.GetKeyDown(key) && CanEdit()) { if (_open) Close(); else Open(); }
        // While closed only native parts are reapplied; the notification and inventory panels are
        // left to the services that own them.
        if (!_open) { ApplyNativeLayout(); return; }
        // Escape or any blocking UI closes, which commits and saves.
        if (Input.GetKeyDown(KeyCode.Escape) || !CanEdit()) { Close(); return; }
        // Re-asserted every frame while open, so the pointer stays free for dragging even if the
        // cursor state is changed elsewhere.
        if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
        if (!Cursor.visible) Cursor.visible = true;
        Refresh(); HandleInput();
        foreach (var part in _parts) if (part.IsValid) part.Apply();
    }
    /// <summary>
    /// False while the console, text input, menu, sleep vote or inventory UI is visible; an
    /// exception from the inventory check also counts as not editable.
    /// </summary>
    private static bool CanEdit()
    {
        if (Player.m_localPlayer == null || Hud.instance == null || Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible() || SleepVoteUiService.Visible) return false;
        if (InventoryGui.instance != null) { try { if (InventoryGui.IsVisible()) return false; } catch { return false; } }
        return true;
    }
    /// <summary>
    /// Cursor state is stored before it is changed so Close can restore it; forced discovery fills
    /// the palette on the first open frame.
    /// </summary>
    private void Open()
    {
        _previousLock = Cursor.lockState; _previousCursorVisible = Cursor.visible;
        EnsureInputShield();
        if (_inputShield != null) _inputShield.SetActive(true);
        _open = true; _selected = null; _dragging = false; Refresh(force: true);
        Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
    }
    private void Close()
    {
        // Only an open editor has anything to save or restore, so repeated calls are harmless.
        if (!_open) return;
        _dragging = false; SavePending();
        if (_inputShield != null) _inputShield.SetActive(false);
        _open = false; _selected = null;
        // When a menu or the sleep vote UI is up, the cursor is left as is for that UI.
        if (!Menu.IsVisible() && !SleepVoteUiService.Visible) { Cursor.lockState = _previousLock; Cursor.visible = _previousCursorVisible; }
    }
    /// <summary>
    /// Creates, once, a transparent full-screen Image under the Hud; as a raycast target placed
    /// last among its siblings it catches UI clicks above the HUD elements while editing. It stays
    /// inactive until Open.
    /// </summary>
    private void EnsureInputShield()
    {
        if (_inputShield != null || _hud == null) return;
        _inputShield = new GameObject("NORLAZO_HudLayoutInputShield", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        _inputShield.SetActive(false);
        _inputShield.transform.SetParent(_hud.transform, false);
        var rect = (RectTransform)_inputShield.transform;
        rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.pivot = new Vector2(0.5f, 0.5f);
        rect.offsetMin = Vector2.zero; rect.offsetMax = Vector2.zero;
        var image = _inputShield.GetComponent<Image>(); image.color = Color.clear; image.raycastTarget = true;
        rect.SetAsLastSibling();
    }

    /// <summary>
    /// Commits every dirty part and clears Adjusting on all of them; the config file is written
    /// only if something was committed. Save errors are swallowed so editing carries on.
    /// </summary>
    private void SavePending()
    {
        foreach (var part in _parts) { if (part.Dirty) { part.Commit(); _dirtyConfig = true; } part.Adjusting = false; }
        if (!_dirtyConfig) return;
        _dirtyConfig = false;
        if (Core.Launch.Instance != null) { try { Core.Launch.Instance.Config.Save(); } catch (System.Exception) { } }
    }

    /// <summary>
    /// Resolves a path relative to the HUD root: directly when hud is named hudroot, then three
    /// candidate prefixes under hud, then the first ancestor named HUD or hudroot within four
    /// levels. Returns null when none is found.
    /// </summary>
    private static Transform? FindInHud(Transform? hud, string path)
    {
        if (hud == null) return null;
        if (hud.name == "hudroot") return hud.Find(path);
        var found = hud.Find("hudroot/" + path) ?? hud.Find(path) ?? hud.Find("HUD/hudroot/" + path);
        if (found != null) return found;
        var parent = hud.parent;
        for (var depth = 0; depth < 4 && parent != null; parent = parent.parent, depth++)
        {
            // The search ends at the first matching ancestor, even if the path is not under it.
            if (parent.name == "HUD" || parent.name == "hudroot")
                return parent.name == "HUD" ? parent.Find("hudroot/" + path) : parent.Find(path);
        }
        return null;
    }

    /// <summary>
    /// Resolves each path, skipping missing ones, non-RectTransforms and duplicates, so the result
    /// may be shorter than paths or empty. Order follows paths, so the first found path becomes
    /// Main and the pivot.
    /// </summary>
    private static RectTransform[] Collect(Transform hud, params string[] paths)
    {
        var list = new System.Collections.Generic.List<RectTransform>();
        foreach (var path in paths)
        {
            var rect = FindInHud(hud, path) as RectTransform;
            if (rect != null && !list.Contains(rect)) list.Add(rect);
        }
        return list.ToArray();
    }
    private void Refresh(bool force = false)
    {
        // Discovery runs at most every two seconds of unscaled time unless forced.
        if (!force && Time.unscaledTime < _nextDiscover) return;
        _nextDiscover = Time.unscaledTime + 2f;

        foreach (var descriptor in HudLayoutConfig.Native)
        {
            // These panels are created by other features; a part is rebuilt when the rect instance
            // changes and removed when the rect is gone.
            if (descriptor.Id is "ExtraSkillsXP" or "MapCoordinates")
            {
                RectTransform? external = descriptor.Id == "MapCoordinates"
                    ? Brivovel.Features.QualityOfLife.NextMapCoordinateOverlay.LayoutPanel
                    : ExternalHudLayoutRegistry.ExtraSkillsXp;
                if (external != null && _parts.Find(p => p.Id == descriptor.Id && p.IsValid && p.Main == external) == null)
                {
                    _parts.RemoveAll(p => p.Id == descriptor.Id);
                    Add(new Part { Id = descriptor.Id, Title = descriptor.Label, Rects = new[] { external }, Native = descriptor });
                }
                else if (external == null) _parts.RemoveAll(p => p.Id == descriptor.Id);
                continue;
            }

            // A valid part is never rebuilt, because capturing the baseline again would take
            // positions that already include the applied offset.
            if (_parts.Find(p => p.Id == descriptor.Id && p.IsValid) != null) continue;
            string[] paths = descriptor.Id switch
            {
                "Health" => new[] { "healthpanel/Health", "healthpanel/healthicon", "healthpanel/darken" },
                "Food" => new[] { "healthpanel/Food", "healthpanel/FoodText", "healthpanel/foodicon", "healthpanel/foodicon (1)", "healthpanel/food2", "healthpanel/food1", "healthpanel/food0" },
                "Stamina" => new[] { "staminapanel" },
                "Eitr" => new[] { "eitrpanel" },
                "Adrenaline" => new[] { "adrenalinepanel" },
                "GuardianPower" => new[] { "GuardianPower" },
                "StatusEffects" => new[] { "StatusEffects" },
                "SmallMinimap" => new[] { "MiniMap/small" },
                _ => null!
            };
            // Unknown ids map to null and are skipped.
            if (paths == null) continue;
            var rects = Collect(transform, paths);
            if (rects.Length == 0) continue;
            _parts.RemoveAll(p => p.Id == descriptor.Id);
            Add(new Part { Id = descriptor.Id, Title = descriptor.Label, Rects = rects, Native = descriptor });
        }
        // The notification and inventory parts are only discovered while the editor is open.
        if (!_open) return;
        var unlockRect = UnlockNotificationService.LayoutPanel;
        var inventoryRect = InventoryStatusHudService.LayoutPanel;
        EnsureNorlazoPanel("Notifications", "Item / unlock / XP notifications", unlockRect, notification: true);
        EnsureNorlazoPanel("Inventory", "Weight / inventory slots", inventoryRect, notification: false);
    }
    /// <summary>
    /// Adds or replaces the part when the owning service exposes a different rect; a null rect
    /// leaves any existing part in place.
    /// </summary>
    private void EnsureNorlazoPanel(string id, string title, RectTransform? rect, bool notification)
    {
        if (rect == null || _parts.Find(p => p.Id == id && p.Main == rect) != null) return;
        _parts.RemoveAll(p => p.Id == id);
        Add(new Part { Id = id, Title = title, Rects = new[] { rect }, IsNotification = notification, IsInventory = !notification });
    }
    /// <summary>
    /// Snapshots current positions and scales as the baseline, then loads config. Applying native
    /// parts at once restores a saved layout on the frame they are discovered.
    /// </summary>
    private void Add(Part part)
    {
        part.OriginalPositions = new Vector2[part.Rects.Length]; part.OriginalScales = new Vector3[part.Rects.Length];
        for (var i = 0; i < part.Rects.Length; i++) { part.OriginalPositions[i] = part.Rects[i].anchoredPosition; part.OriginalScales[i] = part.Rects[i].localScale; }
        part.OriginalPivot = part.OriginalPositions[0];
        part.ReadConfig(); _parts.Add(part);
        if (part.Native != null) part.Apply(); // immediately restores an existing saved native layout
    }
    /// <summary>
    /// Reapplies native parts while closed; non-dirty parts re-read config every frame so values
    /// changed outside the editor take effect.
    /// </summary>
    private void ApplyNativeLayout()
    {
        if (Time.unscaledTime >= _nextDiscover) Refresh();
        foreach (var part in _parts)
        {
            if (!part.IsValid || part.Native == null) continue;
            if (!part.Dirty) part.ReadConfig(); // hot-reload config changes outside the editor
            part.Apply();
        }
    }
    /// <summary>
    /// Null for screen-space overlay canvases and rects without a canvas, as RectTransformUtility
    /// expects for overlay space.
    /// </summary>
    private static Camera? GetCamera(RectTransform? rect)
    {
        var canvas = rect != null ? rect.GetComponentInParent<Canvas>() : null;
        return canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
    }

    /// <summary>
    /// Columns that fit in the screen width minus a 16 px margin each side, capped by the part
    /// count. At 1920 px: floor((1920-32+5)/137) = 13, so 10 parts give 10 columns; at 800 px only
    /// 5 fit.
    /// </summary>
    private int PaletteColumns
    {
        get
        {
            var count = Mathf.Max(1, _parts.Count);
            var available = Mathf.FloorToInt((Screen.width - 32f + PaletteCellGap) / (PaletteCellWidth + PaletteCellGap));
            return Mathf.Clamp(available, 1, count);
        }
    }

    /// <summary>
    /// Row-major cells with each row centred. With 10 columns at 1920 px the row is 10*132+9*5 =
    /// 1365 wide and starts at x = 277.5; with 5 columns index 10 lands in row 2, column 0, at y =
    /// 79+2*34 = 147.
    /// </summary>
    private Rect PaletteRect(int index)
    {
        var columns = PaletteColumns;
        var row = index / columns;
        var column = index % columns;
        var rowWidth = columns * PaletteCellWidth + (columns - 1) * PaletteCellGap;
        var x = (Screen.width - rowWidth) * 0.5f + column * (PaletteCellWidth + PaletteCellGap);
        return new Rect(x, PaletteTop + row * (PaletteCellHeight + PaletteCellGap), PaletteCellWidth, PaletteCellHeight);
    }

    /// <summary>
    /// Uses the same index-to-cell mapping as OnGUI, so a click hits the label drawn there; invalid
    /// parts leave an empty cell in both.
    /// </summary>
    private bool TrySelectFromPalette(Vector2 mouse)
    {
        for (var index = 0; index < _parts.Count; index++)
        {
            var part = _parts[index];
            if (!part.IsValid || !PaletteRect(index).Contains(mouse)) continue;
            Select(part);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Commits the previous selection first, then reloads config so values not committed are
    /// discarded.
    /// </summary>
    private void Select(Part? picked)
    {
        if (picked == null || !picked.IsValid) return;
        SavePending();
        _selected = picked;
        _selected.ReadConfig();
        // In auto mode, take over the notification panel's current position so it
        // stays exactly where the player sees it.
        if (_selected.IsNotification && QualityOfLifeConfig.NotificationStackAutoPosition != null && QualityOfLifeConfig.NotificationStackAutoPosition.Value)
        {
            _selected.X = _selected.Main!.anchoredPosition.x;
            _selected.Y = _selected.Main.anchoredPosition.y;
            QualityOfLifeConfig.NotificationStackAutoPosition.Value = false;
            _selected.Dirty = true;
        }
    }

    /// <summary>
    /// Bounding box of all rects' world corners in GUI coordinates, where y runs down from the top
    /// of the screen. Returns a zero rect when no rect is present.
    /// </summary>
    private static Rect ScreenRect(Part part)
    {
        if (!part.IsValid) return default;
        var hasAny = false;
        float minX = 0, minY = 0, maxX = 0, maxY = 0;
        foreach (var rect in part.Rects)
        {
            if (rect == null) continue;
            rect.GetWorldCorners(ScreenCorners);
            var camera = GetCamera(rect);
            foreach (var corner in ScreenCorners)
            {
                var point = RectTransformUtility.WorldToScreenPoint(camera, corner);
                var screenX = point.x; var screenY = Screen.height - point.y;
                if (!hasAny) { minX = maxX = screenX; minY = maxY = screenY; hasAny = true; continue; }
                minX = Mathf.Min(minX, screenX); maxX = Mathf.Max(maxX, screenX);
                minY = Mathf.Min(minY, screenY); maxY = Mathf.Max(maxY, screenY);
            }
        }
        return hasAny ? Rect.MinMaxRect(minX, minY, maxX, maxY) : default;
    }

    /// <summary>
    /// Dragging is computed from the pointer and X/Y captured here, not from per-frame deltas, so
    /// rounding does not accumulate.
    /// </summary>
    private void BeginDrag(Part? part)
    {
        if (part == null || !part.IsValid) return;
        _dragging = true; part.Adjusting = true;
        _startPointer = Input.mousePosition; _startOffset = new Vector2(part.X, part.Y);
    }
    private void HandleInput()
    {
        // Flipped to GUI space to match PaletteRect and ScreenRect.
        var mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        if (Input.GetMouseButtonDown(0))
        {
            // Select runs before BeginDrag, so the Adjusting flag cleared by SavePending inside
            // Select is set again for the drag.
            if (TrySelectFromPalette(mouse)) { BeginDrag(_selected); return; }
            Part? picked = null; var area = float.MaxValue;
            // A click inside the current selection keeps it, even where other panels overlap.
            if (_selected != null && _selected.IsValid && ScreenRect(_selected).Contains(mouse)) picked = _selected;
            if (picked == null)
            foreach (var part in _parts)
            {
                if (!part.IsValid) continue;
                // Boxes are inflated to at least 90x30 and the smallest containing box wins.
                // Example: a click inside both a 200x100 panel (area 20000) and a 60x20 one
                // inflated to 90x30 (area 2700) picks the small one.
                var rect = ScreenRect(part); rect.width = Mathf.Max(rect.width, 90f); rect.height = Mathf.Max(rect.height, 30f);
                if (!rect.Contains(mouse) || rect.width * rect.height >= area) continue;
                picked = part; area = rect.width * rect.height;
            }
            if (picked != null) { Select(picked); BeginDrag(_selected); }
        }
        if (_dragging && _selected != null && Input.GetMouseButton(0))
        {
            // Both pointer positions are converted into the parent's local space, so the delta is
            // in the same units as anchoredPosition regardless of canvas scaling.
            var parent = _selected.Main!.parent as RectTransform;
            if (parent != null)
            {
                var camera = GetCamera(parent);
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, (Vector2)Input.mousePosition, camera, out var current)
                    && RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, _startPointer, camera, out var start))
                {
                    var delta = current - start;
                    _selected.X = _startOffset.x + delta.x; _selected.Y = _startOffset.y + delta.y; _selected.Dirty = true;
                }
            }
        }
        // Releasing the button ends the drag and saves at once.
        if (_dragging && !Input.GetMouseButton(0)) { _dragging = false; if (_selected != null) _selected.Adjusting = false; SavePending(); }
        if (_selected == null) return;
        // Wheel, arrows and R are ignored mid-drag; each of them saves immediately.
        if (!_dragging)
        {
            var wheel = Input.mouseScrollDelta.y;
            // Steps by 0.05, snaps to that grid and clamps to 0.5..2.5. Example: 1.03 plus one
            // notch up gives round(1.08*20)/20 = 1.1.
            if (Mathf.Abs(wheel) > 0.01f) { _selected.Scale = Mathf.Clamp(Mathf.Round((_selected.Scale + Mathf.Sign(wheel) * 0.05f) * 20f) / 20f, 0.5f, 2.5f); _selected.Dirty = true; SavePending(); }
            // Steps are in anchored units: 2 normally, 10 with either Shift; Up raises Y.
            var nudge = Vector2.zero; var step = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? 10f : 2f;
            if (Input.GetKeyDown(KeyCode.LeftArrow)) nudge.x -= step;
            if (Input.GetKeyDown(KeyCode.RightArrow)) nudge.x += step;
            if (Input.GetKeyDown(KeyCode.UpArrow)) nudge.y += step;
            if (Input.GetKeyDown(KeyCode.DownArrow)) nudge.y -= step;
            if (nudge != Vector2.zero) { _selected.X += nudge.x; _selected.Y += nudge.y; _selected.Dirty = true; SavePending(); }
            if (Input.GetKeyDown(KeyCode.R))
            {
                // Native parts return to their baseline; the other two go back to the same
                // fallbacks ReadConfig uses.
                if (_selected.Native != null) { _selected.X = 0f; _selected.Y = 0f; }
                else { _selected.X = _selected.IsNotification ? 24f : 160f; _selected.Y = _selected.IsNotification ? -160f : 112f; }
                _selected.Scale = 1f; _selected.Dirty = true; SavePending();
            }
        }
    }
    /// <summary>
    /// Styles are built lazily here because GUI.skin is only usable inside OnGUI. Tiny outlines are
    /// widened to 105x30 so their title stays readable.
    /// </summary>
    private void OnGUI()
    {
        if (!_open || !CanEdit()) return;
        if (_boxStyle == null) { _boxStyle = new GUIStyle(GUI.skin.box) { alignment = TextAnchor.UpperLeft, fontSize = 12 }; _boxStyle.normal.textColor = Color.white; }
        foreach (var part in _parts)
        {
            if (!part.IsValid) continue;
            var rect = ScreenRect(part);
            if (rect.width < 25f) rect.width = 105f;
            if (rect.height < 20f) rect.height = 30f;
            GUI.Box(rect, (part == _selected ? "[EDIT] " : "") + part.Title, _boxStyle);
        }
        if (_paletteStyle == null)
        {
            _paletteStyle = new GUIStyle(GUI.skin.box) { alignment = TextAnchor.MiddleCenter, fontSize = 12 };
            _paletteStyle.normal.textColor = Color.white;
            _selectedPaletteStyle = new GUIStyle(_paletteStyle);
            _selectedPaletteStyle.normal.textColor = Color.yellow;
        }
        // Same fallback key as LateUpdate, shown in the header.
        var key = HudLayoutConfig.EditorKey != null ? HudLayoutConfig.EditorKey.Value : KeyCode.PageUp;
        var headerWidth = Mathf.Min(830f, Screen.width - 24f);
        GUI.Box(new Rect((Screen.width - headerWidth) * 0.5f, 10f, headerWidth, 59f), "NORLAZO HUD EDITOR [" + key + "]  •  Select or drag a panel label below\nDrag: move  •  Wheel: scale  •  Arrows: nudge  •  Shift: faster  •  R: reset  •  Esc: close", _paletteStyle);
        for (var index = 0; index < _parts.Count; index++)
        {
            var part = _parts[index];
            if (!part.IsValid) continue;
            // Drawn at the same index TrySelectFromPalette tests, with the selection in yellow.
            GUI.Box(PaletteRect(index), part.Title, part == _selected ? _selectedPaletteStyle : _paletteStyle);
        }
    }
    /// <summary>
    /// Closes (saving pending edits), destroys the shield and forgets all parts and the Hud;
    /// LateUpdate then returns early because _hud is null.
    /// </summary>
    internal void Release() { Close(); if (_inputShield != null) Destroy(_inputShield); _inputShield = null; _parts.Clear(); _selected = null; _hud = null; }
    /// <summary>
    /// Saves pending edits and restores the cursor when the component or its GameObject is
    /// disabled.
    /// </summary>
    private void OnDisable() { Close(); }
    private void OnDestroy() { Release(); }
}
