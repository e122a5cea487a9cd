/*
 * Intercepts the local player's item use at crafting stations, so that a shield style change at a
 * workbench or forge, or a fillet at a workbench, replaces the game's own UseItem handling.
 */
using HarmonyLib;
using UnityEngine;
using Brivovel.Core;
using Brivovel.Equipment;
using Brivovel.Features.QualityOfLife;

namespace Brivovel.Patches.Crafting
{
    [HarmonyPatch(typeof(CraftingStation), nameof(CraftingStation.UseItem))]
    static class StationInteractionPatches
    {
        static bool Prefix(CraftingStation __instance, Humanoid user, ItemDrop.ItemData item, ref bool __result)
        {
            if (__instance == null || user != Player.m_localPlayer || user == null || item == null) return true;
            string station = Utils.GetPrefabName(__instance.gameObject);
            if ((station == "piece_workbench" || station == "forge") && ShieldStyleService.TryChange(user, item))
            {
                __result = true;
                return false;
            }
            // UseItem is skipped here only at a workbench when TryFillet succeeds, and TryFillet
            // may set __result through its ref; every other case lets the original run.
            return station != "piece_workbench" || !NorlazoFishCutter.TryFillet(user, item, ref __result);
        }
    }
}
