using HarmonyLib;

namespace Brivovel.Features
{
    /// <summary>Refreshes the main menu logo once the start screen has started.</summary>
    [HarmonyPatch(typeof(FejdStartup), "Start")]
    internal static class FejdStartup_Start_ObdalixLogo
    {
        [HarmonyPostfix]
        private static void Postfix(FejdStartup __instance)
        {
            // Ticks only for a live start screen instance.
            if (__instance != null) Brivovel.Features.Interface.MainMenuLogoService.Tick();
        }
    }
}
