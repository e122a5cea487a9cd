using System;
using HarmonyLib;
using Brivovel.Core.Diagnostics;
using Brivovel.Equipment;
using Brivovel.Features.Forsaken;
using Brivovel.Features.Survival;

namespace Brivovel.Features
{
    [HarmonyPatch]
    internal static class PlayerLifecyclePatches
    {
        /// <summary>
        /// Spawn setup runs in this order for every spawned player, not only the local one.
        /// </summary>
        [HarmonyPatch(typeof(Player), "OnSpawned", new Type[] { typeof(bool) })]
        [HarmonyPostfix]
        private static void Player_OnSpawned(Player __instance)
        {
            Brivovel.Equipment.EquipmentPlayerSetupService.OnPlayerSpawned(__instance);
            SleepStateService.EnsureSleepState(__instance);
            RingRuntimeService.Player_OnSpawned_ClearInvalidHands_Patch.Postfix(__instance);
            Brivovel.Equipment.HumanoidPatches.RefreshSpawn(__instance);
            ForsakenPowerService.OnPlayerSpawned(__instance);
            LogoutStatusPersistenceService.AfterPlayerSpawned(__instance);
        }

        [HarmonyPatch(typeof(Player), "Save")]
        [HarmonyPrefix]
        private static void Player_Save(Player __instance)
        {
            LogoutStatusPersistenceService.BeforePlayerSave(__instance);
        }

        [HarmonyPatch(typeof(Player), "OnDeath")]
        [HarmonyPostfix]
        private static void Player_OnDeath(Player __instance)
        {
            // Death handling runs for every player, with the power service before grave release.
            ForsakenPowerService.OnPlayerDeath(__instance);
            GraveRecoveryService.ReleasePlayer(__instance);
        }

        [HarmonyPatch(typeof(Player), "SetGodMode")]
        [HarmonyPostfix]
        private static void Player_SetGodMode(Player __instance)
        { if (__instance == Player.m_localPlayer) Brivovel.Features.QualityOfLife.NorlazoAdminProtection.Reconcile(__instance); }

        /// <summary>
        /// As a prefix, cleanup runs before native teardown. Each cleanup is wrapped, so one
        /// failure does not skip the others.
        /// </summary>
        [HarmonyPatch(typeof(Player), "OnDestroy")]
        [HarmonyPrefix]
        private static void Player_OnDestroy(Player __instance)
        {
            CleanupPlayer(__instance, GraveRecoveryService.ReleasePlayer, "grave");
            CleanupPlayer(__instance, PlayerStatusRuntimeService.Player_OnDestroy_StatusRuntime_Patch.Prefix, "survival");
            CleanupPlayer(__instance, ArmorRuntimeService.Player_OnDestroy_ResistanceCache_Patch.Prefix, "resistance");
            CleanupPlayer(__instance, RingRuntimeService.Player_OnDestroy_ClearHands_Patch.Prefix, "rings");
            CleanupPlayer(__instance, Brivovel.Locations.LocationNameRuntimeService.Player_OnDestroy_LocationTitle_Patch.Prefix, "location");
        }

        private static void CleanupPlayer(Player player, Action<Player> cleanup, string key)
        {
            // A failure is logged once per key and then swallowed, so teardown of the player
            // continues.
            try { cleanup(player); }
            catch (Exception exception) { ModLog.WarningOnce("norlazo-player-destroy:" + key, exception.ToString()); }
        }

        [HarmonyPatch(typeof(Player), "UpdateStats", new Type[] { typeof(float) })]
        private static class Player_UpdateStats
        {
            [HarmonyPrefix]
            private static void Prefix(Player __instance, out float __state)
            {
                // The stamina-curve prefix's state is handed unchanged to its own postfix.
                CharacterRuntimeService.Player_UpdateStats_StaminaCurve_Patch.Prefix(__instance, out __state);
            }

            [HarmonyPostfix]
            private static void Postfix(Player __instance, float dt, float __state)
            {
                CharacterRuntimeService.Player_UpdateStats_StaminaCurve_Patch.Postfix(__instance, __state);
                RingRuntimeService.Player_UpdateStats_RingSurge_Patch.Postfix(__instance, dt);
                Brivovel.Alchemy.AlchemyConsumableCooldownService.Update(__instance);
                // The grave lifetime is checked only for the local player. The other steps run for
                // every player.
                if (__instance == Player.m_localPlayer) GraveRecoveryService.CheckLifetime(__instance);
            }
        }
    }

    [HarmonyPatch(typeof(Player), "UseStamina")]
    internal static class Player_UseStamina
    {
        private static bool Prefix(Player __instance, ref float __0)
        {
            // The jump charge is adjusted first, so BeforeUseStamina sees the adjusted amount.
            Brivovel.Features.Movement.EitrTraversalService.AdjustJumpStaminaCharge(__instance, ref __0);
            // The && short-circuits, so BeforeUseStamina is not called when consumption is
            // disallowed. Returning false skips the native stamina use.
            return PlayerResourceService.AllowResourceConsumption()
                && Brivovel.Features.Movement.EitrTraversalService.BeforeUseStamina(__instance, __0);
        }
    }

    [HarmonyPatch(typeof(Player), "UseEitr")]
    internal static class Player_UseEitr
    {
        /// <summary>
        /// Eitr use is gated by the same switch as stamina use.
        /// </summary>
        private static bool Prefix() { return PlayerResourceService.AllowResourceConsumption(); }
    }

    /// <summary>
    /// This patches Character, so it runs for every character. The postfix receives the amount as
    /// the prefix adjusted it.
    /// </summary>
    [HarmonyPatch(typeof(Character), "HaveStamina")]
    internal static class Player_HaveStamina_EitrFallback
    {
        private static void Prefix(Character __instance, ref float __0)
        { Brivovel.Features.Movement.EitrTraversalService.AdjustJumpStaminaCheck(__instance, ref __0); }
        private static void Postfix(Character __instance, float __0, ref bool __result)
        { Brivovel.Features.Movement.EitrTraversalService.AfterHaveStamina(__instance as Player, __0, ref __result); }
    }

    [HarmonyPatch]
    internal static class PlayerStatusRuntimePatches
    {
        [HarmonyPatch(typeof(Player), "UpdateEnvStatusEffects", new Type[] { typeof(float) })]
        [HarmonyPostfix]
        private static void Player_UpdateEnvStatusEffects(Player __instance)
        {
            PlayerStatusRuntimeService.Player_UpdateEnvStatusEffects_Dispatcher_Patch.Postfix(__instance);
            Brivovel.Features.DeepNorth.HotSpringRestService.UpdatePlayer(__instance);
        }

        [HarmonyPatch(typeof(Game), "Shutdown", new Type[] { typeof(bool) })]
        [HarmonyPostfix]
        private static void Game_Shutdown() { Brivovel.Core.Lifecycle.LifecycleCoordinator.ResetWorldSession(); }

        [HarmonyPatch(typeof(Player), "UpdateFood", new Type[] { typeof(float), typeof(bool) })]
        private static class Player_UpdateFood
        {
            [HarmonyPrefix]
            private static void Prefix(Player __instance, float dt, bool forceUpdate, out bool __state)
            {
                // __state from the custom-status prefix is carried over to its postfix.
                PlayerStatusRuntimeService.Player_UpdateFood_CustomStatuses_Patch.Prefix(__instance, dt, forceUpdate, out __state);
            }

            [HarmonyPostfix]
            private static void Postfix(Player __instance, bool __state)
            {
                PlayerStatusRuntimeService.Player_UpdateFood_CustomStatuses_Patch.Postfix(__instance, __state);
            }
        }
    }

    /// <summary>
    /// Only this four-parameter OnHit overload is patched.
    /// </summary>
    [HarmonyPatch(typeof(Projectile), "OnHit",
    new Type[] { typeof(UnityEngine.Collider), typeof(UnityEngine.Vector3), typeof(bool), typeof(UnityEngine.Vector3) })]
    internal static class ProjectileCollisionPatches
    {
        [HarmonyPrefix]
        private static bool Prefix(Projectile __instance, UnityEngine.Collider collider)
        {
            // When this returns false, native hit processing is skipped for this collider.
            return ProjectileCollisionService.ShouldProcessHit(collider, __instance);
        }
    }
}
