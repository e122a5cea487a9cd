/*
 * Binds one server-synchronized setting that chooses the physical armor reduction curve and
 * exposes it through Current. Initialize must run before Current reflects the configured value.
 * Reset clears the entry so a later Initialize binds it again.
 */
using BepInEx;
using BepInEx.Configuration;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Equipment
{
    /// <summary>Physical armor reduction curves, named in the config description.</summary>
    internal enum ArmorReductionProfile
    {
        Conservative, Balanced, Bulwark
    }

    internal static class ArmorReductionConfig
    {
        internal static ConfigEntry<ArmorReductionProfile> Profile;

        internal static void Initialize(Brivovel.Core.Launch plugin)
        {
            // A null plugin leaves Profile unbound, so Current keeps returning Balanced.
            if (plugin == null) return;

            // Profile — server-synchronized physical armor reduction curve.
            Profile = ConfigurationManagerIntegration.Bind(plugin.Config,
                "12 - Equipment - Armor Reduction",
                "Armor Reduction Profile", ArmorReductionProfile.Balanced,
                "Server-synchronized physical armor reduction curve: Conservative " +
                "(lighter protection), Balanced (default), or Bulwark (greater protection " +
                "at higher armor). All profiles approach a 75% reduction cap. Affects " +
                "physical damage only; does not change equipment armor values, active " +
                "blocking, parry, or belts.",
                order: 100);
            ServerSyncBridge.AddConfigEntry(Profile);
        }

        internal static ArmorReductionProfile Current
        {
            // Before Initialize or after Reset this yields Balanced, the same value as the bound
            // default, so callers never see a null entry.
            get { return Profile != null ? Profile.Value : ArmorReductionProfile.Balanced; }
        }

        // Drops the cached entry so the next Initialize call rebinds it.
        internal static void Reset()
        {
            Profile = null;
        }
    }
}
