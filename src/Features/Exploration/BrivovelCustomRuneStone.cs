/*
 * Implements a rune stone whose title, body text and lock flag are kept in the stone's ZDO, with
 * inspector defaults used until a value is written. This class writes that data only in its RPC
 * handlers, and only on the peer that owns the ZDO, after its own permission checks. Using the
 * stone reads it. Shift-use walks the player through two text prompts, title then body, driven by
 * the edit stage field and the GetText and SetText callbacks. Alt-use lets a developer toggle the
 * lock. While the body prompt is open, a nested static helper enlarges the shared text input panel
 * and adds a scrollbar, then restores the saved layout once the panel closes.
 */
using System;
using System.Reflection;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Brivovel.Core.Networking;

namespace Brivovel.Features.Exploration
{
    /// <summary>
    /// Player-editable rune stone.
    ///
    /// Parameter names intentionally match vanilla Valheim RuneStone where possible:
    /// m_name, m_defaultText, m_lockAction, m_unlockAction.
    ///
    /// Values are stored on the stone ZDO for all players and are edited through
    /// server-authoritative RPCs. Developers can use the normal shift+use editor and
    /// alt+use to lock or unlock the stone at any location.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class BrivovelCustomRuneStone : MonoBehaviour, Hoverable, Interactable, TextReceiver
    {
        /// <summary>
        /// Keys into the stone's ZDO and RPC names. Both are looked up by string, so renaming a ZDO
        /// key makes values stored under the old key unreadable here. RPC names must match on every
        /// peer.
        /// </summary>
        private const string ZdoTitle = "brivovel_customrune_title_v1";
        private const string ZdoText = "brivovel_customrune_text_v1";
        private const string ZdoLocked = "brivovel_customrune_locked_v1";
        private const string RpcSetTitle = "BCRS_SetTitle_v1";
        private const string RpcSetText = "BCRS_SetText_v1";
        private const string RpcSetLocked = "BCRS_SetLocked_v1";

        /// <summary>
        /// m_name is localized both as the hover name and as the first line of the hover text, so
        /// it may be a $ key.
        /// </summary>
        [Header("Display")]
        public string m_name = "$piece_lorestone";
        /// <summary>
        /// Used when the ZDO is missing or holds no title. ReadRune also falls back to it, or to
        /// "Runestone", when the stored title is blank.
        /// </summary>
        public string m_defaultTitle = "Runestone";
        [TextArea(3, 20)] public string m_defaultText = "";

        /// <summary>
        /// Each limit is raised to at least 1 before it is passed to the prompt. The owner's RPC
        /// handlers also cap incoming lengths, clamping the limit to 1..4096 for the title and
        /// 1..65536 for the body, so 256 and 10000 pass through unchanged but 0 becomes 1.
        /// </summary>
        [Header("Text input limits")]
        public int m_titleCharacterLimit = 256;
        public int m_textCharacterLimit = 10000;

        /// <summary>
        /// Labels appended after the key hints. They pass through Localize together with the rest
        /// of the hover text, so $ keys work here too.
        /// </summary>
        [Header("Hover actions")]
        public string m_readAction = "Read";
        public string m_editAction = "Edit";
        public string m_lockAction = "Lock";
        public string m_unlockAction = "Unlock";

        /// <summary>
        /// _nview is found in Awake, and _rpcRegistered stops the same handlers being registered
        /// twice. _editStage tracks which prompt is open for this stone and is None between edits.
        /// </summary>
        private ZNetView _nview;
        private bool _rpcRegistered;
        private EditStage _editStage = EditStage.None;

        /// <summary>
        /// GetComponentInParent also checks this object itself. Disabling the component on failure
        /// keeps Start from running, and the later paths check _nview for null.
        /// </summary>
        private void Awake()
        {
            _nview = GetComponentInParent<ZNetView>();
            if (_nview == null)
            {
                Debug.LogError("[BrivovelCustomRuneStone] Missing ZNetView on prefab " + gameObject.name);
                enabled = false;
            }
        }

        private void Start()
        {
            RegisterRpcs();
        }

        /// <summary>
        /// Called from Start and again on each Interact, so handlers exist before this stone sends
        /// its first request even if Start has not run yet. After a success the flag makes later
        /// calls no-ops. A second component on the same ZNetView would register the same names
        /// again, which ends up in the catch.
        /// </summary>
        private void RegisterRpcs()
        {
            if (_rpcRegistered || _nview == null) return;
            try
            {
                _nview.Register<string>(RpcSetTitle, RPC_SetTitle);
                _nview.Register<string>(RpcSetText, RPC_SetText);
                _nview.Register<bool>(RpcSetLocked, RPC_SetLocked);
                _rpcRegistered = true;
            }
            catch (Exception e)
            {
                Debug.LogError("[BrivovelCustomRuneStone] Could not register RPCs on " + gameObject.name +
                               ". Ensure only one BrivovelCustomRuneStone is attached to this ZNetView.\n" + e);
            }
        }

        /// <summary>
        /// Returns null when the view is absent or invalid. The getters treat that as "use
        /// defaults", and IsLocked treats it as unlocked.
        /// </summary>
        private ZDO GetZdo()
        {
            return _nview != null && _nview.IsValid() ? _nview.GetZDO() : null;
        }

        /// <summary>
        /// Falls back to the inspector default, and a null default becomes "", so callers never get
        /// null. GetRuneText works the same way for the body.
        /// </summary>
        public string GetTitle()
        {
            ZDO zdo = GetZdo();
            return zdo == null ? (m_defaultTitle ?? "") : zdo.GetString(ZdoTitle, m_defaultTitle ?? "");
        }

        public string GetRuneText()
        {
            ZDO zdo = GetZdo();
            return zdo == null ? (m_defaultText ?? "") : zdo.GetString(ZdoText, m_defaultText ?? "");
        }

        /// <summary>
        /// Without a ZDO the stone counts as unlocked.
        /// </summary>
        public bool IsLocked()
        {
            ZDO zdo = GetZdo();
            return zdo != null && zdo.GetBool(ZdoLocked, false);
        }

        public string GetHoverName()
        {
            return Localize(m_name);
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        /// <summary>
        /// Builds up to three lines. The read line is always shown. The edit line appears only when
        /// CanEdit passes without flashing the ward. The lock or unlock line appears only for
        /// developers, with the label chosen from the current lock state. The whole string is
        /// localized at the end, so $KEY_Use and any $ labels resolve together.
        /// </summary>
        public string GetHoverText()
        {
            StringBuilder sb = new StringBuilder(192);
            sb.Append(m_name);
            sb.Append("\n[<color=yellow><b>$KEY_Use</b></color>] ");
            sb.Append(m_readAction);

            Player player = Player.m_localPlayer;
            bool developer = IsDeveloper(player);
            if (player != null && CanEdit(player, false))
            {
                sb.Append("\n[<color=yellow><b>Shift + $KEY_Use</b></color>] ");
                sb.Append(m_editAction);
            }
            if (developer)
            {
                sb.Append("\n[<color=yellow><b>Alt + $KEY_Use</b></color>] ");
                sb.Append(IsLocked() ? m_unlockAction : m_lockAction);
            }
            return Localize(sb.ToString());
        }

        /// <summary>
        /// Held repeats are ignored and only players are handled. Modifiers are read here directly
        /// through ZInput. Alt takes precedence for developers, so alt+shift by a developer toggles
        /// the lock; for a non-developer it falls through to the shift editor. Every player path
        /// returns true, including a refused edit.
        /// </summary>
        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold) return false;
            Player player = user as Player;
            if (player == null) return false;
            RegisterRpcs();

            if (IsAltHeld() && IsDeveloper(player))
            {
                ToggleLock(player);
                return true;
            }
            if (IsShiftHeld())
            {
                if (!CanEdit(player, true))
                {
                    player.Message(MessageHud.MessageType.Center,
                        IsLocked() ? "This runestone is locked." : "$piece_noaccess");
                    return true;
                }
                BeginEdit(player);
                return true;
            }

            ReadRune(player);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        /// <summary>
        /// Shows the title and body in the rune text viewer. A blank body only shows a short
        /// message and opens nothing.
        /// </summary>
        private void ReadRune(Player player)
        {
            string title = GetTitle();
            string text = GetRuneText();
            // A blank stored title falls back to the trimmed default, and to "Runestone" if the
            // default is blank too.
            if (string.IsNullOrWhiteSpace(title)) title = string.IsNullOrWhiteSpace(m_defaultTitle) ? "Runestone" : m_defaultTitle.Trim();
            if (string.IsNullOrWhiteSpace(text))
            {
                if (player != null) player.Message(MessageHud.MessageType.Center, "This runestone has no text yet.");
                return;
            }

            // Dynamic text is registered as runtime literal keys so the viewer can localize them.
            text = text.Trim();
            if (TextViewer.instance != null && Localization.instance != null)
            {
                // Keys come from the instance id, so each stone has its own pair, reused on every
                // read. Abs drops the sign: an id of -4812 gives "norlazo_runtime_runestone_4812".
                string keyBase = "norlazo_runtime_runestone_" + Mathf.Abs(GetInstanceID()).ToString();
                string titleKey = Brivovel.Core.TranslationRuntimeService.RegisterRuntimeLiteral(keyBase + "_title", title);
                string textKey = Brivovel.Core.TranslationRuntimeService.RegisterRuntimeLiteral(keyBase + "_body", text);
                // If the viewer throws, execution leaves the block and reaches the center-message
                // fallback below. That fallback also runs when the viewer or localization instance
                // is missing.
                try { TextViewer.instance.ShowText(TextViewer.Style.Rune, titleKey, textKey, true); return; }
                catch (Exception e) { Debug.LogWarning("[BrivovelCustomRuneStone] TextViewer failed; using safe message fallback: " + e.Message); }
            }

            if (player != null) player.Message(MessageHud.MessageType.Center, title + "\n" + text);
        }

        /// <summary>
        /// Restores any enlarged layout left from an earlier body edit before the title prompt
        /// opens, then starts at the title stage. The prompt itself opens a frame later through
        /// ScheduleEditor.
        /// </summary>
        private void BeginEdit(Player player)
        {
            if (TextInput.instance == null)
            {
                player.Message(MessageHud.MessageType.Center, "Text input is not available.");
                return;
            }

            RuneStoneLargeTextInputLayout.Restore(TextInput.instance);
            _editStage = EditStage.Title;
            ScheduleEditor();
        }

        private void ScheduleEditor()
        {
            if (_editStage == EditStage.None) return;
            StartCoroutine(OpenEditorNextFrame());
        }

        /// <summary>
        /// The one-frame yield defers the prompt. The stage is checked again afterwards because a
        /// refusal may have reset it to None in the meantime. The title prompt restores the normal
        /// layout first, while the body prompt starts two helpers: one enlarges the panel and one
        /// waits for it to close.
        /// </summary>
        private IEnumerator OpenEditorNextFrame()
        {
            yield return null;
            if (_editStage == EditStage.None || TextInput.instance == null) yield break;

            if (_editStage == EditStage.Title)
            {
                RuneStoneLargeTextInputLayout.Restore(TextInput.instance);
                TextInput.instance.RequestText(this, "Runestone title", Mathf.Max(1, m_titleCharacterLimit));
            }
            else if (_editStage == EditStage.Text)
            {
                // Mathf.Max keeps the limit at least 1, so a limit of 0 or -5 becomes 1.
                TextInput.instance.RequestText(this, "Runestone text", Mathf.Max(1, m_textCharacterLimit));

                // Apply the large layout only while the input panel is visible, and restore it once closed.
                StartCoroutine(ApplyLargeBodyEditorDeferred());
                StartCoroutine(RestoreLargeEditorWhenClosed());
            }
        }

        /// <summary>
        /// Tries the enlarged layout on each of the next two frames, each time only while the body
        /// stage is still active and the panel is visible. Apply saves the original layout only on
        /// its first call while inactive, so the second call reapplies sizes without overwriting
        /// the backup.
        /// </summary>
        private IEnumerator ApplyLargeBodyEditorDeferred()
        {
            yield return null;
            if (_editStage == EditStage.Text && TextInput.instance != null && TextInput.IsVisible())
                RuneStoneLargeTextInputLayout.Apply(TextInput.instance);

            yield return null;
            if (_editStage == EditStage.Text && TextInput.instance != null && TextInput.IsVisible())
                RuneStoneLargeTextInputLayout.Apply(TextInput.instance);
        }

        /// <summary>
        /// Polls every frame until the panel is hidden or the input instance is gone, then
        /// restores. Restore does nothing if the layout was never applied.
        /// </summary>
        private IEnumerator RestoreLargeEditorWhenClosed()
        {
            while (TextInput.instance != null && TextInput.IsVisible()) yield return null;
            RuneStoneLargeTextInputLayout.Restore(TextInput.instance);
        }

        /// <summary>
        /// Supplies the prompt's current value: the stored title or body for the active stage, or
        /// "" when no edit is running.
        /// </summary>
        public string GetText()
        {
            switch (_editStage)
            {
                case EditStage.Title: return GetTitle();
                case EditStage.Text: return GetRuneText();
                default: return "";
            }
        }

        /// <summary>
        /// Submission callback for the open prompt. Permission is checked again here, with the ward
        /// flash, since lock or ward state may have changed while the prompt was open; a refusal
        /// ends the edit. A title submission sends its RPC and schedules the body prompt, and a
        /// body submission sends its RPC and ends the edit. The "updated" message appears as soon
        /// as the request is sent, before the owner has accepted it.
        /// </summary>
        public void SetText(string text)
        {
            Player player = Player.m_localPlayer;
            if (player == null || _editStage == EditStage.None) return;
            if (!CanEdit(player, true))
            {
                _editStage = EditStage.None;
                player.Message(MessageHud.MessageType.Center,
                    IsLocked() ? "This runestone is locked." : "$piece_noaccess");
                return;
            }

            if (_editStage == EditStage.Title)
            {
                RequestSetTitle(text ?? "");
                _editStage = EditStage.Text;
                ScheduleEditor();
            }
            else if (_editStage == EditStage.Text)
            {
                RequestSetText(text ?? "");
                _editStage = EditStage.None;
                player.Message(MessageHud.MessageType.Center, "Runestone updated.");
            }
        }

        /// <summary>
        /// Does nothing when the view is not ready, so a submission made then is dropped without a
        /// message. A null value is sent as "", which the handler accepts because it rejects only
        /// null.
        /// </summary>
        private void RequestSetTitle(string value)
        {
            if (_nview == null || !_nview.IsValid()) return;
            _nview.InvokeRPC(RpcSetTitle, value ?? "");
        }

        private void RequestSetText(string value)
        {
            if (_nview == null || !_nview.IsValid()) return;
            _nview.InvokeRPC(RpcSetText, value ?? "");
        }

        /// <summary>
        /// Shared gate for title and body writes. Only the ZDO owner applies anything, and the
        /// sender must resolve through TryResolveNearby with the stone position and radius 36. The
        /// write is then allowed in three cases: the sender is the owner's own local developer
        /// player, the guard verifies the sender as a remote admin, or the stone is unlocked and
        /// the guard grants ward access at the stone. The out ZDO is null whenever this returns
        /// false.
        /// </summary>
        private bool CanApplyRemoteEdit(long sender, out ZDO zdo)
        {
            zdo = null;
            Player player;
            if (!(_nview != null && _nview.IsValid() && _nview.IsOwner()) ||
                !NetworkInteractionGuard.TryResolveNearby(sender, transform.position, 36f, out player)) return false;
            if (!(player == Player.m_localPlayer && IsDeveloper(player)) &&
                !NetworkInteractionGuard.IsVerifiedRemoteAdmin(sender) &&
                (IsLocked() || !NetworkInteractionGuard.HasWardAccess(player, transform.position))) return false;
            zdo = _nview.GetZDO();
            return zdo != null;
        }

        private void RPC_SetTitle(long sender, string value)
        {
            ZDO zdo;
            // Null values are rejected before any permission work. The cap uses the clamped limit,
            // so a title limit of 256 allows up to 256 characters, while a body limit of 100000
            // would still be capped at 65536.
            if (value == null || value.Length > Mathf.Clamp(m_titleCharacterLimit, 1, 4096) ||
                !CanApplyRemoteEdit(sender, out zdo)) return;
            // Writes only when the value differs from what is stored, or from the default if
            // nothing is stored, so resubmitting unchanged text causes no write.
            if (zdo.GetString(ZdoTitle, m_defaultTitle ?? "") != value) zdo.Set(ZdoTitle, value);
        }

        private void RPC_SetText(long sender, string value)
        {
            ZDO zdo;
            if (value == null || value.Length > Mathf.Clamp(m_textCharacterLimit, 1, 65536) ||
                !CanApplyRemoteEdit(sender, out zdo)) return;
            if (zdo.GetString(ZdoText, m_defaultText ?? "") != value) zdo.Set(ZdoText, value);
        }

        /// <summary>
        /// The new value comes from this client's view of the lock. Two toggles sent before the
        /// data syncs therefore request the same value, and the owner's handler ignores the one
        /// that already matches.
        /// </summary>
        private void ToggleLock(Player player)
        {
            if (player == null || !IsDeveloper(player)) return;
            if (_nview == null || !_nview.IsValid())
            {
                player.Message(MessageHud.MessageType.Center, "Runestone network data is not ready.");
                return;
            }
            bool next = !IsLocked();
            _nview.InvokeRPC(RpcSetLocked, next);
            player.Message(MessageHud.MessageType.Center, "Runestone lock change requested.");
        }

        /// <summary>
        /// Lock changes have no ward path. Only the owner's own local developer player or a sender
        /// verified as a remote admin is accepted, and the nearby check with radius 36 still
        /// applies first. The flag is written only when it differs from the current state.
        /// </summary>
        private void RPC_SetLocked(long sender, bool value)
        {
            Player player;
            if (!(_nview != null && _nview.IsValid() && _nview.IsOwner()) ||
                !NetworkInteractionGuard.TryResolveNearby(sender, transform.position, 36f, out player)) return;
            if ((player != Player.m_localPlayer || !IsDeveloper(player)) &&
                !NetworkInteractionGuard.IsVerifiedRemoteAdmin(sender)) return;
            ZDO zdo = _nview.GetZDO();
            if (zdo != null && IsLocked() != value) zdo.Set(ZdoLocked, value);
        }

        /// <summary>
        /// Client-side permission used by the hover hint, the shift-use gate and SetText.
        /// Developers bypass both the lock and the ward check. flashWard is passed on to the ward
        /// check: false for the hover text and true when acting. The owner's RPC checks apply their
        /// own rules separately.
        /// </summary>
        private bool CanEdit(Player player, bool flashWard)
        {
            if (player == null) return false;
            if (IsDeveloper(player)) return true;
            if (IsLocked()) return false;
            // This is intentionally the same public check path used by vanilla pieces.
            return PrivateArea.CheckAccess(transform.position, 0f, flashWard, false);
        }

        /// <summary>
        /// Either the left or the right key counts.
        /// </summary>
        private static bool IsShiftHeld()
        {
            return ZInput.GetKey(KeyCode.LeftShift, true) || ZInput.GetKey(KeyCode.RightShift, true);
        }

        private static bool IsAltHeld()
        {
            return ZInput.GetKey(KeyCode.LeftAlt, true) || ZInput.GetKey(KeyCode.RightAlt, true);
        }

        /// <summary>
        /// Depends only on global flags, not on the given player beyond the null check. It is true
        /// when debug mode is on, or when a static bool m_cheat or m_devcommands is true on
        /// Terminal or on the first loaded type named "Console". Each failed lookup gives false
        /// instead of throwing.
        /// </summary>
        private static bool IsDeveloper(Player player)
        {
            if (player == null) return false;
            if (Player.m_debugMode) return true;
            if (TryGetStaticBool(typeof(Terminal), "m_cheat") || TryGetStaticBool(typeof(Terminal), "m_devcommands")) return true;
            Type console = FindType("Console");
            return TryGetStaticBool(console, "m_cheat") || TryGetStaticBool(console, "m_devcommands");
        }

        /// <summary>
        /// Checks a static field first, then a static property, of either visibility, and reads it
        /// only if its type is exactly bool. A missing member, another type or any exception gives
        /// false.
        /// </summary>
        private static bool TryGetStaticBool(Type type, string name)
        {
            if (type == null || string.IsNullOrEmpty(name)) return false;
            try
            {
                FieldInfo field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (field != null && field.FieldType == typeof(bool)) return (bool)field.GetValue(null);
                PropertyInfo prop = type.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (prop != null && prop.PropertyType == typeof(bool)) return (bool)prop.GetValue(null, null);
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Scans the loaded assemblies in order and returns the first match. The name goes to
        /// Assembly.GetType as is, so "Console" only matches a type with that name and no
        /// namespace.
        /// </summary>
        private static Type FindType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName)) return null;
            try
            {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < assemblies.Length; ++i)
                {
                    Type type = assemblies[i].GetType(fullName, false);
                    if (type != null) return type;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Null becomes "", and without a Localization instance the text is returned unlocalized.
        /// </summary>
        private static string Localize(string text)
        {
            return Localization.instance == null ? (text ?? "") : Localization.instance.Localize(text ?? "");
        }

        /// <summary>
        /// Keeps the larger rune-body editor isolated to this script.
        /// Outer TextInput panel is resized; title editor and all normal TextInput callers keep their vanilla layout.
        /// </summary>
        private static class RuneStoneLargeTextInputLayout
        {
            /// <summary>
            /// All state is static, so one enlarged layout is shared by every stone at a time. The
            /// backups hold the panel's original rects, input settings and text style, captured on
            /// the first Apply after activation and put back by Restore. Restore then clears
            /// _owner, _textComponent and the created scrollbar.
            /// </summary>
            private static bool _active;
            private static TextInput _owner;
            private static RectBackup _panelBackup;
            private static RectBackup _topicBackup;
            private static RectBackup _fieldBackup;
            private static RectBackup _textAreaBackup;
            private static RectBackup _cancelBackup;
            private static RectBackup _okBackup;
            private static RectBackup _textBackup;
            private static TMPro.TMP_InputField.LineType _oldLineType;
            private static bool _oldRichText;
            private static float _oldScrollSensitivity;
            private static UnityEngine.UI.Scrollbar _oldVerticalScrollbar;
            private static TMPro.TMP_Text _textComponent;
            private static TMPro.TextWrappingModes _oldTextWrappingMode;
            private static TMPro.TextOverflowModes _oldOverflowMode;
            private static TMPro.TextAlignmentOptions _oldAlignment;
            private static float _oldFontSize;
            private static GameObject _createdScrollbarObject;

            /// <summary>
            /// Resizes the panel to a centered 1280x800 box with a 1180x70 topic bar, a 1120x520
            /// text field and two 260x60 buttons placed 170 left and right of center. It then
            /// switches the input to multiline plain text with a scrollbar. Children are looked up
            /// by name, and SetRect skips any that are missing. If another TextInput holds the
            /// layout, that one is restored first.
            /// </summary>
            public static void Apply(TextInput textInput)
            {
                if (textInput == null) return;
                if (_active && _owner != textInput) Restore(_owner);

                GameObject panel = FindPanel(textInput);
                if (panel == null)
                {
                    Debug.LogWarning("[BrivovelCustomRuneStone] TextInput panel not found. Large body editor was not applied.");
                    return;
                }

                Transform field = FindChildRecursive(panel.transform, "TextField");
                Transform textArea = FindChildRecursive(panel.transform, "Text Area");
                Transform topic = FindChildRecursive(panel.transform, "Topic");
                Transform cancel = FindChildRecursive(panel.transform, "Cancel");
                Transform ok = FindChildRecursive(panel.transform, "OK");

                RectTransform panelRt = panel.transform as RectTransform;
                RectTransform topicRt = topic as RectTransform;
                RectTransform fieldRt = field as RectTransform;
                RectTransform textAreaRt = textArea as RectTransform;
                RectTransform cancelRt = cancel as RectTransform;
                RectTransform okRt = ok as RectTransform;
                TMPro.TMP_InputField input = panel.GetComponentInChildren<TMPro.TMP_InputField>(true);
                TMPro.TMP_Text text = FindTMP(panel.transform, "TextField/Text Area/Text");
                RectTransform textRt = text != null ? text.transform as RectTransform : null;

                // Backups are taken only while inactive, so repeat calls keep the first, untouched
                // values rather than saving the enlarged ones.
                if (!_active)
                {
                    _owner = textInput;
                    _panelBackup = new RectBackup(panelRt);
                    _topicBackup = new RectBackup(topicRt);
                    _fieldBackup = new RectBackup(fieldRt);
                    _textAreaBackup = new RectBackup(textAreaRt);
                    _cancelBackup = new RectBackup(cancelRt);
                    _okBackup = new RectBackup(okRt);
                    _textBackup = new RectBackup(textRt);
                    if (input != null)
                    {
                        _oldLineType = input.lineType;
                        _oldRichText = input.richText;
                        _oldScrollSensitivity = input.scrollSensitivity;
                        _oldVerticalScrollbar = input.verticalScrollbar;
                    }
                    _textComponent = text;
                    if (_textComponent != null)
                    {
                        _oldTextWrappingMode = _textComponent.textWrappingMode;
                        _oldOverflowMode = _textComponent.overflowMode;
                        _oldAlignment = _textComponent.alignment;
                        _oldFontSize = _textComponent.fontSize;
                    }
                }

                _active = true;
                _owner = textInput;

                SetRect(panelRt,
                    new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                    Vector2.zero, new Vector2(1280f, 800f));

                SetRect(topicRt,
                    new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(0.5f, 1f),
                    new Vector2(0f, -42f), new Vector2(1180f, 70f));
                // The field center sits 28 above the panel center, leaving room below for the
                // buttons centered 55 above the bottom edge.
                SetRect(fieldRt,
                    new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f),
                    new Vector2(0f, 28f), new Vector2(1120f, 520f));
                // The stretched anchors make SetRect zero the offsets, and the insets are applied
                // right after. Inside the 1120x520 field this gives a text area of 1120-18-42 =
                // 1060 by 520-18-18 = 484.
                SetRect(textAreaRt,
                    Vector2.zero, Vector2.one, new Vector2(0.5f, 0.5f),
                    Vector2.zero, Vector2.zero);
                if (textAreaRt != null)
                {
                    textAreaRt.offsetMin = new Vector2(18f, 18f);
                    textAreaRt.offsetMax = new Vector2(-42f, -18f); // Leave a visible scrollbar gutter.
                }

                SetRect(cancelRt,
                    new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                    new Vector2(-170f, 55f), new Vector2(260f, 60f));
                SetRect(okRt,
                    new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(0.5f, 0f),
                    new Vector2(170f, 55f), new Vector2(260f, 60f));

                // Multiline plain-text editing with a vertical scrollbar beside the field.
                if (input != null)
                {
                    input.lineType = TMPro.TMP_InputField.LineType.MultiLineNewline;
                    input.richText = false;
                    input.scrollSensitivity = 65f;
                    // The scrollbar object is created once per activation and reused by later
                    // Apply calls. ActivateInputField then returns focus to the input.
                    UnityEngine.UI.Scrollbar scrollbar = EnsureScrollbar(fieldRt);
                    if (scrollbar != null) input.verticalScrollbar = scrollbar;
                    input.ActivateInputField();
                }

                if (text != null)
                {
                    // The text component is changed in place, which is why its style was saved
                    // above. Restore puts back wrapping, overflow, alignment and font size.
                    text.textWrappingMode = TMPro.TextWrappingModes.Normal;
                    text.overflowMode = TMPro.TextOverflowModes.Overflow;
                    text.alignment = TMPro.TextAlignmentOptions.TopLeft;
                    text.fontSize = 23f;
                    if (textRt != null)
                    {
                        // Zero offsets make the text fill the inset text area.
                        textRt.offsetMin = Vector2.zero;
                        textRt.offsetMax = Vector2.zero;
                    }
                }
            }

            public static void Update(TextInput textInput)
            {
                if (_active && !TextInput.IsVisible()) Restore(textInput);
            }

            /// <summary>
            /// Returns at once when nothing is applied, so it can be called freely when a prompt
            /// opens or closes. The given TextInput takes priority over the saved owner, and
            /// children are found again by name rather than kept. The input's original scrollbar
            /// reference is set back before the created scrollbar is destroyed, and all state
            /// resets even if no panel was found.
            /// </summary>
            public static void Restore(TextInput textInput)
            {
                if (!_active) return;
                TextInput owner = textInput != null ? textInput : _owner;
                if (owner != null)
                {
                    GameObject panel = FindPanel(owner);
                    if (panel != null)
                    {
                        _panelBackup.Restore(panel.transform as RectTransform);
                        _topicBackup.Restore(FindChildRecursive(panel.transform, "Topic") as RectTransform);
                        _fieldBackup.Restore(FindChildRecursive(panel.transform, "TextField") as RectTransform);
                        _textAreaBackup.Restore(FindChildRecursive(panel.transform, "Text Area") as RectTransform);
                        _cancelBackup.Restore(FindChildRecursive(panel.transform, "Cancel") as RectTransform);
                        _okBackup.Restore(FindChildRecursive(panel.transform, "OK") as RectTransform);

                        TMPro.TMP_InputField input = panel.GetComponentInChildren<TMPro.TMP_InputField>(true);
                        if (input != null)
                        {
                            input.lineType = _oldLineType;
                            input.richText = _oldRichText;
                            input.scrollSensitivity = _oldScrollSensitivity;
                            input.verticalScrollbar = _oldVerticalScrollbar;
                        }
                        if (_textComponent != null)
                        {
                            _textComponent.textWrappingMode = _oldTextWrappingMode;
                            _textComponent.overflowMode = _oldOverflowMode;
                            _textComponent.alignment = _oldAlignment;
                            _textComponent.fontSize = _oldFontSize;
                            _textBackup.Restore(_textComponent.transform as RectTransform);
                        }
                    }
                }
                if (_createdScrollbarObject != null) UnityEngine.Object.Destroy(_createdScrollbarObject);

                _createdScrollbarObject = null;
                _textComponent = null;
                _owner = null;
                _active = false;
            }

            /// <summary>
            /// Builds a scrollbar on the field's right edge. Pivot x 1 and anchored x -10 put its
            /// right edge 10 inside the field, and with width 18 it spans 10 to 28 from the right,
            /// inside the 42 gutter left by the text area. The y offsets inset it 18 at top and
            /// bottom to match the text area; they are set after the width, so only y changes.
            /// </summary>
            private static UnityEngine.UI.Scrollbar EnsureScrollbar(RectTransform fieldRt)
            {
                if (fieldRt == null) return null;
                if (_createdScrollbarObject != null) return _createdScrollbarObject.GetComponent<UnityEngine.UI.Scrollbar>();

                GameObject sb = new GameObject("BrivovelRuneStone_BodyScrollbar");
                sb.transform.SetParent(fieldRt, false);
                _createdScrollbarObject = sb;

                RectTransform sbRt = sb.AddComponent<RectTransform>();
                sbRt.anchorMin = new Vector2(1f, 0f);
                sbRt.anchorMax = new Vector2(1f, 1f);
                sbRt.pivot = new Vector2(1f, 0.5f);
                sbRt.anchoredPosition = new Vector2(-10f, 0f);
                sbRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 18f);
                sbRt.offsetMin = new Vector2(sbRt.offsetMin.x, 18f);
                sbRt.offsetMax = new Vector2(sbRt.offsetMax.x, -18f);

                UnityEngine.UI.Image bg = sb.AddComponent<UnityEngine.UI.Image>();
                bg.color = new Color(0f, 0f, 0f, 0.35f);
                // Top-to-bottom direction matches text scrolling downward. The child Sliding Area,
                // inset 2 on each side, holds the handle, and handleRect plus targetGraphic
                // connect that handle to the component.
                UnityEngine.UI.Scrollbar sbComp = sb.AddComponent<UnityEngine.UI.Scrollbar>();
                sbComp.direction = UnityEngine.UI.Scrollbar.Direction.TopToBottom;
                sbComp.size = 0.25f;

                GameObject slide = new GameObject("Sliding Area");
                slide.transform.SetParent(sb.transform, false);
                RectTransform slideRt = slide.AddComponent<RectTransform>();
                slideRt.anchorMin = Vector2.zero;
                slideRt.anchorMax = Vector2.one;
                slideRt.offsetMin = new Vector2(2f, 2f);
                slideRt.offsetMax = new Vector2(-2f, -2f);

                GameObject handle = new GameObject("Handle");
                handle.transform.SetParent(slide.transform, false);
                RectTransform handleRt = handle.AddComponent<RectTransform>();
                handleRt.anchorMin = Vector2.zero;
                handleRt.anchorMax = Vector2.one;
                handleRt.offsetMin = Vector2.zero;
                handleRt.offsetMax = Vector2.zero;
                UnityEngine.UI.Image handleImage = handle.AddComponent<UnityEngine.UI.Image>();
                handleImage.color = new Color(1f, 0.55f, 0.08f, 0.95f);
                sbComp.targetGraphic = handleImage;
                sbComp.handleRect = handleRt;

                return sbComp;
            }

            /// <summary>
            /// Prefers a direct child named "panel" or "Panel". Otherwise it walks up from the
            /// input field to the ancestor that is a direct child of the TextInput. If both fail,
            /// the TextInput object itself is used.
            /// </summary>
            private static GameObject FindPanel(TextInput textInput)
            {
                if (textInput == null) return null;
                Transform panel = textInput.transform.Find("panel");
                if (panel == null) panel = textInput.transform.Find("Panel");
                if (panel != null) return panel.gameObject;

                TMPro.TMP_InputField input = textInput.GetComponentInChildren<TMPro.TMP_InputField>(true);
                if (input != null)
                {
                    Transform t = input.transform;
                    while (t != null && t.parent != textInput.transform) t = t.parent;
                    if (t != null) return t.gameObject;
                }
                return textInput.gameObject;
            }

            /// <summary>
            /// Tries Transform.Find first, which is exact and also accepts paths. It then scans
            /// every descendant, inactive ones included, comparing names case-insensitively and
            /// returning the first hit. The scan also covers the root itself.
            /// </summary>
            private static Transform FindChildRecursive(Transform root, string name)
            {
                if (root == null || string.IsNullOrEmpty(name)) return null;
                Transform direct = root.Find(name);
                if (direct != null) return direct;
                Transform[] all = root.GetComponentsInChildren<Transform>(true);
                for (int i = 0; i < all.Length; ++i)
                    if (all[i] != null && string.Equals(all[i].name, name, StringComparison.OrdinalIgnoreCase))
                        return all[i];
                return null;
            }

            /// <summary>
            /// Falls back from the full path to its last segment, so "TextField/Text Area/Text"
            /// becomes "Text", searched anywhere below the root. A path ending in '/' is searched
            /// whole.
            /// </summary>
            private static TMPro.TMP_Text FindTMP(Transform root, string path)
            {
                if (root == null) return null;
                Transform t = root.Find(path);
                if (t != null) return t.GetComponent<TMPro.TMP_Text>();
                string name = path;
                int slash = path.LastIndexOf('/');
                if (slash >= 0 && slash + 1 < path.Length) name = path.Substring(slash + 1);
                Transform found = FindChildRecursive(root, name);
                return found != null ? found.GetComponent<TMPro.TMP_Text>() : null;
            }

            /// <summary>
            /// Point anchors, where min equals max, get an explicit size. Stretched anchors ignore
            /// the size argument and get zero offsets, so they fill the parent.
            /// </summary>
            private static void SetRect(RectTransform rt, Vector2 anchorMin, Vector2 anchorMax,
                Vector2 pivot, Vector2 anchoredPosition, Vector2 size)
            {
                if (rt == null) return;
                rt.anchorMin = anchorMin;
                rt.anchorMax = anchorMax;
                rt.pivot = pivot;
                rt.anchoredPosition = anchoredPosition;
                if (anchorMin == anchorMax)
                {
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
                }
                else
                {
                    rt.offsetMin = Vector2.zero;
                    rt.offsetMax = Vector2.zero;
                }
            }

            /// <summary>
            /// Snapshot of one RectTransform. A null rect gives an invalid backup, and so does a
            /// default-constructed one, so Restore on either does nothing. Size delta and both
            /// offsets are saved and written back together.
            /// </summary>
            private struct RectBackup
            {
                private readonly bool _valid;
                private readonly Vector2 _anchorMin;
                private readonly Vector2 _anchorMax;
                private readonly Vector2 _pivot;
                private readonly Vector2 _anchoredPosition;
                private readonly Vector2 _sizeDelta;
                private readonly Vector2 _offsetMin;
                private readonly Vector2 _offsetMax;
                private readonly Vector3 _localScale;
                public RectBackup(RectTransform rt)
                {
                    if (rt == null)
                    {
                        _valid = false;
                        _anchorMin = Vector2.zero;
                        _anchorMax = Vector2.zero;
                        _pivot = Vector2.zero;
                        _anchoredPosition = Vector2.zero;
                        _sizeDelta = Vector2.zero;
                        _offsetMin = Vector2.zero;
                        _offsetMax = Vector2.zero;
                        _localScale = Vector3.one;
                    }
                    else
                    {
                        _valid = true;
                        _anchorMin = rt.anchorMin;
                        _anchorMax = rt.anchorMax;
                        _pivot = rt.pivot;
                        _anchoredPosition = rt.anchoredPosition;
                        _sizeDelta = rt.sizeDelta;
                        _offsetMin = rt.offsetMin;
                        _offsetMax = rt.offsetMax;
                        _localScale = rt.localScale;
                    }
                }

                public void Restore(RectTransform rt)
                {
                    if (!_valid || rt == null) return;
                    rt.anchorMin = _anchorMin;
                    rt.anchorMax = _anchorMax;
                    rt.pivot = _pivot;
                    rt.anchoredPosition = _anchoredPosition;
                    rt.sizeDelta = _sizeDelta;
                    rt.offsetMin = _offsetMin;
                    rt.offsetMax = _offsetMax;
                    rt.localScale = _localScale;
                }
            }
        }

        /// <summary>
        /// None means no prompt is running: GetText returns "" and SetText ignores input in that
        /// state.
        /// </summary>
        private enum EditStage
        {
            None = 0,
            Title = 1,
            Text = 2
        }
    }
}
