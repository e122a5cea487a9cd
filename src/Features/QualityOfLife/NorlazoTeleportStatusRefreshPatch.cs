/*
 * Re-runs the player's environment status rules through PlayerStatusRuntimeService shortly after a
 * teleport ends or after the local player spawns. Each run is started as a coroutine on the plugin
 * and tagged with a number from the shared _epoch counter. It checks on the next frame and again
 * after a delay, then evaluates only if its number is still the latest. Starting a newer run, or
 * calling Reset, bumps the counter, so any run still waiting stops without evaluating.
 */
using Brivovel.Core;
using HarmonyLib;
using System.Collections;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife;

[HarmonyPatch(typeof(Player), nameof(Player.UpdateTeleport))]
internal static class NorlazoTeleportStatusRefreshPatch
{
    /// <summary>
    /// Only the coroutine holding the latest value may still evaluate; unchecked wraps the counter
    /// instead of throwing on overflow.
    /// </summary>
    private static int _epoch;

    internal static void Reset() { _epoch = unchecked(_epoch + 1); }

    private static int NewEpoch() { return _epoch = unchecked(_epoch + 1); }

    private static bool IsCurrent(int epoch) { return epoch == _epoch; }

    /// <summary>
    /// Passes on whether the player was teleporting before UpdateTeleport ran, so the postfix can
    /// tell that a teleport has just finished.
    /// </summary>
    private static void Prefix(Player __instance, out bool __state) { __state = __instance != null && __instance.m_teleporting; }

    private static void Postfix(Player __instance, bool __state)
    {
        // The refresh starts only on the call where teleporting goes from true before to false
        // after.
        if (CaveMushroomStatusConfig.RefreshStatusAfterTeleport == null ||
            !CaveMushroomStatusConfig.RefreshStatusAfterTeleport.Value ||
            __instance == null || __instance != Player.m_localPlayer || !__state || __instance.m_teleporting)
            return;
        // The pre-increment takes a new number, which also stops any refresh already waiting.
        if (Launch.Instance != null) Launch.Instance.StartCoroutine(RefreshAfter(__instance, unchecked(++_epoch)));
    }

    private static IEnumerator RefreshAfter(Player player, int epoch)
    {
        yield return null;
        // Waiting one frame first; a newer refresh, a lost player or a fresh teleport stops this
        // one before any evaluation.
        if (epoch != _epoch || player == null || player.m_teleporting) yield break;
        Evaluate(player);
        yield return new WaitForSeconds(0.25f);
        if (epoch == _epoch && player != null && !player.m_teleporting) Evaluate(player);
    }

    internal static void Evaluate(Player player)
    {
        if (player == null || player != Player.m_localPlayer || player.IsDead() || player.m_teleporting || player.m_seman == null)
            return;
        PlayerStatusRuntimeService.ReevaluateNow(player);
    }

    internal static IEnumerator RefreshAfterSpawn(Player player)
    {
        // Taking a new number here also stops a pending post-teleport refresh, so the two kinds of
        // refresh do not both evaluate.
        int epoch = NewEpoch();
        yield return null;
        if (!IsCurrent(epoch) || player == null || player.m_teleporting) yield break;
        Evaluate(player);
        yield return new WaitForSeconds(0.5f);
        if (IsCurrent(epoch) && player != null && !player.m_teleporting) Evaluate(player);
    }
}

[HarmonyPatch(typeof(Player), nameof(Player.OnSpawned), new[] { typeof(bool) })]
internal static class NorlazoReconnectStatusRefreshPatch
{
    private static void Postfix(Player __instance)
    {
        if (CaveMushroomStatusConfig.RefreshStatusAfterSpawn == null ||
            !CaveMushroomStatusConfig.RefreshStatusAfterSpawn.Value ||
            __instance == null || __instance != Player.m_localPlayer || Launch.Instance == null)
            return;
        Launch.Instance.StartCoroutine(NorlazoTeleportStatusRefreshPatch.RefreshAfterSpawn(__instance));
    }
}
