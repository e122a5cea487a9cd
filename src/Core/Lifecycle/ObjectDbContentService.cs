using System;
using System.Collections.Generic;
using Brivovel.Alchemy;
using Brivovel.Building;
using Brivovel.Core.Assets;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using Brivovel.Crafting;
using Brivovel.Equipment;
using Brivovel.Features.Combat;
using Brivovel.Features.FishingThrowing;
using Brivovel.Features.Forsaken;
using Brivovel.Features.QualityOfLife;
using Brivovel.Fletcher;
using Brivovel.Status;
using UnityEngine;

namespace Brivovel.Core.Lifecycle
{
    /// <summary>
    /// Puts the mod's content into an ObjectDB: item prefabs, status effects, the services that
    /// configure items against the database, then recipes, recipe edits and the runtime recipe
    /// index. Each step is isolated, so one failing service leaves the others in place. The
    /// services guard themselves against repeats and check their own feature switches.
    /// </summary>
    internal static class ObjectDbContentService
    {
        /// <summary>
        /// The database last initialized. Awake on the same instance is not repeated; a copy into
        /// it (ReinitializeAfterCopy) or Reset allows a new pass.
        /// </summary>
        private static ObjectDB _initializedDb;
        /// <summary>
        /// The item rebalance adds to the prefabs' shared data, and the prefabs outlive every
        /// ObjectDB, so it runs once per process and Reset leaves this set.
        /// </summary>
        private static bool _itemEditsApplied;

        /// <summary>
        /// A database counts once it has item and recipe lists and at least one item.
        /// </summary>
        internal static bool IsValid(ObjectDB db)
        {
            return db != null && db.m_items != null && db.m_recipes != null && db.m_items.Count > 0;
        }

        internal static void Reset()
        {
            _initializedDb = null;
        }

        /// <summary>
        /// Every item prefab the mod loaded or generated, each name once.
        /// </summary>
        internal static IEnumerable<GameObject> CollectAllLoadedItemPrefabs()
        {
            AssetRegistry.RebuildAllItemDropPrefabs();
            return new List<GameObject>(AssetRegistry.AllItemDropPrefabs);
        }

        /// <summary>
        /// Hand recipes first, then by crafting station name, station level and item name, so the
        /// crafting lists keep one order between runs. Null recipes go last.
        /// </summary>
        internal static int SortRecipesForRuntime(Recipe a, Recipe b)
        {
            if (ReferenceEquals(a, b)) return 0;
            if (a == null) return 1;
            if (b == null) return -1;
            int comparison = string.CompareOrdinal(StationName(a), StationName(b));
            if (comparison != 0) return comparison;
            comparison = a.m_minStationLevel.CompareTo(b.m_minStationLevel);
            if (comparison != 0) return comparison;
            comparison = string.CompareOrdinal(ItemName(a), ItemName(b));
            return comparison != 0 ? comparison : string.CompareOrdinal(a.name, b.name);
        }

        internal static void InitializeAll(ObjectDB db)
        {
            if (!IsValid(db) || ReferenceEquals(_initializedDb, db)) return;
            Apply(db);
        }

        /// <summary>
        /// The copied lists replace the database's content, so the whole pass runs again on the
        /// same instance.
        /// </summary>
        internal static void ReinitializeAfterCopy(ObjectDB db)
        {
            if (!IsValid(db)) return;
            Apply(db);
        }

        private static void Apply(ObjectDB db)
        {
            _initializedDb = db;
            Step("Content resolver", () => ContentResolver.PrepareObjectDb(db, true));
            Step("Items", () => Launch.databaseAddMethods.AddItems(db, CollectAllLoadedItemPrefabs()));
            Step("Generated alchemy items", () => { if (!AlchemyGeneratedPrefabFactory.IsBuilt) AlchemyGeneratedPrefabFactory.Build(db); });
            Step("Status effects", () =>
            {
                AlchemyProductEffectFactory.BuildCodeDefinedStatuses(AssetRegistry.GeneratedStatusEffects);
                Launch.databaseAddMethods.AddStatusEffects(db, AssetRegistry.AllStatusEffects);
            });
            Step("Armor harmony effects", () => { ArmorHarmonyStatusFactory.Initialize(db); ArmorHarmonyStatusFactory.Rebind(db); });
            Step("Belt effects", () => { BeltStatusFactory.Initialize(db); BeltStatusFactory.Rebind(db); });
            Step("Alchemy items", () => AlchemyProductEffectFactory.BindGeneratedItems(db));
            Step("Item edits", () =>
            {
                if (_itemEditsApplied) return;
                _itemEditsApplied = true;
                Launch.itemEdits.editItems(db.m_items);
            });
            Step("Equipment items", () => { if (FeatureGate.Enabled(RuntimeFeature.Equipment)) EquipmentItemPipeline.ApplyObjectDb(db.m_items); });
            Step("Forge potential", () => ForgePotentialService.Apply(db));
            Step("Rings", () => RingBootstrap.Install(db));
            Step("Soulblight weapons", () => SoulblightWeaponContentService.ApplyObjectDb(db));
            Step("Accessories", () => AccessoryItemService.ApplyObjectDb(db));
            Step("Curse artifacts", () => CurseArtifactService.ApplyObjectDb(db));
            Step("Elemental statuses", () => ElementalDamageReworkService.RegisterStatuses(db));
            Step("Wet tuning", () => Brivovel.Features.WetTuningService.Apply(db));
            Step("Hearthstone", () => HearthstoneService.RegisterObjectDb(db));
            Step("Metal scrap teleport", () => Brivovel.Features.MetalScrapTeleportService.Apply(db));
            Step("Perfect meals", () => PerfectMealService.InitializeObjectDb(db));
            Step("Fletcher items", () =>
            {
                FletcherPrefabService.Build(db);
                Launch.databaseAddMethods.AddItems(db, CollectAllLoadedItemPrefabs());
            });
            Step("Build pieces", () => BuildPieceTableService.SetupObjectDb(db, AssetRegistry.BuildPieces));
            Step("Monster terrain dig", () => Brivovel.NPC.MonsterTerrainDigService.Apply(db));
            Step("Fishing and throwing", () => FishingThrowingContent.Apply(db, true));
            Step("Recipes", () =>
            {
                if (FeatureGate.Enabled(RuntimeFeature.Crafting))
                    Launch.databaseAddMethods.AddFinalRecipes(db, Launch.recipeFactory.CreateRecipes(db.m_items, AssetRegistry.Items));
            });
            Step("Equipment recipes", () => Launch.databaseAddMethods.AddFinalRecipes(db, Launch.recipeFactory.CreateEquipmentRecipes(new List<GameObject>(AssetRegistry.EquipmentItems))));
            Step("Fletcher recipes", () => FletcherLegacyRecipes.Reconcile(db));
            Step("Existing recipe edits", () => ExistingRecipeEditService.Apply(db));
            Step("Perfect meal sources", () =>
            {
                PerfectMealService.ReconcileCraftableRecipeSources(db);
                PerfectMealService.ReconcileBalancedFoodStats(db);
            });
            Step("Status icons", () => StatusIconAuditService.RepairMissingIcons(db));
            Step("Recipe order", () =>
            {
                db.m_recipes.Sort(SortRecipesForRuntime);
                RuntimeRegistry.Recipes.Rebuild(db);
            });
            ModLog.DiagnosticInfo("Lifecycle", "ObjectDB content ready: items=" + db.m_items.Count + ", recipes=" + db.m_recipes.Count + ".");
        }

        private static void Step(string name, Action step)
        {
            try { step(); }
            catch (Exception ex)
            {
                ModLog.ErrorOnce("norlazo-objectdb:" + name, "ObjectDB content step failed for " + name + ": " + ex);
            }
        }

        private static string StationName(Recipe recipe)
        {
            return recipe.m_craftingStation != null ? recipe.m_craftingStation.name ?? string.Empty : string.Empty;
        }

        private static string ItemName(Recipe recipe)
        {
            return recipe.m_item != null ? recipe.m_item.name ?? string.Empty : string.Empty;
        }
    }
}
