using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Configuration;

namespace Brivovel.Locations
{
    /// <summary>
    /// Setting for the persistent dungeon and cave names given by LocationNameRuntimeService.
    /// </summary>
    internal static class LocationNamingConfig
    {
        internal static ConfigEntry<bool> Enabled;

        /// <summary>
        /// False before Initialize and after Reset.
        /// </summary>
        internal static bool IsEnabled => Enabled != null && Enabled.Value;

        internal static void Initialize(Launch plugin)
        {
            Enabled = ConfigurationManagerIntegration.Bind(plugin.Config, "34 - World - Locations", "Enable Location Names", true,
                "Give dungeons and caves persistent generated names shown in their discover labels and entrance texts. Server-synchronized gameplay setting.", 100, false, null, false, null, null, false);
            ServerSyncBridge.AddConfigEntry(Enabled);
        }

        internal static void Reset() => Enabled = null;
    }
}
