/*
 * Builds Unity `Recipe` objects for equipment prefabs from a static table keyed by prefab name,
 * and keeps track of the recipes it built so they can be withdrawn later. Each table row gives a
 * station key, a level, an output amount and a list of ingredient specs. `CreateRecipes` walks a
 * batch of prefab objects, asks `CreateRecipe` for each one, and keeps the non-null results in the
 * shared `_ownedRecipes` list. That list also acts as a cache: once it holds anything, later calls
 * return it unchanged. `CreateRecipe` looks up the name, switches Staff/Scepter entries off, picks
 * one of two builder flag pairs from a second name set, calls `RecipeCatalogBuilder.Create`, and
 * then passes the result to `EquipmentUpgradeRequirementService.Apply`. `ReleaseRecipes` undoes
 * `CreateRecipes`: it hands each owned recipe back through the database helper, destroys it and
 * empties the list, so the next `CreateRecipes` call rebuilds everything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivovel.Core.Diagnostics;
using static Brivovel.Core.Launch;
using UnityEngine;

namespace Brivovel.Crafting
{
    /// <summary>
    /// All state lives in static readonly collections that the type initializer creates before any
    /// member here runs. If building them throws, for example because `RecipeTable` gets the same
    /// key twice and `Dictionary.Add` raises `ArgumentException`, the failure surfaces as a
    /// `TypeInitializationException` and every member of the class becomes unusable. The class has
    /// no instance data, so there is one owned-recipe list shared by every caller in the process.
    /// The query helpers (`HasRecipe`, `IsIntentionalNonCraftable`, `Owns`) only read these
    /// collections, while `CreateRecipes` and `ReleaseRecipes` are the only members that change the
    /// list.
    /// </summary>
    internal static class EquipmentRecipeCatalog
    {
        /// <summary>
        /// Shorthand used by every table row to build one ingredient entry. `item` is the
        /// ingredient prefab name, and `amt` and `perLvl` are the two counts stored with it. For
        /// example, `Req("DeerHide", 8, 4)` gives a spec holding "DeerHide", 8 and 4. A base count
        /// of zero is accepted as written, as in `Req("Upgrader7Weapon", 0, 1)`. So is a `perLvl`
        /// of zero, which every ammunition row uses.
        /// </summary>
        private static RequirementSpec Req(string item, int amt, int perLvl)
        {
            // Nothing is validated here. A null name, a zero count or a negative count is handed
            // to `RequirementSpec` exactly as given.
            return new RequirementSpec(item, amt, perLvl);
        }

        /// <summary>
        /// Builds a row spec whose enabled flag is always true, with the constructor's final
        /// argument fixed to false. The station key, `lvl` and `amount` are stored as passed. For
        /// example, `R("fletcher", 3, 20, ...)` stores "fletcher", 3 and 20, and arrow and bolt
        /// rows use 20 as the amount while equipment rows use 1.
        /// </summary>
        private static RecipeSpec R(string stationKey, int lvl, int amount, params RequirementSpec[] reqs)
        {
            // The ingredient order in the spec is the order written in the row. Because `reqs` is
            // a `params` array, each row call creates its own fresh array, so no two rows share a
            // requirement array object.
            return new RecipeSpec(stationKey, lvl, amount, true, reqs, false);
        }

        /// <summary>
        /// Same as `R`, except that the caller chooses `enabled`. A row written as `REx("forge", 1,
        /// 1, false, ...)` would start disabled without relying on the Staff/Scepter name rule that
        /// `CreateRecipe` applies. Like `R`, it fixes the final constructor argument to false.
        /// </summary>
        private static RecipeSpec REx(string stationKey, int lvl, int amount, bool enabled, params RequirementSpec[] reqs)
        {
            return new RecipeSpec(stationKey, lvl, amount, enabled, reqs, false);
        }

        /// <summary>
        /// Matches names that end with "_bal" and start with either "Staff" or "Scepter", using
        /// ordinal, case-sensitive comparison. "StaffDruid_bal" and "ScepterDragon_bal" match.
        /// "BeltStrength" does not, and neither does a name ending in "_BAL" or "_Bal".
        /// `CreateRecipe` uses this test to turn such specs off before building them. The method is
        /// internal, so other code can apply the same rule to a prefab name.
        /// </summary>
        internal static bool IsTemporarilyDisabledMagic(string prefabId)
        {
            // The suffix check runs first, and null or empty input returns false before any
            // `StartsWith` call is made on it. Ordinal comparison keeps the result independent of
            // the current culture, so the same name always gives the same answer.
            if (string.IsNullOrEmpty(prefabId) || !prefabId.EndsWith("_bal", StringComparison.Ordinal)) return false;
            // Either prefix is enough on its own. "StaffGold_BloodLightning_bal" matches through
            // "Staff" even though it is a variant row whose ingredient is "StaffGold_bal", so both
            // the base staff and its variants are turned off.
            return prefabId.StartsWith("Staff", StringComparison.Ordinal) || prefabId.StartsWith("Scepter", StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true only for a non-empty name that is an exact key of `RecipeTable`. The
        /// dictionary uses the default string comparer, which is ordinal and case-sensitive. So
        /// "SwordFakeSilver_bal" would not find the row keyed "SwordFakeSilver_Bal", and
        /// "BeltStrength" matches only without a suffix.
        /// </summary>
        internal static bool HasRecipe(string prefabName)
        {
            // The empty-or-null test short-circuits before `ContainsKey`, which would throw
            // `ArgumentNullException` for a null key.
            return !string.IsNullOrEmpty(prefabName) && RecipeTable.ContainsKey(prefabName);
        }

        /// <summary>
        /// Returns true for names on the skip list. None of those names has a table row.
        /// `CreateRecipe` consults the same set only to decide whether a missing row deserves a
        /// warning, so this answer never changes whether a recipe exists.
        /// </summary>
        internal static bool IsIntentionalNonCraftable(string prefabName)
        {
            // The set was built with `StringComparer.Ordinal`, so case must match exactly. Null or
            // empty input returns false without a lookup.
            return !string.IsNullOrEmpty(prefabName) && IntentionalNonCraftable.Contains(prefabName);
        }

        /// <summary>
        /// Reports whether a recipe is in the list filled by `CreateRecipes`. Recipes made by
        /// calling `CreateRecipe` directly are never added to that list, so `Owns` returns false
        /// for them. After `ReleaseRecipes` it returns false for every recipe, because the list has
        /// been cleared.
        /// </summary>
        internal static bool Owns(Recipe recipe)
        {
            // `List.Contains` scans the list linearly, so the cost grows with the number of owned
            // recipes: at most one per table row that built successfully.
            return recipe != null && _ownedRecipes.Contains(recipe);
        }

        /// <summary>
        /// Produces one recipe for one prefab, or returns null when the object is null or its name
        /// has no row. Control passes from the table lookup, through the magic-name check and the
        /// builder flag choice, to `RecipeCatalogBuilder.Create`.
        /// `EquipmentUpgradeRequirementService.Apply` then receives that recipe together with the
        /// item. The result is not recorded in `_ownedRecipes` here; only `CreateRecipes` records
        /// it, and only owned recipes are later released and destroyed.
        /// </summary>
        public static Recipe CreateRecipe(GameObject item)
        {
            // Unity's `==` on `UnityEngine.Object` also treats a destroyed object as null. A
            // destroyed prefab therefore returns null here instead of failing when `.name` is
            // read.
            if (item == null) return null;

            // Declared before the lookup so the `out` value is still available after the
            // early-return block.
            RecipeSpec spec;
            // The lookup uses the GameObject's name exactly as spelled. A runtime clone whose name
            // carries Unity's "(Clone)" suffix would not match any row and would take the
            // missing-row path.
            if (!RecipeTable.TryGetValue(item.name, out spec))
            {
                // Names on `IntentionalNonCraftable` skip the warning. Any other unknown name,
                // such as a new prefab added without a row, logs one warning on every call and
                // still yields null.
                if (!IntentionalNonCraftable.Contains(item.name))
                    ModLog.Warning("[EquipmentRecipeCatalog] No recipe spec for " + item.name);
                // Both branches return null, so the skip list affects only logging, never the
                // result.
                return null;
            }

            // Sets `Enabled` to false on the spec fetched from the table, just before it goes to
            // the builder. Staff and Scepter recipes are therefore built disabled even though
            // every row is written with `R`, which sets the flag true. For example,
            // "StaffGreen_bal" is looked up as enabled and reaches the builder disabled.
            if (IsTemporarilyDisabledMagic(item.name))
                spec.Enabled = false;

            // Read from the spec rather than fixed here, and handed to the builder as its fourth
            // argument.
            var requireOnlyOneIngredient = spec.RequireOnlyOneIngredient;
            // Chooses between two flag pairs. Names in `MigratedRecipeFactoryOutputs` make this
            // value true. For example, "ArrowBone_bal" is in the set, while "ArrowThunder_bal" has
            // a table row but is not in the set, so these two arrows reach the builder with
            // opposite flags. The set is ordinal, so the name must match exactly.
            var useMigratedRecipeFactories = MigratedRecipeFactoryOutputs.Contains(item.name);
            // The flags on either side of the constant true are always opposite. For
            // "ArrowBone_bal" the call passes false, true, true; for "SwordBone_bal" it passes
            // true, true, false. The recipe name is "Recipe_" followed by the prefab name, for
            // example "Recipe_SwordBone_bal", so every row gets a distinct recipe name.
            var recipe = RecipeCatalogBuilder.Create(
                item,
                spec,
                "Recipe_" + item.name,
                requireOnlyOneIngredient,
                !useMigratedRecipeFactories,
                true,
                useMigratedRecipeFactories);
            // Runs after the builder, so it works on the recipe as built, and it also receives the
            // item. The same recipe reference is returned afterwards, so whatever `Apply` changes
            // on it is what the caller gets back.
            EquipmentUpgradeRequirementService.Apply(recipe, item);

            return recipe;
        }

        /// <summary>
        /// Builds recipes for a batch of prefabs and returns the shared owned list. The first call
        /// that produces at least one recipe fills the list. After that, calls ignore their
        /// argument and return the same list until `ReleaseRecipes` clears it. The returned object
        /// is the live list, not a copy, so a caller holding it sees it become empty after a
        /// release.
        /// </summary>
        public static IReadOnlyList<Recipe> CreateRecipes(List<GameObject> items)
        {
            // Cache check: a non-empty list means an earlier batch already produced recipes, so
            // the new `items` are not examined at all. For example, a second call with a larger
            // list returns only the recipes built from the first one. `ReleaseRecipes` must run
            // before a different batch can be built.
            if (_ownedRecipes.Count != 0)
                return _ownedRecipes;

            // With no `ObjectDB` instance or a null list, nothing is built and the still-empty
            // list is returned. Because the list stays empty, the next call tries again.
            // `ObjectDB.instance` is only checked for presence here and is not passed anywhere.
            if (ObjectDB.instance == null || items == null)
                return _ownedRecipes;

            // The index loop visits items in list order, so `_ownedRecipes` keeps the input's
            // relative order, minus skipped and failed entries. `ReleaseRecipes` later relies on
            // that order when it walks the list backwards.
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // Null or destroyed entries are skipped before reaching `CreateRecipe`, so they
                // produce neither a recipe nor a warning.
                if (item == null)
                    continue;

                // A failure for one item does not stop the batch. An unknown name logs a warning
                // (unless it is skip-listed), returns null, and the loop moves on. Worked example:
                // the input [null, SwordBone_bal, WoodBucketWater_bal, ArrowBone_bal] yields two
                // recipes, in that order, with no warning, because the bucket is on the skip list.
                var recipe = CreateRecipe(item);
                // Only non-null results are kept. If every item fails, the list stays empty and
                // the cache check at the top lets the next call try again.
                if (recipe != null)
                    _ownedRecipes.Add(recipe);
            }

            // Exposed as `IReadOnlyList`, so callers cannot add through this reference. It is
            // still the same `List` that `ReleaseRecipes` clears and that `Owns` searches.
            return _ownedRecipes;
        }

        /// <summary>
        /// Undoes `CreateRecipes`. Each owned recipe is passed to
        /// `databaseAddMethods.RemoveOrRestoreFinalRecipe` with the given database, then destroyed,
        /// and the list is emptied so the next `CreateRecipes` call rebuilds. With a null database,
        /// or one whose `m_recipes` is null, the database step is skipped, but the recipes are
        /// still destroyed and forgotten. Recipes built by a direct `CreateRecipe` call are not in
        /// the list and are left alone.
        /// </summary>
        public static void ReleaseRecipes(ObjectDB database)
        {
            // These checks guard only the database pass. The destroy loop below runs whether or
            // not they hold.
            if (database != null && database.m_recipes != null)
            {
                // Walks from the last recipe added to the first, the reverse of the order in which
                // `CreateRecipes` added them. The list itself is not changed inside this loop, so
                // every index stays valid for the whole pass.
                for (var i = _ownedRecipes.Count - 1; i >= 0; i--)
                {
                    var recipe = _ownedRecipes[i];
                    // Unity's null check also skips recipes that were already destroyed. Each call
                    // receives the database passed to this method, which need not be
                    // `ObjectDB.instance`.
                    if (recipe != null)
                        databaseAddMethods.RemoveOrRestoreFinalRecipe(database, recipe);
                }
            }

            // Destruction happens only after the whole database pass has finished, so every helper
            // call above sees live recipe objects.
            for (var i = 0; i < _ownedRecipes.Count; i++)
            {
                var recipe = _ownedRecipes[i];
                // The overloaded null check skips entries that are already destroyed, as well as
                // null ones.
                if (recipe != null)
                {
                    // `UnityEngine.Object.Destroy` defers the actual destruction to the end of the
                    // current frame, so the objects stay usable until then. After that, any
                    // reference kept outside this class points to a destroyed object, which
                    // compares equal to null under Unity's operator.
                    UnityEngine.Object.Destroy(recipe);
                }
            }

            // Clearing resets the cache. `Owns` then returns false for all of these recipes, and
            // the next `CreateRecipes` call builds a fresh set. Any list reference obtained
            // earlier from `CreateRecipes` now reads as empty.
            _ownedRecipes.Clear();
        }

        /// <summary>
        /// Rows are keyed by exact prefab name, and each value is built as `R(stationKey, lvl,
        /// amount, requirements...)`. Example: "ArmorBearChest_bal" gives "heavyWorkbench", lvl 1,
        /// amount 1, then DeerHide 8/4, BoarHide_bal 4/2, StrawThread_bal 12/6 and LeatherScraps
        /// 10/5. Ammunition rows such as "ArrowBone_bal" use amount 20 and a `perLvl` of 0 on every
        /// ingredient. Some rows consume another crafted item; for example,
        /// "FistFlametal_Blood_bal" needs one "FistFlametal_bal". Repeating a key throws during
        /// type initialization.
        /// </summary>
        private static readonly Dictionary<string, RecipeSpec> RecipeTable = new Dictionary<string, RecipeSpec>
        {
            { "LuckyCharm_bal", R("shamantable", 1, 1, Req("AmberPearl", 2, 0), Req("GreydwarfEye", 4, 0), Req("Resin", 6, 0), Req("BoneFragments", 4, 0)) },
            { "ArmorBearChest_bal", R("heavyWorkbench", 1, 1, Req("DeerHide", 8, 4), Req("BoarHide_bal", 4, 2), Req("StrawThread_bal", 12, 6), Req("LeatherScraps", 10, 5)) },
            { "ArmorBearLegs_bal", R("heavyWorkbench", 1, 1, Req("DeerHide", 4, 2), Req("BoarHide_bal", 8, 4), Req("StrawThread_bal", 10, 5), Req("LeatherScraps", 12, 6)) },
            { "ArmorHeavyTrollChest_bal", R("forge", 1, 1, Req("Bronze", 6, 3), Req("TrollHide", 8, 4), Req("LeatherScraps", 8, 4), Req("BoarHide_bal", 6, 3)) },
            { "ArmorHeavyTrollLegs_bal", R("forge", 1, 1, Req("Bronze", 4, 2), Req("TrollHide", 10, 5), Req("LeatherScraps", 12, 6), Req("BoarHide_bal", 4, 2)) },
            { "AtgeirBone_bal", R("heavyWorkbench", 1, 1, Req("BoneFragments", 10, 5), Req("TrophyBoar", 2, 1), Req("Wood", 10, 5), Req("LeatherScraps", 4, 2)) },
            { "AtgeirWood_bal", R("workbench", 1, 1, Req("Wood", 14, 7)) },
            { "BattleaxeBrass_bal", R("forge", 2, 1, Req("Brass_bal", 18, 9), Req("RoundLog", 6, 3), Req("DeerHide", 2, 1)) },
            { "BattleaxeButcher_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 14, 7), Req("ElderBark", 14, 7), Req("TrophySkeleton", 4, 2), Req("TrophyLeech", 4, 2)) },
            { "BattleaxeDarkSteel_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 16, 8), Req("ElderBark", 10, 5), Req("Thunderstone", 2, 1), Req("BoarHide_bal", 2, 1)) },
            { "BattleaxeElder_bal", R("shamantable", 1, 1, Req("Iron", 8, 4), Req("Root", 6, 3), Req("WatcherHeart_bal", 1, 0), Req("BjornHide", 2, 1)) },
            { "BattleaxeQeen_bal", R("blackforge", 2, 1, Req("FaderDrop", 1, 0), Req("TrophySkeletonPoison", 4, 2), Req("Thorium_bal", 14, 7), Req("Mandible", 8, 4)) },
            { "BattleaxeTytaen_bal", R("magetable", 1, 1, Req("Erythium_bal", 6, 3), Req("BlackCore", 6, 3), Req("FineWood", 20, 10), Req("GiantBloodSack", 8, 4)) },
            { "MaceBone_bal", R("heavyWorkbench", 1, 1, Req("BoneFragments", 18, 9), Req("LeatherScraps", 6, 3), Req("StrawThread_bal", 4, 2)) },
            { "CapeRags_bal", R("workbench", 1, 1, Req("LeatherScraps", 4, 2), Req("BoarHide_bal", 2, 1)) },
            { "HelmetHeavyTroll_bal", R("forge", 1, 1, Req("Bronze", 4, 2), Req("TrollHide", 6, 3), Req("LeatherScraps", 10, 5), Req("BoarHide_bal", 4, 2)) },
            { "HelmetVanadium_bal", R("blackforge", 1, 1, Req("Vanadium_bal", 10, 5), Req("Flametal", 6, 3), Req("IronPlate_bal", 6, 3), Req("CharredBone", 12, 6)) },
            { "HelmetRags_bal", R("workbench", 1, 1, Req("LeatherScraps", 1, 0), Req("BoarHide_bal", 2, 1)) },
            { "HelmetWolfHead_bal", R("heavyWorkbench", 1, 1, Req("WolfPelt", 4, 3), Req("TrophyWolf", 1, 0), Req("StrawThread_bal", 6, 3)) },
            { "KnifeBone_bal", R("heavyWorkbench", 1, 1, Req("BoneFragments", 14, 7), Req("LeatherScraps", 4, 2), Req("StrawThread_bal", 4, 2)) },
            { "KnifeDarkSteel_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 8, 4), Req("Thunderstone", 2, 1), Req("ElderBark", 4, 2), Req("LeatherScraps", 2, 1)) },
            { "KnifeFrosteel_bal", R("runeforge", 1, 1, Req("Frosteel_bal", 10, 5), Req("Blackwood", 4, 2), Req("PolarBearPelt_bal", 2, 1)) },
            { "KnifeMandible_bal", R("blackforge", 1, 1, Req("FaderDrop", 1, 0), Req("Eitr", 20, 10), Req("Thorium_bal", 10, 5), Req("Mandible", 4, 2)) },
            { "MaceHardWood_bal", R("workbench", 1, 1, Req("BoneFragments", 8, 4), Req("RoundLog", 8, 4), Req("Club", 1, 0), Req("LeatherScraps", 4, 2)) },
            { "ShieldBrassTower_bal", R("forge", 1, 1, Req("Brass_bal", 10, 5), Req("RoundLog", 6, 3), Req("ShieldWoodTower", 1, 0), Req("StrawThread_bal", 4, 2)) },
            { "ShieldCopper_bal", R("forge", 1, 1, Req("Copper", 6, 3), Req("ShieldWood", 1, 0), Req("BoneFragments", 8, 4)) },
            { "SledgeStagbreakerNEW_bal", R("heavyWorkbench", 1, 1, Req("TrophyDeer", 4, 2), Req("RoundLog", 12, 6), Req("HardAntler", 2, 1), Req("LeatherScraps", 6, 3)) },
            { "SledgeStone_bal", R("workbench", 1, 1, Req("Wood", 10, 5), Req("Stone", 8, 4), Req("LeatherScraps", 4, 2)) },
            { "SpearSilver_bal", R("ironworks", 1, 1, Req("FineWood", 10, 5), Req("Silver", 14, 7), Req("WolfPelt", 2, 1)) },
            { "SwordBone_bal", R("heavyWorkbench", 1, 1, Req("BoneFragments", 18, 9), Req("Wood", 6, 3), Req("LeatherScraps", 6, 3), Req("StrawThread_bal", 4, 2)) },
            { "THSwordBronze_bal", R("forge", 1, 1, Req("Brass_bal", 14, 7), Req("RoundLog", 8, 4), Req("BoarHide_bal", 4, 2)) },
            { "THSwordGoblinKing_bal", R("shamantable", 1, 1, Req("WitheredBone", 14, 7), Req("YagluthDrop", 1, 0), Req("LoxPelt", 2, 1), Req("Eldmetal_bal", 8, 4)) },
            { "THSwordNorger_bal", R("blackforge", 1, 1, Req("Thorium_bal", 14, 7), Req("Eitr", 12, 6), Req("Opal_bal", 4, 2), Req("Eldmetal_bal", 6, 3)) },
            { "AxeAnguish_bal", R("shamantable", 1, 1, Req("SoulCore_bal", 1, 0), Req("Root", 8, 4), Req("Iron", 12, 6), Req("BoneFragments", 20, 10)) },
            { "AxeChitin_bal", R("forge", 1, 1, Req("Chitin", 16, 8), Req("FineWood", 8, 4), Req("TrollHide", 2, 1), Req("Brass_bal", 6, 3)) },
            { "AxeDarkSteel_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 8, 4), Req("ElderBark", 12, 6), Req("Thunderstone", 2, 1), Req("TrollHide", 2, 1)) },
            { "BattleaxeThorium_bal", R("blackforge", 1, 1, Req("Thorium_bal", 16, 8), Req("LinenThread", 4, 2), Req("ScaleHide", 2, 1), Req("YggdrasilWood", 10, 5)) },
            { "HelmetGoblinSlayer_bal", R("ironworks", 1, 1, Req("Ruby", 1, 1), Req("YagluthDrop", 1, 0), Req("DarkSteel_bal", 12, 6), Req("Feathers", 8, 4)) },
            { "HelmetWizardHat_bal", R("magetable", 1, 1, Req("JuteBlue", 8, 4), Req("Eitr", 12, 6), Req("SilkThread_bal", 6, 3), Req("ErythiumOre_bal", 6, 3)) },
            { "MaceBonemass_bal", R("shamantable", 1, 1, Req("MaceBone_bal", 1, 1), Req("TrophyBlob", 2, 1), Req("Iron", 6, 3), Req("WitheredBone", 8, 4)) },
            { "MaceDarkSteel_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 10, 5), Req("ElderBark", 8, 4), Req("Thunderstone", 2, 1), Req("LeatherScraps", 6, 3)) },
            { "ScepterSkullface_bal", R("shamantable", 2, 1, Req("SoulCore_bal", 1, 0), Req("Cupronickel_bal", 6, 3), Req("WitheredBone", 6, 3), Req("CorruptedEitr_bal", 6, 3)) },
            { "ShieldSilverTower_bal", R("ironworks", 1, 1, Req("Silver", 14, 7), Req("Crystal", 4, 2), Req("DragonEgg", 2, 1), Req("Obsidian", 8, 4)) },
            { "SledgeBlackmetal_bal", R("ironworks", 1, 1, Req("BlackMetal", 18, 9), Req("ElderBark", 10, 5), Req("HabrokHide_bal", 2, 1), Req("LeatherScraps", 4, 2)) },
            { "SledgeDarksteel_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 16, 8), Req("ElderBark", 12, 6), Req("Thunderstone", 2, 1), Req("BoarHide_bal", 2, 1)) },
            { "SwordBetrayer_bal", R("shamantable", 1, 1, Req("DarkSteel_bal", 14, 7), Req("ElderBark", 8, 4), Req("Onyx_bal", 4, 2), Req("Guck", 10, 5)) },
            { "SwordCarapace_bal", R("blackforge", 1, 1, Req("Carapace", 12, 6), Req("YggdrasilWood", 8, 4), Req("Mandible", 4, 2), Req("ScaleHide", 2, 1)) },
            { "SwordDarkSteel_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 10, 5), Req("ElderBark", 6, 3), Req("TrollHide", 2, 1), Req("Thunderstone", 2, 1)) },
            { "ArmorSerpentLordChest_bal", R("ironworks", 1, 1, Req("Chitin", 26, 13), Req("SerpentScale", 8, 4), Req("WolfPelt", 4, 2), Req("DarkSteel_bal", 12, 6)) },
            { "ArmorSerpentLordLegs_bal", R("ironworks", 1, 1, Req("Chitin", 26, 13), Req("SerpentScale", 8, 4), Req("WolfPelt", 4, 2), Req("DarkSteel_bal", 12, 6)) },
            { "CapeAshtyrant_bal", R("blackforge", 1, 1, Req("Charredskull", 4, 2), Req("AskHide", 10, 5), Req("SilkThread_bal", 6, 3), Req("CharcoalResin", 6, 3)) },
            { "CapeBear_bal", R("heavyWorkbench", 1, 1, Req("BjornHide", 4, 2), Req("StrawThread_bal", 6, 3), Req("LeatherScraps", 10, 5), Req("BoneFragments", 6, 3)) },
            { "CapeBloody_bal", R("shamantable", 1, 1, Req("TrollHide", 8, 4), Req("StrawThread_bal", 16, 8), Req("BoarHide_bal", 10, 5), Req("Bloodbag", 6, 3)) },
            { "CapeChain_bal", R("forge", 1, 1, Req("Chain", 4, 2), Req("IronNails", 66, 33), Req("BjornHide", 2, 1), Req("TrophyWraith", 1, 0)) },
            { "CapeClaws_bal", R("blackforge", 1, 1, Req("BjornPaw", 2, 1), Req("BjornHide", 2, 1), Req("LinenThread", 8, 4), Req("BoneFragments", 10, 5)) },
            { "CapeFox_bal", R("workbench", 2, 1, Req("FoxFur_bal", 4, 2), Req("Chain", 2, 1), Req("LinenThread", 4, 2), Req("Emerald_bal", 2, 1)) },
            { "HelmetChitin_bal", R("heavyWorkbench", 1, 1, Req("Chitin", 16, 8), Req("SerpentScale", 2, 1), Req("LeatherScraps", 16, 8), Req("Brass_bal", 6, 3)) },
            { "HelmetSerpentLord_bal", R("ironworks", 1, 1, Req("Chitin", 26, 13), Req("TrophySerpent", 1, 1), Req("BjornHide", 2, 1), Req("DarkSteel_bal", 12, 6)) },
            { "ArmorChitinChest_bal", R("heavyWorkbench", 1, 1, Req("Chitin", 18, 9), Req("SerpentScale", 2, 1), Req("DeerHide", 4, 2), Req("Brass_bal", 8, 4)) },
            { "ArmorChitinLegs_bal", R("heavyWorkbench", 1, 1, Req("Chitin", 18, 9), Req("SerpentScale", 2, 1), Req("BoarHide_bal", 8, 4), Req("Brass_bal", 6, 3)) },
            { "ArmorCultistChest_bal", R("heavyWorkbench", 1, 1, Req("JuteRed", 6, 3), Req("CultInsignia_bal", 2, 1), Req("WolfPelt", 4, 2), Req("CorruptedEitr_bal", 10, 5)) },
            { "ArmorCultistLegs_bal", R("shamantable", 1, 1, Req("JuteRed", 4, 2), Req("CultInsignia_bal", 4, 2), Req("WolfPelt", 4, 2), Req("CorruptedEitr_bal", 8, 4)) },
            { "BattleaxeFrosteel_bal", R("runeforge", 1, 1, Req("Frosteel_bal", 14, 7), Req("Blackwood", 12, 6), Req("PolarBearPelt_bal", 4, 2), Req("FreezeGland", 8, 4)) },
            { "CapeCultist_bal", R("shamantable", 1, 1, Req("JuteRed", 2, 1), Req("WolfPelt", 4, 2), Req("CultInsignia_bal", 2, 1), Req("CorruptedEitr_bal", 4, 2)) },
            { "CursedHand_bal", R("shamantable", 1, 1, Req("CorruptedEitr_bal", 6, 3), Req("CultInsignia_bal", 2, 1), Req("TrophyFenring", 2, 1), Req("TrophyUlv", 2, 1)) },
            { "FistFlametal_bal", R("blackforge", 1, 1, Req("FlametalNew", 10, 5), Req("IronPlate_bal", 6, 3), Req("LinenThread", 6, 3), Req("AskHide", 4, 2)) },
            { "FistFlametal_Blood_bal", R("blackforge", 1, 1, Req("FistFlametal_bal", 1, 0), Req("Flametal", 6, 3), Req("GemstoneRed", 1, 1)) },
            { "FistFlametal_Lightning_bal", R("blackforge", 1, 1, Req("FistFlametal_bal", 1, 0), Req("Flametal", 6, 3), Req("GemstoneBlue", 1, 1)) },
            { "FistFlametal_Nature_bal", R("blackforge", 1, 1, Req("FistFlametal_bal", 1, 0), Req("Flametal", 6, 3), Req("GemstoneGreen", 1, 1)) },
            { "KnifeFader_bal", R("blackforge", 1, 1, Req("FlametalNew", 10, 5), Req("QueenDrop", 1, 0), Req("MoltenCore", 6, 3), Req("Flametal", 10, 5)) },
            { "MaceThorium_bal", R("blackforge", 1, 1, Req("Thorium_bal", 18, 9), Req("Crystal", 8, 4), Req("ScaleHide", 2, 1), Req("YggdrasilWood", 10, 5)) },
            { "ShieldChitin_bal", R("heavyWorkbench", 1, 1, Req("Brass_bal", 6, 3), Req("TrollHide", 4, 2), Req("Chitin", 30, 15), Req("FineWood", 10, 5)) },
            { "SwordChitin_bal", R("heavyWorkbench", 1, 1, Req("Chitin", 24, 12), Req("LeatherScraps", 4, 2), Req("Brass_bal", 6, 3), Req("FineWood", 6, 3)) },
            { "SwordFader_bal", R("blackforge", 1, 1, Req("FlametalNew", 20, 10), Req("QueenDrop", 1, 0), Req("Emerald_bal", 4, 2), Req("YggdrasilWood", 10, 5)) },
            { "SwordFrosteel_bal", R("runeforge", 1, 1, Req("Frosteel_bal", 20, 10), Req("Blackwood", 6, 3), Req("Sapphire_bal", 2, 1), Req("PolarBearPelt_bal", 2, 1)) },
            { "SwordThorium_bal", R("blackforge", 1, 1, Req("Thorium_bal", 12, 6), Req("Opal_bal", 2, 1), Req("ScaleHide", 2, 1), Req("YggdrasilWood", 6, 3)) },
            { "THSwordChitin_bal", R("forge", 1, 1, Req("Chitin", 28, 14), Req("Brass_bal", 8, 4), Req("TrollHide", 2, 1), Req("FineWood", 10, 5)) },
            { "THSwordThorium_bal", R("blackforge", 1, 1, Req("Thorium_bal", 16, 8), Req("ErythiumOre_bal", 8, 4), Req("ScaleHide", 2, 1), Req("YggdrasilWood", 10, 5)) },
            { "ArmorEminenceChest_bal", R("magetable", 2, 1, Req("FlametalNew", 10, 5), Req("BlackSkin_bal", 6, 3), Req("SulfurStone", 6, 3), Req("SilkThread_bal", 6, 3)) },
            { "ArmorEminenceLegs_bal", R("magetable", 2, 1, Req("FlametalNew", 10, 5), Req("BlackSkin_bal", 6, 3), Req("SulfurStone", 6, 3), Req("SilkThread_bal", 6, 3)) },
            { "AtgeirVanadium_bal", R("blackforge", 1, 1, Req("Vanadium_bal", 10, 5), Req("FlametalNew", 6, 3), Req("Blackwood", 14, 7), Req("BlackSkin_bal", 2, 1)) },
            { "AtgeirFlametal_bal", R("blackforge", 1, 1, Req("FlametalNew", 14, 7), Req("Blackwood", 12, 6), Req("IronPlate_bal", 4, 2), Req("AskHide", 3, 1)) },
            { "AtgeirFlametal_Blood_bal", R("blackforge", 1, 1, Req("AtgeirFlametal_bal", 1, 0), Req("Flametal", 8, 4), Req("GemstoneRed", 1, 1)) },
            { "AtgeirFlametal_Lightning_bal", R("blackforge", 1, 1, Req("AtgeirFlametal_bal", 1, 0), Req("Flametal", 8, 4), Req("GemstoneBlue", 1, 1)) },
            { "AtgeirFlametal_Nature_bal", R("blackforge", 1, 1, Req("AtgeirFlametal_bal", 1, 0), Req("Flametal", 8, 4), Req("GemstoneGreen", 1, 1)) },
            { "AtgeirFrosteel_bal", R("runeforge", 1, 1, Req("Frosteel_bal", 10, 5), Req("PolarBearPelt_bal", 2, 1), Req("Blackwood", 6, 3), Req("SilkThread_bal", 4, 2)) },
            { "AtgeirGilotine_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 10, 5), Req("WolfPelt", 4, 2), Req("FineWood", 14, 7), Req("Bloodbag", 6, 3)) },
            { "AxeAshclad_bal", R("blackforge", 1, 1, Req("Vanadium_bal", 12, 6), Req("Flametal", 6, 3), Req("CharredBone", 20, 10), Req("Blackwood", 8, 4)) },
            { "BowBlackmetal_bal", R("ironworks", 1, 1, Req("BlackMetal", 8, 4), Req("HardWood_bal", 10, 5), Req("IronNails", 22, 11), Req("LinenThread", 4, 2)) },
            { "BowBone_bal", R("fletcher", 1, 1, Req("Wood", 14, 7), Req("BoneFragments", 8, 4), Req("LeatherScraps", 6, 3), Req("StrawThread_bal", 8, 4)) },
            { "BowFrosteel_bal", R("runeforge", 1, 1, Req("Frosteel_bal", 8, 4), Req("Blackwood", 10, 5), Req("Crystal", 10, 5), Req("SilkThread_bal", 6, 3)) },
            { "BowModer_bal", R("shamantable", 1, 1, Req("Silver", 10, 5), Req("FineWood", 10, 5), Req("Crystal", 10, 5), Req("DragonTear", 1, 0)) },
            { "BowVanadium_bal", R("blackforge", 1, 1, Req("Vanadium_bal", 10, 5), Req("Flametal", 4, 2), Req("Blackwood", 8, 4), Req("SilkThread_bal", 6, 3)) },
            { "HelmetCultist_bal", R("shamantable", 1, 1, Req("TrophyCultist", 1, 1), Req("JuteRed", 4, 2), Req("CultInsignia_bal", 2, 1), Req("CorruptedEitr_bal", 4, 2)) },
            { "HelmetEminence_bal", R("magetable", 1, 1, Req("FlametalNew", 4, 2), Req("BlackSkin_bal", 6, 3), Req("SulfurStone", 6, 3), Req("SilkThread_bal", 6, 3)) },
            { "MaceFrosteel_bal", R("runeforge", 1, 1, Req("Frosteel_bal", 14, 7), Req("YggdrasilWood", 8, 4), Req("IronNails", 8, 5), Req("SilkThread_bal", 2, 1)) },
            { "MaceGore_bal", R("shamantable", 1, 1, Req("RottenMeat", 6, 3), Req("DarkSteel_bal", 4, 2), Req("HardWood_bal", 4, 2), Req("Entrails", 6, 3)) },
            { "AxeBone_bal", R("heavyWorkbench", 1, 1, Req("BoneFragments", 14, 7), Req("LeatherScraps", 4, 2), Req("StrawThread_bal", 4, 2)) },
            { "AxeFrosteel_bal", R("runeforge", 1, 1, Req("Cobalt_bal", 22, 11), Req("Blackwood", 10, 5), Req("LoxPelt", 2, 1), Req("Ice", 10, 5)) },
            { "BattleaxeVanadium_bal", R("blackforge", 1, 1, Req("Vanadium_bal", 16, 8), Req("FlametalNew", 8, 4), Req("MagmaStone_bal", 6, 3), Req("Blackwood", 10, 5)) },
            { "BattleaxeFlametal_bal", R("blackforge", 1, 1, Req("FlametalNew", 20, 10), Req("Blackwood", 10, 5), Req("IronPlate_bal", 6, 3), Req("MagmaStone_bal", 8, 4)) },
            { "BattleaxeFlametal_Blood_bal", R("blackforge", 1, 1, Req("BattleaxeFlametal_bal", 1, 0), Req("Flametal", 10, 5), Req("GemstoneRed", 1, 1)) },
            { "BattleaxeFlametal_Lightning_bal", R("blackforge", 1, 1, Req("BattleaxeFlametal_bal", 1, 0), Req("Flametal", 10, 5), Req("GemstoneBlue", 1, 1)) },
            { "BattleaxeFlametal_Nature_bal", R("blackforge", 1, 1, Req("BattleaxeFlametal_bal", 1, 0), Req("Flametal", 10, 5), Req("GemstoneGreen", 1, 1)) },
            { "EternalTorch_bal", R("magetable", 1, 1, Req("Flametal", 4, 2), Req("Erythium_bal", 2, 1), Req("Brass_bal", 4, 2), Req("SulfurStone", 4, 2)) },
            { "KnifeVanadium_bal", R("blackforge", 1, 1, Req("Vanadium_bal", 8, 4), Req("Flametal", 4, 2), Req("MagmaStone_bal", 8, 4), Req("Ruby", 4, 2)) },
            { "KnifeFlametal_bal", R("blackforge", 1, 1, Req("FlametalNew", 8, 4), Req("Blackwood", 4, 2), Req("Brass_bal", 2, 1), Req("AskHide", 2, 1)) },
            { "KnifeFlametal_Blood_bal", R("blackforge", 1, 1, Req("KnifeFlametal_bal", 1, 0), Req("Flametal", 4, 2), Req("GemstoneRed", 1, 1)) },
            { "KnifeFlametal_Lightning_bal", R("blackforge", 1, 1, Req("KnifeFlametal_bal", 1, 0), Req("Flametal", 4, 2), Req("GemstoneBlue", 1, 1)) },
            { "KnifeFlametal_Nature_bal", R("blackforge", 1, 1, Req("KnifeFlametal_bal", 1, 0), Req("Flametal", 4, 2), Req("GemstoneGreen", 1, 1)) },
            { "ScepterDragon_bal", R("shamantable", 3, 1, Req("TernarySilver_bal", 6, 3), Req("DragonTear", 1, 0), Req("ElderBark", 10, 5), Req("Sapphire_bal", 4, 2)) },
            { "ShieldDarkSteel_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 12, 6), Req("FineWood", 6, 3), Req("WolfPelt", 2, 1)) },
            { "ShieldDarkSteelTower_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 12, 6), Req("Bloodbag", 4, 2), Req("FineWood", 14, 7), Req("WolfPelt", 2, 1)) },
            { "ShieldDragonTower_bal", R("blackforge", 2, 1, Req("Flametal", 10, 5), Req("IronPlate_bal", 12, 6), Req("Blackwood", 14, 7), Req("AskHide", 6, 3)) },
            { "ShieldThoriumTower_bal", R("blackforge", 1, 1, Req("Thorium_bal", 10, 5), Req("YggdrasilWood", 14, 7), Req("WolfPelt", 2, 1)) },
            { "ShieldFlametalBuckler_bal", R("blackforge", 1, 1, Req("FlametalNew", 12, 6), Req("MagmaStone_bal", 10, 5), Req("Blackwood", 8, 4), Req("AskHide", 4, 2)) },
            { "ShieldFrosteel_bal", R("runeforge", 1, 1, Req("Frosteel_bal", 10, 5), Req("Crystal", 14, 7), Req("Blackwood", 4, 2), Req("PolarBearPelt_bal", 4, 2)) },
            { "ShieldRunecarved_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 6, 3), Req("Silver", 10, 5), Req("HardWood_bal", 8, 4), Req("WolfPelt", 2, 1)) },
            { "ShieldSilverBuckler_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 4, 2), Req("Silver", 10, 5), Req("HardWood_bal", 4, 2), Req("WolfPelt", 2, 1)) },
            { "ShieldSpiked_bal", R("ironworks", 1, 1, Req("BoneFragments", 30, 15), Req("HardWood_bal", 6, 3), Req("IronNails", 52, 26), Req("DarkSteel_bal", 6, 3)) },
            { "SledgeVanadium_bal", R("blackforge", 1, 1, Req("Vanadium_bal", 20, 10), Req("FlametalNew", 10, 5), Req("Blackwood", 10, 5), Req("MoltenCore", 2, 1)) },
            { "SledgeFlametal_bal", R("blackforge", 1, 1, Req("FlametalNew", 18, 9), Req("MagmaStone_bal", 10, 5), Req("IronPlate_bal", 8, 4), Req("Blackwood", 8, 4)) },
            { "SledgeFlametal_Blood_bal", R("blackforge", 1, 1, Req("SledgeFlametal_bal", 1, 0), Req("Flametal", 10, 5), Req("GemstoneRed", 1, 1)) },
            { "SledgeFlametal_Lightning_bal", R("blackforge", 1, 1, Req("SledgeFlametal_bal", 1, 0), Req("Flametal", 10, 5), Req("GemstoneBlue", 1, 1)) },
            { "SledgeFlametal_Nature_bal", R("blackforge", 1, 1, Req("SledgeFlametal_bal", 1, 0), Req("Flametal", 10, 5), Req("GemstoneGreen", 1, 1)) },
            { "SledgeFrosteel_bal", R("runeforge", 1, 1, Req("Frosteel_bal", 20, 10), Req("Crystal", 10, 5), Req("LeatherScraps", 8, 4), Req("Blackwood", 10, 5)) },
            { "SpearFrosteel_bal", R("runeforge", 1, 1, Req("Frosteel_bal", 6, 3), Req("Ice", 6, 3), Req("Blackwood", 10, 5), Req("PolarBearPelt_bal", 2, 1)) },
            { "THSwordBlackmetal_bal", R("ironworks", 1, 1, Req("BlackMetal", 16, 8), Req("FineWood", 10, 5), Req("LoxPelt", 2, 1), Req("LinenThread", 8, 4)) },
            { "THSwordBone_bal", R("heavyWorkbench", 1, 1, Req("BoneFragments", 24, 12), Req("LeatherScraps", 10, 5), Req("TrophySkeleton", 1, 0), Req("StrawThread_bal", 10, 5)) },
            { "THSwordMuspellEdge_bal", R("blackforge", 1, 1, Req("Vanadium_bal", 20, 10), Req("Flametal", 6, 3), Req("Blackwood", 8, 4), Req("MoltenCore", 4, 2)) },
            { "THSwordSilver_bal", R("ironworks", 1, 1, Req("Silver", 20, 10), Req("WolfPelt", 2, 1), Req("HardWood_bal", 8, 4), Req("StrawThread_bal", 8, 4)) },
            { "ArmorCupronickelChest_bal", R("forge", 2, 1, Req("Cupronickel_bal", 10, 5), Req("TrollHide", 6, 3), Req("LeatherScraps", 8, 4), Req("StrawThread_bal", 6, 3)) },
            { "ArmorCupronickelLegs_bal", R("forge", 2, 1, Req("Cupronickel_bal", 8, 4), Req("TrollHide", 4, 2), Req("LeatherScraps", 10, 5), Req("StrawThread_bal", 8, 4)) },
            { "ArmorFrosteelChest_bal", R("runeforge", 1, 1, Req("Frosteel_bal", 12, 6), Req("PolarBearPelt_bal", 6, 3), Req("Crystal", 6, 3), Req("SilkThread_bal", 6, 3)) },
            { "ArmorFrosteelLegs_bal", R("runeforge", 1, 1, Req("Frosteel_bal", 12, 6), Req("PolarBearPelt_bal", 6, 3), Req("Crystal", 6, 3), Req("SilkThread_bal", 6, 3)) },
            { "ArmorLoxChest_bal", R("ironworks", 1, 1, Req("BlackMetal", 8, 4), Req("LoxPelt", 6, 3), Req("JuteRed", 4, 2), Req("LinenThread", 6, 3)) },
            { "ArmorLoxLegs_bal", R("ironworks", 1, 1, Req("BlackMetal", 6, 3), Req("LoxPelt", 10, 5), Req("JuteRed", 4, 2), Req("LinenThread", 10, 5)) },
            { "ArmorShamanChest_bal", R("shamantable", 1, 1, Req("BoneFragments", 16, 8), Req("LoxPelt", 6, 3), Req("LinenThread", 8, 4), Req("CorruptedEitr_bal", 6, 3)) },
            { "ArmorShamanLegs_bal", R("shamantable", 1, 1, Req("BoneFragments", 6, 3), Req("LoxPelt", 8, 4), Req("LinenThread", 14, 7), Req("CorruptedEitr_bal", 6, 3)) },
            { "ArmorSkaldChest_bal", R("runeforge", 1, 1, Req("Cobalt_bal", 20, 10), Req("Thorium_bal", 6, 3), Req("LeatherScraps", 16, 8), Req("LinenThread", 6, 3)) },
            { "ArmorSkaldLegs_bal", R("runeforge", 1, 1, Req("Cobalt_bal", 20, 10), Req("LoxPelt", 10, 5), Req("BjornHide", 6, 3), Req("LinenThread", 6, 2)) },
            { "AtgeirChitin_bal", R("heavyWorkbench", 1, 1, Req("Chitin", 10, 5), Req("BoarHide_bal", 4, 2), Req("Iron", 6, 3), Req("StrawThread_bal", 4, 2)) },
            { "AtgeirSilver_bal", R("ironworks", 1, 1, Req("Silver", 12, 6), Req("FineWood", 14, 6), Req("WolfPelt", 2, 1), Req("LeatherScraps", 6, 3)) },
            { "CapeNorth_bal", R("runeforge", 1, 1, Req("PolarBearPelt_bal", 5, 3), Req("LeatherScraps", 4, 2), Req("Cobalt_bal", 2, 1), Req("Chain", 2, 1)) },
            { "CapeSwamp_bal", R("forge", 1, 1, Req("TrollHide", 6, 3), Req("BoarHide_bal", 6, 3), Req("Guck", 6, 3), Req("DeerHide", 6, 3)) },
            { "HelmetCupronickel_bal", R("forge", 2, 1, Req("Cupronickel_bal", 6, 3), Req("TrollHide", 3, 1), Req("LeatherScraps", 6, 3), Req("StrawThread_bal", 4, 2)) },
            { "HelmetFrosteel_bal", R("runeforge", 1, 1, Req("Frosteel_bal", 6, 3), Req("LoxPelt", 6, 2), Req("TrophyDeer", 6, 2), Req("LinenThread", 6, 2)) },
            { "HelmetLeatherNew_bal", R("workbench", 1, 1, Req("LeatherScraps", 6, 2), Req("DeerHide", 3, 3), Req("BoarHide_bal", 4, 2), Req("StrawThread_bal", 2, 1)) },
            { "HelmetLox_bal", R("ironworks", 1, 1, Req("BlackMetal", 16, 8), Req("LoxPelt", 2, 1), Req("JuteRed", 2, 1), Req("LinenThread", 4, 2)) },
            { "HelmetSkald_bal", R("runeforge", 1, 1, Req("Cobalt_bal", 10, 5), Req("PolarBearPelt_bal", 4, 2), Req("TrophyDeer", 6, 3), Req("LinenThread", 10, 5)) },
            { "ShieldBlackmetalBuckler_bal", R("ironworks", 1, 1, Req("BlackMetal", 14, 7), Req("ElderBark", 10, 5), Req("LoxPelt", 2, 1), Req("BoneFragments", 12, 6)) },
            { "ShieldFrosteelTower_bal", R("runeforge", 1, 1, Req("Frosteel_bal", 20, 10), Req("Blackwood", 20, 10), Req("PolarBearPelt_bal", 4, 2), Req("Ice", 6, 3)) },
            { "THSwordFrosteel_bal", R("runeforge", 1, 1, Req("Cobalt_bal", 40, 20), Req("Blackwood", 10, 5), Req("PolarBearPelt_bal", 2, 1), Req("SharpeningStone", 10, 5)) },
            { "ArmorThoriumChest_bal", R("blackforge", 1, 1, Req("Thorium_bal", 10, 5), Req("LeatherScraps", 8, 4), Req("ScaleHide", 6, 3), Req("SilkThread_bal", 4, 2)) },
            { "ArmorThoriumLegs_bal", R("blackforge", 1, 1, Req("Thorium_bal", 10, 5), Req("LeatherScraps", 8, 4), Req("ScaleHide", 6, 3), Req("SilkThread_bal", 4, 2)) },
            { "HelmetThorium_bal", R("blackforge", 1, 1, Req("Thorium_bal", 12, 6), Req("LeatherScraps", 4, 2), Req("ScaleHide", 2, 1)) },
            { "HelmetDarkHood_bal", R("heavyWorkbench", 1, 1, Req("LeatherScraps", 8, 4), Req("ScaleHide", 4, 2), Req("BronzeNails", 4, 0), Req("LinenThread", 4, 2)) },
            { "HelmetShaman_bal", R("shamantable", 1, 1, Req("BoneFragments", 6, 3), Req("LoxPelt", 4, 2), Req("TrophyGoblinShaman", 1, 0), Req("CorruptedEitr_bal", 6, 3)) },
            { "ArmorDruidChest_bal", R("shamantable", 1, 1, Req("CorruptedEitr_bal", 6, 3), Req("Root", 10, 5), Req("DeerHide", 6, 3)) },
            { "ArmorDruidLegs_bal", R("shamantable", 1, 1, Req("LeatherScraps", 10, 5), Req("CorruptedEitr_bal", 6, 3), Req("Root", 8, 4)) },
            { "ArmorMercChest_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 10, 5), Req("LeatherScraps", 6, 3), Req("TrollHide", 6, 3), Req("BoneFragments", 22, 11)) },
            { "ArmorMercLegs_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 8, 4), Req("LeatherScraps", 6, 3), Req("TrollHide", 6, 3), Req("BoneFragments", 22, 11)) },
            { "BowThorium_bal", R("blackforge", 1, 1, Req("Thorium_bal", 14, 7), Req("YggdrasilWood", 20, 10), Req("SilkThread_bal", 8, 4), Req("Feathers", 20, 10)) },
            { "Crossbone_bal", R("fletcher", 1, 1, Req("MaceBone_bal", 1, 1), Req("TrollHide", 8, 4), Req("WitheredBone", 10, 5), Req("BowFineWood", 1, 0)) },
            { "HelmetDruid_bal", R("shamantable", 1, 1, Req("TrophyTheElder", 1, 0), Req("CorruptedEitr_bal", 6, 3), Req("Root", 1, 1), Req("Thistle", 4, 2)) },
            { "HelmetFallenKing_bal", R("shamantable", 1, 1, Req("TrophyGoblinKing", 1, 0), Req("CorruptedEitr_bal", 20, 10), Req("BlackMetal", 10, 5), Req("CursedBone_bal", 20, 10)) },
            { "HelmetIronNew_bal", R("forge", 1, 1, Req("TrophyBoar", 2, 1), Req("TrollHide", 2, 1), Req("LeatherScraps", 6, 3), Req("Iron", 14, 7)) },
            { "HelmetMerc_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 6, 3), Req("BoarHide_bal", 6, 3), Req("LeatherScraps", 8, 4), Req("TrophySkeletonPoison", 2, 1)) },
            { "HelmetSilverNew_bal", R("ironworks", 1, 1, Req("TrophyWolf", 2, 1), Req("WolfPelt", 2, 1), Req("Ectoplasm", 4, 2), Req("Silver", 16, 8)) },
            { "SledgeDoom_bal", R("blackforge", 1, 1, Req("DarkSteel_bal", 30, 15), Req("BlackCore", 20, 10), Req("BlackMetal", 20, 10), Req("CharredBone", 50, 25)) },
            { "SledgeSilver_bal", R("ironworks", 1, 1, Req("Silver", 16, 8), Req("HardWood_bal", 10, 5), Req("WolfPelt", 4, 2), Req("TrophySGolem", 2, 1)) },
            { "SledgeTemplar_bal", R("runeforge", 1, 1, Req("Gold", 10, 5), Req("Cobalt_bal", 20, 10), Req("BlackMetal", 14, 7), Req("Opal_bal", 2, 1)) },
            { "StaffDruid_bal", R("shamantable", 1, 1, Req("FineWood", 5, 3), Req("CorruptedEitr_bal", 6, 3), Req("WatcherHeart_bal", 1, 0), Req("LeatherScraps", 4, 2)) },
            { "SwordBonemaw_bal", R("blackforge", 1, 1, Req("Vanadium_bal", 8, 4), Req("BonemawSerpentTooth", 2, 1), Req("CharredBone", 10, 5), Req("Blackwood", 6, 3)) },
            { "SwordCrystal_bal", R("runeforge", 1, 1, Req("Blackwood", 4, 2), Req("Frosteel_bal", 10, 5), Req("LeatherScraps", 8, 4), Req("Sapphire_bal", 4, 2)) },
            { "SwordMythic_bal", R("blackforge", 2, 1, Req("Erythium_bal", 10, 5), Req("Thorium_bal", 6, 3), Req("BlackCore", 4, 2), Req("MythicEye_bal", 1, 0)) },
            { "AxeSilver_bal", R("ironworks", 1, 1, Req("Silver", 16, 8), Req("ElderBark", 12, 6), Req("WolfPelt", 2, 1), Req("Ectoplasm", 6, 3)) },
            { "ArmorBronzeLeatherChest_bal", R("forge", 1, 1, Req("Bronze", 8, 4), Req("Brass_bal", 2, 1), Req("LeatherScraps", 8, 4), Req("StrawThread_bal", 10, 5)) },
            { "ArmorBronzeLegguards_bal", R("forge", 1, 1, Req("Bronze", 10, 5), Req("Brass_bal", 2, 1), Req("LeatherScraps", 6, 3), Req("StrawThread_bal", 8, 4)) },
            { "ArmorDarkSteelChest_bal", R("forge", 2, 1, Req("DarkSteel_bal", 15, 7), Req("TrollHide", 6, 3), Req("HardWood_bal", 6, 3), Req("WatcherHeart_bal", 2, 1)) },
            { "ArmorDarkSteelLegs_bal", R("forge", 2, 1, Req("DarkSteel_bal", 12, 6), Req("TrollHide", 6, 3), Req("HardWood_bal", 4, 2), Req("WatcherHeart_bal", 1, 1)) },
            { "ArmorDragonPlateChest_bal", R("ironworks", 2, 1, Req("Silver", 20, 10), Req("DragonTear", 4, 2), Req("DrakeSkin_bal", 6, 3), Req("DragonEgg", 4, 2)) },
            { "ArmorDragonPlateLegs_bal", R("ironworks", 2, 1, Req("Silver", 16, 8), Req("DragonTear", 4, 2), Req("WolfPelt", 8, 4), Req("DragonEgg", 2, 1)) },
            { "ArmorIronBronzeChest_bal", R("forge", 2, 1, Req("Bronze", 10, 5), Req("Brass_bal", 2, 1), Req("LeatherScraps", 10, 5), Req("TrollHide", 2, 1)) },
            { "ArmorIronBronzeLegs_bal", R("forge", 2, 1, Req("Bronze", 8, 4), Req("Brass_bal", 2, 1), Req("DeerHide", 4, 2), Req("TrollHide", 8, 4)) },
            { "ArmorTrollIronChest_bal", R("forge", 2, 1, Req("Iron", 6, 3), Req("TrollHide", 4, 2), Req("BoarHide_bal", 4, 2), Req("LeatherScraps", 10, 5)) },
            { "ArmorTrollSilverChest_bal", R("ironworks", 1, 1, Req("Silver", 8, 4), Req("TrollHide", 4, 2), Req("WolfPelt", 6, 3), Req("Iron", 4, 2)) },
            { "AxeBlackmetalDouble_bal", R("ironworks", 1, 1, Req("HardWood_bal", 6, 3), Req("JuteRed", 4, 2), Req("LinenThread", 6, 3), Req("BlackMetal", 22, 11)) },
            { "AxeLogblade_bal", R("forge", 2, 1, Req("Iron", 16, 8), Req("HardWood_bal", 8, 4), Req("StrawThread_bal", 8, 4), Req("Resin", 8, 4)) },
            { "BeltLeather_bal", R("workbench", 1, 1, Req("LeatherScraps", 8, 4), Req("BoarHide_bal", 4, 2), Req("BoneFragments", 4, 2)) },
            { "BeltDeerHide_bal", R("workbench", 1, 1, Req("DeerHide", 6, 3), Req("LeatherScraps", 6, 3), Req("BoneFragments", 2, 1)) },
            { "BeltBoneReinforced_bal", R("workbench", 1, 1, Req("BoneFragments", 10, 5), Req("DeerHide", 6, 3), Req("LeatherScraps", 8, 4)) },
            { "BeltTroll_bal", R("workbench", 2, 1, Req("TrollHide", 6, 3), Req("LeatherScraps", 4, 2), Req("BoneFragments", 4, 2)) },
            { "BeltBronze_bal", R("forge", 1, 1, Req("Bronze", 6, 3), Req("LeatherScraps", 6, 3), Req("BoarHide_bal", 2, 1)) },
            { "BeltHeavyBronze_bal", R("forge", 1, 1, Req("Brass_bal", 10, 5), Req("LeatherScraps", 8, 4), Req("BjornHide", 2, 1)) },
            { "BeltLightIron_bal", R("forge", 1, 1, Req("Iron", 6, 3), Req("LeatherScraps", 6, 3), Req("BoarHide_bal", 6, 3)) },
            { "BeltIron_bal", R("forge", 1, 1, Req("Iron", 10, 5), Req("LeatherScraps", 8, 4), Req("DeerHide", 2, 1)) },
            { "BeltHeavyIron_bal", R("forge", 1, 1, Req("Iron", 12, 6), Req("LeatherScraps", 10, 5), Req("Chain", 2, 1)) },
            { "BeltLeatherWolf_bal", R("workbench", 3, 1, Req("WolfPelt", 4, 2), Req("LeatherScraps", 8, 4), Req("BoneFragments", 6, 3)) },
            { "BeltSilver_bal", R("ironworks", 1, 1, Req("Silver", 8, 4), Req("WolfPelt", 2, 1), Req("LeatherScraps", 4, 2)) },
            { "BeltForester_bal", R("workbench", 3, 1, Req("WolfPelt", 4, 2), Req("Root", 4, 2), Req("ElderBark", 6, 3), Req("LeatherScraps", 6, 3)) },
            { "BeltMountaineer_bal", R("ironworks", 1, 1, Req("Silver", 8, 4), Req("WolfPelt", 6, 3), Req("Crystal", 2, 1), Req("Chain", 2, 1)) },
            { "BeltSailor_bal", R("ironworks", 2, 1, Req("LinenThread", 8, 4), Req("JuteBlue", 4, 2), Req("BlackMetal", 2, 1), Req("Tar", 4, 2)) },
            { "BeltBlackmetal_bal", R("ironworks", 2, 1, Req("BlackMetal", 8, 4), Req("LinenThread", 6, 3), Req("LoxPelt", 2, 1), Req("LeatherScraps", 6, 3)) },
            { "BeltLeatherLox_bal", R("ironworks", 2, 1, Req("LoxPelt", 8, 4), Req("BlackMetal", 6, 3), Req("LinenThread", 6, 3), Req("Tar", 4, 2)) },
            { "BeltAssasin_bal", R("magetable", 1, 1, Req("ScaleHide", 8, 4), Req("BlackTissue_bal", 6, 3), Req("Eitr", 6, 3), Req("LinenThread", 6, 3)) },
            { "BeltVidar_bal", R("magetable", 1, 1, Req("Carapace", 8, 4), Req("ScaleHide", 6, 3), Req("YggdrasilWood", 4, 2), Req("Eitr", 8, 4)) },
            { "BeltThorium_bal", R("blackforge", 1, 1, Req("Thorium_bal", 8, 4), Req("Carapace", 6, 3), Req("ScaleHide", 6, 3), Req("Eitr", 8, 4)) },
            { "BeltAshen_bal", R("blackforge", 2, 1, Req("AskHide", 10, 5), Req("SilkThread_bal", 6, 3), Req("CharcoalResin", 4, 2), Req("CharredBone", 4, 2)) },
            { "BeltFlametal_bal", R("blackforge", 2, 1, Req("FlametalNew", 6, 3), Req("AskHide", 6, 3), Req("CharredBone", 6, 3), Req("Blackwood", 4, 2)) },
            { "BeltVanadium_bal", R("blackforge", 2, 1, Req("Vanadium_bal", 8, 4), Req("FlametalNew", 4, 2), Req("AskHide", 6, 3), Req("CharredBone", 8, 4)) },
            { "BeltNorn_bal", R("runeforge", 1, 1, Req("NornThread", 8, 4), Req("SealHide", 6, 3), Req("Frostwood", 4, 2), Req("CelestialFeather", 2, 1)) },
            { "BeltBloodgold_bal", R("runeforge", 1, 1, Req("Gold", 8, 4), Req("MooseHide", 6, 3), Req("NornThread", 5, 2), Req("Frostwood", 4, 2)) },
            { "BeltJotun_bal", R("runeforge", 1, 1, Req("Gold", 10, 5), Req("MooseHide", 8, 4), Req("MooseSinew", 6, 3), Req("NornThread", 6, 3)) },
            { "BeltStrength", R("ironworks", 1, 1, Req("Iron", 6, 3), Req("MeadStrength", 2, 1), Req("Brass_bal", 4, 2), Req("BjornHide", 4, 2)) },
            { "RingBronzeRuby_bal", R("forge", 1, 1, Req("Bronze", 8, 4), Req("Ruby", 2, 1), Req("Brass_bal", 2, 1)) },
            { "RingBellOpal_bal", R("ironworks", 1, 1, Req("Iron", 6, 3), Req("Brass_bal", 4, 2), Req("Opal_bal", 2, 1)) },
            { "RingNickelEmeraldOpal_bal", R("ironworks", 1, 1, Req("Iron", 6, 3), Req("Nickel_bal", 4, 2), Req("Emerald_bal", 1, 1), Req("Opal_bal", 1, 1)) },
            { "RingIronOnyx_bal", R("ironworks", 1, 1, Req("Iron", 6, 3), Req("Silver", 4, 2), Req("Onyx_bal", 2, 1)) },
            { "RingCrystalSilver_bal", R("ironworks", 1, 1, Req("Silver", 8, 4), Req("Crystal", 4, 2), Req("FreezeGland", 2, 1)) },
            { "RingBlackmetalRubyEmerald_bal", R("artisian", 1, 1, Req("BlackMetal", 8, 4), Req("LinenThread", 6, 3), Req("Ruby", 1, 1), Req("Emerald_bal", 1, 1)) },
            { "RingBlackmetalOpalSapphire_bal", R("artisian", 1, 1, Req("BlackMetal", 8, 4), Req("LinenThread", 6, 3), Req("Opal_bal", 1, 1), Req("Sapphire_bal", 1, 1)) },
            { "RingBlackmetalOnyxAmethyst_bal", R("artisian", 1, 1, Req("BlackMetal", 8, 4), Req("LinenThread", 6, 3), Req("Onyx_bal", 1, 1), Req("Amethyst_bal", 1, 1)) },
            { "RingErythiumBorax_bal", R("magetable", 1, 1, Req("Erythium_bal", 6, 3), Req("ErythiumOre_bal", 2, 1), Req("Eitr", 4, 2)) },
            { "RingThoriumDiamond_bal", R("magetable", 1, 1, Req("Thorium_bal", 6, 3), Req("Diamond_bal", 2, 1), Req("Eitr", 6, 3)) },
            { "RingCarapaceEmeraldAmethyst_bal", R("magetable", 1, 1, Req("Carapace", 6, 3), Req("Emerald_bal", 1, 1), Req("Amethyst_bal", 1, 1), Req("Eitr", 4, 2)) },
            { "RingFlametalRed_bal", R("blackforge", 2, 1, Req("FlametalNew", 8, 4), Req("GemstoneRed", 2, 1), Req("SurtlingCore", 2, 1)) },
            { "RingFlametalBlue_bal", R("blackforge", 2, 1, Req("FlametalNew", 8, 4), Req("GemstoneBlue", 2, 1), Req("SurtlingCore", 2, 1)) },
            { "RingFlametalGreen_bal", R("blackforge", 2, 1, Req("FlametalNew", 8, 4), Req("GemstoneGreen", 2, 1), Req("SurtlingCore", 2, 1)) },
            { "RingGoldGrimvarnSolryth_bal", R("runeforge", 1, 1, Req("Gold", 8, 4), Req("NornThread", 4, 2), Req("AncientGemstoneGreen", 1, 1), Req("AncientGemstoneOrange", 1, 1)) },
            { "RingGoldSolrythVeydris_bal", R("runeforge", 1, 1, Req("Gold", 8, 4), Req("NornThread", 4, 2), Req("AncientGemstoneOrange", 1, 1), Req("AncientGemstonePurple", 1, 1)) },
            { "RingGoldVeydrisDraumyx_bal", R("runeforge", 1, 1, Req("Gold", 8, 4), Req("NornThread", 4, 2), Req("AncientGemstonePurple", 1, 1), Req("AncientGemstoneBlack", 1, 1)) },
            { "RingGoldDraumyxGrimvarn_bal", R("runeforge", 1, 1, Req("Gold", 8, 4), Req("NornThread", 4, 2), Req("AncientGemstoneBlack", 1, 1), Req("AncientGemstoneGreen", 1, 1)) },
            { "CapeBlackWolf_bal", R("ironworks", 1, 1, Req("WolfPelt", 6, 3), Req("Silver", 4, 2), Req("TrophyUlv", 1, 0), Req("Coal", 8, 4)) },
            { "CapeDrakeScale_bal", R("ironworks", 1, 1, Req("DrakeSkin_bal", 6, 3), Req("DragonTear", 2, 1), Req("WolfPelt", 4, 2)) },
            { "CapeHeavyBear_bal", R("forge", 1, 1, Req("BjornHide", 4, 2), Req("LeatherScraps", 8, 4), Req("Bronze", 2, 1), Req("StrawThread_bal", 6, 3)) },
            { "CapeHeavyStraw_bal", R("heavyWorkbench", 1, 1, Req("Straw_bal", 18, 9), Req("StrawThread_bal", 12, 6), Req("BoneFragments", 8, 4)) },
            { "CapeSerpent_bal", R("heavyWorkbench", 1, 1, Req("SerpentScale", 8, 4), Req("LeatherScraps", 10, 5), Req("Tar", 2, 1)) },
            { "CapeStained_bal", R("forge", 1, 1, Req("StrawThread_bal", 12, 6), Req("BoarHide_bal", 4, 2), Req("BoneFragments", 4, 2), Req("Tin", 2, 1)) },
            { "CapeVileHide_bal", R("shamantable", 1, 1, Req("BjornHide", 4, 2), Req("LinenThread", 6, 3), Req("CorruptedEitr_bal", 4, 2), Req("BoneFragments", 16, 8)) },
            { "HelmetAntler_bal", R("heavyWorkbench", 1, 1, Req("DeerHide", 4, 2), Req("HardAntler", 2, 1), Req("Bronze", 8, 4), Req("StrawThread_bal", 4, 2)) },
            { "HelmetBlackhound_bal", R("ironworks", 1, 1, Req("BlackMetal", 10, 5), Req("HabrokHide_bal", 4, 2), Req("Tar", 4, 2), Req("CorruptedEitr_bal", 4, 2)) },
            { "HelmetBronzeHorn_bal", R("forge", 1, 1, Req("Brass_bal", 8, 4), Req("DeerHide", 6, 3), Req("StrawThread_bal", 6, 3), Req("FineWood", 4, 2)) },
            { "HelmetDarksteelBlackhorn_bal", R("forge", 2, 1, Req("DarkSteel_bal", 12, 6), Req("TrollHide", 6, 3), Req("HardWood_bal", 6, 3), Req("WatcherHeart_bal", 1, 1)) },
            { "HelmetHabrokHood_bal", R("ironworks", 1, 1, Req("Silver", 6, 3), Req("WolfPelt", 4, 2), Req("LinenThread", 4, 2)) },
            { "HelmetIronCapHorned_bal", R("forge", 2, 1, Req("Iron", 6, 3), Req("LeatherScraps", 4, 2), Req("BoneFragments", 6, 3), Req("RoundLog", 4, 2)) },
            { "HelmetLeatherCap_bal", R("workbench", 1, 1, Req("LeatherScraps", 2, 1), Req("BoarHide_bal", 2, 1), Req("Wood", 2, 1)) },
            { "HelmetWideHood_bal", R("heavyWorkbench", 1, 1, Req("LeatherScraps", 6, 3), Req("NeckSkin_bal", 8, 4), Req("Guck", 6, 3)) },
            { "HelmetGreenHood_bal", R("heavyWorkbench", 1, 1, Req("NeckSkin_bal", 8, 4), Req("Bronze", 2, 1), Req("StrawThread_bal", 4, 2)) },
            { "HelmetLoxHood_bal", R("heavyWorkbench", 1, 1, Req("LoxPelt", 4, 2), Req("LinenThread", 4, 2), Req("BlackMetal", 4, 2)) },
            { "HelmetRoughHood_bal", R("heavyWorkbench", 1, 1, Req("LeatherScraps", 10, 5), Req("BoneFragments", 4, 2), Req("StrawThread_bal", 6, 3)) },
            { "HelmetVileHood_bal", R("shamantable", 1, 1, Req("CorruptedEitr_bal", 6, 3), Req("BoneFragments", 20, 10), Req("BjornHide", 2, 1), Req("LeatherScraps", 6, 3)) },
            { "HelmetWizardBlackHat_bal", R("magetable", 1, 1, Req("JuteBlue", 6, 3), Req("Eitr", 8, 4), Req("BjornHide", 2, 1), Req("SilkThread_bal", 3, 2)) },
            { "HelmetWizardGreenHat_bal", R("magetable", 1, 1, Req("JuteBlue", 6, 3), Req("Eitr", 8, 4), Req("NeckSkin_bal", 6, 3), Req("SilkThread_bal", 3, 2)) },
            { "HelmetDragonSpike_bal", R("ironworks", 1, 1, Req("Silver", 12, 6), Req("DragonTear", 3, 1), Req("WolfPelt", 6, 3), Req("DrakeSkin_bal", 4, 2)) },
            { "KnifeHuginMunin_bal", R("ironworks", 1, 1, Req("Erythium_bal", 10, 5), Req("Feathers", 8, 4), Req("Ectoplasm", 4, 2), Req("FoxFur_bal", 2, 1)) },
            { "ShieldBronze_bal", R("forge", 1, 1, Req("Brass_bal", 10, 5), Req("DeerHide", 4, 2), Req("Resin", 4, 2)) },
            { "ScepterStormbranch_bal", R("workbench", 2, 1, Req("HardAntler", 1, 0), Req("RoundLog", 4, 2), Req("Resin", 6, 3), Req("GreydwarfEye", 2, 1)) },
            { "StaffEmberroot_bal", R("shamantable", 1, 1, Req("FineWood", 6, 3), Req("SurtlingCore", 2, 1), Req("Resin", 8, 4), Req("CorruptedEitr_bal", 2, 1)) },
            { "StaffBarkward_bal", R("shamantable", 1, 1, Req("FineWood", 6, 3), Req("GreydwarfEye", 6, 3), Req("Thistle", 3, 1), Req("CorruptedEitr_bal", 2, 1)) },
            { "StaffMirefrost_bal", R("shamantable", 2, 1, Req("ElderBark", 8, 4), Req("Guck", 4, 2), Req("Bloodbag", 4, 2), Req("CorruptedEitr_bal", 4, 2)) },
            { "StaffThunderroot_bal", R("shamantable", 2, 1, Req("Thunderstone", 1, 0), Req("Root", 3, 1), Req("Iron", 6, 3), Req("CorruptedEitr_bal", 4, 2)) },
            { "StaffCrystalRime_bal", R("shamantable", 3, 1, Req("Silver", 8, 4), Req("Crystal", 6, 3), Req("FreezeGland", 4, 2), Req("CorruptedEitr_bal", 6, 3)) },
            { "StaffPyreglass_bal", R("shamantable", 3, 1, Req("Silver", 6, 3), Req("Obsidian", 8, 4), Req("SurtlingCore", 4, 2), Req("CorruptedEitr_bal", 6, 3)) },
            { "ScepterMoonwell_bal", R("shamantable", 3, 1, Req("TernarySilver_bal", 6, 3), Req("Crystal", 6, 3), Req("FreezeGland", 2, 1), Req("CorruptedEitr_bal", 5, 2)) },
            { "ScepterCinderbreath_bal", R("shamantable", 4, 1, Req("BlackMetal", 6, 3), Req("LinenThread", 8, 4), Req("SurtlingCore", 4, 2), Req("CorruptedEitr_bal", 6, 3)) },
            { "StaffChainstorm_bal", R("shamantable", 4, 1, Req("BlackMetal", 8, 4), Req("LinenThread", 8, 4), Req("Thunderstone", 2, 1), Req("CorruptedEitr_bal", 8, 4)) },
            { "ScepterPitchbind_bal", R("shamantable", 4, 1, Req("BlackMetal", 5, 2), Req("Tar", 12, 6), Req("TrophyGrowth", 1, 0), Req("CorruptedEitr_bal", 6, 3)) },
            { "StaffTotemward_bal", R("shamantable", 4, 1, Req("BlackMetal", 8, 4), Req("LinenThread", 10, 5), Req("TrophyGoblinShaman", 1, 0), Req("CorruptedEitr_bal", 8, 4)) },
            { "StaffCharred_bal", R("magetable", 2, 1, Req("CharredBone", 12, 4), Req("Blackwood", 8, 4), Req("ProustitePowder", 6, 2), Req("TrophyCharredMage", 1, 0)) },
            { "StaffCharredRaiser_bal", R("magetable", 2, 1, Req("CharredBone", 15, 5), Req("Eitr", 12, 4), Req("Flametal", 3, 1), Req("TrophyCharredMage", 1, 0)) },
            { "StaffDvergerFire_bal", R("magetable", 1, 1, Req("Eitr", 8, 4), Req("YggdrasilWood", 6, 3), Req("SurtlingCore", 4, 2), Req("Softtissue", 4, 2)) },
            { "StaffDvergerHeal_bal", R("magetable", 1, 1, Req("Eitr", 8, 4), Req("YggdrasilWood", 6, 3), Req("EnrichedSoil_bal", 4, 2), Req("BlackCore", 1, 0)) },
            { "StaffDvergerIce_bal", R("magetable", 1, 1, Req("Eitr", 8, 4), Req("Ice", 4, 2), Req("Ectoplasm", 4, 2)) },
            { "StaffDvergerShield_bal", R("magetable", 1, 1, Req("Eitr", 8, 4), Req("YggdrasilWood", 6, 3), Req("Bilebag", 3, 1), Req("BlackMarble", 4, 2)) },
            { "StaffFireballNew_bal", R("magetable", 1, 1, Req("YggdrasilWood", 20, 10), Req("Eitr", 12, 6), Req("SurtlingCore", 4, 2), Req("Resin", 20, 10)) },
            { "StaffGreen_bal", R("shamantable", 1, 1, Req("SoulCore_bal", 2, 1), Req("ElderBark", 8, 4), Req("CorruptedEitr_bal", 4, 2), Req("Ectoplasm", 4, 2)) },
            { "StaffShamanSkull_bal", R("shamantable", 1, 1, Req("SoulCore_bal", 2, 1), Req("HabrokHide_bal", 6, 3), Req("Ectoplasm", 4, 2), Req("CorruptedEitr_bal", 4, 2)) },
            { "StaffVileSkull_bal", R("magetable", 1, 1, Req("YagluthDrop", 3, 2), Req("Carapace", 6, 3), Req("Softtissue", 4, 2), Req("EnrichedEitr_bal", 2, 1)) },
            { "AtgeirGold_Soulblight_bal", R("runeforge", 1, 1, Req("AtgeirGold", 1, 0), Req("Gold", 20, 10), Req("OrbSoulBlight_bal", 1, 1), Req("Upgrader7Weapon", 0, 1)) },
            { "AxeGold_Soulblight_bal", R("runeforge", 1, 1, Req("AxeGold", 1, 0), Req("Gold", 20, 10), Req("OrbSoulBlight_bal", 1, 1), Req("Upgrader7Weapon", 0, 1)) },
            { "BattleaxeGold_Soulblight_bal", R("runeforge", 1, 1, Req("BattleaxeGold", 1, 0), Req("Gold", 20, 10), Req("OrbSoulBlight_bal", 1, 1), Req("Upgrader7Weapon", 0, 1)) },
            { "BowGold_Soulblight_bal", R("runeforge", 1, 1, Req("BowGold", 1, 0), Req("Gold", 20, 10), Req("OrbSoulBlight_bal", 1, 1), Req("Upgrader7Weapon", 0, 1)) },
            { "CrossbowGold_Soulblight_bal", R("runeforge", 1, 1, Req("CrossbowGold", 1, 0), Req("Gold", 20, 10), Req("OrbSoulBlight_bal", 1, 1), Req("Upgrader7Weapon", 0, 1)) },
            { "FistGold_Soulblight_bal", R("runeforge", 1, 1, Req("FistGold", 1, 0), Req("Gold", 20, 10), Req("OrbSoulBlight_bal", 1, 1), Req("Upgrader7Weapon", 0, 1)) },
            { "KnifeGold_Soulblight_bal", R("runeforge", 1, 1, Req("KnifeGold", 1, 0), Req("Gold", 20, 10), Req("OrbSoulBlight_bal", 1, 1), Req("Upgrader7Weapon", 0, 1)) },
            { "MaceGold_Soulblight_bal", R("runeforge", 1, 1, Req("MaceGold", 1, 0), Req("Gold", 20, 10), Req("OrbSoulBlight_bal", 1, 1), Req("Upgrader7Weapon", 0, 1)) },
            { "SledgeGold_Soulblight_bal", R("runeforge", 1, 1, Req("SledgeGold", 1, 0), Req("Gold", 20, 10), Req("OrbSoulBlight_bal", 1, 1), Req("Upgrader7Weapon", 0, 1)) },
            { "SpearGold_Soulblight_bal", R("runeforge", 1, 1, Req("SpearGold", 1, 0), Req("Gold", 20, 10), Req("OrbSoulBlight_bal", 1, 1), Req("Upgrader7Weapon", 0, 1)) },
            { "SwordGold_Soulblight_bal", R("runeforge", 1, 1, Req("SwordGold", 1, 0), Req("Gold", 20, 10), Req("OrbSoulBlight_bal", 1, 1), Req("Upgrader7Weapon", 0, 1)) },
            { "THSwordGold_Soulblight_bal", R("runeforge", 1, 1, Req("THSwordGold", 1, 0), Req("Gold", 20, 10), Req("OrbSoulBlight_bal", 1, 1), Req("Upgrader7Weapon", 0, 1)) },
            { "StaffGold_bal", R("runeforge", 1, 1, Req("Gold", 20, 10), Req("Frostwood", 10, 5), Req("NornThread", 5, 2), Req("MoldStaffGold_bal", 1, 0)) },
            { "StaffGold_BloodLightning_bal", R("runeforge", 1, 1, Req("StaffGold_bal", 1, 0), Req("Gold", 20, 0), Req("OrbThunderBlood", 1, 0), Req("Upgrader7Weapon", 1, 0)) },
            { "StaffGold_FrostFire_bal", R("runeforge", 1, 1, Req("StaffGold_bal", 1, 0), Req("Gold", 20, 0), Req("OrbFrostFire", 1, 0), Req("Upgrader7Weapon", 1, 0)) },
            { "StaffGold_Soulblight_bal", R("runeforge", 1, 1, Req("StaffGold_bal", 1, 0), Req("Gold", 20, 0), Req("OrbSoulBlight_bal", 1, 0), Req("Upgrader7Weapon", 1, 0)) },
            { "SwordRoot_bal", R("shamantable", 1, 1, Req("ElderBark", 10, 5), Req("WatcherHeart_bal", 2, 1), Req("Ectoplasm", 4, 2), Req("CorruptedEitr_bal", 2, 1)) },
            { "ArmorBronzeLegionary_bal", R("forge", 2, 1, Req("Bronze", 12, 6), Req("Brass_bal", 2, 1), Req("LeatherScraps", 8, 4), Req("StrawThread_bal", 6, 3)) },
            { "ArmorBronzePlateChest_bal", R("forge", 2, 1, Req("Bronze", 14, 7), Req("Brass_bal", 3, 1), Req("LeatherScraps", 6, 3), Req("StrawThread_bal", 6, 3)) },
            { "ArmorBronzeShinLegs_bal", R("forge", 1, 1, Req("Bronze", 8, 4), Req("Brass_bal", 2, 1), Req("BoarHide_bal", 8, 4), Req("StrawThread_bal", 8, 4)) },
            { "ArmorPaddedBronzeCuirass_bal", R("forge", 1, 1, Req("Bronze", 10, 5), Req("Brass_bal", 2, 1), Req("StrawThread_bal", 10, 5), Req("DeerHide", 6, 3)) },
            { "ArmorIronPlateChest_bal", R("forge", 2, 1, Req("Iron", 14, 7), Req("LeatherScraps", 8, 4), Req("BoarHide_bal", 8, 4), Req("Resin", 1, 0)) },
            { "ArmorIronLegguards_bal", R("forge", 2, 1, Req("Iron", 12, 6), Req("LeatherScraps", 8, 4), Req("TrollHide", 4, 2), Req("BoarHide_bal", 6, 3)) },
            { "ArmorIronDarkChest_bal", R("ironworks", 1, 1, Req("LeatherScraps", 10, 5), Req("DarkSteel_bal", 6, 3), Req("TrollHide", 4, 2), Req("StrawThread_bal", 6, 3)) },
            { "ArmorIronDarkLegs_bal", R("ironworks", 1, 1, Req("DeerHide", 6, 3), Req("DarkSteel_bal", 4, 2), Req("LeatherScraps", 8, 4), Req("StrawThread_bal", 4, 2)) },
            { "HelmetIronHeavyPlate_bal", R("forge", 2, 1, Req("Iron", 12, 6), Req("LeatherScraps", 8, 4), Req("BjornHide", 2, 1)) },
            { "HelmetIronHide_bal", R("forge", 2, 1, Req("Iron", 6, 3), Req("TrollHide", 4, 2), Req("LeatherScraps", 6, 3)) },
            { "HelmetIronKettle_bal", R("forge", 2, 1, Req("Iron", 10, 5), Req("BoarHide_bal", 4, 2)) },
            { "HelmetIronPlate_bal", R("forge", 2, 1, Req("Iron", 16, 8), Req("LeatherScraps", 8, 4), Req("TrollHide", 2, 1)) },
            { "HelmetIronRider_bal", R("forge", 2, 1, Req("Iron", 14, 7), Req("DeerHide", 4, 2)) },
            { "HelmetIronSpikePlate_bal", R("ironworks", 2, 1, Req("DarkSteel_bal", 16, 8), Req("LeatherScraps", 14, 7), Req("StrawThread_bal", 8, 4)) },
            { "HelmetThickTrollHide_bal", R("forge", 2, 1, Req("TrollHide", 8, 4), Req("LeatherScraps", 8, 4), Req("BoneFragments", 6, 3), Req("StrawThread_bal", 4, 2)) },
            { "ArmorIronSilverChest_bal", R("ironworks", 2, 1, Req("Silver", 12, 6), Req("Iron", 8, 4), Req("WolfPelt", 6, 3)) },
            { "ArmorIronSilverLegs_bal", R("ironworks", 1, 1, Req("Silver", 10, 5), Req("Iron", 6, 3), Req("WolfPelt", 4, 2)) },
            { "ArmorFurIronPaddedLegs_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 8, 4), Req("WolfPelt", 6, 3), Req("StrawThread_bal", 8, 4)) },
            { "ArmorBlackmetalRangerChest_bal", R("ironworks", 1, 1, Req("BlackMetal", 14, 7), Req("LinenThread", 10, 5), Req("LoxPelt", 4, 2), Req("HabrokHide_bal", 6, 3)) },
            { "ArmorGoblinSlayerChest_bal", R("ironworks", 1, 1, Req("BlackMetal", 14, 7), Req("Iron", 8, 4), Req("LoxPelt", 4, 2), Req("LeatherScraps", 10, 5)) },
            { "ArmorGoblinSlayerLegs_bal", R("ironworks", 1, 1, Req("BlackMetal", 8, 4), Req("Iron", 6, 3), Req("LoxPelt", 6, 3), Req("LinenThread", 8, 4)) },
            { "ArmorIronBlackmetalChest_bal", R("ironworks", 1, 1, Req("BlackMetal", 12, 6), Req("LinenThread", 6, 3), Req("LoxPelt", 4, 2)) },
            { "ArmorIronBlackmetalLegs_bal", R("ironworks", 1, 1, Req("BlackMetal", 8, 4), Req("LinenThread", 6, 3), Req("LoxPelt", 8, 4)) },
            { "HelmetBlackmetalBone_bal", R("ironworks", 1, 1, Req("BlackMetal", 12, 6), Req("BoneFragments", 12, 6), Req("LoxPelt", 2, 1), Req("WitheredBone", 4, 2)) },
            { "HelmetBlackmetalHorn_bal", R("ironworks", 1, 1, Req("BlackMetal", 10, 5), Req("WolfFang", 2, 0), Req("LinenThread", 6, 3), Req("LeatherScraps", 4, 2)) },
            { "HelmetBlackmetalScrap_bal", R("ironworks", 1, 1, Req("BlackMetalScrap", 14, 7), Req("LeatherScraps", 10, 5), Req("LinenThread", 4, 2), Req("LoxPelt", 2, 1)) },
            { "HelmetRanger_bal", R("ironworks", 1, 1, Req("BlackMetal", 8, 4), Req("LoxPelt", 4, 2), Req("LinenThread", 8, 4)) },
            { "ArmorCarapaceBronzeChest_bal", R("forge", 1, 1, Req("Bronze", 8, 4), Req("Brass_bal", 2, 1), Req("TrollHide", 10, 5), Req("StrawThread_bal", 6, 3)) },
            { "ArmorCarapaceChitinChest_bal", R("forge", 1, 1, Req("Chitin", 18, 9), Req("Brass_bal", 6, 3), Req("LeatherScraps", 8, 4)) },
            { "ArmorCarapaceChitinLegs_bal", R("forge", 1, 1, Req("Chitin", 16, 8), Req("LeatherScraps", 14, 7), Req("Brass_bal", 4, 2)) },
            { "ArmorCarapaceMediumChest_bal", R("blackforge", 1, 1, Req("Carapace", 12, 6), Req("Chitin", 12, 6), Req("LinenThread", 4, 2), Req("BoarHide_bal", 6, 3)) },
            { "ArmorCarapaceMediumLegs_bal", R("blackforge", 1, 1, Req("Carapace", 8, 4), Req("Chitin", 10, 5), Req("LinenThread", 8, 4), Req("LeatherScraps", 14, 7)) },
            { "HelmetCarapaceBlackmetal_bal", R("ironworks", 1, 1, Req("BlackMetal", 8, 4), Req("LinenThread", 8, 4), Req("LeatherScraps", 10, 5)) },
            { "HelmetCarapaceBronze_bal", R("forge", 1, 1, Req("LeatherScraps", 8, 4), Req("Brass_bal", 6, 3), Req("StrawThread_bal", 4, 2), Req("BoarHide_bal", 2, 1)) },
            { "HelmetSeekerFace_bal", R("blackforge", 1, 1, Req("Carapace", 12, 6), Req("LeatherScraps", 4, 2), Req("Resin", 20, 10), Req("Mandible", 4, 2)) },
            { "ArmorIronFlametalChest_bal", R("blackforge", 2, 1, Req("IronPlate_bal", 10, 5), Req("FlametalNew", 8, 4), Req("AskHide", 4, 2), Req("LinenThread", 4, 2)) },
            { "ArmorFaderPlateChest_bal", R("blackforge", 2, 1, Req("Vanadium_bal", 12, 6), Req("Erythium_bal", 4, 2), Req("IronPlate_bal", 8, 4), Req("AskHide", 6, 3)) },
            { "ArmorFaderPlateLegs_bal", R("blackforge", 2, 1, Req("Vanadium_bal", 10, 5), Req("Erythium_bal", 3, 1), Req("IronPlate_bal", 6, 3), Req("LinenThread", 6, 3)) },
            { "HelmetFaderPlate_bal", R("blackforge", 2, 1, Req("Vanadium_bal", 8, 4), Req("Erythium_bal", 2, 1), Req("IronPlate_bal", 4, 2), Req("CharredBone", 4, 2)) },
            { "ArmorNecromancerChest_bal", R("shamantable", 2, 1, Req("CorruptedEitr_bal", 8, 4), Req("BjornHide", 6, 3), Req("LinenThread", 6, 3), Req("BoneFragments", 20, 10)) },
            { "ArmorNecromancerLegs_bal", R("shamantable", 2, 1, Req("CorruptedEitr_bal", 8, 4), Req("BjornHide", 6, 3), Req("LinenThread", 6, 3), Req("BoneFragments", 20, 10)) },
            { "ArmorNickelHarnessChest_bal", R("forge", 2, 1, Req("Nickel_bal", 10, 5), Req("DeerHide", 6, 3), Req("StrawThread_bal", 8, 4)) },
            { "HelmetBellBlack_bal", R("ironworks", 1, 1, Req("BlackMetal", 6, 3), Req("LoxPelt", 2, 1), Req("LinenThread", 4, 2)) },
            { "HelmetBellIron_bal", R("forge", 2, 1, Req("Iron", 10, 5), Req("DeerHide", 2, 1), Req("StrawThread_bal", 4, 2)) },
            { "HelmetBellSteel_bal", R("ironworks", 1, 1, Req("DarkSteel_bal", 8, 4), Req("LeatherScraps", 6, 3), Req("TrollHide", 2, 1), Req("StrawThread_bal", 4, 2)) },
            { "HelmetBronzeHorned_bal", R("forge", 1, 1, Req("Brass_bal", 8, 4), Req("TrophyDeer", 1, 1), Req("LeatherScraps", 8, 4), Req("StrawThread_bal", 4, 2)) },
            { "HelmetGriffith_bal", R("blackforge", 1, 1, Req("TernarySilver_bal", 8, 4), Req("DarkSteel_bal", 8, 4), Req("StrawThread_bal", 6, 3), Req("LeatherScraps", 4, 2)) },
            { "HelmetLeatherStraw_bal", R("heavyWorkbench", 1, 1, Req("LeatherScraps", 10, 5), Req("StrawThread_bal", 10, 5)) },
            { "HelmetVileSkull_bal", R("shamantable", 2, 1, Req("TrophyBjornUndead", 1, 0), Req("StrawThread_bal", 10, 5), Req("BoneFragments", 20, 10), Req("LeatherScraps", 20, 10)) },
            { "ArmorThickHideLegs_bal", R("heavyWorkbench", 1, 1, Req("NeckSkin_bal", 6, 3), Req("Bronze", 4, 2), Req("StrawThread_bal", 10, 5), Req("LeatherScraps", 10, 5)) },
            { "ArmorThickLeatherChest_bal", R("heavyWorkbench", 1, 1, Req("NeckSkin_bal", 6, 3), Req("Bronze", 4, 2), Req("StrawThread_bal", 10, 5), Req("LeatherScraps", 10, 5)) },
            { "HelmetHoodedHat_bal", R("shamantable", 1, 1, Req("WolfPelt", 4, 2), Req("Bronze", 4, 2), Req("LeatherScraps", 6, 3), Req("StrawThread_bal", 10, 5)) },
            { "HelmetLeatherHood_bal", R("workbench", 1, 1, Req("BoarHide_bal", 4, 2), Req("StrawThread_bal", 4, 2)) },
            { "HelmetLinenHood_bal", R("heavyWorkbench", 1, 1, Req("LeatherScraps", 2, 1), Req("LinenThread", 10, 5)) },
            { "HelmetBlackHood_bal", R("heavyWorkbench", 1, 1, Req("TrollHide", 4, 2), Req("Coal", 4, 2), Req("StrawThread_bal", 4, 2)) },
            { "HelmetRedJuteHood_bal", R("heavyWorkbench", 1, 1, Req("JuteRed", 6, 3), Req("StrawThread_bal", 6, 3)) },
            { "HelmetWolfHideHood_bal", R("heavyWorkbench", 1, 1, Req("WolfPelt", 6, 3), Req("StrawThread_bal", 6, 3)) },
            { "ArmorBellBlackLegs_bal", R("ironworks", 1, 1, Req("BlackMetal", 8, 4), Req("LoxPelt", 3, 1), Req("LinenThread", 6, 3)) },
            { "ArmorBellIronLegs_bal", R("forge", 1, 1, Req("Iron", 8, 4), Req("LeatherScraps", 6, 3), Req("StrawThread_bal", 4, 2)) },
            { "ArmorHabrokSkinLegs_bal", R("ironworks", 1, 1, Req("BlackMetal", 10, 5), Req("HabrokHide_bal", 6, 3), Req("LinenThread", 8, 4)) },
            { "ArmorIronShinLegs_bal", R("forge", 2, 1, Req("Iron", 14, 7), Req("LeatherScraps", 8, 4), Req("StrawThread_bal", 8, 4)) },
            { "HelmetPaddedBronze_bal", R("forge", 1, 1, Req("Brass_bal", 6, 3), Req("StrawThread_bal", 6, 3), Req("DeerHide", 2, 1)) },
            { "ShieldSerpent_bal", R("ironworks", 1, 1, Req("SerpentScale", 8, 4), Req("Chitin", 8, 4), Req("DarkSteel_bal", 4, 2), Req("FineWood", 10, 5)) },
            { "ArrowThunder_bal", R("fletcher", 3, 20, Req("Wood", 8, 0), Req("Feathers", 2, 0), Req("Thunderstone", 2, 0), Req("LeatherScraps", 1, 0)) },
            { "SpearBlackmetal_bal", R("ironworks", 2, 1, Req("BlackMetal", 12, 6), Req("HardWood_bal", 10, 5), Req("LinenThread", 4, 2)) },
            { "ArrowBlizzard_bal", R("fletcher", 5, 20, Req("Wood", 8, 0), Req("Feathers", 2, 0), Req("Frosteel_bal", 1, 0), Req("LeatherScraps", 1, 0)) },
            { "ArrowBlunt_bal", R("fletcher", 2, 20, Req("Wood", 8, 0), Req("Feathers", 2, 0), Req("Stone", 4, 0), Req("Lead_bal", 1, 0)) },
            { "ArrowBone_bal", R("fletcher", 2, 20, Req("Wood", 8, 0), Req("Feathers", 2, 0), Req("BoneFragments", 5, 0), Req("LeatherScraps", 1, 0)) },
            { "ArrowCerium_bal", R("fletcher", 5, 20, Req("Wood", 8, 0), Req("Feathers", 2, 0), Req("Flametal", 1, 0), Req("LeatherScraps", 1, 0)) },
            { "ArrowChitin_bal", R("fletcher", 3, 20, Req("Wood", 8, 0), Req("Feathers", 2, 0), Req("Chitin", 7, 0), Req("LeatherScraps", 1, 0)) },
            { "AxeCopper_bal", R("forge", 1, 1, Req("Copper", 6, 3), Req("Wood", 2, 1), Req("Club", 1, 0), Req("Resin", 2, 1)) },
            { "BlackMetalCultivator_bal", R("ironworks", 2, 1, Req("BlackMetal", 2, 1), Req("HardWood_bal", 2, 1), Req("LeatherScraps", 3, 1), Req("Tar", 1, 0)) },
            { "BlackMetalHoe_bal", R("ironworks", 2, 1, Req("BlackMetal", 2, 1), Req("HardWood_bal", 2, 1), Req("LeatherScraps", 3, 1), Req("Tar", 1, 0)) },
            { "BoltBlunt_bal", R("fletcher", 2, 20, Req("Wood", 8, 0), Req("Feathers", 2, 0), Req("Copper", 1, 0), Req("Lead_bal", 1, 0)) },
            { "BoltChitin_bal", R("fletcher", 3, 20, Req("Wood", 8, 0), Req("Feathers", 2, 0), Req("Chitin", 6, 0), Req("BoneFragments", 10, 0)) },
            { "BoltFire_bal", R("fletcher", 3, 20, Req("Wood", 8, 0), Req("Feathers", 2, 0), Req("SurtlingCore", 4, 0), Req("Resin", 10, 0)) },
            { "BoltSilver_bal", R("fletcher", 3, 20, Req("Wood", 8, 0), Req("Feathers", 2, 0), Req("Silver", 1, 0), Req("LeatherScraps", 1, 0)) },
            { "BoltThunder_bal", R("fletcher", 3, 20, Req("Wood", 8, 0), Req("Feathers", 2, 0), Req("Eldmetal_bal", 1, 0), Req("LeatherScraps", 1, 0)) },
            { "HammerBlackmetal_bal", R("ironworks", 2, 1, Req("BlackMetal", 2, 1), Req("HardWood_bal", 2, 1), Req("LeatherScraps", 3, 1), Req("Tar", 1, 0)) },
            { "HammerDverger_bal", R("blackforge", 1, 1, Req("ErythiumOre_bal", 2, 1), Req("YggdrasilWood", 2, 1), Req("DarkSteel_bal", 2, 1), Req("LeatherScraps", 4, 2)) },
            { "HammerIron_bal", R("forge", 2, 1, Req("Iron", 2, 1), Req("ElderBark", 4, 1), Req("LeatherScraps", 2, 1), Req("Resin", 2, 1)) },
            { "HelmetCrown_bal", R("artisian", 1, 1, Req("Gold", 4, 1), Req("Ruby", 3, 0), Req("LeatherScraps", 4, 2)) },
            { "KingMug_bal", R("artisian", 1, 1, Req("Gold", 3, 0), Req("Ruby", 2, 0), Req("FineWood", 2, 0), Req("BronzeNails", 33, 0)) },
            { "MaceCopper_bal", R("forge", 1, 1, Req("Copper", 6, 3), Req("Wood", 2, 1), Req("Club", 1, 0), Req("LeatherScraps", 2, 1)) },
            { "MaceFakeSilver_bal", R("forge", 3, 1, Req("TernarySilver_bal", 16, 8), Req("HardWood_bal", 6, 3), Req("LeatherScraps", 6, 3), Req("Ectoplasm", 8, 4)) },
            { "PickaxeVanadium_bal", R("blackforge", 2, 1, Req("Vanadium_bal", 12, 6), Req("FlametalNew", 8, 4), Req("IronPlate_bal", 6, 3), Req("Blackwood", 5, 2)) },
            { "SwordFakeSilver_Bal", R("forge", 3, 1, Req("TernarySilver_bal", 16, 8), Req("HardWood_bal", 4, 2), Req("LeatherScraps", 4, 2), Req("Ectoplasm", 8, 4)) },
        };
        /// <summary>
        /// Names whose recipes use the builder's migrated flag pair; see `CreateRecipe`. The set is
        /// consulted only after a table hit, so a name listed here without a row has no effect.
        /// Each of the 22 names here has a row in `RecipeTable`, including "SwordFakeSilver_Bal"
        /// with its capital B, which has to match under ordinal comparison. Removing a name here
        /// moves that recipe to the other flag pair without changing its ingredients.
        /// </summary>
        private static readonly HashSet<string> MigratedRecipeFactoryOutputs = new HashSet<string>(StringComparer.Ordinal)
        {
            "ArrowBlizzard_bal",
            "ArrowBlunt_bal",
            "ArrowBone_bal",
            "ArrowCerium_bal",
            "ArrowChitin_bal",
            "AxeCopper_bal",
            "BlackMetalCultivator_bal",
            "BlackMetalHoe_bal",
            "BoltBlunt_bal",
            "BoltChitin_bal",
            "BoltFire_bal",
            "BoltSilver_bal",
            "BoltThunder_bal",
            "HammerBlackmetal_bal",
            "HammerDverger_bal",
            "HammerIron_bal",
            "HelmetCrown_bal",
            "KingMug_bal",
            "MaceCopper_bal",
            "MaceFakeSilver_bal",
            "PickaxeVanadium_bal",
            "SwordFakeSilver_Bal",
        };
        /// <summary>
        /// Prefab names expected to have no row. Listing a name here only suppresses the
        /// missing-row warning in `CreateRecipe` and makes `IsIntentionalNonCraftable` return true.
        /// None of these seven names has a `RecipeTable` row. `CreateRecipe` checks the table
        /// first, so if one of them were added as a table key it would get a recipe regardless of
        /// this list.
        /// </summary>
        private static readonly HashSet<string> IntentionalNonCraftable = new HashSet<string>(StringComparer.Ordinal)
        {
            "SwordTaunt_bal",
            "WoodBucketWater_bal",
            "VialElementalBrew_bal",
            "VialAcid_bal",
            "VialAlchemistFire_bal",
            "VialBottledWinter_bal",
            "TrinketEmeraldCore_bal",
        };
        /// <summary>
        /// Shared record of the recipes built by `CreateRecipes`. It serves as the cache flag
        /// (non-empty means already built) and as the ownership set behind `Owns` and
        /// `ReleaseRecipes`. Only `CreateRecipes` adds to it and only `ReleaseRecipes` clears it. A
        /// recipe must therefore be in this list for `ReleaseRecipes` to remove it from the
        /// database and destroy it.
        /// </summary>
        private static readonly List<Recipe> _ownedRecipes = new List<Recipe>();
    }
}
