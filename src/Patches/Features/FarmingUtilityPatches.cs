/*
 * Hooks projectile, area-of-effect, plant, beehive and building-wear methods and forwards each
 * hook to a farming service. Projectile setup and impact pass water projectiles to the service,
 * and the two Aoe prefixes let the service take over a splash: when it reports the splash handled,
 * the prefix returns false and the game's method is skipped. The Plant, Beehive and WearNTear
 * Awake postfixes hand each object to a service as it spawns. The later postfixes adjust growth
 * time, hover text and wetness after the game has computed them.
 */
using Brivovel.Features.Farming;
using HarmonyLib;
using UnityEngine;
namespace Brivovel.Patches.Features
{
[HarmonyPatch]
internal static class FarmingUtilityPatches
{
[HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup), new[] { typeof(Character), typeof(Vector3), typeof(float), typeof(HitData), typeof(ItemDrop.ItemData), typeof(ItemDrop.ItemData) })]
[HarmonyPostfix]
static void WaterProjectileSetup(Projectile __instance) { FarmingUtilityService.NeutralizeWaterProjectileDamage(__instance); }
[HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit), new[] { typeof(Collider), typeof(Vector3), typeof(bool), typeof(Vector3) })]
[HarmonyPrefix]
static void WaterProjectileImpact(Projectile __instance, Collider __0, Vector3 __1) { FarmingUtilityService.WaterProjectileImpact(__instance, __0, __1); }
/// <summary>
/// Like the OnHit prefix below, a true from the service means the splash was handled here, so
/// returning false skips the game's own hit scan.
/// </summary>
[HarmonyPatch(typeof(Aoe), "CheckHits")]
[HarmonyPrefix]
static bool WaterSplashArea(Aoe __instance) { return !FarmingUtilityService.TryHandleWaterSplashArea(__instance); }

[HarmonyPatch(typeof(Plant), "Awake")]
private static class Plant_Awake_FarmingUtility
{
[HarmonyPostfix] private static void Postfix(Plant __instance){ FarmingPlantService.OnPlantAwake(__instance); }
}

[HarmonyPatch(typeof(Plant), nameof(Plant.TimeSincePlanted))]
private static class Plant_TimeSincePlanted_FarmingUtility
{
[HarmonyPostfix] private static void Postfix(Plant __instance, ref double __result){ FarmingPollinationService.ApplyGrowthAdjustmentReadOnly(__instance, ref __result); }
}

[HarmonyPatch(typeof(Plant), nameof(Plant.GetHoverText))]
private static class Plant_GetHoverText_FarmingUtility
{
[HarmonyPostfix] private static void Postfix(Plant __instance, ref string __result){ FarmingPresentationService.AppendPlantHover(__instance, ref __result); }
}

[HarmonyPatch(typeof(Beehive), nameof(Beehive.Awake))]
private static class Beehive_Awake_FarmingUtility
{
[HarmonyPostfix] private static void Postfix(Beehive __instance){ FarmingPollinationService.OnBeehiveAwake(__instance); }
}

[HarmonyPatch(typeof(WearNTear), nameof(WearNTear.Awake))]
private static class WearNTear_Awake_FarmingUtility
{
[HarmonyPostfix] private static void Postfix(WearNTear __instance){ FarmingStructureWaterService.OnWearNTearAwake(__instance); }
}

[HarmonyPatch(typeof(WearNTear), nameof(WearNTear.IsWet))]
private static class WearNTear_IsWet_FarmingUtility
{
/// <summary>
/// This only turns a false into true: a structure the game already counts as wet stays wet, and
/// nothing here can make it dry.
/// </summary>
[HarmonyPostfix] private static void Postfix(WearNTear __instance, ref bool __result){ if (!__result && FarmingStructureWaterService.IsTemporarilyWet(__instance)) __result = true; }
}

[HarmonyPatch(typeof(Aoe), nameof(Aoe.OnHit), new[] { typeof(Collider), typeof(Vector3) })]
private static class Aoe_OnHit_FarmingUtility
{
[HarmonyPrefix] private static bool Prefix(Aoe __instance, Collider __0){ return !FarmingUtilityService.TryHandleWaterSplashHit(__instance, __0); }
}
}
}
