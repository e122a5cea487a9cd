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
    }

    public Room.Theme m_themes = Room.Theme.Crypt;
    /// <summary>Rooms offered to this generator beside the theme's own.</summary>
    public List<Room> m_additionalRooms = new List<Room>();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private Room PlaceRoom(RoomData roomData, Vector3 pos, Quaternion rot, RoomConnection fromConnection, ZoneSystem.SpawnMode mode)
    {
        return roomData != null ? roomData.m_room : null;
    }
}
