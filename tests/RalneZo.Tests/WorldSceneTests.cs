/*
 * Exercises edits that run when scene systems wake or when prefab editors apply. The cases are
 * ZoneSystem location and vegetation setup, smelter conversions, and pickable drops on bird nests
 * and farm mushrooms. WakeZoneSystem fills a ZoneSystem's locations before activating it, so the
 * changes made on wake see the test's list. Tests that replace ZoneSystem.instance restore the
 * host's instance and reset VegetationBuilder in finally. Tests that register items rebuild
 * RuntimeRegistry.Prefabs from ZNetScene.
 */
using System.Collections.Generic;
using Brivovel.Building;
using Brivovel.Core.Runtime;
using Brivovel.Vegetation;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class WorldSceneTests
    {
        /// <summary>
        /// Creates an item whose ItemDrop drop prefab is itself; unlike the registry helper
        /// elsewhere, it registers nothing.
        /// </summary>
        private static GameObject Item(string name)
        {
            GameObject item = new GameObject(name);
            ItemDrop drop = item.AddComponent<ItemDrop>();
            drop.m_itemData.m_dropPrefab = item;
            return item;
        }

        private static ZoneSystem WakeZoneSystem(GameObject holder, params ZoneSystem.ZoneLocation[] locations)
        {
            // A component added to an inactive object is not woken by Unity until SetActive(true),
            // which is why the locations are added in between.
            holder.SetActive(false);
            ZoneSystem zoneSystem = holder.AddComponent<ZoneSystem>();
            zoneSystem.m_locations.AddRange(locations);
            holder.SetActive(true);
            return zoneSystem;
        }

        [Fact]
        public void ZoneSetupEditsNativeLocationsAndDropsTheLegacyMeteorite()
        {
            Assert.NotNull(Host.Instance.Console);
            ZoneSystem hostZone = ZoneSystem.instance;
            GameObject holder = new GameObject("_ZoneSystem");
            try
            {
                // Eikthyrnir starts at quantity 3 and must come out at 10, and the Meteorite
                // location must be removed.
                ZoneSystem.ZoneLocation eikthyr = new ZoneSystem.ZoneLocation { m_prefabName = "Eikthyrnir", m_quantity = 3 };
                ZoneSystem zoneSystem = WakeZoneSystem(holder, eikthyr, new ZoneSystem.ZoneLocation { m_prefabName = "Meteorite" });

                Assert.Same(zoneSystem, ZoneSystem.instance);
                Assert.Equal(10, eikthyr.m_quantity);
                Assert.DoesNotContain(zoneSystem.m_locations, location => location.m_prefabName == "Meteorite");
            }
            finally
            {
                Object.DestroyImmediate(holder);
                ZoneSystem.instance = hostZone;
                VegetationBuilder.Reset();
            }
        }

        [Fact]
        public void VanillaPrefabVegetationIsAddedAgainAfterASessionReset()
        {
            // Reading Host.Instance.Console starts the host before ZNetScene.instance is taken.
            ZNetScene scene = Host.Instance.Console != null ? ZNetScene.instance : null;
            GameObject stone = new GameObject("Pinetree_01");
            int hash = stone.name.GetStableHashCode();
            // The object is entered in the scene's named prefabs under the stable hash of its
            // name, the same key removed in finally.
            scene.m_namedPrefabs[hash] = stone;
            ZoneSystem hostZone = ZoneSystem.instance;
            GameObject first = new GameObject("_ZoneSystem");
            GameObject second = new GameObject("_ZoneSystem");
            try
            {
                // A ZoneSystem woken after a Reset must add the Pinetree_01 vegetation again, so a
                // reset must not leave the builder skipping it the second time.
                VegetationBuilder.Reset();
                Assert.Contains(WakeZoneSystem(first).m_vegetation, veg => veg.m_prefab == stone);

                VegetationBuilder.Reset();
                Assert.Contains(WakeZoneSystem(second).m_vegetation, veg => veg.m_prefab == stone);
            }
            finally
            {
                Object.DestroyImmediate(first);
                Object.DestroyImmediate(second);
                ZoneSystem.instance = hostZone;
                scene.m_namedPrefabs.Remove(hash);
                VegetationBuilder.Reset();
                Object.DestroyImmediate(stone);
            }
        }

        [Fact]
        public void SmelterTakesTheCatalogueRoutesAndLosesScrapInputs()
        {
            Assert.NotNull(Host.Instance.Console);
            // By index the list holds 0 CopperOre, 1 Copper, 2 IronScrap and 3 Iron. The smelter
            // starts with only the IronScrap-to-Iron conversion and 20 fuel.
            List<GameObject> prefabs = new List<GameObject> { Item("CopperOre"), Item("Copper"), Item("IronScrap"), Item("Iron") };
            GameObject station = new GameObject("smelter");
            Smelter smelter = station.AddComponent<Smelter>();
            smelter.m_maxFuel = 20;
            smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = prefabs[2].GetComponent<ItemDrop>(), m_to = prefabs[3].GetComponent<ItemDrop>() });
            prefabs.Add(station);
            try
            {
                ConversionChanges changes = new ConversionChanges();
                changes.Prepare(prefabs);
                // Prepare reads the item list, smelter included, before ApplySingle edits it. Max
                // fuel must go from 20 to 45, and the scrap conversion must be replaced by a
                // single CopperOre-to-Copper route.
                changes.ApplySingle(new PrefabEditContext(station, null));

                Assert.Equal(45, smelter.m_maxFuel);
                Smelter.ItemConversion conversion = Assert.Single(smelter.m_conversion);
                Assert.Equal("CopperOre", conversion.m_from.name);
                Assert.Equal("Copper", conversion.m_to.name);
            }
            finally
            {
                foreach (GameObject prefab in prefabs)
                    Object.DestroyImmediate(prefab);
            }
        }

        [Fact]
        public void BirdNestDropsFeathersWithARareCrowEgg()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject feathers = Item("Feathers");
            GameObject egg = Item("CrowEgg_bal");
            GameObject nest = new GameObject("Pickable_BirdNest_bal");
            try
            {
                Pickable pickable = nest.AddComponent<Pickable>();
                RuntimeRegistry.Prefabs.Register(feathers);
                RuntimeRegistry.Prefabs.Register(egg);

                // The drop fix looks items up in the registry and is also handed ZNetScene.
                // Afterwards the nest yields Feathers, plus an extra-drop table with a 0.1 chance
                // that holds only CrowEgg_bal.
                Brivovel.Core.Launch.vegetationDropFix.ApplySingle(new PrefabEditContext(nest, RuntimeRegistry.Prefabs), ZNetScene.instance);

                Assert.Same(feathers, pickable.m_itemPrefab);
                Assert.Equal(0.1f, pickable.m_extraDrops.m_dropChance);
                Assert.Same(egg, Assert.Single(pickable.m_extraDrops.m_drops).m_item);
            }
            finally
            {
                // Rebuilding from ZNetScene's list undoes the two registrations before the objects
                // are destroyed.
                RuntimeRegistry.Prefabs.Rebuild(ZNetScene.instance.m_prefabs);
                foreach (GameObject prefab in new[] { feathers, egg, nest })
                    Object.DestroyImmediate(prefab);
            }
        }

        [Fact]
        public void FarmMushroomPickGivesTheMushroomExtras()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject mushroom = Item("Mushroom");
            GameObject patch = new GameObject("Pickable_Mushroom_Random_Farm_bal");
            try
            {
                Pickable pickable = patch.AddComponent<Pickable>();
                RuntimeRegistry.Prefabs.Register(mushroom);

                Brivovel.Core.Launch.vegetationDropFix.ApplySingle(new PrefabEditContext(patch, RuntimeRegistry.Prefabs), ZNetScene.instance);

                // The farm patch's extra drops must hold only the registered Mushroom.
                Assert.Same(mushroom, Assert.Single(pickable.m_extraDrops.m_drops).m_item);
            }
            finally
            {
                RuntimeRegistry.Prefabs.Rebuild(ZNetScene.instance.m_prefabs);
                foreach (GameObject prefab in new[] { mushroom, patch })
                    Object.DestroyImmediate(prefab);
            }
        }
    }
}
