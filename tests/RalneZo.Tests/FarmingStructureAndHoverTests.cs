/*
 * Checks two things. A water splash area effect must mark a build piece wet when it hits the
 * piece's collider. A plant's hover text must start with the plant's name and carry growth,
 * watered and pollination lines.
 */
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class FarmingStructureAndHoverTests
    {
        [Fact]
        public void AWaterSplashKeepsABuildPieceWet()
        {
            Host unused = Host.Instance;
            GameObject piece = new GameObject("TestWall");
            GameObject splash = new GameObject("waterSplashAoe_bal");
            try
            {
                piece.AddComponent<ZNetView>();
                Collider collider = piece.AddComponent<BoxCollider>();
                WearNTear wear = piece.AddComponent<WearNTear>();
                // Awake is called by hand so that WearNTear is set up before IsWet is read. The
                // first assert then fixes the dry starting state.
                wear.Awake();
                Aoe aoe = splash.AddComponent<Aoe>();
                Assert.False(wear.IsWet());

                // The hit is made directly on the piece's collider at the piece's own position,
                // with no physics step in between.
                aoe.OnHit(collider, piece.transform.position);

                Assert.True(wear.IsWet());
            }
            finally
            {
                Object.DestroyImmediate(splash);
                Object.DestroyImmediate(piece);
            }
        }
        [Fact]
        public void APlantHoverTellsWhetherItIsWateredAndPollinated()
        {
            Host unused = Host.Instance;
            GameObject go = new GameObject("TestSeedling");
            try
            {
                go.AddComponent<ZNetView>();
                Plant plant = go.AddComponent<Plant>();
                // The hover text must begin with this name.
                plant.m_name = "Carrot";

                string hover = plant.GetHoverText();

                Assert.StartsWith("Carrot", hover);
                Assert.Contains("Growth: ", hover);
                Assert.Contains("Watered: ", hover);
                // No beehive is placed in this test, so the pollination line must read No.
                Assert.Contains("Pollinated: No", hover);
            }
            finally
            {
                Object.DestroyImmediate(go);
            }
        }
    }
}
