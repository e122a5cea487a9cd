/*
 * Shows a Yes/No prompt for a pending sleep vote. It clones the background of a scene's
 * UnifiedPopup instead of calling that popup, and sends the chosen answer with the session id the
 * prompt was opened for. Present builds the clone once through TryCreate, fills in the text and
 * frees the cursor. Tick must run each frame so the prompt can answer on its own for combat, bed
 * or timeout. Respond hides the prompt before sending, so each opening sends at most one vote;
 * Hide restores the saved cursor state, and Reset destroys the clone so the next Present searches
 * again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Features
{
    /// <summary>
    /// Non-modal, local response to the server's pending sleep prompt. It clones
    /// the vanilla UnifiedPopup background, replaces the clone's button handlers
    /// and hides itself once answered.
    /// </summary>
    internal static class SleepVoteUiService
    {
        /// <summary>
        /// Cached clone root and its parts. TryCreate reuses them while all five are non-null and
        /// rebuilds otherwise.
        /// </summary>
        private static GameObject _root;
        private static Component _heading;
        private static Component _body;
        private static Button _accept;
        private static Button _decline;
        /// <summary>
        /// Deadline on the real-time clock, checked against Time.realtimeSinceStartup in Tick.
        /// </summary>
        private static float _until;
        private static int _session;
        private static bool _showing;
        /// <summary>
        /// Earliest real time at which TryCreate may scan scene objects again; Reset sets it back
        /// to zero.
        /// </summary>
        private static float _nextLookup;

        // Captured at Present, restored at Hide, so the cursor state the game
        // had before the vote is put back afterwards.
        private static CursorLockMode _oldLockMode;
        private static bool _oldCursorVisible;

        /// <summary>
        /// Also requires the root to exist and be active, so a missing or inactive root reads as
        /// not showing and Tick and Respond do nothing.
        /// </summary>
        internal static bool Visible => _showing && _root != null && _root.activeSelf;

        internal static void Present(int session, float seconds, float shiftSeconds)
        {
            // Hide runs first, so a prompt that is already open puts the cursor back before the
            // new state is captured below.
            Hide();
            _session = session;
            // Clamped to at least one second, e.g. seconds 0 gives a deadline one second away.
            _until = Time.realtimeSinceStartup + Mathf.Max(1f, seconds);
            if (!TryCreate()) {
                ModLog.WarningOnce("norlazo-sleep-popup-unavailable",
                    "ShareSleep: vanilla UnifiedPopup assets unavailable; vote is non-modal and will default to Yes if safe.");
                return;
            }
            SetText(_heading, "SLEEP VOTE");
            var day = EnvMan.instance != null ? EnvMan.instance.m_dayLengthSec : 0f;
            // Converts real seconds of shift into in-game hours, e.g. shiftSeconds 900 with a
            // 1800-second day gives 12, printed as "12" by the "0.#" format; with no EnvMan or a
            // zero day length, the generic sentence is used instead.
            var hours = day > 0f ? shiftSeconds / day * 24f : 0f;
            SetText(_body, day > 0f
                ? "Advance time by " + hours.ToString("0.#", CultureInfo.CurrentCulture) + " in-game hours?"
                : "Advance world time by the configured night length?");
            _root.SetActive(true);
            // Moving the host to last sibling draws it above the other children of the shared
            // parent.
            _root.transform.SetAsLastSibling();
            // Capture before unlocking so Hide() can put back exactly the
            // state the game had.
            _oldLockMode = Cursor.lockState;
            _oldCursorVisible = Cursor.visible;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            _showing = true;
        }

        private static bool TryCreate()
        {
            if (_root != null && _heading != null && _body != null && _accept != null && _decline != null) return true;
            // Failed lookups repeat at most every two seconds, because FindObjectsOfTypeAll walks
            // every loaded Transform.
            if (Time.realtimeSinceStartup < _nextLookup) return false;
            _nextLookup = Time.realtimeSinceStartup + 2f;
            Transform sourcePopup = null;
            foreach (Transform candidate in Resources.FindObjectsOfTypeAll<Transform>()) {
                if (candidate == null || candidate.name != "UnifiedPopup" || !candidate.gameObject.scene.IsValid()) continue;
                if (candidate.Find("PopupBlockingBackground/Popup") == null) continue;
                // scene.IsValid skips objects that are not in a scene. An active candidate
                // replaces any earlier pick, so the last active match wins, and otherwise the
                // first valid match is kept.
                if (sourcePopup == null || candidate.gameObject.activeInHierarchy) sourcePopup = candidate;
            }
            if (sourcePopup == null) return false;
            var source = sourcePopup.Find("PopupBlockingBackground");
            var host = new GameObject("NORLAZO_ShareSleepPopup", typeof(RectTransform));
            // Created inactive so nothing shows until Present activates it; the anchors and
            // offsets below stretch it over the whole parent.
            host.SetActive(false);
            host.transform.SetParent(sourcePopup.parent, false);
            var hostRect = host.GetComponent<RectTransform>();
            hostRect.anchorMin = Vector2.zero; hostRect.anchorMax = Vector2.one;
            hostRect.offsetMin = Vector2.zero; hostRect.offsetMax = Vector2.zero;

            // Clone the asset background, never UnifiedPopup.Show().
            var background = UnityEngine.Object.Instantiate(source.gameObject, host.transform, false);
            background.name = "PopupBlockingBackground";
            background.SetActive(true);
            // Disabling the popup's own scripts in the clone keeps them from driving or hiding it.
            foreach (var behaviour in background.GetComponentsInChildren<MonoBehaviour>(true)) {
                var type = behaviour.GetType().Name;
                if (type == "UnifiedPopup" || type == "DialogWindow") behaviour.enabled = false;
            }
            // Input fields in the clone are disabled and hidden.
            foreach (var input in background.GetComponentsInChildren<TMP_InputField>(true)) {
                input.interactable = false;
                input.gameObject.SetActive(false);
            }
            foreach (var input in background.GetComponentsInChildren<InputField>(true)) {
                input.interactable = false;
                input.gameObject.SetActive(false);
            }
            var popup = background.transform.Find("Popup");
            if (popup != null) popup.gameObject.SetActive(true);
            _heading = popup != null ? FindText(popup, "HeaderText") : null;
            _body = popup != null ? FindText(popup, "BodyText") : null;
            // Binary vote only: Yes and No.
            var buttons = background.GetComponentsInChildren<Button>(true);
            // Left-to-right order gives the fallback meaning, e.g. with buttons at x 100, 400 and
            // 700, the one at 100 becomes No and the one at 700 becomes Yes.
            Array.Sort(buttons, (a, b) => a.transform.position.x.CompareTo(b.transform.position.x));
            if (_heading == null || _body == null || buttons.Length < 2) {
                UnityEngine.Object.Destroy(host); _heading = null; _body = null; return false;
            }
            // Resolve references from the source popup object, then locate the
            // object at the same transform path in the clone.
            _decline = ResolveSemanticButton(sourcePopup, source, background.transform, "buttonLeft");
            _accept = ResolveSemanticButton(sourcePopup, source, background.transform, "buttonRight");
            // Falls back to position order when either lookup fails or both resolve to the same
            // button.
            if (_decline == null || _accept == null || _decline == _accept) {
                _decline = buttons[0];
                _accept = buttons[buttons.Length - 1];
            }
            if (_decline == _accept) {
                UnityEngine.Object.Destroy(host); _body = null; _heading = null; return false;
            }
            foreach (var button in buttons) {
                // A fresh click event drops every listener copied from the source, so only Respond
                // is wired, and any button other than the two chosen is hidden.
                button.onClick = new Button.ButtonClickedEvent();
                button.gameObject.SetActive(button == _accept || button == _decline);
            }
            SetButtonText(_decline, "NO");
            SetButtonText(_accept, "YES");
            _decline.onClick.AddListener(() => Respond(false));
            _accept.onClick.AddListener(() => Respond(true));
            _root = host;
            return true;
        }

        /// <summary>
        /// Reads the named Button field from the source UnifiedPopup by reflection, builds that
        /// button's path relative to the source background, and returns the Button at the same path
        /// in the clone; it returns null if any step finds nothing.
        /// </summary>
        private static Button ResolveSemanticButton(Transform popupSource, Transform sourceBackground,
                                                    Transform clonedBackground, string fieldName)
        {
            var popup = popupSource != null ? popupSource.GetComponent("UnifiedPopup") : null;
            if (popup == null || sourceBackground == null || clonedBackground == null) return null;
            var field = AccessTools.Field(popup.GetType(), fieldName);
            var source = field != null ? field.GetValue(popup) as Button : null;
            if (source == null || !source.transform.IsChildOf(sourceBackground)) return null;
            var pathParts = new List<string>(8);
            // Walks upward collecting names, e.g. a button at PopupBlockingBackground/Popup/Left
            // yields the parts Left and Popup, reversed below into "Popup/Left".
            for (var current = source.transform; current != null && current != sourceBackground; current = current.parent)
                pathParts.Add(current.name);
            // Empty when the field points at the background itself, which IsChildOf also accepts.
            if (pathParts.Count == 0) return null;
            pathParts.Reverse();
            var replacement = clonedBackground.Find(string.Join("/", pathParts.ToArray()));
            return replacement != null ? replacement.GetComponent<Button>() : null;
        }

        /// <summary>
        /// Prefers a TextMeshPro label and falls back to legacy UI Text; returns null when the
        /// child is missing.
        /// </summary>
        private static Component FindText(Transform parent, string name)
        {
            var t = parent.Find(name);
            if (t == null) return null;
            var tmp = t.GetComponent<TMP_Text>();
            return tmp != null ? (Component)tmp : t.GetComponent<Text>();
        }

        private static void SetText(Component label, string value)
        {
            if (label is TMP_Text tmp) tmp.text = value;
            else if (label is Text text) text.text = value;
        }

        /// <summary>
        /// Searches inactive children too, TMP first, so labels under hidden objects are still set.
        /// </summary>
        private static void SetButtonText(Button button, string value)
        {
            var tmp = button.GetComponentInChildren<TMP_Text>(true);
            if (tmp != null) { tmp.text = value; return; }
            var text = button.GetComponentInChildren<Text>(true);
            if (text != null) text.text = value;
        }

        private static void Respond(bool answer)
        {
            // The Visible check, with Hide before SendVote, means a second click or a later Tick
            // cannot send a second vote for the same opening.
            if (!Visible) return;
            var session = _session;
            Hide();
            ShareSleepService.SendVote(session, answer);
        }

        /// <summary>
        /// Checks run in this order: a missing local player or combat answers No, being in bed
        /// answers Yes, an expired deadline answers Yes, and otherwise the prompt stays open and
        /// its countdown updates.
        /// </summary>
        internal static void Tick()
        {
            if (!Visible) return;
            var local = Player.m_localPlayer;
            if (local == null || ShareSleepService.LocalCombat()) Respond(false);
            else if (local.InBed()) Respond(true);
            else {
                var remaining = _until - Time.realtimeSinceStartup;
                if (remaining <= 0f) Respond(true); // timeout defaults to Yes
                else {
                    // Re-assert the cursor every tick while the popup is open.
                    if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
                    if (!Cursor.visible) Cursor.visible = true;
                    // Rounded up, e.g. 4.2 seconds left shows "(5s)".
                    if (_heading != null) SetText(_heading, "SLEEP VOTE  (" + Mathf.CeilToInt(remaining) + "s)");
                }
            }
        }

        internal static void Hide()
        {
            // The cursor is restored only when a prompt was showing, so repeated Hide calls leave
            // the cursor alone.
            if (_showing) {
                Cursor.lockState = _oldLockMode;
                Cursor.visible = _oldCursorVisible;
            }
            _showing = false;
            if (_root != null) _root.SetActive(false);
        }

        internal static void Reset()
        {
            Hide();
            if (_root != null) UnityEngine.Object.Destroy(_root);
            // Clearing _nextLookup lets the next Present search at once instead of waiting out the
            // throttle.
            _root = null; _heading = null; _body = null; _accept = null; _decline = null; _nextLookup = 0f;
        }
    }
}
