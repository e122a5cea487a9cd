/*
 * Adjusts attack speed factors and stamina on battleaxe and sledge prefabs. Speed factors are
 * clamped on every call, so repeat calls leave them unchanged. Stamina cuts happen once per prefab
 * instance ID, tracked in two sets that Reset clears.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Equipment
{
    internal static class TwoHandedHandlingService
    {
        /// <summary>
        /// Holds the instance IDs whose stamina has already been cut; after Reset the next call
        /// cuts again.
        /// </summary>
        private static readonly HashSet<int> AdjustedBattleaxes = new HashSet<int>();
        private static readonly HashSet<int> AdjustedSledges = new HashSet<int>();

        internal static void Reset()
        {
            AdjustedBattleaxes.Clear();
            AdjustedSledges.Clear();
        }

        internal static void ApplyBattleaxe(GameObject prefab)
        {
            var shared = Shared(prefab);
            if (shared == null || shared.m_attack == null)
                return;
            // Raises the factors to at least 0.16 and 0.45 and keeps higher values.
            shared.m_attack.m_speedFactor = Mathf.Max(shared.m_attack.m_speedFactor, 0.16f);
            shared.m_attack.m_speedFactorRotation = Mathf.Max(shared.m_attack.m_speedFactorRotation, 0.45f);
            // Add returns true only the first time, so stamina 20 becomes 18 once and later calls
            // leave 18. A value of 1 floors at 0.
            if (AdjustedBattleaxes.Add(prefab.GetInstanceID()))
                shared.m_attack.m_attackStamina = Mathf.Max(0f, shared.m_attack.m_attackStamina - 2f);
        }

        internal static void ApplySledgeAfterConversion(GameObject prefab)
        {
            var shared = Shared(prefab);
            if (shared == null || shared.m_attack == null || shared.m_secondaryAttack == null)
                return;
            // Caps the factors at no more than 0.10 and 0.30, the opposite direction from the
            // battleaxe.
            shared.m_attack.m_speedFactor = Mathf.Min(shared.m_attack.m_speedFactor, 0.10f);
            shared.m_attack.m_speedFactorRotation = Mathf.Min(shared.m_attack.m_speedFactorRotation, 0.30f);
            if (AdjustedSledges.Add(prefab.GetInstanceID()))
            {
                // Primary stamina drops by 1 and secondary by 2, each floored at 0.
                shared.m_attack.m_attackStamina = Mathf.Max(0f, shared.m_attack.m_attackStamina - 1f);
                shared.m_secondaryAttack.m_attackStamina = Mathf.Max(0f, shared.m_secondaryAttack.m_attackStamina - 2f);
            }
        }

        private static ItemDrop.ItemData.SharedData Shared(GameObject prefab)
        {
            if (prefab == null)
                return null;
            var itemDrop = prefab.GetComponent<ItemDrop>();
            return itemDrop != null && itemDrop.m_itemData != null ? itemDrop.m_itemData.m_shared : null;
        }
    }
}
