/*
 * Exercises crafting, cooking and recipe editing against a running game host. Each test builds
 * throwaway item and station prefabs with the Item and Station helpers and registers them in
 * ObjectDB and ZNetScene. It then drives one game or content path, such as the recipe factory, an
 * ObjectDbContentService.Reset followed by db.Awake, item edits, InventoryGui crafting or a
 * cooking station, and asserts on the database, inventory or status effects that result. xUnit
 * builds a fresh instance for each test and calls Dispose after it, which unregisters and destroys
 * every prefab recorded in _made. Each test restores the shared state it touches in finally
 * blocks, such as config values, the local player's inventory and skills, and global registries,
 * so later tests start from the same game.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brivovel.Core;
using Brivovel.Core.Assets;
using Brivovel.Core.Lifecycle;
using Brivovel.Core.Runtime;
using Brivovel.Crafting;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class CraftingJobsTests : IDisposable
    {
        /// <summary>
        /// Every GameObject that Dispose must unregister and destroy. The helpers add to it, and
        /// tests also add objects they create directly, such as
        /// PerfectMealService.GeneratedPrefabs, so those share the same teardown.
        /// </summary>
        private readonly List<GameObject> _made = new List<GameObject>();

        public CraftingJobsTests()
        {
            // Construction, and so each test, fails here when the host has no console, before any
            // prefab is created.
            Assert.NotNull(Host.Instance.Console);
        }

        public void Dispose()
        {
            ObjectDB db = ObjectDB.instance;
            foreach (GameObject made in _made)
            {
                // Removes each prefab from every registry Item adds it to. Station prefabs were
                // never put in m_items or m_prefabs, so those two Remove calls find nothing for
                // them.
                db.m_items.Remove(made);
                ZNetScene.instance.m_prefabs.Remove(made);
                // The key is the stable hash of the prefab name, the same key Item and Station
                // register under.
                ZNetScene.instance.m_namedPrefabs.Remove(made.name.GetStableHashCode());
                UnityEngine.Object.Destroy(made);
            }
            // Called once after all removals, just as Item calls it after each addition, so the
            // registers ObjectDB derives from m_items match the list again.
            db.UpdateRegisters();
        }

        /// <summary>An item prefab registered in the object database and the scene, as the game holds it.</summary>
        private static List<ItemDrop> Dropped(GameObject prefab)
        {
            // Prefabs made with new GameObject are scene objects too, so the prefab itself is
            // excluded. Only drops whose m_dropPrefab points back at it are kept, which counts
            // what crafting or cooking spawned on the ground.
            return UnityEngine.Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None)
                .Where(drop => drop.gameObject != prefab && drop.m_itemData.m_dropPrefab == prefab).ToList();
        }

        /// <summary>
        /// The shared name is "$item_" plus the lowercased name, so "NorlazoTestPie" becomes
        /// "$item_norlazotestpie". Tests use that token with Inventory.GetItem and RemoveItem.
        /// Passing maxStack 1 makes every crafted unit take its own inventory slot.
        /// </summary>
        private GameObject Item(string name, int maxStack = 50)
        {
            GameObject item = new GameObject(name);
            ItemDrop drop = item.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            drop.m_itemData.m_shared.m_maxStackSize = maxStack;
            // Pointing the drop prefab at itself lets clones of the item data and spawned drops be
            // traced back to this prefab.
            drop.m_itemData.m_dropPrefab = item;
            ObjectDB.instance.m_items.Add(item);
            ObjectDB.instance.UpdateRegisters();
            ZNetScene.instance.m_prefabs.Add(item);
            // Index assignment, not Add, so registering a name that is already present replaces
            // the entry instead of throwing on a duplicate key.
            ZNetScene.instance.m_namedPrefabs[name.GetStableHashCode()] = item;
            _made.Add(item);
            return item;
        }

        /// <summary>
        /// The station joins only ZNetScene's named prefabs under the hash of its prefab name.
        /// Recipe tests assert that the built recipe holds this exact CraftingStation component, so
        /// stations are resolved through this registration.
        /// </summary>
        private GameObject Station(string name)
        {
            GameObject station = new GameObject(name);
            station.AddComponent<CraftingStation>().m_name = "$piece_" + name;
            ZNetScene.instance.m_namedPrefabs[name.GetStableHashCode()] = station;
            _made.Add(station);
            return station;
        }

        [Fact]
        public void ScrapRecipeIsBuiltAndRegisteredWhenItsItemsExist()
        {
            ObjectDB db = ObjectDB.instance;
            Item("IronScrap");
            Item("Coal");
            Item("Iron");
            GameObject smelter = Station("piece_scrapsmelter_bal");
            try
            {
                // Releases any crafting recipes the factory added earlier, so the rebuild starts
                // from a database without them.
                Launch.recipeFactory.ReleaseCraftingRecipes(db);
                ObjectDbContentService.Reset();
                // Reset followed by Awake is the sequence every database test here uses to make
                // the content pass run again against the prefabs just registered.
                db.Awake();

                Recipe recipe = db.m_recipes.SingleOrDefault(r => r.name == "Recipe_ScrapForgeIron");
                Assert.NotNull(recipe);
                Assert.Equal("Iron", recipe.m_item.name);
                Assert.Same(smelter.GetComponent<CraftingStation>(), recipe.m_craftingStation);
                // Both the order and the amounts are fixed: two IronScrap first, then three Coal.
                Assert.Equal(new[] { "IronScrap:2", "Coal:3" }, recipe.m_resources.Select(r => r.m_resItem.name + ":" + r.m_amount));
                // A second recipe for the same smelter yields five per craft.
                Assert.Contains(db.m_recipes, r => r.name == "Recipe_ScrapForge5Iron" && r.m_amount == 5);
            }
            finally
            {
                // Released again so no recipe that refers to these test prefabs outlives Dispose
                // destroying them.
                Launch.recipeFactory.ReleaseCraftingRecipes(db);
            }
        }

        /// <summary>
        /// Each row gives the recipe name, the output item, the station prefab and a
        /// comma-separated ingredient list. The ingredients are created in list order and must come
        /// back as resources in that same order.
        /// </summary>
        [Theory]
        [InlineData("Recipe_NORLAZO_Honey_From_HoneyComb", "Honey", "piece_cauldron", "HoneyComb_bal")]
        [InlineData("Recipe_RawMeadBase_Minor_bal", "RawMeadBase_Minor_bal", "piece_MeadCauldron", "Honey,Raspberry,Dandelion,WaterJug_bal")]
        public void AuthoredCatalogRecipeReachesTheDatabaseWhenItsItemsExist(string recipeName, string output, string station, string ingredients)
        {
            ObjectDB db = ObjectDB.instance;
            // Every item the recipe names is created first. The recipe only reaches the database
            // when all of its items exist.
            Item(output);
            foreach (string ingredient in ingredients.Split(','))
                Item(ingredient);
            GameObject table = Station(station);
            try
            {
                Launch.recipeFactory.ReleaseCraftingRecipes(db);
                ObjectDbContentService.Reset();
                db.Awake();

                Recipe recipe = db.m_recipes.SingleOrDefault(r => r.name == recipeName);
                Assert.NotNull(recipe);
                Assert.Same(table.GetComponent<CraftingStation>(), recipe.m_craftingStation);
                Assert.Equal(ingredients.Split(','), recipe.m_resources.Select(r => r.m_resItem.name));
            }
            finally
            {
                Launch.recipeFactory.ReleaseCraftingRecipes(db);
            }
        }

        /// <summary>
        /// Uses maxStack 1, as weapons do. The weapon is also added to AssetRegistry.WeaponItems,
        /// and the equipment recipe is expected only for weapons listed there. The finally block
        /// removes it again.
        /// </summary>
        [Fact]
        public void EquipmentCatalogRecipeReachesTheDatabaseForALoadedWeapon()
        {
            ObjectDB db = ObjectDB.instance;
            GameObject atgeir = Item("AtgeirWood_bal", 1);
            AssetRegistry.WeaponItems.Add(atgeir);
            GameObject workbench = Station("piece_workbench");
            try
            {
                // Equipment recipes are released through ReleaseRecipes, not
                // ReleaseCraftingRecipes.
                Launch.recipeFactory.ReleaseRecipes(db);
                ObjectDbContentService.Reset();
                db.Awake();

                Recipe recipe = db.m_recipes.SingleOrDefault(r => r.name == "Recipe_AtgeirWood_bal");
                Assert.NotNull(recipe);
                Assert.Same(workbench.GetComponent<CraftingStation>(), recipe.m_craftingStation);
                // The test does not create Wood, so it must already exist in the database. The
                // expected cost is 14 Wood, plus 7 per upgrade level.
                Assert.Equal(new[] { "Wood:14:7" }, recipe.m_resources.Select(r => r.m_resItem.name + ":" + r.m_amount + ":" + r.m_amountPerLevel));
            }
            finally
            {
                AssetRegistry.WeaponItems.Remove(atgeir);
                Launch.recipeFactory.ReleaseRecipes(db);
            }
        }

        /// <summary>
        /// The other ingredients and the workbench are present, so an unresolved ingredient is the
        /// only thing that can stop the recipe.
        /// </summary>
        [Fact]
        public void EquipmentRecipeWithAnAbsentIngredientIsSkipped()
        {
            ObjectDB db = ObjectDB.instance;
            GameObject mace = Item("MaceHardWood_bal", 1);
            AssetRegistry.WeaponItems.Add(mace);
            Item("BoneFragments");
            Item("RoundLog");
            Station("piece_workbench");
            try
            {
                Launch.recipeFactory.ReleaseRecipes(db);
                ObjectDbContentService.Reset();
                db.Awake();

                // Precondition: Club is absent from the database. The asserted skip therefore
                // comes from that missing ingredient.
                Assert.Null(db.GetItemPrefab("Club"));
                Assert.DoesNotContain(db.m_recipes, r => r.name == "Recipe_MaceHardWood_bal");
            }
            finally
            {
                AssetRegistry.WeaponItems.Remove(mace);
                Launch.recipeFactory.ReleaseRecipes(db);
            }
        }

        /// <summary>
        /// Uses an output with stack size 1 and an amount two greater than the free slots. For
        /// example, with 10 free slots, 12 units are crafted, 10 fill the inventory and 2 must end
        /// up on the ground.
        /// </summary>
        [Fact]
        public void CraftOutputThatDoesNotFitIsDroppedNotLost()
        {
            Player player = Player.m_localPlayer;
            GameObject output = Item("NorlazoTestOutput", 1);
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_NorlazoTestOutput";
            recipe.m_item = output.GetComponent<ItemDrop>();
            // An empty requirement array means the craft consumes nothing.
            recipe.m_resources = new Piece.Requirement[0];
            int free = player.GetInventory().GetEmptySlots();
            recipe.m_amount = free + 2;
            InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            try
            {
                gui.m_craftRecipe = recipe;
                gui.DoCrafting(player);

                Assert.Equal(0, player.GetInventory().GetEmptySlots());
                // Nothing is left queued in the overflow delivery service; the surplus went to the
                // ground instead.
                Assert.Equal(0, CraftingOverflowDeliveryService.CountPending("NorlazoTestOutput"));
                // Stacks are summed, so the check holds whether the two units land as one drop or
                // as two.
                Assert.Equal(2, Dropped(output).Sum(drop => drop.m_itemData.m_stack));
            }
            finally
            {
                foreach (ItemDrop drop in Dropped(output))
                    UnityEngine.Object.DestroyImmediate(drop.gameObject);
                // ToList copies the pending items first, because RemovePending changes the
                // collection being enumerated.
                foreach (ItemDrop.ItemData pending in CraftingOverflowDeliveryService.GetPendingItems().ToList())
                    CraftingOverflowDeliveryService.RemovePending(pending, pending.m_stack);
                // Removes up to the full crafted amount, covering whatever actually landed in the
                // inventory.
                player.GetInventory().RemoveItem("$item_norlazotestoutput", recipe.m_amount);
                UnityEngine.Object.Destroy(gui.gameObject);
                UnityEngine.Object.Destroy(recipe);
            }
        }

        /// <summary>
        /// A newly added station keeps its default level. The row with recipe level 1 expects
        /// repair to be allowed; the row with level 2 expects it to be refused.
        /// </summary>
        [Theory]
        [InlineData(1, true)]
        [InlineData(2, false)]
        public void RepairNeedsTheRecipeStationAtItsLevel(int recipeLevel, bool expected)
        {
            Player player = Player.m_localPlayer;
            ObjectDB db = ObjectDB.instance;
            CraftingStation station = Station("forge").GetComponent<CraftingStation>();
            GameObject sword = Item("NorlazoTestSword", 1);
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.m_item = sword.GetComponent<ItemDrop>();
            recipe.m_craftingStation = station;
            recipe.m_minStationLevel = recipeLevel;
            // The recipe is added to the live database because CanRepair resolves the item's
            // recipe from there. The finally block removes it.
            db.m_recipes.Add(recipe);
            // A clone is used so the repair flag does not land on the prefab's data. The field
            // name m_canBeReparied is the game's own.
            ItemDrop.ItemData item = recipe.m_item.m_itemData.Clone();
            item.m_shared.m_canBeReparied = true;
            InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            // Repair is judged against the player's current station, so the station is set here
            // and cleared in finally.
            player.SetCraftingStation(station);
            try
            {
                Assert.Equal(expected, gui.CanRepair(item));
            }
            finally
            {
                player.SetCraftingStation(null);
                db.m_recipes.Remove(recipe);
                UnityEngine.Object.Destroy(recipe);
                UnityEngine.Object.Destroy(gui.gameObject);
            }
        }

        /// <summary>
        /// Only the Perfect-prefixed stew row expects the good-meal status; the plain stew must not
        /// grant it.
        /// </summary>
        [Theory]
        [InlineData("PerfectNorlazoStew_bal", true)]
        [InlineData("NorlazoStew_bal", false)]
        public void PerfectMealGrantsTheGoodMealStatus(string prefab, bool granted)
        {
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData meal = Item(prefab).GetComponent<ItemDrop>().m_itemData.Clone();
            meal.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            meal.m_shared.m_foodStamina = 20f;
            // A stack of two allows the meal to be eaten twice in this test.
            meal.m_stack = 2;
            player.GetInventory().AddItem(meal);
            int hash = GoodMealStatusService.EffectName.GetStableHashCode();
            try
            {
                player.ConsumeItem(player.GetInventory(), meal, false);
                StatusEffect first = player.GetSEMan().GetStatusEffect(hash);
                Assert.Equal(granted, first != null);
                // The non-granted row stops here; the finally block still runs and removes the
                // meal.
                if (!granted)
                    return;
                float duration = CookingContentConfig.EffectiveGoodMealDurationSeconds;
                float cap = CookingContentConfig.EffectiveGoodMealMaxDurationSeconds;
                // The first meal gives the configured duration, clipped to the cap.
                Assert.Equal(Mathf.Min(cap, duration), first.m_ttl);

                player.ConsumeItem(player.GetInventory(), meal, false);

                // A second meal adds another duration on top, again clipped to the cap. For
                // example, with a duration of 600 and a cap of 900, the first meal gives 600 and
                // the second gives min(900, 1200) = 900.
                Assert.Equal(Mathf.Min(cap, Mathf.Min(cap, duration) + duration), player.GetSEMan().GetStatusEffect(hash).m_ttl);
            }
            finally
            {
                player.GetSEMan().RemoveStatusEffect(hash, true);
                player.GetInventory().RemoveItem(meal);
            }
        }

        /// <summary>
        /// Forcing the leftovers chance to 1 makes the outcome certain. Two crafted pies must then
        /// give exactly two leftovers, one per item.
        /// </summary>
        [Fact]
        public void CraftedFoodLeavesLeftoversPerItemAtFullChance()
        {
            Player player = Player.m_localPlayer;
            Item("Leftovers_bal");
            GameObject pie = Item("NorlazoTestPie");
            ItemDrop.ItemData.SharedData food = pie.GetComponent<ItemDrop>().m_itemData.m_shared;
            food.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            food.m_food = 10f;
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.m_item = pie.GetComponent<ItemDrop>();
            recipe.m_amount = 2;
            recipe.m_resources = new Piece.Requirement[0];
            InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            float chance = CookingContentConfig.LeftoversChance.Value;
            CookingContentConfig.LeftoversChance.Value = 1f;
            try
            {
                gui.m_craftRecipe = recipe;
                gui.DoCrafting(player);

                ItemDrop.ItemData leftovers = player.GetInventory().GetItem("$item_leftovers_bal");
                Assert.NotNull(leftovers);
                Assert.Equal(2, leftovers.m_stack);
            }
            finally
            {
                CookingContentConfig.LeftoversChance.Value = chance;
                // Removes up to 99 of each item, which covers everything this test could have
                // added.
                player.GetInventory().RemoveItem("$item_leftovers_bal", 99);
                player.GetInventory().RemoveItem("$item_norlazotestpie", 99);
                UnityEngine.Object.Destroy(gui.gameObject);
                UnityEngine.Object.Destroy(recipe);
            }
        }

        /// <summary>
        /// The row that presses the upgrade tab expects the carried axe's recipe to be listed; the
        /// craft tab row expects it not to be.
        /// </summary>
        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void CarriedUpgradableItemShowsItsRecipeOnTheUpgradeTab(bool craftTab, bool listed)
        {
            Player player = Player.m_localPlayer;
            ObjectDB db = ObjectDB.instance;
            CraftingStation station = Station("forge").GetComponent<CraftingStation>();
            GameObject axe = Item("NorlazoTestAxe", 1);
            // A max quality above 1 makes the item upgradable, which the upgrade tab needs.
            axe.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality = 4;
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.m_item = axe.GetComponent<ItemDrop>();
            recipe.m_craftingStation = station;
            db.m_recipes.Add(recipe);
            ItemDrop.ItemData carried = recipe.m_item.m_itemData.Clone();
            // The carried copy points at the axe prefab, which is how it is tied to the recipe's
            // item.
            carried.m_dropPrefab = axe;
            player.GetInventory().AddItem(carried);
            InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            player.SetCraftingStation(station);
            try
            {
                if (craftTab) gui.OnTabCraftPressed(); else gui.OnTabUpgradePressed();
                List<Recipe> available = new List<Recipe>();
                player.GetAvailableRecipes(ref available);

                Assert.Equal(listed, available.Contains(recipe));
            }
            finally
            {
                player.SetCraftingStation(null);
                player.GetInventory().RemoveItem(carried);
                db.m_recipes.Remove(recipe);
                UnityEngine.Object.Destroy(recipe);
                UnityEngine.Object.Destroy(gui.gameObject);
            }
        }

        /// <summary>
        /// Only the complete row creates BoneFragments. Without it the edit must leave the recipe
        /// exactly as it was.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GameRecipeEditTakesNewCostsOnlyWhenEveryItemResolves(bool complete)
        {
            ObjectDB db = ObjectDB.instance;
            CraftingStation workbench = Station("piece_workbench").GetComponent<CraftingStation>();
            Item("TrophyBoar");
            if (complete)
                Item("BoneFragments");
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_SpearWolfFang";
            recipe.m_item = Item("SpearWolfFang", 1).GetComponent<ItemDrop>();
            // The original cost is 5 Wood. The array is kept so the incomplete row can check
            // identity, not just equal content.
            Piece.Requirement[] original = { new Piece.Requirement { m_resItem = db.GetItemPrefab("Wood").GetComponent<ItemDrop>(), m_amount = 5 } };
            recipe.m_resources = original;
            db.m_recipes.Add(recipe);
            try
            {
                ObjectDbContentService.Reset();
                db.Awake();

                if (complete)
                {
                    Assert.Same(workbench, recipe.m_craftingStation);
                    // The test never creates LeatherScraps or Wood, so those must already exist in
                    // the database. The new cost also assigns the workbench as the station.
                    Assert.Equal(new[] { "TrophyBoar:1", "LeatherScraps:14", "Wood:14", "BoneFragments:14" }, recipe.m_resources.Select(r => r.m_resItem.name + ":" + r.m_amount));
                }
                else
                {
                    // Assert.Same checks that the very same array is kept, showing nothing was
                    // partly replaced. The station also stays null.
                    Assert.Same(original, recipe.m_resources);
                    Assert.Null(recipe.m_craftingStation);
                }
            }
            finally
            {
                db.m_recipes.Remove(recipe);
                // Forget drops the edit service's record of this recipe before the recipe is
                // destroyed.
                ExistingRecipeEditService.Forget(recipe);
                UnityEngine.Object.Destroy(recipe);
            }
        }

        [Fact]
        public void GameArmorRecipeEditTakesItsNewCost()
        {
            ObjectDB db = ObjectDB.instance;
            Item("StrawThread_bal");
            Item("TrollHide");
            Item("BoneFragments");
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_HelmetTrollLeather";
            recipe.m_item = Item("HelmetTrollLeather", 1).GetComponent<ItemDrop>();
            recipe.m_resources = new[] { new Piece.Requirement { m_resItem = db.GetItemPrefab("Wood").GetComponent<ItemDrop>(), m_amount = 5 } };
            db.m_recipes.Add(recipe);
            try
            {
                ObjectDbContentService.Reset();
                db.Awake();

                // Only the first three resources are checked, so any further resources in the
                // edited cost do not affect the result.
                Assert.Equal(new[] { "StrawThread_bal:2", "TrollHide:4", "BoneFragments:4" }, recipe.m_resources.Take(3).Select(r => r.m_resItem.name + ":" + r.m_amount));
            }
            finally
            {
                db.m_recipes.Remove(recipe);
                ExistingRecipeEditService.Forget(recipe);
                UnityEngine.Object.Destroy(recipe);
            }
        }

        [Fact]
        public void HammerRebalanceRaisesItsMaximumDurability()
        {
            // The prefab is named Hammer and starts with default data. After editItems, its
            // maximum durability must be 300.
            GameObject hammer = new GameObject("Hammer");
            ItemDrop.ItemData.SharedData data = hammer.AddComponent<ItemDrop>().m_itemData.m_shared;
            _made.Add(hammer);

            Launch.itemEdits.editItems(new List<GameObject> { hammer });

            Assert.Equal(300f, data.m_maxDurability);
        }

        [Fact]
        public void FoodBalanceGivesCatalogFoodsTheirValuesAndTakesFoodFromRawIngredients()
        {
            // Uses the first finished food in the catalog and the first non-edible raw ingredient
            // as the test subjects.
            FoodBalanceEntry entry = FoodBalanceCatalog.FinishedFoods[0];
            GameObject food = new GameObject(entry.PrefabId);
            food.AddComponent<ItemDrop>();
            GameObject raw = new GameObject(FoodBalanceCatalog.NonEdibleRawIngredients[0]);
            ItemDrop.ItemData.SharedData rawData = raw.AddComponent<ItemDrop>().m_itemData.m_shared;
            rawData.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            // The raw ingredient starts out edible with 30 food. The edit must turn it into a
            // Material with 0 food.
            rawData.m_food = 30f;
            _made.Add(food);
            _made.Add(raw);

            Launch.itemEdits.editItems(new List<GameObject> { food, raw });

            ItemDrop.ItemData.SharedData data = food.GetComponent<ItemDrop>().m_itemData.m_shared;
            Assert.Equal(ItemDrop.ItemData.ItemType.Consumable, data.m_itemType);
            // The four values are compared in order: health, stamina, eitr, then duration.
            Assert.Equal(new[] { entry.Health, entry.Stamina, entry.Eitr, entry.DurationSeconds }, new[] { data.m_food, data.m_foodStamina, data.m_foodEitr, data.m_foodBurnTime });
            Assert.Equal(ItemDrop.ItemData.ItemType.Material, rawData.m_itemType);
            Assert.Equal(0f, rawData.m_food);
        }

        /// <summary>
        /// A station named UpgradeStation must hide the non-idol recipe; a forge must list it.
        /// </summary>
        [Theory]
        [InlineData("UpgradeStation", false)]
        [InlineData("forge", true)]
        public void ForgeOfPotentialCraftTabListsOnlyIdolRecipes(string stationName, bool listed)
        {
            Player player = Player.m_localPlayer;
            CraftingStation station = new GameObject(stationName).AddComponent<CraftingStation>();
            _made.Add(station.gameObject);
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.m_item = Item("NorlazoTestAxe", 1).GetComponent<ItemDrop>();
            InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            player.SetCraftingStation(station);
            try
            {
                // The GUI is shown before the recipe list is updated. m_availableRecipes is then
                // read back to see what the list kept.
                gui.Show(null);
                gui.UpdateRecipeList(new List<Recipe> { recipe });

                Assert.Equal(listed, gui.m_availableRecipes.Any(pair => pair.Recipe == recipe));
            }
            finally
            {
                gui.Hide();
                player.SetCraftingStation(null);
                // Called after Hide and after the station is cleared, as part of undoing the GUI
                // state this test set up.
                UpgradeStationCraftingService.PrepareForShow();
                UnityEngine.Object.Destroy(recipe);
                UnityEngine.Object.Destroy(gui.gameObject);
            }
        }

        [Fact]
        public void StationExtensionIsBoundToItsTableAndListedStationsNeedNoRoof()
        {
            GameObject fletcher = new GameObject("piece_fletcher_bal");
            fletcher.AddComponent<CraftingStation>();
            GameObject extension = new GameObject("fletcher_ext1_bal");
            Piece piece = extension.AddComponent<Piece>();
            GameObject forge = new GameObject("forge");
            CraftingStation forgeStation = forge.AddComponent<CraftingStation>();
            forgeStation.m_craftRequireRoof = true;
            _made.AddRange(new[] { fletcher, extension, forge });
            // The fletcher table is registered before Prepare, so the extension can be bound to
            // it.
            RuntimeRegistry.Prefabs.Register(fletcher);

            // Prepare must run before ApplySingle. Each prefab is then edited on its own through a
            // context over the same registry.
            Launch.craftingStationEdits.Prepare(RuntimeRegistry.Prefabs);
            foreach (GameObject prefab in new[] { extension, forge })
                Launch.craftingStationEdits.ApplySingle(new PrefabEditContext(prefab, RuntimeRegistry.Prefabs));

            // The edit adds a StationExtension to the extension prefab, bound to the fletcher's
            // station. The piece is bound to the same station and marked as an upgrade.
            Assert.Same(fletcher.GetComponent<CraftingStation>(), extension.GetComponent<StationExtension>().m_craftingStation);
            Assert.Same(fletcher.GetComponent<CraftingStation>(), piece.m_craftingStation);
            Assert.True(piece.m_isUpgrade);
            // The forge was set to need a roof and must come out without that requirement.
            Assert.False(forgeStation.m_craftRequireRoof);
        }

        [Fact]
        public void TakingCookedMeatOffTheStationGivesLeftovers()
        {
            Player player = Player.m_localPlayer;
            Item("Leftovers_bal");
            GameObject raw = Item("NorlazoTestRawSteak");
            GameObject cooked = Item("NorlazoTestSteak");
            ItemDrop.ItemData.SharedData food = cooked.GetComponent<ItemDrop>().m_itemData.m_shared;
            food.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            food.m_food = 10f;
            GameObject stationObject = new GameObject("piece_cookingstation");
            _made.Add(stationObject);
            // In Unity, a component added to an inactive GameObject does not run Awake until the
            // object is activated. Slots and the conversion are therefore set up first, and the
            // station only wakes with them in place.
            stationObject.SetActive(false);
            CookingStation station = stationObject.AddComponent<CookingStation>();
            station.m_slots = new[] { stationObject.transform };
            // The 0.5-second cook time is short enough for the frames advanced below to finish
            // cooking.
            station.m_conversion.Add(new CookingStation.ItemConversion { m_from = raw.GetComponent<ItemDrop>(), m_to = cooked.GetComponent<ItemDrop>(), m_cookTime = 0.5f });
            stationObject.SetActive(true);
            float chance = CookingContentConfig.LeftoversChance.Value;
            CookingContentConfig.LeftoversChance.Value = 1f;
            try
            {
                player.GetInventory().AddItem(raw, 1);
                Assert.True(station.UseItem(player, player.GetInventory().GetItem("$item_norlazotestrawsteak")));
                // Interacting before the meat is cooked returns false, because nothing can be
                // taken yet.
                Assert.False(station.Interact(player, false, false));

                Frames.Run(40);

                // After cooking, the interaction succeeds. The steak is dropped as one ItemDrop,
                // and with the chance forced to 1, exactly one leftover goes into the inventory.
                Assert.True(station.Interact(player, false, false));
                Assert.Single(Dropped(cooked));
                Assert.Equal(1, player.GetInventory().GetItem("$item_leftovers_bal")?.m_stack);
            }
            finally
            {
                CookingContentConfig.LeftoversChance.Value = chance;
                player.GetInventory().RemoveItem("$item_norlazotestrawsteak", 99);
                player.GetInventory().RemoveItem("$item_leftovers_bal", 99);
                foreach (ItemDrop drop in Dropped(cooked))
                    UnityEngine.Object.Destroy(drop.gameObject);
            }
        }

        [Fact]
        public void PerfectMealCloneLeavesItsBaseFoodStatsAlone()
        {
            ItemDrop.ItemData.SharedData broth = Item("GreycapBroth_bal").GetComponent<ItemDrop>().m_itemData.m_shared;
            broth.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            broth.m_food = 12f;
            try
            {
                PerfectMealService.Reset();
                PerfectMealService.InitializeObjectDb(ObjectDB.instance);

                GameObject perfect = PerfectMealService.GeneratedPrefabs.Single(p => p.name == "PerfectGreycapBroth_bal");
                // The generated perfect prefab's food is the base 12 times the configured
                // multiplier, compared to four decimal places. The base prefab must still report
                // 12, so scaling the clone must not change the base data.
                Assert.Equal(12f * CookingContentConfig.EffectivePerfectMealStatMultiplier, perfect.GetComponent<ItemDrop>().m_itemData.m_shared.m_food, 4);
                Assert.Equal(12f, ObjectDB.instance.GetItemPrefab("GreycapBroth_bal").GetComponent<ItemDrop>().m_itemData.m_shared.m_food);
            }
            finally
            {
                // Generated prefabs are handed to _made so Dispose destroys them, then the service
                // is reset.
                _made.AddRange(PerfectMealService.GeneratedPrefabs);
                PerfectMealService.Reset();
            }
        }

        [Fact]
        public void CraftedBreadDoughCanComeOutAsThePerfectOvenInput()
        {
            Player player = Player.m_localPlayer;
            // The player gets a Cooking skill at level 100, and the perfect-meal maximum chance is
            // forced to 1. Together these make the perfect result certain; both are restored in
            // finally.
            Skills.SkillDef cooking = new Skills.SkillDef { m_skill = Skills.SkillType.Cooking };
            player.GetSkills().m_skills.Add(cooking);
            player.GetSkills().GetSkill(Skills.SkillType.Cooking).m_level = 100f;
            float chance = CookingContentConfig.PerfectMealMaxChance.Value;
            CookingContentConfig.PerfectMealMaxChance.Value = 1f;
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.m_item = Item("BreadDough").GetComponent<ItemDrop>();
            recipe.m_resources = new Piece.Requirement[0];
            InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            // Destroyed through Dispose rather than in the finally block.
            _made.Add(gui.gameObject);
            try
            {
                PerfectMealService.Reset();
                PerfectMealService.InitializeObjectDb(ObjectDB.instance);
                gui.m_craftRecipe = recipe;
                gui.DoCrafting(player);

                // Items are matched by a shared name containing "breaddough". Exactly one such
                // item, from PerfectBreadDough_bal, must be present, so the plain dough must not
                // have been added as well.
                Assert.Equal(new[] { "PerfectBreadDough_bal" }, player.GetInventory().GetAllItems().Where(i => i.m_shared.m_name.Contains("breaddough")).Select(i => i.m_dropPrefab.name));
            }
            finally
            {
                _made.AddRange(PerfectMealService.GeneratedPrefabs);
                // Removes the dough items directly from the item list. The perfect prefabs are
                // destroyed later, through _made.
                player.GetInventory().GetAllItems().RemoveAll(i => i.m_shared.m_name.Contains("breaddough"));
                PerfectMealService.Reset();
                CookingContentConfig.PerfectMealMaxChance.Value = chance;
                player.GetSkills().GetSkill(Skills.SkillType.Cooking).m_level = 0f;
                player.GetSkills().m_skills.Remove(cooking);
                UnityEngine.Object.Destroy(recipe);
            }
        }
    }
}
