/*
 * Adds an optional freezing weather environment to the environment manager's Ocean and Deep North
 * biome setups, and gives Leviathans in the Deep North a crystal-tinted material.
 * EnvMan_Awake_Postfix checks the World feature gate and the legacy flag. RegisterEnvironment then
 * finds or builds the EnvSetup, adds weighted entries to both biome setups, and relinks each
 * matching entry's m_env. The static flags _registered and _disabledNoticeLogged and the cached
 * material persist across calls until Reset clears them. Leviathan_Awake_Postfix checks the
 * creature's position, then points every renderer slot at one shared crystal material.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Misc
{
    internal static class DeepNorthEnvironmentService
    {
        /// <summary>
        /// EnvName serves as both the EnvSetup name and the m_environment key, and entries are
        /// matched against it by ordinal comparison.
        /// </summary>
        private const string EnvName = "DeepNorth_Freezing";
        private const string OceanSetupName = "BrivovelNature_Ocean_DeepNorthOverride";
        private const string DeepNorthSetupName = "BrivovelNature_DeepNorth_Freezing";
        /// <summary>
        /// While this is false, EnvMan_Awake_Postfix stops after the one-time notice and nothing is
        /// registered.
        /// </summary>
        internal static readonly bool EnableLegacyFreezingEnvironment = false;

        /// <summary>
        /// Set after the first full registration, so later Awake calls only rebind references
        /// instead of adding entries again.
        /// </summary>
        private static bool _registered;
        /// <summary>
        /// Keeps the disabled notice to one log line until Reset clears it.
        /// </summary>
        private static bool _disabledNoticeLogged;

        /// <summary>
        /// The parameter name __instance follows Harmony's convention for the patched object. The
        /// checks run in order: feature gate, legacy flag, then null instance. Exceptions from
        /// registration are logged, not rethrown, so the manager's own Awake is not interrupted.
        /// </summary>
        internal static void EnvMan_Awake_Postfix(EnvMan __instance)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.World))
                return;

            if (!EnableLegacyFreezingEnvironment)
            {
                if (!_disabledNoticeLogged)
                {
                    _disabledNoticeLogged = true;
                    ModLog.DiagnosticInfo("DeepNorth", "Legacy DeepNorth_Freezing environment is preserved but disabled; vanilla Deep North environments remain authoritative.");
                }
                return;
            }

            if (__instance == null)
            {
                ModLog.Warning("[RalneZo] EnvMan instance was null in Awake postfix.");
                return;
            }

            try
            {
                RegisterEnvironment(__instance);
            }
            catch (Exception e)
            {
                ModLog.Error("[RalneZo] Failed to register Deep North environment.\n" + e);
            }
        }

        /// <summary>
        /// On the first call, reuses an existing EnvSetup named EnvName or appends a freshly built
        /// one, then adds biome entries pointing at it. Later calls skip the additions and only
        /// relink m_env, so entries added elsewhere under the same name also get bound.
        /// </summary>
        private static void RegisterEnvironment(EnvMan envMan)
        {
            if (_registered)
            {
                EnsureEnvReferences(envMan);
                return;
            }

            // Looking the environment up first keeps it from being appended twice if the manager
            // already has one with this name.
            EnvSetup env = FindEnvironment(envMan, EnvName);
            if (env == null)
            {
                env = BuildFreezingEnvironment();
                envMan.AppendEnvironment(env);
                ModLog.DiagnosticInfo("DeepNorth", "Added environment: DeepNorth_Freezing");
            }

            AddOceanDeepNorthOverride(envMan, env);
            AddDeepNorthEnvironment(envMan, env);
            // Runs after both additions so that every entry with this name, including ones that
            // existed before, points at the same EnvSetup that FindEnvironment returns.
            EnsureEnvReferences(envMan);

            _registered = true;
            ModLog.DiagnosticInfo("DeepNorth", "Environment registration complete.");
        }

        /// <summary>
        /// Uses the first Ocean setup in m_biomes, and creates and appends one named OceanSetupName
        /// only if none exists.
        /// </summary>
        private static void AddOceanDeepNorthOverride(EnvMan envMan, EnvSetup env)
        {
            BiomeEnvSetup oceanSetup = FindBiomeSetup(envMan, Heightmap.Biome.Ocean);
            if (oceanSetup == null)
            {
                oceanSetup = new BiomeEnvSetup
                {
                    m_name = OceanSetupName,
                    m_biome = Heightmap.Biome.Ocean,
                    m_environments = new List<EnvEntry>()
                };
                envMan.AppendBiomeSetup(oceanSetup);
                // Re-reads the list so the entry goes onto the setup the manager holds, falling
                // back to the local object if the lookup finds nothing.
                oceanSetup = FindBiomeSetup(envMan, Heightmap.Biome.Ocean) ?? oceanSetup;
            }

            if (oceanSetup.m_environments == null)
            {
                oceanSetup.m_environments = new List<EnvEntry>();
            }

            // The check matches the name and both override flags. An existing entry with this name
            // but different flags therefore does not block this one; for example, an entry with
            // m_deepnorthOverride false leads to a second entry being added.
            if (!HasEnvironmentEntry(oceanSetup.m_environments, EnvName, true, false))
            {
                // m_env is set directly so the entry is usable even before EnsureEnvReferences
                // runs.
                oceanSetup.m_environments.Add(new EnvEntry
                {
                    m_environment = EnvName,
                    m_weight = 0.1f,
                    m_ashlandsOverride = false,
                    m_deepnorthOverride = true,
                    m_env = env
                });
                ModLog.DiagnosticInfo("DeepNorth", "Added Ocean deepnorth override environment entry.");
            }
        }

        /// <summary>
        /// Follows the Ocean method's pattern for the DeepNorth biome, with a fallback setup named
        /// DeepNorthSetupName.
        /// </summary>
        private static void AddDeepNorthEnvironment(EnvMan envMan, EnvSetup env)
        {
            BiomeEnvSetup deepNorthSetup = FindBiomeSetup(envMan, Heightmap.Biome.DeepNorth);
            if (deepNorthSetup == null)
            {
                deepNorthSetup = new BiomeEnvSetup
                {
                    m_name = DeepNorthSetupName,
                    m_biome = Heightmap.Biome.DeepNorth,
                    m_environments = new List<EnvEntry>()
                };
                envMan.AppendBiomeSetup(deepNorthSetup);
                deepNorthSetup = FindBiomeSetup(envMan, Heightmap.Biome.DeepNorth) ?? deepNorthSetup;
            }

            if (deepNorthSetup.m_environments == null)
            {
                deepNorthSetup.m_environments = new List<EnvEntry>();
            }

            // Here the name alone decides: any existing entry named EnvName, whatever its flags,
            // prevents a duplicate.
            if (!HasEnvironmentEntryByName(deepNorthSetup.m_environments, EnvName))
            {
                deepNorthSetup.m_environments.Add(new EnvEntry
                {
                    m_environment = EnvName,
                    m_weight = 0.1f,
                    m_ashlandsOverride = false,
                    m_deepnorthOverride = true,
                    m_env = env
                });
                ModLog.DiagnosticInfo("DeepNorth", "Added Deep North biome environment entry.");
            }
        }

        /// <summary>
        /// Walks every biome setup and every entry, skipping null setups, lists and entries, and
        /// points m_env at the first EnvSetup named EnvName. It returns without changes when no
        /// such environment exists, so existing m_env values then stay as they are.
        /// </summary>
        private static void EnsureEnvReferences(EnvMan envMan)
        {
            if (envMan == null || envMan.m_biomes == null)
                return;

            EnvSetup env = FindEnvironment(envMan, EnvName);
            if (env == null)
            {
                return;
            }

            for (int b = 0; b < envMan.m_biomes.Count; b++)
            {
                BiomeEnvSetup biomeSetup = envMan.m_biomes[b];
                if (biomeSetup == null || biomeSetup.m_environments == null)
                    continue;

                for (int i = 0; i < biomeSetup.m_environments.Count; i++)
                {
                    EnvEntry entry = biomeSetup.m_environments[i];
                    if (entry == null)
                        continue;

                    if (string.Equals(entry.m_environment, EnvName, StringComparison.Ordinal))
                    {
                        entry.m_env = env;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first case-sensitive name match, skipping null slots, or null when there is
        /// none or no name.
        /// </summary>
        internal static EnvSetup FindEnvironment(EnvMan envMan, string envName)
        {
            if (string.IsNullOrEmpty(envName) || envMan == null || envMan.m_environments == null)
            {
                return null;
            }

            for (int i = 0; i < envMan.m_environments.Count; i++)
            {
                EnvSetup candidate = envMan.m_environments[i];
                if (candidate != null && string.Equals(candidate.m_name, envName, StringComparison.Ordinal))
                {
                    return candidate;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first non-null setup whose m_biome equals the argument, or null. When
        /// several setups share a biome only the earliest is found, so additions always land on
        /// that one.
        /// </summary>
        internal static BiomeEnvSetup FindBiomeSetup(EnvMan envMan, Heightmap.Biome biome)
        {
            if (envMan == null || envMan.m_biomes == null)
            {
                return null;
            }

            for (int i = 0; i < envMan.m_biomes.Count; i++)
            {
                BiomeEnvSetup candidate = envMan.m_biomes[i];
                if (candidate != null && candidate.m_biome == biome)
                {
                    return candidate;
                }
            }

            return null;
        }

        /// <summary>
        /// True only when a non-null entry matches the name ordinally and both flags exactly; a
        /// null list counts as no match.
        /// </summary>
        private static bool HasEnvironmentEntry(List<EnvEntry> entries, string envName, bool deepNorthOverride, bool ashlandsOverride)
        {
            if (entries == null)
            {
                return false;
            }

            for (int i = 0; i < entries.Count; i++)
            {
                EnvEntry entry = entries[i];
                if (entry == null)
                {
                    continue;
                }

                if (string.Equals(entry.m_environment, envName, StringComparison.Ordinal)
                    && entry.m_deepnorthOverride == deepNorthOverride
                    && entry.m_ashlandsOverride == ashlandsOverride)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Ignores the override flags entirely; a null list or a list of null entries gives false.
        /// </summary>
        private static bool HasEnvironmentEntryByName(List<EnvEntry> entries, string envName)
        {
            if (entries == null)
            {
                return false;
            }

            for (int i = 0; i < entries.Count; i++)
            {
                EnvEntry entry = entries[i];
                if (entry != null && string.Equals(entry.m_environment, envName, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears both flags and the cached material, so the next Awake registers again and the
        /// next Leviathan builds a fresh material.
        /// </summary>
        internal static void Reset()
        {
            _registered = false;
            _disabledNoticeLogged = false;
            _crystalLeviathanMat = null;
        }

        /// <summary>
        /// Builds a setup that is wet, cold and freezing both by day and at night, and is neither
        /// default nor always dark. It has an empty particle-system array and no environment
        /// object.
        /// </summary>
        private static EnvSetup BuildFreezingEnvironment()
        {
            return new EnvSetup
            {
                m_name = EnvName,
                m_default = false,
                m_isWet = true,
                m_isFreezing = true,
                m_isFreezingAtNight = true,
                m_isCold = true,
                m_isColdAtNight = true,
                m_alwaysDark = false,
                m_ambColorDay = new Color(0.45f, 0.55f, 0.65f),
                m_ambColorNight = new Color(0.18f, 0.22f, 0.28f),
                m_fogColorDay = new Color(0.6f, 0.7f, 0.8f),
                m_fogColorNight = new Color(0.2f, 0.25f, 0.32f),
                m_fogColorMorning = new Color(0.55f, 0.65f, 0.75f),
                m_fogColorEvening = new Color(0.5f, 0.6f, 0.7f),
                m_fogColorSunDay = new Color(0.7f, 0.8f, 0.9f),
                m_fogColorSunNight = new Color(0.25f, 0.3f, 0.4f),
                m_fogColorSunMorning = new Color(0.6f, 0.7f, 0.8f),
                m_fogColorSunEvening = new Color(0.55f, 0.65f, 0.75f),
                m_fogDensityDay = 0.025f,
                m_fogDensityNight = 0.04f,
                m_fogDensityMorning = 0.03f,
                m_fogDensityEvening = 0.032f,
                m_sunColorDay = new Color(0.9f, 0.95f, 1.0f),
                m_sunColorNight = new Color(0.35f, 0.4f, 0.5f),
                m_sunColorMorning = new Color(0.8f, 0.85f, 0.95f),
                m_sunColorEvening = new Color(0.75f, 0.8f, 0.9f),
                m_lightIntensityDay = 0.8f,
                m_lightIntensityNight = 0.15f,
                m_sunAngle = 12f,
                m_windMin = 0.5f,
                m_windMax = 1.0f,
                m_rainCloudAlpha = 0.7f,
                m_ambientVol = 0.35f,
                m_musicDay = "MountainDay",
                m_musicNight = "MountainNight",
                m_musicMorning = "MountainMorning",
                m_musicEvening = "MountainEvening",
                m_psystems = new GameObject[0],
                m_psystemsOutsideOnly = false,
                m_envObject = null
            };
        }

        /// <summary>
        /// Returns early when IsHeadless reports true or the World gate is off. The position check
        /// and material swap run inside try, so a failure is logged and the creature is left
        /// unchanged.
        /// </summary>
        internal static void Leviathan_Awake_Postfix(Leviathan __instance)
        {
            if (Brivovel.Core.Launch.IsHeadless()) return;
            if (!Brivovel.Core.Configuration.FeatureGate.Enabled(Brivovel.Core.Configuration.RuntimeFeature.World)) return;
            if (__instance == null)
            {
                return;
            }

            try
            {
                Vector3 position = __instance.transform.position;
                if (!IsDeepNorthWorldArea(position))
                {
                    return;
                }

                ApplyCrystalLeviathan(__instance.gameObject);
            }
            catch (Exception e)
            {
                ModLog.Error("[RalneZo] Failed to apply Leviathan crystal material.\n" + e);
            }
        }

        private const string LeviathanMaterialName = "DeepNorth_Leviathan_Crystal";

        /// <summary>
        /// Tests only the horizontal x and z coordinates, ignoring height. Any exception from the
        /// world generator is logged and counted as outside the area.
        /// </summary>
        private static bool IsDeepNorthWorldArea(Vector3 position)
        {
            try
            {
                return WorldGenerator.IsDeepnorth(position.x, position.z);
            }
            catch (Exception e)
            {
                ModLog.Warning("[RalneZo] Deep North area check failed.\n" + e);
                return false;
            }
        }

        /// <summary>
        /// Builds the material once from the first qualifying Leviathan and reuses it for all later
        /// ones until Reset.
        /// </summary>
        private static void ApplyCrystalLeviathan(GameObject root)
        {
            if (root == null)
            {
                return;
            }

            if (_crystalLeviathanMat == null)
            {
                _crystalLeviathanMat = CreateCrystalMaterial(root);
            }

            // A null here means CreateCrystalMaterial found no shader; the object stays untouched
            // and the next call tries again.
            if (_crystalLeviathanMat == null)
            {
                return;
            }

            // The true argument includes inactive children, so hidden parts are recoloured as
            // well.
            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            if (renderers == null || renderers.Length == 0)
            {
                return;
            }

            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer == null)
                {
                    continue;
                }

                // Unity's sharedMaterials getter returns a copy of the array, so the filled array
                // must be assigned back. Every slot gets the same material; for example, a
                // renderer with three slots ends with three references to the crystal material.
                Material[] materials = renderer.sharedMaterials;
                if (materials == null || materials.Length == 0)
                {
                    continue;
                }

                for (int m = 0; m < materials.Length; m++)
                {
                    materials[m] = _crystalLeviathanMat;
                }

                renderer.sharedMaterials = materials;
            }
        }

        /// <summary>
        /// Copies the first shared material found on any renderer, keeping its shader and
        /// properties. With none found it falls back to Shader.Find("Standard"), and it returns
        /// null with a warning when no shader is available.
        /// </summary>
        private static Material CreateCrystalMaterial(GameObject root)
        {
            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            Material source = null;
            if (renderers != null)
            {
                for (int i = 0; i < renderers.Length; i++)
                {
                    Renderer renderer = renderers[i];
                    if (renderer != null && renderer.sharedMaterial != null)
                    {
                        source = renderer.sharedMaterial;
                        break;
                    }
                }
            }

            Shader shader = source != null ? source.shader : Shader.Find("Standard");
            if (shader == null)
            {
                ModLog.Warning("[RalneZo] Could not find a shader for Leviathan crystal material.");
                return null;
            }

            Material crystal = source != null ? new Material(source) : new Material(shader);
            crystal.name = LeviathanMaterialName;

            // Each property is set only if the shader defines it, so a source shader lacking a
            // given name keeps its own values for the rest.
            if (crystal.HasProperty("_Color"))
            {
                crystal.color = new Color(0.72f, 0.88f, 1.0f, 1.0f);
            }

            if (crystal.HasProperty("_EmissionColor"))
            {
                crystal.SetColor("_EmissionColor", new Color(0.18f, 0.35f, 0.50f, 1.0f));
                // The keyword is enabled alongside the colour because Standard-style shaders read
                // emission only when _EMISSION is on.
                crystal.EnableKeyword("_EMISSION");
            }

            if (crystal.HasProperty("_Glossiness"))
            {
                crystal.SetFloat("_Glossiness", 0.75f);
            }

            if (crystal.HasProperty("_Metallic"))
            {
                crystal.SetFloat("_Metallic", 0.12f);
            }

            return crystal;
        }

        /// <summary>
        /// Shared by all Leviathans; it stays null until the first successful CreateCrystalMaterial
        /// and again after Reset.
        /// </summary>
        private static Material _crystalLeviathanMat;
    }
}
