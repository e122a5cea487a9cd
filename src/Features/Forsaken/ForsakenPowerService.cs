/*
 * Tracks the single curse the local player is attuned to and swaps the player's guardian power
 * between that curse's active status and the normal power it replaced. Both values live in the
 * player's m_customData string dictionary. A curse passive status calls AttuneFromPassiveStatus
 * when it is set up. Spawning re-applies the passive and the power, while death or a disabled
 * config entry clears them. A lucky-protection deadline, stored as UTC ticks, blocks attunement,
 * artifact use and curse status adds, and is re-added as a status effect on spawn. Between
 * BeginGuardianActivation and EndGuardianActivation, ShouldAllowCurseGuardianStatus admits a curse
 * active status only on the recorded player.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features.Forsaken
{
    internal static class ForsakenPowerService
    {
        /// <summary>
        /// Custom data key for the attuned curse id; a missing key or an empty value both mean no
        /// curse.
        /// </summary>
        private const string CurrentCurseKey = "NORLAZO.HiddenForsaken.CurrentCurse";
        /// <summary>
        /// Holds the non-curse guardian power saved at the first attunement, so ClearCurse can give
        /// it back.
        /// </summary>
        private const string PreviousNormalPowerKey = "NORLAZO.HiddenForsaken.PreviousNormalPower";
        /// <summary>
        /// Holds the protection deadline as DateTime.UtcNow ticks in invariant digits. Using the
        /// wall clock lets RestoreLuckyProtection recompute the remaining time later from the
        /// current clock alone.
        /// </summary>
        private const string LuckyProtectionUntilKey = "NORLAZO.HiddenForsaken.LuckyProtectionUntilUtcTicks";
        internal const string LuckyProtectionStatusName = "SE_LuckyCharmCleanse_bal";
        /// <summary>
        /// 600 seconds; this also caps the ttl written when the status is restored.
        /// </summary>
        internal const float LuckyProtectionSeconds = 10f * 60f;
        private static readonly int LuckyProtectionHash = BrivovelHashCompat.StableHash(LuckyProtectionStatusName);
        /// <summary>
        /// True while RestoreLuckyProtection re-adds the status. If OnLuckyProtectionApplied runs
        /// during that add, it then cleanses without writing a fresh ten-minute deadline over the
        /// stored one.
        /// </summary>
        private static bool _restoringProtection;
        /// <summary>
        /// Static, so only one activation is tracked at a time, across all players.
        /// </summary>
        private static Player _guardianActivationOwner;

        /// <summary>
        /// AccessTools yields null when the method is absent; SetGuardianPower then writes
        /// m_guardianPower directly instead.
        /// </summary>
        private static readonly MethodInfo SetGuardianPowerMethod =
            AccessTools.Method(typeof(Player), "SetGuardianPower", new[] { typeof(string) });

        private static readonly FieldInfo GuardianPowerField =
            AccessTools.Field(typeof(Player), "m_guardianPower");

        private static readonly FieldInfo SeManCharacterField =
            AccessTools.Field(typeof(SEMan), "m_character");

        /// <summary>
        /// Clears only static state; no player's custom data is touched.
        /// </summary>
        internal static void Reset()
        {
            _guardianActivationOwner = null;
            _restoringProtection = false;
            CursePowerSelectionEffects.Reset();
        }

        /// <summary>
        /// Returns false with no change for a non-local player, under lucky protection, or for an
        /// unknown or disabled id. The current power is saved only when no curse is recorded yet
        /// and it is not itself a curse power, so chaining curses keeps the first normal power.
        /// Example: normal power X, attune A saves X; attuning B then keeps X, removes A's statuses
        /// and sets B's power.
        /// </summary>
        internal static bool AttuneFromPassiveStatus(Player player, string curseId)
        {
            if (player == null || player != Player.m_localPlayer || IsLuckyProtectionActive(player)) return false;
            if (!HiddenCursePowerRegistry.TryGet(curseId, out var definition) ||
                !HiddenCursePowerConfig.IsEnabled(curseId))
                return false;

            EnsureCustomData(player);
            string previousCurse = GetCurrentCurse(player);
            if (string.IsNullOrEmpty(previousCurse))
            {
                string current = ReadGuardianPower(player);
                if (!string.IsNullOrEmpty(current) && !IsCurseGuardianPowerName(current))
                    player.m_customData[PreviousNormalPowerKey] = current;
            }

            // Skipped when the id is unchanged, because the passive status that triggered this
            // call belongs to that curse and would be removed.
            if (!string.Equals(previousCurse, curseId, StringComparison.Ordinal))
                RemoveCurseStatuses(player, previousCurse);

            player.m_customData[CurrentCurseKey] = curseId;
            SetGuardianPower(player, definition.ActiveStatusName);

            // The selection effect plays only on a change of curse, not when the same passive is
            // set up again.
            if (!string.Equals(previousCurse, curseId, StringComparison.Ordinal))
                CursePowerSelectionEffects.Play(player);

            return true;
        }

        /// <summary>
        /// A null value stored under the key also reads as empty, so callers test with
        /// IsNullOrEmpty.
        /// </summary>
        internal static string GetCurrentCurse(Player player)
        {
            return player != null && player.m_customData != null &&
                   player.m_customData.TryGetValue(CurrentCurseKey, out string id)
                ? id ?? string.Empty
                : string.Empty;
        }

        internal static bool HasCurse(Player player, string curseId)
        {
            return player != null && string.Equals(GetCurrentCurse(player), curseId, StringComparison.Ordinal);
        }

        /// <summary>
        /// Order matters: restoring protection cleanses any curse first, then a disabled curse is
        /// cleared, and only a curse that survives both is re-applied.
        /// </summary>
        internal static void OnPlayerSpawned(Player player)
        {
            if (player == null || player != Player.m_localPlayer) return;

            RestoreLuckyProtection(player);
            EnforceEnabledState(player);

            string curseId = GetCurrentCurse(player);
            if (string.IsNullOrEmpty(curseId) ||
                !HiddenCursePowerRegistry.TryGet(curseId, out HiddenCursePowerDefinition definition))
            {
                // With no valid recorded curse, a leftover curse power is blanked rather than left
                // usable; a normal power is kept.
                if (IsCurseGuardianPowerName(ReadGuardianPower(player)))
                    SetGuardianPower(player, string.Empty);
                return;
            }

            EnsurePassiveApplied(player, definition);
            SetGuardianPower(player, definition.ActiveStatusName);
        }

        internal static void OnPlayerDeath(Player player)
        {
            if (player == null || player != Player.m_localPlayer) return;
            // Passing true gives back the saved normal power, if any.
            ClearCurse(player, true);
        }

        /// <summary>
        /// Disabling a curse clears it and restores the saved normal power.
        /// </summary>
        internal static void EnforceEnabledState(Player player)
        {
            if (player == null) return;
            string curseId = GetCurrentCurse(player);
            if (!string.IsNullOrEmpty(curseId) && !HiddenCursePowerConfig.IsEnabled(curseId))
                ClearCurse(player, true);
        }

        /// <summary>
        /// When restoreNormalPower is false or nothing was saved, the guardian power is blanked
        /// only if it is a curse power, so an unrelated power stays.
        /// </summary>
        internal static void ClearCurse(Player player, bool restoreNormalPower)
        {
            if (player == null) return;
            EnsureCustomData(player);

            string curseId = GetCurrentCurse(player);
            RemoveCurseStatuses(player, curseId);

            string previous = string.Empty;
            // TryGetValue sets previous to null when the key is missing; the IsNullOrEmpty test
            // below covers that.
            player.m_customData.TryGetValue(PreviousNormalPowerKey, out previous);
            player.m_customData.Remove(CurrentCurseKey);
            player.m_customData.Remove(PreviousNormalPowerKey);

            if (restoreNormalPower && !string.IsNullOrEmpty(previous))
                SetGuardianPower(player, previous);
            else if (IsCurseGuardianPowerName(ReadGuardianPower(player)))
                SetGuardianPower(player, string.Empty);
        }

        /// <summary>
        /// Unlike ClearCurse, this removes the statuses of every registered curse and blanks the
        /// guardian power outright, so a saved normal power is dropped rather than restored. It
        /// also ends any activation in progress.
        /// </summary>
        internal static void CleanseWithLuckyCharm(Player player)
        {
            if (player == null || player != Player.m_localPlayer) return;
            EnsureCustomData(player);

            SEMan seMan = player.GetSEMan();
            if (seMan != null)
            {
                foreach (HiddenCursePowerDefinition definition in HiddenCursePowerRegistry.All)
                {
                    seMan.RemoveStatusEffect(BrivovelHashCompat.StableHash(definition.PassiveStatusName));
                    seMan.RemoveStatusEffect(BrivovelHashCompat.StableHash(definition.ActiveStatusName));
                }
            }

            player.m_customData.Remove(CurrentCurseKey);
            player.m_customData.Remove(PreviousNormalPowerKey);
            _guardianActivationOwner = null;
            SetGuardianPower(player, string.Empty);
        }

        /// <summary>
        /// Expired deadlines are removed here as a side effect. Unparsable text returns false but
        /// stays stored; NumberStyles.None rejects signs and whitespace.
        /// </summary>
        internal static bool IsLuckyProtectionActive(Player player)
        {
            if (player == null || player.m_customData == null) return false;
            if (!player.m_customData.TryGetValue(LuckyProtectionUntilKey, out string raw) ||
                !long.TryParse(raw, NumberStyles.None, CultureInfo.InvariantCulture, out long untilTicks))
                return false;
            if (untilTicks > DateTime.UtcNow.Ticks) return true;
            player.m_customData.Remove(LuckyProtectionUntilKey);
            return false;
        }

        /// <summary>
        /// Every application cleanses, but the deadline is written only outside a restore.
        /// </summary>
        internal static void OnLuckyProtectionApplied(Player player)
        {
            if (player == null || player != Player.m_localPlayer) return;

            CleanseWithLuckyCharm(player);
            if (_restoringProtection) return;

            EnsureCustomData(player);
            player.m_customData[LuckyProtectionUntilKey] =
                DateTime.UtcNow.AddSeconds(LuckyProtectionSeconds).Ticks.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Example: a deadline 240 seconds ahead re-adds the status if missing, resets its timer
        /// and sets ttl to 240. The value is parsed a second time because IsLuckyProtectionActive
        /// only reports a bool.
        /// </summary>
        private static void RestoreLuckyProtection(Player player)
        {
            if (!IsLuckyProtectionActive(player)) return;
            if (!player.m_customData.TryGetValue(LuckyProtectionUntilKey, out string raw) ||
                !long.TryParse(raw, NumberStyles.None, CultureInfo.InvariantCulture, out long untilTicks))
                return;
            double remaining = (untilTicks - DateTime.UtcNow.Ticks) / (double)TimeSpan.TicksPerSecond;
            if (remaining <= 0d) return;

            SEMan seMan = player.GetSEMan();
            if (seMan == null) return;

            // The finally block clears the flag even if adding the status throws.
            _restoringProtection = true;
            try
            {
                if (!seMan.HaveStatusEffect(LuckyProtectionHash))
                    seMan.AddStatusEffect(LuckyProtectionHash, true);
                StatusEffect status = seMan.GetStatusEffect(LuckyProtectionHash);
                if (status != null)
                {
                    status.ResetTime();
                    // ResetTime comes first so the new ttl counts from now.
                    status.m_ttl = (float)Math.Min(remaining, LuckyProtectionSeconds);
                }
                CleanseWithLuckyCharm(player);
            }
            finally
            {
                _restoringProtection = false;
            }
        }

        /// <summary>
        /// True means the item may be used. Null inputs and non-curse items are always allowed; a
        /// curse artifact is refused only while protection is active.
        /// </summary>
        internal static bool CanConsumeCurseArtifact(Player player, ItemDrop.ItemData item)
        {
            if (player == null || item == null || item.m_dropPrefab == null) return true;
            if (!HiddenCursePowerRegistry.TryGetByArtifact(item.m_dropPrefab.name, out _)) return true;
            if (!IsLuckyProtectionActive(player)) return true;
            if (player == Player.m_localPlayer)
                player.Message(MessageHud.MessageType.Center, "Lucky Charm protects you from curses for 10 minutes.");
            return false;
        }

        internal static void BeginGuardianActivation(Player player)
        {
            // A player with no curse never opens the gate.
            if (player == null || string.IsNullOrEmpty(GetCurrentCurse(player))) return;
            _guardianActivationOwner = player;
        }

        internal static void EndGuardianActivation(Player player)
        {
            // Only the recorded owner can end the activation. ReferenceEquals compares references
            // directly, not through UnityEngine.Object's equality operator.
            if (ReferenceEquals(_guardianActivationOwner, player)) _guardianActivationOwner = null;
        }

        /// <summary>
        /// Non-curse statuses pass. A passive is refused only when its owner is a protected Player.
        /// An active status needs an open activation, an owner identical to the recorded player,
        /// and no protection.
        /// </summary>
        internal static bool ShouldAllowCurseGuardianStatus(SEMan seMan, int statusHash)
        {
            bool isCurseGuardian = HiddenCursePowerRegistry.TryGetByActiveHash(statusHash, out _);
            if (!isCurseGuardian)
            {
                if (!HiddenCursePowerRegistry.TryGetByPassiveHash(statusHash, out _)) return true;
                // If the m_character field was not found, the owner is null: passives are then
                // allowed, and active statuses are refused.
                Character passiveOwner = SeManCharacterField != null
                    ? SeManCharacterField.GetValue(seMan) as Character
                    : null;
                return !(passiveOwner is Player passivePlayer) || !IsLuckyProtectionActive(passivePlayer);
            }
            if (_guardianActivationOwner == null) return false;
            Character owner = SeManCharacterField != null
                ? SeManCharacterField.GetValue(seMan) as Character
                : null;
            return ReferenceEquals(owner, _guardianActivationOwner) &&
                   !(owner is Player player && IsLuckyProtectionActive(player));
        }

        internal static bool CanActivateCurrentCurse(Player player)
        {
            // A null player yields an empty id here, so the result is false.
            string curseId = GetCurrentCurse(player);
            return !string.IsNullOrEmpty(curseId) &&
                   HiddenCursePowerConfig.IsEnabled(curseId) &&
                   !IsLuckyProtectionActive(player);
        }

        internal static bool HasRegisteredGuardianPower(Player player)
        {
            return player != null && IsCurseGuardianPowerName(ReadGuardianPower(player));
        }

        private static void EnsurePassiveApplied(Player player, HiddenCursePowerDefinition definition)
        {
            if (player == null || definition == null || player.GetSEMan() == null) return;
            // Added only if missing, so a respawn does not stack a second copy.
            int hash = BrivovelHashCompat.StableHash(definition.PassiveStatusName);
            if (!player.GetSEMan().HaveStatusEffect(hash))
                player.GetSEMan().AddStatusEffect(hash, true);
        }

        private static void RemoveCurseStatuses(Player player, string curseId)
        {
            // An empty or unknown id is a no-op, which covers the first attunement when no
            // previous curse exists.
            if (player == null || player.GetSEMan() == null || string.IsNullOrEmpty(curseId)) return;
            if (!HiddenCursePowerRegistry.TryGet(curseId, out HiddenCursePowerDefinition definition)) return;
            player.GetSEMan().RemoveStatusEffect(BrivovelHashCompat.StableHash(definition.PassiveStatusName));
            player.GetSEMan().RemoveStatusEffect(BrivovelHashCompat.StableHash(definition.ActiveStatusName));
        }

        private static string ReadGuardianPower(Player player)
        {
            if (player == null || GuardianPowerField == null) return string.Empty;
            return GuardianPowerField.GetValue(player) as string ?? string.Empty;
        }

        /// <summary>
        /// An empty name is allowed and clears the power; null is ignored. Invoke wraps thrown
        /// exceptions, hence GetBaseException. Failures are logged once per power name and then
        /// swallowed.
        /// </summary>
        private static void SetGuardianPower(Player player, string powerName)
        {
            if (player == null || powerName == null) return;
            try
            {
                if (SetGuardianPowerMethod != null)
                    SetGuardianPowerMethod.Invoke(player, new object[] { powerName });
                else if (GuardianPowerField != null)
                    GuardianPowerField.SetValue(player, powerName);
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("curse-set-guardian:" + powerName,
                    "[Forsaken] Could not set guardian power to " + powerName + ": " + ex.GetBaseException().Message);
            }
        }

        /// <summary>
        /// Only active status names of registered curses count, so a normal power never matches.
        /// </summary>
        private static bool IsCurseGuardianPowerName(string value)
        {
            return !string.IsNullOrEmpty(value) &&
                   HiddenCursePowerRegistry.TryGetByActiveStatus(value, out _);
        }

        /// <summary>
        /// Writers call this first; GetCurrentCurse tolerates a null dictionary, but the indexer
        /// writes do not.
        /// </summary>
        private static void EnsureCustomData(Player player)
        {
            if (player.m_customData == null) player.m_customData = new Dictionary<string, string>();
        }
    }
}
