/*
 * Binds the server-synchronized Enable Traps switch, which defaults to true. Reset nulls the
 * entry, so Initialize must run again before Enabled is read.
 */
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Configuration;

namespace Brivovel.Features.Traps;

internal static class TrapConfig
{
    internal static ConfigEntry<bool> Enabled;
    internal static void Initialize(Launch plugin)
    {
        Enabled = ConfigurationManagerIntegration.Bind(plugin.Config, "34 - World - Traps", "Enable Traps", true,
            "Enable NORLAZO one-shot interaction traps attached to authored chests and doors. Server-synchronized gameplay setting.", 100, false, null, false, null, null, false);
        ServerSyncBridge.AddConfigEntry(Enabled);
    }
    internal static void Reset() => Enabled = null;
}
