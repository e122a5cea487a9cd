/*
 * Marks the span of vanilla Bed.Interact so that the EnvMan time-of-day postfixes report night
 * while a bed is being checked.
 */
using System;
using Brivovel.Core;
using HarmonyLib;

namespace Brivovel.Features;

// Adjacent prefix and finalizer set/reset one thread-local around vanilla Bed.Interact.
[HarmonyPatch]
[OptionalHarmonyPatch]
internal static class ShareSleepBedInteractionPatches
{
    [ThreadStatic] private static bool _insideBedInteraction;

    internal static bool ValidatingBed => _insideBedInteraction;

    [HarmonyPatch(typeof(Bed), "Interact", new[] { typeof(Humanoid), typeof(bool), typeof(bool) })]
    [HarmonyPrefix]
    private static void Bed_Interact_Begin() => _insideBedInteraction = ShareSleepConfig.Anytime;

    [HarmonyPatch(typeof(Bed), "Interact", new[] { typeof(Humanoid), typeof(bool), typeof(bool) })]
    [HarmonyFinalizer]
    private static Exception Bed_Interact_End(Exception __exception)
    {
        // The finalizer runs even when Interact throws, so the flag cannot stay set; the exception
        // passes on unchanged.
        _insideBedInteraction = false;
        return __exception;
    }
}
