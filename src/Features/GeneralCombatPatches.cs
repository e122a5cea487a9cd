using HarmonyLib;
using System;
using System.Reflection.Emit;
using Brivovel.Core;
using Brivovel.Core.Diagnostics;
using Brivovel.Equipment;
using Brivovel.Features.Combat;
using UnityEngine;

namespace Brivovel.Features
{
    [HarmonyPatch]
    internal static class GeneralCombatPatches
    {
        [HarmonyPatch(typeof(Player), "AlwaysRotateCamera")]
        [HarmonyPostfix]
        private static void Player_AlwaysRotateCamera(Player __instance, ref bool __result)
        { GeneralCombatService.ApplyAlwaysRotateCamera(__instance, ref __result); }

        /// <summary>
        /// Priority.First runs this gate ahead of other prefixes. Returning false skips the native
        /// trigger and all of the bookkeeping below.
        /// </summary>
        [HarmonyPatch(typeof(Attack), "OnAttackTrigger")]
        [HarmonyPrefix][HarmonyPriority(Priority.First)]
        private static bool Attack_OnAttackTrigger(Attack __instance)
        {
            if (!EquipmentTransitionCoordinator.AllowNativeHitTrigger(__instance)) return false;
            // Interrupted triggers are rejected before the combo and flow services record
            // anything, so a rejected trigger never counts as a hit.
            if (CombatFlowService.RejectInterruptedTrigger(__instance)) return false;
            CombatComboService.OnAttackTrigger(__instance);
            CombatFlowService.OnAttackTrigger(__instance);
            GeneralCombatService.ResetLoadedState(__instance);
            return true;
        }

        [HarmonyPatch(typeof(Attack), "Stop")]
        [HarmonyPostfix]
        private static void Attack_Stop_ObserveInterruption(Attack __instance)
        { CombatComboService.OnAttackStopped(__instance); CombatFlowService.NoteAttackStopped(__instance); EquipmentTransitionCoordinator.OnAttackStopped(__instance); }

        [HarmonyPatch(typeof(Humanoid), "IsWeaponLoaded")]
        [HarmonyPostfix]
        private static void Humanoid_IsWeaponLoaded(Humanoid __instance, ref bool __result)
        { GeneralCombatService.ApplySavedLoadedState(__instance, ref __result); }

        [HarmonyPatch(typeof(Character), "RPC_Damage")]
        [HarmonyPrefix]
        private static void Character_RPC_Damage(Character __instance, HitData hit, out bool __state)
        {
            // This captures whether the target was alive before damage applies. The postfix
            // receives it, so reactive effects can tell whether this hit caused the death.
            __state = __instance != null && !__instance.IsDead();
            // The four modifiers share one HitData. Each one sees the changes made by those before
            // it, so their order decides the final hit.
            GeneralCombatService.ApplyWeaponOil(hit);
            RearFlankAttackService.Apply(__instance, hit);
            DamageConditionService.Apply(__instance, hit);
            CombatComboService.OnOutgoingCharacterDamage(__instance, hit);
        }

        [HarmonyPatch(typeof(Character), "RPC_Damage")]
        [HarmonyPostfix]
        private static void Character_RPC_Damage_ReactiveKill(Character __instance, HitData hit, bool __state)
        { CombatReactiveEffectService.OnResolvedDamage(__instance, hit, __state); }

        [HarmonyPatch(typeof(Attack), "DoMeleeAttack")]
        private static class Attack_DoMeleeAttack_Dispatcher
        {
            /// <summary>
            /// This holds everything the prefix changed, so that either the postfix or the
            /// finalizer can undo it.
            /// </summary>
            private struct MeleeScope
            {
                internal EquipmentCombatService.HarpoonAttackState Harpoon;
                internal GeneralCombatService.CloseContactScope CloseContact;
                internal bool TerrainEntered;
            }

            [HarmonyPrefix]
            private static void Prefix(Attack __instance, ref MeleeScope __state)
            {
                __state.TerrainEntered = CombatTerrainCorrectionService.Begin(__instance);
                GeneralCombatService.PrepareMeleeAttack(__instance);
                __state.CloseContact = GeneralCombatService.BeginCloseContactAssist(__instance);
                EquipmentCombatService.BeforeMeleeAttack(__instance, ref __state.Harpoon);
            }

            [HarmonyPostfix]
            private static void Postfix(ref MeleeScope __state) { Restore(ref __state); }

            /// <summary>
            /// On success, Restore has already run in the postfix and cleared the fields. This
            /// second call therefore passes only cleared values.
            /// </summary>
            [HarmonyFinalizer]
            private static Exception Finalizer(ref MeleeScope __state, Exception __exception)
            {
                try { Restore(ref __state); }
                finally
                {
                    // Terrain correction ends only here, after the postfix, so it covers the whole
                    // attack. Clearing the flag first keeps End to a single call.
                    if (__state.TerrainEntered) { __state.TerrainEntered = false; CombatTerrainCorrectionService.End(); }
                }
                return __exception;
            }

            private static void Restore(ref MeleeScope state)
            {
                GeneralCombatService.CloseContactScope closeContact = state.CloseContact;
                EquipmentCombatService.HarpoonAttackState harpoon = state.Harpoon;
                // The fields are cleared before the end calls, so a repeated Restore never ends
                // the same scope twice.
                state.CloseContact = default(GeneralCombatService.CloseContactScope);
                state.Harpoon = null;
                // The try/finally restores the harpoon state even if ending close contact throws.
                try { GeneralCombatService.EndCloseContactAssist(closeContact); }
                finally { EquipmentCombatService.RestoreHarpoonAttackState(harpoon); }
            }
        }

        [HarmonyPatch(typeof(Humanoid), "StartAttack")]
        private static class Humanoid_StartAttack_Dispatcher
        {
            /// <summary>
            /// This is per thread. A nested StartAttack on the same thread skips the local-player
            /// gate and the combo bookkeeping.
            /// </summary>
            [ThreadStatic] private static bool _active;
            [HarmonyPrefix][HarmonyPriority(Priority.First)]
            private static bool Prefix(Humanoid __instance, Character __0, bool __1, ref bool __result, out bool __state, bool __runOriginal)
            {
                __state = false;
                // If an earlier prefix already skipped the original, this one also skips it and
                // leaves __result untouched.
                if (!__runOriginal) return false;
                if (__instance != null && __instance == Player.m_localPlayer && !_active)
                {
                    // The gates run in a fixed order. A blocked transition returns false, and a
                    // shield bash reports success without a native attack. The QoL check sets
                    // __result itself.
                    if (!EquipmentTransitionCoordinator.CanStartAttack(__instance, __0)) { __result = false; return false; }
                    if (ShieldBashService.TryStart(__instance, __1)) { __result = true; return false; }
                    if (!CombatQoLService.ShouldAllowStartAttack(__instance, __0, ref __result)) return false;
                    // __state is set only when bookkeeping began. Postfix and finalizer clean up
                    // only the calls that passed every gate.
                    __state = true; _active = true;
                    CombatComboService.BeforeStartAttack(__instance);
                }
                return true;
            }

            [HarmonyPostfix]
            private static void Postfix(Humanoid __instance, bool __result, bool __runOriginal, ref bool __state)
            {
                if (!__state) return;
                __state = false;
                // An attack counts as started only if the original ran and returned true.
                bool started = __runOriginal && __result;
                try { CombatComboService.AfterStartAttack(__instance, started); if (started) CombatFlowService.NoteAttackStarted(); EquipmentTransitionCoordinator.OnStartAttack(__instance, started); }
                finally { _active = false; }
            }

            /// <summary>
            /// This covers exceptions thrown before the postfix cleared __state. A cleanup failure
            /// is logged once and never replaces the original exception.
            /// </summary>
            [HarmonyFinalizer]
            private static Exception Finalizer(Humanoid __instance, ref bool __state, Exception __exception)
            {
                if (__state)
                {
                    __state = false;
                    try { try { CombatComboService.AfterStartAttack(__instance, false); } catch (Exception exception) { ModLog.WarningOnce("norlazo-attack-start-cleanup", exception.ToString()); } }
                    finally { _active = false; }
                }
                return __exception;
            }
        }
    }
}
