/*
 * Adds alchemy information to item tooltips when the Norlazo tooltip presentation is enabled. The
 * item's drop prefab name is looked up in the base, catalyst and reagent catalogs. Each matching
 * section is built into one buffer, separated by blank lines, and appended after the game's
 * tooltip text. A style, taken from a held details key or from the configured display style,
 * controls how much each section shows. Reagent properties appear only once the local player knows
 * the reagent.
 */
using System.Text;
using Brivovel.Core;
using Brivovel.Core.Compatibility;
using Brivovel.Features;
using UnityEngine;
using HarmonyLib;
using Brivovel.Alchemy;

namespace Brivovel.Patches.Alchemy
{
    [HarmonyPatch]
    [OptionalHarmonyPatch]
    internal static class AlchemyTooltipPatches
    {
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool))]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.Low)]
        private static void ItemData_GetTooltip_Alchemy(ItemDrop.ItemData item, ref string __result)
        {
            if (!TooltipCompatibility.NorlazoPresentationEnabled() ||
                item == null) return;
            string prefab = GetPrefabId(item);
            if (string.IsNullOrEmpty(prefab)) return;
            // The three lookups are independent, so an item listed in more than one catalog gets
            // one section per catalog.
            bool isBase = AlchemyBaseCatalog.TryGet(prefab, out AlchemyBaseDefinition baseDefinition);
            bool isCatalyst = AlchemyCatalystCatalog.TryGet(prefab, out AlchemyCatalystDefinition catalyst);
            bool isReagent = AlchemyReagentCatalog.TryGet(prefab, out AlchemyReagentDefinition reagent);
            if (!isBase && !isCatalyst && !isReagent) return;
            NorlazoTooltipStyle tooltipStyle = ResolveStyle();
            StringBuilder text = new StringBuilder(192);
            if (isBase) AppendBase(text, baseDefinition, tooltipStyle);
            // Separate adds the blank line only when a section already precedes, so the first
            // section never starts with empty lines.
            if (isCatalyst) { Separate(text); AppendCatalyst(text, catalyst, tooltipStyle); }
            if (isReagent) { Separate(text); AppendReagent(text, prefab, reagent, tooltipStyle); }
            // TrimEnd with an empty char array trims trailing whitespace, so exactly one blank
            // line sits between the game's text and the alchemy block. An empty original tooltip
            // is replaced outright.
            if (text.Length > 0) __result = string.IsNullOrEmpty(__result) ? text.ToString() : __result.TrimEnd(System.Array.Empty<char>()) + "\n\n" + text;
        }

        private static NorlazoTooltipStyle ResolveStyle()
        {
            // If the config entry is missing, the details key falls back to LeftAlt. A key set to
            // KeyCode.None turns off the hold-for-details override.
            KeyCode detailsKey = QualityOfLifeConfig.NorlazoTooltipDetailsKey != null
                ? QualityOfLifeConfig.NorlazoTooltipDetailsKey.Value
                : KeyCode.LeftAlt;
            // Holding the key forces the Detailed style whatever display style is configured.
            if (detailsKey != KeyCode.None && Input.GetKey(detailsKey)) return NorlazoTooltipStyle.Detailed;
            return QualityOfLifeConfig.NorlazoTooltipDisplayStyle != null
                ? QualityOfLifeConfig.NorlazoTooltipDisplayStyle.Value
                : NorlazoTooltipStyle.Standard;
        }

        private static void AppendBase(StringBuilder text, AlchemyBaseDefinition definition, NorlazoTooltipStyle style)
        {
            text.Append("<color=#D6B85C>Alchemy Mead Base</color>");
            // The Abstract style shows only the heading line for bases and catalysts.
            if (style == NorlazoTooltipStyle.Abstract) return;
            // A Tiered base shows its tier number. Every other base kind is labelled as a tonic
            // base.
            if (definition.Kind == AlchemyBaseKind.Tiered) text.Append("\nTier: ").Append(definition.Tier);
            else text.Append("\nPurpose: Tonic Base");
            if (style == NorlazoTooltipStyle.Detailed && !string.IsNullOrEmpty(definition.Tip)) text.Append('\n').Append(definition.Tip);
        }

        private static void AppendCatalyst(StringBuilder text, AlchemyCatalystDefinition catalyst, NorlazoTooltipStyle style)
        {
            text.Append("<color=#D6B85C>Alchemy Catalyst</color>");
            if (style == NorlazoTooltipStyle.Abstract) return;
            if (!string.IsNullOrEmpty(catalyst.DisplayPurpose)) text.Append('\n').Append(catalyst.DisplayPurpose);
            if (style == NorlazoTooltipStyle.Detailed && !string.IsNullOrEmpty(catalyst.Tip)) text.Append('\n').Append(catalyst.Tip);
        }

        private static void AppendReagent(StringBuilder text, string prefabId, AlchemyReagentDefinition reagent, NorlazoTooltipStyle style)
        {
            text.Append("<color=#D6B85C>Alchemy Reagent</color>");
            Player localPlayer = Player.m_localPlayer;
            // When there is no local player, the reagent is treated as unknown.
            bool known = localPlayer != null &&
                AlchemyKnowledgeStore.IsReagentKnown(localPlayer, prefabId);
            // Unlike the base and catalyst sections, the reagent section ignores the Abstract
            // style. Unknown reagents show only a placeholder, plus a research hint in the
            // Detailed style.
            if (!known) { text.Append("\nProperties: Unknown"); if (style == NorlazoTooltipStyle.Detailed) text.Append("\nResearch this reagent at an Alchemy Lab."); return; }
            text.Append("\n<color=#72CEAC>Research: Known</color>");
            // Essence and affinity lines are left out when their type is None or their value is
            // zero. Stability and volatility always print.
            if (reagent.Essence != EssenceType.None && reagent.EssenceValue != 0) { text.Append("\nEssence: "); AppendColoredEssence(text, reagent); }
            if (reagent.Affinity != AffinityType.None && reagent.AffinityValue != 0) text.Append("\n<color=#6EC7B0>Affinity: ").Append(reagent.Affinity).Append(' ').Append(SignedStat(reagent.AffinityValue)).Append("</color>");
            text.Append("\n<color=#6EC7B0>Stability: ").Append(SignedStat(reagent.Stability)).Append("</color>");
            text.Append("\n<color=#E68C59>Volatility: ").Append(SignedStat(reagent.Volatility)).Append("</color>");
            // A cap of zero or less is shown as "No limit".
            text.Append("\nEffective item cap: ").Append(reagent.MaxEffectiveQuantity > 0 ? reagent.MaxEffectiveQuantity.ToString() : "No limit");
        }
        /// <summary>
        /// Positive values get an explicit plus sign: 3 gives "+3", -2 gives "-2", 0 gives "0".
        /// </summary>
        private static string SignedStat(int value) { return value > 0 ? "+" + value : value.ToString(); }

        private static void AppendColoredEssence(StringBuilder text, AlchemyReagentDefinition reagent)
        {
            AlchemyVisualEffect visual;
            // Each essence type is mapped to a visual effect, so the essence text uses the palette
            // colour for that effect. Any other essence uses the palette entry for None.
            switch (reagent.Essence)
            {
                case EssenceType.Vitality: visual = AlchemyVisualEffect.Health; break;
                case EssenceType.Endurance: visual = AlchemyVisualEffect.Stamina; break;
                case EssenceType.Arcane: visual = AlchemyVisualEffect.Eitr; break;
                default: visual = AlchemyVisualEffect.None; break;
            }
            Color color = AlchemyVisualPalette.Get(visual);
            // ToHtmlStringRGB gives six hex digits with no alpha, which completes the rich-text
            // colour tag.
            text.Append("<color=#").Append(ColorUtility.ToHtmlStringRGB(color)).Append('>')
                .Append(reagent.Essence).Append(' ').Append(reagent.EssenceValue).Append("</color>");
        }

        private static void Separate(StringBuilder text) { if (text.Length > 0) text.Append("\n\n"); }

        private static string GetPrefabId(ItemDrop.ItemData item)
        {
            if (item == null) return string.Empty;
            // An item without a drop prefab yields an empty id, which the postfix treats as
            // non-alchemical.
            if (item.m_dropPrefab != null) return item.m_dropPrefab.name;
            return string.Empty;
        }
    }
}
