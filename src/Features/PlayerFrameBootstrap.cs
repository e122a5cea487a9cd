using System;
using HarmonyLib;
using Brivovel.Core.Diagnostics;
using Brivovel.Crafting;
using Brivovel.Features.Movement;
using Brivovel.Features.QualityOfLife;

namespace Brivovel.Features
{
    /// <summary>One Harmony host exclusively for the unique local Player.Update/FixedUpdate path.</summary>
    internal static class LocalPlayerFrameDispatcher
    {
        /// <summary>
        /// Array position sets both call order and the fault bit. Run's cleanup matches steps by
        /// index: input 5 and physics 1. Reordering must update those checks.
        /// </summary>
        private static readonly Action<Player>[] InputSteps = new Action<Player>[]
        {
            TraversalService.TrySwimmingJumpInput, NextHoeRadiusRuntime.Tick, NorlazoChestQol.UpdateInput,
            QuickChestStoreRuntime.Update, NorlazoFireColor.Input, NorlazoAdminProtection.Tick, DoubleBedService.TickRelease,
            CraftingOverflowDeliveryService.TickPending
        };
        private static readonly Action<Player>[] PhysicsSteps = new Action<Player>[]
        {
            LiquidStateRecoveryService.ProbeLocalPlayer, NorlazoSneakCollisionRuntime.Tick
        };

        private static uint _inputFaults;
        private static uint _physicsFaults;

        internal static void Frame(Player player)
        {
            // Only the local player's frame runs these steps.
            if (player == null || player != Player.m_localPlayer) return;
            Run(player, InputSteps, ref _inputFaults, false);
        }

        internal static void FixedFrame(Player player)
        {
            if (player == null || player != Player.m_localPlayer) return;
            Run(player, PhysicsSteps, ref _physicsFaults, true);
        }

        private static void Run(Player player, Action<Player>[] steps, ref uint faults, bool physics)
        {
            for (int index = 0; index < steps.Length; ++index)
            {
                // Each step owns one bit, so index 3 maps to bit 8. The shift count wraps at 32,
                // so each array must stay under 32 steps.
                uint bit = 1u << index;
                if ((faults & bit) != 0u) continue;
                try { steps[index](player); }
                catch (Exception exception)
                {
                    // The bit is set before cleanup, so a failing step stays disabled even if its
                    // cleanup also throws.
                    faults |= bit;
                    // Reset the state held by steps that are now disabled.
                    try
                    {
                        if (physics && index == 1) NorlazoSneakCollisionRuntime.Reset();
                        if (!physics && index == 5) NorlazoAdminProtection.Reset();
                    }
                    catch (Exception cleanup) { ModLog.WarningOnce("norlazo-frame-cleanup:" + physics + ":" + index, cleanup.ToString()); }
                    // The key includes the loop and the index, so each disabled step warns only
                    // once.
                    ModLog.WarningOnce("norlazo-frame:" + physics + ":" + index,
                        "NORLAZO local frame step disabled until world reset: " + steps[index].Method.Name + ": " + exception);
                }
            }
        }

        /// <summary>
        /// This clears both masks, which re-enables every step.
        /// </summary>
        internal static void Reset() { _inputFaults = _physicsFaults = 0u; }
    }

    [HarmonyPatch(typeof(Player), "Update")]
    internal static class LocalPlayerFramePatch
    {
        private static void Postfix(Player __instance) { LocalPlayerFrameDispatcher.Frame(__instance); }
    }

    [HarmonyPatch(typeof(Player), "FixedUpdate")]
    internal static class LocalPlayerFixedFramePatch
    {
        private static void Postfix(Player __instance) { LocalPlayerFrameDispatcher.FixedFrame(__instance); }
    }
}
