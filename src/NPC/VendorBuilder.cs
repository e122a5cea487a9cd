/*
 * Adds mod trade rows to the Haldor, Hildir and BogWitch trader prefabs found through the runtime
 * prefab registry. Prepare ties the builder to one prefab list, and ApplySingle edits the trader
 * named by the context. ReapplyBuildableTraderOffers forgets which traders were edited so that the
 * whistle offers can be added after BuildableTraderService changes. Each trader is edited at most
 * once until that record is cleared. EditTrader only ever adds rows and never removes one.
 */
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;

namespace Brivovel.NPC;

#region VendorBuilder

public class VendorBuilder {
    private List<GameObject>? _configuredSource;
    /// <summary>
    /// Instance ids of traders already edited; EditTrader skips any trader listed here.
    /// </summary>
    private readonly HashSet<int> _configuredTraders = new HashSet<int>();

    internal void Prepare(List<GameObject>? prefabList) {
        if (prefabList == null) return;
        // A different list object means a different prefab set, so the record of edited traders no
        // longer applies.
        if (!ReferenceEquals(_configuredSource, prefabList)) { _configuredSource = prefabList; _configuredTraders.Clear(); }
        // The registry is filled only when it is empty, so an existing registry is kept.
        if (Core.Runtime.RuntimeRegistry.Prefabs.Count == 0) Core.Runtime.RuntimeRegistry.Prefabs.Rebuild(prefabList);
    }

    internal void ApplySingle(Core.Runtime.PrefabEditContext context) {
        if (context == null || context.Prefab == null) return;
        switch (context.Name) {
            case "Haldor": EditTrader(context.Name, BuildHaldorOffers()); break;
            case "Hildir": EditTrader(context.Name, BuildHildirOffers()); break;
            case "BogWitch": EditTrader("BogWitch", new[] { CreateTradeItem("PoisonApple_bal", 50, 1, "defeated_gdking") }); break;
        }
    }

    private Trader.TradeItem[] BuildHaldorOffers() {
        var items = new List<Trader.TradeItem> {
            CreateTradeItem("JuteThread_bal", 300, 1, "defeated_dragon"),
            CreateTradeItem("Apple_bal", 150, 1, "defeated_gdking"),
            CreateTradeItem("Cheese_bal", 300, 1, "defeated_dragon"),
            CreateTradeItem("PowderedSalt_bal", 333, 1, "defeated_gdking"),
            CreateTradeItem("PepperCorn_bal", 444, 1, "defeated_bonemass"),
            CreateTradeItem("RawDragonRibs_bal", 666, 1, "defeated_fader")
        };
        // The whistle has no key requirement and is offered only while the buildable trader
        // feature is enabled.
        if (BuildableTraderService.Enabled) items.Add(CreateTradeItem("HaldorWhistle_bal", 10000, 1, string.Empty));
        return items.ToArray();
    }

    private Trader.TradeItem[] BuildHildirOffers() {
        var items = new List<Trader.TradeItem>();
        if (BuildableTraderService.Enabled) items.Add(CreateTradeItem("HildirWhistle_bal", 10000, 1, string.Empty));
        return items.ToArray();
    }

    internal void ReapplyBuildableTraderOffers() {
        _configuredTraders.Clear();
        EditTrader("Haldor", BuildHaldorOffers());
        EditTrader("Hildir", BuildHildirOffers());
        BuildableTraderService.ReconcilePrefabStocks();
    }

    private void EditTrader(string traderName, Trader.TradeItem[] itemsToAdd) {
        var obj = Core.Runtime.RuntimeRegistry.Prefabs.Find(traderName);
        var trader = obj != null ? obj.GetComponent<Trader>() : null;
        // HashSet.Add returns false for an id already present, which is how a second edit of the
        // same trader is skipped.
        if (trader == null || !_configuredTraders.Add(trader.GetInstanceID())) return;
        trader.m_items ??= new List<Trader.TradeItem>();
        foreach (var item in itemsToAdd) {
            // Rows whose item could not be found come back null from CreateTradeItem and are
            // skipped here.
            if (item?.m_prefab == null) continue;
            // Existing rows are matched by ItemDrop reference, so an item the trader already sells
            // keeps its current price and key.
            bool exists = trader.m_items.Exists(x => x != null && x.m_prefab != null && ReferenceEquals(x.m_prefab, item.m_prefab));
            if (!exists) trader.m_items.Add(item);
        }
    }

    private Trader.TradeItem? CreateTradeItem(string itemName, int price, int amount, string globalKey) {
        var itemPrefab = Core.Runtime.RuntimeRegistry.Prefabs.Find(itemName);
        var itemDrop = itemPrefab != null ? itemPrefab.GetComponent<ItemDrop>() : null;
        // A missing prefab, or one without an ItemDrop, logs a warning and yields null instead of
        // a broken row.
        if (itemDrop == null) { ModLog.Warning("Item Not Found for trader: " + itemName); return null; }
        var offer = new Trader.TradeItem { m_price = price, m_stack = amount, m_requiredGlobalKey = globalKey, m_prefab = itemDrop };
        TraderCompat.PrepareTradeItem(offer, itemDrop);
        return offer;
    }
}

#endregion
