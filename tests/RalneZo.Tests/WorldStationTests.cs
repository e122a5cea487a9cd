/*
 * Tests the mod's crafting-station changes against live game objects inside the running host. Each
 * test builds throwaway item prefabs with Item, wires them into a station component and drives the
 * code under test: the converter installer, a switch interaction, frame stepping,
 * ConversionChanges, ServingTrayBuilder or HerbPlanter. It then asserts on component fields or on
 * the local player's inventory. Every test first checks that the host console exists. Each one
 * restores shared state in a finally block: scene objects, the player's inventory, Time.deltaTime,
 * ObjectDB and the prefab registry.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Brivovel.Building;
using Brivovel.Components;
using Brivovel.Core.Runtime;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class WorldStationTests
    {
        /// <summary>
        /// Builds a bare item prefab whose ItemData names its own GameObject as drop prefab, so
        /// inventory lookups by m_dropPrefab can find it. The shared name is "$item_" plus the
        /// object name, e.g. "Oil_bal" gives "$item_Oil_bal", which the serving tray test expects
        /// as the piece name.
        /// </summary>
        private static GameObject Item(string name, ItemDrop.ItemData.ItemType type = ItemDrop.ItemData.ItemType.Material)
        {
            GameObject item = new GameObject(name);
            ItemDrop drop = item.AddComponent<ItemDrop>();
            drop.m_itemData.m_dropPrefab = item;
            drop.m_itemData.m_shared.m_name = "$item_" + name;
            drop.m_itemData.m_shared.m_itemType = type;
            return item;
        }

        /// <summary>
        /// DestroyImmediate removes objects at once instead of at the end of the frame, so the next
        /// test starts without leftovers.
        /// </summary>
        private static void DestroyAll(IEnumerable<GameObject> objects)
        {
            foreach (GameObject obj in objects)
                Object.DestroyImmediate(obj);
        }

        [Fact]
        public void InstallerReplacesTheSawmillSmelterWithAConverter()
        {
            Assert.NotNull(Host.Instance.Console);
            // The holder is inactive, so adding ZNetScene to it does not run that component's
            // Awake; it only carries the m_prefabs list handed to the installer.
            GameObject holder = new GameObject("_SceneCopy");
            holder.SetActive(false);
            ZNetScene scene = holder.AddComponent<ZNetScene>();
            // Both prefab names come from the installer's constants, and the test expects the
            // installer to locate the sawmill and its fuel in m_prefabs under these names.
            GameObject sawmill = new GameObject(BrivovelConverterInstaller.SAWMILL_PREFAB);
            Smelter smelter = sawmill.AddComponent<Smelter>();
            smelter.m_name = "$piece_sawmill";
            GameObject blade = Item(BrivovelConverterInstaller.SAWMILL_FUEL_PREFAB);
            scene.m_prefabs.Add(sawmill);
            scene.m_prefabs.Add(blade);
            try
            {
                // Afterwards the Smelter must be gone and a BrivovelConverter must carry over its
                // name, use the blade's ItemDrop as fuel, default to 60 seconds per product and
                // record the prefab name.
                BrivovelConverterInstaller.SetBrivovelConverter(scene);

                Assert.Null(sawmill.GetComponent<Smelter>());
                BrivovelConverter converter = sawmill.GetComponent<BrivovelConverter>();
                Assert.Equal("$piece_sawmill", converter.m_name);
                Assert.Same(blade.GetComponent<ItemDrop>(), converter.m_fuelItem);
                Assert.Equal(60f, converter.m_defaultSecPerProduct);
                Assert.Equal(BrivovelConverterInstaller.SAWMILL_PREFAB, converter.prefabName);
            }
            finally
            {
                DestroyAll(new[] { sawmill, blade, holder });
            }
        }

        [Fact]
        public void ConverterTakesAProcessableItemFromThePlayerIntoItsQueue()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject wood = Item("RoughLog_test");
            GameObject plank = Item("FinePlank_bal");
            // The station stays inactive while it is configured, so its components first see the
            // finished setup when SetActive(true) runs below.
            GameObject station = new GameObject("piece_sawmill_bal(Clone)");
            station.SetActive(false);
            Inventory inventory = Player.m_localPlayer.GetInventory();
            try
            {
                station.AddComponent<ZNetView>();
                BrivovelConverter converter = station.AddComponent<BrivovelConverter>();
                // No fuel capacity and room for two ores, so only the ore path is exercised and
                // the single log fits.
                converter.m_maxFuel = 0;
                converter.m_maxOre = 2;
                converter.m_conversion.Add(new BrivovelConverter.ItemConversion { m_from = wood.GetComponent<ItemDrop>(), m_to = plank.GetComponent<ItemDrop>() });
                Switch addOre = new GameObject("add").AddComponent<Switch>();
                addOre.transform.SetParent(station.transform);
                converter.m_addOreSwitch = addOre;
                station.SetActive(true);
                inventory.AddItem(wood, 1);

                // The test expects the switch interaction to succeed and to move the one log out
                // of the inventory into the converter.
                Assert.True(addOre.Interact(Player.m_localPlayer, false, false));

                Assert.Null(inventory.GetAllItems().Find(item => item.m_dropPrefab == wood));
                // GetQueueSize is non-public, so it is reached through reflection; if it is
                // renamed, GetMethod returns null and Invoke throws. The boxed result is cast to
                // int.
                int queued = (int)typeof(BrivovelConverter).GetMethod("GetQueueSize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(converter, null);
                Assert.Equal(1, queued);
            }
            finally
            {
                // The local player's inventory is shared across tests, so a log left behind by a
                // failed interaction is removed here.
                ItemDrop.ItemData left = inventory.GetAllItems().Find(item => item.m_dropPrefab == wood);
                if (left != null) inventory.RemoveItem(left);
                DestroyAll(new[] { station, wood, plank });
            }
        }

        [Fact]
        public void ConverterTurnsAQueuedLogIntoAPlankAsNetworkTimePasses()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject wood = Item("RoughLog_test");
            GameObject plank = Item("FinePlank_bal");
            GameObject station = new GameObject("piece_sawmill_bal(Clone)");
            station.SetActive(false);
            // The frame step is saved because the test overrides it and must put it back in
            // finally.
            float step = Time.deltaTime;
            List<GameObject> made = new List<GameObject> { station, wood, plank };
            try
            {
                station.AddComponent<ZNetView>();
                BrivovelConverter converter = station.AddComponent<BrivovelConverter>();
                converter.m_maxFuel = 0;
                // Three seconds per product: with deltaTime at 0.5 s, twenty frames span 10 s,
                // well past 3 s. Only one log is queued, so exactly one plank with a stack of 1 is
                // expected.
                converter.m_conversion.Add(new BrivovelConverter.ItemConversion { m_from = wood.GetComponent<ItemDrop>(), m_to = plank.GetComponent<ItemDrop>(), m_secPerProduct = 3f });
                Switch addOre = new GameObject("add").AddComponent<Switch>();
                addOre.transform.SetParent(station.transform);
                converter.m_addOreSwitch = addOre;
                // Output goes to the station's own position.
                converter.m_outputPoint = station.transform;
                station.SetActive(true);
                Player.m_localPlayer.GetInventory().AddItem(wood, 1);
                Assert.True(addOre.Interact(Player.m_localPlayer, false, false));

                Time.deltaTime = 0.5f;
                Frames.Run(20);

                // Spawned planks are clones named "FinePlank_bal(Clone)"; the prefix with the
                // bracket excludes the template named plainly "FinePlank_bal".
                List<ItemDrop> planks = Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None).Where(drop => drop.name.StartsWith("FinePlank_bal(")).ToList();
                // Spawned planks join the cleanup list before the assertion, so they are destroyed
                // even when it fails.
                made.AddRange(planks.Select(drop => drop.gameObject));
                Assert.Equal(1, Assert.Single(planks).m_itemData.m_stack);
            }
            finally
            {
                Time.deltaTime = step;
                DestroyAll(made);
            }
        }

        [Fact]
        public void FermenterLosesVanillaMeadBasesAndTakesTheCatalogueRoutes()
        {
            Assert.NotNull(Host.Instance.Console);
            // The first pair uses vanilla mead names and the second pair uses the mod's names; the
            // test expects the vanilla route to be dropped and the mod's route to be added.
            List<GameObject> prefabs = new List<GameObject> { Item("MeadBaseHasty"), Item("MeadHasty"), Item("MeadBaseHealingMinor_bal"), Item("MinorHealthPotion_bal") };
            GameObject station = new GameObject("fermenter");
            Fermenter fermenter = station.AddComponent<Fermenter>();
            fermenter.m_conversion.Add(new Fermenter.ItemConversion { m_from = prefabs[0].GetComponent<ItemDrop>(), m_to = prefabs[1].GetComponent<ItemDrop>() });
            prefabs.Add(station);
            try
            {
                ConversionChanges changes = new ConversionChanges();
                // Prepare receives every prefab, the station included, before ApplySingle edits
                // just the station.
                changes.Prepare(prefabs);
                changes.ApplySingle(new PrefabEditContext(station, null));

                // Expected after the change: a fermentation time of 1800 s and one conversion
                // producing 5 items.
                Assert.Equal(1800f, fermenter.m_fermentationDuration);
                Fermenter.ItemConversion conversion = Assert.Single(fermenter.m_conversion);
                Assert.Equal("MeadBaseHealingMinor_bal", conversion.m_from.name);
                Assert.Equal("MinorHealthPotion_bal", conversion.m_to.name);
                Assert.Equal(5, conversion.m_producedItems);
            }
            finally
            {
                DestroyAll(prefabs);
            }
        }

        /// <summary>
        /// The same raw steak is used at both stations, and each station name must yield its own
        /// cook time: 30 s for the plain station and 20 s for the iron one.
        /// </summary>
        [Theory]
        [InlineData("piece_cookingstation", 30f)]
        [InlineData("piece_cookingstation_iron", 20f)]
        public void CookingStationTakesItsOwnCookTimeForTheSameMeat(string stationName, float cookTime)
        {
            Assert.NotNull(Host.Instance.Console);
            List<GameObject> prefabs = new List<GameObject> { Item("RawSteak_bal"), Item("SteakCooked_bal") };
            GameObject station = new GameObject(stationName);
            CookingStation cooking = station.AddComponent<CookingStation>();
            prefabs.Add(station);
            try
            {
                ConversionChanges changes = new ConversionChanges();
                changes.Prepare(prefabs);
                changes.ApplySingle(new PrefabEditContext(station, null));

                // The station starts with no conversions, so the single entry must come from the
                // changes.
                CookingStation.ItemConversion conversion = Assert.Single(cooking.m_conversion);
                Assert.Equal("RawSteak_bal", conversion.m_from.name);
                Assert.Equal("SteakCooked_bal", conversion.m_to.name);
                Assert.Equal(cookTime, conversion.m_cookTime);
            }
            finally
            {
                DestroyAll(prefabs);
            }
        }

        [Fact]
        public void BuiltBeehiveMakesTheModsHoneycomb()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject comb = Item("HoneyComb_bal");
            GameObject hive = new GameObject("piece_beehive");
            Beehive beehive = hive.AddComponent<Beehive>();
            List<GameObject> prefabs = new List<GameObject> { comb, hive };
            try
            {
                ConversionChanges changes = new ConversionChanges();
                changes.Prepare(prefabs);
                changes.ApplySingle(new PrefabEditContext(hive, null));

                // The beehive must reference the mod's honeycomb ItemDrop itself, not a copy.
                Assert.Same(comb.GetComponent<ItemDrop>(), beehive.m_honeyItem);
            }
            finally
            {
                DestroyAll(prefabs);
            }
        }

        [Fact]
        public void ServingTrayListsAListedDishAsAPieceInItsCategory()
        {
            Assert.NotNull(Host.Instance.Console);
            // A ScriptableObject is not a GameObject, so the table is destroyed separately in
            // finally.
            PieceTable table = ScriptableObject.CreateInstance<PieceTable>();
            GameObject tray = Item("Feaster");
            tray.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;
            // The wooden chest serves as the template, with Piece and WearNTear; the dish is
            // expected to gain its own WearNTear.
            GameObject template = new GameObject("piece_chest_wood");
            template.AddComponent<Piece>();
            template.AddComponent<WearNTear>();
            GameObject dish = Item("Oil_bal");
            List<GameObject> prefabs = new List<GameObject> { tray, template, dish };
            ServingTrayBuilder builder = new ServingTrayBuilder();
            ObjectDB hostDb = ObjectDB.instance;
            try
            {
                // The prefabs are registered so the builder can look them up. ObjectDB.m_instance
                // is cleared for the call and restored in finally, so the builder runs without the
                // host's database.
                foreach (GameObject prefab in prefabs)
                    RuntimeRegistry.Prefabs.Register(prefab);
                ObjectDB.m_instance = null;

                builder.SetupBuildPieces(prefabs);

                // Only the listed dish becomes a piece; neither the tray nor the template is added
                // to the table.
                Assert.Equal(new[] { dish }, table.m_pieces);
                Piece piece = dish.GetComponent<Piece>();
                Assert.Equal(Piece.PieceCategory.Meads, piece.m_category);
                Assert.Equal("$item_Oil_bal", piece.m_name);
                Assert.NotNull(dish.GetComponent<WearNTear>());
            }
            finally
            {
                // Restoring happens in order: the host ObjectDB comes back first, the builder then
                // removes the pieces it added, and the registry is rebuilt from the scene's
                // prefabs so the test prefabs drop out before they are destroyed.
                ObjectDB.m_instance = hostDb;
                builder.RemoveNorlazoBuildPieces();
                RuntimeRegistry.Prefabs.Rebuild(ZNetScene.instance.m_prefabs);
                DestroyAll(prefabs);
                Object.DestroyImmediate(table);
            }
        }

        [Fact]
        public void HerbPlanterTakesItsSeedAsFuel()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject seed = Item("HerbSeeds_bal");
            GameObject planterObject = new GameObject("HerbPlanter_bal(Clone)");
            planterObject.SetActive(false);
            planterObject.transform.position = Player.m_localPlayer.transform.position;
            Inventory inventory = Player.m_localPlayer.GetInventory();
            try
            {
                planterObject.AddComponent<ZNetView>();
                HerbPlanter planter = planterObject.AddComponent<HerbPlanter>();
                planter.m_fuel = seed.GetComponent<ItemDrop>();
                planterObject.SetActive(true);
                inventory.AddItem(seed, 1);

                // No item is passed, and the test expects the planter to take its fuel seed from
                // the player's inventory on its own.
                Assert.True(planter.UseItem(Player.m_localPlayer, null));

                Assert.Null(inventory.GetAllItems().Find(item => item.m_dropPrefab == seed));
                string hover = planter.GetHoverText();
                // The hover text must show a fuel count of one; the full text is passed as the
                // failure message.
                Assert.True(hover.Contains(": 1)"), hover);
            }
            finally
            {
                // The seed is removed from the shared inventory if UseItem did not consume it.
                ItemDrop.ItemData left = inventory.GetAllItems().Find(item => item.m_dropPrefab == seed);
                if (left != null) inventory.RemoveItem(left);
                DestroyAll(new[] { planterObject, seed });
            }
        }
    }
}
