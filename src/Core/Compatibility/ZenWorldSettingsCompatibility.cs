using BepInEx.Bootstrap;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// Detects ZenWorldSettings and exposes the decision NORLAZO uses to suppress its
    /// conflicting Crypt Key consume behavior.
    /// Presence-only: like ZenCombatCompatibility it does not reference Zen's assembly,
    /// so the mod does not hard-depend on the plugin.
    /// </summary>
    internal static class ZenWorldSettingsCompatibility
    {
        private const string AlienID = "ZenDragon.ZenWorldSettings";

        private static bool _isLoaded;
        private static bool _checked;

        /// <summary>
        /// The result is cached after the first call; a plugin registered later is not seen until
        /// Reset.
        /// </summary>
        public static bool IsLoaded()
        {
            if (!_checked)
            {
                _isLoaded = Chainloader.PluginInfos.ContainsKey(AlienID);
                // Logged once per check, only when the plugin is present.
                if (_isLoaded)
                    ModLog.DiagnosticInfo("Compatibility", "ZenWorldSettings detected; conflicting Crypt Key consume behavior is disabled.");
                _checked = true;
            }
            return _isLoaded;
        }

        internal static void Reset()
        {
            // Clears the cache so the next IsLoaded probes again and may log again.
            _isLoaded = false;
            _checked = false;
        }
    }
}
