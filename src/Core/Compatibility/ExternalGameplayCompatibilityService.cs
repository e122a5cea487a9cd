using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// Centralized optional-mod probe and runtime guard layer.
    /// Detection is side-effect free and cached per plugin GUID.
    /// </summary>
    internal static class ExternalGameplayCompatibilityService
    {
        internal const string SkillsReworkedGuid = "M2Valheim.SkillsReworked";
        internal const string OdinHorseGuid = "Raelaziel.OdinHorse";
        internal const string BetterArcheryGuid = "ishid4.mods.betterarchery";
        internal const string WindstridesBowAnimationsGuid = "windstride.bowanimations";
        internal const string DreichKeepLoadedGuid = "com.dreich.keeploaded";
        internal const string DreichLinkedStationsGuid = "com.dreich.linkedstations";

        /// <summary>
        /// Lookups ignore case. Null results are stored as well, so a missing plugin is remembered
        /// until Reset.
        /// </summary>
        private static readonly Dictionary<string, PluginInfo> Cache =
            new Dictionary<string, PluginInfo>(StringComparer.OrdinalIgnoreCase);

        internal static void Reset()
        {
            Cache.Clear();
        }

        internal static bool DreichKeepLoadedLoaded { get { return IsLoaded(DreichKeepLoadedGuid); } }
        internal static bool DreichLinkedStationsLoaded { get { return IsLoaded(DreichLinkedStationsGuid); } }
        internal static bool SkillsReworkedLoaded { get { return IsLoaded(SkillsReworkedGuid); } }
        internal static bool OdinHorseLoaded { get { return IsLoaded(OdinHorseGuid); } }
        internal static bool BetterArcheryLoaded { get { return IsLoaded(BetterArcheryGuid); } }
        internal static bool WindstridesBowAnimationsLoaded { get { return IsLoaded(WindstridesBowAnimationsGuid); } }

        /// <summary>
        /// Better Archery owns arrow reuse when installed.
        /// </summary>
        internal static bool ShouldYieldArrowRecovery()
        {
            return BetterArcheryLoaded;
        }

        /// <summary>
        /// With Odin Horse installed, thrown-weapon recovery is yielded while
        /// the player is attached (mounted).
        /// </summary>
        internal static bool ShouldYieldMountedThrownWeaponRecovery(Player player)
        {
            if (!OdinHorseLoaded || player == null)
                return false;
            // Any exception from IsAttached counts as not mounted, which keeps thrown-weapon
            // recovery with NORLAZO.
            try { return player.IsAttached(); }
            catch { return false; }
        }

        /// <summary>
        /// With Odin Horse installed, cart pinning is yielded for its own horse cart only.
        /// </summary>
        internal static bool ShouldYieldCartPin(Vagon cart)
        {
            if (!OdinHorseLoaded || cart == null || cart.gameObject == null)
                return false;
            // Exact, case-sensitive prefab match. Every other cart is still pinned by NORLAZO even
            // with Odin Horse installed.
            string prefabName = Utils.GetPrefabName(cart.gameObject);
            return string.Equals(prefabName, "rae_HorseCart", StringComparison.Ordinal);
        }

        internal static string GetVersion(string guid)
        {
            PluginInfo info = Resolve(guid);
            // Empty when the plugin is missing or declares no version.
            return info != null && info.Metadata != null && info.Metadata.Version != null
                ? info.Metadata.Version.ToString()
                : string.Empty;
        }

        private static bool IsLoaded(string guid)
        {
            return Resolve(guid) != null;
        }

        private static PluginInfo Resolve(string guid)
        {
            if (string.IsNullOrEmpty(guid))
                return null;
            PluginInfo cached;
            if (Cache.TryGetValue(guid, out cached))
                return cached;

            PluginInfo direct;
            // An exact key lookup comes first. The scan below catches entries whose dictionary key
            // differs from the metadata GUID or only matches it ignoring case.
            if (Chainloader.PluginInfos != null &&
                Chainloader.PluginInfos.TryGetValue(guid, out direct) && direct != null)
            {
                Cache[guid] = direct;
                return direct;
            }

            if (Chainloader.PluginInfos != null)
            {
                foreach (KeyValuePair<string, PluginInfo> entry in Chainloader.PluginInfos)
                {
                    PluginInfo info = entry.Value;
                    if (info == null || info.Metadata == null)
                        continue;
                    if (!string.Equals(info.Metadata.GUID, guid, StringComparison.OrdinalIgnoreCase))
                        continue;
                    Cache[guid] = info;
                    return info;
                }
            }

            // Stores the miss so later queries skip the scan.
            Cache[guid] = null;
            return null;
        }
    }
}
