/*
 * Decides whether NORLAZO draws its own themed tooltip presentation, its precision replacements
 * and a compacted base tooltip. The decision depends on which host-UI and loot plugins are
 * installed and on two config switches. NorlazoPresentationEnabled is the base gate.
 * CanCompactBaseTooltip and NorlazoPrecisionOverridesEnabled build on it and also yield to SeneaL
 * UI, Runeforging and Epic Loot. ZenUI presence is cached after the first check, and the log-once
 * flags stay set until Reset clears them.
 */
using BepInEx.Bootstrap;
using Brivovel.Core.Diagnostics;
using Brivovel.Features;

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// Central host-UI ownership policy.
    /// NORLAZO remains a complete balance and item-data owner under every host-UI profile.
    /// The presentation owner chooses whether NORLAZO's themed tooltip/HUD additions are exported.
    /// ZenUI and SeneaL are full host-UI replacements, so NORLAZO does not draw a competing
    /// tooltip shell under either of them.
    /// </summary>
    internal static class TooltipCompatibility
    {
        internal const string ZenUiGuid = "ZenDragon.ZenUI";

        private static bool _zenChecked;
        private static bool _zenLoaded;
        private static bool _loggedZenYield;
        private static bool _loggedPrecisionYield;

        internal static bool ZenUiLoaded
        {
            get
            {
                // PluginInfos is read once, so a plugin registered after the first read is not
                // seen until Reset.
                if (!_zenChecked)
                {
                    _zenLoaded = Chainloader.PluginInfos != null &&
                                 Chainloader.PluginInfos.ContainsKey(ZenUiGuid);
                    _zenChecked = true;
                }
                return _zenLoaded;
            }
        }

        internal static bool RuneforgingLoaded
        {
            get { return BrivovelModRegistry.IsLoaded(BrivovelModId.Runeforging); }
        }

        internal static bool EpicLootLoaded
        {
            get { return EpicLootCompatibilityService.IsLoaded; }
        }

        internal static bool NorlazoPresentationEnabled()
        {
            // A null config entry counts as enabled, so presentation stays on unless the setting
            // exists and is false.
            if (QualityOfLifeConfig.EnableNorlazoTooltipPresentation != null &&
                !QualityOfLifeConfig.EnableNorlazoTooltipPresentation.Value)
            {
                return false;
            }
            // A null entry also counts as enabled here. With ZenUI installed and the auto-disable
            // setting missing or true, presentation yields.
            if ((QualityOfLifeConfig.AutoDisableNorlazoTooltipWithZenUi == null ||
                 QualityOfLifeConfig.AutoDisableNorlazoTooltipWithZenUi.Value) && ZenUiLoaded)
            {
                if (!_loggedZenYield)
                {
                    _loggedZenYield = true;
                    ModLog.DiagnosticInfo("Compatibility",
                        "ZenUI detected; NORLAZO tooltip presentation yielded while NORLAZO gameplay/item data remains active.");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Example: presentation is enabled, SeneaL and Runeforging are absent, and Epic Loot is
        /// installed. The last term is false, so the base tooltip is not compacted.
        /// </summary>
        internal static bool CanCompactBaseTooltip()
        {
            return NorlazoPresentationEnabled() && !SeneaLUiCompatibility.IsLoaded &&
                   !RuneforgingLoaded && !EpicLootLoaded;
        }

        internal static bool NorlazoPrecisionOverridesEnabled()
        {
            if (!NorlazoPresentationEnabled()) return false;

            // SeneaL replaces the entire tooltip, so it always takes precedence
            // over NORLAZO's precision replacements.
            if (SeneaLUiCompatibility.IsLoaded)
            {
                return false;
            }

            // The yield message is logged once per Reset, naming whichever of the two plugins were
            // present on that first call.
            if (RuneforgingLoaded || EpicLootLoaded)
            {
                if (!_loggedPrecisionYield)
                {
                    _loggedPrecisionYield = true;
                    string pair = (RuneforgingLoaded && EpicLootLoaded)
                        ? "Runeforging + Epic Loot"
                        : EpicLootLoaded ? "Epic Loot" : "Runeforging";
                    ModLog.DiagnosticInfo("Compatibility",
                        pair + " detected; NORLAZO tooltip precision replacements yielded to the " +
                        "vanilla/external pipeline. NORLAZO append-only sections remain active.");
                }
                return false;
            }
            return true;
        }

        internal static string DescribePresentationOwner()
        {
            // Precedence mirrors the checks above: SeneaL, then ZenUI, then loot mods, then the
            // NORLAZO config switch.
            if (SeneaLUiCompatibility.IsLoaded)
                return "SeneaL UI (NORLAZO gameplay / append-only tooltips retained)";
            // Unlike NorlazoPresentationEnabled, this ZenUI check ignores
            // EnableNorlazoTooltipPresentation, so ZenUI is reported even when NORLAZO
            // presentation is already switched off.
            if (ZenUiLoaded && (QualityOfLifeConfig.AutoDisableNorlazoTooltipWithZenUi == null ||
                                QualityOfLifeConfig.AutoDisableNorlazoTooltipWithZenUi.Value))
                return "ZenUI";
            if (EpicLootLoaded && RuneforgingLoaded) return "NORLAZO append-only + EpicLoot + Runeforging";
            if (EpicLootLoaded) return "NORLAZO append-only + EpicLoot";
            if (RuneforgingLoaded) return "NORLAZO append-only + Runeforging";
            // If presentation is disabled at this point, only the config switch can have turned it
            // off, because the ZenUI case returned above.
            return NorlazoPresentationEnabled() ? "NORLAZO" : "Vanilla/external";
        }

        /// <summary>
        /// Clears the ZenUI cache and both log-once flags, so the next calls detect ZenUI again and
        /// may log again.
        /// </summary>
        internal static void Reset()
        {
            _zenChecked = false;
            _zenLoaded = false;
            _loggedZenYield = false;
            _loggedPrecisionYield = false;
        }
    }
}
