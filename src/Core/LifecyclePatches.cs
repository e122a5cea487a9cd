/*
 * Forwards game lifecycle events to LifecycleCoordinator: audio setup after AudioMan.Awake,
 * ObjectDB setup after Awake and again after CopyOtherDB, and scene content registration before
 * ZNetScene.Awake followed by initialization after it. The ObjectDB and ZNetScene hooks use
 * Priority.First and HarmonyBefore so they run ahead of the patches registered under that other
 * Harmony ID.
 */
using HarmonyLib;
using Brivovel.Core.Lifecycle;
using Brivovel.Equipment;

namespace Brivovel.Core
{
    [HarmonyPatch]
    [CriticalHarmonyPatch]
    internal static class LifecyclePatches
    {
        [HarmonyPatch(typeof(AudioMan), "Awake")]
        [HarmonyPostfix]
        private static void AudioManAwakePostfix(AudioMan __instance)
        {
            LifecycleCoordinator.InitializeAudio(__instance);
        }

        /// <summary>
        /// Runs after the copy completes, so setup is redone on whatever contents CopyOtherDB left
        /// in this instance.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.First)]
        [HarmonyBefore("brivovel.beldevio.BrivovelMonsterMayhem")]
        private static void ObjectDbCopyOtherDbPostfix(ObjectDB __instance)
        {
            LifecycleCoordinator.ReinitializeObjectDbAfterCopy(__instance);
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.First)]
        [HarmonyBefore("brivovel.beldevio.BrivovelMonsterMayhem")]
        private static void ObjectDbAwakePostfix(ObjectDB __instance)
        {
            LifecycleCoordinator.InitializeObjectDb(__instance);
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        [HarmonyPrefix]
        [HarmonyPriority(Priority.First)]
        [HarmonyBefore("brivovel.beldevio.BrivovelMonsterMayhem")]
        private static void ZNetSceneAwakePrefix(ZNetScene __instance)
        {
            // Equipment visuals are told a new scene is starting before content is registered into
            // it, within the same prefix.
            EquipmentVisualService.BeginScene(__instance);
            LifecycleCoordinator.RegisterSceneContent(__instance);
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.First)]
        [HarmonyBefore("brivovel.beldevio.BrivovelMonsterMayhem")]
        private static void ZNetSceneAwakePostfix(ZNetScene __instance)
        {
            LifecycleCoordinator.InitializeSceneContent(__instance);
        }
    }
}
