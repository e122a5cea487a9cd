/*
 * Gives a timed Inspired status effect when the local player reads one of the listed runestones,
 * with a separate cooldown for each runestone. EnsureStatusEffect clones the vanilla Rested
 * SE_Stats into ObjectDB and configures it with half of Rested's bonuses. TryReward checks the
 * cooldown, makes sure the effect is registered, adds it or extends it, and then stores the next
 * usable time in the player's custom data. AppendHoverState reads the same key to show either the
 * remaining cooldown or a ready message. The key combines the runestone's ZDO uid with a hash of
 * its prefab name and transform path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Brivovel.Status;
using UnityEngine;

namespace Brivovel.Features.Exploration
{
    internal static class InspiredRunestoneService
    {
        private const string InspiredEffectName = "Inspired";
        private const string InspiredCategory = "norlazo_inspired";
        private const string RestedEffectName = "Rested";
        /// <summary>
        /// A full key looks like this prefix, then the ZDO uid, a dot, and the stable identity
        /// hash.
        /// </summary>
        private const string CooldownKeyPrefix = "norlazo.inspired.runestone.v2.";

        private static readonly int InspiredHash = StringExtensionMethods.GetStableHashCode(InspiredEffectName);
        private static readonly int RestedHash = StringExtensionMethods.GetStableHashCode(RestedEffectName);
        /// <summary>
        /// Names are compared after stripping "(Clone)" and trimming, on the runestone itself and
        /// on each of its ancestors.
        /// </summary>
        private static readonly HashSet<string> SupportedRunestones = new HashSet<string>(StringComparer.Ordinal)
        {
            "RuneStone_Ashlands",
            "RuneStone_BlackForest",
            "RuneStone_Boars",
            "RuneStone_Bonemass",
            "RuneStone_CaveMan",
            "RuneStone_Cavepainting1",
            "RuneStone_Cavepainting2",
            "RuneStone_Cavepainting3",
            "RuneStone_Cavepainting4",
            "RuneStone_DeepNorth",
            "RuneStone_DragonQueen",
            "RuneStone_Drake",
            "RuneStone_Draugr",
            "RuneStone_GDKing",
            "RuneStone_Greydwarfs",
            "RuneStone_Meadows",
            "RuneStone_Memorial1",
            "RuneStone_Mistlands",
            "RuneStone_Mistlands_bosshint",
            "RuneStone_Mountains",
            "RuneStone_Plains",
            "RuneStone_Swamps",
            "RuneStone_UpgradeStation",
            "RuneStone_Windingtunnels"
        };

        /// <summary>
        /// Cached Inspired effect. EnsureStatusEffect sets it, GetTemplate refills it by name, and
        /// Reset clears it.
        /// </summary>
        private static SE_Stats _template;

        internal static void EnsureStatusEffect(ObjectDB db)
        {
            if (db == null)
                return;

            // Rested is looked up by hash first and then by scanning object names.
            SE_Stats rested = db.GetStatusEffect(RestedHash) as SE_Stats;
            if (rested == null)
                rested = FindStatusEffect(db, RestedEffectName) as SE_Stats;
            if (rested == null)
            {
                Brivovel.Core.Diagnostics.ModLog.WarningOnce("inspired-runestones:rested-missing", "[InspiredRunestones] Vanilla Rested SE_Stats was not found; Inspired could not be registered.");
                return;
            }

            StatusEffect existing = FindStatusEffect(db, InspiredEffectName);
            SE_Stats inspired = existing as SE_Stats;
            // If an effect named Inspired exists but is not an SE_Stats, it is left untouched and
            // no template is cached.
            if (existing != null && inspired == null)
            {
                Brivovel.Core.Diagnostics.ModLog.WarningOnce("inspired-runestones:name-collision", "[InspiredRunestones] A StatusEffect named 'Inspired' exists but is not SE_Stats; NORLAZO will not replace it.");
                return;
            }

            bool created = false;
            if (inspired == null)
            {
                // Instantiating Rested copies its fields, and ConfigureInspired then overwrites
                // the identity and the bonuses.
                inspired = UnityEngine.Object.Instantiate(rested);
                if (inspired == null)
                {
                    Brivovel.Core.Diagnostics.ModLog.WarningOnce("inspired-runestones:rested-clone-failed", "[InspiredRunestones] Failed to clone vanilla Rested SE_Stats.");
                    return;
                }
                inspired.name = InspiredEffectName;
                created = true;
            }

            // Configuration also runs on an existing Inspired effect, so the current duration
            // setting is applied on every call.
            ConfigureInspired(inspired, rested);
            if (created)
            {
                // Only a newly cloned effect is added. UpdateRegisters then refreshes ObjectDB's
                // registries so the new effect can be found.
                global::Brivovel.Core.Launch.databaseAddMethods.AddStatusEffects(db, new StatusEffect[] { inspired });
                db.UpdateRegisters();
            }
            _template = inspired;
        }

        internal static void Reset()
        {
            _template = null;
        }

        internal static bool IsSupported(RuneStone runeStone)
        {
            return GetSupportedPrefabName(runeStone) != null;
        }

        internal static void TryReward(RuneStone runeStone, Player player)
        {
            if (!Enabled() || runeStone == null || player == null || !IsSupported(runeStone))
                return;

            string cooldownKey;
            if (!TryBuildCooldownKey(runeStone, out cooldownKey))
                return;

            long nextTicks = ReadCooldownTicks(player, cooldownKey);
            // Stored ticks of 0 mean the runestone has never been used and has no cooldown.
            if (nextTicks > 0L && GetRemainingCooldownSeconds(nextTicks) > 0d)
                return;

            // Registers the effect in the current ObjectDB if needed before the template lookup.
            EnsureStatusEffect(ObjectDB.instance);
            SE_Stats template = GetTemplate();
            if (template == null)
                return;

            SEMan seman = player.GetSEMan();
            if (seman == null)
                return;

            float durationSeconds = GetDurationSeconds();
            // A duration of 0 disables the reward, and no cooldown is written.
            if (durationSeconds <= 0f)
                return;

            StatusEffect active = seman.GetStatusEffect(InspiredHash);
            // An active Inspired effect gets its time extended rather than restarted; see
            // ExtendDuration.
            if (active != null)
            {
                ExtendDuration(active, durationSeconds);
            }
            else
            {
                // If AddStatusEffect returns null, the effect is looked up again. TTL and elapsed
                // time are then set so the effect lasts the configured duration.
                active = seman.AddStatusEffect(InspiredHash, true, 0, 0f, -1);
                if (active == null)
                    active = seman.GetStatusEffect(InspiredHash);
                if (active == null)
                    return;
                active.m_ttl = durationSeconds;
                active.m_time = 0f;
            }

            // The cooldown is written only after the effect has been applied or extended.
            WriteCooldown(player, cooldownKey, GetCooldownSeconds());
        }

        internal static void AppendHoverState(RuneStone runeStone, ref string hoverText)
        {
            if (!Enabled() || runeStone == null || !IsSupported(runeStone))
                return;

            Player player = Player.m_localPlayer;
            if (player == null)
                return;

            string cooldownKey;
            if (!TryBuildCooldownKey(runeStone, out cooldownKey))
                return;

            long nextTicks = ReadCooldownTicks(player, cooldownKey);
            // There are three hover states: cooling down, shown grey with the time left; used
            // before and ready again; and never used.
            double remaining = nextTicks > 0L ? GetRemainingCooldownSeconds(nextTicks) : 0d;
            if (remaining > 0d)
            {
                hoverText += "\n<color=#808080>" + Localize("$tag_runestone_inspired_cooldown_bal") + " " + FormatCooldown(remaining) + "</color>";
                return;
            }

            string messageToken = nextTicks > 0L ? "$tag_runestone_inspired_ready_again_bal" : "$tag_runestone_inspired_unused_bal";
            hoverText += "\n<color=#80FF80>" + Localize(messageToken) + "</color>";
        }

        private static void ConfigureInspired(SE_Stats inspired, SE_Stats rested)
        {
            if (inspired == null || rested == null)
                return;

            inspired.name = InspiredEffectName;
            inspired.m_nameHash = InspiredHash;
            inspired.m_name = "$tag_status_inspired_bal";
            inspired.m_tooltip = "$tag_status_inspired_tooltip_bal";
            inspired.m_category = InspiredCategory;
            inspired.m_ttl = GetDurationSeconds();
            // The icon comes from the factory's Inspired icon if there is one, then its
            // placeholder, and finally Rested's icon.
            inspired.m_icon = StatusEffectFactory.InspiredIcon != null ? StatusEffectFactory.InspiredIcon : (StatusEffectFactory.GetPlaceholderIcon() ?? rested.m_icon);
            inspired.m_flashIcon = false;
            inspired.m_cooldownIcon = false;

            // Each multiplier keeps half of Rested's bonus over 1. For example, 1.5 becomes 1.25
            // and 0.8 becomes 0.9.
            inspired.m_healthRegenMultiplier = HalfMultiplierBonus(rested.m_healthRegenMultiplier);
            inspired.m_staminaRegenMultiplier = HalfMultiplierBonus(rested.m_staminaRegenMultiplier);
            inspired.m_eitrRegenMultiplier = HalfMultiplierBonus(rested.m_eitrRegenMultiplier);
            inspired.m_raiseSkill = rested.m_raiseSkill;
            // The same skill is raised as by Rested, with half the modifier.
            inspired.m_raiseSkillModifier = rested.m_raiseSkillModifier * 0.5f;

            // When the clone is an SE_Rested, its comfort-based TTL is disabled, so the duration
            // stays at the configured value.
            SE_Rested restedRuntime = inspired as SE_Rested;
            if (restedRuntime != null)
            {
                restedRuntime.m_baseTTL = GetDurationSeconds();
                restedRuntime.m_TTLPerComfortLevel = 0f;
            }
        }

        private static float HalfMultiplierBonus(float source)
        {
            return 1f + (source - 1f) * 0.5f;
        }

        private static void ExtendDuration(StatusEffect active, float additionalSeconds)
        {
            if (active == null || additionalSeconds <= 0f)
                return;
            // For example, with ttl 600 and time 450 the remaining time is 150. Adding 600 sets
            // ttl to 1200, which leaves 750 seconds.
            float remaining = Mathf.Max(0f, active.m_ttl - active.m_time);
            active.m_ttl = active.m_time + remaining + additionalSeconds;
        }

        private static SE_Stats GetTemplate()
        {
            if (_template != null)
                return _template;
            ObjectDB db = ObjectDB.instance;
            if (db == null)
                return null;
            // Falls back to a name scan of ObjectDB, and the result may be null.
            _template = FindStatusEffect(db, InspiredEffectName) as SE_Stats;
            return _template;
        }

        private static StatusEffect FindStatusEffect(ObjectDB db, string name)
        {
            if (db == null || db.m_StatusEffects == null || string.IsNullOrEmpty(name))
                return null;
            for (int i = 0; i < db.m_StatusEffects.Count; i++)
            {
                StatusEffect effect = db.m_StatusEffects[i];
                if (effect != null && string.Equals(effect.name, name, StringComparison.Ordinal))
                    return effect;
            }
            return null;
        }

        private static bool TryBuildCooldownKey(RuneStone runeStone, out string key)
        {
            key = null;
            if (runeStone == null)
                return false;

            // The ZNetView may sit on the runestone or on an ancestor. It must have a valid ZDO to
            // provide the uid.
            ZNetView view = runeStone.GetComponentInParent<ZNetView>();
            if (view == null || !view.IsValid() || view.GetZDO() == null)
                return false;

            string prefab = GetSupportedPrefabName(runeStone) ?? "RuneStone";
            // The path runs from the runestone up to the view's transform, with each step giving a
            // name and sibling index, for example "/Root#0/Stone#2".
            string relativePath = BuildRelativeTransformPath(runeStone.transform, view.transform);
            // The prefab name and path hash apart runestones that share one ZDO.
            int stableIdentity = (prefab + "|" + relativePath).GetStableHashCode();
            key = CooldownKeyPrefix + view.GetZDO().m_uid.ToString() + "." +
                stableIdentity.ToString(CultureInfo.InvariantCulture);
            return true;
        }

        private static long ReadCooldownTicks(Player player, string key)
        {
            // A missing or unparsable value reads as 0, which means never used.
            if (player == null || player.m_customData == null || string.IsNullOrEmpty(key))
                return 0L;
            string raw;
            long value;
            return player.m_customData.TryGetValue(key, out raw) &&
                long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)
                ? value
                : 0L;
        }

        private static void WriteCooldown(Player player, string key, float cooldownSeconds)
        {
            if (player == null || string.IsNullOrEmpty(key))
                return;
            if (player.m_customData == null)
                player.m_customData = new Dictionary<string, string>();
            // A cooldown of 0 or less removes the key, so the runestone reads as never used.
            if (cooldownSeconds <= 0f)
            {
                player.m_customData.Remove(key);
                return;
            }
            // Stored as ticks of the network time, or of UtcNow when there is no ZNet.
            player.m_customData[key] = GetNetworkTime().AddSeconds(cooldownSeconds).Ticks.ToString(CultureInfo.InvariantCulture);
        }

        private static double GetRemainingCooldownSeconds(long nextTicks)
        {
            if (nextTicks <= 0L)
                return 0d;
            try
            {
                // Ticks that are out of range make the DateTime constructor throw, and the
                // cooldown is then treated as expired.
                DateTime nextUsable = new DateTime(nextTicks);
                double remaining = (nextUsable - GetNetworkTime()).TotalSeconds;
                return remaining > 0d ? remaining : 0d;
            }
            catch (ArgumentOutOfRangeException)
            {
                return 0d;
            }
        }

        private static DateTime GetNetworkTime()
        {
            return ZNet.instance != null ? ZNet.instance.GetTime() : DateTime.UtcNow;
        }

        private static string FormatCooldown(double seconds)
        {
            if (seconds <= 0d)
                return "0s";
            // Seconds are rounded up before formatting. For example, 3725.2 becomes "1h 2m" and 95
            // becomes "1m 35s".
            TimeSpan span = TimeSpan.FromSeconds(Math.Ceiling(seconds));
            if (span.TotalHours >= 1d)
                return string.Format(CultureInfo.InvariantCulture, "{0}h {1}m", (int)span.TotalHours, span.Minutes);
            if (span.TotalMinutes >= 1d)
                return string.Format(CultureInfo.InvariantCulture, "{0}m {1}s", span.Minutes, span.Seconds);
            return span.Seconds.ToString(CultureInfo.InvariantCulture) + "s";
        }

        private static string BuildRelativeTransformPath(Transform leaf, Transform root)
        {
            if (leaf == null)
                return "null";
            StringBuilder builder = new StringBuilder(128);
            Transform current = leaf;
            while (current != null)
            {
                // Each step is prepended so the path reads from the top down. The walk stops at
                // root, or at the scene root if root is not an ancestor.
                builder.Insert(0, "/" + current.name + "#" + current.GetSiblingIndex().ToString(CultureInfo.InvariantCulture));
                if (current == root)
                    break;
                current = current.parent;
            }
            return builder.ToString();
        }

        private static string GetSupportedPrefabName(RuneStone runeStone)
        {
            if (runeStone == null)
                return null;
            Transform current = runeStone.transform;
            // Walks the ancestors, so a RuneStone nested under a supported prefab also counts.
            while (current != null)
            {
                string candidate = NormalizePrefabName(current.gameObject.name);
                if (SupportedRunestones.Contains(candidate))
                    return candidate;
                current = current.parent;
            }
            return null;
        }

        private static string NormalizePrefabName(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            int cloneIndex = value.IndexOf("(Clone)", StringComparison.Ordinal);
            if (cloneIndex >= 0)
                value = value.Substring(0, cloneIndex);
            return value.Trim();
        }

        private static bool Enabled()
        {
            // A missing config entry leaves the feature enabled.
            return QualityOfLifeConfig.InspiredRunestones == null ||
                QualityOfLifeConfig.InspiredRunestones.Value;
        }

        private static float GetDurationSeconds()
        {
            // The duration defaults to 600 seconds and the cooldown to 6000 seconds. Negative
            // values are clamped to 0.
            return Mathf.Max(0f, QualityOfLifeConfig.InspiredDurationSeconds != null
                ? QualityOfLifeConfig.InspiredDurationSeconds.Value : 600f);
        }

        private static float GetCooldownSeconds()
        {
            return Mathf.Max(0f, QualityOfLifeConfig.InspiredRunestoneCooldownSeconds != null
                ? QualityOfLifeConfig.InspiredRunestoneCooldownSeconds.Value : 100f * 60f);
        }

        private static string Localize(string token)
        {
            // The raw token is returned when no localization instance exists.
            return Localization.instance != null ? Localization.instance.Localize(token) : token;
        }
    }
}
