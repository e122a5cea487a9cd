/*
 * Feeds equipment-granted bonuses into player stat calculations by scanning active status effects
 * for armor categories and adding their totals to values passed by reference. The bonus methods
 * need the Equipment feature. The hands-item effect sync is gated on Rings instead, and the flat
 * eitr bonus on Survival.
 */
using System.Collections.Generic;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using Brivovel.Status;
using UnityEngine;

namespace Brivovel.Equipment {
internal static class EquipmentStatusService {
    /// <summary>
    /// Hashed once so each regen lookup compares by hash rather than by name.
    /// </summary>
    private static readonly int HpRegenHash = BrivovelHashCompat.StableHash("HpRegen");

/// <summary>
/// Returns a new list each call, empty for a null manager or an empty category; the category must
/// match exactly.
/// </summary>
internal static List<StatusEffect> GetStatusEffectsInCategory(SEMan seMan, string category) {
    var result = new List<StatusEffect>();
    if (seMan == null || string.IsNullOrEmpty(category)) return result;
    var effects = seMan.GetStatusEffects();
    if (effects == null) return result;
    for (var i = 0; i < effects.Count; i++) {
        var effect = effects[i];
        if (effect != null && effect.m_category == category) result.Add(effect);
    }
    return result;
}

internal static void ApplyBaseFoodHealth(Player player, ref float result) {
    if (!FeatureGate.Enabled(RuntimeFeature.Equipment) || player == null) return;
    var seMan = player.GetSEMan();
    // Both the category check and the type check must pass. An ArmorHealth effect that is not
    // SE_BonusHealth adds nothing.
    if (seMan == null || !seMan.HaveStatusEffectCategory("ArmorHealth")) return;
    var effects = seMan.GetStatusEffects();
    if (effects == null) return;
    var bonus = 0f;
    for (var i = 0; i < effects.Count; i++) {
        if (effects[i] is SE_BonusHealth bonusHealth && bonusHealth.m_category == "ArmorHealth")
            bonus += bonusHealth.getHealthBonus();
    }
    result += bonus;
}

internal static void ApplyHealthRegen(SEMan seMan, ref float regenMultiplier) {
    if (!FeatureGate.Enabled(RuntimeFeature.Equipment) || seMan == null || !seMan.HaveStatusEffect(HpRegenHash)) return;
    // Adds to the multiplier rather than multiplying, so the regen bonus stacks additively with
    // other contributions.
    if (seMan.GetStatusEffect(HpRegenHash) is SE_BonusHealthRegen regen)
        regenMultiplier += regen.getHealPercent();
}

internal static void ApplyFoodStats(Player player, ref float hp, ref float stamina, ref float eitr) {
    // The Survival eitr bonus is applied before the Equipment gate, so it is added even when
    // equipment is disabled.
    if (FeatureGate.Enabled(RuntimeFeature.Survival))
        eitr += 15f;

    if (!FeatureGate.Enabled(RuntimeFeature.Equipment) || player == null) return;
    var seMan = player.GetSEMan();
    var effects = seMan?.GetStatusEffects();
    if (effects == null || effects.Count == 0) return;

    var healthBonus = 0f;
    var staminaBonus = 0f;
    var eitrBonus = 0f;
    for (var i = 0; i < effects.Count; i++) {
        var effect = effects[i];
        if (effect == null) continue;
        if (effect.m_category == "ArmorHealth") {
            if (effect is SE_BonusHealth health) healthBonus += health.getHealthBonus();
        } else if (effect.m_category == "ArmorStamina") {
            if (effect is SE_BonusStamina staminaEffect) staminaBonus += staminaEffect.GetStaminaBonus();
        } else if (effect.m_category == "ArmorEitr") {
            if (effect is SE_BonusEitr baseEitr) eitrBonus += baseEitr.GetEitrBonus();
        } else if (effect.m_category == "ArmorBaseStat" && effect is SE_BonusBaseStat baseStat) {
            healthBonus += baseStat.GetHealthBonus();
            staminaBonus += baseStat.GetStaminaBonus();
            eitrBonus += baseStat.GetEitrBonus();
        }
    }

    // Only positive totals are applied, so a net negative bonus is dropped, not subtracted. For
    // example, ArmorHealth 20 plus an ArmorBaseStat with health 10 and stamina 5 gives hp +30 and
    // stamina +5, and eitr gets nothing more.
    if (healthBonus > 0f) hp += healthBonus;
    if (staminaBonus > 0f) stamina += staminaBonus;
    if (eitrBonus > 0f) eitr += eitrBonus;
}

internal static void UpdateHandsStatusEffects(Humanoid humanoid) {
    if (!FeatureGate.Enabled(RuntimeFeature.Rings) || humanoid == null) return;

    var hands = humanoid.GetHandsItem();
    // The membership check stops the same effect being added again on repeated calls.
    if (hands != null && hands.m_shared != null && hands.m_shared.m_equipStatusEffect != null &&
        !humanoid.m_equipmentStatusEffects.Contains(hands.m_shared.m_equipStatusEffect)) {
        if (humanoid.m_seman != null)
            humanoid.m_seman.AddStatusEffect(hands.m_shared.m_equipStatusEffect);
        // The effect is recorded as applied even when there is no status manager to add it to.
        humanoid.m_equipmentStatusEffects.Add(hands.m_shared.m_equipStatusEffect);
    }
}
}
}
