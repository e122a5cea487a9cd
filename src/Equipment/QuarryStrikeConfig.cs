/*
 * Binds six server-synchronized entries for the pickaxe area secondary attack: an on/off toggle,
 * stamina and damage multipliers, a radius and two comma-separated prefab lists. The Effective*
 * properties return the default when an entry is unbound or holds NaN or infinity, and otherwise
 * clamp to the same ranges the entries declare. A change to any entry queues
 * QuarryStrikeService.ReconcileRuntimeConfiguration through the config coordinator. Reset detaches
 * the handlers and clears the entries.
 */
using System;
using Brivovel.Core.Configuration;
using BepInEx.Configuration;
using UnityEngine;

namespace Brivovel.Equipment
{
    /// <summary>Runtime-synchronized Quarry Strike behaviour and area constants.</summary>
    internal static class QuarryStrikeConfig
    {
        private const string Section = "11 - Equipment - Pickaxes";
        private const float DefaultSecondaryStaminaMultiplier = 2.75f;
        /// <summary>
        /// Each min/max pair is used both as the entry's acceptable range and again at read time,
        /// so a value outside it is still clamped when read.
        /// </summary>
        private const float MinStaminaMultiplier = 2.5f;
        private const float MaxStaminaMultiplier = 5f;
        private const float DefaultSecondaryDamageMultiplier = 0.65f;
        private const float MinDamageMultiplier = 0.35f;
        private const float MaxDamageMultiplier = 0.85f;
        private const float DefaultAreaRadius = 3.5f;
        private const float MinAreaRadius = 3f;
        private const float MaxAreaRadius = 5f;

        internal static ConfigEntry<bool> EnableQuarryStrike;
        internal static ConfigEntry<float> StaminaCostMultiplier;
        internal static ConfigEntry<float> PickaxeDamageMultiplier;
        internal static ConfigEntry<float> AoERadius;
        /// <summary>
        /// Raw comma-separated text with an empty default; it is not parsed in this class.
        /// </summary>
        internal static ConfigEntry<string> ExcludedPickaxePrefabs;
        internal static ConfigEntry<string> AdditionalPickaxePrefabs;

        internal static void Initialize(Core.Launch plugin)
        {
            if (plugin == null) return;

            // Order values from 100 down to 50 list the toggle first and the prefab lists last.
            EnableQuarryStrike = ConfigurationManagerIntegration.Bind(plugin.Config, Section,
                "Enable Quarry Strike", true,
                "Give compatible pickaxes without an existing secondary attack a NORLAZO-owned heavy mining AoE secondary attack.",
                100, false);
            ServerSyncBridge.AddConfigEntry(EnableQuarryStrike);

            StaminaCostMultiplier = ConfigurationManagerIntegration.Bind(plugin.Config, Section,
                "Quarry Strike Stamina Cost Multiplier", DefaultSecondaryStaminaMultiplier,
                "Heavy area strike. Stamina cost relative to the primary attack; the secondary should not outperform a single-target primary. Range: 2.5-5.", 90,
                false, new AcceptableValueRange<float>(MinStaminaMultiplier, MaxStaminaMultiplier), false, "Stamina Cost Multiplier");
            ServerSyncBridge.AddConfigEntry(StaminaCostMultiplier);

            PickaxeDamageMultiplier = ConfigurationManagerIntegration.Bind(plugin.Config, Section,
                "Quarry Strike Pickaxe Damage Multiplier", DefaultSecondaryDamageMultiplier,
                "Per-hit damage multiplier for the area secondary. This applies to every target struck; keep it lower than primary damage. Range: 0.35-0.85.", 80,
                false, new AcceptableValueRange<float>(MinDamageMultiplier, MaxDamageMultiplier), false, "Pickaxe Damage Multiplier");
            ServerSyncBridge.AddConfigEntry(PickaxeDamageMultiplier);

            AoERadius = ConfigurationManagerIntegration.Bind(plugin.Config, Section,
                "Quarry Strike AoE Radius", DefaultAreaRadius,
                "Heavy pickaxe Area strike reach in metres, matching its sledge-like sweep. Range: 3.0-5.0. Existing smaller saved values are clamped to 3.0 for the 2.0.4 release.", 70,
                false, new AcceptableValueRange<float>(MinAreaRadius, MaxAreaRadius), false, "AoE Radius");
            ServerSyncBridge.AddConfigEntry(AoERadius);

            ExcludedPickaxePrefabs = ConfigurationManagerIntegration.Bind(plugin.Config, Section,
                "Excluded Pickaxe Prefabs", string.Empty,
                "Comma-separated prefab IDs that must never receive Quarry Strike.", 60,
                false);
            ServerSyncBridge.AddConfigEntry(ExcludedPickaxePrefabs);

            AdditionalPickaxePrefabs = ConfigurationManagerIntegration.Bind(plugin.Config, Section,
                "Additional Pickaxe Prefabs", string.Empty,
                "Comma-separated compatible prefab IDs to explicitly allow even when their non-pickaxe damage profile would make automatic classification conservative. The item must still use the Pickaxes skill, deal pickaxe damage, and have no existing secondary attack.", 50,
                false);
            ServerSyncBridge.AddConfigEntry(AdditionalPickaxePrefabs);

            // Handlers are attached only after all six entries exist; Bind silently skips any that
            // are null.
            BindRuntimeHandlers();
        }

        /// <summary>
        /// Treated as enabled until the toggle is bound, matching its default of true.
        /// </summary>
        internal static bool Enabled { get { return EnableQuarryStrike == null || EnableQuarryStrike.Value; } }
        internal static float EffectiveStaminaMultiplier
        {
            // An unbound entry reads 2.75, 7 reads 5, 1 reads 2.5, and NaN falls back to 2.75.
            get { return ClampFinite(StaminaCostMultiplier != null ? StaminaCostMultiplier.Value : DefaultSecondaryStaminaMultiplier, MinStaminaMultiplier, MaxStaminaMultiplier, DefaultSecondaryStaminaMultiplier); }
        }
        internal static float EffectiveDamageMultiplier
        {
            get { return ClampFinite(PickaxeDamageMultiplier != null ? PickaxeDamageMultiplier.Value : DefaultSecondaryDamageMultiplier, MinDamageMultiplier, MaxDamageMultiplier, DefaultSecondaryDamageMultiplier); }
        }
        internal static float EffectiveRadius
        {
            // Values below the 3.0 minimum, such as 2.0, read as 3.0.
            get { return ClampFinite(AoERadius != null ? AoERadius.Value : DefaultAreaRadius, MinAreaRadius, MaxAreaRadius, DefaultAreaRadius); }
        }

        internal static void Reset()
        {
            // Handlers must be detached while the entries are still set; Unbind ignores null
            // entries, so nulling first would leave them subscribed.
            UnbindRuntimeHandlers();
            EnableQuarryStrike = null; StaminaCostMultiplier = null; PickaxeDamageMultiplier = null;
            AoERadius = null; ExcludedPickaxePrefabs = null; AdditionalPickaxePrefabs = null;
        }

        private static void BindRuntimeHandlers()
        {
            Bind(EnableQuarryStrike); Bind(StaminaCostMultiplier); Bind(PickaxeDamageMultiplier);
            Bind(AoERadius); Bind(ExcludedPickaxePrefabs); Bind(AdditionalPickaxePrefabs);
        }
        private static void UnbindRuntimeHandlers()
        {
            Unbind(EnableQuarryStrike); Unbind(StaminaCostMultiplier); Unbind(PickaxeDamageMultiplier);
            Unbind(AoERadius); Unbind(ExcludedPickaxePrefabs); Unbind(AdditionalPickaxePrefabs);
        }
        /// <summary>
        /// Removing before adding keeps exactly one subscription per entry, however often this
        /// runs.
        /// </summary>
        private static void Bind<T>(ConfigEntry<T> entry) { if (entry != null) { entry.SettingChanged -= SettingChanged; entry.SettingChanged += SettingChanged; } }
        private static void Unbind<T>(ConfigEntry<T> entry) { if (entry != null) entry.SettingChanged -= SettingChanged; }
        /// <summary>
        /// All six entries share this handler, so any change triggers the same full reconcile.
        /// </summary>
        private static void SettingChanged(object sender, EventArgs args) { SynchronizedConfigRuntimeCoordinator.Request(QuarryStrikeService.ReconcileRuntimeConfiguration); }

        /// <summary>
        /// Non-finite values return the fallback and not a range bound; for example
        /// ClampFinite(NaN, 3, 5, 3.5) returns 3.5, and ClampFinite(6, 3, 5, 3.5) returns 5.
        /// </summary>
        private static float ClampFinite(float value, float min, float max, float fallback)
        {
            if (float.IsNaN(value) || float.IsInfinity(value)) return fallback;
            return Mathf.Clamp(value, min, max);
        }
    }
}
