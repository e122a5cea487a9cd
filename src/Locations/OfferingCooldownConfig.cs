using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Configuration;

namespace Brivovel.Locations
{
    /// <summary>
    /// Settings for the rest time OfferingCooldownService puts on an altar after a boss offering.
    /// </summary>
    internal static class OfferingCooldownConfig
    {
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<int> CooldownSeconds;

        internal static void Initialize(Launch plugin)
        {
            Enabled = ConfigurationManagerIntegration.Bind(plugin.Config, "34 - World - Offerings", "Enable Offering Cooldown", false,
                "Let a boss altar rest for a while after each offering. Server-synchronized gameplay setting.", 100, false, null, false, null, null, false);
            CooldownSeconds = ConfigurationManagerIntegration.Bind(plugin.Config, "34 - World - Offerings", "Offering Cooldown Seconds", 300,
                "Seconds an altar rests after an offering before it accepts the next one. 0 turns the rest off.", 90, false, new AcceptableValueRange<int>(0, 86400), false, null, null, false);
            ServerSyncBridge.AddConfigEntry(Enabled);
            ServerSyncBridge.AddConfigEntry(CooldownSeconds);
        }

        /// <summary>
        /// Both entries are null after Reset, so readers must handle null entries.
        /// </summary>
        internal static void Reset()
        {
            Enabled = null;
            CooldownSeconds = null;
        }
    }
}
