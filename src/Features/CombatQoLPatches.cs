/*
 * Wraps Humanoid.BlockAttack so CombatQoLService can set up ranged-block state before a block and
 * release it afterwards. CombatReactiveEffectService is then told whether the block succeeded. The
 * state travels from prefix to postfix and finalizer through Harmony's __state.
 */
using Brivovel.Features.Combat;
using HarmonyLib;

namespace Brivovel.Features
{
    [HarmonyPatch]
    internal static class CombatQoLPatches
    {
        [HarmonyPatch(typeof(Humanoid), "BlockAttack")]
        private static class Humanoid_BlockAttack_RangedNoRemoteStagger
        {
            [HarmonyPrefix]
            private static void Prefix(HitData hit, Character attacker, out CombatQoLService.RangedParryState __state)
            {
                CombatQoLService.BeginRangedBlock(hit, attacker, out __state);
            }

            [HarmonyPostfix]
            private static void Postfix(Humanoid __instance, HitData hit, bool __result, ref CombatQoLService.RangedParryState __state)
            {
                CombatQoLService.EndRangedBlock(ref __state);
                CombatReactiveEffectService.OnSuccessfulBlock(__instance, hit, __result);
            }

            [HarmonyFinalizer]
            private static global::System.Exception Finalizer(ref CombatQoLService.RangedParryState __state, global::System.Exception __exception)
            {
                // The finalizer also runs when BlockAttack throws, so the state is released on
                // that path too. On a normal return EndRangedBlock is therefore called twice, once
                // here and once in the postfix. Returning __exception passes any exception on
                // unchanged.
                CombatQoLService.EndRangedBlock(ref __state);
                return __exception;
            }
        }
    }
}
