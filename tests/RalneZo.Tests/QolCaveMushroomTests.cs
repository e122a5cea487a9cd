/*
 * Tests that the game's dungeon room placement, called by reflection, adds the mushroom pickable
 * named by MushroomName to a DG_Cave room: one on the floor for a full spawn, and none kept for a
 * ghost spawn. PlaceCaveRoom builds and registers the prefab, forces the cave spawn settings to
 * spawn every time, runs PlaceRoom and collects the placed copies by prefab name. Its finally
 * block restores the settings and registration and destroys the clones and all objects it made.
 * WakeProbe records, for each copy that wakes, whether its ZNetView was valid.
 */
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Features.QualityOfLife;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class QolCaveMushroomTests
    {
        private const string MushroomName = "Pickable_Mushroom_blue_bal";

        // Notes each copy of the stand-in mushroom that wakes up and whether its network view got a record.
        private class WakeProbe : MonoBehaviour
        {
            /// <summary>
            /// Static, so it gathers results across all copies; PlaceCaveRoom clears it before each
            /// run.
            /// </summary>
            internal static readonly List<bool> Woke = new List<bool>();

            private void Awake()
            {
                // True means the copy woke with a valid network view, that is, one backed by a
                // ZDO.
                Woke.Add(GetComponent<ZNetView>().IsValid());
            }
        }

        // Makes the stand-in mushroom prefab, a DG_Cave generator and a 6x4x6 room whose floor top is 0.1 above
        // the room's origin, runs the game's PlaceRoom with the given mode and returns the mushrooms left placed.
        private static List<Vector3> PlaceCaveRoom(ZoneSystem.SpawnMode mode, Vector3 position)
        {
            Host unused = Host.Instance;
            bool spawn = NorlazoAdvancedQol.CaveSpawn.Value;
            float chance = NorlazoAdvancedQol.CaveChance.Value;
            GameObject prefab = new GameObject(MushroomName);
            GameObject dungeon = new GameObject("DG_Cave");
            GameObject roomObject = new GameObject("cave_room_test");
            try
            {
                prefab.AddComponent<ZNetView>();
                prefab.AddComponent<Pickable>().m_itemPrefab = ObjectDB.instance.GetItemPrefab("Amber");
                prefab.AddComponent<WakeProbe>();
                // Registered under the stable hash of its name so spawning by name finds this
                // prefab; the entry is removed again in finally.
                ZNetScene.instance.m_namedPrefabs[MushroomName.GetStableHashCode()] = prefab;
                WakeProbe.Woke.Clear();
                DungeonGenerator generator = dungeon.AddComponent<DungeonGenerator>();
                roomObject.transform.position = position;
                Room room = roomObject.AddComponent<Room>();
                room.m_size = new Vector3Int(6, 4, 6);
                GameObject floor = new GameObject("floor");
                floor.transform.SetParent(roomObject.transform);
                floor.transform.localPosition = Vector3.zero;
                floor.AddComponent<BoxCollider>().size = new Vector3(6f, 0.2f, 6f);
                // Spawn is on and chance is 1, so a mushroom is placed on every run and the
                // single-result assertion holds.
                NorlazoAdvancedQol.CaveSpawn.Value = true;
                NorlazoAdvancedQol.CaveChance.Value = 1f;

                // PlaceRoom is non-public, so it is reached by reflection and invoked with room
                // data, position, identity rotation, null and the spawn mode.
                MethodInfo placeRoom = typeof(DungeonGenerator).GetMethod("PlaceRoom", BindingFlags.Instance | BindingFlags.NonPublic);
                object result = placeRoom.Invoke(generator, new object[] { new DungeonGenerator.RoomData { m_room = room }, position, Quaternion.identity, null, mode });

                // PlaceRoom must hand back the very Room it was given.
                Assert.Same(room, result);
                List<Vector3> placed = new List<Vector3>();
                // The prefab itself carries a Pickable, so it is skipped; only copies whose prefab
                // name matches are counted.
                foreach (Pickable pickable in Object.FindObjectsByType<Pickable>(FindObjectsSortMode.None))
                    if (pickable.gameObject != prefab && Utils.GetPrefabName(pickable.gameObject) == MushroomName)
                        placed.Add(pickable.transform.position);
                return placed;
            }
            finally
            {
                NorlazoAdvancedQol.CaveSpawn.Value = spawn;
                NorlazoAdvancedQol.CaveChance.Value = chance;
                ZNetScene.instance.m_namedPrefabs.Remove(MushroomName.GetStableHashCode());
                GameObject copy;
                // Find returns one clone at a time, so the loop destroys them until none is left.
                while ((copy = GameObject.Find(MushroomName + "(Clone)")) != null)
                    Object.DestroyImmediate(copy);
                foreach (GameObject obj in new[] { prefab, dungeon, roomObject })
                    Object.DestroyImmediate(obj);
            }
        }

        [Fact]
        public void ANewCaveRoomGetsOneMushroomOnItsFloor()
        {
            Vector3 position = new Vector3(4000f, 30f, 4000f);

            List<Vector3> placed = PlaceCaveRoom(ZoneSystem.SpawnMode.Full, position);

            // The first probe, 1.2 (20% of 6) towards -x and -z, lands on the floor top and sets the mushroom 0.05 above it.
            Vector3 at = Assert.Single(placed);
            Assert.Equal(position.x - 1.2f, at.x, 3);
            Assert.Equal(position.y + 0.15f, at.y, 3);
            Assert.Equal(position.z - 1.2f, at.z, 3);
            // Exactly one copy woke, and it had a valid network view.
            Assert.Equal(new[] { true }, WakeProbe.Woke);
        }

        [Fact]
        public void AGhostSpawnMakesTheMushroomAsAGhostAndKeepsNoLocalCopy()
        {
            List<Vector3> placed = PlaceCaveRoom(ZoneSystem.SpawnMode.Ghost, new Vector3(-4000f, 30f, 4000f));

            // No copy is left in the scene, and the one copy that woke had no valid view.
            Assert.Empty(placed);
            Assert.Equal(new[] { false }, WakeProbe.Woke);
            // The ZNetView static ghost-init flag must be back to false after the spawn.
            Assert.False((bool)typeof(ZNetView).GetField("m_ghostInit", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
        }
    }
}
