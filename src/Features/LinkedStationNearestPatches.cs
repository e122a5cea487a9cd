using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Brivovel.Core;
using Brivovel.Features.Building;
using UnityEngine;

namespace Brivovel.Features
{
    [HarmonyPatch]
    [OptionalHarmonyPatch]
    internal static class LinkedStationNearestPatches
    {
        private static IEnumerable<MethodBase> TargetMethods()
        {
            // Every static overload with this name that returns CraftingStation is patched,
            // whatever its parameters.
            foreach (MethodInfo method in typeof(CraftingStation).GetMethods(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                if (method.Name == "FindClosestStationInRange" && method.ReturnType == typeof(CraftingStation))
                    yield return method;
        }

        [HarmonyPostfix]
        private static void FindClosestStationInRange(ref CraftingStation __result, object[] __args)
        {
            if (__result != null || __args == null) return;
            string name = null;
            Vector3? point = null;
            // Overloads differ, so arguments are matched by type. The first string is the name and
            // the last Vector3 is the point. For example, ("x", p, 20f) gives name "x" and point
            // p.
            foreach (object argument in __args)
            {
                if (argument is string && name == null) name = (string)argument;
                if (argument is Vector3) point = (Vector3)argument;
            }
            // Unless both a name and a point are found, the native null result stands.
            if (name != null && point.HasValue)
                __result = LinkedCraftingStationsService.FindLinkedStation(name, point.Value);
        }
    }
}
