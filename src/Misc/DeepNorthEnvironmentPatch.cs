/*
 * Harmony postfixes on the Awake methods of EnvMan and Leviathan that pass each newly awakened
 * instance to DeepNorthEnvironmentService, so its handling runs after the game's own Awake logic.
 */
using HarmonyLib;

namespace Brivovel.Misc
{
    [HarmonyPatch]
    internal static class DeepNorthEnvironmentPatch
    {
        [HarmonyPatch(typeof(EnvMan), "Awake")]
        [HarmonyPostfix]
        private static void EnvMan_Awake_Postfix(EnvMan __instance)
        {
            DeepNorthEnvironmentService.EnvMan_Awake_Postfix(__instance);
        }

        [HarmonyPatch(typeof(Leviathan), "Awake")]
        [HarmonyPostfix]
        private static void Leviathan_Awake_Postfix(Leviathan __instance)
        {
            DeepNorthEnvironmentService.Leviathan_Awake_Postfix(__instance);
        }
    }
}
