/*
 * Builds a plain-text performance report when full diagnostics are enabled and writes it to the
 * diagnostics directory, replacing any earlier copy. The report starts with the interface cache's
 * own diagnostic text. It then lists the current fishing settings, some fixed ownership notes and
 * the farming scheduler's diagnostic text. Any exception is caught and logged as a warning, so a
 * failed report never reaches the caller.
 */
using System;
using System.IO;
using System.Text;
using Brivovel.Core.Configuration;
using Brivovel.Features.FishingThrowing;
using Brivovel.Features.Farming;
using Brivovel.Features.Interface;

namespace Brivovel.Core.Diagnostics;

internal static class InterfacePerformanceDiagnosticService
{
	internal static void Write()
	{
		// Returns before anything is built or written, so a disabled switch costs only this check.
		if (!UnboundConfig.FullDiagnosticsEnabled)
		{
			return;
		}
		try
		{
			StringBuilder stringBuilder = new StringBuilder(1024);
			stringBuilder.Append(InterfacePerformanceCache.BuildDiagnosticText());
			stringBuilder.AppendLine();
			stringBuilder.AppendLine("FishingFeatures");
			// A null config entry is reported as True, so the report shows the fallback rather
			// than failing on a missing binding.
			stringBuilder.AppendLine("FishingEnhancements=" + (FishingThrowingConfig.FishingEnhancements == null || FishingThrowingConfig.FishingEnhancements.Value).ToString());
			stringBuilder.AppendLine("DeeperSwimming=" + (FishingThrowingConfig.FishingDeeperSwimming == null || FishingThrowingConfig.FishingDeeperSwimming.Value).ToString());
			// A null entry prints the literal fallback "1.35"; otherwise the value is printed with
			// at most three decimals, e.g. 1.5 prints as "1.5".
			stringBuilder.AppendLine("DepthMultiplier=" + ((FishingThrowingConfig.FishingDepthMultiplier == null) ? "1.35" : FishingThrowingConfig.FishingDepthMultiplier.Value.ToString("0.###")));
			stringBuilder.AppendLine("DifficultyPerQuality=" + ((FishingThrowingConfig.FishingDifficultyPerQuality == null) ? "0.15" : FishingThrowingConfig.FishingDifficultyPerQuality.Value.ToString("0.###")));
			stringBuilder.AppendLine("MessageThrottle=" + (FishingThrowingConfig.FishingMessageThrottle == null || FishingThrowingConfig.FishingMessageThrottle.Value).ToString());
			stringBuilder.AppendLine("SpawnOwnership=MonsterMayhem");
			stringBuilder.AppendLine("FishingSkillProgressionOwner=BrivovelExtraSkills");
			stringBuilder.AppendLine("SpearfishingXpEmitter=NORLAZO -> Skills.SkillType.Fishing");
			stringBuilder.AppendLine();
			stringBuilder.AppendLine("FarmingPerformance");
			stringBuilder.AppendLine(FarmingPollinationService.BuildSchedulerDiagnosticText());
			// WriteAllText overwrites the fixed file name on every call.
			File.WriteAllText(Path.Combine(DiagnosticReportPaths.DirectoryPath, "NORLAZO_InterfaceFishingPerformance.txt"), stringBuilder.ToString());
		}
		catch (Exception ex)
		{
			// Logs the innermost exception's message under a fixed key.
			ModLog.WarningOnce("interface-fishing-diagnostics-failed", "[Diagnostics] Interface/fishing performance report failed: " + ex.GetBaseException().Message);
		}
	}
}
