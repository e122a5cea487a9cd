using Brivovel.Core.Runtime;

namespace Brivovel.Crafting
{
    internal static class AlchemyInputRecipeCatalog
    {
        /// <summary>
        /// Holds eight R entries followed by three A entries. Station levels range from 1 to 4. The
        /// two boss-trophy entries each list seven trophies of one apiece and yield 5 of their
        /// output per craft, while every other entry yields 1.
        /// </summary>
        internal static readonly AuthoredRecipeDefinition[] Recipes = new[]
        {
            R("Recipe_RawMeadBase_Minor_bal", "RawMeadBase_Minor_bal", 1, "meadCauldron", 1,
                I("Honey", 5), I("Raspberry", 5), I("Dandelion", 3), I("WaterJug_bal", 1)),
            R("Recipe_RawMeadBase_Medium_bal", "RawMeadBase_Medium_bal", 1, "meadCauldron", 2,
                I("Honey", 7), I("Blackberries_bal", 5), I("Thistle", 3), I("WaterJug_bal", 1)),
            R("Recipe_RawMeadBase_Major_bal", "RawMeadBase_Major_bal", 1, "meadCauldron", 4,
                I("RoyalJelly", 6), I("Sap", 5), I("Cloudberry", 8), I("WaterJug_bal", 2)),
            R("Recipe_RawMeadBase_Tonic_bal", "RawMeadBase_Tonic_bal", 1, "meadCauldron", 2,
                I("Honey", 8), I("Blueberries", 5), I("Darkbul_bal", 3), I("WaterJug_bal", 1)),
            R("Recipe_RawMeadBase_Draught_bal", "RawMeadBase_Draught_bal", 1, "meadCauldron", 3,
                I("AppleVinegar_bal", 5), I("Bearberry_bal", 5), I("Sage_bal", 3), I("MeadTasty_bal", 1)),
            R("Recipe_RawMeadBase_Flask_bal", "RawMeadBase_Flask_bal", 1, "meadCauldron", 4,
                I("RoyalJelly", 3), I("Sap", 2), I("Nettle_bal", 4), I("WaterJugEnchanted_bal", 1)),
            R("Recipe_VitalBinderRaw_bal", "VitalBinderRaw_bal", 1, "meadCauldron", 1,
                I("Honey", 6), I("BeeWax_bal", 3), I("Resin", 6), I("Dandelion", 4)),
            R("Recipe_ElementalExtractRaw_bal", "ElementalExtractRaw_bal", 1, "meadCauldron", 1,
                I("GreydwarfEye", 8), I("Thistle", 4), I("SurtlingCore", 1), I("Resin", 6)),
            A("Recipe_VitalBinderRaw_BossTrophy_bal", "VitalBinderRaw_bal", 5, "meadCauldron", 1,
                I("TrophyEikthyr", 1),
                I("TrophyTheElder", 1),
                I("TrophyBonemass", 1),
                I("TrophyDragonQueen", 1),
                I("TrophyGoblinKing", 1),
                I("TrophySeekerQueen", 1),
                I("TrophyFader", 1)),
            A("Recipe_ElementalExtractRaw_BossTrophy_bal", "ElementalExtractRaw_bal", 5, "meadCauldron", 1,
                I("TrophyEikthyr", 1),
                I("TrophyTheElder", 1),
                I("TrophyBonemass", 1),
                I("TrophyDragonQueen", 1),
                I("TrophyGoblinKing", 1),
                I("TrophySeekerQueen", 1),
                I("TrophyFader", 1)),
            A("Recipe_OilBase_bal", "OilBase_bal", 1, "meadCauldron", 1,
                I("BeechSeeds", 18),
                I("Acorn", 9),
                I("CabbageSeeds_bal", 9),
                I("OatSeeds", 12),
                I("FishRaw", 10))
        };

        /// <summary>
        /// No entry in the table passes perLevel, so every requirement here carries a per-level
        /// amount of 0.
        /// </summary>
        private static RequirementSpec I(string prefab, int amount, int perLevel = 0) => new RequirementSpec(prefab, amount, perLevel);

        private static AuthoredRecipeDefinition R(string recipeName, string outputPrefab, int outputAmount, string station, int stationLevel,
            params RequirementSpec[] ingredients)
        {
            // R takes the output amount before the station, but RecipeSpec receives it third,
            // after station and level; the fourth argument is always true.
            return new AuthoredRecipeDefinition(recipeName, outputPrefab,
                new RecipeSpec(station, stationLevel, outputAmount, true, ingredients, false));
        }

        private static AuthoredRecipeDefinition A(string recipeName, string outputPrefab, int outputAmount, string station, int stationLevel,
            params RequirementSpec[] alternatives)
        {
            return new AuthoredRecipeDefinition(recipeName, outputPrefab,
                new RecipeSpec(station, stationLevel, outputAmount, true, alternatives, true));
        }
    }
}
