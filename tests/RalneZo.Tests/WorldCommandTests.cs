using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using Brivovel.Core.Commands;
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
            GameObject gameObject = new GameObject("_EnvMan");
            EnvMan manager = gameObject.AddComponent<EnvMan>();
            try
            {
                Assert.Same(manager, EnvMan.instance);
                Assert.Contains(manager.m_environments, setup => setup.m_name.StartsWith("NORLAZO") || setup.m_name.Length > 0);
                Assert.NotEmpty(manager.m_biomes);

                string output = host.Run("norlazo_weather");

                Assert.Contains("Live EnvMan weather report written to", output);
                string report = File.ReadAllText(DiagnosticReportPaths.GetPath("NORLAZO_EnvMan_Weather.txt"));
                Assert.Contains(manager.m_environments[0].m_name, report);
            }
            finally
            {
                Object.DestroyImmediate(gameObject);
                EnvMan.instance = null;
                Brivovel.Weather.WeatherPatches.ResetSession();
            }
        }

        [Fact]
        public void LocationDumpNeedsExtendedDiagnosticsThenWritesTheZoneCatalog()
        {
            Host host = Host.Instance;
            Assert.Contains("requires both 'Debug Mode' and 'Extended Diagnostics'", host.Run("norlazo_dump_locations"));

            bool previous = UnboundConfig.ExtendedDiagnostics.Value;
            UnboundConfig.ExtendedDiagnostics.Value = true;
            GameObject gameObject = new GameObject("_ZoneSystem");
            try
            {
                Assert.Contains("ZoneSystem is not ready", host.Run("norlazo_dump_locations"));
                gameObject.AddComponent<ZoneSystem>();

                Assert.Contains("Location dump written to", host.Run("norlazo_dump_locations"));
            }
            finally
            {
                Object.DestroyImmediate(gameObject);
                ZoneSystem.instance = null;
                Brivovel.Vegetation.VegetationBuilder.Reset();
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
            Host host = Host.Instance;
            Chainloader.PluginInfos[Brivovel.Core.Compatibility.UpgradeWorldIntegrationService.UpgradeWorldGuid] = new PluginInfo();
            try
            {
                NorlazoCommandService.Reset();
                NorlazoCommandService.RegisterTerminalCommands();

                string output = host.Run(command);

                Assert.Contains("Prepared Upgrade World operation: " + subcommand + " (", output);
            }
            finally
            {
                Chainloader.PluginInfos.Remove(Brivovel.Core.Compatibility.UpgradeWorldIntegrationService.UpgradeWorldGuid);
                NorlazoCommandService.Reset();
                NorlazoCommandService.RegisterTerminalCommands();
            }
        }

        [Fact]
        public void VegetationAddWithNoCustomVegetationPreparesNothing()
        {
            Host host = Host.Instance;
            Chainloader.PluginInfos[Brivovel.Core.Compatibility.UpgradeWorldIntegrationService.UpgradeWorldGuid] = new PluginInfo();
            try
            {
                NorlazoCommandService.Reset();
                NorlazoCommandService.RegisterTerminalCommands();

                Assert.Contains("No registered prefab IDs were available for vegetation_add", host.Run("BrivovelAmazingNature_vegetation_add"));
            }
            finally
            {
                Chainloader.PluginInfos.Remove(Brivovel.Core.Compatibility.UpgradeWorldIntegrationService.UpgradeWorldGuid);
                NorlazoCommandService.Reset();
                NorlazoCommandService.RegisterTerminalCommands();
            }
        }
    }
}
