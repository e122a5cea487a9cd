using HarmonyLib;
using Brivovel.Features.Movement;

namespace Brivovel.Features
{
    [HarmonyPatch]
    internal static class EquipmentMobilityPatches
    {
        /// <summary>
        /// The prefix opens a run-check scope and the finalizer closes it with the prefix's result.
        /// A finalizer runs even when CheckRun throws, so every BeginRunCheck is matched by an
        /// EndRunCheck.
        /// </summary>
        [HarmonyPatch(typeof(Player), "CheckRun")]
        private static class RunScope
        {
            [HarmonyPrefix]
            private static void Prefix(Player __instance, out bool __state)
            { __state = EquipmentMobilityService.BeginRunCheck(__instance); }
            [HarmonyFinalizer]
            private static System.Exception Finalizer(System.Exception __exception, bool __state)
            {
                EquipmentMobilityService.EndRunCheck(__state);
                // Returning the exception unchanged rethrows it. On success it is null.
                return __exception;
            }
        }

        [HarmonyPatch(typeof(Player), "ClearActionQueue")]
        private static class MovementQueueClear
        {
            /// <summary>
            /// When this returns false, the native ClearActionQueue is skipped entirely.
            /// </summary>
            [HarmonyPrefix]
            private static bool Prefix(Player __instance)
            { return EquipmentMobilityService.AllowNativeClearActionQueue(__instance); }
        }

        [HarmonyPatch(typeof(Player), "InMinorAction")]
        private static class RunMinorAction
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance, ref bool __result)
            { EquipmentMobilityService.AdjustMinorActionForRun(__instance, ref __result); }
        }

        [HarmonyPatch(typeof(Player), "InMinorActionSlowdown")]
        private static class SlowWalk
        {
            [HarmonyPostfix]
            private static void Postfix(Player __instance, ref bool __result)
            { EquipmentMobilityService.AdjustMinorActionSlowdown(__instance, ref __result); }
        }
    }
}
