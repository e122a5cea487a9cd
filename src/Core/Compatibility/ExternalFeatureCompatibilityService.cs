/*
 * Decides, for each gameplay feature, whether another loaded plugin already provides it. It scans
 * the chainloader's plugin list and tests each plugin's GUID and name against that feature's
 * rules. Every public query goes through Resolve, which stores one result per feature in Cache, so
 * the first query fixes the answer until Reset is called. LogExternalSuppressionOnce uses the same
 * result and the Logged set to write at most one diagnostic per feature between Reset calls.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// Single source of truth for suppressing NORLAZO gameplay implementations when an
    /// equivalent external plugin already owns the same runtime behaviour.
    /// Suppression is explicit and never removes the external plugin's own logic.
    /// </summary>
    internal static class ExternalFeatureCompatibilityService
    {
        /// <summary>
        /// Result of one lookup; when External is false no provider was found, and Guid and Name
        /// stay null.
        /// </summary>
        private sealed class Match
        {
            internal bool External;
            internal string Guid;
            internal string Name;
        }

        /// <summary>
        /// Holds negative results too, so the plugin list is scanned at most once per feature
        /// between Reset calls.
        /// </summary>
        private static readonly Dictionary<ExternalFeature, Match> Cache = new Dictionary<ExternalFeature, Match>();
        /// <summary>
        /// Features whose suppression message has already been written.
        /// </summary>
        private static readonly HashSet<ExternalFeature> Logged = new HashSet<ExternalFeature>();

        /// <summary>
        /// Clears both sets, so the next query rescans the plugin list and a suppression message
        /// can be logged again.
        /// </summary>
        internal static void Reset()
        {
            Cache.Clear();
            Logged.Clear();
        }

        internal static bool IsExternalProviderActive(ExternalFeature feature)
        {
            return Resolve(feature).External;
        }

        /// <summary>
        /// Formats as "Name (guid)" when both are present, otherwise whichever one is non-empty;
        /// returns empty when no external provider matched.
        /// </summary>
        internal static string GetExternalProviderName(ExternalFeature feature)
        {
            Match match = Resolve(feature);
            if (!match.External) return string.Empty;
            if (!string.IsNullOrEmpty(match.Name) && !string.IsNullOrEmpty(match.Guid))
                return match.Name + " (" + match.Guid + ")";
            return !string.IsNullOrEmpty(match.Name) ? match.Name : match.Guid;
        }

        /// <summary>
        /// External ownership takes precedence over the flag, so the flag only chooses between the
        /// two non-external labels.
        /// </summary>
        internal static string GetProviderLabel(ExternalFeature feature, bool norlazoEnabled)
        {
            Match match = Resolve(feature);
            if (match.External) return "EXTERNAL";
            return norlazoEnabled ? "NORLAZO" : "DISABLED";
        }

        internal static void LogExternalSuppressionOnce(ExternalFeature feature)
        {
            Match match = Resolve(feature);
            // Logged.Add is only reached for external features, so a feature never gets marked as
            // logged while NORLAZO still owns it.
            if (!match.External || !Logged.Add(feature))
                return;
            ModLog.DiagnosticInfo("Compatibility",
                feature + " is provided by external plugin " +
                GetExternalProviderName(feature) +
                "; NORLAZO implementation is disabled for this feature to prevent double application.");
        }

        /// <summary>
        /// The first plugin in enumeration order that matches is taken, and any later matches are
        /// ignored.
        /// </summary>
        private static Match Resolve(ExternalFeature feature)
        {
            Match cached;
            if (Cache.TryGetValue(feature, out cached))
                return cached;

            Match resolved = new Match();
            foreach (KeyValuePair<string, PluginInfo> entry in Chainloader.PluginInfos)
            {
                PluginInfo info = entry.Value;
                // Entries without metadata cannot be matched and are skipped.
                if (info == null || info.Metadata == null)
                    continue;

                // Falls back to the dictionary key when the metadata GUID is null, so a stored
                // Guid or Name is never null once External is set.
                string guid = info.Metadata.GUID ?? entry.Key ?? string.Empty;
                string name = info.Metadata.Name ?? string.Empty;
                if (!Matches(feature, guid, name))
                    continue;

                resolved.External = true;
                resolved.Guid = guid;
                resolved.Name = name;
                break;
            }

            // Stored even when nothing matched, so a missing provider is not searched for again.
            Cache[feature] = resolved;
            return resolved;
        }

        private static bool Matches(ExternalFeature feature, string guid, string name)
        {
            // GUID and name are joined before normalizing, so a rule's two tokens may come one
            // from each. For example, a GUID ending in "venture" with the name "Warm Torches"
            // matches WarmTorches. The exact GUID checks below use the raw guid instead.
            string id = Normalize(guid + " " + name);
            switch (feature)
            {
                case ExternalFeature.PathTravel:
                    return (id.Contains("needforspeed") && id.Contains("venture")) ||
                        string.Equals(guid, "com.jstack424.treadwell", StringComparison.OrdinalIgnoreCase) ||
                        id.Contains("jstack424treadwell");
                case ExternalFeature.WarmTorches:
                    return id.Contains("warmtorches") && id.Contains("venture");
                case ExternalFeature.UnlockNotifications:
                    return (id.Contains("nounlockspam") && id.Contains("venture")) ||
                        id.Contains("wiresnotificationoverhaul");
                case ExternalFeature.AreaRepair:
                    // The first alternative also requires PathOfValheimanCompatibility.IsPresent()
                    // to return true, not just the GUID.
                    return (string.Equals(guid, "treextr.pathofvalheiman", StringComparison.OrdinalIgnoreCase) &&
                            PathOfValheimanCompatibility.IsPresent()) ||
                           string.Equals(guid, "com.orianaventure.mod.VentureAreaRepair", StringComparison.OrdinalIgnoreCase) ||
                           (id.Contains("arearepair") && id.Contains("venture"));
                case ExternalFeature.PathsideAssistance:
                    return id.Contains("pathsideassistance") && id.Contains("venture");
                case ExternalFeature.LogoutPersistence:
                    return string.Equals(guid, "com.orianaventure.mod.LogoutTweaks", StringComparison.OrdinalIgnoreCase) ||
                        (id.Contains("logouttweaks") && id.Contains("venture"));
                // Features without a rule are never treated as externally provided.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Lowercases the text and keeps only letters and digits, so "Warm_Torches-1.2" becomes
        /// "warmtorches12"; null or empty input gives empty.
        /// </summary>
        private static string Normalize(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            char[] buffer = new char[value.Length];
            int count = 0;
            for (int i = 0; i < value.Length; i++)
            {
                char c = char.ToLowerInvariant(value[i]);
                if (char.IsLetterOrDigit(c))
                    buffer[count++] = c;
            }
            return new string(buffer, 0, count);
        }
    }
}
