/*
 * Checks the plug-in's BepInEx settings. Switching Portals off shows at once in FeatureGate but
 * reaches item data only after frames run. Synced entries are told apart by an OwnConfigEntryBase
 * tag, and features without a switch stay on.
 */
using System.Linq;
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Configuration;
using ServerSync;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class CoreSettingsTests
    {
        public CoreSettingsTests()
        {
            Assert.NotNull(Host.Instance.Console);
        }

        private static ConfigEntry<bool> Entry(string section, string key)
        {
            // Looks the entry up by section and key, and fails the test if it is missing.
            Assert.True(Launch.Instance.Config.TryGetEntry(new ConfigDefinition(section, key), out ConfigEntry<bool> entry));
            return entry;
        }

        [Fact]
        public void FeatureSwitchReachesTheGameAfterTheDeferredFlush()
        {
            ConfigEntry<bool> portals = Entry("01 - Features", "Portals");
            GameObject scrap = CoreKit.Item("IronScrap", Launch.PrefabContainer.transform);
            // A teleportable IronScrap is added to the host database so the portals switch has an
            // item to change.
            ObjectDB.instance.m_items.Add(scrap);
            ItemDrop.ItemData.SharedData shared = scrap.GetComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_teleportable = true;
            try
            {
                portals.Value = false;
                Assert.False(FeatureGate.Enabled(RuntimeFeature.Portals));
                // The gate changes at once, but the item data is unchanged until the deferred
                // flush.
                Assert.True(shared.m_teleportable);

                // Two frames let the deferred flush run.
                Frames.Run(2);
                Assert.False(shared.m_teleportable);
            }
            finally
            {
                portals.Value = true;
                // Switches Portals back on and flushes again, so the item is teleportable again by
                // the check after finally.
                Frames.Run(2);
                ObjectDB.instance.m_items.Remove(scrap);
                Object.DestroyImmediate(scrap);
            }
            Assert.True(shared.m_teleportable);
        }

        [Theory]
        [InlineData("00 - Server", "Lock Configuration", true)]
        [InlineData("01 - Features", "Rings", true)]
        [InlineData("90 - Diagnostics", "Debug Mode", false)]
        [InlineData("90 - Diagnostics", "Extended Diagnostics", false)]
        public void GameplaySettingsAreSyncedAndDiagnosticsStayLocal(string section, string key, bool synced)
        {
            ConfigEntry<bool> entry = Entry(section, key);

            // Synced entries carry a ServerSync OwnConfigEntryBase among their description tags,
            // while the diagnostics entries carry none.
            Assert.Equal(synced, entry.Description.Tags.OfType<OwnConfigEntryBase>().Any());
        }

        [Theory]
        [InlineData("Crafting")]
        [InlineData("Survival")]
        public void CoreFeaturesWithoutASwitchStayOn(string name)
        {
            Assert.True(FeatureGate.Enabled((RuntimeFeature)System.Enum.Parse(typeof(RuntimeFeature), name)));
        }
    }
}
