/*
 * Exports a read-only design audit of the loaded game data as six tab-separated reports and one
 * text manifest. Write checks its inputs and builds three name-keyed lookups: scene prefabs, item
 * prefabs, and recipes grouped by output item. It passes these lookups to each report builder in a
 * fixed order. The consumable report walks recipes and ProductionConversionCatalog routes
 * backwards from each final food, potion or consumable down to items with no producer. Every row
 * goes through AppendTsvRow and Safe, and numbers use the invariant culture, so the files parse
 * the same way on any locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Brivovel.Building;
using Brivovel.Components;
using Brivovel.Equipment;
using UnityEngine;

namespace Brivovel.Core.Diagnostics
{
    internal static class DesignAuditExportService
    {
        /// <summary>
        /// Each file name is turned into a full path by DiagnosticReportPaths.GetPath.
        /// BuildManifest repeats the six report names as literal text, so renaming a constant also
        /// means editing the manifest lines.
        /// </summary>
        private const string BuildPiecesFile = "NORLAZO_DesignAudit_BuildPieces.tsv";
        private const string StationsFile = "NORLAZO_DesignAudit_ProductionStations.tsv";
        private const string ConsumableSummaryFile = "NORLAZO_DesignAudit_ConsumableReverseSummary.tsv";
        private const string ConsumableEdgesFile = "NORLAZO_DesignAudit_ConsumableReverseEdges.tsv";
        private const string AlchemyIntermediatesFile = "NORLAZO_DesignAudit_AlchemyIntermediates.tsv";
        private const string EquipmentFile = "NORLAZO_DesignAudit_Equipment.tsv";
        private const string ManifestFile = "NORLAZO_DesignAudit_Manifest.txt";

        /// <summary>
        /// Returns false without writing anything when the database, the scene or any of their
        /// three lists is null. Otherwise it returns true only when all seven files were written.
        /// </summary>
        internal static bool Write(ObjectDB db, ZNetScene scene)
        {
            if (db == null || scene == null || db.m_items == null || db.m_recipes == null || scene.m_prefabs == null)
                return false;

            try
            {
                // The directory must exist before the first File.WriteAllText call, or that call
                // throws and the export stops.
                DiagnosticReportPaths.EnsureDirectory();

                // These three lookups are built once and shared by every report, so each report
                // sees the same snapshot of the loaded data.
                Dictionary<string, GameObject> sceneByName = BuildPrefabMap(scene.m_prefabs);
                Dictionary<string, GameObject> itemsByName = BuildPrefabMap(db.m_items);
                Dictionary<string, List<Recipe>> recipesByOutput = BuildRecipeMap(db);

                File.WriteAllText(DiagnosticReportPaths.GetPath(BuildPiecesFile), BuildBuildPieceReport(sceneByName), Encoding.UTF8);
                File.WriteAllText(DiagnosticReportPaths.GetPath(StationsFile), BuildProductionStationReport(sceneByName), Encoding.UTF8);
                // This step writes its own two files, the reverse summary and the reverse edges,
                // instead of returning text.
                WriteConsumableReverseReports(itemsByName, recipesByOutput);
                File.WriteAllText(DiagnosticReportPaths.GetPath(AlchemyIntermediatesFile), BuildAlchemyIntermediateReport(db, itemsByName, recipesByOutput), Encoding.UTF8);
                File.WriteAllText(DiagnosticReportPaths.GetPath(EquipmentFile), BuildEquipmentReport(db, itemsByName, recipesByOutput), Encoding.UTF8);
                File.WriteAllText(DiagnosticReportPaths.GetPath(ManifestFile), BuildManifest(), Encoding.UTF8);

                ModLog.DiagnosticInfo("DesignAudit", "Export complete: " + DiagnosticReportPaths.DirectoryPath);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception ends the export at whatever file it was writing. Files already
                // written in this run stay on disk. WarningOnce is keyed, so repeated failures are
                // logged only once under "design-audit-export-failed".
                ModLog.WarningOnce("design-audit-export-failed", "[NORLAZO Design Audit] Export failed; gameplay continues: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Keys are compared ordinally, so letter case matters. When two prefabs share a name the
        /// first one in list order wins and later ones are ignored. Null objects and unnamed
        /// objects are skipped. A null list gives an empty map.
        /// </summary>
        private static Dictionary<string, GameObject> BuildPrefabMap(IList<GameObject> prefabs)
        {
            Dictionary<string, GameObject> map =
                new Dictionary<string, GameObject>(StringComparer.Ordinal);
            if (prefabs == null) return map;
            for (int i = 0; i < prefabs.Count; i++)
            {
                GameObject go = prefabs[i];
                if (go == null || string.IsNullOrEmpty(go.name)) continue;
                // ContainsKey comes before Add because Dictionary.Add throws on a duplicate key,
                // and one repeated prefab name would otherwise abort the whole export.
                if (map.ContainsKey(go.name)) continue;
                map.Add(go.name, go);
            }
            return map;
        }

        /// <summary>
        /// Groups every recipe under the name of the item prefab it produces, keeping database
        /// order inside each list. For example, two recipes that both make "X" give map["X"] a
        /// count of 2, which the reports later show as two recipe producers.
        /// </summary>
        private static Dictionary<string, List<Recipe>> BuildRecipeMap(ObjectDB db)
        {
            Dictionary<string, List<Recipe>> map =
                new Dictionary<string, List<Recipe>>(StringComparer.Ordinal);
            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                Recipe recipe = db.m_recipes[i];
                // Recipes without an output item or game object have no key to file under, so they
                // are left out of every report.
                if (recipe == null || recipe.m_item == null || recipe.m_item.gameObject == null) continue;
                string output = recipe.m_item.gameObject.name;
                List<Recipe> list;
                if (!map.TryGetValue(output, out list))
                {
                    list = new List<Recipe>();
                    map.Add(output, list);
                }
                list.Add(recipe);
            }
            return map;
        }

        /// <summary>
        /// Writes one row per name in BuildPieceList.Names, in that order, including names that are
        /// not loaded. Missing components leave their columns empty instead of dropping the row.
        /// </summary>
        private static string BuildBuildPieceReport(Dictionary<string, GameObject> sceneByName)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("PrefabId\tLoaded\tPieceEnabled\tCategory\tBuildStation\tResources\tResourceCount\tStationComponent\tStationName\tStationExtensionFor\tExtensionMaxDistance\tProductionComponent\tNotes");
            string[] pieces = Brivovel.Core.Assets.BuildPieceList.Names;
            for (int i = 0; i < pieces.Length; i++)
            {
                string name = pieces[i];
                GameObject prefab;
                bool loaded = sceneByName.TryGetValue(name, out prefab) && prefab != null;
                Piece piece = loaded ? prefab.GetComponent<Piece>() : null;
                CraftingStation station = loaded ? prefab.GetComponent<CraftingStation>() : null;
                StationExtension extension = loaded ? prefab.GetComponent<StationExtension>() : null;
                string resources = piece != null ? DescribeRequirements(piece.m_resources) : string.Empty;
                int resourceCount = piece != null && piece.m_resources != null ? piece.m_resources.Length : 0;
                string production = loaded ? DescribeProductionComponents(prefab) : string.Empty;
                string notes = string.Empty;
                // Only the first matching problem is reported, checked in this order: not loaded,
                // no Piece component, then zero resources. A loaded piece with an empty resource
                // array is noted NO_BUILD_COST.
                if (!loaded) notes = "PENDING_OR_MISSING_ASSET";
                else if (piece == null) notes = "MISSING_PIECE_COMPONENT";
                else if (resourceCount == 0) notes = "NO_BUILD_COST";
                // The values must stay in the same order as the header line above; AppendTsvRow
                // joins them by position only.
                AppendTsvRow(sb,
                    name,
                    Bool(loaded),
                    piece != null ? Bool(piece.m_enabled) : string.Empty,
                    piece != null ? Safe(piece.m_category.ToString()) : string.Empty,
                    piece != null ? NameOf(piece.m_craftingStation) : string.Empty,
                    resources,
                    resourceCount.ToString(CultureInfo.InvariantCulture),
                    Bool(station != null),
                    station != null ? Safe(station.m_name) : string.Empty,
                    extension != null ? NameOf(extension.m_craftingStation) : string.Empty,
                    extension != null ? F(extension.m_maxStationDistance) : string.Empty,
                    production,
                    notes);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes one row per ProductionConversionCatalog route, placing the authored route values
        /// next to values read live from the station prefab. It then adds a placeholder row for
        /// "artisan_ext3_bal" when no route uses that station.
        /// </summary>
        private static string BuildProductionStationReport(Dictionary<string, GameObject> sceneByName)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("StationPrefabId\tLoaded\tKind\tInput\tOutput\tOutputAmount\tProcessTimeSeconds\tFuelCost\tExactPrefabs\tRuntimeComponent\tRuntimeMaxInput\tRuntimeMaxFuel\tRuntimeSecondsPerProduct\tRuntimeFuelPerProduct\tDesignStatus\tDesignNotes");
            ProductionConversionRoute[] routes = ProductionConversionCatalog.Routes;
            for (int i = 0; i < routes.Length; i++)
            {
                ProductionConversionRoute route = routes[i];
                GameObject station;
                bool loaded = sceneByName.TryGetValue(route.StationPrefabId, out station) && station != null;
                // The component type is picked from the route kind. For a kind that
                // FindProductionComponent does not map, the component is null and all four Runtime
                // columns stay empty.
                Component component = loaded ? FindProductionComponent(station, route.Kind) : null;
                AppendTsvRow(sb,
                    route.StationPrefabId,
                    Bool(loaded),
                    route.Kind.ToString(),
                    route.InputPrefabId,
                    route.OutputPrefabId,
                    route.OutputAmount.ToString(CultureInfo.InvariantCulture),
                    route.ProcessTimeSeconds.ToString(CultureInfo.InvariantCulture),
                    route.FuelCost.ToString(CultureInfo.InvariantCulture),
                    Bool(route.RequireExactPrefabs),
                    component != null ? component.GetType().FullName : string.Empty,
                    ReadField(component, "m_maxOre"),
                    ReadField(component, "m_maxFuel"),
                    ReadField(component, "m_secPerProduct"),
                    ReadField(component, "m_fuelPerProduct"),
                    DesignStatus(route.StationPrefabId),
                    DesignNotes(route.StationPrefabId));
            }
            // Runs after the route loop, so the placeholder row always comes last and is added
            // only when no route names this station.
            AppendDesignStationIfAbsent(sb, sceneByName, routes, "artisan_ext3_bal", "RETIRED_BOILER_CANDIDATE",
                "Legacy Sulfur Boiler candidate only. Canonical batch/alchemy Boiler is Boiler_bal; artisan_ext3_bal owns no NORLAZO production routes.");
            return sb.ToString();
        }

        /// <summary>
        /// Only two station IDs get a status; every other station gets an empty cell. DesignNotes
        /// uses the same two IDs.
        /// </summary>
        private static string DesignStatus(string stationId)
        {
            if (string.Equals(stationId, "oilpress_bal", StringComparison.Ordinal)) return "ACTIVE_BATCH_PROCESSING";
            if (string.Equals(stationId, "artisan_ext3_bal", StringComparison.Ordinal)) return "RETIRED_BOILER_CANDIDATE";
            return string.Empty;
        }

        private static string DesignNotes(string stationId)
        {
            if (string.Equals(stationId, "oilpress_bal", StringComparison.Ordinal))
                return "Fuel-free BrivovelConverter, one queued batch; juice/oil/Vital Binder/Elemental Extract routes are authored in ProductionConversionCatalog.";
            if (string.Equals(stationId, "artisan_ext3_bal", StringComparison.Ordinal))
                return "Legacy candidate retained without NORLAZO production ownership; Boiler_bal is canonical.";
            return string.Empty;
        }

        /// <summary>
        /// The loop returns early as soon as any route uses stationId, so a station never appears
        /// both as a route row and as a placeholder.
        /// </summary>
        private static void AppendDesignStationIfAbsent(StringBuilder sb, Dictionary<string, GameObject> sceneByName,
            ProductionConversionRoute[] routes, string stationId, string status, string notes)
        {
            for (int i = 0; i < routes.Length; i++)
                if (string.Equals(routes[i].StationPrefabId, stationId, StringComparison.Ordinal))
                    return;
            GameObject prefab;
            bool loaded = sceneByName.TryGetValue(stationId, out prefab) && prefab != null;
            Component component = null;
            if (loaded)
            {
                // Without a route kind to guide it, this takes the first component found in the
                // order Smelter, Fermenter, CookingStation, BrivovelConverter, StationExtension.
                component = prefab.GetComponent<Smelter>();
                if (component == null) component = prefab.GetComponent<Fermenter>();
                if (component == null) component = prefab.GetComponent<CookingStation>();
                if (component == null) component = prefab.GetComponent<BrivovelConverter>();
                if (component == null) component = prefab.GetComponent<StationExtension>();
            }
            // The placeholder fills the route columns with fixed values: kind DESIGN_PENDING,
            // empty input and output, zero amounts, time and fuel, and "True" for exact prefabs.
            AppendTsvRow(sb, stationId, Bool(loaded), "DESIGN_PENDING", string.Empty, string.Empty,
                "0", "0", "0", "True", component != null ? component.GetType().FullName : string.Empty,
                ReadField(component, "m_maxOre"), ReadField(component, "m_maxFuel"),
                ReadField(component, "m_secPerProduct"), ReadField(component, "m_fuelPerProduct"), status, notes);
        }

        /// <summary>
        /// Lists alchemy intermediates together with how many recipes and conversion routes produce
        /// and consume each one. From those counts it flags items that have no source or no
        /// consumer.
        /// </summary>
        private static string BuildAlchemyIntermediateReport(ObjectDB db, Dictionary<string, GameObject> itemsByName,
            Dictionary<string, List<Recipe>> recipesByOutput)
        {
            StringBuilder sb = new StringBuilder(32 * 1024);
            sb.AppendLine("PrefabId\tLoaded\tRecipeProducers\tConversionProducers\tRecipeConsumers\tConversionConsumers\tSourceStatus\tConsumerStatus\tNotes");
            // The ID set merges two sources, so an ID found in both the raw list and the generated
            // catalog still gives only one row.
            HashSet<string> ids = new HashSet<string>(StringComparer.Ordinal);
            string[] rawNames = Brivovel.Core.Assets.RawConsumableList.Names;
            for (int i = 0; i < rawNames.Length; i++)
                if (LooksAlchemyIntermediate(rawNames[i])) ids.Add(rawNames[i]);

            Brivovel.Alchemy.AlchemyGeneratedItemDefinition[] alchemyDefs = Brivovel.Alchemy.AlchemyGeneratedPrefabCatalog.Definitions;
            for (int i = 0; i < alchemyDefs.Length; i++)
            {
                Brivovel.Alchemy.AlchemyGeneratedItemDefinition def = alchemyDefs[i];
                // Only non-product definitions are taken from the generated catalog; finished
                // products are not treated as intermediates.
                if (def != null && !def.IsProduct && !string.IsNullOrEmpty(def.PrefabId)) ids.Add(def.PrefabId);
            }

            List<string> sorted = new List<string>(ids);
            // Sorting ordinally makes the row order the same on every run, whatever order the
            // sources or the hash set produce.
            sorted.Sort(StringComparer.Ordinal);
            ProductionConversionRoute[] routes = ProductionConversionCatalog.Routes;
            for (int r = 0; r < sorted.Count; r++)
            {
                string id = sorted[r];
                // Counts recipes whose output is this ID, using the recipe map built in Write.
                int recipeProducers = recipesByOutput.ContainsKey(id) ? recipesByOutput[id].Count : 0;
                int conversionProducers = 0;
                int recipeConsumers = 0;
                int conversionConsumers = 0;
                // A single route can count on both sides. A route with the same ID as input and
                // output adds one producer and one consumer.
                for (int i = 0; i < routes.Length; i++)
                {
                    if (string.Equals(routes[i].OutputPrefabId, id, StringComparison.Ordinal)) conversionProducers++;
                    if (string.Equals(routes[i].InputPrefabId, id, StringComparison.Ordinal)) conversionConsumers++;
                }
                // This scans every recipe for every ID, so the work grows with the number of IDs
                // times the number of recipes.
                if (db != null && db.m_recipes != null)
                {
                    for (int i = 0; i < db.m_recipes.Count; i++)
                    {
                        Recipe recipe = db.m_recipes[i];
                        if (recipe == null || recipe.m_resources == null) continue;
                        for (int j = 0; j < recipe.m_resources.Length; j++)
                        {
                            Piece.Requirement req = recipe.m_resources[j];
                            // The break makes a recipe count at most once, even if it lists the
                            // same ingredient in two requirement slots.
                            if (string.Equals(RequirementName(req), id, StringComparison.Ordinal)) { recipeConsumers++; break; }
                        }
                    }
                }
                bool loaded = itemsByName.ContainsKey(id) && itemsByName[id] != null;
                // An ID with 0 recipe producers and 0 conversion producers becomes
                // SOURCE_REVIEW_REQUIRED. A single producer of either kind is enough to clear it.
                string source = (recipeProducers + conversionProducers) > 0 ? "IN_NORLAZO_PRODUCER" : "SOURCE_REVIEW_REQUIRED";
                string consumer = (recipeConsumers + conversionConsumers) > 0 ? "HAS_CONSUMER" : "NO_KNOWN_CONSUMER_REVIEW";
                string notes = KnownDormantAlchemyIntermediate(id) ? "DISABLED_FROM_NORLAZO_2_0" : string.Empty;
                AppendTsvRow(sb, id, Bool(loaded), recipeProducers.ToString(CultureInfo.InvariantCulture),
                    conversionProducers.ToString(CultureInfo.InvariantCulture), recipeConsumers.ToString(CultureInfo.InvariantCulture),
                    conversionConsumers.ToString(CultureInfo.InvariantCulture), source, consumer, notes);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Matches by substring, ignoring case. For example, "MyBrewX" matches through "Brew" and
        /// "smallvial" matches through "Vial". This can also catch names that only contain one of
        /// these words by chance.
        /// </summary>
        private static bool LooksAlchemyIntermediate(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            return id.IndexOf("MeadBase", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   id.IndexOf("FlaskBase", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   id.IndexOf("OilBase", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   id.IndexOf("RefinedMead", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   id.IndexOf("RefinedOil", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   id.IndexOf("RawElixir", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   id.IndexOf("Brew", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   id.IndexOf("InfusedTonic", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   id.IndexOf("Vial", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Also a case-insensitive substring test. Because every one of these words also contains
        /// "Vial" or "Brew", any ID it matches already passes LooksAlchemyIntermediate.
        /// </summary>
        private static bool KnownDormantAlchemyIntermediate(string id)
        {
            return id.IndexOf("AcidVial", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   id.IndexOf("FireVial", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   id.IndexOf("WinterVial", StringComparison.OrdinalIgnoreCase) >= 0 ||
                   id.IndexOf("ElementalBrew", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Builds one summary row per final consumable, plus the full set of reverse edges found by
        /// walking each one's production graph back to its root ingredients. It writes both files
        /// before returning.
        /// </summary>
        private static void WriteConsumableReverseReports(Dictionary<string, GameObject> itemsByName,
            Dictionary<string, List<Recipe>> recipesByOutput)
        {
            Dictionary<string, string> targets = new Dictionary<string, string>(StringComparer.Ordinal);
            // Each target gets the category of the first list that names it. A name in both
            // FoodList and PotionList is filed under Food, because Food is added first.
            AddTargets(targets, Brivovel.Core.Assets.FoodList.Names, "Food");
            AddTargets(targets, Brivovel.Core.Assets.PotionList.Names, "Potion");
            AddTargets(targets, Brivovel.Core.Assets.ConsumableList.Names, "Consumable");
            // Conversion routes are indexed by output once here, so the recursive walk can look up
            // the producers of any item directly.
            Dictionary<string, List<ReverseEdge>> conversionReverse = BuildConversionReverseMap();

            StringBuilder summary = new StringBuilder();
            StringBuilder edges = new StringBuilder();
            summary.AppendLine("Target\tCategory\tLoaded\tItemType\tHealth\tStamina\tEitr\tDuration\tDirectRecipeProducers\tDirectConversionProducers\tReachableNodes\tRootCount\tMaxDepth\tCycleCount\tRoots");
            edges.AppendLine("Target\tCategory\tDepthFromTarget\tOutput\tProducerKind\tProducerName\tStation\tStationLevel\tOutputAmount\tInput\tInputAmount\tInputPerLevel\tProcessTimeSeconds\tFuelCost\tInputLoaded\tInputHasProducer\tSelfConversion\tCycle");

            foreach (KeyValuePair<string, string> entry in targets)
            {
                string target = entry.Key;
                string category = entry.Value;
                GameObject itemGo;
                bool loaded = itemsByName.TryGetValue(target, out itemGo) && itemGo != null;
                ItemDrop item = loaded ? itemGo.GetComponent<ItemDrop>() : null;
                ItemDrop.ItemData.SharedData shared = item != null && item.m_itemData != null ? item.m_itemData.m_shared : null;
                // These sets are created fresh for each target, so node counts, roots and edge
                // de-duplication never mix between targets.
                HashSet<string> visitedNodes = new HashSet<string>(StringComparer.Ordinal);
                HashSet<string> roots = new HashSet<string>(StringComparer.Ordinal);
                HashSet<string> emittedEdges = new HashSet<string>(StringComparer.Ordinal);
                int maxDepth = 0;
                int cycles = 0;
                // The walk starts at depth 0 with an empty path stack, using the target as both
                // target and current output.
                WalkReverse(target, target, category, 0, new HashSet<string>(StringComparer.Ordinal), visitedNodes, roots,
                    emittedEdges, recipesByOutput, conversionReverse, itemsByName, edges, ref maxDepth, ref cycles);
                // The direct producer counts come straight from the maps. A recipe with null
                // resources is counted here even though WalkReverse does not treat it as a
                // producer.
                int recipeProducers = recipesByOutput.ContainsKey(target) ? recipesByOutput[target].Count : 0;
                List<ReverseEdge> conv;
                int conversionProducers = conversionReverse.TryGetValue(target, out conv) ? conv.Count : 0;
                // Health, stamina, eitr and duration come from the item's shared data and stay
                // empty when the item or its ItemDrop is not loaded.
                AppendTsvRow(summary, target, category, Bool(loaded), shared != null ? shared.m_itemType.ToString() : string.Empty,
                    shared != null ? F(shared.m_food) : string.Empty,
                    shared != null ? F(shared.m_foodStamina) : string.Empty,
                    shared != null ? F(shared.m_foodEitr) : string.Empty,
                    shared != null ? F(shared.m_foodBurnTime) : string.Empty,
                    recipeProducers.ToString(CultureInfo.InvariantCulture),
                    conversionProducers.ToString(CultureInfo.InvariantCulture),
                    visitedNodes.Count.ToString(CultureInfo.InvariantCulture),
                    roots.Count.ToString(CultureInfo.InvariantCulture),
                    maxDepth.ToString(CultureInfo.InvariantCulture),
                    cycles.ToString(CultureInfo.InvariantCulture),
                    JoinSorted(roots));
            }

            File.WriteAllText(DiagnosticReportPaths.GetPath(ConsumableSummaryFile), summary.ToString(), Encoding.UTF8);
            File.WriteAllText(DiagnosticReportPaths.GetPath(ConsumableEdgesFile), edges.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Performs a depth-first walk backwards from output to its inputs. stack holds the items
        /// on the current path, while visitedNodes, roots, emittedEdges, maxDepth and cycles build
        /// up across the whole target. For example, if target A is made by a recipe from B and C,
        /// and C is converted from D, then B and D become roots, maxDepth is 2, and three edges are
        /// emitted.
        /// </summary>
        private static void WalkReverse(string target, string output, string category, int depth, HashSet<string> stack,
            HashSet<string> visitedNodes, HashSet<string> roots, HashSet<string> emittedEdges,
            Dictionary<string, List<Recipe>> recipesByOutput, Dictionary<string, List<ReverseEdge>> conversionEdges,
            Dictionary<string, GameObject> itemsByName, StringBuilder edgeReport, ref int maxDepth, ref int cycles)
        {
            // Depth is capped at 24 so that very long chains cannot recurse without bound. Deeper
            // branches are cut silently and are not counted as cycles or roots.
            if (depth > 24) return;
            if (depth > maxDepth) maxDepth = depth;
            visitedNodes.Add(output);
            // Nodes already on the current path count as a cycle and stop the walk. The node is
            // added to visitedNodes first, so it is still counted as reached.
            if (stack.Contains(output)) { cycles++; return; }
            // Each call gets its own copy of the path, so sibling branches do not see each other's
            // items. Reaching the same item through two separate branches is not a cycle.
            HashSet<string> nextStack = new HashSet<string>(stack, StringComparer.Ordinal);
            nextStack.Add(output);

            bool hasProducer = false;
            List<Recipe> recipes;
            if (recipesByOutput.TryGetValue(output, out recipes))
            {
                for (int r = 0; r < recipes.Count; r++)
                {
                    Recipe recipe = recipes[r];
                    if (recipe == null || recipe.m_resources == null) continue;
                    // A recipe with null resources is skipped before this line, so it does not
                    // stop the output from becoming a root.
                    hasProducer = true;
                    for (int i = 0; i < recipe.m_resources.Length; i++)
                    {
                        Piece.Requirement req = recipe.m_resources[i];
                        string input = RequirementName(req);
                        if (string.IsNullOrEmpty(input)) continue;
                        // An input already on the path is reported on its edge row and counted as
                        // a cycle instead of being walked again.
                        bool cycle = nextStack.Contains(input);
                        // Recipe edges take the station level, amount and per-level amount from
                        // the recipe and requirement. Process time and fuel are written as 0
                        // because recipes have neither.
                        EmitReverseEdge(edgeReport, emittedEdges, target, category, depth + 1, output, "Recipe", recipe.name, NameOf(recipe.m_craftingStation), recipe.m_minStationLevel,
                            recipe.m_amount, input, req.m_amount, req.m_amountPerLevel, 0, 0, itemsByName.ContainsKey(input), HasProducer(input, recipesByOutput, conversionEdges), false, cycle);
                        if (cycle) cycles++;
                        else WalkReverse(target, input, category, depth + 1, nextStack, visitedNodes, roots,
                            emittedEdges, recipesByOutput, conversionEdges, itemsByName, edgeReport, ref maxDepth, ref cycles);
                    }
                }
            }

            List<ReverseEdge> conversions;
            if (conversionEdges.TryGetValue(output, out conversions))
            {
                hasProducer = true;
                for (int i = 0; i < conversions.Count; i++)
                {
                    ReverseEdge edge = conversions[i];
                    // A route whose input equals its output is recorded as a self-conversion. It
                    // is neither walked nor counted as a cycle, so it adds an edge row without
                    // changing the counters.
                    bool selfConversion = string.Equals(edge.Input, output, StringComparison.Ordinal);
                    bool cycle = !selfConversion && nextStack.Contains(edge.Input);
                    // Conversion edges always report an input amount of 1 and a station level of
                    // 0, because ReverseEdge stores no input quantity or level.
                    EmitReverseEdge(edgeReport, emittedEdges, target, category, depth + 1, output, "Conversion",
                        edge.ProducerName, edge.Station, 0, edge.OutputAmount, edge.Input, 1, 0,
                        edge.ProcessTime, edge.FuelCost, itemsByName.ContainsKey(edge.Input), HasProducer(edge.Input, recipesByOutput, conversionEdges), selfConversion, cycle);
                    if (selfConversion) continue;
                    if (cycle) cycles++;
                    else WalkReverse(target, edge.Input, category, depth + 1, nextStack, visitedNodes, roots,
                        emittedEdges, recipesByOutput, conversionEdges, itemsByName, edgeReport, ref maxDepth, ref cycles);
                }
            }

            // An item becomes a root only when it has neither a usable recipe nor any conversion
            // route producing it.
            if (!hasProducer) roots.Add(output);
        }

        /// <summary>
        /// Writes one edge row unless an identical edge was already written for this target. Depth
        /// is not part of the key, so an edge reached by several paths shows the depth where it was
        /// first reached.
        /// </summary>
        private static void EmitReverseEdge(StringBuilder sb, HashSet<string> emitted, string target, string category,
            int depth, string output, string kind, string producer, string station, int stationLevel,
            int outputAmount, string input, int inputAmount, int perLevel, int processTime, int fuelCost,
            bool inputLoaded, bool inputHasProducer, bool selfConversion, bool cycle)
        {
            string key = target + "|" + output + "|" + kind + "|" + producer + "|" + input;
            if (!emitted.Add(key)) return;
            AppendTsvRow(sb, target, category, depth.ToString(CultureInfo.InvariantCulture), output, kind, producer,
                station, stationLevel.ToString(CultureInfo.InvariantCulture), outputAmount.ToString(CultureInfo.InvariantCulture),
                input, inputAmount.ToString(CultureInfo.InvariantCulture), perLevel.ToString(CultureInfo.InvariantCulture),
                processTime.ToString(CultureInfo.InvariantCulture), fuelCost.ToString(CultureInfo.InvariantCulture),
                Bool(inputLoaded), Bool(inputHasProducer), Bool(selfConversion), Bool(cycle));
        }

        /// <summary>
        /// Holds one conversion route as seen from its output side. The output ID is the dictionary
        /// key, so it is not stored here.
        /// </summary>
        private sealed class ReverseEdge
        {
            internal string Input;
            internal string Station;
            internal string ProducerName;
            internal int OutputAmount;
            internal int ProcessTime;
            internal int FuelCost;
        }

        /// <summary>
        /// Indexes every ProductionConversionCatalog route by its output prefab ID. Several routes
        /// can share an output, and each adds its own entry. ProducerName holds the route kind, not
        /// a station name.
        /// </summary>
        private static Dictionary<string, List<ReverseEdge>> BuildConversionReverseMap()
        {
            Dictionary<string, List<ReverseEdge>> map = new Dictionary<string, List<ReverseEdge>>(StringComparer.Ordinal);
            ProductionConversionRoute[] routes = ProductionConversionCatalog.Routes;
            for (int i = 0; i < routes.Length; i++)
            {
                ProductionConversionRoute route = routes[i];
                List<ReverseEdge> list;
                if (!map.TryGetValue(route.OutputPrefabId, out list))
                { list = new List<ReverseEdge>(); map.Add(route.OutputPrefabId, list); }
                list.Add(new ReverseEdge {
                    Input = route.InputPrefabId,
                    Station = route.StationPrefabId,
                    ProducerName = route.Kind.ToString(),
                    OutputAmount = route.OutputAmount,
                    ProcessTime = route.ProcessTimeSeconds,
                    FuelCost = route.FuelCost
                });
            }
            return map;
        }

        /// <summary>
        /// Covers every equipment item in the database, not only those declared by the mod. The NORLAZO
        /// column is true only for names ending in "_bal".
        /// </summary>
        private static string BuildEquipmentReport(ObjectDB db, Dictionary<string, GameObject> itemsByName,
            Dictionary<string, List<Recipe>> recipesByOutput)
        {
            // Each item is kept only if it has an ItemDrop with shared data and its type passes
            // IsEquipmentType. The tier columns come from three tier indexes keyed by prefab name
            // and stay empty when an index has no entry.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("PrefabId\tNORLAZO\tItemType\tSkill\tWeaponStatsTier\tWeaponSkillPerkTier\tWeaponSubtypePerkTier\tWeaponSubtype\tArmorStatsTier\tArmorItemPerkTier\tArmorPerkTier\tShieldTier\tShieldArchetype\tMaxQuality\tWeight\tMovementModifier\tArmor\tArmorPerLevel\tBlockPower\tBlockPerLevel\tParryBonus\tBlunt\tSlash\tPierce\tFire\tFrost\tLightning\tPoison\tSpirit\tRecipeCount\tRecipeStations\tRecipeRequirements\tEquipStatus\tSetName\tSetSize");
            for (int i = 0; i < db.m_items.Count; i++)
            {
                GameObject go = db.m_items[i];
                if (go == null || string.IsNullOrEmpty(go.name)) continue;
                ItemDrop item = go.GetComponent<ItemDrop>();
                if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null) continue;
                ItemDrop.ItemData.SharedData s = item.m_itemData.m_shared;
                if (!IsEquipmentType(s.m_itemType.ToString())) continue;
                List<Recipe> recipes;
                // A failed lookup leaves recipes null. The helpers below treat that as no recipes,
                // and the count column then shows "0".
                recipesByOutput.TryGetValue(go.name, out recipes);
                HitData.DamageTypes dmg = s.m_damages;
                Brivovel.Equipment.WeaponTierTriple weapon;
                // Weapon and armor tiers are read straight from the index dictionaries, while
                // shields go through TryGet. A name can be found in more than one index and then
                // fills every matching column set.
                bool isWeapon = Brivovel.Equipment.WeaponTierIndex._map.TryGetValue(go.name, out weapon);
                Brivovel.Equipment.TierTriple armor;
                bool isArmor = Brivovel.Equipment.ArmorTierIndex._map.TryGetValue(go.name, out armor);
                Brivovel.Equipment.ShieldTierData shield;
                bool isShield = Brivovel.Equipment.ShieldTierIndex.TryGet(go.name, out shield);
                AppendTsvRow(sb,
                    go.name,
                    Bool(go.name.EndsWith("_bal", StringComparison.Ordinal)),
                    s.m_itemType.ToString(), s.m_skillType.ToString(),
                    isWeapon ? weapon.StatsTier.ToString(CultureInfo.InvariantCulture) : string.Empty,
                    isWeapon ? weapon.SkillPerkTier.ToString(CultureInfo.InvariantCulture) : string.Empty,
                    isWeapon ? weapon.SubtypePerkTier.ToString(CultureInfo.InvariantCulture) : string.Empty,
                    isWeapon ? weapon.Subtype.ToString() : string.Empty,
                    isArmor ? F(armor.StatsTier) : string.Empty,
                    isArmor ? F(armor.ItemPerkTier) : string.Empty,
                    isArmor ? F(armor.ArmorPerkTier) : string.Empty,
                    isShield ? F(shield.Tier) : string.Empty,
                    isShield ? shield.Archetype.ToString() : string.Empty,
                    s.m_maxQuality.ToString(CultureInfo.InvariantCulture),
                    F(s.m_weight), F(s.m_movementModifier), F(s.m_armor), F(s.m_armorPerLevel),
                    F(s.m_blockPower), F(s.m_blockPowerPerLevel), F(s.m_timedBlockBonus),
                    F(dmg.m_blunt), F(dmg.m_slash), F(dmg.m_pierce), F(dmg.m_fire),
                    F(dmg.m_frost), F(dmg.m_lightning), F(dmg.m_poison), F(dmg.m_spirit),
                    recipes != null ? recipes.Count.ToString(CultureInfo.InvariantCulture) : "0",
                    DescribeRecipeStations(recipes),
                    DescribeRecipeRequirements(recipes),
                    NameOf(s.m_equipStatusEffect), Safe(s.m_setName), s.m_setSize.ToString(CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats each recipe as station name plus minimum level, for example "forge:L2 |
        /// workbench:L1". A recipe without a station gives ":L1", because NameOf returns an empty
        /// string for null.
        /// </summary>
        private static string DescribeRecipeStations(List<Recipe> recipes)
        {
            if (recipes == null || recipes.Count == 0) return string.Empty;
            List<string> values = new List<string>();
            for (int i = 0; i < recipes.Count; i++)
            {
                Recipe recipe = recipes[i];
                values.Add(NameOf(recipe.m_craftingStation) + ":L" + recipe.m_minStationLevel.ToString(CultureInfo.InvariantCulture));
            }
            return string.Join(" | ", values.ToArray());
        }

        /// <summary>
        /// Recipes are separated by " || " so they stay distinguishable from the " | " used between
        /// requirements inside one recipe, for example "R1=A x2 | B x1 || R2=A x3".
        /// </summary>
        private static string DescribeRecipeRequirements(List<Recipe> recipes)
        {
            if (recipes == null || recipes.Count == 0) return string.Empty;
            List<string> values = new List<string>();
            for (int i = 0; i < recipes.Count; i++)
            {
                Recipe recipe = recipes[i];
                values.Add((recipe.name ?? "<recipe>") + "=" + DescribeRequirements(recipe.m_resources));
            }
            return string.Join(" || ", values.ToArray());
        }

        /// <summary>
        /// Formats each requirement as its name and base amount. A "+n/lvl" part is added only when
        /// the per-level amount is non-zero, and "recover" only when that flag is set. For example:
        /// "Wood x4+2/lvl recover". Null entries are skipped.
        /// </summary>
        private static string DescribeRequirements(Piece.Requirement[] requirements)
        {
            if (requirements == null || requirements.Length == 0) return string.Empty;
            List<string> values = new List<string>();
            for (int i = 0; i < requirements.Length; i++)
            {
                Piece.Requirement r = requirements[i];
                if (r == null) continue;
                values.Add(RequirementName(r) + " x" + r.m_amount.ToString(CultureInfo.InvariantCulture) +
                    (r.m_amountPerLevel != 0 ? "+" + r.m_amountPerLevel.ToString(CultureInfo.InvariantCulture) + "/lvl" : string.Empty) +
                    (r.m_recover ? " recover" : string.Empty));
            }
            return string.Join(" | ", values.ToArray());
        }

        /// <summary>
        /// Lists every production component present on the prefab, not just the first one, joined
        /// by "|". A prefab with both Smelter and Beehive shows "Smelter|Beehive".
        /// </summary>
        private static string DescribeProductionComponents(GameObject prefab)
        {
            List<string> values = new List<string>();
            if (prefab.GetComponent<Smelter>() != null) values.Add("Smelter");
            if (prefab.GetComponent<Fermenter>() != null) values.Add("Fermenter");
            if (prefab.GetComponent<CookingStation>() != null) values.Add("CookingStation");
            // BrivovelConverter is looked up by type name here, but by generic type in
            // AppendDesignStationIfAbsent.
            if (prefab.GetComponent("BrivovelConverter") != null) values.Add("BrivovelConverter");
            if (prefab.GetComponent<Beehive>() != null) values.Add("Beehive");
            return string.Join("|", values.ToArray());
        }

        /// <summary>
        /// Maps the four known route kinds to their component types. Any other kind returns null,
        /// which leaves the Runtime columns empty for that route.
        /// </summary>
        private static Component FindProductionComponent(GameObject station, ProductionConversionKind kind)
        {
            if (station == null) return null;
            switch (kind)
            {
                case ProductionConversionKind.Smelter: return station.GetComponent<Smelter>();
                case ProductionConversionKind.Fermenter: return station.GetComponent<Fermenter>();
                case ProductionConversionKind.CookingStation: return station.GetComponent<CookingStation>();
                case ProductionConversionKind.BrivovelConverter: return station.GetComponent("BrivovelConverter");
                default: return null;
            }
        }

        /// <summary>
        /// An item counts as produced if any recipe or any conversion route outputs it.
        /// </summary>
        private static bool HasProducer(string prefabId, Dictionary<string, List<Recipe>> recipesByOutput,
            Dictionary<string, List<ReverseEdge>> conversionEdges)
        {
            return recipesByOutput.ContainsKey(prefabId) || conversionEdges.ContainsKey(prefabId);
        }

        /// <summary>
        /// Compares the enum's name text rather than its value. The item type must print exactly as
        /// one of these names to be counted as equipment.
        /// </summary>
        private static bool IsEquipmentType(string itemType)
        {
            switch (itemType)
            {
                case "OneHandedWeapon": case "TwoHandedWeapon": case "TwoHandedWeaponLeft": case "Bow": case "Shield":
                case "Helmet": case "Chest": case "Legs": case "Hands": case "Shoulder": case "Utility":
                case "Tool": case "Torch": case "Ammo": case "AmmoNonEquipable": case "Attach_Atgeir":
                    return true;
                default: return false;
            }
        }

        /// <summary>
        /// Skips null or empty names and names already present, so the first category assigned to a
        /// name is kept. A null array adds nothing.
        /// </summary>
        private static void AddTargets(Dictionary<string, string> map, string[] names, string category)
        {
            if (names == null) return;
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                if (string.IsNullOrEmpty(name) || map.ContainsKey(name)) continue;
                map.Add(name, category);
            }
        }

        /// <summary>
        /// Returns an empty string for a missing requirement, resource item or game object. Callers
        /// treat an empty name as "no input" and skip it during the walk.
        /// </summary>
        private static string RequirementName(Piece.Requirement req)
        {
            return req != null && req.m_resItem != null && req.m_resItem.gameObject != null
                ? req.m_resItem.gameObject.name : string.Empty;
        }

        /// <summary>
        /// Uses Unity's overloaded null check, so destroyed objects also give an empty string.
        /// </summary>
        private static string NameOf(UnityEngine.Object value)
        {
            return value != null ? Safe(value.name) : string.Empty;
        }

        /// <summary>
        /// Reads a public or non-public instance field by name. Formattable values such as floats
        /// and ints use the invariant culture, so decimals always print with a dot. A missing
        /// field, a null value or any exception gives an empty string.
        /// </summary>
        private static string ReadField(Component component, string fieldName)
        {
            if (component == null || string.IsNullOrEmpty(fieldName)) return string.Empty;
            try
            {
                FieldInfo field = component.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field == null) return string.Empty;
                object value = field.GetValue(component);
                if (value == null) return string.Empty;
                IFormattable formattable = value as IFormattable;
                return Safe(formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString());
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// The timestamp uses local time in the round-trip "O" format. The rest of the manifest is
        /// fixed text: the six report files, then the other diagnostic outputs to include in an
        /// audit package.
        /// </summary>
        private static string BuildManifest()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("RALNEZO - DESIGN AUDIT EXPORT");
            sb.AppendLine("Generated=" + DateTime.Now.ToString("O", CultureInfo.InvariantCulture));
            sb.AppendLine("Identity=" + RuntimeBuildIdentity.Describe());
            sb.AppendLine("ReadOnly=true");
            sb.AppendLine();
            sb.AppendLine("FILES");
            sb.AppendLine("NORLAZO_DesignAudit_BuildPieces.tsv - all declared NORLAZO build pieces, live cost/station/extension/production state");
            sb.AppendLine("NORLAZO_DesignAudit_ProductionStations.tsv - canonical conversion routes plus live station component parameters");
            sb.AppendLine("NORLAZO_DesignAudit_ConsumableReverseSummary.tsv - Food/Potion/Consumable reverse-production graph summary");
            sb.AppendLine("NORLAZO_DesignAudit_ConsumableReverseEdges.tsv - full reverse recipe/conversion dependency edges for each final consumable");
            sb.AppendLine("NORLAZO_DesignAudit_AlchemyIntermediates.tsv - alchemy intermediate producer/consumer closure and SOURCE_REVIEW_REQUIRED list");
            sb.AppendLine("NORLAZO_DesignAudit_Equipment.tsv - live vanilla + NORLAZO equipment stats and recipe inputs/stations");
            sb.AppendLine();
            sb.AppendLine("Also attach the existing norlazo_diag outputs when returning an audit package:");
            sb.AppendLine("NORLAZO_ContentDiagnostics.txt");
            sb.AppendLine("NORLAZO_MissingTranslations.txt");
            sb.AppendLine("NORLAZO_RuntimeProgressionGraph.tsv");
            sb.AppendLine("NORLAZO_RuntimeRecipeStations.tsv");
            sb.AppendLine("NORLAZO_ProductionConversionAudit.tsv");
            sb.AppendLine("NORLAZO_FoodAssetAudit.tsv");
            sb.AppendLine("NORLAZO_FoodBalance.tsv");
            sb.AppendLine("NORLAZO_EquipmentIdentityAmbiguities.txt");
            sb.AppendLine("NORLAZO_MissingDeclaredAssets.tsv");
            sb.AppendLine("ZNetScene_MissingReferences.txt");
            sb.AppendLine("NORLAZO_FxReplacement.txt");
            return sb.ToString();
        }

        /// <summary>
        /// Every value is cleaned by Safe before writing, so a tab or line break inside a value
        /// cannot shift columns or start a new row. Null values become empty cells.
        /// </summary>
        private static void AppendTsvRow(StringBuilder sb, params string[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0) sb.Append('\t');
                sb.Append(Safe(values[i]));
            }
            sb.AppendLine();
        }

        /// <summary>
        /// Replaces each tab, carriage return and line feed with a space. It is often applied
        /// twice, once by a caller and again by AppendTsvRow, which changes nothing the second
        /// time.
        /// </summary>
        private static string Safe(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return value.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        /// <summary>
        /// Bool writes lowercase "true" and "false". F writes up to three decimals with a dot, for
        /// example 1.23456 gives "1.235" and 2 gives "2".
        /// </summary>
        private static string Bool(bool value) { return value ? "true" : "false"; }
        private static string F(float value) { return value.ToString("0.###", CultureInfo.InvariantCulture); }

        /// <summary>
        /// Sorts the set ordinally before joining, so the Roots column lists the same items in the
        /// same order on every run.
        /// </summary>
        private static string JoinSorted(HashSet<string> values)
        {
            if (values == null || values.Count == 0) return string.Empty;
            List<string> list = new List<string>(values);
            list.Sort(StringComparer.Ordinal);
            return string.Join(" | ", list.ToArray());
        }
    }
}
