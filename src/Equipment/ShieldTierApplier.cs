/*
 * Sets the balance stats of a shield prefab from its tier and archetype. Each archetype has a
 * profile, and each stat is computed as base plus per-tier slope times the tier, with per-level
 * rates copied from the profile. Apply writes the results into the prefab's shared item data and
 * then resets or clamps its current durability.
 */
using UnityEngine;
using static ItemDrop.ItemData;

namespace Brivovel.Equipment
{
    /// <summary>
    /// Authoritative shield balance layer. Overrides weight, movement, armour,
    /// block, deflection, timed-block and durability values of a shield prefab
    /// according to its tier and archetype.
    /// </summary>
    public static class ShieldTierApplier
    {
        /// <summary>
        /// Holds one archetype's coefficients. A stat is Base + PerTier * tier, and the PerLevel
        /// values are written to the matching per-level fields unchanged.
        /// </summary>
        private struct Profile
        {
            internal float WeightBase, WeightPerTier, MovementBase, MovementPerTier, EquipDuration, ArmorBase, ArmorPerTier, ArmorPerLevel, BlockBase, BlockPerTier, BlockPerLevel, DeflectionBase, DeflectionPerTier, DeflectionPerLevel, TimedBlockBase, TimedBlockPerTier, DurabilityBase, DurabilityPerTier, DurabilityPerLevel, UseDrain;
        }

        /// <summary>
        /// Round is also used for any archetype that is neither Buckler nor Tower.
        /// </summary>
        private static readonly Profile Round = new()
        {
            WeightBase = 3.0f,
            WeightPerTier = 0.22f,
            MovementBase = -0.07f,
            MovementPerTier = 0.006f,
            EquipDuration = 0.50f,
            ArmorBase = 1.0f,
            ArmorPerTier = 0.4f,
            ArmorPerLevel = 0.5f,
            BlockBase = 8.0f,
            BlockPerTier = 18.5f,
            BlockPerLevel = 7.0f,
            DeflectionBase = 20.0f,
            DeflectionPerTier = 7.0f,
            DeflectionPerLevel = 5.0f,
            TimedBlockBase = 1.2f,
            TimedBlockPerTier = 0.115f,
            DurabilityBase = 155.0f,
            DurabilityPerTier = 27.0f,
            DurabilityPerLevel = 15.0f,
            UseDrain = 1.0f
        };

        /// <summary>
        /// Bucklers have the lowest block and armour but the fastest equip and the highest
        /// timed-block base.
        /// </summary>
        private static readonly Profile Buckler = new()
        {
            WeightBase = 2.75f,
            WeightPerTier = 0.28f,
            MovementBase = -0.07f,
            MovementPerTier = 0.008f,
            EquipDuration = 0.20f,
            ArmorBase = 0.5f,
            ArmorPerTier = 0.25f,
            ArmorPerLevel = 0.25f,
            BlockBase = 5.0f,
            BlockPerTier = 11.3f,
            BlockPerLevel = 5.0f,
            DeflectionBase = 12.0f,
            DeflectionPerTier = 7.0f,
            DeflectionPerLevel = 1.0f,
            TimedBlockBase = 1.9f,
            TimedBlockPerTier = 0.12f,
            DurabilityBase = 120.0f,
            DurabilityPerTier = 23.0f,
            DurabilityPerLevel = 20.0f,
            UseDrain = 2.0f
        };

        /// <summary>
        /// Tower's timed-block values are never used, because Apply forces the Tower bonus to zero.
        /// </summary>
        private static readonly Profile Tower = new()
        {
            WeightBase = 5.0f,
            WeightPerTier = 0.42f,
            MovementBase = -0.20f,
            MovementPerTier = 0.014f,
            EquipDuration = 0.75f,
            ArmorBase = 1.5f,
            ArmorPerTier = 0.6f,
            ArmorPerLevel = 0.75f,
            BlockBase = 12.0f,
            BlockPerTier = 20.0f,
            BlockPerLevel = 9.0f,
            DeflectionBase = 60.0f,
            DeflectionPerTier = 21.0f,
            DeflectionPerLevel = 2.0f,
            TimedBlockBase = 0.0f,
            TimedBlockPerTier = 0.14f,
            DurabilityBase = 190.0f,
            DurabilityPerTier = 29.0f,
            DurabilityPerLevel = 20.0f,
            UseDrain = 1.5f
        };

        /// <summary>Patch m_shared for a shield prefab in place. Returns false if data is missing.</summary>
        public static bool Apply(GameObject go, ShieldTierData data, bool resetDurability = true)
        {
            if (go == null) return false;
            var itemDrop = go.GetComponent<ItemDrop>();
            // Returns false without changing anything when the object has no ItemDrop or its item
            // data or shared data is null.
            if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null) return false;

            var s = itemDrop.m_itemData.m_shared;
            // Non-shield items are rejected, so calling this on any other prefab changes nothing.
            if (s.m_itemType != ItemType.Shield) return false;

            // The tier is clamped again to 0..7 because ShieldTierData fields can be assigned
            // directly, bypassing the clamp in its constructor.
            float t = Mathf.Clamp(data.Tier, 0, 7);
            Profile profile = data.Archetype == ShieldArchetype.Buckler
                ? Buckler
                : (data.Archetype == ShieldArchetype.Tower ? Tower : Round);
            s.m_maxQuality = 4;

            // A worked Round tier 2 example: weight 3.0 + 0.22*2 = 3.44, block power 8 + 18.5*2 =
            // 45, and max durability 155 + 27*2 = 209.
            s.m_weight = profile.WeightBase + profile.WeightPerTier * t;
            // A scale of 0 keeps the weight the same at every quality level.
            s.m_scaleWeightByQuality = 0f;
            // Min keeps the movement modifier at or below zero. At tier 7 the shown profiles give
            // -0.028 for Round, -0.014 for Buckler and -0.102 for Tower.
            s.m_movementModifier = Mathf.Min(0, profile.MovementBase + profile.MovementPerTier * t);
            s.m_equipDuration = profile.EquipDuration;

            s.m_armor = profile.ArmorBase + profile.ArmorPerTier * t;
            s.m_armorPerLevel = profile.ArmorPerLevel;

            s.m_blockPower = profile.BlockBase + profile.BlockPerTier * t;
            s.m_blockPowerPerLevel = profile.BlockPerLevel;
            s.m_deflectionForce = profile.DeflectionBase + profile.DeflectionPerTier * t;
            s.m_deflectionForcePerLevel = profile.DeflectionPerLevel;
            // Tower always gets 0. Other archetypes get an extra 0.1, so Buckler tier 3 gives 1.9
            // + 0.12*3 + 0.1 = 2.36.
            s.m_timedBlockBonus = data.Archetype == ShieldArchetype.Tower
                ? 0.0f
                : profile.TimedBlockBase + profile.TimedBlockPerTier * t + 0.1f;

            s.m_maxDurability = profile.DurabilityBase + profile.DurabilityPerTier * t;
            // Durability gained per quality level also rises by 10 per tier: Round tier 2 gets 15
            // + 20 = 35 per level.
            s.m_durabilityPerLevel = profile.DurabilityPerLevel + 10f * t;
            s.m_useDurabilityDrain = profile.UseDrain;

            // With resetDurability true the item is fully repaired to its new maximum. Otherwise
            // the current durability is clamped into 0..max, so a lowered maximum never leaves it
            // above the cap.
            if (resetDurability)
                itemDrop.m_itemData.m_durability = itemDrop.m_itemData.GetMaxDurability();
            else
                itemDrop.m_itemData.m_durability = Mathf.Clamp(itemDrop.m_itemData.m_durability, 0f, itemDrop.m_itemData.GetMaxDurability());

            return true;
        }
    }
}
