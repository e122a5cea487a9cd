/*
 * Two nested Harmony patches hand running over to SurfaceTravelService. One adjusts the run speed
 * factor. The other brackets Player.CheckRun with Begin and Restore calls that share one saved
 * float.
 */
using System;
using System.Reflection;
using HarmonyLib;

namespace Brivovel.Features;

[HarmonyPatch]
internal static class SurfaceTravelPatches
{
    [HarmonyPatch]
    private static class RunSpeedPatch
    {
        /// <summary>
        /// Targets Player.GetRunSpeedFactor when AccessTools resolves it, and Character's
        /// otherwise; the postfix takes a Character, so either target fits.
        /// </summary>
        private static MethodBase TargetMethod() =>
            AccessTools.Method(typeof(Player), nameof(Player.GetRunSpeedFactor)) ??
            AccessTools.Method(typeof(Character), nameof(Character.GetRunSpeedFactor));

        private static void Postfix(Character __instance, ref float __result) =>
            SurfaceTravelService.ApplyRunSpeed(__instance, ref __result);
    }

    [HarmonyPatch]
    private static class RunStaminaPatch
    {
        private static MethodBase TargetMethod() => AccessTools.Method(typeof(Player), "CheckRun");
        /// <summary>
        /// The float saved here through __state reaches the postfix and finalizer of the same call.
        /// </summary>
        private static void Prefix(Player __instance, ref float __state) =>
            SurfaceTravelService.BeginRunStamina(__instance, ref __state);
        private static void Postfix(Player __instance, float __state) =>
            SurfaceTravelService.RestoreRunStamina(__instance, __state);
        /// <summary>
        /// Harmony runs finalizers whether or not CheckRun throws, so the restore also happens on
        /// an exception, which is then passed on unchanged.
        /// </summary>
        private static Exception Finalizer(Player __instance, float __state, Exception __exception)
        {
            SurfaceTravelService.RestoreRunStamina(__instance, __state);
            return __exception;
        }
    }
}
