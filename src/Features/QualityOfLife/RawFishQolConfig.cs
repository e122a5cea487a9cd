using BepInEx.Configuration;
using Brivovel.Core.Configuration;

namespace Brivovel.Features.QualityOfLife;

/// <summary>
/// Filleting stays off until Initialize runs, because NorlazoFishCutter treats a null Enabled as
/// disabled.
/// </summary>
internal static class RawFishQolConfig
{
    internal static ConfigEntry<bool> Enabled;

    internal static void Initialize(Brivovel.Core.Launch plugin)
    {
        Enabled = ConfigurationManagerIntegration.Bind(plugin.Config,
            "27 - Quality of Life - Cooking", "Fillet Fish Without Cauldron", true,
            "Use a knife or fish on a Workbench or cooking station to process fish with the actual vanilla fish recipe.", 20, false, null, false, null, null, false);
        ServerSyncBridge.AddConfigEntry(Enabled);
    }
}
