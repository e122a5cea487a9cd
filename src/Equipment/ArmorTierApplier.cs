/*
 * Rewrites a helmet, chest or legs item's shared data from tiers clamped to 0–7. ApplyStats fills
 * armor, armor per level, durability and movement from eight-entry tables chosen by armor type and
 * slot. Apply then adds slot and armor-type stamina perks and small debuffs. The type string comes
 * from ResistanceUtils.GetArmorTypeText and falls back to "Light", and the table lookups treat any
 * name other than "Heavy" or "Medium" as Light. A fractional tier interpolates between
 * neighbouring entries. The perks assign their fields while the debuffs add to them, so the
 * debuffs run last and build up if applied twice to the same shared data.
 */
using Brivovel.Equipment;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Equipment
{
    public static class ArmorTierApplier
    {

        /// <summary>
        /// Only Apply checks this flag; ApplyStats alone never applies debuffs.
        /// </summary>
        private static readonly bool ENABLE_DEBUFFS = true;

        /// <summary>
        /// Base armor tables: entry i is the value at tier i, so every table needs eight entries to
        /// cover tiers 0–7.
        /// </summary>
        private static readonly int[] L_Helm = { 1, 2, 4, 6, 8, 10, 12, 14 };
        private static readonly int[] L_Legs = { 1, 3, 5, 8, 10, 12, 14, 16 };
        private static readonly int[] L_Chest = { 1, 4, 7, 10, 12, 14, 17, 19 };

        private static readonly int[] M_Helm = { 3, 7, 11, 14, 18, 22, 26, 30 };
        private static readonly int[] M_Legs = { 4, 8, 12, 16, 20, 24, 28, 32 };
        private static readonly int[] M_Chest = { 5, 9, 14, 18, 22, 26, 31, 35 };

        private static readonly int[] H_Helm = { 5, 10, 15, 20, 26, 31, 36, 41 };
        private static readonly int[] H_Legs = { 6, 11, 17, 22, 27, 33, 38, 43 };
        private static readonly int[] H_Chest = { 7, 12, 19, 24, 30, 35, 41, 46 };

        /// <summary>
        /// Maximum-durability tables, written to m_maxDurability. The DurPL tables below go to
        /// m_durabilityPerLevel, and both are indexed by the same tier.
        /// </summary>
        private static readonly int[] L_Dur_Helm = { 100, 150, 200, 250, 300, 350, 400, 450 };
        private static readonly int[] L_Dur_Legs = { 200, 275, 350, 425, 500, 575, 650, 725 };
        private static readonly int[] L_Dur_Chest = { 300, 400, 500, 600, 700, 800, 900, 1000 };

        private static readonly int[] L_DurPL_Helm = { 50, 60, 70, 80, 90, 100, 110, 120 };
        private static readonly int[] L_DurPL_Legs = { 75, 90, 105, 120, 135, 150, 165, 180 };
        private static readonly int[] L_DurPL_Chest = { 100, 120, 140, 160, 180, 200, 220, 240 };

        private static readonly int[] M_Dur_Helm = { 125, 200, 250, 300, 375, 450, 500, 550 };
        private static readonly int[] M_Dur_Legs = { 250, 350, 450, 525, 625, 725, 800, 900 };
        private static readonly int[] M_Dur_Chest = { 375, 500, 625, 750, 875, 1000, 1125, 1250 };

        private static readonly int[] M_DurPL_Helm = { 63, 75, 88, 100, 113, 125, 138, 150 };
        private static readonly int[] M_DurPL_Legs = { 94, 113, 131, 150, 169, 188, 206, 225 };
        private static readonly int[] M_DurPL_Chest = { 125, 150, 175, 200, 225, 250, 275, 300 };

        private static readonly int[] H_Dur_Helm = { 150, 250, 325, 400, 475, 550, 650, 725 };
        private static readonly int[] H_Dur_Legs = { 325, 450, 550, 675, 800, 925, 1050, 1150 };
        private static readonly int[] H_Dur_Chest = { 475, 650, 800, 950, 1125, 1275, 1450, 1600 };

        private static readonly int[] H_DurPL_Helm = { 80, 96, 112, 128, 144, 160, 176, 192 };
        private static readonly int[] H_DurPL_Legs = { 120, 144, 168, 192, 216, 240, 264, 288 };
        private static readonly int[] H_DurPL_Chest = { 160, 192, 224, 256, 288, 320, 352, 384 };

        /// <summary>
        /// Armor gained per item level, set by slot only and not by armor type.
        /// </summary>
        private const float APL_Helmet = 1f;
        private const float APL_Legs = 2f;
        private const float APL_Chest = 3f;

        /// <summary>
        /// Base movement modifier at tier 0. GetMovement raises it by up to MOVE_ADJUST at tier 7.
        /// </summary>
        private const float MOVE_L_Helmet = 0.01f;
        private const float MOVE_L_Legs = -0f;
        private const float MOVE_L_Chest = -0.01f;

        private const float MOVE_M_Helmet = -0.02f;
        private const float MOVE_M_Legs = -0.03f;
        private const float MOVE_M_Chest = -0.04f;

        private const float MOVE_H_Helmet = -0.05f;
        private const float MOVE_H_Legs = -0.06f;
        private const float MOVE_H_Chest = -0.07f;

        private const float MOVE_ADJUST = 0.02f;

        /// <summary>
        /// Returns false, changing nothing, for a null object, a missing ItemDrop or shared data,
        /// or a slot other than helmet, chest or legs. The armor, durability and movement fields
        /// are overwritten, not added to, so repeated calls give the same stats.
        /// </summary>
        public static bool ApplyStats(GameObject go, float statsTier, bool resetCurrentDurabilityToMax = true)
        {
            if (go == null) return false;

            var drop = go.GetComponent<ItemDrop>();
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) return false;

            var shared = drop.m_itemData.m_shared;
            var slot = shared.m_itemType;

            if (slot != ItemDrop.ItemData.ItemType.Helmet &&
                slot != ItemDrop.ItemData.ItemType.Chest &&
                slot != ItemDrop.ItemData.ItemType.Legs)
                return false;

            // Tiers above 7 use the last table entry and negative tiers use the first.
            float t = Mathf.Clamp(statsTier, 0f, 7f);
            string typeName = ResistanceUtils.GetArmorTypeText(go);
            if (string.IsNullOrEmpty(typeName)) typeName = "Light";

            shared.m_armor = GetArmorValue(typeName, slot, t);
            shared.m_armorPerLevel = GetAPL(slot);

            GetDurability(typeName, slot, t, out float maxDur, out float durPL);
            shared.m_maxDurability = maxDur;
            shared.m_durabilityPerLevel = durPL;

            shared.m_movementModifier = GetMovement(typeName, slot, t);

            // Resetting makes the item fully repaired; otherwise the current durability is kept
            // but pulled into [0, GetMaxDurability()], since the new maximum may be lower.
            if (resetCurrentDurabilityToMax)
                drop.m_itemData.m_durability = drop.m_itemData.GetMaxDurability();
            else
                drop.m_itemData.m_durability = Mathf.Clamp(drop.m_itemData.m_durability, 0f, drop.m_itemData.GetMaxDurability());

            return true;
        }

        /// <summary>
        /// Sets one stamina modifier chosen by slot to -(0.03 + 0.01·t); for example t = 7 gives
        /// -0.10. Any other slot leaves the data unchanged.
        /// </summary>
        public static void ApplyItemTypePerk(ItemDrop.ItemData.SharedData shared, ItemDrop.ItemData.ItemType slot, float itemPerkTier)
        {
            float t = Mathf.Clamp(itemPerkTier, 0f, 7f);
            // MOVE_L_Helmet (0.01) also serves as the per-tier step here, so changing that
            // constant changes this perk too.
            float val = -(0.03f + (MOVE_L_Helmet * t));

            if (slot == ItemDrop.ItemData.ItemType.Helmet) shared.m_sneakStaminaModifier = val;
            else if (slot == ItemDrop.ItemData.ItemType.Chest) shared.m_attackStaminaModifier = val;
            else if (slot == ItemDrop.ItemData.ItemType.Legs) shared.m_runStaminaModifier = val;
        }

        public static void ApplyArmorTypePerk(ItemDrop.ItemData.SharedData shared, string typeName, ItemDrop.ItemData.ItemType slot, float armorPerkTier)
        {
            float t = Mathf.Clamp(armorPerkTier, 0f, 7f);

            // Light armor gets an eitr regen bonus instead of a stamina one. Helmet at t = 0 gives
            // 0.4 − 0.35 = 0.05, and at t = 7 it gives 0.4. Any slot that is not helmet or legs
            // uses the 0.6 base.
            if (typeName == "Light")
            {
                float v = 0f;
                if (slot == ItemDrop.ItemData.ItemType.Helmet) v = 0.4f - (0.05f * (7f - t));
                else if (slot == ItemDrop.ItemData.ItemType.Legs) v = 0.5f - (0.05f * (7f - t));
                else v = 0.6f - (0.05f * (7f - t));

                shared.m_eitrRegenModifier = Mathf.Clamp01(v);
                return;
            }

            float val;
            // Tier 0 has its own values. From tier 1 the formula applies, so helmet goes from
            // -0.005 at t = 0 to -0.015 at t = 1 and -0.045 at t = 7. A t between 0 and 1 makes
            // adj negative: helmet at 0.5 gives -0.0125.
            if (t == 0f)
            {
                if (slot == ItemDrop.ItemData.ItemType.Helmet) val = -0.005f;
                else if (slot == ItemDrop.ItemData.ItemType.Legs) val = -0.015f;
                else val = -0.03f;
            }
            else
            {
                float adj = (t - 1f);
                if (slot == ItemDrop.ItemData.ItemType.Helmet) val = -(0.015f + (0.005f * adj));
                else if (slot == ItemDrop.ItemData.ItemType.Legs) val = -(0.035f + (0.01f * adj));
                else val = -(0.05f + (0.01f * adj));
            }

            // Any type name other than Medium or Heavy reaching here sets nothing.
            if (typeName == "Medium") shared.m_dodgeStaminaModifier = val;
            else if (typeName == "Heavy") shared.m_blockStaminaModifier = val;
        }

        public static bool Apply(
            GameObject go,
            float statsTier,
            float itemPerkTier,
            float armorPerkTier,
            bool applyItemPerks = true,
            bool applyArmorPerks = true,
            bool resetCurrentDurabilityToMax = true)
        {
            // Once ApplyStats succeeds, the ItemDrop and its shared data are known to be non-null,
            // so the lookups below need no further checks.
            if (!ApplyStats(go, statsTier, resetCurrentDurabilityToMax)) return false;

            var drop = go.GetComponent<ItemDrop>();
            var shared = drop.m_itemData.m_shared;
            var slot = shared.m_itemType;

            // The type name is read again with the same "Light" fallback so the perks match the
            // tables ApplyStats used.
            string typeName = ResistanceUtils.GetArmorTypeText(go);
            if (string.IsNullOrEmpty(typeName)) typeName = "Light";
            if (applyItemPerks) ApplyItemTypePerk(shared, slot, itemPerkTier);
            if (applyArmorPerks) ApplyArmorTypePerk(shared, typeName, slot, armorPerkTier);



            // Debuffs run after the perks because they add to fields the perks assign. For
            // example, Medium legs get their dodge stamina set by the armor perk and then raised
            // by the legs debuff. Running them first would erase the debuff. The unclamped
            // statsTier is passed; ApplyDebuffs clamps it itself.
            if (ENABLE_DEBUFFS)
                ApplyDebuffs(shared, typeName, slot, statsTier);

            return true;
        }

        /// <summary>
        /// Adds one small amount to one stamina modifier chosen by armor type and to one chosen by
        /// slot. Because it adds rather than assigns, each call stacks on the previous ones. Heavy
        /// chest pieces add to jump stamina twice.
        /// </summary>
        public static void ApplyDebuffs(ItemDrop.ItemData.SharedData s, string typeName, ItemDrop.ItemData.ItemType slot, float tier)
        {
            // 3% at tier 0 → 6% at tier 7
            float baseAdd = Mathf.Lerp(0.03f, 0.06f, Mathf.Clamp01(tier / 7f));


            // The scaled range is 0.00375 at tier 0 to 0.0075 at tier 7; tier 3.5 gives 0.045 / 8
            // = 0.005625.
            float finalAdd = baseAdd * (1f / 8f);

            switch (typeName)
            {
                case "Light": s.m_blockStaminaModifier += finalAdd; break;
                case "Medium": s.m_swimStaminaModifier += finalAdd; break;
                case "Heavy": s.m_jumpStaminaModifier += finalAdd; break;
            }

            switch (slot)
            {
                case ItemDrop.ItemData.ItemType.Helmet: s.m_runStaminaModifier += finalAdd; break;
                case ItemDrop.ItemData.ItemType.Chest: s.m_jumpStaminaModifier += finalAdd; break;
                case ItemDrop.ItemData.ItemType.Legs: s.m_dodgeStaminaModifier += finalAdd; break;
            }
        }

        /// <summary>
        /// Interpolates between the entries around the tier, then truncates toward zero. Medium
        /// chest at 2.5 gives Lerp(14, 18, 0.5) = 16. Light helmet at 0.5 gives 1.5, which becomes
        /// 1.
        /// </summary>
        private static int GetArmorValue(string typeName, ItemDrop.ItemData.ItemType slot, float tier)
        {
            int[] tbl = GetArmorTable(typeName, slot);
            int floor = Mathf.FloorToInt(tier);
            // At tier 7 the next index would be 8, past the end, so it is held at 7 and the last
            // entry is returned unchanged.
            int ceil = Mathf.Min(floor + 1, tbl.Length - 1);
            float lerp = tier - floor;
            return (int)Mathf.Lerp(tbl[floor], tbl[ceil], lerp);
        }

        /// <summary>
        /// Interpolates as GetArmorValue does but rounds to the nearest whole number. Heavy legs at
        /// 1.5 give Lerp(450, 550, 0.5) = 500 maximum and Lerp(144, 168, 0.5) = 156 per level.
        /// </summary>
        private static void GetDurability(string typeName, ItemDrop.ItemData.ItemType slot, float tier, out float maxDur, out float durPL)
        {
            int[] maxTbl = GetDurabilityTable(typeName, slot);
            int[] plTbl = GetDurabilityPerLevelTable(typeName, slot);

            int floor = Mathf.FloorToInt(tier);
            int ceil = Mathf.Min(floor + 1, maxTbl.Length - 1);
            float lerp = tier - floor;

            maxDur = Mathf.RoundToInt(Mathf.Lerp(maxTbl[floor], maxTbl[ceil], lerp));
            durPL = Mathf.RoundToInt(Mathf.Lerp(plTbl[floor], plTbl[ceil], lerp));
        }

        /// <summary>
        /// Unknown type names fall through to the Light tables, and any slot not matched as helmet
        /// or legs gets the chest table.
        /// </summary>
        public static int[] GetArmorTable(string typeName, ItemDrop.ItemData.ItemType slot)
        {
            if (typeName == "Heavy")
            {
                if (slot == ItemDrop.ItemData.ItemType.Helmet) return H_Helm;
                if (slot == ItemDrop.ItemData.ItemType.Legs) return H_Legs;
                return H_Chest;
            }
            if (typeName == "Medium")
            {
                if (slot == ItemDrop.ItemData.ItemType.Helmet) return M_Helm;
                if (slot == ItemDrop.ItemData.ItemType.Legs) return M_Legs;
                return M_Chest;
            }
            if (slot == ItemDrop.ItemData.ItemType.Helmet) return L_Helm;
            if (slot == ItemDrop.ItemData.ItemType.Legs) return L_Legs;
            return L_Chest;
        }

        private static int[] GetDurabilityTable(string typeName, ItemDrop.ItemData.ItemType slot)
        {
            if (typeName == "Heavy")
            {
                if (slot == ItemDrop.ItemData.ItemType.Helmet) return H_Dur_Helm;
                if (slot == ItemDrop.ItemData.ItemType.Legs) return H_Dur_Legs;
                return H_Dur_Chest;
            }
            if (typeName == "Medium")
            {
                if (slot == ItemDrop.ItemData.ItemType.Helmet) return M_Dur_Helm;
                if (slot == ItemDrop.ItemData.ItemType.Legs) return M_Dur_Legs;
                return M_Dur_Chest;
            }
            if (slot == ItemDrop.ItemData.ItemType.Helmet) return L_Dur_Helm;
            if (slot == ItemDrop.ItemData.ItemType.Legs) return L_Dur_Legs;
            return L_Dur_Chest;
        }

        private static int[] GetDurabilityPerLevelTable(string typeName, ItemDrop.ItemData.ItemType slot)
        {
            if (typeName == "Heavy")
            {
                if (slot == ItemDrop.ItemData.ItemType.Helmet) return H_DurPL_Helm;
                if (slot == ItemDrop.ItemData.ItemType.Legs) return H_DurPL_Legs;
                return H_DurPL_Chest;
            }
            if (typeName == "Medium")
            {
                if (slot == ItemDrop.ItemData.ItemType.Helmet) return M_DurPL_Helm;
                if (slot == ItemDrop.ItemData.ItemType.Legs) return M_DurPL_Legs;
                return M_DurPL_Chest;
            }
            if (slot == ItemDrop.ItemData.ItemType.Helmet) return L_DurPL_Helm;
            if (slot == ItemDrop.ItemData.ItemType.Legs) return L_DurPL_Legs;
            return L_DurPL_Chest;
        }

        private static float GetAPL(ItemDrop.ItemData.ItemType slot)
        {
            if (slot == ItemDrop.ItemData.ItemType.Helmet) return APL_Helmet;
            if (slot == ItemDrop.ItemData.ItemType.Legs) return APL_Legs;
            return APL_Chest;
        }

        /// <summary>
        /// Adds MOVE_ADJUST scaled by t/7 to the base value for type and slot, then rounds to two
        /// decimals. Heavy chest gives -0.07 at t = 0, -0.06 at t = 3.5 and -0.05 at t = 7.
        /// </summary>
        private static float GetMovement(string typeName, ItemDrop.ItemData.ItemType slot, float tier)
        {
            float t = Mathf.Clamp(tier, 0f, 7f);
            float baseVal;

            if (typeName == "Heavy")
            {
                if (slot == ItemDrop.ItemData.ItemType.Helmet) baseVal = MOVE_H_Helmet;
                else if (slot == ItemDrop.ItemData.ItemType.Legs) baseVal = MOVE_H_Legs;
                else baseVal = MOVE_H_Chest;
            }
            else if (typeName == "Medium")
            {
                if (slot == ItemDrop.ItemData.ItemType.Helmet) baseVal = MOVE_M_Helmet;
                else if (slot == ItemDrop.ItemData.ItemType.Legs) baseVal = MOVE_M_Legs;
                else baseVal = MOVE_M_Chest;
            }
            else
            {
                if (slot == ItemDrop.ItemData.ItemType.Helmet) baseVal = MOVE_L_Helmet;
                else if (slot == ItemDrop.ItemData.ItemType.Legs) baseVal = MOVE_L_Legs;
                else baseVal = MOVE_L_Chest;
            }

            float val = baseVal + (MOVE_ADJUST * (t / 7f));
            val = Mathf.Round(val * 100f) / 100f;
            return val;
        }
    }

    /// <summary>
    /// Holds the three tiers Apply takes, each clamped to 0–7 by the constructor. The fields are
    /// public, so values set directly skip that clamp.
    /// </summary>
    public struct TierTriple
    {
        public float StatsTier;
        public float ItemPerkTier;
        public float ArmorPerkTier;

        public TierTriple(float stats, float item, float armor)
        {
            StatsTier = Mathf.Clamp(stats, 0f, 7f);
            ItemPerkTier = Mathf.Clamp(item, 0f, 7f);
            ArmorPerkTier = Mathf.Clamp(armor, 0f, 7f);
        }
    }
}
