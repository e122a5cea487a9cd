/*
 * Rewrites game crafting recipes one at a time: it changes crafting and repair stations, minimum
 * station levels, output amounts, enabled flags and ingredient lists. Prepare must first receive a
 * non-empty item list; ApplySingle is then called once per recipe. ApplySingle saves the recipe's
 * fields, runs station retargeting and the per-item requirement tables when the crafting feature
 * is on, and the legacy equipment overrides when the equipment feature is on. It then checks the
 * new cost and either restores the saved fields or disables the recipe. The instance fields carry
 * the current recipe's log context and a failed-lookup flag between ApplySingle and createReq.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Crafting
{
    /// <summary>
    /// Holds per-pass state, so one instance should handle one recipe at a time: createReq reads
    /// _activeRecipeContext and writes _invalidRecipeCost, and ApplySingle sets and clears both
    /// around each recipe.
    /// </summary>
    public class RecipeEdits
    {
        /// <summary>
        /// Set only by Prepare. ApplySingle reads it only to refuse work while it is still null, so
        /// a failed or skipped Prepare leaves every later ApplySingle call doing nothing.
        /// </summary>
        private List<GameObject> items;
        /// <summary>
        /// Label passed to RecipeItemResolver with each requirement lookup, in the form
        /// "RecipeEdits:" plus the recipe or item name. It is non-null only inside ApplySingle's
        /// try block; outside it createReq falls back to "RecipeEdits:&lt;unknown&gt;".
        /// </summary>
        private string _activeRecipeContext;
        /// <summary>
        /// Set to true by createReq whenever a requirement lookup returns null, and read by
        /// ApplySingle after all edits to decide on rollback. It is reset to false both before and
        /// after each recipe, so a failure never carries over to the next recipe.
        /// </summary>
        private bool _invalidRecipeCost;

        /// <summary>
        /// Item-name fragments for the fletcher tiers, where the tier number becomes the minimum
        /// station level. ApplyRecipeRetarget tests the tiers in order from 1 to 5 with ordinal
        /// substring matching, and the first tier with any fragment contained in the item name
        /// wins.
        /// </summary>
        private static readonly string[] FletcherLv1 = new[] { "ArrowFlint", "ArrowFire" };
        private static readonly string[] FletcherLv2 = new[] { "BoltBone", "ArrowIron", "ArrowBronze", "ArrowObsidian" };
        private static readonly string[] FletcherLv3 = new[] { "BoltIron", "ArrowSilver", "ArrowFrost", "ArrowPoison" };
        private static readonly string[] FletcherLv4 = new[] { "ArrowNeedle", "BoltBlackmetal", "BoltCarapace", "BoltFlametal", "ArrowCarapace" };
        /// <summary>
        /// Because matching is by substring and earlier tiers are tested first, a tier-5 name can
        /// be caught by a shorter tier-2 or tier-4 fragment. For example, "TurretBoltBone" contains
        /// "BoltBone" and is assigned level 2, and "TurretBoltFlametal" contains "BoltFlametal" and
        /// is assigned level 4.
        /// </summary>
        private static readonly string[] FletcherLv5 = new[] { "CharredBoneBolt", "ArrowCharred", "BoltCharred", "TurretBolt", "TurretBoltBone", "TurretBoltFlametal", "TurretBoltWood" };

        /// <summary>
        /// Gathers requirements for a single recipe and ignores null results from failed lookups,
        /// so the final array holds only resolved entries. It is a mutable struct used as a local:
        /// a copy taken before the first Add would get its own list, so it is passed around by
        /// calling methods on the local directly.
        /// </summary>
        private struct RequirementAccumulator
        {
            private List<Piece.Requirement> _items;

            /// <summary>
            /// Drops null requirements without error. That is why callers need _invalidRecipeCost:
            /// without the flag, a recipe with one failed lookup would silently become a shorter
            /// ingredient list.
            /// </summary>
            public void Add(Piece.Requirement requirement)
            {
                if (requirement == null)
                    return;

                // The list is created on the first real Add, so a default-initialized accumulator
                // that never receives a requirement allocates nothing.
                if (_items == null)
                    _items = new List<Piece.Requirement>(4);

                _items.Add(requirement);
            }

            /// <summary>
            /// Returns a new empty array rather than null when nothing was added. For example, if
            /// all four lookups fail, m_resources becomes a zero-length array and the validator in
            /// ApplySingle decides the outcome.
            /// </summary>
            public Piece.Requirement[] ToArray()
            {
                return _items == null ? new Piece.Requirement[0] : _items.ToArray();
            }
        }

        /// <summary>
        /// Runs only when the equipment feature is enabled, and after CheckRecipe. For the items it
        /// names, it therefore has the last word on station, level and ingredients. HelmetLeather
        /// and HelmetIron also appear in CheckRecipe, so with both features on the lists here
        /// replace the ones CheckRecipe built.
        /// </summary>
        private void ApplyLegacyEquipmentRecipeOverrides(Recipe recipe)
        {
            if (recipe == null || recipe.m_item == null)
                return;

            // Filled by the matching case and written to m_resources only after the switch, so
            // cases that return early never touch the existing ingredient list.
            RequirementAccumulator upgrade = default;

            switch (recipe.m_item.gameObject.name)
            {
                // Disables the recipe and returns before m_resources is assigned, so any
                // ingredient list CheckRecipe built earlier for this item stays on the disabled
                // recipe.
                case "SledgeStagbreaker":
                    recipe.m_enabled = false;
                    return;
                // Each createReq call gives a base amount and a per-level amount. For example,
                // DeerHide is 2 for the first craft and 1 for each quality upgrade, following
                // Valheim's Piece.Requirement split between m_amount and m_amountPerLevel.
                case "HelmetLeather":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.heavyWorkbench;
                    recipe.m_minStationLevel = 1;
                    upgrade.Add(createReq("DeerHide", 2, 1));
                    upgrade.Add(createReq("BoarHide_bal", 2, 1));
                    upgrade.Add(createReq("StrawThread_bal", 4, 2));
                    upgrade.Add(createReq("LeatherScraps", 8, 4));
                    break;
                case "HelmetDrake":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.ironworks;
                    recipe.m_minStationLevel = 1;
                    upgrade.Add(createReq("TrophyHatchling", 2, 1));
                    upgrade.Add(createReq("WolfPelt", 2, 1));
                    upgrade.Add(createReq("Crystal", 2, 1));
                    upgrade.Add(createReq("Silver", 16, 8));
                    break;
                case "HelmetIron":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.forge;
                    recipe.m_minStationLevel = 1;
                    upgrade.Add(createReq("TrollHide", 2, 1));
                    upgrade.Add(createReq("LeatherScraps", 8, 4));
                    upgrade.Add(createReq("Iron", 16, 8));
                    break;
                case "SpearWolfFang":
                    recipe.m_enabled = true;
                    recipe.m_minStationLevel = 1;
                    recipe.m_craftingStation = TableMapper.workbench;
                    upgrade.Add(createReq("TrophyBoar", 1, 1));
                    upgrade.Add(createReq("LeatherScraps", 14, 6));
                    upgrade.Add(createReq("Wood", 14, 6));
                    upgrade.Add(createReq("BoneFragments", 14, 6));
                    break;
                // Items not named here return without changes, leaving the stations, level and
                // resources set by earlier steps.
                default:
                    return;
            }

            // Replaces the whole array with a new one. ApplySingle compares array references to
            // decide whether the new cost must be validated.
            recipe.m_resources = upgrade.ToArray();
        }

        /// <summary>
        /// Must run before ApplySingle. It stores the item list, which acts as a ready flag, and
        /// then prepares the game's ObjectDB through ContentResolver so that later requirement
        /// lookups can resolve prefabs.
        /// </summary>
        public void Prepare(List<GameObject> list)
        {
            // On a null or empty list, only a warning is logged. items keeps whatever value it had
            // before, and the ObjectDB preparation is skipped.
            if (list == null || list.Count == 0)
            {
                ModLog.Warning("There are no items!");
                return;
            }

            items = list;
            ContentResolver.PrepareObjectDb(ObjectDB.instance, false);
        }

        /// <summary>
        /// Edits one recipe as a transaction. It takes a snapshot of seven recipe fields, applies
        /// the gated edit steps, and then rolls back if any lookup failed or if a replaced
        /// ingredient list fails RecipeRequirementValidator.HasCompleteNonFreeCost. If the restored
        /// original also fails that check, the recipe is disabled, so it never ends up enabled with
        /// a cost judged incomplete after an edit.
        /// </summary>
        public void ApplySingle(Recipe recipe)
        {
            // Nothing happens until Prepare has stored a list. This check also covers the null
            // m_item case, which CheckRecipe and ApplyLegacyEquipmentRecipeOverrides dereference
            // without checking.
            if (recipe == null || recipe.m_item == null || items == null)
                return;
            // Items listed by EquipmentRecipeCatalog as temporarily disabled are switched off
            // before the snapshot is taken, so no edit or rollback ever applies to them.
            if (EquipmentRecipeCatalog.IsTemporarilyDisabledMagic(recipe.m_item.gameObject.name))
            {
                recipe.m_enabled = false;
                return;
            }
            // Snapshot of everything the edit steps may change on the Recipe object itself.
            // Rollback restores the m_resources array reference only. Requirement objects in the
            // original array that were changed in place, such as the FlametalNew swap in
            // NormalizeAshlandsElementalVariant, are not undone.
            var oldResources = recipe.m_resources;
            bool wasEnabled = recipe.m_enabled;
            CraftingStation oldCraftingStation = recipe.m_craftingStation;
            CraftingStation oldRepairStation = recipe.m_repairStation;
            int oldAmount = recipe.m_amount;
            int oldMinStationLevel = recipe.m_minStationLevel;
            bool oldRequireOnlyOneIngredient = recipe.m_requireOnlyOneIngredient;

            // Cleared before any createReq call so that only lookups for this recipe can trigger
            // rollback.
            _invalidRecipeCost = false;
            // The recipe asset name is preferred, and the item's object name is used when the
            // recipe name is null or empty. For example, a recipe named "Recipe_Bronze5" yields
            // "RecipeEdits:Recipe_Bronze5".
            _activeRecipeContext = "RecipeEdits:" + (!string.IsNullOrEmpty(recipe.name) ? recipe.name : recipe.m_item.gameObject.name);
            try
            {
                // Retargeting runs before CheckRecipe, so explicit station assignments in
                // CheckRecipe override the generic rules. Fields that CheckRecipe leaves alone,
                // most often m_repairStation, keep the values retargeting chose.
                if (FeatureGate.Enabled(RuntimeFeature.Crafting))
                {
                    ApplyRecipeRetarget(recipe);
                    CheckRecipe(recipe);
                }
                // Runs after the crafting edits, regardless of whether the crafting feature was
                // on, so the legacy overrides can replace CheckRecipe's results for the same item.
                if (FeatureGate.Enabled(RuntimeFeature.Equipment))
                    ApplyLegacyEquipmentRecipeOverrides(recipe);

                // Rollback happens in two cases. The first is any failed lookup, even if the
                // surviving requirements would pass. The second is a new resources array that
                // fails the validator. A recipe whose array was never replaced, such as a mead
                // base that was only disabled, is not validated here.
                if ((_invalidRecipeCost || (!ReferenceEquals(oldResources, recipe.m_resources) && !RecipeRequirementValidator.HasCompleteNonFreeCost(recipe))))
                {
                    // Restores every snapshotted field, including m_enabled, so an edit that
                    // enabled or disabled the recipe is reverted along with the new ingredients.
                    recipe.m_resources = oldResources;
                    recipe.m_enabled = wasEnabled;
                    recipe.m_craftingStation = oldCraftingStation;
                    recipe.m_repairStation = oldRepairStation;
                    recipe.m_amount = oldAmount;
                    recipe.m_minStationLevel = oldMinStationLevel;
                    recipe.m_requireOnlyOneIngredient = oldRequireOnlyOneIngredient;
                    // Checks the original cost again, because the original list may itself be
                    // incomplete.
                    if (RecipeRequirementValidator.HasCompleteNonFreeCost(recipe))
                    {
                        ModLog.WarningOnce("norlazo-edited-recipe-preserved:" + recipe.name, "NORLAZO recipe edit rejected due to missing/incomplete new requirements; original recipe preserved: '" + recipe.name + "'.");
                    }
                    else
                    {
                        // This runs after m_enabled was restored, so the recipe ends up disabled
                        // even if it was enabled originally.
                        recipe.m_enabled = false;
                        ModLog.WarningOnce("norlazo-edited-recipe-invalid-cost:" + recipe.name, "NORLAZO edited recipe disabled because neither modified nor original requirements are complete: '" + recipe.name + "'.");
                    }
                }
            }
            finally
            {
                // Runs even when an edit step throws, so a stale context or failure flag never
                // leaks into createReq calls made outside ApplySingle or into the next recipe.
                _activeRecipeContext = null;
                _invalidRecipeCost = false;
            }
        }

        /// <summary>
        /// Every ingredient in this class is built through this method so that failures are
        /// counted. It delegates to RecipeItemResolver.CreateRequirement with the current context
        /// label, and it marks the whole recipe invalid when the resolver returns null. The null is
        /// still returned; the accumulator skips it.
        /// </summary>
        private Piece.Requirement createReq(string name, int amount, int amountPerLevel)
        {
            // The "RecipeEdits:<unknown>" fallback applies only when called outside ApplySingle,
            // where _activeRecipeContext is null.
            var req = RecipeItemResolver.CreateRequirement(name, amount, amountPerLevel, true, _activeRecipeContext ?? "RecipeEdits:<unknown>");
            if (req == null)
                _invalidRecipeCost = true;

            return req;
        }

        /// <summary>
        /// Applies the generic station rules, in this order: high-level equipment moves to upgraded
        /// stations, arrows and bolts move to fletcher tiers, ArrowWood needs no station, bows go
        /// to the fletcher, the plain Bow goes to the workbench, and a few starter tools need no
        /// station. Finally, the repair station and minimum level are normalized. Later steps
        /// override earlier ones when both apply.
        /// </summary>
        private static void ApplyRecipeRetarget(Recipe recipe)
        {
            // All seven station mappings must be resolved. If any one is missing, none of the
            // generic rules run, not even those that only need the workbench.
            if (TableMapper.workbench == null ||
                TableMapper.forge == null ||
                TableMapper.blackforge == null ||
                TableMapper.fletcher == null ||
                TableMapper.heavyWorkbench == null ||
                TableMapper.ironworks == null ||
                TableMapper.runeforge == null ||
                !IsValidRecipe(recipe))
            {
                return;
            }

            // In Unity a component's name is its GameObject's name, so this matches the name the
            // switch statements use. The empty-string fallback keeps the substring tests below
            // from receiving null.
            string itemName = recipe.m_item != null ? recipe.m_item.name : string.Empty;
            ItemDrop.ItemData itemData = recipe.m_item.m_itemData;
            ItemDrop.ItemData.SharedData shared = itemData.m_shared;

            // Moves workbench equipment that needs a station level above 2 to the heavy workbench,
            // two levels lower. For example, level 4 becomes level 2 and level 3 becomes level 1.
            // Level 2 is left alone because the test requires strictly more than 2.
            if (IsEquipableHighQuality(recipe, TableMapper.workbench.name))
                RetargetStation(recipe, TableMapper.heavyWorkbench, -2);

            // This is tested after the workbench rule and against the recipe's current station, so
            // a recipe just moved to the heavy workbench cannot match the forge here. Level 5 on
            // the forge becomes level 3 on the ironworks.
            if (IsEquipableHighQuality(recipe, TableMapper.forge.name))
                RetargetStation(recipe, TableMapper.ironworks, -2);

            // At most one tier applies because of the else-if chain. These rules change only the
            // crafting station and level, so the repair station is left for the normalization at
            // the end of the method.
            if (MatchesAnyOrdinal(itemName, FletcherLv1))
                AssignToFletcher(recipe, 1);
            else if (MatchesAnyOrdinal(itemName, FletcherLv2))
                AssignToFletcher(recipe, 2);
            else if (MatchesAnyOrdinal(itemName, FletcherLv3))
                AssignToFletcher(recipe, 3);
            else if (MatchesAnyOrdinal(itemName, FletcherLv4))
                AssignToFletcher(recipe, 4);
            else if (MatchesAnyOrdinal(itemName, FletcherLv5))
                AssignToFletcher(recipe, 5);
            else if (!string.IsNullOrEmpty(itemName) && itemName.IndexOf("ArrowWood", StringComparison.Ordinal) >= 0)
            {
                // A null crafting station is taken to mean the item needs no station. The final
                // block below then sets repair to the workbench and level to 1.
                recipe.m_minStationLevel = 1;
                recipe.m_craftingStation = null;
            }

            // The name test is case-sensitive, so "Bow" must appear with a capital B. Crossbow
            // names match only through the Bow item type, if they have it.
            if (shared.m_itemType == ItemDrop.ItemData.ItemType.Bow || itemName.IndexOf("Bow", StringComparison.Ordinal) >= 0)
            {
                recipe.m_craftingStation = TableMapper.fletcher;
                recipe.m_minStationLevel = 1;
            }

            // Exact match only. This runs after the broader bow rule and overrides its fletcher
            // assignment for the basic Bow, which stays at the workbench at level 2.
            if (itemName == "Bow")
            {
                recipe.m_craftingStation = TableMapper.workbench;
                recipe.m_minStationLevel = 2;
            }

            // These items need no crafting station but are repaired at the workbench. The exact
            // names are compared as written, including "CLub".
            if (itemName == "AxeStone" || itemName == "CLub" || itemName == "Hammer")
            {
                recipe.m_craftingStation = null;
                recipe.m_repairStation = TableMapper.workbench;
                recipe.m_minStationLevel = 1;
            }

            // Every recipe leaves this method with a repair station and a level of at least 1.
            // Recipes without a crafting station are repaired at the workbench at level 1, and any
            // existing repair station is kept, falling back to the crafting station when there is
            // none.
            if (recipe.m_craftingStation == null)
            {
                recipe.m_repairStation = TableMapper.workbench;
                recipe.m_minStationLevel = 1;
            }
            else
            {
                recipe.m_repairStation = recipe.m_repairStation ?? recipe.m_craftingStation;
                recipe.m_minStationLevel = Mathf.Max(1, recipe.m_minStationLevel);
            }
        }

        /// <summary>
        /// Checks the chain of references down to the shared item data that the retarget rules
        /// read.
        /// </summary>
        private static bool IsValidRecipe(Recipe recipe)
        {
            return recipe != null &&
                   recipe.m_item != null &&
                   recipe.m_item.m_itemData != null &&
                   recipe.m_item.m_itemData.m_shared != null;
        }

        /// <summary>
        /// Returns true only for equipable items whose quality can be raised (m_maxQuality not 1),
        /// that are made at the named station, and that need more than minLevel. Stations are
        /// matched by name rather than by reference.
        /// </summary>
        private static bool IsEquipableHighQuality(Recipe recipe, string stationName, int minLevel = 2)
        {
            if (recipe == null || recipe.m_craftingStation == null || recipe.m_item == null || recipe.m_item.m_itemData == null)
                return false;

            ItemDrop.ItemData item = recipe.m_item.m_itemData;
            ItemDrop.ItemData.SharedData shared = item.m_shared;

            if (shared == null)
                return false;

            return recipe.m_minStationLevel > minLevel &&
                   recipe.m_craftingStation.name == stationName &&
                   item.IsEquipable() &&
                   shared.m_maxQuality != 1;
        }

        /// <summary>
        /// Moves both the crafting and repair stations and shifts the level by levelAdjust, with a
        /// floor of 1. For example, level 2 with -2 gives 0, which is raised to 1.
        /// </summary>
        private static void RetargetStation(Recipe recipe, CraftingStation newStation, int levelAdjust)
        {
            if (recipe == null || newStation == null)
                return;

            recipe.m_craftingStation = newStation;
            recipe.m_repairStation = newStation;

            int newLevel = recipe.m_minStationLevel + levelAdjust;
            recipe.m_minStationLevel = newLevel < 1 ? 1 : newLevel;
        }

        /// <summary>
        /// Sets only the crafting station and level. Levels below 1 are raised to 1, and the
        /// fletcher tier numbers 1 to 5 pass through unchanged.
        /// </summary>
        private static void AssignToFletcher(Recipe recipe, int level)
        {
            if (recipe == null || TableMapper.fletcher == null)
                return;

            recipe.m_minStationLevel = level < 1 ? 1 : level;
            recipe.m_craftingStation = TableMapper.fletcher;
        }

        /// <summary>
        /// Ordinal, case-sensitive substring test that returns false rather than throwing when
        /// either string is null or empty.
        /// </summary>
        private static bool ContainsOrdinal(string text, string value)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(value))
                return false;

            return text.IndexOf(value, StringComparison.Ordinal) >= 0;
        }

        /// <summary>
        /// Empty entries in the keyword array are skipped, because every string contains the empty
        /// string and would otherwise match everything.
        /// </summary>
        private static bool MatchesAnyOrdinal(string itemName, string[] keywords)
        {
            if (string.IsNullOrEmpty(itemName) || keywords == null || keywords.Length == 0)
                return false;

            for (int i = 0; i < keywords.Length; i++)
            {
                string keyword = keywords[i];
                if (!string.IsNullOrEmpty(keyword) && itemName.IndexOf(keyword, StringComparison.Ordinal) >= 0)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// Replaces the ingredients of the listed food items and returns true when it did. All food
        /// requirements have a per-level amount of 0, since food has no quality upgrades. A true
        /// result makes CheckRecipe return at once, so the later steps there are skipped for these
        /// items.
        /// </summary>
        private bool TryEditVanillaFoodRecipe(Recipe recipe)
        {
            if (recipe == null || recipe.m_item == null || recipe.m_item.gameObject == null)
                return false;

            string name = recipe.m_item.gameObject.name;
            // A switch case that only sets fields still ends by replacing m_resources after the
            // switch, so every matched food gets a fresh array.
            RequirementAccumulator requirements = default;

            switch (name)
            {
                // Changing m_amount changes how many items one craft produces. For example,
                // DeerStew yields 2 per craft from the listed ingredients.
                case "MinceMeatSauce":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("CookedMeat", 1, 0));
                    requirements.Add(createReq("NeckTailGrilled", 1, 0));
                    requirements.Add(createReq("Carrot", 1, 0));
                    break;
                case "DeerStew":
                    recipe.m_amount = 2;
                    requirements.Add(createReq("CookedDeerMeat", 1, 0));
                    requirements.Add(createReq("Blueberries", 1, 0));
                    requirements.Add(createReq("Carrot", 1, 0));
                    requirements.Add(createReq("Bulion_bal", 1, 0));
                    break;
                // Unlike most food cases, this one also enables the recipe, moves it to the grill
                // and pairs the repair station with it. The level-1 minimum means the basic grill
                // is enough.
                case "WolfMeatSkewer":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.grill;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 1;
                    recipe.m_amount = 2;
                    requirements.Add(createReq("WolfMeat", 2, 0));
                    requirements.Add(createReq("Mushroom", 5, 0));
                    requirements.Add(createReq("Onion", 3, 0));
                    requirements.Add(createReq("PowderedSalt_bal", 1, 0));
                    break;
                case "LoxPieUncooked":
                    recipe.m_amount = 2;
                    requirements.Add(createReq("CookedLoxMeat", 2, 0));
                    requirements.Add(createReq("Cloudberry", 2, 0));
                    requirements.Add(createReq("BarleyFlour", 4, 0));
                    requirements.Add(createReq("SpiceSet_bal", 1, 0));
                    break;
                case "MeatPlatterUncooked":
                    recipe.m_amount = 2;
                    requirements.Add(createReq("CookedBugMeat", 1, 0));
                    requirements.Add(createReq("CookedLoxMeat", 1, 0));
                    requirements.Add(createReq("CookedHareMeat", 1, 0));
                    requirements.Add(createReq("SpiceSet_bal", 1, 0));
                    break;
                case "HoneyGlazedChickenUncooked":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("CookedChickenMeat", 1, 0));
                    requirements.Add(createReq("Honey", 3, 0));
                    requirements.Add(createReq("MushroomJotunPuffs", 2, 0));
                    break;
                case "MisthareSupremeUncooked":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("CookedHareMeat", 1, 0));
                    requirements.Add(createReq("MushroomJotunPuffs", 3, 0));
                    requirements.Add(createReq("Carrot", 2, 0));
                    break;
                case "SeekerAspic":
                    recipe.m_amount = 2;
                    requirements.Add(createReq("CookedBugMeat", 2, 0));
                    requirements.Add(createReq("MushroomMagecap", 2, 0));
                    requirements.Add(createReq("RoyalJelly", 2, 0));
                    requirements.Add(createReq("Bulion_bal", 1, 0));
                    break;
                // This one needs cauldron level 5 as well as the ingredients, and is enabled even
                // if it was off before.
                case "FierySvinstew":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.cauldron;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 5;
                    recipe.m_amount = 2;
                    requirements.Add(createReq("Bulion_bal", 1, 0));
                    requirements.Add(createReq("Vineberry", 3, 0));
                    requirements.Add(createReq("CookedAsksvinMeat", 1, 0));
                    requirements.Add(createReq("MushroomSmokePuff", 2, 0));
                    break;
                case "MashedMeat":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.grill;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 3;
                    recipe.m_amount = 2;
                    requirements.Add(createReq("CookedAsksvinMeat", 2, 0));
                    requirements.Add(createReq("CookedVoltureMeat", 1, 0));
                    requirements.Add(createReq("Fiddleheadfern", 2, 0));
                    requirements.Add(createReq("CookedMeatScrap_bal", 3, 0));
                    break;
                case "PiquantPieUncooked":
                    recipe.m_amount = 2;
                    requirements.Add(createReq("Vineberry", 2, 0));
                    requirements.Add(createReq("CookedAsksvinMeat", 2, 0));
                    requirements.Add(createReq("BarleyFlour", 4, 0));
                    requirements.Add(createReq("SpiceSet_bal", 1, 0));
                    break;
                case "MeatballsMashedPoteitr":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("CookedMooseMeat", 1, 0));
                    requirements.Add(createReq("Lingonberry", 2, 0));
                    requirements.Add(createReq("Poteitr", 2, 0));
                    break;
                case "OvenPancakeUncooked":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("CookedMooseMeat", 1, 0));
                    requirements.Add(createReq("Poteitr", 2, 0));
                    requirements.Add(createReq("Lingonberry", 2, 0));
                    requirements.Add(createReq("OatFlour", 2, 0));
                    break;
                case "PulledBear":
                    recipe.m_amount = 2;
                    requirements.Add(createReq("CookedBjornMeat", 1, 0));
                    requirements.Add(createReq("Carrot", 2, 0));
                    requirements.Add(createReq("Blueberries", 1, 0));
                    requirements.Add(createReq("Bulion_bal", 1, 0));
                    break;
                case "Salad":
                    recipe.m_amount = 3;
                    requirements.Add(createReq("MushroomJotunPuffs", 3, 0));
                    requirements.Add(createReq("Onion", 3, 0));
                    requirements.Add(createReq("Cloudberry", 3, 0));
                    requirements.Add(createReq("AppleVinegar_bal", 1, 0));
                    break;
                case "MushroomOmelette":
                    recipe.m_amount = 2;
                    requirements.Add(createReq("ChickenEgg", 3, 0));
                    requirements.Add(createReq("MushroomJotunPuffs", 3, 0));
                    requirements.Add(createReq("Cheese_bal", 1, 0));
                    break;
                case "SealSoup":
                    recipe.m_amount = 2;
                    requirements.Add(createReq("CookedSealBlubber", 2, 0));
                    requirements.Add(createReq("Kale", 2, 0));
                    requirements.Add(createReq("Ice", 2, 0));
                    requirements.Add(createReq("Bulion_bal", 1, 0));
                    break;
                case "FishSoup":
                    recipe.m_amount = 2;
                    requirements.Add(createReq("FishCooked", 2, 0));
                    requirements.Add(createReq("Kale", 2, 0));
                    requirements.Add(createReq("Ice", 2, 0));
                    requirements.Add(createReq("RedKelp_bal", 1, 0));
                    break;
                case "MarinatedGreens":
                    recipe.m_amount = 2;
                    requirements.Add(createReq("MushroomMagecap", 2, 0));
                    requirements.Add(createReq("Fiddleheadfern", 2, 0));
                    requirements.Add(createReq("MushroomSmokePuff", 2, 0));
                    requirements.Add(createReq("AppleVinegar_bal", 1, 0));
                    break;
                // Non-food items return false with the recipe untouched, so CheckRecipe goes on to
                // its own table.
                default:
                    return false;
            }

            recipe.m_resources = requirements.ToArray();
            return true;
        }

        /// <summary>
        /// The per-item requirement table for everything that is not a listed food. After the
        /// switch, every non-food recipe, including ones the switch does not name, goes through
        /// EquipmentUpgradeRequirementService, then the Ashlands variant normalization, and finally
        /// the Deep North retarget, in that order.
        /// </summary>
        private void CheckRecipe(Recipe recipe)
        {
            // Food recipes handled there skip this entire method, including the three steps that
            // follow the switch.
            if (TryEditVanillaFoodRecipe(recipe))
                return;

            RequirementAccumulator requirements = default;

            // The switch keys on the crafted item's object name. ApplySingle has already checked
            // that m_item is not null.
            switch (recipe.m_item.gameObject.name)
            {
                // Straw_bal has a base amount of 0 and 2 per level, so it is needed only when
                // upgrading quality, not for the first craft.
                case "Torch":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("Wood", 3, 2));
                    requirements.Add(createReq("Resin", 3, 2));
                    requirements.Add(createReq("Straw_bal", 0, 2));
                    recipe.m_resources = requirements.ToArray();
                    break;
                // These cases only disable the recipe. m_resources is not replaced, so
                // ApplySingle's validation does not run for them.
                case "MeadBaseEitrLingering":
                case "MeadBaseHealthLingering":
                case "MeadBaseTasty":
                case "BarleyWineBase":
                    recipe.m_enabled = false;
                    break;
                case "MeadBaseBugRepellent":
                case "MeadBaseBzerker":
                case "MeadBaseHasty":
                case "MeadBaseStrength":
                case "MeadBaseSwimmer":
                case "MeadBaseTamer":
                case "MeadBaseLightFoot":
                    recipe.m_enabled = false;
                    break;
                // Each armor piece here sets only its ingredients and output amount. Station and
                // level come from ApplyRecipeRetarget or the original recipe.
                case "HelmetBerserkerHood":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("BjornHide", 4, 2));
                    requirements.Add(createReq("TrophyBjorn", 1, 0));
                    requirements.Add(createReq("StrawThread_bal", 4, 2));
                    requirements.Add(createReq("BoneFragments", 10, 5));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "ArmorBerserkerChest":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("BjornHide", 6, 3));
                    requirements.Add(createReq("Blueberries", 6, 3));
                    requirements.Add(createReq("StrawThread_bal", 10, 5));
                    requirements.Add(createReq("BjornPaw", 2, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "ArmorBerserkerLegs":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("BjornHide", 4, 2));
                    requirements.Add(createReq("Blueberries", 6, 3));
                    requirements.Add(createReq("StrawThread_bal", 6, 2));
                    requirements.Add(createReq("LeatherScraps", 8, 4));
                    recipe.m_resources = requirements.ToArray();
                    break;
                // One item has two recipes, told apart by the recipe asset name. Recipe_Bronze
                // makes 2 from 5 ingredients, and Recipe_Bronze5 makes 10 from 20. Any other
                // recipe name for Bronze falls through with nothing changed.
                case "Bronze":
                    if (recipe.name == "Recipe_Bronze")
                    {
                        recipe.m_amount = 2;
                        requirements.Add(createReq("Tin", 1, 0));
                        requirements.Add(createReq("Copper", 2, 0));
                        requirements.Add(createReq("Coal", 2, 0));
                        recipe.m_resources = requirements.ToArray();
                    }
                    if (recipe.name == "Recipe_Bronze5")
                    {
                        recipe.m_amount = 10;
                        requirements.Add(createReq("Tin", 4, 0));
                        requirements.Add(createReq("Copper", 9, 0));
                        requirements.Add(createReq("Coal", 7, 0));
                        recipe.m_resources = requirements.ToArray();
                    }
                    break;
                case "ShocklateSmoothie":
                    recipe.m_amount = 2;
                    requirements.Add(createReq("Ooze", 3, 0));
                    requirements.Add(createReq("WaterJug_bal", 1, 0));
                    requirements.Add(createReq("Raspberry", 3, 0));
                    requirements.Add(createReq("Blueberries", 3, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                // Output is 3 per craft at grill level 3, and the recipe is enabled even if it was
                // off before.
                case "ScorchingMedley":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.grill;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 3;
                    recipe.m_amount = 3;
                    requirements.Add(createReq("MushroomJotunPuffs", 3, 0));
                    requirements.Add(createReq("SpiceSet_bal", 1, 0));
                    requirements.Add(createReq("Fiddleheadfern", 3, 0));
                    requirements.Add(createReq("Ignicap_bal", 2, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "MashedMeat":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.grill;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 3;
                    recipe.m_amount = 2;
                    requirements.Add(createReq("AsksvinMeat", 2, 0));
                    requirements.Add(createReq("VoltureMeat", 1, 0));
                    requirements.Add(createReq("Fiddleheadfern", 2, 0));
                    requirements.Add(createReq("MeatScrap_bal", 5, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "WolfMeatSkewer":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.grill;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 1;
                    recipe.m_amount = 2;
                    requirements.Add(createReq("WolfMeat", 2, 0));
                    requirements.Add(createReq("Mushroom", 5, 0));
                    requirements.Add(createReq("Onion", 3, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "Wolfjerky":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.grill;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 1;
                    recipe.m_amount = 2;
                    requirements.Add(createReq("WolfMeat", 1, 0));
                    requirements.Add(createReq("Honey", 1, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "Sausages":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.grill;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 1;
                    recipe.m_amount = 3;
                    requirements.Add(createReq("Entrails", 4, 0));
                    requirements.Add(createReq("RawMeat", 1, 0));
                    requirements.Add(createReq("Thistle", 1, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "SizzlingBerryBroth":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.cauldron;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 5;
                    recipe.m_amount = 2;
                    requirements.Add(createReq("Bulion_bal", 1, 0));
                    requirements.Add(createReq("Sap", 4, 0));
                    requirements.Add(createReq("Fiddleheadfern", 3, 0));
                    requirements.Add(createReq("Vineberry", 3, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "CarrotSoup":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.cauldron;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 1;
                    recipe.m_amount = 2;
                    requirements.Add(createReq("Bulion_bal", 1, 0));
                    requirements.Add(createReq("Carrot", 4, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "TurnipStew":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.cauldron;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 2;
                    recipe.m_amount = 2;
                    requirements.Add(createReq("Bulion_bal", 1, 0));
                    requirements.Add(createReq("Turnip", 5, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "BlackSoup":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.cauldron;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 2;
                    recipe.m_amount = 2;
                    requirements.Add(createReq("Bulion_bal", 1, 0));
                    requirements.Add(createReq("Bloodbag", 1, 0));
                    requirements.Add(createReq("Honey", 1, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "FierySvinstew":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.cauldron;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 5;
                    recipe.m_amount = 2;
                    requirements.Add(createReq("Bulion_bal", 1, 0));
                    requirements.Add(createReq("Vineberry", 3, 0));
                    requirements.Add(createReq("AsksvinMeat", 1, 0));
                    requirements.Add(createReq("MushroomSmokePuff", 2, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "OnionSoup":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.cauldron;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 2;
                    recipe.m_amount = 2;
                    requirements.Add(createReq("Bulion_bal", 1, 0));
                    requirements.Add(createReq("Onion", 2, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "SerpentStew":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.cauldron;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 1;
                    recipe.m_amount = 2;
                    requirements.Add(createReq("Bulion_bal", 1, 0));
                    requirements.Add(createReq("Honey", 2, 0));
                    requirements.Add(createReq("Mushroom", 3, 0));
                    requirements.Add(createReq("SerpentMeatCooked", 2, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                // This is the only feature-table entry set to the forge. The output amount is not
                // set, so the original m_amount is kept.
                case "Feaster":
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = TableMapper.forge;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 1;
                    requirements.Add(createReq("Tin", 6, 0));
                    requirements.Add(createReq("ClayPot_bal", 2, 0));
                    requirements.Add(createReq("FineWood", 10, 0));
                    requirements.Add(createReq("WaterJug_bal", 1, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                // These cases only move the recipe to the black forge at level 1 and leave the
                // ingredients alone. The elemental variants among them are moved again, and their
                // ingredients adjusted, by NormalizeAshlandsElementalVariant after the switch.
                case "SwordNiedhogg":
                case "SwordNiedhoggBlood":
                case "SwordNiedhoggLightning":
                case "SwordNiedhoggNature":
                case "SwordDyrnwyn":
                case "THSwordSlayer":
                case "THSwordSlayerBlood":
                case "THSwordSlayerLightning":
                case "THSwordSlayerNature":
                case "AxeBerzerkr":
                case "AxeBerzerkrBlood":
                case "AxeBerzerkrLightning":
                case "AxeBerzerkrNature":
                case "MaceEldner":
                case "MaceEldnerBlood":
                case "MaceEldnerLightning":
                case "MaceEldnerNature":
                case "CrossbowRipper":
                case "CrossbowRipperBlood":
                case "CrossbowRipperLightning":
                case "CrossbowRipperNature":
                case "BowAshlands":
                case "BowAshlandsBlood":
                case "BowAshlandsRoot":
                case "BowAshlandsStorm":
                case "ShieldFlametal":
                case "ShieldFlametalTower":
                    recipe.m_craftingStation = TableMapper.blackforge;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 1;
                    break;
                // The root armor set is made and repaired at the heavy workbench at level 1,
                // whatever level ApplyRecipeRetarget chose.
                case "ArmorRootChest":
                    requirements.Add(createReq("Root", 10, 5));
                    requirements.Add(createReq("ElderBark", 16, 8));
                    requirements.Add(createReq("DeerHide", 4, 2));
                    requirements.Add(createReq("NeckSkin_bal", 6, 3));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.heavyWorkbench;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 1;
                    break;
                case "ArmorRootLegs":
                    requirements.Add(createReq("Root", 8, 4));
                    requirements.Add(createReq("ElderBark", 12, 6));
                    requirements.Add(createReq("BoarHide_bal", 4, 2));
                    requirements.Add(createReq("NeckSkin_bal", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.heavyWorkbench;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 1;
                    break;
                case "HelmetRoot":
                    requirements.Add(createReq("Root", 6, 3));
                    requirements.Add(createReq("ElderBark", 12, 6));
                    requirements.Add(createReq("LeatherScraps", 4, 2));
                    requirements.Add(createReq("NeckSkin_bal", 2, 1));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.heavyWorkbench;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 1;
                    break;
                // Needs ironworks level 3. Repair is paired with the crafting station, unlike
                // several ironworks cases below that set only m_craftingStation.
                case "Lantern":
                    requirements.Add(createReq("Brass_bal", 2, 1));
                    requirements.Add(createReq("SurtlingCore", 1, 0));
                    requirements.Add(createReq("Crystal", 1, 0));
                    requirements.Add(createReq("HardWood_bal", 2, 1));
                    recipe.m_craftingStation = TableMapper.ironworks;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 3;
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "CeramicPlate":
                    recipe.m_enabled = false;
                    break;
                case "StaffSkeleton":
                    requirements.Add(createReq("ElderBark", 10, 5));
                    requirements.Add(createReq("BoneFragments", 20, 10));
                    requirements.Add(createReq("WitheredBone", 2, 1));
                    requirements.Add(createReq("CorruptedEitr_bal", 6, 3));
                    recipe.m_craftingStation = TableMapper.shamantable;
                    recipe.m_repairStation = recipe.m_craftingStation;
                    recipe.m_minStationLevel = 2;
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "FishWraps":
                    recipe.m_enabled = false;
                    break;
                // Only the crafting station moves here. The repair station stays as
                // ApplyRecipeRetarget set it, which for a recipe that already had one is still the
                // original station.
                case "THSwordKrom":
                    requirements.Add(createReq("HardWood_bal", 2, 1));
                    requirements.Add(createReq("ScaleHide", 4, 2));
                    requirements.Add(createReq("Brass_bal", 8, 4));
                    requirements.Add(createReq("DarkSteel_bal", 20, 10));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "SwordMistwalker":
                    requirements.Add(createReq("YggdrasilWood", 4, 2));
                    requirements.Add(createReq("Eitr", 8, 4));
                    requirements.Add(createReq("Wisp", 4, 2));
                    requirements.Add(createReq("DarkSteel_bal", 10, 5));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "SwordSilver":
                    requirements.Add(createReq("HardWood_bal", 4, 2));
                    requirements.Add(createReq("LeatherScraps", 8, 4));
                    requirements.Add(createReq("DarkSteel_bal", 4, 2));
                    requirements.Add(createReq("Silver", 30, 15));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "AxeJotunBane":
                    requirements.Add(createReq("YggdrasilWood", 4, 2));
                    requirements.Add(createReq("Bilebag", 4, 2));
                    requirements.Add(createReq("Eitr", 10, 2));
                    requirements.Add(createReq("DarkSteel_bal", 10, 5));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "KnifeSkollAndHati":
                    requirements.Add(createReq("BlackMetal", 10, 5));
                    requirements.Add(createReq("FineWood", 6, 3));
                    requirements.Add(createReq("Brass_bal", 10, 5));
                    requirements.Add(createReq("StrawThread_bal", 6, 3));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "PickaxeStone":
                    recipe.m_enabled = true;
                    recipe.m_minStationLevel = 2;
                    requirements.Add(createReq("Wood", 6, 2));
                    requirements.Add(createReq("LeatherScraps", 6, 2));
                    requirements.Add(createReq("Flint", 10, 5));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "ArmorMageLegs":
                    requirements.Add(createReq("Eitr", 20, 10));
                    requirements.Add(createReq("LinenThread", 12, 6));
                    requirements.Add(createReq("JuteRed", 2, 1));
                    requirements.Add(createReq("FreezeGland", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "ArmorMageChest":
                    requirements.Add(createReq("Eitr", 20, 10));
                    requirements.Add(createReq("LinenThread", 12, 6));
                    requirements.Add(createReq("Feathers", 4, 2));
                    requirements.Add(createReq("ScaleHide", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "StaffIceShards":
                    requirements.Add(createReq("YggdrasilWood", 20, 10));
                    requirements.Add(createReq("Eitr", 12, 6));
                    requirements.Add(createReq("Crystal", 4, 2));
                    requirements.Add(createReq("FreezeGland", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "StaffShield":
                    requirements.Add(createReq("YggdrasilWood", 20, 10));
                    requirements.Add(createReq("Eitr", 12, 6));
                    requirements.Add(createReq("GiantBloodSack", 4, 2));
                    requirements.Add(createReq("Bloodbag", 6, 3));
                    recipe.m_resources = requirements.ToArray();
                    break;
                // Only re-enables the recipe. Its ingredients and station are left unchanged.
                case "StaffFireball":
                    recipe.m_enabled = true;
                    break;
                // The BeeWax_bal requirement is resolved first but appended last, so the array
                // order is Raspberry, Blueberries, Honey, BeeWax_bal. Output is 4 per craft at
                // cauldron level 1.
                case "QueensJam":
                    var jarReq = createReq("BeeWax_bal", 1, 0);
                    recipe.m_craftingStation = TableMapper.cauldron;
                    recipe.m_minStationLevel = 1;
                    recipe.m_amount = 4;
                    requirements.Add(createReq("Raspberry", 4, 0));
                    requirements.Add(createReq("Blueberries", 3, 0));
                    requirements.Add(createReq("Honey", 2, 0));
                    requirements.Add(jarReq);
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "LoxPieUncooked":
                    requirements.Add(createReq("BarleyFlour", 4, 0));
                    requirements.Add(createReq("Thistle", 2, 0));
                    requirements.Add(createReq("Dandelion", 2, 0));
                    requirements.Add(createReq("LoxMeat", 2, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                // Each of these mead bases is disabled without replacing its ingredients.
                case "MeadBaseEitrMinor":
                    recipe.m_enabled = false;
                    break;
                case "MeadBaseFrostResist":
                    recipe.m_enabled = false;
                    break;
                case "MeadBaseHealthMajor":
                    recipe.m_enabled = false;
                    break;
                case "MeadBaseHealthMedium":
                    recipe.m_enabled = false;
                    break;
                case "MeadBaseHealthMinor":
                    recipe.m_enabled = false;
                    break;
                case "MeadBasePoisonResist":
                    recipe.m_enabled = false;
                    break;
                case "MeadBaseStaminaLingering":
                    recipe.m_enabled = false;
                    break;
                case "MeadBaseStaminaMedium":
                    recipe.m_enabled = false;
                    break;
                case "MeadBaseStaminaMinor":
                    recipe.m_enabled = false;
                    break;
                // Flint and LeatherScraps have a base amount of 0, so the first craft needs only
                // Wood and Stone. The other two are needed for each quality upgrade.
                case "Hammer":
                    requirements.Add(createReq("Wood", 4, 1));
                    requirements.Add(createReq("Flint", 0, 1));
                    requirements.Add(createReq("LeatherScraps", 0, 1));
                    requirements.Add(createReq("Stone", 2, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "Hoe":
                    requirements.Add(createReq("Wood", 6, 0));
                    requirements.Add(createReq("Flint", 0, 1));
                    requirements.Add(createReq("LeatherScraps", 0, 2));
                    requirements.Add(createReq("Stone", 2, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                // The WolfPelt per-level amount (4) is larger than its base amount (3), so each
                // upgrade costs more pelts than the first craft.
                case "HelmetFenring":
                    requirements.Add(createReq("WolfHairBundle", 18, 6));
                    requirements.Add(createReq("WolfPelt", 3, 4));
                    requirements.Add(createReq("TrophyCultist", 1, 0));
                    requirements.Add(createReq("StrawThread_bal", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "ArmorFenringChest":
                case "ArmorFenringLegs":
                    requirements.Add(createReq("WolfHairBundle", 18, 6));
                    requirements.Add(createReq("WolfPelt", 6, 4));
                    requirements.Add(createReq("BoarHide_bal", 6, 2));
                    requirements.Add(createReq("StrawThread_bal", 8, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "AtgeirBronze":
                    requirements.Add(createReq("Bronze", 8, 4));
                    requirements.Add(createReq("Wood", 12, 3));
                    requirements.Add(createReq("LeatherScraps", 6, 2));
                    requirements.Add(createReq("StrawThread_bal", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "AtgeirIron":
                    requirements.Add(createReq("Iron", 28, 12));
                    requirements.Add(createReq("HardWood_bal", 5, 2));
                    requirements.Add(createReq("LeatherScraps", 6, 3));
                    requirements.Add(createReq("StrawThread_bal", 6, 3));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "AtgeirBlackmetal":
                    requirements.Add(createReq("BlackMetal", 28, 12));
                    requirements.Add(createReq("HardWood_bal", 8, 4));
                    requirements.Add(createReq("LeatherScraps", 10, 4));
                    requirements.Add(createReq("LinenThread", 6, 4));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "ArmorWolfLegs":
                    requirements.Add(createReq("Silver", 16, 8));
                    requirements.Add(createReq("WolfPelt", 6, 3));
                    requirements.Add(createReq("WolfFang", 6, 0));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    recipe.m_minStationLevel = 1;
                    break;
                case "ArmorWolfChest":
                    requirements.Add(createReq("Silver", 18, 9));
                    requirements.Add(createReq("WolfPelt", 4, 2));
                    requirements.Add(createReq("LeatherScraps", 8, 4));
                    requirements.Add(createReq("Chain", 2, 0));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    recipe.m_minStationLevel = 1;
                    break;
                case "PickaxeBronze":
                    requirements.Add(createReq("RoundLog", 4, 2));
                    requirements.Add(createReq("LeatherScraps", 6, 3));
                    requirements.Add(createReq("Bronze", 10, 5));
                    requirements.Add(createReq("StrawThread_bal", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "MaceBronze":
                    requirements.Add(createReq("RoundLog", 2, 1));
                    requirements.Add(createReq("LeatherScraps", 6, 3));
                    requirements.Add(createReq("Bronze", 8, 4));
                    requirements.Add(createReq("StrawThread_bal", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "MaceIron":
                    requirements.Add(createReq("FineWood", 4, 2));
                    requirements.Add(createReq("LeatherScraps", 4, 2));
                    requirements.Add(createReq("Iron", 18, 9));
                    requirements.Add(createReq("StrawThread_bal", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "MaceNeedle":
                    requirements.Add(createReq("FineWood", 6, 3));
                    requirements.Add(createReq("BlackMetal", 10, 5));
                    requirements.Add(createReq("Needle", 4, 2));
                    requirements.Add(createReq("JuteRed", 2, 1));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "MaceSilver":
                    requirements.Add(createReq("ElderBark", 20, 10));
                    requirements.Add(createReq("Silver", 24, 12));
                    requirements.Add(createReq("FreezeGland", 6, 3));
                    requirements.Add(createReq("YmirRemains", 6, 0));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "KnifeButcher":
                    requirements.Add(createReq("Tin", 4, 0));
                    requirements.Add(createReq("FineWood", 4, 2));
                    requirements.Add(createReq("LeatherScraps", 2, 0));
                    requirements.Add(createReq("StrawThread_bal", 2, 0));
                    recipe.m_craftingStation = TableMapper.heavyWorkbench;
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "KnifeChitin":
                    requirements.Add(createReq("Chitin", 20, 10));
                    requirements.Add(createReq("FineWood", 4, 2));
                    requirements.Add(createReq("LeatherScraps", 4, 2));
                    requirements.Add(createReq("StrawThread_bal", 2, 1));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.heavyWorkbench;
                    break;
                case "PickaxeIron":
                    requirements.Add(createReq("StrawThread_bal", 4, 2));
                    requirements.Add(createReq("HardWood_bal", 4, 2));
                    requirements.Add(createReq("LeatherScraps", 6, 3));
                    requirements.Add(createReq("Iron", 18, 9));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "PickaxeBlackMetal":
                    requirements.Add(createReq("LinenThread", 4, 2));
                    requirements.Add(createReq("HardWood_bal", 8, 4));
                    requirements.Add(createReq("LeatherScraps", 6, 3));
                    requirements.Add(createReq("BlackMetal", 22, 11));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "AxeIron":
                    requirements.Add(createReq("RoundLog", 4, 2));
                    requirements.Add(createReq("BoarHide_bal", 1, 0));
                    requirements.Add(createReq("LeatherScraps", 2, 1));
                    requirements.Add(createReq("Iron", 18, 10));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "AxeBlackMetal":
                    requirements.Add(createReq("HardWood_bal", 4, 2));
                    requirements.Add(createReq("JuteRed", 2, 1));
                    requirements.Add(createReq("LinenThread", 4, 2));
                    requirements.Add(createReq("BlackMetal", 16, 8));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "SwordIron":
                    requirements.Add(createReq("HardWood_bal", 3, 1));
                    requirements.Add(createReq("BoarHide_bal", 1, 0));
                    requirements.Add(createReq("LeatherScraps", 2, 1));
                    requirements.Add(createReq("Iron", 18, 10));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "SwordBronze":
                    requirements.Add(createReq("Wood", 4, 2));
                    requirements.Add(createReq("StrawThread_bal", 2, 1));
                    requirements.Add(createReq("LeatherScraps", 2, 1));
                    requirements.Add(createReq("Bronze", 8, 4));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "SwordBlackmetal":
                    requirements.Add(createReq("HardWood_bal", 4, 2));
                    requirements.Add(createReq("JuteRed", 2, 1));
                    requirements.Add(createReq("LeatherScraps", 4, 2));
                    requirements.Add(createReq("BlackMetal", 20, 10));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "AxeBronze":
                    requirements.Add(createReq("RoundLog", 4, 2));
                    requirements.Add(createReq("BoarHide_bal", 1, 0));
                    requirements.Add(createReq("LeatherScraps", 4, 2));
                    requirements.Add(createReq("Bronze", 6, 3));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "AxeFlint":
                    requirements.Add(createReq("Wood", 4, 2));
                    requirements.Add(createReq("BoarHide_bal", 1, 0));
                    requirements.Add(createReq("LeatherScraps", 2, 1));
                    requirements.Add(createReq("Flint", 6, 3));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "HelmetPadded":
                    requirements.Add(createReq("LeatherScraps", 10, 5));
                    requirements.Add(createReq("LinenThread", 12, 6));
                    requirements.Add(createReq("BlackMetal", 6, 3));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "ArmorPaddedCuirass":
                    requirements.Add(createReq("LoxPelt", 4, 2));
                    requirements.Add(createReq("LinenThread", 14, 7));
                    requirements.Add(createReq("BlackMetal", 6, 3));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "ArmorPaddedGreaves":
                    requirements.Add(createReq("BoarHide_bal", 6, 3));
                    requirements.Add(createReq("LinenThread", 20, 10));
                    requirements.Add(createReq("BlackMetal", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "HelmetIron":
                    requirements.Add(createReq("BoarHide_bal", 2, 1));
                    requirements.Add(createReq("LeatherScraps", 4, 2));
                    requirements.Add(createReq("Iron", 14, 7));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "ArmorIronChest":
                    requirements.Add(createReq("TrollHide", 4, 2));
                    requirements.Add(createReq("LeatherScraps", 6, 3));
                    requirements.Add(createReq("Iron", 18, 9));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "ArmorIronLegs":
                    requirements.Add(createReq("TrollHide", 6, 3));
                    requirements.Add(createReq("LeatherScraps", 8, 4));
                    requirements.Add(createReq("Iron", 16, 8));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "HelmetLeather":
                    requirements.Add(createReq("DeerHide", 4, 3));
                    requirements.Add(createReq("StrawThread_bal", 3, 2));
                    requirements.Add(createReq("LeatherScraps", 5, 2));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "HelmetBronze":
                    requirements.Add(createReq("BoarHide_bal", 2, 1));
                    requirements.Add(createReq("StrawThread_bal", 4, 2));
                    requirements.Add(createReq("Bronze", 6, 3));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "ArmorBronzeChest":
                    requirements.Add(createReq("DeerHide", 2, 1));
                    requirements.Add(createReq("LeatherScraps", 6, 3));
                    requirements.Add(createReq("Bronze", 8, 4));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "ArmorBronzeLegs":
                    requirements.Add(createReq("BoarHide_bal", 2, 1));
                    requirements.Add(createReq("DeerHide", 2, 1));
                    requirements.Add(createReq("Bronze", 6, 3));
                    recipe.m_resources = requirements.ToArray();
                    break;
                // Both stations are set to the heavy workbench explicitly, so repairs follow the
                // crafting station here.
                case "HelmetTrollLeather":
                    requirements.Add(createReq("StrawThread_bal", 2, 1));
                    requirements.Add(createReq("TrollHide", 4, 2));
                    requirements.Add(createReq("BoneFragments", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.heavyWorkbench;
                    recipe.m_repairStation = TableMapper.heavyWorkbench;
                    break;
                // The level is raised to 1 in addition to moving both stations to the heavy
                // workbench.
                case "CapeTrollHide":
                    recipe.m_minStationLevel = 1;
                    requirements.Add(createReq("StrawThread_bal", 4, 2));
                    requirements.Add(createReq("TrollHide", 8, 4));
                    requirements.Add(createReq("BoneFragments", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.heavyWorkbench;
                    recipe.m_repairStation = TableMapper.heavyWorkbench;
                    break;
                case "ArmorTrollLeatherChest":
                case "ArmorTrollLeatherLegs":
                    requirements.Add(createReq("BoneFragments", 3, 2));
                    requirements.Add(createReq("TrollHide", 4, 3));
                    requirements.Add(createReq("StrawThread_bal", 3, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.heavyWorkbench;
                    recipe.m_repairStation = TableMapper.heavyWorkbench;
                    break;
                // Only the repair station is moved to the heavy workbench. The crafting station
                // stays as ApplyRecipeRetarget left it.
                case "CapeDeer":
                    recipe.m_minStationLevel = 1;
                    requirements.Add(createReq("DeerHide", 4, 3));
                    requirements.Add(createReq("StrawThread_bal", 3, 2));
                    requirements.Add(createReq("LeatherScraps", 5, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_repairStation = TableMapper.heavyWorkbench;
                    break;
                case "ArmorLeatherChest":
                    requirements.Add(createReq("DeerHide", 4, 3));
                    requirements.Add(createReq("StrawThread_bal", 3, 2));
                    requirements.Add(createReq("LeatherScraps", 5, 2));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "ArmorLeatherLegs":
                    requirements.Add(createReq("DeerHide", 3, 2));
                    requirements.Add(createReq("StrawThread_bal", 5, 4));
                    requirements.Add(createReq("LeatherScraps", 7, 3));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "SpearChitin":
                    requirements.Add(createReq("FineWood", 16, 8));
                    requirements.Add(createReq("BoarHide_bal", 4, 2));
                    requirements.Add(createReq("Chitin", 24, 12));
                    requirements.Add(createReq("Resin", 8, 4));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.heavyWorkbench;
                    break;
                case "SpearBronze":
                    requirements.Add(createReq("RoundLog", 4, 2));
                    requirements.Add(createReq("DeerHide", 2, 1));
                    requirements.Add(createReq("Bronze", 6, 3));
                    requirements.Add(createReq("Resin", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "SpearCarapace":
                    requirements.Add(createReq("YggdrasilWood", 8, 4));
                    requirements.Add(createReq("Carapace", 6, 3));
                    requirements.Add(createReq("Mandible", 2, 1));
                    requirements.Add(createReq("JuteRed", 2, 1));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "SpearElderbark":
                    requirements.Add(createReq("ElderBark", 12, 6));
                    requirements.Add(createReq("TrollHide", 4, 2));
                    requirements.Add(createReq("Iron", 10, 5));
                    requirements.Add(createReq("Root", 1, 0));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.forge;
                    break;
                case "SpearFlint":
                    requirements.Add(createReq("Wood", 6, 3));
                    requirements.Add(createReq("BoarHide_bal", 2, 1));
                    requirements.Add(createReq("Flint", 10, 5));
                    requirements.Add(createReq("StrawThread_bal", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.workbench;
                    break;
                case "ShieldWood":
                    requirements.Add(createReq("Wood", 12, 6));
                    requirements.Add(createReq("BoarHide_bal", 1, 0));
                    requirements.Add(createReq("Resin", 4, 2));
                    requirements.Add(createReq("LeatherScraps", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.workbench;
                    break;
                case "ShieldWoodTower":
                    requirements.Add(createReq("Wood", 14, 6));
                    requirements.Add(createReq("BoarHide_bal", 2, 1));
                    requirements.Add(createReq("Resin", 8, 0));
                    requirements.Add(createReq("LeatherScraps", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.workbench;
                    break;
                // Every ingredient has a per-level amount of 0, so upgrades, if the item allows
                // them, cost nothing extra.
                case "SaddleLox":
                    requirements.Add(createReq("LinenThread", 22, 0));
                    requirements.Add(createReq("BlackMetal", 14, 0));
                    requirements.Add(createReq("BoarHide_bal", 5, 0));
                    requirements.Add(createReq("Resin", 6, 0));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.workbench;
                    break;
                case "KnifeSilver":
                    requirements.Add(createReq("Silver", 10, 5));
                    requirements.Add(createReq("ElderBark", 8, 4));
                    requirements.Add(createReq("BoarHide_bal", 2, 1));
                    requirements.Add(createReq("Resin", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                case "KnifeCopper":
                    requirements.Add(createReq("Copper", 10, 5));
                    requirements.Add(createReq("Wood", 4, 2));
                    requirements.Add(createReq("BoarHide_bal", 2, 1));
                    requirements.Add(createReq("GreydwarfEye", 8, 4));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.heavyWorkbench;
                    break;
                case "BombOoze":
                    requirements.Add(createReq("Ooze", 5, 0));
                    requirements.Add(createReq("Resin", 5, 0));
                    requirements.Add(createReq("BoarHide_bal", 2, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                // ApplyRecipeRetarget has already placed Bow at workbench level 2. This case sets
                // the same station again and replaces the ingredients.
                case "Bow":
                    requirements.Add(createReq("Wood", 10, 5));
                    requirements.Add(createReq("LeatherScraps", 6, 3));
                    requirements.Add(createReq("BoarHide_bal", 2, 1));
                    requirements.Add(createReq("StrawThread_bal", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.workbench;
                    break;
                // Fletcher-made ranged weapons from this table keep the level chosen earlier. The
                // bow rule in ApplyRecipeRetarget has already set level 1 for items it matched.
                case "CrossbowArbalest":
                    requirements.Add(createReq("StrawThread_bal", 10, 5));
                    requirements.Add(createReq("DarkSteel_bal", 12, 6));
                    requirements.Add(createReq("HardWood_bal", 14, 7));
                    requirements.Add(createReq("Root", 10, 5));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.fletcher;
                    break;
                case "BowSpineSnap":
                    requirements.Add(createReq("Eitr", 10, 5));
                    requirements.Add(createReq("BoneFragments", 30, 15));
                    requirements.Add(createReq("YggdrasilWood", 4, 2));
                    requirements.Add(createReq("LinenThread", 8, 4));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.fletcher;
                    break;
                case "BowHuntsman":
                    requirements.Add(createReq("Feathers", 12, 6));
                    requirements.Add(createReq("DeerHide", 4, 2));
                    requirements.Add(createReq("HardWood_bal", 6, 3));
                    requirements.Add(createReq("Iron", 18, 9));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.fletcher;
                    break;
                case "BowFineWood":
                    requirements.Add(createReq("FineWood", 16, 8));
                    requirements.Add(createReq("Bronze", 6, 3));
                    requirements.Add(createReq("BoarHide_bal", 6, 3));
                    requirements.Add(createReq("StrawThread_bal", 10, 5));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.fletcher;
                    break;
                case "BowDraugrFang":
                    requirements.Add(createReq("ElderBark", 16, 8));
                    requirements.Add(createReq("Silver", 18, 9));
                    requirements.Add(createReq("WolfPelt", 4, 2));
                    requirements.Add(createReq("Guck", 8, 4));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.fletcher;
                    break;
                case "Battleaxe":
                    requirements.Add(createReq("ElderBark", 20, 10));
                    requirements.Add(createReq("Iron", 30, 15));
                    requirements.Add(createReq("BoarHide_bal", 4, 2));
                    requirements.Add(createReq("FineWood", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "BattleaxeCrystal":
                    requirements.Add(createReq("ElderBark", 30, 15));
                    requirements.Add(createReq("Silver", 30, 15));
                    requirements.Add(createReq("Crystal", 10, 5));
                    requirements.Add(createReq("JuteRed", 4, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.ironworks;
                    break;
                // When the equipment feature is also on, ApplyLegacyEquipmentRecipeOverrides
                // disables this recipe afterwards, and this ingredient list stays on the disabled
                // recipe.
                case "SledgeStagbreaker":
                    requirements.Add(createReq("TrophyDeer", 2, 1));
                    requirements.Add(createReq("RoundLog", 6, 3));
                    requirements.Add(createReq("LeatherScraps", 6, 3));
                    requirements.Add(createReq("BoarHide_bal", 3, 2));
                    recipe.m_resources = requirements.ToArray();
                    recipe.m_craftingStation = TableMapper.heavyWorkbench;
                    break;
                case "ArmorRagsChest":
                    requirements.Add(createReq("LeatherScraps", 4, 2));
                    requirements.Add(createReq("BoarHide_bal", 2, 1));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "ArmorRagsLegs":
                    requirements.Add(createReq("LeatherScraps", 4, 2));
                    requirements.Add(createReq("BoarHide_bal", 2, 1));
                    recipe.m_resources = requirements.ToArray();
                    break;
                // Trinkets yield 1 per craft and use only base amounts (per-level 0).
                case "TrinketBronzeHealth":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("Bronze", 9, 0));
                    requirements.Add(createReq("AncientSeed", 8, 0));
                    requirements.Add(createReq("TrophyGreydwarfShaman", 1, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "TrinketBronzeStamina":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("Bronze", 8, 0));
                    requirements.Add(createReq("TrophyBjorn", 1, 0));
                    requirements.Add(createReq("Ruby", 2, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "TrinketIronHealth":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("Iron", 7, 0));
                    requirements.Add(createReq("ElderBark", 9, 0));
                    requirements.Add(createReq("TrophyLeech", 3, 0));
                    requirements.Add(createReq("AmberPearl", 1, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "TrinketIronStamina":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("Iron", 11, 0));
                    requirements.Add(createReq("WitheredBone", 8, 0));
                    requirements.Add(createReq("TrophyBlob", 2, 0));
                    requirements.Add(createReq("Chain", 1, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "TrinketChitinSwim":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("Chitin", 7, 0));
                    requirements.Add(createReq("FishRaw", 3, 0));
                    requirements.Add(createReq("SerpentScale", 5, 0));
                    requirements.Add(createReq("TrophySerpent", 1, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "TrinketSilverDamage":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("Silver", 9, 0));
                    requirements.Add(createReq("WolfFang", 6, 0));
                    requirements.Add(createReq("TrophyFenring", 1, 0));
                    requirements.Add(createReq("BoneFragments", 10, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "TrinketSilverResist":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("Silver", 9, 0));
                    requirements.Add(createReq("Crystal", 7, 0));
                    requirements.Add(createReq("TrophySGolem", 1, 0));
                    requirements.Add(createReq("SilverNecklace", 1, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "TrinketBlackDamageHealth":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("BlackMetal", 10, 0));
                    requirements.Add(createReq("LoxPelt", 8, 0));
                    requirements.Add(createReq("TrophyLox", 1, 0));
                    requirements.Add(createReq("BjornPaw", 2, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "TrinketBlackStamina":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("BlackMetal", 10, 0));
                    requirements.Add(createReq("TrophyGoblinBrute", 1, 0));
                    requirements.Add(createReq("LinenThread", 15, 0));
                    requirements.Add(createReq("DrakeSkin_bal", 5, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "TrinketCarapaceEitr":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("Carapace", 8, 0));
                    requirements.Add(createReq("Eitr", 9, 0));
                    requirements.Add(createReq("TrophyGjall", 1, 0));
                    requirements.Add(createReq("Brass_bal", 6, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "TrinketScaleStaminaDamage":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("Eitr", 11, 0));
                    requirements.Add(createReq("ScaleHide", 6, 0));
                    requirements.Add(createReq("Mandible", 3, 0));
                    requirements.Add(createReq("TrophySeeker", 1, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "TrinketFlametalEitr":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("Flametal", 8, 0));
                    requirements.Add(createReq("Eitr", 10, 0));
                    requirements.Add(createReq("GemstoneRed", 1, 0));
                    requirements.Add(createReq("TrophyFallenValkyrie", 1, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
                case "TrinketFlametalStaminaHealth":
                    recipe.m_amount = 1;
                    requirements.Add(createReq("Flametal", 8, 0));
                    requirements.Add(createReq("SulfurStone", 9, 0));
                    requirements.Add(createReq("MoltenCore", 2, 0));
                    requirements.Add(createReq("TrophyMorgen", 1, 0));
                    recipe.m_resources = requirements.ToArray();
                    break;
            }
            // Called for every non-food recipe that reaches this point, including those the switch
            // did not name. It runs before the next two steps, so they see whatever stations and
            // resources it leaves.
            EquipmentUpgradeRequirementService.Apply(recipe, recipe.m_item.gameObject);
            // Runs after the upgrade service, so the FlametalNew swap also covers requirements
            // that the service may have added.
            NormalizeAshlandsElementalVariant(recipe);
            // Runs last, so it sees the black forge assignment made just before by the Ashlands
            // normalization.
            RetargetDeepNorthBlackforgeRecipe(recipe);
        }
        /// <summary>
        /// Exact, case-sensitive item names of the elemental Ashlands variants. This set is
        /// separate from the case list in CheckRecipe: it includes the SpearSplitner_ variants and
        /// leaves out the base items.
        /// </summary>
        private static readonly HashSet<string> AshlandsElementalVariants = new HashSet<string>(StringComparer.Ordinal)
        {
            "AxeBerzerkrBlood",
            "AxeBerzerkrLightning",
            "AxeBerzerkrNature",
            "BowAshlandsBlood",
            "BowAshlandsRoot",
            "BowAshlandsStorm",
            "CrossbowRipperBlood",
            "CrossbowRipperLightning",
            "CrossbowRipperNature",
            "MaceEldnerBlood",
            "MaceEldnerLightning",
            "MaceEldnerNature",
            "SpearSplitner_Blood",
            "SpearSplitner_Lightning",
            "SpearSplitner_Nature",
            "SwordNiedhoggBlood",
            "SwordNiedhoggLightning",
            "SwordNiedhoggNature",
            "THSwordSlayerBlood",
            "THSwordSlayerLightning",
            "THSwordSlayerNature"
        };

        /// <summary>
        /// For the listed variants, it moves both stations to the black forge and swaps every
        /// FlametalNew requirement's item for the "Flametal" prefab, keeping amounts. Each missing
        /// piece is handled separately: without a black forge the stations stay but the swap still
        /// runs, and without the Flametal prefab the stations still move.
        /// </summary>
        private static void NormalizeAshlandsElementalVariant(Recipe recipe)
        {
            if (recipe == null || recipe.m_item == null || recipe.m_item.gameObject == null
                || !AshlandsElementalVariants.Contains(recipe.m_item.gameObject.name))
            {
                return;
            }

            // When the mapping is missing, only a warning is logged and the current stations are
            // kept.
            CraftingStation blackforge = TableMapper.blackforge;
            if (blackforge != null)
            {
                recipe.m_craftingStation = blackforge;
                recipe.m_repairStation = blackforge;
            }
            else
            {
                ModLog.WarningOnce(
                    "ashlands-blackforge-missing:" + recipe.m_item.gameObject.name,
                    "Ashlands elemental recipe '" + recipe.m_item.gameObject.name +
                    "' could not be retargeted to Black Forge because Black Forge is unavailable.");
            }

            // A null resource list means there is nothing to swap. An empty array simply passes
            // through the loop.
            if (recipe.m_resources == null)
                return;

            // Looked up once per call, before the loop, so every matching requirement gets the
            // same prefab.
            ItemDrop flametal = ContentResolver.FindItemDrop("Flametal");
            if (flametal == null)
            {
                ModLog.WarningOnce(
                    "ashlands-cerium-missing",
                    "Ashlands elemental variant could not replace FlametalNew with Cerium because legacy prefab 'Flametal' is unavailable.");
                return;
            }

            // Replaces the item on the existing Requirement object in place, so amounts and
            // per-level values stay the same. Entries with a missing item or object are skipped
            // rather than failing the recipe.
            for (int i = 0; i < recipe.m_resources.Length; i++)
            {
                Piece.Requirement req = recipe.m_resources[i];
                if (req == null || req.m_resItem == null || req.m_resItem.gameObject == null)
                    continue;

                if (string.Equals(req.m_resItem.gameObject.name, "FlametalNew", StringComparison.Ordinal))
                    req.m_resItem = flametal;
            }
        }

        /// <summary>
        /// Exact, case-sensitive names of ingredient prefabs. If any requirement uses one of these,
        /// a black forge recipe counts as Deep North.
        /// </summary>
        private static readonly HashSet<string> DeepNorthRecipeMarkers = new HashSet<string>(StringComparer.Ordinal)
        {
            "Frostwood", "FrozenFuel", "ProustitePowder", "NornThread", "MooseHide", "MooseSinew",
            "SealHide", "MoleClaws", "HatefulBlood", "OrbFrostFire", "OrbThunderBlood", "WrithanRoots",
            "PowderedDragonEgg", "CelestialFeather", "CrownJewel", "CuredSquirrelHamstring",
            "FirConeFrost", "SpiceDeepNorth", "FeastDeepNorth_Material", "FishingBaitDeepNorth",
            "KaleSeeds", "OatFlour", "OatSeeds", "PoteitrSeeds", "FragrantBundle", "FreshSeaweed"
        };

        /// <summary>
        /// Moves black forge recipes that look like Deep North content to the runeforge at level 1.
        /// A recipe qualifies when its item name contains "gold" in any case, or when any
        /// ingredient is in DeepNorthRecipeMarkers. Recipes on any other station, and the runeforge
        /// bench bundle itself, are never moved.
        /// </summary>
        private static void RetargetDeepNorthBlackforgeRecipe(Recipe recipe)
        {
            if (recipe == null || recipe.m_item == null || recipe.m_item.gameObject == null || recipe.m_craftingStation == null)
                return;

            // Compares by name, ignoring case, against "blackforge" rather than against
            // TableMapper.blackforge, so a station is recognized by its name alone.
            string sourceStation = recipe.m_craftingStation.gameObject != null ? recipe.m_craftingStation.gameObject.name : recipe.m_craftingStation.name;
            if (!string.Equals(sourceStation, "blackforge", StringComparison.OrdinalIgnoreCase))
                return;

            string itemName = recipe.m_item.gameObject.name ?? string.Empty;
            // The bundle that provides the runeforge bench stays at the black forge. Otherwise its
            // own recipe could be moved to the station it is meant to unlock.
            if (string.Equals(itemName, "BundleRuneforgeBench_bal", StringComparison.Ordinal))
                return;

            // The name test runs first and, when it matches, skips the ingredient scan.
            bool likelyDeepNorth = itemName.IndexOf("Gold", StringComparison.OrdinalIgnoreCase) >= 0;
            if (!likelyDeepNorth && recipe.m_resources != null)
            {
                // The scan stops at the first marker found and ignores requirements whose item or
                // object is missing.
                for (int i = 0; i < recipe.m_resources.Length; i++)
                {
                    Piece.Requirement req = recipe.m_resources[i];
                    if (req == null || req.m_resItem == null || req.m_resItem.gameObject == null)
                        continue;

                    if (DeepNorthRecipeMarkers.Contains(req.m_resItem.gameObject.name))
                    {
                        likelyDeepNorth = true;
                        break;
                    }
                }
            }

            if (!likelyDeepNorth)
                return;

            // When the mapping is missing, the recipe stays on the black forge and a warning is
            // logged under a key that includes the item name.
            CraftingStation runeforge = TableMapper.runeforge;
            if (runeforge == null)
            {
                ModLog.WarningOnce("deepnorth-runeforge-missing:" + itemName, "Deep North recipe '" + itemName + "' still targets Black Forge because Runeforge is unavailable.");
                return;
            }

            // Crafting and repair both move, and the level is reset to 1 whatever it was on the
            // black forge.
            recipe.m_craftingStation = runeforge;
            recipe.m_repairStation = runeforge;
            recipe.m_minStationLevel = 1;
        }
    }
}
