/*
 * Binds eight per-tier idol success chances and two Forge balance percentages, and registers each
 * with server sync. Its getters turn entries into factors: an unbound entry yields the default,
 * NaN or infinity falls back to the default, and any other value is clamped. Only the tier chances
 * have a change handler, which queues ForgePotentialService.ApplyCurrent. Reset detaches the
 * handlers, nulls every entry and resets the service.
 */
using BepInEx.Configuration;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Equipment
{
    /// <summary>Runtime-synchronized idol chances and Forge balance constants.</summary>
    internal static class ForgePotentialConfig
    {
        private const string Section = "13 - Equipment - Forge of Potential";
        /// <summary>
        /// Default chance per tier: tier 0 is 0.80, falling by 0.05 per tier to 0.45 at tier 7;
        /// also used as the fallback when an entry is missing or not finite.
        /// </summary>
        private static readonly float[] DefaultChance = { 0.80f, 0.75f, 0.70f, 0.65f, 0.60f, 0.55f, 0.50f, 0.45f };
        // UpgradeChance remains as a compatibility alias in Q1–Q8 step order.
        internal static readonly ConfigEntry<float>[] IdolCraftChance = new ConfigEntry<float>[8];
        /// <summary>
        /// Holds the very same entry objects as IdolCraftChance, so both arrays always read the
        /// same values.
        /// </summary>
        internal static readonly ConfigEntry<float>[] UpgradeChance = new ConfigEntry<float>[8];
        internal static ConfigEntry<float> ForgeStatsPercent;
        internal static ConfigEntry<float> QualityPerkPercentPerLevel;

        internal static void Initialize(Core.Launch plugin)
        {
            if (plugin == null) return;
            // Counts down from 100: the tiers take 100 through 93, then the two percent entries
            // take 92 and 91.
            int order = 100;
            for (int tier = 0; tier < 8; tier++)
            {
                // Higher order values are listed first, so Tier 0 stays on top.
                IdolCraftChance[tier] = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, Section,
                    "Idol Craft Chance - Tier " + tier,
                    DefaultChance[tier],
                    "Shared success chance for crafting Armor/Weapon Upgrader" + tier +
                    " and refining gear with that idol. Failed crafts consume ingredients; refinement failure consequences remain vanilla.", order--,
                    false, new AcceptableValueRange<float>(0f, 1f), true));
                UpgradeChance[tier] = IdolCraftChance[tier];
                // Removing before adding keeps at most one subscription per entry if Initialize
                // runs again.
                UpgradeChance[tier].SettingChanged -= UpgradeChanged;
                UpgradeChance[tier].SettingChanged += UpgradeChanged;
            }
            // Unlike the tier entries, this entry and the perk entry below get no change handler
            // in this class.
            ForgeStatsPercent = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, Section, "Forge Extra Quality Damage Armor Percent", 100f,
                "Percent of normal per-quality Damage and Armor gain retained ONLY for the eight Forge levels above the item's normal quality cap. 100 keeps full vanilla/authored growth. Durability is unchanged.", order--,
                false, new AcceptableValueRange<float>(0f, 100f)));
            QualityPerkPercentPerLevel = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, Section, "Quality Perk Effectiveness Percent Per Level", 2f,
                "Relative strength increase per quality level beyond Q1, not percentage points added to a perk. At 2%, Q12 has 22% stronger eligible stamina/eitr perks. Movement, damage, force, backstab and penalties are excluded.", order--,
                false, new AcceptableValueRange<float>(0f, 10f)));
        }

        /// <summary>
        /// Registers the entry with server sync and returns it unchanged, so Bind calls can be
        /// wrapped inline.
        /// </summary>
        private static ConfigEntry<T> Sync<T>(ConfigEntry<T> entry)
        {
            ServerSyncBridge.AddConfigEntry(entry);
            return entry;
        }

        private static void UpgradeChanged(object sender, System.EventArgs args)
        {
            SynchronizedConfigRuntimeCoordinator.Request(ForgePotentialService.ApplyCurrent);
        }

        internal static float GetIdolCraftChance(int tier)
        {
            // Out-of-range tiers are clamped: -1 reads tier 0, and 9 reads tier 7.
            int safeTier = Mathf.Clamp(tier, 0, 7);
            ConfigEntry<float> entry = IdolCraftChance[safeTier];
            return SafeChance(entry, DefaultChance[safeTier]);
        }

        internal static float GetUpgradeChance(int step)
        {
            // Each upgrade step shares the tier with the same index.
            return GetIdolCraftChance(step);
        }

        private static float SafeChance(ConfigEntry<float> entry, float fallback)
        {
            float value = entry != null ? entry.Value : fallback;
            // Unbound entries use the fallback, non-finite values are replaced by it, and anything
            // else is clamped to 0..1, so 1.2 becomes 1.
            return float.IsNaN(value) || float.IsInfinity(value) ? fallback : Mathf.Clamp01(value);
        }

        internal static float GetForgeStatsFactor()
        {
            float value = ForgeStatsPercent != null ? ForgeStatsPercent.Value : 100f;
            // Turns the percentage into a 0..1 factor: 100 gives 1, 50 gives 0.5, 150 is clamped
            // to 1, and NaN gives 1.
            return float.IsNaN(value) || float.IsInfinity(value) ? 1f : Mathf.Clamp01(value / 100f);
        }

        internal static float GetPerkStepFactor()
        {
            float value = QualityPerkPercentPerLevel != null ? QualityPerkPercentPerLevel.Value : 2f;
            // Turns the percentage into a per-level factor capped at 0.1: 2 gives 0.02, 15 gives
            // 0.1, and a non-finite value gives 0.02.
            return float.IsNaN(value) || float.IsInfinity(value) ? 0.02f : Mathf.Clamp(value / 100f, 0f, 0.1f);
        }

        internal static void Reset()
        {
            for (int tier = 0; tier < UpgradeChance.Length; tier++)
            {
                // Handlers are detached before both arrays are cleared, because a null entry can
                // no longer be unsubscribed.
                if (UpgradeChance[tier] != null) UpgradeChance[tier].SettingChanged -= UpgradeChanged;
                UpgradeChance[tier] = null;
                IdolCraftChance[tier] = null;
            }
            ForgeStatsPercent = null;
            QualityPerkPercentPerLevel = null;
            ForgePotentialService.Reset();
        }
    }
}
