/*
 * Hands every character to the shield bash service right after Character.Awake, so a receiver can
 * be attached to each character when it is created.
 */
using Brivovel.Features.Combat;
using HarmonyLib;

namespace Brivovel.Patches.Features
{
    [HarmonyPatch]
    internal static class ShieldBashPatches
    {
        [HarmonyPatch(typeof(Character), "Awake")]
        [HarmonyPostfix]
        private static void CharacterAwakePostfix(Character __instance)
        {
            ShieldBashService.AttachReceiver(__instance);
        }
    }
}
