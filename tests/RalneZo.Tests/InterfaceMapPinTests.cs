using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class InterfaceMapPinTests
    {
        [Fact]
        public void ACartOnTheMapGetsAPinThatGoesWithIt()
        {
            Assert.NotNull(Host.Instance.Console);
            Minimap previousMap = Minimap.instance;
            GameObject mapObject = new GameObject("Minimap_pins");
            GameObject cartObject = new GameObject("Cart");
            try
            {
                Minimap map = mapObject.AddComponent<Minimap>();
                cartObject.transform.position = new Vector3(12f, 0f, 34f);
                cartObject.AddComponent<Vagon>();
                // Vehicle pins are refreshed every half second.
                Frames.Run(40);

                Assert.Contains(map.m_pins, pin => pin.m_pos == cartObject.transform.position);

                Object.DestroyImmediate(cartObject);
                Assert.DoesNotContain(map.m_pins, pin => pin.m_pos == new Vector3(12f, 0f, 34f));
            }
            finally
            {
                Object.DestroyImmediate(cartObject);
                Object.DestroyImmediate(mapObject);
                Minimap.instance = previousMap;
            }
        }
    }
}
