/*
 * Harmony patches that hand game events to the mod's feature services, most as thin prefixes or
 * postfixes that pass the instance through. The repair patch carries a state value from its prefix
 * to its postfix, and the echo spike patch pairs a Begin in a prefix with an End in a finalizer.
 * Two transpilers rewrite IL: one lets a registered guardian power skip the missing-stat warning,
 * and the other inserts a call before ApplyDamage. Both check the exact instruction shape first
 * and return the code unchanged when it differs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using Brivovel.Core;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using Brivovel.Features;
using Brivovel.Features.Exploration;
using Brivovel.Features.Combat;
using Brivovel.Features.Interface;
using Brivovel.Features.Forsaken;
using Brivovel.Features.Building;
using Brivovel.Features.Movement;
using Brivovel.Features.Survival;

namespace Brivovel.Patches.Features
{
    [HarmonyPatch]
    static class TombstoneRecoveryPatches
    {
        [HarmonyPatch(typeof(TombStone), nameof(TombStone.EasyFitInInventory))]
        [HarmonyPostfix]
        static void Fit(TombStone __instance, Player player, ref bool __result)
        {
            // This only widens the result. A grave the game already accepts stays accepted, and
            // otherwise the recovery service decides.
            if (!__result) __result = GraveRecoveryService.CanRecover(__instance, player);
        }

        [HarmonyPatch(typeof(TombStone), nameof(TombStone.GiveBoost))]
        [HarmonyPostfix]
        static void Boost(TombStone __instance)
        {
            GraveRecoveryService.OnRecovered(__instance);
        }

        [HarmonyPatch(typeof(TombStone), nameof(TombStone.OnTakeAllSuccess))]
        [HarmonyPostfix]
        static void TakeAll(TombStone __instance)
        {
            InterfaceQoLService.CleanupDeathPin(__instance);
        }
    }

    /// <summary>
    /// Harmony hands the value that the prefix wrote into __state to the postfix, so both services
    /// get their before-repair snapshot back after the game's Repair has run.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.Repair), new Type[] { typeof(ItemDrop.ItemData), typeof(Piece) })]
    static class AreaRepairPatches
    {
        [HarmonyPrefix]
        static void Prefix(Player __instance, ItemDrop.ItemData toolItem, [HarmonyArgument(1)] Piece target, out AreaRepairService.RepairState __state)
        {
            // BeforeRepair assigns __state as a whole through its out parameter, so it has to come
            // before the Frontier field is filled; reversing the two calls would overwrite
            // Frontier.
            AreaRepairService.BeforeRepair(__instance, toolItem, out __state);
            FrontierRestorationService.BeforeRepair(__instance, target, out __state.Frontier);
        }

        [HarmonyPostfix]
        static void Postfix(Player __instance, ItemDrop.ItemData toolItem, AreaRepairService.RepairState __state) { AreaRepairService.AfterRepair(__instance, toolItem, __state); FrontierRestorationService.AfterRepair(__instance, toolItem, __state.Frontier); }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacement), new Type[] { typeof(bool), typeof(float) })]
    [OptionalHarmonyPatch]
    static class WearNTearOnlyRepairInputPatch
    {
        [HarmonyPostfix]
        static void Postfix(Player __instance, [HarmonyArgument(0)] bool takeInput)
        {
            // takeInput is the first UpdatePlacement argument, bound by position, and is passed on
            // unchanged.
            FrontierRestorationService.TryRepairNonPiece(__instance, takeInput);
        }
    }

    [HarmonyPatch]
    [OptionalHarmonyPatch]
    static class CompactTooltipPatches
    {
        /// <summary>
        /// Priority -100 is below Harmony's default of 400 and below Priority.Last, so this postfix
        /// runs after the other GetTooltip postfixes and compacts the text they produced.
        /// </summary>
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), new Type[] { typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool) })]
        [HarmonyPostfix]
        [HarmonyPriority(-100)]
        static void ItemData_GetTooltip_FinalCompact(ref string __result)
        {
            if (!TooltipCompatibility.NorlazoPresentationEnabled() || !TooltipCompatibility.CanCompactBaseTooltip()) return;
            NorlazoTooltipStyle style = ResolveStyle();
            // The Detailed style, chosen by holding the details key, leaves the tooltip untouched,
            // and so does an empty result.
            if (style == NorlazoTooltipStyle.Detailed || string.IsNullOrEmpty(__result)) return;
            // Compact keeps up to 5 non-blank lines, while Standard or any other style keeps up to
            // 8.
            __result = Compact(__result, style == NorlazoTooltipStyle.Compact ? 5 : 8);
            // A missing config entry counts as enabled, and a missing key entry falls back to
            // LeftAlt. KeyCode.None turns the hint off.
            bool hint = QualityOfLifeConfig.NorlazoTooltipDetailsHint == null || QualityOfLifeConfig.NorlazoTooltipDetailsHint.Value;
            if (!hint) return;
            KeyCode key = QualityOfLifeConfig.NorlazoTooltipDetailsKey != null ? QualityOfLifeConfig.NorlazoTooltipDetailsKey.Value : KeyCode.LeftAlt;
            if (key == KeyCode.None) return;
            __result = (__result ?? string.Empty).TrimEnd() + "\n<color=#8F8F8F>Hold " + key + " for full details</color>";
        }

        static NorlazoTooltipStyle ResolveStyle()
        {
            KeyCode key = QualityOfLifeConfig.NorlazoTooltipDetailsKey != null ? QualityOfLifeConfig.NorlazoTooltipDetailsKey.Value : KeyCode.LeftAlt;
            // Holding the key overrides the configured style for as long as it is down. None never
            // matches.
            if (key != KeyCode.None && Input.GetKey(key)) return NorlazoTooltipStyle.Detailed;
            return QualityOfLifeConfig.NorlazoTooltipDisplayStyle != null ? QualityOfLifeConfig.NorlazoTooltipDisplayStyle.Value : NorlazoTooltipStyle.Standard;
        }

        /// <summary>
        /// Reads the text one line at a time, trims trailing whitespace and keeps non-blank lines
        /// until maxUsefulLines have been kept. A blank line adds only the break that the next kept
        /// line would otherwise add, so blank lines never survive. For example, with a limit of 2,
        /// the input A, two blank lines, 'B  ', C gives A and B on two lines, and C is cut.
        /// </summary>
        static string Compact(string source, int maxUsefulLines)
        {
            var builder = new System.Text.StringBuilder(Mathf.Min(source.Length, 768));
            int useful = 0;
            bool pendingBlank = false;
            int index = 0;
            while (index < source.Length && useful < maxUsefulLines)
            {
                int lineEnd = index;
                while (lineEnd < source.Length && source[lineEnd] != '\r' && source[lineEnd] != '\n') lineEnd++;

                int nonWhitespaceEnd = lineEnd;
                while (nonWhitespaceEnd > index && char.IsWhiteSpace(source[nonWhitespaceEnd - 1])) nonWhitespaceEnd--;
                if (nonWhitespaceEnd == index)
                {
                    if (!pendingBlank && builder.Length > 0)
                    {
                        builder.Append('\n');
                        pendingBlank = true;
                    }
                }
                else
                {
                    if (builder.Length > 0 && !pendingBlank) builder.Append('\n');
                    builder.Append(source, index, nonWhitespaceEnd - index);
                    useful++;
                    pendingBlank = false;
                }

                // A CR LF pair counts as one break, while a lone CR or a lone LF each ends a line.
                if (lineEnd < source.Length && source[lineEnd] == '\r' && lineEnd + 1 < source.Length && source[lineEnd + 1] == '\n') lineEnd++;
                index = lineEnd + 1;
            }
            return builder.ToString().TrimEnd();
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.StartGuardianPower))]
    static class CurseGuardianStatPatches
    {
        /// <summary>
        /// Inserts, just before the missing-stat warning, a call that takes the player. When it
        /// reports a registered power, the code jumps to the method's final return of true and
        /// skips the warning block.
        /// </summary>
        [HarmonyTranspiler]
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator generator)
        {
            var code = new List<CodeInstruction>(instructions);
            int warning = -1, warningCount = 0;
            // The warning literal must occur exactly once, and warning keeps the index of the last
            // match.
            for (int i = 0; i < code.Count; i++) if (code[i].opcode == OpCodes.Ldstr && object.Equals(code[i].operand, "Missing stat for guardian power: ")) { warning = i; warningCount++; }
            int branch = code.Count - 2;
            var check = typeof(ForsakenPowerService).GetMethod("HasRegisteredGuardianPower", BindingFlags.Static | BindingFlags.NonPublic);
            if (check != null)
            {
                // If the check is already called, the code was rewritten before, so it is returned
                // as is rather than given a second check.
                for (int i = 0; i < code.Count; i++) if (code[i].Calls(check)) return code;
            }
            if (check == null || warningCount != 1 || branch <= warning || code[branch].opcode != OpCodes.Ldc_I4_1 || code[branch + 1].opcode != OpCodes.Ret)
            {
                // Any shape mismatch leaves the method unchanged and records the patch as
                // degraded.
                HarmonyPatchHealthService.MarkRuntimeDegraded("Forsaken.NativeStat", "Player.StartGuardianPower warning block changed; native statistics and warnings retained");
                return code;
            }
            Label present = generator.DefineLabel(); code[branch].labels.Add(present);
            var player = new CodeInstruction(OpCodes.Ldarg_0);
            // The labels move from the warning load to the inserted ldarg.0, so branches that used
            // to reach the warning now run the check first.
            player.labels.AddRange(code[warning].labels); code[warning].labels.Clear();
            code.InsertRange(warning,new[]{player,new CodeInstruction(OpCodes.Call,check),new CodeInstruction(OpCodes.Brtrue,present)});
            return code;
        }
    }

    [HarmonyPatch(typeof(Brivovel.Core.Assets.ShaderReplacment), nameof(Brivovel.Core.Assets.ShaderReplacment.RunMaterialFix), new Type[] { typeof(bool) })]
    static class CustomExplorationMaterialPatches
    {
        [HarmonyPostfix]
        static void AfterShaderMaterialFix()
        {
            // Runs after RunMaterialFix, so the registered exploration prefabs have their
            // materials repaired once the shader fix has returned.
            CustomExplorationPrefabService.RepairRegisteredPrefabMaterials();
        }
    }
    [OptionalHarmonyPatch][HarmonyPatch(typeof(Projectile), nameof(Projectile.SpawnOnHit))]
    static class EchoSpikeProjectilePatch
    {
        [HarmonyPrefix] static void Prefix(Projectile __instance) { EchoSpikeOwnershipService.Begin(__instance); }
        /// <summary>
        /// The finalizer runs even when SpawnOnHit throws, so a Begin from the prefix is followed
        /// by End.
        /// </summary>
        [HarmonyFinalizer] static void Finalizer() { EchoSpikeOwnershipService.End(); }
    }
    [OptionalHarmonyPatch][HarmonyPatch(typeof(Aoe), nameof(Aoe.Awake))]
    static class EchoSpikeAoePatch
    {
        [HarmonyPostfix] static void Postfix(Aoe __instance) { EchoSpikeOwnershipService.AfterAoeAwake(__instance); }
    }

    [OptionalHarmonyPatch]
    [HarmonyPatch(typeof(Player), nameof(Player.UpdateDodge))]
    static class EitrArcaneStepPatches
    {
        [HarmonyPostfix]
        static void Postfix(Player __instance)
        {
            EitrTraversalService.TryArcaneStep(__instance);
        }
    }

    [HarmonyPatch]
    static class ElementalDamageReworkPatches
    {
        [HarmonyPatch(typeof(Character), "RPC_Damage", new[] { typeof(long), typeof(HitData) })]
        [HarmonyTranspiler]
        static IEnumerable<CodeInstruction> SplitBeforeApplyDamage(IEnumerable<CodeInstruction> instructions)
        {
            var code = new List<CodeInstruction>(instructions); ElementalDamageReworkService.TranspilerMatched = false;
            MethodInfo marker = AccessTools.Method(typeof(ElementalDamageReworkService), "AdjustInstantHit");
            if (marker == null) return code;
            for (int i = 0; i < code.Count; i++) if (code[i].Calls(marker)) { ElementalDamageReworkService.TranspilerMatched = true; return code; }
            string[] elements = { "AddFireDamage", "AddSpiritDamage", "AddPoisonDamage", "AddFrostDamage", "AddLightningDamage" };
            int apply = -1; int[] calls = new int[5];
            // Exactly one ApplyDamage call on Character is required, and a second one aborts the
            // rewrite.
            for (int i = 0; i < code.Count; i++) { var method = code[i].operand as MethodInfo; if (method == null || method.DeclaringType != typeof(Character)) continue; if (method.Name == "ApplyDamage") { if (apply >= 0) return code; apply = i; } }
            if (apply < 0) return code;
            int search = apply;
            // The five element calls must follow ApplyDamage in the listed order, each one found
            // after the previous one.
            for (int el = 0; el < elements.Length; el++)
            {
                calls[el] = -1;
                for (int i = search + 1; i < code.Count; i++)
                {
                    var method = code[i].operand as MethodInfo; if (method != null && method.DeclaringType == typeof(Character) && method.Name == elements[el]) { calls[el] = i; search = i; break; }
                }
                if (calls[el] < 0) return code;
                // Each element also has to occur only once after ApplyDamage, so the locals read
                // below are unambiguous.
                int after = 0; for (int i = apply + 1; i < code.Count; i++) { var method = code[i].operand as MethodInfo; if (method != null && method.DeclaringType == typeof(Character) && method.Name == elements[el]) after++; }
                if (after != 1) return code;
            }
            if (!HasExpectedZeroing(code, apply)) return code;
            // The fire and spirit calls must each load a local, and they must not load the same
            // one.
            CodeInstruction first = SavedLocal(code, calls[0]), second = SavedLocal(code, calls[1]);
            if (first == null || second == null || (first.opcode == second.opcode && object.Equals(first.operand, second.operand))) return code;
            // A label or exception block on ApplyDamage could let jumps land after the inserted
            // instructions, so such code is left alone.
            if (code[apply].labels.Count != 0 || code[apply].blocks.Count != 0) return code;
            // The post-increments keep apply just past each inserted instruction. The four
            // therefore end up in order right before ApplyDamage: HitData (argument 2), the fire
            // local, the spirit local, then the call.
            code.Insert(apply++, new CodeInstruction(OpCodes.Ldarg_2));
            code.Insert(apply++, new CodeInstruction(first.opcode, first.operand));
            code.Insert(apply++, new CodeInstruction(second.opcode, second.operand));
            code.Insert(apply, new CodeInstruction(OpCodes.Call, marker));
            ElementalDamageReworkService.TranspilerMatched = true;
            return code;
        }

        /// <summary>
        /// Searches the 96 instructions before ApplyDamage, clamped at index 0, for ldc.r4 0
        /// directly followed by stfld into DamageTypes m_poison, m_fire and m_spirit. All three
        /// must be found.
        /// </summary>
        static bool HasExpectedZeroing(IList<CodeInstruction> code, int before)
        {
            bool poison = false, fire = false, spirit = false;
            int first = Math.Max(0, before - 96);
            for (int i = first; i < before; i++)
            {
                var field = code[i].operand as FieldInfo;
                if (i == 0 || code[i].opcode != OpCodes.Stfld || field == null || field.DeclaringType != typeof(HitData.DamageTypes) ||
                    code[i - 1].opcode != OpCodes.Ldc_R4 || !(code[i - 1].operand is float) || (float)code[i - 1].operand != 0f) continue;
                if (field.Name == "m_poison") poison = true; else if (field.Name == "m_fire") fire = true; else if (field.Name == "m_spirit") spirit = true;
            }
            return poison && fire && spirit;
        }

        /// <summary>
        /// Expects ldarg.0, a local load, ldarg.2, ldfld HitData.m_variant and then the call, and
        /// returns the local load so it can be copied. Any other shape gives null, as does an
        /// address load such as ldloca.
        /// </summary>
        static CodeInstruction SavedLocal(IList<CodeInstruction> code, int call)
        {
            if (call < 4 || code[call - 4].opcode != OpCodes.Ldarg_0 || code[call - 2].opcode != OpCodes.Ldarg_2 || code[call - 1].opcode != OpCodes.Ldfld) return null;
            var field = code[call - 1].operand as FieldInfo; if (field == null || field.DeclaringType != typeof(HitData) || field.Name != "m_variant") return null;
            var load = code[call - 3]; var opcode = load.opcode;
            return opcode == OpCodes.Ldloc || opcode == OpCodes.Ldloc_S || opcode == OpCodes.Ldloc_0 || opcode == OpCodes.Ldloc_1 || opcode == OpCodes.Ldloc_2 || opcode == OpCodes.Ldloc_3 ? load : null;
        }

        [HarmonyPatch(typeof(SEMan), "AddStatusEffect", new[] { typeof(StatusEffect), typeof(bool), typeof(int), typeof(float), typeof(short) })]
        [HarmonyPrefix]
        static bool SpiritImmune(SEMan __instance, StatusEffect statusEffect, ref StatusEffect __result)
        {
            // When the service blocks the effect, __result is null and AddStatusEffect does not
            // run.
            if (!ElementalDamageReworkService.BlockImmuneNativeSpirit(__instance, statusEffect)) return true;
            __result = null; return false;
        }

        [HarmonyPatch(typeof(Character), "AddFireDamage", new[] { typeof(float), typeof(short) })]
        [HarmonyPrefix]
        static bool Fire(Character __instance, float damage, short variant)
        {
            // All five element prefixes work the same way. While the rework is active, the service
            // handles the damage and the game's Add method is skipped; otherwise the original
            // runs.
            if (!ElementalDamageReworkService.Active) return true;
            ElementalDamageReworkService.AddFire(__instance, damage, variant); return false;
        }

        [HarmonyPatch(typeof(Character), "AddSpiritDamage", new[] { typeof(float), typeof(short) })]
        [HarmonyPrefix]
        static bool Spirit(Character __instance, float damage, short variant)
        {
            if (!ElementalDamageReworkService.Active) return true;
            ElementalDamageReworkService.AddSpirit(__instance, damage, variant); return false;
        }

        [HarmonyPatch(typeof(Character), "AddPoisonDamage", new[] { typeof(float), typeof(short) })]
        [HarmonyPrefix]
        static bool Poison(Character __instance, float damage, short variant)
        {
            if (!ElementalDamageReworkService.Active) return true;
            ElementalDamageReworkService.AddPoison(__instance, damage, variant); return false;
        }

        [HarmonyPatch(typeof(Character), "AddFrostDamage", new[] { typeof(float), typeof(short) })]
        [HarmonyPrefix]
        static bool Frost(Character __instance, float damage, short variant)
        {
            if (!ElementalDamageReworkService.Active) return true;
            ElementalDamageReworkService.AddFrost(__instance, damage, variant); return false;
        }

        [HarmonyPatch(typeof(Character), "AddLightningDamage", new[] { typeof(float), typeof(short) })]
        [HarmonyPrefix]
        static bool Lightning(Character __instance, float damage, short variant)
        {
            if (!ElementalDamageReworkService.Active) return true;
            ElementalDamageReworkService.AddLightning(__instance, damage, variant); return false;
        }
    }
}
