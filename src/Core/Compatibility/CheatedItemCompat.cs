/*
 * Provides null-tolerant helpers that read or set an item's m_cheated flag. When a new item is
 * finalized, they set that flag on its ItemData and then call ItemDrop.OnCreateNew with the same
 * value.
 */
using UnityEngine;

namespace Brivovel.Core.Compatibility
{
    internal static class CheatedItemCompat
    {
        public static bool IsCheated(ItemDrop.ItemData item) => item != null && item.m_cheated;

        public static void SetCheated(ItemDrop.ItemData item, bool cheated)
        {
            if (item != null) item.m_cheated = cheated;
        }

        public static void FinalizeNewItem(GameObject gameObject, bool cheated = false)
        {
            if (gameObject == null) return;
            var drop = gameObject.GetComponent<ItemDrop>();
            if (drop != null) SetCheated(drop.m_itemData, cheated);
            ItemDrop.OnCreateNew(gameObject, cheated);
        }

        public static void FinalizeNewItem(ItemDrop drop, bool cheated = false)
        {
            if (drop == null) return;
            SetCheated(drop.m_itemData, cheated);
            ItemDrop.OnCreateNew(drop, cheated);
        }
    }
}
