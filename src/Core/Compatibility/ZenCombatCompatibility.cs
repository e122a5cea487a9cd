using BepInEx.Bootstrap;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// Detects ZenCombat and exposes the decision NORLAZO's Hit hooks use to stay out of
    /// the way. NORLAZO's own Hit postfix still runs; only the Parry/Block changes that
    /// would fight Zen's block system are skipped.
    /// Presence-only: no hard dependency and no reference to Zen's namespaces.
    /// </summary>
    internal static class ZenCombatCompatibility
    {
        public const string AlienID = "ZenDragon.ZenCombat";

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
                    ModLog.DiagnosticInfo("Compatibility", "ZenCombat detected; conflicting Parry/Block changes are disabled.");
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
