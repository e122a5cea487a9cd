/*
 * A map-marker object with three ways to use it. A plain use adds a named pin at stored X/Z
 * coordinates to the local minimap. Shift+use runs a two-step text editor, first for the title and
 * then for the coordinates. Alt+use lets a developer toggle a lock. Title, coordinates, configured
 * and locked flags live in the object's shared ZDO; interaction code only reads them and sends
 * edit requests over three RPCs registered on the parent ZNetView, whose handlers write only on
 * the ZDO owner after checking sender distance and permissions. The editor's progress is local per
 * instance and advances through EditStage, each dialog being opened one frame later by a
 * coroutine.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using Brivovel.Core.Networking;
using UnityEngine;

namespace Brivovel.Features.Exploration
{
    /// <summary>
    /// Visual clone of Valheim.Vegvisir.
    /// Uses a normal ZNetView prefab plus dedicated RPC methods; no custom ZDO serializer is required.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class BrivovelCustomVegvisir : MonoBehaviour, Hoverable, Interactable, TextReceiver
    {
        /// <summary>
        /// ZDO keys for the shared state; renaming any of them leaves values already stored under
        /// the old key unread.
        /// </summary>
        private const string ZdoTitle = "brivovel_customveg_title_v1";
        private const string ZdoX = "brivovel_customveg_x_v1";
        private const string ZdoZ = "brivovel_customveg_z_v1";
        private const string ZdoConfigured = "brivovel_customveg_configured_v1";
        private const string ZdoLocked = "brivovel_customveg_locked_v1";

        /// <summary>
        /// Handlers are registered and invoked by these exact strings, so both sides must use the
        /// same names.
        /// </summary>
        private const string RpcSetTitle = "BCVG_SetTitle_v1";
        private const string RpcSetCoordinates = "BCVG_SetCoordinates_v1";
        private const string RpcSetLocked = "BCVG_SetLocked_v1";

        /// <summary>
        /// Passed to NetworkInteractionGuard.TryResolveNearby as the maximum distance between the
        /// RPC sender and this object.
        /// </summary>
        private const float MaximumInteractionDistance = 36f;

        private ZNetView _nview;
        /// <summary>
        /// Set only after all three registrations succeed, so RegisterRpcs can be called from both
        /// Start and Interact without registering twice, and a failed attempt is retried later.
        /// </summary>
        private bool _rpcRegistered;
        /// <summary>
        /// Local, unsynced position in the edit flow; None means no dialog is in progress and
        /// SetText ignores callbacks.
        /// </summary>
        private EditStage _editStage;

        [Header("Display")]
        public string m_name = "$piece_vegvisir";
        public string m_defaultPinTitle = "Custom marker";

        [Header("Text input limits")]
        public int m_titleCharacterLimit = 256;
        public int m_coordinatesCharacterLimit = 128;

        [Header("Hover actions")]
        public string m_useAction = "Mark on map";
        public string m_editAction = "Edit";
        public string m_lockAction = "Lock";
        public string m_unlockAction = "Unlock";
        public string m_notConfiguredText = "Not configured";

        private void Awake()
        {
            // Searches this object and its parents, so the script may sit on a child of the
            // networked root.
            _nview = GetComponentInParent<ZNetView>();
            if (_nview == null)
            {
                Debug.LogError("[BrivovelCustomVegvisir] Missing ZNetView on prefab " + gameObject.name);
                // Disabling the component keeps Start, and with it RPC registration, from running
                // without a view.
                enabled = false;
            }
        }

        private void Start()
        {
            RegisterRpcs();
        }

        private void RegisterRpcs()
        {
            if (_rpcRegistered || _nview == null)
                return;

            try
            {
                _nview.Register<string>(RpcSetTitle, RPC_SetTitle);
                _nview.Register<float, float>(RpcSetCoordinates, RPC_SetCoordinates);
                _nview.Register<bool>(RpcSetLocked, RPC_SetLocked);
                _rpcRegistered = true;
            }
            catch (Exception e)
            {
                Debug.LogError("[BrivovelCustomVegvisir] Could not register RPCs on " + gameObject.name + ". Ensure only one BrivovelCustomVegvisir is attached to this ZNetView.\n" + e);
            }
        }

        private ZDO GetZdo()
        {
            // Returns null while the view is missing or not yet valid; each getter below then
            // falls back to a local default.
            return _nview != null && _nview.IsValid() ? _nview.GetZDO() : null;
        }

        public string GetPinTitle()
        {
            ZDO zdo = GetZdo();
            // Both branches fall back to m_defaultPinTitle, and to an empty string if that field
            // is null.
            return zdo != null ? zdo.GetString(ZdoTitle, m_defaultPinTitle ?? string.Empty) : m_defaultPinTitle ?? string.Empty;
        }

        public bool IsConfigured()
        {
            ZDO zdo = GetZdo();
            // Without a readable ZDO the marker counts as not configured, and IsLocked likewise
            // reports unlocked.
            return zdo != null && zdo.GetBool(ZdoConfigured, false);
        }

        public bool IsLocked()
        {
            ZDO zdo = GetZdo();
            return zdo != null && zdo.GetBool(ZdoLocked, false);
        }

        public float GetX()
        {
            ZDO zdo = GetZdo();
            // Before coordinates are stored, or without a ZDO, the target is the object's own
            // world position; the same holds for Z below.
            return zdo != null ? zdo.GetFloat(ZdoX, transform.position.x) : transform.position.x;
        }

        public float GetZ()
        {
            ZDO zdo = GetZdo();
            return zdo != null ? zdo.GetFloat(ZdoZ, transform.position.z) : transform.position.z;
        }

        public string GetHoverName()
        {
            return Localize(m_name);
        }

        public float GetHoverOffset()
        {
            return 0f;
        }

        public string GetHoverText()
        {
            StringBuilder sb = new StringBuilder(224);
            // m_name is appended unlocalized because the whole string, including the $KEY_Use
            // tokens, goes through Localize at the end.
            sb.Append(m_name);

            sb.Append("\n[<color=yellow><b>$KEY_Use</b></color>] ");
            sb.Append(m_useAction);

            if (!IsConfigured())
            {
                sb.Append("\n<color=#aaaaaa>");
                sb.Append(m_notConfiguredText);
                sb.Append("</color>");
            }

            Player player = Player.m_localPlayer;
            // Developer status comes from this process's flags, so the Alt hint reflects only this
            // client's mode.
            bool developer = IsDeveloper(player);

            // flashWard is false here, unlike the interactive paths, which pass true.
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

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // Held interaction is declined, so only discrete presses trigger use, edit or lock.
            if (hold)
                return false;

            Player player = user as Player;
            if (player == null)
                return false;

            // Retries registration in case Start has not run yet or an earlier attempt failed.
            RegisterRpcs();

            // Alt takes priority over Shift; a non-developer holding Alt falls through to the
            // Shift or plain-use branches.
            if (IsAltHeld() && IsDeveloper(player))
            {
                ToggleLock(player);
                return true;
            }

            if (IsShiftHeld())
            {
                if (!CanEdit(player, true))
                {
                    // The refusal is shown and the interaction is still reported as handled.
                    player.Message(MessageHud.MessageType.Center, IsLocked() ? "This vegvisir is locked." : "$piece_noaccess");
                    return true;
                }

                BeginEdit(player);
                return true;
            }

            UseMarker(player);
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            return false;
        }

        private void UseMarker(Player player)
        {
            // An unconfigured marker adds no pin, since GetX and GetZ would only return the
            // object's own position.
            if (!IsConfigured())
            {
                player.Message(MessageHud.MessageType.Center, "This vegvisir has not been configured yet.");
                return;
            }

            if (Minimap.instance == null)
            {
                player.Message(MessageHud.MessageType.Center, "Map is not available.");
                return;
            }

            string title = GetPinTitle();
            if (string.IsNullOrEmpty(title))
                title = m_defaultPinTitle ?? "Custom marker";

            // Height is set to zero; HasMatchingPin also ignores height when comparing positions.
            Vector3 pos = new Vector3(GetX(), 0f, GetZ());
            // Repeated use does not stack pins: a Boss pin with the same title within one unit
            // counts as already discovered.
            if (HasMatchingPin(pos, title))
            {
                player.Message(MessageHud.MessageType.Center, "Map marker already discovered: " + title);
                return;
            }

            // The type here must match the one HasMatchingPin filters on, or deduplication stops
            // finding these pins.
            Minimap.instance.AddPin(pos, Minimap.PinType.Boss, title, true, false, 0L, default(Splatform.PlatformUserID));
            player.Message(MessageHud.MessageType.Center, "Map marker discovered: " + title);

            // Focusing the map runs after the pin is added, and its failures are caught inside, so
            // the pin and message stay.
            TryShowPointOnMap(pos);
        }

        private static void TryShowPointOnMap(Vector3 position)
        {
            if (Minimap.instance == null)
                return;

            try
            {
                // Do not re-enable the map if a server/world disabled it with the "nomap" global key.
                if (ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey("nomap"))
                    return;

                // Found by reflection with any visibility and a single Vector3 parameter, so a
                // missing or changed method only skips the focus step.
                MethodInfo showPoint = typeof(Minimap).GetMethod(
                    "ShowPointOnMap",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null,
                    new Type[] { typeof(Vector3) },
                    null);

                if (showPoint != null)
                {
                    showPoint.Invoke(Minimap.instance, new object[] { position });
                    return;
                }

                Debug.LogWarning("[BrivovelCustomVegvisir] Minimap.ShowPointOnMap(Vector3) was not found; pin was added but map focus was skipped.");
            }
            catch (Exception e)
            {
                // Also catches exceptions thrown inside ShowPointOnMap itself, which reflection
                // surfaces wrapped in another exception.
                Debug.LogWarning("[BrivovelCustomVegvisir] Could not open/focus the map safely: " + e.GetType().Name + ": " + e.Message);
            }
        }

        private static bool HasMatchingPin(Vector3 position, string title)
        {
            Minimap map = Minimap.instance;
            if (map == null || map.m_pins == null)
                return false;

            for (int i = 0; i < map.m_pins.Count; i++)
            {
                Minimap.PinData pin = map.m_pins[i];
                if (pin == null || pin.m_type != Minimap.PinType.Boss)
                    continue;

                if (!string.Equals(pin.m_name, title, StringComparison.Ordinal))
                    continue;

                Vector3 delta = pin.m_pos - position;
                delta.y = 0f;
                // Compares squared horizontal distance against 1, so within one world unit; e.g. a
                // pin offset by (0.6, 5, 0.8) gives 0.36 + 0.64 = 1.0 and still matches.
                if (delta.sqrMagnitude <= 1.0f)
                    return true;
            }

            return false;
        }

        private void BeginEdit(Player player)
        {
            if (TextInput.instance == null)
            {
                player.Message(MessageHud.MessageType.Center, "Text input is not available.");
                return;
            }

            // Editing always starts at the title; SetText then moves on to Coordinates.
            _editStage = EditStage.Title;
            ScheduleEditor();
        }

        private void ScheduleEditor()
        {
            if (_editStage == EditStage.None)
                return;

            // Deferred through a coroutine so the dialog is requested after the current Interact
            // or SetText call has returned, including when SetText opens the next stage from
            // inside the dialog's own callback.
            StartCoroutine(OpenEditorNextFrame());
        }

        private IEnumerator OpenEditorNextFrame()
        {
            // Open the dialog one frame later.
            yield return null;

            // Re-checked after the wait, because the stage may have been reset or the text input
            // gone during that frame.
            if (_editStage == EditStage.None || TextInput.instance == null)
                yield break;

            if (_editStage == EditStage.Title)
            {
                // Limits below 1 are raised to 1, so the dialog always accepts some input.
                TextInput.instance.RequestText(this, "Map pin title", Mathf.Max(1, m_titleCharacterLimit));
            }
            else if (_editStage == EditStage.Coordinates)
            {
                TextInput.instance.RequestText(this, "Coordinates X,Z  (example: 222.33,4456.44)", Mathf.Max(1, m_coordinatesCharacterLimit));
            }
        }

        /// <summary>
        /// Returns the current value for whichever stage is open: the stored title or the formatted
        /// coordinates.
        /// </summary>
        public string GetText()
        {
            switch (_editStage)
            {
                case EditStage.Title:
                    return GetPinTitle();
                case EditStage.Coordinates:
                    return GetCoordinatesText();
                default:
                    return string.Empty;
            }
        }

        public void SetText(string text)
        {
            Player player = Player.m_localPlayer;
            if (player == null || _editStage == EditStage.None)
                return;

            // Permissions are checked again on submit, because lock or ward access may have
            // changed while the dialog was open; a refusal ends the whole edit.
            if (!CanEdit(player, true))
            {
                _editStage = EditStage.None;
                player.Message(MessageHud.MessageType.Center, IsLocked() ? "This vegvisir is locked." : "$piece_noaccess");
                return;
            }

            if (_editStage == EditStage.Title)
            {
                // The title request goes out before the coordinates step, so it does not depend on
                // valid coordinates being entered afterwards.
                RequestSetTitle(text ?? string.Empty);

                // Continue into coordinates.
                _editStage = EditStage.Coordinates;
                ScheduleEditor();
            }
            else if (_editStage == EditStage.Coordinates)
            {
                float x;
                float z;
                if (!TryParseCoordinates(text, out x, out z))
                {
                    player.Message(MessageHud.MessageType.Center, "Invalid coordinates. Use X,Z, for example: 222.33,4456.44");
                    // Invalid input keeps the Coordinates stage and reopens the same dialog.
                    ScheduleEditor();
                    return;
                }

                RequestSetCoordinates(x, z);
                _editStage = EditStage.None;
                // Reports the requested values; the owner may still reject the RPC, leaving the
                // stored coordinates unchanged.
                player.Message(MessageHud.MessageType.Center, "Vegvisir updated: " + FormatCoordinates(x, z));
            }
        }

        private string GetCoordinatesText()
        {
            // A configured marker shows its stored target; otherwise the object's own position is
            // offered as a starting point.
            if (IsConfigured())
                return FormatCoordinates(GetX(), GetZ());

            // If not configured, propose the vegvisir's current map coordinates
            // as the initial value in the editor.
            return FormatCoordinates(transform.position.x, transform.position.z);
        }

        private static string FormatCoordinates(float x, float z)
        {
            // Invariant culture with at most two decimals: 222.333 and 4456 become "222.33,4456",
            // which TryParseCoordinates reads back.
            return x.ToString("0.##", CultureInfo.InvariantCulture) + "," + z.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static bool TryParseCoordinates(string input, out float x, out float z)
        {
            x = 0f;
            z = 0f;

            if (string.IsNullOrWhiteSpace(input))
                return false;

            // Separator choice, in order: a semicolon anywhere wins; otherwise commas if they give
            // exactly two parts; otherwise spaces or tabs. E.g. "1,5 2,5" splits on commas into
            // three parts, so whitespace is used, giving "1,5" and "2,5", which
            // TryParseCoordinateNumber reads as 1.5 and 2.5.
            string normalized = input.Trim();
            string[] parts = null;

            if (normalized.IndexOf(';') >= 0)
            {
                parts = normalized.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                string[] commaParts = normalized.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (commaParts.Length == 2)
                {
                    parts = commaParts;
                }
                else
                {
                    parts = normalized.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }

            // Empty entries are dropped, so "1;;2" still gives two parts, while three or more
            // values fail.
            if (parts == null || parts.Length != 2)
                return false;

            if (!TryParseCoordinateNumber(parts[0], out x))
                return false;

            if (!TryParseCoordinateNumber(parts[1], out z))
                return false;

            // Rejects NaN and infinity, which the Float number style accepts as text such as
            // "NaN".
            return !float.IsNaN(x) && !float.IsInfinity(x) && !float.IsNaN(z) && !float.IsInfinity(z);
        }

        private static bool TryParseCoordinateNumber(string input, out float value)
        {
            value = 0f;

            if (string.IsNullOrWhiteSpace(input))
                return false;

            string text = input.Trim();

            // The Float style has no thousands separator, so "222,33" fails here instead of being
            // read as 22233.
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return true;

            // A comma is taken as the decimal mark only when no dot is present: "222,33" becomes
            // 222.33, while "1,234.5" is rejected.
            if (text.IndexOf(',') >= 0 && text.IndexOf('.') < 0)
            {
                string normalized = text.Replace(',', '.');
                return float.TryParse(normalized, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            }

            return false;
        }

        private void RequestSetTitle(string value)
        {
            if (_nview == null || !_nview.IsValid())
                return;

            // Nothing is written locally; the title changes only once the handler accepts it on
            // the owner.
            _nview.InvokeRPC(RpcSetTitle, new object[] { value ?? string.Empty });
        }

        private void RequestSetCoordinates(float x, float z)
        {
            if (_nview == null || !_nview.IsValid())
                return;

            _nview.InvokeRPC(RpcSetCoordinates, new object[] { x, z });
        }

        private bool CanApplyRemoteEdit(long sender, out ZDO zdo)
        {
            zdo = null;

            // Only the ZDO owner applies changes.
            if (_nview == null || !_nview.IsValid() || !_nview.IsOwner())
                return false;
            if (!NetworkInteractionGuard.TryResolveNearby(sender, transform.position, MaximumInteractionDistance, out Player remotePlayer))
                return false;

            // IsDeveloper reads this process's flags, so it vouches only for a sender who is the
            // local player; remote senders need the verified-admin check instead.
            bool developer = remotePlayer == Player.m_localPlayer && IsDeveloper(remotePlayer);
            // Developers and verified admins bypass both the lock and ward access.
            if (!developer && !NetworkInteractionGuard.IsVerifiedRemoteAdmin(sender))
            {
                // A normal player may edit only when access is allowed at the sender position.
                if (IsLocked() || !NetworkInteractionGuard.HasWardAccess(remotePlayer, transform.position))
                    return false;
            }

            zdo = _nview.GetZDO();
            return zdo != null;
        }

        private void RPC_SetTitle(long sender, string value)
        {
            // The cap is clamped to 1..4096, so a zero or huge setting still leaves a bound; with
            // the default 256, a 300-character title is ignored, as is null, before any permission
            // work.
            if (value == null || value.Length > Mathf.Clamp(m_titleCharacterLimit, 1, 4096))
                return;

            ZDO zdo;
            if (!CanApplyRemoteEdit(sender, out zdo))
                return;

            // Writes only on change, avoiding a redundant ZDO update.
            if (zdo.GetString(ZdoTitle, m_defaultPinTitle ?? string.Empty) != value)
                zdo.Set(ZdoTitle, value);
        }

        private void RPC_SetCoordinates(long sender, float x, float z)
        {
            // Non-finite values are refused here too, since RPC arguments need not have passed
            // TryParseCoordinates.
            if (float.IsNaN(x) || float.IsInfinity(x) || float.IsNaN(z) || float.IsInfinity(z))
                return;

            ZDO zdo;
            if (!CanApplyRemoteEdit(sender, out zdo))
                return;

            bool wasConfigured = zdo.GetBool(ZdoConfigured, false);
            // Before the first configuration both axes are written unconditionally: GetFloat falls
            // back to the object's position, so a target equal to that position would otherwise
            // look unchanged and never be stored.
            if (!wasConfigured || zdo.GetFloat(ZdoX, transform.position.x) != x)
                zdo.Set(ZdoX, x);
            if (!wasConfigured || zdo.GetFloat(ZdoZ, transform.position.z) != z)
                zdo.Set(ZdoZ, z);
            // Configured is set only after both coordinates have been written.
            if (!wasConfigured)
                zdo.Set(ZdoConfigured, true);
        }

        private void ToggleLock(Player player)
        {
            if (player == null || !IsDeveloper(player))
                return;
            if (_nview == null || !_nview.IsValid())
            {
                player.Message(MessageHud.MessageType.Center, "Vegvisir network data is not ready.");
                return;
            }

            // The requested value is the inverse of the lock state this client currently sees.
            bool value = !IsLocked();

            // The RPC handler is registered on every client and executed on the
            // ZDO owner; it is not called locally here.
            _nview.InvokeRPC(RpcSetLocked, new object[] { value });

            // The message only confirms the request; the owner applies it only if the sender
            // passes RPC_SetLocked's checks.
            player.Message(MessageHud.MessageType.Center, "Vegvisir lock change requested.");
        }

        private void RPC_SetLocked(long sender, bool value)
        {
            // Same owner and distance checks as CanApplyRemoteEdit, but with no ward path: only a
            // local developer or a verified admin may change the lock.
            if (_nview == null || !_nview.IsValid() || !_nview.IsOwner())
                return;
            if (!NetworkInteractionGuard.TryResolveNearby(sender, transform.position, MaximumInteractionDistance, out Player remotePlayer))
                return;

            bool developer = remotePlayer == Player.m_localPlayer && IsDeveloper(remotePlayer);
            if (!developer && !NetworkInteractionGuard.IsVerifiedRemoteAdmin(sender))
                return;

            ZDO zdo = _nview.GetZDO();
            // Written only when it differs from the current state.
            if (zdo != null && IsLocked() != value)
                zdo.Set(ZdoLocked, value);
        }

        private bool CanEdit(Player player, bool flashWard)
        {
            if (player == null)
                return false;

            // Developer mode may always change the Alt state and may edit independently of ward access.
            // A locked vegvisir is still not editable by normal players, even inside a private ward.
            if (IsDeveloper(player))
                return true;

            if (IsLocked())
                return false;

            // Ward access is checked at the marker's own position with zero radius, with flashWard
            // passed through.
            return PrivateArea.CheckAccess(transform.position, 0f, flashWard, false);
        }

        private static bool IsShiftHeld()
        {
            // Either Shift key counts, and IsAltHeld treats both Alt keys the same way.
            return ZInput.GetKey(KeyCode.LeftShift, true) || ZInput.GetKey(KeyCode.RightShift, true);
        }

        private static bool IsAltHeld()
        {
            return ZInput.GetKey(KeyCode.LeftAlt, true) || ZInput.GetKey(KeyCode.RightAlt, true);
        }

        private static bool IsDeveloper(Player player)
        {
            if (player == null)
                return false;

            // Valheim's global cheat/dev command flags are represented in different
            // build-facing forms across Assembly-CSharp revisions.  Resolve them
            // by name rather than depending on a field being public in one
            // particular reference snapshot.
            if (Player.m_debugMode)
                return true;
            // Each lookup reads a static bool field or property by name; a missing member counts
            // as false.
            if (TryGetStaticBool(typeof(Terminal), "m_cheat") || TryGetStaticBool(typeof(Terminal), "m_devcommands"))
                return true;

            // Looked up by the bare name "Console", so only a type with that exact full name
            // matches, not System.Console.
            Type consoleType = FindType("Console");
            return TryGetStaticBool(consoleType, "m_cheat") || TryGetStaticBool(consoleType, "m_devcommands");
        }

        private static bool TryGetStaticBool(Type type, string name)
        {
            if (type == null || string.IsNullOrEmpty(name))
                return false;

            try
            {
                FieldInfo field = type.GetField(name,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                // Only members of exact type bool are read; anything else falls through to the
                // property check and then to false.
                if (field != null && field.FieldType == typeof(bool))
                    return (bool)field.GetValue(null);

                PropertyInfo property = type.GetProperty(name,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                if (property != null && property.PropertyType == typeof(bool))
                    return (bool)property.GetValue(null, null);
            }
            catch
            {
                // Platform stripping or a vanilla assembly change must not break ordinary interaction.
            }

            return false;
        }

        private static Type FindType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
                return null;

            try
            {
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                for (int i = 0; i < assemblies.Length; i++)
                {
                    // Returns the type from the first loaded assembly that defines the name; the
                    // false argument makes a miss return null instead of throwing.
                    Type type = assemblies[i].GetType(fullName, false);
                    if (type != null)
                        return type;
                }
            }
            catch
            {
                // Assembly introspection is optional and never participates in gameplay state.
            }

            return null;
        }

        private static string Localize(string text)
        {
            // Null becomes empty, and without a Localization instance the text is returned
            // untranslated, tokens included.
            return Localization.instance != null ? Localization.instance.Localize(text ?? string.Empty) : (text ?? string.Empty);
        }

        /// <summary>
        /// Stage of this client's edit dialog; it is never synced.
        /// </summary>
        private enum EditStage
        {
            None = 0,
            Title = 1,
            Coordinates = 2
        }
    }
}
