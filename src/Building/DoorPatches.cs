/*
 * Harmony patches that forward Door events to DoorInteractionService. One runs after Door.Open,
 * and one runs before Door.Interact.
 */
using HarmonyLib;

namespace Brivovel.Building
{
    [HarmonyPatch]
    internal static class DoorPatches
    {
        [HarmonyPatch(typeof(Door), "Open")]
        [HarmonyPostfix]
        private static void Door_Open_Postfix(Door __instance)
        {
            DoorInteractionService.OnDoorOpened(__instance);
        }

        /// <summary>
        /// This prefix returns void, so it cannot skip the original Interact. The user, hold and
        /// alt arguments are bound by position as __0 to __2.
        /// </summary>
        [HarmonyPatch(typeof(Door), "Interact")]
        [HarmonyPrefix]
        private static void Door_Interact_Prefix(Humanoid __0, bool __1, bool __2, Door __instance)
        {
            DoorInteractionService.BeforeInteract(__0, __1, __2, __instance);
        }
    }
}
