/*
 * Checks that a fixed list of five world-find prefabs reached the asset registry, the network
 * scene and the zone system's vegetation list. Write produces a tab-separated audit with one row
 * per id. ValidateRuntimeRegistration logs an error for each failed requirement and returns how
 * many there were. Ids starting with "Pickable_" must contain a Pickable component, and the others
 * a Container.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Brivovel.Core.Assets;
using UnityEngine;

namespace Brivovel.Core.Diagnostics
{
    internal static class WorldFindRegistrationDiagnosticService
    {
        private static readonly string[] Ids = new[]
        {
            "AbandonedSatchel_bal", "RottenSupplyCrate_bal", "StubbeHiddenCache_bal",
            "Pickable_BirdNest_bal", "Pickable_WormMound_bal"
        };

        internal static void Write(ZNetScene scene)
        {
            if (scene == null || scene.m_prefabs == null) return;
            try
            {
                var sb = new StringBuilder(2048);
                sb.AppendLine("PrefabId\tAssetRegistry\tZNetScene\tRootZNetView\tGameplayComponent\tRenderers\tZoneSystemEntries\tZoneMinMax\tDiagnosis");
                var zones = ZoneSystem.instance;
                for (int i = 0; i < Ids.Length; i++)
                {
                    string id = Ids[i];
                    GameObject asset = FindAsset(id);
                    GameObject runtime = scene.GetPrefab(id);
                    // The scene-registered prefab is preferred. The registry asset fills in when
                    // the scene lacks it, so the component and renderer columns are still filled
                    // for unregistered ids.
                    GameObject prefab = runtime != null ? runtime : asset;
                    var pickable = id.StartsWith("Pickable_", StringComparison.Ordinal);
                    bool zdo = prefab != null && prefab.GetComponent<ZNetView>() != null;
                    bool component = prefab != null && (pickable ? prefab.GetComponentInChildren<Pickable>(true) != null : prefab.GetComponentInChildren<Container>(true) != null);
                    int renderers = prefab != null ? prefab.GetComponentsInChildren<Renderer>(true).Length : 0;
                    int entries = 0;
                    var ranges = new StringBuilder();
                    // Every vegetation entry whose prefab name matches is counted, including
                    // disabled ones. Each match's min..max pair is listed, so two entries appear
                    // as "1..3 | 0.5..2".
                    if (zones != null && zones.m_vegetation != null)
                    {
                        for (int v = 0; v < zones.m_vegetation.Count; v++)
                        {
                            var veg = zones.m_vegetation[v];
                            if (veg == null || veg.m_prefab == null || !string.Equals(veg.m_prefab.name, id, StringComparison.Ordinal)) continue;
                            entries++;
                            if (ranges.Length > 0) ranges.Append(" | ");
                            ranges.Append(veg.m_min.ToString("0.###", CultureInfo.InvariantCulture)).Append("..").Append(veg.m_max.ToString("0.###", CultureInfo.InvariantCulture));
                        }
                    }
                    // The first failing check in this chain gives the row's diagnosis. Because the
                    // asset check comes first, an id registered in the scene but absent from the
                    // registry still reports MISSING_BUNDLE_PREFAB_OR_ASSET_REJECTED. Rows that
                    // pass every check get REGISTERED_CHECK_NEW_UNGENERATED_ZONES.
                    string diagnosis = asset == null ? "MISSING_BUNDLE_PREFAB_OR_ASSET_REJECTED"
                        : !zdo ? "MISSING_ROOT_ZNETVIEW"
                        : runtime == null ? "NOT_REGISTERED_IN_ZNETSCENE"
                        : !component ? (pickable ? "MISSING_PICKABLE" : "MISSING_CONTAINER")
                        : zones == null || zones.m_vegetation == null ? "ZONESYSTEM_NOT_READY"
                        : entries == 0 ? "NOT_REGISTERED_IN_ZONESYSTEM"
                        : renderers == 0 ? "NO_RENDERER_REVIEW_ASSET"
                        : "REGISTERED_CHECK_NEW_UNGENERATED_ZONES";
                    sb.Append(id).Append('\t').Append(asset != null ? "PRESENT" : "ABSENT").Append('\t')
                      .Append(runtime != null ? "PRESENT" : "ABSENT").Append('\t').Append(zdo ? "YES" : "NO").Append('\t')
                      .Append(component ? "YES" : "NO").Append('\t').Append(renderers).Append('\t').Append(entries).Append('\t')
                      .Append(ranges).Append('\t').Append(diagnosis).AppendLine();
                }
                DiagnosticReportPaths.EnsureDirectory();
                File.WriteAllText(DiagnosticReportPaths.GetPath("NORLAZO_WorldFindRegistrationAudit.tsv"), sb.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // Failures are logged as diagnostic info with the exception type name and are not
                // rethrown.
                ModLog.DiagnosticInfo("WorldFindAudit", "Could not write registration report: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike Write, this uses only the scene prefab, never the registry asset. An id missing
        /// from the scene adds one error and skips its other checks. Only enabled vegetation
        /// entries count as registered, so one id adds at most three errors.
        /// </summary>
        internal static int ValidateRuntimeRegistration(ZNetScene scene)
        {
            if (scene == null) return 0;
            int errors = 0;
            ZoneSystem zones = ZoneSystem.instance;
            for (int i = 0; i < Ids.Length; i++)
            {
                string id = Ids[i];
                GameObject prefab = scene.GetPrefab(id);
                if (prefab == null) { errors++; ModLog.Error("[NORLAZO ReleaseValidation] FAIL: required world find missing from ZNetScene: " + id); continue; }
                if (prefab.GetComponent<ZNetView>() == null) { errors++; ModLog.Error("[NORLAZO ReleaseValidation] FAIL: required world find missing root ZNetView: " + id); }
                bool component = id.StartsWith("Pickable_", StringComparison.Ordinal)
                    ? prefab.GetComponentInChildren<Pickable>(true) != null
                    : prefab.GetComponentInChildren<Container>(true) != null;
                if (!component) { errors++; ModLog.Error("[NORLAZO ReleaseValidation] FAIL: required world find missing gameplay component: " + id); }
                // A missing or empty vegetation list skips the zone check instead of failing it,
                // so only the scene-side errors are counted then.
                if (zones == null || zones.m_vegetation == null || zones.m_vegetation.Count == 0) continue;
                bool registered = false;
                for (int v = 0; v < zones.m_vegetation.Count; v++)
                {
                    ZoneSystem.ZoneVegetation veg = zones.m_vegetation[v];
                    if (veg == null || !veg.m_enable || veg.m_prefab == null || !string.Equals(veg.m_prefab.name, id, StringComparison.Ordinal)) continue;
                    registered = true;
                    break;
                }
                if (!registered) { errors++; ModLog.Error("[NORLAZO ReleaseValidation] FAIL: required world find absent from active ZoneSystem vegetation: " + id); }
            }
            return errors;
        }

        /// <summary>
        /// A linear search of the registry's vegetation assets by exact ordinal name; the first
        /// match wins, and null is returned when nothing matches.
        /// </summary>
        private static GameObject FindAsset(string id)
        {
            for (int i = 0; i < AssetRegistry.Vegetation.Count; i++)
            {
                GameObject value = AssetRegistry.Vegetation[i];
                if (value != null && string.Equals(value.name, id, StringComparison.Ordinal)) return value;
            }
            return null;
        }
    }
}
