/*
 * Binds a master switch and one switch per curse, each registered with ServerSyncBridge, and maps
 * curse ids to their switch through delegates. A curse counts as enabled only when both the master
 * switch and its own switch are true. Any switch change queues a reconcile with
 * SynchronizedConfigRuntimeCoordinator. That reconcile clears a now-disabled curse from the local
 * player and refreshes artifact availability. After Reset, IsEnabled returns false for every id
 * until Initialize runs again.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core;
using Brivovel.Core.Configuration;
using BepInEx.Configuration;

namespace Brivovel.Features.Forsaken
{
    internal static class HiddenCursePowerConfig
    {
        /// <summary>
        /// Null before Initialize and after Reset, which IsEnabled treats as disabled.
        /// </summary>
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<bool> EnableGreydwarf;
        internal static ConfigEntry<bool> EnableDraugr;
        internal static ConfigEntry<bool> EnableFenring;
        internal static ConfigEntry<bool> EnableFuling;
        internal static ConfigEntry<bool> EnableDvergr;
        internal static ConfigEntry<bool> EnableCharred;
        internal static ConfigEntry<bool> EnableJotun;

        /// <summary>
        /// Keys must equal the registry ids exactly (ordinal), and an id missing here is never
        /// enabled. The delegates read their entries at call time, so later value changes apply
        /// without rebuilding.
        /// </summary>
        private static readonly Dictionary<string, Func<bool>> PerPowerEnabled =
            new Dictionary<string, Func<bool>>(StringComparer.Ordinal);

        internal static void Initialize(Launch plugin)
        {
            Enabled = Bind(plugin, "Enable Hidden Curse Forsaken Powers", true, 100,
                "Master switch for NORLAZO personal-only Curse Forsaken Powers. Existing artifacts are not deleted when disabled.");
            EnableGreydwarf = Bind(plugin, "Enable Curse of Greydwarf", true, 90, "Enable the Black Forest Curse of Greydwarf.");
            EnableDraugr = Bind(plugin, "Enable Curse of Draugr", true, 80, "Enable the Swamp Curse of Draugr.");
            EnableFenring = Bind(plugin, "Enable Curse of Fenring", true, 70, "Enable the Mountains Curse of Fenring.");
            EnableFuling = Bind(plugin, "Enable Curse of Fuling", true, 60, "Enable the Plains Curse of Fuling.");
            EnableDvergr = Bind(plugin, "Enable Curse of Dvergr", true, 50, "Enable the Mistlands Curse of Dvergr.");
            EnableCharred = Bind(plugin, "Enable Curse of Charred", true, 40, "Enable the Ashlands Curse of Charred.");
            EnableJotun = Bind(plugin, "Enable Curse of Jotun", true, 30, "Enable the Deep North Curse of Jotun.");

            // Cleared first, so a second Initialize does not keep delegates from an earlier run.
            PerPowerEnabled.Clear();
            PerPowerEnabled["CurseOfGreydwarf"] = () => EnableGreydwarf != null && EnableGreydwarf.Value;
            PerPowerEnabled["CurseOfDraugr"] = () => EnableDraugr != null && EnableDraugr.Value;
            PerPowerEnabled["CurseOfFenring"] = () => EnableFenring != null && EnableFenring.Value;
            PerPowerEnabled["CurseOfFuling"] = () => EnableFuling != null && EnableFuling.Value;
            PerPowerEnabled["CurseOfDvergr"] = () => EnableDvergr != null && EnableDvergr.Value;
            PerPowerEnabled["CurseOfCharred"] = () => EnableCharred != null && EnableCharred.Value;
            PerPowerEnabled["CurseOfJotun"] = () => EnableJotun != null && EnableJotun.Value;
            BindRuntimeReconcile(Enabled);
            BindRuntimeReconcile(EnableGreydwarf);
            BindRuntimeReconcile(EnableDraugr);
            BindRuntimeReconcile(EnableFenring);
            BindRuntimeReconcile(EnableFuling);
            BindRuntimeReconcile(EnableDvergr);
            BindRuntimeReconcile(EnableCharred);
            BindRuntimeReconcile(EnableJotun);
        }

        internal static bool IsEnabled(string id)
        {
            if (Enabled == null || !Enabled.Value || string.IsNullOrEmpty(id)) return false;
            // Example: master on and EnableFenring off makes IsEnabled("CurseOfFenring") false; an
            // unknown id is false as well.
            return PerPowerEnabled.TryGetValue(id, out Func<bool> enabled) && enabled();
        }

        private static ConfigEntry<bool> Bind(Launch plugin, string key, bool value, int order, string description)
        {
            ConfigEntry<bool> entry = ConfigurationManagerIntegration.Bind(plugin.Config,
                "55 - Hidden Forsaken Powers", key, value, description, order, false, null, false, null, null, false);
            // Each entry is registered with server sync right after it is bound.
            ServerSyncBridge.AddConfigEntry(entry);
            return entry;
        }

        /// <summary>
        /// Removing before adding leaves one subscription per entry even if Initialize runs twice;
        /// removing an absent handler does nothing.
        /// </summary>
        private static void BindRuntimeReconcile(ConfigEntry<bool> entry)
        {
            if (entry == null) return;
            entry.SettingChanged -= OnSettingChanged;
            entry.SettingChanged += OnSettingChanged;
        }

        private static void OnSettingChanged(object sender, EventArgs args)
        {
            // The work is handed to the coordinator rather than done inside the change event.
            SynchronizedConfigRuntimeCoordinator.Request(ReconcileAfterSettingsChanged);
        }

        /// <summary>
        /// Each step runs only when its object exists; for example, with no local player only the
        /// artifact availability is reconciled.
        /// </summary>
        private static void ReconcileAfterSettingsChanged()
        {
            Player player = Player.m_localPlayer;
            if (player != null) ForsakenPowerService.EnforceEnabledState(player);
            ObjectDB objectDB = ObjectDB.instance;
            if (objectDB != null) CurseArtifactService.ReconcileAvailability(objectDB);
        }

        internal static void Reset()
        {
            // Unsubscribing must come before the fields are nulled, or the handlers could no
            // longer be reached.
            UnbindRuntimeReconcile(Enabled);
            UnbindRuntimeReconcile(EnableGreydwarf);
            UnbindRuntimeReconcile(EnableDraugr);
            UnbindRuntimeReconcile(EnableFenring);
            UnbindRuntimeReconcile(EnableFuling);
            UnbindRuntimeReconcile(EnableDvergr);
            UnbindRuntimeReconcile(EnableCharred);
            UnbindRuntimeReconcile(EnableJotun);
            PerPowerEnabled.Clear();
            Enabled = null;
            EnableGreydwarf = null;
            EnableDraugr = null;
            EnableFenring = null;
            EnableFuling = null;
            EnableDvergr = null;
            EnableCharred = null;
            EnableJotun = null;
        }

        private static void UnbindRuntimeReconcile(ConfigEntry<bool> entry)
        {
            if (entry != null) entry.SettingChanged -= OnSettingChanged;
        }
    }
}
