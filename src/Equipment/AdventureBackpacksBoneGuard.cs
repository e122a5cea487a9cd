/*
 * Stops listed external static ReorderBones methods from running on this mod's protected armor and
 * cape prefabs. The set of protected name hashes is built once, when the class is first used.
 * InstallIfPresent then scans every loaded assembly for the listed type names. It picks each
 * static void ReorderBones(VisEquipment, int, List<GameObject>) and attaches PreserveNorlazoArmor
 * as a prefix. The prefix sees only the hash argument, so all other items still reach the external
 * code. When none of the listed types are loaded, nothing is patched.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core.Assets;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Equipment
{
    /// <summary>
    /// Keeps optional external ReorderBones wrappers from reordering the bones
    /// of this mod's armor and capes.
    /// </summary>
    internal static class AdventureBackpacksBoneGuard
    {
        // Stable hashes of the armor and cape prefab names ending in "_bal".
        private static readonly HashSet<int> ProtectedArmorHashes = BuildProtectedHashes();

        /// <summary>
        /// Filters ArmorList.Names, skipping null or empty entries. A name must end in "_bal" and
        /// start with "Armor" or "Cape", compared ordinally and case-sensitively. For example,
        /// "CapeX_bal" is hashed, while "HelmetX_bal" and "ArmorX" are not. Duplicate names
        /// collapse into one set entry.
        /// </summary>
        private static HashSet<int> BuildProtectedHashes()
        {
            HashSet<int> set = new HashSet<int>();
            for (int i = 0; i < ArmorList.Names.Length; i++)
            {
                string name = ArmorList.Names[i];
                if (string.IsNullOrEmpty(name) || !name.EndsWith("_bal", StringComparison.Ordinal)) continue;
                if (name.StartsWith("Armor", StringComparison.Ordinal) ||
                    name.StartsWith("Cape", StringComparison.Ordinal))
                    set.Add(name.GetStableHashCode());
            }
            return set;
        }

        // Known static ReorderBones wrappers.
        private static readonly string[] ExternalTypes =
        {
            "Vapok.Common.Tools.BoneReorder",
            "Jotunn.Utils.BoneReorder",
            "AzuEPI.Game.Compatibility.AdvBackpacks.BoneReorder"
        };

        internal static void InstallIfPresent(Harmony harmony)
        {
            // A null Harmony instance installs nothing and does not throw.
            if (harmony == null) return;
            // Found by name; renaming PreserveNorlazoArmor makes this null and installs nothing.
            MethodInfo prefix = typeof(AdventureBackpacksBoneGuard)
                .GetMethod("PreserveNorlazoArmor", BindingFlags.NonPublic | BindingFlags.Static);
            if (prefix == null) return;
            // FindExternalReorderers is lazy, so the assembly scan runs inside this loop. A failed
            // Patch is caught per target, so targets patched earlier stay patched.
            foreach (MethodInfo target in FindExternalReorderers())
            {
                try
                {
                    // Priority 800 is Harmony's Priority.First, so this prefix runs ahead of
                    // normal-priority prefixes on the same method.
                    harmony.Patch(target, prefix: new HarmonyMethod(prefix) { priority = 800 });
                    if (UnboundConfig.FullDiagnosticsEnabled)
                        ModLog.DiagnosticInfo("Equipment", "Optional external BoneReorder guarded for NORLAZO armor/capes: " + target.DeclaringType.FullName + "." + target.Name);
                }
                catch (Exception exception)
                {
                    if (UnboundConfig.FullDiagnosticsEnabled)
                        ModLog.DiagnosticInfo("Equipment", "Optional BoneReorder could not be hooked (NORLAZO skinning stays active): " + target.DeclaringType.FullName + ": " + exception.Message);
                }
            }
        }

        // Discovery only (non-mutating) — no hooked method is ever executed.
        private static IEnumerable<MethodInfo> FindExternalReorderers()
        {
            // Dedupes the results so that one install never yields the same MethodInfo twice.
            HashSet<MethodInfo> discovered = new HashSet<MethodInfo>();
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int a = 0; a < assemblies.Length; a++)
            {
                Assembly assembly = assemblies[a];
                if (assembly == null) continue;
                for (int t = 0; t < ExternalTypes.Length; t++)
                {
                    Type type;
                    // throwOnError: false returns null for an absent type. The try still catches
                    // anything GetType throws, and any failure just skips that name.
                    try { type = assembly.GetType(ExternalTypes[t], throwOnError: false); }
                    catch (Exception) { continue; }
                    if (type == null) continue;
                    MethodInfo[] methods;
                    try { methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static); }
                    catch (Exception) { continue; }
                    for (int m = 0; m < methods.Length; m++)
                    {
                        MethodInfo method = methods[m];
                        // Only a void method named exactly ReorderBones qualifies, and its
                        // parameters must be (VisEquipment, int, List<GameObject>) in that order.
                        // Overloads with any other shape are ignored.
                        if (!string.Equals(method.Name, "ReorderBones", StringComparison.Ordinal) ||
                            method.ReturnType != typeof(void))
                            continue;
                        ParameterInfo[] p;
                        try { p = method.GetParameters(); }
                        catch (Exception) { continue; }
                        if (p.Length == 3 && p[0].ParameterType == typeof(VisEquipment) &&
                            p[1].ParameterType == typeof(int) &&
                            p[2].ParameterType == typeof(List<GameObject>) && discovered.Add(method))
                            yield return method;
                    }
                }
            }
        }

        // Prefix for static ReorderBones(VisEquipment instance, int hash, List<GameObject> objs)
        private static bool PreserveNorlazoArmor(int __1)
        {
            // Harmony binds __1 to the second argument, the int hash. Returning false skips the
            // original ReorderBones for a protected hash. Any other hash returns true, so the
            // original runs unchanged.
            return !ProtectedArmorHashes.Contains(__1);
        }
    }
}
