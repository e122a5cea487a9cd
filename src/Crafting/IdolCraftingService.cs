/*
 * Adds a tier-dependent failure roll to crafts whose output is one of the tiered Upgrader armor or
 * weapon prefabs. BeginCraft records the stack sizes of matching items in the local player's
 * inventory and in the pending overflow deliveries. FinishCraft compares against that record to
 * count the units the craft added, rolls against the configured chance for the tier, and on
 * failure takes those units back out and shows a centered message. Callers must call BeginCraft
 * before the recipe runs and pass its state to FinishCraft afterwards; a null state makes
 * FinishCraft do nothing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Crafting
{
    internal static class IdolCraftingService
    {
        /// <summary>
        /// Pre-craft snapshot; a stack missing from BeforeStacks has a baseline of 0, so its whole
        /// size counts as newly produced.
        /// </summary>
        internal sealed class CraftState
        {
            internal Player Player;
            internal Inventory Inventory;
            internal Recipe Recipe;
            internal string OutputPrefabId;
            internal int Tier;
            /// <summary>
            /// Keyed by item object, mapping each matching stack to its size when BeginCraft ran.
            /// </summary>
            internal readonly Dictionary<ItemDrop.ItemData, int> BeforeStacks = new Dictionary<ItemDrop.ItemData, int>();
        }

        internal static CraftState BeginCraft(InventoryGui gui, Player player)
        {
            // Only crafts by the local player are tracked; every early exit returns null, which
            // FinishCraft treats as nothing to do.
            if (gui == null || player == null || player != Player.m_localPlayer) return null;

            Recipe recipe = gui.m_craftRecipe;
            ItemDrop outputItem = recipe != null ? recipe.m_item : null;
            // Empty when the recipe or its item or game object is missing, which the next check
            // rejects.
            string outputId = outputItem != null && outputItem.gameObject != null
                ? Utils.GetPrefabName(outputItem.gameObject)
                : string.Empty;

            int tier;
            // Outputs outside the tier map are not Idols and get no state; for example
            // "Upgrader3Weapon" yields tier 3.
            if (string.IsNullOrEmpty(outputId) || !TierByOutput.TryGetValue(outputId, out tier)) return null;

            Inventory inventory = player.GetInventory();
            if (inventory == null) return null;

            CraftState state = new CraftState
            {
                Player = player,
                Inventory = inventory,
                Recipe = recipe,
                OutputPrefabId = outputId,
                Tier = tier,
            };

            // Stacks of the output prefab already held count as baseline, so only growth after the
            // craft is treated as produced.
            List<ItemDrop.ItemData> items = inventory.GetAllItems();
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                if (MatchesPrefab(item, outputId)) state.BeforeStacks[item] = Mathf.Max(0, item.m_stack);
            }

            // The current craft may still be waiting for a delayed overflow
            // reconciliation. Include those stacks in the baseline so the
            // delayed materialization cannot look like a successful Idol
            // until the failure roll has been applied.
            foreach (ItemDrop.ItemData item in CraftingOverflowDeliveryService.GetPendingItems())
            {
                // Pending items share the same dictionary, so an item seen in both loops keeps the
                // pending value.
                if (MatchesPrefab(item, outputId)) state.BeforeStacks[item] = Mathf.Max(0, item.m_stack);
            }

            return state;
        }

        internal static void FinishCraft(CraftState state)
        {
            if (state == null || state.Inventory == null || string.IsNullOrEmpty(state.OutputPrefabId)) return;

            // Sum of per-stack growth since BeginCraft, covering inventory and pending stacks.
            List<ProducedStack> produced = FindProducedStacks(state);
            int producedAmount = 0;
            for (int i = 0; i < produced.Count; i++) producedAmount += produced[i].Amount;
            // No growth means the craft produced nothing, so no roll is made.
            if (producedAmount <= 0) return;

            // Local debug/nocost Idol crafts bypass the failure chance only.
            if (Brivovel.Equipment.ForgeAdminModeService.GuaranteesCraft(state.Player))
            {
                ModLog.DebugOnce(
                    "forge-admin-guaranteed-idol",
                    "Crafting",
                    "Forge of Potential: local debug/nocost Idol craft bypasses the failure roll.");
                return;
            }

            float chance = Brivovel.Equipment.ForgePotentialConfig.GetIdolCraftChance(state.Tier);
            // Random.value lies in [0, 1]; with a chance of 0.7, a roll of 0.65 succeeds and 0.8
            // fails.
            bool success = UnityEngine.Random.value < chance;
            if (success) return;

            // Walks the list backwards, so pending entries (added last by FindProducedStacks) are
            // removed before inventory stacks. Example: entries [inventory +1, pending +2] remove
            // 2 from pending, then 1 from the inventory stack.
            int remaining = producedAmount;
            for (int i = produced.Count - 1; i >= 0 && remaining > 0; i--)
            {
                ProducedStack entry = produced[i];
                int remove = Mathf.Min(remaining, entry.Amount);
                if (remove <= 0) continue;

                bool removed = entry.Pending
                    ? CraftingOverflowDeliveryService.RemovePending(entry.Item, remove)
                    : RemoveSpecificAmount(state.Inventory, entry.Item, remove);
                // Stops at the first failed removal; units removed by earlier iterations stay
                // removed and no failure message is shown.
                if (!removed)
                {
                    ModLog.ErrorOnce(
                        "idol-craft-remove-failed:" + state.OutputPrefabId,
                        "Idol crafting failure could not remove the produced output safely: " +
                        state.OutputPrefabId +
                        ". The recipe result was left intact to avoid corrupting inventory state.");
                    return;
                }
                remaining -= remove;
            }

            // Reached only when every produced unit has been taken back.
            ShowFailureMessage();
        }

        /// <summary>
        /// Uses the same tier map as BeginCraft, so it accepts exactly the outputs that get a
        /// failure roll.
        /// </summary>
        internal static bool IsIdolRecipeOutput(string prefabId)
        {
            return !string.IsNullOrEmpty(prefabId) && TierByOutput.ContainsKey(prefabId);
        }

        /// <summary>
        /// Per-stack growth over the BeginCraft baseline; a stack going from 2 to 3 contributes 1,
        /// and a shrunken stack contributes nothing. Inventory entries come before pending ones,
        /// and FinishCraft relies on that order.
        /// </summary>
        private static List<ProducedStack> FindProducedStacks(CraftState state)
        {
            List<ProducedStack> produced = new List<ProducedStack>();
            List<ItemDrop.ItemData> items = state.Inventory.GetAllItems();
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                if (!MatchesPrefab(item, state.OutputPrefabId)) continue;

                int before;
                int baseline = state.BeforeStacks.TryGetValue(item, out before) ? before : 0;
                int added = Mathf.Max(0, item.m_stack - baseline);
                if (added > 0) produced.Add(new ProducedStack { Item = item, Amount = added });
            }

            foreach (ItemDrop.ItemData item in CraftingOverflowDeliveryService.GetPendingItems())
            {
                if (!MatchesPrefab(item, state.OutputPrefabId)) continue;

                int before;
                int baseline = state.BeforeStacks.TryGetValue(item, out before) ? before : 0;
                if (item.m_stack <= baseline) continue;

                produced.Add(new ProducedStack
                {
                    Item = item,
                    Amount = item.m_stack - baseline,
                    Pending = true
                });
            }

            return produced;
        }

        /// <summary>
        /// Ordinal match on the drop prefab's name; null items and items without a drop prefab
        /// never match.
        /// </summary>
        private static bool MatchesPrefab(ItemDrop.ItemData item, string prefabId)
        {
            return item != null &&
                   item.m_dropPrefab != null &&
                   string.Equals(item.m_dropPrefab.name, prefabId, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns true when there is nothing to remove. Tries the two-argument RemoveItem first,
        /// then whole-stack RemoveItem when the amount covers the stack, and otherwise lowers
        /// m_stack directly.
        /// </summary>
        private static bool RemoveSpecificAmount(Inventory inventory, ItemDrop.ItemData item, int amount)
        {
            if (inventory == null || item == null || amount <= 0) return true;

            try
            {
                if (RemoveItemAmountMethod != null)
                {
                    RemoveItemAmountMethod.Invoke(inventory, new object[] { item, amount });
                    return true;
                }

                if (amount >= item.m_stack && RemoveItemMethod != null)
                {
                    RemoveItemMethod.Invoke(inventory, new object[] { item });
                    return true;
                }

                item.m_stack -= amount;
                if (item.m_stack <= 0)
                {
                    // A stack decremented to zero needs the one-argument RemoveItem to drop the
                    // emptied entry; without it the method reports failure.
                    if (RemoveItemMethod == null) return false;
                    RemoveItemMethod.Invoke(inventory, new object[] { item });
                }
                else if (ChangedMethod != null)
                {
                    // Partial decrement: calls the parameterless Changed, when it was found, after
                    // editing m_stack directly.
                    ChangedMethod.Invoke(inventory, null);
                }

                return true;
            }
            catch (Exception e)
            {
                ModLog.ErrorOnce(
                    "idol-craft-inventory-remove-exception",
                    "Idol crafting inventory rollback failed: " + e.GetBaseException().Message);
                return false;
            }
        }

        /// <summary>
        /// Searches every instance method of any visibility for a RemoveItem(ItemDrop.ItemData,
        /// int) overload; null if none exists.
        /// </summary>
        private static MethodInfo FindRemoveItemAmountMethod()
        {
            MethodInfo[] methods = typeof(Inventory).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < methods.Length; i++)
            {
                MethodInfo method = methods[i];
                if (!string.Equals(method.Name, "RemoveItem", StringComparison.Ordinal)) continue;
                ParameterInfo[] p = method.GetParameters();
                if (p.Length == 2 && p[0].ParameterType == typeof(ItemDrop.ItemData) && p[1].ParameterType == typeof(int)) return method;
            }
            return null;
        }

        /// <summary>
        /// Same search for the one-argument RemoveItem(ItemDrop.ItemData) overload.
        /// </summary>
        private static MethodInfo FindRemoveItemMethod()
        {
            MethodInfo[] methods = typeof(Inventory).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            for (int i = 0; i < methods.Length; i++)
            {
                MethodInfo method = methods[i];
                if (!string.Equals(method.Name, "RemoveItem", StringComparison.Ordinal)) continue;
                ParameterInfo[] p = method.GetParameters();
                if (p.Length == 1 && p[0].ParameterType == typeof(ItemDrop.ItemData)) return method;
            }
            return null;
        }

        private static Dictionary<string, int> BuildTierMap()
        {
            Dictionary<string, int> result = new Dictionary<string, int>(StringComparer.Ordinal);
            // Tiers 0 to 7 inclusive, giving 16 entries from "Upgrader0Armor" and
            // "Upgrader0Weapon" to "Upgrader7Armor" and "Upgrader7Weapon".
            for (int tier = 0; tier <= 7; tier++)
            {
                result["Upgrader" + tier + "Armor"] = tier;
                result["Upgrader" + tier + "Weapon"] = tier;
            }
            return result;
        }

        private static void ShowFailureMessage()
        {
            MessageHud hud = MessageHud.instance;
            // Passes a localization token, not literal text; nothing is shown when there is no HUD
            // instance.
            if (hud != null) hud.ShowMessage(MessageHud.MessageType.Center, "$msg_norlazo_idol_craft_failed");
        }

        private static readonly Dictionary<string, int> TierByOutput = BuildTierMap();
        /// <summary>
        /// Reflection lookups run once, when the type initialises; a null result makes
        /// RemoveSpecificAmount fall back to the next removal strategy.
        /// </summary>
        private static readonly MethodInfo RemoveItemAmountMethod = FindRemoveItemAmountMethod();
        private static readonly MethodInfo RemoveItemMethod = FindRemoveItemMethod();
        /// <summary>
        /// Parameterless Changed on Inventory, any visibility; null if it is absent.
        /// </summary>
        private static readonly MethodInfo ChangedMethod = typeof(Inventory).GetMethod("Changed", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);

        /// <summary>
        /// One source of produced units; Pending selects overflow removal over inventory removal.
        /// </summary>
        private sealed class ProducedStack
        {
            internal ItemDrop.ItemData Item;
            internal int Amount;
            internal bool Pending;
        }
    }
}
