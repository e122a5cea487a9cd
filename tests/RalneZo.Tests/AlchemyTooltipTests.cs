/*
 * Checks the tooltip text built for alchemy items, and the rule that a formula only counts as
 * learned once the knowledge store has stored it. Each tooltip test makes its item through an
 * AlchemyItems set inside a using block, renders the tooltip with the Tooltip helper and asserts
 * on substrings. Tests that write to the local player's m_customData remove that key in finally,
 * so the unresearched state holds again for any later test in the same process.
 */
using Brivovel.Alchemy;
using Xunit;

namespace RalneZo.Tests
{
    public class AlchemyTooltipTests
    {
        /// <summary>
        /// Builds the prefab from the given set, takes its ItemDrop item data and renders it
        /// through the static GetTooltip with quality 1 and the same fixed arguments, so every test
        /// compares the same form of output.
        /// </summary>
        private static string Tooltip(AlchemyItems items, string prefabId)
        {
            ItemDrop.ItemData item = items.Make(prefabId).GetComponent<ItemDrop>().m_itemData;
            return ItemDrop.ItemData.GetTooltip(item, 1, false, 0f, -1, false);
        }

        [Fact]
        public void AnUnresearchedReagentHidesItsProperties()
        {
            Host host = Host.Instance;
            using (AlchemyItems items = new AlchemyItems())
            {
                // With no research key on the player, the heading and "Unknown" must appear but no
                // property line such as Volatility.
                string tooltip = Tooltip(items, "Ignicap_bal");

                Assert.Contains("Alchemy Reagent", tooltip);
                Assert.Contains("Properties: Unknown", tooltip);
                Assert.DoesNotContain("Volatility", tooltip);
            }
        }

        [Fact]
        public void AResearchedReagentShowsItsProperties()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            using (AlchemyItems items = new AlchemyItems())
            {
                // Learning writes a research entry on the shared local player; the finally block
                // removes it so the unresearched test would still see "Unknown" if it ran
                // afterwards.
                AlchemyKnowledgeStore.LearnReagent(player, "Ignicap_bal");
                try
                {
                    string tooltip = Tooltip(items, "Ignicap_bal");

                    Assert.Contains("Research: Known", tooltip);
                    Assert.Contains("Affinity: Fire +4", tooltip);
                    Assert.Contains("Volatility: +2", tooltip);
                    Assert.Contains("Arcane 3", tooltip);
                }
                finally
                {
                    player.m_customData.Remove("norlazo_alchemy_research.Ignicap_bal");
                }
            }
        }

        /// <summary>
        /// Each expected string spans the closing color tag and a newline, so it pins the tier or
        /// purpose line directly under the colored heading.
        /// </summary>
        [Theory]
        [InlineData("MeadBase_Major_bal", "Alchemy Mead Base</color>\nTier: Major")]
        [InlineData("MeadBase_Flask_bal", "Alchemy Mead Base</color>\nPurpose: Tonic Base")]
        public void MeadBasesNameTheirTierOrPurpose(string prefabId, string expected)
        {
            Host host = Host.Instance;
            using (AlchemyItems items = new AlchemyItems())
            {
                Assert.Contains(expected, Tooltip(items, prefabId));
            }
        }

        [Fact]
        public void CatalystsNameTheirFormulaGroup()
        {
            Host host = Host.Instance;
            using (AlchemyItems items = new AlchemyItems())
            {
                Assert.Contains("Alchemy Catalyst</color>\nResistance Potions", Tooltip(items, "ElementalExtract_bal"));
            }
        }

        [Fact]
        public void OtherItemsKeepTheirTooltip()
        {
            Host host = Host.Instance;
            using (AlchemyItems items = new AlchemyItems())
            {
                // An item outside the alchemy set must show no "Alchemy" text anywhere in its
                // tooltip.
                Assert.DoesNotContain("Alchemy", Tooltip(items, "NotAnAlchemyInput"));
            }
        }

        [Fact]
        public void OnlyTheValueOneCountsAsLearned()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            // A raw "true" is stored under the formula key first; IsFormulaKnown must reject it,
            // and only after LearnFormula rewrites that key may the formula count as known.
            player.m_customData["norlazo_alchemy_formula.core_eitr_minor"] = "true";
            try
            {
                Assert.False(AlchemyKnowledgeStore.IsFormulaKnown(player, "core_eitr_minor"));
                AlchemyKnowledgeStore.LearnFormula(player, "core_eitr_minor");
                Assert.True(AlchemyKnowledgeStore.IsFormulaKnown(player, "core_eitr_minor"));
            }
            finally
            {
                player.m_customData.Remove("norlazo_alchemy_formula.core_eitr_minor");
            }
        }
    }
}
