/*
 * Tests forge upgrades of a quality 5 sword at an upgrader crafting station, whose recipe needs
 * one Upgrader0Weapon per level. The constructor builds the station, the sword and its recipe, and
 * gives the sword to the local player. Make creates idol items and can register them in the host
 * database. Everything made is listed in _made so Dispose can remove it from the database and the
 * inventory. For Q6 the tests expect the step to need an Upgrader1Weapon, and they cover the
 * requirement check, admin refinement, the timed upgrade button, the forge info popup and the
 * preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalneZo.Tests
{
    /// <summary>A Q5 weapon at the Forge of Potential, whose recipe holds the step 0 idol.</summary>
    public class CraftingForgeTests : IDisposable
    {
        /// <summary>
        /// Every object created for a test, torn down in Dispose.
        /// </summary>
        private readonly List<GameObject> _made = new List<GameObject>();
        private readonly Player _player;
        private readonly Recipe _recipe = ScriptableObject.CreateInstance<Recipe>();
        private readonly ItemDrop.ItemData _sword;

        public CraftingForgeTests()
        {
            Assert.NotNull(Host.Instance.Console);
            _player = Player.m_localPlayer;
            CraftingStation forge = new GameObject("UpgradeStation").AddComponent<CraftingStation>();
            // m_upgrader marks this station as the forge.
            forge.m_upgrader = true;
            _made.Add(forge.gameObject);
            GameObject sword = Make("ForgeTestSword", false);
            // A maximum quality of 12 leaves room above the Q5 sword for a Q6 upgrade.
            TestItems.Shared(sword).m_maxQuality = 12;
            _recipe.m_item = sword.GetComponent<ItemDrop>();
            // One step 0 idol per level, flagged as an upgrader resource.
            _recipe.m_resources = new[] { new Piece.Requirement { m_resItem = Make("Upgrader0Weapon", true).GetComponent<ItemDrop>(), m_amountPerLevel = 1, m_upgraderResource = true } };
            _sword = TestItems.Give(_player, sword, 5);
            _player.SetCraftingStation(forge);
        }

        public void Dispose()
        {
            _player.SetCraftingStation(null);
            foreach (GameObject made in _made)
            {
                ObjectDB.instance.m_items.Remove(made);
                if (made.GetComponent<ItemDrop>() != null)
                    _player.GetInventory().RemoveItem(TestItems.Shared(made).m_name, 99);
                UnityEngine.Object.Destroy(made);
            }
            // Refreshes the database's lookups after the removals.
            ObjectDB.instance.UpdateRegisters();
            UnityEngine.Object.Destroy(_recipe);
        }

        /// <summary>
        /// Creates a material item that stacks to 50. Registered items go into the host database,
        /// and UpdateRegisters lets lookups by name find them.
        /// </summary>
        private GameObject Make(string name, bool registered)
        {
            GameObject item = TestItems.Make(name, ItemDrop.ItemData.ItemType.Material);
            TestItems.Shared(item).m_maxStackSize = 50;
            _made.Add(item);
            if (registered)
            {
                ObjectDB.instance.m_items.Add(item);
                ObjectDB.instance.UpdateRegisters();
            }
            return item;
        }

        [Fact]
        public void UpgradeToQ6AsksForTheStepOneIdolOnlyDuringTheCheck()
        {
            Piece.Requirement[] resources = _recipe.m_resources;
            _player.GetInventory().AddItem(resources[0].m_resItem.gameObject, 5);
            // Five step 0 idols are not enough for Q6.
            Assert.False(_player.HaveRequirements(_recipe, false, 6));

            _player.GetInventory().AddItem(Make("Upgrader1Weapon", true), 5);

            // With step 1 idols in the inventory, the same check passes.
            Assert.True(_player.HaveRequirements(_recipe, false, 6));
            // The resource array is the same object after the check, so the step 1 swap lasts only
            // during the check.
            Assert.Same(resources, _recipe.m_resources);
        }

        [Fact]
        public void AnAdminRefinementAlwaysSucceedsAndLeavesTheIdolChanceAsItWas()
        {
            GameObject idol = Make("Upgrader1Weapon", true);
            // A chance of 0 would make a normal refinement fail, so a Q6 result shows that admin
            // mode forced success.
            TestItems.Shared(idol).m_upgradeChance = 0f;
            _player.GetInventory().AddItem(idol, 5);
            InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            _made.Add(gui.gameObject);
            Assert.NotNull(global::Console.instance);
            bool cheats = Terminal.m_cheat, debug = Player.m_debugMode;
            try
            {
                Terminal.m_cheat = Player.m_debugMode = true;
                Brivovel.Equipment.ForgeAdminModeService.SetAlwaysSucceed(true);
                gui.OnTabUpgradePressed();
                gui.m_craftRecipe = _recipe;
                gui.m_craftUpgradeItem = _sword;

                gui.DoCrafting(_player);

                Assert.Equal(6, _sword.m_quality);
                // The idol's chance is unchanged after the craft.
                Assert.Equal(0f, TestItems.Shared(idol).m_upgradeChance);
            }
            finally
            {
                Terminal.m_cheat = cheats;
                Player.m_debugMode = debug;
                Brivovel.Equipment.ForgeAdminModeService.Reset();
            }
        }

        [Fact]
        public void TheUpgradeButtonRefinesTheSwordOnceTheCraftTimePassesWithTheScreenOpen()
        {
            GameObject idol = Make("Upgrader1Weapon", true);
            TestItems.Shared(idol).m_upgradeChance = 1f;
            _player.GetInventory().AddItem(idol, 5);
            InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            _made.Add(gui.gameObject);
            float step = Time.deltaTime;
            try
            {
                gui.Show(null);
                gui.OnTabUpgradePressed();
                gui.m_selectedRecipe = new InventoryGui.RecipeDataPair(_recipe, _sword, null);
                gui.OnCraftPressed();
                // Pressing craft starts a timed craft, so the quality is still 5.
                Assert.Equal(5, _sword.m_quality);

                // Three frames of 0.5 s each give 1.5 s of craft time. After them the sword must
                // be Q6 and the idols gone from the inventory.
                Time.deltaTime = 0.5f;
                Frames.Run(3);

                Assert.Equal(6, _sword.m_quality);
                Assert.Null(_player.GetInventory().GetItem(TestItems.Shared(idol).m_name));
            }
            finally
            {
                Time.deltaTime = step;
                gui.Hide();
            }
        }

        [Fact]
        public void TheOpenScreensForgeInfoShowsTheDamageOfTheNextQualityAndFollowsTheSword()
        {
            ItemDrop.ItemData.SharedData shared = _recipe.m_item.m_itemData.m_shared;
            // Base slash 20 plus 5 per level: quality 5 gives 20 + 4×5 = 40, and quality 6 gives
            // 45, the values the popup must show.
            shared.m_damages.m_slash = 20f;
            shared.m_damagesPerLevel.m_slash = 5f;
            InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            _made.Add(gui.gameObject);
            gui.m_recipeName = new GameObject("RecipeName").AddComponent<TextMeshProUGUI>();
            gui.m_recipeName.font = new TMP_FontAsset();
            gui.m_recipeName.transform.SetParent(gui.transform);
            try
            {
                gui.Show(null);
                gui.OnTabUpgradePressed();
                gui.m_selectedRecipe = new InventoryGui.RecipeDataPair(_recipe, _sword, null);
                // One frame lets the plug-in add its forge details button to the open screen.
                Frames.Run(1);
                gui.GetComponentsInChildren<Button>(true).First(button => button.name == "NORLAZO_ForgeDetailsButton").onClick.Invoke();
                TMP_Text details = gui.transform.Find("NORLAZO_ForgeDetailsPopup/Details").GetComponent<TMP_Text>();
                Assert.Contains("Damage: 40 → 45", details.text);

                _sword.m_quality = 6;
                // After the sword is raised to Q6, one frame must update the open popup to 45 →
                // 50.
                Frames.Run(1);

                Assert.Contains("Damage: 45 → 50", details.text);
            }
            finally
            {
                gui.Hide();
            }
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void PreviewIsAllowedOnlyWhenTheStepIdolExists(bool registered, bool allowed)
        {
            // Whether the step 1 idol is registered decides if the Q6 preview can be set up.
            Make("Upgrader1Weapon", registered);
            InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            _made.Add(gui.gameObject);
            gui.m_selectedRecipe = new InventoryGui.RecipeDataPair(_recipe, _sword, null);

            Assert.Equal(allowed, gui.SetupRequirementList(6, _player, true));
        }
    }
}
