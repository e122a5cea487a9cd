/*
 * Routes HUD events to UnlockNotificationService and HudLayoutEditorService: unlock messages, HUD
 * creation and teardown, and skill gains.
 */
using HarmonyLib;
using UnityEngine;
using Brivovel.Core;
using Brivovel.Features.Interface;

namespace Brivovel.Features;

[HarmonyPatch]
[OptionalHarmonyPatch]
internal static class UnlockNotificationPatches
{
    /// <summary>
    /// Returning false skips vanilla QueueUnlockMsg, so a message the service handles is not also
    /// queued by vanilla.
    /// </summary>
    [HarmonyPatch(typeof(MessageHud), nameof(MessageHud.QueueUnlockMsg), typeof(Sprite), typeof(string), typeof(string))]
    [HarmonyPrefix]
    private static bool MessageHud_QueueUnlockMsg(Sprite icon, string topic, string description) =>
        !UnlockNotificationService.TryHandleUnlock(icon, topic, description);

    [HarmonyPatch(typeof(Hud), "Awake")]
    [HarmonyPostfix]
    private static void Hud_Awake(Hud __instance)
    {
        // Binding comes before attaching, and OnDestroy undoes both in reverse order while the Hud
        // still exists.
        UnlockNotificationService.BindHud(__instance);
        HudLayoutEditorService.Attach(__instance);
    }

    [HarmonyPatch(typeof(Hud), "OnDestroy")]
    [HarmonyPrefix]
    private static void Hud_OnDestroy(Hud __instance)
    {
        HudLayoutEditorService.Detach(__instance);
        UnlockNotificationService.OnHudDestroyed(__instance);
    }

    /// <summary>
    /// Runs after every RaiseSkill call and forwards the skill and factor that were passed in.
    /// </summary>
    [HarmonyPatch(typeof(Skills), nameof(Skills.RaiseSkill), typeof(Skills.SkillType), typeof(float))]
    [HarmonyPostfix]
    private static void Skills_RaiseSkill(Skills __instance, Skills.SkillType skillType, float factor) =>
        UnlockNotificationService.NotifySkillXp(__instance, skillType, factor);
}
