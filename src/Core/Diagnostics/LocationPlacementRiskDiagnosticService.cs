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
	private static readonly string[] HistoricalSparseIds = new string[24]
	{
		"CharredRuins2", "CharredRuins3", "HotSpring3", "WoodVillage2", "GoblinCamp2_1", "GoblinHut01", "TarPit1_1", "StoneTowerRuins05_leet", "StoneTowerRuins07_sunk", "StoneTowerRuins08_sunk",
		"StoneTowerRuins09_sunk", "StoneTowerRuins10_sunk", "SwampHut1_1", "SwampHut2_1", "SwampHut3_1", "GoblinHut02", "GoblinHut03", "TarPit2_1", "TarPit3_1", "NorthVillage",
		"IcePond1", "HotSpring2", "FimbulLocation01", "DN_hut01"
	};

	internal static void Write()
	{
		// Nothing is written until the zone system and its location list exist.
		if (!UnboundConfig.FullDiagnosticsEnabled || ZoneSystem.instance == null || ZoneSystem.instance.m_locations == null)
		{
			return;
		}
		try
		{
			List<ZoneSystem.ZoneLocation> locations = ZoneSystem.instance.m_locations;
			// Ordinal keys make ids match case-sensitively. Entries that share a prefab name are
			// grouped, so duplicates appear as separate rows.
			Dictionary<string, List<ZoneSystem.ZoneLocation>> dictionary = new Dictionary<string, List<ZoneSystem.ZoneLocation>>(StringComparer.Ordinal);
			for (int i = 0; i < locations.Count; i++)
			{
				ZoneSystem.ZoneLocation zoneLocation = locations[i];
				if (zoneLocation != null && !string.IsNullOrEmpty(zoneLocation.m_prefabName))
				{
					if (!dictionary.TryGetValue(zoneLocation.m_prefabName, out var value))
					{
						value = (dictionary[zoneLocation.m_prefabName] = new List<ZoneSystem.ZoneLocation>(1));
					}
					value.Add(zoneLocation);
				}
			}
			StringBuilder stringBuilder = new StringBuilder(12000);
			stringBuilder.AppendLine("NORLAZO - HISTORICALLY SPARSE LOCATION PLACEMENT / FINAL BASE CATALOG");
			stringBuilder.AppendLine("Source: historical worldgen LogOutput(20261005-202204).log; counts not refreshed by this report.");
			stringBuilder.AppendLine("No placement attempts are performed. This is NOT proof of the cause of a zero count.");
			stringBuilder.AppendLine("Check NORLAZO_Locations_Current.tsv and NORLAZO_AltBiomeLocationBlocks.tsv for alt-biome records and blocks.");
			stringBuilder.AppendLine("Id\tBaseEntries\tAltBiomeParent\tEnabled\tBiome\tArea\tQuantity\tPrioritized\tUnique\tGroup\tAltitude\tTerrainDelta\tVegetation\tSurroundVegetation\tDistance\tSimilarSpacing\tSnapToWater\tFlags");
			foreach (string text in HistoricalSparseIds)
			{
				// An id missing from the location list gets a short three-column row instead of
				// the full layout.
				if (!dictionary.TryGetValue(text, out var value2))
				{
					stringBuilder.Append(text).AppendLine("\t0\tMISSING_IN_BASE_LIST");
					continue;
				}
				foreach (ZoneSystem.ZoneLocation item in value2)
				{
					List<string> list = new List<string>();
					string parent = AltBiomeCompat.GetParent(item);
					if (!string.IsNullOrEmpty(parent))
					{
						list.Add("native_altbiome_profile");
					}
					if (!item.m_enable)
					{
						list.Add("disabled");
					}
					if (item.m_quantity <= 0)
					{
						list.Add("no_quantity");
					}
					if (item.m_maxAltitude < item.m_minAltitude)
					{
						list.Add("inverted_altitude");
					}
					if (item.m_maxTerrainDelta < item.m_minTerrainDelta)
					{
						list.Add("inverted_terrain");
					}
					if (item.m_maximumVegetation < item.m_minimumVegetation)
					{
						list.Add("inverted_vegetation");
					}
					// A maximum of zero or below is never compared, so only a positive upper bound
					// can be flagged as inverted.
					if (item.m_maxDistance > 0f && item.m_minDistance > item.m_maxDistance)
					{
						list.Add("inverted_distance");
					}
					// The 0.5 and 8 thresholds mark tight rules, not invalid ones. For example,
					// vegetation 0..0.4 or terrain delta 0..6 adds a flag.
					if (item.m_maximumVegetation < 0.5f)
					{
						list.Add("narrow_vegetation");
					}
					if (item.m_maxTerrainDelta < 8f)
					{
						list.Add("tight_terrain");
					}
					if (item.m_surroundCheckVegetation)
					{
						list.Add("surround_filter");
					}
					// One row per entry. BaseEntries repeats the group size on every row for the
					// same id, and a null parent appends nothing, which leaves that column empty.
					// The column order must match the header line.
					stringBuilder.Append(text).Append('\t').Append(value2.Count)
						.Append('\t')
						.Append(parent)
						.Append('\t')
						.Append(item.m_enable)
						.Append('\t')
						.Append(item.m_biome)
						.Append('\t')
						.Append(item.m_biomeArea)
						.Append('\t')
						.Append(item.m_quantity)
						.Append('\t')
						.Append(item.m_prioritized)
						.Append('\t')
						.Append(item.m_unique)
						.Append('\t')
						.Append(item.m_group ?? "")
						.Append('\t')
						.Append(Number(item.m_minAltitude))
						.Append("..")
						.Append(Number(item.m_maxAltitude))
						.Append('\t')
						.Append(Number(item.m_minTerrainDelta))
						.Append("..")
						.Append(Number(item.m_maxTerrainDelta))
						.Append('\t')
						.Append(Number(item.m_minimumVegetation))
						.Append("..")
						.Append(Number(item.m_maximumVegetation))
						.Append('\t')
						.Append(item.m_surroundCheckVegetation)
						.Append('\t')
						.Append(Number(item.m_minDistance))
						.Append("..")
						.Append(Number(item.m_maxDistance))
						.Append('\t')
						.Append(Number(item.m_minDistanceFromSimilar))
						.Append('\t')
						.Append(item.m_snapToWater)
						.Append('\t')
						.AppendLine(string.Join(",", list.ToArray()));
				}
			}
			DiagnosticReportPaths.EnsureDirectory();
			// UTF-8 without a byte order mark, so the first header cell reads as plain "Id".
			File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_LocationPlacementRisks.tsv"), stringBuilder.ToString(), new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
		}
		catch (Exception ex)
		{
			ModLog.WarningOnce("norlazo-location-risk-diagnostic-failed", "[Diagnostics] Location placement risk report failed: " + ex.GetBaseException().Message);
		}
	}

	/// <summary>
	/// Invariant culture keeps '.' as the decimal separator on any locale, so ranges like
	/// "-1000..12.5" stay parseable. At most three decimals are kept, so 12.34567 prints as
	/// "12.346".
	/// </summary>
	private static string Number(float value)
	{
		return value.ToString("0.###", CultureInfo.InvariantCulture);
	}
}
