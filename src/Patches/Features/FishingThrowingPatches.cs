/*
 * Routes skill, projectile, item-drop, fish and message hooks to the throwing and fishing
 * services, and separately scales fishing float forces for one physics step. The skill postfixes
 * may replace the skill definition and validity the game returns. The cheat prefixes decide
 * through their return value whether the game's own cheat code runs. Projectile hits and item
 * pickups use Harmony's __state, so the value a prefix records reaches the matching postfix and
 * finalizer of the same call. The float tuning patch changes two private fields before FixedUpdate
 * and puts them back afterwards.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core;
using Brivovel.Features.FishingThrowing;
using HarmonyLib;
using UnityEngine;
namespace Brivovel.Patches.Features
{
[HarmonyPatch]
internal static class FishingThrowingPatches
{
/// <summary>
/// ___m_skills is the game's private skill list, injected so the service can look up or substitute
/// a definition; __result is passed by ref and may be replaced.
/// </summary>
[HarmonyPatch(typeof(Skills), nameof(Skills.GetSkillDef))]
[HarmonyPostfix]
static void Skills_GetSkillDef(Skills.SkillType type, List<Skills.SkillDef> ___m_skills, ref Skills.SkillDef __result)
{
    ThrowingSkillRuntimeService.ResolveSkillDef(type, ___m_skills, ref __result);
}

[HarmonyPatch(typeof(Skills), nameof(Skills.IsSkillValid))]
[HarmonyPostfix]
static void Skills_IsSkillValid(Skills.SkillType type, ref bool __result)
{
    ThrowingSkillRuntimeService.EnsureSkillValid(type, ref __result);
}

/// <summary>
/// A false return from the service skips the game's CheatRaiseSkill; true lets it run as usual.
/// </summary>
[HarmonyPatch(typeof(Skills), "CheatRaiseSkill")]
[HarmonyPrefix]
static bool Skills_CheatRaiseSkill(Skills __instance, string name, float value, Player ___m_player)
{
    return ThrowingSkillRuntimeService.CheatRaiseSkill(__instance, name, value, ___m_player);
}

[HarmonyPatch(typeof(Skills), nameof(Skills.CheatResetSkill))]
[HarmonyPrefix]
static bool Skills_CheatResetSkill(Skills __instance, string name)
{
    return ThrowingSkillRuntimeService.CheatResetSkill(__instance, name);
}

[HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup), new[] {
    typeof(Character), typeof(Vector3), typeof(float), typeof(HitData), typeof(ItemDrop.ItemData), typeof(ItemDrop.ItemData)
})]
[HarmonyPostfix]
static void Projectile_Setup(Projectile __instance, Character owner, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
{
    ThrowingProjectileRuntimeService.OnProjectileSetup(__instance, owner, item, ammo);
}

[HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.DropItem), new[] {
    typeof(ItemDrop.ItemData), typeof(int), typeof(Vector3), typeof(Quaternion)
})]
[HarmonyPostfix]
static void ItemDrop_DropItem(ItemDrop __result)
{
    ThrowingProjectileRuntimeService.CaptureNativeDrop(__result);
}

[HarmonyPatch(typeof(ItemDrop), "Awake")]
[HarmonyPostfix]
static void ItemDrop_Awake(ItemDrop __instance)
{
    ThrowingProjectileRuntimeService.RestoreLoadedDrop(__instance);
}

[HarmonyPatch(typeof(Fish), nameof(Fish.Awake))]
[HarmonyPostfix]
static void Fish_Awake_Experience(Fish __instance)
{
    FishingFeatureService.OnFishAwake(__instance);
}

[HarmonyPatch(typeof(Fish), nameof(Fish.OnHooked))]
[HarmonyPostfix]
static void Fish_OnHooked(Fish __instance, FishingFloat ff)
{
    FishingFeatureService.OnFishHooked(__instance, ff);
}

/// <summary>
/// The result is negated: when the service wants a message suppressed, the prefix returns false and
/// Player.Message never shows it.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.Message))]
[HarmonyPrefix]
static bool Player_Message_FishingThrottle(Player __instance, string msg)
{
    return !FishingFeatureService.ShouldSuppressMessage(__instance, msg);
}

/// <summary>
/// The postfix runs only when OnHit completes, while the finalizer also runs when it throws. Both
/// receive the HitState the prefix filled in, and whatever the finalizer returns is rethrown, with
/// null swallowing the exception.
/// </summary>
[HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit), new[] {
    typeof(Collider), typeof(Vector3), typeof(bool), typeof(Vector3)
})]
private static class Projectile_OnHit
{
    [HarmonyPrefix]
    static void Prefix(Projectile __instance, Collider collider, Vector3 hitPoint,
        ref ThrowingProjectileRuntimeService.HitState __state)
    {
        ThrowingProjectileRuntimeService.BeforeProjectileHit(__instance, collider, hitPoint, ref __state);
    }

    [HarmonyPostfix]
    static void Postfix(ThrowingProjectileRuntimeService.HitState __state)
    {
        ThrowingProjectileRuntimeService.AfterProjectileHit(__state);
    }

    [HarmonyFinalizer]
    static Exception Finalizer(Exception __exception, ThrowingProjectileRuntimeService.HitState __state)
    {
        return ThrowingProjectileRuntimeService.FinalizeProjectileHit(__exception, __state);
    }
}

[HarmonyPatch(typeof(Humanoid), nameof(Humanoid.Pickup), new[] {
    typeof(GameObject), typeof(bool), typeof(bool)
})]
private static class Humanoid_Pickup
{
    [HarmonyPrefix]
    static void Prefix(GameObject go, ref ThrowingProjectileRuntimeService.PickupState __state)
    {
        ThrowingProjectileRuntimeService.BeforePickup(go, ref __state);
    }

    // __result tells the service whether the pickup actually succeeded, and __state carries what
    // the prefix captured about the object before it was taken.
    [HarmonyPostfix]
    static void Postfix(bool __result, ThrowingProjectileRuntimeService.PickupState __state)
    {
        ThrowingProjectileRuntimeService.AfterPickup(__result, __state);
    }
}
}

/// <summary>Temporarily scales the local player's fishing float forces during FixedUpdate.</summary>
[OptionalHarmonyPatch]
[HarmonyPatch(typeof(FishingFloat), nameof(FishingFloat.FixedUpdate))]
internal static class NorlazoFishingFloatTuningPatch
{
/// <summary>
/// Active stays false unless the prefix really scaled the fields, so the finalizer restores only
/// values it saved.
/// </summary>
private struct Snapshot
{
    internal bool Active;
    internal float Move;
    internal float Pull;
}

private static void Prefix(FishingFloat __instance, ref float ___m_moveForce, ref float ___m_pullLineSpeed, out Snapshot __state)
{
    // Reset first so that every early return below leaves Active false and the finalizer does
    // nothing.
    __state = default;
    // Leaves the float untouched when the feature or either config toggle is off or missing, when
    // the float belongs to anyone but the local player, or when certain other mods are loaded.
    if(!Brivovel.Core.Configuration.FeatureGate.Enabled(Brivovel.Core.Configuration.RuntimeFeature.FishingThrowing)
       || FishingThrowingConfig.FishingFloatTuning == null || !FishingThrowingConfig.FishingFloatTuning.Value
       || FishingThrowingConfig.FishingEnhancements == null || !FishingThrowingConfig.FishingEnhancements.Value
       || __instance == null || Player.m_localPlayer == null || __instance.GetOwner() != Player.m_localPlayer
       || Brivovel.Core.Compatibility.BrivovelModRegistry.IsLoaded(Brivovel.Core.Compatibility.BrivovelModId.ExtraSkills)
       || Brivovel.Core.Compatibility.RiverheimCompatibilityService.IsPluginLoaded("com.jotunn.AReasonToFish")) return;
    float move = FishingThrowingConfig.FishingMoveForceMultiplier.Value;
    float pull = FishingThrowingConfig.FishingPullSpeedMultiplier.Value;
    // Non-finite multipliers exit before the snapshot is taken, so no field is changed.
    if(float.IsNaN(move) || float.IsInfinity(move) || float.IsNaN(pull) || float.IsInfinity(pull)) return;
    __state = new Snapshot { Active = true, Move = ___m_moveForce, Pull = ___m_pullLineSpeed };
    // Both multipliers are clamped to 0.5–3.0: with a move force of 10 and a configured multiplier
    // of 5, FixedUpdate sees 30.
    ___m_moveForce = ___m_moveForce * Mathf.Clamp(move, 0.5f, 3.0f); ___m_pullLineSpeed = ___m_pullLineSpeed * Mathf.Clamp(pull, 0.5f, 3.0f);
}
/// <summary>
/// Runs even if FixedUpdate throws and returns the exception unchanged, so the scaled values never
/// outlive a single step.
/// </summary>
private static Exception Finalizer(Exception __exception, ref float ___m_moveForce, ref float ___m_pullLineSpeed, Snapshot __state)
{ if(__state.Active) { ___m_moveForce = __state.Move; ___m_pullLineSpeed = __state.Pull; } return __exception; }
}
}
