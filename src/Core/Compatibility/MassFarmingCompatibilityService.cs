/*
 * Makes a planting plugin's placement preview check the real ghost's full ingredient list. A
 * Harmony transpiler redirects the plugin's one Player.HaveRequirements call to
 * HavePreviewRequirements. Installation does nothing unless the plugin is loaded with an instance
 * and its postfix has the expected signature, and any failure is logged once while leaving the
 * plugin's code unpatched. At run time, the replacement derives a planted quantity from the fake
 * piece's single requirement. It then briefly gives the fake piece every active real requirement
 * scaled by that quantity, and always restores the fake piece's own array afterwards.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core.Compatibility
{
    /// <summary>
    /// Keeps MassFarming's placement preview consistent with its decorated
    /// multi-ingredient cost, without changing its planting patch or config.
    /// </summary>
    internal static class MassFarmingCompatibilityService
    {
        /// <summary>
        /// Looked up as a chainloader key; if it is absent, InstallIfPresent does nothing.
        /// </summary>
        private const string PluginGuid = "xeio.MassFarming";

        // MassFarming's postfix checks HaveRequirements against a single-ingredient
        // fake piece. The preview temporarily swaps in the real ghost's ingredients,
        // each scaled by the planted quantity, and restores the fake piece afterwards.
        private static bool _previewInUse;
        /// <summary>
        /// Written by the transpiler, which Harmony runs inside Patch, so it is cleared before
        /// Patch and read right after it to report success.
        /// </summary>
        private static bool _callReplaced;
        /// <summary>
        /// Shared buffer reused across calls and resized only when the active ingredient count
        /// changes.
        /// </summary>
        private static Piece.Requirement[] _previewRequirements = Array.Empty<Piece.Requirement>();

        internal static void InstallIfPresent(Harmony harmony)
        {
            PluginInfo plugin;
            if (harmony == null || Chainloader.PluginInfos == null ||
                !Chainloader.PluginInfos.TryGetValue(PluginGuid, out plugin) ||
                plugin == null || plugin.Instance == null)
                return;

            try
            {
                // throwOnError is false, so a missing type yields null and leads to the warning
                // branch rather than the catch.
                Type type = plugin.Instance.GetType().Assembly.GetType("MassFarming.MassPlant", throwOnError: false);
                MethodInfo target = type?.GetMethod(
                    "UpdatePlacementGhostPostfix",
                    BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic,
                    null,
                    new[] { typeof(Player), typeof(bool) },
                    null);
                MethodInfo transpiler = typeof(MassFarmingCompatibilityService)
                    .GetMethod(nameof(PreviewTranspiler), BindingFlags.Static | BindingFlags.NonPublic);
                // A missing method, non-void return or missing transpiler leaves the plugin
                // unpatched.
                if (target == null || target.ReturnType != typeof(void) || transpiler == null)
                {
                    ModLog.WarningOnce("MassFarming.PreviewShape",
                        "MassFarming preview API not recognized; NORLAZO left its planting code unchanged.");
                    return;
                }

                _callReplaced = false;
                harmony.Patch(target, transpiler: new HarmonyMethod(transpiler));
                if (_callReplaced)
                    ModLog.Info("[Compatibility] MassFarming: multi-ingredient planting preview enabled.");
            }
            catch (Exception ex)
            {
                ModLog.WarningOnce("MassFarming.PreviewInstall",
                    "MassFarming preview compatibility could not be installed: " + ex.Message);
            }
        }

        /// <summary>
        /// Counts every call to the two-argument HaveRequirements overload and rewrites only when
        /// there is exactly one; zero or several calls return the code unchanged.
        /// </summary>
        private static IEnumerable<CodeInstruction> PreviewTranspiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);
            MethodInfo original = typeof(Player).GetMethod(
                nameof(Player.HaveRequirements),
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                null,
                new[] { typeof(Piece), typeof(Player.RequirementMode) },
                null);
            MethodInfo replacement = typeof(MassFarmingCompatibilityService)
                .GetMethod(nameof(HavePreviewRequirements), BindingFlags.Static | BindingFlags.NonPublic);

            int callIndex = -1;
            int callCount = 0;
            if (original != null && original.ReturnType == typeof(bool) && replacement != null)
            {
                for (int i = 0; i < code.Count; i++)
                {
                    // An instance call may be emitted as Call or Callvirt, so both opcodes are
                    // checked.
                    if ((code[i].opcode == OpCodes.Call || code[i].opcode == OpCodes.Callvirt) &&
                        object.Equals(code[i].operand, original))
                    {
                        callIndex = i;
                        callCount++;
                    }
                }
            }

            if (callCount != 1)
            {
                _callReplaced = false;
                ModLog.WarningOnce("MassFarming.PreviewCallSite",
                    "MassFarming preview call site changed; NORLAZO left it unmodified.");
                return code;
            }

            // The replacement is static, and its parameters (player, piece, mode) match the stack
            // the instance call leaves: receiver first, then the two arguments.
            code[callIndex].opcode = OpCodes.Call;
            code[callIndex].operand = replacement;
            _callReplaced = true;
            return code;
        }

        private static bool HavePreviewRequirements(Player player, Piece fakePiece, Player.RequirementMode mode)
        {
            // A nested call made while the buffer is swapped in, or any mode other than CanBuild,
            // goes straight to the normal check. A null player or piece yields false.
            if (player == null || fakePiece == null || _previewInUse || mode != Player.RequirementMode.CanBuild)
                return player != null && fakePiece != null && player.HaveRequirements(fakePiece, mode);

            GameObject ghostObject = player.m_placementGhost;
            Piece realGhost = ghostObject != null ? ghostObject.GetComponent<Piece>() : null;
            Piece.Requirement[] fakeResources = fakePiece.m_resources;
            Piece.Requirement[] realResources = realGhost != null ? realGhost.m_resources : null;
            // Falls back unless the fake piece has exactly one requirement, the real ghost is a
            // different piece with at least two, and the two arrays differ.
            if (realGhost == null || ReferenceEquals(realGhost, fakePiece) ||
                fakeResources == null || fakeResources.Length != 1 || fakeResources[0] == null ||
                realResources == null || realResources.Length < 2 ||
                ReferenceEquals(fakeResources, realResources))
                return player.HaveRequirements(fakePiece, mode);

            // The first active requirement (non-null item, positive amount) is the one the fake
            // piece is expected to repeat.
            Piece.Requirement step = null;
            int activeStepCount = 0;
            for (int i = 0; i < realResources.Length; i++)
            {
                Piece.Requirement resource = realResources[i];
                if (resource == null || resource.m_resItem == null || resource.m_amount <= 0)
                    continue;
                if (step == null)
                    step = resource;
                activeStepCount++;
            }

            // Example: real ingredients 2 of item A and 3 of item B, fake piece asks for 10 of A,
            // so quantity is 10 / 2 = 5 and the preview needs 10 A and 15 B. A fake amount of 9
            // fails 9 % 2 and falls back.
            if (activeStepCount < 2 || step == null || fakeResources[0].m_resItem != step.m_resItem ||
                fakeResources[0].m_amount <= 0 || fakeResources[0].m_amount % step.m_amount != 0)
                return player.HaveRequirements(fakePiece, mode);

            int quantity = fakeResources[0].m_amount / step.m_amount;
            // A scaled resource total that overflows an int cannot be afforded.
            for (int i = 0; i < realResources.Length; i++)
            {
                Piece.Requirement resource = realResources[i];
                if (resource == null || resource.m_resItem == null || resource.m_amount <= 0)
                    continue;
                // Checked before anything is changed, so an overflow returns false with the fake
                // piece untouched.
                if ((long)resource.m_amount * quantity > int.MaxValue)
                    return false;
            }

            if (_previewRequirements.Length != activeStepCount)
            {
                _previewRequirements = new Piece.Requirement[activeStepCount];
                for (int i = 0; i < activeStepCount; i++)
                    _previewRequirements[i] = new Piece.Requirement();
            }

            // Set before calling HaveRequirements, so a reentrant call through the patched path
            // takes the fallback instead of overwriting the buffer.
            _previewInUse = true;
            try
            {
                int output = 0;
                for (int i = 0; i < realResources.Length; i++)
                {
                    Piece.Requirement resource = realResources[i];
                    if (resource == null || resource.m_resItem == null || resource.m_amount <= 0)
                        continue;
                    // output counts only active requirements, matching activeStepCount and
                    // therefore the buffer length.
                    Piece.Requirement preview = _previewRequirements[output++];
                    preview.m_resItem = resource.m_resItem;
                    preview.m_amount = resource.m_amount * quantity;
                    preview.m_amountPerLevel = resource.m_amountPerLevel;
                    preview.m_recover = resource.m_recover;
                }

                // The fake piece sees the scaled list only for this call.
                fakePiece.m_resources = _previewRequirements;
                return player.HaveRequirements(fakePiece, mode);
            }
            finally
            {
                // Runs even if HaveRequirements throws; the item references are cleared so the
                // shared buffer holds none between calls.
                fakePiece.m_resources = fakeResources;
                for (int i = 0; i < _previewRequirements.Length; i++)
                    _previewRequirements[i].m_resItem = null;
                _previewInUse = false;
            }
        }
    }
}
