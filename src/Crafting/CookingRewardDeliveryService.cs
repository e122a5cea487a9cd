/*
 * Delivers reward items by trying the player's inventory first and dropping the rest on the
 * ground. The amount is split into stacks no larger than the item's maximum stack size. The string
 * overload looks up the prefab in ObjectDB and logs once if it is missing. The method returns
 * false for bad input, a missing prefab, or a failed drop.
 */
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Crafting;

internal static class CookingRewardDeliveryService
{
    internal static bool GiveOrDrop(Player player, GameObject prefab, int amount, Vector3 position)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null || amount <= 0) return false;
        // The stack size is at least 1, so the loop always ends. For example, an amount of 25 with
        // a maximum of 10 gives stacks of 10, 10 and 5.
        int stackSize = Mathf.Max(1, drop.m_itemData.m_shared.m_maxStackSize);
        int drops = 0;
        for (int remaining = amount; remaining > 0; drops++)
        {
            int stack = Mathf.Min(remaining, stackSize);
            ItemDrop.ItemData draft = drop.m_itemData.Clone();
            draft.m_dropPrefab = prefab;
            draft.m_stack = stack;
            remaining -= stack;
            if (player != null && CraftingOverflowDeliveryService.TryInsertBonus(player.GetInventory(), draft)) continue;
            // A draft left with no items is not dropped.
            if (draft.m_stack <= 0) continue;
            // The drops counter also counts stacks that went into the inventory, and each ground
            // stack is shifted 0.12 units to the right so stacks do not overlap.
            Vector3 dropPoint = position + Vector3.right * (0.12f * drops);
            ItemDrop dropped = ItemDrop.DropItem(draft, draft.m_stack, dropPoint, Quaternion.identity);
            // Stops at the first failed drop. Stacks already delivered stay where they are.
            if (dropped == null) { ModLog.WarningOnce("cooking-reward-delivery-failed:" + prefab.name, "[Cooking] Failed to deliver reward item: " + prefab.name + ". Check inventory/ground drops and enable diagnostics."); return false; }
        }
        return true;
    }

    internal static bool GiveOrDrop(Player player, string prefabId, int amount, Vector3 position)
    {
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefabId) : null;
        if (prefab == null) { ModLog.WarningOnce("cooking-reward-missing:" + prefabId, "[Cooking] Reward prefab unavailable: " + prefabId); return false; }
        return GiveOrDrop(player, prefab, amount, position);
    }
}
