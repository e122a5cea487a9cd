using System.Reflection;
using HarmonyLib;
using Brivovel.Core;
using Brivovel.Features.Building;
using UnityEngine;

namespace Brivovel.Features
{
    [HarmonyPatch]
    [OptionalHarmonyPatch]
    internal static class LinkedStationCoveragePatches
    {
        private static MethodBase TargetMethod()
        {
            // This yields null unless a static (string, Vector3) overload returns CraftingStation,
            // so a changed signature is left unpatched.
            MethodInfo method = typeof(CraftingStation).GetMethod(
                "HaveBuildStationInRange",
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static,
                null,
                new[] { typeof(string), typeof(Vector3) },
                null);
            return method != null && method.ReturnType == typeof(CraftingStation) ? method : null;
        }

        [HarmonyPostfix]
        private static void HaveBuildStationInRange(ref CraftingStation __result, string name, Vector3 point)
        {
            // Linked stations are only a fallback. A native hit or an empty name leaves the result
            // as it is.
            if (__result != null || string.IsNullOrEmpty(name)) return;
            __result = LinkedCraftingStationsService.FindLinkedStation(name, point);
        }
    }
}
