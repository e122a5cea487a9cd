/*
 * Appends station details to the hover text of a fixed set of interactable types and of pickables.
 * TargetMethods scans each listed type for its own string-returning hover callbacks, and one
 * shared postfix passes every result to the station hover service. Beehive GetHoverText results
 * also go to the farming presentation service. Pickable hover text is handled by a separate
 * single-method patch.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core;
using Brivovel.Features.Farming;
using Brivovel.Features.Interface.Hover;
using HarmonyLib;

namespace Brivovel.Patches.Features
{
    [HarmonyPatch]
    [OptionalHarmonyPatch]
    internal static class ObjectHoverPatches
    {
        private static readonly Type[] HoverTypes = new Type[]
        {
            typeof(Fireplace), typeof(Smelter), typeof(CookingStation), typeof(Fermenter),
            typeof(Beehive), typeof(SapCollector), typeof(WispSpawner), typeof(ShieldGenerator),
            typeof(CraftingStation), typeof(Container)
        };

        [HarmonyTargetMethods]
        private static IEnumerable<MethodBase> TargetMethods()
        {
            HashSet<MethodBase> found = new HashSet<MethodBase>();
            // DeclaredOnly limits the scan to methods each type declares itself, public or not, so
            // no inherited method is picked up through a subclass.
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (int typeIndex = 0; typeIndex < HoverTypes.Length; typeIndex++)
            {
                MethodInfo[] methods;
                // A type whose reflection throws is skipped instead of aborting the whole target
                // list.
                try { methods = HoverTypes[typeIndex].GetMethods(flags); } catch { continue; }
                for (int index = 0; index < methods.Length; index++)
                {
                    MethodInfo method = methods[index];
                    // The set stops any method from being yielded twice. Abstract methods are
                    // excluded because they have no body to patch.
                    if (method != null && !method.IsAbstract && method.ReturnType == typeof(string) && IsHoverCallback(method.Name) && found.Add(method))
                        yield return method;
                }
            }
        }

        /// <summary>
        /// The match is case-sensitive: the exact names GetHoverText and HoverText, or any name
        /// starting with OnHover.
        /// </summary>
        private static bool IsHoverCallback(string name)
        {
            return string.Equals(name, "GetHoverText", StringComparison.Ordinal) ||
                   string.Equals(name, "HoverText", StringComparison.Ordinal) ||
                   name.StartsWith("OnHover", StringComparison.Ordinal);
        }

        [HarmonyPostfix]
        private static void Postfix(object __instance, MethodBase __originalMethod, ref string __result)
        {
            StationHoverService.Append(__instance, ref __result);
            Beehive beehive = __instance as Beehive;
            // Other matched hover callbacks on Beehive also reach this postfix, so the name check
            // limits the farming hook to GetHoverText.
            if (beehive != null && __originalMethod != null && string.Equals(__originalMethod.Name, "GetHoverText", StringComparison.Ordinal))
            {
                FarmingPresentationService.TouchBeehiveHover(beehive, ref __result);
            }
        }
    }

    [HarmonyPatch(typeof(Pickable), "GetHoverText")]
    [OptionalHarmonyPatch]
    internal static class PickableHoverPatch
    {
        [HarmonyPostfix]
        private static void Postfix(Pickable __instance, ref string __result) { StationHoverService.AppendPickable(__instance, ref __result); }
    }
}
