// ===== File: RalneZo/Crafting/ConsumableRecipeCatalog.cs =====

namespace Brivovel.Crafting
{
    /// <summary>
    /// Authoring catalog for consumable recipes, kept as C# data.
    /// </summary>
    internal static class ConsumableRecipeCatalog
    {
        /// <summary>
        /// Builds one ingredient line for a recipe from a prefab name, a flat amount and an
        /// optional per-level amount that defaults to 0. A call such as I("Coal", 4) therefore
        /// yields RequirementSpec("Coal", 4, 0). Nothing is checked here, so whatever name and
        /// counts are passed go straight to the RequirementSpec constructor. The short name keeps
        /// the long ingredient lists in Recipes readable. Changing the default changes the
        /// per-level amount of every ingredient in the catalog at once, because every call in
        /// Recipes relies on it.
        /// </summary>
        private static RequirementSpec I(string prefab, int amount, int perLevel = 0)
        {
            // The arguments keep the constructor's order: prefab, then amount, then perLevel.
            // Amount and perLevel are both int, so swapping them still compiles. For example,
            // I("Coal", 0, 4) would quietly become a zero flat amount with four per level, and no
            // error would show it.
            return new RequirementSpec(prefab, amount, perLevel);
        }

        /// <summary>
        /// Use this when the recipe name cannot simply be "Recipe_" plus the product. For example,
        /// "Recipe_NORLAZO_Honey_From_HoneyComb" makes Honey, and "Recipe_TrollMushroomPie_bal" makes
        /// TrollMushroomPieUncooked_bal. Both would collide with, or differ from, the name L would
        /// derive.
        /// </summary>
        private static AuthoredRecipeDefinition R(string recipeName, string outputPrefab, int outputAmount, string station, int stationLevel, params RequirementSpec[] ingredients)
        {
            // The recipe name is stored exactly as given, and the output prefab is kept beside it.
            // The RecipeSpec arguments come in a different order from R's own parameters: station
            // and stationLevel come first, then outputAmount, then true and the ingredients. For
            // example, the honey entry R("Recipe_NORLAZO_Honey_From_HoneyComb", "Honey", 2,
            // "cauldron", 1, ...) becomes RecipeSpec("cauldron", 1, 2, true, ...). Since
            // outputAmount and stationLevel are both int, mixing them up while editing compiles
            // silently. Unlike L, R passes no requireOnlyOne argument, so that choice is left to
            // RecipeSpec.
            return new AuthoredRecipeDefinition(recipeName, outputPrefab, new RecipeSpec(station, stationLevel, outputAmount, true, ingredients));
        }

        /// <summary>
        /// Builds a recipe whose name is "Recipe_" followed by the output prefab, and takes an
        /// explicit requireOnlyOne flag that R lacks. For example, L("WaterJug_bal", 3,
        /// "workbench", 2, false, ...) produces the recipe named "Recipe_WaterJug_bal", which makes
        /// 3 WaterJug_bal at workbench level 2. Two L entries with the same output prefab would get
        /// the same recipe name, so a second recipe for an existing product has to use R with its
        /// own name. Every L entry in Recipes passes false for requireOnlyOne.
        /// </summary>
        private static AuthoredRecipeDefinition L(string outputPrefab, int outputAmount, string station, int stationLevel, bool requireOnlyOne, params RequirementSpec[] ingredients)
        {
            // Here the name is built by concatenation and requireOnlyOne is forwarded as the sixth
            // RecipeSpec argument. As in R, the station and level go in before the output amount.
            // The params array that C# builds for this call is handed to RecipeSpec as it is, and
            // L makes no copy of its own. Renaming an output prefab also renames its recipe, which
            // can matter to anything that looks the recipe up by name.
            return new AuthoredRecipeDefinition("Recipe_" + outputPrefab, outputPrefab, new RecipeSpec(station, stationLevel, outputAmount, true, ingredients, requireOnlyOne));
        }

        /// <summary>
        /// Every entry here is built once, when the class is first used. An exception thrown while
        /// building any entry surfaces as a TypeInitializationException on that first access, and
        /// the class stays unusable for the rest of the process. Readonly stops the field from
        /// being reassigned, but other code can still overwrite slots in the array. Several entries
        /// consume products made by other entries. For example, HappyMeal_bal needs Burger_bal and
        /// CarrotFries_bal, Burger_bal needs SpicyBurger_bal, FirstAidKit_bal needs MedPack_bal,
        /// which needs Bandages_bal, and WaterJugEnchanted_bal needs WaterJug_bal. Renaming one of
        /// those products means renaming it everywhere it appears as an ingredient. The grill batch
        /// entries all turn three raw items plus Coal into three cooked items. For example,
        /// Recipe_NORLAZO_GrillBatch_Boar takes 3 RawMeat and 4 Coal and makes 3 CookedMeat at grill
        /// level 1. No entry passes a per-level amount, so every ingredient count here is the flat
        /// amount shown.
        /// </summary>
        internal static readonly AuthoredRecipeDefinition[] Recipes = new[]
        {
R("Recipe_NORLAZO_Honey_From_HoneyComb", "Honey", 2, "cauldron", 1, I("HoneyComb_bal", 1)),
R("Recipe_RatDinner_bal", "RatDinner_bal", 1, "cauldron", 1, I("Leftovers_bal", 4)),
R("Recipe_PrincesJam_bal", "PrincesJam_bal", 4, "cauldron", 1, I("Apple_bal", 2), I("Mint_bal", 2), I("Honey", 2), I("BeeWax_bal", 1)),
R("Recipe_MarinatedNeckTail_bal", "MarinatedNeckTail_bal", 1, "grill", 1, I("NeckTail", 1), I("Honey", 1), I("Dandelion", 1)),
R("Recipe_MarinatedBoarMeat_bal", "MarinatedBoarMeat_bal", 1, "grill", 1, I("RawMeat", 1), I("Honey", 1), I("Mint_bal", 1)),
R("Recipe_MarinatedDeerMeat_bal", "MarinatedDeerMeat_bal", 1, "grill", 1, I("DeerMeat", 1), I("Honey", 1), I("Blueberries", 1)),
R("Recipe_MarinatedCrowMeat_bal", "MarinatedCrowMeat_bal", 1, "grill", 1, I("RawCrowMeat_bal", 1), I("Honey", 1), I("Raspberry", 1)),
R("Recipe_MarinatedBearMeat_bal", "MarinatedBearMeat_bal", 1, "grill", 1, I("BjornMeat", 1), I("Honey", 2), I("Apple_bal", 1)),
R("Recipe_MarinatedTrollMeat_bal", "MarinatedTrollMeat_bal", 1, "grill", 1, I("TrollMeat_bal", 1), I("Honey", 2), I("Thistle", 1)),
R("Recipe_HoneyGlazedSausages_bal", "HoneyGlazedSausages_bal", 1, "grill", 1, I("Sausages", 1), I("Honey", 2), I("Blackberries_bal", 1)),
R("Recipe_GoblinEarCrunchy_bal", "GoblinEarCrunchy_bal", 2, "grill", 3, I("GoblinEar_bal", 2), I("Honey", 1), I("BarleyFlour", 1)),
R("Recipe_MarinatedWolfMeat_bal", "MarinatedWolfMeat_bal", 1, "grill", 2, I("WolfMeat", 1), I("Honey", 2), I("Bearberry_bal", 1)),
R("Recipe_MarinatedDrakeMeat_bal", "MarinatedDrakeMeat_bal", 1, "grill", 2, I("DrakeMeat_bal", 1), I("Honey", 2), I("Bearberry_bal", 1)),
R("Recipe_NORLAZO_GrillBatch_Neck", "NeckTailGrilled", 3, "grill", 1, I("NeckTail", 3), I("Coal", 4)),
R("Recipe_NORLAZO_GrillBatch_Boar", "CookedMeat", 3, "grill", 1, I("RawMeat", 3), I("Coal", 4)),
R("Recipe_NORLAZO_GrillBatch_Deer", "CookedDeerMeat", 3, "grill", 1, I("DeerMeat", 3), I("Coal", 4)),
R("Recipe_NORLAZO_GrillBatch_Crow", "CookedCrowMeat_bal", 3, "grill", 1, I("RawCrowMeat_bal", 3), I("Coal", 4)),
R("Recipe_NORLAZO_GrillBatch_Fish", "FishCooked", 3, "grill", 1, I("FishRaw", 3), I("Coal", 4)),
R("Recipe_NORLAZO_GrillBatch_BatWing", "BatWingCooked_bal", 3, "grill", 2, I("BatWing_bal", 3), I("Coal", 5)),
R("Recipe_NORLAZO_GrillBatch_Bear", "CookedBjornMeat", 3, "grill", 1, I("BjornMeat", 3), I("Coal", 5)),
R("Recipe_NORLAZO_GrillBatch_Troll", "TrollMeatCooked_bal", 3, "grill", 1, I("TrollMeat_bal", 3), I("Coal", 6)),
R("Recipe_NORLAZO_GrillBatch_Wolf", "CookedWolfMeat", 3, "grill", 2, I("WolfMeat", 3), I("Coal", 5)),
R("Recipe_NORLAZO_GrillBatch_Goat", "GoatMeatCooked_bal", 3, "grill", 2, I("GoatMeat_bal", 3), I("Coal", 5)),
R("Recipe_NORLAZO_GrillBatch_Fenring", "FenringMeatCooked_bal", 3, "grill", 2, I("FenringMeat_bal", 3), I("Coal", 6)),
R("Recipe_NORLAZO_GrillBatch_Drake", "DrakeMeatCooked_bal", 3, "grill", 2, I("DrakeMeat_bal", 3), I("Coal", 6)),
R("Recipe_NORLAZO_GrillBatch_Steak", "SteakCooked_bal", 3, "grill", 2, I("RawSteak_bal", 3), I("Coal", 5)),
R("Recipe_NORLAZO_GrillBatch_Shark", "SharkMeatCooked_bal", 3, "grill", 2, I("SharkMeat_bal", 3), I("Coal", 6)),
R("Recipe_NORLAZO_GrillBatch_Crab", "CrabLegsCooked_bal", 3, "grill", 2, I("CrabLegs_bal", 3), I("Coal", 5)),
R("Recipe_NORLAZO_GrillBatch_Serpent", "SerpentMeatCooked", 3, "grill", 2, I("SerpentMeat", 3), I("Coal", 6)),
R("Recipe_NORLAZO_GrillBatch_Lox", "CookedLoxMeat", 3, "grill", 3, I("LoxMeat", 3), I("Coal", 6)),
R("Recipe_NORLAZO_GrillBatch_Chicken", "CookedChickenMeat", 3, "grill", 3, I("ChickenMeat", 3), I("Coal", 5)),
R("Recipe_NORLAZO_GrillBatch_Hare", "CookedHareMeat", 3, "grill", 3, I("HareMeat", 3), I("Coal", 6)),
R("Recipe_NORLAZO_GrillBatch_Seeker", "CookedBugMeat", 3, "grill", 3, I("BugMeat", 3), I("Coal", 6)),
R("Recipe_NORLAZO_GrillBatch_Asksvin", "CookedAsksvinMeat", 3, "grill", 3, I("AsksvinMeat", 3), I("Coal", 7)),
R("Recipe_NORLAZO_GrillBatch_Volture", "CookedVoltureMeat", 3, "grill", 3, I("VoltureMeat", 3), I("Coal", 6)),
R("Recipe_NORLAZO_GrillBatch_Moose", "CookedMooseMeat", 3, "grill", 3, I("MooseMeat", 3), I("Coal", 7)),
R("Recipe_NORLAZO_GrillBatch_Seal", "CookedSealBlubber", 3, "grill", 3, I("SealBlubber", 3), I("Coal", 7)),
R("Recipe_NORLAZO_GrillBatch_Bonemaw", "CookedBoneMawSerpentMeat", 3, "grill", 3, I("BoneMawSerpentMeat", 3), I("Coal", 7)),
R("Recipe_NORLAZO_GrillBatch_DragonRibs", "CookedDragonRibs_bal", 3, "grill", 3, I("RawDragonRibs_bal", 3), I("Coal", 7)),
R("Recipe_GreycapBroth_bal", "GreycapBroth_bal", 2, "cauldron", 1, I("GrayMushroom_bal", 3), I("Sage_bal", 2), I("GreydwarfEye", 3), I("Blueberries", 2)),
R("Recipe_TrollRootStew_bal", "TrollRootStew_bal", 2, "cauldron", 2, I("TrollMeatCooked_bal", 2), I("Bulion_bal", 1), I("Turnip", 2), I("Thistle", 1)),
R("Recipe_StuffedCabbage_bal", "StuffedCabbage_bal", 2, "cauldron", 2, I("MincedMeat_bal", 1), I("Cabbage_bal", 2), I("Bulion_bal", 1), I("Onion", 1)),
R("Recipe_HunterPatties_bal", "HunterPatties_bal", 3, "grill", 2, I("MincedMeat_bal", 1), I("MushroomYellow", 2), I("Onion", 1), I("PowderedSalt_bal", 1)),
R("Recipe_MountainMinceHash_bal", "MountainMinceHash_bal", 2, "grill", 2, I("MincedMeat_bal", 1), I("CookedEgg", 1), I("Cheese_bal", 1), I("Onion", 1)),
R("Recipe_PepperLoxSteak_bal", "PepperLoxSteak_bal", 2, "grill", 3, I("CookedLoxMeat", 2), I("PepperCorn_bal", 1), I("PowderedSalt_bal", 1), I("Cloudberry", 2)),
R("Recipe_SeekerMushroomStew_bal", "SeekerMushroomStew_bal", 2, "cauldron", 3, I("CookedBugMeat", 2), I("Bulion_bal", 1), I("MushroomJotunPuffs", 2), I("MushroomMagecap", 1)),
R("Recipe_BonemawChowder_bal", "BonemawChowder_bal", 2, "cauldron", 5, I("CookedBoneMawSerpentMeat", 2), I("Bulion_bal", 1), I("RedKelp_bal", 2), I("Poteitr", 2)),
R("Recipe_HabrokLiverPate_bal", "HabrokLiverPate_bal", 2, "foodtable", 2, I("HabrokLiver_bal", 2), I("Onion", 1), I("SpiceSet_bal", 1), I("Bread", 2)),
R("Recipe_CrowEggOmelette_bal", "CrowEggOmelette_bal", 2, "foodtable", 1, I("CrowEgg_bal", 2), I("Cheese_bal", 1), I("Mushroom", 2), I("Dandelion", 1)),
R("Recipe_ClamKelpSalad_bal", "ClamKelpSalad_bal", 2, "foodtable", 1, I("ClamMeat_bal", 2), I("RedKelp_bal", 2), I("AppleVinegar_bal", 1), I("CabbageLeaf_bal", 2)),
R("Recipe_BjornRootPotRoast_bal", "BjornRootPotRoast_bal", 2, "cauldron", 2, I("CookedBjornMeat", 2), I("Bulion_bal", 1), I("Turnip", 2), I("Carrot", 2)),
R("Recipe_BearberryBjornRoast_bal", "BearberryBjornRoast_bal", 2, "grill", 2, I("CookedBjornMeat", 2), I("Bearberry_bal", 2), I("PowderedSalt_bal", 1), I("Onion", 1)),
R("Recipe_TrollMushroomPie_bal", "TrollMushroomPieUncooked_bal", 2, "foodtable", 2, I("TrollMeatCooked_bal", 2), I("GrayMushroom_bal", 2), I("BarleyFlour", 2), I("Cheese_bal", 1)),
R("Recipe_MountainHunterStew_bal", "MountainHunterStew_bal", 2, "cauldron", 2, I("DrakeMeatCooked_bal", 1), I("GoatMeatCooked_bal", 1), I("Bulion_bal", 1), I("Onion", 2)),
R("Recipe_CrowRootPie_bal", "CrowRootPieUncooked_bal", 2, "foodtable", 2, I("CookedCrowMeat_bal", 2), I("Turnip", 2), I("Onion", 1), I("BarleyFlour", 2)),
R("Recipe_SharkKelpSteak_bal", "SharkKelpSteak_bal", 2, "grill", 2, I("SharkMeatCooked_bal", 2), I("RedKelp_bal", 2), I("PowderedSalt_bal", 1), I("AppleVinegar_bal", 1)),
R("Recipe_CrabCheeseBake_bal", "CrabCheeseBakeUncooked_bal", 2, "foodtable", 1, I("CrabLegsCooked_bal", 3), I("Cheese_bal", 1), I("Onion", 2), I("PowderedSalt_bal", 1)),
R("Recipe_DragonGlazedRibs_bal", "DragonGlazedRibs_bal", 2, "grill", 3, I("CookedDragonRibs_bal", 2), I("Honey", 2), I("SpiceSet_bal", 1), I("Vineberry", 1)),
R("Recipe_GoatCheeseRoast_bal", "GoatCheeseRoast_bal", 2, "grill", 2, I("GoatMeatCooked_bal", 2), I("Cheese_bal", 1), I("Sage_bal", 1), I("Onion", 1)),
R("Recipe_FenringSausage_bal", "FenringSausage_bal", 3, "grill", 2, I("FenringMeat_bal", 2), I("Entrails", 2), I("PowderedSalt_bal", 1), I("Onion", 1)),
L("ApplePieUncooked_bal", 2, "foodtable", 1, false, I("Apple_bal", 3), I("BarleyFlour", 2), I("Mugwort_bal", 2)),
L("AppleVinegar_bal", 3, "cauldron", 2, false, I("Apple_bal", 3), I("WaterJug_bal", 2), I("Dandelion", 2)),
L("AshlandCurry_bal", 3, "cauldron", 4, false, I("CookedVoltureMeat", 3), I("SpiceSet_bal", 2), I("Turnip", 3), I("Carrot", 5)),
L("Bandages_bal", 2, "shamantable", 1, false, I("StrawThread_bal", 3), I("Cattail_bal", 2), I("Dandelion", 2), I("BeeWax_bal", 1)),
L("BlackBerryJuiceBase_bal", 1, "cauldron", 1, false, I("Blackberries_bal", 4), I("Blueberries", 4), I("Mugwort_bal", 1), I("WaterJug_bal", 2)),
L("BloodfruitSoup_bal", 3, "cauldron", 4, false, I("Bloodfruit_bal", 5), I("MeadBase_Minor_bal", 1), I("Bulion_bal", 1), I("Bloodbag", 1)),
L("BloodyBearJerky_bal", 5, "grill", 1, false, I("BjornMeat", 3), I("Thistle", 2), I("Bloodbag", 1)),
L("BloodyCreamPie_bal", 3, "foodtable", 2, false, I("Bloodbag", 3), I("BarleyFlour", 3), I("Bloodfruit_bal", 5), I("Eyescream", 2)),
L("BloodyVial_bal", 2, "shamantable", 1, false, I("CorruptedEitr_bal", 3), I("GemChunks_bal", 3), I("SmallBloodSack_bal", 3), I("Sage_bal", 1)),
L("BlueberryPieUncooked_bal", 2, "foodtable", 1, false, I("Blueberries", 6), I("Bearberry_bal", 4), I("BarleyFlour", 3), I("Mugwort_bal", 2)),
L("Breakfast_bal", 2, "foodtable", 2, false, I("Oil_bal", 1), I("CookedEgg", 2), I("Sausages", 2), I("Bread", 1)),
L("Burger_bal", 2, "foodtable", 1, false, I("Cheese_bal", 1), I("SpicyBurger_bal", 3), I("BarleyFlour", 3), I("CabbageLeaf_bal", 5)),
L("CabbageSoup_bal", 4, "cauldron", 2, false, I("Bulion_bal", 2), I("Cabbage_bal", 3), I("Thistle", 1)),
L("CabbageWrapDrake_bal", 1, "cauldron", 2, false, I("DrakeMeatCooked_bal", 1), I("Onion", 1), I("Cabbage_bal", 1), I("PowderedSalt_bal", 1)),
L("CarrotCrowSalad_bal", 2, "foodtable", 1, false, I("CookedCrowMeat_bal", 1), I("Carrot", 2), I("AppleVinegar_bal", 1), I("Sage_bal", 1)),
L("CarrotFries_bal", 3, "grill", 1, false, I("Carrot", 5), I("CabbageLeaf_bal", 2), I("Oil_bal", 2)),
L("ChickenMarsala_bal", 2, "cauldron", 3, false, I("CookedChickenMeat", 2), I("SpiceSet_bal", 2), I("BarleyWine_bal", 1), I("MushroomInkcap_bal", 3)),
L("ChickenNuggets_bal", 3, "grill", 2, false, I("Oil_bal", 2), I("ChickenMeat", 2), I("ChickenEgg", 2), I("SpiceSet_bal", 2)),
L("CookedMeatScrap_bal", 2, "cauldron", 1, false, I("MeatScrap_bal", 3), I("BoneFragments", 1), I("WaterJug_bal", 1)),
L("Cotlet_bal", 3, "cauldron", 3, false, I("GoatMeatCooked_bal", 3), I("Turnip", 2), I("Darkbul_bal", 2), I("Carrot", 3)),
L("CrustedMeat_bal", 2, "grill", 3, false, I("RawCrowMeat_bal", 2), I("BarleyFlour", 2), I("Garlic_bal", 1), I("ChickenEgg", 1)),
L("DragonfireBarbecue_bal", 2, "grill", 3, false, I("Oil_bal", 2), I("RawDragonRibs_bal", 1), I("Bread", 2), I("SpiceSet_bal", 2)),
L("EitrPills_bal", 1, "shamantable", 4, false, I("Eitr", 2), I("GemChunks_bal", 1), I("Mint_bal", 1), I("GreydwarfEye", 7)),
L("FirstAidKit_bal", 2, "shamantable", 5, false, I("MedPack_bal", 1), I("Nettle_bal", 3), I("MushroomInkcap_bal", 3), I("MeadHealthMinor", 2)),
L("FishSkewer_bal", 2, "grill", 1, false, I("FishRaw", 2), I("CabbageLeaf_bal", 2), I("MushroomYellow", 2)),
L("FishWrapsUncooked_bal", 2, "foodtable", 1, false, I("FishCooked", 4), I("BarleyFlour", 5), I("Garlic_bal", 2)),
L("FruitPunchBase_bal", 1, "cauldron", 2, false, I("Apple_bal", 4), I("MeadBase_Minor_bal", 1), I("Blackberries_bal", 2), I("Mint_bal", 2)),
L("FruitSalad_bal", 3, "foodtable", 1, false, I("Apple_bal", 1), I("Blackberries_bal", 2), I("Blueberries", 3), I("Raspberry", 4)),
L("GoatStew_bal", 2, "cauldron", 2, false, I("GoatMeatCooked_bal", 1), I("Onion", 2), I("GrayMushroom_bal", 2), I("Bearberry_bal", 1)),
L("GrilledCheese_bal", 2, "grill", 2, false, I("Cheese_bal", 1), I("Honey", 1), I("PepperCorn_bal", 1)),
L("GrilledShrooms_bal", 3, "grill", 1, false, I("Darkbul_bal", 4), I("Dandelion", 1), I("Mushroom", 4), I("Oil_bal", 1)),
L("HappyMeal_bal", 1, "foodtable", 2, false, I("Burger_bal", 1), I("CarrotFries_bal", 1), I("ShocklateSmoothie", 1), I("Apple_bal", 1)),
L("HoneyGlazedApple_bal", 2, "cauldron", 1, false, I("Apple_bal", 2), I("Honey", 2)),
L("IceBerryPancake_bal", 2, "foodtable", 2, false, I("Iceberry_bal", 2), I("Nettle_bal", 2), I("WaterJug_bal", 1), I("Milk_bal", 2)),
L("KingsJam_bal", 4, "cauldron", 2, false, I("Blackberries_bal", 4), I("Honey", 3), I("BeeWax_bal", 1), I("Thistle", 1)),
L("Liverwurst_bal", 3, "grill", 1, false, I("TrollMeat_bal", 3), I("Entrails", 2), I("Thistle", 2), I("Sage_bal", 1)),
L("MagmaCoctailBase_bal", 1, "cauldron", 3, false, I("PepperCorn_bal", 3), I("SurtlingCore", 1), I("WaterJugEnchanted_bal", 1), I("Nettle_bal", 3)),
L("MagnaTarta_bal", 3, "foodtable", 2, false, I("BarleyFlour", 4), I("Bloodfruit_bal", 5), I("Raspberry", 4), I("Honey", 3)),
L("MeadBaseWhiteCheese_bal", 2, "foodtable", 1, false, I("Milk_bal", 3), I("AppleVinegar_bal", 2), I("Thistle", 1)),
L("MeadBase_Alc_AshlandsWine_bal", 2, "meadCauldron", 1, false, I("Raspberry", 8), I("Vineberry", 7), I("Bloodbag", 4), I("SulfurStone", 2)),
L("MeadBase_Alc_BarleyWine_bal", 2, "meadCauldron", 1, false, I("BarleySweetWort_bal", 2), I("MeadBase_Major_bal", 1), I("Cloudberry", 6), I("WaterJug_bal", 1)),
L("MeadBase_Alc_Cider_bal", 1, "meadCauldron", 1, false, I("Apple_bal", 8), I("Thistle", 4), I("Honey", 1), I("WaterJug_bal", 1)),
L("MeadBase_Alc_Moonshine_bal", 1, "meadCauldron", 2, false, I("BarleySweetWort_bal", 2), I("MeadBase_Major_bal", 1), I("SpiritDust_bal", 4), I("Wisp", 2)),
L("MeadBase_Alc_Tasty_bal", 2, "meadCauldron", 1, false, I("MeadBase_Minor_bal", 3), I("Thistle", 1), I("Dandelion", 1)),
L("MeatBalls_bal", 3, "cauldron", 2, false, I("MincedMeat_bal", 1), I("Onion", 1), I("Darkbul_bal", 1), I("RedKelp_bal", 1)),
L("MeatRoll_bal", 2, "grill", 2, false, I("BatWing_bal", 5), I("Cloudberry", 4), I("SpiceSet_bal", 1), I("GrilledCheese_bal", 1)),
L("MedPack_bal", 2, "shamantable", 3, false, I("Bandages_bal", 1), I("WaterJug_bal", 1), I("Sage_bal", 3), I("YewBark_bal", 2)),
L("MincedFenringStew_bal", 2, "cauldron", 2, false, I("FenringMeatCooked_bal", 2), I("Bulion_bal", 1), I("Bearberry_bal", 2), I("MushroomYellow", 1)),
L("NumbMeal_bal", 1, "workbench", 2, false, I("TrophyNeck", 1), I("Mushroom", 1), I("BoneFragments", 1), I("Dandelion", 1)),
L("RedStew_bal", 2, "cauldron", 2, false, I("CrabLegsCooked_bal", 5), I("Mushroom", 3), I("Turnip", 2), I("RedKelp_bal", 1)),
L("RoastedFish_bal", 3, "grill", 2, false, I("SharkMeat_bal", 2), I("Turnip", 2), I("Darkbul_bal", 2), I("RedKelp_bal", 1)),
L("RostedTrollBits_bal", 2, "grill", 1, false, I("TrollMeat_bal", 2), I("GrayMushroom_bal", 3), I("Sage_bal", 1)),
L("SeaFoodPlatter_bal", 1, "foodtable", 1, false, I("ClamMeat_bal", 3), I("CrabLegs_bal", 2), I("SerpentMeat", 1), I("FishRaw", 2)),
L("ShrededMeat_bal", 2, "grill", 2, false, I("Carrot", 1), I("ChickenMeat", 1), I("Turnip", 1), I("Onion", 1)),
L("SpicyBurger_bal", 4, "grill", 3, false, I("Oil_bal", 2), I("PepperCorn_bal", 1), I("PowderedSalt_bal", 1), I("MincedMeat_bal", 2)),
L("SpiecedDrakeChop_bal", 1, "grill", 2, false, I("DrakeMeat_bal", 1), I("Onion", 1), I("Mugwort_bal", 1), I("Oil_bal", 2)),
L("SpiritDust_bal", 3, "shamantable", 1, false, I("Stone", 1), I("Ectoplasm", 5), I("Sage_bal", 1), I("GemChunks_bal", 1)),
L("SurstrommingBase_bal", 1, "cauldron", 1, false, I("FishRaw", 5), I("Thistle", 3), I("Guck", 1), I("Oil_bal", 1)),
L("SwampSkause_bal", 3, "cauldron", 1, false, I("FishCooked", 4), I("Darkbul_bal", 3), I("Thistle", 3), I("WaterJug_bal", 2)),
L("TeaMint_bal", 3, "cauldron", 1, false, I("WaterJug_bal", 1), I("Mint_bal", 3), I("Dandelion", 2), I("Honey", 2)),
L("VegetablePuree_bal", 3, "cauldron", 2, false, I("Carrot", 8), I("Turnip", 4), I("Mugwort_bal", 2), I("WaterJug_bal", 3)),
L("VegetableSoup_bal", 2, "cauldron", 2, false, I("Bulion_bal", 1), I("MushroomYellow", 2), I("Mushroom", 2), I("GrayMushroom_bal", 2)),
L("VineBerryJuiceBase_bal", 1, "cauldron", 3, false, I("Vineberry", 7), I("Thistle", 3), I("Mint_bal", 1), I("Honey", 3)),
L("WaterJugEnchanted_bal", 4, "magetable", 2, false, I("WaterJug_bal", 4), I("Eitr", 1), I("Wisp", 1)),
L("WaterJug_bal", 3, "workbench", 2, false, I("WoodBucketWater_bal", 1), I("WaterJugEmpty_bal", 3)),
L("WinterStew_bal", 3, "cauldron", 3, false, I("Bread", 4), I("Bulion_bal", 4), I("CookedBoneMawSerpentMeat", 2), I("SpiceAshlands", 1))
        };
    }
}
