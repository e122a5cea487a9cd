/*
 * Turns a NORLAZO world-upgrade request into one Upgrade World console command and runs it through
 * the given Terminal, leaving the final 'start' to the user. Queue picks the subcommand and
 * gathers prefab IDs, either from NORLAZO's registered assets or from the builders' edited vanilla
 * lists. Normalize then trims, de-duplicates and sorts the IDs to form the operand. Every message
 * goes through Print, which writes to the terminal when one is given and always to the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using Brivovel.Core.Assets;
using Brivovel.Core.Diagnostics;
using Brivovel.Locations;
using Brivovel.Vegetation;
using UnityEngine;

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// Builds Upgrade World command operands without weakening its explicit, confirmed execution model.
    /// </summary>
    internal static class UpgradeWorldIntegrationService
    {
        internal const string UpgradeWorldGuid = "upgrade_world";

        internal static bool IsAvailable
        {
            // Checks only that the GUID is registered with the BepInEx chainloader. The result is
            // not cached.
            get { return Chainloader.PluginInfos.ContainsKey(UpgradeWorldGuid); }
        }

        internal static bool Queue(Terminal context, NorlazoWorldUpgradeOperation operation)
        {
            if (!IsAvailable)
            {
                Print(context, "[NORLAZO] Upgrade World is not installed; no world-upgrade operation was prepared.");
                return false;
            }

            string subcommand;
            List<string> ids;
            // Unlisted operation values return false without printing anything.
            switch (operation)
            {
                case NorlazoWorldUpgradeOperation.VegetationAdd:
                    subcommand = "vegetation_add";
                    // Vegetation and location lists differ: add collects NORLAZO's own prefabs, reset
                    // collects edited vanilla IDs.
                    ids = CollectCustomVegetation();
                    break;
                case NorlazoWorldUpgradeOperation.VegetationReset:
                    subcommand = "vegetation_reset";
                    ids = Normalize(VegetationBuilder.GetEditedVanillaVegetationIds());
                    break;
                case NorlazoWorldUpgradeOperation.LocationsAdd:
                    subcommand = "locations_add";
                    ids = CollectCustomLocations();
                    break;
                case NorlazoWorldUpgradeOperation.LocationsReset:
                    subcommand = "locations_reset";
                    ids = Normalize(LocationBuilder.GetEditedVanillaLocationIds());
                    break;
                default:
                    return false;
            }

            // The empty-list check comes before the null-context check, so this message still
            // reaches the log when no Terminal was supplied.
            if (ids.Count == 0)
            {
                Print(context, "[NORLAZO] No registered prefab IDs were available for " + subcommand + ".");
                return false;
            }

            // From here on, a Terminal is required to run the command. Without one, only a log
            // warning is written.
            if (context == null)
            {
                ModLog.Warning("[NORLAZO] Upgrade World operation could not be prepared because no Terminal context is available.");
                return false;
            }

            // Example: IDs ["A", "B"] for VegetationAdd produce the command "vegetation_add A,B".
            string commandLine = subcommand + " " + string.Join(",", ids.ToArray());
            context.TryRunCommand(commandLine, false, false);
            Print(context, "[NORLAZO] Prepared Upgrade World operation: " + subcommand + " (" +
                  ids.Count + " IDs). Review Upgrade World's pending operation, then run 'start' yourself when ready.");
            return true;
        }

        internal static void Reset()
        {
        }

        private static List<string> CollectCustomVegetation()
        {
            // Combines registered vegetation and plant prefabs with the prefabs of the built zone
            // vegetation entries. Names repeated across these sources are collapsed by Normalize.
            List<string> ids = new List<string>();
            AddPrefabNames(ids, AssetRegistry.Vegetation);
            AddPrefabNames(ids, AssetRegistry.Plants);
            if (VegetationBuilder.ZoneVegetations != null)
            {
                for (int i = 0; i < VegetationBuilder.ZoneVegetations.Count; i++)
                {
                    ZoneSystem.ZoneVegetation vegetation = VegetationBuilder.ZoneVegetations[i];
                    if (vegetation != null && vegetation.m_prefab != null)
                        ids.Add(vegetation.m_prefab.name);
                }
            }
            return Normalize(ids);
        }

        private static void AddPrefabNames(List<string> ids, IEnumerable<GameObject> prefabs)
        {
            if (ids == null || prefabs == null) return;
            foreach (GameObject prefab in prefabs)
            {
                if (prefab != null && !string.IsNullOrEmpty(prefab.name)) ids.Add(prefab.name);
            }
        }

        private static List<string> CollectCustomLocations()
        {
            List<string> ids = new List<string>();
            if (AssetRegistry.Locations != null)
            {
                for (int i = 0; i < AssetRegistry.Locations.Count; i++)
                {
                    GameObject prefab = AssetRegistry.Locations[i];
                    // Names are not checked for emptiness here, because Normalize drops blank
                    // entries.
                    if (prefab != null) ids.Add(prefab.name);
                }
            }
            if (LocationBuilder.zoneLocations != null)
            {
                for (int i = 0; i < LocationBuilder.zoneLocations.Count; i++)
                {
                    ZoneSystem.ZoneLocation location = LocationBuilder.zoneLocations[i];
                    if (location != null && !string.IsNullOrEmpty(location.m_prefabName))
                        ids.Add(location.m_prefabName);
                }
            }
            // Native locations reported as addable are included alongside NORLAZO's own.
            ids.AddRange(LocationBuilder.GetAddableNativeLocationIds());
            return Normalize(ids);
        }

        /// <summary>
        /// Trims each non-blank value and de-duplicates after trimming with case-sensitive ordinal
        /// comparison. The result is returned in ordinal order, so equal inputs always give the
        /// same operand. Example: [" B", "A", "B", ""] becomes ["A", "B"].
        /// </summary>
        private static List<string> Normalize(IEnumerable<string> values)
        {
            HashSet<string> unique = new HashSet<string>(StringComparer.Ordinal);
            if (values != null)
            {
                foreach (string value in values)
                {
                    if (!string.IsNullOrWhiteSpace(value)) unique.Add(value.Trim());
                }
            }
            List<string> ordered = unique.ToList();
            ordered.Sort(StringComparer.Ordinal);
            return ordered;
        }

        /// <summary>
        /// Messages are always logged. They appear in the console only when a Terminal is given.
        /// </summary>
        private static void Print(Terminal context, string message)
        {
            if (context != null) context.AddString(message);
            ModLog.Info(message);
        }
    }
}
