using Brivovel.Features.Exploration;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Patches.Features;

/// <summary>Rewards the local player's runestone inspection after the original interaction.</summary>
[HarmonyPatch]
internal static class InspiredRunestonePatches
{
[HarmonyPatch(typeof(RuneStone), nameof(RuneStone.Interact))]
[HarmonyPostfix]
static void RuneStoneInteractPostfix(RuneStone __instance, Humanoid __0, bool __1)
{
    // The non-short-circuit | evaluates both operands; the reward is only considered when the bool
    // argument is false.
    if (__instance == null | __1) return;
    // Only the local player is rewarded; other humanoids and remote players are ignored.
    if (!(__0 is Player player) || player == null || player != Player.m_localPlayer) return;
    InspiredRunestoneService.TryReward(__instance, player);
}

/// <summary>Appends the inspection state to the runestone hover text.</summary>
[HarmonyPatch(typeof(RuneStone), nameof(RuneStone.GetHoverText))]
[HarmonyPostfix]
static void RuneStoneGetHoverTextPostfix(RuneStone __instance, ref string __result)
{
    InspiredRunestoneService.AppendHoverState(__instance, ref __result);
}
}
