/*
 * Writes a text audit of the ZoneSystem vegetation entries whose biome mask includes DeepNorth,
 * and only when full diagnostics are enabled. For each entry it writes one line with its spawn
 * settings and a theoretical maximum equal to m_max times the group size. It then lists the top 20
 * of the enabled entries that have a prefab, ranked by that value. Summary counts are known only
 * after the loop, so they are inserted at the start of the text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Brivovel.Core.Diagnostics;

internal static class DeepNorthVegetationAuditService
{
    internal static void Write()
    {
        if (!Core.Configuration.UnboundConfig.FullDiagnosticsEnabled || ZoneSystem.instance == null || ZoneSystem.instance.m_vegetation == null) return;

        try
        {
            var veg = ZoneSystem.instance.m_vegetation;
            var sb = new StringBuilder(16384);
            sb.AppendLine("Deep North ZoneVegetation registration audit (NOT a ZDO/instance count)");
            sb.AppendLine("Fields: id | enabled | exactDN | min | max | groupMin | groupMax | theoreticalMaxObjects | altBiomeParent");
            sb.AppendLine("Theoretical max is max*groupMax BEFORE terrain, prefab, EWD/AltBiome and biome eligibility checks; not actual instances.");
            var top = new List<KeyValuePair<string, float>>();
            int total = 0, bal = 0, vanilla = 0, disabled = 0, missing = 0;
            for (int i = 0; i < veg.Count; i++)
            {
                var z = veg[i];
                // Because this is a bit-mask test, entries shared with other biomes are included;
                // the exactDN column marks those registered for DeepNorth alone.
                if (z == null || (z.m_biome & Heightmap.Biome.DeepNorth) == 0) continue;
                total++;
                if (!z.m_enable) disabled++;
                string pn = z.m_prefab != null ? z.m_prefab.name : "<MISSING_PREFAB>";
                if (z.m_prefab == null) missing++;
                // A missing prefab gets the placeholder name, which lacks the suffix, so it is
                // also counted as vanilla.
                if (pn.EndsWith("_bal", StringComparison.Ordinal)) bal++; else vanilla++;
                // The group size is clamped to at least 1. For example, m_max 3 with group max 0
                // gives 3, and with group max 4 gives 12.
                int groupMax = z.m_groupSizeMax > 1 ? z.m_groupSizeMax : 1;
                float theoretical = z.m_max * groupMax;
                if (z.m_enable && z.m_prefab != null) top.Add(new KeyValuePair<string, float>(pn + " / " + Core.Compatibility.AltBiomeCompat.GetParent(z), theoretical));
                sb.Append(pn).Append(" | ").Append(z.m_enable).Append(" | ").Append(z.m_biome == Heightmap.Biome.DeepNorth).Append(" | ")
                  .Append(z.m_min.ToString("0.###", CultureInfo.InvariantCulture)).Append(" | ").Append(z.m_max.ToString("0.###", CultureInfo.InvariantCulture)).Append(" | ")
                  .Append(z.m_groupSizeMin).Append(" | ").Append(z.m_groupSizeMax).Append(" | ").Append(theoretical.ToString("0.###", CultureInfo.InvariantCulture)).Append(" | ")
                  .Append(Core.Compatibility.AltBiomeCompat.GetParent(z) ?? "").AppendLine();
            }
            // Sorts in descending order, so the highest theoretical densities come first.
            top.Sort(delegate(KeyValuePair<string, float> a, KeyValuePair<string, float> b) { return b.Value.CompareTo(a.Value); });
            sb.AppendLine();
            sb.AppendLine("Top theoretical placement densities (NOT runtime instance counts):");
            for (int i = 0; i < 20 && i < top.Count; i++) sb.Append(top[i].Key).Append(" | ").AppendLine(top[i].Value.ToString("0.###", CultureInfo.InvariantCulture));
            // Prepended after the loop because the totals are complete only once every entry has
            // been counted.
            sb.Insert(0, "Total=" + total + " customBal=" + bal + " vanilla=" + vanilla + " disabled=" + disabled + " missingPrefab=" + missing + Environment.NewLine +
                    "NOTE: world instances reflect explored zones and entities, not just vegetation. This report cannot infer a 5000-instance target." + Environment.NewLine);
            DiagnosticReportPaths.EnsureDirectory();
            File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_DeepNorthVegetation.txt"), sb.ToString(), Encoding.UTF8);
        }
        catch (Exception ex) { ModLog.WarningOnce("deepnorth-vegetation-report", "Deep North vegetation report failed: " + ex.Message); }
    }
}
