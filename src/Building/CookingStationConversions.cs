/*
 * Lists the food conversions for four cooking stations as one flat array of
 * ProductionConversionRoute rows, each naming a station prefab, an input prefab and the prefab it
 * becomes. Every row uses the CookingStation kind and passes outputAmount 1 plus a process time,
 * and leaves fuelCost at its default of 1. Rows are grouped by station. The same input can appear
 * under several stations with different times, so a row is identified by station and input
 * together. Only the piece_oven rows set requireExactPrefabs.
 */
namespace Brivovel.Building
{
    /// <summary>
    /// Holds nothing but Routes, which is built once during static initialization of the class.
    /// Every route in the table is constructed at that point, before the field is first read.
    /// </summary>
    internal static class CookingStationConversions
    {
        /// <summary>
        /// The sixth argument becomes ProcessTimeSeconds. For example, piece_cookingstation gives
        /// RawSteak_bal 30, while piece_cookingstation_iron and piece_singleIronRack_bal give it
        /// 20. The last fourteen piece_singleIronRack_bal rows repeat the fourteen
        /// piece_cookingstation_iron rows input for input with the same times, and its first nine
        /// add inputs listed for no other station, so a time changed in one of those two groups may
        /// need the same change in the other. Every oven row uses 50. readonly keeps the field from
        /// being reassigned, but array elements can still be replaced.
        /// </summary>
        internal static readonly ProductionConversionRoute[] Routes =
        {
            new ProductionConversionRoute("piece_cookingstation", ProductionConversionKind.CookingStation, "BatWing_bal", "BatWingCooked_bal", 1, 25),
            new ProductionConversionRoute("piece_cookingstation", ProductionConversionKind.CookingStation, "GoatMeat_bal", "GoatMeatCooked_bal", 1, 40),
            new ProductionConversionRoute("piece_cookingstation", ProductionConversionKind.CookingStation, "RawCrowMeat_bal", "CookedCrowMeat_bal", 1, 30),
            new ProductionConversionRoute("piece_cookingstation", ProductionConversionKind.CookingStation, "RawSteak_bal", "SteakCooked_bal", 1, 30),
            new ProductionConversionRoute("piece_cookingstation", ProductionConversionKind.CookingStation, "SharkMeat_bal", "SharkMeatCooked_bal", 1, 35),
            new ProductionConversionRoute("piece_cookingstation", ProductionConversionKind.CookingStation, "CrabLegs_bal", "CrabLegsCooked_bal", 1, 30),
            new ProductionConversionRoute("piece_cookingstation", ProductionConversionKind.CookingStation, "TrollMeat_bal", "TrollMeatCooked_bal", 1, 60),
            new ProductionConversionRoute("piece_cookingstation", ProductionConversionKind.CookingStation, "BjornMeat", "CookedBjornMeat", 1, 45),

            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "CrabLegs_bal", "CrabLegsCooked_bal", 1, 25),
            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "SharkMeat_bal", "SharkMeatCooked_bal", 1, 30),
            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "FenringMeat_bal", "FenringMeatCooked_bal", 1, 60),
            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "RawCrowMeat_bal", "CookedCrowMeat_bal", 1, 30),
            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "RawSteak_bal", "SteakCooked_bal", 1, 20),
            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "BatWing_bal", "BatWingCooked_bal", 1, 20),
            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "GoatMeat_bal", "GoatMeatCooked_bal", 1, 35),
            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "DrakeMeat_bal", "DrakeMeatCooked_bal", 1, 30),
            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "TrollMeat_bal", "TrollMeatCooked_bal", 1, 60),
            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "BjornMeat", "CookedBjornMeat", 1, 40),
            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "MooseMeat", "CookedMooseMeat", 1, 55),
            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "SealBlubber", "CookedSealBlubber", 1, 45),
            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "BoneMawSerpentMeat", "CookedBoneMawSerpentMeat", 1, 65),
            new ProductionConversionRoute("piece_cookingstation_iron", ProductionConversionKind.CookingStation, "RawDragonRibs_bal", "CookedDragonRibs_bal", 1, 70),

            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "RawMeat", "CookedMeat", 1, 25),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "NeckTail", "NeckTailGrilled", 1, 25),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "FishRaw", "FishCooked", 1, 25),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "SerpentMeat", "SerpentMeatCooked", 1, 60),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "LoxMeat", "CookedLoxMeat", 1, 60),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "HareMeat", "CookedHareMeat", 1, 60),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "ChickenMeat", "CookedChickenMeat", 1, 25),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "AsksvinMeat", "CookedAsksvinMeat", 1, 60),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "VoltureMeat", "CookedVoltureMeat", 1, 25),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "CrabLegs_bal", "CrabLegsCooked_bal", 1, 25),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "SharkMeat_bal", "SharkMeatCooked_bal", 1, 30),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "FenringMeat_bal", "FenringMeatCooked_bal", 1, 60),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "RawCrowMeat_bal", "CookedCrowMeat_bal", 1, 30),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "RawSteak_bal", "SteakCooked_bal", 1, 20),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "BatWing_bal", "BatWingCooked_bal", 1, 20),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "GoatMeat_bal", "GoatMeatCooked_bal", 1, 35),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "DrakeMeat_bal", "DrakeMeatCooked_bal", 1, 30),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "TrollMeat_bal", "TrollMeatCooked_bal", 1, 60),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "BjornMeat", "CookedBjornMeat", 1, 40),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "MooseMeat", "CookedMooseMeat", 1, 55),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "SealBlubber", "CookedSealBlubber", 1, 45),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "BoneMawSerpentMeat", "CookedBoneMawSerpentMeat", 1, 65),
            new ProductionConversionRoute("piece_singleIronRack_bal", ProductionConversionKind.CookingStation, "RawDragonRibs_bal", "CookedDragonRibs_bal", 1, 70),

            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "FishWrapsUncooked_bal", "FishWraps", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "ApplePieUncooked_bal", "ApplePie_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "BlueberryPieUncooked_bal", "BlueberryPie_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "TrollMushroomPieUncooked_bal", "TrollMushroomPie_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "CrowRootPieUncooked_bal", "CrowRootPie_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "CrabCheeseBakeUncooked_bal", "CrabCheeseBake_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectFishWrapsUncooked_bal", "PerfectFishWraps_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectApplePieUncooked_bal", "PerfectApplePie_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectBlueberryPieUncooked_bal", "PerfectBlueberryPie_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectTrollMushroomPieUncooked_bal", "PerfectTrollMushroomPie_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectCrowRootPieUncooked_bal", "PerfectCrowRootPie_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectCrabCheeseBakeUncooked_bal", "PerfectCrabCheeseBake_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectLoxPieUncooked_bal", "PerfectLoxPie_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectMeatPlatterUncooked_bal", "PerfectMeatPlatter_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectHoneyGlazedChickenUncooked_bal", "PerfectHoneyGlazedChicken_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectMisthareSupremeUncooked_bal", "PerfectMisthareSupreme_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectPiquantPieUncooked_bal", "PerfectPiquantPie_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectOvenPancakeUncooked_bal", "PerfectOvenPancake_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectBreadDough_bal", "PerfectBread_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectFishAndBreadUncooked_bal", "PerfectFishAndBread_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectMagicallyStuffedShroomUncooked_bal", "PerfectMagicallyStuffedShroom_bal", 1, 50, requireExactPrefabs: true),
            new ProductionConversionRoute("piece_oven", ProductionConversionKind.CookingStation, "PerfectRoastedCrustPieUncooked_bal", "PerfectRoastedCrustPie_bal", 1, 50, requireExactPrefabs: true),
        };
    }
}
