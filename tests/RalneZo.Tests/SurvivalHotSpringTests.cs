/*
 * Checks that standing inside a hot spring raises the comfort level by 5 over the level measured
 * away from it.
 */
using Brivovel.Features.DeepNorth;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class SurvivalHotSpringTests
    {
        [Fact]
        public void StandingInAHotSpringAddsComfort()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            Vector3 start = player.transform.position;
            GameObject spring = new GameObject("HotSpring1(Clone)");
            try
            {
                // The spring stays inactive until its Water child and Location are in place, since
                // Unity runs a component's Awake only once its object is active.
                spring.SetActive(false);
                spring.transform.position = new Vector3(300f, 0f, 300f);
                GameObject water = new GameObject("Water");
                water.transform.SetParent(spring.transform);
                water.transform.localPosition = Vector3.zero;
                // A 6 × 2 × 6 box centred on the spring at (300, 0, 300) marks the water, so
                // moving the player to that centre puts it inside.
                water.AddComponent<BoxCollider>().size = new Vector3(6f, 2f, 6f);
                spring.AddComponent<Location>();
                spring.SetActive(true);
                int outside = SE_Rested.CalculateComfortLevel(player);

                player.transform.position = spring.transform.position;

                Assert.Equal(outside + 5, SE_Rested.CalculateComfortLevel(player));
            }
            finally
            {
                player.transform.position = start;
                Object.DestroyImmediate(spring);
                HotSpringRestService.Reset();
            }
        }
    }
}
