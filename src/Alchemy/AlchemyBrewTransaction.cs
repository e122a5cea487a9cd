/*
 * Turns a resolved alchemy mix into an inventory change. It checks that the output fits, trims
 * reagent amounts to the smallest that still resolve to the same formula, removes the inputs and
 * adds one output item. TryCommit and GetConsumptionPreview plan the same way:
 * TryMinimizeReagentConsumption, then BuildConsumption, so the preview shows what a commit would
 * take for the same inputs. Removal runs entry by entry after each input is snapshotted. If a
 * removal comes up short or the output can't be added, removed amounts are dropped on the ground
 * at the player rather than put back into the inventory.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Brivovel.Alchemy
{
    /// <summary>
    /// One chosen inventory item and how many of it; PrefabId is empty when either the item or its
    /// drop prefab is missing.
    /// </summary>
    internal sealed class AlchemySelection
    {
        internal ItemDrop.ItemData Item;
        internal int Quantity = 0;
        internal string PrefabId => Item != null && Item.m_dropPrefab != null ? Item.m_dropPrefab.name : String.Empty;
        internal void Clear() { Item = null; Quantity = 0; }
    }

    internal static class AlchemyBrewTransaction
    {
        /// <summary>
        /// One inventory item to remove: Amount is the total after merging duplicates, Snapshot is
        /// a copy taken before removal for refunds, and ActuallyConsumed is the measured drop in
        /// the stack.
        /// </summary>
        private sealed class ConsumptionEntry
        {
            internal ItemDrop.ItemData Item;
            internal ItemDrop.ItemData Snapshot;
            internal int Amount;
            internal int ActuallyConsumed;
        }

        /// <summary>
        /// Side-effect-free pre-check with a user-facing reason: fails on a failed mix, no
        /// inventory, an output prefab missing from ObjectDB or lacking ItemDrop, or no room for
        /// one output item; input availability is not checked here.
        /// </summary>
        internal static bool CanAcceptOutput(Player player, AlchemyMixResult result, out string reason)
        {
            reason = String.Empty;
            if (result == null || !result.Success || String.IsNullOrEmpty(result.PreparedPrefab))
            {
                reason = result != null && !String.IsNullOrEmpty(result.FailureReason) ? result.FailureReason : "Choose valid ingredients to brew.";
                return false;
            }
            if (player == null || player.GetInventory() == null)
            {
                reason = "No player inventory is available.";
                return false;
            }

            // A missing ObjectDB instance is treated the same as an unknown prefab.
            GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(result.PreparedPrefab) : null;
            if (prefab == null || prefab.GetComponent<ItemDrop>() == null)
            {
                reason = "Prepared output is unavailable.";
                return false;
            }
            if (!player.GetInventory().CanAddItem(prefab, 1))
            {
                reason = "Inventory is full. Free a slot before brewing.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every check that can fail without side effects runs before anything is removed; once
        /// removal starts, each failure path refunds through Rollback before returning false.
        /// </summary>
        internal static bool TryCommit(Player player, AlchemySelection baseSelection, AlchemySelection catalystSelection, IList<AlchemySelection> reagents, AlchemyMixResult result, out string message)
        {
            message = String.Empty;
            if (player == null || player.GetInventory() == null)
            {
                message = "No player inventory is available.";
                return false;
            }
            if (result == null || !result.Success || String.IsNullOrEmpty(result.PreparedPrefab))
            {
                message = result != null && !String.IsNullOrEmpty(result.FailureReason) ? result.FailureReason : "I can't seem to mix those.";
                return false;
            }

            Inventory inventory = player.GetInventory();
            List<AlchemySelection> plannedReagents;
            // The minimized copy, not the caller's reagent list, decides what is removed; the
            // caller's selections keep their quantities.
            if (!TryMinimizeReagentConsumption(player, baseSelection, catalystSelection, reagents, result, out plannedReagents))
            {
                message = "Alchemy mixture changed before brewing. Please select the ingredients again.";
                return false;
            }

            List<ConsumptionEntry> consumption = BuildConsumption(baseSelection, catalystSelection, plannedReagents);
            // Validation uses merged amounts, so an item picked as both base and reagent must hold
            // enough for both.
            if (!ValidateConsumption(inventory, consumption))
            {
                message = "One or more selected alchemy inputs are no longer available.";
                return false;
            }

            GameObject outputPrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(result.PreparedPrefab) : null;
            if (outputPrefab == null || outputPrefab.GetComponent<ItemDrop>() == null)
            {
                message = "Prepared output prefab is missing: " + result.PreparedPrefab;
                return false;
            }
            // Room is checked against the inventory as it is now, before any inputs are removed.
            if (!inventory.CanAddItem(outputPrefab, 1))
            {
                message = "Inventory is full.";
                return false;
            }

            // Snapshots are cloned before any removal, so a refund still has the item's data even
            // after its whole stack is gone; each snapshot's stack is set to the planned amount.
            for (int i = 0; i < consumption.Count; i++)
            {
                ConsumptionEntry entry = consumption[i];
                entry.Snapshot = entry.Item.Clone();
                entry.Snapshot.m_stack = entry.Amount;
            }

            for (int i = 0; i < consumption.Count; i++)
            {
                ConsumptionEntry entry = consumption[i];
                int before = entry.Item.m_stack;
                bool removedAll = inventory.RemoveItem(entry.Item, entry.Amount);
                // An item no longer in the inventory counts as zero remaining, whatever its
                // m_stack says. Example: stack 5, amount 3, 2 left, so 3 consumed and the check
                // passes.
                int remainingStack = inventory.ContainsItem(entry.Item) ? entry.Item.m_stack : 0;
                entry.ActuallyConsumed = Mathf.Clamp(before - remainingStack, 0, before);
                if (!removedAll || entry.ActuallyConsumed != entry.Amount)
                {
                    // i + 1 includes the current entry, which may have been partly removed before
                    // the mismatch was seen.
                    Rollback(player, inventory, consumption, i + 1);
                    message = "Alchemy inventory changed unexpectedly; removed ingredients were refunded on the ground.";
                    return false;
                }
            }

            // Adding can still fail after CanAddItem passed; then every entry, all fully removed
            // by now, is refunded.
            if (!inventory.AddItem(outputPrefab, 1))
            {
                Rollback(player, inventory, consumption, consumption.Count);
                message = "Prepared mixture could not be added to inventory; consumed inputs were restored.";
                return false;
            }

            message = String.IsNullOrEmpty(result.DisplayName)
                ? "Prepared mixture created."
                : result.DisplayName + " created.";
            return true;
        }

        /// <summary>
        /// Returns an empty string when planning fails. Otherwise it returns a rich-text block of
        /// localized names with merged amounts, so an item used as both base and reagent appears
        /// once with the summed count. It does not check that the inventory still holds the items.
        /// </summary>
        internal static string GetConsumptionPreview(Player player, AlchemySelection baseSelection, AlchemySelection catalystSelection, IList<AlchemySelection> reagents, AlchemyMixResult result)
        {
            List<AlchemySelection> plannedReagents;
            if (!TryMinimizeReagentConsumption(player, baseSelection, catalystSelection, reagents, result, out plannedReagents)) return String.Empty;

            List<ConsumptionEntry> consumption = BuildConsumption(baseSelection, catalystSelection, plannedReagents);
            StringBuilder builder = new StringBuilder();
            builder.Append("\n\n<color=#D6B85C>Consumed on brew:</color>\n");
            for (int i = 0; i < consumption.Count; i++)
            {
                if (i > 0) builder.Append(", ");
                ItemDrop.ItemData item = consumption[i].Item;
                string name = item != null && item.m_shared != null ? item.m_shared.m_name : "Item";
                if (Localization.instance != null) name = Localization.instance.Localize(name);
                builder.Append(name).Append(" x").Append(consumption[i].Amount);
            }
            builder.Append('\n');
            return builder.ToString();
        }

        /// <summary>
        /// Greedy trimming from the last reagent to the first. For each one it tries quantities
        /// from 0 upward and keeps the first that still gives the same formula id and prefab, or
        /// restores the original. Example: quantities [2,3], where 0 of the second fails and 1
        /// passes, become [2,1]; then the first is tried at 0 and 1 with the second already at 1.
        /// </summary>
        private static bool TryMinimizeReagentConsumption(
            Player player,
            AlchemySelection baseSelection,
            AlchemySelection catalystSelection,
            IList<AlchemySelection> reagents,
            AlchemyMixResult expected,
            out List<AlchemySelection> planned)
        {
            planned = null;
            // A result without a FormulaId can't be matched against, so planning fails.
            if (player == null || expected == null || !expected.Success || String.IsNullOrEmpty(expected.FormulaId) || String.IsNullOrEmpty(expected.PreparedPrefab) || reagents == null)
                return false;

            // Null entries become empty selections instead of being dropped, so positions match
            // the caller's list.
            List<AlchemySelection> working = new List<AlchemySelection>(reagents.Count);
            for (int i = 0; i < reagents.Count; i++)
            {
                AlchemySelection source = reagents[i];
                working.Add(new AlchemySelection
                {
                    Item = source != null ? source.Item : null,
                    Quantity = source != null ? source.Quantity : 0
                });
            }

            for (int i = working.Count - 1; i >= 0; i--)
            {
                AlchemySelection selection = working[i];
                if (selection.Item == null || selection.Quantity <= 0) continue;

                int originalQuantity = selection.Quantity;
                bool reduced = false;
                for (int candidateQuantity = 0; candidateQuantity < originalQuantity; candidateQuantity++)
                {
                    selection.Quantity = candidateQuantity;
                    AlchemyMixResult candidate = AlchemyFormulaResolver.Resolve(player, baseSelection, catalystSelection, working);
                    if (IsSameRecipe(expected, candidate))
                    {
                        reduced = true;
                        break;
                    }
                }

                if (!reduced)
                    selection.Quantity = originalQuantity;
            }

            // Re-resolving also covers the case where no trim succeeded, since the untouched input
            // was never resolved in the loop.
            AlchemyMixResult final = AlchemyFormulaResolver.Resolve(player, baseSelection, catalystSelection, working);
            if (!IsSameRecipe(expected, final)) return false;
            planned = working;
            return true;
        }

        /// <summary>
        /// Only the candidate's Success is checked; the expected result's Success is left to
        /// callers, which check it before planning.
        /// </summary>
        private static bool IsSameRecipe(AlchemyMixResult expected, AlchemyMixResult candidate)
        {
            return expected != null && candidate != null && candidate.Success &&
                   String.Equals(expected.FormulaId, candidate.FormulaId, StringComparison.Ordinal) &&
                   String.Equals(expected.PreparedPrefab, candidate.PreparedPrefab, StringComparison.Ordinal);
        }

        /// <summary>
        /// Base and catalyst always count as one unit each, whatever their Quantity field holds.
        /// </summary>
        private static List<ConsumptionEntry> BuildConsumption(AlchemySelection baseSelection, AlchemySelection catalystSelection, IList<AlchemySelection> reagents)
        {
            List<ConsumptionEntry> entries = new List<ConsumptionEntry>();
            AddConsumption(entries, baseSelection != null ? baseSelection.Item : null, 1);
            AddConsumption(entries, catalystSelection != null ? catalystSelection.Item : null, 1);

            if (reagents != null)
            {
                for (int i = 0; i < reagents.Count; i++)
                {
                    AlchemySelection selection = reagents[i];
                    if (selection == null || selection.Item == null || selection.Quantity <= 0) continue;
                    AddConsumption(entries, selection.Item, selection.Quantity);
                }
            }
            return entries;
        }

        /// <summary>
        /// Entries are merged when the same item reference is compared equal with ==; non-positive
        /// amounts and null items add nothing.
        /// </summary>
        private static void AddConsumption(List<ConsumptionEntry> entries, ItemDrop.ItemData item, int amount)
        {
            if (entries == null || item == null || amount <= 0) return;
            for (int i = 0; i < entries.Count; i++)
            {
                if (entries[i].Item == item)
                {
                    entries[i].Amount += amount;
                    return;
                }
            }
            entries.Add(new ConsumptionEntry { Item = item, Amount = amount });
        }

        /// <summary>
        /// An empty plan fails, so a commit always removes at least one item.
        /// </summary>
        private static bool ValidateConsumption(Inventory inventory, List<ConsumptionEntry> entries)
        {
            if (inventory == null || entries == null || entries.Count == 0) return false;
            for (int i = 0; i < entries.Count; i++)
            {
                ConsumptionEntry entry = entries[i];
                if (entry == null || entry.Item == null || entry.Amount <= 0) return false;
                if (!inventory.ContainsItem(entry.Item) || entry.Item.m_stack < entry.Amount) return false;
            }
            return true;
        }

        /// <summary>
        /// Refunds the first consumedCount entries as items dropped at the player's position, or at
        /// the origin with no player. Entries with no snapshot or nothing consumed are skipped, and
        /// only the measured ActuallyConsumed amount is returned.
        /// </summary>
        private static void Rollback(Player player, Inventory inventory, List<ConsumptionEntry> entries, int consumedCount)
        {
            if (inventory == null || entries == null) return;
            int count = Mathf.Clamp(consumedCount, 0, entries.Count);
            for (int i = 0; i < count; i++)
            {
                ConsumptionEntry entry = entries[i];
                if (entry == null || entry.Snapshot == null || entry.ActuallyConsumed <= 0) continue;
                ItemDrop.ItemData refund = entry.Snapshot.Clone();
                refund.m_stack = entry.ActuallyConsumed;
                ItemDrop.DropItem(refund, entry.ActuallyConsumed, player != null ? player.transform.position : Vector3.zero, Quaternion.identity);
            }
        }
    }
}
