/*
 * Edits the damage modifier list in an item's shared data using integer levels from -3 (VeryWeak)
 * to 3 (VeryResistant), where 0 means Normal. The GameObject overloads find the ItemDrop and
 * forward to the SharedData versions. SetResistance updates the first entry of a type in place or
 * appends a new one, and the bulk and floor setters build on it. LevelToModifier and
 * ModifierToLevel translate between levels and DamageModifier. Immune and other unlisted modifiers
 * read back as 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Equipment
{
    // =====================================================================
    // ItemData.SharedData.m_damageModifiers helpers
    // =====================================================================
    public static class ResistanceEditUtil
    {
        /// <summary>
        /// Returns false when the object, ItemDrop, item data or shared data is missing; otherwise
        /// it returns the SharedData overload's result.
        /// </summary>
        public static bool SetResistance(GameObject go, HitData.DamageType type, int level)
        {
            if (go == null) return false;
            var drop = go.GetComponent<ItemDrop>();
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) return false;
            return SetResistance(drop.m_itemData.m_shared, type, level);
        }

        /// <summary>
        /// Out-of-range levels saturate instead of failing, so any non-null shared data makes this
        /// return true. For example, level 7 is written as VeryResistant.
        /// </summary>
        public static bool SetResistance(ItemDrop.ItemData.SharedData shared, HitData.DamageType type, int level)
        {
            if (shared == null) return false;
            var mod = LevelToModifier(level);
            var list = shared.m_damageModifiers;
            // A null list is replaced by an empty one, so the first call on fresh data appends
            // instead of failing.
            if (list == null) { shared.m_damageModifiers = new List<HitData.DamageModPair>(); list = shared.m_damageModifiers; }
            for (int i = 0; i < list.Count; i++)
            {
                // Only the first entry of the type is changed, and any later duplicates of that
                // type keep their old modifier.
                if (list[i].m_type == type)
                {
                    var pair = list[i];
                    pair.m_modifier = mod;
                    list[i] = pair;
                    return true;
                }
            }
            list.Add(new HitData.DamageModPair { m_type = type, m_modifier = mod });
            return true;
        }

        public static bool SetResistances(GameObject go, IDictionary<HitData.DamageType, int> levelsByType, bool clearExisting = false)
        {
            if (go == null) return false;
            var drop = go.GetComponent<ItemDrop>();
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) return false;
            return SetResistances(drop.m_itemData.m_shared, levelsByType, clearExisting);
        }

        /// <summary>A null dictionary changes nothing.</summary>
        public static bool SetResistances(ItemDrop.ItemData.SharedData shared,
                                          IDictionary<HitData.DamageType, int> levelsByType,
                                          bool clearExisting = false)
        {
            if (shared == null || levelsByType == null) return false;
            // clearExisting empties the list first, so types absent from the dictionary end up
            // with no entry rather than their old level.
            if (clearExisting)
            {
                if (shared.m_damageModifiers == null) shared.m_damageModifiers = new List<HitData.DamageModPair>();
                else shared.m_damageModifiers.Clear();
            }
            bool changed = false;
            foreach (var kv in levelsByType)
            {
                // SetResistance is true for non-null data, so this returns true for any non-empty
                // dictionary. An empty dictionary returns false, even after clearExisting has
                // emptied the list.
                changed |= SetResistance(shared, kv.Key, kv.Value);
            }
            return changed;
        }

        public static bool EnsureResistanceFloor(ItemDrop.ItemData.SharedData shared,
                                                 HitData.DamageType type, int minLevel)
        {
            if (shared == null) return false;
            // The floor only ever raises a level. With current 1 and floor 2 the level becomes 2,
            // while current 3 stays and the call returns false. A missing entry counts as below
            // any floor, so even a floor of 0 adds a Normal entry. An Immune entry reads as level 0
            // but already passes any floor, so it is kept.
            minLevel = Mathf.Clamp(minLevel, -3, 3);
            // The floor was clamped above, so a floor of 5 compares and writes as 3
            // (VeryResistant).
            var current = GetResistanceLevel(shared, type);
            if (IsImmune(shared, type)) return false;
            if (!current.HasValue || current.Value < minLevel)
                return SetResistance(shared, type, minLevel);
            return false;
        }

        public static int? GetResistanceLevel(ItemDrop.ItemData.SharedData shared, HitData.DamageType type)
        {
            // Null means no entry or no list. EnsureResistanceFloor treats that differently from
            // an explicit Normal entry at level 0.
            if (shared == null || shared.m_damageModifiers == null) return null;
            for (int i = 0; i < shared.m_damageModifiers.Count; i++)
            {
                var pair = shared.m_damageModifiers[i];
                // An Immune entry yields 0 here, which is indistinguishable from Normal. That is
                // why EnsureResistanceFloor checks IsImmune separately.
                if (pair.m_type == type) return ModifierToLevel(pair.m_modifier);
            }
            return null;
        }

        public static bool RemoveResistance(ItemDrop.ItemData.SharedData shared, HitData.DamageType type)
        {
            if (shared == null || shared.m_damageModifiers == null) return false;
            for (int i = 0; i < shared.m_damageModifiers.Count; i++)
            {
                if (shared.m_damageModifiers[i].m_type == type)
                {
                    // Only the first matching entry is removed per call.
                    shared.m_damageModifiers.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Missing data makes this return silently. A null list becomes an empty one, so later
        /// reads find a list rather than null.
        /// </summary>
        public static void ClearResistances(GameObject gameObject)
        {
            if (gameObject == null) return;
            var drop = gameObject.GetComponent<ItemDrop>();
            if (drop == null || drop.m_itemData == null) return;
            var shared = drop.m_itemData.m_shared;
            if (shared == null) return;
            if (shared.m_damageModifiers == null) shared.m_damageModifiers = new List<HitData.DamageModPair>();
            else shared.m_damageModifiers.Clear();
        }

        // -3..+3 -> DamageModifier enum
        private static HitData.DamageModifier LevelToModifier(int level)
        {
            // Levels at or below -3 become VeryWeak, and levels above 2 fall through to
            // VeryResistant. No level ever produces Immune.
            if (level <= -3) return HitData.DamageModifier.VeryWeak;
            if (level == -2) return HitData.DamageModifier.Weak;
            if (level == -1) return HitData.DamageModifier.SlightlyWeak;
            if (level == 0) return HitData.DamageModifier.Normal;
            if (level == 1) return HitData.DamageModifier.SlightlyResistant;
            if (level == 2) return HitData.DamageModifier.Resistant;
            return HitData.DamageModifier.VeryResistant;
        }

        private static bool IsImmune(ItemDrop.ItemData.SharedData shared, HitData.DamageType type)
        {
            // Checks only the first entry of the type, the same entry GetResistanceLevel and
            // SetResistance use.
            if (shared.m_damageModifiers == null) return false;
            for (int i = 0; i < shared.m_damageModifiers.Count; i++)
            {
                var pair = shared.m_damageModifiers[i];
                if (pair.m_type == type)
                    return pair.m_modifier == HitData.DamageModifier.Immune;
            }
            return false;
        }

        private static int ModifierToLevel(HitData.DamageModifier mod)
        {
            switch (mod)
            {
                case HitData.DamageModifier.VeryWeak: return -3;
                case HitData.DamageModifier.Weak: return -2;
                case HitData.DamageModifier.SlightlyWeak: return -1;
                case HitData.DamageModifier.Normal: return 0;
                case HitData.DamageModifier.SlightlyResistant: return 1;
                case HitData.DamageModifier.Resistant: return 2;
                case HitData.DamageModifier.VeryResistant: return 3;
                // Immune and other unlisted modifiers read as 0, so a round trip through a level
                // turns Immune into Normal.
                default: return 0;
            }
        }
    }
}
