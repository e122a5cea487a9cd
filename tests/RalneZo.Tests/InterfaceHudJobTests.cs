/*
 * Checks the plug-in's additions to the HUD and inventory screen: a tint for stamina food, the
 * hammer's piece-health label, the saved inventory window anchor, item quality in slots,
 * coordinates on the small map, and the forge details button. Each test builds only the UI objects
 * the patched method reads. It then calls that method directly or runs frames, and looks for the
 * added label, colour or setting. Singletons, player fields and config values changed here are
 * restored in finally, and feature Reset methods are called so state from one test is not seen by
 * the next.
 */
using System.Reflection;
using TMPro;
using Brivovel.Features.QualityOfLife;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalneZo.Tests
{
    public class InterfaceHudJobTests
    {
        [Fact]
        public void StaminaFoodTintsItsHudSlotYellow()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            Hud previous = Hud.instance;
            GameObject hudObject = new GameObject("Hud_food_test");
            // A food giving 20 stamina against 10 health, the stamina-heavy case the tint is for.
            ItemDrop.ItemData berries = new ItemDrop.ItemData();
            berries.m_shared.m_food = 10f;
            berries.m_shared.m_foodStamina = 20f;
            // Added before try and removed in finally as the last entry, so the player's own foods
            // are left as they were.
            player.m_foods.Add(new Player.Food { m_item = berries });
            try
            {
                Hud hud = hudObject.AddComponent<Hud>();
                Image bar = new GameObject("food0").AddComponent<Image>();
                bar.transform.SetParent(hudObject.transform);
                bar.color = Color.white;
                // One bar for the one food added; it starts white so a tint shows up as a change.
                hud.m_foodBars = new[] { bar };

                hud.UpdateFood(player);

                // Yellow is checked loosely, as red and green each above blue by more than 0.3, so
                // the exact shade may change without breaking the test.
                Assert.True(bar.color.r > bar.color.b + 0.3f && bar.color.g > bar.color.b + 0.3f);
            }
            finally
            {
                player.m_foods.RemoveAt(player.m_foods.Count - 1);
                Object.DestroyImmediate(hudObject);
                Hud.instance = previous;
            }
        }

        [Fact]
        public void HammerShowsTheHealthOfTheHoveredPiece()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            Hud previousHud = Hud.instance;
            ItemDrop.ItemData previousItem = player.m_rightItem;
            // m_placeMode is private, so it is set through reflection to put the player in build
            // mode.
            FieldInfo placeMode = typeof(Player).GetField("m_placeMode", BindingFlags.NonPublic | BindingFlags.Instance);
            GameObject hudObject = new GameObject("Hud_hammer_test");
            GameObject hammer = new GameObject("Hammer");
            GameObject wall = new GameObject("wood_wall");
            try
            {
                Hud hud = hudObject.AddComponent<Hud>();
                hud.m_healthText = new GameObject("health").AddComponent<TextMeshProUGUI>();
                hud.m_healthText.transform.SetParent(hudObject.transform);
                hud.m_pieceHealthRoot = new GameObject("pieceHealth").AddComponent<RectTransform>();
                hud.m_pieceHealthRoot.SetParent(hudObject.transform);
                wall.AddComponent<Piece>();
                // Maximum health 400 on the WearNTear, current health 100 stored in the ZDO under
                // health.
                wall.AddComponent<WearNTear>().m_health = 400f;
                wall.AddComponent<ZNetView>().GetZDO().Set("health", 100f);
                // The right-hand item uses the object named Hammer as its drop prefab.
                player.m_rightItem = new ItemDrop.ItemData { m_dropPrefab = hammer };
                player.m_hovering = wall;
                placeMode.SetValue(player, true);

                // UpdateCrosshair is expected to build the label under m_pieceHealthRoot.
                hud.UpdateCrosshair(player, 0f);

                TMP_Text label = hud.m_pieceHealthRoot.GetComponentInChildren<TMP_Text>(true);
                // Worked number: 100 of 400 is 25%, so the label begins HP 100/400 (25%);
                // StartsWith allows more text after it.
                Assert.StartsWith("HP 100/400 (25%)", label.text);
            }
            finally
            {
                placeMode.SetValue(player, false);
                player.m_hovering = null;
                player.m_rightItem = previousItem;
                Object.DestroyImmediate(wall);
                Object.DestroyImmediate(hammer);
                Object.DestroyImmediate(hudObject);
                Hud.instance = previousHud;
                // Reset is called so the runtime's state tied to this Hud is not carried into
                // later tests.
                Brivovel.Features.QualityOfLife.NextHammerHealthRuntime.Reset();
            }
        }

        [Fact]
        public void SavedAnchorPlacesThePlayerInventoryWindow()
        {
            Host host = Host.Instance;
            InventoryGui previousGui = InventoryGui.instance;
            Vector2 previousAnchor = NextQolConfig.PlayerWindowPosition.Value;
            GameObject guiObject = new GameObject("InventoryGui_test");
            try
            {
                InventoryGui gui = guiObject.AddComponent<InventoryGui>();
                gui.m_player = new GameObject("Player").AddComponent<RectTransform>();
                gui.m_player.SetParent(guiObject.transform);
                // The saved anchor is given as fractions of the screen, a quarter across and three
                // quarters up.
                NextQolConfig.PlayerWindowPosition.Value = new Vector2(0.25f, 0.75f);

                // A single Update must apply the saved anchor to the player window.
                gui.Update();

                Assert.Equal(new Vector2(0.25f, 0.75f), gui.m_player.anchorMin);
            }
            finally
            {
                NextMovableInventoryWindows.Reset();
                NextQolConfig.PlayerWindowPosition.Value = previousAnchor;
                Object.DestroyImmediate(guiObject);
                InventoryGui.instance = previousGui;
            }
        }

        [Fact]
        public void InventorySlotShowsTheQualityOfItsItem()
        {
            Host host = Host.Instance;
            GameObject gridObject = new GameObject("PlayerGrid");
            try
            {
                InventoryGrid grid = gridObject.AddComponent<InventoryGrid>();
                Inventory inventory = new Inventory("Inventory", null, 2, 1);
                // Quality 3 out of a possible 4, placed in slot (1, 0) of a 2 by 1 grid.
                ItemDrop.ItemData sword = new ItemDrop.ItemData { m_quality = 3 };
                sword.m_shared.m_maxQuality = 4;
                inventory.AddItem(sword, new Vector2i(1, 0));

                // The grid starts with no labels, so any label found afterwards was made by
                // UpdateInventory.
                grid.UpdateInventory(inventory, Player.m_localPlayer, null);

                TMP_Text[] labels = gridObject.GetComponentsInChildren<TMP_Text>(true);
                // Single fails if no label or more than one was made, so exactly one slot label
                // must show 3.
                Assert.Equal("3", Assert.Single(labels).text);
            }
            finally
            {
                Object.DestroyImmediate(gridObject);
            }
        }

        [Fact]
        public void SmallMapShowsThePlayerCoordinates()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            Vector3 position = player.transform.position;
            Hud previousHud = Hud.instance;
            Minimap previousMap = Minimap.instance;
            GameObject hudObject = new GameObject("Hud_map_test");
            GameObject mapObject = new GameObject("Minimap_test");
            try
            {
                Transform miniMap = new GameObject("MiniMap").transform;
                miniMap.SetParent(hudObject.transform);
                // The coordinate label is looked for under the MiniMap/small path inside the Hud,
                // with an existing text label already sitting there.
                Transform small = new GameObject("small").AddComponent<RectTransform>();
                small.SetParent(miniMap);
                TextMeshProUGUI label = new GameObject("label").AddComponent<TextMeshProUGUI>();
                label.font = new TMP_FontAsset();
                label.transform.SetParent(small);
                hudObject.AddComponent<Hud>();
                mapObject.AddComponent<Minimap>();
                // Worked numbers: 101.2, 32 and -7.6 round to 101, 32 and -8 in the expected text.
                player.transform.position = new Vector3(101.2f, 32f, -7.6f);

                // Thirty frames give the overlay time to find the small map and write the text.
                Frames.Run(30);

                // Find returns null if the label was never made, so the test fails here in that
                // case.
                TMP_Text coordinates = small.Find("NORLAZO_MapCoordinates").GetComponent<TMP_Text>();
                Assert.Contains("X: 101  Y: 32  Z: -8", coordinates.text);
            }
            finally
            {
                // The player's position is restored first, since the same player object is used by
                // every test.
                player.transform.position = position;
                Object.DestroyImmediate(hudObject);
                Object.DestroyImmediate(mapObject);
                Hud.instance = previousHud;
                Minimap.instance = previousMap;
                // Reset is called so the overlay does not keep the destroyed small map for later
                // tests.
                NextMapCoordinateOverlay.Reset();
            }
        }

        [Fact]
        public void UpgradeAtTheForgeStationOffersTheDetailsButton()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            InventoryGui previousGui = InventoryGui.instance;
            GameObject guiObject = new GameObject("InventoryGui_forge_test");
            GameObject station = new GameObject("UpgradeStation");
            GameObject sword = new GameObject("SwordIron");
            try
            {
                // m_upgrader marks the station as one that upgrades items, and it becomes the
                // player's current station.
                station.AddComponent<CraftingStation>().m_upgrader = true;
                player.SetCraftingStation(station.GetComponent<CraftingStation>());
                InventoryGui gui = guiObject.AddComponent<InventoryGui>();
                gui.m_recipeName = new GameObject("RecipeName").AddComponent<TextMeshProUGUI>();
                gui.m_recipeName.font = new TMP_FontAsset();
                gui.m_recipeName.transform.SetParent(guiObject.transform);
                Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
                recipe.m_item = sword.AddComponent<ItemDrop>();
                // A recipe for the ItemDrop on SwordIron is selected, and the upgrade tab is
                // chosen before UpdateRecipe runs.
                gui.m_selectedRecipe = new InventoryGui.RecipeDataPair(recipe, recipe.m_item.m_itemData, null);
                gui.OnTabUpgradePressed();

                gui.UpdateRecipe(player, 0f);

                // The button is looked up by name under the InventoryGui object and must be
                // active.
                Assert.True(guiObject.transform.Find("NORLAZO_ForgeDetailsButton").gameObject.activeSelf);
            }
            finally
            {
                // The crafting station is cleared so later tests do not see this destroyed
                // station.
                player.SetCraftingStation(null);
                guiObject.GetComponent<InventoryGui>().Hide();
                Object.DestroyImmediate(guiObject);
                Object.DestroyImmediate(station);
                Object.DestroyImmediate(sword);
                InventoryGui.instance = previousGui;
            }
        }
    }
}
