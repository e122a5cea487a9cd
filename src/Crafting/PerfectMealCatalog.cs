/*
 * Holds static lists of item prefab ids eligible for perfect quality and answers membership
 * queries on them. When the type initialises, direct craft outputs and the inputs of prepared
 * conversions become hash sets. CanRollPerfectAtCraft accepts either kind.
 * EnumerateAllPerfectSourceIds yields every id from both lists, including conversion outputs, once
 * each. Each conversion row also carries its station, conversion kind, output amount, process time
 * and fuel cost.
 */
using System.Collections.Generic;
using Brivovel.Building;

namespace Brivovel.Crafting
{
    /// <summary>
    /// Meals that may roll perfect quality when crafted directly, and the prepared-item conversions
    /// at ovens, fermenters and the oil press whose inputs may roll perfect quality at craft.
    /// </summary>
    internal static class PerfectMealCatalog
    {
        /// <summary>
        /// Immutable row of the conversion table; every field is set only through the constructor.
        /// </summary>
        internal sealed class PreparedConversion
        {
            internal readonly string StationPrefabId;
            internal readonly ProductionConversionKind Kind;
            internal readonly string InputPrefabId;
            internal readonly string OutputPrefabId;
            /// <summary>
            /// In the table, oven rows use 1, fermenter rows 2 and oil press rows 4.
            /// </summary>
            internal readonly int OutputAmount;
            /// <summary>
            /// Zero for the fermenter rows and 180 for the oil press rows.
            /// </summary>
            internal readonly int ProcessTimeSeconds;
            /// <summary>
            /// Zero for the oil press rows and 1 for every other row.
            /// </summary>
            internal readonly int FuelCost;

            internal PreparedConversion(string stationPrefabId, ProductionConversionKind kind, string inputPrefabId, string outputPrefabId, int outputAmount, int processTimeSeconds, int fuelCost)
            {
                StationPrefabId = stationPrefabId;
                Kind = kind;
                InputPrefabId = inputPrefabId;
                OutputPrefabId = outputPrefabId;
                OutputAmount = outputAmount;
                ProcessTimeSeconds = processTimeSeconds;
                FuelCost = fuelCost;
            }
        }

        /// <summary>
        /// Source of the Direct set. Most ids end in "_bal", while the last row uses names without
        /// that suffix.
        /// </summary>
        internal static readonly string[] DirectCraftOutputs =
        {
            "OilBase_bal","RatDinner_bal","PrincesJam_bal","MarinatedNeckTail_bal","MarinatedBoarMeat_bal","MarinatedDeerMeat_bal","MarinatedCrowMeat_bal","MarinatedBearMeat_bal","MarinatedTrollMeat_bal","HoneyGlazedSausages_bal","MarinatedWolfMeat_bal","MarinatedDrakeMeat_bal",
            "GreycapBroth_bal","TrollRootStew_bal","StuffedCabbage_bal","HunterPatties_bal","MountainMinceHash_bal","PepperLoxSteak_bal","SeekerMushroomStew_bal","BonemawChowder_bal","HabrokLiverPate_bal","CrowEggOmelette_bal","ClamKelpSalad_bal","BjornRootPotRoast_bal","BearberryBjornRoast_bal","MountainHunterStew_bal","SharkKelpSteak_bal","DragonGlazedRibs_bal","GoatCheeseRoast_bal","FenringSausage_bal","AshlandCurry_bal","BloodfruitSoup_bal",
            "BloodyBearJerky_bal","BloodyCreamPie_bal","Breakfast_bal","Burger_bal","CabbageSoup_bal","CabbageWrapDrake_bal","CarrotCrowSalad_bal","CarrotFries_bal","ChickenMarsala_bal","ChickenNuggets_bal","Cotlet_bal","CrustedMeat_bal","DragonfireBarbecue_bal","FishSkewer_bal","FruitSalad_bal","GoatStew_bal","GrilledCheese_bal","GrilledShrooms_bal","HappyMeal_bal","HoneyGlazedApple_bal","IceBerryPancake_bal","KingsJam_bal","Liverwurst_bal",
            "MagnaTarta_bal","MeatBalls_bal","MeatRoll_bal","MincedFenringStew_bal","NumbMeal_bal","RedStew_bal","RoastedFish_bal","RostedTrollBits_bal","SeaFoodPlatter_bal","ShrededMeat_bal","SpiecedDrakeChop_bal","SwampSkause_bal","TeaMint_bal","VegetablePuree_bal","VegetableSoup_bal","WinterStew_bal",
            "MinceMeatSauce","DeerStew","WolfMeatSkewer","SeekerAspic","FierySvinstew","MashedMeat","MeatballsMashedPoteitr","PulledBear","Salad","MushroomOmelette","SealSoup","FishSoup","MarinatedGreens"
        };

        /// <summary>
        /// All three ids also appear as inputs in PreparedConversions.
        /// </summary>
        internal static readonly string[] GeneratedPreparedBaseIds = { "TrollMushroomPieUncooked_bal", "CrowRootPieUncooked_bal", "CrabCheeseBakeUncooked_bal" };

        /// <summary>
        /// Only InputPrefabId feeds the craft-time checks; output ids are reached only through
        /// EnumerateAllPerfectSourceIds.
        /// </summary>
        internal static readonly PreparedConversion[] PreparedConversions =
        {
            P("piece_oven", ProductionConversionKind.CookingStation, "FishWrapsUncooked_bal", "FishWraps", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "ApplePieUncooked_bal", "ApplePie_bal", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "BlueberryPieUncooked_bal", "BlueberryPie_bal", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "TrollMushroomPieUncooked_bal", "TrollMushroomPie_bal", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "CrowRootPieUncooked_bal", "CrowRootPie_bal", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "CrabCheeseBakeUncooked_bal", "CrabCheeseBake_bal", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "LoxPieUncooked", "LoxPie", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "MeatPlatterUncooked", "MeatPlatter", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "HoneyGlazedChickenUncooked", "HoneyGlazedChicken", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "MisthareSupremeUncooked", "MisthareSupreme", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "PiquantPieUncooked", "PiquantPie", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "OvenPancakeUncooked", "OvenPancake", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "BreadDough", "Bread", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "FishAndBreadUncooked", "FishAndBread", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "MagicallyStuffedShroomUncooked", "MagicallyStuffedShroom", 1, 50, 1),
            P("piece_oven", ProductionConversionKind.CookingStation, "RoastedCrustPieUncooked", "RoastedCrustPie", 1, 50, 1),
            P("fermenter", ProductionConversionKind.Fermenter, "MeadBaseWhiteCheese_bal", "WhiteCheese_bal", 2, 0, 1),
            P("fermenter", ProductionConversionKind.Fermenter, "WaxedCheeseBase_bal", "Cheese_bal", 2, 0, 1),
            P("oilpress_bal", ProductionConversionKind.BrivovelConverter, "BlackBerryJuiceBase_bal", "BlackBerryJuice_bal", 4, 180, 0),
            P("oilpress_bal", ProductionConversionKind.BrivovelConverter, "FruitPunchBase_bal", "FruitPunch_bal", 4, 180, 0),
            P("oilpress_bal", ProductionConversionKind.BrivovelConverter, "VineBerryJuiceBase_bal", "VineBerryJuice_bal", 4, 180, 0),
            P("oilpress_bal", ProductionConversionKind.BrivovelConverter, "MagmaCoctailBase_bal", "MagmaCoctail_bal", 4, 180, 0)
        };

        private static readonly HashSet<string> Direct = new HashSet<string>(DirectCraftOutputs);
        /// <summary>
        /// Static initializers run in textual order, so this must stay below PreparedConversions;
        /// if it were declared above, BuildPreparedInputs would read a null array and throw.
        /// </summary>
        private static readonly HashSet<string> PreparedInputs = BuildPreparedInputs();

        private static HashSet<string> BuildPreparedInputs()
        {
            HashSet<string> result = new HashSet<string>();
            // Duplicate inputs collapse into a single set entry.
            for (int i = 0; i < PreparedConversions.Length; i++) result.Add(PreparedConversions[i].InputPrefabId);
            return result;
        }

        /// <summary>
        /// Shorthand so each table row fits on one line; arguments map one-to-one onto the
        /// constructor.
        /// </summary>
        private static PreparedConversion P(string station, ProductionConversionKind kind, string input, string output, int amount, int seconds, int fuel)
        {
            return new PreparedConversion(station, kind, input, output, amount, seconds, fuel);
        }

        internal static bool IsDirectCraftOutput(string prefabId)
        {
            // Null and empty ids return false instead of reaching the set.
            return !string.IsNullOrEmpty(prefabId) && Direct.Contains(prefabId);
        }

        internal static bool IsPreparedCraftInput(string prefabId)
        {
            return !string.IsNullOrEmpty(prefabId) && PreparedInputs.Contains(prefabId);
        }

        /// <summary>
        /// Inputs qualify but conversion outputs do not: "BreadDough" returns true and "Bread"
        /// returns false.
        /// </summary>
        internal static bool CanRollPerfectAtCraft(string prefabId)
        {
            return IsDirectCraftOutput(prefabId) || IsPreparedCraftInput(prefabId);
        }

        /// <summary>
        /// Lazily yields direct outputs first, then each conversion's input followed by its output.
        /// A new ordinal set is used on every call, so repeated ids such as shared outputs are
        /// yielded once per enumeration.
        /// </summary>
        internal static IEnumerable<string> EnumerateAllPerfectSourceIds()
        {
            HashSet<string> seen = new HashSet<string>(System.StringComparer.Ordinal);
            for (int i = 0; i < DirectCraftOutputs.Length; i++) if (seen.Add(DirectCraftOutputs[i])) yield return DirectCraftOutputs[i];
            for (int i = 0; i < PreparedConversions.Length; i++)
            {
                PreparedConversion r = PreparedConversions[i];
                if (seen.Add(r.InputPrefabId)) yield return r.InputPrefabId;
                if (seen.Add(r.OutputPrefabId)) yield return r.OutputPrefabId;
            }
        }
    }
}
