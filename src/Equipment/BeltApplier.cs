/*
 * Rewrites a belt prefab's shared item data from a BeltDefinition. The result is a four-quality
 * utility item with the definition's armor, durability, weight and movement values, plus a factory
 * status effect for non-special belts.
 */
using UnityEngine;

namespace Brivovel.Equipment
{
    public static class BeltApplier
    {
        /// <summary>
        /// Returns false and changes nothing if the object, definition, ItemDrop or item data is
        /// missing; otherwise returns true.
        /// </summary>
        internal static bool ApplyBelt(GameObject go, BeltDefinition definition, bool resetCurrentDurability = true)
        {
            if (go == null || definition == null) return false;
            var itemDrop = go.GetComponent<ItemDrop>();
            if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null) return false;

            var shared = itemDrop.m_itemData.m_shared;
            // Localization tokens are built from the lowercased id; BeltIron_bal yields
            // $tag_beltiron_bal and $tag_beltiron_bal_description.
            var prefabName = definition.PrefabId.ToLowerInvariant();

            shared.m_name = "$tag_" + prefabName;
            shared.m_description = "$tag_" + prefabName + "_description";
            shared.m_itemType = ItemDrop.ItemData.ItemType.Utility;
            shared.m_maxQuality = 4;

            shared.m_armor = definition.ArmorQ1;
            shared.m_armorPerLevel = definition.ArmorPerQuality;
            shared.m_maxDurability = definition.DurabilityQ1;
            shared.m_durabilityPerLevel = definition.DurabilityPerQuality;

            shared.m_useDurability = true;
            shared.m_useDurabilityDrain = 1;
            shared.m_canBeReparied = true;
            shared.m_weight = definition.Weight;
            shared.m_scaleWeightByQuality = 0;
            shared.m_movementModifier = definition.MovementModifier;
            shared.m_swimStaminaModifier = 0;
            shared.m_runStaminaModifier = 0;
            shared.m_dodgeStaminaModifier = 0;

            if (definition.IsSpecial)
            {
            }
            else
            {
                var statusEffect = BeltStatusFactory.Get(definition.PrefabId);
                // A null factory result leaves the prefab's existing equip status effect in place.
                if (statusEffect != null)
                    shared.m_equipStatusEffect = statusEffect;
            }

            // With reset on, current durability becomes the new base maximum. Passing false keeps
            // the old value, which may be above or below that maximum.
            if (resetCurrentDurability)
                itemDrop.m_itemData.m_durability = shared.m_maxDurability;

            return true;
        }
    }
}
