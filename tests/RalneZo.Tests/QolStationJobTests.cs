/*
 * Exercises station hover text and station linking against live game components. The first test
 * places a workbench and a forge 15 units apart. It expects the forge to be found from beside the
 * bench, well outside the search radius, and to be added to the player's private known-station
 * set. The other tests build a chest, a fermenter and a smelter and read the text their hovers
 * gain. Each test undoes its changes in finally by removing names, restoring the position,
 * destroying objects and resetting link state.
 */
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Features.Building;
using Brivovel.Features.Interface.Hover;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class QolStationJobTests
    {
        [Fact]
        public void LinkedForgeIsNearestAndBecomesKnownAtTheBench()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            // Reflection hands back the player's own set rather than a copy, so the assertion
            // below sees what UpdateKnownStationsInRange adds, and the finally block can take the
            // test names out again.
            HashSet<string> known = (HashSet<string>)typeof(Player).GetField("m_knownStations", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player);
            Vector3 position = player.transform.position;
            GameObject bench = new GameObject("piece_workbench");
            GameObject forge = new GameObject("forge");
            try
            {
                bench.transform.position = new Vector3(3000f, 0f, 3000f);
                bench.AddComponent<CraftingStation>().m_name = "$piece_workbench_test";
                forge.transform.position = bench.transform.position + new Vector3(15f, 0f, 0f);
                CraftingStation forgeStation = forge.AddComponent<CraftingStation>();
                forgeStation.m_name = "$piece_forge_test";
                // The player stands 5 units from the bench and 20 from the forge. With the 2-unit
                // radius below, the forge is expected to be returned by way of the bench.
                player.transform.position = bench.transform.position - new Vector3(5f, 0f, 0f);
                // The link state is cleared before the lookups and again in finally, so state from
                // other tests does not carry into this one or out of it.
                LinkedCraftingStationsService.Reset();

                Assert.Same(forgeStation, CraftingStation.FindClosestStationInRange("$piece_forge_test", player.transform.position, 2f));
                CraftingStation.UpdateKnownStationsInRange(player);
                Assert.Contains("$piece_forge_test", known);
            }
            finally
            {
                known.Remove("$piece_forge_test");
                known.Remove("$piece_workbench_test");
                player.transform.position = position;
                Object.DestroyImmediate(forge);
                Object.DestroyImmediate(bench);
                LinkedCraftingStationsService.Reset();
            }
        }

        [Fact]
        public void ChestHoverShowsFilledSlotsOfCapacity()
        {
            Host host = Host.Instance;
            GameObject chestObject = new GameObject("piece_chest_wood");
            try
            {
                chestObject.transform.position = Player.m_localPlayer.transform.position;
                chestObject.AddComponent<Piece>();
                chestObject.AddComponent<ZNetView>();
                Container chest = chestObject.AddComponent<Container>();
                // One default item goes into an otherwise empty chest, and the hover is expected
                // to read 1 of 6 slots filled.
                chest.GetInventory().AddItem(new ItemDrop.ItemData());
                // This registers the translation whose {0} receives the filled/capacity text, so
                // the assertion can match "Storage: 1/6".
                Localization.instance.AddWord("tag_norlazo_station_storage", "Storage: {0}");

                Assert.Contains("Storage: 1/6", chest.GetHoverText());
            }
            finally
            {
                Localization.instance.m_translations.Remove("tag_norlazo_station_storage");
                Object.DestroyImmediate(chestObject);
            }
        }

        [Fact]
        public void FermenterHoverShowsTheConversionOfItsContent()
        {
            Host host = Host.Instance;
            GameObject station = new GameObject("fermenter");
            try
            {
                Fermenter fermenter = station.AddComponent<Fermenter>();
                fermenter.m_conversion.Add(new Fermenter.ItemConversion
                {
                    m_from = ObjectDB.instance.GetItemPrefab("Stone").GetComponent<ItemDrop>(),
                    m_to = ObjectDB.instance.GetItemPrefab("Flint").GetComponent<ItemDrop>()
                });
                fermenter.m_content = "Stone";
                fermenter.m_status = Fermenter.Status.Fermenting;
                string hover = "Fermenter";

                // Append extends the hover string through the ref parameter. With Stone loaded and
                // the status set to Fermenting, a Processing line is expected.
                StationHoverService.Append(fermenter, ref hover);

                Assert.Contains("Processing: ", hover);
            }
            finally
            {
                Object.DestroyImmediate(station);
            }
        }

        [Fact]
        public void SmelterHoverNamesTheProductOfItsNextOre()
        {
            Host host = Host.Instance;
            GameObject station = new GameObject("smelter");
            try
            {
                Smelter smelter = station.AddComponent<Smelter>();
                smelter.m_conversion.Add(new Smelter.ItemConversion
                {
                    m_from = ObjectDB.instance.GetItemPrefab("Stone").GetComponent<ItemDrop>(),
                    m_to = ObjectDB.instance.GetItemPrefab("Flint").GetComponent<ItemDrop>()
                });
                // One Stone ore is queued with fuel on hand, so the next product is expected to
                // appear as Flint's item name token, $item_flint.
                smelter.m_queue.Add("Stone");
                smelter.m_fuel = 5f;
                string hover = "Smelter";

                StationHoverService.Append(smelter, ref hover);

                Assert.Contains("Next: $item_flint", hover);
            }
            finally
            {
                Object.DestroyImmediate(station);
            }
        }
    }
}
