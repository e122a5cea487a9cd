/*
 * Reports whether a plugin with the exact GUID PluginGuid is loaded and running. Other code reads
 * this to decide when crossbow item state belongs to that plugin. Initialize caches the presence
 * and version once; before that runs, IsPresent looks the plugin up live on every call.
 */
using System;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// Detects Path of Valheiman by its exact plugin GUID. Detection is status-only.
    /// </summary>
    internal static class PathOfValheimanCompatibility
    {
        internal const string PluginGuid = "treextr.pathofvalheiman";

        /// <summary>
        /// Set only by Initialize, after which _present and _version are frozen for the rest of the
        /// session.
        /// </summary>
        private static bool _initialized;
        private static bool _present;
        private static string _version = string.Empty;

        /// <summary>
        /// Runs once; later calls return at once, even with a different logger. It logs only when
        /// the plugin is present and a logger is given.
        /// </summary>
        internal static void Initialize(ManualLogSource logger)
        {
            if (_initialized)
            {
                return;
            }

            PluginInfo info = FindLoadedPlugin();
            _present = info != null;
            _version = info?.Metadata?.Version?.ToString() ?? string.Empty;
            _initialized = true;
            if (_present && logger != null)
            {
                logger.LogInfo("[Compatibility] " + Describe());
            }
        }

        internal static bool IsPresent()
        {
            // The cached answer is used after Initialize, a live lookup before it.
            return _initialized ? _present : FindLoadedPlugin() != null;
        }

        /// <summary>
        /// True only when Path of Valheiman is loaded and the item uses the Crossbows skill.
        /// </summary>
        internal static bool OwnsCrossbowState(ItemDrop.ItemData item)
        {
            return IsPresent() && item != null && item.m_shared != null && item.m_shared.m_skillType == Skills.SkillType.Crossbows;
        }

        /// <summary>
        /// Before Initialize, _version is still empty, so a live detection prints the text without
        /// a version.
        /// </summary>
        internal static string Describe()
        {
            return !IsPresent()
                ? "Path of Valheiman not loaded"
                : "Path of Valheiman " + _version + " detected; NORLAZO yields elemental damage, damage-triggered injuries, crossbow load persistence, item repair, area repair, smart corpse run, Quick Store, discard and auto-split. Saved settings unchanged.";
        }

        private static PluginInfo FindLoadedPlugin()
        {
            // Exact GUID only: no display-name, version-marker or filename heuristic.
            if (Chainloader.PluginInfos == null || !Chainloader.PluginInfos.TryGetValue(PluginGuid, out PluginInfo info) || info == null || info.Instance == null)
            {
                return null;
            }

            return info;
        }
    }
}
