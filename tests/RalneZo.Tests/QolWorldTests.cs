/*
 * Checks quality-of-life changes to world objects. These cover loot capping, the double-bed,
 * fireplace and armor-stand hover options, solo sleeping with the well-slept reward, and skipping
 * the intro cinematic. They also cover the Hearthstone item, both as registered at start-up and as
 * re-registered by hand and used without a spawn point. Each test builds bare components on fresh
 * GameObjects and destroys them, or removes what it added to ObjectDB, in finally.
 */
using System.Collections.Generic;
using Brivovel.Features;
using Brivovel.Features.QualityOfLife;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class QolWorldTests
    {
        [Theory]
        [InlineData(6)]
        [InlineData(4)]
        public void LootDropsAreCutToTwoPlusLevel(int drops)
        {
            Host host = Host.Instance;
            GameObject monster = new GameObject("TestMonster_qol");
            try
            {
                monster.AddComponent<Character>().m_level = 1;
                CharacterDrop drop = monster.AddComponent<CharacterDrop>();
                // A level 1 monster with either 6 or 4 drop entries is expected to yield 2 + 1 = 3
                // drops, so the cap holds whether it cuts three entries or one.
                for (int i = 0; i < drops; i++)
                    drop.m_drops.Add(new CharacterDrop.Drop { m_prefab = ObjectDB.instance.GetItemPrefab("Wood") });

                Assert.Equal(3, drop.GenerateDropList().Count);
            }
            finally
            {
                Object.DestroyImmediate(monster);
            }
        }

        [Fact]
        public void DoubleBedOffersTheSecondHalfToTheOwner()
        {
            Host host = Host.Instance;
            GameObject bedObject = new GameObject("piece_bed02");
            try
            {
                ZNetView view = bedObject.AddComponent<ZNetView>();
                // The local player is marked as the bed's owner in the network object's data
                // before the Bed component exists.
                view.GetZDO().Set("owner", Player.m_localPlayer.GetPlayerID());
                Bed bed = bedObject.AddComponent<Bed>();
                // The bed is pointed at this view explicitly so that its hover reads the owner
                // just written.
                bed.m_nview = view;

                Assert.Contains("Reserve second half", bed.GetHoverText());
            }
            finally
            {
                Object.DestroyImmediate(bedObject);
            }
        }

        [Fact]
        public void FireplaceHoverOffersTheFlameColour()
        {
            Host host = Host.Instance;
            GameObject fire = new GameObject("fire_pit");
            try
            {
                Fireplace fireplace = fire.AddComponent<Fireplace>();

                Assert.Contains("Change flame color", fireplace.GetHoverText());
            }
            finally
            {
                Object.DestroyImmediate(fire);
            }
        }

        [Fact]
        public void SoloSleepStartsAndAwardsWellSlept()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            StatusEffect wellSlept = ScriptableObject.CreateInstance<StatusEffect>();
            wellSlept.name = "SE_WellSlept_bal";
            // A plain effect under the reward's name is added to ObjectDB, so awarding it by name
            // hash has something to find.
            ObjectDB.instance.m_StatusEffects.Add(wellSlept);
            try
            {
                Game.instance.SleepStart();

                Assert.True(player.IsSleeping());
                Assert.True(player.m_seman.HaveStatusEffect("SE_WellSlept_bal".GetStableHashCode()));
            }
            finally
            {
                // One sleep update runs before the sleeping flag is cleared. The reward and the
                // added effect are then removed, so later tests start awake and unrewarded.
                Game.instance.UpdateSleeping();
                player.SetSleeping(false);
                player.m_seman.RemoveStatusEffect("SE_WellSlept_bal".GetStableHashCode(), false);
                ObjectDB.instance.m_StatusEffects.Remove(wellSlept);
            }
        }

        [Fact]
        public void TheHearthstoneIsBuiltOnTheWorldsStone()
        {
            Host host = Host.Instance;

            // The start-up log must not report the Hearthstone as disabled, and ObjectDB and
            // ZNetScene must hand back the same prefab object.
            Assert.DoesNotContain("Hearthstone disabled", host.StartLog);
            GameObject hearthstone = ObjectDB.instance.GetItemPrefab("Hearthstone_bal");
            Assert.NotNull(hearthstone);
            Assert.Same(hearthstone, ZNetScene.instance.GetPrefab("Hearthstone_bal"));
        }

        [Fact]
        public void ArmorStandHoverOffersTheSwaps()
        {
            Host host = Host.Instance;
            GameObject standObject = new GameObject("ArmorStand");
            try
            {
                standObject.AddComponent<Piece>();
                standObject.AddComponent<ArmorStand>();
                // The Switch sits on a child of the stand, and its hover text is expected to gain
                // the outfit-swap option.
                GameObject slot = new GameObject("slot");
                slot.transform.SetParent(standObject.transform);
                Switch use = slot.AddComponent<Switch>();
                use.m_hoverText = "Armor stand";

                Assert.Contains("Swap entire outfit", use.GetHoverText());
            }
            finally
            {
                Object.DestroyImmediate(standObject);
            }
        }

        [Fact]
        public void StartupCinematicIsSkipped()
        {
            Host host = Host.Instance;
            GameObject managerObject = new GameObject("CinematicsManager_test");
            try
            {
                CinematicsManager manager = managerObject.AddComponent<CinematicsManager>();

                Assert.False(manager.m_introPlayed);
            }
            finally
            {
                Object.DestroyImmediate(managerObject);
            }
        }

        [Fact]
        public void HearthstoneIsRegisteredAndKeptWithoutASpawnPoint()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            // The example's items carry no network view, and its database lacks Amber, the item
            // the plug-in takes as the sign of a ready database; the start-up pass refused both.
            ZNetView view = ObjectDB.instance.GetItemPrefab("Stone").AddComponent<ZNetView>();
            // Adding the item and rebuilding ObjectDB's lookup makes it findable by name before
            // the Hearthstone is registered.
            GameObject amber = new GameObject("Amber");
            amber.AddComponent<ItemDrop>();
            ObjectDB.instance.m_items.Add(amber);
            ObjectDB.instance.UpdateRegisters();
            // ResetSession comes first so that registration starts from a fresh session.
            HearthstoneService.ResetSession();
            HearthstoneService.RegisterObjectDb(ObjectDB.instance);
            GameObject prefab = ObjectDB.instance.GetItemPrefab(HearthstoneService.Id);
            ItemDrop.ItemData stone = null;
            try
            {
                Assert.NotNull(prefab);
                player.GetInventory().AddItem(prefab, 1);
                stone = player.GetInventory().GetItem(prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
                // Capture collects the messages shown while the item is consumed. With no spawn
                // point, the use is refused and the item stays in the inventory.
                string output = Host.Capture(() => player.ConsumeItem(player.GetInventory(), stone, false));

                Assert.Contains("No valid spawn point", output);
                Assert.True(player.GetInventory().ContainsItem(stone));
            }
            finally
            {
                // Cleanup removes what was added in reverse order, rebuilds the lookup without the
                // Hearthstone and Amber, and strips the network view from the Stone prefab.
                if (stone != null) player.GetInventory().RemoveItem(stone);
                if (prefab != null) ObjectDB.instance.m_items.Remove(prefab);
                ObjectDB.instance.m_items.Remove(amber);
                Object.DestroyImmediate(amber);
                ObjectDB.instance.UpdateRegisters();
                Object.DestroyImmediate(view);
            }
        }
    }
}
