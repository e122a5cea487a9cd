/*
 * Lets the Forsaken power service veto curse-guardian status effects and the consumption of curse
 * artifacts, and brackets guardian power activation with begin and end calls.
 */
using System.Reflection;
using Brivovel.Features.Forsaken;
using HarmonyLib;

namespace Brivovel.Patches.Features;

/// <summary>Runtime Forsaken integration points.</summary>
[HarmonyPatch]
internal static class HiddenCurseForsakenPatches
{
    /// <summary>
    /// Returning false here stops the status effect from being added at all.
    /// </summary>
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect), new[] { typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short) })]
    [HarmonyPrefix]
    static bool SEMan_AddStatusEffect(SEMan __instance, int nameHash)
        => ForsakenPowerService.ShouldAllowCurseGuardianStatus(__instance, nameHash);

    [HarmonyPatch]
    static class Player_ConsumeItem_LuckyCharmProtection
    {
        /// <summary>
        /// Resolved by hand to pick the ConsumeItem overload that takes an inventory, the item and
        /// a flag.
        /// </summary>
        static MethodBase TargetMethod()
            => AccessTools.Method(typeof(Player), nameof(Player.ConsumeItem), new[] { typeof(Inventory), typeof(ItemDrop.ItemData), typeof(bool) });

        [HarmonyPrefix]
        static bool Prefix(Player __instance, ItemDrop.ItemData item, ref bool __result)
        {
            if (ForsakenPowerService.CanConsumeCurseArtifact(__instance, item)) return true;
            // When consumption is refused the original is skipped, so the caller sees false and
            // the item is not consumed.
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.ActivateGuardianPower))]
    static class Player_ActivateGuardianPower
    {
        [HarmonyPrefix]
        static void Prefix(Player __instance)
        {
            // Begin runs only when the current curse may activate, but the finalizer calls End in
            // every case, so End is also reached when Begin was never called.
            if (ForsakenPowerService.CanActivateCurrentCurse(__instance))
                ForsakenPowerService.BeginGuardianActivation(__instance);
        }

        /// <summary>Always ends the activation, even when the original method throws.</summary>
        [HarmonyFinalizer]
        static void Finalizer(Player __instance)
            => ForsakenPowerService.EndGuardianActivation(__instance);
    }
}
