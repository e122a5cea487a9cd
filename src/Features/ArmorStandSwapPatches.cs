/*
 * Adds Shift+E and Alt+E interactions to supported armor stands for the local player and lists
 * them in the stand's hover text. The Interact prefix runs after other prefixes and hands the
 * stand to ArmorStandSwapService when a modifier is held. It skips the vanilla interaction only
 * when TryInteract reports success. Both patches step aside entirely while
 * EpicLootCompatibilityService.IsLoaded is true.
 */
using Brivovel.Core;
using Brivovel.Core.Compatibility;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features
{
    [HarmonyPatch]
    [OptionalHarmonyPatch]
    internal static class ArmorStandSwapPatches
    {
        [HarmonyPatch(typeof(Switch), "Interact")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.Last)]
        private static bool Switch_Interact(Switch __instance, Humanoid character, bool hold, bool alt, ref bool __result)
        {
            // Held-button repeats and any character other than the local player fall through to
            // the vanilla interaction.
            if (EpicLootCompatibilityService.IsLoaded || hold || __instance == null || character != Player.m_localPlayer)
                return true;

            ArmorStand stand = __instance.GetComponentInParent<ArmorStand>();
            if (!ArmorStandSwapService.IsSupportedStand(stand))
                return true;

            // Alt wins when both modifiers are down: outfitMode is passed as true and the shift or
            // block state no longer matters. Holding block counts the same as holding Shift.
            bool outfitMode = alt || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            bool swapMode = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) || character.IsBlocking();
            if (!outfitMode && !swapMode)
                return true; // Keep vanilla single-item use/removal unchanged.

            // A declined swap leaves the vanilla interaction to run as if no modifier were held.
            if (!ArmorStandSwapService.TryInteract(stand, character, outfitMode))
                return true;

            __result = true;
            return false;
        }

        [HarmonyPatch(typeof(Switch), "GetHoverText")]
        [HarmonyPostfix]
        private static void Switch_GetHoverText(Switch __instance, ref string __result)
        {
            // An empty hover text means the game shows nothing for this switch, so no hints are
            // appended to it.
            if (EpicLootCompatibilityService.IsLoaded || __instance == null || string.IsNullOrEmpty(__result))
                return;

            ArmorStand stand = __instance.GetComponentInParent<ArmorStand>();
            if (!ArmorStandSwapService.IsSupportedStand(stand))
                return;

            __result += "\n[<color=yellow>Shift + E</color>] Swap occupied gear / wielded items";
            __result += "\n[<color=yellow>Alt + E</color>] Swap entire outfit";
        }
    }
}
