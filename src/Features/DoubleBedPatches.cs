/*
 * Routes bed behaviour through DoubleBedService. Every bed is initialized on Awake, and the owner,
 * owner name, spawn point and hover text the game computes are passed to the service to be
 * overridden. Interact is wrapped in a begin/end pair. The prefix stores in __state whether
 * BeginInteraction accepted the call, and the finalizer calls EndInteraction only in that case.
 * This means the end step also runs when the interaction throws. The prefix runs after other
 * prefixes.
 */
using System;
using Brivovel.Core;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features
{
    [HarmonyPatch]
    [OptionalHarmonyPatch]
    internal static class DoubleBedPatches
    {
        [HarmonyPatch(typeof(Bed), "Awake")]
        [HarmonyPostfix]
        private static void BedAwake(Bed __instance)
        {
            DoubleBedService.Initialize(__instance);
        }

        [HarmonyPatch(typeof(Bed), "Interact", new Type[] { typeof(Humanoid), typeof(bool), typeof(bool) })]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Last)]
        private static bool BedInteract(Bed __instance, Humanoid __0, bool __1, bool __2, ref bool __result, out bool __state)
        {
            // If BeginInteraction declines, vanilla Interact runs untouched. Otherwise
            // HandleInteraction's return value decides whether vanilla runs, and it may set
            // __result.
            __state = DoubleBedService.BeginInteraction(__instance, __0);
            if (!__state) return true;
            return DoubleBedService.HandleInteraction(__instance, __0, __1, __2, ref __result);
        }

        [HarmonyPatch(typeof(Bed), "Interact", new Type[] { typeof(Humanoid), typeof(bool), typeof(bool) })]
        [HarmonyFinalizer]
        private static Exception BedInteractEnd(Exception __exception, bool __state)
        {
            // Keyed on __state so that EndInteraction pairs with exactly one accepted
            // BeginInteraction.
            if (__state) DoubleBedService.EndInteraction();
            return __exception;
        }

        [HarmonyPatch(typeof(Bed), "GetOwner")]
        [HarmonyPostfix]
        private static void BedOwner(Bed __instance, ref long __result)
        {
            DoubleBedService.OverrideOwner(__instance, ref __result);
        }

        [HarmonyPatch(typeof(Bed), "GetOwnerName")]
        [HarmonyPostfix]
        private static void BedOwnerName(Bed __instance, ref string __result)
        {
            DoubleBedService.OverrideOwnerName(__instance, ref __result);
        }

        [HarmonyPatch(typeof(Bed), "GetSpawnPoint")]
        [HarmonyPostfix]
        private static void BedSpawnPoint(Bed __instance, ref Vector3 __result)
        {
            DoubleBedService.OverrideSpawnPoint(__instance, ref __result);
        }

        [HarmonyPatch(typeof(Bed), "GetHoverText")]
        [HarmonyPostfix]
        private static void BedHover(Bed __instance, ref string __result)
        {
            DoubleBedService.AddHover(__instance, ref __result);
        }
    }
}
