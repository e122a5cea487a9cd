/*
 * Turns off the startup cinematic and the Valkyrie arrival for new characters when quality of life
 * is enabled and the matching config switch is on. Each method is called with the value it
 * changes, before that value is used.
 */
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features;

internal static class IntroSkipService
{
    internal static void BeforeCinematicsManagerAwake(CinematicsManager manager)
    {
        if (!QualityOfLifeEnabled() || QualityOfLifeConfig.SkipStartupCinematic == null || !QualityOfLifeConfig.SkipStartupCinematic.Value || manager == null) return;
        manager.m_introOnStartup = false;
    }

    internal static void BeforePlayerSpawned(ref bool spawnValkyrie)
    {
        // Only ever changes true to false. A caller that already passed false is left as it was.
        if (!spawnValkyrie || !QualityOfLifeEnabled() || QualityOfLifeConfig.SkipNewCharacterValkyrieIntro == null || !QualityOfLifeConfig.SkipNewCharacterValkyrieIntro.Value) return;
        spawnValkyrie = false;
    }

    private static bool QualityOfLifeEnabled() => FeatureGate.Enabled(RuntimeFeature.QualityOfLife);
}
