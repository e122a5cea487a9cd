/*
 * Picks each merchant's daily offers deterministically from world seed, world day and merchant,
 * and tracks how much of each offer is left for the current world day. Select filters candidates
 * by key and by duplicate prefab, sorts them, shuffles them with a seeded generator and trims the
 * list to the requested count. A separate policy decides which Hildir chests may be bought back.
 * TraderDailyStockPolicy keeps the remaining stock per merchant and prefab under a lock, and
 * Restore resets it wholesale.
 */
using System;
using System.Collections.Generic;
using Brivovel.NPC.DailyOffers;

namespace Brivovel.NPC.Services;

/// <summary>Deterministic daily selection of merchant offers.</summary>
internal static class DailyTraderOfferPlanner {
    internal static List<Offer> Select(Merchant merchant, int worldSeed, int worldDay,
        ICollection<string?>? defeatedKeys, IReadOnlyList<Offer?>? candidates, int selectionCount) {
        var resolved = new List<Offer>();
        // Null candidates or a nonpositive count give an empty list rather than throwing.
        if (candidates == null || selectionCount <= 0) return resolved;

        var obtainable = defeatedKeys == null
            ? new HashSet<string>(StringComparer.Ordinal)
            : new HashSet<string>(defeatedKeys, StringComparer.Ordinal);
        var prefabs = new HashSet<string>(StringComparer.Ordinal);
        for (int i = 0; i < candidates.Count; ++i) {
            var offer = candidates[i];
            // The first candidate for a prefab claims it before the key check, so a later
            // duplicate is skipped even when the first one was key-locked.
            if (offer == null || !prefabs.Add(offer.PrefabId)) continue;
            if (offer.RequiredWorldKey.Length > 0 && !obtainable.Contains(offer.RequiredWorldKey)) continue;
            resolved.Add(offer);
        }
        // Sorting by prefab id makes the shuffle independent of the order in which candidates
        // arrive.
        resolved.Sort((a, b) => string.CompareOrdinal(a.PrefabId, b.PrefabId));

        // The merchant's enum value is part of the seed, so merchants draw different orders on the
        // same day, and renumbering the enum changes every selection.
        uint state = Seed(worldSeed, worldDay, (int)merchant);
        // Fisher–Yates shuffle: with 5 offers, i runs from 4 down to 1 and each step swaps
        // position i with a target in 0..i. The first selectionCount entries survive the trim
        // below.
        for (int i = resolved.Count - 1; i > 0; --i) {
            uint random = Next(ref state);
            int target = (int)(random % (uint)(i + 1));
            var temporary = resolved[i]; resolved[i] = resolved[target]; resolved[target] = temporary;
        }
        if (resolved.Count > selectionCount) resolved.RemoveRange(selectionCount, resolved.Count - selectionCount);
        return resolved;
    }

    private static uint Seed(int seed, int day, int merchant) {
        uint state = unchecked((uint)seed ^ 0x9E3779B9u);
        state = (state ^ unchecked((uint)day)) * 0x85EBCA6Bu;
        state = (state ^ unchecked((uint)merchant)) * 0xC2B2AE35u;
        // A zero state would stay zero forever under Next's shifts and XORs, so it is replaced by
        // a fixed nonzero value.
        return state == 0u ? 0xA341316Cu : state;
    }

    private static uint Next(ref uint state) {
        state ^= state << 13; state ^= state >> 17; state ^= state << 5; return state;
    }

    internal sealed class Offer {
        internal readonly string PrefabId;
        internal readonly int Price;
        internal readonly int StackSize;
        internal readonly int DailyUnits;
        internal readonly string RequiredWorldKey;

        internal Offer(string prefabId, int price, int stackSize, int dailyUnits, string requiredWorldKey) {
            if (string.IsNullOrEmpty(prefabId)) throw new ArgumentException("Missing prefab ID", nameof(prefabId));
            // Any nonpositive price, stack size or daily units rejects the offer.
            if (price <= 0 || stackSize <= 0 || dailyUnits <= 0) throw new ArgumentOutOfRangeException(nameof(price));
            PrefabId=prefabId; Price=price; StackSize=stackSize; DailyUnits=dailyUnits;
            RequiredWorldKey = requiredWorldKey ?? string.Empty;
        }
    }

    internal enum Merchant { Haldor, Hildir, BogWitch }
}

internal static class HildirDuplicateChestPolicy {
    private static readonly Dictionary<string, string> HandInKeys = new(StringComparer.Ordinal) {
        {"chest_hildir1","Hildir1"}, {"chest_hildir2","Hildir2"}, {"chest_hildir3","Hildir3"}
    };
    internal static string? RequiredKey(string? prefabId) => prefabId != null && HandInKeys.TryGetValue(prefabId, out var key) ? key : null;
    internal static bool IsChest(string? prefabId) => prefabId != null && HandInKeys.ContainsKey(prefabId);
    /// <summary>
    /// All three conditions must hold: the vendor is Hildir, the first chest was returned, and the
    /// id is one of the listed chests.
    /// </summary>
    internal static bool CanBuyBack(string? prefabId, bool firstChestAlreadyReturned, bool vendorIsHildir) => vendorIsHildir && firstChestAlreadyReturned && IsChest(prefabId);
}

/// <summary>World-day-scoped remaining stock.</summary>
internal sealed class TraderDailyStockPolicy {
    private readonly object _sync = new();
    private readonly Dictionary<string, int> _remaining = new(StringComparer.Ordinal);
    private int _worldDay = int.MinValue;

    internal void Restore(int day, IDictionary<string, int>? remaining) {
        lock (_sync) {
            _remaining.Clear();
            _worldDay = day;
            if (remaining == null) return;
            foreach (var stock in remaining)
                if (!string.IsNullOrEmpty(stock.Key) && stock.Value >= 0) _remaining[stock.Key] = stock.Value;
        }
    }

    /// <summary>Atomically reserves stock.</summary>
    internal bool TryReserve(int day, string merchant, string prefabId, int amount, int dailyLimit) {
        if (string.IsNullOrEmpty(merchant) || string.IsNullOrEmpty(prefabId) || amount <= 0 || dailyLimit <= 0) return false;
        lock (_sync) {
            // Requests for any day other than the one last restored are refused, so stale
            // purchases never touch the current stock.
            if (day != _worldDay) return false;
            // Stock is keyed as merchant:prefabId. With dailyLimit 5 and no entry, reserving 2
            // stores 3; reserving 4 after that fails and 3 stays.
            var key = merchant + ":" + prefabId;
            int available;
            if (!_remaining.TryGetValue(key, out available)) available = dailyLimit;
            if (amount > available) return false;
            _remaining[key] = available - amount;
            return true;
        }
    }

    internal void Refund(int day, string merchant, string prefabId, int amount, int dailyLimit) {
        if (amount <= 0 || dailyLimit <= 0) return;
        lock (_sync) {
            if (day != _worldDay) return;
            var key = merchant + ":" + prefabId;
            int available;
            if (!_remaining.TryGetValue(key, out available)) available = dailyLimit;
            // Capped at the daily limit: with 3 left and a limit of 5, refunding 4 stores 5, not
            // 7.
            _remaining[key] = Math.Min(dailyLimit, available + amount);
        }
    }

    internal Dictionary<string, int> Snapshot() {
        // Returns a copy taken under the lock, so callers can read it while reservations continue.
        lock (_sync) return new Dictionary<string, int>(_remaining, StringComparer.Ordinal);
    }
}
