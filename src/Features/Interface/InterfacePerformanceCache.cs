/*
 * Decides whether the crafting panel's recipe list needs rebuilding, and caches comparison stats
 * for each item. ShouldRunVanillaRecipeRebuild folds the crafting station, the no-cost state, the
 * recipe list and the inventory contents into one hash. It answers false only when that hash, the
 * panel and the tab all match the previous rebuild, and each bail-out path clears the stored hash
 * so that the next eligible call rebuilds. GetSnapshot keeps ItemComparisonSnapshot values keyed
 * by item and reuses one while the item's own hash is unchanged. Counters from both paths feed
 * BuildDiagnosticText, and Reset returns all state to its initial values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using HarmonyLib;
using Splatform;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Brivovel.Features.Interface
{
    internal static class InterfacePerformanceCache
    {
        /// <summary>
        /// Upper bound on SnapshotCache; reaching it clears the whole cache instead of evicting
        /// single entries.
        /// </summary>
        private const int MaxSnapshotEntries = 256;
        /// <summary>
        /// Hash, panel and tab from the last call that returned true after hashing; they only count
        /// as a match while _haveRecipeSignature is true.
        /// </summary>
        private static int _lastRecipeSignature;
        private static bool _haveRecipeSignature;
        private static bool _lastCraftTab;
        private static InventoryGui _lastGui;

        /// <summary>
        /// Each entry stores the item signature it was built from, so a stale entry is rebuilt
        /// instead of returned.
        /// </summary>
        private static readonly Dictionary<ItemDrop.ItemData, ItemComparisonSnapshot> SnapshotCache = new Dictionary<ItemDrop.ItemData, ItemComparisonSnapshot>();

        /// <summary>
        /// These counters are read only by BuildDiagnosticText and zeroed by Reset;
        /// _lastRecipeCount is the list size seen at the last hashed rebuild.
        /// </summary>
        private static long _recipeCalls;
        private static long _recipeRebuilds;
        private static long _recipeSkipped;
        private static int _lastRecipeCount;
        private static long _compareBuilds;
        private static long _compareHits;
        private static long _compareInvalidations;

        /// <summary>
        /// Returns true when the caller should run the full recipe rebuild, and false when nothing
        /// the hash covers has changed since the last rebuild on the same panel. Checks run in this
        /// order: cache off or no panel, then a compatibility flag, then no local player, then not
        /// on the craft tab or at an upgrade station. Each of these forces a rebuild and drops the
        /// stored hash.
        /// </summary>
        internal static bool ShouldRunVanillaRecipeRebuild(InventoryGui gui, IList<Recipe> recipes)
        {
            _recipeCalls++;
            if (gui == null || !EnabledCraftingCache())
            {
                // Dropping the hash means that once the cache applies again, the first call
                // rebuilds instead of matching a hash from before the gap.
                InvalidateRecipeSignature();
                _recipeRebuilds++;
                return true;
            }

            // With any of these compatibility flags set, the cache steps aside and every call
            // rebuilds.
            if (SeneaLUiCompatibility.IsLoaded || AzumattCompatibilityService.AaaCraftingLoaded || AzumattCompatibilityService.CraftyBoxesLoaded)
            {
                InvalidateRecipeSignature();
                _recipeRebuilds++;
                return true;
            }

            Player player = Player.m_localPlayer;
            if (player == null)
            {
                InvalidateRecipeSignature();
                _recipeRebuilds++;
                return true;
            }

            if (!gui.InCraftTab() || Crafting.UpgradeStationCraftingService.IsUpgradeStation(player.GetCurrentCraftingStation()))
            {
                InvalidateRecipeSignature();
                _recipeRebuilds++;
                return true;
            }

            // Hashing happens only after the guards, so ComputeRecipeSignature always receives a
            // non-null panel and player.
            int signature = ComputeRecipeSignature(gui, player, recipes);
            bool craftTab = gui.InCraftTab();

            // A skip needs a stored hash, the same panel instance by reference, the same tab and
            // an equal hash; a hash collision would also skip.
            if (_haveRecipeSignature && ReferenceEquals(_lastGui, gui) && _lastCraftTab == craftTab && _lastRecipeSignature == signature)
            {
                _recipeSkipped++;
                return false;
            }

            // Stores the state the caller is about to rebuild from, so the next identical call can
            // be skipped.
            _lastGui = gui;
            _lastCraftTab = craftTab;
            _lastRecipeSignature = signature;
            _haveRecipeSignature = true;
            // A null recipe list is recorded as zero for diagnostics.
            _lastRecipeCount = recipes?.Count ?? 0;
            _recipeRebuilds++;
            return true;
        }

        /// <summary>
        /// Forgets the last rebuild so the next ShouldRunVanillaRecipeRebuild call cannot skip; the
        /// counters are kept.
        /// </summary>
        internal static void InvalidateRecipeSignature()
        {
            _haveRecipeSignature = false;
            _lastGui = null;
            _lastRecipeSignature = 0;
        }

        /// <summary>
        /// Empties every snapshot, so GetSnapshot rebuilds each item on next use.
        /// </summary>
        internal static void InvalidateComparisonCache()
        {
            SnapshotCache.Clear();
            _compareInvalidations++;
        }

        /// <summary>
        /// Returns the cached snapshot when its stored signature equals the item's current one;
        /// otherwise it builds, stores and returns a fresh one. A null item or null shared data
        /// returns default, whose Signature is 0, without touching the cache.
        /// </summary>
        internal static ItemComparisonSnapshot GetSnapshot(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null)
            {
                return default;
            }

            int signature = ComputeItemSignature(item);
            if (SnapshotCache.TryGetValue(item, out ItemComparisonSnapshot cached) && cached.Signature == signature)
            {
                _compareHits++;
                return cached;
            }

            // This is reached only on a miss or a stale entry. Once 256 entries exist, the cache
            // is emptied before the insert, so it never holds more than 256.
            if (SnapshotCache.Count >= MaxSnapshotEntries)
            {
                SnapshotCache.Clear();
            }

            ItemComparisonSnapshot built = ItemComparisonSnapshot.Build(item, signature);
            SnapshotCache[item] = built;
            _compareBuilds++;
            return built;
        }

        /// <summary>
        /// Zeroes all counters and clears both the recipe hash state and the snapshot cache.
        /// </summary>
        internal static void Reset()
        {
            _lastRecipeSignature = 0;
            _haveRecipeSignature = false;
            _lastGui = null;
            _lastCraftTab = false;
            SnapshotCache.Clear();
            _recipeCalls = 0;
            _recipeRebuilds = 0;
            _recipeSkipped = 0;
            _lastRecipeCount = 0;
            _compareBuilds = 0;
            _compareHits = 0;
            _compareInvalidations = 0;
        }

        /// <summary>
        /// Writes one name=value line per counter or flag, formatting numbers with the invariant
        /// culture so the output does not vary by locale.
        /// </summary>
        internal static string BuildDiagnosticText()
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder(512);
            builder.AppendLine("NORLAZO Interface Performance");
            builder.AppendLine("RecipeUpdateCalls=" + _recipeCalls.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine("RecipeRebuilds=" + _recipeRebuilds.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine("RecipeRebuildsSkippedByCache=" + _recipeSkipped.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine("LastRecipeCount=" + _lastRecipeCount.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine("ComparisonSnapshotBuilds=" + _compareBuilds.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine("ComparisonCacheHits=" + _compareHits.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine("ComparisonInvalidations=" + _compareInvalidations.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine("ComparisonCacheEntries=" + SnapshotCache.Count.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine("SeneaLUiOwnsPresentation=" + SeneaLUiCompatibility.IsLoaded);
            builder.AppendLine("AAACraftingLoaded=" + AzumattCompatibilityService.AaaCraftingLoaded);
            builder.AppendLine("AzuCraftyBoxesLoaded=" + AzumattCompatibilityService.CraftyBoxesLoaded);
            return builder.ToString();
        }

        /// <summary>
        /// Combines values with a multiply-by-31 scheme in unchecked arithmetic, so overflow wraps
        /// instead of throwing. It covers the tab, station name and level, and the no-cost state.
        /// For each recipe it covers identity, item prefab name, resources array identity, minimum
        /// station level and the enabled flag. Inventory contents are added last, unless crafting
        /// is free.
        /// </summary>
        private static int ComputeRecipeSignature(InventoryGui gui, Player player, IList<Recipe> recipes)
        {
            int hash = 17;
            hash = unchecked(hash * 31 + (gui.InCraftTab() ? 1 : 0));

            CraftingStation station = player.GetCurrentCraftingStation();
            hash = unchecked(hash * 31 + (station != null && station.m_name != null ? station.m_name.GetStableHashCode() : 0));
            hash = unchecked(hash * 31 + (station != null ? station.GetLevel(true) : 0));

            bool noCost = player.NoCostCheat() || ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost);
            hash = unchecked(hash * 31 + (noCost ? 1 : 0));

            if (recipes != null)
            {
                hash = unchecked(hash * 31 + recipes.Count);
                for (int i = 0; i < recipes.Count; i++)
                {
                    Recipe recipe = recipes[i];
                    if (recipe == null)
                    {
                        // A null slot still shifts the hash, so moving a null within the list
                        // changes the result.
                        hash *= 31;
                        continue;
                    }

                    GameObject item = recipe.m_item != null ? recipe.m_item.gameObject : null;
                    hash = unchecked(hash * 31 + recipe.GetInstanceID());
                    hash = unchecked(hash * 31 + (item != null ? item.name.GetStableHashCode() : 0));
                    // Uses the identity hash of the array, so a new array changes the hash but
                    // edits inside the same array do not.
                    hash = unchecked(hash * 31 + (recipe.m_resources != null ? RuntimeHelpers.GetHashCode(recipe.m_resources) : 0));
                    hash = unchecked(hash * 31 + recipe.m_minStationLevel);
                    hash = unchecked(hash * 31 + (recipe.m_enabled ? 1 : 0));
                }
            }

            // Inventory is hashed only when crafting costs apply; with the no-cost cheat or global
            // key, item pickups leave the hash unchanged.
            if (!noCost)
            {
                Inventory inventory = player.GetInventory();
                List<ItemDrop.ItemData> items = inventory != null ? inventory.GetAllItems() : null;
                if (items != null)
                {
                    // Sum and XOR are both order-independent, so reordering slots gives the same
                    // hash: items hashing to 5 and 9 give sum 14 and XOR 12 in either order. Using
                    // both, plus the item count, makes it less likely that different contents
                    // coincide.
                    int additiveInventory = 0;
                    int xorInventory = 0;
                    for (int i = 0; i < items.Count; i++)
                    {
                        ItemDrop.ItemData data = items[i];
                        if (data == null || data.m_shared == null)
                        {
                            continue;
                        }

                        int itemHash = data.m_shared.m_name != null ? data.m_shared.m_name.GetStableHashCode() : 0;
                        itemHash = unchecked(itemHash * 31 + data.m_stack);
                        itemHash = unchecked(itemHash * 31 + data.m_quality);
                        itemHash = unchecked(itemHash * 31 + data.m_worldLevel);
                        additiveInventory = unchecked(additiveInventory + itemHash);
                        xorInventory ^= itemHash;
                    }

                    hash = unchecked(hash * 31 + items.Count);
                    hash = unchecked(hash * 31 + additiveInventory);
                    hash = unchecked(hash * 31 + xorInventory);
                }
            }

            return hash;
        }

        /// <summary>
        /// Hashes the fields behind the comparison stats, plus equipped state and custom data; the
        /// shared data is hashed by reference, not by content.
        /// </summary>
        private static int ComputeItemSignature(ItemDrop.ItemData item)
        {
            int hash = 17;
            hash = unchecked(hash * 31 + item.m_quality);
            hash = unchecked(hash * 31 + item.m_worldLevel);
            hash = unchecked(hash * 31 + item.m_stack);
            hash = unchecked(hash * 31 + item.m_variant);
            hash = unchecked(hash * 31 + RuntimeHelpers.GetHashCode(item.m_shared));
            // Durability counts in rounded tenths: 99.96 becomes 999.6, which rounds to 1000 and
            // matches 100.0, so changes smaller than about 0.05 may not alter the signature.
            hash = unchecked(hash * 31 + Mathf.RoundToInt(item.m_durability * 10f));
            hash = unchecked(hash * 31 + (item.m_equipped ? 1 : 0));

            if (item.m_customData != null)
            {
                hash = unchecked(hash * 31 + item.m_customData.Count);
                foreach (KeyValuePair<string, string> entry in item.m_customData)
                {
                    int entryHash = (entry.Key ?? string.Empty).GetStableHashCode();
                    entryHash = unchecked(entryHash * 31 + (entry.Value ?? string.Empty).GetStableHashCode());
                    // Entries are XORed together, so dictionary enumeration order does not affect
                    // the result.
                    hash ^= entryHash;
                }
            }

            return hash;
        }

        /// <summary>
        /// A missing config entry counts as enabled.
        /// </summary>
        private static bool EnabledCraftingCache()
        {
            return QualityOfLifeConfig.CraftingUiRefreshCache == null || QualityOfLifeConfig.CraftingUiRefreshCache.Value;
        }
    }

    /// <summary>
    /// Holds precomputed comparison stats for one item, plus the signature they were built from,
    /// which GetSnapshot checks against.
    /// </summary>
    internal struct ItemComparisonSnapshot
    {
        internal int Signature;
        internal ItemDrop.ItemData.ItemType Type;
        internal float Armor;
        internal float Damage;
        internal float Block;
        internal float Weight;
        internal float MaxDurability;
        internal float MoveModifier;
        internal int Quality;

        /// <summary>
        /// Reads each stat once from the item; with a null item or null shared data it returns an
        /// all-default snapshot, Signature included.
        /// </summary>
        internal static ItemComparisonSnapshot Build(ItemDrop.ItemData item, int signature)
        {
            ItemComparisonSnapshot snapshot = new ItemComparisonSnapshot();
            if (item == null || item.m_shared == null)
            {
                return snapshot;
            }

            snapshot.Signature = signature;
            snapshot.Type = item.m_shared.m_itemType;
            snapshot.Armor = item.GetArmor();
            // All damage types are summed into one number.
            snapshot.Damage = item.GetDamage().GetTotalDamage();
            snapshot.Block = item.GetBaseBlockPower();
            snapshot.Weight = item.GetNonStackedWeight();
            snapshot.MaxDurability = item.GetMaxDurability();
            snapshot.MoveModifier = item.m_shared.m_movementModifier;
            snapshot.Quality = item.m_quality;
            return snapshot;
        }
    }
}
