using System;
using System.Collections.Generic;
using System.Linq;
using Brivovel.Alchemy;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalneZo.Tests
{
    /// <summary>
    /// Items registered in the object database for one test and taken out again afterwards. The
    /// generated products have no authored art here, so a test makes a plain item under the name.
    /// </summary>
    internal sealed class AlchemyItems : IDisposable
    {
        private readonly List<GameObject> made = new List<GameObject>();

        public GameObject Make(string name, int maxStack = 50)
        {
            GameObject item = new GameObject(name);
            ItemDrop drop = item.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            drop.m_itemData.m_shared.m_maxStackSize = maxStack;
            drop.m_itemData.m_dropPrefab = item;
            ObjectDB.instance.m_items.Add(item);
            ObjectDB.instance.UpdateRegisters();
            made.Add(item);
            return item;
        }

        public ItemDrop.ItemData Give(string name, int amount)
        {
            GameObject prefab = ObjectDB.instance.GetItemPrefab(name) ?? Make(name);
            Inventory inventory = Player.m_localPlayer.GetInventory();
            Assert.True(inventory.AddItem(prefab, amount));
            return inventory.GetAllItems().First(item => item.m_dropPrefab == prefab);
        }

        public static int Count(string name)
        {
            return Player.m_localPlayer.GetInventory().GetAllItems()
                .Where(item => item.m_dropPrefab != null && item.m_dropPrefab.name == name).Sum(item => item.m_stack);
        }

        public void Dispose()
        {
            Inventory inventory = Player.m_localPlayer.GetInventory();
            foreach (ItemDrop.ItemData item in inventory.GetAllItems().ToList())
                if (made.Contains(item.m_dropPrefab)) inventory.RemoveItem(item);
            foreach (GameObject item in made)
            {
                ObjectDB.instance.m_items.Remove(item);
                UnityEngine.Object.Destroy(item);
            }
            ObjectDB.instance.UpdateRegisters();
        }
    }

    public class AlchemyLabTests
    {
        [Fact]
        public void LabOpensBrewsAMinorHealingMixtureAndLearnsItsFormula()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            using (AlchemyItems items = new AlchemyItems())
            {
                items.Make("MeadBaseHealingMinor_bal");
                ItemDrop.ItemData mead = items.Give("MeadBase_Minor_bal", 2);
                ItemDrop.ItemData binder = items.Give("VitalBinder_bal", 1);
                ItemDrop.ItemData blueberries = items.Give("Blueberries", 6);
                ItemDrop.ItemData raspberries = items.Give("Raspberry", 2);

                GameObject guiObject = new GameObject("InventoryGui");
                InventoryGui gui = guiObject.AddComponent<InventoryGui>();
                GameObject crafting = new GameObject("Crafting");
                crafting.transform.SetParent(guiObject.transform);
                gui.m_tabCraft = new GameObject("TabCraft").AddComponent<Button>();
                gui.m_tabCraft.transform.SetParent(crafting.transform);
                gui.m_recipeListRoot = new GameObject("RecipeList").AddComponent<RectTransform>();
                gui.m_recipeListRoot.transform.SetParent(crafting.transform);
                gui.m_playerGrid = new GameObject("PlayerGrid").AddComponent<InventoryGrid>();
                GameObject labObject = new GameObject("piece_alchemylab_bal");
                labObject.transform.position = player.transform.position;
                BrivovelAlchemyLab lab = labObject.AddComponent<BrivovelAlchemyLab>();
                try
                {
                    Assert.True(lab.Interact(player, false, false));
                    Assert.True(AlchemyLabService.IsOpen);

                    foreach (ItemDrop.ItemData item in new[] { mead, binder })
                        gui.OnSelectedItem(gui.m_playerGrid, item, new Vector2i(0, 0), InventoryGrid.Modifier.Move);
                    for (int i = 0; i < 6; i++)
                        gui.OnSelectedItem(gui.m_playerGrid, blueberries, new Vector2i(0, 0), InventoryGrid.Modifier.Move);
                    for (int i = 0; i < 2; i++)
                        gui.OnSelectedItem(gui.m_playerGrid, raspberries, new Vector2i(0, 0), InventoryGrid.Modifier.Move);

                    Button brew = guiObject.GetComponentsInChildren<Button>(true).First(button => button.name == "BrewAction");
                    brew.onClick.Invoke();
                    for (int i = 0; i < 3; i++)
                    {
                        gui.UpdateRecipe(player, 1.5f);
                        Frames.Run(1);
                    }

                    Assert.Equal(1, AlchemyItems.Count("MeadBaseHealingMinor_bal"));
                    Assert.Equal(1, AlchemyItems.Count("MeadBase_Minor_bal"));
                    Assert.Equal(0, AlchemyItems.Count("VitalBinder_bal") + AlchemyItems.Count("Blueberries") + AlchemyItems.Count("Raspberry"));
                    Assert.True(AlchemyKnowledgeStore.IsFormulaKnown(player, "core_healing_minor"));
                }
                finally
                {
                    gui.Hide();
                    Assert.False(AlchemyLabService.HasSession);
                    player.m_customData.Remove("norlazo_alchemy_formula.core_healing_minor");
                    AlchemyLabUiController.Reset();
                    UnityEngine.Object.Destroy(labObject);
                    UnityEngine.Object.Destroy(guiObject);
                    UnityEngine.Object.Destroy(gui.m_playerGrid.gameObject);
                    InventoryGui.instance = null;
                    Frames.Run(1);
                }
            }
        }
    }
}
