/*
 * Carries selected status effects across a logout by serialising them into the local player's
 * custom data before a save and re-adding them once the player spawns. BeforePlayerSave calls
 * Capture, which walks the status-effect list by reflection and keeps effects that pass
 * ShouldPersist: an allowlist read from configuration, minus elemental effects and a fixed set of
 * cold-related names. AfterPlayerSpawned hands the stored string to Restore, which looks each
 * effect up in ObjectDB, re-adds it with its remaining time and copies back the recorded damage
 * fields. A player instance is restored at most once between Reset calls, and the stored key is
 * removed after a successful restore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Brivovel.Core.Configuration;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using Brivovel.Status;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features.Survival
{
    // Explicit-effect status persistence. Administrators choose NORLAZO status names; stateful
    // elemental effects are never persisted.
    internal static class LogoutStatusPersistenceService
    {
        /// <summary>
        /// Custom-data key that holds the serialised payload between the save and the next spawn.
        /// </summary>
        private const string DataKey = "NORLAZO.LogoutEffects.v1";
        /// <summary>
        /// Instance IDs of players already restored, so repeated spawn callbacks for the same
        /// object do not add the effects twice.
        /// </summary>
        private static readonly HashSet<int> RestoredPlayers = new HashSet<int>();
        /// <summary>
        /// Allowlist parsed from configuration; matching is case-insensitive, and RebuildAllowed
        /// refills it only when the raw config string changes.
        /// </summary>
        private static readonly HashSet<string> Allowed =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Float fields copied with each effect when its runtime type declares them as float;
        /// Restore writes back only names that appear in this array.
        /// </summary>
        private static readonly string[] StatefulFloatFields =
        {
            "m_damageLeft", "m_damagePerHit", "m_damageInterval",
            "m_fireDamageLeft", "m_fireDamagePerHit",
            "m_spiritDamageLeft", "m_spiritDamagePerHit",
            "m_frostDamageLeft", "m_lightningDamageLeft"
        };
        /// <summary>
        /// Raw config string the allowlist was last built from; null forces a rebuild on the next
        /// call.
        /// </summary>
        private static string _cachedConfig;
        /// <summary>
        /// Each failure flag limits its warning to one per Reset, so a fault that repeats on every
        /// save does not flood the log.
        /// </summary>
        private static bool _captureFailureLogged;
        private static bool _restoreFailureLogged;

        /// <summary>
        /// Clears all cached state, so the next spawn may restore again and the allowlist is parsed
        /// afresh.
        /// </summary>
        internal static void Reset()
        {
            RestoredPlayers.Clear();
            Allowed.Clear();
            _cachedConfig = null;
            _captureFailureLogged = false;
            _restoreFailureLogged = false;
        }

        internal static void BeforePlayerSave(Player player)
        {
            if (!Enabled(player))
                return;
            try
            {
                string payload = Capture(player);
                // m_customData may be null on a fresh player; it is created so the write below
                // does not throw.
                if (player.m_customData == null)
                    player.m_customData = new Dictionary<string, string>();
                // An empty payload removes the key, so effects from an earlier save are not
                // restored after a logout with nothing left to keep.
                if (string.IsNullOrEmpty(payload))
                    player.m_customData.Remove(DataKey);
                else
                    player.m_customData[DataKey] = payload;
            }
            catch (Exception ex)
            {
                if (!_captureFailureLogged)
                {
                    _captureFailureLogged = true;
                    ModLog.Warning("RalneZo: logout status capture failed: " + ex.Message);
                }
            }
        }

        internal static void AfterPlayerSpawned(Player player)
        {
            if (!Enabled(player) || player.m_customData == null)
                return;
            // The Unity instance ID identifies this Player object for the once-only restore check.
            int identity = player.GetInstanceID();
            if (RestoredPlayers.Contains(identity))
                return;
            string payload;
            if (!player.m_customData.TryGetValue(DataKey, out payload) || string.IsNullOrEmpty(payload))
                return;
            try
            {
                // Restore returns false only when ObjectDB or the SEMan is not ready yet; the key
                // is kept and the player left unmarked so a later call can retry.
                if (!Restore(player, payload))
                    return;
                RestoredPlayers.Add(identity);
                // Dropping the key after success keeps the same payload from being applied again
                // if this data is seen on a later spawn.
                player.m_customData.Remove(DataKey);
            }
            catch (Exception ex)
            {
                if (!_restoreFailureLogged)
                {
                    _restoreFailureLogged = true;
                    ModLog.Warning("RalneZo: logout status restore failed: " + ex.Message);
                }
            }
        }

        private static bool Enabled(Player player)
        {
            // Only the local player is handled, and only when both the quality-of-life feature
            // gate and its config toggle are on; a missing config entry counts as off.
            if (player == null || player != Player.m_localPlayer ||
                !FeatureGate.Enabled(RuntimeFeature.QualityOfLife) ||
                QualityOfLifeConfig.LogoutStatusPersistence == null ||
                !QualityOfLifeConfig.LogoutStatusPersistence.Value)
                return false;
            // When another provider of the same feature is active, it takes precedence: the
            // suppression is logged once and this service stays idle.
            if (ExternalFeatureCompatibilityService.IsExternalProviderActive(ExternalFeature.LogoutPersistence))
            {
                ExternalFeatureCompatibilityService.LogExternalSuppressionOnce(
                    ExternalFeature.LogoutPersistence);
                return false;
            }
            return true;
        }

        private static string Capture(Player player)
        {
            // Refreshes the allowlist first, in case the config changed since the last save.
            RebuildAllowed();
            SEMan man = player.GetSEMan();
            if (man == null)
                return string.Empty;
            // The effect list is private, so it is read by reflection; if the field is missing or
            // not enumerable, the capture is empty.
            FieldInfo listField = AccessTools.Field(typeof(SEMan), "m_statusEffects");
            IEnumerable effects = listField != null ? listField.GetValue(man) as IEnumerable : null;
            if (effects == null)
                return string.Empty;

            // Payload format: a leading "1" version marker, then for each effect ";" + Base64 name
            // + "|" + remaining seconds, followed by "|field=value" pairs, e.g. "1;<base64
            // name>|42.5|m_damageLeft=3".
            StringBuilder data = new StringBuilder("1");
            foreach (object value in effects)
            {
                StatusEffect effect = value as StatusEffect;
                if (effect == null || !ShouldPersist(effect))
                    continue;
                // Effects with zero or negative remaining time are dropped, including those where
                // every probe in GetRemaining failed.
                float remaining = GetRemaining(effect);
                if (remaining <= 0f)
                    continue;
                if (effect is SE_NorlazoElemental)
                    continue;
                data.Append(';');
                // Base64 keeps names that contain ';', '|' or '=' from breaking the delimiters.
                data.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(effect.name ?? string.Empty)));
                data.Append('|');
                // The "R" format with the invariant culture writes a round-trip value with a '.'
                // decimal point, which Restore parses with the same culture.
                data.Append(remaining.ToString("R", CultureInfo.InvariantCulture));
                for (int i = 0; i < StatefulFloatFields.Length; i++)
                {
                    // Fields are looked up on the concrete type, so a type that lacks a field
                    // simply contributes no pair for it.
                    FieldInfo field = AccessTools.Field(effect.GetType(), StatefulFloatFields[i]);
                    if (field == null || field.FieldType != typeof(float))
                        continue;
                    float fieldValue = (float)field.GetValue(effect);
                    data.Append('|').Append(StatefulFloatFields[i]).Append('=')
                        .Append(fieldValue.ToString("R", CultureInfo.InvariantCulture));
                }
            }
            // A length of 1 means only the "1" marker was written, so no effect qualified.
            return data.Length == 1 ? string.Empty : data.ToString();
        }

        private static bool Restore(Player player, string payload)
        {
            // Returning false when the game is not ready lets AfterPlayerSpawned keep the payload
            // for a later attempt.
            if (ObjectDB.instance == null || ObjectDB.instance.m_StatusEffects == null ||
                player.GetSEMan() == null)
                return false;
            string[] records = payload.Split(';');
            // A payload with no records or an unknown version counts as handled (true), so the
            // caller drops it instead of retrying.
            if (records.Length < 2 || records[0] != "1")
                return true;

            for (int r = 1; r < records.Length; r++)
            {
                string[] fields = records[r].Split('|');
                if (fields.Length < 2)
                    continue;
                string name;
                // Malformed Base64 skips only this record.
                try { name = Encoding.UTF8.GetString(Convert.FromBase64String(fields[0])); }
                catch { continue; }
                float remaining;
                // Zero, negative, NaN or infinite times are rejected, so the ttl assignment below
                // always gets a usable duration.
                if (string.IsNullOrEmpty(name) || !float.TryParse(fields[1], NumberStyles.Float,
                    CultureInfo.InvariantCulture, out remaining) || remaining <= 0f ||
                    float.IsNaN(remaining) || float.IsInfinity(remaining))
                    continue;
                // The lookup uses the exact case-sensitive name, and the template must still pass
                // the current allowlist, so removing a name from config stops it being restored.
                StatusEffect template = FindTemplate(name);
                if (template == null || !ShouldPersist(template))
                    continue;
                bool stateful = false;
                // Any extra field that starts with "NORLAZOElemental=" marks the record as
                // stateful, and the whole record is skipped.
                for (int f = 2; f < fields.Length; f++)
                    if (fields[f].StartsWith("NORLAZOElemental=", StringComparison.Ordinal))
                    { stateful = true; break; }
                if (stateful)
                    continue;

                StatusEffect added = player.GetSEMan().AddStatusEffect(template.NameHash(), true, 0, 0f, -1);
                if (added == null)
                    continue;
                // The saved remaining time becomes the lifetime and the elapsed time is zeroed,
                // e.g. 42.5 s saved gives m_ttl 42.5 and m_time 0; the floor keeps the duration at
                // least 0.1 s.
                added.m_ttl = Mathf.Max(0.1f, remaining);
                FieldInfo timeField = AccessTools.Field(added.GetType(), "m_time") ??
                    AccessTools.Field(typeof(StatusEffect), "m_time");
                if (timeField != null && timeField.FieldType == typeof(float))
                    timeField.SetValue(added, 0f);

                for (int f = 2; f < fields.Length; f++)
                {
                    // separator <= 0 skips pairs with no '=' or an empty name; only names listed
                    // in StatefulFloatFields are written, and values that fail to parse are
                    // skipped.
                    int separator = fields[f].IndexOf('=');
                    if (separator <= 0)
                        continue;
                    string fieldName = fields[f].Substring(0, separator);
                    if (Array.IndexOf(StatefulFloatFields, fieldName) < 0)
                        continue;
                    float saved;
                    if (!float.TryParse(fields[f].Substring(separator + 1), NumberStyles.Float,
                        CultureInfo.InvariantCulture, out saved))
                        continue;
                    FieldInfo field = AccessTools.Field(added.GetType(), fieldName);
                    if (field != null && field.FieldType == typeof(float))
                        field.SetValue(added, saved);
                }
            }
            return true;
        }

        /// <summary>
        /// Scans ObjectDB's status effects in order for an ordinal name match; returns null if
        /// ObjectDB is not loaded or nothing matches.
        /// </summary>
        private static StatusEffect FindTemplate(string name)
        {
            if (ObjectDB.instance == null || ObjectDB.instance.m_StatusEffects == null)
                return null;
            for (int i = 0; i < ObjectDB.instance.m_StatusEffects.Count; i++)
            {
                StatusEffect template = ObjectDB.instance.m_StatusEffects[i];
                if (template != null && string.Equals(template.name, name, StringComparison.Ordinal))
                    return template;
            }
            return null;
        }

        private static bool ShouldPersist(StatusEffect effect)
        {
            // The fixed exclusions are checked first and override the allowlist: elemental effects
            // and the four cold-related names are never persisted.
            if (effect == null || string.IsNullOrEmpty(effect.name) || effect is SE_NorlazoElemental)
                return false;
            string name = effect.name;
            if (name.Equals("Cold", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("Freezing", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("SE_ColdDay_bal", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("SE_Shivering_bal", StringComparison.OrdinalIgnoreCase))
                return false;
            RebuildAllowed();
            return Allowed.Contains(name);
        }

        private static void RebuildAllowed()
        {
            // A missing config entry or null value is treated as an empty list, which allows
            // nothing.
            string raw = QualityOfLifeConfig.LogoutPersistentEffects != null
                ? QualityOfLifeConfig.LogoutPersistentEffects.Value : string.Empty;
            raw = raw ?? string.Empty;
            if (string.Equals(raw, _cachedConfig, StringComparison.Ordinal))
                return;
            _cachedConfig = raw;
            Allowed.Clear();
            // For example, " Rested , ,Wet" splits into " Rested ", " " and "Wet"; trimming drops
            // the blank entry and leaves {Rested, Wet}.
            string[] parts = raw.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
            {
                string name = parts[i].Trim();
                if (name.Length > 0) Allowed.Add(name);
            }
        }

        private static float GetRemaining(StatusEffect effect)
        {
            // Prefer the game's own remaining-time method.
            try
            {
                // The method is looked up by its name as written; a missing method or a non-float
                // return falls through to the field fallback, and negative results are clamped to
                // 0.
                MethodInfo remaining = AccessTools.Method(effect.GetType(), "GetRemaningTime") ??
                    AccessTools.Method(typeof(StatusEffect), "GetRemaningTime");
                if (remaining != null && remaining.ReturnType == typeof(float))
                    return Mathf.Max(0f, (float)remaining.Invoke(effect, null));
            }
            catch (Exception ex)
            {
                ModLog.DebugOnce("logout-status-remaining-method", "Survival",
                    "Status remaining-time method probe failed; falling back to fields: " + ex.Message);
            }

            // Fallback when the method is unavailable: m_ttl - m_time, floored at 0.
            try
            {
                // Example: m_ttl 60 and m_time 45 give 15 s. A missing field reads as 0, and any
                // exception yields 0, so that effect is not saved.
                FieldInfo ttlField = AccessTools.Field(effect.GetType(), "m_ttl") ??
                    AccessTools.Field(typeof(StatusEffect), "m_ttl");
                FieldInfo timeField = AccessTools.Field(effect.GetType(), "m_time") ??
                    AccessTools.Field(typeof(StatusEffect), "m_time");
                float ttl = ttlField != null ? Convert.ToSingle(ttlField.GetValue(effect)) : 0f;
                float elapsed = timeField != null ? Convert.ToSingle(timeField.GetValue(effect)) : 0f;
                return Mathf.Max(0f, ttl - elapsed);
            }
            catch
            {
                return 0f;
            }
        }
    }
}
