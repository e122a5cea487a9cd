using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Brivovel.Fletcher
{
    /// <summary>
    /// Ammo crafting page inside the vanilla inventory. Two tabs above the native crafting panel
    /// switch between the vanilla recipe list and the ammo page, which hides the native panel while open.
    /// </summary>
    static class FletcherUiController
    {
        /// <summary>
        /// _root is the ammo page, _native is the first descendant of the InventoryGui named
        /// "Crafting", and _entry holds the two tab buttons; both created objects are siblings of
        /// _native and copy its rectangle.
        /// </summary>
        static GameObject _root, _native, _entry;
        /// <summary>
        /// The InventoryGui that built _root; Tick resets everything when a different GUI calls it,
        /// and Open rebuilds the page when this no longer matches.
        /// </summary>
        static InventoryGui _cachedPanelOwner;
        /// <summary>
        /// Active state of the native panel captured when Open runs, so Close can put it back
        /// exactly as it was rather than forcing it on.
        /// </summary>
        static bool _wasActive;
        static CraftingStation _station;
        static InventoryGui _gui;
        static AmmoFamily _family;
        static AmmoMaterial _wood, _tip;
        static AmmoOffset _offset;
        /// <summary>
        /// Number of batches to craft; the minus and plus buttons keep it between 1 and
        /// FletcherCatalog.MaxBatches, and each Open resets it to 1.
        /// </summary>
        static int _batches;
        static float _nextRefresh;
        /// <summary>
        /// Unlike _nextRefresh, which only throttles the signature poll to every 0.25 s, this timer
        /// forces a full Refresh every 2 s even when the signature and station level are unchanged.
        /// </summary>
        static float _nextForcedRefresh; // Stack sizes can change without public inventory-changed signals; refresh while open.
        /// <summary>
        /// int.MinValue marks the signature as unknown after Close; together with
        /// _nextForcedRefresh reset to 0, the first poll after reopening always refreshes.
        /// </summary>
        static int _lastInventorySignature = int.MinValue;
        static int _lastStationLevel = -1;
        /// <summary>
        /// Frame in which Tick last ran; set back to -1 by AfterInventoryShow and Reset so the next
        /// call is processed even inside the same frame.
        /// </summary>
        static int _lastTickFrame = -1;
        static TMP_FontAsset _font;
        static Material _fontMaterial;
        static Button _standardTab, _ammoTab;
        static Button _buttonStyle, _tabStyle;
        static Image _panelStyle;
        static TMP_Text _nativeHeaderStyle, _nativeListStyle, _nativeButtonTextStyle;
        /// <summary>
        /// A craft takes this many seconds per batch in scaled game time, so 3 batches finish 6 s
        /// after BeginCraft.
        /// </summary>
        const float CraftSecondsPerBatch = 2f;
        /// <summary>
        /// True between BeginCraft and FinishCraft or CancelPendingCraft; while set, the action
        /// button is disabled and the status line shows the countdown.
        /// </summary>
        static bool _crafting;
        static float _craftEndAt;
        static float _nextProgressUpdate;
        /// <summary>
        /// Snapshot of definition, wood and batch count taken in BeginCraft; FinishCraft commits
        /// these values, not whatever the live selection fields hold at that moment.
        /// </summary>
        static AmmoDefinition _pendingDefinition;
        static AmmoMaterial _pendingWood;
        static int _pendingBatches;
        static TMP_Text _previewName, _summary, _status, _batchLabel;
        static Image _icon;
        static Button _action;
        static Button _familyArrowButton, _familyBoltButton;
        /// <summary>
        /// Last tab look applied by SetTabState: 1 while the ammo page is active, 0 otherwise, -1
        /// when unknown so the next call must write the sprites and colours.
        /// </summary>
        static int _lastTabVisualState = -1;
        static AmmoDefinition _current;
        /// <summary>
        /// Each catalog material maps to the button built for it so RefreshSelectionVisuals can
        /// recolour the selected one; the maps are cleared together with the page in ReleasePanel.
        /// </summary>
        static readonly Dictionary<AmmoMaterial, Button> WoodButtons = new Dictionary<AmmoMaterial, Button>();
        static readonly Dictionary<AmmoMaterial, Button> TipButtons = new Dictionary<AmmoMaterial, Button>();
        static readonly Dictionary<AmmoOffset, Button> OffsetButtons = new Dictionary<AmmoOffset, Button>();
        static readonly Color WindowColor = new Color(0.35f, 0.24f, 0.15f, 0.98f);
        static readonly Color PanelColor = new Color(0.18f, 0.12f, 0.075f, 0.16f);
        static readonly Color ButtonColor = Color.white;
        static readonly Color ActiveButtonColor = new Color(1f, 0.80f, 0.48f, 1f);
        static readonly Color DisabledButtonColor = new Color(0.57f, 0.54f, 0.47f, 0.8f);
        static readonly Color TextColor = new Color(1f, 0.89f, 0.56f, 1f);
        static readonly Color SoftTextColor = new Color(0.98f, 0.91f, 0.75f, 1f);
        /// <summary>
        /// The page counts as open only while its root exists, is active and a station is recorded;
        /// Close clears _station, so Active turns false even before the root is touched again.
        /// </summary>
        internal static bool Active { get { return _root != null && _root.activeSelf && _station != null; } }

        /// <summary>
        /// Per-frame entry point taking the current InventoryGui. With the page active it
        /// validates, crafts and polls, then returns; otherwise it manages only the small tab
        /// holder, creating it once native styles and a font can be resolved.
        /// </summary>
        internal static void Tick(InventoryGui gui)
        {
            // Do not retain an old root after the owning GUI is recreated or everything is destroyed.
            // Stale transform references after a GUI rebuild caused a MissingReferenceException in Unity.
            if (_cachedPanelOwner != null && _cachedPanelOwner != gui) Reset();
            // Several EnterTab prefix patches can call this. Process once per render frame per GUI.
            if (_lastTickFrame == Time.frameCount && _gui == gui) return;
            // Recorded before any early return so a second call in the same frame for the same GUI
            // exits at the check above.
            _lastTickFrame = Time.frameCount;

            var player = Player.m_localPlayer;
            // A missing local player yields a null station, which FletcherCraftService.Usable is
            // then asked to judge.
            var currentStation = player != null ? player.GetCurrentCraftingStation() : null;

            if (Active)
            {
                // The page closes when the inventory is hidden, the player is now at a different
                // station than the one the page opened for, or the service no longer accepts the
                // pair.
                bool stillUsable = InventoryGui.IsVisible() && currentStation == _station && FletcherCraftService.Usable(player, _station);
                if (!stillUsable) { Close(); return; }

                // The native panel can be switched back on while the page is open, so it is hidden
                // again on every processed frame.
                if (_native != null && _native.activeSelf) _native.SetActive(false);
                EnsureTabsVisible();

                if (_crafting)
                {
                    // Completion is checked against Time.time, the same clock BeginCraft used for
                    // _craftEndAt, while the progress label is throttled to ten updates per second
                    // on unscaled time.
                    if (Time.time >= _craftEndAt) FinishCraft();
                    else if (Time.unscaledTime >= _nextProgressUpdate)
                    {
                        _nextProgressUpdate = Time.unscaledTime + 0.1f;
                        ShowCraftProgress();
                    }
                }
                if (Time.unscaledTime >= _nextRefresh)
                {
                    _nextRefresh = Time.unscaledTime + 0.25f;
                    // The signature and station level are only sampled at this 0.25 s cadence; a
                    // change in either, or the 2 s forced deadline, triggers Refresh and re-arms
                    // the forced timer.
                    var sig = InventorySignature(player);
                    int level = _station != null ? _station.GetLevel(true) : -1;
                    if (sig != _lastInventorySignature || level != _lastStationLevel || Time.unscaledTime >= _nextForcedRefresh)
                    {
                        _lastInventorySignature = sig;
                        _lastStationLevel = level;
                        _nextForcedRefresh = Time.unscaledTime + 2f;
                        Refresh();
                    }
                }
                // The inactive path below must not run while the page is open, otherwise it could
                // destroy or rebuild the tab holder under the live page.
                return;
            }

            // A previous tab/UI combination can destroy and recreate the vanilla recipe list.
            // Keep the small native entry only when the same native Crafting object still has it as a child.
            if (_entry != null && (_gui != gui || !InventoryGui.IsVisible() || !FletcherCraftService.Usable(player, currentStation)))
            { Destroy(_entry); _entry = null; }

            if (!InventoryGui.IsVisible() || !FletcherCraftService.Usable(player, currentStation)) return;

            // Keep an already-created native mini-entry even when the native recipe pane is
            // inactive. Recreating it every frame after the player switches tabs caused a
            // visible blink and made the original three-button layout disappear.
            if (_entry != null) { EnsureTabsVisible(); return; }

            // Depth-first search by object name; without a "Crafting" object there is nothing to
            // anchor the tabs to, so the holder is not created this frame.
            GameObject native = FindNative(gui);
            if (native == null) return;

            _gui = gui;
            ResolveVanillaStyle(gui, native);
            // With no resolvable font the tab labels cannot be styled; _entry stays null, so a
            // later Tick retries the whole creation.
            if (_font == null) return;

            _entry = new GameObject("NORLAZO_Fletcher_Entry", typeof(RectTransform));
            _entry.transform.SetParent(native.transform.parent, false);
            // The holder takes the native panel's rectangle so tab anchors above 1.0 in BuildTabs
            // land just over the top edge of the native panel.
            CopyRect(native.GetComponent<RectTransform>(), (RectTransform)_entry.transform);
            BuildTabs();
            EnsureTabsVisible();
        }

        /// <summary>
        /// Keeps the tab holder usable: rebuilds the tabs if either button reference was lost,
        /// reactivates the holder, moves it to the front of its siblings and updates the tab look.
        /// </summary>
        static void EnsureTabsVisible()
        {
            if (_entry == null) return;
            if (_standardTab == null || _ammoTab == null)
            {
                // The entry can survive while vanilla recreates/repositions its child controls.
                // A half-initialized entry with null buttons looks like a duplicated ammo entry.
                _standardTab = null; _ammoTab = null;
                BuildTabs();
            }
            if (!_entry.activeSelf) _entry.SetActive(true);
            // Tooltip and feedback overlays can appear above the recreated vanilla panel. Keep the
            // entry above native UI without calling the shared transform setter when not needed.
            var t = _entry.transform;
            if (t.parent != null && t.GetSiblingIndex() != t.parent.childCount - 1) t.SetAsLastSibling();
            SetTabState();
        }

        /// <summary>
        /// Clearing the frame marker makes the Tick call below run even if Tick was already
        /// processed for this GUI in the current frame.
        /// </summary>
        internal static void AfterInventoryShow(InventoryGui gui)
        {
            _lastTickFrame = -1;
            if (gui != null) Tick(gui);
        }


        /// <summary>
        /// Click handler of the ammo tab; it relies on the GUI recorded by Tick or Open, and does
        /// nothing before one has been recorded.
        /// </summary>
        static void OpenEntry()
        {
            if (_gui != null) Open(_gui);
        }

        static GameObject FindNative(InventoryGui gui)
        {
            return gui != null ? FindCraftingRecursive(gui.transform) : null;
        }

        /// <summary>
        /// Pre-order depth-first search: the node itself is tested before its children, children in
        /// index order, and the first match wins; returns null when no object named "Crafting"
        /// exists.
        /// </summary>
        static GameObject FindCraftingRecursive(Transform node)
        {
            if (node == null) return null;
            if (node.name == "Crafting") return node.gameObject;
            for (int i = 0; i < node.childCount; i++)
            {
                var found = FindCraftingRecursive(node.GetChild(i));
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Copies anchors, pivot, size and anchored position, which is enough for b to occupy the
        /// same rectangle as a when both share a parent.
        /// </summary>
        static void CopyRect(RectTransform a, RectTransform b)
        {
            b.anchorMin = a.anchorMin; b.anchorMax = a.anchorMax; b.pivot = a.pivot;
            b.sizeDelta = a.sizeDelta; b.anchoredPosition = a.anchoredPosition;
        }


        /// <summary>
        /// Opens the ammo page for the station the player is using now. The order matters: native
        /// panel and styles first, then tab holder, selection defaults, page build or reuse, hiding
        /// the native panel and finally Refresh.
        /// </summary>
        internal static void Open(InventoryGui gui)
        {
            if (Active) return;
            var player = Player.m_localPlayer;
            var station = player != null ? player.GetCurrentCraftingStation() : null;
            if (!FletcherCraftService.Usable(player, station)) return;
            _gui = gui; _station = station; _native = FindNative(gui); if (_native == null) return;
            // Any exception while building restores the native panel through Close and is then
            // rethrown to the caller.
            try
            {
                // Captured before the native panel is hidden, so Close can restore the player's
                // original view.
                _wasActive = _native.activeSelf;
                ResolveVanillaStyle(gui, _native);
                if (_font == null) return;

                if (_entry == null)
                {
                    _entry = new GameObject("NORLAZO_Fletcher_Entry", typeof(RectTransform));
                    _entry.transform.SetParent(_native.transform.parent, false);
                    CopyRect(_native.GetComponent<RectTransform>(), (RectTransform)_entry.transform);
                    BuildTabs();
                }
                // Every open starts from the first wood, tip and offset in the catalog with one
                // batch; this indexing requires each catalog array to have at least one entry.
                _family = AmmoFamily.Arrow; _wood = FletcherCatalog.Woods[0]; _tip = FletcherCatalog.Tips[0]; _offset = FletcherCatalog.Offsets[0]; _batches = 1;
                // A cached page from another GUI, or one whose parent is no longer the native
                // panel's parent, is destroyed and rebuilt instead of being reused.
                if (_root != null && (_cachedPanelOwner != gui || _root.transform.parent != _native.transform.parent)) ReleasePanel();
                // Build once per InventoryGui. Repeated Build+Show causes a visible stack of panels.
                if (_root == null)
                {
                    BuildUi();
                    _cachedPanelOwner = gui;
                }
                else
                {
                    // Reopen the already-created panel without replacing its inner content.
                    // This keeps Unity controls alive and prevents the repeated left/right probe flash.
                    if (!_root.activeSelf) _root.SetActive(true);
                }
                // Hidden only after the page exists, so a failure above never leaves the player
                // without either panel.
                _native.SetActive(false);
                EnsureTabsVisible();
                Refresh();
                // Gives keyboard or controller navigation a starting point on the Arrow family
                // button.
                if (EventSystem.current != null && _familyArrowButton != null) EventSystem.current.SetSelectedGameObject(_familyArrowButton.gameObject);
            }
            catch { Close(); throw; }
        }

        /// <summary>
        /// Creates the two tabs side by side at 2–49% and 51–98% of the holder's width, between
        /// 100.5% and 107% of its height, i.e. just above the native panel. The Standard tab closes
        /// the page only when it is open; the ammo tab opens it.
        /// </summary>
        static void BuildTabs()
        {
            _standardTab = Button(_entry.transform, "Standard", .020f, 1.005f, .490f, 1.070f,
                delegate { if (Active) Close(); }, 17, true);
            _ammoTab = Button(_entry.transform, FletcherText.T("tab"), .510f, 1.005f, .980f, 1.070f, OpenEntry, 17, true);
            // Forcing the cached state to unknown makes SetTabState apply the look to the new
            // buttons even if the active state did not change.
            _lastTabVisualState = -1;
            SetTabState();
        }

        /// <summary>
        /// Applies selected and normal looks to the two tabs, writing only when the open state
        /// changed since the last call to avoid repeated UI updates.
        /// </summary>
        static void SetTabState()
        {
            if (_standardTab == null || _ammoTab == null) return;
            int state = Active ? 1 : 0;
            if (_lastTabVisualState == state) return;
            _lastTabVisualState = state;
            SetButtonState(_standardTab, !Active, true);
            SetButtonState(_ammoTab, Active, true);
            ApplyNativeTabSprite(_standardTab, !Active);
            ApplyNativeTabSprite(_ammoTab, Active);
        }

        /// <summary>
        /// The selected tab shows the native tab's highlighted sprite when one exists, otherwise
        /// the native normal sprite; the image type is copied too so sliced sprites keep their
        /// borders.
        /// </summary>
        static void ApplyNativeTabSprite(Button tab, bool selected)
        {
            if (tab == null || _tabStyle == null) return;
            var template = _tabStyle.targetGraphic as Image;
            var target = tab.targetGraphic as Image;
            if (template == null || target == null) return;
            var sprite = selected && _tabStyle.spriteState.highlightedSprite != null
                ? _tabStyle.spriteState.highlightedSprite
                : template.sprite;
            if (sprite != null)
            {
                if (target.sprite != sprite) target.sprite = sprite;
                if (target.type != template.type) target.type = template.type;
            }
        }

        /// <summary>
        /// Builds the page once: a background root with the native rectangle, a title, a left panel
        /// with the three material sections and a right panel with preview and craft controls.
        /// </summary>
        static void BuildUi()
        {
            _root = new GameObject("NORLAZO_Fletcher", typeof(RectTransform), typeof(Image));
            _root.transform.SetParent(_native.transform.parent, false);
            RectTransform r = (RectTransform)_root.transform;
            CopyRect(_native.GetComponent<RectTransform>(), r);
            // Vanilla recipe list is 325 px wide; give our page enough room for material-card columns.
            if (r.sizeDelta.x < 770f) r.sizeDelta = new Vector2(770f, r.sizeDelta.y);
            var bg = _root.GetComponent<Image>();
            CopyPanelStyle(bg);
            // The root catches pointer events, so clicks on empty parts of the page do not reach
            // UI behind it.
            bg.raycastTarget = true;
            // Header font and material come from the native RecipeName. Do not mix its sprite with
            // a scene fallback such as ScenesMaster: texture and material may resolve differently.
            var title = Text(r, "FLETCHER'S TABLE", .035f, .925f, .965f, .990f, 25, TextAlignmentOptions.Center, TextColor);
            if (_nativeHeaderStyle != null)
            {
                title.fontStyle = _nativeHeaderStyle.fontStyle;
                title.fontSharedMaterial = _nativeHeaderStyle.fontSharedMaterial != null ? _nativeHeaderStyle.fontSharedMaterial : title.fontSharedMaterial;
            }

            // Reuse vanilla's framed panel art, but use a neutral white tint. The previous gold tint
            // was a vanilla highlight colour and made both root and cards look opaque orange.
            Image left = Panel(r, .020f, .035f, .620f, .915f, true); Image right = Panel(r, .640f, .035f, .980f, .915f, true);

            BuildWoodSection(left.transform);
            BuildTipSection(left.transform);
            BuildOffsetSection(left.transform);
            BuildPreviewSection(right.transform);
        }

        /// <summary>
        /// Wood choices are laid out as a 4 by 2 grid in the area from 69% to 89% of the left
        /// panel's height, each cell showing icon, short name and yield.
        /// </summary>
        static void BuildWoodSection(Transform parent)
        {
            Text(parent, FletcherText.T("wood"), .03f, .895f, .970f, .970f, 16, TextAlignmentOptions.Left, TextColor);
            Image area = Panel(parent, .03f, .690f, .97f, .89f, false);
            BuildGrid(area.transform, FletcherCatalog.Woods.Length, 4, 2, delegate(int index, float x0, float y0, float x1, float y1)
            {
                var wood = FletcherCatalog.Woods[index];
                // The lambda captures the per-iteration local, so each button selects its own
                // wood; a pending craft is cancelled first so it cannot finish with a changed
                // selection.
                var b = Button(area.transform, WoodLabel(wood), x0, y0, x1, y1, delegate { CancelPendingCraft(); _wood = wood; Refresh(); }, 12, false);
                AddMaterialIcon(b.transform, wood.Prefab, .12f, .12f, .35f, .88f);
                TMP_Text label = b.GetComponentInChildren<TMP_Text>(true);
                // The label's left edge moves to 39% of the button so it starts right of the icon,
                // which spans 12–35%.
                if (label != null) label.rectTransform.anchorMin = new Vector2(.39f, .02f);
                WoodButtons[wood] = b;
            }
            );
        }

        /// <summary>
        /// Tip choices go into a scrolling list in the lower-left part of the left panel, one
        /// 35-unit row per tip.
        /// </summary>
        static void BuildTipSection(Transform parent)
        {
            Text(parent, FletcherText.T("tip"), .035f, .610f, .555f, .675f, 16, TextAlignmentOptions.Left, TextColor);
            var tipList = CreateScrollList(parent, "TipScroll", .030f, .035f, .550f, .6f, FletcherCatalog.Tips.Length, 35f);
            for (int i = 0; i < FletcherCatalog.Tips.Length; i++)
            {
                var tip = FletcherCatalog.Tips[i];
                // Picking a tip without a prefab, shown as "none", also resets the offset to the
                // first catalog entry, because offsets are only allowed on real tips.
                var b = ScrollButton(tipList, TipLabel(tip), tip.Prefab, i, 35f, delegate { CancelPendingCraft(); _tip = tip; if (_tip.Prefab == null) _offset = FletcherCatalog.Offsets[0]; Refresh(); });
                TipButtons[tip] = b;
            }
        }

        /// <summary>
        /// Offset choices go into a second scrolling list to the right of the tips, with the same
        /// row height.
        /// </summary>
        static void BuildOffsetSection(Transform parent)
        {
            Text(parent, FletcherText.T("offset"), .585f, .610f, .970f, .675f, 16, TextAlignmentOptions.Left, TextColor);
            var offsetList = CreateScrollList(parent, "OffsetScroll", .580f, .035f, .970f, .6f, FletcherCatalog.Offsets.Length, 35f);
            for (int i = 0; i < FletcherCatalog.Offsets.Length; i++)
            {
                var offset = FletcherCatalog.Offsets[i];
                var b = ScrollButton(offsetList, OffsetLabel(offset), offset.Prefab, i, 35f, delegate
                {
                    // Offsets with a prefab are ignored while the tip has none; such a click
                    // leaves the selection and any pending craft untouched.
                    if (_tip.Prefab == null && offset.Prefab != null) return;
                    CancelPendingCraft(); _offset = offset; Refresh();
                });
                OffsetButtons[offset] = b;
            }
        }

        /// <summary>
        /// Builds root, masked viewport, content and a right-hand vertical scrollbar, and returns
        /// the content rect that rows are added to. Content height is count × rowHeight + 4, e.g.
        /// 10 rows of 35 give 354.
        /// </summary>
        static RectTransform CreateScrollList(Transform parent, string name, float x0, float y0, float x1, float y1, int count, float rowHeight)
        {
            var root = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(ScrollRect));
            root.transform.SetParent(parent, false);
            Place(root, x0, y0, x1, y1);
            var rootImage = root.GetComponent<Image>();
            rootImage.color = new Color(.25f, .16f, .07f, .16f);

            var viewport = new GameObject("Viewport", typeof(RectTransform), typeof(Image), typeof(RectMask2D));
            viewport.transform.SetParent(root.transform, false);
            var viewportRect = (RectTransform)viewport.transform;
            viewportRect.anchorMin = Vector2.zero; viewportRect.anchorMax = Vector2.one;
            // The viewport is inset 17 on the right so rows stop short of the scrollbar, which
            // sits 2 to 13 units in from the right edge.
            viewportRect.offsetMin = new Vector2(6f, 4f); viewportRect.offsetMax = new Vector2(-17f, -4f);
            viewport.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.01f);

            var content = new GameObject("Content", typeof(RectTransform));
            content.transform.SetParent(viewport.transform, false);
            var contentRect = (RectTransform)content.transform;
            contentRect.anchorMin = new Vector2(0f, 1f); contentRect.anchorMax = new Vector2(1f, 1f); contentRect.pivot = new Vector2(.5f, 1f);
            // Anchored and pivoted at the top, the content grows downward, so a negative bottom
            // offset sets its full height and scrolling starts at the first row.
            contentRect.offsetMin = new Vector2(0f, -(count * rowHeight + 4f)); contentRect.offsetMax = Vector2.zero;

            var scroll = root.GetComponent<ScrollRect>();
            scroll.viewport = viewportRect; scroll.content = contentRect; scroll.horizontal = false; scroll.vertical = true;
            scroll.scrollSensitivity = 135f; scroll.movementType = ScrollRect.MovementType.Clamped;

            // A scroll list without a scrollbar makes additional materials invisible. Build one explicitly.
            var bar = new GameObject("VerticalScrollbar", typeof(RectTransform), typeof(Image), typeof(Scrollbar));
            bar.transform.SetParent(root.transform, false);
            var barRect = (RectTransform)bar.transform;
            barRect.anchorMin = new Vector2(1f, 0f); barRect.anchorMax = new Vector2(1f, 1f);
            barRect.offsetMin = new Vector2(-13f, 4f); barRect.offsetMax = new Vector2(-2f, -4f);
            bar.GetComponent<Image>().color = new Color(.19f, .12f, .06f, .36f);
            var scrollbar = bar.GetComponent<Scrollbar>();
            scrollbar.direction = Scrollbar.Direction.BottomToTop; scrollbar.size = .2f;

            var handle = new GameObject("Handle", typeof(RectTransform), typeof(Image));
            handle.transform.SetParent(bar.transform, false);
            var handleRect = (RectTransform)handle.transform;
            handleRect.anchorMin = Vector2.zero; handleRect.anchorMax = Vector2.one;
            handleRect.offsetMin = new Vector2(2f, 0f); handleRect.offsetMax = new Vector2(-2f, 0f);
            var handleImage = handle.GetComponent<Image>();
            handleImage.color = new Color(.79f, .57f, .28f, .96f);
            scrollbar.handleRect = handleRect; scrollbar.targetGraphic = handleImage;
            // AutoHide hides the scrollbar when all rows already fit inside the viewport.
            scroll.verticalScrollbar = scrollbar; scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
            return contentRect;
        }

        /// <summary>
        /// Creates one list row at a fixed position from its index, inset 2 units top and bottom.
        /// For index 2 and row height 35 the row spans from -72 to -103 below the content top, 31
        /// units tall.
        /// </summary>
        static Button ScrollButton(RectTransform parent, string title, string materialPrefab, int index, float rowHeight, Action click)
        {
            var go = new GameObject("Option_" + index, typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent, false);
            var r = (RectTransform)go.transform;
            r.anchorMin = new Vector2(0f, 1f); r.anchorMax = new Vector2(1f, 1f); r.pivot = new Vector2(.5f, 1f);
            r.offsetMin = new Vector2(4f, -(index + 1) * rowHeight + 2f); r.offsetMax = new Vector2(-4f, -index * rowHeight - 2f);
            Image img = go.GetComponent<Image>(); StyleButtonImage(img);
            Button b = go.GetComponent<Button>(); ConfigureButton(b, img, click);
            AddMaterialIcon(go.transform, materialPrefab, .065f, .08f, .225f, .92f);
            Text(go.transform, title, .255f, 0f, .950f, 1f, 12, TextAlignmentOptions.Left, SoftTextColor);
            return b;
        }

        /// <summary>
        /// Adds the first inventory icon of the named item prefab, looked up through ObjectDB; if
        /// the name is empty or any link to the icon is missing, no icon is added.
        /// </summary>
        static void AddMaterialIcon(Transform parent, string prefabName, float x0, float y0, float x1, float y1)
        {
            if (string.IsNullOrEmpty(prefabName)) return;
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefabName) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null || drop.m_itemData.m_shared.m_icons == null || drop.m_itemData.m_shared.m_icons.Length == 0 || drop.m_itemData.m_shared.m_icons[0] == null) return;
            var go = new GameObject("MaterialIcon", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false); Place(go, x0, y0, x1, y1);
            var image = go.GetComponent<Image>(); image.sprite = drop.m_itemData.m_shared.m_icons[0];
            // The icon does not catch raycasts, so clicks on it reach the button beneath.
            image.preserveAspect = true; image.raycastTarget = false;
        }

        /// <summary>
        /// Builds the right panel: item name, icon frame with the Arrow and Bolt family buttons,
        /// stats summary, batch controls, status line and craft button, keeping references that
        /// UpdatePreviewData writes into.
        /// </summary>
        static void BuildPreviewSection(Transform parent)
        {
            _previewName = Text(parent, "", .040f, .90f, .960f, .980f, 19, TextAlignmentOptions.Center, TextColor);
            Image iconFrame = Panel(parent, .040f, .670f, .960f, .900f, false);
            var iconGo = new GameObject("Preview", typeof(RectTransform), typeof(Image));
            iconGo.transform.SetParent(iconFrame.transform, false); Place(iconGo, .05f, .15f, .42f, .87f);
            _icon = iconGo.GetComponent<Image>(); _icon.preserveAspect = true;
            _familyArrowButton = Button(iconFrame.transform, "Arrow", .47f, .53f, .95f, .92f, delegate { CancelPendingCraft(); _family = AmmoFamily.Arrow; Refresh(); }, 15, false);
            _familyBoltButton = Button(iconFrame.transform, "Bolt", .47f, .07f, .95f, .46f, delegate { CancelPendingCraft(); _family = AmmoFamily.Bolt; Refresh(); }, 15, false);
            _summary = Text(parent, "", .040f, .320f, .960f, .650f, 13, TextAlignmentOptions.TopLeft, SoftTextColor);
            _batchLabel = Text(parent, "", .200f, .235f, .800f, .305f, 14, TextAlignmentOptions.Center, TextColor);
            // The minus button never goes below one batch and the plus button never exceeds
            // FletcherCatalog.MaxBatches; both cancel a pending craft first.
            Button(parent, "−", .040f, .235f, .190f, .310f, delegate { CancelPendingCraft(); _batches = Math.Max(1, _batches - 1); Refresh(); }, 18);
            Button(parent, "+", .820f, .235f, .960f, .310f, delegate { CancelPendingCraft(); _batches = Math.Min(FletcherCatalog.MaxBatches, _batches + 1); Refresh(); }, 18);
            _status = Text(parent, "", .040f, .120f, .960f, .220f, 12, TextAlignmentOptions.TopLeft, SoftTextColor);
            _action = Button(parent, FletcherText.T("craft"), .100f, .025f, .900f, .105f, BeginCraft, 17);
        }

        /// <summary>
        /// Splits the unit square into equal cells with 0.02 gaps between columns and 0.03 between
        /// rows, filling row by row from the top. For 4 columns and 2 rows each cell is 0.235 wide
        /// and 0.485 tall; item 5 lands in column 1, row 1 at x 0.255–0.49, y 0–0.485.
        /// </summary>
        static void BuildGrid(Transform parent, int count, int columns, int rows, Action<int, float, float, float, float> create)
        {
            float gap = .02f, topGap = .03f;
            float width = (1f - gap * (columns - 1)) / columns;
            // Keep control height below text height: 16 px controls with 19 px labels clipped on four-row grids.
            float height = (1f - topGap * (rows - 1)) / rows;
            for (int i = 0; i < count; i++)
            {
                int c = i % columns, row = i / columns;
                float x0 = c * (width + gap);
                float top = 1f - row * (height + topGap);
                create(i, x0, top - height, x0 + width, top);
            }
        }

        /// <summary>
        /// Recomputes the selected definition, forces the offset back to the first entry when the
        /// tip has no prefab, recolours the selection buttons, and updates name and preview; it
        /// does nothing while the page is closed.
        /// </summary>
        static void Refresh()
        {
            if (!Active) return;
            _current = FletcherCatalog.Resolve(_family, _wood, _tip, _offset);
            if (!(_tip != null && _tip.Prefab != null) && _offset != FletcherCatalog.Offsets[0]) _offset = FletcherCatalog.Offsets[0];
            RefreshSelectionVisuals();
            string preview = PreviewName();
            // The name text is written only when it changed, to avoid needless text layout.
            if (_previewName != null && !string.Equals(_previewName.text, preview, StringComparison.Ordinal)) _previewName.text = preview;
            UpdatePreviewData();
        }

        /// <summary>
        /// Marks the selected family, wood, tip and offset buttons; offset buttons with a prefab
        /// are disabled unless the current tip has a prefab, while the "none" offset always stays
        /// enabled.
        /// </summary>
        static void RefreshSelectionVisuals()
        {
            SetButtonState(_familyArrowButton, _family == AmmoFamily.Arrow, true);
            SetButtonState(_familyBoltButton, _family == AmmoFamily.Bolt, true);
            foreach (var pair in WoodButtons) SetButtonState(pair.Value, pair.Key == _wood, true);
            foreach (var pair in TipButtons) SetButtonState(pair.Value, pair.Key == _tip, true);
            bool customTip = _tip != null && _tip.Prefab != null;
            foreach (var pair in OffsetButtons)
            {
                bool enabled = customTip || pair.Key.Prefab == null;
                SetButtonState(pair.Value, pair.Key == _offset, enabled);
            }
        }

        /// <summary>
        /// Sets interactability and the image colour, with disabled winning over selected; both are
        /// written only on change.
        /// </summary>
        static void SetButtonState(Button button, bool selected, bool interactable)
        {
            if (button == null) return;
            if (button.interactable != interactable) button.interactable = interactable;
            Image image = button.GetComponent<Image>();
            if (image != null)
            {
                // Avoid repeatedly dirtying Unity's UI batch every GUI refresh; constant colour writes
                // were a visible source of flicker. Selection is also visible with the text colour.
                Color target = !interactable ? DisabledButtonColor : (selected ? ActiveButtonColor : ButtonColor);
                if (image.color != target) image.color = target;
            }
        }

        /// <summary>
        /// Prefers the localized name of the prefab generated for the current definition. Without
        /// one it builds a name: no tip gives wood name plus family; otherwise a capitalized tip
        /// id, an optional offset word and the family, e.g. tip "bloodgold", offset "resin" and
        /// Bolt give "Bloodgold Fire Bolt".
        /// </summary>
        static string PreviewName()
        {
            GameObject prefab = FletcherPrefabService.Get(_current);
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null && !string.IsNullOrEmpty(drop.m_itemData.m_shared.m_name))
            {
                string raw = drop.m_itemData.m_shared.m_name;
                var loc = Localization.instance;
                return loc != null ? loc.Localize(raw) : raw;
            }
            if (_tip == null || _tip.Prefab == null) return Name(_wood.Prefab) + " " + _family.ToString();
            // Capitalizing reads the first character of the id, so tips with a prefab need a
            // non-empty id here.
            string tipName = _tip.Id == "bloodgold" ? "Bloodgold" : char.ToUpperInvariant(_tip.Id[0])+_tip.Id.Substring(1);
            string offsetName = _offset == null || _offset.Prefab == null ? "" : " " + (_offset.Id == "resin" ? "Fire" : char.ToUpperInvariant(_offset.Id[0])+_offset.Id.Substring(1));
            return tipName + offsetName + " " + _family.ToString();
        }

        /// <summary>
        /// Wood buttons show the short name and the yield per batch on a second line.
        /// </summary>
        static string WoodLabel(AmmoMaterial wood) { return ShortName(wood.Prefab) + "\n" + wood.Yield + "x"; }
        /// <summary>
        /// Tip rows show "none" for the empty tip, else the tip name and its damage rounded to a
        /// whole number.
        /// </summary>
        static string TipLabel(AmmoMaterial tip) { return tip.Prefab == null ? FletcherText.T("none") : FletcherPrefabService.TipName(tip.Id) + "  ·  " + tip.Damage.ToString("0") + " Pierce"; }
        static string OffsetLabel(AmmoOffset offset) { return offset.Prefab == null ? FletcherText.T("none") : FletcherPrefabService.OffsetName(offset) + "  ·  " + offset.Amount + "×"; }

        /// <summary>
        /// Fixed short labels for known prefab ids; any other id falls back to the localized item
        /// name from Name, and an empty id shows the "none" text.
        /// </summary>
        static string ShortName(string prefabId)
        {
            if (string.IsNullOrEmpty(prefabId)) return FletcherText.T("none");
            switch (prefabId)
            {
                case "RoundLog": return "Core"; case "FineWood": return "Fine"; case "HardWood_bal": return "Hard";
                case "YggdrasilWood": return "Ygg"; case "Blackwood": return "Ash"; case "Frostwood": return "Timber";
                case "DarkSteel_bal": return "Darksteel"; case "BlackMetal": return "Blackmetal"; case "FlametalNew": return "Flametal";
                case "Lead_bal": return "Lead"; case "FreezeGland": return "Freeze"; case "BoneFragments": return "Bone";
            }
            return Name(prefabId);
        }

        /// <summary>
        /// Display word for the offset's damage type as used in the stats summary; pierce offsets
        /// read "Needle", and a missing offset or an unlisted type shows the "none" text.
        /// </summary>
        static string PrettyOffsetName(AmmoOffset offset)
        {
            if (offset == null || offset.Prefab == null) return FletcherText.T("none");
            switch (offset.Type)
            {
                case OffsetDamage.Pierce: return "Needle";
                case OffsetDamage.Blunt: return "Blunt";
                case OffsetDamage.Slash: return "Slash";
                case OffsetDamage.Fire: return "Fire";
                case OffsetDamage.Frost: return "Frost";
                case OffsetDamage.Lightning: return "Lightning";
                case OffsetDamage.Poison: return "Poison";
                case OffsetDamage.Spirit: return "Spirit";
            }
            return FletcherText.T("none");
        }

        /// <summary>
        /// Fills the preview: icon of the generated prefab, or hidden icon if none; a summary of
        /// output, station level against required level, damage lines and per-material costs; then
        /// asks Plan whether crafting is possible to set the button, status line and batch label.
        /// </summary>
        static void UpdatePreviewData()
        {
            GameObject prefab = FletcherPrefabService.Get(_current); Sprite sprite = null;
            if (prefab != null)
            {
                ItemDrop d = prefab.GetComponent<ItemDrop>();
                if (d != null && d.m_itemData != null && d.m_itemData.m_shared != null && d.m_itemData.m_shared.m_icons != null && d.m_itemData.m_shared.m_icons.Length > 0)
                    sprite = d.m_itemData.m_shared.m_icons[0];
            }
            _icon.sprite = sprite; _icon.enabled = sprite != null;
            StringBuilder s = new StringBuilder(512);
            if (_current != null)
            {
                s.Append("Output: ").Append(FletcherCatalog.OutputAmount(_wood, _batches)).Append("x")
                    .Append("\nStation Lv ").Append(_station != null ? _station.GetLevel(true).ToString() : "0").Append(" / ").Append(_current.Level)
                    .Append("\nTotal: ").Append(_current.TotalDamage.ToString("0.#")).Append(" dmg")
                    .Append("\nPierce: ").Append(_current.Pierce.ToString("0.#"));
                // Spirit and converted-damage lines appear only when their values are above zero,
                // so plain ammo shows just total and pierce.
                if (_current.FixedSpirit > 0f) s.Append("\nSpirit: ").Append(_current.FixedSpirit.ToString("0.#"));
                if (_current.Converted > 0f) s.Append("\n").Append(PrettyOffsetName(_offset)).Append(": ").Append(_current.Converted.ToString("0.#"));
                s.Append("\n\n").Append(FletcherText.T("cost"));
                foreach (var item in FletcherCatalog.Costs(_current, _wood, _batches))
                {
                    // Each cost line shows owned against required amount and ends with "!" when
                    // the inventory holds less than needed.
                    int inv = CountInventory(item.Key);
                    s.Append("\n• ").Append(Name(item.Key)).Append(": ").Append(inv).Append(" / ").Append(item.Value);
                    if (inv < item.Value) s.Append("  !");
                }
            }
            _summary.text = s.ToString();
            string message = string.Empty; Dictionary<ItemDrop.ItemData,int> ignored;
            // While crafting, Plan is skipped and the action counts as unavailable; otherwise
            // Plan's message explains why crafting is refused.
            bool can = !_crafting && FletcherCraftService.Plan(Player.m_localPlayer, _station, _current, _wood, _batches, out ignored, out message);
            _action.interactable = !_crafting && can; _status.text = _crafting ? CraftProgressLabel() : (can ? FletcherText.T("ready") : message); SetLabel(_action, _crafting ? FletcherText.T("crafting") : FletcherText.T("craft") + " ×" + FletcherCatalog.OutputAmount(_wood, _batches)); _batchLabel.text = FletcherText.T("batches") + ": " + _batches + " → " + FletcherCatalog.OutputAmount(_wood, _batches) + "×";
        }

        /// <summary>
        /// Cheap change detector: a 17/31 hash over item count and each item's prefab id and stack
        /// size, with unchecked arithmetic so overflow wraps instead of throwing. A missing player
        /// or inventory gives 0; null items are skipped but still counted.
        /// </summary>
        static int InventorySignature(Player player)
        {
            if (player == null || player.GetInventory() == null) return 0;
            var items = player.GetInventory().GetAllItems();
            unchecked
            {
                int h = 17;
                h = h * 31 + items.Count;
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    if (item == null) continue;
                    string id = FletcherCraftService.PrefabId(item);
                    h = h * 31 + (id != null ? id.GetHashCode() : 0);
                    h = h * 31 + item.m_stack;
                }
                return h;
            }
        }

        /// <summary>
        /// Sums stack sizes of all inventory items whose prefab id equals the given id; 0 when
        /// there is no local player.
        /// </summary>
        static int CountInventory(string id)
        {
            int total = 0; var player = Player.m_localPlayer;
            if (player != null)
                foreach (var item in player.GetInventory().GetAllItems()) if (FletcherCraftService.PrefabId(item) == id) total += item.m_stack;
            return total;
        }

        /// <summary>
        /// Starts a timed craft after Plan accepts the current selection; the planned item map is
        /// discarded here, and materials are handled by Commit in FinishCraft. Nothing happens
        /// while a craft is running or the page is closed.
        /// </summary>
        static void BeginCraft()
        {
            if (_crafting || _current == null || !Active) return;

            Dictionary<ItemDrop.ItemData, int> ignored;
            string message;
            if (!FletcherCraftService.Plan(Player.m_localPlayer, _station, _current, _wood, _batches, out ignored, out message))
            {
                // Refresh rewrites the status line, so the refusal message is set after it to stay
                // visible.
                Refresh();
                if (_status != null) _status.text = message;
                return;
            }

            _pendingDefinition = _current;
            _pendingWood = _wood;
            _pendingBatches = _batches;
            _crafting = true;
            // Duration scales with the snapshot batch count, e.g. 4 batches end 8 s after now.
            _craftEndAt = Time.time + CraftSecondsPerBatch * _pendingBatches;
            // Zero lets the next processed Tick update the countdown straight away.
            _nextProgressUpdate = 0f;
            if (_action != null) _action.interactable = false;
            ShowCraftProgress();
            SetLabel(_action, FletcherText.T("crafting"));
        }

        /// <summary>
        /// Remaining time is clamped at zero and printed against the full duration, e.g. 1.2 s left
        /// of 4 batches reads "… 1.2s / 8s".
        /// </summary>
        static string CraftProgressLabel()
        {
            float remaining = Mathf.Max(0f, _craftEndAt - Time.time);
            return FletcherText.T("crafting") + " " + remaining.ToString("0.0") + "s / " + (CraftSecondsPerBatch * _pendingBatches).ToString("0.#") + "s";
        }

        static void ShowCraftProgress()
        {
            if (_crafting && _status != null) _status.text = CraftProgressLabel();
        }

        /// <summary>
        /// Drops any running craft without committing anything; it does not redraw, so callers run
        /// Refresh or Close afterwards.
        /// </summary>
        static void CancelPendingCraft()
        {
            _crafting = false;
            _pendingDefinition = null;
            _pendingWood = null;
            _pendingBatches = 0;
            _craftEndAt = 0f;
        }

        /// <summary>
        /// Commits the snapshot taken in BeginCraft. The snapshot is cleared before Commit so
        /// Refresh sees no running craft and re-enables the action button; the status line is then
        /// replaced with Commit's message, or a generic missing-materials text when that message
        /// starts with the "missing" text.
        /// </summary>
        static void FinishCraft()
        {
            if (!_crafting) return;

            var definition = _pendingDefinition;
            var wood = _pendingWood;
            var batches = _pendingBatches;
            CancelPendingCraft();

            string message;
            bool ok = FletcherCraftService.Commit(Player.m_localPlayer, _station, definition, wood, batches, out message);
            Refresh();
            if (_status != null)
            {
                _status.text = ok || message == null || !message.StartsWith(FletcherText.T("missing"), StringComparison.Ordinal)
                    ? message
                    : FletcherText.T("missing_materials");
            }
        }

        /// <summary>
        /// Localized display name of an item prefab id, falling back to the raw id when no prefab
        /// or ItemDrop is found, and to the "none" text for null.
        /// </summary>
        static string Name(string id)
        {
            if (id == null) return FletcherText.T("none");
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(id) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            return drop != null ? Localization.instance.Localize(drop.m_itemData.m_shared.m_name) : id;
        }

        /// <summary>
        /// Hides the page but keeps it for reuse, restores the native panel to its state at Open,
        /// and clears station and poll markers so the next Open starts with a fresh refresh.
        /// </summary>
        internal static void Close()
        {
            CancelPendingCraft();
            if (_root != null && _root.activeSelf) _root.SetActive(false);
            if (_native != null) _native.SetActive(_wasActive);
            _native = null; _station = null; _current = null; _lastInventorySignature = int.MinValue; _lastStationLevel = -1; _nextRefresh = 0f; _nextForcedRefresh = 0f;
            SetTabState();
        }

        /// <summary>
        /// Destroys the page and drops every reference into it, including the button maps, so the
        /// next Open builds a new page.
        /// </summary>
        static void ReleasePanel()
        {
            if (_root != null) Destroy(_root);
            _root = null; _cachedPanelOwner = null; _previewName = _summary = _status = _batchLabel = null;
            _icon = null; _action = null; _familyArrowButton = _familyBoltButton = null;
            WoodButtons.Clear(); TipButtons.Clear(); OffsetButtons.Clear();
        }

        /// <summary>
        /// Full teardown: closes the page, destroys page and tab holder, and forgets the recorded
        /// GUI and all cached styles, so the next Tick resolves everything again.
        /// </summary>
        internal static void Reset()
        {
            Close();
            ReleasePanel();
            if (_entry != null) Destroy(_entry);
            _entry = null; _gui = null; _standardTab = null; _ammoTab = null;
            _font = null; _fontMaterial = null; _buttonStyle = null; _tabStyle = null; _panelStyle = null;
            _nativeHeaderStyle = null; _nativeListStyle = null; _nativeButtonTextStyle = null;
            _lastTickFrame = -1; _lastTabVisualState = -1;
        }

        /// <summary>
        /// Writes the text of the button's first TextMeshPro child, only when it differs.
        /// </summary>
        static void SetLabel(Button button, string text)
        {
            TMP_Text label = button != null ? button.GetComponentInChildren<TMP_Text>() : null;
            if (label != null && label.text != text) label.text = text;
        }

        /// <summary>
        /// Makes the object fill exactly the given fraction of its parent by setting anchors and
        /// zeroing offsets.
        /// </summary>
        static void Place(GameObject obj, float x0, float y0, float x1, float y1)
        {
            RectTransform r = obj.GetComponent<RectTransform>();
            r.anchorMin = new Vector2(x0, y0); r.anchorMax = new Vector2(x1, y1);
            r.offsetMin = Vector2.zero; r.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Forwards to UnityEngine.Object.Destroy, which removes the object at the end of the
        /// current frame rather than immediately.
        /// </summary>
        static void Destroy(GameObject obj)
        {
            UnityEngine.Object.Destroy(obj);
        }

        /// <summary>
        /// Picks native style sources from the GUI: tab, craft button, header and list labels, and
        /// the panel background image. The font comes from the first of header, list and tab labels
        /// that has one, then any label under the GUI, then a loaded font asset found by name; if
        /// all fail, _font stays null and building stops.
        /// </summary>
        static void ResolveVanillaStyle(InventoryGui gui, GameObject native)
        {
            _tabStyle = gui != null ? gui.m_tabCraft : null;
            _buttonStyle = gui != null ? gui.m_craftButton : null;
            _nativeHeaderStyle = gui != null ? gui.m_recipeName : null;
            _nativeListStyle = gui != null ? gui.m_itemCraftType : null;
            _nativeButtonTextStyle = _tabStyle != null ? _tabStyle.GetComponentInChildren<TMP_Text>(true) : null;

            // Prefer the native recipe panel's own image. A texture-only lookup can pick the
            // scene's ScenesMaster atlas, which renders as a black square when the two objects do
            // not share the same sprite atlas/material.
            _panelStyle = native != null ? native.GetComponent<Image>() : null;
            // An image without a sprite is no use as a template, so the search below then looks at
            // child backgrounds.
            if (_panelStyle != null && _panelStyle.sprite == null) _panelStyle = null;
            if (_panelStyle == null && native != null)
            {
                float best = -1f;
                foreach (var image in native.GetComponentsInChildren<Image>(true))
                {
                    if (image == null || image.sprite == null) continue;
                    if (!string.Equals(image.name, "Bkg", StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(image.name, "Background", StringComparison.OrdinalIgnoreCase)
                        && !string.Equals(image.name, "BG", StringComparison.OrdinalIgnoreCase)) continue;
                    var rt = image.rectTransform;
                    // Among children named Bkg, Background or BG with a sprite, the largest by
                    // area wins; the absolute value keeps negative rect sizes from ranking first.
                    float area = rt != null ? Mathf.Abs(rt.rect.width * rt.rect.height) : 0f;
                    if (area > best) { _panelStyle = image; best = area; }
                }
            }

            // Use a native label whose sprite asset, fallback and shared material agree.
            _font = null; _fontMaterial = null;
            foreach (TMP_Text visual in new TMP_Text[] { _nativeHeaderStyle, _nativeListStyle, _nativeButtonTextStyle })
            {
                if (visual != null && visual.font != null)
                {
                    _font = visual.font;
                    _fontMaterial = visual.fontSharedMaterial != null ? visual.fontSharedMaterial : visual.font.material;
                    return;
                }
            }
            if (gui != null)
            {
                foreach (TMP_Text text in gui.GetComponentsInChildren<TMP_Text>(true))
                {
                    if (text == null || text.font == null) continue;
                    _font = text.font; _fontMaterial = text.fontSharedMaterial; return;
                }
            }
            foreach (var asset in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
            {
                if (asset != null && string.Equals(asset.name, "Valheim-AveriaSansLibre", StringComparison.OrdinalIgnoreCase))
                {
                    _font = asset; _fontMaterial = asset.material; break;
                }
            }
        }

        /// <summary>
        /// Gives the page root the native panel's sprite, type, material, aspect setting and
        /// colour, or a flat WindowColor fill when no panel template was found.
        /// </summary>
        static void CopyPanelStyle(Image image)
        {
            if (_panelStyle != null && _panelStyle.sprite != null)
            {
                image.sprite = _panelStyle.sprite;
                image.type = _panelStyle.type;
                image.material = _panelStyle.material;
                image.preserveAspect = _panelStyle.preserveAspect;
                // Keep the vanilla frame colour. The only custom tints are
                // transparency layers; a gold panel tint is reserved for selection.
                image.color = _panelStyle.color;
            }
            else image.color = WindowColor;
        }

        /// <summary>
        /// Copies sprite and material from the native craft button, or the tab when that has no
        /// image, and then sets a white base colour that SetButtonState later replaces.
        /// </summary>
        static void StyleButtonImage(Image image)
        {
            var template = _buttonStyle != null ? _buttonStyle.targetGraphic as Image : null;
            if (template == null && _tabStyle != null) template = _tabStyle.targetGraphic as Image;
            if (template != null && template.sprite != null)
            {
                image.sprite = template.sprite;
                image.type = template.type;
                image.material = template.material;
                image.preserveAspect = template.preserveAspect;
            }
            // Keep Valheim's authored button texture, but avoid flat translucent rectangles.
            // StyleButtonImage may be called with a panel image too; selected/disabled states
            // below still communicate state without orange/grey backgrounds.
            image.color = ButtonColor;
        }

        /// <summary>
        /// The tint colours set here are multiplied with the image colour chosen by SetButtonState,
        /// so hover and press feedback still shows on selected and disabled buttons.
        /// </summary>
        static void ConfigureButton(Button button, Image image, Action click)
        {
            button.targetGraphic = image; button.transition = Selectable.Transition.ColorTint;
            ColorBlock colors = ColorBlock.defaultColorBlock;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1f, .96f, .74f, 1f);
            colors.selectedColor = colors.highlightedColor;
            colors.pressedColor = new Color(.86f, .73f, .51f, 1f);
            colors.disabledColor = new Color(.55f, .52f, .47f, .72f);
            colors.fadeDuration = .09f;
            button.colors = colors;
            // A null click action leaves the button without a listener.
            if (click != null) button.onClick.AddListener(delegate { click(); });
        }

        /// <summary>
        /// Creates a text element filling the given fraction of the parent. It is kept inactive
        /// until font, material and layout are set, and uses ellipsis truncation for overflow.
        /// </summary>
        static TMP_Text Text(Transform parent, string text, float x0, float y0, float x1, float y1, int size, TextAlignmentOptions alignment, Color color)
        {
            GameObject go = new GameObject("Text", typeof(RectTransform)); go.SetActive(false); go.transform.SetParent(parent, false); Place(go, x0, y0, x1, y1);
            TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
            // Use small native list fonts for body text and the native header style for title.
            TMP_Text visual = _nativeListStyle;
            // Sizes of 18 and above take the native header style, so the title and the minus and
            // plus buttons match the header while smaller text uses the list style.
            if (size >= 18 && _nativeHeaderStyle != null) visual = _nativeHeaderStyle;
            if (visual != null && visual.font != null)
            {
                t.font = visual.font;
                t.fontSharedMaterial = visual.fontSharedMaterial != null ? visual.fontSharedMaterial : _fontMaterial;
            }
            else if (_font != null)
            {
                t.font = _font;
                // Never mix the atlas with the material from a different asset. That mismatch
                // creates massive header glyphs and produces turquoise blob artifacts.
                if (_fontMaterial != null) t.fontSharedMaterial = _fontMaterial;
            }
            t.fontSize = size; t.text = text; t.color = color; t.alignment = alignment; t.raycastTarget = false;
            t.textWrappingMode = TextWrappingModes.Normal; t.overflowMode = TextOverflowModes.Ellipsis;
            if (visual != null) t.fontStyle = visual.fontStyle;
            go.SetActive(true);
            return t;
        }

        /// <summary>
        /// Creates a tinted rectangle that ignores raycasts; the padded flag only chooses between
        /// PanelColor and a fainter tint and adds no spacing.
        /// </summary>
        static Image Panel(Transform parent, float x0, float y0, float x1, float y1, bool padded = true)
        {
            GameObject go = new GameObject("Panel", typeof(RectTransform), typeof(Image)); go.transform.SetParent(parent, false); Place(go, x0, y0, x1, y1);
            Image img = go.GetComponent<Image>(); img.color = padded ? PanelColor : new Color(.21f, .13f, .05f, .07f); img.raycastTarget = false; return img;
        }

        /// <summary>
        /// Creates a styled button with a centered label. With tab set, it takes the native tab
        /// sprite and, where available, the native tab label font, material and style.
        /// </summary>
        static Button Button(Transform parent, string text, float x0, float y0, float x1, float y1, Action click, int fontSize, bool tab = false)
        {
            GameObject go = new GameObject("Button", typeof(RectTransform), typeof(Image), typeof(Button)); go.transform.SetParent(parent, false); Place(go, x0, y0, x1, y1);
            Image img = go.GetComponent<Image>(); StyleButtonImage(img);
            if (tab && _tabStyle != null)
            {
                var image = (_tabStyle.targetGraphic as Image);
                if (image != null && image.sprite != null)
                { img.sprite = image.sprite; img.type = image.type; img.material = image.material; img.preserveAspect = image.preserveAspect; img.color = Color.white; }
            }
            Button b = go.GetComponent<Button>(); ConfigureButton(b, img, click);
            TMP_Text label = Text(go.transform, text, .02f, .02f, .98f, .98f, fontSize, TextAlignmentOptions.Center, TextColor);
            var native = _nativeButtonTextStyle;
            if (tab && native != null && native.font != null) { label.font = native.font; label.fontSharedMaterial = native.fontSharedMaterial; label.fontStyle = native.fontStyle; }
            return b;
        }
    }
}
