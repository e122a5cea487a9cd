/*
 * Adjusts crafting station and extension prefabs as each one is edited. Listed tables stop
 * requiring a roof, every extension gets a 20-unit reach and a space requirement of 1, and
 * extensions named in the target table are rebound to their base table as upgrades. Prepare must
 * run before any edits because it stores the prefab index and borrows the two connection effects
 * that ConfigureExtension later assigns. If Prepare has not run, both connectors stay null.
 * ApplySingle is the per-prefab entry point and passes mapped names to ConfigureExtension, which
 * looks up the base table through the edit context.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Crafting
{
    /// <summary>
    /// Crafting station edits: roof rules for some tables and links from extension pieces to their base tables.
    /// </summary>
    public class CraftingStationEdits
    {
        /// <summary>
        /// Keys are extension prefab names and values are the base table each one binds to, so
        /// several extensions can share one table. Lookup is ordinal, so names must match case
        /// exactly. A listed name is rebound even when its prefab has no StationExtension yet,
        /// because ConfigureExtension adds one.
        /// </summary>
        private static readonly Dictionary<string, string> ExtensionTargets =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                {"fletcher_ext1_bal", "piece_fletcher_bal"},
                {"fletcher_ext2_bal", "piece_fletcher_bal"},
                {"fletcher_ext3_bal", "piece_fletcher_bal"},
                {"fletcher_ext4_bal", "piece_fletcher_bal"},
                {"heavyworkbench_ext1_bal", "piece_heavy_workbench_bal"},
                {"heavyworkbench_ext2_bal", "piece_heavy_workbench_bal"},
                {"heavyworkbench_ext3_bal", "piece_heavy_workbench_bal"},
                {"heavyworkbench_ext4_bal", "piece_heavy_workbench_bal"},
                {"ironworks_ext1_bal", "piece_metalworks_bal"},
                {"ironworks_ext2_bal", "piece_metalworks_bal"},
                {"ironworks_ext3_bal", "piece_metalworks_bal"},
                {"ironworks_ext4_bal", "piece_metalworks_bal"},
                {"runeforge_ext1_bal", "piece_runeforge_bal"},
                {"runeforge_ext2_bal", "piece_runeforge_bal"},
                {"runeforge_ext3_bal", "piece_runeforge_bal"},
                {"runeforge_ext4_bal", "piece_runeforge_bal"},
                {"artisan_ext2_bal", "piece_artisanstation"},
                {"magetable_ext4_bal", "piece_magetable"},
                {"magetable_ext5_bal", "piece_magetable"},
                {"shamantable_ext1_bal", "piece_shamantable_bal"},
                {"shamantable_ext2_bal", "piece_shamantable_bal"},
                {"shamantable_ext3_bal", "piece_shamantable_bal"},
                {"shamantable_ext4_bal", "piece_shamantable_bal"},
                {"grill_ext1_bal", "piece_grill_bal"},
                {"grill_ext2_bal", "piece_grill_bal"},
                {"foodprep_ext1_bal", "piece_preptable"},
                {"alchemy_ext1_bal", "piece_MeadCauldron"},
                {"alchemy_ext2_bal", "piece_MeadCauldron"},
                {"alchemy_ext3_bal", "piece_MeadCauldron"},
                {"scrapsmelter_ext1_bal", "piece_scrapsmelter_bal"},
                {"workbench_ext5_bal", "piece_workbench"}
            };

        /// <summary>
        /// Station prefab names whose CraftingStation gets m_craftRequireRoof cleared, matched
        /// ordinally against the context name.
        /// </summary>
        private static readonly HashSet<string> NoRoofStations = new HashSet<string>(StringComparer.Ordinal)
        {
            "forge", "piece_workbench", "blackforge", "piece_magetable", "piece_artisanstation", "piece_stonecutter"
        };

        private GameObject _connectorVfx;
        private GameObject _connectorMageVfx;
        private PrefabRuntimeIndex _prefabs;

        internal void Prepare(PrefabRuntimeIndex prefabs)
        {
            _prefabs = prefabs;
            // Both connectors are copied from existing extension prefabs so that rebound
            // extensions reuse their connection effects; UsesMageConnector picks the mage variant
            // per target.
            _connectorVfx = ResolveConnector("forge_ext1");
            _connectorMageVfx = ResolveConnector("piece_magetable_ext");
        }

        internal void ApplySingle(PrefabEditContext context)
        {
            if (context == null || context.Prefab == null)
                return;

            CraftingStation station = context.Get<CraftingStation>();
            if (station != null && NoRoofStations.Contains(context.Name))
                station.m_craftRequireRoof = false;

            StationExtension extension = context.Get<StationExtension>();
            if (extension != null)
            {
                // Every extension prefab gets these values whether or not it is mapped below;
                // mapped ones get their reach set again by ConfigureExtension.
                extension.m_maxStationDistance = 20f;
                Piece piece = context.Get<Piece>();
                if (piece != null)
                    piece.m_spaceRequirement = 1f;

                // These two extensions are detached from any station and stop being upgrades, and
                // the return skips the target lookup for them.
                if (context.Name == "meadketll_ext1_bal" || context.Name == "alchemy_ext4_bal")
                {
                    extension.m_craftingStation = null;
                    if (piece != null)
                    {
                        piece.m_isUpgrade = false;
                        piece.m_craftingStation = null;
                    }
                    return;
                }
            }

            string target;
            // Prefabs not in the target table, including plain stations, stop here after the roof
            // and reach edits.
            if (!ExtensionTargets.TryGetValue(context.Name, out target))
                return;

            ConfigureExtension(context, target, 20f);
        }

        internal void FinalizeSetup()
        {
        }

        private GameObject ResolveConnector(string prefabName)
        {
            GameObject prefab = _prefabs != null ? _prefabs.Find(prefabName) : null;
            StationExtension extension = prefab != null ? prefab.GetComponent<StationExtension>() : null;
            return extension != null ? extension.m_connectionPrefab : null;
        }

        private void ConfigureExtension(PrefabEditContext context, string targetName, float range)
        {
            // The base table is resolved through the edit context; if it is missing, a warning is
            // logged and the extension is left as it was.
            GameObject target = context.Find(targetName);
            if (target == null)
            {
                ModLog.Warning("RalneZo: target crafting table not found: " + targetName);
                return;
            }

            CraftingStation targetStation = target.GetComponent<CraftingStation>();
            Piece piece = context.Get<Piece>();
            // Without a base CraftingStation or a Piece on this prefab nothing changes, so no
            // StationExtension is added in that case.
            if (targetStation == null || piece == null)
                return;

            StationExtension extension = context.Get<StationExtension>() ?? context.GetOrAdd<StationExtension>();
            if (extension == null)
                return;

            // Example: target piece_grill_bal contains grill and gets the mage connector;
            // piece_metalworks_bal matches none of the four words and gets the regular one.
            GameObject connector = UsesMageConnector(targetName) ? _connectorMageVfx : _connectorVfx;
            piece.m_craftingStation = targetStation;
            piece.m_isUpgrade = true;
            extension.m_craftingStation = targetStation;
            extension.m_connectionPrefab = connector;
            extension.m_maxStationDistance = range;
        }

        private static bool UsesMageConnector(string tableName)
        {
            // These are ordinal substring tests, so matching is case-sensitive and a word anywhere
            // in the name counts.
            return tableName.IndexOf("runeforge", StringComparison.Ordinal) >= 0
                || tableName.IndexOf("magetable", StringComparison.Ordinal) >= 0
                || tableName.IndexOf("shamantable", StringComparison.Ordinal) >= 0
                || tableName.IndexOf("grill", StringComparison.Ordinal) >= 0;
        }
    }
}
