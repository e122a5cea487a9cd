/*
 * Wraps EquipItem, UnequipItem and SetupEquipment for the local player in a depth-counted scope,
 * so refresh work runs once when the outermost call finishes instead of once per nested call. That
 * work is the belt and armor-harmony refresh, plus optional UI cache and grave-recovery refreshes.
 * Each prefix calls Begin and keeps its result in __state, each postfix calls RequestRefresh, and
 * each finalizer calls End. RequestRefresh only marks work as pending while a scope is open. End
 * flushes when depth returns to zero, unless an exception occurred. All three patches share the
 * static fields, and Reset clears them.
 */
using Brivovel.Core.Diagnostics;
using Brivovel.Features;
using Brivovel.Features.Combat;
using Brivovel.Features.Interface;
using Brivovel.Features.QualityOfLife;
using Brivovel.Features.Survival;
using Brivovel.Patches.Features;
using HarmonyLib;
using System;

namespace Brivovel.Equipment
{
    internal static class HumanoidPatches
    {
        private static int _depth;
        private static bool _pending;
        private static bool _pendingUi;
        private static bool _flushing;
        private static Player _owner;

        /// <summary>
        /// Only the local player is counted, and nothing is counted while a flush runs, so equips
        /// triggered by refresh code do not open new scopes. The first entry records the owner, and
        /// a later call for a different Player is not counted. For example, SetupEquipment inside
        /// EquipItem reaches depth 2 and adds no extra flush.
        /// </summary>
        private static bool Begin(Humanoid humanoid)
        {
            Player player = humanoid as Player;
            if (player == null || player != Player.m_localPlayer || _flushing) return false;
            if (_depth == 0) _owner = player;
            if (!ReferenceEquals(_owner, player)) return false;
            ++_depth;
            return true;
        }

        /// <summary>
        /// State is copied and cleared before Flush, so the next scope starts clean even if
        /// flushing equips again; on failure the pending refresh is dropped.
        /// </summary>
        private static void End(bool entered, bool failed)
        {
            if (!entered || _depth <= 0) return;
            if (--_depth != 0) return;
            Player owner = _owner;
            bool pending = _pending;
            bool ui = _pendingUi;
            _owner = null;
            _pending = _pendingUi = false;
            if (!failed && pending) Flush(owner, ui);
        }

        /// <summary>
        /// Inside the owner's scope this only marks work pending, and the UI flag is ORed, so one
        /// UI request makes the final flush include UI. Outside a scope it flushes at once.
        /// </summary>
        private static void RequestRefresh(Humanoid humanoid, bool ui)
        {
            Player player = humanoid as Player;
            if (player == null || player != Player.m_localPlayer || _flushing) return;
            if (_depth != 0 && ReferenceEquals(_owner, player))
            {
                _pending = true;
                _pendingUi |= ui;
                return;
            }
            Flush(player, ui);
        }

        /// <summary>
        /// Requests a non-UI refresh, which flushes immediately unless an equipment scope is open.
        /// </summary>
        internal static void RefreshSpawn(Player player) { RequestRefresh(player, false); }

        internal static void Reset()
        {
            _depth = 0;
            _owner = null;
            _flushing = _pendingUi = _pending = false;
        }

        /// <summary>
        /// _flushing blocks re-entry. Each step has its own try, so one failure does not skip the
        /// rest; warnings are logged once per key, and finally clears the flag even on exception.
        /// </summary>
        private static void Flush(Player player, bool ui)
        {
            if (player == null || player != Player.m_localPlayer || _flushing) return;
            _flushing = true;
            try
            {
                try { BeltRuntimeService.Refresh(player); }
                catch (Exception e) { ModLog.WarningOnce("norlazo-equip-belt", e.ToString()); }
                try { ArmorHarmonyService.Refresh(player); }
                catch (Exception e) { ModLog.WarningOnce("norlazo-equip-armor-harmony", e.ToString()); }
                // UI caches and grave recovery are refreshed only when some request asked for UI;
                // SetupEquipment and RefreshSpawn ask without it.
                if (ui)
                {
                    try { InterfacePerformanceCache.InvalidateComparisonCache(); }
                    catch (Exception e) { ModLog.WarningOnce("norlazo-equip-compare", e.ToString()); }

                    try { ItemQualityIconPresenter.Invalidate(); }
                    catch (Exception e) { ModLog.WarningOnce("norlazo-equip-icons", e.ToString()); }
                    try { GraveRecoveryService.Refresh(player); }
                    catch (Exception e) { ModLog.WarningOnce("norlazo-equip-grave", e.ToString()); }
                }
            }
            finally { _flushing = false; }
        }

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
        private static class Equip
        {
            private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item,
                bool triggerEquipEffects, ref bool __result, out bool __state)
            {
                // The scope opens before the ring prefix runs, so even when that prefix returns
                // false and skips the original, the finalizer still closes the scope.
                __state = HumanoidPatches.Begin(__instance);
                return RingRuntimeService.Humanoid_EquipItem_Hands_Patch.Prefix(
                    __instance, item, triggerEquipEffects, ref __result);
            }
            private static void Postfix(Humanoid __instance, ItemDrop.ItemData item, bool __result)
            {
                // A failed equip still asks for a UI refresh but skips the per-item combat and
                // transition hooks.
                if (!__result) { HumanoidPatches.RequestRefresh(__instance, true); return; }
                GeneralCombatService.RestoreLoadedWeapon(__instance, item);
                QuarryStrikeService.EnsureEquippedPickaxe(item);
                EquipmentTransitionCoordinator.OnHandEquipmentChanged(__instance, item);
                CombatQoLService.OnItemEquipped(__instance, item);
                HumanoidPatches.RequestRefresh(__instance, true);
            }
            /// <summary>
            /// The exception is returned unchanged so it propagates; its presence tells End to drop
            /// the pending flush.
            /// </summary>
            [HarmonyFinalizer] private static Exception Finalizer(Exception __exception, bool __state)
            { HumanoidPatches.End(__state, __exception != null); return __exception; }
        }

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UnequipItem))]
        private static class Unequip
        {
            private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item,
                bool triggerEquipEffects, out bool __state)
            {
                __state = HumanoidPatches.Begin(__instance);
                // The combat hook runs first; the ring service's return value decides whether the
                // game's unequip runs.
                GeneralCombatService.BeforeUnequipItem(__instance, item, triggerEquipEffects);
                return RingRuntimeService.BeforeUnequipItem(__instance, item, triggerEquipEffects);
            }
            private static void Postfix(Humanoid __instance, ItemDrop.ItemData item)
            {
                EquipmentTransitionCoordinator.OnHandEquipmentChanged(__instance, item);
                CombatQoLService.OnItemUnequipped(__instance, item);
                HumanoidPatches.RequestRefresh(__instance, true);
            }
            [HarmonyFinalizer] private static Exception Finalizer(Exception __exception, bool __state)
            { HumanoidPatches.End(__state, __exception != null); return __exception; }
        }

        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.SetupEquipment))]
        private static class Setup
        {
            private static void Prefix(Humanoid __instance, out bool __state)
            { __state = HumanoidPatches.Begin(__instance); }

            private static void Postfix(Humanoid __instance)
            {
                if (__instance == null) return;
                RingRuntimeService.Humanoid_SetupEquipment_Hands_Patch.Postfix(__instance);
                CombatQoLService.CaptureCurrentShield(__instance);
                QuarryStrikeService.EnsureEquippedPickaxe(__instance.m_rightItem);
                QuarryStrikeService.EnsureEquippedPickaxe(__instance.m_leftItem);
                HumanoidPatches.RequestRefresh(__instance, false);
            }
            [HarmonyFinalizer] private static Exception Finalizer(Exception __exception, bool __state)
            { HumanoidPatches.End(__state, __exception != null); return __exception; }
        }
    }
}
