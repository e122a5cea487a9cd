/*
 * Runs console commands through Host.Run and checks their text output. The commands cover the
 * EnvMan weather report, the location dump, which needs configuration and a ZoneSystem, and
 * world-upgrade commands and their aliases that stage operations. A test that changes shared
 * state, the Extended Diagnostics setting or ZoneSystem.instance, saves it first and puts it back
 * in finally.
 */
using System.IO;
using System.Text.RegularExpressions;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class WorldCommandTests
    {
        [Fact]
        public void WeatherCatalogJoinsTheEnvironmentManagerAndIsReported()
        {
            Host host = Host.Instance;
            EnvMan manager = EnvMan.instance;
            // The predicate accepts any environment with a non-empty name, so this only proves
            // that at least one named environment exists.
            Assert.Contains(manager.m_environments, setup => setup.m_name.StartsWith("NORLAZO") || setup.m_name.Length > 0);
            Assert.NotEmpty(manager.m_biomes);

            string output = host.Run("norlazo_weather");

            Assert.Contains("Live EnvMan weather report written to", output);
            // The command writes its report to a file whose path comes from DiagnosticReportPaths,
            // and that report must name the first environment.
            string report = File.ReadAllText(DiagnosticReportPaths.GetPath("NORLAZO_EnvMan_Weather.txt"));
            Assert.Contains(manager.m_environments[0].m_name, report);
        }

        [Fact]
        public void LocationDumpNeedsExtendedDiagnosticsThenWritesTheZoneCatalog()
        {
            Host host = Host.Instance;
            // Before the setting changes, the dump is refused with a message naming both options.
            // Only Extended Diagnostics is switched on below, so Debug Mode must already be on in
            // the host for the later call to succeed.
            Assert.Contains("requires both 'Debug Mode' and 'Extended Diagnostics'", host.Run("norlazo_dump_locations"));

            bool previous = UnboundConfig.ExtendedDiagnostics.Value;
            UnboundConfig.ExtendedDiagnostics.Value = true;
            ZoneSystem zoneSystem = ZoneSystem.instance;
            try
            {
                // Clearing the singleton reaches the not-ready branch. It is restored before the
                // success call and again in finally in case an assertion throws.
                ZoneSystem.instance = null;
                Assert.Contains("ZoneSystem is not ready", host.Run("norlazo_dump_locations"));
                ZoneSystem.instance = zoneSystem;

                Assert.Contains("Location dump written to", host.Run("norlazo_dump_locations"));
            }
            finally
            {
                ZoneSystem.instance = zoneSystem;
                UnboundConfig.ExtendedDiagnostics.Value = previous;
            }
        }

        [Theory]
        [InlineData("norlazo_vegetation_reset", "vegetation_reset")]
        [InlineData("BrivovelAmazingNature_vegetation_update", "vegetation_reset")]
        [InlineData("norlazo_locations_add", "locations_add")]
        [InlineData("norlazo_locations_reset", "locations_reset")]
        [InlineData("BrivovelAmazingNature_locations", "locations_reset")]
        public void WorldUpgradeCommandsStageTheirOperationWhenUpgradeWorldIsLoaded(string command, string subcommand)
        {
            string output = Host.Instance.Run(command);

            // The ID count is captured from the prepared line and must reappear in the staged
            // line. For example, "Prepared Upgrade World operation: vegetation_reset (42 IDs)"
            // must be followed by "Staged operation: vegetation_reset (42 IDs).". The Brivovel
            // aliases map to the same subcommands as the norlazo commands.
            Match prepared = Regex.Match(output, "Prepared Upgrade World operation: " + subcommand + @" \((\d+) IDs\)");
            // The output is passed as the failure message, so a mismatch shows the command's full
            // text.
            Assert.True(prepared.Success, output);
            Assert.Contains("Staged operation: " + subcommand + " (" + prepared.Groups[1].Value + " IDs).", output);
        }
    }
}
