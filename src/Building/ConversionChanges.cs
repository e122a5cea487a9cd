/*
 * Adjusts the production stations in the prefab list: their capacities, timings and tooltips, and
 * the input-to-output conversion entries on their Smelter, Fermenter, CookingStation,
 * BrivovelConverter, Beehive, Incinerator and wisp components. Prepare points both lookup lists at
 * one prefab list and builds an ordinal name cache. ApplySingle then sends each station prefab to
 * its edit method. Most edit methods tune the station and then call ApplyProductionRoutes, which
 * reads ProductionConversionCatalog and passes each route through addConversion to a per-component
 * helper that resolves item names and adds or updates entries. ReconcileConverters runs the
 * BrivovelConverter routes again and logs how many catalogue routes ended up bound on each
 * station.
 */
using System.Collections.Generic;
using System;
using Brivovel.Core.Assets;
using Brivovel.Core.Diagnostics;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using System.Linq;
using Object = UnityEngine.Object;
using Brivovel.Core.Runtime;
using Brivovel.Components;

namespace Brivovel.Building
{
    public class ConversionChanges
    {
        /// <summary>
        /// Both buildPieces and items point at the same list, so FindBuildPiece and FindItem search
        /// the same prefabs and share one cache.
        /// </summary>
        internal void Prepare(List<GameObject> allPrefabs)
        {
            buildPieces = allPrefabs;
            items = allPrefabs;
            RebuildPrefabCache(allPrefabs);
        }

        /// <summary>
        /// Returns without touching the existing lists or cache when given null. Otherwise it
        /// replaces them through Prepare before it looks up any station.
        /// </summary>
        internal void ReconcileConverters(List<GameObject> scenePrefabs)
        {
            if (scenePrefabs == null) return;
            Prepare(scenePrefabs);

            // These stations all use BrivovelConverter, so their catalogue routes can be checked
            // after installation.
            string[] stations = {
                "piece_sawmill_bal", "piece_leatherRack_bal", "StoneboundKiln_bal",
                "Boiler_bal", "oilpress_bal"
            };

            for (int i = 0; i < stations.Length; i++)
            {
                string stationId = stations[i];
                // A station that is missing or has no BrivovelConverter is logged and skipped, and
                // the remaining stations are still checked.
                GameObject station = FindBuildPiece(stationId);
                BrivovelConverter converter = station != null ? station.GetComponent<BrivovelConverter>() : null;
                if (converter == null)
                {
                    ModLog.WarningOnce("production-converter-unbound:" + stationId,
                        "Production station has no BrivovelConverter: " + stationId);
                    continue;
                }

                // Routes are applied before counting so the tally reflects what this pass added.
                // Repeating the call adds no duplicates, because BrivovelConversion returns early
                // when a complete entry for the input already exists.
                ApplyProductionRoutes(station, stationId);
                // expected counts the converter routes whose input and output both resolve to
                // ItemDrop prefabs. bound counts how many of those inputs have a complete entry on
                // the converter. Routes of other kinds are not counted at all.
                int expected = 0;
                int bound = 0;
                int itemRoutesUnavailable = 0;
                foreach (ProductionConversionRoute route in ProductionConversionCatalog.GetRoutesForStation(stationId))
                {
                    if (route.Kind != ProductionConversionKind.BrivovelConverter) continue;
                    // A route with an unresolvable item can never be bound, so it is counted on
                    // its own and left out of expected. Example: with four converter routes and
                    // one missing output, unresolved is 1 and expected is 3.
                    if (!HasExactItem(route.InputPrefabId) || !HasExactItem(route.OutputPrefabId))
                    {
                        itemRoutesUnavailable++;
                        continue;
                    }
                    expected++;
                    if (HasConverterInput(converter, route.InputPrefabId)) bound++;
                }

                // Zero expected routes is reported as incomplete even though bound equals
                // expected, since a station with nothing resolvable is treated as misconfigured.
                // Example: bound 2 of expected 3 logs "bound=2/3" with a warning, while 3 of 3
                // gives only a diagnostic line.
                if (bound != expected || expected == 0)
                    ModLog.WarningOnce("production-converter-incomplete:" + stationId,
                        "Incomplete converter routes: " + stationId + " bound=" + bound + "/" + expected
                        + " available; unresolved-item-routes=" + itemRoutesUnavailable
                        + ". Check ObjectDB/ZNetScene item registration and prefab IDs.");
                else
                    ModLog.DiagnosticInfo("Production", "Converter routes: " + stationId
                        + " bound=" + bound + "/" + expected + ", unavailable=" + itemRoutesUnavailable + ".");
            }
        }

        private static bool HasConverterInput(BrivovelConverter converter, string inputId)
        {
            // Entries with a null m_to are not counted as bound. This matches the rule
            // BrivovelConversion uses to decide whether an input already exists.
            if (converter == null || converter.m_conversion == null) return false;
            // Matches on the name of the from item's GameObject with ordinal comparison, so case
            // differences count as a different input.
            foreach (BrivovelConverter.ItemConversion conversion in converter.m_conversion)
                if (conversion != null && conversion.m_from != null && conversion.m_to != null
                    && string.Equals(conversion.m_from.gameObject.name, inputId, StringComparison.Ordinal))
                    return true;
            return false;
        }

        /// <summary>
        /// The lists are replaced with empty ones rather than set to null. FindItem therefore skips
        /// its ZNetScene branch, and every lookup returns null until Prepare supplies a new list.
        /// </summary>
        internal void ResetRuntimeState()
        {
            buildPieces = new List<GameObject>();
            items = new List<GameObject>();
            prefabCache.Clear();
        }

        /// <summary>
        /// Dispatches on the prefab name and hands the edit method the component taken from the
        /// context. Because a component is passed in, the edit method skips its own prefab lookup.
        /// Names not listed are ignored.
        /// </summary>
        internal void ApplySingle(PrefabEditContext context)
        {
            if (context == null || context.Prefab == null) return;

            switch (context.Name)
            {
                case "piece_leatherRack_bal": editLeatherRack(context.Get<BrivovelConverter>()); break;
                case "eitrrefinery": editRefinery(context.Get<Smelter>()); break;
                case "distillery_bal": editDistillery(context.Get<Smelter>()); break;
                case "Boiler_bal": editBoiler(context.Get<BrivovelConverter>()); break;
                case "AgingBarrel_bal": editDvergerFermenter(context.Get<Fermenter>()); break;
                case "composter_bal": editComposter(context.Get<Smelter>()); break;
                case "smelter": editSmelter(context.Get<Smelter>()); break;
                case "blastfurnace": editFurnace(context.Get<Smelter>()); break;
                case "piece_sawmill_bal": editSawMill(context.Get<BrivovelConverter>()); break;
                case "StoneboundKiln_bal": editStoneboundKiln(context.Get<BrivovelConverter>()); break;
                case "fermenter": editFermenter(context.Get<Fermenter>()); break;
                case "piece_oven": editOven(context.Get<CookingStation>()); break;
                case "piece_cookingstation": editCooking(context.Get<CookingStation>()); break;
                case "piece_cookingstation_iron": editIronCooking(context.Get<CookingStation>()); break;
                case "piece_singleIronRack_bal": editSmallIronCooking(context.Get<CookingStation>()); break;
                case "piece_spinningwheel": editWheel(context.Get<Smelter>()); break;
                case "piece_sapcollector": editSap(context.Get<SapCollector>()); break;
                case "windmill": editWindmill(context.Get<Smelter>()); break;
                case "charcoal_kiln": editKiln(context.Get<Smelter>()); break;
                case "oilpress_bal": editPress(context.Get<BrivovelConverter>()); break;
                case "piece_beehive": editBeehive(context.Get<Beehive>()); break;
                // The wisp lure's spawner may sit on a child object, so the child search is used
                // when the context has none on the root.
                case "piece_wisplure": WispConversion.Apply(context.Get<WispSpawner>() ?? context.Prefab.GetComponentInChildren<WispSpawner>()); break;
                case "incinerator": editIncinerator(context.Get<Incinerator>()); break;
            }
        }

        // ════════════════════════════════════════════════════════════════
        // PREFAB CACHE & HELPERS
        // ════════════════════════════════════════════════════════════════

        private readonly Dictionary<string, GameObject> prefabCache = new(StringComparer.Ordinal);

        /// <summary>
        /// With a null source the cache is left empty, and FindPrefabCachedOrFallback then relies
        /// only on its fallback list.
        /// </summary>
        private void RebuildPrefabCache(List<GameObject> source)
        {
            prefabCache.Clear();
            if (source == null) return;

            for (int i = 0; i < source.Count; i++)
            {
                GameObject prefab = source[i];
                // Nameless or null entries are skipped because they cannot be looked up by name.
                if (prefab == null || string.IsNullOrEmpty(prefab.name)) continue;
                // First registry occurrence wins. Ordinal name comparison avoids
                // accidental case-insensitive or culture-dependent lookup drift.
                if (!prefabCache.ContainsKey(prefab.name))
                    prefabCache.Add(prefab.name, prefab);
            }
        }

        /// <summary>
        /// Trims the name first, so " Coal " and "Coal" resolve alike. Null, empty or
        /// whitespace-only names return null.
        /// </summary>
        private GameObject FindPrefabCachedOrFallback(string name, List<GameObject> fallbackList)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            string normalizedName = name.Trim();

            if (prefabCache.TryGetValue(normalizedName, out GameObject cached))
            {
                // A cached object that Unity reports as null, or whose name no longer matches its
                // key, is dropped so the list search below can find a current one.
                if (cached != null && cached.name == normalizedName) return cached;
                prefabCache.Remove(normalizedName);
            }

            if (fallbackList == null) return null;
            // The linear search returns the first match in list order, in line with the first-wins
            // rule used when the cache is built. A hit is stored back so the next lookup is a
            // dictionary hit.
            GameObject fallback = fallbackList.Find(x => x != null && x.name == normalizedName);
            if (fallback != null)
            {
                prefabCache[normalizedName] = fallback;
            }
            return fallback;
        }

        private GameObject FindBuildPiece(string name)
        {
            return FindPrefabCachedOrFallback(name, buildPieces);
        }

        private GameObject FindItem(string name)
        {
            // Only when items is null does it read the live ZNetScene prefab list. The cache is
            // rebuilt from that list only if it is empty, so entries cached earlier are kept.
            if (items == null)
            {
                items = ZNetScene.instance?.m_prefabs;
                if (items != null && prefabCache.Count == 0) RebuildPrefabCache(items);
            }

            if (items == null)
            {
                ModLog.Error("Items list is null while looking for " + name);
                return null;
            }

            GameObject found = FindPrefabCachedOrFallback(name, items);
            if (found != null) return found;

            // A miss is recorded and logged here, which is why conversion helpers that resolve
            // through FindItem report every missing name they meet.
            MissingItemFallbackRegistry.Record(name, "ProductionConversion");
            ModLog.WarningOnce("production-item-missing:" + name,
                "RalneZo: production item unresolved; affected conversion is skipped: " + name);
            return null;
        }

        /// <summary>
        /// Unlike FindItem, this check neither records nor logs a miss. It also demands an
        /// ItemDrop, so a prefab that exists but is not an item counts as absent.
        /// </summary>
        private bool HasExactItem(string name)
        {
            GameObject found = FindPrefabCachedOrFallback(name, items);
            return found != null && found.GetComponent<ItemDrop>() != null;
        }

        /// <summary>
        /// Removes conversions by resolved input prefab name, null-safe through malformed entries.
        /// </summary>
        private void removeConversionFromSmelter(string fromItem, List<Smelter.ItemConversion> list)
        {
            // Besides entries whose input matches, the predicate also removes any entry with a
            // null link anywhere in the chain from the entry to its drop prefab.
            if (list == null || list.Count == 0) return;

            list.RemoveAll(x =>
                x == null ||
                x.m_from == null ||
                x.m_from.m_itemData == null ||
                x.m_from.m_itemData.m_dropPrefab == null ||
                x.m_from.m_itemData.m_dropPrefab.name == fromItem
            );
        }

        /// <summary>
        /// Matches on the input's m_itemData.m_dropPrefab name, while BrivovelConversion and
        /// HasConverterInput compare the name of m_from's GameObject. Entries with a broken chain
        /// are removed as well as the listed inputs.
        /// </summary>
        private void removeConversionsFromBrivovel(BrivovelConverter converter, params string[] fromItems)
        {
            if (converter == null || converter.m_conversion == null || converter.m_conversion.Count == 0 || fromItems == null || fromItems.Length == 0) return;
            // A HashSet keeps each check at one lookup however many inputs are passed. Duplicate
            // names in the arguments collapse harmlessly.
            HashSet<string> managedInputs = new HashSet<string>(fromItems, StringComparer.Ordinal);
            converter.m_conversion.RemoveAll(x =>
                x == null ||
                x.m_from == null ||
                x.m_from.m_itemData == null ||
                x.m_from.m_itemData.m_dropPrefab == null ||
                managedInputs.Contains(x.m_from.m_itemData.m_dropPrefab.name)
            );
        }

        private void removeConversionsFromFermenter(Fermenter fermenter, params string[] fromItems)
        {
            // Same removal rule as the BrivovelConverter variant, applied to the fermenter's own
            // conversion list.
            if (fermenter == null || fermenter.m_conversion == null || fermenter.m_conversion.Count == 0 || fromItems == null || fromItems.Length == 0) return;
            HashSet<string> managedInputs = new HashSet<string>(fromItems, StringComparer.Ordinal);
            fermenter.m_conversion.RemoveAll(x =>
                x == null ||
                x.m_from == null ||
                x.m_from.m_itemData == null ||
                x.m_from.m_itemData.m_dropPrefab == null ||
                managedInputs.Contains(x.m_from.m_itemData.m_dropPrefab.name)
            );
        }

        /// <summary>
        /// m_recover is always true. The item is resolved through FindItem, so a missing name is
        /// recorded and logged there before GetComponent is reached.
        /// </summary>
        private Piece.Requirement createReq(string name, int amount, int amountPerLevel)
        {
            Piece.Requirement req = new Piece.Requirement();
            req.m_recover = true;
            ItemDrop item = FindItem(name).GetComponent<ItemDrop>();
            req.m_resItem = item;
            req.m_amount = amount;
            req.m_amountPerLevel = amountPerLevel;
            return req;
        }
        /// <summary>
        /// Both lists start empty rather than null, so FindItem only falls back to ZNetScene after
        /// one of them has been set to null.
        /// </summary>
        private List<GameObject> buildPieces = new();
        private List<GameObject> items = new();

        public void editLeatherRack(BrivovelConverter leatherRack = null)
        {
            // The prefab lookup is done only when no component was passed in, which is the case
            // when the method is called outside ApplySingle.
            if (buildPieces != null && leatherRack == null)
            {
                GameObject prefab = FindBuildPiece("piece_leatherRack_bal");
                leatherRack = prefab.GetComponent<BrivovelConverter>();
            }
            if (leatherRack.m_conversion == null) leatherRack.m_conversion = new List<BrivovelConverter.ItemConversion>();
            // Catalogued inputs are removed first because BrivovelConversion keeps any existing
            // entry for an input. Removing them lets the catalogue values replace the earlier
            // ones.
            removeConversionsFromBrivovel(leatherRack, "NeckSkin_bal", "DeerHide", "BoarHide_bal", "BjornHide", "TrollHide", "DrakeSkin_bal", "WolfPelt", "LoxPelt", "AskHide");
            ApplyProductionRoutes(leatherRack.gameObject, "piece_leatherRack_bal");
        }

        /// <summary>
        /// Capacities are raised only when they are exactly 20, so any other value is left as it
        /// is. A second call sees 60 and changes nothing, while the time and stack flag are set
        /// every time.
        /// </summary>
        public void editRefinery(Smelter refinery = null)
        {
            if (buildPieces != null && refinery == null)
            {
                GameObject prefab = FindBuildPiece("eitrrefinery");
                refinery = prefab.GetComponent<Smelter>();
            }
            if (refinery.m_maxFuel == 20)
            {
                refinery.m_maxFuel = 60;
            }
            if (refinery.m_maxOre == 20)
            {
                refinery.m_maxOre = 60;
            }
            refinery.m_secPerProduct = 60;
            refinery.m_spawnStack = true;
            if (refinery.m_conversion == null) refinery.m_conversion = new List<Smelter.ItemConversion>();
            ApplyProductionRoutes(refinery.gameObject, "eitrrefinery");
        }

        /// <summary>
        /// Unlike the conditional edits elsewhere, every field here is overwritten regardless of
        /// its current value.
        /// </summary>
        public void editDistillery(Smelter distillery = null)
        {
            if (distillery == null)
            {
                GameObject prefab = FindBuildPiece("distillery_bal");
                distillery = prefab != null ? prefab.GetComponent<Smelter>() : null;
            }
            if (distillery == null) return;
            distillery.m_maxOre = 5;
            distillery.m_maxFuel = 15;
            distillery.m_fuelPerProduct = 3;
            distillery.m_spawnStack = true;
            distillery.m_secPerProduct = 300;
            if (distillery.m_conversion == null) distillery.m_conversion = new List<Smelter.ItemConversion>();
            ApplyProductionRoutes(distillery.gameObject, "distillery_bal");
        }

        public void editBoiler(BrivovelConverter boiler = null)
        {
            if (boiler == null)
            {
                GameObject prefab = FindBuildPiece("Boiler_bal");
                boiler = prefab != null ? prefab.GetComponent<BrivovelConverter>() : null;
            }
            // The warning covers both a missing prefab and a prefab without the component, because
            // both leave boiler null.
            if (boiler == null)
            {
                ModLog.WarningOnce("norlazo-boiler-converter-missing", "Boiler_bal has no BrivovelConverter after installer pass; boiler conversions cannot be applied.");
                return;
            }
            if (boiler.m_conversion == null) boiler.m_conversion = new List<BrivovelConverter.ItemConversion>();
            ApplyProductionRoutes(boiler.gameObject, "Boiler_bal");
        }

        public void editDvergerFermenter(Fermenter fermenter = null)
        {
            if (fermenter == null)
            {
                GameObject prefab = FindBuildPiece("AgingBarrel_bal");
                fermenter = prefab != null ? prefab.GetComponent<Fermenter>() : null;
            }
            if (fermenter == null) return;
            // Set unconditionally. Routes for this barrel are then added or updated through
            // FermenterConversion.
            fermenter.m_fermentationDuration = 1600;
            ApplyProductionRoutes(fermenter.gameObject, "AgingBarrel_bal");
        }

        public void editComposter(Smelter composter = null)
        {
            if (buildPieces != null && composter == null)
            {
                GameObject prefab = FindBuildPiece("composter_bal");
                composter = prefab != null ? prefab.GetComponent<Smelter>() : null;
            }
            if (composter == null) return;
            // When either custom item cannot be resolved, the conversion list is still emptied, so
            // the composter ends up with no conversions rather than keeping its previous ones.
            if (!HasExactItem("CompostBundle_bal") || !HasExactItem("EnrichedSoil_bal"))
            {
                ModLog.Warning("Composter conversion skipped: CompostBundle_bal or EnrichedSoil_bal is unavailable.");
                composter.m_conversion = new List<Smelter.ItemConversion>();
                return;
            }
            // The list is replaced before the routes are applied, so the catalogue becomes the
            // only source of this composter's conversions.
            composter.m_conversion = new List<Smelter.ItemConversion>();
            ApplyProductionRoutes(composter.gameObject, "composter_bal");
        }

        public void editSmelter(Smelter smelter = null)
        {
            if (buildPieces != null && smelter == null)
            {
                GameObject prefab = FindBuildPiece("smelter");
                smelter = prefab.GetComponent<Smelter>();
            }
            // Each value changes only from one exact starting number: fuel 20 to 45, ore 10 to 15,
            // seconds 30 to 40 and fuel per product 2 to 3. Repeating the call has no further
            // effect.
            if (smelter.m_maxFuel == 20)
            {
                smelter.m_maxFuel = 45;
            }
            if (smelter.m_maxOre == 10)
            {
                smelter.m_maxOre = 15;
            }
            if (smelter.m_secPerProduct == 30f)
            {
                smelter.m_secPerProduct = 40f;
            }
            if (smelter.m_fuelPerProduct == 2)
            {
                smelter.m_fuelPerProduct = 3;
            }
            if (smelter.m_conversion == null)
            {
                smelter.m_conversion = new List<Smelter.ItemConversion>();
            }
            // SmelterConversion leaves any existing entry for an input untouched. Removing the
            // scrap inputs first means only catalogue routes can add entries for them back.
            removeConversionFromSmelter("IronScrap", smelter.m_conversion);
            removeConversionFromSmelter("CopperScrap", smelter.m_conversion);
            removeConversionFromSmelter("BronzeScrap", smelter.m_conversion);
            ApplyProductionRoutes(smelter.gameObject, "smelter");
        }

        public void editFurnace(Smelter furnace = null)
        {
            if (buildPieces != null && furnace == null)
            {
                GameObject prefab = FindBuildPiece("blastfurnace");
                furnace = prefab.GetComponent<Smelter>();
            }
            // Exact-value checks as in editSmelter: fuel 20 to 60, ore 10 to 30, seconds 30 to 20.
            if (furnace.m_maxFuel == 20)
            {
                furnace.m_maxFuel = 60;
            }
            if (furnace.m_maxOre == 10)
            {
                furnace.m_maxOre = 30;
            }
            if (furnace.m_secPerProduct == 30f)
            {
                furnace.m_secPerProduct = 20f;
            }
            if (furnace.m_conversion == null)
            {
                furnace.m_conversion = new List<Smelter.ItemConversion>();
            }
            // Removed before routing for the same reason as the scrap inputs in editSmelter.
            removeConversionFromSmelter("BlackMetalScrap", furnace.m_conversion);
            ApplyProductionRoutes(furnace.gameObject, "blastfurnace");
        }

        public void editSawMill(BrivovelConverter sawmill = null)
        {
            if (buildPieces != null && sawmill == null)
            {
                GameObject prefab = FindBuildPiece("piece_sawmill_bal");
                sawmill = prefab.GetComponent<BrivovelConverter>();
            }
            if (sawmill.m_conversion == null) sawmill.m_conversion = new List<BrivovelConverter.ItemConversion>();
            // BrivovelConversion keeps the first complete entry for an input, so these wood inputs
            // are cleared first to let the catalogue values replace the earlier ones.
            removeConversionsFromBrivovel(sawmill, "RoundLog", "FineWood", "ElderBark", "YewBark_bal", "WillowBark_bal", "HardWood_bal", "YggdrasilWood", "Blackwood");
            ApplyProductionRoutes(sawmill.gameObject, "piece_sawmill_bal");
        }

        public void editStoneboundKiln(BrivovelConverter kiln = null)
        {
            if (buildPieces != null && kiln == null)
            {
                GameObject prefab = FindBuildPiece("StoneboundKiln_bal");
                kiln = prefab.GetComponent<BrivovelConverter>();
            }
            // Only the tooltip token changes here. Conversions come solely from the catalogue
            // routes.
            kiln.m_addOreTooltip = "$piece_smelter_add";
            ApplyProductionRoutes(kiln.gameObject, "StoneboundKiln_bal");
        }

        public void editFermenter(Fermenter fermenter = null)
        {
            if (buildPieces != null && fermenter == null)
            {
                GameObject prefab = FindBuildPiece("fermenter");
                fermenter = prefab != null ? prefab.GetComponent<Fermenter>() : null;
            }
            if (fermenter == null) return;
            fermenter.m_fermentationDuration = 1800;
            // FermenterConversion already overwrites matching entries, so this removal matters for
            // mead bases the catalogue does not list. Those end up with no entry at all.
            removeConversionsFromFermenter(fermenter, "MeadBaseHasty", "MeadBaseStrength", "MeadBaseSwimmer", "MeadBaseTamer", "MeadBaseBugRepellent", "MeadBaseBzerker");
            ApplyProductionRoutes(fermenter.gameObject, "fermenter");
        }

        public void editOven(CookingStation oven = null)
        {
            if (buildPieces != null && oven == null)
            {
                GameObject prefab = FindBuildPiece("piece_oven");
                oven = prefab.GetComponent<CookingStation>();
            }
            // Routes are applied whether or not the list existed, because CookingConversion also
            // creates a null list itself.
            if (oven.m_conversion == null)
            {
                oven.m_conversion = new List<CookingStation.ItemConversion>();
            }
            ApplyProductionRoutes(oven.gameObject, "piece_oven");
        }

        public void editCooking(CookingStation cookingStation = null)
        {
            if (buildPieces != null && cookingStation == null)
            {
                GameObject prefab = FindBuildPiece("piece_cookingstation");
                cookingStation = prefab.GetComponent<CookingStation>();
            }
            ApplyProductionRoutes(cookingStation.gameObject, "piece_cookingstation");
        }

        public void editIronCooking(CookingStation cookingStation = null)
        {
            if (buildPieces != null && cookingStation == null)
            {
                GameObject prefab = FindBuildPiece("piece_cookingstation_iron");
                cookingStation = prefab.GetComponent<CookingStation>();
            }
            ApplyProductionRoutes(cookingStation.gameObject, "piece_cookingstation_iron");
        }

        public void editSmallIronCooking(CookingStation cookingStation = null)
        {
            if (buildPieces != null && cookingStation == null)
            {
                GameObject prefab = FindBuildPiece("piece_singleIronRack_bal");
                cookingStation = prefab.GetComponent<CookingStation>();
            }
            // Coal is resolved through FindItem, so a missing Coal prefab is recorded and logged
            // before GetComponent is called.
            cookingStation.m_overCookedItem = FindItem("Coal").GetComponent<ItemDrop>();
            ApplyProductionRoutes(cookingStation.gameObject, "piece_singleIronRack_bal");
        }

        public void editWheel(Smelter wheel = null)
        {
            if (buildPieces != null && wheel == null)
            {
                GameObject prefab = FindBuildPiece("piece_spinningwheel");
                wheel = prefab.GetComponent<Smelter>();
            }
            // Ore capacity goes from 40 to 80 and the time from 30 to 25, each only from those
            // exact values.
            if (wheel.m_maxOre == 40) 
            {
                wheel.m_maxOre = 80;
            }
            if(wheel.m_secPerProduct == 30f) 
            {
                wheel.m_secPerProduct = 25f;
            }
            ApplyProductionRoutes(wheel.gameObject, "piece_spinningwheel");
        }
        /// <summary>
        /// Only the collection rate and capacity are tuned, from 60 to 90 seconds per unit and from
        /// 10 to 30 units. No routes are applied to the sap collector.
        /// </summary>
        public void editSap(SapCollector sap = null)
        {
            if (buildPieces != null && sap == null)
            {
                GameObject prefab = FindBuildPiece("piece_sapcollector");
                sap = prefab.GetComponent<SapCollector>();
            }
            if (sap.m_secPerUnit == 60) 
            {
                sap.m_secPerUnit = 90;
            }
            if(sap.m_maxLevel == 10) 
            {
                sap.m_maxLevel = 30;
            }
        }
        public void editWindmill(Smelter windmill = null)
        {
            if (buildPieces != null && windmill == null)
            {
                GameObject prefab = FindBuildPiece("windmill");
                windmill = prefab.GetComponent<Smelter>();
            }
            // The stat changes run before the item check below, so they apply even when the salt
            // route is skipped.
            if(windmill.m_maxOre == 50)
            {
                windmill.m_maxOre = 60;
            }
            if(windmill.m_secPerProduct == 10)
            {
                windmill.m_secPerProduct = 15;
            }
            // Without both salt items the method returns silently after the tuning, leaving the
            // windmill's conversions as they were.
            if (!HasExactItem("SaltCrystal_bal") || !HasExactItem("PowderedSalt_bal")) return;
            ApplyProductionRoutes(windmill.gameObject, "windmill");
        }
        public void editKiln(Smelter kiln = null)
        {
            if (buildPieces != null && kiln == null)
            {
                GameObject prefab = FindBuildPiece("charcoal_kiln");
                kiln = prefab.GetComponent<Smelter>();
            }
            // Ore capacity doubles from exactly 25 to 50, and the time per product drops from
            // exactly 15 to 10.
            if(kiln.m_maxOre == 25)
            {
                kiln.m_maxOre = 50;
            }
            if(kiln.m_secPerProduct == 15)
            {
                kiln.m_secPerProduct = 10;
            }
            kiln.m_addOreTooltip = "$piece_smelter_add";
            ApplyProductionRoutes(kiln.gameObject, "charcoal_kiln");
        }

        public void editPress(BrivovelConverter press = null)
        {
            if (buildPieces != null && press == null)
            {
                GameObject prefab = FindBuildPiece("oilpress_bal");
                press = prefab != null ? prefab.GetComponent<BrivovelConverter>() : null;
            }
            // The warning covers both a missing prefab and a prefab without a BrivovelConverter.
            if (press == null)
            {
                ModLog.WarningOnce("oilpress-missing-brivovelconverter", "RalneZo: Oil Press has no BrivovelConverter after installer pass; Oil Press production routes were skipped.");
                return;
            }
            if (press.m_conversion == null) press.m_conversion = new List<BrivovelConverter.ItemConversion>();
            ApplyProductionRoutes(press.gameObject, "oilpress_bal");
        }

        private void editBeehive(Beehive beehive = null)
        {
            if (beehive == null)
            {
                GameObject prefab = FindBuildPiece("piece_beehive");
                beehive = prefab != null ? prefab.GetComponent<Beehive>() : null;
            }
            if (beehive == null) return;
            // The honeycomb prefab is looked up without FindItem, so a miss is neither recorded
            // nor logged here. It may be null when passed on.
            GameObject honeyCombPrefab = FindPrefabCachedOrFallback("HoneyComb_bal", items);
            BeehiveConversion.Apply(beehive, honeyCombPrefab);
        }

        private void editIncinerator(Incinerator incinerator = null)
        {
            if (buildPieces != null && incinerator == null)
            {
                GameObject prefab = FindBuildPiece("incinerator");
                incinerator = prefab != null ? prefab.GetComponent<Incinerator>() : null;
            }
            if (incinerator == null) return;

            if (incinerator.m_conversions == null)
                incinerator.m_conversions = new List<Incinerator.IncineratorConversion>();

            // Both outputs are looked up silently. If either is missing, the method logs one
            // warning and leaves the existing incinerator conversions unchanged.
            GameObject coalPrefab = FindPrefabCachedOrFallback("Coal", items);
            GameObject coalPowderPrefab = FindPrefabCachedOrFallback("CoalPowder_bal", items);
            ItemDrop vanillaCoal = coalPrefab != null ? coalPrefab.GetComponent<ItemDrop>() : null;
            ItemDrop brivovelCoalPowder = coalPowderPrefab != null ? coalPowderPrefab.GetComponent<ItemDrop>() : null;
            if (vanillaCoal == null || brivovelCoalPowder == null)
            {
                ModLog.Warning("Incinerator NORLAZO conversion rebuild skipped: Coal or CoalPowder_bal is unavailable.");
                return;
            }

            // Two groups are built: coal powder with priority 2 for the listed exceptions, and
            // plain coal with priority 0 for every other item. Each group accepts any one of its
            // listed ingredients.
            Incinerator.IncineratorConversion coalPowderConversion = new Incinerator.IncineratorConversion
            {
                m_requireOnlyOneIngredient = true,
                m_priority = 2,
                m_requirements = new List<Incinerator.Requirement>(),
                m_result = brivovelCoalPowder
            };
            Incinerator.IncineratorConversion coalConversion = new Incinerator.IncineratorConversion
            {
                m_requireOnlyOneIngredient = true,
                m_priority = 0,
                m_requirements = new List<Incinerator.Requirement>(),
                m_result = vanillaCoal
            };

            int excluded = 0;
            // Candidates come from AssetRegistry.Items rather than the prefab list, and only
            // entries with an ItemDrop are added.
            IReadOnlyList<GameObject> registeredItems = AssetRegistry.Items;
            for (int index = 0; index < registeredItems.Count; index++)
            {
                GameObject item = registeredItems[index];
                if (item == null || string.IsNullOrEmpty(item.name)) continue;
                string itemId = item.name;
                // Excluded ids are skipped before anything else, so the coal powder item is never
                // listed as an input to either group.
                if (IncineratorExcludedIds.Contains(itemId))
                {
                    excluded++;
                    continue;
                }
                ItemDrop drop = item.GetComponent<ItemDrop>();
                if (drop == null) continue;

                // Exception items always need one unit and go only to the coal powder group.
                // Example: Straw_bal becomes a requirement of amount 1 there.
                if (IncineratorCoalPowderExceptions.Contains(itemId))
                {
                    coalPowderConversion.m_requirements.Add(new Incinerator.Requirement
                    {
                        m_amount = 1,
                        m_resItem = drop
                    });
                    continue;
                }

                int amount;
                // A missing override, or one of zero or less, falls back to 1. Example:
                // ArrowBone_bal needs 20 units for one coal, and an unlisted item needs 1.
                if (!IncineratorCoalAmountOverrides.TryGetValue(itemId, out amount) || amount <= 0) amount = 1;
                coalConversion.m_requirements.Add(new Incinerator.Requirement
                {
                    m_amount = amount,
                    m_resItem = drop
                });
            }

            // Only non-empty groups are appended. They are added after any conversions already on
            // the incinerator.
            if (coalPowderConversion.m_requirements.Count > 0) incinerator.m_conversions.Add(coalPowderConversion);
            if (coalConversion.m_requirements.Count > 0) incinerator.m_conversions.Add(coalConversion);
            ModLog.DiagnosticInfo("Production", "Incinerator NORLAZO item conversions prepared: coal=" + coalConversion.m_requirements.Count
                + ", coalPowder=" + coalPowderConversion.m_requirements.Count + ", excluded=" + excluded + ".");
        }

        /// <summary>
        /// The defaults apply only when a caller leaves arguments out. ApplyProductionRoutes always
        /// passes the route's values for the kinds that use them.
        /// </summary>
        private void addConversion(GameObject source, string nameIn, string nameOut,
            ConversionType type, int time = 0, int amount = 5, int cost = 1)
        {
            switch (type)
            {
                // Smelter entries hold only from and to, so time, amount and cost are not used for
                // this type.
                case ConversionType.smelter:
                    SmelterConversion(source, nameIn, nameOut);
                    break;
                // Only the amount reaches FermenterConversion. The time passed for fermenter
                // routes is not used.
                case ConversionType.fermenter:
                    FermenterConversion(source, nameIn, nameOut, amount);
                    break;
                case ConversionType.cooking:
                    CookingConversion(source, nameIn, nameOut, time);
                    break;
                case ConversionType.brivovelConverter:
                    BrivovelConversion(source, nameIn, nameOut, amount, cost, time);
                    break;
            }
        }

        private void BrivovelConversion(GameObject source, string nameIn, string nameOut, int amount = 1, int cost = 1, int time = 0)
        {
            BrivovelConverter converter = source != null ? source.GetComponent<BrivovelConverter>() : null;
            if (converter == null) return;
            if (converter.m_conversion == null) converter.m_conversion = new List<BrivovelConverter.ItemConversion>();
            // An input that already has a complete entry is left unchanged and nothing is
            // resolved, so calling twice adds no duplicate and keeps the first values.
            for (int i = 0; i < converter.m_conversion.Count; i++)
            {
                BrivovelConverter.ItemConversion existing = converter.m_conversion[i];
                if (existing != null && existing.m_from != null && existing.m_to != null && string.Equals(existing.m_from.gameObject.name, nameIn, StringComparison.Ordinal)) return;
            }
            GameObject fromPrefab = FindItem(nameIn);
            GameObject toPrefab = FindItem(nameOut);
            ItemDrop from = fromPrefab != null ? fromPrefab.GetComponent<ItemDrop>() : null;
            ItemDrop to = toPrefab != null ? toPrefab.GetComponent<ItemDrop>() : null;
            // If either item fails to resolve, nothing is removed or added. FindItem has already
            // recorded the miss.
            if (from == null || to == null) return;
            // Incomplete entries for this input, those with a null output, are cleared before the
            // new entry is added. Example: an entry with from RoundLog and a null to is replaced
            // by one with the catalogue output, amount, fuel cost and time.
            converter.m_conversion.RemoveAll(existing =>
                existing != null &&
                existing.m_from != null &&
                existing.m_to == null &&
                string.Equals(existing.m_from.gameObject.name, nameIn, StringComparison.Ordinal));
            converter.m_conversion.Add(new BrivovelConverter.ItemConversion
            {
                m_from = from,
                m_to = to,
                m_count = amount,
                m_fuelCost = cost,
                m_secPerProduct = time
            });
        }

        private void SmelterConversion(GameObject source, string nameIn, string nameOut)
        {
            Smelter smelter = source != null ? source.GetComponent<Smelter>() : null;
            if (smelter == null) return;
            if (smelter.m_conversion == null) smelter.m_conversion = new List<Smelter.ItemConversion>();

            // This check runs before any lookup, so inputs that are already present cause no
            // FindItem warnings and keep their existing outputs.
            for (int i = 0; i < smelter.m_conversion.Count; i++)
            {
                Smelter.ItemConversion existing = smelter.m_conversion[i];
                if (existing != null &&
                    existing.m_from != null &&
                    existing.m_from.m_itemData != null &&
                    existing.m_from.m_itemData.m_dropPrefab != null &&
                    existing.m_from.m_itemData.m_dropPrefab.name == nameIn)
                {
                    return;
                }
            }

            GameObject fromPrefab = FindItem(nameIn);
            GameObject toPrefab = FindItem(nameOut);
            ItemDrop from = fromPrefab != null ? fromPrefab.GetComponent<ItemDrop>() : null;
            ItemDrop to = toPrefab != null ? toPrefab.GetComponent<ItemDrop>() : null;
            if (from == null || to == null) return;

            smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = from, m_to = to });
        }

        private void FermenterConversion(GameObject source, string nameIn, string nameOut, int amount = 1)
        {
            Fermenter fermenter = source != null ? source.GetComponent<Fermenter>() : null;
            if (fermenter == null) return;
            if (fermenter.m_conversion == null) fermenter.m_conversion = new List<Fermenter.ItemConversion>();

            // The items are resolved before searching, because a matching entry is updated in
            // place instead of causing an early return.
            GameObject fromPrefab = FindItem(nameIn);
            GameObject toPrefab = FindItem(nameOut);
            ItemDrop from = fromPrefab != null ? fromPrefab.GetComponent<ItemDrop>() : null;
            ItemDrop to = toPrefab != null ? toPrefab.GetComponent<ItemDrop>() : null;
            if (from == null || to == null) return;

            for (int i = 0; i < fermenter.m_conversion.Count; i++)
            {
                Fermenter.ItemConversion existing = fermenter.m_conversion[i];
                if (existing != null &&
                    existing.m_from != null &&
                    existing.m_from.m_itemData != null &&
                    existing.m_from.m_itemData.m_dropPrefab != null &&
                    existing.m_from.m_itemData.m_dropPrefab.name == nameIn)
                {
                    // Only the first entry with this input is rewritten with the new from, to and
                    // produced amount. The method then returns without adding another.
                    existing.m_from = from;
                    existing.m_to = to;
                    existing.m_producedItems = amount;
                    return;
                }
            }

            fermenter.m_conversion.Add(new Fermenter.ItemConversion
            {
                m_from = from,
                m_to = to,
                m_producedItems = amount
            });
        }

        /// <summary>
        /// The default of 25 applies only to direct calls. addConversion always passes its own
        /// time, which is 0 unless a route supplies one.
        /// </summary>
        private void CookingConversion(GameObject source, string nameIn, string nameOut, int time = 25)
        {
            CookingStation cookingStation = source != null ? source.GetComponent<CookingStation>() : null;
            if (cookingStation == null) return;
            if (cookingStation.m_conversion == null) cookingStation.m_conversion = new List<CookingStation.ItemConversion>();

            // An existing entry for the input is kept with its old output and cook time, as in
            // SmelterConversion.
            for (int i = 0; i < cookingStation.m_conversion.Count; i++)
            {
                CookingStation.ItemConversion existing = cookingStation.m_conversion[i];
                if (existing != null &&
                    existing.m_from != null &&
                    existing.m_from.m_itemData != null &&
                    existing.m_from.m_itemData.m_dropPrefab != null &&
                    existing.m_from.m_itemData.m_dropPrefab.name == nameIn)
                {
                    return;
                }
            }

            GameObject fromPrefab = FindItem(nameIn);
            GameObject toPrefab = FindItem(nameOut);
            ItemDrop from = fromPrefab != null ? fromPrefab.GetComponent<ItemDrop>() : null;
            ItemDrop to = toPrefab != null ? toPrefab.GetComponent<ItemDrop>() : null;
            if (from == null || to == null) return;

            cookingStation.m_conversion.Add(new CookingStation.ItemConversion
            {
                m_from = from,
                m_to = to,
                m_cookTime = time
            });
        }

        /// <summary>
        /// Every edit method with routes funnels through here, and so does ReconcileConverters. The
        /// route kind selects the helper, and the helper also decides which component the entry
        /// goes on.
        /// </summary>
        private void ApplyProductionRoutes(GameObject station, string stationPrefabId)
        {
            if (station == null || string.IsNullOrEmpty(stationPrefabId)) return;
            foreach (ProductionConversionRoute route in ProductionConversionCatalog.GetRoutesForStation(stationPrefabId))
            {
                // Routes that require exact prefabs are skipped silently when an item is missing.
                // Other routes go on to the helpers, where FindItem records and logs any miss.
                if (route.RequireExactPrefabs
                    && (!HasExactItem(route.InputPrefabId) || !HasExactItem(route.OutputPrefabId)))
                    continue;
                switch (route.Kind)
                {
                    case ProductionConversionKind.Smelter:
                        addConversion(station, route.InputPrefabId, route.OutputPrefabId, ConversionType.smelter);
                        break;
                    case ProductionConversionKind.Fermenter:
                        addConversion(station, route.InputPrefabId, route.OutputPrefabId, ConversionType.fermenter, route.ProcessTimeSeconds, route.OutputAmount);
                        break;
                    case ProductionConversionKind.CookingStation:
                        addConversion(station, route.InputPrefabId, route.OutputPrefabId, ConversionType.cooking, route.ProcessTimeSeconds);
                        break;
                    case ProductionConversionKind.BrivovelConverter:
                        addConversion(station, route.InputPrefabId, route.OutputPrefabId, ConversionType.brivovelConverter, route.ProcessTimeSeconds, route.OutputAmount, route.FuelCost);
                        break;
                }
            }
        }

        /// <summary>
        /// Items whose burning yields coal powder instead of coal. Matching is ordinal, so ids must
        /// match exactly, including case.
        /// </summary>
        private static readonly HashSet<string> IncineratorCoalPowderExceptions = new(StringComparer.Ordinal)
        {
            "WillowSeeds_bal",
            "WillowBark_bal",
            "YewBark_bal",
            "WoodNails_bal",
            "WaterLilySeeds_bal",
            "SwampTreeSeeds_bal",
            "Straw_bal",
            "StrawSeeds_bal",
            "Snowleaf_bal",
            "StrawThread_bal",
            "RedwoodSeeds_bal",
            "Cattail_bal",
            "PoplarSeeds_bal",
            "Peningar_bal",
            "Sage_bal",
            "Lavender_bal",
            "Mint_bal",
            "OilBase_bal",
            "Oil_bal",
            "Nettle_bal",
            "Moss_bal",
            "Mugwort_bal",
            "MushroomIcecap_bal",
            "MushroomInkcap_bal",
            "Iceberry_bal",
            "Ignicap_bal",
            "GarlicSeeds_bal",
            "Garlic_bal",
            "CypressSeeds_bal",
            "CabbageLeaf_bal",
            "CabbageSeeds_bal",
            "Cabbage_bal",
            "Blackberries_bal",
            "AppleSeeds_bal",
            "BasicSeed_bal",
            "AcaiSeeds_bal",
            "MapleSeeds_bal",
            "WaterLily_bal",
            "Yarrow_bal",
            "MeatScrap_bal",
            "RottenVegetable_bal",
            "PoisonApple_bal",
            "CompostBundle_bal"
        };

        /// <summary>
        /// Ids skipped entirely when incinerator inputs are built.
        /// </summary>
        private static readonly HashSet<string> IncineratorExcludedIds = new(StringComparer.Ordinal)
        {
            "CoalPowder_bal"
        };
        /// <summary>
        /// Per-item input counts for one coal. Items not listed here need one unit.
        /// </summary>
        private static readonly Dictionary<string, int> IncineratorCoalAmountOverrides = new(StringComparer.Ordinal)
        {
            { "BoltBlunt_bal", 20 },
            { "BoltChitin_bal", 20 },
            { "BoltFire_bal", 20 },
            { "BoltSilver_bal", 20 },
            { "BoltThunder_bal", 20 },
            { "ArrowBlizzard_bal", 20 },
            { "ArrowBlunt_bal", 20 },
            { "ArrowBone_bal", 20 },
            { "ArrowChitin_bal", 20 },
            { "ArrowCerium_bal", 20 }
        };

        /// <summary>
        /// Internal dispatch key used by addConversion. Each ProductionConversionKind handled in
        /// ApplyProductionRoutes maps to one of these values.
        /// </summary>
        private enum ConversionType
        {
            smelter,
            fermenter,
            cooking,
            brivovelConverter
        }
    }
}
