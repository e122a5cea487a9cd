// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public class RecipeDataPair
    {
        public Recipe Recipe;
        public ItemDrop.ItemData ItemData;
        public GameObject InterfaceElement;
        public int m_tab;
    }

    public List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();
    public RecipeDataPair m_selectedRecipe = new RecipeDataPair();
    public ItemDrop.ItemData m_dragItem;
    public Inventory m_dragInventory;
    public int m_dragAmount = 1;
}
