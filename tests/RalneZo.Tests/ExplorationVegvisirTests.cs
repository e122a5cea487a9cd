/*
 * Checks that using a configured custom vegvisir adds one minimap pin at the x and z stored in its
 * ZDO. A second use must report the marker as already discovered and add no second pin. The four
 * ZDO keys are set before the first interaction, and they are all the marker state the test gives.
 */
using Brivovel.Features.Exploration;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class ExplorationVegvisirTests
    {
        [Fact]
        public void UsingAConfiguredVegvisirPinsItsMarkerOnce()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject stone = new GameObject("vegvisir_custom_test");
            // The host starts no map; one stands in while the marker is used.
            GameObject map = new GameObject("Minimap");
            Minimap minimap = map.AddComponent<Minimap>();
            try
            {
                ZNetView view = stone.AddComponent<ZNetView>();
                BrivovelCustomVegvisir vegvisir = stone.AddComponent<BrivovelCustomVegvisir>();
                ZDO zdo = view.GetZDO();
                zdo.Set("brivovel_customveg_configured_v1", true);
                zdo.Set("brivovel_customveg_title_v1", "Old Tower");
                zdo.Set("brivovel_customveg_x_v1", 1234f);
                zdo.Set("brivovel_customveg_z_v1", -55f);

                // Both calls use the same stone and player. The first should add the pin and the
                // second should find it already present.
                string first = Host.Capture(() => vegvisir.Interact(player, false, false));
                string second = Host.Capture(() => vegvisir.Interact(player, false, false));

                Assert.Contains("Map marker discovered: Old Tower", first);
                Assert.Contains("Map marker already discovered: Old Tower", second);
                Minimap.PinData pin = Assert.Single(minimap.m_pins);
                // Only x and z are stored, so the pin's y is 0: 1234 and -55 become (1234, 0,
                // -55).
                Assert.Equal(new Vector3(1234f, 0f, -55f), pin.m_pos);
            }
            finally
            {
                Object.DestroyImmediate(stone);
                Object.DestroyImmediate(map);
                // The singleton is cleared after the map object is destroyed, so no later test
                // reaches a destroyed minimap through Minimap.instance.
                Minimap.instance = null;
            }
        }
    }
}
