/*
 * Drives the mod's prefab editors and runtime hooks on small objects built in each test, then
 * checks the components they change. Areas covered are Haldor's trade list, a satchel's loot,
 * clutter registration, sapling growth, dungeon rooms, the Leviathan material swap, cave naming on
 * the network record and the daily offer controller. Every test first reads Host.Instance.Console,
 * so the host exists before objects are made. Registered adds items to RuntimeRegistry.Prefabs,
 * and Restore rebuilds that registry from ZNetScene so no registration leaks into the next test.
 */
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Clutter;
using Brivovel.Core;
using Brivovel.Core.Assets;
using Brivovel.Core.Runtime;
using Brivovel.Locations;
using Brivovel.Misc;
using Brivovel.NPC;
using Brivovel.NPC.DailyOffers;
using Brivovel.Vegetation;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class WorldContentTests
    {
        /// <summary>
        /// Creates an item whose drop prefab points back at itself and adds it to the runtime
        /// registry. Callers pass the object to Restore afterwards.
        /// </summary>
        private static GameObject Registered(string name)
        {
            GameObject item = new GameObject(name);
            item.AddComponent<ItemDrop>().m_itemData.m_dropPrefab = item;
            RuntimeRegistry.Prefabs.Register(item);
            return item;
        }

        private static void Restore(params GameObject[] objects)
        {
            // The rebuild runs first, so the registry never refers to the objects destroyed right
            // after it.
            RuntimeRegistry.Prefabs.Rebuild(ZNetScene.instance.m_prefabs);
            foreach (GameObject obj in objects)
                Object.DestroyImmediate(obj);
        }

        [Fact]
        public void HaldorSellsTheModsGoodsOnceWithTheirBossKeys()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject apple = Registered("Apple_bal");
            GameObject haldor = new GameObject("Haldor");
            Trader trader = haldor.AddComponent<Trader>();
            RuntimeRegistry.Prefabs.Register(haldor);
            try
            {
                // Prepare reads the scene's prefab list before ApplySingle edits Haldor. Applying
                // twice and still finding exactly one offer shows the edit adds no duplicates.
                VendorBuilder vendors = new VendorBuilder();
                vendors.Prepare(ZNetScene.instance.m_prefabs);
                vendors.ApplySingle(new PrefabEditContext(haldor, RuntimeRegistry.Prefabs));
                vendors.ApplySingle(new PrefabEditContext(haldor, RuntimeRegistry.Prefabs));

                Trader.TradeItem offer = Assert.Single(trader.m_items);
                // Apple_bal was only registered in RuntimeRegistry.Prefabs, so finding its exact
                // ItemDrop shows the vendor resolved the item through that registry.
                Assert.Same(apple.GetComponent<ItemDrop>(), offer.m_prefab);
                Assert.Equal(150, offer.m_price);
                Assert.Equal("defeated_gdking", offer.m_requiredGlobalKey);
            }
            finally
            {
                Restore(apple, haldor);
            }
        }

        [Fact]
        public void AbandonedSatchelBecomesAOneSlotFindThatVanishesWhenEmptied()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject coins = Registered("Coins");
            GameObject resin = Registered("Resin");
            GameObject satchel = new GameObject("AbandonedSatchel_bal");
            Container container = satchel.AddComponent<Container>();
            // A resin drop with weight 99 is seeded first. The assertions show the builder
            // replaces the table: Coins at 16 and Resin at 14 lead the list, and no weight-99
            // entry remains.
            container.m_defaultItems.m_drops.Add(new DropTable.DropData { m_item = resin, m_weight = 99f });
            try
            {
                TreasureChestBuilder chests = new TreasureChestBuilder();
                chests.Prepare(ZNetScene.instance.m_prefabs);
                chests.ApplySingle(new PrefabEditContext(satchel, RuntimeRegistry.Prefabs));

                Assert.Equal(1, container.m_width);
                Assert.True(container.m_autoDestroyEmpty);
                Assert.Equal(new[] { "Coins", "Resin" }, container.m_defaultItems.m_drops.GetRange(0, 2).ConvertAll(drop => drop.m_item.name));
                Assert.Equal(new[] { 16f, 14f }, container.m_defaultItems.m_drops.GetRange(0, 2).ConvertAll(drop => drop.m_weight));
                Assert.DoesNotContain(container.m_defaultItems.m_drops, drop => drop.m_weight == 99f);
            }
            finally
            {
                Restore(coins, resin, satchel);
            }
        }

        [Fact]
        public void ClutterPrefabsJoinTheClutterSystemOnceByNameAndOneThatWakesLater()
        {
            Assert.NotNull(Host.Instance.Console);
            ClutterSystem hostClutter = ClutterSystem.instance;
            GameObject holder = new GameObject("_GameMain");
            GameObject grass = new GameObject("grass_heath_bal");
            GameObject later = new GameObject("_GameMain");
            try
            {
                // A fresh ClutterSystem becomes the singleton for this test; the host's instance
                // was saved above and is put back in finally.
                ClutterSystem.instance = holder.AddComponent<ClutterSystem>();

                // The same prefab is passed twice, and the single resulting entry shows a second
                // copy with the same name is skipped.
                Launch.clutterBuilder.createClutterObjects(new List<GameObject> { grass, grass });

                ClutterSystem.Clutter clutter = Assert.Single(ClutterSystem.instance.m_clutter);
                Assert.Equal("grass_heath_bal", clutter.m_name);
                Assert.Same(grass, clutter.m_prefab);
                // A ClutterSystem added afterwards receives the very same Clutter object, so
                // stored entries reach systems that wake later.
                Assert.Same(clutter, Assert.Single(later.AddComponent<ClutterSystem>().m_clutter));
            }
            finally
            {
                // ClutterBuilder.Clutters is static and outlives the test, so the grass entry is
                // removed before the prefab is destroyed.
                ClutterBuilder.Clutters.RemoveAll(clutter => clutter.m_prefab == grass);
                ClutterSystem.instance = hostClutter;
                Object.DestroyImmediate(holder);
                Object.DestroyImmediate(later);
                Object.DestroyImmediate(grass);
            }
        }

        [Fact]
        public void SaplingGrowsIntoItsCatalogueTree()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject bush = Registered("Bush01");
            GameObject sapling = new GameObject("sapling_bush_bal");
            Plant plant = sapling.AddComponent<Plant>();
            try
            {
                // The sapling's grown prefabs must become exactly the registered Bush01, which was
                // found through the registry.
                SaplingService.ApplySingle(new PrefabEditContext(sapling, RuntimeRegistry.Prefabs));

                Assert.Equal(new[] { bush }, plant.m_grownPrefabs);
            }
            finally
            {
                Restore(bush, sapling);
            }
        }

        [Fact]
        public void DungeonTakesTheModsRoomsOfItsOwnThemeOnce()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject caveRoom = new GameObject("cave_room_bal");
            // There is one room per theme. The generator below accepts only Cave, so the Crypt
            // room must be left out.
            caveRoom.AddComponent<Room>().m_theme = Room.Theme.Cave;
            GameObject cryptRoom = new GameObject("crypt_room_bal");
            cryptRoom.AddComponent<Room>().m_theme = Room.Theme.Crypt;
            GameObject dungeon = new GameObject("DG_Cave");
            GameObject generatorObject = new GameObject("Generator");
            generatorObject.transform.SetParent(dungeon.transform);
            DungeonGenerator generator = generatorObject.AddComponent<DungeonGenerator>();
            generator.m_themes = Room.Theme.Cave;
            // AssetRegistry.Rooms is static, so both rooms are removed again in finally.
            AssetRegistry.Rooms.Add(caveRoom);
            AssetRegistry.Rooms.Add(cryptRoom);
            try
            {
                // The factory edits the DG_Cave root, yet the generator sits on a child, so the
                // factory must look below the root. Applying twice must still leave one room.
                Launch.dungeonFactory.ApplySingle(new PrefabEditContext(dungeon, RuntimeRegistry.Prefabs));
                Launch.dungeonFactory.ApplySingle(new PrefabEditContext(dungeon, RuntimeRegistry.Prefabs));

                Assert.Equal(new[] { caveRoom.GetComponent<Room>() }, generator.m_additionalRooms);
            }
            finally
            {
                AssetRegistry.Rooms.Remove(caveRoom);
                AssetRegistry.Rooms.Remove(cryptRoom);
                foreach (GameObject obj in new[] { caveRoom, cryptRoom, dungeon })
                    Object.DestroyImmediate(obj);
            }
        }

        [Fact]
        public void LeviathanInTheDeepNorthWakesWithTheCrystalMaterial()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject leviathan = new GameObject("Leviathan(Clone)");
            // The object stays inactive so Unity does not wake the Leviathan component until the
            // renderer and position are in place; SetActive(true) then wakes it.
            leviathan.SetActive(false);
            // z = 13000 places it in the far north, the condition this test's name gives for the
            // swap.
            leviathan.transform.position = new Vector3(0f, 0f, 13000f);
            GameObject body = new GameObject("body");
            body.transform.SetParent(leviathan.transform);
            MeshRenderer renderer = body.AddComponent<MeshRenderer>();
            renderer.sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "leviathan_mat" } };
            try
            {
                leviathan.AddComponent<Leviathan>();
                leviathan.SetActive(true);

                Assert.Equal("DeepNorth_Leviathan_Crystal", Assert.Single(renderer.sharedMaterials).name);
            }
            finally
            {
                Object.DestroyImmediate(leviathan);
            }
        }

        [Fact]
        public void SpawnedCaveKeepsAGeneratedNameOnItsNetworkRecord()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject proxyObject = new GameObject("LocationProxy(Clone)");
            GameObject cave = new GameObject("TrollCave02(Clone)");
            try
            {
                ZNetView view = proxyObject.AddComponent<ZNetView>();
                LocationProxy proxy = proxyObject.AddComponent<LocationProxy>();
                cave.transform.SetParent(proxyObject.transform);
                Location location = cave.AddComponent<Location>();
                location.m_discoverLabel = "Wolf Den";
                // m_instance is private, so reflection links the proxy to the cave as its spawned
                // location.
                typeof(LocationProxy).GetField("m_instance", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(proxy, cave);

                // SpawnLocation must succeed, replace the "Wolf Den" label with "Cave", and store
                // the same name on the proxy's ZDO under BrivovelLocationName.
                Assert.True(proxy.SpawnLocation(view));

                Assert.Equal("Cave", location.m_discoverLabel);
                Assert.Equal("Cave", view.GetZDO().GetString("BrivovelLocationName", ""));
            }
            finally
            {
                // LocationNameRuntimeService is reset so names recorded here do not carry into
                // later tests.
                LocationNameRuntimeService.Reset();
                Object.DestroyImmediate(proxyObject);
            }
        }

        [Fact]
        public void OpeningHaldorAttachesTheDailyOfferControllerAndKeepsHisStock()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject haldor = new GameObject("Haldor(Clone)");
            GameObject arrows = new GameObject("ArrowWood");
            long totalSeconds = EnvMan.instance.m_totalSeconds;
            try
            {
                // The world clock is set to a fixed 3 * 1200 = 3600 seconds so the result does not
                // depend on the host's time; the old value is restored in finally.
                EnvMan.instance.m_totalSeconds = 3 * 1200;
                Trader trader = haldor.AddComponent<Trader>();
                trader.m_items.Add(new Trader.TradeItem { m_prefab = arrows.AddComponent<ItemDrop>() });
                // stock keeps the original list reference. After opening, m_items is a different
                // list that still holds only the arrows, so the controller swaps in a new list
                // without losing the stock.
                List<Trader.TradeItem> stock = trader.m_items;

                trader.Interact(Player.m_localPlayer, false, false);

                // The controller is attached on opening, and its TraderId is Haldor even though
                // the object is named Haldor(Clone).
                Assert.Equal("Haldor", haldor.GetComponent<DailyTraderController>().TraderId);
                Assert.NotSame(stock, trader.m_items);
                Assert.Same(arrows.GetComponent<ItemDrop>(), Assert.Single(trader.m_items).m_prefab);
            }
            finally
            {
                EnvMan.instance.m_totalSeconds = totalSeconds;
                Object.DestroyImmediate(haldor);
                Object.DestroyImmediate(arrows);
            }
        }
    }
}
