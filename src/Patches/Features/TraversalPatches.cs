/*
 * Routes character jumps and the local player's motion updates through the traversal services. A
 * jump first lets the traversal service claim it and skip the vanilla jump. Otherwise, sprint-jump
 * state is captured for the postfix to apply a boost. UpdateMotion runs automatic steps and
 * pending grabs, and while a traversal is active its tick replaces the vanilla motion update.
 * Finalizers close the Eitr begin/end pairs even if the original method throws.
 */
using Brivovel.Core;
using Brivovel.Features.Movement;
using HarmonyLib;

namespace Brivovel.Patches.Features
{
    [HarmonyPatch]
    internal static class TraversalPatches
    {
        [HarmonyPatch(typeof(Character), "Jump", typeof(bool))]
        private static class CharacterJump
        {
            [HarmonyPrefix]
            private static bool Prefix(Character __instance, bool force, out SprintJumpBoostService.JumpStart __state)
            {
                // The out state is set before anything else so that every path assigns it. Harmony
                // still runs the postfix after a skipped jump, and the postfix receives this
                // default state.
                __state = default(SprintJumpBoostService.JumpStart);
                EitrTraversalService.BeginJump(__instance);
                if (TraversalService.TryConsumeJump(__instance, force)) return false;
                // Forced jumps get no sprint-jump capture, so their state stays default.
                __state = force ? default(SprintJumpBoostService.JumpStart) : SprintJumpBoostService.Capture(__instance);
                EitrTraversalService.SetSprintJumpCostEligibility(__instance, __state.Eligible);
                return true;
            }

            [HarmonyPostfix]
            private static void Postfix(Character __instance, SprintJumpBoostService.JumpStart __state)
            {
                SprintJumpBoostService.ApplyAfterJump(__instance, __state);
            }

            /// <summary>
            /// Harmony finalizers run even when the original or another patch throws, so EndJump
            /// always follows the BeginJump in the prefix.
            /// </summary>
            [HarmonyFinalizer]
            private static void Finalizer(Character __instance)
            {
                EitrTraversalService.EndJump(__instance);
            }
        }

        [HarmonyPatch(typeof(Character), "UpdateMotion", typeof(float))]
        private static class CharacterUpdateMotion
        {
            [HarmonyPrefix]
            private static bool Prefix(Character __instance, float dt)
            {
                // Only the local player's motion is intercepted. Every other character runs the
                // vanilla update unchanged.
                if (__instance == null || __instance != Player.m_localPlayer) return true;
                EitrTraversalService.BeginMotion(__instance);
                TraversalService.TryAutomaticStep(__instance, dt);
                TraversalService.TryPendingGrab(__instance);
                if (!TraversalService.IsActive(__instance)) return true;
                // A dead player's traversal is cancelled, and vanilla motion takes over.
                if (__instance == null || __instance.IsDead())
                {
                    TraversalService.Cancel(__instance);
                    return true;
                }

                TraversalService.Tick(__instance, dt);
                // Tick may finish the traversal. In that case vanilla motion still runs in this
                // call; otherwise it is skipped.
                return !TraversalService.IsActive(__instance);
            }

            [HarmonyPostfix]
            private static void Postfix(Character __instance, float dt)
            {
                if (__instance == null || __instance != Player.m_localPlayer) return;
                FeatherfallService.AfterMotion(__instance, dt);
                EitrTraversalService.AfterMotion(__instance, dt);
                EitrTraversalService.ReconcileGroundedAnimation(__instance, dt);
            }

            /// <summary>
            /// Unlike the prefix and postfix, this finalizer has no local-player check, so
            /// EndMotion is called for every character's UpdateMotion.
            /// </summary>
            [HarmonyFinalizer]
            private static void Finalizer(Character __instance)
            {
                EitrTraversalService.EndMotion(__instance);
            }
        }
    }
}
