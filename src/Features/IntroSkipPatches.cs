using System.Reflection;
using HarmonyLib;

namespace Brivovel.Features
{
    [HarmonyPatch]
    internal static class CinematicsManager_Awake_SkipStartupCinematic_Patch
    {
        private static MethodBase TargetMethod()
        {
            // Awake is looked up by name when the patch is applied, instead of in the attribute.
            return AccessTools.Method(typeof(CinematicsManager), "Awake");
        }

        private static void Prefix(CinematicsManager __instance)
        {
            IntroSkipService.BeforeCinematicsManagerAwake(__instance);
        }
    }

    [HarmonyPatch(typeof(Player), "OnSpawned", new[] { typeof(bool) })]
    internal static class Player_OnSpawned_SkipValkyrieIntro_Patch
    {
        // The flag is passed by ref, so the service can change it before the native OnSpawned
        // reads it.
        private static void Prefix(ref bool spawnValkyrie)
        {
            IntroSkipService.BeforePlayerSpawned(ref spawnValkyrie);
        }
    }
}
