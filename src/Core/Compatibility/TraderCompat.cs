/*
 * Copies an item prefab's icon, shared display name and shared description into a trader entry,
 * leaving the entry untouched when the entry, prefab or item data is null.
 */
namespace Brivovel.Core.Compatibility
{
    internal static class TraderCompat
    {
        public static void PrepareTradeItem(global::Trader.TradeItem tradeItem, ItemDrop prefab)
        {
            if (tradeItem == null || prefab == null || prefab.m_itemData == null ||
                prefab.m_itemData.m_shared == null)
            {
                return;
            }

            ItemDrop.ItemData data = prefab.m_itemData;
            tradeItem.m_icon = data.GetIcon();
            tradeItem.m_name = data.m_shared.m_name;
            tradeItem.m_tooltip = data.m_shared.m_description;
        }
    }
}
