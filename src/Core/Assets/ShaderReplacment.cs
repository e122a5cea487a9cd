/*
 * Tracks materials from bundle prefabs and later points them at the game's shaders. Replace walks
 * every renderer and adds each new shared material to an ordered list and a lookup set, capturing
 * the shader name and render queue before any swap. RunMaterialFix then resolves each record
 * through Shader.Find, assigns the shader and restores the authored cutout state and queue. So
 * Replace must run before RunMaterialFix, and ClearRegisteredMaterials empties both collections
 * together. Counters from both steps feed GetRuntimePerformanceSummary, and
 * WriteStaticRockRuntimeReport lists the StaticRock subset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Brivovel.Core.Diagnostics;
using UnityEngine;
using UnityEngine.Rendering;

namespace Brivovel.Core.Assets
{
    /// <summary>
    /// Materials in the content bundle carry placeholder shaders: authored "Brivovel/X" shaders
    /// stand for the game's "Custom/X", and bundled copies of game shaders must be swapped for the
    /// game's own. Replace registers a prefab's materials as they load; RunMaterialFix points each
    /// registered material at the game's shader of that name.
    /// </summary>
    public static class ShaderReplacment
    {
        private const string AuthoredShaderPrefix = "Brivovel/";
        private const string GameShaderPrefix = "Custom/";
        private const string StaticRockReportName = "NORLAZO_StaticRockMaterials.txt";

        /// <summary>
        /// Logs each shader that the game does not have, once.
        /// </summary>
        public static bool debug;
        /// <summary>
        /// When on, only materials whose shader is an authored or game placeholder are tracked;
        /// when off, every material of a registered prefab is.
        /// </summary>
        public static bool optimizeRepairCandidateTracking = true;

        /// <summary>
        /// The list keeps registration order for the fix pass, and the set only answers whether a
        /// material is already held; they must be filled and cleared together.
        /// </summary>
        private static readonly List<MaterialRecord> Registered = new List<MaterialRecord>();
        private static readonly HashSet<Material> RegisteredSet = new HashSet<Material>();
        /// <summary>
        /// Each missing target name is logged once, until ClearRegisteredMaterials empties this
        /// set.
        /// </summary>
        private static readonly HashSet<string> LoggedMissingShaders = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Accumulates across all Replace calls and is not reset by ClearRegisteredMaterials, only
        /// by ResetRegistrationTiming.
        /// </summary>
        private static long _registrationTicks;
        /// <summary>
        /// Skipped materials never enter RegisteredSet, so a skipped material met on three prefabs
        /// is counted three times.
        /// </summary>
        private static int _candidatesSkipped;
        private static int _fixRuns;
        private static int _lastRepaired;
        private static int _lastMissing;
        private static long _lastFixMilliseconds;

        public static void SetRepairCandidateOptimization(bool enabled)
        {
            // Only later registrations see the change; records already taken stay in the list.
            optimizeRepairCandidateTracking = enabled;
        }

        /// <summary>
        /// Registers the materials of the prefab and all its children, active or not.
        /// </summary>
        public static void Replace(GameObject gameObject)
        {
            if (gameObject == null) return;
            Stopwatch stopwatch = Stopwatch.StartNew();
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
            for (int r = 0; r < renderers.Length; r++)
            {
                Renderer renderer = renderers[r];
                if (renderer == null) continue;
                // sharedMaterials are the asset materials shared by every renderer using them, so
                // a change here reaches all instances, not a per-renderer copy.
                Material[] materials = renderer.sharedMaterials;
                if (materials == null) continue;
                for (int m = 0; m < materials.Length; m++)
                    Register(materials[m]);
            }
            stopwatch.Stop();
            _registrationTicks += stopwatch.ElapsedTicks;
        }

        /// <summary>
        /// With applyFix off, the shaders are only looked up and counted.
        /// </summary>
        public static void RunMaterialFix(bool applyFix = true)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            int repaired = 0;
            int missing = 0;
            for (int i = 0; i < Registered.Count; i++)
            {
                MaterialRecord record = Registered[i];
                // A destroyed Unity material compares equal to null; its record stays in the list
                // but is passed over.
                if (record.Material == null) continue;
                // The name captured at registration is used, so a later run looks up the same
                // target even after this material's shader was already swapped.
                string targetName = GetGameShaderName(record.SourceShader);
                Shader shader = Shader.Find(targetName);
                // Missing shaders are counted whether or not applyFix is set.
                if (shader == null)
                {
                    missing++;
                    if (debug && LoggedMissingShaders.Add(targetName))
                        ModLog.DiagnosticWarning("Shader", "Shader '" + targetName + "' was not found for material " + record.AuthoredName + ".");
                    continue;
                }
                if (!applyFix) continue;
                record.Material.shader = shader;
                PieceMaterialCutoutService.Restore(record.Material, record.SourceShader, record.AuthoredName, record.AuthoredCutout, record.AuthoredQueueOverride);
                // The authored queue is written after the shader assignment and the cutout
                // restore, so it is the value left in place.
                if (record.AuthoredQueueOverride) record.Material.renderQueue = record.AuthoredQueue;
                repaired++;
            }
            stopwatch.Stop();
            // These hold only the latest run; each run overwrites them.
            _fixRuns++;
            _lastRepaired = repaired;
            _lastMissing = missing;
            _lastFixMilliseconds = stopwatch.ElapsedMilliseconds;
            if (debug)
                ModLog.DiagnosticInfo("Shader", "Material fix: registered=" + Registered.Count + ", repaired=" + repaired + ", missingShaders=" + missing + ", applyFix=" + applyFix + ".");
        }

        public static void ClearRegisteredMaterials()
        {
            Registered.Clear();
            RegisteredSet.Clear();
            LoggedMissingShaders.Clear();
            _candidatesSkipped = 0;
        }

        public static void ResetRegistrationTiming()
        {
            _registrationTicks = 0;
        }

        public static long GetRegistrationTimingMilliseconds()
        {
            // Converts stopwatch ticks to whole milliseconds, truncating: with a frequency of
            // 10,000,000 ticks per second, 25,000,000 ticks give 2500.
            return _registrationTicks * 1000L / Stopwatch.Frequency;
        }

        public static string GetRuntimePerformanceSummary()
        {
            return "ShaderReplacement registered=" + Registered.Count +
                ", skippedNonCandidates=" + _candidatesSkipped +
                ", registrationMs=" + GetRegistrationTimingMilliseconds() +
                ", fixRuns=" + _fixRuns +
                ", lastFixMs=" + _lastFixMilliseconds +
                ", lastRepaired=" + _lastRepaired +
                ", lastMissingShaders=" + _lastMissing +
                ", repairCandidateOptimization=" + optimizeRepairCandidateTracking;
        }

        /// <summary>
        /// Lists the registered materials whose shader is a StaticRock shader. Returns true only
        /// after the file is written; path is then where.
        /// </summary>
        public static bool WriteStaticRockRuntimeReport(out string path)
        {
            // Stays empty when writing fails, so callers should test the return value before using
            // path.
            path = string.Empty;
            try
            {
                StringBuilder sb = new StringBuilder(4096);
                sb.AppendLine("RalneZo - StaticRock Materials");
                sb.AppendLine("GeneratedUtc=" + DateTime.UtcNow.ToString("O"));
                sb.AppendLine(RuntimeBuildIdentity.Describe());
                sb.AppendLine();
                sb.AppendLine("Material\tSourceShader\tCurrentShader\tGameShaderFound\tRenderQueue");
                int rows = 0;
                for (int i = 0; i < Registered.Count; i++)
                {
                    MaterialRecord record = Registered[i];
                    // The match is case-insensitive and anywhere in the name, so both
                    // "Brivovel/StaticRock" and "Custom/StaticRock" rows are listed.
                    if (record.SourceShader.IndexOf("StaticRock", StringComparison.OrdinalIgnoreCase) < 0) continue;
                    bool alive = record.Material != null;
                    string current = alive && record.Material.shader != null ? record.Material.shader.name : "(none)";
                    // Reports whether the target shader can be found now, not whether this record
                    // was repaired.
                    bool found = Shader.Find(GetGameShaderName(record.SourceShader)) != null;
                    // A destroyed material shows "(destroyed)" and its authored queue, because its
                    // live values can no longer be read.
                    sb.Append(record.AuthoredName).Append('\t')
                        .Append(record.SourceShader).Append('\t')
                        .Append(alive ? current : "(destroyed)").Append('\t')
                        .Append(found).Append('\t')
                        .Append(alive ? record.Material.renderQueue : record.AuthoredQueue).AppendLine();
                    rows++;
                }
                sb.AppendLine();
                sb.AppendLine("Rows=" + rows);

                DiagnosticReportPaths.EnsureDirectory();
                path = DiagnosticReportPaths.GetPath(StaticRockReportName);
                // UTF8Encoding(false) writes the text without a byte order mark.
                System.IO.File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex)
            {
                // The fixed key means only the first failure is logged, however many reports fail.
                ModLog.WarningOnce("norlazo-staticrock-report-failed", "[Diagnostics] StaticRock material report failed: " + ex.GetBaseException().Message);
                return false;
            }
        }

        private static void Register(Material material)
        {
            // A material shared by many prefabs gets one record; materials with no shader or an
            // empty shader name are not tracked.
            if (material == null || RegisteredSet.Contains(material)) return;
            string sourceShader = material.shader != null ? material.shader.name ?? string.Empty : string.Empty;
            if (sourceShader.Length == 0) return;
            if (optimizeRepairCandidateTracking && !IsRepairCandidate(sourceShader))
            {
                _candidatesSkipped++;
                return;
            }
            RegisteredSet.Add(material);
            int queue = material.renderQueue;
            // Cutout materials sit in the alpha-test band; any queue there other than the plain
            // AlphaTest value was set by the author and is kept.
            bool cutout = queue >= (int)RenderQueue.AlphaTest && queue < (int)RenderQueue.Transparent;
            // With Unity's AlphaTest at 2450 and Transparent at 3000: queue 2450 gives cutout true
            // with no override; 2460 gives both true, so RunMaterialFix writes 2460 back; 2000
            // gives neither.
            Registered.Add(new MaterialRecord
            {
                Material = material,
                SourceShader = sourceShader,
                AuthoredName = material.name ?? string.Empty,
                AuthoredQueue = queue,
                AuthoredCutout = cutout,
                AuthoredQueueOverride = cutout && queue != (int)RenderQueue.AlphaTest
            });
        }

        private static bool IsRepairCandidate(string shaderName)
        {
            // Prefix tests are ordinal and case-sensitive; a shader such as "Standard" is not a
            // candidate and is skipped while the optimization is on.
            return shaderName.StartsWith(AuthoredShaderPrefix, StringComparison.Ordinal)
                || shaderName.StartsWith(GameShaderPrefix, StringComparison.Ordinal);
        }

        /// <summary>
        /// "Brivovel/Piece" becomes "Custom/Piece"; any other name is looked up as it is.
        /// </summary>
        private static string GetGameShaderName(string sourceShader)
        {
            // "Custom/X" names and bundled copies of game shaders pass through unchanged, and a
            // lowercase "brivovel/" prefix is not rewritten.
            return sourceShader.StartsWith(AuthoredShaderPrefix, StringComparison.Ordinal)
                ? GameShaderPrefix + sourceShader.Substring(AuthoredShaderPrefix.Length)
                : sourceShader;
        }

        private sealed class MaterialRecord
        {
            /// <summary>
            /// The fields keep the material's state from before any swap, so later runs and the
            /// report can use the authored values.
            /// </summary>
            internal Material Material;
            internal string SourceShader;
            internal string AuthoredName;
            internal int AuthoredQueue;
            internal bool AuthoredCutout;
            internal bool AuthoredQueueOverride;
        }
    }
}
