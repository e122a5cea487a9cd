/*
 * Tops up the trade lists of the two buildable trader prefabs, Haldor_BASE_bal and
 * Hildir_BASE_bal, with offers from the registered prefabs named Haldor and Hildir.
 * ReconcilePrefabStocks works on the registered base prefabs, while ReconcileOnInteract does the
 * same for a live trader whose object name matches a base prefab, with or without "(Clone)". Both
 * go through CopyMissingOffers, which appends only the offers the target lacks, so running it
 * again adds nothing.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Brivovel.Core.Assets;
using Brivovel.Core.Configuration;
using Brivovel.Core.Runtime;

namespace Brivovel.NPC
{
    internal static class BuildableTraderService
    {
        internal const string HaldorBasePrefab = "Haldor_BASE_bal";
        internal const string HildirBasePrefab = "Hildir_BASE_bal";
        internal static bool Enabled => FeatureGate.Enabled(RuntimeFeature.BuildableTraders);

        internal static void ReconcilePrefabStocks()
        {
            ReconcileByName(HaldorBasePrefab, "Haldor");
            ReconcileByName(HildirBasePrefab, "Hildir");
        }

        private static void ReconcileByName(string baseId, string vanillaId)
        {
            var basePrefab = RuntimeRegistry.Prefabs.Find(baseId);
            if (basePrefab == null) return;
            var baseTrader = basePrefab.GetComponent<Trader>();
            if (baseTrader != null) CopyMissingOffers(baseTrader, vanillaId);
        }

        internal static void ReconcileOnInteract(Trader trader)
        {
            if (trader == null || trader.gameObject == null) return;
            var name = trader.gameObject.name;
            // Names are compared ordinally and exactly, so any other suffix or casing, such as
            // "(1)", leaves the trader untouched.
            if (string.Equals(name, HaldorBasePrefab, StringComparison.Ordinal) || string.Equals(name, HaldorBasePrefab + "(Clone)", StringComparison.Ordinal)) CopyMissingOffers(trader, "Haldor");
            else if (string.Equals(name, HildirBasePrefab, StringComparison.Ordinal) || string.Equals(name, HildirBasePrefab + "(Clone)", StringComparison.Ordinal)) CopyMissingOffers(trader, "Hildir");
        }

        private static void CopyMissingOffers(Trader target, string vanillaId)
        {
            var source = RuntimeRegistry.Prefabs.Find(vanillaId);
            var vanilla = source != null ? source.GetComponent<Trader>() : null;
            if (vanilla == null || vanilla.m_items == null || vanilla.m_items.Count == 0) return;
            // A target that shares the very list object of the source gets its own copy first, so
            // appending never changes the source trader's list.
            if (target.m_items == null) target.m_items = new List<Trader.TradeItem>();
            else if (ReferenceEquals(target.m_items, vanilla.m_items)) target.m_items = new List<Trader.TradeItem>(target.m_items);

            // counts is a multiset of the item prefab names the target already sells, and each
            // source offer with one of those names uses up one count instead of being added.
            // Example: the target sells X twice and the source lists X three times, so the first
            // two are skipped and the third is appended.
            var counts = new Dictionary<string, int>(StringComparer.Ordinal);
            for (var index = 0; index < target.m_items.Count; index++)
            {
                var trade = target.m_items[index];
                if (trade == null || trade.m_prefab == null) continue;
                var itemId = trade.m_prefab.gameObject.name;
                counts.TryGetValue(itemId, out var count);
                counts[itemId] = count + 1;
            }

            for (var index = 0; index < vanilla.m_items.Count; index++)
            {
                var trade = vanilla.m_items[index];
                if (trade == null || trade.m_prefab == null) continue;
                var itemId = trade.m_prefab.gameObject.name;
                if (counts.TryGetValue(itemId, out var existing) && existing > 0)
                {
                    counts[itemId] = existing - 1;
                    continue;
                }
                // The source TradeItem instance itself is added, so both lists then refer to the
                // same entry.
                target.m_items.Add(trade);
            }
        }
    }
}
