/*
 * Builds four diagnostic text reports from the loaded item database and scene prefabs: a resource
 * graph, a recipe list, a Black Forge recipe audit and a food table. Write is the only entry
 * point. It seeds a name-keyed row table from items, then fills each row's source and consumer
 * labels by scanning recipes and then every scene prefab's components, and finally formats each
 * report. The row table is shared by the scan passes and read by the graph builder; the recipe,
 * audit and food reports read the database directly. Classification sets decide a per-item policy,
 * acquisition status and flag list, mostly by matching label prefixes the scanners write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// Stateless apart from its readonly classification sets, so each Write call rebuilds every
    /// report from scratch.
    /// </summary>
    internal static class RuntimeProgressionReport
    {
        /// <summary>
        /// One graph line per tracked prefab name: Sources collects how the item can be obtained,
        /// Consumers collects what uses it. The sets use ordinal comparison and drop duplicate
        /// labels, so a conversion that appears twice on one prefab is listed once.
        /// </summary>
        private sealed class ResourceRow
        {
            internal readonly string Name;
            internal readonly HashSet<string> Sources = new HashSet<string>(StringComparer.Ordinal);
            internal readonly HashSet<string> Consumers = new HashSet<string>(StringComparer.Ordinal);

            internal ResourceRow(string name)
            {
                this.Name = name;
            }
        }

        /// <summary>
        /// File names passed to DiagnosticReportPaths.GetPath; each report overwrites its file on
        /// every Write.
        /// </summary>
        private const string GraphFileName = "NORLAZO_RuntimeProgressionGraph.tsv";
        private const string RecipeFileName = "NORLAZO_RuntimeRecipeStations.tsv";
        private const string DeepNorthFileName = "NORLAZO_DeepNorthBlackforgeAudit.txt";
        private const string FoodFileName = "NORLAZO_FoodBalance.tsv";
        /// <summary>
        /// The classification sets below are exact, case-sensitive name lists. GetSourcePolicy
        /// checks them in a fixed order and the first match wins. BuildGraph also checks them
        /// independently for flags, so a name in two sets can carry flags from both.
        /// </summary>
        private static readonly HashSet<string> IntentionalFutureProvider = new HashSet<string>(StringComparer.Ordinal) { "Aurametal_bal", "AurametalScrap_bal" };
        private static readonly HashSet<string> CrossModOrFutureSource = new HashSet<string>(StringComparer.Ordinal) { "WispCorrupted_bal", "FireGland_bal" };
        private static readonly HashSet<string> ExpectedFutureWorldSource = new HashSet<string>(StringComparer.Ordinal) { "VanadiumOre_bal" };
        /// <summary>
        /// PolarBearPelt_bal is also in DeepNorthMarkers, so its policy is MONSTER_MAYHEM_SOURCE
        /// and its flags also get DEEP_NORTH.
        /// </summary>
        private static readonly HashSet<string> MonsterMayhemProvidedSource = new HashSet<string>(StringComparer.Ordinal) { "CrabLegs_bal", "FoxFur_bal", "GoatMeat_bal", "HabrokHide_bal", "HabrokLiver_bal", "Milk_bal", "PolarBearPelt_bal", "RawCrowMeat_bal", "SharkMeat_bal", "ThunderGland_bal", "Silkworms_bal" };
        private static readonly HashSet<string> RemoveIfPresent = new HashSet<string>(StringComparer.Ordinal) { "EverfrostCrystalBase_bal", "SurtSparkBase_bal", "PoplarSeeds_bal" };
        private static readonly HashSet<string> DeveloperOnly = new HashSet<string>(StringComparer.Ordinal) { "SwordTaunt_bal" };
        private static readonly HashSet<string> FutureHiddenContent = new HashSet<string>(StringComparer.Ordinal) { "TrophyGreywatcher_bal" };
        private static readonly HashSet<string> WorldOnlyNoCreatureDrop = new HashSet<string>(StringComparer.Ordinal) { "ErythiumOre_bal" };
        private static readonly HashSet<string> ContainerLootExtension = new HashSet<string>(StringComparer.Ordinal) { "MoldStaffGold_bal" };
        private static readonly HashSet<string> RareBmmSecondarySource = new HashSet<string>(StringComparer.Ordinal) { "CeriumScrap_bal", "CobaltScrap_bal", "EldmetalScrap_bal", "ErythiumScrap_bal", "FrosteelScrap_bal", "GoldScrap_bal", "ThoriumScrap_bal", "ZincScrap_bal", "SurtSpark_bal", "MagmaBrokenSword_bal" };
        private static readonly HashSet<string> RequiredBmmPrimarySource = new HashSet<string>(StringComparer.Ordinal) { "RawSteak_bal", "TrophyLeechPrimal_bal" };
        private static readonly HashSet<string> EndgameNoExtraBmmDrop = new HashSet<string>(StringComparer.Ordinal) { "Upgrader7Armor", "Upgrader7Weapon" };
        /// <summary>
        /// Most entries here lack the _bal suffix, so this set is what lets them into the graph
        /// through BuildRows and ShouldTrack. It also drives LooksDeepNorth and the DEEP_NORTH
        /// flag.
        /// </summary>
        private static readonly HashSet<string> DeepNorthMarkers = new HashSet<string>(StringComparer.Ordinal)
        {
            "Frostwood", "FrozenFuel", "ProustitePowder", "NornThread", "MooseHide", "MooseSinew", "SealHide", "MoleClaws",
            "HatefulBlood", "OrbFrostFire", "OrbThunderBlood", "Ice", "WrithanRoots", "PowderedDragonEgg", "CelestialFeather",
            "CrownJewel", "CuredSquirrelHamstring", "FirConeFrost", "SpiceDeepNorth", "FeastDeepNorth_Material",
            "FishingBaitDeepNorth", "KaleSeeds", "OatFlour", "OatSeeds", "PoteitrSeeds", "FragrantBundle", "FreshSeaweed",
            "Gold", "GoldOre", "Cobalt_bal", "CobaltOre_bal", "Frosteel_bal", "PolarBearPelt_bal"
        };

        /// <summary>
        /// Expects db and scene to be fully populated. Rows must be built and scanned before the
        /// graph is written, because BuildGraph only formats what the scans collected. The other
        /// three reports are independent of the rows.
        /// </summary>
        internal static void Write(ObjectDB db, ZNetScene scene)
        {
            // Any missing input means no report is written at all, not a partial one.
            if (db == null || scene == null || db.m_items == null || db.m_recipes == null || scene.m_prefabs == null) return;
            try
            {
                // The output directory must exist before the first WriteAllText below.
                DiagnosticReportPaths.EnsureDirectory();
                // Seeding from items first means item-derived rows exist even when nothing in
                // recipes or the scene refers to them; those rows then show empty Sources and get
                // review flags.
                Dictionary<string, ResourceRow> rows = BuildRows(db);
                // Recipes are scanned before scene prefabs. Both only add to the hash sets, so the
                // order does not change the final labels.
                ScanRecipes(db, rows);
                ScanSceneSourcesAndConsumers(scene, rows);
                // Files are written one after another. If a later build or write throws, the files
                // already written stay on disk and the remaining ones are skipped.
                File.WriteAllText(DiagnosticReportPaths.GetPath(GraphFileName), BuildGraph(rows), Encoding.UTF8);
                File.WriteAllText(DiagnosticReportPaths.GetPath(RecipeFileName), BuildRecipeReport(db), Encoding.UTF8);
                File.WriteAllText(DiagnosticReportPaths.GetPath(DeepNorthFileName), BuildDeepNorthAudit(db), Encoding.UTF8);
                File.WriteAllText(DiagnosticReportPaths.GetPath(FoodFileName), BuildFoodReport(db), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                // One failure aborts the rest of the reports but never propagates to the caller;
                // the warning goes through ModLog.WarningOnce under a fixed key.
                ModLog.WarningOnce("runtime-progression-report-failed", "Runtime progression report failed; gameplay continues: " + ex);
            }
        }

        /// <summary>
        /// Keeps only named items that are not on the equipment ignore list and that end in _bal,
        /// are Deep North markers, or are Upgrader0–7 Armor/Weapon. Items with a player-facing
        /// equipment type get a "PlayerUse:&lt;type&gt;" consumer immediately, so they never raise
        /// NO_KNOWN_CONSUMER just for lacking a recipe that consumes them.
        /// </summary>
        private static Dictionary<string, ResourceRow> BuildRows(ObjectDB db)
        {
            Dictionary<string, ResourceRow> rows = new Dictionary<string, ResourceRow>(StringComparer.Ordinal);
            for (int i = 0; i < db.m_items.Count; i++)
            {
                GameObject item = db.m_items[i];
                if (item == null || string.IsNullOrEmpty(item.name)) continue;
                // The same ignore check appears in ShouldTrack, so ignored names cannot re-enter
                // the graph through a scan either.
                if (Brivovel.Equipment.EquipmentIgnoreWeaponIds.ShouldIgnore(item.name)) continue;
                if (!item.name.EndsWith("_bal", StringComparison.Ordinal)
                    && !DeepNorthMarkers.Contains(item.name)
                    && !IsAnyIdol(item.name))
                {
                    continue;
                }
                ResourceRow row = Ensure(rows, item.name);
                ItemDrop drop = item.GetComponent<ItemDrop>();
                // The item type enum is compared by its ToString name. For example, an ItemType of
                // Helmet yields the label "PlayerUse:Helmet", while Material or Consumable yields
                // nothing.
                if (drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null
                    && IsTerminalPlayerItemType(drop.m_itemData.m_shared.m_itemType.ToString()))
                {
                    row.Consumers.Add("PlayerUse:" + drop.m_itemData.m_shared.m_itemType.ToString());
                }
            }
            return rows;
        }

        /// <summary>
        /// Matches enum member names as strings, so a type name not listed here, including any
        /// renamed member, simply counts as non-terminal.
        /// </summary>
        private static bool IsTerminalPlayerItemType(string itemType)
        {
            if (string.IsNullOrEmpty(itemType)) return false;
            switch (itemType)
            {
                case "OneHandedWeapon":
                case "TwoHandedWeapon":
                case "TwoHandedWeaponLeft":
                case "Bow":
                case "Shield":
                case "Helmet":
                case "Chest":
                case "Legs":
                case "Hands":
                case "Shoulder":
                case "Utility":
                case "Tool":
                case "Torch":
                case "Ammo":
                case "AmmoNonEquipable":
                case "Attach_Atgeir":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Get-or-create for a row keyed by exact name; an empty name is stored under
        /// "&lt;null&gt;" instead of throwing.
        /// </summary>
        private static ResourceRow Ensure(Dictionary<string, ResourceRow> rows, string name)
        {
            if (string.IsNullOrEmpty(name)) name = "<null>";
            ResourceRow row;
            if (!rows.TryGetValue(name, out row))
            {
                row = new ResourceRow(name);
                rows.Add(name, row);
            }
            return row;
        }

        /// <summary>
        /// For every recipe with an output prefab, adds a "Recipe:" source to the output and a
        /// "Recipe:" consumer to each tracked requirement. GetAcquisitionStatus detects
        /// craftability by the "Recipe:" prefix written here, so changing that prefix changes every
        /// crafted item's status.
        /// </summary>
        private static void ScanRecipes(ObjectDB db, Dictionary<string, ResourceRow> rows)
        {
            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                Recipe recipe = db.m_recipes[i];
                if (recipe == null || recipe.m_item == null || recipe.m_item.gameObject == null) continue;
                string output = recipe.m_item.gameObject.name;
                string station = StationName(recipe.m_craftingStation);
                // Example: recipe Recipe_Foo at station forge with minimum level 2 gives the label
                // "Recipe:Recipe_Foo@forge:L2"; a recipe with no station prints "@NONE".
                string sourceLabel = "Recipe:" + recipe.name + "@" + station + ":L" + recipe.m_minStationLevel;
                // The output's source is added even when the recipe has no requirements, because
                // the null check on resources comes after.
                if (ShouldTrack(rows, output)) Ensure(rows, output).Sources.Add(sourceLabel);
                if (recipe.m_resources == null) continue;
                for (int r = 0; r < recipe.m_resources.Length; r++)
                {
                    Piece.Requirement req = recipe.m_resources[r];
                    string name = RequirementName(req);
                    if (!ShouldTrack(rows, name)) continue;
                    // A null requirement entry yields an empty name, which ShouldTrack rejects, so
                    // these null guards only protect the amount reads. Example consumer label:
                    // "Recipe:Bar(3+1/lvl)@forge:L2" means 3 needed at base plus 1 per upgrade
                    // level.
                    int baseAmount = req != null ? req.m_amount : 0;
                    int perLevel = req != null ? req.m_amountPerLevel : 0;
                    Ensure(rows, name).Consumers.Add("Recipe:" + output + "(" + baseAmount + "+" + perLevel + "/lvl)@" + station + ":L"
                        + recipe.m_minStationLevel);
                }
            }
        }

        /// <summary>
        /// Runs every component scanner on every named prefab. Each scanner is wrapped separately,
        /// so one throwing component does not stop the other scanners for that prefab or the
        /// remaining prefabs. Failures become text on a special row instead of exceptions.
        /// </summary>
        private static void ScanSceneSourcesAndConsumers(ZNetScene scene, Dictionary<string, ResourceRow> rows)
        {
            for (int i = 0; i < scene.m_prefabs.Count; i++)
            {
                GameObject prefab = scene.m_prefabs[i];
                if (prefab == null || string.IsNullOrEmpty(prefab.name)) continue;
                try { ScanSmelter(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "Smelter", ex); }
                try { ScanFermenter(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "Fermenter", ex); }
                try { ScanCookingStation(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "CookingStation", ex); }
                try { ScanBrivovelConverter(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "BrivovelConverter", ex); }
                try { ScanCharacterDrop(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "CharacterDrop", ex); }
                try { ScanDestroyedDrop(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "DropOnDestroyed", ex); }
                try { ScanMineRock(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "MineRock", ex); }
                try { ScanMineRock5(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "MineRock5", ex); }
                try { ScanTreeBase(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "TreeBase", ex); }
                try { ScanTreeLog(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "TreeLog", ex); }
                try { ScanPickable(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "Pickable", ex); }
                try { ScanContainer(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "Container", ex); }
                try { ScanTrader(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "Trader", ex); }
                try { ScanBeehive(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "Beehive", ex); }
                try { ScanPiece(prefab, rows); }
                catch (Exception ex) { RecordScanFailure(rows, prefab.name, "Piece", ex); }
            }
        }

        /// <summary>
        /// Each smelter conversion links both ends: the output gets
        /// "Smelter:&lt;prefab&gt;&lt;-&lt;input&gt;" as a source and the input gets
        /// "Smelter:&lt;prefab&gt;-&gt;&lt;output&gt;" as a consumer. A null conversion or missing
        /// end becomes an empty name, which ShouldTrack filters out, while the other end's label
        /// still shows it as empty text.
        /// </summary>
        private static void ScanSmelter(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            Smelter smelter = prefab.GetComponent<Smelter>();
            if (smelter == null || smelter.m_conversion == null) return;
            for (int i = 0; i < smelter.m_conversion.Count; i++)
            {
                Smelter.ItemConversion conversion = smelter.m_conversion[i];
                string from = ItemDropName(conversion != null ? conversion.m_from : null);
                string to = ItemDropName(conversion != null ? conversion.m_to : null);
                if (ShouldTrack(rows, to)) Ensure(rows, to).Sources.Add("Smelter:" + prefab.name + "<-" + from);
                if (ShouldTrack(rows, from)) Ensure(rows, from).Consumers.Add("Smelter:" + prefab.name + "->" + to);
            }
        }

        /// <summary>
        /// Same two-way linking as the smelter scan, with a "Fermenter:" label prefix.
        /// </summary>
        private static void ScanFermenter(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            Fermenter fermenter = prefab.GetComponent<Fermenter>();
            if (fermenter == null || fermenter.m_conversion == null) return;
            for (int i = 0; i < fermenter.m_conversion.Count; i++)
            {
                Fermenter.ItemConversion conversion = fermenter.m_conversion[i];
                string from = ItemDropName(conversion != null ? conversion.m_from : null);
                string to = ItemDropName(conversion != null ? conversion.m_to : null);
                if (ShouldTrack(rows, to)) Ensure(rows, to).Sources.Add("Fermenter:" + prefab.name + "<-" + from);
                if (ShouldTrack(rows, from)) Ensure(rows, from).Consumers.Add("Fermenter:" + prefab.name + "->" + to);
            }
        }

        /// <summary>
        /// Same two-way linking with a "Cooking:" prefix; the prefix differs from the component
        /// name that RecordScanFailure reports.
        /// </summary>
        private static void ScanCookingStation(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            CookingStation station = prefab.GetComponent<CookingStation>();
            if (station == null || station.m_conversion == null) return;
            for (int i = 0; i < station.m_conversion.Count; i++)
            {
                CookingStation.ItemConversion conversion = station.m_conversion[i];
                string from = ItemDropName(conversion != null ? conversion.m_from : null);
                string to = ItemDropName(conversion != null ? conversion.m_to : null);
                if (ShouldTrack(rows, to)) Ensure(rows, to).Sources.Add("Cooking:" + prefab.name + "<-" + from);
                if (ShouldTrack(rows, from)) Ensure(rows, from).Consumers.Add("Cooking:" + prefab.name + "->" + to);
            }
        }

        /// <summary>
        /// Same two-way linking for the project's own converter component, labelled "Converter:".
        /// </summary>
        private static void ScanBrivovelConverter(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            Brivovel.Components.BrivovelConverter converter = prefab.GetComponent<Brivovel.Components.BrivovelConverter>();
            if (converter == null || converter.m_conversion == null) return;
            for (int i = 0; i < converter.m_conversion.Count; i++)
            {
                Brivovel.Components.BrivovelConverter.ItemConversion conversion = converter.m_conversion[i];
                string from = ItemDropName(conversion != null ? conversion.m_from : null);
                string to = ItemDropName(conversion != null ? conversion.m_to : null);
                if (ShouldTrack(rows, to)) Ensure(rows, to).Sources.Add("Converter:" + prefab.name + "<-" + from);
                if (ShouldTrack(rows, from)) Ensure(rows, from).Consumers.Add("Converter:" + prefab.name + "->" + to);
            }
        }

        /// <summary>
        /// Creature drops are the only source of "Creature:" labels. Several acquisition rules and
        /// the WORLD_RESOURCE_ONLY error case depend on that exact prefix.
        /// </summary>
        private static void ScanCharacterDrop(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            CharacterDrop drop = prefab.GetComponent<CharacterDrop>();
            if (drop == null || drop.m_drops == null) return;
            for (int i = 0; i < drop.m_drops.Count; i++)
            {
                CharacterDrop.Drop d = drop.m_drops[i];
                // When the drop entry is null the name is empty, and ShouldTrack short-circuits
                // before the label reads d's fields.
                string name = d != null && d.m_prefab != null ? d.m_prefab.name : string.Empty;
                if (ShouldTrack(rows, name)) Ensure(rows, name).Sources.Add("Creature:" + prefab.name + " chance=" + d.m_chance + " amount=" + d.m_amountMin + "-" + d.m_amountMax);
            }
        }

        /// <summary>
        /// The scanners from here to TreeLog look only at the root component, since GetComponent
        /// does not search children, and hand its drop table to ScanDropTable with a prefix naming
        /// the component and prefab.
        /// </summary>
        private static void ScanDestroyedDrop(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            DropOnDestroyed drop = prefab.GetComponent<DropOnDestroyed>();
            if (drop == null || drop.m_dropWhenDestroyed == null || drop.m_dropWhenDestroyed.m_drops == null) return;
            ScanDropTable("Destroyed:" + prefab.name, drop.m_dropWhenDestroyed, rows);
        }

        private static void ScanMineRock(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            MineRock rock = prefab.GetComponent<MineRock>();
            if (rock == null || rock.m_dropItems == null || rock.m_dropItems.m_drops == null) return;
            ScanDropTable("MineRock:" + prefab.name, rock.m_dropItems, rows);
        }

        private static void ScanMineRock5(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            MineRock5 rock = prefab.GetComponent<MineRock5>();
            if (rock == null || rock.m_dropItems == null || rock.m_dropItems.m_drops == null) return;
            ScanDropTable("MineRock5:" + prefab.name, rock.m_dropItems, rows);
        }

        /// <summary>
        /// Tree prefabs use the "TreeBase:" and "TreeLog:" prefixes. These count as non-creature,
        /// non-recipe sources for the status rules.
        /// </summary>
        private static void ScanTreeBase(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            TreeBase tree = prefab.GetComponent<TreeBase>();
            if (tree == null || tree.m_dropWhenDestroyed == null || tree.m_dropWhenDestroyed.m_drops == null) return;
            ScanDropTable("TreeBase:" + prefab.name, tree.m_dropWhenDestroyed, rows);
        }

        private static void ScanTreeLog(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            TreeLog tree = prefab.GetComponent<TreeLog>();
            if (tree == null || tree.m_dropWhenDestroyed == null || tree.m_dropWhenDestroyed.m_drops == null) return;
            ScanDropTable("TreeLog:" + prefab.name, tree.m_dropWhenDestroyed, rows);
        }

        /// <summary>
        /// The main pickable item and any extra drop table are recorded separately, with
        /// "Pickable:" and "PickableExtra:" prefixes.
        /// </summary>
        private static void ScanPickable(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            Pickable pickable = prefab.GetComponent<Pickable>();
            if (pickable == null) return;
            if (pickable.m_itemPrefab != null)
            {
                string name = pickable.m_itemPrefab.name;
                if (ShouldTrack(rows, name)) Ensure(rows, name).Sources.Add("Pickable:" + prefab.name + " amount=" + pickable.m_amount);
            }
            if (pickable.m_extraDrops != null && pickable.m_extraDrops.m_drops != null) ScanDropTable("PickableExtra:" + prefab.name, pickable.m_extraDrops, rows);
        }

        /// <summary>
        /// Unlike the other scanners, this one falls back to a child Container, including inactive
        /// children because of the true argument. Its "Container:" prefix is what
        /// CONTAINER_LOOT_EXTENSION status checks for.
        /// </summary>
        private static void ScanContainer(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            Container container = prefab.GetComponent<Container>();
            if (container == null) container = prefab.GetComponentInChildren<Container>(true);
            if (container == null || container.m_defaultItems == null || container.m_defaultItems.m_drops == null) return;
            ScanDropTable("Container:" + prefab.name, container.m_defaultItems, rows);
        }

        /// <summary>
        /// Each trade entry records price, stack size and required global key; a null key prints as
        /// an empty "key=".
        /// </summary>
        private static void ScanTrader(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            Trader trader = prefab.GetComponent<Trader>();
            if (trader == null || trader.m_items == null) return;
            for (int i = 0; i < trader.m_items.Count; i++)
            {
                Trader.TradeItem trade = trader.m_items[i];
                if (trade == null || trade.m_prefab == null || trade.m_prefab.gameObject == null) continue;
                string name = trade.m_prefab.gameObject.name;
                if (!ShouldTrack(rows, name)) continue;
                Ensure(rows, name).Sources.Add("Trader:" + prefab.name + " price=" + trade.m_price + " stack=" + trade.m_stack + " key=" + (trade.m_requiredGlobalKey ?? string.Empty));
            }
        }

        /// <summary>
        /// Only the honey item is recorded, as a source with no amount.
        /// </summary>
        private static void ScanBeehive(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            Beehive beehive = prefab.GetComponent<Beehive>();
            if (beehive == null || beehive.m_honeyItem == null || beehive.m_honeyItem.gameObject == null) return;
            string name = beehive.m_honeyItem.gameObject.name;
            if (ShouldTrack(rows, name)) Ensure(rows, name).Sources.Add("Beehive:" + prefab.name);
        }

        /// <summary>
        /// Build pieces only consume resources. Only the base amount is recorded, because build
        /// requirements are labelled without the per-level part used for recipes.
        /// </summary>
        private static void ScanPiece(GameObject prefab, Dictionary<string, ResourceRow> rows)
        {
            Piece piece = prefab.GetComponent<Piece>();
            if (piece == null || piece.m_resources == null) return;
            for (int i = 0; i < piece.m_resources.Length; i++)
            {
                Piece.Requirement req = piece.m_resources[i];
                string name = RequirementName(req);
                if (ShouldTrack(rows, name)) Ensure(rows, name).Consumers.Add("BuildPiece:" + prefab.name + " amount=" + (req != null ? req.m_amount : 0));
            }
        }

        /// <summary>
        /// Shared by all drop-table scanners. Each tracked entry gets the caller's prefix plus
        /// weight and stack range. Example: "MineRock5:rock_x weight=1 amount=2-4".
        /// </summary>
        private static void ScanDropTable(string source, DropTable table, Dictionary<string, ResourceRow> rows)
        {
            if (table == null || table.m_drops == null) return;
            for (int i = 0; i < table.m_drops.Count; i++)
            {
                DropTable.DropData drop = table.m_drops[i];
                string name = drop.m_item != null ? drop.m_item.name : string.Empty;
                if (ShouldTrack(rows, name)) Ensure(rows, name).Sources.Add(source + " weight=" + drop.m_weight + " amount=" + drop.m_stackMin + "-" + drop.m_stackMax);
            }
        }

        /// <summary>
        /// Produces the graph TSV with one line per row, sorted by name. For each row it computes a
        /// policy, an acquisition status from the collected sources, and a semicolon-terminated
        /// flag string. Example: an untracked-set "Foo_bal" with no sources and no consumers gets
        /// "SOURCE_REVIEW_REQUIRED;NO_KNOWN_CONSUMER;", policy AUTO_DETECT and status
        /// SOURCE_REVIEW_REQUIRED.
        /// </summary>
        private static string BuildGraph(Dictionary<string, ResourceRow> rows)
        {
            List<string> names = new List<string>(rows.Keys);
            // Both rows and the labels inside them (via Join) are sorted ordinally, so repeated
            // runs over the same data produce identical files regardless of hash-set order.
            names.Sort(StringComparer.Ordinal);
            StringBuilder sb = new StringBuilder(128 * 1024);
            sb.AppendLine("PrefabID\tSources\tConsumers\tSourcePolicy\tAcquisitionStatus\tFlags");
            for (int i = 0; i < names.Count; i++)
            {
                ResourceRow row = rows[names[i]];
                string flags = string.Empty;
                // The policy comes from GetSourcePolicy's first-match order, but the flags below
                // test each set on its own, so policy and flags can differ for names in several
                // sets.
                string policy = GetSourcePolicy(row.Name);
                bool intentionalFutureProvider = IntentionalFutureProvider.Contains(row.Name);
                bool crossModOrFuture = CrossModOrFutureSource.Contains(row.Name);
                bool expectedFutureWorldSource = ExpectedFutureWorldSource.Contains(row.Name);
                bool monsterMayhemTrophy = IsMonsterMayhemTrophy(row.Name);
                bool monsterMayhemProvided = MonsterMayhemProvidedSource.Contains(row.Name);
                bool removeIfPresent = RemoveIfPresent.Contains(row.Name);
                bool developerOnly = DeveloperOnly.Contains(row.Name);
                bool futureHidden = FutureHiddenContent.Contains(row.Name);
                // These categories are expected to lack sources, so they are excluded from the
                // review flag below.
                bool lowTierNoSourceExpected = removeIfPresent || developerOnly || futureHidden
                    || EndgameNoExtraBmmDrop.Contains(row.Name);
                // Review is requested only for a sourceless row outside every exempt category. A
                // sourceless "TrophyX_bal" is exempt because it counts as a monster-mayhem trophy
                // by name pattern.
                if (!intentionalFutureProvider && !crossModOrFuture && !expectedFutureWorldSource
                    && !monsterMayhemTrophy && !monsterMayhemProvided && !lowTierNoSourceExpected
                    && row.Sources.Count == 0)
                    flags += "SOURCE_REVIEW_REQUIRED;";
                // Dormant future providers and stale content are exempt from the consumer check;
                // everything else without even a PlayerUse label is flagged.
                if (!intentionalFutureProvider && !removeIfPresent && row.Consumers.Count == 0) flags += "NO_KNOWN_CONSUMER;";
                if (intentionalFutureProvider) flags += "FUTURE_PROVIDER;INTENTIONAL_DORMANT;";
                if (crossModOrFuture) flags += "CROSS_MOD_OR_FUTURE_SOURCE;";
                if (expectedFutureWorldSource) flags += "EXPECTED_FUTURE_WORLD_SOURCE;";
                // This flag is raised only when no source was found, and is suppressed for
                // future-hidden names. TrophyGreywatcher_bal matches the trophy pattern but is
                // future-hidden, so it gets FUTURE_CONTENT_HIDDEN instead.
                if ((monsterMayhemTrophy || monsterMayhemProvided
                    || RequiredBmmPrimarySource.Contains(row.Name) || RareBmmSecondarySource.Contains(row.Name))
                    && !futureHidden && row.Sources.Count == 0)
                    flags += "MONSTER_MAYHEM_SOURCE;";
                if (removeIfPresent) flags += "REMOVE_FROM_RUNTIME_DATA;";
                if (developerOnly) flags += "DEVELOPER_ONLY;NO_ACQUISITION_REQUIRED;";
                if (futureHidden) flags += "FUTURE_CONTENT_HIDDEN;NO_CURRENT_DROP_REQUIRED;";
                if (WorldOnlyNoCreatureDrop.Contains(row.Name)) flags += "WORLD_SOURCE_ONLY;NO_CHARACTERDROP_EXPECTED;";
                if (ContainerLootExtension.Contains(row.Name)) flags += "CONTAINER_LOOT_EXTENSION;";
                if (EndgameNoExtraBmmDrop.Contains(row.Name)) flags += "ENDGAME;NO_EXTRA_BMM_DROP;";
                // Upgrader0–6 get this flag. Upgrader7 is excluded by IsShiftedIdol's range and is
                // covered by the endgame set instead.
                if (IsShiftedIdol(row.Name)) flags += "CRAFT_PLUS_SHIFTED_ELITE_AND_BOSS_RARE_DROP;";
                if (RareBmmSecondarySource.Contains(row.Name)) flags += "RARE_SECONDARY_CREATURE_SOURCE;";
                if (DeepNorthMarkers.Contains(row.Name)) flags += "DEEP_NORTH;";
                // The acquisition status must use the same policy string computed above, because
                // GetAcquisitionStatus branches on those exact literals.
                string acquisition = GetAcquisitionStatus(row, policy);
                sb.Append(Escape(row.Name)).Append('\t').Append(Escape(Join(row.Sources))).Append('\t').Append(Escape(Join(row.Consumers))).Append('\t').Append(Escape(policy)).Append('\t').Append(Escape(acquisition)).Append('\t').Append(Escape(flags)).AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Checks the sets in this order and returns the first match. Names in no set, including
        /// the scan-failure row, fall to AUTO_DETECT. Example: Upgrader7Armor is an idol but not a
        /// shifted one, and it sits in the endgame set, so it gets
        /// CRAFT_PLUS_EXISTING_ENDGAME_SOURCE.
        /// </summary>
        private static string GetSourcePolicy(string name)
        {
            if (RemoveIfPresent.Contains(name)) return "REMOVE_STALE_CONTENT";
            if (DeveloperOnly.Contains(name)) return "DEVELOPER_ONLY";
            if (FutureHiddenContent.Contains(name)) return "FUTURE_CONTENT_HIDDEN";
            if (WorldOnlyNoCreatureDrop.Contains(name)) return "WORLD_RESOURCE_ONLY";
            if (ContainerLootExtension.Contains(name)) return "CONTAINER_LOOT_EXTENSION";
            if (EndgameNoExtraBmmDrop.Contains(name)) return "CRAFT_PLUS_EXISTING_ENDGAME_SOURCE";
            if (IsShiftedIdol(name)) return "CRAFT_PLUS_SHIFTED_ELITE_AND_BOSS_RARE_DROP";
            if (RequiredBmmPrimarySource.Contains(name)) return "BMM_PRIMARY_CREATURE_SOURCE";
            if (RareBmmSecondarySource.Contains(name)) return "BMM_RARE_SECONDARY_SOURCE";
            if (MonsterMayhemProvidedSource.Contains(name) || IsMonsterMayhemTrophy(name)) return "MONSTER_MAYHEM_SOURCE";
            if (IntentionalFutureProvider.Contains(name)) return "INTENTIONAL_DORMANT";
            if (CrossModOrFutureSource.Contains(name)) return "CROSS_MOD_OR_FUTURE_SOURCE";
            if (ExpectedFutureWorldSource.Contains(name)) return "EXPECTED_FUTURE_WORLD_SOURCE";
            return "AUTO_DETECT";
        }

        /// <summary>
        /// Maps a policy and the row's source labels to a status string, mostly by looking for
        /// label prefixes. Policies without a branch here (AUTO_DETECT, INTENTIONAL_DORMANT, the
        /// cross-mod and future-world ones) fall through to a plain has-any-source check.
        /// </summary>
        private static string GetAcquisitionStatus(ResourceRow row, string policy)
        {
            bool hasSource = row.Sources.Count > 0;
            if (string.Equals(policy, "REMOVE_STALE_CONTENT", StringComparison.Ordinal))
                return "REMOVE_IF_PRESENT";
            if (string.Equals(policy, "DEVELOPER_ONLY", StringComparison.Ordinal))
                return "OK_NO_PLAYER_SOURCE_REQUIRED";
            if (string.Equals(policy, "FUTURE_CONTENT_HIDDEN", StringComparison.Ordinal))
                return "OK_NO_CURRENT_SOURCE_REQUIRED";
            // The endgame check needs one "Recipe:" source plus at least one source of any other
            // kind, such as Creature, Trader or MineRock. Example: only a recipe source gives
            // MISSING_EXISTING_ENDGAME_SOURCE.
            if (string.Equals(policy, "CRAFT_PLUS_EXISTING_ENDGAME_SOURCE", StringComparison.Ordinal))
            {
                bool hasCraft = HasSourcePrefix(row.Sources, "Recipe:");
                bool hasEndgame = false;
                // Any non-empty label without the Recipe prefix counts as the endgame source.
                foreach (string source in row.Sources)
                {
                    if (!string.IsNullOrEmpty(source) && !source.StartsWith("Recipe:", StringComparison.Ordinal))
                    {
                        hasEndgame = true;
                        break;
                    }
                }
                if (hasCraft && hasEndgame) return "OK_CRAFT_AND_ENDGAME_SOURCE";
                if (!hasCraft && !hasEndgame) return "MISSING_CRAFT_AND_ENDGAME_SOURCE";
                return hasCraft ? "MISSING_EXISTING_ENDGAME_SOURCE" : "MISSING_CRAFT_SOURCE";
            }
            // For world-only items, a creature source wins over everything else and is reported as
            // an error. Example: ErythiumOre_bal found only on a MineRock5 is OK, but adding any
            // "Creature:" label turns it into ERROR_UNEXPECTED_CREATURE_SOURCE.
            if (string.Equals(policy, "WORLD_RESOURCE_ONLY", StringComparison.Ordinal))
            {
                return HasSourcePrefix(row.Sources, "Creature:")
                    ? "ERROR_UNEXPECTED_CREATURE_SOURCE"
                    : (hasSource ? "OK" : "MISSING_WORLD_SOURCE");
            }
            // Only container sources satisfy this policy; a recipe or world source alone still
            // reports MISSING_CONTAINER_SOURCE.
            if (string.Equals(policy, "CONTAINER_LOOT_EXTENSION", StringComparison.Ordinal))
                return HasSourcePrefix(row.Sources, "Container:") ? "OK" : "MISSING_CONTAINER_SOURCE";
            // All three creature-source policies accept only "Creature:" labels; for example, a
            // trader or pickable source still reports MISSING_BMM_CREATURE_SOURCE.
            if (string.Equals(policy, "BMM_PRIMARY_CREATURE_SOURCE", StringComparison.Ordinal)
                || string.Equals(policy, "BMM_RARE_SECONDARY_SOURCE", StringComparison.Ordinal)
                || string.Equals(policy, "MONSTER_MAYHEM_SOURCE", StringComparison.Ordinal))
            {
                return HasSourcePrefix(row.Sources, "Creature:") ? "OK" : "MISSING_BMM_CREATURE_SOURCE";
            }
            // Shifted idols need both a recipe and a creature drop; each missing half has its own
            // status.
            if (string.Equals(policy, "CRAFT_PLUS_SHIFTED_ELITE_AND_BOSS_RARE_DROP", StringComparison.Ordinal))
            {
                bool hasCraft = HasSourcePrefix(row.Sources, "Recipe:");
                bool hasRare = HasSourcePrefix(row.Sources, "Creature:");
                if (hasCraft && hasRare) return "OK_CRAFT_AND_RARE_LOOT";
                if (!hasCraft && !hasRare) return "MISSING_CRAFT_AND_RARE_LOOT";
                return hasCraft ? "MISSING_RARE_BMM_LOOT" : "MISSING_CRAFT_SOURCE";
            }
            // Fallback used by AUTO_DETECT and the policies without their own branch above.
            return hasSource ? "OK" : "SOURCE_REVIEW_REQUIRED";
        }

        /// <summary>
        /// Case-sensitive ordinal prefix test over the label set; returns false for a null or empty
        /// set.
        /// </summary>
        private static bool HasSourcePrefix(HashSet<string> sources, string prefix)
        {
            if (sources == null || sources.Count == 0) return false;
            foreach (string source in sources)
                if (!string.IsNullOrEmpty(source) && source.StartsWith(prefix, StringComparison.Ordinal)) return true;
            return false;
        }

        /// <summary>
        /// True for Upgrader0Armor through Upgrader7Weapon (16 exact names), compared
        /// case-sensitively.
        /// </summary>
        private static bool IsAnyIdol(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            for (int i = 0; i <= 7; i++)
            {
                if (string.Equals(name, "Upgrader" + i + "Armor", StringComparison.Ordinal)
                    || string.Equals(name, "Upgrader" + i + "Weapon", StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same pattern with the range stopping at 6, so Upgrader7Armor and Upgrader7Weapon are
        /// idols but not shifted ones.
        /// </summary>
        private static bool IsShiftedIdol(string name)
        {
            if (string.IsNullOrEmpty(name)) return false;
            for (int i = 0; i <= 6; i++)
            {
                if (string.Equals(name, "Upgrader" + i + "Armor", StringComparison.Ordinal)
                    || string.Equals(name, "Upgrader" + i + "Weapon", StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// One line per recipe with an output, in database order and not sorted, including disabled
        /// recipes, with their enabled value shown in a column. Requirements are formatted by
        /// Requirements().
        /// </summary>
        private static string BuildRecipeReport(ObjectDB db)
        {
            StringBuilder sb = new StringBuilder(96 * 1024);
            sb.AppendLine("Output\tRecipeName\tEnabled\tStation\tMinLevel\tAmount\tRequirements");
            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                Recipe recipe = db.m_recipes[i];
                if (recipe == null || recipe.m_item == null || recipe.m_item.gameObject == null) continue;
                sb.Append(Escape(recipe.m_item.gameObject.name)).Append('\t').Append(Escape(recipe.name)).Append('\t').Append(recipe.m_enabled).Append('\t').Append(Escape(StationName(recipe.m_craftingStation))).Append('\t').Append(recipe.m_minStationLevel).Append('\t').Append(recipe.m_amount).Append('\t').Append(Escape(Requirements(recipe.m_resources))).AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Lists recipes whose station is named blackforge, ignoring case, and that LooksDeepNorth
        /// accepts, then prints the count. Recipes without a station are skipped here rather than
        /// shown as NONE.
        /// </summary>
        private static string BuildDeepNorthAudit(ObjectDB db)
        {
            StringBuilder sb = new StringBuilder(16 * 1024);
            sb.AppendLine("RalneZo - Deep North / Black Forge runtime audit");
            sb.AppendLine("Recipes below still target Black Forge while looking Deep-North-related.");
            sb.AppendLine();
            int count = 0;
            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                Recipe recipe = db.m_recipes[i];
                if (recipe == null || recipe.m_item == null || recipe.m_item.gameObject == null
                    || recipe.m_craftingStation == null)
                {
                    continue;
                }
                // Uses the station's GameObject name when available, else the component's own
                // name; StationName is not used because it would return "NONE" instead.
                string station = recipe.m_craftingStation.gameObject != null ? recipe.m_craftingStation.gameObject.name : recipe.m_craftingStation.name;
                if (!string.Equals(station, "blackforge", StringComparison.OrdinalIgnoreCase)) continue;
                // This one bundle output is always left out of the audit, even when it matches the
                // other tests.
                if (string.Equals(recipe.m_item.gameObject.name, "BundleRuneforgeBench_bal", StringComparison.Ordinal))
                    continue;
                // The count only includes recipes that pass every filter above, so it equals the
                // number of listed lines.
                if (!LooksDeepNorth(recipe)) continue;
                count++;
                sb.AppendLine(recipe.m_item.gameObject.name + " | " + recipe.name + " | " + Requirements(recipe.m_resources));
            }
            sb.AppendLine();
            sb.AppendLine("Remaining candidates: " + count);
            return sb.ToString();
        }

        /// <summary>
        /// Tabulates every item with positive health, stamina or eitr food values, or that
        /// ProductionConversionCatalog marks as material-only, whatever its name suffix. Each row
        /// lists all recipes producing it, grouped by output name in a first pass.
        /// </summary>
        private static string BuildFoodReport(ObjectDB db)
        {
            // An output made by several recipes collects all of them in database order; they are
            // later joined with " | ".
            Dictionary<string, List<string>> recipesByOutput = new Dictionary<string, List<string>>(StringComparer.Ordinal);
            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                Recipe recipe = db.m_recipes[i];
                if (recipe == null || recipe.m_item == null || recipe.m_item.gameObject == null) continue;
                string output = recipe.m_item.gameObject.name;
                List<string> recipes;
                if (!recipesByOutput.TryGetValue(output, out recipes))
                {
                    recipes = new List<string>();
                    recipesByOutput.Add(output, recipes);
                }
                recipes.Add(recipe.name + " @ " + StationName(recipe.m_craftingStation) + " L" + recipe.m_minStationLevel + " -> " + recipe.m_amount + " :: " + Requirements(recipe.m_resources));
            }

            List<GameObject> foods = new List<GameObject>();
            for (int i = 0; i < db.m_items.Count; i++)
            {
                GameObject item = db.m_items[i];
                if (item == null) continue;
                ItemDrop drop = item.GetComponent<ItemDrop>();
                if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) continue;
                ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
                // Zero or negative food values count as no food stats.
                bool hasFoodStats = shared.m_food > 0.0f || shared.m_foodStamina > 0.0f || shared.m_foodEitr > 0.0f;
                bool materialOnly = Brivovel.Building.ProductionConversionCatalog.IsMaterialOnly(item.name);
                if (!hasFoodStats && !materialOnly) continue;
                foods.Add(item);
            }
            // Sorts by name ordinally; a null entry would sort as an empty name, though the filter
            // above only adds non-null items.
            foods.Sort(delegate(GameObject a, GameObject b) { return string.Compare(a != null ? a.name : string.Empty, b != null ? b.name : string.Empty, StringComparison.Ordinal); });

            StringBuilder sb = new StringBuilder(96 * 1024);
            sb.AppendLine("PrefabID\tNameToken\tLocalizedName\tItemType\tKind\tProcessingTargets\tHealth\tStamina\tEitr\tHealthRegen\tDurationSec\tWeight\tStack\tRecipeCount\tRecipes");
            for (int i = 0; i < foods.Count; i++)
            {
                GameObject item = foods[i];
                ItemDrop drop = item.GetComponent<ItemDrop>();
                // The selection loop already required a non-null ItemDrop, item data and shared
                // data, so these dereferences do not repeat the checks.
                ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
                string nameToken = shared.m_name ?? string.Empty;
                // Without a Localization instance the raw token is shown in both name columns.
                string localized = Localization.instance != null ? Localization.instance.Localize(nameToken) : nameToken;
                bool materialOnly = Brivovel.Building.ProductionConversionCatalog.IsMaterialOnly(item.name);
                bool hasFoodStats = shared.m_food > 0.0f || shared.m_foodStamina > 0.0f || shared.m_foodEitr > 0.0f;
                // Material-only takes precedence: a material-only item with food values is
                // INTERMEDIATE_WITH_FOOD_STATS, without them INTERMEDIATE, and anything else
                // selected is FINAL_FOOD.
                string kind = materialOnly ? (hasFoodStats ? "INTERMEDIATE_WITH_FOOD_STATS" : "INTERMEDIATE") : "FINAL_FOOD";
                List<string> recipes;
                recipesByOutput.TryGetValue(item.name, out recipes);
                // Items with no producing recipe get an empty Recipes column and a RecipeCount of
                // 0.
                string joinedRecipes = recipes != null && recipes.Count > 0 ? string.Join(" | ", recipes.ToArray()) : string.Empty;
                sb.Append(Escape(item.name)).Append('\t').Append(Escape(nameToken)).Append('\t').Append(Escape(localized)).Append('\t').Append(shared.m_itemType).Append('\t').Append(kind).Append('\t').Append(Escape(Brivovel.Building.ProductionConversionCatalog.DescribeTargets(item.name))).Append('\t').Append(shared.m_food).Append('\t').Append(shared.m_foodStamina).Append('\t').Append(shared.m_foodEitr).Append('\t').Append(shared.m_foodRegen).Append('\t').Append(shared.m_foodBurnTime).Append('\t').Append(shared.m_weight).Append('\t').Append(shared.m_maxStackSize).Append('\t').Append(recipes != null ? recipes.Count : 0).Append('\t').Append(Escape(joinedRecipes)).AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// A recipe counts as Deep North if its output name contains "gold" in any case, or if any
        /// requirement is a Deep North marker other than exactly "Gold" or "Ice". A GoldOre
        /// requirement still qualifies, because only the exact name Gold is excluded.
        /// </summary>
        private static bool LooksDeepNorth(Recipe recipe)
        {
            string output = recipe.m_item != null && recipe.m_item.gameObject != null ? recipe.m_item.gameObject.name : string.Empty;
            // This test is case-insensitive and substring-based, so it matches any output with
            // "gold" anywhere in its name.
            if (output.IndexOf("Gold", StringComparison.OrdinalIgnoreCase) >= 0) return true;
            if (recipe.m_resources == null) return false;
            for (int i = 0; i < recipe.m_resources.Length; i++)
            {
                string name = RequirementName(recipe.m_resources[i]);
                if (DeepNorthMarkers.Contains(name) && name != "Gold" && name != "Ice") return true;
            }
            return false;
        }

        /// <summary>
        /// Formats requirements as name, "x", base amount, "+", per-level amount and "/lvl", joined
        /// by ";". Example: Wood 3 plus 1 per level and Stone 2 gives "Woodx3+1/lvl;Stonex2+0/lvl".
        /// Null or empty arrays give an empty string.
        /// </summary>
        private static string Requirements(Piece.Requirement[] requirements)
        {
            if (requirements == null || requirements.Length == 0) return string.Empty;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < requirements.Length; i++)
            {
                if (i > 0) sb.Append(";");
                Piece.Requirement req = requirements[i];
                // A null entry still produces a segment, with an empty name and zero amounts, so
                // positions stay aligned with the array.
                sb.Append(RequirementName(req)).Append("x").Append(req != null ? req.m_amount : 0).Append("+").Append(req != null ? req.m_amountPerLevel : 0).Append("/lvl");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns an empty string for any missing link. Callers rely on this, because ShouldTrack
        /// rejects empty names.
        /// </summary>
        private static string RequirementName(Piece.Requirement req)
        {
            if (req == null || req.m_resItem == null || req.m_resItem.gameObject == null) return string.Empty;
            return req.m_resItem.gameObject.name;
        }

        /// <summary>
        /// Same empty-string convention for conversion ends, which makes an unset side of a
        /// conversion untracked.
        /// </summary>
        private static string ItemDropName(ItemDrop item)
        {
            if (item == null || item.gameObject == null) return string.Empty;
            return item.gameObject.name;
        }

        /// <summary>
        /// "NONE" marks a recipe without a station in both labels and reports.
        /// </summary>
        private static string StationName(CraftingStation station)
        {
            if (station == null || station.gameObject == null) return "NONE";
            return station.gameObject.name;
        }

        /// <summary>
        /// A name is tracked if it is non-empty, not ignored, and either already has a row or
        /// matches the same admission rules BuildRows uses. Scans can therefore add rows for names
        /// not present in the item list.
        /// </summary>
        private static bool ShouldTrack(Dictionary<string, ResourceRow> rows, string name)
        {
            return !string.IsNullOrEmpty(name)
                && !Brivovel.Equipment.EquipmentIgnoreWeaponIds.ShouldIgnore(name)
                && (rows.ContainsKey(name) || name.EndsWith("_bal", StringComparison.Ordinal)
                    || DeepNorthMarkers.Contains(name) || IsAnyIdol(name));
        }

        /// <summary>
        /// Pattern match with case-insensitive Trophy prefix and _bal suffix; no set is consulted.
        /// </summary>
        private static bool IsMonsterMayhemTrophy(string name)
        {
            return !string.IsNullOrEmpty(name) && name.StartsWith("Trophy", StringComparison.OrdinalIgnoreCase) && name.EndsWith("_bal", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sorted ordinally so the output is deterministic. Labels are joined with " | ", which is
        /// also the separator used inside the food report's recipe column.
        /// </summary>
        private static string Join(HashSet<string> values)
        {
            if (values == null || values.Count == 0) return string.Empty;
            List<string> list = new List<string>(values);
            list.Sort(StringComparer.Ordinal);
            return string.Join(" | ", list.ToArray());
        }

        /// <summary>
        /// Tabs and line breaks would split TSV columns or rows, so they become spaces; null and
        /// empty both become an empty field.
        /// </summary>
        private static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return value.Replace("\t", " ").Replace("\r", " ").Replace("\n", " ");
        }

        /// <summary>
        /// Failures are stored as Sources on a pseudo-row named __DIAGNOSTIC_SCAN_FAILURES__, which
        /// sorts into the graph like any item. Having sources, it reports AUTO_DETECT and OK, and
        /// its lack of consumers gives it NO_KNOWN_CONSUMER.
        /// </summary>
        private static void RecordScanFailure(Dictionary<string, ResourceRow> rows, string prefab, string component, Exception ex)
        {
            ResourceRow row = Ensure(rows, "__DIAGNOSTIC_SCAN_FAILURES__");
            row.Sources.Add(prefab + "/" + component + ": " + ex.GetType().Name + " " + ex.Message);
        }
    }
}
