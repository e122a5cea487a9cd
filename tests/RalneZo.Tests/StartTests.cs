/*
 * Checks that the plug-in started fully: all seven Awake stages appear in the timings report, the
 * start log shows success without errors, no Harmony patch failed or was disabled, and a generated
 * status effect is present. A second test checks the help command's list.
 */
using System.IO;
using Brivovel.Core.Diagnostics;
using Xunit;

namespace RalneZo.Tests
{
    public class StartTests
    {
        [Fact]
        public void EveryStageRunsAndNoPatchTypeFails()
        {
            Host host = Host.Instance;

            Assert.NotNull(host.Console);
            string timings = File.ReadAllText(DiagnosticReportPaths.GetPath("NORLAZO_StartupTimings.txt"));
            // Each stage from 1 to 7 is logged as "Awake n/7", for example "Awake 3/7".
            for (int stage = 1; stage <= 7; stage++)
                Assert.Contains("Awake " + stage + "/7", timings);
            Assert.Contains("initialized.", host.StartLog);
            Assert.DoesNotContain("initialization failed", host.StartLog);
            Assert.DoesNotContain("[Error", host.StartLog);
            Assert.Equal(0, HarmonyPatchHealthService.CriticalFailureCount);
            Assert.Equal(0, HarmonyPatchHealthService.DisabledCount);
            Assert.Contains(ObjectDB.instance.m_StatusEffects, effect => effect.name == "SE_Scorched_bal");
        }

        [Fact]
        public void HelpListsTheCommands()
        {
            string output = Host.Instance.Run("norlazo_help");

            foreach (string command in new[] { "norlazo_status", "norlazo_diag", "norlazo_design_audit", "norlazo_validate_release", "norlazo_diag_staticrock", "norlazo_perf_snapshot", "norlazo_instance_census" })
                Assert.Contains(command, output);
        }
    }
}
