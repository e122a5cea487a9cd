/*
 * Checks NPC changes by calling the game's own methods on minimal objects. The cases are StoreGui
 * selling a Hildir chest, the tentacle creature factory, troll punches after ObjectDB.CopyOtherDB,
 * a Dverger kill blocking Haldor's trade, and a built Haldor gaining missing vanilla offers. Each
 * test reverses what it changed in finally, including singletons, the player's inventory, status
 * effects, ObjectDB items and the runtime registry.
 */
using System.Reflection;
using Brivovel.NPC;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class WorldNpcTests
    {
        [Fact]
        public void HildirBuysAReturnedChestAtTheSalePriceUntilTheStoreCloses()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject chest = new GameObject("chest_hildir1");
            ItemDrop drop = chest.AddComponent<ItemDrop>();
            drop.m_itemData.m_dropPrefab = chest;
            // The chest's own value is 0, so the sale price seen later can only come from
            // HildirChestSaleService.
            drop.m_itemData.m_shared.m_value = 0;
            ZoneSystem hostZone = ZoneSystem.instance;
            GameObject zone = new GameObject("_ZoneSystem");
            GameObject hildir = new GameObject("Hildir");
            GameObject gui = new GameObject("Store");
            Inventory inventory = Player.m_localPlayer.GetInventory();
            try
            {
                // The fresh ZoneSystem carries the Hildir1 global key for the sale; the host's
                // instance is put back in finally.
                zone.AddComponent<ZoneSystem>().m_globalKeys.Add("Hildir1");
                inventory.AddItem(chest, 1);
                ItemDrop.ItemData carried = inventory.GetAllItems().Find(item => item.m_dropPrefab == chest);
                // original holds the item's SharedData reference, which later proves the data was
                // swapped and restored rather than edited.
                ItemDrop.ItemData.SharedData original = carried.m_shared;
                StoreGui store = gui.AddComponent<StoreGui>();
                store.Show(hildir.AddComponent<Trader>());

                // GetSellableItem is private and is invoked directly; after this call the carried
                // chest shows the sale price.
                typeof(StoreGui).GetMethod("GetSellableItem", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(store, null);

                // The carried item shows SalePrice while original still holds 0, so the price
                // lives on a replacement SharedData. Hiding the store must put the original object
                // back.
                Assert.Equal(HildirChestSaleService.SalePrice, carried.m_shared.m_value);
                Assert.Equal(0, original.m_value);
                store.Hide();
                Assert.Same(original, carried.m_shared);
                inventory.RemoveItem(carried);
            }
            finally
            {
                Object.DestroyImmediate(gui);
                Object.DestroyImmediate(hildir);
                Object.DestroyImmediate(zone);
                ZoneSystem.instance = hostZone;
                Brivovel.Vegetation.VegetationBuilder.Reset();
                StoreGui.instance = null;
                Object.DestroyImmediate(chest);
            }
        }

        [Fact]
        public void TentacleIsClonedFromTheRootAsATamedPlayerCreature()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject holder = new GameObject("_SceneCopy");
            // The holder is inactive so the ZNetScene added to it does not wake; it only serves as
            // the prefab list passed to the factory.
            holder.SetActive(false);
            ZNetScene scene = holder.AddComponent<ZNetScene>();
            GameObject root = new GameObject("TentaRoot");
            root.AddComponent<Humanoid>().m_health = 200f;
            GameObject skeleton = new GameObject("Skeleton_Friendly");
            skeleton.AddComponent<Tameable>().m_tamingTime = 42f;
            scene.m_prefabs.Add(root);
            scene.m_prefabs.Add(skeleton);
            try
            {
                // The result takes the Tameable from Skeleton_Friendly with its taming time of 42.
                // The Players faction, health of 33 rather than the root's 200, and starting tamed
                // are set on top.
                GameObject tentacle = TentaclePrefabFactory.GetOrCreate(scene);

                Assert.Equal("tentacle_plant_bal", tentacle.name);
                Humanoid humanoid = tentacle.GetComponent<Humanoid>();
                Assert.Equal(Character.Faction.Players, humanoid.m_faction);
                Assert.Equal(33f, humanoid.m_health);
                Tameable tameable = tentacle.GetComponent<Tameable>();
                Assert.True(tameable.m_startsTamed);
                Assert.Equal(42f, tameable.m_tamingTime);
                // A second call with a null scene returns the same object, so the first build is
                // cached.
                Assert.Same(tentacle, TentaclePrefabFactory.GetOrCreate(null));
            }
            finally
            {
                Object.DestroyImmediate(holder);
                Object.DestroyImmediate(root);
                Object.DestroyImmediate(skeleton);
            }
        }

        [Fact]
        public void TrollMeleeAttacksDigTerrainLikeABronzePickaxe()
        {
            Assert.NotNull(Host.Instance.Console);
            ObjectDB db = ObjectDB.instance;
            GameObject terrainHit = new GameObject("vfx_pickaxe_terrain");
            GameObject pickaxe = new GameObject("PickaxeBronze");
            pickaxe.AddComponent<ItemDrop>().m_itemData.m_shared.m_spawnOnHitTerrain = terrainHit;
            GameObject punch = new GameObject("troll_punch");
            ItemDrop.ItemData.SharedData shared = punch.AddComponent<ItemDrop>().m_itemData.m_shared;
            db.m_items.Add(pickaxe);
            db.m_items.Add(punch);
            try
            {
                // Copying the database into itself runs the mod's handling over its own items.
                // Afterwards troll_punch has the pickaxe's terrain effect, 35 pickaxe damage and
                // tool tier 2.
                db.CopyOtherDB(db);

                Assert.Same(terrainHit, shared.m_spawnOnHitTerrain);
                Assert.Equal(35f, shared.m_damages.m_pickaxe);
                Assert.Equal(2, shared.m_toolTier);
            }
            finally
            {
                db.m_items.Remove(pickaxe);
                db.m_items.Remove(punch);
                // UpdateRegisters runs after the test items leave m_items, so ObjectDB's lookups
                // no longer hold them.
                db.UpdateRegisters();
                Object.DestroyImmediate(pickaxe);
                Object.DestroyImmediate(punch);
                Object.DestroyImmediate(terrainHit);
            }
        }

        [Fact]
        public void KillingADvergerMarksThePlayerAndHaldorRefusesTrade()
        {
            Assert.NotNull(Host.Instance.Console);
            Player player = Player.m_localPlayer;
            GameObject dverger = new GameObject("Dverger(Clone)");
            GameObject haldor = new GameObject("Haldor");
            try
            {
                Character character = dverger.AddComponent<Character>();
                character.m_faction = Character.Faction.Dverger;
                character.m_health = 10f;
                HitData hit = new HitData();
                // 1000 blunt damage against 10 health kills the Dverger, and the player is
                // recorded as the attacker.
                hit.m_damage.m_blunt = 1000f;
                hit.SetAttacker(player);

                character.Damage(hit);

                Assert.True(character.IsDead());
                Assert.True(DvergerBetrayal.HasMark(player));
                // A fresh Haldor trader then refuses the marked player. The finally block removes
                // SE_BetrayerMark_bal to clear the mark.
                Assert.False(haldor.AddComponent<Trader>().Interact(player, false, false));
            }
            finally
            {
                player.GetSEMan().RemoveStatusEffect("SE_BetrayerMark_bal".GetStableHashCode(), true);
                Object.DestroyImmediate(dverger);
                Object.DestroyImmediate(haldor);
            }
        }

        [Fact]
        public void BuildableHaldorGetsTheVanillaOffersItLacksWhenOpened()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject arrows = new GameObject("ArrowWood");
            GameObject mead = new GameObject("MeadTasty");
            GameObject vanilla = new GameObject("Haldor");
            // The built trader is named after HaldorBasePrefab plus "(Clone)" and starts with one
            // ArrowWood offer.
            GameObject built = new GameObject(BuildableTraderService.HaldorBasePrefab + "(Clone)");
            try
            {
                Trader source = vanilla.AddComponent<Trader>();
                // arrows is listed twice, so it gets two ItemDrop components and vanilla Haldor
                // gets two ArrowWood offers. The built trader must end with two ArrowWood offers
                // and then MeadTasty.
                foreach (GameObject item in new[] { arrows, arrows, mead })
                    source.m_items.Add(new Trader.TradeItem { m_prefab = item.AddComponent<ItemDrop>() });
                Trader trader = built.AddComponent<Trader>();
                trader.m_items.Add(new Trader.TradeItem { m_prefab = arrows.GetComponent<ItemDrop>() });
                // The built trader can only reach vanilla Haldor through this registration;
                // finally rebuilds the registry to undo it.
                Brivovel.Core.Runtime.RuntimeRegistry.Prefabs.Register(vanilla);

                trader.Interact(Player.m_localPlayer, false, false);

                Assert.Equal(new[] { "ArrowWood", "ArrowWood", "MeadTasty" }, trader.m_items.ConvertAll(trade => trade.m_prefab.name));
            }
            finally
            {
                Brivovel.Core.Runtime.RuntimeRegistry.Prefabs.Rebuild(ZNetScene.instance.m_prefabs);
                foreach (GameObject prefab in new[] { arrows, mead, vanilla, built })
                    Object.DestroyImmediate(prefab);
            }
        }
    }
}
