/*
 * Rebalances the drop tables of the mining rocks listed in PrimaryOre so that each one's mapped
 * ore outweighs everything else. Apply leaves the table untouched for unlisted prefab names, or
 * when no drop matches the ore. Otherwise it counts the ore entries, pins Stone weights and sums
 * the other weights, then gives the ore entries twice that sum, split evenly. Finally it sets the
 * table's drop chance to 1 and clears m_oneOfEach.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Vegetation
{
    internal static class MetalDepositDropBalance
    {
        /// <summary>
        /// Each Stone drop is set to this weight before the non-ore sum is taken, so a Stone entry
        /// adds exactly 0.2 to it.
        /// </summary>
        private const float RockStoneDropWeight = 0.2f;
        private const float OreToNonOreWeightRatio = 2f;

        /// <summary>
        /// Keys are prefab names and values are item GameObject names, both compared ordinally, so
        /// case and suffixes must match exactly.
        /// </summary>
        private static readonly Dictionary<string, string> PrimaryOre = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "MineRock_Salt_bal", "SaltCrystal_bal" },
            { "MineRock_Copper_bal", "CopperOre" },
            { "MineRock_Tin", "TinOre" },
            { "ClayDeposit_bal", "Clay_bal" },
            { "MineRock_Nickel_bal", "NickelOre_bal" },
            { "rock_nickel_bal", "NickelOre_bal" },
            { "rock_nickel_nomoss_bal", "NickelOre_bal" },
            { "MineRock_Zinc_bal", "ZincOre_bal" },
            { "MineRock_Lead_bal", "LeadOre_bal" },
            { "MineRock_IronNew_bal", "IronOre" },
            { "MineRock_IronSnow_bal", "IronOre" },
            { "MineRock_Blackmetal_bal", "BlackMetalOre_bal" },
            { "MineRock_Erythium_bal", "ErythiumOre_bal" },
            { "MineRock_Cobalt_bal", "CobaltOre_bal" },
            { "MineRock_Thorium_bal", "ThoriumOre_bal" },
            { "MineRock_Vanadium_bal", "VanadiumOre_bal" },
            { "MineRock_MeteoriteNew_bal", "FlametalOre" },
            { "MineRock_Basalt_bal", "MagmaStone_bal" },
            { "rock_nickel_nomoss_frac_bal", "NickelOre_bal" },
            { "rock_nickel_frac_bal", "NickelOre_bal" },
            { "silvervein_frac", "SilverOre" },
            { "rock3_silver_frac", "SilverOre" },
            { "rock_silver_small_frac_bal", "SilverOre" },
            { "blackmetal_rock_frac_bal", "BlackMetalOre_bal" },
            { "rock4_copper_frac", "CopperOre" }
        };

        internal static void Apply(string prefabName, DropTable table)
        {
            if (string.IsNullOrEmpty(prefabName) || table == null || table.m_drops == null || !PrimaryOre.TryGetValue(prefabName, out var primaryOre))
            {
                return;
            }

            int oreEntries = 0;
            for (int i = 0; i < table.m_drops.Count; i++)
            {
                var drop = table.m_drops[i];
                if (drop.m_item != null && string.Equals(drop.m_item.name, primaryOre, StringComparison.Ordinal))
                {
                    oreEntries++;
                }
            }

            // Without at least one ore entry there is nothing to scale, and returning here also
            // avoids dividing by zero below.
            if (oreEntries == 0)
            {
                return;
            }

            float nonOreWeight = 0f;
            for (int i = 0; i < table.m_drops.Count; i++)
            {
                var drop = table.m_drops[i];
                if (drop.m_item == null)
                {
                    continue;
                }

                if (string.Equals(drop.m_item.name, primaryOre, StringComparison.Ordinal))
                {
                    continue;
                }

                if (string.Equals(drop.m_item.name, "Stone", StringComparison.Ordinal))
                {
                    drop.m_weight = RockStoneDropWeight;
                    // DropData is a struct, so the edited copy has to be stored back into the
                    // list.
                    table.m_drops[i] = drop;
                }

                // Negative weights count as zero; null-item entries were skipped above and add
                // nothing.
                nonOreWeight += Math.Max(0f, drop.m_weight);
            }

            // Example: Stone 0.2 plus one other drop at 1 gives 1.2, doubled to 2.4, so two ore
            // entries get 1.2 each; with no non-ore weight the floor of 1 is shared instead.
            float oreWeight = Math.Max(1f, nonOreWeight * OreToNonOreWeightRatio) / oreEntries;
            for (int i = 0; i < table.m_drops.Count; i++)
            {
                var drop = table.m_drops[i];
                if (drop.m_item == null || !string.Equals(drop.m_item.name, primaryOre, StringComparison.Ordinal))
                {
                    continue;
                }

                drop.m_weight = oreWeight;
                // Stacks are raised to at least 1 to 2, so an ore entry of 1..1 becomes 1..2 while
                // larger ranges stay.
                drop.m_stackMin = Math.Max(1, drop.m_stackMin);
                drop.m_stackMax = Math.Max(2, drop.m_stackMax);
                table.m_drops[i] = drop;
            }

            table.m_dropChance = 1f;
            table.m_oneOfEach = false;
        }
    }
}
