/*
 * Merges the route tables of four station kinds into one array and indexes that array twice, by
 * station prefab id and by input prefab id. Callers can then list the routes for a station, list
 * or describe the routes for an input, and test a prefab id against a fixed material-only set.
 * Static field initializers run in textual order before the static constructor, so RoutesInternal
 * is already filled when the constructor walks it to populate both dictionaries. After type
 * initialization, nothing in the class changes either index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Brivovel.Building
{
    /// <summary>
    /// Central index of production conversion routes, looked up by station or input prefab.
    /// </summary>
    internal static class ProductionConversionCatalog
    {
        /// <summary>
        /// Built once by BuildRoutes; its order fixes the order of every per-station list and every
        /// per-input list.
        /// </summary>
        private static readonly ProductionConversionRoute[] RoutesInternal = BuildRoutes();
        /// <summary>
        /// The ordinal comparer makes lookups exact and case-sensitive: "Smelter" would not find
        /// the "smelter" routes.
        /// </summary>
        private static readonly Dictionary<string, List<ProductionConversionRoute>> RoutesByStation =
            new Dictionary<string, List<ProductionConversionRoute>>(StringComparer.Ordinal);
        private static readonly Dictionary<string, List<ProductionConversionRoute>> RoutesByInput =
            new Dictionary<string, List<ProductionConversionRoute>>(StringComparer.Ordinal);
        /// <summary>
        /// Read only through IsMaterialOnly and MaterialOnlyPrefabIds; membership is exact and
        /// case-sensitive.
        /// </summary>
        private static readonly HashSet<string> MaterialOnlyIds = new HashSet<string>(StringComparer.Ordinal)
        {
            "MeadBase_Tonic_bal", "MeadBase_Draught_bal", "MeadBase_Flask_bal",
            "MeadBaseHasty", "MeadBaseStrength", "MeadBaseSwimmer", "MeadBaseTamer",
            "MeadBaseBugRepellent", "MeadBaseBzerker", "MeadBaseBladeWard_bal",
            "MeadBaseSkyFall_bal", "MeadBaseStoneSkin_bal", "MeadBaseStealth_bal",
            "MeadBase_Minor_bal", "MeadBase_Medium_bal", "MeadBase_Major_bal",
            "RawMeadBase_Minor_bal", "RawMeadBase_Medium_bal", "RawMeadBase_Major_bal",
            "RawMeadBase_Tonic_bal", "RawMeadBase_Draught_bal", "RawMeadBase_Flask_bal",
            "VitalBinderRaw_bal", "VitalBinder_bal", "ElementalExtractRaw_bal", "ElementalExtract_bal",
            "BulionBase_bal", "BarleyMalt_bal", "BarleySweetWort_bal",
            "MeatScrap_bal", "MincedMeat_bal", "SpiceSet_bal",
            "FishWrapsUncooked_bal", "ApplePieUncooked_bal", "BlueberryPieUncooked_bal",
            "TrollMushroomPieUncooked_bal", "CrowRootPieUncooked_bal", "CrabCheeseBakeUncooked_bal",
            "PerfectFishWrapsUncooked_bal", "PerfectApplePieUncooked_bal", "PerfectBlueberryPieUncooked_bal",
            "PerfectTrollMushroomPieUncooked_bal", "PerfectCrowRootPieUncooked_bal", "PerfectCrabCheeseBakeUncooked_bal",
            "PerfectLoxPieUncooked_bal", "PerfectMeatPlatterUncooked_bal", "PerfectHoneyGlazedChickenUncooked_bal",
            "PerfectMisthareSupremeUncooked_bal", "PerfectPiquantPieUncooked_bal",
            "PerfectOvenPancakeUncooked_bal", "PerfectBreadDough_bal", "PerfectFishAndBreadUncooked_bal",
            "PerfectMagicallyStuffedShroomUncooked_bal", "PerfectRoastedCrustPieUncooked_bal",
            "MeadBaseWhiteCheese_bal", "SurstrommingBase_bal", "WaxedCheeseBase_bal",
            "PerfectMeadBaseWhiteCheese_bal", "PerfectWaxedCheeseBase_bal",
            "MeadBase_Alc_Cider_bal", "MeadBase_Alc_Tasty_bal", "MeadBase_Alc_BarleyWine_bal",
            "MeadBase_Alc_AshlandsWine_bal", "MeadBase_Alc_Moonshine_bal",
            "BlackBerryJuiceBase_bal", "FruitPunchBase_bal", "VineBerryJuiceBase_bal", "MagmaCoctailBase_bal",
            "PerfectBlackBerryJuiceBase_bal", "PerfectFruitPunchBase_bal",
            "PerfectVineBerryJuiceBase_bal", "PerfectMagmaCoctailBase_bal",
            "OilBase_bal", "PerfectOilBase_bal", "PaintBucket_bal"
        };

        /// <summary>
        /// Each route is filed under its station id and under its input id. A null id would make
        /// TryGetValue in AddRoute throw, and during static construction that surfaces as a
        /// TypeInitializationException.
        /// </summary>
        static ProductionConversionCatalog()
        {
            for (int i = 0; i < RoutesInternal.Length; i++)
            {
                ProductionConversionRoute route = RoutesInternal[i];
                AddRoute(RoutesByStation, route.StationPrefabId, route);
                AddRoute(RoutesByInput, route.InputPrefabId, route);
            }
        }

        /// <summary>
        /// Exposes the catalog's own array instance rather than a copy.
        /// </summary>
        internal static ProductionConversionRoute[] Routes => RoutesInternal;
        internal static IEnumerable<string> MaterialOnlyPrefabIds => MaterialOnlyIds;

        internal static IEnumerable<ProductionConversionRoute> GetRoutesForStation(string stationPrefabId)
        {
            // Null or empty ids short-circuit to an empty result, because a Dictionary lookup
            // throws on a null key.
            if (string.IsNullOrEmpty(stationPrefabId))
                return Array.Empty<ProductionConversionRoute>();
            // Returns the indexed list itself; an unknown id yields an empty array, never null.
            return RoutesByStation.TryGetValue(stationPrefabId, out var list)
                ? list
                : Array.Empty<ProductionConversionRoute>();
        }

        internal static IEnumerable<ProductionConversionRoute> GetRoutesForInput(string inputPrefabId)
        {
            if (string.IsNullOrEmpty(inputPrefabId))
                return Array.Empty<ProductionConversionRoute>();
            return RoutesByInput.TryGetValue(inputPrefabId, out var list)
                ? list
                : Array.Empty<ProductionConversionRoute>();
        }

        internal static bool IsMaterialOnly(string prefabId)
        {
            return !string.IsNullOrEmpty(prefabId) && MaterialOnlyIds.Contains(prefabId);
        }

        internal static string DescribeTargets(string inputPrefabId)
        {
            // An unknown, null or empty input yields an empty string rather than null.
            if (string.IsNullOrEmpty(inputPrefabId) || !RoutesByInput.TryGetValue(inputPrefabId, out List<ProductionConversionRoute> routes))
                return string.Empty;

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < routes.Count; i++)
            {
                // Segments are joined with " | ". For CopperOre, which is listed at both smelter
                // and blastfurnace, the smelter segment comes before the blastfurnace one, and
                // each segment reads like "smelter -> Copper xN", where N is that route's
                // OutputAmount.
                if (i > 0)
                    sb.Append(" | ");
                ProductionConversionRoute route = routes[i];
                sb.Append(route.StationPrefabId).Append(" -> ").Append(route.OutputPrefabId).Append(" x").Append(route.OutputAmount);
                // The time suffix appears only for a positive ProcessTimeSeconds: 30 appends " @
                // 30s", while 0 appends nothing.
                if (route.ProcessTimeSeconds > 0)
                    sb.Append(" @ ").Append(route.ProcessTimeSeconds).Append('s');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Concatenates the tables in a fixed order and removes no duplicates, so a route repeated
        /// across tables would appear twice in every lookup that reaches it.
        /// </summary>
        private static ProductionConversionRoute[] BuildRoutes()
        {
            List<ProductionConversionRoute> all = new List<ProductionConversionRoute>();
            // Smelter-style production
            all.AddRange(SmelterConversions.Routes);
            
            // Fermenter-style production
            all.AddRange(FermenterConversions.Routes);
            
            // CookingStation-style production
            all.AddRange(CookingStationConversions.Routes);
            
            // BrivovelConverter-style production
            all.AddRange(BrivovelConverterConversions.Routes);
            
            return all.ToArray();
        }

        private static void AddRoute(
            Dictionary<string, List<ProductionConversionRoute>> map,
            string key,
            ProductionConversionRoute route)
        {
            // The first route for a key creates that key's list, and later routes are appended, so
            // a station's routes keep their array order.
            if (!map.TryGetValue(key, out List<ProductionConversionRoute> list))
            {
                list = new List<ProductionConversionRoute>();
                map.Add(key, list);
            }

            list.Add(route);
        }
    }
}
