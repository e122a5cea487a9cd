/*
 * Looks up authored daily offers per merchant and picks a few of them each day. ForTrader returns
 * the catalog array for a known merchant id, and an empty array for a null or unknown id. Select
 * cleans the candidate list and hands it to DailyTraderOfferPlanner with a seed taken from the
 * world name. It then maps each chosen offer back to its definition through the item prefab id.
 */
using System;
using System.Collections.Generic;
using Brivovel.NPC.Services;

namespace Brivovel.NPC.DailyOffers;

/// <summary>One authored daily merchant offer: the item, its per-unit cost, the daily units and the world key it needs.</summary>
internal sealed class TraderDailyOfferDefinition {
    internal readonly string ItemPrefabId;
    internal readonly int CostPerUnit;
    internal readonly int Amount;
    internal readonly string RequiredGlobalKey;

    internal TraderDailyOfferDefinition(string itemPrefabId, int costPerUnit, int amount, string requiredGlobalKey) {
        ItemPrefabId = itemPrefabId; CostPerUnit = costPerUnit; Amount = amount;
        // A null key becomes the empty string, so the Length test in Select can read it without a
        // null check, and an empty key means the offer needs no world key.
        RequiredGlobalKey = requiredGlobalKey ?? string.Empty;
    }
}

/// <summary>Authored daily offers per merchant id ("Haldor", "Hildir", "BogWitch"), in catalog order.</summary>
internal static class TraderDailyOfferCatalog {
    private static readonly Dictionary<string, TraderDailyOfferDefinition[]> Offers = new(StringComparer.Ordinal);

    internal static IReadOnlyList<TraderDailyOfferDefinition> ForTrader(string traderId) =>
        traderId != null && Offers.TryGetValue(traderId, out var offers) ? offers : Array.Empty<TraderDailyOfferDefinition>();
}

/// <summary>Runs the deterministic daily selection of DailyTraderOfferPlanner over authored offers.</summary>
internal static class TraderDailyOfferPlanner {
    private const int SelectionCount = 3;

    internal static List<TraderDailyOfferDefinition> Select(string world, int day, string merchant,
        List<TraderDailyOfferDefinition> candidates, Func<string, bool> hasKey) {
        var result = new List<TraderDailyOfferDefinition>();
        DailyTraderOfferPlanner.Merchant id;
        // The merchant string must parse as a DailyTraderOfferPlanner.Merchant name, for example
        // "Haldor"; any other text gives an empty list.
        if (candidates == null || string.IsNullOrEmpty(merchant) || !Enum.TryParse(merchant, out id)) return result;
        var byPrefab = new Dictionary<string, TraderDailyOfferDefinition>(StringComparer.Ordinal);
        var offers = new List<DailyTraderOfferPlanner.Offer?>();
        var keys = new List<string?>();
        foreach (var defn in candidates) {
            // Entries with no item, a cost of zero or less, or an amount of zero or less are
            // dropped.
            if (defn == null || string.IsNullOrEmpty(defn.ItemPrefabId) || defn.CostPerUnit <= 0 || defn.Amount <= 0) continue;
            // When two definitions share a prefab, the first in catalog order wins, so each prefab
            // id maps to exactly one definition in byPrefab.
            if (byPrefab.ContainsKey(defn.ItemPrefabId)) continue;
            byPrefab.Add(defn.ItemPrefabId, defn);
            offers.Add(new DailyTraderOfferPlanner.Offer(defn.ItemPrefabId, defn.CostPerUnit, 1, defn.Amount, defn.RequiredGlobalKey));
            // Only keys that the offer needs and that hasKey confirms are passed on; with a null
            // hasKey no key counts as present.
            if (defn.RequiredGlobalKey.Length > 0 && hasKey != null && hasKey(defn.RequiredGlobalKey)) keys.Add(defn.RequiredGlobalKey);
        }
        // The world name is hashed into the seed, so the same world, day and unlocked keys give
        // the same pick of at most SelectionCount offers.
        foreach (var offer in DailyTraderOfferPlanner.Select(id, Brivovel.Core.Compatibility.BrivovelHashCompat.StableHash(world), day, keys, offers, SelectionCount))
            result.Add(byPrefab[offer.PrefabId]);
        return result;
    }
}
