/*
 * Multiplies a player's melee hit on an alerted, owned, untamed enemy character by a configured
 * rear or flank bonus. After the gating checks, it compares the horizontal direction from target
 * to attacker with the target's facing.
 */
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Compatibility;
using UnityEngine;

namespace Brivovel.Features.Combat {
  /// <summary>Raises player melee damage against alerted enemies when the hit
  /// comes from behind or from the flank of the target.</summary>
  internal static class RearFlankAttackService {
    internal static void Apply(Character target, HitData hit) {
      if (CombatConfig.EnableRearFlankAttack == null || !CombatConfig.EnableRearFlankAttack.Value ||
          !FeatureGate.Enabled(RuntimeFeature.Survival) ||
          ZenCombatCompatibility.IsLoaded() ||
          target == null || hit == null || !target.IsOwner() ||
          target.IsPlayer() || target.IsTamed() || target.IsDead() ||
          hit.m_ranged || hit.m_hitType != HitData.HitType.PlayerHit || !IsMeleeSkill(hit.m_skill) ||
          hit.GetTotalDamage() <= 0f) return;
      var attacker = hit.GetAttacker() as Player;
      var ai = target.GetBaseAI();
      if (attacker == null || attacker == target || attacker.IsDead() ||
          ai == null || !ai.IsAlerted() || !BaseAI.IsEnemy(target, attacker)) return;
      Vector3 toAttacker = attacker.transform.position - target.transform.position; toAttacker.y = 0;
      float sqr = toAttacker.sqrMagnitude;
      // The limits are squared distances: only attackers between 0.4 and 8 units away horizontally
      // qualify.
      if (sqr < 0.16f || sqr > 64f) return;
      Vector3 facing = target.transform.forward; facing.y = 0;
      if (facing.sqrMagnitude < 0.01f) return;
      // The dot product is the cosine of the angle between facing and the attacker. Values of
      // -0.55 or less (about 123° or more off the front) count as rear, values up to 0.15 (about
      // 81°) count as flank, and anything further forward gets nothing.
      float dot = Vector3.Dot(facing.normalized, toAttacker / Mathf.Sqrt(sqr));
      float bonus;
      if (dot <= -0.55f) bonus = CombatConfig.RearAttackBonus != null ? CombatConfig.RearAttackBonus.Value : 0f;
      else if (dot <= 0.15f) bonus = CombatConfig.FlankAttackBonus != null ? CombatConfig.FlankAttackBonus.Value : 0f;
      else return;
      // The configured bonus is clamped to 0 to 0.5, so a value of 0.2 passes 1.2 to
      // ApplyModifier, and 0.8 is capped to 1.5.
      bonus = Mathf.Clamp(bonus, 0f, 0.50f);
      if (bonus > 0f) hit.ApplyModifier(1f + bonus);
    }

    private static bool IsMeleeSkill(Skills.SkillType skill) {
      switch (skill) {
        case Skills.SkillType.Swords: case Skills.SkillType.Knives: case Skills.SkillType.Clubs:
        case Skills.SkillType.Polearms: case Skills.SkillType.Spears: case Skills.SkillType.Axes:
        case Skills.SkillType.Unarmed: return true;
        default: return false;
      }
    }
  }
}
