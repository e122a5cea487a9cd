/*
 * Drives the station tutorial console commands through the host and checks two refusals: a prefab
 * without a conversion, and a teleport command run without admin access.
 */
using System.Collections.Generic;
using Brivovel.Features;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class QolStationTests
    {
        /// <summary>
        /// Builds a Smelter that turns Stone into Flint and registers it in ZNetScene's named
        /// prefabs under the stable hash of its name, so the tutorial command can find it by that
        /// name. Callers must remove that entry and destroy the object themselves.
        /// </summary>
        private static GameObject MakeStation(string name)
        {
            GameObject station = new GameObject(name);
            Smelter smelter = station.AddComponent<Smelter>();
            ItemDrop from = ObjectDB.instance.GetItemPrefab("Stone").GetComponent<ItemDrop>();
            ItemDrop to = ObjectDB.instance.GetItemPrefab("Flint").GetComponent<ItemDrop>();
            smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = from, m_to = to });
            ZNetScene.instance.m_namedPrefabs[name.GetStableHashCode()] = station;
            return station;
        }

        [Fact]
        public void TutorialCommandShowsAndResetClearsTheStationTutorial()
        {
            Host host = Host.Instance;
            GameObject tutorial = new GameObject("Tutorial");
            tutorial.AddComponent<Tutorial>();
            GameObject station = MakeStation("TestSmelter_qol");
            try
            {
                Assert.Contains("Requested station tutorial for TestSmelter_qol", host.Run("norlazo_tutorial TestSmelter_qol"));
                // Showing the tutorial records its id in the local player's shown tutorials. The
                // reset below is expected to undo this and to report a count of exactly one.
                Assert.Contains(StationTutorialService.GetTutorialId("TestSmelter_qol"), Player.m_localPlayer.m_shownTutorials);

                Assert.Contains("Reset 1 NORLAZO station tutorial", host.Run("norlazo_tutorial_reset"));
                Assert.DoesNotContain(StationTutorialService.GetTutorialId("TestSmelter_qol"), Player.m_localPlayer.m_shownTutorials);
            }
            finally
            {
                ZNetScene.instance.m_namedPrefabs.Remove("TestSmelter_qol".GetStableHashCode());
                Object.DestroyImmediate(station);
                Object.DestroyImmediate(tutorial);
            }
        }

        [Fact]
        public void TutorialCommandRefusesAPrefabWithoutConverter()
        {
            // Wood is an item with no converter, so the command is expected to refuse it by name.
            Assert.Contains("No supported conversion-station tutorial is available for Wood", Host.Instance.Run("norlazo_tutorial Wood"));
        }

        [Fact]
        public void YggdrasilTeleportNeedsAdminAccess()
        {
            Assert.Contains("devcommands/admin access required", Host.Instance.Run("norlazo_yggdrasil_tp"));
        }
    }
}
