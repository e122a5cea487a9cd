using HarmonyLib;
using Brivovel.Features.Combat;

namespace Brivovel.Features
{
    [HarmonyPatch]
    internal static class EquipmentTransitionPatches
    {
        /// <summary>
        /// Equip and unequip both report the queued hand item through the same coordinator
        /// callback.
        /// </summary>
        [HarmonyPatch(typeof(Player), "QueueEquipAction")]
        [HarmonyPostfix]
        private static void QueueEquip(Player __instance, ItemDrop.ItemData item)
        { EquipmentTransitionCoordinator.OnHandActionQueued(__instance, item); }

        [HarmonyPatch(typeof(Player), "QueueUnequipAction")]
        [HarmonyPostfix]
        private static void QueueUnequip(Player __instance, ItemDrop.ItemData item)
        { EquipmentTransitionCoordinator.OnHandActionQueued(__instance, item); }

        [HarmonyPatch(typeof(Player), "SetLocalPlayer")]
        [HarmonyPostfix]
        private static void NewLocalPlayer() { EquipmentTransitionCoordinator.Reset(); }

        /// <summary>
        /// This is a prefix, so the reset happens before native death handling. Deaths of other
        /// players leave the coordinator state alone.
        /// </summary>
        [HarmonyPatch(typeof(Player), "OnDeath")]
        [HarmonyPrefix]
        private static void LocalPlayerDied(Player __instance)
        { if ((object)__instance == (object)Player.m_localPlayer) EquipmentTransitionCoordinator.Reset(); }
    }
}
