/*
 * Routes inventory GUI and tooltip hooks to EquipmentGuiService and related services, gated by
 * TooltipCompatibility checks. Show and Hide are forwarded unconditionally. The two precision
 * prefixes return true, letting the game method run, when precision overrides are off; otherwise
 * the service's return value decides whether the original runs. GetTooltip gets a prefix that
 * first reconciles exploration item state. A last-priority postfix then appends lines and, for
 * shields, shortens long decimals.
 */
using Brivovel.Core.Compatibility;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Brivovel.Equipment
{
    [HarmonyPatch]
    internal static class GuiPatches
    {
        /// <summary>
        /// Matches a number with at least three digits after a '.' or ',' that is not preceded by a
        /// word character or dot and not followed by a digit, so "12.345" matches but "1.23" does
        /// not.
        /// </summary>
        private static readonly Regex ShieldDecimalPrecision = new Regex(@"(?<![\w.])\d+[.,]\d{3,}(?!\d)",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Rounds each match to at most two decimals and keeps its separator; for example "12.3456"
        /// becomes "12.35", "0,125" becomes "0,13" (rounding away from zero), and "2.000" becomes
        /// "2" because the "0.##" format drops trailing zeros.
        /// </summary>
        private static string FormatShieldDecimals(string tooltip)
        {
            if (string.IsNullOrEmpty(tooltip)) return tooltip;
            return ShieldDecimalPrecision.Replace(tooltip, match =>
            {
                string text = match.Value;
                char separator = text.IndexOf(',') >= 0 ? ',' : '.';
                double value;
                // Text that fails to parse is left exactly as it was.
                if (!double.TryParse(text.Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value))
                    return text;
                string rounded = Math.Round(value, 2, MidpointRounding.AwayFromZero).ToString("0.##", CultureInfo.InvariantCulture);
                return separator == ',' ? rounded.Replace('.', ',') : rounded;
            });
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
        [HarmonyPostfix]
        private static void InventoryGui_Show()
        {
            EquipmentGuiService.InventoryGui_Show_Patch.Postfix();
        }

        [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
        [HarmonyPrefix]
        private static void InventoryGui_Hide()
        {
            EquipmentGuiService.InventoryGui_Hide_Patch.Prefix();
        }

        [HarmonyPatch(typeof(SE_Stats), nameof(SE_Stats.GetDamageModifiersTooltipString))]
        [HarmonyPrefix]
        private static bool SE_Stats_GetDamageModifiersTooltipString(List<HitData.DamageModPair> mods, ref string __result)
        {
            if (!TooltipCompatibility.NorlazoPrecisionOverridesEnabled()) return true;
            return EquipmentGuiService.SE_Stats_GetDamageModifiersTooltipString_Patch.Prefix(mods, ref __result);
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip),
            new Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
        [HarmonyPrefix]
        private static void ItemData_GetTooltip_ExplorationConfig(ItemDrop.ItemData item)
        {
            AccessoryItemService.ReconcileExplorationInventoryItem(item);
        }

        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip),
            new Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
        [HarmonyPostfix, HarmonyPriority(Priority.Last)]
        private static void ItemData_GetTooltip(ItemDrop.ItemData item, int qualityLevel, bool crafting, float worldLevel, int stackOverride, ref string __result)
        {
            // When presentation is disabled the tooltip is left as earlier postfixes produced it.
            if (!TooltipCompatibility.NorlazoPresentationEnabled()) return;
            EquipmentGuiService.TooltipLinesPatch.Postfix(item, qualityLevel, crafting, worldLevel, stackOverride, ref __result);
            Brivovel.Features.WetColdRuntimeService.AppendWaterproofTooltip(item, ref __result);
            AccessoryItemService.CorrectNativeTrinketTooltip(item, ref __result);
            // Shortening runs last and only for shields, so it also covers numbers added by the
            // appended lines.
            if (item != null && item.m_shared != null && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
                __result = FormatShieldDecimals(__result);
        }

        [HarmonyPatch(typeof(Player), nameof(Player.AppendEquipmentModifierTooltips))]
        [HarmonyPrefix]
        private static bool Player_AppendEquipmentModifierTooltips(Player __instance, ItemDrop.ItemData item, StringBuilder sb)
        {
            if (!TooltipCompatibility.NorlazoPrecisionOverridesEnabled()) return true;
            return EquipmentGuiService.PlayerTooltipPrecisionPatch.Prefix(__instance, item, sb);
        }
    }
}
