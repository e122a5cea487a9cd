/*
 * Checks that a plant's placement ghost is tinted red when another plant stands too close. With a
 * planted copy 0.5 units away the renderer's green channel must drop to zero; at 1.5 units the
 * colour must be left alone.
 */
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class FarmingPlacementSpacingTests
    {
        [Theory]
        [InlineData(0.5f, true)]
        [InlineData(1.5f, false)]
        public void GhostNextToAPlantTurnsRed(float distance, bool red)
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject ghost = new GameObject("sapling_test");
            GameObject planted = new GameObject("sapling_test(Clone)");
            try
            {
                ghost.transform.position = new Vector3(700f, 0f, 700f);
                ghost.AddComponent<Piece>();
                ghost.AddComponent<Plant>();
                MeshRenderer renderer = ghost.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = new Material(Shader.Find("Standard"));
                // The colour starts white, so green reaching exactly 0 after the update marks the
                // red tint.
                renderer.material.color = Color.white;
                // The copy is offset only along x, so the distance between the two plants is
                // exactly the case's value.
                planted.transform.position = ghost.transform.position + new Vector3(distance, 0f, 0f);
                planted.AddComponent<Plant>();
                planted.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
                player.m_placementGhost = ghost;

                player.UpdatePlacementGhost(false);

                // A red ghost is read as green == 0. For example, the 0.5 case expects true and
                // the 1.5 case expects false.
                Assert.Equal(red, renderer.material.color.g == 0f);
            }
            finally
            {
                player.m_placementGhost = null;
                Object.DestroyImmediate(ghost);
                Object.DestroyImmediate(planted);
            }
        }
    }
}
