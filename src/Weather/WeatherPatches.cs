/*
 * Registers the catalog weathers once per world session, when the environment manager wakes. All
 * environments are appended first, from the main catalog, the hail environment and the vanilla
 * expansion catalog, and the biome entries come after. This order matters because a biome entry is
 * skipped when its environment cannot be found. _registeredManager and MissingParentsLogged hold
 * the state for the session, and ResetSession clears both. A failed registration is logged and
 * leaves the manager unmarked, so a later Awake of the same manager tries again.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Misc;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Weather
{
    /// <summary>
    /// Puts the weather catalogs into the environment manager when it wakes: each definition
    /// becomes an environment that borrows its particle systems, environment object and music
    /// from the vanilla environment named by ParticleParent, and each biome entry is added to its
    /// biome's list. Names already present are reused, so a repeat run appends nothing twice.
    /// Only with the World feature on.
    /// </summary>
    [HarmonyPatch]
    internal static class WeatherPatches
    {
        /// <summary>
        /// The manager of this world session that was already filled. Cleared by ResetSession, so
        /// the manager of the next session is filled again.
        /// </summary>
        private static EnvMan _registeredManager;
        /// <summary>
        /// Particle parent names already warned about, so each missing parent is reported once per
        /// session.
        /// </summary>
        private static readonly HashSet<string> MissingParentsLogged = new HashSet<string>(StringComparer.Ordinal);

        [HarmonyPatch(typeof(EnvMan), "Awake")]
        [HarmonyPostfix]
        private static void EnvMan_Awake_Postfix(EnvMan __instance)
        {
            // ReferenceEquals compares identity directly, without Unity's overloaded equality for
            // engine objects.
            if (__instance == null || !FeatureGate.Enabled(RuntimeFeature.World) || ReferenceEquals(_registeredManager, __instance))
                return;

            try
            {
                Register(__instance);
                // Set only after Register returns normally, so after an exception the manager is
                // filled again next time. Names already present are skipped, so nothing is
                // appended twice.
                _registeredManager = __instance;
            }
            catch (Exception e)
            {
                ModLog.Error("[RalneZo] Failed to register weather environments.\n" + e);
            }
        }

        internal static void ResetSession()
        {
            _registeredManager = null;
            MissingParentsLogged.Clear();
        }

        private static void Register(EnvMan envMan)
        {
            // Null lists end the run early, yet the manager is still marked as registered by the
            // caller.
            if (envMan.m_environments == null || envMan.m_biomes == null) return;
            int added = 0;
            // When two catalogs share a name, the first one registered wins, because
            // AddEnvironment skips a name that already exists.
            foreach (WeatherDefinition definition in WeatherCatalog.Environments) added += AddEnvironment(envMan, definition);
            added += AddEnvironment(envMan, WeatherCatalog.HailEnvironment);
            foreach (WeatherDefinition definition in VanillaWeatherExpansionCatalog.Environments) added += AddEnvironment(envMan, definition);

            int entries = 0;
            foreach (BiomeWeatherDefinition entry in WeatherCatalog.BiomeEntries) entries += AddBiomeEntry(envMan, entry);
            foreach (BiomeWeatherDefinition entry in VanillaWeatherExpansionCatalog.BiomeEntries) entries += AddBiomeEntry(envMan, entry);
            ModLog.DiagnosticInfo("Weather", "Weather registration complete: environments added=" + added + ", biome entries added=" + entries + ".");
        }

        private static int AddEnvironment(EnvMan envMan, WeatherDefinition definition)
        {
            // A name that is already registered, vanilla or from an earlier catalog, is not
            // overwritten and counts as 0.
            if (definition == null || string.IsNullOrEmpty(definition.Name) || DeepNorthEnvironmentService.FindEnvironment(envMan, definition.Name) != null)
                return 0;

            EnvSetup parent = DeepNorthEnvironmentService.FindEnvironment(envMan, definition.ParticleParent);
            // An empty ParticleParent gives an environment without weather effects and logs no
            // warning.
            if (parent == null && !string.IsNullOrEmpty(definition.ParticleParent) && MissingParentsLogged.Add(definition.ParticleParent))
                ModLog.DiagnosticWarning("Weather", "Particle parent '" + definition.ParticleParent + "' was not found; '" + definition.Name + "' has no weather effects.");

            // The new environment points at the parent's particle array, music and environment
            // object; it does not copy them. Without a parent it gets an empty particle array and
            // no music.
            envMan.AppendEnvironment(new EnvSetup
            {
                m_name = definition.Name,
                m_default = false,
                m_isWet = definition.IsWet,
                m_isFreezing = definition.IsFreezing,
                m_isFreezingAtNight = definition.IsFreezingAtNight,
                m_isCold = definition.IsCold,
                m_isColdAtNight = definition.IsColdAtNight,
                m_alwaysDark = definition.AlwaysDark,
                m_ambColorDay = definition.AmbientDay,
                m_ambColorNight = definition.AmbientNight,
                m_fogColorDay = definition.FogDay,
                m_fogColorNight = definition.FogNight,
                m_fogColorMorning = definition.FogMorning,
                m_fogColorEvening = definition.FogEvening,
                m_fogColorSunDay = definition.FogSunDay,
                m_fogColorSunNight = definition.FogSunNight,
                m_fogColorSunMorning = definition.FogSunMorning,
                m_fogColorSunEvening = definition.FogSunEvening,
                m_fogDensityDay = definition.FogDensityDay,
                m_fogDensityNight = definition.FogDensityNight,
                m_fogDensityMorning = definition.FogDensityMorning,
                m_fogDensityEvening = definition.FogDensityEvening,
                m_sunColorDay = definition.SunDay,
                m_sunColorNight = definition.SunNight,
                m_sunColorMorning = definition.SunMorning,
                m_sunColorEvening = definition.SunEvening,
                m_lightIntensityDay = definition.LightIntensityDay,
                m_lightIntensityNight = definition.LightIntensityNight,
                m_sunAngle = definition.SunAngle,
                m_windMin = definition.WindMin,
                m_windMax = definition.WindMax,
                m_rainCloudAlpha = definition.RainCloudAlpha,
                m_ambientVol = definition.AmbientVol,
                m_musicDay = parent != null ? parent.m_musicDay : null,
                m_musicNight = parent != null ? parent.m_musicNight : null,
                m_musicMorning = parent != null ? parent.m_musicMorning : null,
                m_musicEvening = parent != null ? parent.m_musicEvening : null,
                m_psystems = parent != null && parent.m_psystems != null ? parent.m_psystems : new GameObject[0],
                m_psystemsOutsideOnly = parent != null && parent.m_psystemsOutsideOnly,
                m_envObject = parent != null ? parent.m_envObject : null
            });
            // Each call that appends returns 1, and Register sums these for the diagnostic log.
            return 1;
        }

        /// <summary>
        /// An entry naming an environment that is not registered is skipped.
        /// </summary>
        private static int AddBiomeEntry(EnvMan envMan, BiomeWeatherDefinition definition)
        {
            if (definition == null || string.IsNullOrEmpty(definition.Environment)) return 0;
            EnvSetup env = DeepNorthEnvironmentService.FindEnvironment(envMan, definition.Environment);
            // Entries are skipped when their environment was neither in the game nor added above.
            if (env == null) return 0;

            BiomeEnvSetup setup = DeepNorthEnvironmentService.FindBiomeSetup(envMan, definition.Biome);
            // A biome with no setup yet gets a new one named with the NORLAZO_ prefix. It is
            // looked up again after the append; if the lookup finds nothing, the local object is
            // used.
            if (setup == null)
            {
                setup = new BiomeEnvSetup
                {
                    m_name = "NORLAZO_" + definition.Biome,
                    m_biome = definition.Biome,
                    m_environments = new List<EnvEntry>()
                };
                envMan.AppendBiomeSetup(setup);
                setup = DeepNorthEnvironmentService.FindBiomeSetup(envMan, definition.Biome) ?? setup;
            }
            // The setup may be one found in the manager whose list is null, so the list is created
            // before it is scanned.
            if (setup.m_environments == null) setup.m_environments = new List<EnvEntry>();

            for (int i = 0; i < setup.m_environments.Count; i++)
            {
                EnvEntry existing = setup.m_environments[i];
                // A matching entry is relinked to the current EnvSetup while its weight is kept.
                // It returns 0, so a repeat run neither duplicates nor counts it.
                if (existing != null && string.Equals(existing.m_environment, definition.Environment, StringComparison.Ordinal))
                {
                    existing.m_env = env;
                    return 0;
                }
            }

            // The entry takes the definition's weight. The counter goes up only for entries that
            // are really new.
            setup.m_environments.Add(new EnvEntry
            {
                m_environment = definition.Environment,
                m_weight = definition.Weight,
                m_env = env
            });
            return 1;
        }
    }
}
