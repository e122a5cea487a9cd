/*
 * Tests config file behaviour with xUnit. Bound values are saved to disk and read back,
 * out-of-range values are clamped and reported once, entries are looked up by definition and type,
 * and a sync object's lock entry blocks local edits to synced entries while it is not the source
 * of truth. Every test points its ConfigFile at a file inside a temp folder named with a fresh
 * GUID, and Dispose deletes that folder recursively, so no saved values carry between tests.
 */
using System;
using System.IO;
using BepInEx.Configuration;
using ServerSync;
using Xunit;

namespace RalneZo.Tests
{
    public class LoaderStandInTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so each test gets its own GUID-named
        /// folder and starts with no saved file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ralnezo-loader-" + Guid.NewGuid().ToString("N"));

        private string ConfigPath
        {
            get { return Path.Combine(_folder, "test.cfg"); }
        }

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        [Fact]
        public void BoundValuesAreSavedAndReadBack()
        {
            // The value written through this first instance has to reach the file for the second
            // ConfigFile, opened on the same path, to read 3.5 and the string back.
            ConfigFile first = new ConfigFile(ConfigPath, true);
            ConfigEntry<float> speed = first.Bind("01 - Test", "Speed", 2f, new ConfigDescription("Speed.", new AcceptableValueRange<float>(0f, 5f)));
            ConfigEntry<string> text = first.Bind("01 - Test", "Text", "a", new ConfigDescription("Text."));
            speed.Value = 3.5f;
            // The text holds an equals sign and a backslash, so the test checks that both survive
            // saving and reloading unchanged.
            text.Value = "x = y\\z";

            ConfigFile second = new ConfigFile(ConfigPath, false);
            Assert.Equal(3.5f, second.Bind("01 - Test", "Speed", 2f).Value);
            Assert.Equal("x = y\\z", second.Bind("01 - Test", "Text", "a").Value);
            // Binding the same two keys again on the reloaded file must not add extra keys beside
            // the ones read from disk.
            Assert.Equal(2, second.Keys.Count);
        }

        [Fact]
        public void RangeClampsAndChangesAreReportedOnce()
        {
            ConfigFile config = new ConfigFile(ConfigPath, false);
            ConfigEntry<int> count = config.Bind("01 - Test", "Count", 5, new ConfigDescription("Count.", new AcceptableValueRange<int>(1, 10)));
            int changes = 0;
            count.SettingChanged += (sender, args) => changes++;

            // 50 is above the 1 to 10 range, so the stored value is clamped to 10. The second
            // identical assignment leaves it at 10, so SettingChanged fires only once, and
            // DefaultValue stays 5.
            count.Value = 50;
            count.Value = 50;

            Assert.Equal(10, count.Value);
            Assert.Equal(1, changes);
            Assert.Equal(5, count.DefaultValue);
        }

        [Fact]
        public void EntryIsFoundByDefinitionOnlyWithItsType()
        {
            ConfigFile config = new ConfigFile(ConfigPath, false);
            config.Bind("01 - Test", "Flag", true);
            ConfigDefinition definition = new ConfigDefinition("01 - Test", "Flag");

            // Lookup needs both the definition and the matching type. The bool entry is found, but
            // an int request for the same section and key fails.
            Assert.True(config.TryGetEntry(definition, out ConfigEntry<bool> flag));
            Assert.True(flag.Value);
            Assert.False(config.TryGetEntry(definition, out ConfigEntry<int> _));
        }

        [Fact]
        public void LockedEntryRefusesLocalEditsOnlyWhenNotSourceOfTruth()
        {
            ConfigFile config = new ConfigFile(ConfigPath, false);
            ConfigEntry<bool> locked = config.Bind("00", "Lock", true);
            ConfigEntry<int> value = config.Bind("01 - Test", "Value", 1);
            ConfigSync sync = new ConfigSync("test.guid") { DisplayName = "Test", CurrentVersion = "1.0.0" };
            sync.AddLockingConfigEntry(locked);
            SyncedConfigEntry<int> synced = sync.AddConfigEntry(value);
            synced.SynchronizedConfig = true;

            // While the sync object is still the source of truth, the synced entry accepts a local
            // edit even though the lock entry is true.
            value.Value = 2;
            Assert.Equal(2, value.Value);

            // Once it is no longer the source of truth and the lock is on, assigning 3 is ignored
            // and 2 remains. Turning the lock off then lets 4 through.
            sync.IsSourceOfTruth = false;
            value.Value = 3;
            Assert.Equal(2, value.Value);

            locked.Value = false;
            value.Value = 4;
            Assert.Equal(4, value.Value);
            // AddConfigEntry also puts the returned SyncedConfigEntry into the entry's description
            // tags.
            Assert.Contains(synced, value.Description.Tags);
        }
    }
}
