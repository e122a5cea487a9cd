/*
 * Checks that a build-station lookup at a workbench finds a forge through a linked station group,
 * even though the forge stands outside its own 20 m build range of that point. The bench sits at
 * (2000, 0, 2000) and the forge is moved along x by the given distance. At 35 m the forge is
 * returned and at 45 m the result is null, so the linking cut-off lies between those two
 * distances.
 */
using Brivovel.Features.Building;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class BuildingLinkedStationsTests
    {
        [Theory]
        [InlineData(35f, true)]
        [InlineData(45f, false)]
        public void AStationInALinkedGroupCountsAsInRange(float forgeDistance, bool found)
        {
            Host unused = Host.Instance;
            GameObject bench = new GameObject("piece_workbench");
            GameObject forge = new GameObject("forge");
            try
            {
                bench.transform.position = new Vector3(2000f, 0f, 2000f);
                CraftingStation benchStation = bench.AddComponent<CraftingStation>();
                benchStation.m_name = "$piece_workbench";
                benchStation.m_rangeBuild = 20f;
                forge.transform.position = bench.transform.position + new Vector3(forgeDistance, 0f, 0f);
                CraftingStation forgeStation = forge.AddComponent<CraftingStation>();
                forgeStation.m_name = "$piece_forge_test";
                forgeStation.m_rangeBuild = 20f;
                // The service is reset only after both stations are placed and named, and again in
                // finally, so its state does not carry between tests.
                LinkedCraftingStationsService.Reset();

                CraftingStation result = CraftingStation.HaveBuildStationInRange("$piece_forge_test", bench.transform.position);

                // Equal is given the forge or null, so the found case must return that exact
                // component.
                Assert.Equal(found ? forgeStation : null, result);
            }
            finally
            {
                Object.DestroyImmediate(bench);
                Object.DestroyImmediate(forge);
                LinkedCraftingStationsService.Reset();
            }
        }
    }
}
