/*
 * Calls SleepStateService after Player.SetSleeping and after Player.OnRespawn, passing the player
 * each time.
 */
using HarmonyLib;

namespace Brivovel.Features;

[HarmonyPatch]
internal static class SleepEatPatches
{
    /// <summary>
    /// This fires for every SetSleeping call, whatever value was set.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.SetSleeping))]
    [HarmonyPostfix]
    private static void Player_SetSleeping(Player __instance) =>
        SleepStateService.OnSleepingChanged(__instance);

    [HarmonyPatch(typeof(Player), nameof(Player.OnRespawn))]
    [HarmonyPostfix]
    private static void Player_OnRespawn(Player __instance) =>
        SleepStateService.EnsureSleepState(__instance);
}
