/*
 * Binds the cooking settings into the plugin config under one section: leftovers, perfect-meal
 * chance and food-stat multiplier, and the good-meal buff's duration, cap and stamina regen. Each
 * entry is registered with the server-sync bridge as soon as it is bound. The Effective properties
 * give other crafting code sanitized values: NaN and infinity are replaced by a default, and
 * results are clamped to the same ranges the entries declare. Before Initialize, or after Reset,
 * the fields are null, and each getter falls back to its hard-coded value.
 */
using Brivovel.Core.Configuration;

namespace Brivovel.Crafting
{
    internal static class CookingContentConfig
    {
        internal static BepInEx.Configuration.ConfigEntry<bool> EnableLeftovers;
        internal static BepInEx.Configuration.ConfigEntry<float> LeftoversChance;
        internal static BepInEx.Configuration.ConfigEntry<bool> EnablePerfectMeals;
        internal static BepInEx.Configuration.ConfigEntry<float> PerfectMealMaxChance;
        internal static BepInEx.Configuration.ConfigEntry<float> PerfectMealStatMultiplier;
        internal static BepInEx.Configuration.ConfigEntry<float> GoodMealDurationSeconds;
        internal static BepInEx.Configuration.ConfigEntry<float> GoodMealMaxDurationSeconds;
        internal static BepInEx.Configuration.ConfigEntry<float> GoodMealStaminaRegenMultiplier;

        /// <summary>
        /// A null plugin returns before any binding, so every field stays null and the getters keep
        /// using their fallbacks.
        /// </summary>
        internal static void Initialize(Brivovel.Core.Launch plugin)
        {
            if (plugin == null) return;
            EnableLeftovers = ConfigurationManagerIntegration.Bind(plugin.Config,
                "18 - Cooking", "Enable Leftovers", true,
                "Allow qualifying normal food production to create Leftovers_bal.",
                100, false, null, false, null, null, false);
            ServerSyncBridge.AddConfigEntry(EnableLeftovers);
            LeftoversChance = ConfigurationManagerIntegration.Bind(plugin.Config,
                "18 - Cooking", "Leftovers Chance", 0.10f,
                "Chance per qualifying normal food item to create one Leftovers_bal. Perfect craft events never create Leftovers.",
                90, true, new BepInEx.Configuration.AcceptableValueRange<float>(0f, 1f), true, null, null, false);
            ServerSyncBridge.AddConfigEntry(LeftoversChance);
            EnablePerfectMeals = ConfigurationManagerIntegration.Bind(plugin.Config,
                "18 - Cooking", "Enable Perfect Meals", true,
                "Allow explicitly supported NORLAZO/vanilla crafted foods and prepared food inputs to roll Perfect quality from Cooking skill.",
                80, false, null, false, null, null, false);
            ServerSyncBridge.AddConfigEntry(EnablePerfectMeals);
            PerfectMealMaxChance = ConfigurationManagerIntegration.Bind(plugin.Config,
                "18 - Cooking", "Perfect Meal Max Chance", 0.35f,
                "Perfect chance at Cooking 100. Scales linearly from 0 at skill 0.",
                70, true, new BepInEx.Configuration.AcceptableValueRange<float>(0f, 1f), true, null, null, false);
            ServerSyncBridge.AddConfigEntry(PerfectMealMaxChance);
            PerfectMealStatMultiplier = ConfigurationManagerIntegration.Bind(plugin.Config,
                "18 - Cooking", "Perfect Meal Food Stat Multiplier", 1.10f,
                "Health/Stamina/Eitr multiplier for edible Perfect Meal outputs. Prepared intermediates stay non-edible.",
                60, true, new BepInEx.Configuration.AcceptableValueRange<float>(1f, 2f), false, null, null, false);
            ServerSyncBridge.AddConfigEntry(PerfectMealStatMultiplier);
            GoodMealDurationSeconds = ConfigurationManagerIntegration.Bind(plugin.Config,
                "18 - Cooking", "Good Meal Duration Seconds", 300f,
                "Duration added by one consumed Perfect Meal.",
                50, true, new BepInEx.Configuration.AcceptableValueRange<float>(30f, 3600f), false, null, null, false);
            ServerSyncBridge.AddConfigEntry(GoodMealDurationSeconds);
            GoodMealMaxDurationSeconds = ConfigurationManagerIntegration.Bind(plugin.Config,
                "18 - Cooking", "Good Meal Max Duration Seconds", 1800f,
                "Maximum additive Good Meal duration.",
                40, true, new BepInEx.Configuration.AcceptableValueRange<float>(60f, 14400f), false, null, null, false);
            ServerSyncBridge.AddConfigEntry(GoodMealMaxDurationSeconds);
            GoodMealStaminaRegenMultiplier = ConfigurationManagerIntegration.Bind(plugin.Config,
                "18 - Cooking", "Good Meal Stamina Regen Multiplier", 1.05f,
                "Stamina regeneration multiplier while Good Meal is active. Strength does not stack.",
                30, true, new BepInEx.Configuration.AcceptableValueRange<float>(1f, 1.5f), false, null, null, false);
            ServerSyncBridge.AddConfigEntry(GoodMealStaminaRegenMultiplier);
        }

        /// <summary>
        /// After this the getters behave as before Initialize: leftovers chance reads 0, perfect
        /// meals count as enabled, and numeric values use their defaults.
        /// </summary>
        internal static void Reset()
        {
            EnableLeftovers = null;
            LeftoversChance = null;
            EnablePerfectMeals = null;
            PerfectMealMaxChance = null;
            PerfectMealStatMultiplier = null;
            GoodMealDurationSeconds = null;
            GoodMealMaxDurationSeconds = null;
            GoodMealStaminaRegenMultiplier = null;
        }

        /// <summary>
        /// Yields 0 when the toggle is missing or off, otherwise the chance clamped to 0..1; for
        /// example a stored 1.5 gives 1 and NaN gives 0.10.
        /// </summary>
        internal static float EffectiveChance
        {
            get
            {
                if (EnableLeftovers == null || !EnableLeftovers.Value) return 0f;
                return Clamp01(LeftoversChance, 0.10f);
            }
        }

        /// <summary>
        /// Unlike leftovers, a missing entry counts as enabled rather than disabled.
        /// </summary>
        internal static bool PerfectMealsEnabled
        {
            get { return EnablePerfectMeals == null || EnablePerfectMeals.Value; }
        }

        internal static float EffectivePerfectMealMaxChance
        {
            get { return Clamp01(PerfectMealMaxChance, 0.35f); }
        }

        internal static float EffectivePerfectMealStatMultiplier
        {
            get { return Clamp(PerfectMealStatMultiplier, 1.1f, 1f, 2f); }
        }

        internal static float EffectiveGoodMealDurationSeconds
        {
            get { return Clamp(GoodMealDurationSeconds, 300f, 30f, 3600f); }
        }

        /// <summary>
        /// The cap is never below the per-meal duration; with a duration of 600 and a cap of 60,
        /// Max(600, 60) returns 600, so a single meal always fits under the cap.
        /// </summary>
        internal static float EffectiveGoodMealMaxDurationSeconds
        {
            get
            {
                return UnityEngine.Mathf.Max(EffectiveGoodMealDurationSeconds, Clamp(GoodMealMaxDurationSeconds, 1800f, 60f, 14400f));
            }
        }

        internal static float EffectiveGoodMealStaminaRegenMultiplier
        {
            get { return Clamp(GoodMealStaminaRegenMultiplier, 1.05f, 1f, 1.5f); }
        }

        /// <summary>
        /// A missing entry uses the fallback; NaN and infinite values also use the fallback instead
        /// of being clamped, so +Infinity gives the default, not 1.
        /// </summary>
        private static float Clamp01(BepInEx.Configuration.ConfigEntry<float> entry, float fallback)
        {
            float value = entry != null ? entry.Value : fallback;
            return float.IsNaN(value) || float.IsInfinity(value) ? fallback : UnityEngine.Mathf.Clamp01(value);
        }

        /// <summary>
        /// Same rule with explicit bounds; for example a stored regen multiplier of 3 becomes 1.5,
        /// and -Infinity becomes the 1.05 fallback.
        /// </summary>
        private static float Clamp(BepInEx.Configuration.ConfigEntry<float> entry, float fallback, float min, float max)
        {
            float value = entry != null ? entry.Value : fallback;
            return float.IsNaN(value) || float.IsInfinity(value) ? fallback : UnityEngine.Mathf.Clamp(value, min, max);
        }
    }
}
