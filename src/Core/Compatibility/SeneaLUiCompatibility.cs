using System;
using System.Collections.Generic;

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// SeneaL UI detection.
    /// Checks the GUID "seneaL.valheim.ui" first, then scans plugin GUIDs and names
    /// for a "SeneaLUI" marker.
    /// </summary>
    internal static class SeneaLUiCompatibility
    {
        /// <summary>
        /// Starts at -1 so the first evaluation always scans, even with an empty plugin set.
        /// </summary>
        private static int _lastPluginCount = -1;
        private static bool _loaded;

        internal static bool IsLoaded
        {
            get
            {
                // A positive result is cached permanently; a negative one is re-evaluated on every
                // read.
                if (_loaded) return true;

                Dictionary<string, BepInEx.PluginInfo> plugins =
                    BepInEx.Bootstrap.Chainloader.PluginInfos;
                if (plugins == null) return false;

                // ContainsKey covers the documented GUID. Other metadata is
                // scanned only if the set size changed since the previous evaluation.
                if (plugins.ContainsKey("seneaL.valheim.ui"))
                {
                    _loaded = true;
                    return true;
                }

                // Rescans only when the plugin count changes; a replaced plugin that keeps the
                // count equal is not rescanned.
                if (_lastPluginCount != plugins.Count)
                {
                    _lastPluginCount = plugins.Count;
                    foreach (KeyValuePair<string, BepInEx.PluginInfo> kv in plugins)
                    {
                        BepInEx.PluginInfo plugin = kv.Value;
                        if (plugin == null || plugin.Metadata == null) continue;
                        // Falls back to the dictionary key when the metadata GUID is null.
                        string guid = plugin.Metadata.GUID ?? kv.Key ?? string.Empty;
                        string name = plugin.Metadata.Name ?? string.Empty;
                        if (IsProviderName(guid) || IsProviderName(name))
                        {
                            _loaded = true;
                            break;
                        }
                    }
                }
                return _loaded;
            }
        }

        private static bool IsProviderName(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            // Example: "SeneaL_UI" and "seneal-ui" both become a "SeneaLUI" match after separators
            // are removed.
            string normalized = value
                .Replace("_", "")
                .Replace("-", "")
                .Replace(" ", "");
            // Match "SeneaLUI" after separator removal, case-insensitively.
            return normalized.IndexOf("SeneaLUI", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
