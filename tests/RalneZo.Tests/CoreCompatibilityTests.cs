/*
 * Checks how the plug-in decides which external plug-ins take over its features and which console
 * commands it registers. The tests edit BepInEx's Chainloader.PluginInfos table, then reset the
 * compatibility or command service so it reads the table again. Each test that edits the table
 * restores the entry and resets again in finally, so the shared host returns to its starting
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Brivovel.Core.Commands;
using Brivovel.Core.Compatibility;
using Xunit;

namespace RalneZo.Tests
{
    public class CoreCompatibilityTests
    {
        /// <summary>
        /// Reading Host.Instance.Console makes sure the shared host has started before any test in
        /// this class runs.
        /// </summary>
        public CoreCompatibilityTests()
        {
            Assert.NotNull(Host.Instance.Console);
        }

        [Theory]
        [InlineData("PathTravel")]
        [InlineData("LogoutPersistence")]
        [InlineData("AreaRepair")]
        public void FeatureOfAnAbsentPlugInStaysWithNorlazo(string name)
        {
            ExternalFeature feature = (ExternalFeature)Enum.Parse(typeof(ExternalFeature), name);

            Assert.False(ExternalFeatureCompatibilityService.IsExternalProviderActive(feature));
            // With no external provider active, the label is the plug-in's own name.
            Assert.Equal("NORLAZO", ExternalFeatureCompatibilityService.GetProviderLabel(feature, true));
        }

        [Theory]
        [InlineData("MonsterMayhem", false)]
        [InlineData("AbsoluteOverhaul", true)]
        public void OnlyLoadedRelatedPlugInsCountAsLoaded(string name, bool loaded)
        {
            // The test host is expected to have AbsoluteOverhaul loaded and MonsterMayhem not.
            Assert.Equal(loaded, BrivovelModRegistry.IsLoaded((BrivovelModId)Enum.Parse(typeof(BrivovelModId), name)));
        }

        [Fact]
        public void InstalledPlugInTakesOverItsFeatureAfterReset()
        {
            const string guid = "com.orianaventure.mod.LogoutTweaks";
            // A made-up entry under the GUID is enough for LogoutTweaks to count as installed.
            // Reset is called after the edit so the service reads the table again.
            Chainloader.PluginInfos[guid] = new PluginInfo { Metadata = new BepInPlugin(guid, "LogoutTweaks", "1.0.0") };
            ExternalFeatureCompatibilityService.Reset();
            try
            {
                Assert.True(ExternalFeatureCompatibilityService.IsExternalProviderActive(ExternalFeature.LogoutPersistence));
                // The provider name joins the plug-in's display name with its GUID in brackets.
                Assert.Equal("LogoutTweaks (" + guid + ")", ExternalFeatureCompatibilityService.GetExternalProviderName(ExternalFeature.LogoutPersistence));
            }
            finally
            {
                Chainloader.PluginInfos.Remove(guid);
                ExternalFeatureCompatibilityService.Reset();
            }
            // Once the entry is removed and the service reset again, the feature returns to the
            // plug-in.
            Assert.False(ExternalFeatureCompatibilityService.IsExternalProviderActive(ExternalFeature.LogoutPersistence));
        }

        [Fact]
        public void WorldUpgradeCommandsAreRegisteredOnlyWhenTheUpgradePlugInIsInstalled()
        {
            Assert.Contains("brivovelamazingnature_locations", Terminal.commands.Keys);
            // A copy of the whole command table lets finally put back every command, including
            // those other plug-ins added.
            Dictionary<string, Terminal.ConsoleCommand> before = new Dictionary<string, Terminal.ConsoleCommand>(Terminal.commands);
            PluginInfo upgradeWorld = Chainloader.PluginInfos["upgrade_world"];
            Chainloader.PluginInfos.Remove("upgrade_world");
            try
            {
                // Clearing the commands and resetting the service before InitTerminal makes
                // registration run again from scratch, this time without upgrade_world.
                Terminal.commands.Clear();
                NorlazoCommandService.Reset();
                Terminal.InitTerminal();

                Assert.Contains("norlazo_status", Terminal.commands.Keys);
                Assert.DoesNotContain("norlazo_vegetation_add", Terminal.commands.Keys);
                Assert.DoesNotContain("brivovelamazingnature_locations", Terminal.commands.Keys);
            }
            finally
            {
                Chainloader.PluginInfos["upgrade_world"] = upgradeWorld;
                Terminal.commands.Clear();
                foreach (KeyValuePair<string, Terminal.ConsoleCommand> command in before)
                    Terminal.commands.Add(command.Key, command.Value);
                NorlazoCommandService.Reset();
                Terminal.InitTerminal();
            }
        }
    }
}
