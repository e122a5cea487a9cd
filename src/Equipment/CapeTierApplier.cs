/*
 * Rewrites a cape prefab's shared stats for a fractional tier between 0 and 7 and its armor class.
 * ApplyCape first runs ApplyCapeStats, which reads the class text from ResistanceUtils and
 * interpolates armor, armor per level, max durability and durability per level from that class's
 * tables. It also sets a fixed movement modifier and adjusts current durability. ApplyCape then
 * sets one class-specific stamina perk through ApplyCapePerk. Any class text other than "Heavy" or
 * "Medium" is treated as Light.
 */
using UnityEngine;

namespace Brivovel.Equipment
{
    public static class CapeTierApplier
    {
        private const float L_Move = 0.01f;
        private const float M_Move = 0.0f;
        private const float H_Move = -0.01f;

        /// <summary>
        /// Perk size starts at 0.5% and grows 0.25% per whole tier, is interpolated between whole
        /// tiers and is returned negated. Example: t = 2.5 gives a = 0.01, b = 0.0125, f = 0.5, so
        /// -0.01125. At t = 7 both ends are 0.0225, giving -0.0225.
        /// </summary>
        private static float CapePerkValue(float t)
        {
            float a = 0.005f + 0.0025f * Mathf.FloorToInt(t);
            float b = 0.005f + 0.0025f * Mathf.Min(Mathf.FloorToInt(t) + 1, 7);
            float f = t - Mathf.FloorToInt(t);
            return -Mathf.Lerp(a, b, f);
        }

        // Tier tables, indexed by tier 0..7.
        private static readonly float[] L_Armor = new float[] { 1.25f, 1.25f, 1.50f, 1.50f, 1.75f, 1.75f, 2.00f, 2.25f };
        private static readonly float[] L_ArmorPL = new float[] { 0.25f, 0.25f, 0.25f, 0.50f, 0.50f, 0.50f, 0.50f, 0.50f };
        private static readonly int[] L_Dur = new int[] { 150, 150, 175, 175, 200, 200, 225, 225 };
        private static readonly int[] L_DurPL = new int[] { 25, 25, 25, 25, 25, 25, 50, 50 };

        private static readonly float[] M_Armor = new float[] { 1.50f, 1.50f, 1.75f, 1.75f, 2.00f, 2.25f, 2.50f, 2.75f };
        private static readonly float[] M_ArmorPL = new float[] { 0.25f, 0.25f, 0.50f, 0.50f, 0.50f, 0.75f, 0.75f, 0.75f };
        private static readonly int[] M_Dur = new int[] { 200, 225, 225, 250, 250, 275, 275, 300 };
        private static readonly int[] M_DurPL = new int[] { 25, 25, 50, 50, 50, 50, 75, 75 };

        private static readonly float[] H_Armor = new float[] { 1.75f, 2.00f, 2.25f, 2.50f, 2.75f, 3.00f, 3.25f, 3.50f };
        private static readonly float[] H_ArmorPL = new float[] { 0.50f, 0.50f, 0.50f, 0.75f, 0.75f, 0.75f, 0.75f, 0.75f };
        private static readonly int[] H_Dur = new int[] { 250, 275, 300, 325, 350, 375, 400, 425 };
        private static readonly int[] H_DurPL = new int[] { 50, 50, 50, 75, 75, 75, 75, 75 };

        public static bool ApplyCapeStats(GameObject go, float statsTier, bool resetCurrentDurabilityToMax = true)
        {
            if (!go) return false;

            var item = go.GetComponent<ItemDrop>();
            if (!item || item.m_itemData == null || item.m_itemData.m_shared == null) return false;
            var sh = item.m_itemData.m_shared;
            // Only shoulder items are changed; anything else returns false without touching the
            // item.
            if (sh.m_itemType != ItemDrop.ItemData.ItemType.Shoulder) return false; // capes

            // Clamping keeps the floor index between 0 and 7, which LerpFloat and LerpInt rely on
            // to stay inside the eight-entry tables.
            float t = Mathf.Clamp(statsTier, 0f, 7f);

            // Determine armor class via ResistanceUtils
            string armorClass = ResistanceUtils.GetArmorTypeText(item.gameObject);
            if (string.IsNullOrEmpty(armorClass)) armorClass = "Light"; // fallback

            float armor = 0f, armorPL = 0f, movement = 0f;
            float dur = 0f, durPL = 0f;

            if (armorClass == "Heavy")
            {
                armor = LerpFloat(H_Armor, t);
                armorPL = LerpFloat(H_ArmorPL, t);
                dur = LerpInt(H_Dur, t);
                durPL = LerpInt(H_DurPL, t);
                movement = H_Move;
            }
            else if (armorClass == "Medium")
            {
                armor = LerpFloat(M_Armor, t);
                armorPL = LerpFloat(M_ArmorPL, t);
                dur = LerpInt(M_Dur, t);
                durPL = LerpInt(M_DurPL, t);
                movement = M_Move;
            }
            else // Light
            {
                armor = LerpFloat(L_Armor, t);
                armorPL = LerpFloat(L_ArmorPL, t);
                dur = LerpInt(L_Dur, t);
                durPL = LerpInt(L_DurPL, t);
                movement = L_Move;
            }

            // Apply
            sh.m_armor = armor;
            // Shared values are written before the durability step below so GetMaxDurability
            // reflects the new tier. With resetCurrentDurabilityToMax the cape is fully repaired;
            // otherwise its current durability is only clipped into 0..max.
            sh.m_armorPerLevel = armorPL;
            sh.m_maxDurability = dur;
            sh.m_durabilityPerLevel = durPL;
            sh.m_movementModifier = movement;

            // Durability policy
            if (resetCurrentDurabilityToMax)
                item.m_itemData.m_durability = item.m_itemData.GetMaxDurability();
            else
                item.m_itemData.m_durability = Mathf.Clamp(item.m_itemData.m_durability, 0f, item.m_itemData.GetMaxDurability());

            return true;
        }

        public static void ApplyCapePerk(ItemDrop.ItemData.SharedData shared, string typeName, float armorPerkTier)
        {
            float v = CapePerkValue(armorPerkTier); // negative (good) value

            if (typeName == "Heavy")
                shared.m_blockStaminaModifier = v;   // Block/shield stamina perk
            else if (typeName == "Medium")
                shared.m_jumpStaminaModifier = v;   // Jump stamina perk
            else
                shared.m_sneakStaminaModifier = v;   // Light -> Sneak
        }

        public static bool ApplyCape(GameObject go, float tier, bool resetCurrentDurabilityToMax = true)
        {
            // Stats and perk are applied only to a valid cape; on false nothing has been changed.
            if (!ApplyCapeStats(go, tier, resetCurrentDurabilityToMax))
                return false;

            var item = go.GetComponent<ItemDrop>();
            string typeName = ResistanceUtils.GetArmorTypeText(go);
            if (string.IsNullOrEmpty(typeName)) typeName = "Light";

            // The perk receives the raw tier argument, not the clamped value used for the stats.
            ApplyCapePerk(item.m_itemData.m_shared, typeName, tier);
            return true;
        }

        private static float LerpFloat(float[] arr, float t)
        {
            // Example with H_Armor and t = 2.5: a = 2, b = 3, f = 0.5, halfway between 2.25 and
            // 2.50, i.e. 2.375. At t = 7, b is capped to 7 and f is 0, so the last entry is
            // returned.
            int a = Mathf.FloorToInt(t);
            int b = Mathf.Min(a + 1, arr.Length - 1);
            float f = t - a;
            return Mathf.Lerp(arr[a], arr[b], f);
        }

        private static float LerpInt(int[] arr, float t)
        {
            // Example with L_Dur and t = 1.5: halfway between 150 and 175 gives 162.5, which the
            // caller stores unrounded as the max durability.
            int a = Mathf.FloorToInt(t);
            int b = Mathf.Min(a + 1, arr.Length - 1);
            float f = t - a;
            // Lerp on int-valued floats, then keep them as float.
            return Mathf.Lerp(arr[a], arr[b], f);
        }
    }
}
