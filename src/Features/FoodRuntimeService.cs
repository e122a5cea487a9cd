/*
 * Replaces the curve that shrinks a food's bonuses as its time runs out. Each remaining Health,
 * Stamina and Eitr value becomes its full value times (time left / burn time) raised to a
 * configurable exponent. FoodRuntimeConfig binds the on/off switch and the exponent, and shares
 * both through ServerSyncBridge. FoodDecayService.Refresh rewrites the values on every active food
 * of a player. It leaves everything untouched when the feature is off or the exponent equals the
 * vanilla 0.3.
 */
using System.Collections.Generic;
using Brivovel.Core.Configuration;
using BepInEx.Configuration;
using UnityEngine;

namespace Brivovel.Features;

internal static class FoodRuntimeConfig
{
    private const string SectionName = "16 - Survival - Food";
    private const float DefaultExponent = 0.2f;
    private const float MinExponent = 0.05f;
    private const float MaxExponent = 0.5f;

    internal static ConfigEntry<bool> GentlerFoodDecay;
    internal static ConfigEntry<float> FoodDecayExponent;

    internal static void Initialize(Brivovel.Core.Launch plugin)
    {
        // Without a plugin the entries stay null. Enabled then reads false and EffectiveExponent
        // falls back to the default.
        if (plugin == null) return;

        GentlerFoodDecay = ConfigurationManagerIntegration.Bind(plugin.Config, SectionName, "Enable Gentler Food Decay", true, "Use NORLAZO's gentler food-stat decay curve while preserving each food's authored duration. Disable to use the vanilla decay curve.", 100, false, null, false, null, null, false);
        ServerSyncBridge.AddConfigEntry(GentlerFoodDecay);
        FoodDecayExponent = ConfigurationManagerIntegration.Bind(plugin.Config, SectionName, "Food Decay Curve Exponent", DefaultExponent, "Exponent applied to remaining food duration. Vanilla is 0.30. Lower values retain more of the original Health/Stamina/Eitr bonus near expiry; 0.20 is NORLAZO's forgiving default. Duration itself is unchanged.", 90, true, new AcceptableValueRange<float>(MinExponent, MaxExponent), false, null, null, false);
        ServerSyncBridge.AddConfigEntry(FoodDecayExponent);
    }

    internal static bool Enabled => GentlerFoodDecay != null && GentlerFoodDecay.Value;

    /// <summary>
    /// Guards against NaN, infinity and out-of-range values from synced or edited config. For
    /// example, 0.9 becomes 0.5 and NaN becomes 0.2.
    /// </summary>
    internal static float EffectiveExponent
    {
        get
        {
            float value = FoodDecayExponent != null ? FoodDecayExponent.Value : DefaultExponent;
            if (float.IsNaN(value) || float.IsInfinity(value)) return DefaultExponent;
            return Mathf.Clamp(value, MinExponent, MaxExponent);
        }
    }

    internal static void Reset()
    {
        GentlerFoodDecay = null;
        FoodDecayExponent = null;
    }
}

internal static class FoodDecayService
{
    internal const float VanillaExponent = 0.3f;

    internal static void Refresh(Player player)
    {
        if (player == null || !FoodRuntimeConfig.Enabled) return;

        List<Player.Food> foods = player.m_foods;
        if (foods == null || foods.Count == 0) return;

        float exponent = FoodRuntimeConfig.EffectiveExponent;
        // An exponent equal to the vanilla one would produce the same curve, so the existing
        // values are kept.
        if (Mathf.Approximately(exponent, VanillaExponent)) return;

        for (int i = 0; i < foods.Count; i++)
        {
            var food = foods[i];
            if (food == null || food.m_item == null || food.m_item.m_shared == null) continue;

            var shared = food.m_item.m_shared;
            float burnTime = shared.m_foodBurnTime;
            // A food with no positive burn time yields ratio 0, so its bonuses drop to zero
            // instead of dividing by zero.
            float ratio = burnTime > 0f ? Mathf.Clamp01(food.m_time / burnTime) : 0f;
            // Example: half the time left gives ratio 0.5. With exponent 0.2 that keeps 0.5^0.2 ≈
            // 0.87 of the bonus, against 0.5^0.3 ≈ 0.81 at the vanilla exponent, so a 50 health
            // food gives about 43.5 health instead of 40.6.
            float kept = ratio > 0f ? Mathf.Pow(ratio, exponent) : 0f;

            // Keep foodBurnTime, food identity and save format intact; change only
            // the derived remaining bonuses.
            food.m_health  = Mathf.Max(0f, shared.m_food) * kept;
            food.m_stamina = Mathf.Max(0f, shared.m_foodStamina) * kept;
            food.m_eitr    = Mathf.Max(0f, shared.m_foodEitr) * kept;
        }
    }
}
