/*
 * Tests what accessory items give a player: a ring's gem passive at its quality, a belt's status
 * until it breaks, an armor set's harmony effect, and a wishbone's change of slot. Each test
 * builds bare prefabs through TestItems, then registers them in the object database or gives
 * copies to a player. It then runs the service under test and checks the player's status effects
 * or the item's type. Its finally block removes and destroys what it added, so the game's
 * registers and the local player are as before for the next test.
 */
using System.Linq;
using Brivovel.Equipment;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class EquipmentAccessoryTests
    {
        /// <summary>
        /// Reading Host.Instance first makes every test fail early if the shared game host is not
        /// up, since the tests rely on ObjectDB.instance and Player.m_localPlayer.
        /// </summary>
        public EquipmentAccessoryTests()
        {
            Assert.NotNull(Host.Instance);
        }

        /// <summary>
        /// Matches on the effect's name rather than a hash, scanning every status effect the
        /// player's manager currently holds.
        /// </summary>
        private static bool Has(Player player, string statusName)
        {
            return player.m_seman.GetStatusEffects().Any(effect => effect.name == statusName);
        }

        /// <summary>Adds prefabs to the object database as the game's registration does.</summary>
        private static void Register(params GameObject[] prefabs)
        {
            ObjectDB.instance.m_items.AddRange(prefabs);
            // Rebuilding the registers after the list change is what lets the database's lookups
            // see the added prefabs, and not only its item list.
            ObjectDB.instance.UpdateRegisters();
        }

        /// <summary>
        /// Each prefab is removed and destroyed, and the registers are rebuilt only once at the
        /// end, so no lookup keeps pointing at a destroyed object.
        /// </summary>
        private static void Unregister(params GameObject[] prefabs)
        {
            foreach (GameObject prefab in prefabs)
            {
                ObjectDB.instance.m_items.Remove(prefab);
                Object.Destroy(prefab);
            }
            ObjectDB.instance.UpdateRegisters();
        }

        /// <summary>
        /// Quality 6 still maps to the Q4 passive, so qualities above 4 share the top passive,
        /// while 1 and 3 name their own.
        /// </summary>
        [Theory]
        [InlineData(1, "SE_RingGem_Ruby_Passive_Q1")]
        [InlineData(3, "SE_RingGem_Ruby_Passive_Q3")]
        [InlineData(6, "SE_RingGem_Ruby_Passive_Q4")]
        public void WornRingGivesItsGemPassiveAtItsQuality(int quality, string passive)
        {
            // The ring is made as a Material so the later check shows that RingBootstrap.Install
            // rewrote its type to Hands.
            GameObject ring = TestItems.Make("RingBronzeRuby_bal", ItemDrop.ItemData.ItemType.Material);
            Register(ring);
            // Kept so the finally block can make it the local player again once the test player is
            // destroyed.
            Player original = Player.m_localPlayer;
            // A networked player owns its hands slot, as a spawned player does.
            GameObject playerObject = new GameObject("RingTestPlayer");
            playerObject.AddComponent<ZNetView>();
            Player player = playerObject.AddComponent<Player>();
            try
            {
                RingBootstrap.Install(ObjectDB.instance);
                Assert.Equal(ItemDrop.ItemData.ItemType.Hands, TestItems.Shared(ring).m_itemType);
                ItemDrop.ItemData item = TestItems.Give(player, ring, quality);

                Assert.True(player.EquipItem(item, false));
                Assert.True(player.IsItemEquiped(item));
                Assert.True(Has(player, passive));

                player.UnequipItem(item, false);
                Assert.False(Has(player, passive));
            }
            finally
            {
                // DestroyImmediate removes the test player at once rather than at the end of the
                // frame, before the original player is made local again.
                Object.DestroyImmediate(playerObject);
                original.SetLocalPlayer();
                Unregister(ring);
            }
        }

        [Fact]
        public void WornBeltGivesItsStatusUntilItBreaks()
        {
            // The template carries an SE_Stats equip effect, which BeltStatusFactory uses as the
            // source for the other belts' effects.
            GameObject template = TestItems.Make("BeltStrength", ItemDrop.ItemData.ItemType.Utility);
            TestItems.Shared(template).m_equipStatusEffect = ScriptableObject.CreateInstance<SE_Stats>();
            GameObject belt = TestItems.Make("BeltIron_bal", ItemDrop.ItemData.ItemType.Utility);
            // Only an item that uses durability can break, so zeroing its durability below stands
            // for a broken belt.
            TestItems.Shared(belt).m_useDurability = true;
            Register(template, belt);
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData item = null;
            try
            {
                // The object database step builds the belt effects from the BeltStrength template.
                BeltStatusFactory.Initialize(ObjectDB.instance);
                item = TestItems.Give(player, belt);

                player.EquipItem(item, false);
                Assert.True(Has(player, "SE_BeltIron_bal"));

                // Durability 0 is the broken state, and Refresh makes the service check the worn
                // belt again so the status is dropped.
                item.m_durability = 0f;
                BeltRuntimeService.Refresh(player);
                Assert.False(Has(player, "SE_BeltIron_bal"));
            }
            finally
            {
                // item is still null if Initialize or Give threw before it was assigned, and then
                // there is nothing to take back.
                if (item != null)
                    TestItems.Take(player, item);
                Unregister(template, belt);
            }
        }

        /// <summary>
        /// The leather helmet gives the Medium harmony, while the troll leather helmet worn with
        /// leather chest and legs gives the Hybrid one.
        /// </summary>
        [Theory]
        [InlineData("HelmetLeather", "SE_ArmorHarmony_Medium_bal")]
        [InlineData("HelmetTrollLeather", "SE_ArmorHarmony_Hybrid_bal")]
        public void FullArmorSetGivesItsHarmony(string helmet, string harmony)
        {
            Player player = Player.m_localPlayer;
            GameObject[] prefabs =
            {
                TestItems.Make(helmet, ItemDrop.ItemData.ItemType.Helmet),
                TestItems.Make("ArmorLeatherChest", ItemDrop.ItemData.ItemType.Chest),
                TestItems.Make("ArmorLeatherLegs", ItemDrop.ItemData.ItemType.Legs)
            };
            ItemDrop.ItemData[] items = prefabs.Select(prefab => TestItems.Give(player, prefab)).ToArray();
            try
            {
                foreach (ItemDrop.ItemData item in items)
                    player.EquipItem(item, false);

                Assert.True(Has(player, harmony));

                // Removing one piece, the chest, breaks the full set, so its harmony must go.
                player.UnequipItem(items[1], false);
                Assert.False(Has(player, harmony));
            }
            finally
            {
                foreach (ItemDrop.ItemData item in items)
                    TestItems.Take(player, item);
                // These prefabs were never put in the object database, so destroying them is all
                // the clean-up they need.
                foreach (GameObject prefab in prefabs)
                    Object.Destroy(prefab);
            }
        }

        [Fact]
        public void WishboneBecomesATrinket()
        {
            // Made as a Utility item so the check shows that ApplyObjectDb changed it to a
            // Trinket.
            GameObject wishbone = TestItems.Make("Wishbone", ItemDrop.ItemData.ItemType.Utility);
            Register(wishbone);
            try
            {
                AccessoryItemService.ApplyObjectDb(ObjectDB.instance);

                Assert.Equal(ItemDrop.ItemData.ItemType.Trinket, TestItems.Shared(wishbone).m_itemType);
            }
            finally
            {
                Unregister(wishbone);
            }
        }
    }
}
