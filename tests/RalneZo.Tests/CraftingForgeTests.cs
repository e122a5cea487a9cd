using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    /// <summary>A Q5 weapon at the Forge of Potential, whose recipe holds the step 0 idol.</summary>
    public class CraftingForgeTests : IDisposable
    {
        private readonly List<GameObject> _made = new List<GameObject>();
        private readonly Player _player;
        private readonly CraftingStation _forge;
        private readonly Recipe _recipe;
        private readonly ItemDrop.ItemData _sword;

        public CraftingForgeTests()
        {
            Assert.NotNull(Host.Instance.Console);
            _player = Player.m_localPlayer;
            _forge = new GameObject("UpgradeStation").AddComponent<CraftingStation>();
            _forge.m_name = "$piece_upgradestation";
            _forge.m_upgrader = true;
            _made.Add(_forge.gameObject);
            GameObject sword = TestItems.Make("ForgeTestSword", ItemDrop.ItemData.ItemType.OneHandedWeapon);
            TestItems.Shared(sword).m_maxQuality = 12;
            _made.Add(sword);
            _recipe = ScriptableObject.CreateInstance<Recipe>();
            _recipe.m_item = sword.GetComponent<ItemDrop>();
            _recipe.m_resources = new[] { new Piece.Requirement { m_resItem = Token("Upgrader0Weapon", true), m_amountPerLevel = 1, m_upgraderResource = true } };
            _sword = TestItems.Give(_player, sword, 5);
            _player.SetCraftingStation(_forge);
        }

        public void Dispose()
        {
            _player.SetCraftingStation(null);
            TestItems.Take(_player, _sword);
            foreach (GameObject made in _made)
            {
                ObjectDB.instance.m_items.Remove(made);
                _player.GetInventory().RemoveItem(made.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_name ?? "", 99);
                UnityEngine.Object.Destroy(made);
            }
            ObjectDB.instance.UpdateRegisters();
            UnityEngine.Object.Destroy(_recipe);
        }

        private ItemDrop Token(string name, bool registered)
        {
            GameObject token = TestItems.Make(name, ItemDrop.ItemData.ItemType.Material);
            TestItems.Shared(token).m_maxStackSize = 50;
            _made.Add(token);
            if (registered)
            {
                ObjectDB.instance.m_items.Add(token);
                ObjectDB.instance.UpdateRegisters();
            }
            return token.GetComponent<ItemDrop>();
        }

        [Fact]
        public void UpgradeToQ6AsksForTheStepOneIdolOnlyDuringTheCheck()
        {
            ItemDrop stepOne = Token("Upgrader1Weapon", true);
            Piece.Requirement[] resources = _recipe.m_resources;
            _player.GetInventory().AddItem(_recipe.m_resources[0].m_resItem.gameObject, 5);
            Assert.False(_player.HaveRequirements(_recipe, false, 6));

            _player.GetInventory().AddItem(stepOne.gameObject, 5);

            Assert.True(_player.HaveRequirements(_recipe, false, 6));
            Assert.Same(resources, _recipe.m_resources);
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void PreviewIsAllowedOnlyWhenTheStepIdolExists(bool registered, bool allowed)
        {
            Token("Upgrader1Weapon", registered);
            InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            _made.Add(gui.gameObject);
            gui.m_selectedRecipe = new InventoryGui.RecipeDataPair(_recipe, _sword, null);

            Assert.Equal(allowed, gui.SetupRequirementList(6, _player, true));
        }
    }
}
