/*
 * Curse passive status built on SE_Stats: Setup attunes the owning player to CurseId. Each stat
 * modifier can be switched off while the curse's active status is present on the same character.
 * Every override calls the base modifier unless its suppress flag is set and the active status is
 * found, so with all flags false it behaves like plain SE_Stats.
 */
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features.Forsaken
{
    internal class SE_CurseStats : SE_Stats
    {
        internal string CurseId;
        /// <summary>
        /// A zero value counts as never active, so nothing is suppressed.
        /// </summary>
        internal int ActiveStatusHash;
        internal bool SuppressHealthRegenWhileActive;
        internal bool SuppressStaminaRegenWhileActive;
        internal bool SuppressSpeedWhileActive;
        internal bool SuppressDodgeStaminaWhileActive;
        internal bool SuppressBlockStaminaWhileActive;
        internal bool SuppressTimedBlockWhileActive;
        internal bool SuppressStaggerWhileActive;

        /// <summary>
        /// Queries the owner's SEMan on every call, so suppression follows the active status as
        /// soon as it is added or removed.
        /// </summary>
        private bool IsCursePowerActive()
        {
            return ActiveStatusHash != 0 &&
                   this.m_character != null &&
                   this.m_character.GetSEMan() != null &&
                   this.m_character.GetSEMan().HaveStatusEffect(ActiveStatusHash);
        }

        public override void Setup(Character character)
        {
            base.Setup(character);

            Player player = character as Player;
            // Any Player triggers an attempt; AttuneFromPassiveStatus itself rejects non-local or
            // protected players.
            if (player != null && !string.IsNullOrEmpty(CurseId))
                ForsakenPowerService.AttuneFromPassiveStatus(player, CurseId);
        }

        public override void ModifyHealthRegen(ref float regenMultiplier)
        {
            // When suppressed, the multiplier is left untouched, so this status adds nothing while
            // the power is active.
            if (!SuppressHealthRegenWhileActive || !IsCursePowerActive())
                base.ModifyHealthRegen(ref regenMultiplier);
        }

        public override void ModifyStaminaRegen(ref float staminaRegen)
        {
            if (!SuppressStaminaRegenWhileActive || !IsCursePowerActive())
                base.ModifyStaminaRegen(ref staminaRegen);
        }

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            if (!SuppressSpeedWhileActive || !IsCursePowerActive())
                base.ModifySpeed(baseSpeed, ref speed, character, dir);
        }

        public override void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            if (!SuppressDodgeStaminaWhileActive || !IsCursePowerActive())
                base.ModifyDodgeStaminaUsage(baseStaminaUse, ref staminaUse);
        }

        public override void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse)
        {
            if (!SuppressBlockStaminaWhileActive || !IsCursePowerActive())
                base.ModifyBlockStaminaUsage(baseStaminaUse, ref staminaUse);
        }

        public override void ModifyTimedBlockBonus(ref float timedBlockBonus)
        {
            if (!SuppressTimedBlockWhileActive || !IsCursePowerActive())
                base.ModifyTimedBlockBonus(ref timedBlockBonus);
        }

        /// <summary>
        /// Same pattern as the other overrides: the base stagger change applies unless the flag is
        /// set and the power is active.
        /// </summary>
        public override void ModifyStagger(float baseValue, ref float use)
        {
            if (!SuppressStaggerWhileActive || !IsCursePowerActive())
                base.ModifyStagger(baseValue, ref use);
        }
    }
}
