/*
 * Checks what the plug-in does when the game's object database and scene wake up. Loaded items and
 * prefabs are added once, known recipes are edited or disabled, and the add helpers keep the first
 * of a name and restore replaced recipes. CoreKit builds a throwaway ObjectDB inside an inactive
 * holder, fills it, activates it, then points every registry back at the host's database. The
 * scene test saves the coordinator's private guard fields by reflection and writes them back, so
 * later tests see the host's scene state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brivovel.Core.Assets;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Lifecycle;
using Brivovel.Core.Runtime;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    /// <summary>Game objects the core tests make the way the game holds them.</summary>
    internal static class CoreKit
    {
        /// <summary>
        /// The shared name is "$item_" plus the lowercased name, so "Wood" gives "$item_wood". The
        /// drop prefab points at the object itself, as game item prefabs do.
        /// </summary>
        internal static GameObject Item(string name, Transform parent)
        {
            GameObject item = new GameObject(name);
            item.transform.SetParent(parent);
            ItemDrop drop = item.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            drop.m_itemData.m_dropPrefab = item;
            return item;
        }

        internal static Recipe Recipe(string name, GameObject item, params GameObject[] resources)
        {
            // Each resource becomes a requirement of amount 1. With no resources the recipe has an
            // empty cost.
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = name;
            recipe.m_item = item.GetComponent<ItemDrop>();
            recipe.m_resources = resources.Select(r => new Piece.Requirement { m_resItem = r.GetComponent<ItemDrop>(), m_amount = 1 }).ToArray();
            return recipe;
        }

        /// <summary>
        /// Makes an object database holding the named items (Amber first, which the plug-in takes as
        /// the mark of a filled database) and the recipes, wakes it as the game does, then puts the
        /// host's database back.
        /// </summary>
        internal static void WithWokenObjectDb(string[] itemNames, Func<Dictionary<string, GameObject>, Recipe[]> recipes, Action<ObjectDB, Dictionary<string, GameObject>> check)
        {
            // Kept so finally can put the host's database back into ObjectDB.m_instance.
            ObjectDB previous = ObjectDB.instance;
            GameObject holder = new GameObject("_TestGameMain");
            // The holder starts inactive so ObjectDB's Awake waits until items and recipes are in
            // place. SetActive(true) below then wakes it with them.
            holder.SetActive(false);
            try
            {
                // Amber is put first, so the list {"Wood"} gives the items Amber and Wood. Passing
                // Amber again would make ToDictionary throw on the duplicate key.
                Dictionary<string, GameObject> items = new[] { "Amber" }.Concat(itemNames).ToDictionary(n => n, n => Item(n, holder.transform));
                ObjectDB db = holder.AddComponent<ObjectDB>();
                db.m_items.AddRange(items.Values);
                // The recipe callback receives the item map so its recipes can point at the items
                // just made.
                db.m_recipes.AddRange(recipes(items));
                holder.SetActive(true);
                check(db, items);
            }
            finally
            {
                // Points the recipe registry, diagnostics and content resolver back at the host's
                // database, so other tests see the state from before this one.
                ObjectDB.m_instance = previous;
                RuntimeRegistry.Recipes.Rebuild(previous);
                DiagnosticsCoordinator.NotifyObjectDbReady(previous);
                ContentResolver.PrepareObjectDb(previous, true);
                // DestroyImmediate removes the test database and its items now rather than at the
                // end of the frame.
                UnityEngine.Object.DestroyImmediate(holder);
            }
        }
    }

    public class CoreLifecycleTests
    {
        public CoreLifecycleTests()
        {
            Assert.NotNull(Host.Instance.Console);
        }

        [Fact]
        public void WakingTheObjectDatabaseInjectsLoadedItemsOnce()
        {
            GameObject holder = new GameObject("_TestBundleItems");
            // The loaded item sits in its own inactive holder, so it stays a prefab outside the
            // test database.
            holder.SetActive(false);
            GameObject loaded = CoreKit.Item("TestIngot_bal", holder.transform);
            // Adding it to AssetRegistry.Items makes it one of the loaded items that waking the
            // database injects.
            AssetRegistry.Items.Add(loaded);
            try
            {
                CoreKit.WithWokenObjectDb(new[] { "Wood" }, items => new[] { CoreKit.Recipe("Recipe_TestWoodPile", items["Wood"], items["Amber"]) }, (db, items) =>
                {
                    Assert.Same(loaded, db.GetItemPrefab("TestIngot_bal"));
                    Assert.True(Brivovel.Core.Launch.IsObjectDBValid());
                    // Exactly one copy: the item must not be added twice.
                    Assert.Equal(1, db.m_items.Count(i => i.name == "TestIngot_bal"));
                });
            }
            finally
            {
                AssetRegistry.Items.Remove(loaded);
                // Rebuilds the item drop prefabs with the test item gone.
                AssetRegistry.RebuildAllItemDropPrefabs();
                UnityEngine.Object.DestroyImmediate(holder);
            }
        }

        [Fact]
        public void CopiedDatabaseGetsTheLoadedItemsAgain()
        {
            GameObject holder = new GameObject("_TestBundleItems");
            holder.SetActive(false);
            GameObject loaded = CoreKit.Item("TestIngot_bal", holder.transform);
            AssetRegistry.Items.Add(loaded);
            try
            {
                CoreKit.WithWokenObjectDb(new[] { "Wood" }, items => new Recipe[0], (db, items) =>
                {
                    // This second database holds only Amber and Wood. Copying it into db would
                    // drop the loaded item unless the copy adds it again.
                    ObjectDB source = holder.AddComponent<ObjectDB>();
                    source.m_items.AddRange(new[] { items["Amber"], items["Wood"] });

                    db.CopyOtherDB(source);

                    Assert.Same(loaded, db.GetItemPrefab("TestIngot_bal"));
                });
            }
            finally
            {
                AssetRegistry.Items.Remove(loaded);
                AssetRegistry.RebuildAllItemDropPrefabs();
                UnityEngine.Object.DestroyImmediate(holder);
            }
        }

        [Fact]
        public void ExistingRecipeIsEditedWhenTheDatabaseWakes()
        {
            CoreKit.WithWokenObjectDb(new[] { "MeadBaseTasty", "Honey" }, items => new[] { CoreKit.Recipe("Recipe_MeadBaseTasty", items["MeadBaseTasty"], items["Honey"]) }, (db, items) =>
            {
                Recipe recipe = db.m_recipes.Single(r => r.name == "Recipe_MeadBaseTasty");
                // The plug-in's edit of this recipe disables it.
                Assert.False(recipe.m_enabled);
            });
        }

        [Fact]
        public void RecipeEditWithAllNewRequirementsReplacesTheCost()
        {
            CoreKit.WithWokenObjectDb(new[] { "Torch", "Wood", "Resin", "Straw_bal" }, items => new[] { CoreKit.Recipe("Recipe_Torch", items["Torch"], items["Wood"]) }, (db, items) =>
            {
                Recipe recipe = db.m_recipes.Single(r => r.name == "Recipe_Torch");
                // The edited cost lists Wood, Resin and Straw_bal in that order. All three are in
                // this database, so the edit replaces the Wood-only cost.
                Assert.Equal(new[] { "Wood", "Resin", "Straw_bal" }, recipe.m_resources.Select(r => r.m_resItem.name));
                Assert.True(recipe.m_enabled);
            });
        }

        [Fact]
        public void RecipeEditWithAMissingRequirementKeepsTheOriginalCost()
        {
            CoreKit.WithWokenObjectDb(new[] { "Torch", "Wood", "Resin" }, items => new[] { CoreKit.Recipe("Recipe_Torch", items["Torch"], items["Wood"]) }, (db, items) =>
            {
                Recipe recipe = db.m_recipes.Single(r => r.name == "Recipe_Torch");
                // Straw_bal is not in this database, so the edit is skipped. The cost stays Wood
                // only and the recipe stays enabled.
                Assert.Equal(new[] { "Wood" }, recipe.m_resources.Select(r => r.m_resItem.name));
                Assert.True(recipe.m_enabled);
            });
        }

        [Fact]
        public void WakingTheScenePrefabsRegistersLoadedContentOnce()
        {
            ZNetScene previous = ZNetScene.instance;
            // Private static guards of the coordinator. Their values are saved here and written
            // back in finally.
            FieldInfo[] guards = { typeof(LifecycleCoordinator).GetField("_registeredScene", BindingFlags.NonPublic | BindingFlags.Static), typeof(LifecycleCoordinator).GetField("_initializedScene", BindingFlags.NonPublic | BindingFlags.Static) };
            object[] guarded = guards.Select(guard => guard.GetValue(null)).ToArray();
            GameObject holder = new GameObject("_TestScene");
            holder.SetActive(false);
            // A loaded prefab that shares its name with a scene prefab added below.
            GameObject other = new GameObject("TestMarker_bal");
            other.transform.SetParent(holder.transform);
            other.AddComponent<ZNetView>();
            AssetRegistry.Other.Add(other);
            try
            {
                ZNetScene scene = holder.AddComponent<ZNetScene>();
                GameObject duplicate = new GameObject("TestMarker_bal");
                duplicate.transform.SetParent(holder.transform);
                // The scene already holds a prefab of this name, so the loaded one must not be
                // added a second time.
                scene.m_prefabs.Add(duplicate);
                GameObject stone = new GameObject("TestStone");
                stone.transform.SetParent(holder.transform);
                scene.m_prefabs.Add(stone);
                holder.SetActive(true);

                Assert.Same(stone, RuntimeRegistry.Prefabs.Find("TestStone"));
                // The scene list holds one TestMarker_bal, and the registry finds the scene's own
                // object, not the loaded one.
                Assert.Single(scene.m_prefabs, p => p.name == "TestMarker_bal");
                Assert.Same(duplicate, RuntimeRegistry.Prefabs.Find("TestMarker_bal"));
            }
            finally
            {
                AssetRegistry.Other.Remove(other);
                ZNetScene.instance = previous;
                for (int i = 0; i < guards.Length; i++)
                    guards[i].SetValue(null, guarded[i]);
                // Rebuilds the prefab registry from the host scene's prefabs.
                RuntimeRegistry.Prefabs.Rebuild(previous.m_prefabs);
                DiagnosticsCoordinator.NotifySceneReady(previous);
                UnityEngine.Object.DestroyImmediate(holder);
            }
        }

        [Fact]
        public void FinalRecipeReplacedByNameIsRestoredInItsSlot()
        {
            CoreKit.WithWokenObjectDb(new[] { "Wood" }, items => new Recipe[0], (db, items) =>
            {
                DatabaseAddMethods add = new DatabaseAddMethods();
                Recipe original = CoreKit.Recipe("Recipe_TestSame", items["Wood"], items["Amber"]);
                Recipe replacement = CoreKit.Recipe("Recipe_TestSame", items["Wood"], items["Amber"]);
                db.m_recipes.Add(original);
                // The original's index, used to show that the replacement takes this slot and that
                // the original returns to it.
                int slot = db.m_recipes.IndexOf(original);

                Assert.Equal(1, add.AddFinalRecipes(db, new[] { replacement }));
                Assert.Same(replacement, db.m_recipes[slot]);
                // Removing the replacement puts the original back in its old slot rather than at
                // the end.
                add.RemoveOrRestoreFinalRecipe(db, replacement);
                Assert.Same(original, db.m_recipes[slot]);
            });
        }

        [Fact]
        public void RecipeWithoutCostIsAddedDisabled()
        {
            CoreKit.WithWokenObjectDb(new[] { "Wood" }, items => new Recipe[0], (db, items) =>
            {
                Recipe free = CoreKit.Recipe("Recipe_TestFree", items["Wood"]);

                // The cost-free recipe is still counted and kept in the list, but it is disabled.
                Assert.Equal(1, new DatabaseAddMethods().AddRecipes(db, new[] { free }));
                Assert.Contains(free, db.m_recipes);
                Assert.False(free.m_enabled);
            });
        }

        [Fact]
        public void ItemWithATakenNameKeepsTheFirstRegistration()
        {
            CoreKit.WithWokenObjectDb(new[] { "Wood" }, items => new Recipe[0], (db, items) =>
            {
                // A second prefab named Wood is passed before the existing Wood. AddItems adds
                // neither and returns 0, so the first registration stays.
                GameObject second = CoreKit.Item("Wood", items["Wood"].transform.parent);

                Assert.Equal(0, new DatabaseAddMethods().AddItems(db, new[] { second, items["Wood"] }));
                Assert.Same(items["Wood"], db.GetItemPrefab("Wood"));
            });
        }
    }
}
