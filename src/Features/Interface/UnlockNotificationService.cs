/*
 * Shows short-lived notification rows in a stack panel parented under the HUD, taking over native
 * top-left pickup, unlock and skill-XP messages when the quality-of-life feature and its config
 * switches allow it and no other UI provider is active. The public entry points filter their
 * input, then pass it to Submit, which creates the panel on demand and either merges into an
 * existing entry by key or takes a pooled row and appends it. Update runs each frame: it binds the
 * HUD, hides the panel around the inventory, expires entries by unscaled time and applies scale
 * and position. All state is static and shared: Active holds visible entries in top-to-bottom
 * order, ByKey maps aggregation keys to them, and Pool keeps released rows for reuse. A failure
 * while building rows destroys the panel, so callers return false and native messages are shown
 * instead.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Features.FishingThrowing;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brivovel.Features.Interface
{
    internal static class UnlockNotificationService
    {
        /// <summary>
        /// Seconds an entry stays on screen; Submit raises any duration below one second to one
        /// second.
        /// </summary>
        private const float DefaultDuration = 4.5f;
        /// <summary>
        /// Upper bound on Active; Submit evicts the oldest entries to stay within it, and the panel
        /// height is RowHeight times this.
        /// </summary>
        private const int MaxVisible = 6;
        private const float PanelWidth = 340f;
        private const float RowHeight = 34f;
        /// <summary>
        /// Default panel position from the HUD's top-left corner, used when the config entry is
        /// missing and as the fallback when auto-positioning throws.
        /// </summary>
        private const float KnownDefaultX = 24f;
        private const float KnownDefaultY = -160f;
        /// <summary>
        /// Candidate MessageHud field names for queued unlock messages; DismissKnownUnlockState
        /// tries each name and clears whichever exists.
        /// </summary>
        private static readonly string[] QueueFieldNames =
        {
            "m_unlockMsgQueue",
            "m_unlockMessageQueue",
            "m_unlockQueue"
        };
        /// <summary>
        /// Candidate MessageHud field names for the on-screen unlock message object, hidden on
        /// dismiss when found.
        /// </summary>
        private static readonly string[] InstanceFieldNames =
        {
            "m_unlockMsgInstance",
            "m_unlockMessageInstance",
            "m_unlockMessage"
        };
        /// <summary>
        /// Visible entries, oldest first; index i is laid out at -i*RowHeight, so index 0 is the
        /// top row and the first one evicted.
        /// </summary>
        private static readonly List<Entry> Active = new List<Entry>(MaxVisible + 2);
        /// <summary>
        /// Scratch buffers reused to avoid allocating on every lookup; each one is cleared after
        /// use.
        /// </summary>
        private static readonly List<RectTransform> RepositionRects = new List<RectTransform>(128);
        private static readonly Vector3[] RepositionCorners = new Vector3[4];
        private static readonly List<TextMeshProUGUI> RowTemplateBuffer = new List<TextMeshProUGUI>(128);
        /// <summary>
        /// Hidden rows kept for reuse; they stay parented to the panel, so destroying the panel
        /// destroys them too.
        /// </summary>
        private static readonly Stack<Row> Pool = new Stack<Row>(MaxVisible + 2);
        /// <summary>
        /// Aggregation key to its live entry, compared ordinally so only exact keys merge.
        /// </summary>
        private static readonly Dictionary<string, Entry> ByKey = new Dictionary<string, Entry>(StringComparer.Ordinal);
        /// <summary>
        /// Limits the reflection warning in DismissKnownUnlockState to once until Reset.
        /// </summary>
        private static bool _reflectionFailureLogged;
        /// <summary>
        /// The HUD the panel is parented under; BindHud rebuilds the panel when this changes.
        /// </summary>
        private static Hud _hud;
        private static RectTransform _panel;
        /// <summary>
        /// Unscaled time after which auto-positioning may run again; zero makes it run on the next
        /// Update.
        /// </summary>
        private static float _nextReposition;
        /// <summary>
        /// These counters only feed GetDiagnosticSummary.
        /// </summary>
        private static int _submitted;
        private static int _aggregated;
        private static int _skillMessages;
        private static int _unlockMessages;
        private static int _hudRebinds;

        /// <summary>
        /// Returns true when the unlock was shown in the stack, so the caller can skip the native
        /// message. Title and description are localized and joined as "title: body"; an empty title
        /// leaves only the body. The key prefers the description, so repeats of the same unlock
        /// refresh one row instead of stacking. Amount zero means the row gets no "+n" suffix.
        /// </summary>
        internal static bool TryHandleUnlock(Sprite icon, string topic, string description)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.QualityOfLife) ||
                QualityOfLifeConfig.UnlockNotifications == null ||
                !QualityOfLifeConfig.UnlockNotifications.Value ||
                SeneaLUiCompatibility.IsLoaded ||
                ExternalFeatureCompatibilityService.IsExternalProviderActive(ExternalFeature.UnlockNotifications))
                return false;

            var title = Localize(topic);
            var body = Localize(description);
            var text = string.IsNullOrEmpty(title) ? body : title + (string.IsNullOrEmpty(body) ? string.Empty : ": " + body);
            var key = "unlock:" + (description ?? topic ?? text);
            try
            {
                Submit(key, text, icon, 0f, false, DefaultDuration);
                // Submit does nothing when there is no HUD, so a null panel here means nothing was
                // shown and the native path must run.
                if (_panel == null) return false;
                _unlockMessages++;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as CreateRow finding no usable label, tears down the panel
                // and returns false so the native message is used.
                ModLog.WarningOnce("norlazo-notification-runtime-fallback",
                    "RalneZo: NORLAZO notification presentation failed; vanilla notification UI remains authoritative for this session. " + ex.Message);
                DestroyPanel();
                return false;
            }
        }

        /// <summary>
        /// Merges repeated pickups of the same item: picking up 3 and then 2 of an item within the
        /// duration shows one row ending in "+5". Only top-left messages with a positive amount, an
        /// icon and text qualify; every other case returns false and leaves the native message.
        /// </summary>
        internal static bool TryHandlePickup(MessageHud.MessageType type, string text, int amount, Sprite icon)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.QualityOfLife) ||
                QualityOfLifeConfig.PickupNotificationAggregation == null ||
                !QualityOfLifeConfig.PickupNotificationAggregation.Value ||
                type != MessageHud.MessageType.TopLeft ||
                amount <= 0 ||
                icon == null ||
                string.IsNullOrEmpty(text) ||
                Launch.IsDedicatedServer() ||
                SeneaLUiCompatibility.IsLoaded ||
                ExternalFeatureCompatibilityService.IsExternalProviderActive(ExternalFeature.UnlockNotifications))
                return false;

            try
            {
                if (_hud == null) _hud = Hud.instance;
                if (_hud == null) return false;
                // The icon name is part of the key, so items with the same text but different
                // sprites stay on separate rows.
                var key = "pickup:" + text + ":" + icon.name;
                Submit(key, text, icon, amount, true, DefaultDuration);
                // A null panel after Submit means nothing was shown.
                return _panel != null;
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("norlazo-pickup-notification-fallback", "Pickup notification UI unavailable; reverting to vanilla: " + ex.Message);
                DestroyPanel();
                return false;
            }
        }

        /// <summary>
        /// Entry point for other features. When another UI provider is active, the text goes to the
        /// native top-left message with the amount rounded, so callers need no fallback of their
        /// own. An empty key becomes "norlazo:" plus the text, so identical texts aggregate by
        /// default.
        /// </summary>
        internal static void Notify(string key, string text, Sprite icon = null, float amount = 0f, bool aggregate = true, float duration = DefaultDuration)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.QualityOfLife) || string.IsNullOrEmpty(text)) return;
            if (SeneaLUiCompatibility.IsLoaded ||
                ExternalFeatureCompatibilityService.IsExternalProviderActive(ExternalFeature.UnlockNotifications))
            {
                ExternalFeatureCompatibilityService.LogExternalSuppressionOnce(ExternalFeature.UnlockNotifications);
                var player = Player.m_localPlayer;
                if (player != null) player.Message(MessageHud.MessageType.TopLeft, text, Mathf.RoundToInt(amount), icon);
                return;
            }

            // An exception tears down the panel, and this message is dropped rather than
            // forwarded.
            try { Submit(string.IsNullOrEmpty(key) ? "norlazo:" + text : key, text, icon, amount, aggregate, duration); }
            catch (Exception ex)
            {
                ModLog.WarningOnce("norlazo-notification-submit-failed", "RalneZo: NORLAZO notification could not be presented: " + ex.Message);
                DestroyPanel();
            }
        }

        /// <summary>
        /// Reports XP only for the local player's own Skills, only for the throwing skill, and not
        /// when SkillsReworkedLoaded is true. The key is "skill:" plus the enum's integer value, so
        /// gains that arrive close together add up: 0.25 and then 0.5 show "+0.75". These rows last
        /// 3.5 seconds.
        /// </summary>
        internal static void NotifySkillXp(Skills skills, Skills.SkillType skillType, float value)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.QualityOfLife) ||
                QualityOfLifeConfig.SkillXpNotifications == null ||
                !QualityOfLifeConfig.SkillXpNotifications.Value ||
                SeneaLUiCompatibility.IsLoaded ||
                ExternalFeatureCompatibilityService.IsExternalProviderActive(ExternalFeature.UnlockNotifications) ||
                skills == null ||
                value <= 0f ||
                float.IsNaN(value) ||
                float.IsInfinity(value))
                return;

            var player = Player.m_localPlayer;
            // Skills that belong to other characters are rejected by reference comparison.
            if (player == null || player.GetSkills() != skills) return;
            if (skillType != FishingThrowingContent.ThrowingSkill) return;
            if (ExternalGameplayCompatibilityService.SkillsReworkedLoaded) return;

            var skill = skills.GetSkill(skillType);
            var icon = skill != null && skill.m_info != null ? skill.m_info.m_icon : null;
            var skillName = ResolveSkillName(skillType);
            try
            {
                Submit("skill:" + ((int)skillType).ToString(), skillName + " XP", icon, value, true, 3.5f);
                // Counted only when the panel exists, meaning the row was actually shown.
                if (_panel != null) _skillMessages++;
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("norlazo-skill-notification-font-fallback", "NORLAZO skill notification UI unavailable; reverting to vanilla: " + ex.Message);
                DestroyPanel();
            }
        }

        /// <summary>
        /// Returns early for null or for the HUD already bound, so it is cheap to call every frame.
        /// A new HUD first destroys the old panel, because its rows are parented to the old HUD.
        /// </summary>
        internal static void BindHud(Hud hud)
        {
            if (hud == null || _hud == hud) return;
            DestroyPanel();
            _hud = hud;
            _hudRebinds++;
            EnsurePanel();
        }

        /// <summary>
        /// Reacts only to the bound HUD; a destroy event for any other instance leaves the state
        /// untouched.
        /// </summary>
        internal static void OnHudDestroyed(Hud hud)
        {
            if (hud == null || _hud != hud) return;
            DestroyPanel();
            _hud = null;
        }

        /// <summary>
        /// The dismiss hotkey is checked before the dedicated-server return. While the layout
        /// editor is open, the panel is forced visible and auto-positioning is skipped so the
        /// editor can move it.
        /// </summary>
        internal static void Update()
        {
            UpdateDismissHotkey();
            if (Launch.IsDedicatedServer()) return;
            if (_hud == null && Hud.instance != null) BindHud(Hud.instance);
            var editingLayout = HudLayoutEditorService.IsOpen;

            if (_panel != null && QualityOfLifeConfig.HideNotificationStackInInventory != null && QualityOfLifeConfig.HideNotificationStackInInventory.Value && !editingLayout && InventoryGui.instance != null)
            {
                var inventoryOpen = InventoryGui.IsVisible();
                // Calls SetActive only when the current state equals inventoryOpen, i.e. when it
                // has to flip, not on every frame.
                if (_panel.gameObject.activeSelf == inventoryOpen) _panel.gameObject.SetActive(!inventoryOpen);
            }

            if (editingLayout && _panel != null && !_panel.gameObject.activeSelf) _panel.gameObject.SetActive(true);

            var now = Time.unscaledTime;
            // Walks backwards because Release removes items from Active.
            for (var i = Active.Count - 1; i >= 0; i--)
            {
                var entry = Active[i];
                // Unscaled time keeps expiry running while the game is paused or time-scaled.
                if (entry == null || now < entry.ExpiresAt) continue;
                Release(entry);
            }
            if (_panel != null)
            {
                ApplyLocalLayout();
                // Auto-positioning runs at most once per second and only while rows are visible;
                // Submit zeroes _nextReposition when the stack was empty, so the first new row is
                // placed at once.
                if (Active.Count > 0 && !editingLayout && QualityOfLifeConfig.NotificationStackAutoPosition != null && QualityOfLifeConfig.NotificationStackAutoPosition.Value && now >= _nextReposition)
                {
                    _nextReposition = now + 1f;
                    RepositionPanel();
                }
            }
        }

        internal static string GetDiagnosticSummary()
        {
            return "active=" + Active.Count.ToString() +
                   "; pooled=" + Pool.Count.ToString() +
                   "; submitted=" + _submitted.ToString() +
                   "; aggregated=" + _aggregated.ToString() +
                   "; unlocks=" + _unlockMessages.ToString() +
                   "; skillXp=" + _skillMessages.ToString() +
                   "; hudRebinds=" + _hudRebinds.ToString() +
                   "; editorOpen=" + HudLayoutEditorService.IsOpen.ToString();
        }

        /// <summary>
        /// Full teardown: unlike DestroyPanel it also forgets the HUD and zeroes the counters and
        /// the logged-once flag.
        /// </summary>
        internal static void Reset()
        {
            DestroyPanel();
            Active.Clear();
            ByKey.Clear();
            Pool.Clear();
            _hud = null;
            _reflectionFailureLogged = false;
            _nextReposition = 0f;
            _submitted = 0;
            _aggregated = 0;
            _skillMessages = 0;
            _unlockMessages = 0;
            _hudRebinds = 0;
        }

        /// <summary>
        /// Without a HUD, or on a dedicated server, it returns early and leaves _panel null, which
        /// callers read as failure. With aggregate set and a live entry under the key, it adds the
        /// amount, restarts the timer and replaces the text and, if one is given, the icon, without
        /// moving the row. Otherwise it acquires a row, which may throw, and appends the entry at
        /// the bottom. ByKey is overwritten, so a non-aggregated submit that reuses a key takes
        /// that key over.
        /// </summary>
        private static void Submit(string key, string text, Sprite icon, float amount, bool aggregate, float duration)
        {
            if (Launch.IsDedicatedServer()) return;
            EnsurePanel();
            if (_panel == null) return;
            _submitted++;
            if (Active.Count == 0) _nextReposition = 0f;
            var now = Time.unscaledTime;
            Entry existing;
            if (aggregate && ByKey.TryGetValue(key, out existing) && existing != null)
            {
                existing.Amount += amount;
                existing.ExpiresAt = now + Mathf.Max(1f, duration);
                if (icon != null) existing.Icon = icon;
                existing.Text = text;
                Refresh(existing);
                _aggregated++;
                return;
            }
            while (Active.Count >= MaxVisible) Release(Active[0]);
            var entry = new Entry { Key = key, Text = text, Amount = amount, ExpiresAt = now + Mathf.Max(1f, duration), Icon = icon, View = AcquireRow() };
            Active.Add(entry);
            ByKey[key] = entry;
            Refresh(entry);
            LayoutRows();
        }

        /// <summary>
        /// Does nothing if the panel exists. Anchor and pivot are both top-left, so negative y
        /// moves the panel down: the default -160 sits 160 units below the corner.
        /// </summary>
        private static void EnsurePanel()
        {
            if (_panel != null) return;
            if (_hud == null) _hud = Hud.instance;
            if (_hud == null) return;

            var go = new GameObject("NORLAZO_NotificationStack", typeof(RectTransform));
            _panel = go.GetComponent<RectTransform>();
            _panel.SetParent(_hud.transform, false);
            _panel.anchorMin = new Vector2(0f, 1f);
            _panel.anchorMax = new Vector2(0f, 1f);
            _panel.pivot = new Vector2(0f, 1f);
            // The height fits MaxVisible rows; LayoutRows places each row explicitly, with no
            // layout group.
            _panel.sizeDelta = new Vector2(PanelWidth, RowHeight * MaxVisible);
            _panel.anchoredPosition = new Vector2(KnownDefaultX, KnownDefaultY);
            _nextReposition = 0f;
            ApplyLocalLayout();
        }

        /// <summary>
        /// A pooled row is reparented if its parent is not the current panel, then reactivated.
        /// </summary>
        private static Row AcquireRow()
        {
            var row = Pool.Count > 0 ? Pool.Pop() : CreateRow();
            if (row.Root != null)
            {
                if (row.Root.transform.parent != _panel) row.Root.transform.SetParent(_panel, false);
                if (!row.Root.activeSelf) row.Root.SetActive(true);
            }
            return row;
        }

        /// <summary>
        /// Builds a 25px icon at x=2 and a label that fills the row from x=33. The label is a clone
        /// of an existing HUD TextMeshPro text, so it keeps the game's font and material. A label
        /// whose font name contains "norse" wins; otherwise the first label with a font atlas is
        /// used. If none is found, the root is destroyed and the exception reaches the entry
        /// points, which fall back to native UI.
        /// </summary>
        private static Row CreateRow()
        {
            var root = new GameObject("Notification", typeof(RectTransform), typeof(CanvasGroup));
            var rootRect = root.GetComponent<RectTransform>();
            rootRect.SetParent(_panel, false);
            rootRect.anchorMin = new Vector2(0f, 1f);
            rootRect.anchorMax = new Vector2(0f, 1f);
            rootRect.pivot = new Vector2(0f, 1f);
            rootRect.sizeDelta = new Vector2(PanelWidth, RowHeight);

            var iconGo = new GameObject("Icon", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            var iconRect = iconGo.GetComponent<RectTransform>();
            iconRect.SetParent(rootRect, false);
            iconRect.anchorMin = new Vector2(0f, 0.5f);
            iconRect.anchorMax = new Vector2(0f, 0.5f);
            iconRect.pivot = new Vector2(0f, 0.5f);
            iconRect.anchoredPosition = new Vector2(2f, 0f);
            iconRect.sizeDelta = new Vector2(25f, 25f);
            var icon = iconGo.GetComponent<Image>();
            icon.raycastTarget = false;
            icon.preserveAspect = true;

            TextMeshProUGUI source = null;
            if (_hud != null)
            {
                try
                {
                    // true includes inactive children, so labels on hidden HUD parts can serve as
                    // templates.
                    _hud.GetComponentsInChildren(true, RowTemplateBuffer);
                    for (var i = 0; i < RowTemplateBuffer.Count; i++)
                    {
                        var candidate = RowTemplateBuffer[i];
                        if (candidate == null || candidate.font == null || candidate.font.atlasTexture == null) continue;
                        if (source == null) source = candidate;
                        if (candidate.font.name.IndexOf("norse", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            source = candidate; // Prefer Valheim's native runes.
                            break;
                        }
                    }
                }
                finally
                {
                    // Clearing in finally stops the shared buffer from holding component
                    // references.
                    RowTemplateBuffer.Clear();
                }
            }
            if (source == null)
            {
                UnityEngine.Object.Destroy(root);
                throw new InvalidOperationException("Valheim HUD TMP label unavailable; use vanilla messages.");
            }

            var label = UnityEngine.Object.Instantiate(source, rootRect, false);
            label.name = "Text";
            var rect = label.rectTransform;
            rect.anchorMin = new Vector2(0f, 0f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.offsetMin = new Vector2(33f, 0f);
            rect.offsetMax = Vector2.zero;
            // The template may come from an inactive object, so the clone is activated explicitly.
            label.gameObject.SetActive(true);
            label.raycastTarget = false;
            label.fontSize = 13f;
            label.alignment = TextAlignmentOptions.MidlineLeft;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.text = string.Empty;

            return new Row { Root = root, Icon = icon, Text = label };
        }

        /// <summary>
        /// The icon Image is disabled when the entry has no sprite. A positive amount adds " +"
        /// with at most two decimals: 2.5 gives "+2.5" and 3 gives "+3". A zero or negative amount
        /// adds nothing. The text is localized again on every refresh.
        /// </summary>
        private static void Refresh(Entry entry)
        {
            if (entry == null || entry.View == null) return;
            var row = entry.View;
            if (row.Icon != null)
            {
                row.Icon.sprite = entry.Icon;
                row.Icon.enabled = entry.Icon != null;
            }
            if (row.Text != null)
            {
                var suffix = entry.Amount > 0f ? " +" + entry.Amount.ToString("0.##") : string.Empty;
                row.Text.text = Localize(entry.Text) + suffix;
            }
        }

        /// <summary>
        /// Removes the key from ByKey only if it still maps to this same entry, so a newer entry
        /// that took the key over keeps its mapping. The row is hidden, emptied and pooled, and the
        /// rows left behind move up.
        /// </summary>
        private static void Release(Entry entry)
        {
            if (entry == null) return;
            Active.Remove(entry);
            Entry mapped;
            if (!string.IsNullOrEmpty(entry.Key) && ByKey.TryGetValue(entry.Key, out mapped) && ReferenceEquals(mapped, entry)) ByKey.Remove(entry.Key);
            if (entry.View != null && entry.View.Root != null)
            {
                entry.View.Root.SetActive(false);
                if (entry.View.Icon != null) entry.View.Icon.sprite = null;
                if (entry.View.Text != null) entry.View.Text.text = string.Empty;
                Pool.Push(entry.View);
            }
            LayoutRows();
        }

        /// <summary>
        /// Row i goes to y = -i*RowHeight, so the third entry sits at -68; unchanged positions are
        /// not reassigned.
        /// </summary>
        private static void LayoutRows()
        {
            for (var i = 0; i < Active.Count; i++)
            {
                var row = Active[i] != null ? Active[i].View : null;
                var rect = row != null && row.Root != null ? row.Root.transform as RectTransform : null;
                if (rect != null)
                {
                    var pos = new Vector2(0f, -i * RowHeight);
                    if (rect.anchoredPosition != pos) rect.anchoredPosition = pos;
                }
            }
        }

        /// <summary>
        /// The config scale is clamped to 0.5–2, so 3 becomes 2. With auto-positioning off, the
        /// configured X and Y are applied on every call, except while the layout editor is editing
        /// the notifications, so the editor's changes are not overwritten. With it on,
        /// RepositionPanel sets the position.
        /// </summary>
        private static void ApplyLocalLayout()
        {
            if (_panel == null) return;
            var scale = QualityOfLifeConfig.NotificationStackScale != null
                ? Mathf.Clamp(QualityOfLifeConfig.NotificationStackScale.Value, 0.5f, 2f)
                : 1f;
            var scaleVector = new Vector3(scale, scale, 1f);
            if (_panel.localScale != scaleVector) _panel.localScale = scaleVector;

            if (QualityOfLifeConfig.NotificationStackAutoPosition == null || !QualityOfLifeConfig.NotificationStackAutoPosition.Value)
            {
                if (HudLayoutEditorService.EditingNotifications) return;
                var x = QualityOfLifeConfig.NotificationStackX != null ? QualityOfLifeConfig.NotificationStackX.Value : KnownDefaultX;
                var y = QualityOfLifeConfig.NotificationStackY != null ? QualityOfLifeConfig.NotificationStackY.Value : KnownDefaultY;
                var pos = new Vector2(x, y);
                if (_panel.anchoredPosition != pos) _panel.anchoredPosition = pos;
            }
        }

        /// <summary>
        /// Gives the layout editor the panel, creating it if a HUD exists; it can still return
        /// null.
        /// </summary>
        internal static RectTransform LayoutPanel
        {
            get
            {
                EnsurePanel();
                return _panel;
            }
        }

        /// <summary>
        /// Places the stack below the lowest visible HUD element in the upper-left area. It counts
        /// active rects other than the panel and its rows that are wider and taller than 1, at most
        /// 65% of screen width and 45% of screen height, with their left edge left of 45% of the
        /// width and their top above 55% of the height. The offset is screen height minus the
        /// lowest bottom plus 12, clamped between 80 and 55% of the height; if nothing is found it
        /// stays 120. On a 1080px screen, a bottom at 900 gives 192, so y is -192.
        /// </summary>
        private static void RepositionPanel()
        {
            if (_panel == null || _hud == null) return;
            var bottom = 120f;
            try
            {
                var safe = Screen.safeArea;
                _hud.GetComponentsInChildren(false, RepositionRects);
                var occupiedBottom = safe.yMax;
                var hasOccupiedBottom = false;
                for (var i = 0; i < RepositionRects.Count; i++)
                {
                    var rect = RepositionRects[i];
                    if (rect == null || rect == _panel || rect.IsChildOf(_panel) || !rect.gameObject.activeInHierarchy) continue;
                    rect.GetWorldCorners(RepositionCorners);
                    var left = RepositionCorners[0].x;
                    var right = RepositionCorners[2].x;
                    var rectBottom = RepositionCorners[0].y;
                    var top = RepositionCorners[2].y;
                    var width = right - left;
                    var height = top - rectBottom;
                    if (width <= 1f || height <= 1f || width > Screen.width * 0.65f || height > Screen.height * 0.45f) continue;
                    if (left > Screen.width * 0.45f || top < Screen.height * 0.55f) continue;
                    occupiedBottom = hasOccupiedBottom ? Mathf.Min(occupiedBottom, rectBottom) : rectBottom;
                    hasOccupiedBottom = true;
                }
                if (hasOccupiedBottom) bottom = Mathf.Clamp(Screen.height - occupiedBottom + 12f, 80f, Screen.height * 0.55f);
                // x stays at least 16 from the left edge and 16 inside the safe area.
                var target = new Vector2(Mathf.Max(16f, safe.xMin + 16f), -bottom);
                if (_panel.anchoredPosition != target) _panel.anchoredPosition = target;
            }
            catch
            {
                // Any exception puts the panel back at the default position.
                var fallback = new Vector2(KnownDefaultX, KnownDefaultY);
                if (_panel != null && _panel.anchoredPosition != fallback) _panel.anchoredPosition = fallback;
            }
            finally { RepositionRects.Clear(); }
        }

        /// <summary>
        /// The hotkey is ignored while the console, a text input or a menu is visible, so typing
        /// does not dismiss notifications.
        /// </summary>
        private static void UpdateDismissHotkey()
        {
            if (!FeatureGate.Enabled(RuntimeFeature.QualityOfLife) || QualityOfLifeConfig.DismissUnlockQueueKey == null) return;
            var key = QualityOfLifeConfig.DismissUnlockQueueKey.Value;
            if (key == KeyCode.None || !Input.GetKeyDown(key) || Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible()) return;
            ClearActive();                 // Clears NORLAZO messages independently of the active renderer.
            DismissKnownUnlockState(MessageHud.instance); // Also clears native queued/unlock panels when fields are available.
        }

        /// <summary>
        /// Releasing from the end means each Remove takes the last element, so nothing shifts.
        /// </summary>
        private static void ClearActive()
        {
            while (Active.Count > 0) Release(Active[Active.Count - 1]);
        }

        /// <summary>
        /// Releases the entries into the pool, then clears the pool; those row objects are
        /// destroyed along with the panel's GameObject. _hud stays bound, so EnsurePanel can
        /// rebuild on the next submit.
        /// </summary>
        private static void DestroyPanel()
        {
            ClearActive();
            Pool.Clear();
            ByKey.Clear();
            RepositionRects.Clear();
            RowTemplateBuffer.Clear();
            if (_panel != null) UnityEngine.Object.Destroy(_panel.gameObject);
            _panel = null;
        }

        /// <summary>
        /// Throwing has its own localization tag. Other skills try "$skill_" plus the lowercase
        /// enum name; if localization returns that key unchanged, the plain enum name is shown.
        /// </summary>
        private static string ResolveSkillName(Skills.SkillType type)
        {
            if (type == FishingThrowingContent.ThrowingSkill) return Localize("$tag_skill_throwing_bal");

            var key = "$skill_" + type.ToString().ToLowerInvariant();
            var localized = Localize(key);
            return localized == key ? type.ToString() : localized;
        }

        /// <summary>
        /// Null or empty input gives an empty string; without a localization instance the text
        /// passes through unchanged.
        /// </summary>
        private static string Localize(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return Localization.instance != null ? Localization.instance.Localize(value) : value;
        }

        /// <summary>
        /// Looks up fields by name with reflection across public and non-public instance members,
        /// and skips each name that is missing. Queue values are cleared through their
        /// parameterless Clear method found with AccessTools. Instance values are deactivated
        /// whether they are a GameObject or a Component. An exception is logged once per session.
        /// </summary>
        private static void DismissKnownUnlockState(MessageHud hud)
        {
            if (hud == null) return;
            try
            {
                var type = typeof(MessageHud);
                for (int i = 0; i < QueueFieldNames.Length; i++)
                {
                    var field = type.GetField(QueueFieldNames[i], System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                    var value = field != null ? field.GetValue(hud) : null;
                    var clear = value != null ? AccessTools.Method(value.GetType(), "Clear", Type.EmptyTypes) : null;
                    if (clear != null) clear.Invoke(value, null);
                }

                for (int i = 0; i < InstanceFieldNames.Length; i++)
                {
                    var field = type.GetField(InstanceFieldNames[i], System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                    var value = field != null ? field.GetValue(hud) : null;
                    var go = value as GameObject;
                    if (go != null) go.SetActive(false);
                    var comp = value as Component;
                    if (go == null && comp != null) comp.gameObject.SetActive(false);
                }
            }
            catch (Exception ex)
            {
                if (_reflectionFailureLogged) return;
                _reflectionFailureLogged = true;
                ModLog.Warning("RalneZo: notification dismiss could not clear the current MessageHud layout: " + ex.Message);
            }
        }

        /// <summary>
        /// One logical notification. Amount accumulates across aggregated submits, ExpiresAt is in
        /// unscaled seconds, and View is its row, returned to Pool on release.
        /// </summary>
        private sealed class Entry
        {
            internal string Key;
            internal string Text;
            internal float Amount;
            internal float ExpiresAt;
            internal Sprite Icon;
            internal Row View;
        }

        /// <summary>
        /// Reusable UI objects for one row; Text is the label cloned from the HUD template.
        /// </summary>
        private sealed class Row
        {
            internal GameObject Root;
            internal Image Icon;
            internal TMP_Text Text;
        }
    }
}
