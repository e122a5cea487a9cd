/*
 * Adds quality-based bonuses from the player's equipped items to a running stamina modifier or
 * eitr regen total. Each item contributes its own modifier scaled by QualityFraction, and only in
 * one direction: negative stamina modifiers and positive eitr regen. Items that are unmanaged,
 * utility, broken or at quality 1 add nothing.
 */
namespace Brivovel.Equipment
{
    internal static class EquipmentQualityPerkService
    {
        /// <summary>
        /// A modifier name not in the switch adds nothing. When both hand slots hold the same item
        /// object, it is counted once.
        /// </summary>
        internal static void AddStaminaModifierBonus(Player player, string modifier, ref float total)
        {
            if (player == null || string.IsNullOrEmpty(modifier)) return;

            total += StaminaDelta(player.m_helmetItem, modifier);
            total += StaminaDelta(player.m_chestItem, modifier);
            total += StaminaDelta(player.m_legItem, modifier);
            total += StaminaDelta(player.m_shoulderItem, modifier);
            total += StaminaDelta(player.m_utilityItem, modifier);
            total += StaminaDelta(player.m_rightItem, modifier);
            if (!ReferenceEquals(player.m_rightItem, player.m_leftItem))
                total += StaminaDelta(player.m_leftItem, modifier);
        }

        internal static void AddEitrRegenBonus(Player player, ref float total)
        {
            if (player == null) return;

            total += EitrDelta(player.m_helmetItem);
            total += EitrDelta(player.m_chestItem);
            total += EitrDelta(player.m_legItem);
            total += EitrDelta(player.m_shoulderItem);
            total += EitrDelta(player.m_utilityItem);
            total += EitrDelta(player.m_rightItem);
            if (!ReferenceEquals(player.m_rightItem, player.m_leftItem))
                total += EitrDelta(player.m_leftItem);
        }

        private static float StaminaDelta(ItemDrop.ItemData item, string modifier)
        {
            float q = QualityFraction(item);
            if (q <= 0f) return 0f;

            var s = item.m_shared;
            float reduction;
            switch (modifier)
            {
                case "attack": reduction = s.m_attackStaminaModifier; break;
                case "block":  reduction = s.m_blockStaminaModifier; break;
                case "dodge":  reduction = s.m_dodgeStaminaModifier; break;
                case "run":    reduction = s.m_runStaminaModifier; break;
                case "sneak":  reduction = s.m_sneakStaminaModifier; break;
                case "jump":   reduction = s.m_jumpStaminaModifier; break;
                case "swim":   reduction = s.m_swimStaminaModifier; break;
                default: return 0f;
            }
            // Example: a modifier of -0.1 with a fraction of 0.3 adds -0.03; zero or positive
            // modifiers add nothing.
            return reduction < 0f ? reduction * q : 0f;
        }

        private static float EitrDelta(ItemDrop.ItemData item)
        {
            float q = QualityFraction(item);
            if (q <= 0f) return 0f;

            float regen = item.m_shared.m_eitrRegenModifier;
            // Example: regen 0.2 with a fraction of 0.3 adds 0.06; zero or negative regen adds
            // nothing.
            return regen > 0f ? regen * q : 0f;
        }

        /// <summary>
        /// Returns zero for null items, quality 1 or lower, durability-using items at zero
        /// durability, utility items, and items whose drop prefab ID is empty or not managed. With
        /// a step factor of 0.05, quality 4 gives 3 × 0.05 = 0.15, and quality 15 is clamped to 11
        /// × 0.05 = 0.55.
        /// </summary>
        private static float QualityFraction(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null || item.m_quality <= 1 ||
                (item.m_shared.m_useDurability && item.m_durability <= 0f))
                return 0f;
            if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Utility)
                return 0f;
            string id = EquipmentRuntime.GetExactPrefabId(item.m_dropPrefab);
            if (string.IsNullOrEmpty(id) || !EquipmentItemPipeline.IsManaged(id))
                return 0f;

            // Quality 1 changes nothing; each level above one contributes the
            // configured step, up to quality twelve.
            return UnityEngine.Mathf.Clamp(item.m_quality - 1, 0, 11) * ForgePotentialConfig.GetPerkStepFactor();
        }
    }
}
