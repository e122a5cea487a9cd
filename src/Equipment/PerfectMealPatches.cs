/*
 * Extends perfect-meal tooltips with their stat bonus and Good Meal effect, and grants the Good
 * Meal status when such a meal is eaten. Both hooks accept only consumables whose prefab name
 * PerfectMealService recognizes and that give a positive food, stamina or eitr value. The tooltip
 * also requires the presentation compatibility check to pass.
 */
using System.Globalization;
using System.Reflection;
using HarmonyLib;
using Brivovel.Core.Compatibility;
using Brivovel.Crafting;
using Brivovel.Status;

namespace Brivovel.Equipment
{
    /// <summary>
    /// Owns the Perfect Meal tooltip and consume-item grant hook.
    /// </summary>
    [HarmonyPatch]
    internal static class PerfectMealPatches
    {
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip),
            typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool))]
        [HarmonyPostfix]
        [HarmonyPriority(-110)]
        static void ItemData_GetTooltip_PerfectMeal(ItemDrop.ItemData item, ref string __result)
        {
            // Runs at priority -110, after postfixes at higher priority, so these lines are
            // appended to their text. A meal with no positive food, stamina or eitr gets no extra
            // lines.
            if (!TooltipCompatibility.NorlazoPresentationEnabled() ||
                item == null || item.m_dropPrefab == null || item.m_shared == null ||
                item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable ||
                !PerfectMealService.IsPerfectId(item.m_dropPrefab.name) ||
                (item.m_shared.m_food <= 0f && item.m_shared.m_foodStamina <= 0f &&
                 item.m_shared.m_foodEitr <= 0f)) return;

            // Multipliers become percent increases, for example 1.25 gives (1.25 − 1) × 100 = 25,
            // shown as "+25%". The "0.#" format keeps at most one decimal, so 1.125 shows
            // "+12.5%".
            var bonusPercent = (CookingContentConfig.EffectivePerfectMealStatMultiplier - 1f) * 100f;
            var regenPercent = (CookingContentConfig.EffectiveGoodMealStaminaRegenMultiplier - 1f) * 100f;
            var statBonus = Localize("$tag_perfect_meal_stat_bonus_bal", "Food stat bonus");
            var goodMeal = Localize("$tag_status_goodmeal_bal", "Good Meal");
            var staminaRegen = Localize("$tag_perfect_meal_stamina_regen_bal", "Stamina regeneration");
            var duration = Localize("$tag_perfect_meal_duration_bal", "Duration");
            // Trailing whitespace is trimmed so the new lines follow the existing text directly,
            // and a null tooltip counts as empty. Invariant culture keeps the decimal point fixed
            // in every locale.
            __result = (__result ?? string.Empty).TrimEnd() + "\n<color=#D6B85C>" +
                statBonus + ": +" + bonusPercent.ToString("0.#", CultureInfo.InvariantCulture) + "%</color>\n" +
                goodMeal + ": +" + regenPercent.ToString("0.#", CultureInfo.InvariantCulture) + "% " +
                staminaRegen + " (" + duration + " " +
                CookingContentConfig.EffectiveGoodMealDurationSeconds.ToString("0", CultureInfo.InvariantCulture) + "s)";
        }

        private static string Localize(string token, string fallback)
        {
            if (Localization.instance == null) return fallback;
            var value = Localization.instance.Localize(token);
            // Falls back to the given English text when there is no localization instance, or when
            // the lookup returns empty or the token unchanged.
            return string.IsNullOrEmpty(value) || value == token ? fallback : value;
        }

        [HarmonyPatch]
        private static class Player_ConsumeItem_GoodMeal
        {
            static MethodBase TargetMethod()
                => AccessTools.Method(typeof(Player), "ConsumeItem",
                    new[] { typeof(Inventory), typeof(ItemDrop.ItemData), typeof(bool) });

            static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
            {
                // Grants only when ConsumeItem reported success.
                if (!__result || __instance == null || item == null ||
                    item.m_dropPrefab == null) return;
                // Grant only for meals which still have a provisioning payload.
                if (PerfectMealService.IsPerfectId(item.m_dropPrefab.name) &&
                    item.m_shared != null &&
                    item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable &&
                    (item.m_shared.m_food > 0f || item.m_shared.m_foodStamina > 0f ||
                     item.m_shared.m_foodEitr > 0f))
                    GoodMealStatusService.Grant(__instance);
            }
        }
    }
}
