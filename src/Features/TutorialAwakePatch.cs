/*
 * After vanilla Tutorial.Awake, a postfix found by its name passes the instance to
 * TutorialRegistry.ApplyTo.
 */
using HarmonyLib;

namespace Brivovel.Features;

[HarmonyPatch(typeof(Tutorial), "Awake")]
internal static class TutorialAwakePatch
{
    private static void Postfix(Tutorial __instance) => TutorialRegistry.ApplyTo(__instance);
}
