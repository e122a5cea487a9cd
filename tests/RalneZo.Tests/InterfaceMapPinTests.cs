/*
 * Tests the minimap additions: a pin that follows a cart and is removed with it, and a search
 * field on the large map that hides pins whose names do not match. Both tests build a Minimap on a
 * fresh object, run frames for the plug-in to act, and restore Minimap.instance afterwards.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalneZo.Tests
{
    public class InterfaceMapPinTests
    {
        [Fact]
        public void ACartOnTheMapGetsAPinThatGoesWithIt()
        {
            // The assertion also starts the host, as reading Host.Instance does in the other
            // tests.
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

                // The pin must sit exactly at the cart's position, (12, 0, 34).
                Assert.Contains(map.m_pins, pin => pin.m_pos == cartObject.transform.position);

                // No frame runs before the next check, so the pin must be gone as soon as the cart
                // is destroyed.
                Object.DestroyImmediate(cartObject);
                Assert.DoesNotContain(map.m_pins, pin => pin.m_pos == new Vector3(12f, 0f, 34f));
            }
            finally
            {
                // Destroyed here too in case an assertion failed before the destroy above.
                Object.DestroyImmediate(cartObject);
                Object.DestroyImmediate(mapObject);
                Minimap.instance = previousMap;
            }
        }

        [Fact]
        public void MapSearchHidesThePinsThatDoNotMatch()
        {
            Assert.NotNull(Host.Instance.Console);
            Minimap previousMap = Minimap.instance;
            GameObject mapObject = new GameObject("Minimap_search");
            InputField search = null;
            try
            {
                Minimap map = mapObject.AddComponent<Minimap>();
                Frames.Run(1);
                Minimap.PinData cart = map.AddPin(Vector3.zero, Minimap.PinType.Icon0, "Cart 2", false, false, 0L, default(Splatform.PlatformUserID));
                Minimap.PinData home = map.AddPin(Vector3.one, Minimap.PinType.Icon0, "Home", false, false, 0L, default(Splatform.PlatformUserID));
                // The large map opens as the plug-in's vegvisir opens it.
                typeof(Minimap).GetMethod("ShowPointOnMap", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(map, new object[] { Vector3.zero });
                search = mapObject.GetComponentsInChildren<InputField>(true).Single(field => field.name == "NORLAZO_PinSearch");

                // Matching ignores case: cart keeps Cart 2 shown and hides Home.
                search.text = "cart";
                Frames.Run(1);

                Assert.True(cart.m_uiElement.gameObject.activeSelf);
                Assert.False(home.m_uiElement.gameObject.activeSelf);
            }
            finally
            {
                // The filter is cleared before the map object is destroyed.
                if (search != null) search.text = "";
                Object.DestroyImmediate(mapObject);
                Minimap.instance = previousMap;
            }
        }
    }
}
