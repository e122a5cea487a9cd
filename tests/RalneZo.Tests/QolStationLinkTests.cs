/*
 * Checks that a build-station query for the forge succeeds near a linked workbench. From x = -5,
 * the bench at the origin is 5 units away and the forge at x = 15 is 20 away, and the forge is
 * returned. From x = -50 nothing is returned.
 */
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class QolStationLinkTests
    {
        [Fact]
        public void StationOfALinkedGroupCoversTheWholeGroup()
        {
            Host host = Host.Instance;
            GameObject bench = new GameObject("piece_workbench");
            GameObject forge = new GameObject("forge");
            try
            {
                bench.AddComponent<CraftingStation>().m_name = "$piece_workbench_test";
                forge.transform.position = new Vector3(15f, 0f, 0f);
                CraftingStation forgeStation = forge.AddComponent<CraftingStation>();
                forgeStation.m_name = "$piece_forge_test";

                Assert.Same(forgeStation, CraftingStation.HaveBuildStationInRange("$piece_forge_test", new Vector3(-5f, 0f, 0f)));
                Assert.Null(CraftingStation.HaveBuildStationInRange("$piece_forge_test", new Vector3(-50f, 0f, 0f)));
            }
            finally
            {
                Object.DestroyImmediate(forge);
                Object.DestroyImmediate(bench);
            }
        }
    }
}
