using System.Collections.Generic;
using Brivovel.Core.Assets;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Locations
{
    /// <summary>
    /// Edits dungeon prefabs in the per-prefab pass: the mod's loaded rooms are offered to every
    /// dungeon generator whose theme they share. Skipped while another mod owns dungeon data.
    /// </summary>
    public class DungeonFactory
    {
        internal void ApplySingle(PrefabEditContext context)
        {
            if (context == null || context.Prefab == null) return;
            DungeonGenerator generator = context.Prefab.GetComponentInChildren<DungeonGenerator>();
            if (generator == null || AssetRegistry.Rooms.Count == 0) return;
            if (generator.m_additionalRooms == null) generator.m_additionalRooms = new List<Room>();

            for (int i = 0; i < AssetRegistry.Rooms.Count; i++)
            {
                GameObject prefab = AssetRegistry.Rooms[i];
                Room room = prefab != null ? prefab.GetComponent<Room>() : null;
                // A room joins a generator once, and only a generator of its own theme.
                if (room == null || (room.m_theme & generator.m_themes) == 0) continue;
                if (generator.m_additionalRooms.Contains(room)) continue;
                generator.m_additionalRooms.Add(room);
            }
        }
    }
}
