namespace Brivovel.Core.Diagnostics
{
    /// <summary>
    /// State of one patch type or feature as tracked by HarmonyPatchHealthService.
    /// </summary>
    internal enum HarmonyPatchAvailability
    {
        Available,
        DisabledByCompatibility,
        CriticalFailure
    }
}
