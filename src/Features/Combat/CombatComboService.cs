/*
 * Runs a four-stage attack combo for the local player, driven by hook calls around attack start,
 * attack trigger, attack stop and outgoing damage. The stage ready for the next attack is held as
 * one of four status effects on the player. A start with a qualifying weapon consumes that status
 * into pending state, then prepared state if the start succeeds, then launched state when the
 * attack triggers. The first damaging hit inside the launched window grants the next stage's
 * status. Flow1 discounts stamina and eitr during the start, Flow2 raises the triggered attack's
 * stagger, and Flow4 raises hit damage. BeforeStartAttack must run before AfterStartAttack for
 * each start.
 */
using System;
using Brivovel.Core.Compatibility;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Assets;
using Brivovel.Core.Configuration;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Brivovel.Features.Combat
{
    internal static class CombatComboService
    {
        /// <summary>
        /// None means no stage was consumed; Flow1 to Flow4 each map to one status effect hash
        /// below.
        /// </summary>
        private enum ComboStage
        {
            None,
            Flow1,
            Flow2,
            Flow3,
            Flow4
        }

        /// <summary>
        /// ApplyReadyStage adds the effect with one of these hashes, and GetReadyStage reads it
        /// back.
        /// </summary>
        private static readonly int Combo1Hash = BrivovelHashCompat.StableHash("SE_ComboFlow1_bal");
        private static readonly int Combo2Hash = BrivovelHashCompat.StableHash("SE_ComboFlow2_bal");
        private static readonly int Combo3Hash = BrivovelHashCompat.StableHash("SE_ComboFlow3_bal");
        private static readonly int Combo4Hash = BrivovelHashCompat.StableHash("SE_ComboFlow4_bal");

        /// <summary>
        /// These let Tick run Reset only once while the feature stays inactive, and again after the
        /// local player object changes.
        /// </summary>
        private static Player _lastTickPlayer;
        private static bool _inactiveCleaned;

        /// <summary>
        /// Set between BeforeStartAttack and AfterStartAttack; the consumed stage is kept so a
        /// failed start can give its status back.
        /// </summary>
        private static bool _startPending;
        private static ComboStage _pendingConsumedStage = ComboStage.None;

        /// <summary>
        /// The stage waits here for its attack to trigger; CleanupExpiredState drops it 8 seconds
        /// after it was prepared.
        /// </summary>
        private static ComboStage _preparedStage = ComboStage.None;
        private static Attack _preparedAttack;
        private static float _preparedAt;

        /// <summary>
        /// The launched stage applies to hits until _launchedExpiresAt; _progressedLaunchedAttack
        /// limits each launch to one stage advance.
        /// </summary>
        private static ComboStage _launchedStage = ComboStage.None;
        private static float _launchedAt;
        private static float _launchedExpiresAt;
        private static bool _progressedLaunchedAttack;

        /// <summary>
        /// Holds the one attack whose m_staggerMultiplier was raised and its prior value, so the
        /// change can be undone.
        /// </summary>
        private static Attack _staggerModifiedAttack;
        private static float _staggerOriginalValue;
        private static bool _staggerModified;

        /// <summary>
        /// A null config entry counts as disabled.
        /// </summary>
        private static bool Enabled => CombatConfig.EnableCombatCombo is { Value: true } &&
                                       FeatureGate.Enabled(RuntimeFeature.Equipment);

        /// <summary>
        /// Strips combo statuses, clears every phase and undoes any stagger change; it marks itself
        /// done so Tick does not repeat it.
        /// </summary>
        internal static void Reset()
        {
            var player = Player.m_localPlayer;
            if (player != null)
                RemoveAllComboStatuses(player);

            _startPending = false;
            _pendingConsumedStage = ComboStage.None;
            _preparedStage = ComboStage.None;
            _preparedAttack = null;
            _preparedAt = 0f;
            _launchedStage = ComboStage.None;
            _launchedAt = 0f;
            _launchedExpiresAt = 0f;
            _progressedLaunchedAttack = false;
            RestoreStaggerMultiplier();
            _inactiveCleaned = true;
        }

        internal static void Tick()
        {
            CleanupExpiredState();

            var player = Player.m_localPlayer;
            // A change of player, including to null, clears the flag and forces a fresh cleanup.
            if (!ReferenceEquals(player, _lastTickPlayer))
            {
                _lastTickPlayer = player;
                _inactiveCleaned = false;
            }

            if (!Enabled || player == null || player.IsDead())
            {
                if (!_inactiveCleaned)
                    Reset();
                return;
            }

            // Re-arms the flag so a later disable or death triggers Reset again.
            _inactiveCleaned = false;
        }

        internal static void BeforeStartAttack(Humanoid humanoid)
        {
            var player = Player.m_localPlayer;
            if (player == null || humanoid != player)
                return;

            CleanupExpiredState();
            // Drops pending state from an earlier start that never reached AfterStartAttack.
            _startPending = false;
            _pendingConsumedStage = ComboStage.None;

            if (!Enabled || player.IsDead())
                return;

            var weapon = player.GetCurrentWeapon();
            if (!IsQualifyingWeapon(weapon))
                return;

            // The status is removed before the attack starts; ModifyAttackStamina and
            // ModifyAttackEitr read _pendingConsumedStage while the start is pending.
            var readyStage = GetReadyStage(player);
            if (readyStage != ComboStage.None)
                RemoveAllComboStatuses(player);

            // Pending is set even with no ready stage, so a plain attack still prepares None, and
            // its first hit then grants Flow1.
            _startPending = true;
            _pendingConsumedStage = readyStage;
        }

        internal static void AfterStartAttack(Humanoid humanoid, bool succeeded)
        {
            var player = Player.m_localPlayer;
            if (player == null || humanoid != player || !_startPending)
                return;

            var consumedStage = _pendingConsumedStage;
            _startPending = false;
            _pendingConsumedStage = ComboStage.None;

            if (!succeeded)
            {
                // A failed start re-adds the consumed status, with its timer restarted because
                // ApplyReadyStage uses resetTime.
                if (consumedStage != ComboStage.None)
                    ApplyReadyStage(player, consumedStage);
                return;
            }

            _preparedStage = consumedStage;
            // The attack is kept so OnAttackStopped can recognise it if it ends before triggering.
            _preparedAttack = player.m_currentAttack;
            _preparedAt = Time.unscaledTime;
        }

        internal static void OnAttackTrigger(Attack attack)
        {
            var player = Player.m_localPlayer;
            if (player == null || !Enabled || attack == null || attack.m_character != player)
                return;

            CleanupExpiredState();
            var weapon = attack.m_weapon ?? player.GetCurrentWeapon();
            if (!IsQualifyingWeapon(weapon))
                return;

            // The prepared stage is taken without checking it belongs to this attack; if nothing
            // was prepared, None launches and the window still opens.
            _launchedStage = _preparedStage;
            _launchedAt = Time.unscaledTime;
            // The window is the configured seconds clamped to 1–8, with 3 if the entry is missing;
            // a setting of 10 gives 8 seconds.
            _launchedExpiresAt = _launchedAt + Mathf.Clamp(CombatConfig.CombatComboActionWindowSeconds?.Value ?? 3f, 1f, 8f);
            _progressedLaunchedAttack = false;

            if (_launchedStage == ComboStage.Flow2)
                ApplyStaggerModifier(attack);

            _preparedStage = ComboStage.None;
            _preparedAttack = null;
            _preparedAt = 0f;
        }

        /// <summary>
        /// Discards the prepared stage if its attack ends before triggering, and undoes the stagger
        /// change when the modified attack ends.
        /// </summary>
        internal static void OnAttackStopped(Attack attack)
        {
            if (attack == null)
                return;

            if (ReferenceEquals(_preparedAttack, attack))
            {
                _preparedStage = ComboStage.None;
                _preparedAttack = null;
                _preparedAt = 0f;
            }

            if (_staggerModified && ReferenceEquals(_staggerModifiedAttack, attack))
                RestoreStaggerMultiplier();
        }

        /// <summary>
        /// With a discount of 0.10, a cost of 20 becomes 18; the discount is clamped to 0–1, so at
        /// 1 the cost drops to 0.
        /// </summary>
        internal static void ModifyAttackStamina(Attack attack, ref float value)
        {
            if (!Enabled || attack == null || value <= 0f)
                return;

            if (_startPending && _pendingConsumedStage == ComboStage.Flow1 && attack.m_character == Player.m_localPlayer)
                value *= Mathf.Clamp01(1f - ResolveResourceDiscount());
        }

        /// <summary>
        /// Same Flow1 discount as stamina, applied to the eitr cost.
        /// </summary>
        internal static void ModifyAttackEitr(Attack attack, ref float value)
        {
            if (!Enabled || attack == null || value <= 0f)
                return;

            if (_startPending && _pendingConsumedStage == ComboStage.Flow1 && attack.m_character == Player.m_localPlayer)
                value *= Mathf.Clamp01(1f - ResolveResourceDiscount());
        }

        /// <summary>
        /// Counts only hits the local player deals to another character, and ignores hits using the
        /// Blocking skill.
        /// </summary>
        internal static void OnOutgoingCharacterDamage(Character target, HitData hit)
        {
            if (!Enabled || target == null || hit == null || hit.m_skill == Skills.SkillType.Blocking)
                return;

            var player = Player.m_localPlayer;
            if (player == null)
                return;

            Character attacker = null;
            // An exception from GetAttacker is treated as no attacker.
            try { attacker = hit.GetAttacker(); } catch { }
            if (attacker == null || attacker != player || target == player)
                return;

            CleanupExpiredState();
            // A launch window must be open and the hit must deal damage.
            if (_launchedExpiresAt <= 0f || !HasMeaningfulCharacterHit(hit))
                return;

            // Every hit in a Flow4 window is boosted, not only the first; the default bonus of
            // 0.05 gives a factor of 1.05.
            if (_launchedStage == ComboStage.Flow4)
                hit.ApplyModifier(1f + ResolveDamageBonus());

            // Only the first qualifying hit of a launch advances the combo.
            if (_progressedLaunchedAttack)
                return;

            // None becomes Flow1, and Flow4 wraps back to Flow1.
            ApplyReadyStage(player, NextStageAfter(_launchedStage));
            _progressedLaunchedAttack = true;
        }

        /// <summary>
        /// Uses unscaled time, so changes to time scale do not stretch either the fixed 8-second
        /// prepared limit or the configured launch window.
        /// </summary>
        private static void CleanupExpiredState()
        {
            if (_preparedAt > 0f && Time.unscaledTime - _preparedAt > 8f)
            {
                _preparedStage = ComboStage.None;
                _preparedAttack = null;
                _preparedAt = 0f;
            }

            if (_launchedExpiresAt > 0f && Time.unscaledTime > _launchedExpiresAt)
            {
                _launchedStage = ComboStage.None;
                _launchedAt = 0f;
                _launchedExpiresAt = 0f;
                _progressedLaunchedAttack = false;
                RestoreStaggerMultiplier();
            }
        }

        private static void ApplyStaggerModifier(Attack attack)
        {
            // Any earlier change is undone first, so at most one attack is modified at a time.
            RestoreStaggerMultiplier();
            if (attack == null)
                return;

            _staggerModifiedAttack = attack;
            _staggerOriginalValue = attack.m_staggerMultiplier;
            // A multiplier of 1 with a bonus of 0.10 becomes 1.1; a negative multiplier becomes 0.
            attack.m_staggerMultiplier = Mathf.Max(0f, attack.m_staggerMultiplier) * (1f + ResolveStaggerBonus());
            _staggerModified = true;
        }

        private static void RestoreStaggerMultiplier()
        {
            if (_staggerModifiedAttack != null)
            {
                // The fields are cleared even when no attack is held.
                _staggerModifiedAttack.m_staggerMultiplier = _staggerOriginalValue;
            }

            _staggerModifiedAttack = null;
            _staggerOriginalValue = 0f;
            _staggerModified = false;
        }


        /// <summary>
        /// Damage above 0.001 counts as a hit; if GetTotalDamage throws, the hit is counted anyway.
        /// </summary>
        private static bool HasMeaningfulCharacterHit(HitData hit)
        {
            try
            {
                return hit.GetTotalDamage() > 0.001f;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Checks Flow1 to Flow4 in that order, so if several statuses are present the lowest stage
        /// wins.
        /// </summary>
        private static ComboStage GetReadyStage(Player player)
        {
            if (player == null || player.m_seman == null)
                return ComboStage.None;

            if (player.m_seman.GetStatusEffect(Combo1Hash) != null)
                return ComboStage.Flow1;
            if (player.m_seman.GetStatusEffect(Combo2Hash) != null)
                return ComboStage.Flow2;
            if (player.m_seman.GetStatusEffect(Combo3Hash) != null)
                return ComboStage.Flow3;
            if (player.m_seman.GetStatusEffect(Combo4Hash) != null)
                return ComboStage.Flow4;

            return ComboStage.None;
        }

        /// <summary>
        /// Removes all four statuses whichever one is present.
        /// </summary>
        private static void RemoveAllComboStatuses(Player player)
        {
            var semman = player != null ? player.m_seman : null;
            if (semman == null)
                return;

            semman.RemoveStatusEffect(Combo1Hash);
            semman.RemoveStatusEffect(Combo2Hash);
            semman.RemoveStatusEffect(Combo3Hash);
            semman.RemoveStatusEffect(Combo4Hash);
        }

        private static void ApplyReadyStage(Player player, ComboStage stage)
        {
            if (player == null || player.m_seman == null || stage == ComboStage.None)
                return;

            // Other stages are cleared first, so the player holds one combo status at a time.
            RemoveAllComboStatuses(player);

            int statusHash;
            switch (stage)
            {
                case ComboStage.Flow1:
                    statusHash = Combo1Hash;
                    break;
                case ComboStage.Flow2:
                    statusHash = Combo2Hash;
                    break;
                case ComboStage.Flow3:
                    statusHash = Combo3Hash;
                    break;
                case ComboStage.Flow4:
                    statusHash = Combo4Hash;
                    break;
                default:
                    return;
            }

            player.m_seman.AddStatusEffect(statusHash, resetTime: true);
        }

        /// <summary>
        /// Gives the stage that a hit grants after the given launched stage; any unlisted value
        /// falls back to Flow1.
        /// </summary>
        private static ComboStage NextStageAfter(ComboStage current)
        {
            switch (current)
            {
                case ComboStage.None:
                    return ComboStage.Flow1;
                case ComboStage.Flow1:
                    return ComboStage.Flow2;
                case ComboStage.Flow2:
                    return ComboStage.Flow3;
                case ComboStage.Flow3:
                    return ComboStage.Flow4;
                case ComboStage.Flow4:
                    return ComboStage.Flow1;
                default:
                    return ComboStage.Flow1;
            }
        }

        /// <summary>
        /// Each resolver clamps its setting to 0–1 and uses its default when the config entry is
        /// missing.
        /// </summary>
        private static float ResolveResourceDiscount()
        {
            return Mathf.Clamp01(CombatConfig.CombatComboFlow1ResourceDiscount?.Value ?? 0.10f);
        }

        private static float ResolveStaggerBonus()
        {
            return Mathf.Clamp01(CombatConfig.CombatComboFlow2StaggerBonus?.Value ?? 0.10f);
        }

        private static float ResolveDamageBonus()
        {
            return Mathf.Clamp01(CombatConfig.CombatComboFlow4DamageBonus?.Value ?? 0.05f);
        }

        /// <summary>
        /// A weapon qualifies by its item type or, failing that, by its skill type.
        /// </summary>
        private static bool IsQualifyingWeapon(ItemDrop.ItemData weapon)
        {
            if (weapon == null || weapon.m_shared == null)
                return false;

            switch (weapon.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.Attach_Atgeir:
                case ItemDrop.ItemData.ItemType.Torch:
                    return true;
            }

            // Items whose type is not listed above still qualify through a bow, crossbow or magic
            // skill.
            switch (weapon.m_shared.m_skillType)
            {
                case Skills.SkillType.Bows:
                case Skills.SkillType.Crossbows:
                case Skills.SkillType.ElementalMagic:
                case Skills.SkillType.BloodMagic:
                    return true;
            }

            return false;
        }
    }
}
