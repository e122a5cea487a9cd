/*
 * Runs a custom two-tab alchemy panel built in code beside the InventoryGui crafting panel. The
 * crafting panel is hidden while this panel is open and put back to its saved state on close. Open
 * builds the panel or reuses a cached one and resets all state. Tick runs once per frame: it polls
 * whether the lab is usable, advances a brew or research timer, and re-renders a tab when an
 * inventory signature or dirty flag changes. The Brew tab fills one base, one catalyst and six
 * reagent selections from clicks, double clicks, drags and slot drops, then renders requirements
 * and output through AlchemyFormulaResolver. The Research tab lists reagents with filters and
 * records a timed study through AlchemyKnowledgeStore.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Brivovel.Alchemy
{
    /// <summary>
    /// Widgets live in static fields and are nulled together in ReleaseUiTree. Any new widget field
    /// must also be cleared there, so that a rebuilt panel never writes into destroyed objects.
    /// Selections, timers and dirty flags are also static, so the controller serves one
    /// InventoryGui and one player at a time.
    /// </summary>
    internal static class AlchemyLabUiController
    {
        /// <summary>
        /// Chooses which view is active. SwitchTab cancels any running brew or research whenever
        /// this value changes, so a timer never runs on a hidden tab.
        /// </summary>
        internal enum Tab
        {
            Brew,
            Research
        }

        /// <summary>
        /// Handles to one reusable line of the requirement list. A row shows one of three modes at
        /// a time: a single fill bar (ShowBrewRequirement), proportional coloured segments
        /// (ShowCompositionRow), or a stable/volatile track with a pointer (ShowExperimentBalance,
        /// ShowBalanceRequirement). Each renderer hides the parts the other modes use.
        /// </summary>
        private sealed class BrewRequirementRow
        {
            internal GameObject Root;
            internal TMP_Text Label;
            internal Image Fill;
            internal Image BalanceTrack;
            internal Image BalancePointer;
            /// <summary>
            /// Five segment images, one per affinity colour. The essence composition row uses only
            /// the first three.
            /// </summary>
            internal Image[] Segments;
        }

        /// <summary>
        /// Data gathered for one reagent by BuildResearchList before sorting, grouping and laying
        /// out rows.
        /// </summary>
        private sealed class ResearchListEntry
        {
            internal AlchemyReagentDefinition Reagent;
            internal ItemDrop.ItemData Item;
            internal string DisplayName;
            internal bool Known;
            /// <summary>
            /// Label used to sort and group entries. Consecutive entries with the same label share
            /// one header row in the list.
            /// </summary>
            internal string GroupLabel;
        }

        /// <summary>
        /// Cycled in declaration order by CycleResearchDiscovery, modulo 3, so the button steps
        /// All, Unresearched, Researched and back.
        /// </summary>
        private enum ResearchDiscoveryFilter
        {
            All,
            Unresearched,
            Researched
        }

        /// <summary>
        /// Cycled modulo 6 by CycleResearchGroup in this declaration order. Name grouping disables
        /// the focus button and sorts known reagents by name only.
        /// </summary>
        private enum ResearchStatGroup
        {
            Name,
            Essence,
            Affinity,
            Stability,
            Volatility,
            EffectiveCap
        }

        /// <summary>
        /// One of the five stat bars in the research detail pane, updated by SetResearchStatBar.
        /// </summary>
        private sealed class ResearchStatRow
        {
            internal TMP_Text Label;
            internal Image Fill;
        }

        /// <summary>
        /// Invisible overlay placed on each brew slot so the event system reports releases, drops
        /// and clicks over the slot. LogicalIndex follows the slot numbering: 0 base, 1 catalyst, 2
        /// to 7 the six reagents.
        /// </summary>
        private sealed class AlchemySlotDropTarget : MonoBehaviour, IPointerUpHandler, IDropHandler, IPointerClickHandler
        {
            internal int LogicalIndex;

            /// <summary>
            /// A left-button release over the slot can end a drag that began in the inventory grid,
            /// so it tries to place the item being dragged.
            /// </summary>
            public void OnPointerUp(PointerEventData eventData)
            {
                if (eventData != null && eventData.button == PointerEventData.InputButton.Left)
                    TryAssignPointerDrop(LogicalIndex);
            }

            /// <summary>
            /// A drop is handled for any pointer button, unlike the release and click handlers.
            /// </summary>
            public void OnDrop(PointerEventData eventData)
            {
                TryAssignPointerDrop(LogicalIndex);
            }

            /// <summary>
            /// Right click empties the slot; left click tries to place the dragged or recently
            /// clicked item.
            /// </summary>
            public void OnPointerClick(PointerEventData eventData)
            {
                if (eventData == null) return;
                if (eventData.button == PointerEventData.InputButton.Right) ClearSlot(LogicalIndex);
                else if (eventData.button == PointerEventData.InputButton.Left) TryAssignPointerDrop(LogicalIndex);
            }
        }

        /// <summary>
        /// Placement request for CreateImage: either stretch over the parent, or pass Min as
        /// top-left and Max as bottom-right offsets to ApplyOffsets.
        /// </summary>
        private struct RectSpec
        {
            internal Vector2 Min;
            internal Vector2 Max;
            internal bool Stretch;

            internal RectSpec(Vector2 min, Vector2 max, bool stretch = false)
            {
                Min = min;
                Max = max;
                Stretch = stretch;
            }
        }

        /// <summary>
        /// Seconds of accumulated Tick time a study needs. The research description text also
        /// states ten seconds, so the two must change together.
        /// </summary>
        private const float ResearchDuration = 10f;
        /// <summary>
        /// Seconds a brew runs before the mixture is resolved again and committed.
        /// </summary>
        private const float BrewDuration = 2f;
        /// <summary>
        /// Longest gap in unscaled seconds between two Select clicks on the same item that still
        /// counts as a double click.
        /// </summary>
        private const float DoubleClickWindow = 0.34f;
        /// <summary>
        /// Length of ReagentSelections. The slot layout code assumes six reagent slots plus base
        /// and catalyst, eight slots in all.
        /// </summary>
        private const int ReagentSlotCount = 6;
        /// <summary>
        /// Interval in seconds between signature checks while no brew or research is running.
        /// </summary>
        private const float PassiveRefreshInterval = 0.25f;
        /// <summary>
        /// Interval in seconds between checks of AlchemyLabService.IsUsable in Tick.
        /// </summary>
        private const float UsabilityPollInterval = 0.20f;

        /// <summary>
        /// Colours for essence and affinity bars, segments and coloured text. ReagentCountColor
        /// also serves as the fallback for enum values without their own colour.
        /// </summary>
        private static readonly Color EssenceHealth = new Color(0.92f, 0.24f, 0.29f, 1f);
        private static readonly Color EssenceStamina = new Color(0.98f, 0.79f, 0.18f, 1f);
        private static readonly Color EssenceEitr = new Color(0.68f, 0.37f, 0.92f, 1f);
        private static readonly Color ElementFrost = new Color(0.71f, 0.9f, 1f, 1f);
        private static readonly Color ElementFire = new Color(1f, 0.47f, 0.16f, 1f);
        private static readonly Color ElementLightning = new Color(0.27f, 0.46f, 0.9f, 1f);
        private static readonly Color ElementPoison = new Color(0.3f, 0.82f, 0.29f, 1f);
        private static readonly Color ElementSpirit = new Color(0.25f, 0.82f, 0.75f, 1f);
        private static readonly Color ReagentCountColor = new Color(0.87f, 0.69f, 0.42f, 1f);

        /// <summary>
        /// Set by Open and cleared by Close. Together with _root they define Active.
        /// </summary>
        private static InventoryGui _gui;
        private static Player _player;
        /// <summary>
        /// The crafting panel this controller hides. _vanillaCraftingInitialActive keeps its active
        /// state from Open so Close can restore it.
        /// </summary>
        private static Transform _vanillaCraftingRoot;
        private static bool _vanillaCraftingInitialActive;
        private static GameObject _root;
        /// <summary>
        /// The InventoryGui and crafting root the cached _root was built for. Open rebuilds the
        /// panel when either no longer matches.
        /// </summary>
        private static InventoryGui _cachedUiOwner;
        private static Transform _cachedCraftingRoot;
        private static Tab _tab = Tab.Brew;
        /// <summary>
        /// Last brew or research message, appended to the brew description. It is cleared whenever
        /// inputs change.
        /// </summary>
        private static string _lastFeedback = string.Empty;

        private static TMP_Text _header;
        private static Button _brewTab;
        private static Button _researchTab;
        private static GameObject _brewView;
        private static GameObject _researchView;

        // ------------------------------------------------------------------ Brew UI
        private static TMP_Text _brewName;
        private static Image _brewOutputIcon;
        private static TMP_Text _brewDescription;
        private static RectTransform _brewDescriptionContent;
        private static TMP_Text _brewRequirementHint;
        private static RectTransform _brewRequirementContent;
        /// <summary>
        /// Twelve rows created once in BuildBrewUi and reused on every render. In experimental mode
        /// rows 0 to 3 have fixed roles: essence, affinity, balance, distinct count.
        /// </summary>
        private static readonly List<BrewRequirementRow> BrewRequirementRows = new List<BrewRequirementRow>(12);
        /// <summary>
        /// One contribution label per reagent slot, indexed like ReagentSelections rather than by
        /// logical slot.
        /// </summary>
        private static readonly List<TMP_Text> BrewSlotContributions = new List<TMP_Text>(ReagentSlotCount);
        private static TMP_Text _brewStatus;
        private static Button _brewAction;
        private static GameObject _brewProgressRoot;
        private static Image _brewProgressFill;
        private static Button _brewProgressCancel;
        /// <summary>
        /// Base and catalyst always hold quantity 1 when set. The resolver and the brew transaction
        /// read them together with ReagentSelections.
        /// </summary>
        private static readonly AlchemySelection BaseSelection = new AlchemySelection();
        private static readonly AlchemySelection CatalystSelection = new AlchemySelection();
        private static readonly AlchemySelection[] ReagentSelections = CreateReagentSelections();
        /// <summary>
        /// Eight slot objects in logical order: base, catalyst, then six reagents. UpdateBrewSlots
        /// does nothing unless all eight exist.
        /// </summary>
        private static readonly List<GameObject> BrewSlots = new List<GameObject>();
        private static readonly List<GameObject> BrewRecipeRows = new List<GameObject>();
        /// <summary>
        /// Recipe row backgrounds keyed by formula id, recoloured by UpdateBrewRecipeSelection to
        /// mark the selected recipe.
        /// </summary>
        private static readonly Dictionary<string, Image> BrewRecipeRowBackgrounds =
            new Dictionary<string, Image>(StringComparer.Ordinal);
        private static RectTransform _brewRecipeContent;
        /// <summary>
        /// Formula picked in the recipe list or learned by the last brew. It is shown as a guide
        /// whenever the current inputs do not resolve to a formula.
        /// </summary>
        private static string _brewSelectedFormulaId = string.Empty;
        /// <summary>
        /// When true, the next RenderBrew rebuilds the discovered-recipe list. It is set on Open,
        /// on Close and after a brew teaches a formula.
        /// </summary>
        private static bool _brewCatalogDirty = true;

        // ------------------------------------------------------------------ Research UI
        private static RectTransform _researchContent;
        private static TMP_Text _researchName;
        private static Image _researchIcon;
        private static TMP_Text _researchDescription;
        private static TMP_Text _researchStatus;
        private static Button _researchAction;
        private static GameObject _researchProgressRoot;
        private static Image _researchProgressFill;
        private static Button _researchProgressCancel;
        /// <summary>
        /// Prefab id of the selected reagent. It wins over _researchSelected in every lookup,
        /// because the selected item may be an ObjectDB template rather than an inventory item.
        /// </summary>
        private static string _researchSelectedPrefabId = string.Empty;
        private static readonly List<GameObject> ResearchRows = new List<GameObject>();
        private static readonly Dictionary<string, Image> ResearchRowBackgrounds =
            new Dictionary<string, Image>(StringComparer.Ordinal);
        /// <summary>
        /// Outlines drawn on the selected or hovered research row, keyed by prefab id like the
        /// backgrounds.
        /// </summary>
        private static readonly Dictionary<string, Outline> ResearchRowOutlines =
            new Dictionary<string, Outline>(StringComparer.Ordinal);
        /// <summary>
        /// Known state per research row, read by UpdateResearchRowSelection to choose green or
        /// amber tints.
        /// </summary>
        private static readonly Dictionary<string, bool> ResearchRowKnown =
            new Dictionary<string, bool>(StringComparer.Ordinal);
        private static string _researchHoveredId = string.Empty;
        private static Button _researchDiscoveryButton;
        private static Button _researchGroupButton;
        private static Button _researchFocusButton;
        private static TMP_Text _researchListSummary;
        private static TMP_Text _researchHoverHint;
        private static ResearchDiscoveryFilter _researchDiscovery = ResearchDiscoveryFilter.All;
        private static ResearchStatGroup _researchGroup = ResearchStatGroup.Name;
        /// <summary>
        /// Zero means no focus filter. Other values are read according to _researchGroup: an enum
        /// value, a sign, or capped versus uncapped.
        /// </summary>
        private static int _researchFocusIndex;
        private static readonly List<ResearchStatRow> ResearchStats = new List<ResearchStatRow>(5);
        /// <summary>
        /// Largest absolute catalog value per stat, used to scale the research stat bars. Each
        /// starts at 1, so a bar never divides by zero.
        /// </summary>
        private static readonly float[] ResearchStatMax = { 1f, 1f, 1f, 1f, 1f };
        private static ItemDrop.ItemData _researchSelected;
        /// <summary>
        /// Inventory item under study. TickResearch cancels the study if this exact item leaves the
        /// inventory.
        /// </summary>
        private static ItemDrop.ItemData _researchingItem;
        private static float _researchTimer;
        private static bool _researching;

        private static float _brewTimer;
        private static bool _brewing;
        /// <summary>
        /// Last whole percent written to the status text. -1 forces the next tick to write it.
        /// </summary>
        private static int _lastBrewProgressPercent = -1;
        private static int _lastResearchProgressPercent = -1;

        /// <summary>
        /// Item and unscaled time of the last single Select click, compared by
        /// HandlePlayerInventorySelection to detect a double click.
        /// </summary>
        private static ItemDrop.ItemData _lastInventoryClickItem;
        /// <summary>
        /// Most recent Select-clicked item. It is kept for DragCandidateWindow seconds, so that a
        /// release over an alchemy slot can place it even when no drag item is live.
        /// </summary>
        private static ItemDrop.ItemData _dragCandidateItem;
        private static float _lastInventoryClickTime = -999f;
        private const float DragCandidateWindow = 1.5f;
        private static float _dragCandidateTime = -999f;
        /// <summary>
        /// Private InventoryGui members reached through HarmonyLib reflection. Any of them is null
        /// when the member is not found, and the helpers that use them then do nothing or return
        /// defaults.
        /// </summary>
        private static readonly FieldInfo DragItemField = AccessTools.Field(typeof(InventoryGui), "m_dragItem");
        private static readonly FieldInfo DragAmountField = AccessTools.Field(typeof(InventoryGui), "m_dragAmount");
        private static readonly MethodInfo SetupDragItemMethod = AccessTools.Method(typeof(InventoryGui), "SetupDragItem");
        /// <summary>
        /// int.MinValue is the reset value. Open, Close, filter changes and finished research set
        /// it so the next comparison registers a change.
        /// </summary>
        private static int _lastResearchInventorySignature = int.MinValue;
        private static int _lastBrewInventorySignature = int.MinValue;
        /// <summary>
        /// Dirty flags make Tick render a tab on the next frame. RenderBrew and RenderResearch
        /// clear them as their first step.
        /// </summary>
        private static bool _brewDirty = true;
        private static bool _researchDirty = true;
        private static float _passiveRefreshTimer;
        private static float _usabilityPollTimer;
        /// <summary>
        /// Time.frameCount of the last processed Tick. Repeated calls within one frame therefore
        /// advance the timers only once.
        /// </summary>
        private static int _lastTickFrame = -1;
        /// <summary>
        /// Font used by CreateText when its style source has none. ResolveFallbackFont chooses it
        /// again on every Open.
        /// </summary>
        private static TMP_FontAsset _fallbackFont;
        private static Material _fallbackFontMaterial;

        /// <summary>
        /// True only between a successful Open and Close. Most entry points return at once when it
        /// is false.
        /// </summary>
        internal static bool Active
        {
            get { return _gui != null && _player != null && _root != null; }
        }

        /// <summary>
        /// Resets tab, filters, selections and timers before the crafting root is looked up, so a
        /// failed lookup still leaves a clean state with _gui and _player cleared. An already open
        /// panel is closed first, which restores the previous crafting panel's active state.
        /// </summary>
        internal static void Open(InventoryGui gui, Player player)
        {
            if (gui == null || player == null) return;
            if (Active) Close();
            _gui = gui;
            _player = player;
            _tab = Tab.Brew;
            _lastFeedback = string.Empty;
            _researchSelected = null;
            _researchSelectedPrefabId = string.Empty;
            _researchDiscovery = ResearchDiscoveryFilter.All;
            _researchGroup = ResearchStatGroup.Name;
            _researchFocusIndex = 0;
            _researchHoveredId = string.Empty;
            _lastResearchInventorySignature = int.MinValue;
            _lastBrewInventorySignature = int.MinValue;
            _brewDirty = true;
            _researchDirty = true;
            _brewCatalogDirty = true;
            _brewSelectedFormulaId = string.Empty;
            _passiveRefreshTimer = 0f;
            _usabilityPollTimer = 0f;
            _lastTickFrame = -1;
            // The cancel calls run before any rebuild. They tolerate null widgets because
            // SetProgress and SetProgressVisible check for null.
            CancelResearch();
            CancelBrew();
            ClearSelections();

            // Without the crafting root there is nothing to hide or place the panel beside. Open
            // then aborts and Active stays false.
            _vanillaCraftingRoot = FindCraftingRoot(gui);
            if (_vanillaCraftingRoot == null)
            {
                ModLog.ErrorOnce("alchemy-ui-crafting-root",
                    "[Alchemy] InventoryGui Crafting root could not be resolved; Alchemy UI open was aborted.");
                _gui = null;
                _player = null;
                return;
            }

            // Captured before SetVanillaCraftingVisible(false) hides the panel, so Close restores
            // the state the player had.
            _vanillaCraftingInitialActive = _vanillaCraftingRoot.gameObject.activeSelf;
            // Must run before BuildStandaloneUi, because CreateText falls back to the font chosen
            // here.
            ResolveFallbackFont(gui);
            if (_root == null || _cachedUiOwner != gui || _cachedCraftingRoot != _vanillaCraftingRoot ||
                _brewView == null || _researchView == null || _root.transform.parent != _vanillaCraftingRoot.parent)
            {
                // Reuse the cached panel only while it still belongs to this
                // InventoryGui and crafting root; otherwise rebuild it.
                ReleaseUiTree();
                BuildStandaloneUi(gui, _vanillaCraftingRoot);
                _cachedUiOwner = gui;
                _cachedCraftingRoot = _vanillaCraftingRoot;
            }
            else
            {
                _root.SetActive(true);
                // A sibling index one past the crafting panel draws this panel above it, since
                // later siblings render on top in a Unity UI canvas.
                _root.transform.SetSiblingIndex(_vanillaCraftingRoot.GetSiblingIndex() + 1);
            }
            SetVanillaCraftingVisible(false);
            SetRootVisible(true);
            // force is true so the Brew tab renders even though _tab was already set to Brew
            // above.
            SwitchTab(Tab.Brew, true);
        }

        /// <summary>
        /// Cancels timers, clears selections, deactivates the panel but keeps it for reuse, and
        /// restores the crafting panel to the state saved in Open. It can be called when nothing is
        /// open, since each step checks for null first.
        /// </summary>
        internal static void Close()
        {
            CancelBrew();
            CancelResearch();
            ClearSelections();
            // The panel is only deactivated here; ReleaseUiTree is the path that destroys it.
            if (_root != null && _root.activeSelf) _root.SetActive(false);
            if (_vanillaCraftingRoot != null)
                _vanillaCraftingRoot.gameObject.SetActive(_vanillaCraftingInitialActive);
            _vanillaCraftingRoot = null;
            _gui = null;
            _player = null;
            _researchSelected = null;
            _researchSelectedPrefabId = string.Empty;
            _lastFeedback = string.Empty;
            _lastResearchInventorySignature = int.MinValue;
            _lastBrewInventorySignature = int.MinValue;
            _brewDirty = true;
            _researchDirty = true;
            _brewCatalogDirty = true;
            _brewSelectedFormulaId = string.Empty;
            _passiveRefreshTimer = 0f;
            _usabilityPollTimer = 0f;
            _lastTickFrame = -1;
            _lastInventoryClickItem = null;
            _lastInventoryClickTime = -999f;
            _dragCandidateItem = null;
            _dragCandidateTime = -999f;
            _brewing = false;
            _brewTimer = 0f;
        }

        /// <summary>
        /// Destroys the panel and all generated rows, then nulls every widget reference and empties
        /// the row lists. Later renders then find _brewName or _researchName null and return early
        /// instead of touching destroyed objects.
        /// </summary>
        private static void ReleaseUiTree()
        {
            DestroyResearchRows();
            DestroyBrewRecipeRows();
            if (_root != null) Object.Destroy(_root);
            _root = null;
            _cachedUiOwner = null;
            _cachedCraftingRoot = null;
            _header = null;
            _brewTab = null;
            _researchTab = null;
            _brewView = null;
            _researchView = null;
            _brewName = null;
            _brewOutputIcon = null;
            _brewDescription = null;
            _brewDescriptionContent = null;
            _brewRequirementHint = null;
            _brewRequirementContent = null;
            BrewRequirementRows.Clear();
            BrewSlotContributions.Clear();
            _brewStatus = null;
            _brewAction = null;
            _brewProgressRoot = null;
            _brewProgressFill = null;
            _brewProgressCancel = null;
            BrewSlots.Clear();
            _brewRecipeContent = null;
            _researchContent = null;
            _researchName = null;
            _researchIcon = null;
            _researchDescription = null;
            _researchStatus = null;
            _researchAction = null;
            _researchProgressRoot = null;
            _researchProgressFill = null;
            _researchProgressCancel = null;
            _researchDiscoveryButton = null;
            _researchGroupButton = null;
            _researchFocusButton = null;
            _researchListSummary = null;
            _researchHoverHint = null;
            _researchHoveredId = string.Empty;
            ResearchStats.Clear();
            ResearchRowKnown.Clear();
        }

        /// <summary>
        /// Full teardown: Close, destroy the cached UI, and forget the fonts so the next Open
        /// resolves them again.
        /// </summary>
        internal static void Reset()
        {
            Close();
            ReleaseUiTree();
            _fallbackFont = null;
            _fallbackFontMaterial = null;
        }

        /// <summary>
        /// Reasserts hiding and visibility after the inventory is shown again. It acts only for the
        /// same InventoryGui this panel was opened on.
        /// </summary>
        internal static void ReassertAfterInventoryShow(InventoryGui gui)
        {
            if (!Active || gui == null || gui != _gui) return;

            SetVanillaCraftingVisible(false);
            SetRootVisible(true);
            Refresh(true);
        }

        /// <summary>
        /// Drops or trims selections whose items changed in the inventory, reasserts visibility and
        /// renders only the active tab.
        /// </summary>
        internal static void Refresh(bool focusView)
        {
            if (!Active) return;

            SanitizeSelections();
            SetVanillaCraftingVisible(false);
            SetRootVisible(true);
            SetTabVisualState();
            if (_tab == Tab.Brew) RenderBrew();
            else RenderResearch(focusView);
        }

        /// <summary>
        /// Per-frame driver. The usability poll may hide the InventoryGui and end the tick. While a
        /// brew or study runs, only its timer advances. Otherwise signatures are checked every
        /// PassiveRefreshInterval and the tab renders when dirty.
        /// </summary>
        internal static void Tick(InventoryGui gui, Player player, float dt)
        {
            if (!Active || gui == null || player == null || gui != _gui || player != _player) return;

            int frame = Time.frameCount;
            if (_lastTickFrame == frame) return;
            _lastTickFrame = frame;

            // A negative dt is treated as zero, so timers never run backwards.
            float delta = Mathf.Max(0f, dt);
            _usabilityPollTimer += delta;
            if (_usabilityPollTimer >= UsabilityPollInterval)
            {
                // The timer resets to zero rather than subtracting the interval, so a long frame
                // triggers one poll, not several.
                _usabilityPollTimer = 0f;
                if (!AlchemyLabService.IsUsable())
                {
                    // Hides the whole InventoryGui once the lab is no longer usable and skips the
                    // rest of this tick.
                    gui.Hide();
                    return;
                }
            }

            // Reasserted every frame, so anything that reactivates the crafting panel while the
            // inventory is open is undone within a frame.
            SetVanillaCraftingVisible(false);
            SetRootVisible(true);
            _passiveRefreshTimer += delta;

            if (_tab == Tab.Research)
            {
                // A running study skips the signature check. TickResearch cancels on its own when
                // the studied item leaves the inventory.
                if (_researching)
                {
                    TickResearch(player, delta);
                    return;
                }

                if (_passiveRefreshTimer >= PassiveRefreshInterval)
                {
                    _passiveRefreshTimer = 0f;
                    int signature = ComputeResearchInventorySignature(player);
                    if (signature != _lastResearchInventorySignature)
                    {
                        // Storing int.MinValue instead of the new signature leaves RenderResearch
                        // to see the difference, store the fresh value and rebuild the list.
                        _lastResearchInventorySignature = int.MinValue;
                        _researchDirty = true;
                    }
                }

                if (_researchDirty) RenderResearch(false);
            }
            else
            {
                if (_brewing)
                {
                    TickBrew(player, delta);
                    return;
                }

                if (_passiveRefreshTimer >= PassiveRefreshInterval)
                {
                    _passiveRefreshTimer = 0f;
                    // A selection whose item was dropped, used up or reduced is repaired here, and
                    // that change alone needs a render.
                    if (SanitizeSelections())
                        _brewDirty = true;
                    int signature = ComputeBrewInventorySignature(player);
                    if (signature != _lastBrewInventorySignature)
                    {
                        // Unlike the research branch, the brew signature is stored here, because
                        // RenderBrew never compares it.
                        _lastBrewInventorySignature = signature;
                        _brewDirty = true;
                    }
                }

                if (_brewDirty) RenderBrew();
            }
        }

        /// <summary>
        /// Routes an item to the first role whose catalog lists its prefab: base, then catalyst,
        /// then reagent. Base and catalyst replace the current choice with quantity 1; a reagent
        /// gains one unit through AddReagent. The modifier argument is not read.
        /// </summary>
        internal static void HandleInventorySelection(ItemDrop.ItemData item, InventoryGrid.Modifier modifier)
        {
            if (!Active || item == null || _tab != Tab.Brew) return;
            string prefab = GetPrefabId(item);

            AlchemyBaseDefinition baseDefinition;
            if (AlchemyBaseCatalog.TryGet(prefab, out baseDefinition))
            {
                BaseSelection.Item = item;
                BaseSelection.Quantity = 1;
                _lastFeedback = string.Empty;
                _brewDirty = true;
                RenderBrew();
                return;
            }

            AlchemyCatalystDefinition catalyst;
            if (AlchemyCatalystCatalog.TryGet(prefab, out catalyst))
            {
                CatalystSelection.Item = item;
                CatalystSelection.Quantity = 1;
                _lastFeedback = string.Empty;
                _brewDirty = true;
                RenderBrew();
                return;
            }

            AlchemyReagentDefinition reagent;
            if (AlchemyReagentCatalog.TryGet(prefab, out reagent))
            {
                // With addStack false each call adds exactly one unit, until every unit of that
                // stack is placed in some slot.
                AddReagent(item, reagent, false);
                _lastFeedback = string.Empty;
                _brewDirty = true;
                RenderBrew();
                return;
            }

            // Items that are not alchemy inputs only produce a message; nothing changes or
            // re-renders.
            _player.Message(MessageHud.MessageType.Center, "That item is not an alchemy input.", 0, null);
        }

        /// <summary>
        /// Primary Alchemy interaction for player-inventory items while the
        /// custom Brew view is active. A double click adds the item to the most
        /// suitable free input slot in one action.
        /// </summary>
        internal static bool HandlePlayerInventorySelection(
            InventoryGui gui,
            InventoryGrid grid,
            ItemDrop.ItemData item,
            InventoryGrid.Modifier modifier)
        {
            // Returns true where this code leaves the click to the inventory, and false where it
            // has handled or blocked it.
            if (!Active || gui == null || grid == null || item == null || _tab != Tab.Brew)
                return true;

            // While a brew is preparing, inventory interaction must not clear,
            // drag or re-select the mixture.
            if (_brewing)
            {
                ShowAlchemyInputError("Wait for brewing to finish or cancel it.");
                return false;
            }

            // Drags stay with the inventory; split and move clicks add directly.
            if (modifier == InventoryGrid.Modifier.Drag)
                return true;
            // Move and Split clicks go straight to HandleInventorySelection, so each such click on
            // a reagent adds one unit.
            if (modifier == InventoryGrid.Modifier.Move || modifier == InventoryGrid.Modifier.Split)
            {
                HandleInventorySelection(item, modifier);
                return false;
            }
            // Any other modifier is passed through unchanged.
            if (modifier != InventoryGrid.Modifier.Select)
                return true;

            // Unscaled time keeps the double-click window independent of the game's time scale.
            float now = Time.unscaledTime;
            _dragCandidateItem = item;
            _dragCandidateTime = now;

            // Valheim starts a deliberate inventory-item drag during the second
            // click of a double-click sequence. Keep that pending drag item so a
            // drag over an Alchemy slot can use its real target slot; if we
            // merely cancel the drag, the pointer-up target disappears before
            // the release event arrives.
            ItemDrop.ItemData pendingDragItem = GetDragItem(gui);
            // Reference equality means two separate stacks of the same prefab never form a double
            // click.
            bool secondClickOnSameItem = ReferenceEquals(_lastInventoryClickItem, item) &&
                                         now - _lastInventoryClickTime <= DoubleClickWindow;
            _lastInventoryClickItem = item;
            _lastInventoryClickTime = now;
            // A first click only records itself and lets the inventory proceed as usual.
            if (!secondClickOnSameItem)
                return true;

            // Only a drag of this very item is ended; a pending drag of another item is left as it
            // is.
            if (ReferenceEquals(pendingDragItem, item))
                CancelInventoryDrag(gui);
            HandleInventorySelection(item, InventoryGrid.Modifier.Select);
            // Click memory is reset so a quick third click does not count as another double click.
            _lastInventoryClickItem = null;
            _lastInventoryClickTime = -999f;
            _dragCandidateItem = null;
            _dragCandidateTime = -999f;
            return false;
        }

        /// <summary>
        /// Lists only non-zero properties, one per line, and returns an empty string for null.
        /// TrimEnd drops the newline after the last line written.
        /// </summary>
        internal static string BuildKnownReagentText(AlchemyReagentDefinition reagent)
        {
            if (reagent == null) return string.Empty;
            var text = new System.Text.StringBuilder();
            if (reagent.Essence != 0 && reagent.EssenceValue != 0)
                text.Append("Essence: ").Append(reagent.Essence).Append(' ')
                    .Append(reagent.EssenceValue).Append('\n');
            if (reagent.Affinity != 0 && reagent.AffinityValue != 0)
                text.Append("Affinity: ").Append(reagent.Affinity).Append(' ')
                    .Append(reagent.AffinityValue).Append('\n');
            if (reagent.Stability != 0) text.Append("Stability: ").Append(reagent.Stability).Append('\n');
            if (reagent.Volatility != 0) text.Append("Volatility: ").Append(reagent.Volatility).Append('\n');
            // This line carries no newline, so when it is written the text already ends cleanly.
            if (reagent.MaxEffectiveQuantity > 0)
                text.Append("Effective contribution cap: ").Append(reagent.MaxEffectiveQuantity);
            return text.ToString().TrimEnd();
        }

        /// <summary>
        /// Builds the panel root beside the crafting panel, the header, the tab strip and both tab
        /// views. The views occupy the same rect and SetTabVisualState activates one of them.
        /// </summary>
        private static void BuildStandaloneUi(InventoryGui gui, Transform craftingRoot)
        {
            // Destroy takes effect at the end of the frame, while _root is replaced immediately
            // below.
            if (_root != null) UnityEngine.Object.Destroy(_root);

            var panelRect = craftingRoot as RectTransform;
            var panelParent = craftingRoot.parent as RectTransform;

            _root = new GameObject("NORLAZO_AlchemyPanel", typeof(RectTransform), typeof(CanvasGroup));
            RectTransform root = _root.GetComponent<RectTransform>();
            // Parented to the crafting panel's parent, not to the panel itself, so hiding the
            // crafting panel does not hide this one.
            root.SetParent(craftingRoot.parent, false);
            if (panelRect != null)
            {
                // Match the visible Crafting panel, but also guarantee room for
                // horizontal formulas and their requirement columns on compact
                // HUDs.
                CopyRect(panelRect, root);
                // Example: a copied width of 800 becomes 970 while the copied height is kept.
                if (root.sizeDelta.x < 970f) root.sizeDelta = new Vector2(970f, root.sizeDelta.y);
            }
            else
            {
                // With no RectTransform to copy, the panel is pinned to the top-right corner at
                // 970 by 650.
                root.anchorMin = new Vector2(1f, 1f);
                root.anchorMax = new Vector2(1f, 1f);
                root.pivot = new Vector2(1f, 1f);
                root.sizeDelta = new Vector2(970f, 650f);
            }
            _root.transform.SetSiblingIndex(craftingRoot.GetSiblingIndex() + 1);

            // Reuse vanilla's crafting-panel texture for the Alchemy surface.
            Image background = CreateImage("Background", root, StretchRect(), null);
            CopyCraftingPanelVisual(craftingRoot, background);
            // As a raycast target, the background makes empty panel space a pointer target, so
            // clicks there stop at this panel.
            background.raycastTarget = true;

            _header = CreateText("Header", root, new Vector2(20f, -15f), new Vector2(-20f, -65f),
                "ALCHEMY LAB", 28f, TextAlignmentOptions.Center, gui.m_recipeName);

            // ------------------------------------------------------------------ Tabs
            RectTransform tabs = CreateRect("Tabs", root, new Vector2(22f, -68f), new Vector2(-22f, -112f));
            // Tab anchors split the strip into halves. CreateStyledButton reads anchors inside the
            // unit square as relative anchors.
            _brewTab = CreateStyledButton("BrewTab", tabs, new Vector2(0f, 0f), new Vector2(0.5f, 1f),
                "BREW", gui.m_tabCraft, delegate { SwitchTab(Tab.Brew, false); });
            _researchTab = CreateStyledButton("ResearchTab", tabs, new Vector2(0.5f, 0f), new Vector2(1f, 1f),
                "RESEARCH", gui.m_tabCraft, delegate { SwitchTab(Tab.Research, false); });

            _brewView = new GameObject("BrewView", typeof(RectTransform));
            RectTransform brewRect = _brewView.GetComponent<RectTransform>();
            brewRect.SetParent(root, false);
            // Both views take the same area: 22 px in from each side, from y -120 down to -632, so
            // 512 px tall below the header and tabs.
            ApplyOffsets(brewRect, new Vector2(22f, -120f), new Vector2(-22f, -632f));
            _researchView = new GameObject("ResearchView", typeof(RectTransform));
            RectTransform researchRect = _researchView.GetComponent<RectTransform>();
            researchRect.SetParent(root, false);
            ApplyOffsets(researchRect, new Vector2(22f, -120f), new Vector2(-22f, -632f));

            // BuildBrewUi and BuildResearchUi read _vanillaCraftingRoot for their pane texture,
            // which Open sets before calling here.
            BuildBrewUi(gui, brewRect);
            BuildResearchUi(gui, researchRect);
        }

        /// <summary>
        /// Lays out three columns by anchors: recipe catalog 0 to 0.29, slots 0.29 to 0.58,
        /// information 0.58 to 1. The information column stacks the output icon and name, a
        /// scrolling requirement list, scrolling detail text, a status line, and the action button
        /// with its progress overlay.
        /// </summary>
        private static void BuildBrewUi(InventoryGui gui, RectTransform parent)
        {
            RectTransform recipePane = CreateRect("BrewRecipeCatalogPane", parent, Vector2.zero, Vector2.zero);
            recipePane.anchorMin = new Vector2(0f, 0f);
            recipePane.anchorMax = new Vector2(0.29f, 1f);
            recipePane.offsetMin = Vector2.zero;
            recipePane.offsetMax = new Vector2(-7f, 0f);
            Image recipePaneVisual = recipePane.gameObject.AddComponent<Image>();
            CopyCraftingPanelVisual(_vanillaCraftingRoot, recipePaneVisual);
            // Scales the copied tint to 58 percent and its alpha to 60 percent. Example: a tint of
            // (1, 1, 1, 1) becomes (0.58, 0.58, 0.58, 0.6).
            recipePaneVisual.color = new Color(
                recipePaneVisual.color.r * 0.58f,
                recipePaneVisual.color.g * 0.58f,
                recipePaneVisual.color.b * 0.58f,
                Mathf.Clamp01(recipePaneVisual.color.a * 0.6f));
            CreateText("CatalogHeader", recipePane, new Vector2(6f, -4f), new Vector2(-6f, -32f),
                "DISCOVERED RECIPES", 15f, TextAlignmentOptions.Center, gui.m_itemCraftType);
            CreateText("ReagentStackHelp", recipePane, new Vector2(4f, -32f), new Vector2(-4f, -54f),
                "SHIFT+CLICK: +1  |  SPLIT DRAG: xN", 11f, TextAlignmentOptions.Center,
                gui.m_itemCraftType);
            RectTransform recipeViewport = CreateRect("CatalogViewport", recipePane, Vector2.zero, Vector2.zero);
            recipeViewport.anchorMin = Vector2.zero;
            recipeViewport.anchorMax = Vector2.one;
            // Keep scroll content from touching the pane seams or the
            // background's bottom border.
            recipeViewport.offsetMin = new Vector2(7f, 7f);
            recipeViewport.offsetMax = new Vector2(-22f, -57f);
            // A nearly transparent image gives the viewport a raycast surface for wheel input,
            // while RectMask2D clips the rows.
            Image recipeMask = recipeViewport.gameObject.AddComponent<Image>();
            recipeMask.color = new Color(0f, 0f, 0f, 0.010f);
            recipeViewport.gameObject.AddComponent<RectMask2D>();
            // The content is top-anchored, and BuildBrewRecipeList sets its height from the row
            // count.
            _brewRecipeContent = CreateRect("Content", recipeViewport, Vector2.zero, Vector2.zero);
            _brewRecipeContent.anchorMin = new Vector2(0f, 1f);
            _brewRecipeContent.anchorMax = new Vector2(1f, 1f);
            _brewRecipeContent.pivot = new Vector2(0.5f, 1f);
            _brewRecipeContent.offsetMin = Vector2.zero;
            _brewRecipeContent.offsetMax = Vector2.zero;
            ScrollRect recipeScroll = recipePane.gameObject.AddComponent<ScrollRect>();
            recipeScroll.viewport = recipeViewport;
            recipeScroll.content = _brewRecipeContent;
            recipeScroll.horizontal = false;
            recipeScroll.vertical = true;
            recipeScroll.movementType = ScrollRect.MovementType.Clamped;
            recipeScroll.scrollSensitivity = 32f;
            // The scrollbar's top inset of -57 matches the viewport's top offset, so bar and list
            // start level.
            AttachVerticalScrollbar(recipePane, recipeScroll, -57f);

            RectTransform slotsPane = CreateRect("BrewSlotsPane", parent, Vector2.zero, Vector2.zero);
            slotsPane.anchorMin = new Vector2(0.29f, 0f);
            slotsPane.anchorMax = new Vector2(0.58f, 1f);
            slotsPane.offsetMin = new Vector2(7f, 0f);
            slotsPane.offsetMax = new Vector2(-7f, 0f);
            RectTransform infoPane = CreateRect("BrewInfoPane", parent, Vector2.zero, Vector2.zero);
            infoPane.anchorMin = new Vector2(0.58f, 0f);
            infoPane.anchorMax = new Vector2(1f, 1f);
            infoPane.offsetMin = new Vector2(7f, 0f);
            infoPane.offsetMax = Vector2.zero;

            _brewOutputIcon = CreateImage("PreparedOutputIcon", infoPane, StretchRect(), null);
            SetFixedTopLeft(_brewOutputIcon.rectTransform, 8f, -6f, 50f, 50f);
            _brewOutputIcon.preserveAspect = true;
            _brewOutputIcon.enabled = false;
            _brewName = CreateText("MixtureName", infoPane, new Vector2(66f, -4f), new Vector2(-6f, -48f),
                "Alchemy Mixture", 22f, TextAlignmentOptions.MidlineLeft, gui.m_recipeName);
            _brewName.enableAutoSizing = true;
            _brewName.fontSizeMin = 14f;
            _brewName.fontSizeMax = 22f;
            _brewRequirementHint = CreateText("RequirementHeader", infoPane,
                new Vector2(8f, -60f), new Vector2(-8f, -88f),
                "RECIPE REQUIREMENTS — Select a discovered recipe", 13f, TextAlignmentOptions.Left,
                gui.m_itemCraftType);
            // The viewport spans y -88 to -282, which is 194 px. The requirement content is
            // therefore never made shorter than 194.
            RectTransform reqViewport = CreateRect("RequirementViewport", infoPane,
                new Vector2(6f, -88f), new Vector2(-6f, -282f));
            reqViewport.gameObject.AddComponent<RectMask2D>();
            Image reqMask = reqViewport.gameObject.AddComponent<Image>();
            reqMask.color = new Color(0f, 0f, 0f, 0.001f);
            _brewRequirementContent = CreateRect("RequirementContent", reqViewport, Vector2.zero, Vector2.zero);
            _brewRequirementContent.anchorMin = new Vector2(0f, 1f);
            _brewRequirementContent.anchorMax = new Vector2(1f, 1f);
            _brewRequirementContent.pivot = new Vector2(0.5f, 1f);
            _brewRequirementContent.anchoredPosition = Vector2.zero;
            // Only an initial height; RenderBrewRequirementRows and RenderExperimentalMixtureBars
            // set the real value.
            _brewRequirementContent.sizeDelta = new Vector2(0f, 243f);
            ScrollRect reqScroll = reqViewport.gameObject.AddComponent<ScrollRect>();
            reqScroll.content = _brewRequirementContent;
            reqScroll.viewport = reqViewport;
            reqScroll.vertical = true;
            reqScroll.horizontal = false;
            reqScroll.movementType = ScrollRect.MovementType.Clamped;
            reqScroll.scrollSensitivity = 22f;
            BrewRequirementRows.Clear();
            // The Show methods ignore any index at or past this count. Six fixed lines (two
            // essences, two affinities, distinct count, balance) plus up to six required-reagent
            // lines fit in full.
            const int requirementCount = 12;
            for (int i = 0; i < requirementCount; i++)
                BrewRequirementRows.Add(CreateBrewRequirementRow(_brewRequirementContent, gui, i));

            // ------------------------------------------------------------------
            // Prepared formula and mixed-ingredient output area.
            RectTransform detailViewport = CreateRect("MixtureDetailViewport", infoPane,
                new Vector2(6f, -285f), new Vector2(-6f, -414f));
            // The viewport spans y -285 to -414, 129 px. UpdateBrewDetailHeight keeps the content
            // at least 130 px.
            detailViewport.gameObject.AddComponent<RectMask2D>();
            Image detailMask = detailViewport.gameObject.AddComponent<Image>();
            detailMask.color = new Color(0f, 0f, 0f, 0.001f);
            _brewDescriptionContent = CreateRect("MixtureDetailContent", detailViewport,
                Vector2.zero, Vector2.zero);
            _brewDescriptionContent.anchorMin = new Vector2(0f, 1f);
            _brewDescriptionContent.anchorMax = new Vector2(1f, 1f);
            _brewDescriptionContent.pivot = new Vector2(0.5f, 1f);
            _brewDescriptionContent.anchoredPosition = Vector2.zero;
            // Initial content height; UpdateBrewDetailHeight resizes it to the text after each
            // render.
            _brewDescriptionContent.sizeDelta = new Vector2(0f, 300f);
            _brewDescription = CreateText("MixtureDescription", _brewDescriptionContent,
                new Vector2(3f, -3f), new Vector2(-3f, -297f), string.Empty, 14.5f,
                TextAlignmentOptions.TopLeft, gui.m_recipeDecription);
            _brewDescription.richText = true;
            _brewDescription.textWrappingMode = TextWrappingModes.Normal;
            ScrollRect detailScroll = detailViewport.gameObject.AddComponent<ScrollRect>();
            detailScroll.content = _brewDescriptionContent;
            detailScroll.viewport = detailViewport;
            detailScroll.vertical = true;
            detailScroll.horizontal = false;
            detailScroll.movementType = ScrollRect.MovementType.Clamped;
            detailScroll.scrollSensitivity = 24f;
            _brewStatus = CreateText("Status", infoPane, new Vector2(4f, -424f), new Vector2(-4f, -448f),
                "Experimental mixture", 15f, TextAlignmentOptions.Center, gui.m_itemCraftType);
            // The action button and the progress overlay share one rect, and SetProgressVisible
            // shows exactly one of them.
            _brewAction = CreateStyledButton("BrewAction", infoPane, new Vector2(4f, -454f), new Vector2(-4f, -504f),
                "BREW", gui.m_craftButton, delegate { StartBrew(); });
            CreateProgressAction("BrewProgress", infoPane, new Vector2(4f, -454f), new Vector2(-4f, -504f), gui,
                "CANCEL", delegate { CancelBrew(); }, out _brewProgressRoot,
                out _brewProgressFill, out _brewProgressCancel);
            SetProgressVisible(_brewAction, _brewProgressRoot, false);

            // ------------------------------------------------------------------ Reagent slots
            BrewSlots.Clear();
            // Pre-filled with nulls so BrewSlots[i] can be assigned by logical index in the loop
            // below.
            for (int i = 0; i < 8; i++) BrewSlots.Add(null);
            BrewSlotContributions.Clear();

            // Index i is the logical slot index used by the drop targets, the UIInputHandler
            // callbacks and TryAssignToSpecificSlot.
            string[] titles = { "MEAD BASE", "CATALYST", "REAGENT 1", "REAGENT 2", "REAGENT 3", "REAGENT 4", "REAGENT 5", "REAGENT 6" };
            int[] columns = { 0, 1, 0, 1, 0, 1, 0, 1 };
            int[] rows = { 0, 0, 1, 1, 2, 2, 3, 3 };
            for (int i = 0; i < 8; i++)
            {
                int col = columns[i];
                int row = rows[i];
                // Four rows, each a quarter of the pane's height. Example: row 2 spans y 0.25 to
                // 0.5 of the pane, and column 1 spans x 0.5 to 1.
                float y0 = 1f - (row + 1) * 0.25f;
                float y1 = 1f - row * 0.25f;
                RectTransform cell = CreateRect("SlotCell_" + i, slotsPane, Vector2.zero, Vector2.zero);
                cell.anchorMin = new Vector2(col * 0.5f, y0);
                cell.anchorMax = new Vector2((col + 1) * 0.5f, y1);
                cell.offsetMin = new Vector2(2f, 4f);
                cell.offsetMax = new Vector2(-2f, -4f);

                CreateText("RoleLabel", cell, new Vector2(0f, 0f), new Vector2(0f, -18f), titles[i], 10.5f,
                    TextAlignmentOptions.Center, gui.m_itemCraftType);
                RectTransform slot = CreateRect("ItemSlot", cell, Vector2.zero, Vector2.zero);
                slot.anchorMin = new Vector2(0.5f, 1f);
                slot.anchorMax = new Vector2(0.5f, 1f);
                slot.pivot = new Vector2(0.5f, 1f);
                slot.anchoredPosition = new Vector2(0f, -21f);
                slot.sizeDelta = new Vector2(56f, 56f);

                BrewSlots[i] = CreateInventorySlot(slot, gui, i);
                // Only reagent slots get a contribution label, so BrewSlotContributions[k] belongs
                // to logical slot k + 2.
                if (i >= 2)
                {
                    TMP_Text contribution = CreateText("ReagentContribution", cell,
                        new Vector2(0f, -81f), new Vector2(0f, -121f), "Add x1 or more", 10.5f,
                        TextAlignmentOptions.Center, gui.m_itemCraftType);
                    contribution.richText = true;
                    contribution.enableAutoSizing = true;
                    contribution.fontSizeMin = 8f;
                    contribution.fontSizeMax = 10.5f;
                    BrewSlotContributions.Add(contribution);
                }
            }
        }

        /// <summary>
        /// Rows sit 33 px apart from y -2. Example: index 3 spans y -101 to -134. Each row starts
        /// hidden with all three display modes switched off, and BrewRequirementRows holds them in
        /// index order.
        /// </summary>
        private static BrewRequirementRow CreateBrewRequirementRow(
            RectTransform parent,
            InventoryGui gui,
            int index)
        {
            float top = -2f - 33f * index;
            RectTransform row = CreateRect("RequirementRow_" + index, parent,
                new Vector2(7f, top), new Vector2(-7f, top - 33f));
            TMP_Text label = CreateText("RequirementLabel", row, new Vector2(3f, 0f),
                new Vector2(-3f, -20f), string.Empty, 11.5f,
                TextAlignmentOptions.Left, gui.m_itemCraftType);
            label.enableAutoSizing = true;
            label.fontSizeMin = 9.5f;
            label.fontSizeMax = 11.5f;
            RectTransform track = CreateRect("RequirementTrack", row, new Vector2(3f, -23f), new Vector2(-3f, -30f));
            Image trackImg = track.gameObject.AddComponent<Image>();
            trackImg.color = new Color(0.13f, 0.14f, 0.17f, 0.86f);
            Image fill = CreateImage("ProgressFill", track, StretchRect(), null);
            fill.type = Image.Type.Simple;
            SetHorizontalBarFill(fill, 0f);
            fill.color = Color.white;
            fill.raycastTarget = false;
            // The segments are stretched here and later resized through their anchors by
            // ShowCompositionRow.
            var segments = new Image[5];
            for (int i = 0; i < segments.Length; i++)
            {
                Image segment = CreateImage("MixtureSegment_" + i, track, StretchRect(), null);
                segment.type = Image.Type.Simple;
                segment.raycastTarget = false;
                segment.gameObject.SetActive(false);
                segments[i] = segment;
            }
            // Two-coloured balance track: stable half on the left, volatile
            // half on the right, with a pointer showing the current mix.
            Image balanceGradient = CreateImage("BalanceGradient", track, StretchRect(), null);
            balanceGradient.color = Color.white;
            balanceGradient.raycastTarget = false;
            RectTransform stableHalf = CreateRect("StableHalf", balanceGradient.rectTransform, Vector2.zero, Vector2.zero);
            stableHalf.anchorMin = new Vector2(0f, 0f);
            stableHalf.anchorMax = new Vector2(0.5f, 1f);
            stableHalf.offsetMin = Vector2.zero;
            stableHalf.offsetMax = Vector2.zero;
            Image stableImage = stableHalf.gameObject.AddComponent<Image>();
            stableImage.color = new Color(0.19f, 0.72f, 0.35f, 1f);
            stableImage.raycastTarget = false;
            RectTransform volatileHalf = CreateRect("VolatileHalf", balanceGradient.rectTransform, Vector2.zero, Vector2.zero);
            volatileHalf.anchorMin = new Vector2(0.5f, 0f);
            volatileHalf.anchorMax = new Vector2(1f, 1f);
            volatileHalf.offsetMin = Vector2.zero;
            volatileHalf.offsetMax = Vector2.zero;
            Image volatileImage = volatileHalf.gameObject.AddComponent<Image>();
            volatileImage.color = new Color(0.89f, 0.28f, 0.25f, 1f);
            volatileImage.raycastTarget = false;
            Image balancePointer = CreateImage("BalancePointer", track, StretchRect(), null);
            balancePointer.color = new Color(1f, 0.94f, 0.66f, 1f);
            balancePointer.raycastTarget = false;
            RectTransform pointerRect = balancePointer.rectTransform;
            pointerRect.anchorMin = new Vector2(0.5f, 0f);
            pointerRect.anchorMax = new Vector2(0.5f, 1f);
            pointerRect.offsetMin = new Vector2(-2.5f, -2f);
            pointerRect.offsetMax = new Vector2(2.5f, 2f);
            // The balance parts start hidden; only the two balance renderers activate them.
            balanceGradient.gameObject.SetActive(false);
            balancePointer.gameObject.SetActive(false);
            row.gameObject.SetActive(false);
            return new BrewRequirementRow
            {
                Root = row.gameObject,
                Label = label,
                Fill = fill,
                BalanceTrack = balanceGradient,
                BalancePointer = balancePointer,
                Segments = segments
            };
        }

        /// <summary>
        /// Resizes the fill by its right anchor: 0.4 covers 40 percent of the track. NaN or
        /// infinite input counts as 0, and a zero fraction disables the image so nothing is drawn.
        /// </summary>
        private static void SetHorizontalBarFill(Image fill, float fraction)
        {
            if (fill == null) return;
            float clamped = float.IsNaN(fraction) || float.IsInfinity(fraction)
                ? 0f
                : Mathf.Clamp01(fraction);
            RectTransform rect = fill.rectTransform;
            // ProgressFill is a plain Image stretched across the track; its
            // width is driven by anchorMax.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = new Vector2(clamped, 1f);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            fill.enabled = clamped > 0f;
        }

        /// <summary>
        /// Maps an essence to its bar colour. Any value without a case, None included, falls back
        /// to ReagentCountColor.
        /// </summary>
        private static Color EssenceBarColor(EssenceType essence)
        {
            switch (essence)
            {
                case EssenceType.Vitality: return EssenceHealth;
                case EssenceType.Endurance: return EssenceStamina;
                case EssenceType.Arcane: return EssenceEitr;
                default: return ReagentCountColor;
            }
        }

        private static Color AffinityBarColor(AffinityType affinity)
        {
            switch (affinity)
            {
                case AffinityType.Frost: return ElementFrost;
                case AffinityType.Fire: return ElementFire;
                case AffinityType.Lightning: return ElementLightning;
                case AffinityType.Poison: return ElementPoison;
                case AffinityType.Spirit: return ElementSpirit;
                default: return ReagentCountColor;
            }
        }

        /// <summary>
        /// Shows Vitality, Endurance and Arcane as Health, Stamina and Eitr. Any other value prints
        /// its enum name.
        /// </summary>
        private static string EssenceDisplayName(EssenceType essence)
        {
            switch (essence)
            {
                case EssenceType.Vitality: return "Health";
                case EssenceType.Endurance: return "Stamina";
                case EssenceType.Arcane: return "Eitr";
                default: return essence.ToString();
            }
        }

        /// <summary>
        /// Hides every row, then fills rows from index 0 for the formula given. Without one it uses
        /// the tonic guide, and without that the experimental composition view. Rows follow a fixed
        /// order: essences, affinities, distinct count, required reagents, then balance.
        /// </summary>
        private static void RenderBrewRequirementRows(AlchemyFormulaDefinition formula)
        {
            for (int i = 0; i < BrewRequirementRows.Count; i++)
            {
                BrewRequirementRow staleRow = BrewRequirementRows[i];
                staleRow.Root.SetActive(false);
                // Segments left from an earlier experimental render are hidden so they do not
                // overlap the fill bars.
                ClearBrewSegments(staleRow);
            }

            if (_brewRequirementHint != null)
                _brewRequirementHint.text = formula == null
                    ? "EXPERIMENTAL MIXTURE — Known ingredient contributions"
                    : "RECIPE REQUIREMENTS — Fill each colored bar";

            if (formula == null)
            {
                AlchemyFormulaDefinition tonicGuide = GetSelectedTonicGuide();
                if (tonicGuide != null)
                {
                    formula = tonicGuide;
                    if (_brewRequirementHint != null)
                        _brewRequirementHint.text = "TONIC REQUIREMENTS — Exact catalyst formula";
                }
                else
                {
                    RenderExperimentalMixtureBars();
                    return;
                }
            }

            // When the mixture reports an unknown contribution, essence and affinity rows show
            // '+?' and KNOWN ONLY instead of a READY or NEED verdict.
            AlchemyVector mixture = AlchemyFormulaResolver.BuildVisibleVector(_player, ReagentSelections);
            bool unknown = mixture.HasUnknownContribution;
            int row = 0;
            if (formula.PrimaryEssence != EssenceType.None && formula.PrimaryEssenceMin > 0)
                ShowBrewRequirement(row++, EssenceDisplayName(formula.PrimaryEssence),
                    mixture.Get(formula.PrimaryEssence), formula.PrimaryEssenceMin, false,
                    EssenceBarColor(formula.PrimaryEssence), unknown);
            if (formula.SecondaryEssence != EssenceType.None && formula.SecondaryEssenceMin > 0)
                ShowBrewRequirement(row++, EssenceDisplayName(formula.SecondaryEssence),
                    mixture.Get(formula.SecondaryEssence), formula.SecondaryEssenceMin, false,
                    EssenceBarColor(formula.SecondaryEssence), unknown);
            if (formula.PrimaryAffinity != AffinityType.None && formula.PrimaryAffinityMin > 0)
                ShowBrewRequirement(row++, formula.PrimaryAffinity.ToString(),
                    mixture.Get(formula.PrimaryAffinity), formula.PrimaryAffinityMin, false,
                    AffinityBarColor(formula.PrimaryAffinity), unknown);
            if (formula.SecondaryAffinity != AffinityType.None && formula.SecondaryAffinityMin > 0)
                ShowBrewRequirement(row++, formula.SecondaryAffinity.ToString(),
                    mixture.Get(formula.SecondaryAffinity), formula.SecondaryAffinityMin, false,
                    AffinityBarColor(formula.SecondaryAffinity), unknown);
            // The distinct and required-reagent rows pass unknown false, because their numbers
            // come from slot quantities rather than reagent properties.
            if (formula.MinDistinctReagents > 0)
                ShowBrewRequirement(row++, "Different ingredients",
                    CountDistinctSelectedReagents(), formula.MinDistinctReagents, false,
                    ReagentCountColor, false);
            if (formula.RequiredReagents != null)
            {
                for (int i = 0; i < formula.RequiredReagents.Length; i++)
                {
                    AlchemyRequiredReagent requirement = formula.RequiredReagents[i];
                    if (requirement == null || string.IsNullOrEmpty(requirement.PrefabId)) continue;
                    ItemDrop.ItemData reagentItem = GetCatalogItemData(requirement.PrefabId);
                    string name = reagentItem != null
                        ? LocalizeItem(reagentItem)
                        : requirement.PrefabId;
                    ShowBrewRequirement(row++, name + " (pieces)",
                        CountSelectedReagentQuantity(requirement.PrefabId), requirement.Quantity,
                        false, ReagentCountColor, false);
                }
            }

            // A negative StabilityMax or VolatilityMax means no upper bound. A bound of 0 or more,
            // or any positive minimum, brings in the balance row.
            if (formula.StabilityMin > 0 || formula.StabilityMax >= 0 ||
                formula.VolatilityMin > 0 || formula.VolatilityMax >= 0)
                ShowBalanceRequirement(row++, mixture, formula);

            // Height is 33 px per row plus 6, at least 194, the viewport height. Example: 7 rows
            // give 237 px.
            if (_brewRequirementContent != null)
                _brewRequirementContent.sizeDelta = new Vector2(0f, Mathf.Max(194f, row * 33f + 6f));
        }

        /// <summary>
        /// Experimental view with fixed rows: 0 essence composition, 1 affinity composition, 2
        /// balance, 3 distinct count. The minima shown come from the lowest requirements of
        /// formulas matching the selected base tier and catalyst group; they are zero until both
        /// base and catalyst are chosen.
        /// </summary>
        private static void RenderExperimentalMixtureBars()
        {
            AlchemyVector mixture = AlchemyFormulaResolver.BuildVisibleVector(_player, ReagentSelections);
            AlchemyBaseDefinition selectedBase;
            AlchemyCatalystDefinition selectedCatalyst;
            bool haveBase = AlchemyBaseCatalog.TryGet(BaseSelection.PrefabId, out selectedBase);
            bool haveCatalyst = AlchemyCatalystCatalog.TryGet(CatalystSelection.PrefabId, out selectedCatalyst);
            bool bothSelected = haveBase && haveCatalyst;
            int familyEssenceMinimum;
            int familyAffinityMinimum;
            int familyStabilityMinimum;
            int familyVolatilityMinimum;
            int familyDistinctMinimum;
            // Without a base the tier passed is None, which GetExperimentFamilyMinima reads as any
            // tier. With bothSelected false it returns zeros regardless.
            GetExperimentFamilyMinima(
                haveBase ? selectedBase.Tier : AlchemyTier.None,
                haveCatalyst ? selectedCatalyst.Group : AlchemyFormulaGroup.Core,
                bothSelected,
                out familyEssenceMinimum,
                out familyAffinityMinimum,
                out familyStabilityMinimum,
                out familyVolatilityMinimum,
                out familyDistinctMinimum);
            // Negative totals are shown as zero.
            int[] essences = {
                Mathf.Max(0, mixture.Get(EssenceType.Vitality)),
                Mathf.Max(0, mixture.Get(EssenceType.Endurance)),
                Mathf.Max(0, mixture.Get(EssenceType.Arcane))
            };
            Color[] essenceColors = { EssenceHealth, EssenceStamina, EssenceEitr };
            string[] essenceNames = { "Health", "Stamina", "Eitr" };
            ShowCompositionRow(0, "ESSENCE", essences, essenceColors, essenceNames,
                familyEssenceMinimum, mixture.HasUnknownContribution);

            int[] affinities = {
                Mathf.Max(0, mixture.Get(AffinityType.Fire)),
                Mathf.Max(0, mixture.Get(AffinityType.Frost)),
                Mathf.Max(0, mixture.Get(AffinityType.Poison)),
                Mathf.Max(0, mixture.Get(AffinityType.Lightning)),
                Mathf.Max(0, mixture.Get(AffinityType.Spirit))
            };
            Color[] affinityColors = { ElementFire, ElementFrost, ElementPoison, ElementLightning, ElementSpirit };
            string[] affinityNames = { "Fire", "Frost", "Poison", "Lightning", "Spirit" };
            ShowCompositionRow(1, "AFFINITY", affinities, affinityColors, affinityNames,
                familyAffinityMinimum, mixture.HasUnknownContribution);

            // With a Core catalyst the balance row compares both stability and volatility against
            // one tier need: Minor 6, Medium 12, Major 18, any other tier 0. The label assigned
            // next replaces the one ShowExperimentBalance wrote.
            if (haveBase && haveCatalyst && selectedCatalyst.Group == AlchemyFormulaGroup.Core)
            {
                int essenceNeed = selectedBase.Tier == AlchemyTier.Minor ? 6
                    : selectedBase.Tier == AlchemyTier.Medium ? 12
                    : selectedBase.Tier == AlchemyTier.Major ? 18 : 0;
                ShowExperimentBalance(2, mixture.Stability, mixture.Volatility, essenceNeed, essenceNeed,
                    mixture.HasUnknownContribution);
                BrewRequirementRows[2].Label.text = "INSTANT: Stability " +
                                                  mixture.Stability + "/" + essenceNeed + "   OR " +
                                                  "LINGERING: Volatility " + mixture.Volatility + "/" + essenceNeed +
                                                  (mixture.HasUnknownContribution ? " +?" : "");
            }
            else
            {
                ShowExperimentBalance(2, mixture.Stability, mixture.Volatility, familyStabilityMinimum,
                    familyVolatilityMinimum, mixture.HasUnknownContribution);
            }

            int distinct = CountDistinctSelectedReagents();
            // With no family minimum the target defaults to six, one per reagent slot.
            ShowBrewRequirement(3, "Different reagent types", distinct,
                familyDistinctMinimum > 0 ? familyDistinctMinimum : 6,
                false, ReagentCountColor, false);

            if (_brewRequirementContent != null)
                _brewRequirementContent.sizeDelta = new Vector2(0f, 194f);
        }

        /// <summary>
        /// Scans formulas of the given group, and of the given tier unless tier is None. Essence
        /// and affinity minima come only from formulas without a secondary requirement. Stability,
        /// volatility and distinct minima take every match, so one formula with 0 makes that
        /// minimum 0. All outputs are 0 when selected is false or nothing matches.
        /// </summary>
        private static void GetExperimentFamilyMinima(
            AlchemyTier tier,
            AlchemyFormulaGroup group,
            bool selected,
            out int essence,
            out int affinity,
            out int stability,
            out int volatility,
            out int distinct)
        {
            essence = affinity = stability = volatility = distinct = 0;
            if (!selected) return;
            int essenceMin = int.MaxValue;
            int affinityMin = int.MaxValue;
            int stabilityMin = int.MaxValue;
            int volatilityMin = int.MaxValue;
            int distinctMin = int.MaxValue;
            int count = 0;
            foreach (AlchemyFormulaDefinition formula in AlchemyFormulaCatalog.Formulas)
            {
                if (formula == null || formula.Group != group ||
                    (tier != AlchemyTier.None && formula.Tier != tier)) continue;
                count++;
                if (formula.SecondaryEssenceMin == 0 && formula.PrimaryEssenceMin > 0)
                    essenceMin = Mathf.Min(essenceMin, formula.PrimaryEssenceMin);
                if (formula.SecondaryAffinityMin == 0 && formula.PrimaryAffinityMin > 0)
                    affinityMin = Mathf.Min(affinityMin, formula.PrimaryAffinityMin);
                stabilityMin = Mathf.Min(stabilityMin, formula.StabilityMin);
                volatilityMin = Mathf.Min(volatilityMin, formula.VolatilityMin);
                distinctMin = Mathf.Min(distinctMin, formula.MinDistinctReagents);
            }
            if (count == 0) return;
            // int.MaxValue remains when no single-category formula exists. It is reported as 0,
            // meaning no minimum.
            essence = essenceMin == int.MaxValue ? 0 : essenceMin;
            affinity = affinityMin == int.MaxValue ? 0 : affinityMin;
            stability = stabilityMin;
            volatility = volatilityMin;
            distinct = distinctMin;
        }

        private static void ClearBrewSegments(BrewRequirementRow row)
        {
            if (row.Segments == null) return;
            foreach (Image segment in row.Segments)
                if (segment != null) segment.gameObject.SetActive(false);
        }

        /// <summary>
        /// Writes a coloured summary label and splits the track into one segment per positive
        /// value, each as wide as its share of the total. Example: values 6, 3, 0 (total 9) give
        /// segments 0 to 0.667 and 0.667 to 1; the zero value gets none.
        /// </summary>
        private static void ShowCompositionRow(int index, string title, int[] values, Color[] colors,
            string[] names, int familyMinimum, bool unknown)
        {
            if (index < 0 || index >= BrewRequirementRows.Count) return;
            BrewRequirementRow row = BrewRequirementRows[index];
            int total = 0;
            for (int i = 0; i < values.Length; i++) total += Mathf.Max(0, values[i]);
            var text = new System.Text.StringBuilder(160);
            text.Append(title).Append(" ").Append(total);
            if (familyMinimum > 0) text.Append(" / min ").Append(familyMinimum);
            if (unknown) text.Append(" +?");
            text.Append(": ");
            int contributors = 0;
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] <= 0) continue;
                // Two spaces go between contributors and none before the first.
                if (contributors++ > 0) text.Append("  ");
                text.Append("<color=#").Append(ColorUtility.ToHtmlStringRGB(colors[i])).Append(">")
                    .Append(names[i]).Append(" ").Append(values[i]).Append("</color>");
            }
            if (contributors == 0) text.Append("none");
            row.Label.text = text.ToString();
            row.Label.color = Color.white;
            row.Fill.gameObject.SetActive(false);
            row.BalanceTrack.gameObject.SetActive(false);
            row.BalancePointer.gameObject.SetActive(false);
            ClearBrewSegments(row);
            if (total > 0)
            {
                float cursor = 0f;
                // Segment i is reused for value i, so any value past the segment count is named in
                // the label but left out of the bar.
                for (int i = 0; i < values.Length && i < row.Segments.Length; i++)
                {
                    if (values[i] <= 0) continue;
                    float next = cursor + values[i] / (float)total;
                    Image segment = row.Segments[i];
                    RectTransform sr = segment.rectTransform;
                    sr.anchorMin = new Vector2(cursor, 0f);
                    // The clamp keeps floating error from pushing the last segment past the
                    // track's end.
                    sr.anchorMax = new Vector2(Mathf.Clamp01(next), 1f);
                    sr.offsetMin = Vector2.zero;
                    sr.offsetMax = Vector2.zero;
                    segment.color = colors[i];
                    segment.gameObject.SetActive(true);
                    cursor = next;
                }
            }
            row.Root.SetActive(true);
        }

        /// <summary>
        /// The pointer sits at volatility's share of the combined total. S 6 and V 2 put it at
        /// 0.25, on the stable half. When both are zero or negative it is centred at 0.5.
        /// </summary>
        private static void ShowExperimentBalance(int index, int stability, int volatility,
            int minimumStability, int minimumVolatility, bool unknown)
        {
            if (index < 0 || index >= BrewRequirementRows.Count) return;
            BrewRequirementRow row = BrewRequirementRows[index];
            row.Label.text = "BALANCE  S: " + stability +
                             (minimumStability > 0 ? " / min " + minimumStability : "") +
                             "   V: " + volatility +
                             (minimumVolatility > 0 ? " / min " + minimumVolatility : "") +
                             (unknown ? " +?" : "");
            row.Label.color = Color.white;
            row.Fill.gameObject.SetActive(false);
            ClearBrewSegments(row);
            row.BalanceTrack.gameObject.SetActive(true);
            row.BalancePointer.gameObject.SetActive(true);
            float stabilityTotal = Mathf.Max(0, stability);
            float volatilityTotal = Mathf.Max(0, volatility);
            float magnitude = stabilityTotal + volatilityTotal;
            float fraction = magnitude > 0f ? volatilityTotal / magnitude : 0.5f;
            RectTransform pointerRect = row.BalancePointer.rectTransform;
            pointerRect.anchorMin = new Vector2(fraction, 0f);
            pointerRect.anchorMax = new Vector2(fraction, 1f);
            row.Root.SetActive(true);
        }

        /// <summary>
        /// Counts distinct prefab ids across reagent slots with a positive quantity; two slots
        /// holding the same prefab count once.
        /// </summary>
        private static int CountDistinctSelectedReagents()
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            for (int i = 0; i < ReagentSelections.Length; i++)
            {
                AlchemySelection selection = ReagentSelections[i];
                if (selection != null && selection.Quantity > 0 && !string.IsNullOrEmpty(selection.PrefabId))
                    seen.Add(selection.PrefabId);
            }
            return seen.Count;
        }

        /// <summary>
        /// Sums the quantities of every reagent slot holding the prefab, so a required amount may
        /// be spread across several slots.
        /// </summary>
        private static int CountSelectedReagentQuantity(string prefabId)
        {
            int total = 0;
            for (int i = 0; i < ReagentSelections.Length; i++)
            {
                AlchemySelection selection = ReagentSelections[i];
                if (selection != null && selection.Quantity > 0 &&
                    string.Equals(selection.PrefabId, prefabId, StringComparison.Ordinal))
                    total += selection.Quantity;
            }
            return total;
        }

        /// <summary>
        /// Renders one requirement as a bar filled by current over requirement, full at or above
        /// it, in the category colour. With maximum false a row is READY once current reaches the
        /// requirement, else NEED the difference. Example: current 2, requirement 5 reads NEED 3
        /// with a 40 percent bar.
        /// </summary>
        private static void ShowBrewRequirement(int index, string label, int current, int requirement,
            bool maximum, Color categoryColor, bool unknown)
        {
            if (index < 0 || index >= BrewRequirementRows.Count) return;
            BrewRequirementRow row = BrewRequirementRows[index];
            bool satisfied = maximum ? current <= requirement : current >= requirement;
            string status = satisfied
                ? "READY"
                : maximum
                    ? "TOO MUCH"
                    : "NEED " + (requirement - current);
            row.Label.text = label + ": " + current + (unknown ? "+?" : "") +
                             (maximum ? " / max " : " / ") + requirement + "  " +
                             (unknown ? "KNOWN ONLY" : status);
            // Unmet rows turn a pale orange.
            row.Label.color = satisfied ? Color.white : new Color(1f, 0.77f, 0.63f, 1f);
            row.Fill.gameObject.SetActive(true);
            // Requirement progress is relative to the requirement itself: a
            // minimum of 3 and a mixture of 3 renders as a full bar.
            SetHorizontalBarFill(row.Fill,
                (float)Mathf.Max(0, current) / Mathf.Max(1, requirement));
            row.Fill.color = categoryColor;
            row.BalanceTrack.gameObject.SetActive(false);
            row.BalancePointer.gameObject.SetActive(false);
            row.Root.SetActive(true);
        }

        /// <summary>
        /// Checks stability and volatility against the formula's minima and optional maxima, where
        /// a maximum below zero means no bound. Example: S 7 with minimum 5 and maximum 6 fails as
        /// too high, and the label ends in ADJUST. Unknown contributions replace the verdict with a
        /// note.
        /// </summary>
        private static void ShowBalanceRequirement(int index, AlchemyVector vector, AlchemyFormulaDefinition formula)
        {
            if (index < 0 || index >= BrewRequirementRows.Count) return;
            BrewRequirementRow row = BrewRequirementRows[index];
            bool stabilityMet = vector.Stability >= formula.StabilityMin &&
                                (formula.StabilityMax < 0 || vector.Stability <= formula.StabilityMax);
            bool volatilityMet = vector.Volatility >= formula.VolatilityMin &&
                                 (formula.VolatilityMax < 0 || vector.Volatility <= formula.VolatilityMax);
            var text = new System.Text.StringBuilder(130);
            text.Append("Balance  S:").Append(vector.Stability);
            if (formula.StabilityMin > 0) text.Append("/").Append(formula.StabilityMin).Append(" min");
            if (formula.StabilityMax >= 0) text.Append(" ≤").Append(formula.StabilityMax);
            text.Append("  V:").Append(vector.Volatility);
            if (formula.VolatilityMin > 0) text.Append("/").Append(formula.VolatilityMin).Append(" min");
            if (formula.VolatilityMax >= 0) text.Append(" ≤").Append(formula.VolatilityMax);
            if (vector.HasUnknownContribution) text.Append("  (+? unknown)");
            else text.Append(stabilityMet && volatilityMet ? "  READY" : "  ADJUST");
            row.Label.text = text.ToString();
            row.Label.color = stabilityMet && volatilityMet
                ? Color.white
                : new Color(1f, 0.77f, 0.63f, 1f);
            row.Fill.gameObject.SetActive(false);
            row.BalanceTrack.gameObject.SetActive(true);
            row.BalancePointer.gameObject.SetActive(true);
            float stability = Mathf.Max(0, vector.Stability);
            float volatility = Mathf.Max(0, vector.Volatility);
            float magnitude = stability + volatility;
            float fraction = magnitude > 0f ? volatility / magnitude : 0.5f;
            RectTransform pointerRect = row.BalancePointer.rectTransform;
            pointerRect.anchorMin = new Vector2(fraction, 0f);
            pointerRect.anchorMax = new Vector2(fraction, 1f);
            row.Root.SetActive(true);
        }

        /// <summary>
        /// Sizes the scroll content to the text's preferred height plus 14 px, at least 130. It
        /// then stretches the text over that height so ScrollRect can scroll it. It must run after
        /// the description text is set, as RenderBrew does.
        /// </summary>
        private static void UpdateBrewDetailHeight()
        {
            if (_brewDescription == null || _brewDescriptionContent == null) return;
            float preferred = _brewDescription.preferredHeight + 14f;
            float height = Mathf.Max(130f, preferred);
            _brewDescriptionContent.sizeDelta = new Vector2(0f, height);
            RectTransform detail = _brewDescription.rectTransform;
            if (detail != null) ApplyOffsets(detail, new Vector2(3f, -3f),
                new Vector2(-3f, -(height - 3f)));
        }

        /// <summary>
        /// Writes each reagent slot's label. Slots holding the same prefab are treated as one pile
        /// in slot order, so each slot shows only the extra effective quantity it adds:
        /// EffectiveQuantity after adding minus before. Example: if EffectiveQuantity caps at 4,
        /// slots holding 3 and 3 show effective x3 and effective x1.
        /// </summary>
        private static void UpdateReagentContributions()
        {
            var groupedQuantities = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int i = 0; i < BrewSlotContributions.Count && i < ReagentSelections.Length; i++)
            {
                TMP_Text text = BrewSlotContributions[i];
                if (text == null) continue;
                AlchemySelection selection = ReagentSelections[i];
                if (selection == null || selection.Item == null || selection.Quantity <= 0)
                {
                    text.text = "Add x1 or more";
                    continue;
                }
                AlchemyReagentDefinition reagent;
                string prefab = selection.PrefabId;
                if (!AlchemyReagentCatalog.TryGet(prefab, out reagent) || reagent == null)
                {
                    // The prefab is not in the reagent catalog, so only the count is shown.
                    text.text = "x" + selection.Quantity + " selected";
                    continue;
                }
                int alreadyGrouped;
                if (!groupedQuantities.TryGetValue(prefab, out alreadyGrouped)) alreadyGrouped = 0;
                // Clamped at zero so that effective quantity is never reported as negative.
                int effective = Mathf.Max(0, reagent.EffectiveQuantity(alreadyGrouped + selection.Quantity) -
                                reagent.EffectiveQuantity(alreadyGrouped));
                groupedQuantities[prefab] = alreadyGrouped + selection.Quantity;
                // Properties are only revealed for reagents this character has
                // researched.
                if (_player == null || !AlchemyKnowledgeStore.IsReagentKnown(_player, prefab))
                {
                    text.text = "x" + selection.Quantity + "  effective x" + effective + "\nResearch to reveal properties";
                    continue;
                }
                // For known reagents each contribution is the per-unit value times the effective
                // count. Example: EssenceValue 2 with effective x3 shows +6.
                var effects = new System.Text.StringBuilder(120);
                effects.Append("x").Append(selection.Quantity).Append("  effective x").Append(effective);
                if (reagent.Essence != EssenceType.None && reagent.EssenceValue != 0)
                    effects.Append("\n<color=#")
                        .Append(ColorUtility.ToHtmlStringRGB(EssenceBarColor(reagent.Essence)))
                        .Append(">")
                        .Append(EssenceDisplayName(reagent.Essence)).Append(" +")
                        .Append(reagent.EssenceValue * effective).Append("</color>");
                if (reagent.Affinity != AffinityType.None && reagent.AffinityValue != 0)
                    effects.Append("  <color=#D9BD8B>")
                        .Append(reagent.Affinity).Append(" +").Append(reagent.AffinityValue * effective)
                        .Append("</color>");
                if (reagent.Stability != 0 || reagent.Volatility != 0)
                    effects.Append("\nS ").Append(FormatSigned(reagent.Stability * effective))
                        .Append("  V ").Append(FormatSigned(reagent.Volatility * effective));
                text.text = effects.ToString();
            }
        }

        private static string FormatSigned(int value)
        {
            return value > 0 ? "+" + value : value.ToString();
        }

        /// <summary>
        /// Lays out two columns. The left 55 percent holds the filter buttons, a summary, a hover
        /// hint and a scrolling list. The right side holds the selected reagent's icon, name, stat
        /// bars, description, status and action button with its progress overlay.
        /// </summary>
        private static void BuildResearchUi(InventoryGui gui, RectTransform parent)
        {
            RectTransform listPane = CreateRect("ResearchListPane", parent, Vector2.zero, Vector2.zero);
            listPane.anchorMin = new Vector2(0f, 0f);
            listPane.anchorMax = new Vector2(0.55f, 1f);
            listPane.offsetMin = Vector2.zero;
            listPane.offsetMax = new Vector2(-8f, 0f);
            Image listPaneVisual = listPane.gameObject.AddComponent<Image>();
            CopyCraftingPanelVisual(_vanillaCraftingRoot, listPaneVisual);
            listPaneVisual.color = new Color(
                listPaneVisual.color.r * 0.55f,
                listPaneVisual.color.g * 0.55f,
                listPaneVisual.color.b * 0.55f,
                Mathf.Clamp01(listPaneVisual.color.a * 0.55f));

            RectTransform controls = CreateRect("ResearchControls", listPane,
                new Vector2(6f, -5f), new Vector2(-6f, -43f));
            // The button labels start empty; UpdateResearchControlLabels fills them from the
            // filter state.
            _researchDiscoveryButton = CreateStyledButton("DiscoveryFilter", controls,
                new Vector2(0f, 0f), new Vector2(0.32f, 1f), "", gui.m_tabCraft,
                delegate { CycleResearchDiscovery(); });
            _researchGroupButton = CreateStyledButton("StatGroup", controls,
                new Vector2(0.32f, 0f), new Vector2(0.65f, 1f), "", gui.m_tabCraft,
                delegate { CycleResearchGroup(); });
            _researchFocusButton = CreateStyledButton("StatFocus", controls,
                new Vector2(0.65f, 0f), new Vector2(1f, 1f), "", gui.m_tabCraft,
                delegate { CycleResearchFocus(); });
            ResizeResearchControlLabel(_researchDiscoveryButton);
            ResizeResearchControlLabel(_researchGroupButton);
            ResizeResearchControlLabel(_researchFocusButton);
            _researchListSummary = CreateText("ResearchCount", listPane, new Vector2(10f, -46f), new Vector2(-10f, -68f),
                "Unresearched reagents appear first", 13f, TextAlignmentOptions.MidlineLeft,
                gui.m_itemCraftType);
            _researchHoverHint = CreateText("ResearchHoverHint", listPane, new Vector2(10f, -70f), new Vector2(-10f, -106f),
                "Select an ingredient. Hover to see its research state.", 12.5f, TextAlignmentOptions.MidlineLeft,
                gui.m_recipeDecription);
            _researchHoverHint.textWrappingMode = TextWrappingModes.Normal;
            // Called only after the three buttons exist, because it writes their labels.
            UpdateResearchControlLabels();
            RectTransform viewport = CreateRect("Viewport", listPane, Vector2.zero, Vector2.zero);
            viewport.anchorMin = Vector2.zero;
            viewport.anchorMax = Vector2.one;
            viewport.offsetMin = new Vector2(8f, 8f);
            // Leave room on the right for the scrollbar.
            viewport.offsetMax = new Vector2(-23f, -112f);
            Image viewportMask = viewport.gameObject.AddComponent<Image>();
            viewportMask.color = new Color(0f, 0f, 0f, 0.010f);
            viewport.gameObject.AddComponent<RectMask2D>();
            _researchContent = CreateRect("Content", viewport, Vector2.zero, Vector2.zero);
            _researchContent.anchorMin = new Vector2(0f, 1f);
            _researchContent.anchorMax = new Vector2(1f, 1f);
            _researchContent.pivot = new Vector2(0.5f, 1f);
            _researchContent.offsetMin = Vector2.zero;
            _researchContent.offsetMax = Vector2.zero;

            ScrollRect scroll = listPane.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = viewport;
            scroll.content = _researchContent;
            scroll.horizontal = false;
            scroll.vertical = true;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = 32f;
            AttachVerticalScrollbar(listPane, scroll, -112f);

            RectTransform detail = CreateRect("ResearchDetailPane", parent, Vector2.zero, Vector2.zero);
            detail.anchorMin = new Vector2(0.55f, 0f);
            detail.anchorMax = new Vector2(1f, 1f);
            detail.offsetMin = new Vector2(8f, 0f);
            detail.offsetMax = Vector2.zero;
            _researchIcon = CreateImage("ResearchSelectedIcon", detail, StretchRect(), null);
            SetFixedTopLeft(_researchIcon.rectTransform, 12f, -8f, 50f, 50f);
            _researchIcon.preserveAspect = true;
            _researchIcon.enabled = false;
            _researchName = CreateText("ResearchName", detail, new Vector2(72f, -6f), new Vector2(-10f, -56f),
                "Research", 24f, TextAlignmentOptions.MidlineLeft, gui.m_recipeName);
            _researchName.enableAutoSizing = true;
            _researchName.fontSizeMin = 15f;
            _researchName.fontSizeMax = 24f;

            // The stat bars occupy y -66 to -239, so the description starts below them at -247.
            BuildResearchStatBars(gui, detail);
            _researchDescription = CreateText("ResearchDescription", detail, new Vector2(12f, -247f), new Vector2(-10f, -350f),
                "Select an Alchemy Reagent from the list.", 15f, TextAlignmentOptions.TopLeft,
                gui.m_recipeDecription);
            _researchDescription.richText = true;
            _researchDescription.textWrappingMode = TextWrappingModes.Normal;
            _researchStatus = CreateText("ResearchStatus", detail, new Vector2(10f, -360f), new Vector2(-10f, -398f),
                "No reagent selected", 15f, TextAlignmentOptions.Center, gui.m_itemCraftType);
            _researchAction = CreateStyledButton("ResearchAction", detail, new Vector2(10f, -410f), new Vector2(-10f, -460f),
                "RESEARCH", gui.m_craftButton, delegate { StartResearch(); });
            CreateProgressAction("ResearchProgress", detail, new Vector2(10f, -410f), new Vector2(-10f, -460f), gui,
                "CANCEL", delegate { CancelResearchAndRefresh(); },
                out _researchProgressRoot, out _researchProgressFill, out _researchProgressCancel);
            SetProgressVisible(_researchAction, _researchProgressRoot, false);
        }

        /// <summary>
        /// Switching cancels any running brew or study and marks both tabs dirty. Without force, a
        /// click on the active tab does nothing.
        /// </summary>
        private static void SwitchTab(Tab tab, bool force)
        {
            if (!Active || (!force && _tab == tab)) return;
            CancelResearch();
            CancelBrew();
            _tab = tab;
            _lastFeedback = string.Empty;
            _brewDirty = true;
            _researchDirty = true;
            SetTabVisualState();
            Refresh(true);
        }

        /// <summary>
        /// Only the active view's GameObject stays active, and the header names the tab.
        /// </summary>
        private static void SetTabVisualState()
        {
            if (_brewView != null) _brewView.SetActive(_tab == Tab.Brew);
            if (_researchView != null) _researchView.SetActive(_tab == Tab.Research);
            SetTabButtonVisual(_brewTab, _tab == Tab.Brew);
            SetTabButtonVisual(_researchTab, _tab == Tab.Research);
            if (_header != null)
                _header.text = _tab == Tab.Brew ? "ALCHEMY LAB — BREW" : "ALCHEMY LAB — RESEARCH";
        }

        /// <summary>
        /// The selected tab gets warm colours. interactable is set to true each time, so both tabs
        /// stay clickable.
        /// </summary>
        private static void SetTabButtonVisual(Button button, bool selected)
        {
            if (button == null) return;
            button.interactable = true;
            ColorBlock colors = button.colors;
            colors.normalColor = selected
                ? new Color(1f, 0.87f, 0.53f, 1f)
                : new Color(0.78f, 0.76f, 0.73f, 1f);
            colors.highlightedColor = selected
                ? new Color(1f, 0.91f, 0.61f, 1f)
                : new Color(1f, 0.87f, 0.55f, 1f);
            colors.selectedColor = colors.highlightedColor;
            button.colors = colors;
            var targetImage = button.targetGraphic as Image;
            // Also tints the image directly with the normal colour, besides setting the
            // ColorBlock.
            if (targetImage != null) targetImage.color = colors.normalColor;
            TMP_Text text = button.GetComponentInChildren<TMP_Text>(true);
            if (text != null)
                text.color = selected ? new Color(1f, 0.84f, 0.37f) : new Color(0.83f, 0.81f, 0.75f);
        }

        /// <summary>
        /// Full brew render. It clears _brewDirty, rebuilds the recipe list if flagged and resolves
        /// the current inputs. Name, icon, description and status come from the first matching
        /// case: recognised mixture, selected known recipe, or experimental/tonic guide. Then
        /// requirement rows, action button, slots, contributions and recipe highlight are updated.
        /// </summary>
        private static void RenderBrew()
        {
            if (!Active || _brewName == null) return;
            _brewDirty = false;
            if (_brewCatalogDirty) BuildBrewRecipeList(_player);

            AlchemyMixResult formula = AlchemyFormulaResolver.Resolve(_player, BaseSelection, CatalystSelection, ReagentSelections);
            AlchemyFormulaDefinition selectedKnown = null;
            // A selected recipe is looked up only when the inputs do not resolve, so a working
            // mixture always takes priority.
            if (!formula.Success && !string.IsNullOrEmpty(_brewSelectedFormulaId))
                AlchemyFormulaCatalog.TryGet(_brewSelectedFormulaId, out selectedKnown);
            if (formula.Success)
            {
                _brewName.text = !string.IsNullOrEmpty(formula.DisplayName) ? formula.DisplayName : "Prepared mixture";
                SetPreparedOutputIcon(formula);
                _brewDescription.text = BuildBrewDescription(formula);
                _brewStatus.text = "Prepared mixture recognized";
            }
            else if (selectedKnown != null)
            {
                _brewName.text = string.IsNullOrEmpty(selectedKnown.DisplayName)
                    ? selectedKnown.Id
                    : selectedKnown.DisplayName;
                SetPreparedOutputIcon(selectedKnown.OutputPreparedPrefab);
                _brewDescription.text = BuildKnownFormulaDescription(selectedKnown) +
                                        (string.IsNullOrEmpty(_lastFeedback)
                                            ? string.Empty
                                            : "\n\n<color=#D6B85C>" + _lastFeedback + "</color>");
                _brewStatus.text = "Discovered recipe";
            }
            else
            {
                _brewName.text = "Alchemy Mixture";
                // The cast picks the AlchemyMixResult overload, which hides the icon for null.
                SetPreparedOutputIcon((AlchemyMixResult)null);
                AlchemyFormulaDefinition tonicGuide = GetSelectedTonicGuide();
                // For a tonic guide the known-recipe heading is relabelled and the live mixture
                // details follow it.
                _brewDescription.text = tonicGuide != null
                    ? BuildKnownFormulaDescription(tonicGuide).Replace("Known recipe", "Tonic catalyst formula") + "\n\n" +
                      BuildBrewDescription(formula)
                    : BuildBrewDescription(formula);
                _brewStatus.text = tonicGuide != null
                    ? "Tonic catalyst identified — fulfil exact requirements"
                    : "Experimental mixture — inspect ingredient contributions above";
            }
            // Requirement rows prefer the selected recipe, then the formula the inputs resolved
            // to.
            AlchemyFormulaDefinition requirementFormula = selectedKnown;
            if (requirementFormula == null && formula.Success && !string.IsNullOrEmpty(formula.FormulaId))
                AlchemyFormulaCatalog.TryGet(formula.FormulaId, out requirementFormula);
            RenderBrewRequirementRows(requirementFormula);
            UpdateBrewDetailHeight();

            string capacityReason = "";
            // The button is usable only when no brew runs and AlchemyBrewTransaction accepts the
            // output. The reason it gives may replace the status text below.
            bool canAccept = !_brewing && AlchemyBrewTransaction.CanAcceptOutput(_player, formula, out capacityReason);
            _brewAction.interactable = canAccept;
            SetActionButtonLabelState(_brewAction, canAccept);
            // Status priority: a capacity problem of a valid mixture, then the resolver's failure
            // reason, otherwise the text set above.
            if (!_brewing && formula.Success && !canAccept && !string.IsNullOrEmpty(capacityReason))
                _brewStatus.text = capacityReason;
            else if (!_brewing && !formula.Success && !string.IsNullOrEmpty(formula.FailureReason))
                _brewStatus.text = formula.FailureReason;
            SetProgressVisible(_brewAction, _brewProgressRoot, _brewing);

            // Slots and contributions are redrawn after resolution, from the same selections the
            // resolver just read.
            UpdateBrewSlots();
            UpdateReagentContributions();
            UpdateBrewRecipeSelection();
        }

        /// <summary>
        /// Returns the Tonic formula named by an Exact-mode Tonic catalyst, but only when a Special
        /// base is selected and counts as equivalent to the formula's required base. Returns null
        /// otherwise.
        /// </summary>
        private static AlchemyFormulaDefinition GetSelectedTonicGuide()
        {
            AlchemyBaseDefinition selectedBase;
            AlchemyCatalystDefinition selectedCatalyst;
            if (!AlchemyBaseCatalog.TryGet(BaseSelection.PrefabId, out selectedBase) ||
                !AlchemyCatalystCatalog.TryGet(CatalystSelection.PrefabId, out selectedCatalyst) ||
                selectedBase.Kind != AlchemyBaseKind.Special ||
                selectedCatalyst.Group != AlchemyFormulaGroup.Tonic ||
                selectedCatalyst.Mode != CatalystMode.Exact)
                return null;

            AlchemyFormulaDefinition tonic;
            if (AlchemyFormulaCatalog.TryGet(selectedCatalyst.ExactFormulaId, out tonic) &&
                tonic.Group == AlchemyFormulaGroup.Tonic &&
                AlchemyBaseCatalog.AreEquivalent(tonic.RequiredBasePrefabId, BaseSelection.PrefabId))
                return tonic;
            return null;
        }

        /// <summary>
        /// Adds a hint block from formulas of this exact tier and group. Core uses essence minima;
        /// other groups use affinity minima. Two-category formulas are ranked by primary, then
        /// secondary minimum. Example: formulas needing (6), (8, 4) and (8, 3) give 'one category
        /// +6 OR two distinct categories +8 and +3'. Nothing is written when no formula has a
        /// positive primary minimum.
        /// </summary>
        private static void AppendExperimentalFamilyGuide(System.Text.StringBuilder text,
            AlchemyTier tier, AlchemyFormulaGroup group, AlchemyVector vector)
        {
            int singleMinimum = int.MaxValue;
            int primaryMinimum = int.MaxValue;
            int secondaryMinimum = int.MaxValue;
            int stabilityMinimum = int.MaxValue;
            int volatilityMinimum = int.MaxValue;
            bool hasStability = false; bool hasVolatility = false;
            int distinctMinimum = int.MaxValue;
            foreach (AlchemyFormulaDefinition formula in AlchemyFormulaCatalog.Formulas)
            {
                if (formula == null || formula.Group != group || formula.Tier != tier) continue;
                int primary = group == AlchemyFormulaGroup.Core
                    ? formula.PrimaryEssenceMin
                    : formula.PrimaryAffinityMin;
                int secondary = group == AlchemyFormulaGroup.Core
                    ? formula.SecondaryEssenceMin
                    : formula.SecondaryAffinityMin;
                if (primary > 0)
                {
                    if (secondary > 0)
                    {
                        if (primary < primaryMinimum || (primary == primaryMinimum && secondary < secondaryMinimum))
                        { primaryMinimum = primary; secondaryMinimum = secondary; }
                    }
                    else singleMinimum = Mathf.Min(singleMinimum, primary);
                }
                if (formula.StabilityMin > 0)
                { hasStability = true; stabilityMinimum = Mathf.Min(stabilityMinimum, formula.StabilityMin); }
                if (formula.VolatilityMin > 0)
                { hasVolatility = true; volatilityMinimum = Mathf.Min(volatilityMinimum, formula.VolatilityMin); }
                distinctMinimum = Mathf.Min(distinctMinimum, formula.MinDistinctReagents);
            }
            if (singleMinimum == int.MaxValue && primaryMinimum == int.MaxValue) return;
            text.Append("<color=#D6B85C>Possible formula paths (undiscovered)</color>\n");
            text.Append(group == AlchemyFormulaGroup.Core ? "Essence: " : "Affinity: ");
            if (singleMinimum != int.MaxValue) text.Append("one category +").Append(singleMinimum);
            if (primaryMinimum != int.MaxValue)
            {
                if (singleMinimum != int.MaxValue) text.Append("  OR  ");
                text.Append("two distinct categories +").Append(primaryMinimum).Append(" and +")
                    .Append(secondaryMinimum);
            }
            text.Append("\n");
            if (hasStability) text.Append("Stability +").Append(stabilityMinimum).Append(" (current ")
                .Append(vector.Stability).Append(")");
            if (hasVolatility)
            {
                if (hasStability) text.Append("  OR  ");
                text.Append("Volatility +").Append(volatilityMinimum).Append(" (current ")
                    .Append(vector.Volatility).Append(")");
            }
            text.Append("\n");
            if (distinctMinimum > 0 && distinctMinimum != int.MaxValue)
                text.Append("At least ").Append(distinctMinimum).Append(" different reagent types.\n");
            text.Append("Vitality = Health; Endurance = Stamina; Arcane = Eitr.\n");
            text.Append("Stability supports controlled formulas; Volatility supports reactive formulas.\n");
            text.Append("The categories and combinations determine the discovered result.\n");
        }

        /// <summary>
        /// Builds the rich-text detail: non-zero mixture values, stability and volatility, the base
        /// tip, and the catalyst purpose with resolver guidance. A family hint follows for
        /// non-Tonic catalysts with a base. Then come a consumption preview when the mixture
        /// resolves, usage help, and finally feedback or a recognised note.
        /// </summary>
        private static string BuildBrewDescription(AlchemyMixResult result)
        {
            AlchemyVector vector = AlchemyFormulaResolver.BuildVisibleVector(_player, ReagentSelections);
            var text = new System.Text.StringBuilder();
            text.Append("<color=#D6B85C>Mixture</color>\n");
            AppendValue(text, "Vitality", vector.Get(EssenceType.Vitality));
            AppendValue(text, "Endurance", vector.Get(EssenceType.Endurance));
            AppendValue(text, "Arcane", vector.Get(EssenceType.Arcane));
            AppendValue(text, "Fire", vector.Get(AffinityType.Fire));
            AppendValue(text, "Frost", vector.Get(AffinityType.Frost));
            AppendValue(text, "Poison", vector.Get(AffinityType.Poison));
            AppendValue(text, "Lightning", vector.Get(AffinityType.Lightning));
            AppendValue(text, "Spirit", vector.Get(AffinityType.Spirit));
            text.Append("Stability: ").Append(vector.Stability);
            if (vector.HasUnknownContribution) text.Append(" + ?");
            text.Append("   Volatility: ").Append(vector.Volatility);
            if (vector.HasUnknownContribution) text.Append(" + ?");
            text.Append("\n\n");
            AlchemyBaseDefinition baseDefinition;
            if (AlchemyBaseCatalog.TryGet(BaseSelection.PrefabId, out baseDefinition))
                text.Append("<color=#D6B85C>Base</color>  ")
                    .Append(baseDefinition.Tip).Append('\n');
            else text.Append("<color=#D6B85C>Base</color>  Select a Mead Base.\n");
            AlchemyCatalystDefinition catalyst;
            if (AlchemyCatalystCatalog.TryGet(CatalystSelection.PrefabId, out catalyst))
            {
                text.Append("<color=#D6B85C>Catalyst</color>  ")
                    .Append(catalyst.DisplayPurpose).Append('\n');
                string requiredText;
                string warningText;
                // Tier None is passed when no base is selected.
                AlchemyFormulaResolver.GetGuidance(catalyst.Group,
                    baseDefinition != null ? baseDefinition.Tier : AlchemyTier.None,
                    vector,
                    out requiredText, out warningText);
                if (!string.IsNullOrEmpty(requiredText)) text.Append(requiredText).Append('\n');
                if (!string.IsNullOrEmpty(warningText)) text.Append(warningText).Append('\n');
                if (baseDefinition != null && catalyst.Group != AlchemyFormulaGroup.Tonic)
                    AppendExperimentalFamilyGuide(text, baseDefinition.Tier, catalyst.Group, vector);
            }
            else text.Append("<color=#D6B85C>Catalyst</color>  Select a Catalyst.\n");
            if (vector.HasUnknownContribution)
                text.Append("<color=#C7B77A>Unknown reagent properties are contributing to this mixture.</color>\n");
            if (result != null && result.Success)
                text.Append(AlchemyBrewTransaction.GetConsumptionPreview(_player,
                    BaseSelection, CatalystSelection, ReagentSelections, result));
            text.Append("\n<color=#A9B8C7>ADD MORE ITEMS to each slot! Shift-click: +1, split stack: chosen quantity, whole-stack drag: 1 unit (or known recipe quantity). Effective reagent contribution may have a per-item cap.</color>\n");
            if (!string.IsNullOrEmpty(_lastFeedback)) text.Append("<color=#D6B85C>").Append(_lastFeedback).Append("</color>");
            else if (result != null && result.Success) text.Append("<color=#86D37B>Recognized formula.</color>");
            return text.ToString().TrimEnd();
        }

        /// <summary>
        /// Starts the timed brew only after the inputs resolve and the output fits. Nothing is
        /// consumed here; TickBrew commits at the end.
        /// </summary>
        private static void StartBrew()
        {
            if (!Active || _brewing) return;
            AlchemyMixResult result = AlchemyFormulaResolver.Resolve(_player, BaseSelection, CatalystSelection, ReagentSelections);
            if (!result.Success)
            {
                _lastFeedback = string.IsNullOrEmpty(result.FailureReason)
                    ? "I can't seem to mix those."
                    : result.FailureReason;
                _player.Message(MessageHud.MessageType.Center, _lastFeedback); RenderBrew(); return;
            }
            string capacityReason;
            if (!AlchemyBrewTransaction.CanAcceptOutput(_player, result, out capacityReason))
            {
                _lastFeedback = capacityReason;
                _player.Message(MessageHud.MessageType.Center, capacityReason);
                RenderBrew();
                return;
            }
            // The timer starts from zero and the progress overlay replaces the BREW button.
            _brewing = true; _brewTimer = 0f;
            _lastBrewProgressPercent = -1;
            SetProgress(_brewProgressFill, 0f);
            SetProgressVisible(_brewAction, _brewProgressRoot, true);
            _brewStatus.text = "Brewing...";
        }

        /// <summary>
        /// Each tick first checks the lab and the selections, and any repaired selection cancels
        /// the brew. At BrewDuration the mixture is resolved again and committed; the formula is
        /// learned, kept selected and added to the recipe list, and all slots are cleared. A failed
        /// resolve or commit cancels and shows the reason.
        /// </summary>
        private static void TickBrew(Player player, float dt)
        {
            if (!_brewing) return;
            if (!AlchemyLabService.IsUsable() || SanitizeSelections())
            {
                CancelBrew(); _lastFeedback = "Brewing cancelled because the ingredients changed."; _brewDirty = true;
                RenderBrew(); return;
            }
            _brewTimer += Mathf.Max(0f, dt);
            float normalized = Mathf.Clamp01(_brewTimer / BrewDuration);
            SetProgress(_brewProgressFill, normalized);
            // The status text is rewritten only when the rounded percent changes.
            int brewPercent = Mathf.RoundToInt(normalized * 100f);
            if (_brewStatus != null && _lastBrewProgressPercent != brewPercent)
            {
                _lastBrewProgressPercent = brewPercent;
                _brewStatus.text = "Brewing... " + brewPercent + "%";
            }
            if (_brewTimer < BrewDuration) return;

            AlchemyMixResult result = AlchemyFormulaResolver.Resolve(player, BaseSelection, CatalystSelection, ReagentSelections);
            if (!result.Success)
            {
                _lastFeedback = string.IsNullOrEmpty(result.FailureReason)
                    ? "The mixture is no longer valid."
                    : result.FailureReason;
                CancelBrew(); RenderBrew(); return;
            }
            string message;
            if (!AlchemyBrewTransaction.TryCommit(player, BaseSelection, CatalystSelection, ReagentSelections, result, out message))
            {
                _lastFeedback = message;
                player.Message(MessageHud.MessageType.Center, message);
                CancelBrew();
                RenderBrew();
                return;
            }
            _lastFeedback = message;
            player.Message(MessageHud.MessageType.Center, message);
            if (!string.IsNullOrEmpty(result.FormulaId))
            {
                // Learning the formula and flagging the catalog puts the new recipe into the list
                // on the next render, already highlighted.
                AlchemyKnowledgeStore.LearnFormula(player, result.FormulaId);
                _brewSelectedFormulaId = result.FormulaId;
                _brewCatalogDirty = true;
            }
            // After a successful commit, CancelBrew only resets the timer and the progress
            // display.
            CancelBrew();
            ClearSelections();
            _brewDirty = true;
            RenderBrew();
        }

        /// <summary>
        /// Stops the brew timer and swaps the progress overlay back to the BREW button; selections
        /// are kept.
        /// </summary>
        private static void CancelBrew()
        {
            _brewing = false; _brewTimer = 0f;
            _lastBrewProgressPercent = -1;
            SetProgress(_brewProgressFill, 0f); SetProgressVisible(_brewAction, _brewProgressRoot, false);
        }

        /// <summary>
        /// Rebuilds one row for each catalog formula the player knows, in catalog order, 49 px tall
        /// and 52 px apart. When none is known a single message takes their place. A row click
        /// selects the formula and autofills base and catalyst.
        /// </summary>
        private static void BuildBrewRecipeList(Player player)
        {
            _brewCatalogDirty = false;
            DestroyBrewRecipeRows();
            if (_brewRecipeContent == null || player == null) return;
            int visibleKnownRecipes = 0;
            foreach (AlchemyFormulaDefinition formula in AlchemyFormulaCatalog.Formulas)
            {
                if (formula == null || string.IsNullOrEmpty(formula.Id) ||
                    !AlchemyKnowledgeStore.IsFormulaKnown(player, formula.Id)) continue;
                RectTransform row = CreateRect("NORLAZO_AlchemyRecipe_" + formula.Id, _brewRecipeContent, Vector2.zero, Vector2.zero);
                row.anchorMin = new Vector2(0f, 1f);
                row.anchorMax = new Vector2(1f, 1f);
                row.pivot = new Vector2(0.5f, 1f);
                row.anchoredPosition = new Vector2(0f, -visibleKnownRecipes * 52f);
                row.sizeDelta = new Vector2(0f, 49f);
                Image rowImage = row.gameObject.AddComponent<Image>();
                rowImage.sprite = GetButtonSprite(_gui.m_craftButton);
                rowImage.type = Image.Type.Sliced;
                rowImage.color = new Color(0f, 0f, 0f, 0.26f);
                BrewRecipeRowBackgrounds[formula.Id] = rowImage;
                Button rowButton = row.gameObject.AddComponent<Button>();
                rowButton.targetGraphic = rowImage;
                Image icon = CreateImage("Icon", row, StretchRect(), null);
                SetFixedTopLeft(icon.rectTransform, 5f, -4f, 41f, 41f);
                icon.preserveAspect = true;
                ItemDrop.ItemData preparedItem = GetCatalogItemData(formula.OutputPreparedPrefab);
                if (preparedItem != null) icon.sprite = preparedItem.GetIcon();
                TMP_Text name = CreateText("Name", row, new Vector2(51f, -4f), new Vector2(-8f, -45f),
                    string.IsNullOrEmpty(formula.DisplayName) ? formula.Id : formula.DisplayName,
                    15.5f, TextAlignmentOptions.MidlineLeft, _gui.m_recipeName);
                name.enableAutoSizing = true;
                name.fontSizeMin = 10.5f;
                name.fontSizeMax = 15.5f;
                name.overflowMode = TextOverflowModes.Ellipsis;
                string capturedId = formula.Id;
                // Clicks are ignored while brewing, so a running brew's inputs cannot be swapped.
                rowButton.onClick.AddListener(delegate {
                    if (_brewing) return;
                    _brewSelectedFormulaId = capturedId;
                    AlchemyFormulaDefinition selectedFormula;
                    if (AlchemyFormulaCatalog.TryGet(capturedId, out selectedFormula))
                        AutofillKnownFormulaInputs(selectedFormula);
                    _brewDirty = true;
                    RenderBrew();
                });
                BrewRecipeRows.Add(row.gameObject);
                visibleKnownRecipes++;
            }
            if (visibleKnownRecipes == 0)
            {
                TMP_Text empty = CreateText("NoKnownRecipes", _brewRecipeContent,
                    new Vector2(8f, -8f), new Vector2(-8f, -66f),
                    "No recipes discovered yet.\nCreate a valid mixture to add it here.",
                    13.5f, TextAlignmentOptions.TopLeft, _gui.m_recipeDecription);
                empty.color = new Color(0.86f, 0.82f, 0.72f, 0.9f);
                BrewRecipeRows.Add(empty.gameObject);
                // Reserves two row heights (104 px) for the message.
                visibleKnownRecipes = 2;
            }
            _brewRecipeContent.sizeDelta = new Vector2(0f, Mathf.Max(1f, visibleKnownRecipes * 52f));
        }

        /// <summary>
        /// Picks a base and a catalyst for the formula and selects one of each from the inventory,
        /// leaving reagent slots unchanged. Items the player does not carry leave their slot empty
        /// and are named in the feedback text.
        /// </summary>
        private static void AutofillKnownFormulaInputs(AlchemyFormulaDefinition formula)
        {
            if (formula == null || _player == null || _brewing) return;
            string baseId = string.Empty;
            if (!string.IsNullOrEmpty(formula.RequiredBasePrefabId))
            {
                baseId = formula.RequiredBasePrefabId;
            }
            else
            {
                // Without a required base, the first Tiered base of the formula's tier among these
                // ids is used.
                string[] candidates = { "MeadBase_Minor_bal", "MeadBase_Medium_bal", "MeadBase_Major_bal", };
                for (int i = 0; i < candidates.Length; i++)
                {
                    AlchemyBaseDefinition candidate;
                    if (AlchemyBaseCatalog.TryGet(candidates[i], out candidate) && candidate != null &&
                        candidate.Kind == AlchemyBaseKind.Tiered && candidate.Tier == formula.Tier)
                    {
                        baseId = candidates[i]; break;
                    }
                }
            }
            string catalystId = string.Empty;
            foreach (string id in AlchemyCatalystCatalog.AllPrefabIds)
            {
                AlchemyCatalystDefinition candidate;
                if (!AlchemyCatalystCatalog.TryGet(id, out candidate) || candidate == null ||
                    candidate.Group != formula.Group) continue;
                // An Exact catalyst for this formula wins at once. A Group catalyst is
                // taken only when the formula names no exact catalyst, and later ones in
                // enumeration order replace earlier ones.
                if (candidate.Mode == CatalystMode.Exact &&
                    string.Equals(candidate.ExactFormulaId, formula.Id, StringComparison.Ordinal))
                { catalystId = id; break; }
                if (candidate.Mode == CatalystMode.Group &&
                    string.IsNullOrEmpty(formula.ExactCatalystFormulaId)) catalystId = id;
            }
            // Both slots are cleared first, so an item the player lacks leaves an empty slot
            // rather than an older choice.
            BaseSelection.Clear();
            CatalystSelection.Clear();
            // FindInventoryItem returns null for an empty id, so a formula with no matching base
            // or catalyst reports it as missing.
            ItemDrop.ItemData baseItem = FindInventoryItem(_player, baseId);
            ItemDrop.ItemData catalystItem = FindInventoryItem(_player, catalystId);
            if (baseItem != null && baseItem.m_stack > 0) { BaseSelection.Item = baseItem; BaseSelection.Quantity = 1; }
            if (catalystItem != null && catalystItem.m_stack > 0) { CatalystSelection.Item = catalystItem; CatalystSelection.Quantity = 1; }
            _lastFeedback = (baseItem == null ? "Missing Mead Base in inventory. " : "Mead Base selected. ") +
                            (catalystItem == null ? "Missing Catalyst in inventory."
                                                  : "Catalyst selected.");
        }

        /// <summary>
        /// Destroys every recipe row or the empty-list message and forgets their backgrounds.
        /// </summary>
        private static void DestroyBrewRecipeRows()
        {
            for (int i = 0; i < BrewRecipeRows.Count; i++)
                if (BrewRecipeRows[i] != null) Object.Destroy(BrewRecipeRows[i]);
            BrewRecipeRows.Clear();
            BrewRecipeRowBackgrounds.Clear();
        }

        /// <summary>
        /// Highlights the row whose key equals _brewSelectedFormulaId and returns all others to the
        /// default tint.
        /// </summary>
        private static void UpdateBrewRecipeSelection()
        {
            foreach (KeyValuePair<string, Image> pair in BrewRecipeRowBackgrounds)
            {
                if (pair.Value == null) continue;
                bool selected = string.Equals(pair.Key, _brewSelectedFormulaId, StringComparison.Ordinal);
                pair.Value.color = selected
                    ? new Color(0.30f, 0.16f, 0.05f, 0.82f)
                    : new Color(0f, 0f, 0f, 0.26f);
            }
        }

        /// <summary>
        /// Lists each set requirement of a formula. Required reagents whose prefab is not in
        /// ObjectDB are named 'Unresolved reagent'. RenderBrew replaces the heading for tonic
        /// guides.
        /// </summary>
        private static string BuildKnownFormulaDescription(AlchemyFormulaDefinition formula)
        {
            if (formula == null) return string.Empty;
            var text = new System.Text.StringBuilder(256);
            text.Append("<color=#D6B85C>Known recipe</color>\n");
            if (formula.Tier != AlchemyTier.None) text.Append("Tier: ").Append(formula.Tier).Append('\n');
            if (formula.Group != AlchemyFormulaGroup.Core) text.Append("Family: ").Append(formula.Group).Append('\n');
            if (formula.PrimaryEssence != EssenceType.None && formula.PrimaryEssenceMin > 0) text.Append(formula.PrimaryEssence).Append(": ").Append(formula.PrimaryEssenceMin).Append("+\n");
            if (formula.SecondaryEssence != EssenceType.None && formula.SecondaryEssenceMin > 0) text.Append(formula.SecondaryEssence).Append(": ").Append(formula.SecondaryEssenceMin).Append("+\n");
            if (formula.PrimaryAffinity != AffinityType.None && formula.PrimaryAffinityMin > 0) text.Append(formula.PrimaryAffinity).Append(": ").Append(formula.PrimaryAffinityMin).Append("+\n");
            if (formula.SecondaryAffinity != AffinityType.None && formula.SecondaryAffinityMin > 0) text.Append(formula.SecondaryAffinity).Append(": ").Append(formula.SecondaryAffinityMin).Append("+\n");
            if (formula.StabilityMin > 0) text.Append("Stability: ").Append(formula.StabilityMin).Append("+\n");
            if (formula.StabilityMax >= 0) text.Append("Stability max: ").Append(formula.StabilityMax).Append('\n');
            if (formula.VolatilityMin > 0) text.Append("Volatility: ").Append(formula.VolatilityMin).Append("+\n");
            if (formula.VolatilityMax >= 0) text.Append("Volatility max: ").Append(formula.VolatilityMax).Append('\n');
            if (formula.MinDistinctReagents > 0) text.Append("Different reagent TYPES: ").Append(formula.MinDistinctReagents).Append("+\n");
            if (formula.RequiredReagents != null)
                for (int i = 0; i < formula.RequiredReagents.Length; i++)
                {
                    AlchemyRequiredReagent requirement = formula.RequiredReagents[i];
                    if (requirement == null) continue;
                    ItemDrop.ItemData reagentItem = GetCatalogItemData(requirement.PrefabId);
                    string name = reagentItem != null
                        ? LocalizeItem(reagentItem)
                        : "Unresolved reagent";
                    text.Append(name).Append(" x").Append(requirement.Quantity).Append('\n');
                }
            text.Append("\nAdd several copies to reagent slots. Shift-click adds one; split-stack dragging chooses a quantity.");
            return text.ToString().TrimEnd();
        }

        /// <summary>
        /// Looks up the output icon through ObjectDB; an empty id or missing icon hides the image.
        /// </summary>
        private static void SetPreparedOutputIcon(string prefabId)
        {
            if (_brewOutputIcon == null) return;
            if (string.IsNullOrEmpty(prefabId))
            {
                _brewOutputIcon.sprite = null;
                _brewOutputIcon.enabled = false;
                return;
            }
            ItemDrop.ItemData item = GetCatalogItemData(prefabId);
            Sprite icon = item != null ? item.GetIcon() : null;
            _brewOutputIcon.sprite = icon;
            _brewOutputIcon.enabled = icon != null;
            _brewOutputIcon.color = Color.white;
        }

        /// <summary>
        /// Rebuilds the list when the research signature changed or no rows exist, recovers the
        /// selected item, then fills the detail pane. A selection that is not a catalog reagent is
        /// cleared and the method runs again, which then takes the empty-selection branch.
        /// </summary>
        private static void RenderResearch(bool focusView)
        {
            if (!Active || _researchName == null) return;
            _researchDirty = false;
            int researchSignature = ComputeResearchInventorySignature(_player);
            if (researchSignature != _lastResearchInventorySignature || ResearchRows.Count == 0)
            {
                _lastResearchInventorySignature = researchSignature;
                BuildResearchList(_player);
            }
            // An inventory copy is preferred. The ObjectDB template covers known reagents the
            // player no longer carries, so they still get a name and icon.
            if (_researchSelected == null && !string.IsNullOrEmpty(_researchSelectedPrefabId))
                _researchSelected = FindInventoryItem(_player, _researchSelectedPrefabId) ??
                                    GetCatalogItemData(_researchSelectedPrefabId);

            if (_researchSelected == null && string.IsNullOrEmpty(_researchSelectedPrefabId))
            {
                _researchName.text = "Research";
                if (_researchIcon != null)
                {
                    _researchIcon.sprite = null;
                    _researchIcon.enabled = false;
                    _researchIcon.color = Color.white;
                }
                _researchDescription.text = "Choose a reagent to view its research state and properties.";
                RenderResearchStatBars(null, false);
                _researchStatus.text = "No reagent selected";
                _researchAction.interactable = false;
                SetActionButtonLabelState(_researchAction, false);
                SetButtonLabel(_researchAction, "RESEARCH");
                SetProgressVisible(_researchAction, _researchProgressRoot, false);
                SetResearchProgress(0f);
                UpdateResearchRowSelection();
                return;
            }

            string prefabId = !string.IsNullOrEmpty(_researchSelectedPrefabId)
                ? _researchSelectedPrefabId
                : GetPrefabId(_researchSelected);
            AlchemyReagentDefinition definition;
            if (!AlchemyReagentCatalog.TryGet(prefabId, out definition))
            {
                _researchSelected = null;
                _researchSelectedPrefabId = string.Empty;
                RenderResearch(focusView);
                return;
            }

            bool known = AlchemyKnowledgeStore.IsReagentKnown(_player, prefabId);
            string name = _researchSelected != null ? LocalizeItem(_researchSelected) : prefabId;
            _researchName.text = string.IsNullOrEmpty(name) ? prefabId : name;
            SetResearchSelectedIcon(_researchSelected, known);
            RenderResearchStatBars(definition, known);

            _researchDescription.text = known
                ? "<color=#72CEAC>RESEARCHED</color> — the properties above are now available in Brew. Each item's contribution is multiplied by its stack size, up to the effective cap."
                : "<color=#F3B85A>UNRESEARCHED</color> — properties remain hidden until research. Research takes 10 seconds and does not consume the reagent. Keep one in your inventory.";
            _researchStatus.text = known ? "Researched — stats revealed" : _researching
                ? "Researching..." : "Unresearched — ready to study";
            // Research is offered only for unknown reagents and only while no study runs.
            _researchAction.interactable = !known && !_researching;
            SetActionButtonLabelState(_researchAction, _researchAction.interactable);
            SetButtonLabel(_researchAction, known ? "RESEARCHED" : "RESEARCH");
            SetProgressVisible(_researchAction, _researchProgressRoot, _researching);
            if (!_researching) SetResearchProgress(0f);
            UpdateResearchRowSelection();
        }

        /// <summary>
        /// Collects catalog reagents that pass the status and focus filters, where any focus filter
        /// keeps known reagents only. Entries sort unresearched first, then by group label; known
        /// ones then go by group stat, highest first, then by name and prefab id. It also repairs
        /// the selection and defaults it to the first entry.
        /// </summary>
        private static void BuildResearchList(Player player)
        {
            DestroyResearchRows();
            if (_researchContent == null || player == null) return;
            // Maps each prefab id to its first stack in grid order; later stacks of the same
            // prefab are ignored.
            Dictionary<string, ItemDrop.ItemData> inventoryByPrefab = BuildInventoryItemMap(player);
            var entries = new List<ResearchListEntry>();
            int unknownCount = 0;
            int knownCount = 0;

            foreach (AlchemyReagentDefinition reagent in AlchemyReagentCatalog.All)
            {
                if (reagent == null || string.IsNullOrEmpty(reagent.PrefabId)) continue;
                bool known = AlchemyKnowledgeStore.IsReagentKnown(player, reagent.PrefabId);
                ItemDrop.ItemData item;
                inventoryByPrefab.TryGetValue(reagent.PrefabId, out item);
                if (!known && item == null) continue; // Unknown reagents are listed only while carried.
                // Counts are taken before the filters, so the summary shows full totals next to
                // the shown count.
                if (known) knownCount++; else unknownCount++;

                if ((_researchDiscovery == ResearchDiscoveryFilter.Unresearched && known) ||
                    (_researchDiscovery == ResearchDiscoveryFilter.Researched && !known)) continue;
                if (_researchFocusIndex > 0 && (!known || !MatchesResearchFocus(reagent))) continue;
                ItemDrop.ItemData displayItem = item ?? GetCatalogItemData(reagent.PrefabId);
                string displayName = displayItem != null ? LocalizeItem(displayItem) : reagent.PrefabId;
                entries.Add(new ResearchListEntry
                {
                    Reagent = reagent,
                    Item = displayItem,
                    DisplayName = string.IsNullOrEmpty(displayName) ? reagent.PrefabId : displayName,
                    Known = known,
                    GroupLabel = ResolveResearchGroupLabel(reagent, known)
                });
            }
            entries.Sort(delegate(ResearchListEntry first, ResearchListEntry second)
            {
                // false sorts before true, so unresearched entries come first.
                int knownOrder = first.Known.CompareTo(second.Known);
                if (knownOrder != 0) return knownOrder;
                int groupOrder = string.Compare(first.GroupLabel, second.GroupLabel, StringComparison.OrdinalIgnoreCase);
                if (groupOrder != 0) return groupOrder;
                if (first.Known && second.Known)
                {
                    int firstStat = ResearchGroupNumericValue(first.Reagent);
                    int secondStat = ResearchGroupNumericValue(second.Reagent);
                    // The reversed comparison puts higher stat values first.
                    if (firstStat != secondStat) return secondStat.CompareTo(firstStat);
                }
                int nameOrder = string.Compare(first.DisplayName, second.DisplayName, StringComparison.OrdinalIgnoreCase);
                return nameOrder != 0 ? nameOrder
                    : string.Compare(first.Reagent.PrefabId, second.Reagent.PrefabId, StringComparison.Ordinal);
            });
            if (_researchListSummary != null)
                _researchListSummary.text = "TO RESEARCH " + unknownCount + "  |  " +
                                            "RESEARCHED " + knownCount + "  |  " +
                                            "SHOWN " + entries.Count;
            UpdateResearchControlLabels();

            // A header takes 27 px plus a 3 px gap (30) and a row 53 px plus 3 (56); y grows
            // downward as rows are added.
            float y = 0f;
            string currentGroup = null;
            for (int i = 0; i < entries.Count; i++)
            {
                ResearchListEntry capturedEntry = entries[i];
                if (!string.Equals(currentGroup, capturedEntry.GroupLabel, StringComparison.Ordinal))
                {
                    RectTransform group = CreateRect("ResearchGroupHeader", _researchContent, Vector2.zero, Vector2.zero);
                    group.anchorMin = new Vector2(0f, 1f);
                    group.anchorMax = new Vector2(1f, 1f);
                    group.pivot = new Vector2(0.5f, 1f);
                    group.anchoredPosition = new Vector2(0f, -y);
                    group.sizeDelta = new Vector2(0f, 27f);
                    Image groupImage = group.gameObject.AddComponent<Image>();
                    groupImage.color = capturedEntry.Known
                        ? new Color(0.12f, 0.27f, 0.25f, 0.9f)
                        : new Color(0.34f, 0.23f, 0.1f, 0.9f);
                    TMP_Text groupText = CreateText("GroupLabel", group, new Vector2(10f, -2f), new Vector2(-6f, -25f),
                        capturedEntry.GroupLabel.ToUpperInvariant(), 13f,
                        TextAlignmentOptions.MidlineLeft, _gui.m_itemCraftType);
                    groupText.color = capturedEntry.Known
                        ? new Color(0.7f, 0.92f, 0.85f, 1f)
                        : new Color(1f, 0.8f, 0.48f, 1f);
                    ResearchRows.Add(group.gameObject);
                    y += 30f;
                    currentGroup = capturedEntry.GroupLabel;
                }

                RectTransform row = CreateRect("NORLAZO_AlchemyResearch_" + capturedEntry.Reagent.PrefabId,
                    _researchContent, Vector2.zero, Vector2.zero);
                row.anchorMin = new Vector2(0f, 1f);
                row.anchorMax = new Vector2(1f, 1f);
                row.pivot = new Vector2(0.5f, 1f);
                row.anchoredPosition = new Vector2(0f, -y);
                row.sizeDelta = new Vector2(0f, 53f);
                Image rowBackground = row.gameObject.AddComponent<Image>();
                rowBackground.sprite = GetButtonSprite(_gui.m_craftButton); rowBackground.type = rowBackground.sprite != null ? Image.Type.Sliced : Image.Type.Simple;
                Button rowButton = row.gameObject.AddComponent<Button>();
                rowButton.targetGraphic = rowBackground;
                Outline rowOutline = row.gameObject.AddComponent<Outline>();
                rowOutline.effectColor = new Color(0.97f, 0.78f, 0.34f, 0.95f);
                rowOutline.effectDistance = new Vector2(1.5f, -1.5f);
                rowOutline.enabled = false;
                ResearchRowBackgrounds[capturedEntry.Reagent.PrefabId] = rowBackground;
                ResearchRowOutlines[capturedEntry.Reagent.PrefabId] = rowOutline;
                ResearchRowKnown[capturedEntry.Reagent.PrefabId] = capturedEntry.Known;

                Image icon = CreateImage("Icon", row, StretchRect(), null);
                SetFixedTopLeft(icon.rectTransform, 7f, -6f, 40f, 40f);
                if (capturedEntry.Item != null) icon.sprite = capturedEntry.Item.GetIcon();
                icon.preserveAspect = true;
                icon.color = capturedEntry.Known ? Color.white : new Color(0.73f, 0.73f, 0.73f, 0.82f);
                TMP_Text name = CreateText("Name", row, new Vector2(54f, -4f), new Vector2(-8f, -28f),
                    capturedEntry.DisplayName, 15f, TextAlignmentOptions.MidlineLeft, _gui.m_recipeName);
                name.enableAutoSizing = true;
                name.fontSizeMin = 11f;
                name.fontSizeMax = 15f;
                name.overflowMode = TextOverflowModes.Ellipsis;
                TMP_Text state = CreateText("DiscoveryState", row, new Vector2(54f, -29f), new Vector2(-8f, -49f),
                    capturedEntry.Known ? "RESEARCHED  •  STATS UNLOCKED" : "UNRESEARCHED  •  CLICK TO STUDY",
                    11.5f, TextAlignmentOptions.MidlineLeft, _gui.m_itemCraftType);
                state.color = capturedEntry.Known
                    ? new Color(0.56f, 0.91f, 0.74f, 1f)
                    : new Color(1f, 0.77f, 0.39f, 1f);
                // Locals copy the entry's values so each delegate keeps its own row's data.
                string capturedId = capturedEntry.Reagent.PrefabId;
                ItemDrop.ItemData capturedItem = capturedEntry.Item;
                bool capturedKnown = capturedEntry.Known;
                rowButton.onClick.AddListener(delegate { SelectResearchCatalogEntry(capturedId, capturedItem); });

                EventTrigger trigger = row.gameObject.AddComponent<EventTrigger>();
                var hover = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
                hover.callback.AddListener(delegate(BaseEventData ignored)
                {
                    _researchHoveredId = capturedId;
                    if (_researchHoverHint != null) _researchHoverHint.text = capturedKnown
                        ? "RESEARCHED — properties shown in the detail panel. Filter by known stats."
                        : "UNRESEARCHED — item in inventory. Select and press RESEARCH (item not consumed).";
                    UpdateResearchRowSelection();
                });
                trigger.triggers.Add(hover);
                var exit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
                exit.callback.AddListener(delegate(BaseEventData ignored)
                {
                    if (string.Equals(_researchHoveredId, capturedId, StringComparison.Ordinal))
                    {
                        _researchHoveredId = string.Empty;
                        if (_researchHoverHint != null)
                            _researchHoverHint.text = "Amber: not researched  |  Green: researched. Hover or select a reagent.";
                        UpdateResearchRowSelection();
                    }
                });
                trigger.triggers.Add(exit);
                // The EventTrigger swallows wheel events, so forward them to
                // the ScrollRect that owns the list.
                var scroll = new EventTrigger.Entry { eventID = EventTriggerType.Scroll };
                scroll.callback.AddListener(delegate(BaseEventData data)
                {
                    ScrollRect rowScroll = _researchContent != null
                        ? _researchContent.GetComponentInParent<ScrollRect>()
                        : null;
                    var pointerData = data as PointerEventData;
                    if (rowScroll != null && pointerData != null) rowScroll.OnScroll(pointerData);
                });
                trigger.triggers.Add(scroll);
                ResearchRows.Add(row.gameObject);
                y += 56f;
            }

            if (entries.Count == 0)
            {
                TMP_Text empty = CreateText("ResearchNoMatches", _researchContent,
                    new Vector2(8f, -8f), new Vector2(-8f, -75f),
                    "No matching researched reagents. Switch STATUS to ALL or FOCUS to ANY.",
                    14f, TextAlignmentOptions.TopLeft, _gui.m_recipeDecription);
                ResearchRows.Add(empty.gameObject);
                y = 80f;
            }
            _researchContent.sizeDelta = new Vector2(0f, Mathf.Max(1f, y));
            // A selection survives only if its reagent is known or still carried; otherwise it is
            // cleared here.
            if (_researchSelected != null || !string.IsNullOrEmpty(_researchSelectedPrefabId))
            {
                string selectedPrefab = !string.IsNullOrEmpty(_researchSelectedPrefabId)
                    ? _researchSelectedPrefabId : GetPrefabId(_researchSelected);
                bool selectedKnown = AlchemyKnowledgeStore.IsReagentKnown(player, selectedPrefab);
                ItemDrop.ItemData selectedInventoryItem = FindInventoryItem(player, selectedPrefab);
                if (!selectedKnown && selectedInventoryItem == null)
                {
                    _researchSelected = null;
                    _researchSelectedPrefabId = string.Empty;
                }
                else if (_researchSelected == null)
                    _researchSelected = selectedInventoryItem ?? GetCatalogItemData(selectedPrefab);
            }
            // With nothing selected, the first sorted entry becomes the selection.
            if (_researchSelected == null && string.IsNullOrEmpty(_researchSelectedPrefabId) && entries.Count > 0)
            {
                _researchSelectedPrefabId = entries[0].Reagent.PrefabId;
                _researchSelected = entries[0].Item;
            }
            UpdateResearchRowSelection();
        }

        /// <summary>
        /// Colours every row. Selected takes priority over hovered, and each state tints green for
        /// known or amber for unknown. The outline shows on the selected or hovered row.
        /// </summary>
        private static void UpdateResearchRowSelection()
        {
            string selected = !string.IsNullOrEmpty(_researchSelectedPrefabId)
                ? _researchSelectedPrefabId : GetPrefabId(_researchSelected);
            foreach (KeyValuePair<string, Image> pair in ResearchRowBackgrounds)
            {
                bool isSelected = !string.IsNullOrEmpty(selected) &&
                                  string.Equals(pair.Key, selected, StringComparison.Ordinal);
                bool isHovered = string.Equals(pair.Key, _researchHoveredId, StringComparison.Ordinal);
                bool known;
                ResearchRowKnown.TryGetValue(pair.Key, out known);
                if (pair.Value != null)
                    pair.Value.color = isSelected
                        ? new Color(0.40f, 0.33f, 0.16f, 0.94f)
                        : isHovered
                            ? known
                                ? new Color(0.17f, 0.45f, 0.34f, 0.95f)
                                : new Color(0.48f, 0.30f, 0.10f, 0.95f)
                            : known
                                ? new Color(0.13f, 0.29f, 0.24f, 0.72f)
                                : new Color(0.30f, 0.19f, 0.11f, 0.75f);
                Outline outline;
                if (ResearchRowOutlines.TryGetValue(pair.Key, out outline) && outline != null)
                    outline.enabled = isSelected || isHovered;
            }
        }

        /// <summary>
        /// All unknown reagents share one label. Known ones group by the active stat, and essence
        /// and affinity show None when the value is 0.
        /// </summary>
        private static string ResolveResearchGroupLabel(AlchemyReagentDefinition reagent, bool known)
        {
            if (!known) return "Unresearched — available";
            switch (_researchGroup)
            {
                case ResearchStatGroup.Essence:
                    return "Essence — " +
                           (reagent.EssenceValue == 0 ? "None" : reagent.Essence.ToString());
                case ResearchStatGroup.Affinity:
                    return "Affinity — " +
                           (reagent.AffinityValue == 0 ? "None" : reagent.Affinity.ToString());
                case ResearchStatGroup.Stability:
                    return "Stability — " + StatSignGroup(reagent.Stability);
                case ResearchStatGroup.Volatility:
                    return "Volatility — " + StatSignGroup(reagent.Volatility);
                case ResearchStatGroup.EffectiveCap:
                    return "Effective quantity cap — " +
                           (reagent.MaxEffectiveQuantity > 0 ? reagent.MaxEffectiveQuantity.ToString() : "Unlimited");
                default:
                    return "Researched — alphabetical";
            }
        }

        private static string StatSignGroup(int value)
        {
            return value > 0 ? "Positive" : value < 0 ? "Negative" : "Neutral";
        }

        /// <summary>
        /// Value for sorting known entries within a group, highest first. Name grouping returns 0
        /// so names decide.
        /// </summary>
        private static int ResearchGroupNumericValue(AlchemyReagentDefinition reagent)
        {
            switch (_researchGroup)
            {
                case ResearchStatGroup.Essence: return reagent.EssenceValue;
                case ResearchStatGroup.Affinity: return reagent.AffinityValue;
                case ResearchStatGroup.Stability: return reagent.Stability;
                case ResearchStatGroup.Volatility: return reagent.Volatility;
                case ResearchStatGroup.EffectiveCap: return reagent.MaxEffectiveQuantity;
                default: return 0;
            }
        }

        /// <summary>
        /// Focus index meaning by group: for Essence and Affinity it is cast to the enum, so index
        /// k selects the type whose value is k. Stability and Volatility use 1 positive, 2 zero, 3
        /// negative. EffectiveCap uses 1 capped, 2 uncapped.
        /// </summary>
        private static bool MatchesResearchFocus(AlchemyReagentDefinition reagent)
        {
            if (_researchFocusIndex <= 0) return true;
            switch (_researchGroup)
            {
                case ResearchStatGroup.Essence: return reagent.EssenceValue != 0 && (int)reagent.Essence == _researchFocusIndex;
                case ResearchStatGroup.Affinity: return reagent.AffinityValue != 0 && (int)reagent.Affinity == _researchFocusIndex;
                case ResearchStatGroup.Stability: return FocusMatchesSign(reagent.Stability);
                case ResearchStatGroup.Volatility: return FocusMatchesSign(reagent.Volatility);
                case ResearchStatGroup.EffectiveCap: return _researchFocusIndex == 1 ? reagent.MaxEffectiveQuantity > 0 : reagent.MaxEffectiveQuantity <= 0;
                default: return true;
            }
        }

        private static bool FocusMatchesSign(int value)
        {
            return _researchFocusIndex == 1 ? value > 0 : _researchFocusIndex == 2 ? value == 0 : value < 0;
        }

        /// <summary>
        /// Ignored while a study runs. Each step changes the filter and rebuilds the list at once.
        /// </summary>
        private static void CycleResearchDiscovery()
        {
            if (_researching) return;
            _researchDiscovery = (ResearchDiscoveryFilter)(((int)_researchDiscovery + 1) % 3);
            RefreshResearchFilters();
        }

        /// <summary>
        /// Changing the group resets focus to ANY, because focus values mean different things per
        /// group.
        /// </summary>
        private static void CycleResearchGroup()
        {
            if (_researching) return;
            _researchGroup = (ResearchStatGroup)(((int)_researchGroup + 1) % 6);
            _researchFocusIndex = 0;
            RefreshResearchFilters();
        }

        /// <summary>
        /// The focus count includes 0 (ANY): Essence 4 gives ANY plus three types, Affinity 6 gives
        /// ANY plus five, EffectiveCap 3, and the sign groups 4.
        /// </summary>
        private static void CycleResearchFocus()
        {
            if (_researching || _researchGroup == ResearchStatGroup.Name) return;
            int focusCount = _researchGroup == ResearchStatGroup.Essence ? 4
                : _researchGroup == ResearchStatGroup.Affinity ? 6
                : _researchGroup == ResearchStatGroup.EffectiveCap ? 3 : 4;
            _researchFocusIndex = (_researchFocusIndex + 1) % focusCount;
            RefreshResearchFilters();
        }

        /// <summary>
        /// Resets both signatures and the hover state to force a rebuild, then renders at once if
        /// the research tab is showing.
        /// </summary>
        private static void RefreshResearchFilters()
        {
            _lastResearchInventorySignature = int.MinValue;
            _lastBrewInventorySignature = int.MinValue;
            _researchHoveredId = string.Empty;
            if (_researchHoverHint != null) _researchHoverHint.text = _researchFocusIndex > 0
                ? "Stat filters show RESEARCHED ingredients only; unknown stats remain hidden."
                : "Amber: not researched  |  Green: researched. Hover or select a reagent.";
            _researchDirty = true;
            if (Active && _tab == Tab.Research) RenderResearch(false);
        }

        /// <summary>
        /// Writes the three filter labels. Focus names come from casting the index to the group's
        /// enum, so they follow the enum values.
        /// </summary>
        private static void UpdateResearchControlLabels()
        {
            SetButtonLabel(_researchDiscoveryButton,
                "STATUS: " +
                (_researchDiscovery == ResearchDiscoveryFilter.All ? "ALL"
                    : _researchDiscovery == ResearchDiscoveryFilter.Unresearched ? "TO STUDY"
                    : "KNOWN"));
            SetButtonLabel(_researchGroupButton,
                "GROUP: " +
                (_researchGroup == ResearchStatGroup.EffectiveCap ? "CAP"
                    : _researchGroup.ToString().ToUpperInvariant()));
            string focus = "ANY";
            if (_researchFocusIndex > 0)
            {
                if (_researchGroup == ResearchStatGroup.Essence) focus = ((EssenceType)_researchFocusIndex).ToString().ToUpperInvariant();
                else if (_researchGroup == ResearchStatGroup.Affinity) focus = ((AffinityType)_researchFocusIndex).ToString().ToUpperInvariant();
                else if (_researchGroup == ResearchStatGroup.EffectiveCap) focus = _researchFocusIndex == 1 ? "CAPPED" : "UNCAPPED";
                else focus = _researchFocusIndex == 1 ? "POSITIVE"
                          : _researchFocusIndex == 2 ? "ZERO"
                                                    : "NEGATIVE";
            }
            SetButtonLabel(_researchFocusButton,
                "FOCUS: " + focus);
            // Focus has no meaning under Name grouping, so that button is disabled then.
            if (_researchFocusButton != null) _researchFocusButton.interactable = _researchGroup != ResearchStatGroup.Name;
        }

        // The filter button labels can be wider than their narrow panes; keep
        // them compact and fitted inside their bounds.
        private static void ResizeResearchControlLabel(Button button)
        {
            if (button == null) return;
            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
            if (label == null) return;
            label.fontSize = 12.5f;
            label.enableAutoSizing = true;
            label.fontSizeMin = 9f;
            label.fontSizeMax = 12.5f;
            label.overflowMode = TextOverflowModes.Ellipsis;
        }

        /// <summary>
        /// Scales each stat by its largest absolute catalog value, at least 1, then creates five
        /// rows 35 px apart from y -66. The scales are only recomputed when the UI is rebuilt.
        /// </summary>
        private static void BuildResearchStatBars(InventoryGui gui, RectTransform parent)
        {
            ResearchStats.Clear();
            for (int i = 0; i < ResearchStatMax.Length; i++) ResearchStatMax[i] = 1f;
            foreach (AlchemyReagentDefinition reagent in AlchemyReagentCatalog.All)
            {
                if (reagent == null) continue;
                ResearchStatMax[0] = Mathf.Max(ResearchStatMax[0], Mathf.Abs(reagent.EssenceValue));
                ResearchStatMax[1] = Mathf.Max(ResearchStatMax[1], Mathf.Abs(reagent.AffinityValue));
                ResearchStatMax[2] = Mathf.Max(ResearchStatMax[2], Mathf.Abs(reagent.Stability));
                ResearchStatMax[3] = Mathf.Max(ResearchStatMax[3], Mathf.Abs(reagent.Volatility));
                ResearchStatMax[4] = Mathf.Max(ResearchStatMax[4], reagent.MaxEffectiveQuantity);
            }

            for (int i = 0; i < ResearchStatMax.Length; i++)
            {
                float y = -66f - i * 35f;
                RectTransform row = CreateRect("ResearchStatRow_" + i, parent, new Vector2(10f, y), new Vector2(-10f, y - 33f));
                TMP_Text label = CreateText("StatLabel", row, new Vector2(4f, -1f), new Vector2(-4f, -20f),
                    "—", 13.5f, TextAlignmentOptions.MidlineLeft, gui.m_itemCraftType);
                RectTransform track = CreateRect("StatTrack", row, new Vector2(4f, -23f), new Vector2(-4f, -29f));
                Image trackImage = track.gameObject.AddComponent<Image>();
                trackImage.color = new Color(0.14f, 0.17f, 0.19f, 0.88f);
                Image fill = CreateImage("StatFill", track, StretchRect(), null);
                fill.type = Image.Type.Simple;
                SetHorizontalBarFill(fill, 0f);
                ResearchStats.Add(new ResearchStatRow { Label = label, Fill = fill });
            }
        }

        /// <summary>
        /// Unknown or null reagents show '?' labels with empty grey bars. Known ones show each stat
        /// scaled by its catalog maximum.
        /// </summary>
        private static void RenderResearchStatBars(AlchemyReagentDefinition reagent, bool known)
        {
            if (ResearchStats.Count < 5) return;
            if (!known || reagent == null)
            {
                string[] unknownLabels = { "Essence: ?", "Affinity: ?", "Stability: ?", "Volatility: ?", "Effective cap: ?" };
                for (int i = 0; i < 5; i++)
                {
                    ResearchStats[i].Label.text = unknownLabels[i];
                    SetHorizontalBarFill(ResearchStats[i].Fill, 0f);
                    ResearchStats[i].Fill.color = new Color(0.4f, 0.43f, 0.46f, 0.7f);
                }
                return;
            }

            SetResearchStatBar(0, "Essence " + reagent.Essence + ": " + SignedStat(reagent.EssenceValue), reagent.EssenceValue, ResearchStatMax[0]);
            SetResearchStatBar(1, "Affinity " + reagent.Affinity + ": " + SignedStat(reagent.AffinityValue), reagent.AffinityValue, ResearchStatMax[1]);
            SetResearchStatBar(2, "Stability: " + SignedStat(reagent.Stability), reagent.Stability, ResearchStatMax[2]);
            SetResearchStatBar(3, "Volatility: " + SignedStat(reagent.Volatility), reagent.Volatility, ResearchStatMax[3], true);
            // An uncapped reagent draws an empty cap bar.
            SetResearchStatBar(4, "Effective item cap: " + (reagent.MaxEffectiveQuantity > 0 ? reagent.MaxEffectiveQuantity.ToString() : "No limit"),
                reagent.MaxEffectiveQuantity > 0 ? reagent.MaxEffectiveQuantity : 0, ResearchStatMax[4]);
        }

        /// <summary>
        /// Bar length is the absolute value over the scale: stability -4 with scale 8 fills half
        /// the bar. Zero or positive values are green and negatives orange; with highIsHazard, as
        /// for volatility, positive values are orange too.
        /// </summary>
        private static void SetResearchStatBar(int index, string title, int value, float scale, bool highIsHazard = false)
        {
            ResearchStatRow row = ResearchStats[index];
            row.Label.text = title;
            SetHorizontalBarFill(row.Fill, Mathf.Abs(value) / Mathf.Max(1f, scale));
            row.Fill.color = value >= 0 && !(value > 0 && highIsHazard)
                ? new Color(0.43f, 0.78f, 0.69f, 1f)
                : new Color(0.9f, 0.55f, 0.35f, 1f);
        }

        private static string SignedStat(int value)
        {
            return value > 0 ? "+" + value : value.ToString();
        }

        private static void SetPreparedOutputIcon(AlchemyMixResult result)
        {
            SetPreparedOutputIcon(result != null && result.Success ? result.PreparedPrefab : string.Empty);
        }

        /// <summary>
        /// Unknown reagents show a dimmed icon.
        /// </summary>
        private static void SetResearchSelectedIcon(ItemDrop.ItemData item, bool known)
        {
            if (_researchIcon == null) return;
            _researchIcon.sprite = item != null ? item.GetIcon() : null;
            _researchIcon.enabled = _researchIcon.sprite != null;
            _researchIcon.color = known ? Color.white : new Color(0.55f, 0.55f, 0.55f, 0.72f);
        }

        // Catalog rows can be selected even when the item is not in the
        // inventory; the inventory copy is preferred when the player carries it.
        private static void SelectResearchCatalogEntry(string prefabId, ItemDrop.ItemData displayItem)
        {
            if (!Active || string.IsNullOrEmpty(prefabId)) return;
            CancelResearch();
            ItemDrop.ItemData inventoryItem = FindInventoryItem(_player, prefabId);
            _researchSelectedPrefabId = prefabId;
            _researchSelected = inventoryItem ?? displayItem ?? GetCatalogItemData(prefabId);
            UpdateResearchRowSelection();
            RenderResearch(false);
        }

        private static void SelectResearchItem(ItemDrop.ItemData item)
        {
            if (!Active || item == null) return;
            CancelResearch();
            _researchSelected = item;
            _researchSelectedPrefabId = GetPrefabId(item);
            RenderResearch(false);
        }

        /// <summary>
        /// A study needs a catalog reagent that is unknown and present in the inventory. The
        /// inventory copy replaces any template as the selection, so TickResearch tracks that exact
        /// item.
        /// </summary>
        private static void StartResearch()
        {
            if (_researching || _researchSelected == null || _player == null) return;
            string prefabId = !string.IsNullOrEmpty(_researchSelectedPrefabId) ? _researchSelectedPrefabId : GetPrefabId(_researchSelected);
            AlchemyReagentDefinition definition;
            ItemDrop.ItemData inventoryCopy = FindInventoryItem(_player, prefabId);
            if (!AlchemyReagentCatalog.TryGet(prefabId, out definition) ||
                AlchemyKnowledgeStore.IsReagentKnown(_player, prefabId) || inventoryCopy == null) return;
            _researchSelected = inventoryCopy;
            _researchSelectedPrefabId = prefabId;
            _researching = true;
            _researchingItem = inventoryCopy;
            _researchTimer = 0f;
            _researchAction.interactable = false;
            SetProgressVisible(_researchAction, _researchProgressRoot, true);
            SetResearchProgress(0f);
        }

        /// <summary>
        /// Cancels when the studied item leaves the inventory or the lab becomes unusable. After
        /// ResearchDuration the reagent's prefab is learned without removing the item. The list is
        /// then forced to rebuild, so the row moves into the known groups.
        /// </summary>
        private static void TickResearch(Player player, float dt)
        {
            if (!_researching) return;
            if (_researchingItem == null || !player.GetInventory().ContainsItem(_researchingItem) || !AlchemyLabService.IsUsable())
            {
                CancelResearch(); RenderResearch(false); return;
            }
            _researchTimer += Mathf.Max(0f, dt);
            float normalized = Mathf.Clamp01(_researchTimer / ResearchDuration);
            SetResearchProgress(normalized);
            int researchPercent = Mathf.RoundToInt(normalized * 100f);
            if (_researchStatus != null && _lastResearchProgressPercent != researchPercent)
            {
                _lastResearchProgressPercent = researchPercent;
                _researchStatus.text = "Researching... " + researchPercent + "%";
            }
            if (_researchTimer < ResearchDuration) return;
            string prefab = GetPrefabId(_researchingItem);
            AlchemyKnowledgeStore.LearnReagent(player, prefab);
            player.Message(MessageHud.MessageType.Center, "Research complete: " + LocalizeItem(_researchingItem));
            _researchSelected = _researchingItem;
            _researchSelectedPrefabId = prefab;
            CancelResearch();
            // The brew signature is reset as well, since brew contributions show properties only
            // for known reagents.
            _lastResearchInventorySignature = int.MinValue;
            _lastBrewInventorySignature = int.MinValue;
            _researchDirty = true;
            RenderResearch(true);
        }

        /// <summary>
        /// Resets study state and shows the RESEARCH button again; it does not re-render.
        /// </summary>
        private static void CancelResearch()
        {
            _researching = false; _researchingItem = null; _researchTimer = 0f;
            _lastResearchProgressPercent = -1;
            SetResearchProgress(0f); SetProgressVisible(_researchAction, _researchProgressRoot, false);
        }

        // Cancel handler of the research progress button; it never closes the UI.
        private static void CancelResearchAndRefresh()
        {
            CancelResearch();
            _researchDirty = true;
            if (Active && _tab == Tab.Research) RenderResearch(false);
        }

        private static void SetResearchProgress(float normalized)
        {
            SetProgress(_researchProgressFill, normalized);
        }

        /// <summary>
        /// Pushes selection state into the eight slot widgets in logical order.
        /// </summary>
        private static void UpdateBrewSlots()
        {
            if (BrewSlots.Count != 8) return;
            SetSlot(BrewSlots[0], BaseSelection);
            SetSlot(BrewSlots[1], CatalystSelection);
            for (int i = 0; i < ReagentSelections.Length; i++) SetSlot(BrewSlots[i + 2], ReagentSelections[i]);
        }

        /// <summary>
        /// Clones the inventory grid element when available, otherwise builds a plain slot with
        /// children named 'icon' and 'amount', the names SetSlot looks up. Click handlers and a
        /// drop overlay are attached in both cases.
        /// </summary>
        private static GameObject CreateInventorySlot(RectTransform parent, InventoryGui gui, int logicalIndex)
        {
            GameObject slot = null;
            if (gui != null && gui.m_playerGrid != null && gui.m_playerGrid.m_elementPrefab != null)
                slot = UnityEngine.Object.Instantiate(gui.m_playerGrid.m_elementPrefab, parent, false);

            if (slot == null)
            {
                slot = new GameObject("AlchemyInventorySlot", typeof(RectTransform), typeof(Image));
                RectTransform fallbackRoot = slot.GetComponent<RectTransform>();
                fallbackRoot.SetParent(parent, false);
                Stretch(fallbackRoot);
                CopyInventorySlotVisual(gui, slot.GetComponent<Image>());
                CreateImage("icon", fallbackRoot, new RectSpec(
                    new Vector2(4f, -4f), new Vector2(-4f, 4f), false), null);
                CreateText("amount", fallbackRoot, new Vector2(26f, -30f), new Vector2(-3f, -3f), string.Empty, 12f,
                    TextAlignmentOptions.BottomRight, gui != null ? gui.m_itemCraftType : null);
            }
            else
            {
                slot.name = "AlchemyInventorySlot_" + logicalIndex;
                RectTransform slotRect = slot.transform as RectTransform;
                if (slotRect != null) Stretch(slotRect);
            }

            DisableInventorySlotDecoration(slot);
            UIInputHandler input = slot.GetComponentInChildren<UIInputHandler>(true);
            if (input == null) input = slot.AddComponent<UIInputHandler>();
            // Left click places the dragged item or clears the slot, left release places the
            // dragged item, and right press clears.
            input.m_onLeftClick += delegate(UIInputHandler ignored) { OnAlchemySlotLeftClick(logicalIndex); };
            input.m_onLeftUp += delegate(UIInputHandler ignored) { OnAlchemySlotLeftRelease(logicalIndex); };
            input.m_onRightDown += delegate(UIInputHandler ignored) { ClearSlot(logicalIndex); };

            // An extra drop/click target on top of the slot so pointer releases
            // and drops over it reliably assign the dragged item.
            GameObject dropGo = new GameObject("AlchemyDropTarget",
                typeof(RectTransform), typeof(Image), typeof(AlchemySlotDropTarget));
            RectTransform dropRect = dropGo.GetComponent<RectTransform>();
            dropRect.SetParent(slot.transform, false);
            Stretch(dropRect);
            Image dropImage = dropGo.GetComponent<Image>();
            // A nearly transparent overlay that still receives raycasts.
            dropImage.color = new Color(0f, 0f, 0f, 0.001f);
            dropImage.raycastTarget = true;
            AlchemySlotDropTarget dropTarget = dropGo.GetComponent<AlchemySlotDropTarget>();
            dropTarget.LogicalIndex = logicalIndex;
            // As the last sibling, the overlay sits above the slot's other children and receives
            // the pointer first.
            dropGo.transform.SetAsLastSibling();
            return slot;
        }

        private static void DisableInventorySlotDecoration(GameObject slot)
        {
            if (slot == null) return;

            // Hide inherited visuals only; the UIInputHandler stays enabled as
            // the click channel for the slot.
            Image[] images = slot.GetComponentsInChildren<Image>(true);
            for (int i = 0; i < images.Length; i++)
            {
                Image image = images[i];
                if (image == null || image.gameObject == slot) continue;
                // Only a child named 'icon' keeps its image; the slot root's own image is left
                // untouched.
                bool keep = string.Equals(image.gameObject.name, "icon", StringComparison.OrdinalIgnoreCase);
                image.enabled = keep;
            }

            TMP_Text[] texts = slot.GetComponentsInChildren<TMP_Text>(true);
            for (int i = 0; i < texts.Length; i++)
            {
                TMP_Text text = texts[i];
                if (text == null) continue;
                bool keepQuantity = string.Equals(text.gameObject.name, "amount", StringComparison.OrdinalIgnoreCase);
                text.gameObject.SetActive(keepQuantity);
                text.enabled = keepQuantity;
            }

            // Tooltips inherited from the cloned inventory element are disabled.
            UITooltip[] tooltips = slot.GetComponentsInChildren<UITooltip>(true);
            for (int i = 0; i < tooltips.Length; i++) if (tooltips[i] != null) tooltips[i].enabled = false;

            // Re-activate the quantity and icon objects in case a pass above
            // hid them.
            Transform amount = FindChildRecursive(slot.transform, "amount");
            if (amount != null) amount.gameObject.SetActive(true);
            Transform icon = FindChildRecursive(slot.transform, "icon");
            if (icon != null) icon.gameObject.SetActive(true);
        }

        private static void SetSlot(GameObject slot, AlchemySelection selection)
        {
            if (slot == null) return;
            bool haveItem = selection != null && selection.Item != null && selection.Quantity > 0;

            Transform iconTransform = FindChildRecursive(slot.transform, "icon");
            if (iconTransform != null)
            {
                Image icon = iconTransform.GetComponent<Image>();
                if (icon != null)
                {
                    icon.enabled = haveItem;
                    if (haveItem) { icon.sprite = selection.Item.GetIcon(); icon.preserveAspect = true; }
                }
            }
            Transform amountTransform = FindChildRecursive(slot.transform, "amount");
            if (amountTransform != null)
            {
                TMP_Text amount = amountTransform.GetComponent<TMP_Text>();
                if (amount != null)
                {
                    amount.gameObject.SetActive(haveItem && selection.Quantity > 1);
                    amount.text = haveItem && selection.Quantity > 1 ? selection.Quantity.ToString() : string.Empty;
                }
            }
            // Passes the selected item, or null for an empty slot, to EpicLootCompatibilityService
            // for the slot background.
            EpicLootCompatibilityService.ApplyMagicItemBackground(
                slot, haveItem ? selection.Item : null, false);
        }

        /// <summary>
        /// With nothing dragged a left click clears the slot. With a drag the item is placed, and
        /// the drag is ended only when placement succeeds.
        /// </summary>
        private static void OnAlchemySlotLeftClick(int logicalIndex)
        {
            if (_brewing) return;
            ItemDrop.ItemData dragItem = GetDragItem(_gui);
            if (dragItem == null)
            {
                ClearSlot(logicalIndex);
                return;
            }

            int dragAmount = GetDragAmount(_gui);
            if (TryAssignToSpecificSlot(logicalIndex, dragItem, dragAmount))
            {
                CancelInventoryDrag(_gui);
                _lastFeedback = string.Empty;
                _brewDirty = true;
                RenderBrew();
            }
        }

        private static void OnAlchemySlotLeftRelease(int logicalIndex)
        {
            if (_brewing || !Active) return;
            ItemDrop.ItemData dragItem = GetDragItem(_gui);
            if (dragItem == null) return;
            int dragAmount = GetDragAmount(_gui);
            if (TryAssignToSpecificSlot(logicalIndex, dragItem, dragAmount))
            {
                CancelInventoryDrag(_gui);
                _lastFeedback = string.Empty;
                _brewDirty = true;
                RenderBrew();
            }
        }

        /// <summary>
        /// Checks the item against the slot's role and writes the selection. Base and catalyst take
        /// quantity 1. A reagent slot takes a split amount below the stack size; otherwise it takes
        /// the selected recipe's quantity or 1. Either is limited by units not held in other slots.
        /// Example: stack 10, another slot holding 4, split amount 8 places 6.
        /// </summary>
        private static bool TryAssignToSpecificSlot(int logicalIndex, ItemDrop.ItemData item, int requestedAmount)
        {
            if (item == null || logicalIndex < 0 || logicalIndex >= 8) return false;
            string prefab = GetPrefabId(item);
            if (logicalIndex == 0)
            {
                AlchemyBaseDefinition baseDefinition;
                if (!AlchemyBaseCatalog.TryGet(prefab, out baseDefinition))
                {
                    ShowAlchemyInputError("That item is not a Mead Base.");
                    return false;
                }
                BaseSelection.Item = item; BaseSelection.Quantity = 1;
                return true;
            }
            if (logicalIndex == 1)
            {
                AlchemyCatalystDefinition catalyst;
                if (!AlchemyCatalystCatalog.TryGet(prefab, out catalyst))
                {
                    ShowAlchemyInputError("That item is not a Catalyst.");
                    return false;
                }
                CatalystSelection.Item = item; CatalystSelection.Quantity = 1;
                return true;
            }
            AlchemyReagentDefinition reagent;
            if (!AlchemyReagentCatalog.TryGet(prefab, out reagent))
            {
                ShowAlchemyInputError("That item is not an Alchemy Reagent.");
                return false;
            }
            int reagentIndex = logicalIndex - 2;
            AlchemySelection selection = ReagentSelections[reagentIndex];
            int otherSlots = 0;
            for (int i = 0; i < ReagentSelections.Length; i++)
            {
                if (i == reagentIndex) continue;
                AlchemySelection other = ReagentSelections[i];
                // Counts by item reference, so separate stacks of one prefab never limit each
                // other.
                if (other.Item == item) otherSlots += other.Quantity;
            }
            int available = Mathf.Max(0, item.m_stack - otherSlots);
            int wanted = requestedAmount > 0 && requestedAmount < item.m_stack
                ? requestedAmount
                : GetSuggestedReagentQuantity(prefab);
            int placed = Mathf.Min(Mathf.Max(1, wanted), available);
            // Placement fails when every unit is already held by other slots.
            if (placed <= 0) return false;
            selection.Item = item;
            selection.Quantity = placed;
            return true;
        }

        /// <summary>
        /// Quantity the selected known recipe asks for this prefab, at least 1. Returns 1 when no
        /// recipe is selected or it does not list the prefab.
        /// </summary>
        private static int GetSuggestedReagentQuantity(string prefabId)
        {
            AlchemyFormulaDefinition selected;
            if (string.IsNullOrEmpty(prefabId) || string.IsNullOrEmpty(_brewSelectedFormulaId) ||
                !AlchemyFormulaCatalog.TryGet(_brewSelectedFormulaId, out selected) || selected == null ||
                selected.RequiredReagents == null) return 1;

            for (int i = 0; i < selected.RequiredReagents.Length; i++)
            {
                AlchemyRequiredReagent requirement = selected.RequiredReagents[i];
                if (requirement != null &&
                    string.Equals(requirement.PrefabId, prefabId, StringComparison.Ordinal))
                    return Mathf.Max(1, requirement.Quantity);
            }
            return 1;
        }

        /// <summary>
        /// Ignored while brewing. Any other index outside 0 to 7 only resets feedback and
        /// re-renders.
        /// </summary>
        private static void ClearSlot(int index)
        {
            if (_brewing) return;
            if (index == 0) BaseSelection.Clear();
            else if (index == 1) CatalystSelection.Clear();
            else if (index >= 2 && index < 8) ReagentSelections[index - 2].Clear();
            _lastFeedback = string.Empty; _brewDirty = true; RenderBrew();
        }

        /// <summary>
        /// Adds to the slot already holding this exact item, or else takes the first empty slot.
        /// reserved sums that item's quantity across slots, so the total never exceeds the stack;
        /// with addStack false each call adds 1 until every unit is placed.
        /// </summary>
        private static void AddReagent(ItemDrop.ItemData item, AlchemyReagentDefinition definition, bool addStack)
        {
            int reserved = 0;
            AlchemySelection current = null;
            for (int i = 0; i < ReagentSelections.Length; i++)
            {
                AlchemySelection selection = ReagentSelections[i];
                if (selection == null || selection.Item == null || selection.Quantity <= 0) continue;
                if (selection.Item == item) { reserved += selection.Quantity; current = selection; }
            }
            if (current == null)
            {
                for (int i = 0; i < ReagentSelections.Length; i++)
                    if (ReagentSelections[i].Item == null) { current = ReagentSelections[i]; current.Item = item; break; }
            }
            if (current == null)
            {
                _player.Message(MessageHud.MessageType.Center, "All six reagent slots are occupied.");
                return;
            }
            int available = Mathf.Max(0, item.m_stack - reserved);
            if (available <= 0) return;
            int requested = addStack ? available : 1;
            int taken = Mathf.Min(requested, available);
            if (taken <= 0) return;
            current.Quantity += taken;
        }

        /// <summary>
        /// Repairs all selections against the live inventory and reports whether anything changed.
        /// Callers treat true as a reason to re-render or, while brewing, to cancel.
        /// </summary>
        private static bool SanitizeSelections()
        {
            if (_player == null || _player.GetInventory() == null) return false;
            bool changed = false;
            Inventory inventory = _player.GetInventory();
            changed |= SanitizeSelection(inventory, BaseSelection);
            changed |= SanitizeSelection(inventory, CatalystSelection);
            for (int i = 0; i < ReagentSelections.Length; i++) changed |= SanitizeSelection(inventory, ReagentSelections[i]);
            return changed;
        }

        /// <summary>
        /// Example: quantity 5 with a stack that shrank to 3 becomes 3 and returns true. An item no
        /// longer in the inventory clears the slot.
        /// </summary>
        private static bool SanitizeSelection(Inventory inventory, AlchemySelection selection)
        {
            if (selection == null || selection.Item == null) return false;
            if (!inventory.ContainsItem(selection.Item)) { selection.Clear(); return true; }
            if (selection.Quantity > selection.Item.m_stack)
            {
                selection.Quantity = selection.Item.m_stack;
                if (selection.Quantity <= 0) selection.Clear();
                return true;
            }
            if (selection.Quantity <= 0) { selection.Clear(); return true; }
            return false;
        }

        private static bool HasAnyReagent()
        {
            for (int i = 0; i < ReagentSelections.Length; i++)
                if (ReagentSelections[i].Item != null && ReagentSelections[i].Quantity > 0) return true;
            return false;
        }

        private static void ClearSelections()
        {
            BaseSelection.Clear();
            CatalystSelection.Clear();
            for (int i = 0; i < ReagentSelections.Length; i++) ReagentSelections[i].Clear();
        }

        /// <summary>
        /// Used by the field initialiser, so the array holds six non-null selections. Later code
        /// calls Clear on them instead of replacing them.
        /// </summary>
        private static AlchemySelection[] CreateReagentSelections()
        {
            var selections = new AlchemySelection[ReagentSlotCount];
            for (int i = 0; i < selections.Length; i++) selections[i] = new AlchemySelection();
            return selections;
        }

        private static Dictionary<string, ItemDrop.ItemData> BuildInventoryItemMap(Player player)
        {
            var result = new Dictionary<string, ItemDrop.ItemData>(StringComparer.Ordinal);
            if (player == null || player.GetInventory() == null) return result;
            List<ItemDrop.ItemData> items = player.GetInventory().GetAllItemsInGridOrder();
            for (int i = 0; i < items.Count; i++)
            {
                string prefab = GetPrefabId(items[i]);
                if (!string.IsNullOrEmpty(prefab) && !result.ContainsKey(prefab)) result.Add(prefab, items[i]);
            }
            return result;
        }

        /// <summary>
        /// Returns the first item with the prefab in GetAllItems order, or null; an empty id
        /// returns null.
        /// </summary>
        private static ItemDrop.ItemData FindInventoryItem(Player player, string prefabId)
        {
            if (player == null || player.GetInventory() == null || string.IsNullOrEmpty(prefabId)) return null;
            List<ItemDrop.ItemData> items = player.GetInventory().GetAllItems();
            for (int i = 0; i < items.Count; i++)
                if (string.Equals(GetPrefabId(items[i]), prefabId, StringComparison.Ordinal)) return items[i];
            return null;
        }

        /// <summary>
        /// Reads the template item data from the prefab in ObjectDB. It is null before ObjectDB
        /// exists or for unknown ids. Inventory checks never match this object.
        /// </summary>
        private static ItemDrop.ItemData GetCatalogItemData(string prefabId)
        {
            if (string.IsNullOrEmpty(prefabId) || ObjectDB.instance == null) return null;
            GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabId);
            ItemDrop item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            return item != null ? item.m_itemData : null;
        }

        /// <summary>
        /// Called by the slot overlay. Uses the live drag item and amount, else the last
        /// Select-clicked item if it was clicked within DragCandidateWindow seconds. That fallback
        /// passes the full stack as amount, so the recipe or default quantity applies. On success
        /// it ends the drag and re-renders.
        /// </summary>
        private static bool TryAssignPointerDrop(int logicalIndex)
        {
            if (_brewing || !Active || _gui == null) return false;
            ItemDrop.ItemData dragItem = GetDragItem(_gui);
            int dragAmount = GetDragAmount(_gui);
            // Prefer the live drag item; fall back to a fresh second-click
            // candidate from the inventory.
            if (dragItem == null && _dragCandidateItem != null && Time.unscaledTime - _dragCandidateTime <= DragCandidateWindow)
            {
                dragItem = _dragCandidateItem;
                dragAmount = Mathf.Max(1, dragItem.m_stack);
            }
            if (dragItem == null || !TryAssignToSpecificSlot(logicalIndex, dragItem, dragAmount)) return false;
            CancelInventoryDrag(_gui);
            _dragCandidateItem = null;
            _dragCandidateTime = -999f;
            _lastFeedback = string.Empty;
            _brewDirty = true;
            RenderBrew();
            return true;
        }

        /// <summary>
        /// Reads the private drag field by reflection; null when the field is absent or nothing is
        /// dragged.
        /// </summary>
        private static ItemDrop.ItemData GetDragItem(InventoryGui gui)
        {
            if (gui == null || DragItemField == null) return null;
            return DragItemField.GetValue(gui) as ItemDrop.ItemData;
        }

        /// <summary>
        /// The drag amount is at least 1, and 1 when the field is absent or not an int.
        /// </summary>
        private static int GetDragAmount(InventoryGui gui)
        {
            if (gui == null || DragAmountField == null) return 1;
            object value = DragAmountField.GetValue(gui);
            return value is int ? Mathf.Max(1, (int)value) : 1;
        }

        /// <summary>
        /// Calls the private SetupDragItem with a null item to end the drag. A failure is logged
        /// once and otherwise ignored.
        /// </summary>
        private static void CancelInventoryDrag(InventoryGui gui)
        {
            if (gui == null || SetupDragItemMethod == null) return;
            try { SetupDragItemMethod.Invoke(gui, new object[] { null, null, 1 }); }
            catch (Exception ex)
            { ModLog.WarningOnce("alchemy-ui-cancel-drag", "[Alchemy] Could not cancel InventoryGui drag after Alchemy assignment: " + ex.GetBaseException().Message); }
        }

        private static void ShowAlchemyInputError(string message)
        {
            if (_player != null && !string.IsNullOrEmpty(message)) _player.Message(MessageHud.MessageType.Center, message);
        }

        /// <summary>
        /// Builds a dark button over the given offsets with a gold fill whose width SetProgress
        /// controls. The whole overlay is the cancel button.
        /// </summary>
        private static void CreateProgressAction(string name, Transform parent, Vector2 minOffset, Vector2 maxOffset,
            InventoryGui gui, string labelText, UnityAction onCancel, out GameObject root, out Image fill,
            out Button cancelButton)
        {
            root = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
            RectTransform rootRect = root.GetComponent<RectTransform>();
            rootRect.SetParent(parent, false);
            ApplyOffsets(rootRect, minOffset, maxOffset);
            Image background = root.GetComponent<Image>();
            background.sprite = GetButtonSprite(gui != null ? gui.m_craftButton : null);
            background.type = background.sprite != null ? Image.Type.Sliced : Image.Type.Simple;
            background.color = new Color(0.12f, 0.12f, 0.12f, 0.95f);

            RectTransform fillRect = CreateRect("Fill", rootRect, Vector2.zero, Vector2.zero);
            Stretch(fillRect);
            // The fill starts with zero width; SetProgress moves anchorMax.x.
            fillRect.anchorMax = new Vector2(0f, 1f);
            fill = fillRect.gameObject.AddComponent<Image>();
            fill.sprite = background.sprite;
            fill.type = background.type;
            fill.color = new Color(0.75f, 0.58f, 0.2f, 0.75f);
            fill.raycastTarget = false;

            cancelButton = root.GetComponent<Button>();
            cancelButton.targetGraphic = background;
            if (onCancel != null) cancelButton.onClick.AddListener(onCancel);
            TMP_Text source = gui != null && gui.m_craftButton != null ? gui.m_craftButton.GetComponentInChildren<TMP_Text>(true) : null;
            TMP_Text text = CreateText("Text", rootRect, Vector2.zero, Vector2.zero, labelText, 18f,
                TextAlignmentOptions.Center, source);
            Stretch(text.rectTransform);
            text.rectTransform.anchoredPosition = new Vector2(0f, -2f);
        }

        /// <summary>
        /// Shows either the normal button or the progress overlay, changing active state only when
        /// it differs.
        /// </summary>
        private static void SetProgressVisible(Button normalButton, GameObject progressRoot, bool progress)
        {
            if (normalButton != null && normalButton.gameObject.activeSelf == progress)
                normalButton.gameObject.SetActive(!progress);
            if (progressRoot != null && progressRoot.activeSelf != progress) progressRoot.SetActive(progress);
        }

        /// <summary>
        /// Rounds progress to whole percent, so 0.4567 becomes 0.46. anchorMax is written only when
        /// that rounded value changes.
        /// </summary>
        private static void SetProgress(Image fill, float normalized)
        {
            if (fill == null) return;
            RectTransform fillRect = fill.rectTransform;
            Vector2 anchor = fillRect.anchorMax;
            float quantized = Mathf.Round(Mathf.Clamp01(normalized) * 100f) * 0.01f;
            if (Mathf.Abs(anchor.x - quantized) > 0.0001f)
            {
                anchor.x = quantized;
                fillRect.anchorMax = anchor;
            }
        }

        /// <summary>
        /// Destroys the research rows and headers and empties their lookup tables. Hover state is
        /// reset because its row is gone.
        /// </summary>
        private static void DestroyResearchRows()
        {
            for (int i = 0; i < ResearchRows.Count; i++) if (ResearchRows[i] != null) UnityEngine.Object.Destroy(ResearchRows[i]);
            ResearchRows.Clear();
            ResearchRowBackgrounds.Clear();
            ResearchRowOutlines.Clear();
            ResearchRowKnown.Clear();
            _researchHoveredId = string.Empty;
        }

        /// <summary>
        /// Change detector over the whole inventory. It combines size, item count, and each item's
        /// stack, grid position and prefab hash with the multiply-by-31 scheme; unchecked lets it
        /// wrap on overflow. A stack change, a move or a pickup alters it.
        /// </summary>
        private static int ComputeBrewInventorySignature(Player player)
        {
            if (player == null || player.GetInventory() == null) return 0;
            unchecked
            {
                int hash = 19;
                Inventory inventory = player.GetInventory();
                List<ItemDrop.ItemData> items = inventory.GetAllItems();
                hash = hash * 31 + inventory.GetWidth();
                hash = hash * 31 + inventory.GetHeight();
                hash = hash * 31 + items.Count;
                for (int i = 0; i < items.Count; i++)
                {
                    ItemDrop.ItemData item = items[i];
                    if (item == null) continue;
                    hash = hash * 31 + item.m_stack;
                    hash = hash * 31 + item.m_gridPos.x;
                    hash = hash * 31 + item.m_gridPos.y;
                    string prefab = GetPrefabId(item);
                    hash = hash * 31 + (prefab != null ? prefab.GetHashCode() : 0);
                }
                return hash;
            }
        }

        /// <summary>
        /// Hashes the prefabs of carried catalog reagents in inventory order, then every catalog
        /// reagent with its known flag. Picking up, dropping or reordering reagents, or learning
        /// one, changes the value; stack sizes are not included.
        /// </summary>
        private static int ComputeResearchInventorySignature(Player player)
        {
            if (player == null || player.GetInventory() == null) return 0;
            unchecked
            {
                int hash = 17;
                List<ItemDrop.ItemData> items = player.GetInventory().GetAllItems();
                for (int i = 0; i < items.Count; i++)
                {
                    string prefab = GetPrefabId(items[i]);
                    AlchemyReagentDefinition candidate;
                    if (!AlchemyReagentCatalog.TryGet(prefab, out candidate)) continue;
                    hash = hash * 31 + prefab.GetHashCode();
                }
                foreach (AlchemyReagentDefinition reagent in AlchemyReagentCatalog.All)
                {
                    if (reagent == null || string.IsNullOrEmpty(reagent.PrefabId)) continue;
                    hash = hash * 31 + reagent.PrefabId.GetHashCode();
                    hash = hash * 31 + (AlchemyKnowledgeStore.IsReagentKnown(player, reagent.PrefabId) ? 1 : 0);
                }
                return hash;
            }
        }

        /// <summary>
        /// Walks up from the craft tab's transform to the first ancestor that also contains the
        /// recipe list, and treats that common ancestor as the crafting panel. Null when either
        /// widget is absent or no such ancestor exists.
        /// </summary>
        private static Transform FindCraftingRoot(InventoryGui gui)
        {
            if (gui == null || gui.m_tabCraft == null) return null;
            Transform current = gui.m_tabCraft.transform;
            while (current != null)
            {
                if (gui.m_recipeListRoot != null && gui.m_recipeListRoot.IsChildOf(current)) return current;
                current = current.parent;
            }
            return null;
        }

        private static void SetVanillaCraftingVisible(bool visible)
        {
            if (_vanillaCraftingRoot != null && _vanillaCraftingRoot.gameObject.activeSelf != visible)
                _vanillaCraftingRoot.gameObject.SetActive(visible);
        }

        private static void SetRootVisible(bool visible)
        {
            if (_root != null && _root.activeSelf != visible) _root.SetActive(visible);
        }

        /// <summary>
        /// Prefers the loaded TMP font named 'Valheim-AveriaSansLibre', then the font of any label
        /// under the InventoryGui, then the first loaded TMP font. It also clears the double-click
        /// memory and the brew timer state.
        /// </summary>
        private static void ResolveFallbackFont(InventoryGui gui)
        {
            _fallbackFont = null;
            _fallbackFontMaterial = null;
            _lastInventoryClickItem = null;
            _lastInventoryClickTime = -999f;
            _brewing = false;
            _brewTimer = 0f;

            // FindObjectsOfTypeAll also returns loaded assets that no scene object uses, so fonts
            // loaded by the game are found.
            TMP_FontAsset[] assets = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();
            TMP_FontAsset firstUsable = null;
            if (assets != null)
            {
                for (int i = 0; i < assets.Length; i++)
                {
                    TMP_FontAsset asset = assets[i];
                    if (asset == null) continue;
                    if (firstUsable == null) firstUsable = asset;
                    if (string.Equals(asset.name, "Valheim-AveriaSansLibre", StringComparison.OrdinalIgnoreCase))
                    {
                        _fallbackFont = asset;
                        _fallbackFontMaterial = asset.material;
                        break;
                    }
                }
            }

            if (_fallbackFont == null && gui != null)
            {
                TMP_Text[] labels = gui.GetComponentsInChildren<TMP_Text>(true);
                for (int i = 0; i < labels.Length; i++)
                {
                    TMP_Text label = labels[i];
                    if (label == null || label.font == null) continue;
                    _fallbackFont = label.font;
                    _fallbackFontMaterial = label.fontSharedMaterial;
                    break;
                }
            }

            // Fall back to any loaded TMP font so standalone labels never end
            // up without a font.
            if (_fallbackFont == null && firstUsable != null)
            {
                _fallbackFont = firstUsable;
                _fallbackFontMaterial = firstUsable.material;
            }
        }

        /// <summary>
        /// Copies sprite, type, colour, material and aspect from the crafting background. Without
        /// one, a dark brown fill is used.
        /// </summary>
        private static void CopyCraftingPanelVisual(Transform craftingRoot, Image target)
        {
            if (target == null) return;
            Image area = FindCraftingBackgroundImage(craftingRoot);
            if (area == null)
            {
                target.color = new Color(0.08f, 0.06f, 0.045f, 0.96f);
                return;
            }
            target.sprite = area.sprite;
            target.type = area.type;
            target.color = area.color;
            target.material = area.material;
            target.preserveAspect = area.preserveAspect;
        }

        /// <summary>
        /// Only images with a sprite count; area is compared as width times height of each rect.
        /// </summary>
        private static Image FindCraftingBackgroundImage(Transform craftingRoot)
        {
            if (craftingRoot == null) return null;
            // Prefer Crafting's own area background, then the largest child
            // named like a background.
            Image direct = craftingRoot.GetComponent<Image>();
            if (direct != null && direct.sprite != null) return direct;

            Image fallback = null;
            float fallbackArea = -1f;
            Image[] images = craftingRoot.GetComponentsInChildren<Image>(true);
            for (int i = 0; i < images.Length; i++)
            {
                Image candidate = images[i];
                if (candidate == null || candidate.sprite == null) continue;
                string name = candidate.gameObject.name ?? string.Empty;
                bool namedBackground = string.Equals(name, "Bkg", StringComparison.OrdinalIgnoreCase) ||
                                       string.Equals(name, "Background", StringComparison.OrdinalIgnoreCase) ||
                                       string.Equals(name, "BG", StringComparison.OrdinalIgnoreCase);
                if (!namedBackground) continue;
                RectTransform rect = candidate.rectTransform;
                float area = rect != null ? Mathf.Abs(rect.rect.width * rect.rect.height) : 0f;
                if (area > fallbackArea) { fallback = candidate; fallbackArea = area; }
            }
            return fallback;
        }

        /// <summary>
        /// Takes the first grid image named like a background that is at least 20 by 20 and roughly
        /// square: width and height within 35 percent of the larger side. 40 by 50 passes, 40 by 70
        /// fails. Otherwise it uses the craft button sprite at 42 percent black.
        /// </summary>
        private static void CopyInventorySlotVisual(InventoryGui gui, Image target)
        {
            if (target == null) return;
            Image best = null;
            if (gui != null && gui.m_playerGrid != null)
            {
                Image[] images = gui.m_playerGrid.GetComponentsInChildren<Image>(true);
                for (int i = 0; i < images.Length; i++)
                {
                    Image candidate = images[i];
                    if (candidate == null || candidate.sprite == null) continue;
                    string name = candidate.gameObject.name ?? string.Empty;
                    if (name.IndexOf("bkg", StringComparison.OrdinalIgnoreCase) < 0 &&
                        name.IndexOf("background", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    RectTransform rect = candidate.rectTransform;
                    if (rect == null) continue;
                    float width = Mathf.Abs(rect.rect.width);
                    float height = Mathf.Abs(rect.rect.height);
                    if (width < 20f || height < 20f) continue;
                    if (Mathf.Abs(width - height) > Mathf.Max(width, height) * 0.35f) continue;
                    best = candidate;
                    break;
                }
            }
            if (best != null)
            {
                target.sprite = best.sprite; target.type = best.type;
                target.color = best.color; target.material = best.material;
            }
            else
            {
                target.sprite = GetButtonSprite(gui != null ? gui.m_craftButton : null);
                target.type = target.sprite != null ? Image.Type.Sliced : Image.Type.Simple;
                target.color = new Color(0f, 0f, 0f, 0.42f);
            }
        }

        private static Sprite GetPanelSprite(Transform craftingRoot)
        {
            Transform bkg = FindChildRecursive(craftingRoot, "Bkg");
            Image image = bkg != null ? bkg.GetComponent<Image>() : null;
            return image != null ? image.sprite : null;
        }

        /// <summary>
        /// Uses the button's own image sprite, or its target graphic if that is an Image.
        /// </summary>
        private static Sprite GetButtonSprite(Button source)
        {
            if (source == null) return null;
            Image image = source.GetComponent<Image>();
            if (image == null && source.targetGraphic != null) image = source.targetGraphic as Image;
            return image != null ? image.sprite : null;
        }

        /// <summary>
        /// Depth-first and case-insensitive: a child's whole subtree is searched before its next
        /// sibling, and the first match wins.
        /// </summary>
        private static Transform FindChildRecursive(Transform root, string name)
        {
            if (root == null) return null;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                // Match the exact child name only, not names that merely
                // contain it.
                if (string.Equals(child.name, name, StringComparison.OrdinalIgnoreCase)) return child;
                Transform deeper = FindChildRecursive(child, name);
                if (deeper != null) return deeper;
            }
            return null;
        }

        /// <summary>
        /// Copies anchors, pivot, position, size, scale and rotation, so the panel lands on the
        /// same rect under the same parent.
        /// </summary>
        private static void CopyRect(RectTransform source, RectTransform target)
        {
            target.anchorMin = source.anchorMin;
            target.anchorMax = source.anchorMax;
            target.pivot = source.pivot;
            target.anchoredPosition = source.anchoredPosition;
            target.sizeDelta = source.sizeDelta;
            target.localScale = source.localScale;
            target.localRotation = source.localRotation;
        }

        /// <summary>
        /// Creates an empty RectTransform child placed with ApplyOffsets.
        /// </summary>
        private static RectTransform CreateRect(string name, Transform parent, Vector2 minOffset, Vector2 maxOffset)
        {
            var go = new GameObject(name, typeof(RectTransform));
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            ApplyOffsets(rt, minOffset, maxOffset);
            return rt;
        }

        /// <summary>
        /// Fixed-size box anchored and pivoted at the parent's top-left corner; y is negative
        /// downward.
        /// </summary>
        private static void SetFixedTopLeft(RectTransform rt, float x, float y, float width, float height)
        {
            if (rt == null) return;
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.anchoredPosition = new Vector2(x, y);
            rt.sizeDelta = new Vector2(width, height);
        }

        /// <summary>
        /// Stretches along the parent's top edge. topLeft.x is the left inset, bottomRight.x the
        /// negative right inset, and both y values are distances from the top, negative downward.
        /// Example: (22, -68) and (-22, -112) give a 44 px tall strip inset 22 px on each side.
        /// </summary>
        private static void ApplyOffsets(RectTransform rt, Vector2 topLeft, Vector2 bottomRight)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.offsetMin = new Vector2(topLeft.x, bottomRight.y);
            rt.offsetMax = new Vector2(bottomRight.x, topLeft.y);
        }

        private static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        private static RectSpec StretchRect()
        {
            return new RectSpec(Vector2.zero, Vector2.zero, true);
        }

        /// <summary>
        /// The image uses Sliced when a sprite is given, Simple otherwise.
        /// </summary>
        private static Image CreateImage(string name, Transform parent, RectSpec spec, Sprite sprite)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image));
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            if (spec.Stretch) Stretch(rt);
            else ApplyOffsets(rt, spec.Min, spec.Max);
            Image image = go.GetComponent<Image>();
            image.sprite = sprite;
            image.type = sprite != null ? Image.Type.Sliced : Image.Type.Simple;
            return image;
        }

        /// <summary>
        /// Font, material and colour come from styleSource when it has a font. Otherwise the
        /// fallback font is used, keeping the source colour if a source exists. The object stays
        /// inactive while the component is set up and is activated at the end. Labels never take
        /// raycasts, so they do not block buttons beneath.
        /// </summary>
        private static TMP_Text CreateText(string name, Transform parent, Vector2 minOffset, Vector2 maxOffset,
            string text, float size, TextAlignmentOptions alignment, TMP_Text styleSource)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.SetParent(parent, false);
            ApplyOffsets(rt, minOffset, maxOffset);
            TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
            TMP_FontAsset font = null;
            Material material = null;
            if (styleSource != null && styleSource.font != null)
            {
                font = styleSource.font;
                material = styleSource.fontSharedMaterial;
                tmp.color = styleSource.color;
            }
            if (font == null)
            {
                font = _fallbackFont;
                material = _fallbackFontMaterial;
                if (styleSource != null) tmp.color = styleSource.color;
            }
            if (font != null)
            {
                tmp.font = font;
                if (material != null) tmp.fontSharedMaterial = material;
            }
            tmp.text = text;
            tmp.fontSize = size;
            tmp.alignment = alignment;
            tmp.raycastTarget = false;
            go.SetActive(true);
            return tmp;
        }

        /// <summary>
        /// Adds a 15 px bar inside the pane's right edge, from 10 px above the bottom up to
        /// topInset. It hides itself when the content fits.
        /// </summary>
        private static void AttachVerticalScrollbar(RectTransform pane, ScrollRect scroll, float topInset)
        {
            if (pane == null || scroll == null) return;
            RectTransform beltRect = CreateRect("VerticalScrollbar", pane, Vector2.zero, Vector2.zero);
            beltRect.anchorMin = new Vector2(1f, 0f);
            beltRect.anchorMax = new Vector2(1f, 1f);
            beltRect.offsetMin = new Vector2(-18f, 10f);
            beltRect.offsetMax = new Vector2(-3f, topInset);
            Image belt = beltRect.gameObject.AddComponent<Image>();
            belt.color = new Color(0.09f, 0.08f, 0.06f, 0.65f);
            Scrollbar scrollbar = beltRect.gameObject.AddComponent<Scrollbar>();
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            scrollbar.numberOfSteps = 0;
            scrollbar.size = 0.15f;

            RectTransform area = CreateRect("SlidingArea", beltRect, Vector2.zero, Vector2.zero);
            area.anchorMin = Vector2.zero; area.anchorMax = Vector2.one;
            area.offsetMin = new Vector2(2f, 2f); area.offsetMax = new Vector2(-2f, -2f);
            RectTransform grip = CreateRect("Handle", area, Vector2.zero, Vector2.zero);
            Stretch(grip);
            Image handle = grip.gameObject.AddComponent<Image>();
            handle.color = new Color(0.84f, 0.66f, 0.32f, 0.95f);
            scrollbar.targetGraphic = handle;
            scrollbar.handleRect = grip;
            scrollbar.transition = Selectable.Transition.ColorTint;
            scroll.verticalScrollbar = scrollbar;
            scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
        }

        /// <summary>
        /// Anchors fully inside the unit square are used as relative anchors with a 3 by 2 px
        /// inset. Any other pair is treated as pixel offsets for ApplyOffsets. The label copies the
        /// style button's text font.
        /// </summary>
        private static Button CreateStyledButton(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
            string text, Button styleSource, UnityAction onClick)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            // Example: (0.5, 0) and (1, 1) are read as anchors, while (4, -454) and (-4, -504) are
            // read as offsets.
            bool relative = anchorMin.x >= 0f && anchorMin.x <= 1f && anchorMin.y >= 0f && anchorMin.y <= 1f &&
                            anchorMax.x >= 0f && anchorMax.x <= 1f && anchorMax.y >= 0f && anchorMax.y <= 1f;
            if (relative)
            {
                rect.anchorMin = anchorMin; rect.anchorMax = anchorMax;
                rect.offsetMin = new Vector2(3f, 2f);
                rect.offsetMax = new Vector2(-3f, -2f);
            }
            else ApplyOffsets(rect, anchorMin, anchorMax);
            Image image = go.GetComponent<Image>();
            image.sprite = GetButtonSprite(styleSource);
            image.type = image.sprite != null ? Image.Type.Sliced : Image.Type.Simple;
            Button button = go.GetComponent<Button>();
            button.targetGraphic = image;
            button.transition = Selectable.Transition.ColorTint;
            ColorBlock colors = ColorBlock.defaultColorBlock;
            colors.normalColor = new Color(0.95f, 0.92f, 0.85f, 1f);
            colors.highlightedColor = new Color(1f, 0.91f, 0.62f, 1f);
            colors.pressedColor = new Color(0.76f, 0.64f, 0.39f, 1f);
            colors.selectedColor = colors.highlightedColor;
            colors.disabledColor = new Color(0.42f, 0.41f, 0.39f, 0.76f);
            colors.colorMultiplier = 1f;
            colors.fadeDuration = 0.09f;
            button.colors = colors;
            if (onClick != null) button.onClick.AddListener(onClick);
            TMP_Text source = styleSource != null ? styleSource.GetComponentInChildren<TMP_Text>(true) : null;
            TMP_Text label = CreateText("Text", rect, Vector2.zero, Vector2.zero, text, 20f,
                TextAlignmentOptions.Center, source);
            Stretch(label.rectTransform);
            label.rectTransform.anchoredPosition = new Vector2(0f, -3f);
            return button;
        }

        /// <summary>
        /// Gold label when usable, grey when not; the button's own disabled tint applies
        /// separately.
        /// </summary>
        private static void SetActionButtonLabelState(Button button, bool canInteract)
        {
            if (button == null) return;
            TMP_Text text = button.GetComponentInChildren<TMP_Text>(true);
            if (text != null) text.color = canInteract ? new Color(1f, 0.85f, 0.46f, 1f) : new Color(0.56f, 0.54f, 0.51f, 0.85f);
        }

        private static void SetButtonLabel(Button button, string text)
        {
            if (button == null) return;
            TMP_Text label = button.GetComponentInChildren<TMP_Text>(true);
            if (label != null) label.text = text;
        }

        private static void AppendValue(System.Text.StringBuilder text, string name, int value)
        {
            if (value != 0) text.Append(name).Append(": ").Append(value).Append('\n');
        }

        /// <summary>
        /// The prefab id is the drop prefab's name, or empty when that is absent. Catalog lookups,
        /// signatures and row keys all use it.
        /// </summary>
        private static string GetPrefabId(ItemDrop.ItemData item)
        {
            return item != null && item.m_dropPrefab != null ? item.m_dropPrefab.name : string.Empty;
        }

        /// <summary>
        /// Localises the item's shared name token when Localization exists, otherwise returns the
        /// raw token.
        /// </summary>
        private static string LocalizeItem(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return string.Empty;
            return Localization.instance != null ? Localization.instance.Localize(item.m_shared.m_name) : item.m_shared.m_name;
        }
    }
}
