/*
 * Writes a tab-separated table with one row per quality-of-life feature. Each row shows whether
 * its NORLAZO config entry is on, the provider label, any active external provider, and free-text
 * details. Config entries are read defensively, so a missing entry shows as false or "<null>"
 * instead of failing the report. It runs only with full diagnostics enabled, and any exception is
 * logged once under a fixed key.
 */
using System;
using System.Text;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using BepInEx.Configuration;
using Brivovel.Features;
using Brivovel.Features.Interface;

namespace Brivovel.Core.Diagnostics
{
    internal static class QualityOfLifeFeatureDiagnosticService
    {
        private const string FileName = "NORLAZO_QoLFeatureState.tsv";

        internal static void Write()
        {
            if (!Brivovel.Core.Configuration.UnboundConfig.FullDiagnosticsEnabled)
                return;

            try
            {
                // The directory is ensured before any rows are built, so a failure there skips the
                // whole report.
                DiagnosticReportPaths.EnsureDirectory();
                var sb = new StringBuilder();
                sb.AppendLine("Feature	NORLAZOEnabled	Provider	ExternalProvider	Details");
                Add(sb, "PathTravel", Bool(QualityOfLifeConfig.PathTravel), ExternalFeature.PathTravel, "dirt/stone paths + supported structures + cleared-ground fallback");
                Add(sb, "WarmTorches", Bool(QualityOfLifeConfig.WarmHeldTorches), ExternalFeature.WarmTorches, "held ItemType.Torch; ordinary Cold only; Freezing is preserved");
                Add(sb, "UnlockNotifications", Bool(QualityOfLifeConfig.UnlockNotifications), ExternalFeature.UnlockNotifications,
                    "aggregated pooled NORLAZO stack; " + UnlockNotificationService.GetDiagnosticSummary());
                // The pickup and skill-XP rows are checked against
                // ExternalFeature.UnlockNotifications, so their provider columns match the unlock
                // row.
                Add(sb, "PickupNotifications", Bool(QualityOfLifeConfig.PickupNotificationAggregation), ExternalFeature.UnlockNotifications,
                    UnlockNotificationService.GetDiagnosticSummary());
                Add(sb, "SkillXpNotifications", Bool(QualityOfLifeConfig.SkillXpNotifications), ExternalFeature.UnlockNotifications,
                    UnlockNotificationService.GetDiagnosticSummary());
                // Radius and cap are embedded as text; for instance, radius 12.5 and cap 200 give
                // "radius=12.5; cap=200".
                Add(sb, "AreaRepair", Bool(QualityOfLifeConfig.AreaRepair), ExternalFeature.AreaRepair,
                    "radius=" + Float(QualityOfLifeConfig.AreaRepairRadius) + "; cap=" + Int(QualityOfLifeConfig.AreaRepairMaxPieces));
                Add(sb, "LogoutPersistence", Bool(QualityOfLifeConfig.LogoutStatusPersistence), ExternalFeature.LogoutPersistence,
                    "versioned Player.m_customData whitelist persistence");
                System.IO.File.WriteAllText(DiagnosticReportPaths.GetPath(FileName), sb.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("qol-feature-diagnostic-failed", "QoL feature-state report failed; gameplay continues: " + ex.Message);
            }
        }

        /// <summary>
        /// Columns are appended in header order (Feature, NORLAZOEnabled, Provider,
        /// ExternalProvider, Details), and every text value goes through Safe.
        /// </summary>
        private static void Add(StringBuilder sb, string name, bool enabled, ExternalFeature feature, string details)
        {
            // ExternalProvider holds a name only while that provider is active, otherwise it is
            // empty. The Provider column comes from GetProviderLabel, which also receives the NORLAZO
            // enabled flag.
            var provider = ExternalFeatureCompatibilityService.IsExternalProviderActive(feature)
                ? ExternalFeatureCompatibilityService.GetExternalProviderName(feature)
                : string.Empty;
            var activeProvider = ExternalFeatureCompatibilityService.GetProviderLabel(feature, enabled);
            sb.Append(Safe(name)).Append('\t').Append(enabled ? "true" : "false")
              .Append('\t').Append(Safe(activeProvider))
              .Append('\t').Append(Safe(provider))
              .Append('\t').Append(Safe(details)).AppendLine();
        }

        /// <summary>
        /// A missing entry reads as disabled.
        /// </summary>
        private static bool Bool(ConfigEntry<bool> entry) { return entry != null && entry.Value; }
        /// <summary>
        /// The "0.###" pattern with the invariant culture keeps at most three decimals and always
        /// uses a dot, so 3.14159 becomes "3.142" and 10 becomes "10".
        /// </summary>
        private static string Float(ConfigEntry<float> entry) { return entry != null ? entry.Value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) : "<null>"; }
        private static string Int(ConfigEntry<int> entry) { return entry != null ? entry.Value.ToString(System.Globalization.CultureInfo.InvariantCulture) : "<null>"; }
        /// <summary>
        /// Tabs and line breaks become spaces so a value cannot add columns or rows to the table.
        /// </summary>
        private static string Safe(string value) { return (value ?? string.Empty).Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' '); }
    }
}
