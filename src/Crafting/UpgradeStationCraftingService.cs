/*
 * Runs the Forge of Potential station's craft and upgrade modes and keeps its idol crafting
 * recipes registered in the ObjectDB. PrepareScene finds the station prefab, caches it and
 * registers the idol recipes against it. Later calls act on the player's current station and
 * switch a static craft-tab flag between the two modes. A configured station always has m_upgrader
 * on; only a normal craft wrapped in BeginNormalCraftScope and EndNormalCraftScope turns it off
 * and restores it. FilterCraftRecipes replaces the recipe list with the sorted registered idol
 * set, rescanning when its inputs change or every half second.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Lifecycle;
using Brivovel.Core.Runtime;
using Brivovel.Features.Interface;
using UnityEngine;

namespace Brivovel.Crafting
{
    // Forge of Potential owner. Craft mode lists only registered Recipe_NORLAZO_<idol> recipes on this
    // exact station; Upgrade mode keeps CraftingStation.m_upgrader enabled.
    internal static class UpgradeStationCraftingService
    {
        /// <summary>
        /// Exact, case-sensitive prefab name, used both for lookup and for recognizing station
        /// instances.
        /// </summary>
        internal const string StationPrefabId = "UpgradeStation";
        /// <summary>
        /// Number of idol recipes a complete registration must produce; any other count logs a
        /// warning and suppresses the ready log.
        /// </summary>
        internal const int ExpectedIdolRecipeCount = 16;

        private static CraftingStation _prefabStation;
        /// <summary>
        /// True while craft mode is chosen. It is always checked together with the current station,
        /// so a true left over after leaving the station does not affect those checks.
        /// </summary>
        private static bool _craftTabSelected;

        internal static void PrepareScene(ZNetScene scene)
        {
            if (scene == null)
            {
                return;
            }

            // Checks the registry first, then does a linear ordinal scan of the scene's prefabs by
            // name.
            GameObject prefab = RuntimeRegistry.Prefabs.Find(StationPrefabId);
            if (prefab == null && scene.m_prefabs != null)
            {
                for (int i = 0; i < scene.m_prefabs.Count; i++)
                {
                    GameObject candidate = scene.m_prefabs[i];
                    if (candidate != null && string.Equals(candidate.name, StationPrefabId, StringComparison.Ordinal))
                    {
                        prefab = candidate;
                        break;
                    }
                }
            }

            CraftingStation station = prefab != null ? prefab.GetComponent<CraftingStation>() : null;
            if (station == null)
            {
                // Warned under a fixed key. Registration is then attempted from later craft-mode
                // calls, using the current station instance as owner.
                ModLog.WarningOnce(
                    "upgrade-station-prefab-missing",
                    "Forge of Potential prefab 'UpgradeStation' was not resolved from ZNetScene; idol crafting recipes remain deferred.");
                return;
            }

            _prefabStation = station;
            ConfigureStation(station);
            // Only this call passes true, so the ready line is logged only during scene
            // preparation.
            EnsureRuntimeRecipes(station, true);
        }

        /// <summary>
        /// Used for individual station instances; any other station is left untouched.
        /// </summary>
        internal static void ConfigureInstance(CraftingStation station)
        {
            if (!IsUpgradeStation(station))
            {
                return;
            }

            ConfigureStation(station);
        }

        internal static void PrepareForShow()
        {
            CraftingStation current = CurrentStation();
            if (!IsUpgradeStation(current))
            {
                _craftTabSelected = false;
                return;
            }

            ConfigureStation(current);
            EnsureRuntimeRecipes(current, false);
            // Zero makes the next FilterCraftRecipes call rescan, because its check now >= 0
            // always holds.
            _nextFilterReconcileAt = 0f;
            // Opening the forge starts in craft mode.
            _craftTabSelected = true;
            InterfacePerformanceCache.InvalidateRecipeSignature();
        }

        internal static bool IsForgeCraftTabSelected()
        {
            // Both conditions must hold, so this is false whenever the player is away from the
            // forge.
            return _craftTabSelected && IsUpgradeStation(CurrentStation());
        }

        internal static void EnterCraftMode()
        {
            CraftingStation current = CurrentStation();
            if (!IsUpgradeStation(current)) return;
            _craftTabSelected = true;
            ConfigureStation(current);
            EnsureRuntimeRecipes(current, false);
            _nextFilterReconcileAt = 0f;
            InterfacePerformanceCache.InvalidateRecipeSignature();
        }

        internal static void EnterUpgradeMode()
        {
            // Clearing the flag first makes FilterCraftRecipes and BeginNormalCraftScope pass
            // everything through from here on.
            _craftTabSelected = false;
            CraftingStation current = CurrentStation();
            if (IsUpgradeStation(current)) ConfigureStation(current);
            InterfacePerformanceCache.InvalidateRecipeSignature();
        }

        internal static void RestoreUpgradeMode()
        {
            _craftTabSelected = false;
            CraftingStation current = CurrentStation();
            if (IsUpgradeStation(current))
                ConfigureStation(current);
        }

        internal static void Reset()
        {
            ResetSession();
            _prefabStation = null;
        }

        // Clears the transient session state and the filter cache; the prefab handle stays.
        internal static void ResetSession()
        {
            // The transaction service is reset before the station is put back in upgrade mode and
            // the filter cache is dropped. _prefabStation survives, so a new session needs no
            // scene rescan.
            ForgeUpgradeTransactionService.Reset();
            RestoreUpgradeMode();
            _craftTabSelected = false;

            _lastFilterReconcileDb = null;
            _lastFilterReconcileStation = null;
            _lastFilterReconcileCount = -1;
            _nextFilterReconcileAt = 0f;
            _filterCanonicals = null;
        }

        /// <summary>
        /// Wraps a normal craft at the forge: it clears m_upgrader for the duration and remembers
        /// the old value. Outside craft mode, or at another station, it returns an inactive default
        /// scope, which EndNormalCraftScope ignores.
        /// </summary>
        internal static UpgraderFlagScope BeginNormalCraftScope()
        {
            UpgraderFlagScope scope;
            scope = default;
            if (!_craftTabSelected)
                return scope;

            CraftingStation station = CurrentStation();
            if (!IsUpgradeStation(station))
                return scope;

            scope.Station = station;
            scope.PreviousUpgrader = station.m_upgrader;
            scope.Active = true;
            station.m_hasCraftTab = true;
            station.m_upgrader = false;
            return scope;
        }

        internal static void EndNormalCraftScope(UpgraderFlagScope scope)
        {
            if (!scope.Active || scope.Station == null)
                return;

            // The craft tab flag is forced on rather than restored; only m_upgrader gets its saved
            // value back.
            scope.Station.m_hasCraftTab = true;
            scope.Station.m_upgrader = scope.PreviousUpgrader;
        }

        internal static List<Recipe> FilterCraftRecipes(List<Recipe> recipes)
        {
            // Outside forge craft mode the caller's list is returned as the same object.
            if (!_craftTabSelected)
                return recipes;

            CraftingStation current = CurrentStation();
            if (!IsUpgradeStation(current))
                return recipes;

            ObjectDB currentDb = ObjectDB.instance;
            int recipeCount = currentDb != null && currentDb.m_recipes != null ? currentDb.m_recipes.Count : -1;
            // Periodic verification scan. Steady state is a reference + count compare, not an allocation.
            float now = Time.realtimeSinceStartup;
            // Example: with the same DB, station and count, a call at 10.2s after a scan at 10.0s
            // reuses the cache, while a call at 10.5s rescans.
            bool reconcile = !ReferenceEquals(currentDb, _lastFilterReconcileDb)
                || !ReferenceEquals(current, _lastFilterReconcileStation)
                || recipeCount != _lastFilterReconcileCount
                || now >= _nextFilterReconcileAt;
            if (reconcile)
            {
                // Runs first so that any recipes it adds are already in the DB before the snapshot
                // and the saved count. Otherwise the next call would see a changed count and
                // rescan again.
                EnsureRuntimeRecipes(current, false);

                // Re-collect the canonical idol set from the current DB.
                ObjectDB verifiedDb = ObjectDB.instance;
                _filterCanonicals = CollectRegisteredIdolRecipes(verifiedDb);
                _lastFilterReconcileDb = verifiedDb;
                _lastFilterReconcileStation = current;
                _lastFilterReconcileCount = verifiedDb != null && verifiedDb.m_recipes != null ? verifiedDb.m_recipes.Count : -1;
                _nextFilterReconcileAt = now + FilterReconcileInterval;
            }

            // Hand back a fresh list every call so the cached canonical list is never exposed directly.
            List<Recipe> canonicals = _filterCanonicals != null
                ? new List<Recipe>(_filterCanonicals)
                : new List<Recipe>(ExpectedIdolRecipeCount);
            // A non-empty snapshot replaces the caller's list entirely, and the input is ignored.
            if (canonicals.Count > 0)
                return canonicals;

            // Empty after reconcile: pass only the idol subset of the given recipes through.
            List<Recipe> filtered = new List<Recipe>(ExpectedIdolRecipeCount);
            if (recipes != null)
            {
                for (int i = 0; i < recipes.Count; i++)
                {
                    Recipe recipe = recipes[i];
                    if (IsCanonicalIdolCraftRecipe(recipe))
                        filtered.Add(recipe);
                }
            }
            return filtered;
        }

        // Null = never scanned; a swapped DB, station or recipe count forces a new scan.
        private static ObjectDB _lastFilterReconcileDb;
        private static CraftingStation _lastFilterReconcileStation;
        private static int _lastFilterReconcileCount = -1;
        private static float _nextFilterReconcileAt;
        // Copy of the canonical idol recipes, sorted by output prefab id.
        private static List<Recipe> _filterCanonicals;
        /// <summary>
        /// Seconds between forced rescans while the inputs stay unchanged.
        /// </summary>
        private const float FilterReconcileInterval = 0.5f;

        private static void EnsureRuntimeRecipes(CraftingStation station, bool emitReadyLog)
        {
            if (station == null)
                return;

            // Recipes bind to the cached prefab station when it is known, otherwise to the station
            // passed in. TableMapper gets the same owner under the upgradeStation alias because
            // its rebuilds drop runtime entries.
            CraftingStation owner = _prefabStation != null ? _prefabStation : station;
            ConfigureStation(owner);
            TableMapper.RegisterRuntimeStation("upgradeStation", owner);

            ObjectDB db = ObjectDB.instance;
            // Without a valid ObjectDB or the launch helpers, nothing is registered and no count
            // is checked.
            if (!ObjectDbContentService.IsValid(db) || Launch.recipeFactory == null || Launch.databaseAddMethods == null)
                return;

            Launch.recipeFactory.EnsureIdolCraftingRecipes(owner);
            var register = new List<Recipe>(ExpectedIdolRecipeCount);
            var canonical = Launch.recipeFactory.Recipes;
            if (canonical != null)
            {
                for (int i = 0; i < canonical.Count; i++)
                {
                    Recipe recipe = canonical[i];
                    if (!IsCanonicalIdolCraftRecipe(recipe))
                        continue;
                    // Each canonical recipe from the factory is enabled and pointed at the owner
                    // for both crafting and repair before it is offered to the DB.
                    recipe.m_enabled = true;
                    recipe.m_craftingStation = owner;
                    recipe.m_repairStation = owner;
                    register.Add(recipe);
                }
            }

            // The recipe list is re-sorted and the runtime recipe index rebuilt only when
            // something was added, so repeat calls with nothing new skip that work.
            int added = Launch.databaseAddMethods.AddFinalRecipes(db, register);
            if (added > 0)
            {
                db.m_recipes.Sort(ObjectDbContentService.SortRecipesForRuntime);
                RuntimeRegistry.Recipes.Rebuild(db);
            }

            int registered = CountRegisteredIdolRecipes(db);
            if (registered != ExpectedIdolRecipeCount)
            {
                // The warning key includes the count, for example ending in :15, so different
                // counts use different keys.
                ModLog.WarningOnce(
                    "upgrade-station-idol-recipe-count:" + registered,
                    "Forge of Potential idol recipe registration is incomplete: "
                    + registered + "/" + ExpectedIdolRecipeCount + " recipes present after runtime reconciliation.");
                return;
            }

            if (emitReadyLog)
            {
                ModLog.DiagnosticInfo(
                    "IdolCrafting",
                    "UpgradeStation ready: Craft tab enabled; idol recipes="
                    + registered + "/" + ExpectedIdolRecipeCount + ", newlyRegistered=" + added + ".");
            }
        }

        // Sorted snapshot of the registered canonical idol recipes, taken on a reconcile.
        private static List<Recipe> CollectRegisteredIdolRecipes(ObjectDB db)
        {
            var result = new List<Recipe>(ExpectedIdolRecipeCount);
            if (db == null || db.m_recipes == null)
                return result;

            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                Recipe recipe = db.m_recipes[i];
                if (IsCanonicalIdolCraftRecipe(recipe))
                    result.Add(recipe);
            }

            // Outputs without a prefab compare as empty strings and sort first; ordinal order on
            // the output id gives the same order on every rescan.
            result.Sort(CompareIdolRecipes);
            return result;
        }

        private static int CompareIdolRecipes(Recipe a, Recipe b)
        {
            string aName = GetRecipeOutputId(a);
            string bName = GetRecipeOutputId(b);
            return string.Compare(aName, bName, StringComparison.Ordinal);
        }

        private static string GetRecipeOutputId(Recipe recipe)
        {
            return recipe != null
                && recipe.m_item != null
                && recipe.m_item.gameObject != null
                ? Utils.GetPrefabName(recipe.m_item.gameObject)
                : string.Empty;
        }

        /// <summary>
        /// A station matches by reference to the cached prefab, by its prefab name, or by an object
        /// name of UpgradeStation or UpgradeStation(Clone).
        /// </summary>
        internal static bool IsUpgradeStation(CraftingStation station)
        {
            if (station == null || station.gameObject == null)
                return false;

            if (ReferenceEquals(station, _prefabStation))
                return true;

            string prefabName = Utils.GetPrefabName(station.gameObject);
            if (string.Equals(prefabName, StationPrefabId, StringComparison.Ordinal))
                return true;

            return string.Equals(station.gameObject.name, StationPrefabId, StringComparison.Ordinal)
                || string.Equals(station.gameObject.name, "UpgradeStation(Clone)", StringComparison.Ordinal);
        }

        /// <summary>
        /// A recipe counts only when its output is an idol and its name is exactly "Recipe_NORLAZO_"
        /// followed by the output prefab id. For example, output &lt;id&gt; requires the recipe
        /// name "Recipe_NORLAZO_&lt;id&gt;".
        /// </summary>
        private static bool IsCanonicalIdolCraftRecipe(Recipe recipe)
        {
            if (recipe == null || recipe.m_item == null || recipe.m_item.gameObject == null)
                return false;

            string outputId = Utils.GetPrefabName(recipe.m_item.gameObject);
            if (!IdolCraftingService.IsIdolRecipeOutput(outputId))
                return false;
            return string.Equals(recipe.name, "Recipe_NORLAZO_" + outputId, StringComparison.Ordinal);
        }

        private static void ConfigureStation(CraftingStation station)
        {
            if (station == null)
                return;

            // Both flags on is the resting upgrade-mode setup; only BeginNormalCraftScope turns
            // m_upgrader off, and only for a while.
            station.m_hasCraftTab = true;
            station.m_upgrader = true;
        }

        private static CraftingStation CurrentStation()
        {
            Player player = Player.m_localPlayer;
            // Returns null when there is no local player.
            return player != null ? player.GetCurrentCraftingStation() : null;
        }

        private static int CountRegisteredIdolRecipes(ObjectDB db)
        {
            if (db == null || db.m_recipes == null)
                return 0;

            int result = 0;
            // Uses the same test as CollectRegisteredIdolRecipes, counting matches instead of
            // collecting them.
            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                Recipe recipe = db.m_recipes[i];
                if (IsCanonicalIdolCraftRecipe(recipe))
                    result++;
            }
            return result;
        }

        /// <summary>
        /// The default value has Active false, which EndNormalCraftScope treats as nothing to
        /// restore.
        /// </summary>
        internal struct UpgraderFlagScope
        {
            internal CraftingStation Station;
            internal bool PreviousUpgrader;
            internal bool Active;
        }
    }
}
