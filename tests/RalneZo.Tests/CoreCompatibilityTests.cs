using System;
using BepInEx;
using BepInEx.Bootstrap;
using Brivovel.Core.Compatibility;
using Xunit;

namespace RalneZo.Tests
{
    public class CoreCompatibilityTests
    {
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
            Assert.Equal("NORLAZO", ExternalFeatureCompatibilityService.GetProviderLabel(feature, true));
        }

        [Theory]
        [InlineData("MonsterMayhem", false)]
        [InlineData("AbsoluteOverhaul", true)]
        public void OnlyLoadedRelatedPlugInsCountAsLoaded(string name, bool loaded)
        {
            Assert.Equal(loaded, BrivovelModRegistry.IsLoaded((BrivovelModId)Enum.Parse(typeof(BrivovelModId), name)));
        }

        [Fact]
        public void InstalledPlugInTakesOverItsFeatureAfterReset()
        {
            const string guid = "com.orianaventure.mod.LogoutTweaks";
            Chainloader.PluginInfos[guid] = new PluginInfo { Metadata = new BepInPlugin(guid, "LogoutTweaks", "1.0.0") };
            ExternalFeatureCompatibilityService.Reset();
            try
            {
                Assert.True(ExternalFeatureCompatibilityService.IsExternalProviderActive(ExternalFeature.LogoutPersistence));
                Assert.Equal("LogoutTweaks (" + guid + ")", ExternalFeatureCompatibilityService.GetExternalProviderName(ExternalFeature.LogoutPersistence));
            }
            finally
            {
                Chainloader.PluginInfos.Remove(guid);
                ExternalFeatureCompatibilityService.Reset();
            }
            Assert.False(ExternalFeatureCompatibilityService.IsExternalProviderActive(ExternalFeature.LogoutPersistence));
        }
    }
}
