using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Crafting
{
    /// <summary>
    /// Upgrader tokens ("Upgrader0Armor" to "Upgrader7Weapon") in equipment recipes. Apply puts
    /// the step 0 token on an upgradable armor or weapon recipe; the forge swaps it for the token
    /// of the step being crafted (ForgeUpgradeTransactionService).
    /// </summary>
    internal static class EquipmentUpgradeRequirementService
    {
        /// <summary>
        /// True for "Upgrader" followed by one digit 0-7 and "Armor" or "Weapon", compared
        /// ordinally.
        /// </summary>
        internal static bool IsUpgraderId(string prefabId)
        {
            if (string.IsNullOrEmpty(prefabId) || prefabId.Length < 9 || !prefabId.StartsWith("Upgrader", StringComparison.Ordinal)) return false;
            char tier = prefabId[8];
            if (tier < '0' || tier > '7') return false;
            string kind = prefabId.Substring(9);
            return kind == "Armor" || kind == "Weapon";
        }

        internal static bool IsUpgraderRequirement(Piece.Requirement requirement)
        {
            return requirement != null && requirement.m_resItem != null && requirement.m_resItem.gameObject != null
                && IsUpgraderId(Utils.GetPrefabName(requirement.m_resItem.gameObject));
        }

        /// <summary>
        /// Adds one step 0 token per upgrade level (none for the first craft) to the recipe of an
        /// armor piece, weapon or shield whose max quality is above 1. A recipe that already holds
        /// a token is left alone, as is a missing token item.
        /// </summary>
        internal static void Apply(Recipe recipe, GameObject item)
        {
            if (recipe == null || item == null || ObjectDB.instance == null) return;
            ItemDrop drop = item.GetComponent<ItemDrop>();
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null || drop.m_itemData.m_shared.m_maxQuality <= 1) return;
            string kind = Kind(drop.m_itemData.m_shared.m_itemType);
            if (kind == null) return;

            Piece.Requirement[] resources = recipe.m_resources ?? new Piece.Requirement[0];
            for (int i = 0; i < resources.Length; i++)
                if (IsUpgraderRequirement(resources[i])) return;

            GameObject tokenPrefab = ObjectDB.instance.GetItemPrefab("Upgrader0" + kind);
            ItemDrop token = tokenPrefab != null ? tokenPrefab.GetComponent<ItemDrop>() : null;
            if (token == null) return;

            var list = new List<Piece.Requirement>(resources);
            list.Add(new Piece.Requirement { m_resItem = token, m_amount = 0, m_amountPerLevel = 1, m_recover = false, m_upgraderResource = true });
            recipe.m_resources = list.ToArray();
        }

        private static string Kind(ItemDrop.ItemData.ItemType type)
        {
            switch (type)
            {
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Shoulder:
                    return "Armor";
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.Shield:
                    return "Weapon";
                default:
                    return null;
            }
        }
    }
}
