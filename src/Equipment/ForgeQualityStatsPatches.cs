/*
 * Postfixes on the item armor and damage getters remove part of the per-level bonus an item gets
 * from quality levels above its shared max quality. This only happens for items whose drop prefab
 * is managed by EquipmentItemPipeline. ExtraLost works out how many levels' worth of bonus to take
 * back, and each getter subtracts its per-level values times that amount, flooring every stat at
 * zero.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace Brivovel.Equipment
{
    [HarmonyPatch]
    internal static class ForgeQualityStatsPatches
    {
        /// <summary>
        /// Counts extra levels, caps them at 8, and scales by the share the forge factor does not
        /// keep; for example max quality 4, quality 7 and factor 0.6 give 3 × 0.4 = 1.2. Null
        /// items, items without extra levels, and unnamed or unmanaged prefabs return 0, and
        /// callers skip any result of 0 or below.
        /// </summary>
        private static float ExtraLost(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return 0f;
            int extraLevels = item.m_quality - item.m_shared.m_maxQuality;
            if (extraLevels <= 0) return 0f;
            string prefabName = item.m_dropPrefab != null ? item.m_dropPrefab.name : null;
            if (string.IsNullOrEmpty(prefabName) || !EquipmentItemPipeline.IsManaged(prefabName)) return 0f;
            return Mathf.Min(extraLevels, 8) * (1f - ForgePotentialConfig.GetForgeStatsFactor());
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetArmor), new Type[] { })]
        [HarmonyPostfix]
        private static void GetArmor(ItemDrop.ItemData __instance, ref float __result)
        {
            float lost = ExtraLost(__instance);
            if (lost <= 0f) return;
            // For example armorPerLevel 2 and lost 1.2 subtract 2.4 from the computed armor.
            __result = Mathf.Max(0f, __result - __instance.m_shared.m_armorPerLevel * lost);
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDamage), new Type[] { })]
        [HarmonyPostfix]
        private static void GetDamage(ItemDrop.ItemData __instance, ref HitData.DamageTypes __result)
        {
            float lost = ExtraLost(__instance);
            if (lost <= 0f) return;
            // Each of the ten listed damage fields is reduced on its own by its per-level value
            // times lost, never going below zero.
            HitData.DamageTypes perLevel = __instance.m_shared.m_damagesPerLevel;
            __result.m_blunt = Mathf.Max(0f, __result.m_blunt - perLevel.m_blunt * lost);
            __result.m_slash = Mathf.Max(0f, __result.m_slash - perLevel.m_slash * lost);
            __result.m_pierce = Mathf.Max(0f, __result.m_pierce - perLevel.m_pierce * lost);
            __result.m_chop = Mathf.Max(0f, __result.m_chop - perLevel.m_chop * lost);
            __result.m_pickaxe = Mathf.Max(0f, __result.m_pickaxe - perLevel.m_pickaxe * lost);
            __result.m_fire = Mathf.Max(0f, __result.m_fire - perLevel.m_fire * lost);
            __result.m_frost = Mathf.Max(0f, __result.m_frost - perLevel.m_frost * lost);
            __result.m_lightning = Mathf.Max(0f, __result.m_lightning - perLevel.m_lightning * lost);
            __result.m_poison = Mathf.Max(0f, __result.m_poison - perLevel.m_poison * lost);
            __result.m_spirit = Mathf.Max(0f, __result.m_spirit - perLevel.m_spirit * lost);
        }
    }
}
