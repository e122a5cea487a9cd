/*
 * Enforces per-category cooldowns on alchemy consumables for the local player. CanConsume blocks
 * use while a category is pending, while an effect of that category or its cooldown display effect
 * is active, or before a recorded expiry. OnConsumed records an expiry, except for the resistance
 * category, whose cooldown waits until the consumed effect ends. Update runs at most every half
 * second of real time: it turns finished pending entries into expiries, drops elapsed ones and
 * redraws the HUD cooldown effects. All state sits in static dictionaries bound to one owner
 * player; EnsureOwner reloads them from the player's custom data when the player changes, and
 * Persist writes them back as pipe-separated records.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core.Diagnostics;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Alchemy
{
    internal static class AlchemyConsumableCooldownService
    {
        /// <summary>
        /// Appended to a category to name the category of the status effect that displays its
        /// cooldown; CanConsume and StartCooldownUntil both look for that effect.
        /// </summary>
        private const string CooldownCategorySuffix = "_cooldown";
        /// <summary>
        /// Each persisted category gets one custom data key made of this prefix plus the category
        /// name.
        /// </summary>
        private const string SaveKeyPrefix = "NORLAZO.AlchemyCooldown.v1.";
        /// <summary>
        /// Only these categories are saved, reloaded and rebuilt on the HUD; cooldowns in any other
        /// category exist only in memory.
        /// </summary>
        private static readonly string[] PersistedCategories =
        {
            "norlazo_alchemy_recovery",
            "norlazo_alchemy_resistance"
        };
        /// <summary>
        /// Maps a category to the drop prefab name of the last item consumed in it, so an icon and
        /// name can be looked up again after a reload.
        /// </summary>
        private static readonly Dictionary<string, string> IconPrefabByCategory =
            new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Maps a category to the absolute UTC tick at which its cooldown ends.
        /// </summary>
        private static readonly Dictionary<string, long> ExpiryByCategory =
            new Dictionary<string, long>(StringComparer.Ordinal);
        /// <summary>
        /// Categories whose cooldown has not started yet because it waits for the consumed effect
        /// to end.
        /// </summary>
        private static readonly Dictionary<string, PendingCooldown> PendingAfterEffect =
            new Dictionary<string, PendingCooldown>(StringComparer.Ordinal);

        /// <summary>
        /// ActiveUntilUtcTicks is the fallback end used if the effect is never seen; ObservedActive
        /// records that the effect was seen active at least once.
        /// </summary>
        private sealed class PendingCooldown
        {
            internal float Seconds;
            internal Sprite Icon;
            internal string Name;
            internal string PrefabId;
            internal long ActiveUntilUtcTicks;
            internal bool ObservedActive;
        }

        /// <summary>
        /// Player the static state belongs to; when a different player arrives, EnsureOwner resets
        /// and reloads.
        /// </summary>
        private static Player _owner;
        /// <summary>
        /// Value of realtimeSinceStartup after which Update runs its next check; zero makes the
        /// next call run at once.
        /// </summary>
        private static float _nextCheck;
        /// <summary>
        /// Set once AddStatusEffect throws; after that no cooldown display effects are added until
        /// Reset.
        /// </summary>
        private static bool _hudFaulted;

        /// <summary>
        /// Clearing _owner as well means the next EnsureOwner call reloads state from the player's
        /// saved data.
        /// </summary>
        internal static void Reset()
        {
            _owner = null;
            _nextCheck = 0f;
            _hudFaulted = false;
            ExpiryByCategory.Clear();
            IconPrefabByCategory.Clear();
            PendingAfterEffect.Clear();
        }

        /// <summary>
        /// Items without a cooldown policy are always allowed. Pending entries block use even after
        /// the consumed effect vanishes, until Update converts them.
        /// </summary>
        internal static bool CanConsume(Player player, ItemDrop.ItemData item)
        {
            if (!TryResolve(player, item, out string category, out _))
                return true;

            if (PendingAfterEffect.ContainsKey(category) ||
                HasCategory(player, category) ||
                HasCategory(player, category + CooldownCategorySuffix))
                return false;

            return !ExpiryByCategory.TryGetValue(category, out long until) ||
                   DateTime.UtcNow.Ticks >= until;
        }

        /// <summary>
        /// Nothing happens unless the item was actually consumed and has a policy. The icon is the
        /// item's first icon, or else its consume effect's icon.
        /// </summary>
        internal static void OnConsumed(Player player, ItemDrop.ItemData item, bool consumed)
        {
            if (!consumed ||
                !TryResolve(player, item, out string category, out float seconds))
                return;

            Sprite icon = null;
            string name = item.m_shared != null ? item.m_shared.m_name : "Potion";
            if (item.m_shared != null &&
                item.m_shared.m_icons != null &&
                item.m_shared.m_icons.Length > 0)
                icon = item.m_shared.m_icons[0];
            if (icon == null &&
                item.m_shared != null &&
                item.m_shared.m_consumeStatusEffect != null)
                icon = item.m_shared.m_consumeStatusEffect.m_icon;

            // Stored for every consumption so StartCooldownUntil can later rebuild the icon from
            // the prefab.
            IconPrefabByCategory[category] = item.m_dropPrefab.name;
            // Only the resistance category defers its cooldown; every other category starts it at
            // once.
            if (category == "norlazo_alchemy_resistance")
            {
                // Remaining time of an active effect in this category, or the item's own effect
                // ttl when none is active.
                float observedDuration = ReadActiveEffectRemaining(player, category, item.m_shared != null ? item.m_shared.m_consumeStatusEffect : null);
                if (float.IsNaN(observedDuration) || float.IsInfinity(observedDuration))
                {
                    StatusEffect representative = item.m_shared != null
                        ? item.m_shared.m_consumeStatusEffect
                        : null;
                    observedDuration = representative != null ? representative.m_ttl : 0f;
                    if (float.IsNaN(observedDuration) || float.IsInfinity(observedDuration))
                        observedDuration = 0f;
                }
                // An Infinity status effect has no finite expiry.  Keep a
                // bounded fallback for immediate disappearance or already
                // elapsed duration; the observed active flag controls the
                // normal case.
                DateTime now = DateTime.UtcNow;
                // Clamps the fallback window between zero and just under the time left before
                // DateTime.MaxValue, so AddSeconds cannot overflow; a 300 second effect gives a
                // fallback end 300 seconds from now.
                double maximumAdditionalSeconds = Math.Max(0d, Math.Min(observedDuration, (DateTime.MaxValue - now).TotalSeconds - 3601d));
                long fallbackUntil = now.AddSeconds(maximumAdditionalSeconds).Ticks;
                PendingAfterEffect[category] = new PendingCooldown
                {
                    Seconds = seconds,
                    Icon = icon,
                    Name = name,
                    PrefabId = item.m_dropPrefab.name,
                    ActiveUntilUtcTicks = fallbackUntil,
                    ObservedActive = HasCategory(player, category)
                };
                // Saves the pending record; zeroing _nextCheck makes the next Update evaluate it
                // immediately.
                Persist(player);
                _nextCheck = 0f;
                return;
            }
            // StartCooldown ignores non-positive durations.
            StartCooldown(player, category, seconds, icon, name);
            Persist(player);
        }

        /// <summary>
        /// Only the local player is handled; EnsureOwner must run first because Persist writes
        /// nothing for a player that is not the owner.
        /// </summary>
        internal static void BeforePlayerSave(Player player)
        {
            if (player == null || player != Player.m_localPlayer) return;
            EnsureOwner(player);
            Persist(player);
        }

        /// <summary>
        /// Recreates cooldown display effects for every loaded expiry that has not passed.
        /// </summary>
        internal static void AfterPlayerSpawned(Player player)
        {
            if (player == null || player != Player.m_localPlayer) return;
            EnsureOwner(player);
            RebuildHud(player);
        }

        internal static void Update(Player player)
        {
            if (player == null || player != Player.m_localPlayer) return;
            EnsureOwner(player);
            // With nothing pending or running there is no work; the throttle check follows.
            if (PendingAfterEffect.Count == 0 && ExpiryByCategory.Count == 0) return;
            if (Time.realtimeSinceStartup < _nextCheck) return;
            _nextCheck = Time.realtimeSinceStartup + 0.5f;
            long now = DateTime.UtcNow.Ticks;

            List<string> remove = null;
            foreach (var pending in PendingAfterEffect)
            {
                // While the effect is active the entry is only marked as observed; once it is
                // gone, an observed entry or one past its fallback end is converted.
                bool active = HasCategory(player, pending.Key);
                if (active)
                    pending.Value.ObservedActive = true;
                else if (pending.Value.ObservedActive || now >= pending.Value.ActiveUntilUtcTicks)
                {
                    PendingCooldown c = pending.Value;
                    // Observed entries start their cooldown now; never-observed ones start at the
                    // fallback end. E.g. Seconds 600 with the effect gone now gives until = now +
                    // 600 × 10,000,000 ticks.
                    long start = c.ObservedActive ? now : c.ActiveUntilUtcTicks;
                    long until = start + (long)(c.Seconds * TimeSpan.TicksPerSecond);
                    // A never-observed entry whose fallback end lies more than Seconds in the past
                    // yields until <= now, so it is dropped without a cooldown.
                    if (until > now)
                        StartCooldownUntil(player, pending.Key, until, c.Icon, c.Name);
                    // Keys are collected and removed after the loop because a dictionary cannot be
                    // changed while it is enumerated.
                    if (remove == null)
                        remove = new List<string>();
                    remove.Add(pending.Key);
                }
            }
            if (remove != null)
            {
                for (int i = 0; i < remove.Count; i++)
                    PendingAfterEffect.Remove(remove[i]);
                Persist(player);
            }

            // Elapsed expiries are removed in the same two steps, then the saved records are
            // updated.
            if (ExpiryByCategory.Count > 0)
            {
                List<string> expired = null;
                foreach (KeyValuePair<string, long> cooldown in ExpiryByCategory)
                    if (cooldown.Value <= now)
                    {
                        if (expired == null) expired = new List<string>();
                        expired.Add(cooldown.Key);
                    }
                if (expired != null)
                {
                    foreach (string category in expired)
                        ExpiryByCategory.Remove(category);
                    Persist(player);
                }
            }
            // Runs on every check; StartCooldownUntil skips categories that already show a
            // cooldown effect, so no duplicates are added.
            RebuildHud(player);
        }

        private static void StartCooldown(Player player, string category, float seconds,
            Sprite icon, string name)
        {
            if (seconds <= 0f) return;
            StartCooldownUntil(player, category, DateTime.UtcNow.AddSeconds(seconds).Ticks, icon, name);
        }

        /// <summary>
        /// The expiry is recorded even when no display effect is added. Display is skipped when the
        /// HUD is disabled, the player has no SEMan, or a cooldown effect for the category already
        /// exists.
        /// </summary>
        private static void StartCooldownUntil(Player player, string category, long untilUtcTicks,
            Sprite icon, string name)
        {
            long now = DateTime.UtcNow.Ticks;
            if (untilUtcTicks <= now)
                return;
            ExpiryByCategory[category] = untilUtcTicks;
            SEMan manager = player.GetSEMan();
            if (_hudFaulted || manager == null ||
                HasCategory(player, category + CooldownCategorySuffix))
                return;
            // With no icon passed in, as from RebuildHud, both name and icon come from the stored
            // prefab's item data.
            if (icon == null &&
                ObjectDB.instance != null &&
                IconPrefabByCategory.TryGetValue(category, out string prefabId) &&
                !string.IsNullOrEmpty(prefabId))
            {
                GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabId);
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (drop != null && drop.m_itemData != null &&
                    drop.m_itemData.m_shared != null)
                {
                    ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
                    name = shared.m_name;
                    if (shared.m_icons != null && shared.m_icons.Length > 0)
                        icon = shared.m_icons[0];
                    if (icon == null &&
                        shared.m_consumeStatusEffect != null)
                        icon = shared.m_consumeStatusEffect.m_icon;
                }
            }
            // Without an icon no display effect is created, but the expiry stays tracked.
            if (icon == null)
                return;

            // Seconds left until the stored expiry; e.g. 90 × 10,000,000 ticks ahead gives a ttl
            // of 90.
            float remainingSeconds = (float)((untilUtcTicks - now) / (double)TimeSpan.TicksPerSecond);
            // The effect's category is the cooldown category, which lets HasCategory and
            // CanConsume detect it.
            SE_Stats effect = ScriptableObject.CreateInstance<SE_Stats>();
            effect.name = "SE_NORLAZO_AlchemyCooldown_" + category;
            effect.m_name = name;
            effect.m_tooltip = name;
            effect.m_category = category + CooldownCategorySuffix;
            effect.m_ttl = remainingSeconds;
            effect.m_icon = icon;
            effect.m_cooldownIcon = true;

            StatusEffect added = null;
            try { added = manager.AddStatusEffect(effect); }
            catch (Exception ex)
            {
                // One failure disables display for the rest of the session instead of retrying
                // every half second.
                _hudFaulted = true;
                ModLog.WarningOnce("alchemy.cooldown.hud",
                    "Alchemy cooldown HUD disabled for this session: " + ex.Message);
            }
            finally
            {
                // When the manager did not return this instance and does not list it, the unused
                // ScriptableObject is destroyed.
                List<StatusEffect> active = manager.GetStatusEffects();
                if (!ReferenceEquals(added, effect) &&
                    active != null && !active.Contains(effect))
                    UnityEngine.Object.Destroy(effect);
            }
        }

        /// <summary>
        /// Loading runs only when the owner changes. Valid records are pipe-separated: kind, ticks,
        /// seconds, then optional prefab name.
        /// </summary>
        private static void EnsureOwner(Player player)
        {
            if (player == _owner) return;
            Reset();
            _owner = player;
            if (player.m_customData == null) return;
            long now = DateTime.UtcNow.Ticks;
            foreach (string category in PersistedCategories)
            {
                if (!player.m_customData.TryGetValue(SaveKeyPrefix + category, out string stored) ||
                    string.IsNullOrEmpty(stored))
                    continue;
                // Records are skipped when they have fewer than three parts, fail to parse, have
                // seconds outside 0 to 3600, or have ticks outside the DateTime range.
                string[] parts = stored.Split('|');
                if (parts.Length < 3 ||
                    !long.TryParse(parts[1], System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out long value) ||
                    !float.TryParse(parts[2], System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out float seconds) ||
                float.IsNaN(seconds) || float.IsInfinity(seconds) ||
                seconds < 0f || seconds > 3600f || value < DateTime.MinValue.Ticks ||
                value > DateTime.MaxValue.Ticks)
                    continue;
                // A "D" record is a fixed expiry, kept only if it is still in the future.
                if (parts[0] == "D" && value > now)
                {
                    ExpiryByCategory[category] = value;
                    if (parts.Length >= 4) IconPrefabByCategory[category] = parts[3];
                }
                else if (parts[0] == "A" && value + (long)(seconds * TimeSpan.TicksPerSecond) > now)
                {
                    string prefab = parts.Length >= 4 ? parts[3] : string.Empty;
                    IconPrefabByCategory[category] = prefab;
                    PendingAfterEffect[category] = new PendingCooldown { ActiveUntilUtcTicks = value, Seconds = seconds, PrefabId = prefab, Name = "Potion" };
                }
            }
            // Forces the next Update to process the loaded state without waiting.
            _nextCheck = 0f;
        }

        /// <summary>
        /// A pending entry takes precedence over an expiry for the same category; categories with
        /// neither, or with an elapsed expiry, have their key removed. Seconds use the round-trip
        /// format so reloads parse the same float, and "D" records always write 0 seconds.
        /// </summary>
        private static void Persist(Player player)
        {
            if (player == null || player != _owner) return;
            if (player.m_customData == null)
                player.m_customData = new Dictionary<string, string>();
            foreach (string category in PersistedCategories)
            {
                string key = SaveKeyPrefix + category;
                if (PendingAfterEffect.TryGetValue(category, out PendingCooldown pending))
                    player.m_customData[key] = "A|" + pending.ActiveUntilUtcTicks.ToString(System.Globalization.CultureInfo.InvariantCulture) + "|" + pending.Seconds.ToString("R", System.Globalization.CultureInfo.InvariantCulture) + "|" + (pending.PrefabId ?? string.Empty);
                else if (ExpiryByCategory.TryGetValue(category, out long value) &&
                         value > DateTime.UtcNow.Ticks)
                    player.m_customData[key] = "D|" + value.ToString(
                        System.Globalization.CultureInfo.InvariantCulture) + "|0|" + (IconPrefabByCategory.TryGetValue(category, out string p) ? p : string.Empty);
                else player.m_customData.Remove(key);
            }
        }

        /// <summary>
        /// Re-adds display effects for persisted categories with future expiries, passing no icon
        /// so it is looked up from the stored prefab.
        /// </summary>
        private static void RebuildHud(Player player)
        {
            if (_hudFaulted || ExpiryByCategory.Count == 0 || player == null ||
                player.GetSEMan() == null)
                return;
            long now = DateTime.UtcNow.Ticks;
            foreach (string category in PersistedCategories)
            {
                if (!ExpiryByCategory.TryGetValue(category, out long until) || until <= now) continue;
                StartCooldownUntil(player, category, until, null, "Potion");
            }
        }


        /// <summary>
        /// Uses the first active effect of the category, reading GetRemaningTime through reflection
        /// on its type or the base StatusEffect; if that method is missing or throws, it falls back
        /// to the effect's m_ttl. Results are clamped at zero.
        /// </summary>
        private static float ReadActiveEffectRemaining(Player player, string category, StatusEffect fallback)
        {
            SEMan manager = player.GetSEMan();
            List<StatusEffect> active = manager != null ? manager.GetStatusEffects() : null;
            if (active != null)
                foreach (StatusEffect effect in active)
                    if (effect != null && string.Equals(effect.m_category, category, StringComparison.Ordinal))
                    {
                        try
                        {
                            MethodInfo method = AccessTools.Method(effect.GetType(), "GetRemaningTime") ??
                                AccessTools.Method(typeof(StatusEffect), "GetRemaningTime");
                            if (method != null) return Mathf.Max(0f, Convert.ToSingle(method.Invoke(effect, null)));
                        }
                        catch { }
                        return Mathf.Max(0f, effect.m_ttl);
                    }
            return fallback != null ? Mathf.Max(0f, fallback.m_ttl) : 0f;
        }
        /// <summary>
        /// Exact ordinal match on m_category; false when the player, manager or effect list is
        /// null.
        /// </summary>
        private static bool HasCategory(Player player, string category)
        {
            SEMan manager = player != null ? player.GetSEMan() : null;
            List<StatusEffect> active = manager != null ? manager.GetStatusEffects() : null;
            if (active == null) return false;
            for (int i = 0; i < active.Count; i++)
                if (active[i] != null &&
                    string.Equals(active[i].m_category, category, StringComparison.Ordinal))
                    return true;
            return false;
        }

        /// <summary>
        /// Accepts only the local player and items with a drop prefab, and loads owner state before
        /// any check. The policy is looked up by prefab name and must give a non-empty category and
        /// a positive cooldown.
        /// </summary>
        private static bool TryResolve(Player player, ItemDrop.ItemData item,
            out string category, out float cooldown)
        {
            category = string.Empty;
            cooldown = 0f;
            if (player == null || player != Player.m_localPlayer || item == null ||
                item.m_dropPrefab == null) return false;
            EnsureOwner(player);
            return AlchemyProductEffectFactory.TryGetExpectedConsumablePolicy(
                    item.m_dropPrefab.name, out category, out cooldown) &&
                !string.IsNullOrEmpty(category) && cooldown > 0f;
        }
    }
}
