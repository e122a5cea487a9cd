/*
 * Sorts a food into Health, Stamina or Eitr by whichever stat is clearly highest. It returns
 * Hybrid when two or three stats tie within 0.01, and None when every stat is zero or negative.
 * Negative stats are treated as zero.
 */
using UnityEngine;

namespace Brivovel.Features;

internal static class FoodProfileService
{
    private const float TieTolerance = 0.01f;

    internal static FoodProfileKind Classify(ItemDrop.ItemData item)
    {
        if (item == null || item.m_shared == null) return FoodProfileKind.None;
        return Classify(item.m_shared.m_food, item.m_shared.m_foodStamina, item.m_shared.m_foodEitr);
    }

    internal static FoodProfileKind Classify(float health, float stamina, float eitr)
    {
        health = Mathf.Max(0f, health);
        stamina = Mathf.Max(0f, stamina);
        eitr = Mathf.Max(0f, eitr);
        float maximum = Mathf.Max(health, Mathf.Max(stamina, eitr));
        if (maximum <= 0f) return FoodProfileKind.None;

        int leadingCount =
            (Mathf.Abs(health - maximum) <= TieTolerance ? 1 : 0) +
            (Mathf.Abs(stamina - maximum) <= TieTolerance ? 1 : 0) +
            (Mathf.Abs(eitr - maximum) <= TieTolerance ? 1 : 0);

        // Example: health 30 and stamina 30.005 both lie within 0.01 of the maximum, so
        // leadingCount is 2 and the result is Hybrid.
        if (leadingCount != 1) return FoodProfileKind.Hybrid;
        if (Mathf.Abs(health - maximum) <= TieTolerance) return FoodProfileKind.Health;
        if (Mathf.Abs(stamina - maximum) <= TieTolerance) return FoodProfileKind.Stamina;
        return FoodProfileKind.Eitr;
    }
}
