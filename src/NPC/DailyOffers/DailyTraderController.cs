/*
 * Maintains a set of daily offer rows on a Trader component and adds them alongside whatever rows
 * the trader already has. Attach binds the component to a trader with a recognised id. Rebuild
 * then compares the world day, the world id and a key-availability fingerprint with the last
 * values it saw. Only when one of these differs does it remove its previous rows and ask
 * TraderDailyOfferPlanner for a fresh selection. Every row it creates is recorded in _authored
 * together with its offer. Owns, RemoveSoldOut and RestoreAvailableRows use that record to
 * recognise, hide and reinstate those rows as stock reported by DailyTraderRuntime runs out or
 * returns.
 */
using System.Collections.Generic;
using Brivovel.Core.Compatibility;
using UnityEngine;

namespace Brivovel.NPC.DailyOffers;

/// <summary>Completes RegenerateItems without erasing prefab stock.</summary>
public sealed class DailyTraderController : MonoBehaviour {
    private Trader _trader = null!;
    private string _id = null!;
    private string _world = null!;
    private uint _eligibilityVersion;
    /// <summary>
    /// Starts below any day Rebuild accepts, so the first accepted Rebuild always counts as
    /// changed.
    /// </summary>
    private int _day = int.MinValue;
    /// <summary>
    /// Keyed by the row objects this controller added rather than by item, so rows from any other
    /// source are never removed here.
    /// </summary>
    private readonly Dictionary<Trader.TradeItem, TraderDailyOfferDefinition> _authored = new Dictionary<Trader.TradeItem, TraderDailyOfferDefinition>();
    internal string TraderId => _id;

    internal static DailyTraderController? Attach(Trader trader) {
        if (trader == null) return null;
        var id = ResolveId(trader.gameObject);
        if (id == null) return null;
        // Reuses an existing controller, so repeated attaches keep one component and its tracked
        // rows.
        var controller = trader.GetComponent<DailyTraderController>() ?? trader.gameObject.AddComponent<DailyTraderController>();
        controller._trader = trader; controller._id = id;
        return controller;
    }

    internal static string? ResolveId(GameObject? obj) {
        if (obj == null) return null;
        var prefabName = Utils.GetPrefabName(obj);
        if (prefabName == "Haldor" || prefabName == "Haldor_BASE_bal") return "Haldor";
        if (prefabName == "Hildir" || prefabName == "Hildir_BASE_bal") return "Hildir";
        if (prefabName == "BogWitch") return "BogWitch";
        return null;
    }

    internal void Rebuild() {
        if (_trader == null || _id == null) return;
        int day = DailyTraderRuntime.WorldDay(); string world = DailyTraderRuntime.WorldUid();
        // A negative day or a missing world id means the world is not ready, so nothing is changed
        // and no rows are restored either.
        if (day < 0 || string.IsNullOrEmpty(world)) return;
        var eligibility = EligibilityVersion(_id);
        // Key availability changes appear between days and require immediate reevaluation.
        bool changed = day != _day || world != _world || eligibility != _eligibilityVersion;
        if (changed) {
            RemoveOwnRows();
            _day = day; _world = world; _eligibilityVersion = eligibility;
            var selected = TraderDailyOfferPlanner.Select(world, day, _id!, DailyTraderRuntime.ResolvableOffers(_id), HasKey);
            // Works on a copy and assigns it back, so other references to the previous list never
            // see the added rows.
            if (_trader.m_items == null) _trader.m_items = new List<Trader.TradeItem>(); else _trader.m_items = new List<Trader.TradeItem>(_trader.m_items);
            foreach (var offer in selected) {
                var obj = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(offer.ItemPrefabId) : null;
                var drop = obj != null ? obj.GetComponent<ItemDrop>() : null;
                // Offers whose prefab is missing or has no ItemDrop are skipped silently.
                if (drop == null || drop.m_itemData == null) continue;
                // Never append a second row if another refresh already owns this item.
                if (_trader.m_items.Exists(x => x != null && x.m_prefab == drop)) continue;
                var row = new Trader.TradeItem { m_prefab = drop, m_price = offer.CostPerUnit, m_stack = 1, m_requiredGlobalKey = offer.RequiredGlobalKey };
                TraderCompat.PrepareTradeItem(row, drop);
                _trader.m_items.Add(row); _authored[row] = offer;
            }
        }
        // Runs on every Rebuild, even when nothing changed, so rows hidden earlier come back once
        // stock is available again.
        RestoreAvailableRows();
    }

    private void RestoreAvailableRows() {
        // Restore only own rows that are missing and still have stock left.
        if (_trader == null || _trader.m_items == null || _authored.Count == 0) return;
        List<Trader.TradeItem> restore = null!;
        foreach (var pair in _authored) {
            if (_trader.m_items.Contains(pair.Key) || DailyTraderRuntime.GetRemaining(_id, pair.Value.ItemPrefabId, pair.Value.Amount) <= 0) continue;
            if (restore == null) restore = new List<Trader.TradeItem>(); restore.Add(pair.Key);
        }
        if (restore == null) return;
        _trader.m_items = new List<Trader.TradeItem>(_trader.m_items);
        foreach (var row in restore) _trader.m_items.Add(row);
    }

    /// <summary>
    /// Lets callers map a trade row back to its daily offer; it returns false for null and for any
    /// row this controller did not add.
    /// </summary>
    internal bool Owns(Trader.TradeItem? row, out TraderDailyOfferDefinition offer) { offer = null!; return row != null && _authored.TryGetValue(row, out offer); }

    internal void RemoveSoldOut() {
        if (_trader == null || _trader.m_items == null) return;
        List<Trader.TradeItem> empty = null!;
        // Sold-out rows leave the list but stay in _authored, which is what lets
        // RestoreAvailableRows add them back later.
        foreach (var pair in _authored) if (DailyTraderRuntime.GetRemaining(_id, pair.Value.ItemPrefabId, pair.Value.Amount) <= 0) { if (empty == null) empty = new List<Trader.TradeItem>(); empty.Add(pair.Key); }
        if (empty == null) return;
        _trader.m_items = new List<Trader.TradeItem>(_trader.m_items);
        foreach (var row in empty) _trader.m_items.Remove(row);
    }

    private void RemoveOwnRows() {
        if (_trader != null && _trader.m_items != null && _authored.Count > 0) {
            _trader.m_items = new List<Trader.TradeItem>(_trader.m_items);
            foreach (var row in _authored.Keys) _trader.m_items.Remove(row);
        }
        // Cleared even when the trader or its list is gone, so stale rows are never restored
        // afterwards.
        _authored.Clear();
    }

    /// <summary>Includes ineligible catalog entries so a key becoming available refreshes immediately.</summary>
    private static uint EligibilityVersion(string traderId) {
        uint value = 2166136261u;
        foreach (var offer in TraderDailyOfferCatalog.ForTrader(traderId)) {
            // Entries without a key count as available. Each entry folds one bit into the value in
            // catalog order, so a flip in any entry's availability usually changes the result.
            bool available = offer.RequiredGlobalKey.Length == 0 || HasKey(offer.RequiredGlobalKey);
            value = (value ^ (available ? 1u : 0u)) * 16777619u;
        }
        return value;
    }

    /// <summary>
    /// Reports false while ZoneSystem is not loaded, so key-locked offers stay out until it is.
    /// </summary>
    private static bool HasKey(string key) => ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(key);
}
