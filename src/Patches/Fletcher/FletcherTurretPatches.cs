/*
 * Harmony patches for the fletcher feature. The turret patches call FletcherTurretService.Ensure
 * on Awake and again before each ammo lookup and ammo addition. The lifecycle patches rerun target
 * reconciliation late in scene and ObjectDB startup. The UI patches let FletcherUiController take
 * over the inventory screen's recipe update while it is active, and close it when the screen hides
 * or the tabs switch.
 */
using System;
using HarmonyLib;
using UnityEngine;
using Brivovel.Core;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using Brivovel.Fletcher;

namespace Brivovel.Patches.Fletcher
{
    [HarmonyPatch]
    static class FletcherTurretPatches
    {
        [HarmonyPatch(typeof(Turret), nameof(Turret.Awake))]
        [HarmonyPostfix]
        static void Awake(Turret __instance)
        {
            FletcherTurretService.Ensure(__instance);
        }

        [HarmonyPatch(typeof(Turret), nameof(Turret.FindAmmoItem))]
        [HarmonyPrefix]
        static void FindAmmo(Turret __instance)
        {
            FletcherTurretService.Ensure(__instance);
        }

        [HarmonyPatch(typeof(Turret), "RPC_AddAmmo")]
        [HarmonyPrefix]
        static void AddAmmo(Turret __instance)
        {
            FletcherTurretService.Ensure(__instance);
        }
    }

    [HarmonyPatch]
    static class FletcherTurretTargetLifecyclePatches
    {
        [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyAfter("brivovel.beldevio.BrivovelMonsterMayhem")]
        static void LateSceneReady(ZNetScene __instance)
        {
            Reconcile(__instance, "ZNetScene.Awake");
        }

        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.Awake))]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyAfter("brivovel.beldevio.BrivovelMonsterMayhem")]
        static void LateObjectDbReady(ObjectDB __instance)
        {
            // Only the live ObjectDB.instance triggers reconciliation, and other ObjectDB copies
            // are ignored.
            if (__instance != null && __instance == ObjectDB.instance) Reconcile(ZNetScene.instance, "ObjectDB.Awake");
        }

        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Last)]
        [HarmonyAfter("brivovel.beldevio.BrivovelMonsterMayhem")]
        static void LateObjectDbCopied(ObjectDB __instance)
        {
            if (__instance != null && __instance == ObjectDB.instance) Reconcile(ZNetScene.instance, "ObjectDB.CopyOtherDB");
        }

        static void Reconcile(ZNetScene scene, string trigger)
        {
            // Needs a scene with a prefab list and a live ObjectDB; otherwise nothing happens.
            if (scene == null || scene.m_prefabs == null || ObjectDB.instance == null) return;
            // A failure is logged once per trigger name and is not rethrown, so the patched Awake
            // or CopyOtherDB still returns normally.
            try { FletcherTurretTargetService.EnsureScene(scene); }
            catch (Exception ex) { ModLog.WarningOnce("fletcher-target-lifecycle:" + trigger, "[Fletcher] Late turret target reconciliation failed at " + trigger + ": " + ex.Message); }
        }
    }

    [HarmonyPatch]
    static class FletcherUiPatches
    {
        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipe))]
        [HarmonyPrefix]
        static bool UpdateRecipe(InventoryGui __instance)
        {
            // Tick runs on every UpdateRecipe call, and the game's recipe update is skipped while
            // the controller is active. If Tick throws, the controller is reset and the game's
            // update runs.
            try { FletcherUiController.Tick(__instance); return !FletcherUiController.Active; }
            catch (Exception ex) { FletcherUiController.Reset(); ModLog.WarningOnce("fletcher-ui", "[Fletcher] UI closed: " + ex); return true; }
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
        [HarmonyPostfix]
        static void ShowPostfix(InventoryGui __instance)
        {
            // An error here resets the controller and is logged once.
            try { FletcherUiController.AfterInventoryShow(__instance); }
            catch (Exception ex) { FletcherUiController.Reset(); ModLog.WarningOnce("fletcher-ui-show", "[Fletcher] Tab initialization failed: " + ex); }
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.DoCrafting))]
        [HarmonyPrefix]
        static bool DoCrafting()
        {
            // DoCrafting is skipped while the controller is active.
            return !FletcherUiController.Active;
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
        [HarmonyPrefix]
        static void Hide()
        {
            // Hiding the inventory, or switching to the craft or upgrade tab, closes the
            // controller.
            FletcherUiController.Close();
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTabCraftPressed))]
        [HarmonyPrefix]
        static void CraftTab()
        {
            FletcherUiController.Close();
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.OnTabUpgradePressed))]
        [HarmonyPrefix]
        static void UpgradeTab()
        {
            FletcherUiController.Close();
        }
    }
}
