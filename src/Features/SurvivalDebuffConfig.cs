/*
 * Binds an enable toggle for each of ten conditions and a seconds setting for eight of them, and
 * registers each entry with the server sync bridge. It indexes the toggles by status hash and the
 * durations by effect name, both built from the same "SE_<name>_bal" pattern. A duration change
 * makes the status effect factory reapply the configured durations. Reset unsubscribes and clears
 * both tables so Initialize can run again.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Status;

namespace Brivovel.Features
{
    /// <summary>Section "34 - Survival - Combat Conditions" ownership: the
    /// ten survival/combat condition toggles and the eight configurable
    /// durations. Duration changes are pushed to the NORLAZO status effect
    /// objects only — never to serialized character/save data.</summary>
    internal static class SurvivalDebuffConfig
    {
        /// <summary>
        /// Keyed by StableHash of the effect name, e.g. "SE_Scorched_bal"; the indexer write means
        /// a repeat bind replaces the entry.
        /// </summary>
        private static readonly Dictionary<int, ConfigEntry<bool>> Enabled = new Dictionary<int, ConfigEntry<bool>>();
        /// <summary>
        /// Keyed by the full effect name with ordinal comparison; Add throws on a repeated name, so
        /// Reset must run before a second Initialize.
        /// </summary>
        private static readonly Dictionary<string, ConfigEntry<int>> Durations =
            new Dictionary<string, ConfigEntry<int>>(StringComparer.Ordinal);
        internal static void Initialize(Launch plugin)
        {
            const string section = "34 - Survival - Combat Conditions";
            BindEnabled(plugin, section, "Scorched");
            BindEnabled(plugin, section, "Chilled");
            BindEnabled(plugin, section, "Enfeebled");
            BindEnabled(plugin, section, "StaticCharge");
            BindEnabled(plugin, section, "SoulSapped");
            BindEnabled(plugin, section, "Fractured");
            BindEnabled(plugin, section, "Lacerated");
            BindEnabled(plugin, section, "Punctured");
            BindEnabled(plugin, section, "Bleeding");
            BindEnabled(plugin, section, "Sick");

            BindDuration(plugin, section, "Scorched", 120);
            BindDuration(plugin, section, "Chilled", 120);
            BindDuration(plugin, section, "Enfeebled", 120);
            BindDuration(plugin, section, "StaticCharge", 120);
            BindDuration(plugin, section, "SoulSapped", 120);
            BindDuration(plugin, section, "Fractured", 120);
            BindDuration(plugin, section, "Lacerated", 120);
            BindDuration(plugin, section, "Punctured", 120);
            // Bleeding and Sick get no duration setting.
        }

        private static void BindEnabled(Launch plugin, string section, string status)
        {
            string effectName = "SE_" + status + "_bal";
            var entry = ConfigurationManagerIntegration.Bind(plugin.Config, section, "Enable " + status, true,
                "Whether NORLAZO may apply " + effectName + " through its survival/combat condition rules. Existing effects expire normally.");
            ServerSyncBridge.AddConfigEntry(entry);
            Enabled[BrivovelHashCompat.StableHash(effectName)] = entry;
        }

        private static void BindDuration(Launch plugin, string section, string status, int seconds)
        {
            string effectName = "SE_" + status + "_bal";
            // Only new instances take the configured duration; active
            // instances keep the one they started with.
            var entry = ConfigurationManagerIntegration.Bind(plugin.Config, section,
                status + " Duration Seconds", seconds,
                "Duration of new " + effectName + " instances; does not restart currently active instances.",
                acceptableValues: new AcceptableValueRange<int>(1, 3600));
            ServerSyncBridge.AddConfigEntry(entry);
            Durations.Add(effectName, entry);
            entry.SettingChanged += OnDurationChanged;
        }

        /// <summary>
        /// Unknown hashes and null entries count as enabled, so only the ten bound conditions can
        /// be switched off.
        /// </summary>
        internal static bool IsEnabled(int statusHash)
            => !Enabled.TryGetValue(statusHash, out var e) || e == null || e.Value;

        /// <summary>
        /// With the defaults, "SE_Scorched_bal" yields true and 120; "SE_Bleeding_bal" or null
        /// yields false and 0.
        /// </summary>
        internal static bool TryGetDuration(string statusName, out float seconds)
        {
            if (statusName != null && Durations.TryGetValue(statusName, out var e) && e != null)
            {
                seconds = e.Value;
                return true;
            }

            seconds = 0f;
            return false;
        }

        /// <summary>Reapplies the configured durations to the status effect objects.</summary>
        private static void OnDurationChanged(object sender, System.EventArgs e)
        {
            StatusEffectFactory.ApplyConfiguredSurvivalDebuffDurations();
        }

        internal static void Reset()
        {
            // Handlers are unsubscribed first so old entries cannot call the factory after the
            // tables are cleared.
            foreach (var e in Durations.Values) if (e != null) e.SettingChanged -= OnDurationChanged;
            Durations.Clear();
            Enabled.Clear();
        }
    }
}
