/*
 * Writes a text snapshot of the live EnvMan catalog without changing it. The current environment
 * is read through reflection. Each registered EnvSetup is listed with a source label, which comes
 * from a name lookup built from the NORLAZO weather catalogs. Every biome's environment entries
 * are then listed and checked against the registered names, followed by a fixed list of
 * weather-gate names. Write leaves path empty and returns false when full diagnostics are off,
 * EnvMan or its lists are missing, or any step throws. On success it writes a UTF-8 file in the
 * report folder and returns its path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Brivovel.Weather;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// Runtime-only EnvMan snapshot. NORLAZO EnvSetups are declarative; this file records the registered
    /// result so NORLAZO catalog sources, BMM weather gates and non-NORLAZO mods can be separated
    /// without adding a hard dependency or persistent runtime patch.
    /// </summary>
    internal static class EnvironmentCatalogDiagnosticService
    {
        private const string ReportName = "NORLAZO_EnvMan_Weather.txt";
        /// <summary>
        /// Names that start with this prefix and are in no catalog get the clone label instead of
        /// "unattributed".
        /// </summary>
        private const string FreezingPrefix = "NORLAZO_DeepNorth_Freezing_";

        internal static bool Write(out string path)
        {
            // Set before every early return, so a caller always gets a defined value, even on
            // failure.
            path = string.Empty;
            if (!Configuration.UnboundConfig.FullDiagnosticsEnabled) return false;
            EnvMan manager = EnvMan.instance;
            // These returns come before the try block, so they log nothing.
            if (manager == null || manager.m_environments == null || manager.m_biomes == null) return false;
            try
            {
                Dictionary<string, string> sources = BuildProvenance();
                StringBuilder report = new StringBuilder(16 * 1024);
                report.AppendLine("NORLAZO — live EnvMan environment catalog");
                report.AppendLine("Captured (UTC): " + DateTime.UtcNow.ToString("o"));
                report.AppendLine("Source labels identify NORLAZO catalog matches, NOT which plugin registered an EnvSetup; runtime provenance is unavailable.");
                report.AppendLine("Any NORLAZO name in source may be absent at runtime if registration or particle-parent resolution failed.");
                report.AppendLine("Environment selection and time restrictions from other mods are not inferred by this report.");
                report.AppendLine();
                string current = ReadCurrentEnvironment(manager);
                report.AppendLine("CURRENT ENVIRONMENT: " + current);
                report.AppendLine("REGISTERED ENVIRONMENTS (" + manager.m_environments.Count + " entries):");
                // Filled while the registered list is written, and read by both later sections, so
                // those sections have to follow this loop. Ordinal comparison means names that
                // differ only in case count as different. Duplicate names collapse into one entry.
                HashSet<string> registered = new HashSet<string>(StringComparer.Ordinal);
                for (int i = 0; i < manager.m_environments.Count; i++)
                {
                    EnvSetup setup = manager.m_environments[i];
                    if (setup == null) continue;
                    // A null name becomes empty, because a dictionary lookup with a null key would
                    // throw.
                    string name = setup.m_name ?? string.Empty;
                    string source;
                    // A name in no NORLAZO catalog may still be a Deep North freezing clone. For
                    // "NORLAZO_DeepNorth_Freezing_Snow", the underlying source is shown as "Snow".
                    if (!sources.TryGetValue(name, out source))
                    {
                        if (name.StartsWith(FreezingPrefix, StringComparison.Ordinal))
                            source = "NORLAZO Deep North freezing clone name; underlying source: " +
                                     name.Substring(FreezingPrefix.Length);
                        else source = "unattributed (vanilla / Expand World / other)";
                    }
                    // i is the position in m_environments, so skipped null entries leave gaps in
                    // the numbering. The FX count is 0 when m_psystems is null.
                    report.AppendLine("  " + i + " | " + name + " | source=" + source +
                                      " | wet=" + setup.m_isWet + " | dark=" + setup.m_alwaysDark +
                                      " | freezing(day/night)=" + setup.m_isFreezing + "/" + setup.m_isFreezingAtNight +
                                      " | cold(day/night)=" + setup.m_isCold + "/" + setup.m_isColdAtNight +
                                      " | FX=" + (setup.m_psystems != null ? setup.m_psystems.Length : 0));
                    registered.Add(name);
                }
                report.AppendLine();
                report.AppendLine("BIOME ENVIRONMENT ENTRIES:");
                for (int b = 0; b < manager.m_biomes.Count; b++)
                {
                    BiomeEnvSetup biome = manager.m_biomes[b];
                    if (biome == null) continue;
                    // The Biome line is written before the null check, so a biome with no entry
                    // list still appears, with nothing under it.
                    report.AppendLine("  Biome=" + biome.m_biome);
                    if (biome.m_environments == null) continue;
                    foreach (EnvEntry entry in biome.m_environments)
                    {
                        if (entry == null) continue;
                        string name = entry.m_environment ?? string.Empty;
                        // inEnvMan tests the name against the registered set, while resolved tests
                        // the entry's linked EnvSetup. A name can be registered but not linked,
                        // which shows as inEnvMan=True resolved=False.
                        report.AppendLine("    " + name +
                                          " | weight=" + entry.m_weight +
                                          " | inEnvMan=" + registered.Contains(name) +
                                          " | resolved=" + (entry.m_env != null) +
                                          " | ashlandsOverride=" + entry.m_ashlandsOverride +
                                          " | deepnorthOverride=" + entry.m_deepnorthOverride);
                    }
                }
                report.AppendLine();
                report.AppendLine("BMM WEATHER GATE CANDIDATES (registration only, not a spawn simulation):");
                // These names are only checked for exact ordinal registration. Nothing about
                // weights or selection is computed.
                string[] candidates =
                {
                    "ThunderStorm", "Mistlands_thunder", "BrivovelBiomes_Darklands_BlackStorm",
                    "BrivovelBiomes_Graushore_SeaSquall", "NORLAZO_DeepNorth_Hail", "BrivovelBiomes_SporeRain"
                };
                foreach (string candidate in candidates)
                    report.AppendLine("  " + candidate + " | registered=" + registered.Contains(candidate));
                // The folder is created only after the whole report is built, so a failure while
                // building it leaves the disk untouched.
                DiagnosticReportPaths.EnsureDirectory();
                path = DiagnosticReportPaths.GetPath(ReportName);
                File.WriteAllText(path, report.ToString(), Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                // Covers both report building and the file write, and logs the innermost
                // exception's message.
                ModLog.DiagnosticWarning("Weather", "Manual EnvMan report failed: " +
                                          ex.GetBaseException().Message);
                return false;
            }
        }

        private static Dictionary<string, string> BuildProvenance()
        {
            // Later assignments overwrite earlier ones for the same name. A name in WeatherCatalog
            // and in the migrated catalog gets the migrated label, and the Hail entry's label
            // replaces either one.
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (WeatherDefinition definition in WeatherCatalog.Environments)
                if (definition != null && !string.IsNullOrEmpty(definition.Name))
                    result[definition.Name] = "declared in NORLAZO WeatherCatalog (FX source: " + definition.ParticleParent + ")";
            foreach (WeatherDefinition definition in VanillaWeatherExpansionCatalog.Environments)
                if (definition != null && !string.IsNullOrEmpty(definition.Name))
                    result[definition.Name] = "declared in NORLAZO migrated EW catalog (FX source: " + definition.ParticleParent + ")";
            WeatherDefinition hail = WeatherCatalog.HailEnvironment;
            if (hail != null && !string.IsNullOrEmpty(hail.Name))
                result[hail.Name] = "declared in NORLAZO Hail catalog (FX source: " + hail.ParticleParent + ")";
            return result;
        }

        /// <summary>
        /// Tries a parameterless GetCurrentEnvironment of any visibility, then three field names in
        /// order, and returns the first non-empty name. A reflection exception is logged at info
        /// level. Both that case and "nothing found" return the fixed fallback text.
        /// </summary>
        private static string ReadCurrentEnvironment(EnvMan manager)
        {
            try
            {
                MethodInfo method = typeof(EnvMan).GetMethod(
                    "GetCurrentEnvironment", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                    null, Type.EmptyTypes, null);
                if (method != null)
                {
                    // The invoked result can be an EnvSetup or a string. EnvironmentName handles
                    // both cases.
                    string name = EnvironmentName(method.Invoke(manager, null));
                    if (!string.IsNullOrEmpty(name)) return name;
                }
                string[] fields = { "m_currentEnv", "m_currentEnvironment", "m_currentEnvName" };
                foreach (string fieldName in fields)
                {
                    FieldInfo field = typeof(EnvMan).GetField(
                        fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (field == null) continue;
                    string name = EnvironmentName(field.GetValue(manager));
                    if (!string.IsNullOrEmpty(name)) return name;
                }
            }
            catch (Exception ex)
            {
                ModLog.DiagnosticInfo("Weather", "Current environment reflection unavailable: " +
                                     ex.GetBaseException().Message);
            }
            return "not exposed by this EnvMan build";
        }

        private static string EnvironmentName(object value)
        {
            EnvSetup setup = value as EnvSetup;
            // Any other type, or null, yields null, so the caller moves on to the next candidate.
            return setup != null ? setup.m_name : value as string;
        }
    }
}
