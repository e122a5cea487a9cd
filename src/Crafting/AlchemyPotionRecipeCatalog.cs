/*
 * Defines the fixed table of alchemy-lab recipes for prepared mead, oil, tonic, draught and flask
 * bases, and answers lookups against it. Each entry is built by R into an authored definition
 * named "Recipe_" plus its output prefab, needing one carrier, one catalyst and two counted
 * ingredients. A static index keyed by output prefab backs every query. The queries are
 * canonical-name and canonical-recipe checks, definition lookup, finding the single conversion
 * route a prepared item finalizes through, and an exact comparison of a live game recipe's cost
 * with the authored one.
 */
using System;
using System.Collections.Generic;
using Brivovel.Building;
using UnityEngine;

namespace Brivovel.Crafting
{
    internal static class AlchemyPotionRecipeCatalog
    {
        /// <summary>
        /// Each R call reads (prepared output, carrier, catalyst, ingredient1, amount1,
        /// ingredient2, amount2). For example, the first entry yields
        /// "Recipe_MeadBaseHealingMinor_bal", which takes 1 MeadBase_Minor_bal, 1 VitalBinder_bal,
        /// 4 Raspberry and 4 Blueberries. Oil entries also use the MeadBase carriers but take
        /// Oil_bal as the catalyst, while tonic, draught and flask entries use a trophy as the
        /// catalyst. Every output name must be unique, because BuildIndex adds each one as a
        /// dictionary key.
        /// </summary>
        internal static readonly AuthoredRecipeDefinition[] Recipes =
        {
            R("MeadBaseHealingMinor_bal", "MeadBase_Minor_bal", "VitalBinder_bal", "Raspberry", 4, "Blueberries", 4),
            R("MeadBaseStaminaMinor_bal", "MeadBase_Minor_bal", "VitalBinder_bal", "Dandelion", 4, "MushroomYellow", 2),
            R("MeadBaseEitrMinor_bal", "MeadBase_Minor_bal", "VitalBinder_bal", "GreydwarfEye", 4, "Sage_bal", 2),
            R("MeadBaseRejuvenationMedium_bal", "MeadBase_Medium_bal", "VitalBinder_bal", "Bloodbag", 4, "Root", 2),
            R("MeadBaseRevitalizationMedium_bal", "MeadBase_Medium_bal", "VitalBinder_bal", "Bloodbag", 4, "Darkbul_bal", 4),
            R("MeadBaseInvigorationMedium_bal", "MeadBase_Medium_bal", "VitalBinder_bal", "Root", 2, "Darkbul_bal", 4),
            R("MeadBaseHealingMedium_bal", "MeadBase_Medium_bal", "VitalBinder_bal", "Bloodbag", 4, "Entrails", 2),
            R("MeadBaseStaminaMedium_bal", "MeadBase_Medium_bal", "VitalBinder_bal", "Root", 2, "MushroomYellow", 4),
            R("MeadBaseEitrMedium_bal", "MeadBase_Medium_bal", "VitalBinder_bal", "Darkbul_bal", 4, "Mugwort_bal", 4),
            R("MeadBaseRejuvenationMajor_bal", "MeadBase_Major_bal", "VitalBinder_bal", "Carapace", 5, "MushroomJotunPuffs", 5),
            R("MeadBaseRevitalizationMajor_bal", "MeadBase_Major_bal", "VitalBinder_bal", "Carapace", 5, "MushroomMagecap", 5),
            R("MeadBaseInvigorationMajor_bal", "MeadBase_Major_bal", "VitalBinder_bal", "MushroomJotunPuffs", 7, "MushroomMagecap", 5),
            R("MeadBaseHealingMajor_bal", "MeadBase_Major_bal", "VitalBinder_bal", "Yarrow_bal", 4, "Carapace", 4),
            R("MeadBaseStaminaMajor_bal", "MeadBase_Major_bal", "VitalBinder_bal", "MushroomJotunPuffs", 4, "Nettle_bal", 4),
            R("MeadBaseEitrMajor_bal", "MeadBase_Major_bal", "VitalBinder_bal", "MushroomMagecap", 4, "Sap", 3),
            R("MeadBaseLingeringHealingMinor_bal", "MeadBase_Minor_bal", "VitalBinder_bal", "WillowBark_bal", 2, "Honey", 4),
            R("MeadBaseLingeringStaminaMinor_bal", "MeadBase_Minor_bal", "VitalBinder_bal", "Dandelion", 4, "Mushroom", 4),
            R("MeadBaseLingeringEitrMinor_bal", "MeadBase_Minor_bal", "VitalBinder_bal", "Blackberries_bal", 4, "Resin", 4),
            R("MeadBaseLingeringHealingMedium_bal", "MeadBase_Medium_bal", "VitalBinder_bal", "Entrails", 5, "Turnip", 5),
            R("MeadBaseLingeringStaminaMedium_bal", "MeadBase_Medium_bal", "VitalBinder_bal", "Moss_bal", 4, "Root", 2),
            R("MeadBaseLingeringEitrMedium_bal", "MeadBase_Medium_bal", "VitalBinder_bal", "AncientSeed", 1, "Mugwort_bal", 4),
            R("MeadBaseLingeringRejuvenationMedium_bal", "MeadBase_Medium_bal", "VitalBinder_bal", "Entrails", 7, "Moss_bal", 4),
            R("MeadBaseLingeringRevitalizationMedium_bal", "MeadBase_Medium_bal", "VitalBinder_bal", "Turnip", 8, "Darkbul_bal", 4),
            R("MeadBaseLingeringInvigorationMedium_bal", "MeadBase_Medium_bal", "VitalBinder_bal", "Moss_bal", 4, "Mugwort_bal", 4),
            R("MeadBaseLingeringHealingMajor_bal", "MeadBase_Major_bal", "VitalBinder_bal", "GiantBloodSack", 2, "Yarrow_bal", 4),
            R("MeadBaseLingeringStaminaMajor_bal", "MeadBase_Major_bal", "VitalBinder_bal", "Cloudberry", 6, "RoyalJelly", 3),
            R("MeadBaseLingeringEitrMajor_bal", "MeadBase_Major_bal", "VitalBinder_bal", "Blackberries_bal", 6, "Sap", 3),
            R("MeadBaseLingeringRejuvenationMajor_bal", "MeadBase_Major_bal", "VitalBinder_bal", "GiantBloodSack", 2, "RoyalJelly", 3),
            R("MeadBaseLingeringRevitalizationMajor_bal", "MeadBase_Major_bal", "VitalBinder_bal", "GiantBloodSack", 2, "MushroomMagecap", 5),
            R("MeadBaseLingeringInvigorationMajor_bal", "MeadBase_Major_bal", "VitalBinder_bal", "RoyalJelly", 3, "MushroomMagecap", 4),
            R("MeadBaseFireResistMinor_bal", "MeadBase_Minor_bal", "ElementalExtract_bal", "Resin", 4, "Coal", 4),
            R("MeadBaseFrostResistMinor_bal", "MeadBase_Minor_bal", "ElementalExtract_bal", "GrayMushroom_bal", 3, "Mint_bal", 4),
            R("MeadBasePoisonResistMinor_bal", "MeadBase_Minor_bal", "ElementalExtract_bal", "Thistle", 4, "Dandelion", 4),
            R("MeadBaseLightingResistMinor_bal", "MeadBase_Minor_bal", "ElementalExtract_bal", "Feathers", 5, "Dandelion", 4),
            R("MeadBaseSpiritResistMinor_bal", "MeadBase_Minor_bal", "ElementalExtract_bal", "BoneFragments", 4, "WaterLily_bal", 3),
            R("MeadBaseFireResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "SurtlingCore", 1, "Coal", 4),
            R("MeadBaseFrostResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "GrayMushroom_bal", 5, "Moss_bal", 4),
            R("MeadBasePoisonResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "Guck", 2, "Ooze", 2),
            R("MeadBaseLightingResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "Feathers", 5, "Moss_bal", 4),
            R("MeadBaseSpiritResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "Sage_bal", 4, "Mugwort_bal", 4),
            R("MeadBaseFireResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "SurtlingCore", 2, "Tar", 2),
            R("MeadBaseFrostResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "FreezeGland", 3, "Crystal", 3),
            R("MeadBasePoisonResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "Darkbul_bal", 5, "Mandible", 2),
            R("MeadBaseLightingResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "Nettle_bal", 4, "Thunderstone", 1),
            R("MeadBaseSpiritResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "Wisp", 3, "SpiritDust_bal", 1),
            R("MeadBaseFireFrostResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "SurtlingCore", 1, "GrayMushroom_bal", 5),
            R("MeadBaseFirePoisonResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "SurtlingCore", 1, "Guck", 2),
            R("MeadBaseFireThunderResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "SurtlingCore", 1, "Feathers", 5),
            R("MeadBaseFireSpiritResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "SurtlingCore", 1, "Mugwort_bal", 4),
            R("MeadBaseFrostPoisonResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "GrayMushroom_bal", 5, "Guck", 2),
            R("MeadBaseFrostThunderResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "GrayMushroom_bal", 5, "Feathers", 5),
            R("MeadBaseFrostSpiritResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "GrayMushroom_bal", 5, "Sage_bal", 4),
            R("MeadBasePoisonThunderResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "Guck", 2, "Feathers", 5),
            R("MeadBasePoisonSpiritResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "Guck", 2, "Mugwort_bal", 4),
            R("MeadBaseThunderSpiritResistMedium_bal", "MeadBase_Medium_bal", "ElementalExtract_bal", "Feathers", 5, "Sage_bal", 4),
            R("MeadBaseFireFrostResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "Tar", 2, "FreezeGland", 3),
            R("MeadBaseFirePoisonResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "Tar", 2, "Bilebag", 1),
            R("MeadBaseFireThunderResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "SurtlingCore", 2, "Nettle_bal", 6),
            R("MeadBaseFireSpiritResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "Tar", 2, "Lavender_bal", 5),
            R("MeadBaseFrostPoisonResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "FreezeGland", 3, "Mandible", 2),
            R("MeadBaseFrostThunderResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "FreezeGland", 3, "Thunderstone", 1),
            R("MeadBaseFrostSpiritResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "Crystal", 3, "Wisp", 3),
            R("MeadBasePoisonThunderResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "Bilebag", 1, "Nettle_bal", 5),
            R("MeadBasePoisonSpiritResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "Darkbul_bal", 5, "SpiritDust_bal", 1),
            R("MeadBaseThunderSpiritResistMajor_bal", "MeadBase_Major_bal", "ElementalExtract_bal", "Nettle_bal", 6, "Wisp", 3),
            R("OilBaseFireWeak_bal", "MeadBase_Minor_bal", "Oil_bal", "Mushroom", 4, "Coal", 4),
            R("OilBaseFrostWeak_bal", "MeadBase_Minor_bal", "Oil_bal", "GrayMushroom_bal", 4, "GreydwarfEye", 4),
            R("OilBasePoisonWeak_bal", "MeadBase_Minor_bal", "Oil_bal", "Thistle", 4, "GreydwarfEye", 4),
            R("OilBaseThunderWeak_bal", "MeadBase_Minor_bal", "Oil_bal", "Feathers", 6, "GreydwarfEye", 4),
            R("OilBaseSpiritWeak_bal", "MeadBase_Minor_bal", "Oil_bal", "Sage_bal", 4, "WaterLily_bal", 3),
            R("OilBaseFireStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "SurtlingCore", 1, "Resin", 6),
            R("OilBaseFrostStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "Mint_bal", 5, "Blackberries_bal", 5),
            R("OilBasePoisonStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "Mycelium_bal", 3, "Ooze", 4),
            R("OilBaseThunderStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "Thunderstone", 1, "Blackberries_bal", 6),
            R("OilBaseSpiritStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "BoneFragments", 6, "Mugwort_bal", 4),
            R("OilBaseFireStrong_bal", "MeadBase_Major_bal", "Oil_bal", "Tar", 3, "Resin", 8),
            R("OilBaseFrostStrong_bal", "MeadBase_Major_bal", "Oil_bal", "Obsidian", 6, "MushroomBlue", 3),
            R("OilBasePoisonStrong_bal", "MeadBase_Major_bal", "Oil_bal", "Bilebag", 1, "Mycelium_bal", 3),
            R("OilBaseThunderStrong_bal", "MeadBase_Major_bal", "Oil_bal", "Nettle_bal", 6, "Feathers", 6),
            R("OilBaseSpiritStrong_bal", "MeadBase_Major_bal", "Oil_bal", "SpiritDust_bal", 1, "Lavender_bal", 5),
            R("OilBaseFireFrostStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "Resin", 8, "Mint_bal", 5),
            R("OilBaseFirePoisonStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "Coal", 8, "Ooze", 4),
            R("OilBaseFireThunderStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "Resin", 8, "Feathers", 8),
            R("OilBaseFireSpiritStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "Coal", 8, "WaterLily_bal", 3),
            R("OilBaseFrostPoisonStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "Mint_bal", 5, "Mycelium_bal", 3),
            R("OilBaseFrostThunderStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "Mint_bal", 5, "Feathers", 8),
            R("OilBaseFrostSpiritStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "Mint_bal", 5, "Mugwort_bal", 4),
            R("OilBasePoisonThunderStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "Ooze", 5, "Feathers", 8),
            R("OilBasePoisonSpiritStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "Mycelium_bal", 3, "WaterLily_bal", 3),
            R("OilBaseThunderSpiritStandard_bal", "MeadBase_Medium_bal", "Oil_bal", "Feathers", 8, "Mugwort_bal", 4),
            R("OilBaseFireFrostStrong_bal", "MeadBase_Major_bal", "Oil_bal", "SurtlingCore", 2, "Crystal", 3),
            R("OilBaseFirePoisonStrong_bal", "MeadBase_Major_bal", "Oil_bal", "SurtlingCore", 2, "Mandible", 2),
            R("OilBaseFireThunderStrong_bal", "MeadBase_Major_bal", "Oil_bal", "Tar", 3, "Nettle_bal", 5),
            R("OilBaseFireSpiritStrong_bal", "MeadBase_Major_bal", "Oil_bal", "SurtlingCore", 2, "Lavender_bal", 5),
            R("OilBaseFrostPoisonStrong_bal", "MeadBase_Major_bal", "Oil_bal", "Crystal", 3, "Bilebag", 1),
            R("OilBaseFrostThunderStrong_bal", "MeadBase_Major_bal", "Oil_bal", "Obsidian", 5, "Nettle_bal", 5),
            R("OilBaseFrostSpiritStrong_bal", "MeadBase_Major_bal", "Oil_bal", "Obsidian", 6, "Lavender_bal", 5),
            R("OilBasePoisonThunderStrong_bal", "MeadBase_Major_bal", "Oil_bal", "Mandible", 2, "Nettle_bal", 6),
            R("OilBasePoisonSpiritStrong_bal", "MeadBase_Major_bal", "Oil_bal", "Mandible", 2, "Lavender_bal", 5),
            R("OilBaseThunderSpiritStrong_bal", "MeadBase_Major_bal", "Oil_bal", "Nettle_bal", 5, "SpiritDust_bal", 1),
            R("MeadBaseHasty", "MeadBase_Tonic_bal", "TrophyDeer", "Honey", 10, "Blueberries", 10),
            R("MeadBaseStrength", "MeadBase_Tonic_bal", "TrophyFrostTroll", "Honey", 10, "MushroomYellow", 5),
            R("MeadBaseSwimmer", "MeadBase_Tonic_bal", "TrophySerpent", "Dandelion", 10, "Chitin", 2),
            R("MeadBaseTamer", "MeadBase_Tonic_bal", "TrophyBoar", "Onion", 5, "Carrot", 10),
            R("MeadBaseBugRepellent", "MeadBase_Tonic_bal", "TrophyDeathsquito", "Cloudberry", 10, "Thistle", 5),
            R("MeadBaseBzerker", "MeadBase_Tonic_bal", "TrophyGoblinBrute", "Mushroom", 10, "MushroomYellow", 10),
            R("MeadBaseBladeWard_bal", "MeadBase_Tonic_bal", "TrophyCultist", "Root", 2, "Thistle", 2),
            R("MeadBaseSkyFall_bal", "MeadBase_Tonic_bal", "TrophyFallenValkyrie", "Wisp", 1, "Feathers", 6),
            R("MeadBaseStoneSkin_bal", "MeadBase_Tonic_bal", "TrophySGolem", "Obsidian", 2, "Crystal", 1),
            R("MeadBaseStealth_bal", "MeadBase_Tonic_bal", "TrophyWraith", "Ooze", 2, "MushroomBlue", 2),
            R("MeadBaseElixirEikthyr_bal", "MeadBase_Draught_bal", "TrophyEikthyr", "Dandelion", 5, "SpiritDust_bal", 1),
            R("MeadBaseElixirElder_bal", "MeadBase_Draught_bal", "TrophyTheElder", "GreydwarfEye", 5, "SpiritDust_bal", 1),
            R("MeadBaseElixirBonemass_bal", "MeadBase_Draught_bal", "TrophyBonemass", "Guck", 2, "SpiritDust_bal", 1),
            R("MeadBaseElixirModer_bal", "MeadBase_Draught_bal", "TrophyDragonQueen", "FreezeGland", 3, "SpiritDust_bal", 1),
            R("MeadBaseElixirGoblinKing_bal", "MeadBase_Draught_bal", "TrophyGoblinKing", "Cloudberry", 5, "SpiritDust_bal", 1),
            R("MeadBaseElixirQueen_bal", "MeadBase_Draught_bal", "TrophySeekerQueen", "Mandible", 2, "SpiritDust_bal", 1),
            R("MeadBaseElixirFader_bal", "MeadBase_Draught_bal", "TrophyFader", "SulfurStone", 5, "SpiritDust_bal", 1),
            R("FlaskBase_Agility_bal", "MeadBase_Flask_bal", "TrophyFenring", "Nettle_bal", 4, "Cloudberry", 5),
            R("FlaskBase_Vigor_bal", "MeadBase_Flask_bal", "TrophyWolf", "Honey", 5, "Yarrow_bal", 2),
            R("FlaskBase_Wisdom_bal", "MeadBase_Flask_bal", "TrophyGoblinShaman", "Eitr", 1, "Mugwort_bal", 3),
            R("FlaskBase_Strength_bal", "MeadBase_Flask_bal", "TrophySeekerBrute", "RoyalJelly", 3, "MushroomJotunPuffs", 5),
            R("FlaskBase_Intelect_bal", "MeadBase_Flask_bal", "TrophyCharredMage", "Lavender_bal", 3, "Wisp", 1)
        };
        /// <summary>
        /// Static field initializers run in textual order, so Recipes is already filled when
        /// BuildIndex runs here. If this field were moved above Recipes, BuildIndex would read a
        /// null array and type initialization would fail.
        /// </summary>
        private static readonly Dictionary<string, AuthoredRecipeDefinition> ByOutput = BuildIndex();
        /// <summary>
        /// Shorthand for one catalog row. The carrier and catalyst are always required once, and
        /// only the two ingredients carry their own amounts.
        /// </summary>
        private static AuthoredRecipeDefinition R(string prepared, string carrier, string catalyst, string ingredient1, int amount1, string ingredient2, int amount2)
        {
            // The recipe name is always "Recipe_" + prepared, which is the shape IsCanonicalName
            // relies on when it strips that prefix. Requirements are listed as carrier, catalyst,
            // ingredient1, ingredient2. The trailing 0 in each RequirementSpec is what
            // HasExactLiveCost later compares as PerLevel.
            return new AuthoredRecipeDefinition("Recipe_" + prepared, prepared, new RecipeSpec("alchemylab", 1, 1, true,
                new RequirementSpec[] { new RequirementSpec(carrier, 1, 0), new RequirementSpec(catalyst, 1, 0), new RequirementSpec(ingredient1, amount1, 0),
                new RequirementSpec(ingredient2, amount2, 0) }, false));
        }
        /// <summary>
        /// Builds the output-to-definition map once, during type initialization, from the Recipes
        /// array.
        /// </summary>
        private static Dictionary<string, AuthoredRecipeDefinition> BuildIndex()
        {
            // Ordinal comparison makes lookups exact and case-sensitive, so "oilbasefireweak_bal"
            // does not find "OilBaseFireWeak_bal".
            Dictionary<string, AuthoredRecipeDefinition> index = new Dictionary<string, AuthoredRecipeDefinition>(StringComparer.Ordinal);
            // Dictionary.Add throws on a repeated key, so a duplicated output in Recipes makes the
            // whole class fail to initialize instead of silently keeping one entry.
            foreach (AuthoredRecipeDefinition definition in Recipes) index.Add(definition.OutputPrefab, definition);
            return index;
        }
        /// <summary>
        /// A null name, or one without the "Recipe_" prefix, returns false. Otherwise the
        /// 7-character prefix is removed and the rest is looked up as an output, and the stored
        /// RecipeName must also equal the full name. For example, "Recipe_OilBaseFireWeak_bal"
        /// looks up "OilBaseFireWeak_bal" and passes.
        /// </summary>
        internal static bool IsCanonicalName(string name) { AuthoredRecipeDefinition definition; return name != null && name.StartsWith("Recipe_", StringComparison.Ordinal) && ByOutput.TryGetValue(name.Substring(7), out definition) && definition.RecipeName == name; }
        /// <summary>
        /// Matches a live recipe by its item's GameObject name and then requires the recipe's own
        /// name to equal the authored name. A recipe that produces a catalog item under any other
        /// name is not canonical, and a recipe without an item returns false.
        /// </summary>
        internal static bool IsCanonical(Recipe recipe) { AuthoredRecipeDefinition definition; return recipe != null && recipe.m_item != null && ByOutput.TryGetValue(recipe.m_item.gameObject.name, out definition) && recipe.name == definition.RecipeName; }
        /// <summary>
        /// Null or empty output returns false with definition left null, and so does any output
        /// that is not in the catalog.
        /// </summary>
        internal static bool TryGetDefinition(string output, out AuthoredRecipeDefinition definition) { definition = null; return !string.IsNullOrEmpty(output) && ByOutput.TryGetValue(output, out definition); }
        /// <summary>
        /// Succeeds only when the prepared item is a catalog output and ProductionConversionCatalog
        /// yields exactly one route for it as input.
        /// </summary>
        internal static bool TryGetFinalizationRoute(string prepared, out ProductionConversionRoute route)
        {
            // The out value is null on every failing path, so callers need not reset it.
            route = null;
            if (string.IsNullOrEmpty(prepared) || !ByOutput.ContainsKey(prepared)) return false;
            foreach (ProductionConversionRoute candidate in ProductionConversionCatalog.GetRoutesForInput(prepared))
            {
                // A second candidate makes the result ambiguous, so the method clears the route
                // and stops at once without walking the remaining routes.
                if (route != null) { route = null; return false; }
                route = candidate;
            }
            // Reached with no candidates, route is still null and the result is false. With
            // exactly one candidate it is returned.
            return route != null;
        }
        /// <summary>
        /// Checks that a live recipe's resource list has exactly the authored cost, ignoring order.
        /// db, recipe and definition are read without null checks, so callers must pass real
        /// objects.
        /// </summary>
        internal static bool HasExactLiveCost(ObjectDB db, Recipe recipe, AuthoredRecipeDefinition definition)
        {
            RequirementSpec[] expected = definition.Spec.Requirements;
            Piece.Requirement[] live = recipe.m_resources;
            // A null list, or a different entry count, fails before any prefab lookup. A live
            // recipe with an extra or missing requirement therefore never passes.
            if (live == null || live.Length != expected.Length) return false;
            for (int i = 0; i < expected.Length; i++)
            {
                // Each authored item name is resolved through the object database. An unknown
                // name, or a prefab with no ItemDrop, fails the whole check.
                GameObject prefab = db.GetItemPrefab(expected[i].Item);
                ItemDrop item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (item == null) return false;
                // Counts live entries with the same item, amount and per-level amount, scanning
                // the full list so that position does not matter. Null live entries never match
                // but still count toward the length checked above.
                int matches = 0;
                foreach (Piece.Requirement requirement in live)
                {
                    if (requirement != null && requirement.m_resItem == item && requirement.m_amount == expected[i].Amount && requirement.m_amountPerLevel == expected[i].PerLevel) matches++;
                }
                // Exactly one match is required. Zero means the amount or item differs, for
                // example live Raspberry 3 against authored Raspberry 4. Two means a duplicated
                // entry, for example Raspberry 4 listed twice, which also returns false.
                if (matches != 1) return false;
            }
            // Every authored requirement has found its single live counterpart and the counts are
            // equal.
            return true;
        }
    }
}
