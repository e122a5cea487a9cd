/*
 * Tests two offering-altar changes. The deer altar inside a spawned Eikthyrnir location must ask
 * for three carved skulls. A cooldown must block a second offering, report the time left and leave
 * only one of the offered items gone. Both tests drive the game's OfferingBowl directly. The
 * cooldown test first saves the OfferingCooldownConfig values and the player's count of the
 * offered item, and restores both in finally.
 */
using System.Linq;
using System.Reflection;
using Brivovel.Locations;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class WorldOfferingTests
    {
        [Fact]
        public void TheDeerAltarOfASpawnedLocationAsksForThreeCarvedSkulls()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject boss = new GameObject("Eikthyr");
            GameObject location = new GameObject("Eikthyrnir");
            // The location template stays inactive, so its altar first wakes on the instantiated
            // copy, which is the bowl that gets checked.
            location.SetActive(false);
            GameObject altar = new GameObject("offeraltar_deer");
            altar.transform.SetParent(location.transform);
            OfferingBowl template = altar.AddComponent<OfferingBowl>();
            template.m_bossPrefab = boss;
            GameObject spawned = null;
            // AlchemyItems is disposed only after the finally block, so the skull item it makes
            // lives for the whole test.
            using (AlchemyItems items = new AlchemyItems())
            {
                try
                {
                    GameObject skull = items.Make("CarvedDeerSkull_bal");
                    spawned = Object.Instantiate(location);
                    spawned.SetActive(true);
                    OfferingBowl bowl = spawned.GetComponentInChildren<OfferingBowl>();
                    // The spawned copy's bowl must take the mod's CarvedDeerSkull_bal and ask for
                    // three of it.
                    Assert.Same(skull.GetComponent<ItemDrop>(), bowl.m_bossItem);
                    Assert.Equal(3, bowl.m_bossItems);
                }
                finally
                {
                    Object.DestroyImmediate(spawned);
                    Object.DestroyImmediate(location);
                    Object.DestroyImmediate(boss);
                }
            }
        }

        [Fact]
        public void AnAltarRestsAfterAnOfferingAndTellsTheOffererHowLong()
        {
            Assert.NotNull(Host.Instance.Console);
            bool enabled = OfferingCooldownConfig.Enabled.Value;
            int seconds = OfferingCooldownConfig.CooldownSeconds.Value;
            GameObject boss = new GameObject("OfferingTestBoss");
            GameObject altar = new GameObject("offeraltar_test");
            altar.AddComponent<ZNetView>();
            OfferingBowl bowl = altar.AddComponent<OfferingBowl>();
            bowl.m_bossPrefab = boss;
            bowl.m_bossItem = ObjectDB.instance.GetItemPrefab("Resin").GetComponent<ItemDrop>();
            Inventory inventory = Player.m_localPlayer.GetInventory();
            string name = bowl.m_bossItem.m_itemData.m_shared.m_name;
            // before counts every stack with the item's shared name, so the later check and the
            // cleanup work relative to what the player already carried.
            int before = inventory.GetAllItems().Where(item => item.m_shared.m_name == name).Sum(item => item.m_stack);
            try
            {
                OfferingCooldownConfig.Enabled.Value = true;
                OfferingCooldownConfig.CooldownSeconds.Value = 300;
                Assert.True(inventory.AddItem(bowl.m_bossItem.gameObject, 2));
                // The game's offering hands the offerer on and starts the boss spawn.
                bowl.m_interactUser = Player.m_localPlayer;
                MethodInfo initiate = typeof(OfferingBowl).GetMethod("InitiateSpawnBoss", BindingFlags.Instance | BindingFlags.NonPublic);
                object[] offering = { altar.transform.position, true };

                // The first call spawns the boss and starts the 300-second rest. The second call
                // uses the same arguments, and its output is captured to read the refusal with the
                // time left.
                initiate.Invoke(bowl, offering);
                string blocked = Host.Capture(() => initiate.Invoke(bowl, offering));

                Assert.Contains("This altar is resting (300s remaining).", blocked);
                Assert.NotNull(GameObject.Find("OfferingTestBoss(Clone)"));
                Object.DestroyImmediate(GameObject.Find("OfferingTestBoss(Clone)"));
                Assert.Null(GameObject.Find("OfferingTestBoss(Clone)"));
                // Two items were added and one remains, so only one is gone after one accepted and
                // one refused offering.
                Assert.Equal(before + 1, inventory.GetAllItems().Where(item => item.m_shared.m_name == name).Sum(item => item.m_stack));
            }
            finally
            {
                OfferingCooldownConfig.Enabled.Value = enabled;
                OfferingCooldownConfig.CooldownSeconds.Value = seconds;
                // Removes however many items exceed the starting count, leaving the inventory as
                // it was.
                inventory.RemoveItem(name, inventory.GetAllItems().Where(item => item.m_shared.m_name == name).Sum(item => item.m_stack) - before);
                Object.DestroyImmediate(altar);
                Object.DestroyImmediate(boss);
            }
        }
    }
}
