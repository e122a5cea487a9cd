/*
 * Writes a tab-separated report for a fixed list of location prefab ids when full diagnostics are
 * enabled and the zone system's location list exists. It first groups every registered zone
 * location by prefab name. It then writes one row per registered entry for each listed id, or a
 * single MISSING row when the id has none. Each row holds the entry's placement settings and a
 * comma-joined set of heuristic flags. The file is UTF-8 without a byte-order mark, and any
 * exception is caught and logged as a warning.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Brivovel.Core.Configuration;
using Brivovel.Core.Compatibility;
using UnityEngine;

namespace Brivovel.Core.Diagnostics;

internal static class LocationPlacementRiskDiagnosticService
{
	/// <summary>
	/// Ids are reported in this array order, and every id yields at least one row.
	/// </summary>
	private static readonly string[] HistoricalSparseIds = new string[24]
	{
		"CharredRuins2", "CharredRuins3", "HotSpring3", "WoodVillage2", "GoblinCamp2_1", "GoblinHut01", "TarPit1_1", "StoneTowerRuins05_leet", "StoneTowerRuins07_sunk", "StoneTowerRuins08_sunk",
		"StoneTowerRuins09_sunk", "StoneTowerRuins10_sunk", "SwampHut1_1", "SwampHut2_1", "SwampHut3_1", "GoblinHut02", "GoblinHut03", "TarPit2_1", "TarPit3_1", "NorthVillage",
		"IcePond1", "HotSpring2", "FimbulLocation01", "DN_hut01"
	};

	internal static void Write()
	{
		// Returns quietly while the zone system or its location list is not yet available.
		if (!UnboundConfig.FullDiagnosticsEnabled || ZoneSystem.instance == null || ZoneSystem.instance.m_locations == null)
		{
			return;
		}
		try
		{
			List<ZoneSystem.ZoneLocation> locations = ZoneSystem.instance.m_locations;
			// Ordinal comparison makes the lookup exact and case-sensitive. Locations sharing a
			// prefab name go into one list, so every duplicate is reported.
			Dictionary<string, List<ZoneSystem.ZoneLocation>> byPrefabName = new Dictionary<string, List<ZoneSystem.ZoneLocation>>(StringComparer.Ordinal);
			for (int i = 0; i < locations.Count; i++)
			{
				ZoneSystem.ZoneLocation zoneLocation = locations[i];
				// Null entries and entries with a null or empty prefab name are skipped and can
				// never match an id.
				if (zoneLocation != null && !string.IsNullOrEmpty(zoneLocation.m_prefabName))
				{
					if (!byPrefabName.TryGetValue(zoneLocation.m_prefabName, out var entries))
					{
						entries = (byPrefabName[zoneLocation.m_prefabName] = new List<ZoneSystem.ZoneLocation>(1));
					}
					entries.Add(zoneLocation);
				}
			}
			StringBuilder stringBuilder = new StringBuilder(12000);
			stringBuilder.AppendLine("NORLAZO - HISTORICALLY SPARSE LOCATION PLACEMENT / FINAL BASE CATALOG");
			stringBuilder.AppendLine("Source: historical worldgen LogOutput(20261005-202204).log; counts not refreshed by this report.");
			stringBuilder.AppendLine("No placement attempts are performed. This is NOT proof of the cause of a zero count.");
			stringBuilder.AppendLine("Check NORLAZO_Locations_Current.tsv and NORLAZO_AltBiomeLocationBlocks.tsv for alt-biome records and blocks.");
			stringBuilder.AppendLine("Id\tBaseEntries\tAltBiomeParent\tEnabled\tBiome\tArea\tQuantity\tPrioritized\tUnique\tGroup\tAltitude\tTerrainDelta\tVegetation\tSurroundVegetation\tDistance\tSimilarSpacing\tSnapToWater\tFlags");
			foreach (string id in HistoricalSparseIds)
			{
				if (!byPrefabName.TryGetValue(id, out var entries))
				{
					// A missing id gets a three-column row, e.g.
					// "IcePond1\t0\tMISSING_IN_BASE_LIST", shorter than the header.
					stringBuilder.Append(id).AppendLine("\t0\tMISSING_IN_BASE_LIST");
					continue;
				}
				foreach (ZoneSystem.ZoneLocation location in entries)
				{
					// Flags are added in check order and become the last column. When no check
					// fires, that column is empty.
					List<string> flags = new List<string>();
					string parent = AltBiomeCompat.GetParent(location);
					if (!string.IsNullOrEmpty(parent))
					{
						flags.Add("native_altbiome_profile");
					}
					if (!location.m_enable)
					{
						flags.Add("disabled");
					}
					if (location.m_quantity <= 0)
					{
						flags.Add("no_quantity");
					}
					if (location.m_maxAltitude < location.m_minAltitude)
					{
						flags.Add("inverted_altitude");
					}
					if (location.m_maxTerrainDelta < location.m_minTerrainDelta)
					{
						flags.Add("inverted_terrain");
					}
					if (location.m_maximumVegetation < location.m_minimumVegetation)
					{
						flags.Add("inverted_vegetation");
					}
					// Distance is only compared when a positive maximum is set, so a maximum of 0
					// never raises inverted_distance.
					if (location.m_maxDistance > 0f && location.m_minDistance > location.m_maxDistance)
					{
						flags.Add("inverted_distance");
					}
					// These are fixed thresholds: a maximum vegetation of 0.4 adds
					// narrow_vegetation, and a maximum terrain delta of 5 adds tight_terrain.
					if (location.m_maximumVegetation < 0.5f)
					{
						flags.Add("narrow_vegetation");
					}
					if (location.m_maxTerrainDelta < 8f)
					{
						flags.Add("tight_terrain");
					}
					if (location.m_surroundCheckVegetation)
					{
						flags.Add("surround_filter");
					}
					// BaseEntries repeats the group size on every row, so an id with two entries
					// gives two rows that each show 2. Paired settings are written as "min..max".
					stringBuilder.Append(id).Append('\t').Append(entries.Count)
						.Append('\t')
						.Append(parent)
						.Append('\t')
						.Append(location.m_enable)
						.Append('\t')
						.Append(location.m_biome)
						.Append('\t')
						.Append(location.m_biomeArea)
						.Append('\t')
						.Append(location.m_quantity)
						.Append('\t')
						.Append(location.m_prioritized)
						.Append('\t')
						.Append(location.m_unique)
						.Append('\t')
						.Append(location.m_group ?? "")
						.Append('\t')
						.Append(Number(location.m_minAltitude))
						.Append("..")
						.Append(Number(location.m_maxAltitude))
						.Append('\t')
						.Append(Number(location.m_minTerrainDelta))
						.Append("..")
						.Append(Number(location.m_maxTerrainDelta))
						.Append('\t')
						.Append(Number(location.m_minimumVegetation))
						.Append("..")
						.Append(Number(location.m_maximumVegetation))
						.Append('\t')
						.Append(location.m_surroundCheckVegetation)
						.Append('\t')
						.Append(Number(location.m_minDistance))
						.Append("..")
						.Append(Number(location.m_maxDistance))
						.Append('\t')
						.Append(Number(location.m_minDistanceFromSimilar))
						.Append('\t')
						.Append(location.m_snapToWater)
						.Append('\t')
						.AppendLine(string.Join(",", flags.ToArray()));
				}
			}
			// Creates the output directory if needed before the write below.
			DiagnosticReportPaths.EnsureDirectory();
			// Overwrites any earlier report.
			File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_LocationPlacementRisks.tsv"), stringBuilder.ToString(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
		}
		catch (Exception ex)
		{
			ModLog.WarningOnce("norlazo-location-risk-diagnostic-failed", "[Diagnostics] Location placement risk report failed: " + ex.GetBaseException().Message);
		}
	}

	/// <summary>
	/// Formats with invariant culture and up to three decimals, dropping trailing zeros, e.g. 2f
	/// gives "2", 1.5f gives "1.5" and 0.12345f gives "0.123". This keeps the separator a dot under
	/// any locale.
	/// </summary>
	private static string Number(float value)
	{
		return value.ToString("0.###", CultureInfo.InvariantCulture);
	}
}
