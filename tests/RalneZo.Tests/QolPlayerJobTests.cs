/*
 * Tests player-level features against the shared local player and game singletons. The cases are
 * admin god mode at the world edge and against fire, the placement rule for a mushroom sapling
 * ghost, stone-floor run speed, the Portals setting and scrap teleportability, drop position, the
 * terrain reset piece joining the hoe menu, free eitr in debug mode, and the respawn sleep state.
 * Several changes only show after a few frames, so tests step Frames.Run between setting a value
 * and checking it. The tests save and restore the static flags, player fields and registries they
 * change.
 */
using Brivovel.Core;
using Brivovel.Core.Configuration;
using BepInEx.Configuration;
using Brivovel.Features.QualityOfLife;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class QolPlayerJobTests
    {
        [Fact]
        public void GodModeAdminSurvivesTheEdgeOfTheWorld()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            Vector3 position = player.transform.position;
            bool cheat = Terminal.m_cheat;
            try
            {
                player.SetGodMode(true);
                Terminal.m_cheat = true;
                // Moves the player to x = 11000, which the test treats as the world edge. After
                // two frames, god mode with cheats on must keep the player alive.
                player.transform.position = new Vector3(11000f, 0f, 0f);

                Frames.Run(2);

                Assert.False(player.IsDead());
            }
            finally
            {
                player.SetGodMode(false);
                Terminal.m_cheat = cheat;
                player.transform.position = position;
            }
        }

        [Fact]
        public void BlueMushroomGhostOutsideACaveIsTheWrongBiome()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject ghost = new GameObject("sapling_MushroomBlue_bal");
            GameObject previous = player.m_placementGhost;
            try
            {
                player.m_placementGhost = ghost;

                // A sapling ghost with the blue mushroom name at the player's position, outside a
                // cave, must get WrongBiome.
                player.UpdatePlacementGhost(false);

                Assert.Equal(Player.PlacementStatus.WrongBiome, player.m_placementStatus);
            }
            finally
            {
                player.m_placementGhost = previous;
                Object.DestroyImmediate(ghost);
            }
        }

        [Fact]
        public void RunningOnAStoneFloorIsFaster()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject floor = new GameObject("stone_floor");
            Collider previous = player.m_lastGroundCollider;
            try
            {
                floor.AddComponent<WearNTear>().m_materialType = WearNTear.MaterialType.Stone;
                player.m_lastGroundCollider = floor.AddComponent<BoxCollider>();
                // One frame lets the speed factor see the stone ground; 1.4 is the expected factor
                // there.
                Frames.Run(1);

                Assert.Equal(1.4f, player.GetRunSpeedFactor(), 3);
            }
            finally
            {
                player.m_lastGroundCollider = previous;
                Object.DestroyImmediate(floor);
                // After the old ground collider is restored, one more frame runs and the factor is
                // read again.
                Frames.Run(1);
                player.GetRunSpeedFactor();
            }
        }

        [Fact]
        public void PortalsSettingMakesMetalScrapTeleportable()
        {
            Host host = Host.Instance;
            // The Portals entry is looked up in the plugin config by section, key and bool type.
            Launch.Instance.Config.TryGetEntry(new ConfigDefinition("01 - Features", "Portals"), out ConfigEntry<bool> portals);
            GameObject scrap = new GameObject("IronScrap");
            ItemDrop drop = scrap.AddComponent<ItemDrop>();
            // The scrap is registered in ObjectDB items. Two frames pass after each setting change
            // before m_teleportable is checked.
            ObjectDB.instance.m_items.Add(scrap);
            try
            {
                portals.Value = false;
                Frames.Run(2);
                Assert.False(drop.m_itemData.m_shared.m_teleportable);

                portals.Value = true;
                Frames.Run(2);
                Assert.True(drop.m_itemData.m_shared.m_teleportable);
            }
            finally
            {
                // The test ends with Portals on and two frames run before the scrap is
                // unregistered and destroyed.
                portals.Value = true;
                Frames.Run(2);
                ObjectDB.instance.m_items.Remove(scrap);
                Object.DestroyImmediate(scrap);
            }
        }

        [Fact]
        public void DroppedItemLandsAtChestHeightWithoutTheThrow()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            Inventory previousInventory = player.m_inventory;
            GameObject prefab = new GameObject("Resin");
            GameObject dropped = null;
            try
            {
                prefab.AddComponent<ZNetView>();
                ItemDrop.ItemData resin = prefab.AddComponent<ItemDrop>().m_itemData;
                resin.m_dropPrefab = prefab;
                player.m_inventory = new Inventory("Inventory", null, 8, 4);
                player.m_inventory.AddItem(resin);

                // One resin is dropped from a fresh inventory. The spawned copy must sit exactly
                // one transform-up above the player's position, with no throw offset.
                Assert.True(player.DropItem(player.m_inventory, resin, 1));

                dropped = GameObject.Find("Resin(Clone)");
                Assert.Equal(player.transform.position + player.transform.up, dropped.transform.position);
            }
            finally
            {
                player.m_inventory = previousInventory;
                Object.DestroyImmediate(dropped);
                Object.DestroyImmediate(prefab);
            }
        }

        [Fact]
        public void TerrainResetJoinsTheHoeMenuWhenSwitchedOn()
        {
            Host host = Host.Instance;
            ObjectDB db = ObjectDB.instance;
            GameObject hoe = new GameObject("Hoe");
            GameObject level = new GameObject("mud_road");
            PieceTable table = new PieceTable();
            try
            {
                level.AddComponent<Piece>();
                level.AddComponent<TerrainOp>();
                table.m_pieces.Add(level);
                hoe.AddComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = table;
                db.m_items.Add(hoe);
                // UpdateRegisters runs after the hoe is added, and again in finally after it is
                // removed.
                db.UpdateRegisters();

                // The setting is switched off and then on, with two frames each. Afterwards the
                // table must hold mud_road plus, second, the piece named NorlazoTerrainRestore.Id.
                NorlazoAdvancedQol.TerrainReset.Value = false;
                Frames.Run(2);
                NorlazoAdvancedQol.TerrainReset.Value = true;
                Frames.Run(2);

                Assert.Equal(2, table.m_pieces.Count);
                Assert.Equal(NorlazoTerrainRestore.Id, table.m_pieces[1].name);
            }
            finally
            {
                NorlazoAdvancedQol.TerrainReset.Value = true;
                NorlazoTerrainRestore.Reset();
                db.m_items.Remove(hoe);
                db.UpdateRegisters();
                Object.DestroyImmediate(hoe);
                Object.DestroyImmediate(level);
            }
        }

        [Fact]
        public void DebugModeWithCheatsSpendsNoEitr()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            float eitr = player.m_eitr;
            bool debugMode = Player.m_debugMode;
            bool cheat = Terminal.m_cheat;
            try
            {
                Player.m_debugMode = true;
                Terminal.m_cheat = true;
                player.m_eitr = 50f;

                // With both debug mode and cheats on, spending 20 must leave the eitr at 50.
                player.UseEitr(20f);

                Assert.Equal(50f, player.m_eitr);
            }
            finally
            {
                Player.m_debugMode = debugMode;
                Terminal.m_cheat = cheat;
                player.m_eitr = eitr;
            }
        }

        [Fact]
        public void GodModeOfAnAdminToleratesFire()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            bool cheat = Terminal.m_cheat;
            try
            {
                Terminal.m_cheat = true;

                player.SetGodMode(true);

                Assert.True(player.m_tolerateFire);
            }
            finally
            {
                player.SetGodMode(false);
                Terminal.m_cheat = cheat;
            }
            // Checked after the finally block: turning god mode off must clear fire tolerance
            // again.
            Assert.False(player.m_tolerateFire);
        }

        [Fact]
        public void RespawnWithoutASleepStateGivesNotTired()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            // Hashes of five sleep-related states. Which ones the player had is recorded so they
            // can be restored afterwards.
            int[] states = { "Rested".GetStableHashCode(), "SE_Tired_bal".GetStableHashCode(), "SE_NotTired_bal".GetStableHashCode(), "SE_NoSleep_bal".GetStableHashCode(), "SE_WellSlept_bal".GetStableHashCode() };
            bool[] had = System.Array.ConvertAll(states, player.m_seman.HaveStatusEffect);
            try
            {
                // All five are removed first, so the respawn starts with no sleep state and must
                // then grant states[2], SE_NotTired_bal.
                foreach (int state in states) player.m_seman.RemoveStatusEffect(state, true);

                player.OnRespawn();

                Assert.True(player.m_seman.HaveStatusEffect(states[2]));
            }
            finally
            {
                for (int index = 0; index < states.Length; index++)
                {
                    // Each state is removed, including the one respawn added, and re-added only if
                    // the player had it before.
                    player.m_seman.RemoveStatusEffect(states[index], true);
                    if (had[index]) player.m_seman.AddStatusEffect(states[index], false, 0, 0f);
                }
            }
        }
    }
}
