// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public struct RecipeDataPair
    {
        public Recipe Recipe;
        public ItemDrop.ItemData ItemData;
        public GameObject InterfaceElement;

        public RecipeDataPair(Recipe recipe, ItemDrop.ItemData itemData, GameObject interfaceElement)
        {
            Recipe = recipe;
            ItemData = itemData;
            InterfaceElement = interfaceElement;
        }
    }

    public RectTransform m_player;
    public RectTransform m_container;
    public GameObject m_infoPanel;
    public InventoryGrid m_playerGrid;
    public Button m_takeAllButton;
    public Button m_stackAllButton;
    public Button m_tabCraft;
    public Button m_craftButton;
    public RectTransform m_recipeListRoot;
    public TMP_Text m_recipeName;
    public TMP_Text m_recipeDecription;
    public TMP_Text m_itemCraftType;
    public Container m_currentContainer;
    public List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();
    public RecipeDataPair m_selectedRecipe;
    public Recipe m_craftRecipe;
    public ItemDrop.ItemData m_craftUpgradeItem;
    public ItemDrop.ItemData m_dragItem;
    public Inventory m_dragInventory;
    public int m_dragAmount = 1;

    private TMP_Text m_weight;
    private bool m_visible;
    private bool m_inCraftTab = true;
    private const float CraftDuration = 1f;
    private float m_craftTimer = -1f;

    public void Awake()
    {
        instance = this;
    }

    public static bool IsVisible()
    {
        return instance != null && instance.m_visible;
    }

    public bool InCraftTab()
    {
        return m_inCraftTab;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Show(Container container, int activeGroup = 1)
    {
        m_visible = true;
        m_currentContainer = container;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Hide()
    {
        m_visible = false;
        m_currentContainer = null;
        m_dragItem = null;
        m_dragInventory = null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (m_visible)
        {
            UpdateItemDrag();
            if (Player.m_localPlayer != null)
            {
                UpdateRecipe(Player.m_localPlayer, Time.deltaTime);
            }
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateItemDrag()
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnTabCraftPressed()
    {
        m_inCraftTab = true;
        UpdateCraftingPanel();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnTabUpgradePressed()
    {
        m_inCraftTab = false;
        UpdateCraftingPanel();
    }

    /// <summary>
    /// In this stub the crafting panel is never redrawn: the tab buttons above only flip the tab
    /// flag, unlike the game, which rebuilds the recipe list and the selected recipe's details
    /// here.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateCraftingPanel(bool focusView = false)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateRecipeList(List<Recipe> recipes)
    {
        m_availableRecipes.Clear();
        foreach (Recipe recipe in recipes)
        {
            m_availableRecipes.Add(new RecipeDataPair(recipe, null, null));
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateRecipe(Player player, float dt)
    {
        // With no craft running the panel follows the selection; a started craft keeps its recipe
        // and item until it ends in DoCrafting after the craft duration.
        if (m_craftTimer < 0f)
        {
            m_craftRecipe = m_selectedRecipe.Recipe;
            m_craftUpgradeItem = m_selectedRecipe.ItemData;
            return;
        }
        m_craftTimer += dt;
        if (m_craftTimer >= CraftDuration)
        {
            m_craftTimer = -1f;
            DoCrafting(player);
        }
    }

    /// <summary>
    /// Builds no requirement list and checks no resources in this stub: it just returns the
    /// allowedQuality argument, while the game fills the requirement slots for the given quality
    /// and player.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool SetupRequirementList(int quality, Player player, bool allowedQuality)
    {
        return allowedQuality;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnCraftPressed()
    {
        if (m_selectedRecipe.Recipe == null)
        {
            return;
        }
        m_craftRecipe = m_selectedRecipe.Recipe;
        m_craftUpgradeItem = m_selectedRecipe.ItemData;
        m_craftTimer = 0f;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        if (m_craftRecipe == null || player == null)
        {
            return;
        }
        // A craft takes quality 1 resources and adds the item. A refinement takes the next
        // quality's resources and succeeds with the upgrader resource's chance.
        bool refine = m_craftUpgradeItem != null;
        int quality = refine ? m_craftUpgradeItem.m_quality + 1 : 1;
        if (player.HaveRequirements(m_craftRecipe, false, quality))
        {
            float chance = 1f;
            foreach (Piece.Requirement requirement in m_craftRecipe.m_resources)
            {
                if (requirement.m_resItem != null)
                {
                    if (refine && requirement.m_upgraderResource)
                    {
                        chance = requirement.m_resItem.m_itemData.m_shared.m_upgradeChance;
                    }
                    player.GetInventory().RemoveItem(requirement.m_resItem.m_itemData.m_shared.m_name, requirement.GetAmount(quality));
                }
            }
            if (!refine)
            {
                player.GetInventory().AddItem(m_craftRecipe.m_item.gameObject.name, m_craftRecipe.m_amount, -1f, new Vector2i(-1, -1), false, 1,
                    0, player.GetPlayerID(), player.GetPlayerName(), null, 0, false);
            }
            else if (UnityEngine.Random.value < chance)
            {
                m_craftUpgradeItem.m_quality = quality;
            }
        }
        m_craftRecipe = null;
        m_craftUpgradeItem = null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool CanRepair(ItemDrop.ItemData item)
    {
        return item != null && item.m_shared.m_canBeReparied && item.m_durability < item.GetMaxDurability();
    }

    /// <summary>
    /// Empty in this stub, so nothing is repaired; the game repairs a worn item at the current
    /// crafting station.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void RepairOneItem()
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        if (item != null && mod == InventoryGrid.Modifier.Select)
        {
            SetupDragItem(item, grid != null ? grid.GetInventory() : null, item.m_stack);
        }
    }

    /// <summary>
    /// Empty in this stub, so a right click does nothing; in the game a right click uses or equips
    /// the item.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
    }

    public void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
    }
}
