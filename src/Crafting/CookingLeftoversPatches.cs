/*
 * Hooks the crafting commit and the cooking station's item spawn so that a leftovers service can
 * act on both. The DoCrafting prefix captures a CraftState before the native craft runs, and
 * Harmony hands it through __state to the postfix, which passes it to FinishCraft. The station
 * postfix forwards the spawned item's name and position.
 */
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Crafting;

/// <summary>
/// Owns the directly paired non-cooking and cooking-station craft/spawn hooks.
/// </summary>
[HarmonyPatch]
internal static class CookingLeftoversPatches
{
    [HarmonyPatch]
    private static class InventoryGui_DoCrafting_Leftovers
    {
        static System.Reflection.MethodBase TargetMethod()
            => AccessTools.Method(typeof(InventoryGui), "DoCrafting", new[] { typeof(Player) });

        static void Prefix(InventoryGui __instance, Player player, ref CookingLeftoversService.CraftState __state)
        {
            // The postfix below receives this value through __state. It runs only when DoCrafting
            // returns normally, so FinishCraft is not called if the craft throws.
            __state = CookingLeftoversService.BeginCraft(__instance, player);
        }

        static void Postfix(CookingLeftoversService.CraftState __state)
        {
            CookingLeftoversService.FinishCraft(__state);
        }
    }

    [HarmonyPatch]
    private static class CookingStation_SpawnItem_Leftovers
    {
        /// <summary>
        /// Tries the four-parameter overload first and falls back to the three-parameter one. __0
        /// (name) and __2 (position) sit at the same positions in both, so one postfix serves
        /// either overload.
        /// </summary>
        static System.Reflection.MethodBase TargetMethod()
            => AccessTools.Method(typeof(CookingStation), "SpawnItem", new[] { typeof(string), typeof(int), typeof(Vector3), typeof(bool) })
               ?? AccessTools.Method(typeof(CookingStation), "SpawnItem", new[] { typeof(string), typeof(int), typeof(Vector3) });

        static void Postfix(CookingStation __instance, string __0, Vector3 __2)
        {
            CookingLeftoversService.OnCookingStationSpawn(__instance, __0, __2);
        }
    }
}
