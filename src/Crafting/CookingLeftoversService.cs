/*
 * Grants cooking bonuses after the local player crafts food. BeginCraft takes a snapshot before
 * the craft: how many of the output item the inventory holds, which overflow items are already
 * pending, and whether a perfect meal was rolled. FinishCraft takes the same snapshot after the
 * craft and uses the difference as the number of items the craft produced. It may then swap one
 * result for its perfect version, and otherwise rolls for a bonus item once per produced item.
 * OnCookingStationSpawn gives the same bonus for items that come out of a cooking station, rolling
 * once per spawned item. TryQualifyAsFood holds the single food rule that both paths use.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Assets;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Crafting;

internal static class CookingLeftoversService
{
    /// <summary>
    /// Carries data from BeginCraft to FinishCraft, so it must be created before the craft adds
    /// items and read after it.
    /// </summary>
    internal sealed class CraftState
    {
        internal Player Player;
        internal string OutputPrefabId;
        /// <summary>
        /// Total stack count of the output prefab in the inventory before the craft, used as the
        /// baseline for the item count.
        /// </summary>
        internal int BeforeCount;
        /// <summary>
        /// Overflow items that were pending before the craft, compared by object identity. It is
        /// null rather than an empty set when nothing was pending, and it is passed unchanged to
        /// CountPending and ReplaceOnePending.
        /// </summary>
        internal HashSet<ItemDrop.ItemData> BeforePending;
        /// <summary>
        /// Decided before any item exists, so the perfect-meal outcome is fixed when the craft
        /// starts.
        /// </summary>
        internal bool PerfectRoll;
    }

    internal static CraftState BeginCraft(InventoryGui gui, Player player)
    {
        // Only the local player's crafts are tracked. Returning null makes FinishCraft do nothing.
        if (gui == null || player == null || player != Player.m_localPlayer) return null;
        Recipe recipe = gui.m_craftRecipe;
        ItemDrop output = recipe != null ? recipe.m_item : null;
        if (output == null || output.m_itemData == null || output.m_itemData.m_shared == null) return null;
        string outputId = output.gameObject != null ? output.gameObject.name : string.Empty;
        // Leftovers need a positive configured chance as well as an output that passes the food
        // rules.
        bool qualifiesForLeftovers = CookingContentConfig.EffectiveChance > 0f && QualifiesAsFood(outputId, output.m_itemData.m_shared);
        bool qualifiesForPerfect = PerfectMealService.CanRollPerfectAtCraft(outputId);
        // If neither bonus can apply, no snapshot is taken, which keeps ordinary crafts at zero
        // cost.
        if (!qualifiesForLeftovers && !qualifiesForPerfect) return null;

        IReadOnlyList<ItemDrop.ItemData> pendingBefore = CraftingOverflowDeliveryService.GetPendingItems();
        // RollPerfect is called only when a perfect meal is possible, because the && stops
        // evaluation when the first test fails.
        return new CraftState
        {
            Player = player,
            OutputPrefabId = outputId,
            BeforeCount = CountPrefab(player.GetInventory(), outputId),
            BeforePending = pendingBefore.Count > 0 ? new HashSet<ItemDrop.ItemData>(pendingBefore) : null,
            PerfectRoll = qualifiesForPerfect && PerfectMealService.RollPerfect(player, outputId),
        };
    }

    internal static void FinishCraft(CraftState state)
    {
        if (state == null || state.Player == null || string.IsNullOrEmpty(state.OutputPrefabId)) return;
        Inventory inventory = state.Player.GetInventory();
        // A lower count after the craft is clamped to 0 rather than going negative. For example, 3
        // before and 5 after gives 2.
        int inventoryProduced = Mathf.Max(0, CountPrefab(inventory, state.OutputPrefabId) - state.BeforeCount);
        int pendingProduced = CraftingOverflowDeliveryService.CountPending(state.OutputPrefabId, state.BeforePending);
        int produced = inventoryProduced + pendingProduced;
        // If the craft produced nothing, nothing is rewarded.
        if (produced <= 0) return;

        // Ground drops land one unit in front of the player and half a unit up.
        Vector3 point = state.Player.transform.position + state.Player.transform.forward + Vector3.up * 0.5f;
        // The perfect swap tries the inventory first, then the pending overflow items. Either
        // success returns before the leftovers roll, so a perfect craft never also gives
        // leftovers. If both fail, the code falls through to the leftovers roll.
        if (state.PerfectRoll)
        {
            if (ReplaceExactlyOneWithPerfect(state.Player, inventory, state.OutputPrefabId, point)) return;
            GameObject perfectPrefab = PerfectMealService.GetPerfectPrefab(state.OutputPrefabId);
            if (CraftingOverflowDeliveryService.ReplaceOnePending(state.OutputPrefabId, perfectPrefab, state.BeforePending)) return;
        }

        // The chance is checked again here because the state may have been created only for the
        // perfect roll.
        if (CookingContentConfig.EffectiveChance <= 0f) return;
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(state.OutputPrefabId) : null;
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        // The output is qualified again from its ObjectDB prefab, not from the recipe.
        if (drop == null || drop.m_itemData == null || !QualifiesAsFood(state.OutputPrefabId, drop.m_itemData.m_shared)) return;
        // For example, with 3 produced and a chance of 0.25, three separate rolls give between 0
        // and 3 rewards.
        int rewards = RollLeftovers(produced);
        if (rewards > 0) CookingRewardDeliveryService.GiveOrDrop(state.Player, "Leftovers_bal", rewards, point);
    }

    internal static void OnCookingStationSpawn(CookingStation station, string outputPrefabId, Vector3 userPoint)
    {
        // The perfect version of an item never earns leftovers.
        if (CookingContentConfig.EffectiveChance <= 0f || station == null || string.IsNullOrEmpty(outputPrefabId)) return;
        if (PerfectMealService.IsPerfectId(outputPrefabId)) return;
        // When the station has a valid network view, only its owner rolls, so a single client
        // handles each spawn.
        if (station.m_nview != null && station.m_nview.IsValid() && !station.m_nview.IsOwner()) return;
        GameObject outputPrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(outputPrefabId) : null;
        ItemDrop outputDrop = outputPrefab != null ? outputPrefab.GetComponent<ItemDrop>() : null;
        if (outputDrop == null || outputDrop.m_itemData == null || !QualifiesAsFood(outputPrefabId, outputDrop.m_itemData.m_shared)) return;
        if (RollLeftovers(1) <= 0) return;
        // The reward goes to the local player, not to any player named by the station. It is
        // placed a quarter unit above the given point.
        CookingRewardDeliveryService.GiveOrDrop(Player.m_localPlayer, "Leftovers_bal", 1, userPoint + Vector3.up * 0.25f);
    }

    internal static bool QualifiesAsFood(string prefabId, ItemDrop.ItemData.SharedData shared)
    {
        return TryQualifyAsFood(prefabId, shared, out string reason);
    }

    /// <summary>
    /// The checks run in order, and the first one that fails sets the reason. Ids that end in
    /// "_bal" are decided by catalog lookup before the drink filter runs. So a catalog id that
    /// contains "mead" still counts as food, while "RatDinner_bal" is turned away before the
    /// lookup.
    /// </summary>
    internal static bool TryQualifyAsFood(string prefabId, ItemDrop.ItemData.SharedData shared, out string reason)
    {
        if (shared == null) { reason = "missing-shared-data"; return false; }
        if (shared.m_itemType != ItemDrop.ItemData.ItemType.Consumable) { reason = "not-consumable"; return false; }
        // The item is rejected only when all three food values are zero or below.
        if (shared.m_food <= 0f && shared.m_foodStamina <= 0f && shared.m_foodEitr <= 0f) { reason = "no-food-stats"; return false; }
        if (shared.m_questItem) { reason = "quest-item"; return false; }
        string id = prefabId ?? string.Empty;
        if (PerfectMealService.IsPerfectId(id)) { reason = "perfect-meal"; return false; }
        if (string.Equals(id, "RatDinner_bal", StringComparison.Ordinal)) { reason = "rat-dinner-loop-guard"; return false; }
        if (id.EndsWith("_bal", StringComparison.Ordinal))
        {
            bool catalogFood = ContainsOrdinal(FoodList.Names, id);
            reason = catalogFood ? "norlazo-food-catalog" : "norlazo-nonfood-catalog";
            return catalogFood;
        }
        // The drink words match anywhere in the lowercased id. For example, "HoneyBrewCake"
        // contains "brew" and is rejected.
        string lower = id.ToLowerInvariant();
        if (lower.Contains("mead") || lower.Contains("wine") || lower.Contains("cider") || lower.Contains("potion") || lower.Contains("elixir") || lower.Contains("tonic") || lower.Contains("flask") || lower.Contains("draught") || lower.Contains("brew"))
        {
            reason = "drink-or-potion-identity";
            return false;
        }
        // Any other consumable that has a food value counts as food.
        reason = "semantic-food";
        return true;
    }

    /// <summary>
    /// Removes one base item and then delivers one perfect item. If that delivery fails, it gives
    /// the base item back, logs once, and returns false so the caller tries the pending path next.
    /// </summary>
    private static bool ReplaceExactlyOneWithPerfect(Player player, Inventory inventory, string baseId, Vector3 pos)
    {
        GameObject perfectPrefab = PerfectMealService.GetPerfectPrefab(baseId);
        if (perfectPrefab == null) return false;
        ItemDrop.ItemData item = FindPrefab(inventory, baseId);
        // If nothing is found or the removal fails, the inventory is left unchanged.
        if (item == null || !inventory.RemoveItem(item, 1)) return false;
        if (CookingRewardDeliveryService.GiveOrDrop(player, perfectPrefab, 1, pos)) return true;
        GameObject basePrefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(baseId) : null;
        bool rolled = CookingRewardDeliveryService.GiveOrDrop(player, basePrefab, 1, pos);
        ModLog.WarningOnce("perfect-meal-delivery-rollback:" + baseId, "[Cooking] Perfect Meal delivery failed: " + baseId + ". Normal meal compensation " + (rolled ? "delivered." : "also failed; check log/world drops."));
        return false;
    }

    /// <summary>
    /// Returns the first non-empty stack whose drop prefab name matches the id exactly.
    /// </summary>
    private static ItemDrop.ItemData FindPrefab(Inventory inventory, string id)
    {
        if (inventory == null) return null;
        List<ItemDrop.ItemData> items = inventory.GetAllItems();
        for (int i = 0; i < items.Count; i++)
        {
            ItemDrop.ItemData item = items[i];
            if (item != null && item.m_stack > 0 && item.m_dropPrefab != null && string.Equals(item.m_dropPrefab.name, id, StringComparison.Ordinal)) return item;
        }
        return null;
    }

    private static int RollLeftovers(int produced)
    {
        float chance = CookingContentConfig.EffectiveChance;
        int rewards = 0;
        // Each produced item gets its own independent roll against the chance.
        for (int i = 0; i < produced; i++) if (UnityEngine.Random.value < chance) rewards++;
        return rewards;
    }

    /// <summary>
    /// Adds up all matching stacks, counting a negative stack size as 0.
    /// </summary>
    private static int CountPrefab(Inventory inventory, string id)
    {
        if (inventory == null) return 0;
        int amount = 0;
        List<ItemDrop.ItemData> items = inventory.GetAllItems();
        for (int i = 0; i < items.Count; i++)
            if (items[i] != null && items[i].m_dropPrefab != null && string.Equals(items[i].m_dropPrefab.name, id, StringComparison.Ordinal)) amount += Mathf.Max(0, items[i].m_stack);
        return amount;
    }

    /// <summary>
    /// Linear search with exact case-sensitive matching. A null array contains nothing.
    /// </summary>
    private static bool ContainsOrdinal(string[] values, string value)
    {
        if (values == null) return false;
        for (int i = 0; i < values.Length; i++) if (string.Equals(values[i], value, StringComparison.Ordinal)) return true;
        return false;
    }
}
