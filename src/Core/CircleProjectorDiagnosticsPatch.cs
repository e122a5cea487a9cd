/*
 * Routes any exception thrown by CircleProjector.CreateSegments to
 * CircleProjectorDiagnosticsService.HandleFailure. As a Harmony finalizer, the exception it
 * returns is rethrown, and returning null suppresses it.
 */
using System;
using HarmonyLib;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core
{
    [HarmonyPatch(typeof(CircleProjector), "CreateSegments")]
    internal static class CircleProjectorDiagnosticsPatch
    {
        [HarmonyFinalizer]
        private static Exception Finalizer(CircleProjector __instance, Exception __exception)
        {
            return CircleProjectorDiagnosticsService.HandleFailure(__instance, __exception);
        }
    }
}
