/*
 * Two Harmony postfixes hook head weak spots into the game. After ZNetScene.Awake,
 * NorlazoHeadWeakSpots prepares the scene's prefabs, and after each Character.Start it binds
 * collision for that one character instance.
 */
using Brivovel.Core;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife
{
    [OptionalHarmonyPatch]
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class NorlazoHeadWeakSpotPrefabPatch
    {
        /// <summary>
        /// Priority.Last together with HarmonyAfter on the two named Harmony ids runs this postfix
        /// after those patches' own Awake postfixes, so it prepares prefabs in the state they leave
        /// behind.
        /// </summary>
        [HarmonyPostfix, HarmonyPriority(Priority.Last)]
        [HarmonyAfter("brivovel.beldevio.BrivovelMonsterMayhem", "brivovel.beldevio.BrivovelHumanoidRandomizer")]
        private static void Postfix(ZNetScene __instance) { NorlazoHeadWeakSpots.PrepareScene(__instance); }
    }

    [OptionalHarmonyPatch]
    [HarmonyPatch(typeof(Character), "Start")]
    internal static class NorlazoHeadWeakSpotCollisionPatch
    {
        /// <summary>
        /// Runs after the game's Start for every Character, so each spawned instance is bound
        /// individually on top of the scene-level preparation.
        /// </summary>
        private static void Postfix(Character __instance) { NorlazoHeadWeakSpots.BindInstanceCollision(__instance); }
    }
}
