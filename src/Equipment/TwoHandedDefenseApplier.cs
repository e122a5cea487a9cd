/*
 * Sets armor, block, deflection and parry values on two-handed weapon prefabs from one of three
 * linear profiles chosen by the prefab's name. TryGetArchetype maps a name to a family. Apply
 * scales that family's profile by a tier clamped to 0–7 and writes the results over the item's
 * shared data.
 */
using System;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Equipment
{
    /// <summary>Two-handed weapon families that get defense values.</summary>
    public enum TwoHandedArchetype
    {
        Battleaxe, Sledge, THSword
    }

    public static class TwoHandedDefenseApplier
    {
        /// <summary>
        /// Each stat is Base plus PerTier times the tier. The PerLevel pairs give the per-upgrade
        /// increment in the same way.
        /// </summary>
        private struct Profile
        {
            internal float ArmorBase;
            internal float ArmorPerTier;
            internal float ArmorPerLevelBase;
            internal float ArmorPerLevelPerTier;
            internal float BlockBase;
            internal float BlockPerTier;
            internal float BlockPerLevelBase;
            internal float BlockPerLevelPerTier;
            internal float DeflectionBase;
            internal float DeflectionPerTier;
            internal float DeflectionPerLevelBase;
            internal float DeflectionPerLevelPerTier;
            internal float TimedBlockBase;
            internal float TimedBlockPerTier;
        }

        private static readonly Profile Battleaxe = new Profile
        {
            ArmorBase = 1f,
            ArmorPerTier = 0.35f,
            ArmorPerLevelBase = 0.25f,
            ArmorPerLevelPerTier = 0.05f,
            BlockBase = 24f,
            BlockPerTier = 6f,
            BlockPerLevelBase = 3f,
            BlockPerLevelPerTier = 0.35f,
            DeflectionBase = 30f,
            DeflectionPerTier = 5f,
            DeflectionPerLevelBase = 2f,
            DeflectionPerLevelPerTier = 0.25f,
            TimedBlockBase = 1.15f,
            TimedBlockPerTier = 0.05f,
        };

        private static readonly Profile Sledge = new Profile
        {
            ArmorBase = 1.25f,
            ArmorPerTier = 0.35f,
            ArmorPerLevelBase = 0.25f,
            ArmorPerLevelPerTier = 0.05f,
            BlockBase = 20f,
            BlockPerTier = 5.5f,
            BlockPerLevelBase = 3f,
            BlockPerLevelPerTier = 0.3f,
            DeflectionBase = 38f,
            DeflectionPerTier = 6f,
            DeflectionPerLevelBase = 2.5f,
            DeflectionPerLevelPerTier = 0.3f,
            TimedBlockBase = 1.05f,
            TimedBlockPerTier = 0.04f,
        };

        private static readonly Profile THSword = new Profile
        {
            ArmorBase = 0.75f,
            ArmorPerTier = 0.3f,
            ArmorPerLevelBase = 0.2f,
            ArmorPerLevelPerTier = 0.04f,
            BlockBase = 28f,
            BlockPerTier = 6f,
            BlockPerLevelBase = 3f,
            BlockPerLevelPerTier = 0.35f,
            DeflectionBase = 24f,
            DeflectionPerTier = 4f,
            DeflectionPerLevelBase = 2f,
            DeflectionPerLevelPerTier = 0.2f,
            TimedBlockBase = 1.35f,
            TimedBlockPerTier = 0.055f,
        };

        /// <summary>
        /// Checks substrings case-insensitively in a fixed order: Battleaxe, then Sledge unless
        /// "Anchor" also appears, then THSword. A name containing both Battleaxe and Sledge
        /// therefore maps to Battleaxe. With no match it returns false and leaves archetype at
        /// Battleaxe, which callers must ignore.
        /// </summary>
        public static bool TryGetArchetype(string prefabId, out TwoHandedArchetype archetype)
        {
            // A null result becomes empty, which matches none of the checks.
            var normalized = ResistanceUtils.NormalizePrefabId(prefabId) ?? string.Empty;
            if (normalized.IndexOf("Battleaxe", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                archetype = TwoHandedArchetype.Battleaxe;
                return true;
            }
            if (normalized.IndexOf("Sledge", StringComparison.OrdinalIgnoreCase) >= 0 &&
                normalized.IndexOf("Anchor", StringComparison.OrdinalIgnoreCase) < 0)
            {
                archetype = TwoHandedArchetype.Sledge;
                return true;
            }
            if (normalized.IndexOf("THSword", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                archetype = TwoHandedArchetype.THSword;
                return true;
            }
            archetype = TwoHandedArchetype.Battleaxe;
            return false;
        }

        /// <summary>
        /// Returns false without changes if the object is null, its name matches no family, or its
        /// item data is incomplete. Values are absolute, so repeat calls with the same tier give
        /// the same stats and replace any earlier block power or parry bonus.
        /// </summary>
        public static bool Apply(GameObject go, float tier)
        {
            if (go == null)
                return false;
            if (!TryGetArchetype(go.name, out var archetype))
                return false;

            var itemDrop = go.GetComponent<ItemDrop>();
            if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null)
                return false;

            var p = archetype == TwoHandedArchetype.Battleaxe ? Battleaxe :
                archetype == TwoHandedArchetype.Sledge ? Sledge : THSword;
            // For a Battleaxe at tier 4: armor is 1 + 0.35×4 = 2.4, block is 24 + 6×4 = 48, and
            // parry is 1.15 + 0.05×4 = 1.35. Tier 10 clamps to 7, giving Sledge deflection 38 +
            // 6×7 = 80. A negative tier clamps to 0 and leaves only the base values.
            var clampedTier = Mathf.Clamp(tier, 0f, 7f);
            var shared = itemDrop.m_itemData.m_shared;
            shared.m_armor = p.ArmorBase + p.ArmorPerTier * clampedTier;
            shared.m_armorPerLevel = p.ArmorPerLevelBase + p.ArmorPerLevelPerTier * clampedTier;
            shared.m_blockPower = p.BlockBase + p.BlockPerTier * clampedTier;
            shared.m_blockPowerPerLevel = p.BlockPerLevelBase + p.BlockPerLevelPerTier * clampedTier;
            shared.m_deflectionForce = p.DeflectionBase + p.DeflectionPerTier * clampedTier;
            shared.m_deflectionForcePerLevel = p.DeflectionPerLevelBase + p.DeflectionPerLevelPerTier * clampedTier;
            shared.m_timedBlockBonus = p.TimedBlockBase + p.TimedBlockPerTier * clampedTier;
            return true;
        }
    }
}
