using HarmonyLib;
using Brivovel.Core;
using Brivovel.Features.Interface;
using UnityEngine;

namespace Brivovel.Features
{
    [HarmonyPatch, OptionalHarmonyPatch]
    internal static class PickupNotificationPatches
    {
        [HarmonyPatch(typeof(MessageHud), "ShowMessage")]
        [HarmonyPrefix]
        private static bool MessageHud_ShowMessage(MessageHud.MessageType type, string text, int amount, Sprite icon)
        { return !UnlockNotificationService.TryHandlePickup(type, text, amount, icon); }
    }
}
