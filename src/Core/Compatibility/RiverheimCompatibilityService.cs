/*
 * Answers whether several world-generation plugins are loaded, by looking up their GUIDs in the
 * BepInEx Chainloader registry. None of the answers are cached, so each property call queries the
 * registry again. LogDecisionOnce writes one diagnostic line per session, or per Reset, when the
 * main plugin is loaded.
 */
using System;
using Brivovel.Core.Assets;
using Brivovel.Core.Diagnostics;
using HarmonyLib;

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// Detects Riverheim and related world generation mods by their plugin GUIDs.
    /// It never switches off another mod, removes a registered prefab,
    /// reloads worldgen or persists settings.
    /// </summary>
    internal static class RiverheimCompatibilityService
    {
        internal const string Guid = Launch.RiverheimGuid;
        internal const string ExpandWorldSizeGuid = "expand_world_size";
        internal const string ExpandWorldDataGuid = "expand_world_data";
        internal const string ExpandWorldRiversGuid = "expand_world_rivers";
        internal const string BetterContinentsGuid = "BetterContinents";

        private static bool _logged;

        /// <summary>
        /// Loaded and Version look up this literal GUID string, not the Guid constant.
        /// </summary>
        internal static bool Loaded => IsPluginLoaded("dev.gurebu.riverheim.stable");

        internal static bool ExpandWorldSizeLoaded => IsPluginLoaded(ExpandWorldSizeGuid);

        internal static bool ExpandWorldDataLoaded => IsPluginLoaded(ExpandWorldDataGuid);

        internal static bool ExpandWorldRiversLoaded => IsPluginLoaded(ExpandWorldRiversGuid);

        internal static bool BetterContinentsLoaded => IsPluginLoaded(BetterContinentsGuid);

        internal static string Version
        {
            get
            {
                BepInEx.PluginInfo plugin = GetPlugin("dev.gurebu.riverheim.stable");
                // Reports the metadata version if there is one. If the version is missing, it
                // reports unknown when the plugin is registered and not loaded otherwise.
                return plugin?.Metadata?.Version == null ? Loaded ? "unknown" : "not loaded" : plugin.Metadata.Version.ToString();
            }
        }

        /// <summary>
        /// The flag is set before logging, so the line is written at most once until Reset clears
        /// the flag.
        /// </summary>
        internal static void LogDecisionOnce()
        {
            if (_logged || !Loaded)
            {
                return;
            }

            _logged = true;
            ModLog.DiagnosticInfo("Compatibility",
                "Riverheim " + Version + " detected. Riverheim remains authoritative for terrain/biome generation, "
                + "Riverheim world metadata and its network version gate; NORLAZO keeps its additive location/vegetation/content "
                + "ownership and does not patch Riverheim worldgen methods.");
        }

        internal static void Reset()
        {
            _logged = false;
        }

        /// <summary>
        /// A null or empty guid, or a missing registry, yields null. Unlike the lookup in
        /// PathOfValheimanCompatibility, an entry counts even if its Instance is null.
        /// </summary>
        internal static BepInEx.PluginInfo GetPlugin(string guid)
        {
            return string.IsNullOrEmpty(guid) || BepInEx.Bootstrap.Chainloader.PluginInfos == null
                ? null
                : BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue(guid, out BepInEx.PluginInfo info) ? info : null;
        }

        internal static bool IsPluginLoaded(string guid)
        {
            return GetPlugin(guid) != null;
        }
    }
}
