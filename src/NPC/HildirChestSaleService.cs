/*
 * Temporarily prices certain chest items in the local player's inventory at 300 while a Hildir
 * store is open. UpdateForStore first undoes any earlier change. Then, for each chest whose
 * required global key is set, it swaps the item's SharedData for a copy with m_value 300 and keeps
 * the original in Originals. Restore puts every original back and empties the map.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Brivovel.NPC.Services;

namespace Brivovel.NPC
{
    internal static class HildirChestSaleService
    {
        internal const int SalePrice = 300;
        private static readonly Dictionary<ItemDrop.ItemData, ItemDrop.ItemData.SharedData> Originals = new Dictionary<ItemDrop.ItemData, ItemDrop.ItemData.SharedData>();
        /// <summary>
        /// MemberwiseClone is reached by reflection because it is protected on object. It makes a
        /// shallow copy, so setting the clone's m_value leaves the shared SharedData of other items
        /// of that type unchanged.
        /// </summary>
        private static readonly MethodInfo CloneMethod = AccessTools.Method(typeof(object), "MemberwiseClone");
        /// <summary>
        /// The store's current trader is read from its non-public m_trader field.
        /// </summary>
        private static readonly FieldInfo ActiveTraderField = AccessTools.Field(typeof(StoreGui), "m_trader");

        internal static void UpdateForStore(StoreGui store)
        {
            // Restoring first keeps swaps from stacking, so each item holds at most one clone and
            // Originals keeps the real originals.
            Restore();
            if (store == null || Player.m_localPlayer == null || Player.m_localPlayer.GetInventory() == null || ZoneSystem.instance == null || CloneMethod == null || ActiveTraderField == null) return;
            var trader = ActiveTraderField.GetValue(store) as Trader;
            if (trader == null || !IsHildir(trader)) return;
            var items = Player.m_localPlayer.GetInventory().GetAllItems();
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item == null || item.m_dropPrefab == null || item.m_shared == null) continue;
                var prefab = Utils.GetPrefabName(item.m_dropPrefab);
                if (!HildirDuplicateChestPolicy.IsChest(prefab)) continue;
                var key = HildirDuplicateChestPolicy.RequiredKey(prefab);
                if (string.IsNullOrEmpty(key) || !ZoneSystem.instance.GetGlobalKey(key)) continue;
                var clone = CloneMethod.Invoke(item.m_shared, null) as ItemDrop.ItemData.SharedData;
                if (clone == null) continue;
                Originals[item] = item.m_shared;
                item.m_shared = clone;
                item.m_shared.m_value = SalePrice;
            }
        }

        internal static void Restore()
        {
            foreach (var pair in Originals) if (pair.Key != null && pair.Value != null) pair.Key.m_shared = pair.Value;
            Originals.Clear();
        }

        private static bool IsHildir(Trader trader)
        {
            var prefab = Utils.GetPrefabName(trader.gameObject);
            return string.Equals(prefab, "Hildir", System.StringComparison.Ordinal) || string.Equals(prefab, BuildableTraderService.HildirBasePrefab, System.StringComparison.Ordinal);
        }
    }
}
