/*
 * Returns false, blocking resource use, only when the Survival feature is on and debug mode is
 * active with console cheats enabled.
 */
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features;

internal static class PlayerResourceService
{
    internal static bool AllowResourceConsumption()
    {
        if (!FeatureGate.Enabled(RuntimeFeature.Survival)) return true;
        return !(Player.m_debugMode && Console.instance != null && Console.instance.IsCheatsEnabled());
    }
}
