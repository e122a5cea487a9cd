// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class DungeonGenerator : MonoBehaviour
{
    [Serializable]
    public class RoomData
    {
        public Room m_room;
        public RoomConnection[] m_connections = new RoomConnection[0];
    }

    public Room.Theme m_themes = Room.Theme.Crypt;
    /// <summary>Rooms offered to this generator beside the theme's own.</summary>
    public List<Room> m_additionalRooms = new List<Room>();
    public readonly List<Room> m_placedRooms = new List<Room>();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private Room PlaceRoom(RoomData roomData, Vector3 pos, Quaternion rot, RoomConnection fromConnection, ZoneSystem.SpawnMode mode)
    {
        Room room = roomData != null ? roomData.m_room : null;
        if (room != null)
        {
            m_placedRooms.Add(room);
        }
        return room;
    }
}
