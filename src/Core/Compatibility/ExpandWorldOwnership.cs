using System;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// Read-only ownership predicates for the EWD contract. Never mutates or saves
    /// EWD configuration, data, or user settings.
    /// </summary>
    internal static class ExpandWorldOwnership
    {
        /// <summary>
        /// Returns false only when the plugin is absent or a matching toggle is false; every other
        /// outcome counts as owned.
        /// </summary>
        internal static bool Owns(string category)
        {
            BepInEx.PluginInfo plugin = RiverheimCompatibilityService.GetPlugin("expand_world_data");
            if (plugin == null) return false;

            try
            {
                // A null plugin instance skips the scan and falls through to owned.
                if (plugin.Instance != null)
                {
                    BepInEx.Configuration.ConfigFile cfg = plugin.Instance.Config;
                    foreach (BepInEx.Configuration.ConfigDefinition definition in cfg.Keys)
                    {
                        // Toggles may be named "<Category>Data" or "<Category>sData".
                        string normalized = definition.Key.Replace(" ", "").Replace("_", "");
                        // Example: for category "location", "Location Data" becomes "LocationData"
                        // and "Locations_Data" becomes "LocationsData"; both match regardless of
                        // case.
                        if (!string.Equals(normalized, category + "data", StringComparison.OrdinalIgnoreCase) &&
                            !string.Equals(normalized, category + "sdata", StringComparison.OrdinalIgnoreCase))
                            continue;

                        BepInEx.Configuration.ConfigEntry<bool> entry;
                        // The first matching key that yields a bool entry decides the result.
                        if (cfg.TryGetEntry(definition, out entry)) return entry.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                // Never assume vanilla ownership after a BepInEx API/config read failure.
                ModLog.WarningOnce("norlazo-ewd-config-contract",
                    "EWD data ownership could not be inspected; NORLAZO late writes are suppressed: " + ex.Message);
                // Treated as owned so NORLAZO suppresses its own late writes.
                return true;
            }
            return true; // EWD owns the category but exposes no per-category toggle: keep its data.
        }
    }
}
