using HarmonyLib;

namespace Brivovel.Features
{
    [HarmonyPatch(typeof(CharacterDrop), "GenerateDropList")]
    internal static class LootDropPatches
    {
        [HarmonyPostfix]
        private static void Postfix(CharacterDrop __instance, ref System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<UnityEngine.GameObject, int>> __result)
        {
            // The list is already generated here. It is passed by ref, so the service may trim it
            // or replace it.
            Brivovel.NPC.LootDropService.LimitDrops(__instance, ref __result);
        }
    }
}
