using Brivovel.Features.DeepNorth;
using HarmonyLib;

namespace Brivovel.Patches.Features;

/// <summary>Adds hot spring comfort after Rested has computed its native comfort.</summary>
[HarmonyPatch(typeof(SE_Rested), nameof(SE_Rested.CalculateComfortLevel), new[] { typeof(Player) })]
internal static class HotSpringComfortPatch
{
    // Postfix adds onto the native comfort already in __result, so native comfort sources are
    // kept.
    [HarmonyPostfix]
    static void Postfix(Player player, ref int __result) => HotSpringRestService.AddComfort(player, ref __result);
}

/// <summary>Registers hot spring locations as they wake, so the comfort and Resting checks can find them.</summary>
[HarmonyPatch(typeof(Location), "Awake")]
internal static class HotSpringLocationAwakePatch
{
    [HarmonyPostfix]
    static void Postfix(Location __instance) => HotSpringRestService.OnLocationAwake(__instance);
}
