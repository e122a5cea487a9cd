using System;
using BepInEx.Configuration;
using UnityEngine;
using static ItemDrop.ItemData;

namespace Brivovel.Equipment
{
    // =========================================================================
    // EquipmentTierPredictor — reverse-inference of NON-base tiers
    // =========================================================================
    //
    // Prefabs the authoritative map does not cover are still classified by
    // comparing their vanilla stats against the tier tables, so a replacement
    // prefab that reuses the same data structure is also managed.
    //
    // ARMOR is matched against the armor table for its inferred armor type.
    // WEAPONS are scored against the scaling config of every tier for their
    // skill. SHIELDS are matched by block power per shield archetype.
    //
    // A match is accepted only when the best reading is close enough and
    // clearly better than the runner-up; ambiguous readings are rejected.
    // The found tier is used for all three tier slots.
    internal static class EquipmentTierPredictor
    {
        // Armor type inference from SharedData: positive eitr regen means
        // Light; stamina/movement penalties or high armor mean Heavy or
        // Medium; everything else falls back to Light.
        internal static ResistanceUtils.ArmorType InferArmorType(SharedData s)
        {
            if (s == null) return ResistanceUtils.ArmorType.Unknown;
            // Eitr regen is checked first, so a piece with positive eitr regen is Light even with
            // 30 armor or a movement penalty.
            if (s.m_eitrRegenModifier > 0.01f) return ResistanceUtils.ArmorType.Light;
            // Heavy is tested before Medium because any value that passes a Heavy threshold also
            // passes the Medium one: -0.06 movement is below -0.03, and 25 armor is above 10. The
            // -0.001 margins keep float noise around zero from counting as a penalty.
            if (s.m_blockStaminaModifier < -0.001f || s.m_movementModifier <= -0.06f || s.m_armor >= 25f) return ResistanceUtils.ArmorType.Heavy;
            if (s.m_dodgeStaminaModifier < -0.001f || s.m_movementModifier <= -0.03f || s.m_armor >= 10f) return ResistanceUtils.ArmorType.Medium;
            return ResistanceUtils.ArmorType.Light;
        }

        /// <summary>
        /// armorType is Unknown only when there is no shared data. After that it keeps the inferred
        /// type even when the table lookup throws or the match is rejected.
        /// </summary>
        internal static bool TryPredictArmor(GameObject go, out TierTriple triple, out ResistanceUtils.ArmorType armorType)
        {
            triple = default;
            armorType = ResistanceUtils.ArmorType.Unknown;
            var itemDrop = go != null ? go.GetComponent<ItemDrop>() : null;
            var shared = itemDrop != null && itemDrop.m_itemData != null ? itemDrop.m_itemData.m_shared : null;
            if (shared == null) return false;
            armorType = InferArmorType(shared);
            string typeKey = armorType.ToString();
            int[] table;
            try { table = ArmorTierApplier.GetArmorTable(typeKey, shared.m_itemType); }
            catch { return false; }
            // A single-entry table is rejected. With no runner-up, secondDist would stay at
            // MaxValue and the gap check would always pass.
            if (table == null || table.Length < 2) return false;

            // Find the index whose table armor is numerically nearest the
            // prefab's vanilla armor, with a relative-distance gap check so
            // an adjacent-tier reading is not accepted.
            float best = 0f;
            float bestDist = float.MaxValue;
            float secondDist = float.MaxValue;
            for (int i = 0; i < table.Length; i++)
            {
                // Small floor on the denominator: low-tier armor has small
                // bases where +/-1 Armor would otherwise weigh too much.
                float denom = Mathf.Max(3f, table[i]);
                // Example: a table value of 2 with prefab armor 3 gives 1 / 3 ≈ 0.33 instead of
                // 0.5. A table value of 20 with armor 22 gives 2 / 20 = 0.1.
                float dist = Mathf.Abs(shared.m_armor - table[i]) / denom;
                if (dist < bestDist) { secondDist = bestDist; bestDist = dist; best = i; }
                else if (dist < secondDist) secondDist = dist;
            }
            // Accept only within 35% of the best entry and at least 0.04 ahead of the runner-up.
            // An exact tie puts the equal distance into secondDist, so the gap is 0 and the
            // reading is rejected.
            if (bestDist > 0.35f || (secondDist - bestDist) < 0.04f) return false;
            // best holds a table index, so the tier is the position of the matching entry in the
            // table.
            triple = new TierTriple(best, best, best);
            return true;
        }

        // Scores the prefab's weight, durability, attack force and movement
        // modifier against every tier of its skill's scaling config and
        // accepts the best tier only when it clearly beats the runner-up.
        internal static bool TryPredictWeapon(GameObject go, out WeaponTierTriple triple)
        {
            triple = default;
            var itemDrop = go != null ? go.GetComponent<ItemDrop>() : null;
            var shared = itemDrop != null && itemDrop.m_itemData != null ? itemDrop.m_itemData.m_shared : null;
            if (shared == null || shared.m_skillType == Skills.SkillType.None) return false;
            if (!WeaponConfigScaling.HasScaling(shared.m_skillType)) return false;

            // Two-handed archetypes use their own scaling configs, so the
            // comparison is made against the matching branch.
            bool isTwoHanded = TwoHandedDefenseApplier.TryGetArchetype(go.name, out _);
            // If no tier has a config, bestScore stays at MaxValue and the 0.55 limit rejects the
            // item.
            float bestScore = float.MaxValue;
            float secondScore = float.MaxValue;
            int bestTier = 0;
            for (int tier = 0; tier <= 7; tier++)
            {
                var cfg = WeaponConfigScaling.GetConfig(shared.m_skillType, tier, isTwoHanded, null);
                if (cfg == null) continue;
                float s = 0f;
                // The weights 0.25, 0.30, 0.30 and 0.15 sum to 1. The Max floors stop small bases
                // from inflating the relative error. Example: a base weight of 2 with weight 2.4
                // adds 0.4 / 2 * 0.25 = 0.05.
                s += Mathf.Abs(shared.m_weight - cfg.WeightBase) / Mathf.Max(1f, cfg.WeightBase) * 0.25f;
                s += Mathf.Abs(shared.m_maxDurability - cfg.DurabilityBase) / Mathf.Max(100f, cfg.DurabilityBase) * 0.30f;
                s += Mathf.Abs(shared.m_attackForce - cfg.ForceBase) / Mathf.Max(10f, cfg.ForceBase) * 0.30f;
                // Movement modifiers are small fractions, so the raw difference is multiplied by 3
                // instead of divided. A 0.05 difference adds 0.05 * 3 * 0.15 = 0.0225.
                s += Mathf.Abs(shared.m_movementModifier - cfg.MoveBase) * 3f * 0.15f;
                // The strict comparisons keep the lowest tier on a tie. The tied score then
                // becomes the runner-up, so a tie fails the 0.025 gap.
                if (s < bestScore) { secondScore = bestScore; bestScore = s; bestTier = tier; }
                else if (s < secondScore) secondScore = s;
            }
            if (bestScore > 0.55f || (secondScore - bestScore) < 0.025f) return false;
            // The subtype is always None for a predicted weapon.
            triple = new WeaponTierTriple(bestTier, bestTier, bestTier, shared.m_skillType, WeaponUtils.WeaponSubtype.None);
            return true;
        }

        // Same pattern as TryPredictWeapon, using the block power expected
        // for the shield's archetype at each half-tier step, with an
        // explicit gap so ambiguous readings are rejected.
        internal static bool TryPredictShield(GameObject go, out ShieldTierData data)
        {
            data = default;
            var itemDrop = go != null ? go.GetComponent<ItemDrop>() : null;
            var shared = itemDrop != null && itemDrop.m_itemData != null ? itemDrop.m_itemData.m_shared : null;
            if (shared == null || shared.m_itemType != ItemDrop.ItemData.ItemType.Shield) return false;

            // Buckler is tested first, so a name containing both "Buckler" and "Tower" counts as a
            // buckler. Names with none of the three words are Round.
            var archetype = go.name.IndexOf("Buckler", StringComparison.OrdinalIgnoreCase) >= 0
                ? ShieldArchetype.Buckler
                : (go.name.IndexOf("Tower", StringComparison.OrdinalIgnoreCase) >= 0 || go.name.IndexOf("Square", StringComparison.OrdinalIgnoreCase) >= 0
                    ? ShieldArchetype.Tower
                    : ShieldArchetype.Round);
            float bestScore = float.MaxValue;
            float secondScore = float.MaxValue;
            float bestTier = 0f;
            // There are fifteen steps, 0 through 7 in 0.5 increments. bestTier keeps the half
            // value, for example 3.5.
            for (int step = 0; step <= 14; step++)
            {
                float tier = step * 0.5f;
                // Example: a Round shield at tier 3 expects 8 + 18.5 * 3 = 63.5 block power, and
                // at tier 3.5 it expects 72.75.
                float expectedBlock = archetype == ShieldArchetype.Buckler
                    ? 5f + (11.3f * tier)
                    : archetype == ShieldArchetype.Tower ? 12f + (20f * tier) : 8f + (18.5f * tier);
                // The floor of 10 keeps low expectations from magnifying small differences; a tier
                // 0 buckler expects only 5.
                float s = Mathf.Abs(shared.m_blockPower - expectedBlock) / Mathf.Max(10f, expectedBlock);
                if (s < bestScore) { secondScore = bestScore; bestScore = s; bestTier = tier; }
                else if (s < secondScore) secondScore = s;
            }
            // Example: a Round shield with 68 block power scores 4.75 / 72.75 ≈ 0.065 at 3.5 and
            // 4.5 / 63.5 ≈ 0.071 at 3. The 0.006 gap is under 0.02, so the reading is rejected.
            if (bestScore > 0.30f || (secondScore - bestScore) < 0.02f) return false;
            data = new ShieldTierData(bestTier, archetype);

            return true;
        }
    }
}
