// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class StoreGui : MonoBehaviour
{
    public static StoreGui instance;

    private Trader m_trader;
    private Trader.TradeItem m_selectedItem;
    private List<Trader.TradeItem> m_itemList = new List<Trader.TradeItem>();

    public void Awake()
    {
        instance = this;
    }

    public void Show(Trader trader)
    {
        m_trader = trader;
        FillList();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Hide()
    {
        m_trader = null;
        m_selectedItem = null;
        m_itemList.Clear();
    }

    private void FillList()
    {
        m_itemList = m_trader != null ? m_trader.GetAvailableItems() : new List<Trader.TradeItem>();
        if (m_selectedItem != null && !m_itemList.Contains(m_selectedItem))
        {
            m_selectedItem = null;
        }
    }

    /// <summary>
    /// This stub only refreshes the list, whereas the game checks the player's coins, hands over
    /// the item and takes the price.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void BuySelectedItem()
    {
        if (m_selectedItem == null || m_trader == null)
        {
            return;
        }
        FillList();
    }

    /// <summary>
    /// This stub always returns null, so SellItem never finds anything, whereas the game searches
    /// the player's inventory for an item the trader buys.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private ItemDrop.ItemData GetSellableItem()
    {
        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SellItem()
    {
        GetSellableItem();
    }
}
