/*
 * Decides, after a character is hit, whether to add a status effect based on the damage type that
 * dominates the hit. Apply runs a series of gates first, then CreateSimulatedHit works on a copy
 * of the hit. It applies difficulty scaling, backstab, stagger, resistances and armor to estimate
 * the damage that lands. TryApplyMajorityDamageDebuff rolls the per-type effect from ProcConfigs
 * and then always hands the same majority type and amount to TryApplyBleeding. The only shared
 * state is static lookup data that is set once at type initialization.
 */
using System.Collections.Generic;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features
{
    internal static class DamageConditionService
    {
        /// <summary>
        /// One row of the proc table: the minimum post-mitigation damage of the majority type, the
        /// chance before scaling, and the status effect to add.
        /// </summary>
        private sealed class DebuffProcConfig
        {
            public float DamageThreshold;
            public float BaseProcChance;
            public int StatusEffectHash;
        }

        private static readonly int BleedingStatusHash = BrivovelHashCompat.StableHash("SE_Bleeding_bal");
        private static readonly int FracturedStatusHash = BrivovelHashCompat.StableHash("SE_Fractured_bal");
        private static readonly int LaceratedStatusHash = BrivovelHashCompat.StableHash("SE_Lacerated_bal");
        private static readonly int PuncturedStatusHash = BrivovelHashCompat.StableHash("SE_Punctured_bal");

        /// <summary>
        /// Only these eight damage types can roll a debuff; any other majority type skips the proc
        /// and can at most reach the bleeding check. The Blunt, Slash and Pierce rows reuse the
        /// wound hashes that TryApplyBleeding counts.
        /// </summary>
        private static readonly Dictionary<HitData.DamageType, DebuffProcConfig> ProcConfigs =
            new Dictionary<HitData.DamageType, DebuffProcConfig>
            {
                {
                    HitData.DamageType.Fire,
                    new DebuffProcConfig
                    {
                        DamageThreshold = 12f,
                        BaseProcChance = .05f,
                        StatusEffectHash = BrivovelHashCompat.StableHash("SE_Scorched_bal")
                    }
                },
                {
                    HitData.DamageType.Frost,
                    new DebuffProcConfig
                    {
                        DamageThreshold = 12f,
                        BaseProcChance = .05f,
                        StatusEffectHash = BrivovelHashCompat.StableHash("SE_Chilled_bal")
                    }
                },
                {
                    HitData.DamageType.Poison,
                    new DebuffProcConfig
                    {
                        DamageThreshold = 10f,
                        BaseProcChance = .05f,
                        StatusEffectHash = BrivovelHashCompat.StableHash("SE_Enfeebled_bal")
                    }
                },
                {
                    HitData.DamageType.Lightning,
                    new DebuffProcConfig
                    {
                        DamageThreshold = 14f,
                        BaseProcChance = .05f,
                        StatusEffectHash = BrivovelHashCompat.StableHash("SE_StaticCharge_bal")
                    }
                },
                {
                    HitData.DamageType.Spirit,
                    new DebuffProcConfig
                    {
                        DamageThreshold = 10f,
                        BaseProcChance = .05f,
                        StatusEffectHash = BrivovelHashCompat.StableHash("SE_SoulSapped_bal")
                    }
                },
                {
                    HitData.DamageType.Blunt,
                    new DebuffProcConfig
                    {
                        DamageThreshold = 10f,
                        BaseProcChance = .05f,
                        StatusEffectHash = FracturedStatusHash
                    }
                },
                {
                    HitData.DamageType.Slash,
                    new DebuffProcConfig
                    {
                        DamageThreshold = 10f,
                        BaseProcChance = .05f,
                        StatusEffectHash = LaceratedStatusHash
                    }
                },
                {
                    HitData.DamageType.Pierce,
                    new DebuffProcConfig
                    {
                        DamageThreshold = 10f,
                        BaseProcChance = .05f,
                        StatusEffectHash = PuncturedStatusHash
                    }
                }
            };

        internal static void Apply(Character target, HitData hit)
        {
            // The whole feature is off when the compatibility check reports the other mod, when
            // the Survival feature gate is closed, or when either argument is null.
            if (PathOfValheimanCompatibility.IsPresent() || !FeatureGate.Enabled(RuntimeFeature.Survival) ||
                target == null || hit == null)
                return;

            // Only the owning client evaluates the hit, so one roll is made per hit rather than
            // one per peer.
            if (!target.IsOwner())
                return;

            // Targets that are already dead, teleporting or in a cutscene get no new effects.
            if (target.GetHealth() <= 0f || target.IsDead() || target.IsTeleporting() ||
                target.InCutscene())
                return;

            // A dodgeable hit against a target in its dodge invincibility window deals nothing, so
            // it must not proc either.
            if (hit.m_dodgeable && target.IsDodgeInvincible())
                return;

            HitData simulatedHit = CreateSimulatedHit(target, hit);
            if (simulatedHit == null)
                return;

            TryApplyMajorityDamageDebuff(target, simulatedHit);
        }

        /// <summary>
        /// Works out the damage the target would actually take, in the order the multipliers appear
        /// below, without touching the caller's hit.
        /// </summary>
        private static HitData CreateSimulatedHit(Character target, HitData originalHit)
        {
            // The copy gets its own damage values through CloneHit, so every modifier below acts
            // on the copy.
            HitData simulatedHit = CloneHit(originalHit);
            if (simulatedHit == null)
                return null;

            Character attacker = originalHit.GetAttacker();

            // Difficulty and world damage-rate scaling apply only to hits from non-player
            // attackers. A hit with no attacker is left unscaled here.
            if (attacker != null && !attacker.IsPlayer())
            {
                float difficultyScale = Game.instance.GetDifficultyDamageScalePlayer(target.transform.position);
                simulatedHit.ApplyModifier(difficultyScale);
                simulatedHit.ApplyModifier(Game.m_enemyDamageRate);
            }

            BaseAI baseAi = target.GetBaseAI();
            // The backstab bonus counts only against an unalerted AI, when the bonus exceeds 1,
            // and when more than 300 seconds have passed since the target's last backstab. Under
            // the passive-mobs global key it also requires that the AI cannot see the attacker.
            if (baseAi != null && !baseAi.IsAlerted() && simulatedHit.m_backstabBonus > 1f &&
                (Time.time - GetBackstabTime(target)) > 300f &&
                (!ZoneSystem.instance.GetGlobalKey(GlobalKeys.PassiveMobs) || !baseAi.CanSeeTarget(attacker)))
            {
                simulatedHit.ApplyModifier(simulatedHit.m_backstabBonus);
            }

            // Staggering non-player targets take double damage. For example, 8 slash becomes 16
            // and can then clear the 10 threshold.
            if (target.IsStaggering() && !target.IsPlayer())
            {
                simulatedHit.ApplyModifier(2f);
            }

            // Resistances are looked up for the weak spot the hit reports, so a weak spot can
            // change which modifier applies.
            WeakSpot weakSpot = GetWeakSpot(target, simulatedHit.m_weakSpot);
            HitData.DamageModifiers modifiers = target.GetDamageModifiers(weakSpot);
            simulatedHit.ApplyResistance(modifiers, out _);

            // Players are mitigated by their body armor. Other characters get armor only at world
            // level above 0, equal to the world level times the base enemy AC.
            if (target.IsPlayer())
            {
                simulatedHit.ApplyArmor(target.GetBodyArmor());
            }
            else if (Game.m_worldLevel > 0)
            {
                simulatedHit.ApplyArmor(Game.m_worldLevel * Game.instance.m_worldLevelEnemyBaseAC);
            }

            return simulatedHit;
        }

        /// <summary>
        /// Rolls the table debuff for the majority type. Bleeding is then checked whether or not
        /// that roll succeeded.
        /// </summary>
        private static void TryApplyMajorityDamageDebuff(Character target, HitData simulatedHit)
        {
            if (target == null || simulatedHit == null)
                return;

            SEMan seMan = target.GetSEMan();
            if (seMan == null)
                return;

            HitData.DamageType majorityType = simulatedHit.m_damage.GetMajorityDamageType(out float majorityDamage);
            
            // All four conditions must hold: the type has a row, its effect is enabled, the damage
            // reaches the threshold, and the target does not already have the effect.
            if (ProcConfigs.TryGetValue(majorityType, out DebuffProcConfig procConfig) &&
                SurvivalDebuffConfig.IsEnabled(procConfig.StatusEffectHash) &&
                majorityDamage >= procConfig.DamageThreshold &&
                !seMan.HaveStatusEffect(procConfig.StatusEffectHash))
            {
                HitData.DamageModifier modifier = target.GetDamageModifiers().GetModifier(majorityType);
                float playerMultiplier = target.IsPlayer() ? 1f : .75f;
                // Worked example: Normal resistance on a player gives 0.05 × 1 × 1 = 0.05. A
                // non-player that is Weak gives 0.05 × 1.66 × 0.75 ≈ 0.062. Immune gives 0, which
                // the check below rejects.
                float chance = procConfig.BaseProcChance * GetResistanceChanceMultiplier(modifier) * playerMultiplier;

                if (chance > 0f && Random.value <= Mathf.Clamp01(chance))
                {
                    seMan.AddStatusEffect(procConfig.StatusEffectHash, true, 0, 0f, -1);
                }
            }

            TryApplyBleeding(seMan, majorityType, majorityDamage);
        }

        /// <summary>
        /// Bleeding needs a Slash or Pierce majority of at least 12 damage. It also needs at least
        /// one wound effect already present, and the target must not be bleeding yet.
        /// </summary>
        private static void TryApplyBleeding(SEMan seMan, HitData.DamageType majorityType, float majorityDamage)
        {
            if (seMan == null || !SurvivalDebuffConfig.IsEnabled(BleedingStatusHash))
                return;

            if (majorityType != HitData.DamageType.Slash && majorityType != HitData.DamageType.Pierce)
                return;

            if (majorityDamage < 12f)
                return;

            if (seMan.HaveStatusEffect(BleedingStatusHash))
                return;

            // Each of the three wound effects adds one. The total selects the chance in
            // GetBleedChanceFromWounds.
            int woundCount = 0;
            if (seMan.HaveStatusEffect(LaceratedStatusHash))
                woundCount++;
            if (seMan.HaveStatusEffect(PuncturedStatusHash))
                woundCount++;
            if (seMan.HaveStatusEffect(FracturedStatusHash))
                woundCount++;

            if (woundCount <= 0)
                return;

            float chance = GetBleedChanceFromWounds(woundCount);
            if (chance > 0f && Random.value <= chance)
            {
                seMan.AddStatusEffect(BleedingStatusHash, true, 0, 0f, -1);
            }
        }

        /// <summary>
        /// Maps 1, 2 and 3 wounds to 5%, 25% and 75%. Any other count yields 0, which the caller
        /// treats as no roll.
        /// </summary>
        private static float GetBleedChanceFromWounds(int woundCount)
        {
            switch (woundCount)
            {
                case 1:
                    return .05f;
                case 2:
                    return .25f;
                case 3:
                    return .75f;
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Returns null for a null hit, which CreateSimulatedHit passes on so Apply stops.
        /// </summary>
        private static HitData CloneHit(HitData original)
        {
            if (original == null)
                return null;

            HitData clone = original.Clone();
            clone.m_damage = original.m_damage.Clone();
            return clone;
        }

        private static WeakSpot GetWeakSpot(Character character, short weakSpotIndex)
        {
            if (character == null)
                return null;

            return character.GetWeakSpot(weakSpotIndex);
        }

        /// <summary>
        /// A null character yields a time far in the past, so the 300-second elapsed check passes.
        /// </summary>
        private static float GetBackstabTime(Character character)
        {
            if (character == null)
                return -99999f;

            return character.m_backstabTime;
        }

        /// <summary>
        /// Scales the proc chance by resistance: Immune and Ignore give 0, and the other tiers run
        /// from 0.11 up to 2 for VeryWeak. Unlisted modifiers count as Normal. The maximum chance
        /// is 0.05 × 2 = 0.1.
        /// </summary>
        private static float GetResistanceChanceMultiplier(HitData.DamageModifier modifier)
        {
            switch (modifier)
            {
                case HitData.DamageModifier.Immune:
                case HitData.DamageModifier.Ignore:
                    return 0f;
                case HitData.DamageModifier.VeryResistant:
                    return .11f;
                case HitData.DamageModifier.Resistant:
                    return .33f;
                case HitData.DamageModifier.SlightlyResistant:
                    return .66f;
                case HitData.DamageModifier.Normal:
                    return 1f;
                case HitData.DamageModifier.SlightlyWeak:
                    return 1.33f;
                case HitData.DamageModifier.Weak:
                    return 1.66f;
                case HitData.DamageModifier.VeryWeak:
                    return 2f;
                default:
                    return 1f;
            }
        }
    }
}
