/*
 * Writes tier-derived stats and perks into an item's SharedData. Apply first writes base stats
 * from WeaponConfigScaling.GetConfig, called without a prefab name, so per-prefab overrides are
 * not consulted. It then applies the skill perk and the subtype perk, each behind its own flag,
 * and finally the handling profile for crossbows and frost magic weapons. Apply returns false only
 * when the object or its item data is missing.
 */
using UnityEngine;
using Brivovel.Core.Diagnostics;
using static Brivovel.Equipment.WeaponUtils;

namespace Brivovel.Equipment;

/// <summary>
/// Aplikuje skalowanie tieru + perki skilla + perki subtype do prefabu/instancji.
/// </summary>
public static class WeaponTierApplier
{
    /// <summary>
    /// Apply values to ItemData.SharedData (instance).
    /// Uses WeaponConfigScaling as the single source of truth for skill baseline stats.
    /// </summary>
    public static bool Apply(GameObject go, int statsTier, int skillPerkTier, int subtypePerkTier, Skills.SkillType skill, WeaponUtils.WeaponSubtype subtype, bool twoHanded = false, bool applyStats = true, bool applySkillPerks = true, bool applySubtypePerks = true, bool resetCurrentDurabilityToMax = true)
    {
        // A null object is rejected without logging, while a missing ItemDrop is logged.
        if (go == null) return false;

        var item = go.GetComponent<ItemDrop>();
        if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null)
        {
            ModLog.Warning($"WeaponTierApplier: {go.name} has no ItemDrop/SharedData.");
            return false;
        }

        var data = item.m_itemData;
        var shared = data.m_shared;
        // ---------- BASE STATS ----------
        if (applyStats)
        {
            var cfg = WeaponConfigScaling.GetConfig(skill, statsTier, twoHanded);

            if (cfg != null)
            {
                shared.m_weight = cfg.WeightBase;
                shared.m_scaleWeightByQuality = 0f;

                // The int casts truncate, so a fractional value from the config, such as 187.5,
                // becomes 187.
                shared.m_maxDurability = (int)cfg.DurabilityBase;
                shared.m_durabilityPerLevel = (int)cfg.DurabilityPerTier;

                shared.m_backstabBonus = cfg.BackstabBase;
                shared.m_attackForce = cfg.ForceBase;
                shared.m_movementModifier = cfg.MoveBase;
                // Runs after the max-durability fields are written: current durability is either
                // refilled to the max or kept but clamped into 0..max.
                if (resetCurrentDurabilityToMax)
                    data.m_durability = data.GetMaxDurability();
                else
                    data.m_durability = Mathf.Clamp(data.m_durability, 0f, data.GetMaxDurability());
            }
        }
        if (applySkillPerks)
        {
            // ---------- SKILL PERKS ----------
            WeaponUtils.ApplySkillPerk(skill, shared, skillPerkTier, twoHanded);
        }

        // ---------- OPTIONAL SUBTYPE PERKS ----------
        if (applySubtypePerks)
        {
            WeaponUtils.ApplySubtypePerk(subtype, shared, subtypePerkTier);
        }

        // Runs regardless of the three apply flags and always uses statsTier.
        ApplyHandlingProfile(shared, skill, statsTier);
        return true;
    }

    private static void ApplyHandlingProfile(ItemDrop.ItemData.SharedData shared, Skills.SkillType skill, int tier)
    {
        if (shared == null) return;

        if (skill == Skills.SkillType.Crossbows)
        {
            ApplyCrossbowReload(shared.m_attack, tier);
            ApplyCrossbowReload(shared.m_secondaryAttack, tier);
        }

        // Frost damage must already be set on the shared data, for example by an earlier step, for
        // the accuracy change to apply.
        if ((skill == Skills.SkillType.ElementalMagic ||
             skill == Skills.SkillType.BloodMagic) &&
            shared.m_damages.m_frost > 0f)
        {
            ApplyFrostAccuracy(shared.m_attack, tier);
            ApplyFrostAccuracy(shared.m_secondaryAttack, tier);
        }
    }

    private static void ApplyCrossbowReload(Attack attack, int tier)
    {
        if (attack == null || !attack.m_requiresReload) return;

        // A negative tier counts as 0. Tier 0 gives 4, clamped to 3.75; tier 5 gives 3.25; tier 7
        // gives 2.95; tier 9 and above reach the 2.75 floor.
        float targetReload = Mathf.Clamp(4f - Mathf.Max(0, tier) * 0.15f, 2.75f, 3.75f);
        // Only shortens the reload or fills an unset one (≤ 0); an existing reload already at or
        // below the target is left alone.
        if (attack.m_reloadTime <= 0f || attack.m_reloadTime > targetReload)
            attack.m_reloadTime = targetReload;
    }

    private static void ApplyFrostAccuracy(Attack attack, int tier)
    {
        if (attack == null || attack.m_attackProjectile == null) return;

        // Tier 0 gives 7, clamped to 6, with a max of 9. Tier 3 gives 5.05 and 8.05. Tier 8 gives
        // 1.8, clamped to 2, with a max of 5.
        float targetMin = Mathf.Clamp(7f - Mathf.Max(0, tier) * 0.65f, 2f, 6f);
        float targetMax = Mathf.Clamp(targetMin + 3f, 4f, 10f);

        // Each accuracy field is only lowered, or filled in when it is unset (≤ 0), and is never
        // raised.
        if (attack.m_projectileAccuracy <= 0f || attack.m_projectileAccuracy > targetMin)
            attack.m_projectileAccuracy = targetMin;

        if (attack.m_projectileAccuracyMin <= 0f || attack.m_projectileAccuracyMin > targetMax)
            attack.m_projectileAccuracyMin = targetMax;

        attack.m_skillAccuracy = true;
    }
    
    /// <summary>
    /// prefabName is only checked for being non-empty; it is not passed on, so it plays no part in
    /// the stats.
    /// </summary>
    public static bool Apply(string prefabName, GameObject go, WeaponTierTriple triple, bool twoHanded = false, bool applyStats = true, bool applySkillPerks = true, bool applySubtypePerks = true, bool resetCurrentDurabilityToMax = true)
    {
        if (string.IsNullOrEmpty(prefabName) || go == null)
            return false;
        return Apply(go, triple.StatsTier, triple.SkillPerkTier, triple.SubtypePerkTier, triple.Skill, triple.Subtype, twoHanded, applyStats, applySkillPerks, applySubtypePerks, resetCurrentDurabilityToMax);
    }
    
}
