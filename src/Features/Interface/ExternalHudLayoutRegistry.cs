/*
 * Holds one reference to an Extra Skills XP panel and mirrors it into a HUD layout bridge under
 * the fixed key "ExtraSkillsXP". Registering a different panel first removes the old bridge entry.
 * Unregistering acts only when the caller passes the panel currently held.
 */
using Brivovel.Core.Compatibility;
using UnityEngine;

namespace Brivovel.Features.Interface
{
    public static class ExternalHudLayoutRegistry
    {
        private static RectTransform _extraSkillsXp;

        public static void RegisterExtraSkillsXp(RectTransform panel)
        {
            // Registering the same panel again skips the removal and simply registers it once
            // more.
            if (_extraSkillsXp != null && _extraSkillsXp != panel)
                SeneaLApiHudBridge.Remove("ExtraSkillsXP");
            _extraSkillsXp = panel;
            // The panel is stored even when no HUD provider exists, so ExtraSkillsXp still returns
            // it; only the bridge entry depends on HasHudProvider. Passing null removes the old
            // entry and clears the slot.
            if (panel != null && SeneaLApiHudBridge.HasHudProvider)
                SeneaLApiHudBridge.Register("ExtraSkillsXP", "Extra Skills XP / Total Level", panel);
        }

        public static void UnregisterExtraSkillsXp(RectTransform panel)
        {
            // A call with an older panel is ignored, so it cannot remove the entry of a panel
            // registered after it.
            if (_extraSkillsXp == panel) { SeneaLApiHudBridge.Remove("ExtraSkillsXP"); _extraSkillsXp = null; }
        }

        internal static RectTransform ExtraSkillsXp { get { return _extraSkillsXp; } }
        /// <summary>
        /// Removes the bridge entry unconditionally, even when no panel is held.
        /// </summary>
        internal static void Reset() { SeneaLApiHudBridge.Remove("ExtraSkillsXP"); _extraSkillsXp = null; }
    }
}
