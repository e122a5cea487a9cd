// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Trader : MonoBehaviour
{
    [Serializable]
    public class TradeItem
    {
        public ItemDrop m_prefab;
        public int m_stack = 1;
        public int m_price = 100;
        public string m_requiredGlobalKey = "";
        public Sprite m_icon;
        public string m_name = "";
        public string m_tooltip = "";
    }

    public List<TradeItem> m_items = new List<TradeItem>();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold)
        {
            return false;
        }
        if (StoreGui.instance != null)
        {
            StoreGui.instance.Show(this);
        }
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        return false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public List<TradeItem> GetAvailableItems()
    {
        // This copies every item, unlike the game, which leaves out items whose
        // m_requiredGlobalKey is not yet set.
        return new List<TradeItem>(m_items);
    }
}
