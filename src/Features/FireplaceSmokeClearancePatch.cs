/*
 * Rewrites Fireplace.CheckUnderTerrain with a Harmony transpiler so that its single five-argument
 * Physics.Raycast call goes to SmokeRuntimeService.IsBlocked instead. It first resolves both
 * methods. It then scans the IL, counting Raycast calls and looking for an earlier rewrite, and
 * swaps the call only when exactly one is found. Each outcome is reported to
 * HarmonyPatchHealthService under the same key. Every failure path returns the untouched
 * instructions, so the vanilla check keeps working.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Brivovel.Core.Diagnostics;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features;

// Replace only the one direct Physics.Raycast call with SmokeRuntimeService.IsBlocked.
[HarmonyPatch(typeof(Fireplace), "CheckUnderTerrain")]
internal static class FireplaceSmokeClearancePatch
{
    [HarmonyTranspiler]
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        // The instructions are copied into a list because they are walked twice: once to count and
        // once to rewrite.
        var source = new List<CodeInstruction>(instructions);
        var output = new List<CodeInstruction>(source.Count);
        // Matches only the overload taking two Vector3s, an out RaycastHit, a float and an int
        // mask; other Raycast overloads in the method are ignored.
        MethodInfo target = AccessTools.Method(typeof(Physics), nameof(Physics.Raycast), new[]
        {
            typeof(Vector3), typeof(Vector3), typeof(RaycastHit).MakeByRefType(), typeof(float), typeof(int)
        });
        MethodInfo replacement = AccessTools.Method(typeof(SmokeRuntimeService), nameof(SmokeRuntimeService.IsBlocked));
        if (target is null || replacement is null)
        {
            HarmonyPatchHealthService.MarkRuntimeDegraded("Smoke.FireplaceClearance",
                "expected Physics.Raycast/SmokeRuntimeService.IsBlocked method was unavailable");
            return source;
        }

        int raycastCallsites = 0;
        bool alreadyReplaced = false;
        for (int i = 0; i < source.Count; i++)
        {
            CodeInstruction instruction = source[i];
            // An existing IsBlocked call means the method was already rewritten; without this
            // check its Raycast count of zero would be reported as degraded.
            if (instruction.Calls(replacement)) alreadyReplaced = true;
            if (instruction.opcode == OpCodes.Call && Equals(instruction.operand, target)) raycastCallsites++;
        }
        if (alreadyReplaced)
        {
            HarmonyPatchHealthService.MarkAvailable("Smoke.FireplaceClearance");
            return source;
        }
        if (raycastCallsites != 1)
        {
            HarmonyPatchHealthService.MarkRuntimeDegraded("Smoke.FireplaceClearance",
                "expected exactly one clearance Physics.Raycast; found " + raycastCallsites);
            return source;
        }
        bool replaced = false;
        for (int i = 0; i < source.Count; i++)
        {
            CodeInstruction instruction = source[i];
            // Only the call target changes, and the Raycast arguments already pushed are consumed
            // by IsBlocked. IsBlocked must therefore take the same five arguments and return a
            // bool.
            if (!replaced && instruction.opcode == OpCodes.Call && Equals(instruction.operand, target))
            {
                var call = new CodeInstruction(OpCodes.Call, replacement);
                // Copying the labels and exception blocks keeps branches that jump to this call,
                // and any try/catch boundary on it, valid.
                call.labels.AddRange(instruction.labels);
                call.blocks.AddRange(instruction.blocks);
                output.Add(call);
                replaced = true;
                continue;
            }
            output.Add(instruction);
        }
        if (!replaced)
        {
            HarmonyPatchHealthService.MarkRuntimeDegraded("Smoke.FireplaceClearance",
                "Fireplace.CheckUnderTerrain raycast callsite changed; vanilla clearance retained");
            return source;
        }
        HarmonyPatchHealthService.MarkAvailable("Smoke.FireplaceClearance");
        return output;
    }
}
