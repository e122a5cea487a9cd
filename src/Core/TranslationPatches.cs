/*
 * Connects localization hooks to TranslationRuntimeService. The selected language is applied after
 * FejdStartup.SetupGui, and this mod's strings are injected before Localization.SetupLanguage and
 * LoadCSV run, with Priority.First putting these prefixes ahead of other prefixes.
 */
using HarmonyLib;

namespace Brivovel.Core
{
    [HarmonyPatch]
    internal static class TranslationPatches
    {
        [HarmonyPatch(typeof(FejdStartup), "SetupGui")]
        [HarmonyPostfix]
        private static void FejdStartup_SetupGui_Postfix()
        {
            TranslationRuntimeService.ApplySelectedLanguage();
        }

        /// <summary>
        /// Only this path asks the service to rerun the shader material fix.
        /// </summary>
        [HarmonyPatch(typeof(Localization), nameof(Localization.SetupLanguage))]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        private static void Localization_SetupLanguage_Prefix(Localization __instance, string language)
        {
            TranslationRuntimeService.BeforeSetupLanguage(__instance, language);
        }

        [HarmonyPatch(typeof(Localization), nameof(Localization.LoadCSV))]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        private static void Localization_LoadCsv_Prefix(Localization __instance, string language)
        {
            TranslationRuntimeService.BeforeLoadCsv(__instance, language);
        }
    }
}
