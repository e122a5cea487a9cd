/*
 * Rewrites Attack.DoMeleeAttack so its multi-hit damage falloff reads a hit count from
 * CombatTerrainCorrectionService.GetEffectiveHitCount instead of List.Count. The transpiler scans
 * the IL for one exact instruction pattern and finds the local holding the IDestructible target.
 * At both count reads it pushes the attack and that target, then calls the replacement. Any
 * mismatch sends the untouched instructions through Degrade, which records the reason with
 * HarmonyPatchHealthService. On success the service learns that the pattern matched and the health
 * key is marked available.
 */
using global::System;
using global::System.Collections.Generic;
using global::System.Reflection;
using global::System.Reflection.Emit;
using Brivovel.Core;
using Brivovel.Core.Diagnostics;
using Brivovel.Features.Combat;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features
{
    // Sole transpilation: replace the two terrain hit-count reads inside vanilla
    // 1.0.30 damage falloff. Everything else in Attack.DoMeleeAttack remains native.
    [HarmonyPatch(typeof(Attack), "DoMeleeAttack")]
    [OptionalHarmonyPatch]
    internal static class CombatTerrainCorrectionPatches
    {
        /// <summary>
        /// Key under which this patch's availability or degradation is reported.
        /// </summary>
        private const string HealthKey = "Combat.TerrainMultiHit";

        [HarmonyTranspiler]
        [HarmonyPriority(Priority.Last)]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            MethodInfo getCount = typeof(List<Attack.HitPoint>).GetProperty("Count").GetGetMethod();
            MethodInfo replacement = typeof(CombatTerrainCorrectionService).GetMethod("GetEffectiveHitCount", BindingFlags.Static | BindingFlags.NonPublic);
            FieldInfo multiHit = typeof(Attack).GetField("m_multiHit", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo lower = typeof(Attack).GetField("m_lowerDamagePerHit", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            // The replacement is looked up as a non-public static method; if it or either field
            // cannot be found, nothing is rewritten.
            if (replacement == null || multiHit == null || lower == null) return Degrade(code, "native fields or replacement unavailable");

            // Local variable types come from the original method body and are used to confirm that
            // decoded local indexes hold the expected types.
            MethodBody body = original.GetMethodBody();
            if (body == null) return Degrade(code, "native method body unavailable");
            IList<LocalVariableInfo> locals = body.LocalVariables;

            int matchIndex = -1, targetIndex = -1;
            // Starting at 3 and stopping 13 before the end keeps every index from i-3 to i+13 in
            // range. The matched shape is: if m_multiHit and m_lowerDamagePerHit and list.Count >
            // 1, then difference /= list.Count * 0.75f. With 4 hits the divisor is 4 × 0.75 = 3. A
            // count of 1 or less takes the ble branch and skips the division. All three branches
            // must share a single jump target.
            for (int i = 3; i + 13 < code.Count; i++) {
                if (!(LoadsField(code[i], lower) && code[i - 1].opcode == OpCodes.Ldarg_0 && LoadsField(code[i - 3], multiHit) &&
                    IsFalseBranch(code[i - 2]) && IsFalseBranch(code[i + 1]) && code[i + 3].Calls(getCount) &&
                    code[i + 4].opcode == OpCodes.Ldc_I4_1 && IsLessEqualBranch(code[i + 5]) && code[i + 8].Calls(getCount) &&
                    code[i + 9].opcode == OpCodes.Conv_R4 && code[i + 10].opcode == OpCodes.Ldc_R4 && Equals(code[i + 10].operand, 0.75f) &&
                    code[i + 11].opcode == OpCodes.Mul && code[i + 12].opcode == OpCodes.Div &&
                    SameTarget(code, code[i - 2].operand, code[i + 1].operand) && SameTarget(code, code[i + 1].operand, code[i + 5].operand))) continue;

                // The list local comes from the load at i+2 and the damage local from the load at
                // i+6.
                int list = LoadLocal(code[i + 2]), difference = LoadLocal(code[i + 6]);
                // The second count read must use the same list, and the quotient must be stored
                // back into the same float local.
                if (!HasType(locals, list, typeof(List<Attack.HitPoint>)) || LoadLocal(code[i + 7]) != list ||
                    !HasType(locals, difference, typeof(float)) || StoreLocal(code[i + 13]) != difference) continue;
                int target = FindTargetLoad(code, locals, i);
                // A missing target, or a second match, abandons the rewrite instead of choosing
                // between candidates.
                if (target < 0 || matchIndex >= 0) return Degrade(code, "ambiguous native melee hit target/falloff pattern");
                // The rewrite moves only labels to the new first instruction, so a count read that
                // marks an exception block would lose that marker.
                if (code[i + 3].blocks.Count != 0 || code[i + 8].blocks.Count != 0) return Degrade(code, "unexpected exception boundary at damage falloff");
                matchIndex = i; targetIndex = target;
            }
            if (matchIndex < 0) return Degrade(code, "expected native 1.0.30 multi-hit falloff pattern not found");

            // Each of the two replaced count reads grows from one instruction to three, adding
            // four in total.
            List<CodeInstruction> output = new List<CodeInstruction>(code.Count + 4);
            for (int i = 0; i < code.Count; i++) {
                CodeInstruction instruction = code[i];
                // Labels move to the new ldarg.0 so that jumps aimed at the count read land before
                // the added pushes. The list is already on the stack, so the replacement receives
                // the list, the attack and the target in that order.
                if (i == matchIndex + 3 || i == matchIndex + 8) {
                    CodeInstruction load = new CodeInstruction(OpCodes.Ldarg_0);
                    load.labels.AddRange(instruction.labels);
                    output.Add(load);
                    // A fresh copy of the located target load, so both sites read the same local.
                    output.Add(new CodeInstruction(code[targetIndex].opcode, code[targetIndex].operand));
                    output.Add(new CodeInstruction(OpCodes.Call, replacement));
                } else output.Add(instruction);
            }
            CombatTerrainCorrectionService.SetNativePatternMatched(true);
            HarmonyPatchHealthService.MarkAvailable(HealthKey);
            ModLog.Info("[CombatTerrain] Native multi-hit falloff matched (two count reads). ");
            return output;
        }

        /// <summary>
        /// Walks backward from three instructions before the match, up to 100 instructions, looking
        /// for a parameterless generic GetComponent that returns IDestructible. Its result must be
        /// stored into an IDestructible local, loaded again at once and tested with brfalse. The
        /// index of that load is returned, or -1 if none is found.
        /// </summary>
        private static int FindTargetLoad(List<CodeInstruction> code, IList<LocalVariableInfo> locals, int before)
        {
            for (int i = before - 3; i >= Math.Max(0, before - 100); i--) {
                MethodInfo method = code[i].operand as MethodInfo;
                if ((code[i].opcode != OpCodes.Call && code[i].opcode != OpCodes.Callvirt) || method == null ||
                    method.Name != "GetComponent" || !method.IsGenericMethod || method.ReturnType != typeof(IDestructible) || method.GetParameters().Length != 0) continue;
                int local = StoreLocal(code[i + 1]);
                if (HasType(locals, local, typeof(IDestructible)) && LoadLocal(code[i + 2]) == local && IsFalseBranch(code[i + 3])) return i + 2;
            }
            return -1;
        }

        /// <summary>
        /// Returns the original list, so the game keeps its native falloff; the service and the
        /// health record both note that the pattern was not used.
        /// </summary>
        private static IEnumerable<CodeInstruction> Degrade(List<CodeInstruction> code, string reason)
        {
            CombatTerrainCorrectionService.SetNativePatternMatched(false);
            HarmonyPatchHealthService.MarkRuntimeDegraded(HealthKey, reason + "; damage left vanilla");
            return code;
        }

        /// <summary>
        /// Equals on the operand compares it with the FieldInfo resolved above.
        /// </summary>
        private static bool LoadsField(CodeInstruction code, FieldInfo field) => code.opcode == OpCodes.Ldfld && Equals(code.operand, field);
        /// <summary>
        /// Harmony gives each branch its own label, so two branches jump to the same place when one
        /// instruction carries both labels.
        /// </summary>
        private static bool SameTarget(List<CodeInstruction> code, object first, object second) =>
            Equals(first, second) || (first is Label a && second is Label b && code.Exists(c => c.labels.Contains(a) && c.labels.Contains(b)));
        private static bool IsFalseBranch(CodeInstruction code) => code.opcode == OpCodes.Brfalse || code.opcode == OpCodes.Brfalse_S;
        private static bool IsLessEqualBranch(CodeInstruction code) => code.opcode == OpCodes.Ble || code.opcode == OpCodes.Ble_S;
        /// <summary>
        /// A failed decode yields -1 and an out-of-range index gives false, so neither can satisfy
        /// a type check.
        /// </summary>
        private static bool HasType(IList<LocalVariableInfo> locals, int index, Type type) => index >= 0 && index < locals.Count && locals[index].LocalType == type;

        /// <summary>
        /// Returns the local index for the short ldloc forms or the operand for ldloc and ldloc.s,
        /// and -1 for any other opcode.
        /// </summary>
        private static int LoadLocal(CodeInstruction code)
        {
            if (code.opcode == OpCodes.Ldloc_0) return 0;
            if (code.opcode == OpCodes.Ldloc_1) return 1;
            if (code.opcode == OpCodes.Ldloc_2) return 2;
            if (code.opcode == OpCodes.Ldloc_3) return 3;
            return (code.opcode == OpCodes.Ldloc || code.opcode == OpCodes.Ldloc_S) ? LocalOperand(code.operand) : -1;
        }

        /// <summary>
        /// Same decoding as LoadLocal, applied to the stloc forms.
        /// </summary>
        private static int StoreLocal(CodeInstruction code)
        {
            if (code.opcode == OpCodes.Stloc_0) return 0;
            if (code.opcode == OpCodes.Stloc_1) return 1;
            if (code.opcode == OpCodes.Stloc_2) return 2;
            if (code.opcode == OpCodes.Stloc_3) return 3;
            return (code.opcode == OpCodes.Stloc || code.opcode == OpCodes.Stloc_S) ? LocalOperand(code.operand) : -1;
        }

        /// <summary>
        /// An operand may be a LocalVariableInfo, which LocalBuilder derives from, or a raw integer
        /// of one of several widths; anything else gives -1.
        /// </summary>
        private static int LocalOperand(object value)
        {
            LocalVariableInfo info = value as LocalVariableInfo;
            if (info != null) return info.LocalIndex;
            if (value is byte) return (byte)value;
            if (value is short) return (short)value;
            if (value is ushort) return (ushort)value;
            return value is int ? (int)value : -1;
        }
    }
}
