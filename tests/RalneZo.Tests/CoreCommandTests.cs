/*
 * Runs the plug-in's console commands through the shared host, then checks their replies and the
 * report files they write under the BepInEx config path. The census test first places test objects
 * around the local player. Debug Mode and Extended Diagnostics are changed only inside single
 * tests and set back in finally blocks, because the host and its settings are shared by every
 * test.
 */
using System.IO;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Xunit;

namespace RalneZo.Tests
{
    public class CoreCommandTests
    {
        [Theory]
        [InlineData("norlazo_diag", "NORLAZO_TechnicalClosure.txt")]
        [InlineData("norlazo_validate_release", "NORLAZO_ReleaseValidation.txt")]
        [InlineData("norlazo_diag_staticrock", "NORLAZO_StaticRockMaterials.txt")]
        [InlineData("norlazo_perf_snapshot", "NORLAZO_PerformanceSnapshot.txt")]
        [InlineData("norlazo_instance_census", "NORLAZO_InstanceCensus.txt")]
        public void CommandPrintsItsReplyAndWritesItsReportUnderTheConfigPath(string command, string report)
        {
            Assert.NotNull(Host.Instance.Console);
            string path = DiagnosticReportPaths.GetPath(report);
            Assert.StartsWith(BepInEx.Paths.ConfigPath, path);
            // Deleting any old report first means the existence and length checks below prove that
            // this run wrote it.
            if (File.Exists(path)) File.Delete(path);

            string output = Host.Instance.Run(command);

            Assert.Contains("[NORLAZO] ", output);
            // The reply must name the report directory so the user can find the file.
            Assert.Contains(DiagnosticReportPaths.DirectoryPath, output);
            Assert.True(File.Exists(path));
            Assert.NotEqual(0, new FileInfo(path).Length);
        }

        [Fact]
        public void CensusCountsLiveInstancesByPrefabAndDistanceButNotStagedOnes()
        {
            UnityEngine.Vector3 player = Player.m_localPlayer.transform.position;
            // Both live objects carry a ZNetView and a "(Clone)" suffix, yet the expected census
            // row lists them under the name without the suffix.
            UnityEngine.GameObject near = new UnityEngine.GameObject("TestCensusRock(Clone)");
            near.AddComponent<ZNetView>();
            near.transform.position = player + new UnityEngine.Vector3(10f, 0f, 0f);
            UnityEngine.GameObject far = new UnityEngine.GameObject("TestCensusRock(Clone)");
            far.AddComponent<ZNetView>();
            far.transform.position = player + new UnityEngine.Vector3(200f, 0f, 0f);
            // The staged copy made by CloneMe shares the name but must not raise the count above
            // 2.
            UnityEngine.GameObject staged = Brivovel.Core.Launch.CloneMe(near, "TestCensusRock");
            try
            {
                Host.Instance.Run("norlazo_instance_census");

                // The row must read the name then 2, 1, 1, 2: two live instances, split one and
                // one by distance between the 10 m and 200 m objects, with the staged clone adding
                // nothing.
                Assert.Contains("TestCensusRock\t2\t1\t1\t2", File.ReadAllLines(DiagnosticReportPaths.GetPath("NORLAZO_InstanceCensus.txt")));
            }
            finally
            {
                // DestroyImmediate removes the objects at once, so later census runs do not see
                // them.
                UnityEngine.Object.DestroyImmediate(near);
                UnityEngine.Object.DestroyImmediate(far);
                UnityEngine.Object.DestroyImmediate(staged);
            }
        }

        [Fact]
        public void StatusPrintsReadinessOfTheGameParts()
        {
            string output = Host.Instance.Run("norlazo_status");

            Assert.Contains("ZNetScene=ready", output);
            Assert.Contains("UpgradeWorld=detected", output);
            Assert.Contains("TooltipOwner=NORLAZO", output);
            Assert.Contains("ServerSync initialized=True", output);
            Assert.Contains("critical=0", output);
        }

        [Fact]
        public void DesignAuditExportsOnlyWithExtendedDiagnostics()
        {
            Assert.NotNull(Host.Instance.Console);
            string manifest = DiagnosticReportPaths.GetPath("NORLAZO_DesignAudit_Manifest.txt");
            if (File.Exists(manifest)) File.Delete(manifest);

            // While Extended Diagnostics is off, the command refuses with a reply naming both
            // needed switches and writes no manifest.
            Assert.Contains("requires both", Host.Instance.Run("norlazo_design_audit"));
            Assert.False(File.Exists(manifest));

            // Debug Mode is on in the host, and the refusal test below restores it to true, so
            // turning this on meets both conditions.
            UnboundConfig.ExtendedDiagnostics.Value = true;
            try
            {
                Assert.Contains("Design audit exported to", Host.Instance.Run("norlazo_design_audit"));
                Assert.True(File.Exists(manifest));
            }
            finally
            {
                UnboundConfig.ExtendedDiagnostics.Value = false;
            }
        }

        [Theory]
        [InlineData("norlazo_diag")]
        [InlineData("norlazo_diag_staticrock")]
        [InlineData("norlazo_perf_snapshot")]
        [InlineData("norlazo_instance_census")]
        public void DiagnosticCommandRefusesWithoutDebugMode(string command)
        {
            // Every listed diagnostic command must refuse and write nothing while Debug Mode is
            // off. The finally block restores true, which the other command tests rely on.
            UnboundConfig.DebugMode.Value = false;
            try
            {
                string output = Host.Instance.Run(command);

                Assert.Contains("Debug Mode", output);
                Assert.DoesNotContain("written to", output);
            }
            finally
            {
                UnboundConfig.DebugMode.Value = true;
            }
        }
    }
}
