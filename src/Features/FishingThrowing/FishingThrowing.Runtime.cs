/*
 * Exposes the feature gate and the Throwing skill XP for launch and hit. Each XP value is read
 * from config, floored at zero, and falls back to 0.10 when the config entry is null.
 */
using Brivovel.Core.Configuration;
using UnityEngine;
namespace Brivovel.Features.FishingThrowing;

internal static class FishingThrowingRuntimeService
{
    internal static bool Enabled()
    {
        return FeatureGate.Enabled(RuntimeFeature.FishingThrowing);
    }

    internal static float ThrowXpOnLaunch =>
        FishingThrowingConfig.ThrowXpOnLaunch != null
            ? Mathf.Max(0f, FishingThrowingConfig.ThrowXpOnLaunch.Value)
            : 0.10f;

    internal static float ThrowXpOnHit =>
        FishingThrowingConfig.ThrowXpOnHit != null
            ? Mathf.Max(0f, FishingThrowingConfig.ThrowXpOnHit.Value)
            : 0.10f;
}
