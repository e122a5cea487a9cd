/*
 * Compares the mod's prefab lists in AssetRegistry, by name, against a live ObjectDB and
 * ZNetScene. Each missing registration becomes one tab-separated row. The item drop list is
 * rebuilt first, and each item is looked for in both the database and the scene. Build pieces,
 * plants, vegetation and locations are looked for in the scene only. Run logs a summary, writes
 * the rows to a report when asked, and returns true only when no row was collected.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brivovel.Core.Assets;
using UnityEngine;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// Checks that every item prefab the mod loaded reached both ObjectDB and ZNetScene, and that
    /// the mod's other prefabs reached ZNetScene. The result passes when nothing is missing.
    /// </summary>
    internal static class ContentDiagnosticService
    {
        internal const string ReportFileName = "NORLAZO_ContentCheck.tsv";

        /// <summary>
        /// The check keeps no state between runs, so there is nothing to clear here.
        /// </summary>
        internal static void Reset()
        {
        }

        /// <summary>
        /// Without a database or scene the check fails. With writeReport the missing rows are
        /// written to the report folder as well.
        /// </summary>
        internal static bool Run(ObjectDB db, ZNetScene scene, bool writeReport)
        {
            if (db == null || scene == null)
                return false;

            List<string> rows = new List<string>();
            int checkedItems = 0;
            // The list is rebuilt before the loop, so the check reads the registry's current item
            // drop prefabs.
            AssetRegistry.RebuildAllItemDropPrefabs();
            for (int i = 0; i < AssetRegistry.AllItemDropPrefabs.Count; i++)
            {
                GameObject item = AssetRegistry.AllItemDropPrefabs[i];
                // Null entries are neither counted nor reported.
                if (item == null) continue;
                checkedItems++;
                // An item missing from both targets gives two rows, one for each target. This lets
                // the row count exceed checkedItems; for example, 3 items all missing everywhere
                // give 6 rows.
                if (db.GetItemPrefab(item.name) == null) rows.Add(item.name + "\tItem\tObjectDB");
                if (scene.GetPrefab(item.name) == null) rows.Add(item.name + "\tItem\tZNetScene");
            }

            int checkedPrefabs = 0;
            checkedPrefabs += CheckScene(scene, AssetRegistry.BuildPieces, "BuildPiece", rows);
            checkedPrefabs += CheckScene(scene, AssetRegistry.Plants, "Plant", rows);
            checkedPrefabs += CheckScene(scene, AssetRegistry.Vegetation, "Vegetation", rows);
            checkedPrefabs += CheckScene(scene, AssetRegistry.Locations, "Location", rows);

            // Only the rows decide the result. A run that checked zero prefabs and found nothing
            // still passes.
            bool passed = rows.Count == 0;
            ModLog.Info("[NORLAZO Diagnostics] Content check " + (passed ? "passed" : "found " + rows.Count + " missing registration(s)") +
                ": items=" + checkedItems + ", scenePrefabs=" + checkedPrefabs + ".");
            if (writeReport) WriteReport(rows, checkedItems, checkedPrefabs, passed);
            return passed;
        }

        /// <summary>
        /// Adds a row for each non-null prefab the scene cannot find by name. Returns how many
        /// non-null prefabs it looked at, which Run adds into checkedPrefabs.
        /// </summary>
        private static int CheckScene(ZNetScene scene, List<GameObject> prefabs, string kind, List<string> rows)
        {
            int count = 0;
            for (int i = 0; i < prefabs.Count; i++)
            {
                GameObject prefab = prefabs[i];
                if (prefab == null) continue;
                count++;
                if (scene.GetPrefab(prefab.name) == null) rows.Add(prefab.name + "\t" + kind + "\tZNetScene");
            }
            return count;
        }

        private static void WriteReport(List<string> rows, int checkedItems, int checkedPrefabs, bool passed)
        {
            // A failed write is logged and swallowed, and Run still returns the pass result it
            // computed.
            try
            {
                StringBuilder sb = new StringBuilder(4096);
                sb.AppendLine("RALNEZO - CONTENT REGISTRATION CHECK");
                sb.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
                sb.AppendLine(RuntimeBuildIdentity.Describe());
                sb.AppendLine("Passed=" + passed);
                sb.AppendLine("CheckedItems=" + checkedItems);
                sb.AppendLine("CheckedScenePrefabs=" + checkedPrefabs);
                sb.AppendLine();
                sb.AppendLine("Prefab\tKind\tMissingFrom");
                for (int i = 0; i < rows.Count; i++) sb.AppendLine(rows[i]);
                DiagnosticReportPaths.EnsureDirectory();
                System.IO.File.WriteAllText(DiagnosticReportPaths.GetPath(ReportFileName), sb.ToString(), new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                ModLog.Warning("[NORLAZO Diagnostics] Content check report failed: " + ex.Message);
            }
        }
    }
}
