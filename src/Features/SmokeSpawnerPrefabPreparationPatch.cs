/*
 * A Harmony postfix on SmokeSpawner.Awake passes each spawner to
 * SmokeRuntimeService.PrepareSpawner once the game's own Awake has finished.
 */
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features
{
    [HarmonyPatch(typeof(SmokeSpawner), "Awake")]
    internal static class SmokeSpawnerPrefabPreparationPatch
    {
        [HarmonyPostfix]
        private static void Postfix(SmokeSpawner __instance)
        {
            SmokeRuntimeService.PrepareSpawner(__instance);
        }
    }
}
