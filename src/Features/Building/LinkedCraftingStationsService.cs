/*
 * Keeps an index of active crafting stations and joins them into clusters wherever two stations'
 * build ranges overlap, so a station anywhere in a cluster counts as nearby for any point covered
 * by a member of that cluster. Refresh reads the game's station list by reflection and rebuilds
 * the Node list, a 40 m grid of cells and a union-find forest stored in Node.Parent. The query
 * methods each call Refresh first. They then use FindLocalGroups to get the cluster roots covering
 * a point, and scan every node for a station with a matching name. All state is static and shared,
 * and Reset clears it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Brivovel.Features.Building
{
    internal static class LinkedCraftingStationsService
    {
        /// <summary>
        /// Minimum seconds between rebuilds. A change in the source collection's count forces a
        /// rebuild sooner.
        /// </summary>
        private const float RebuildInterval = 3f;
        /// <summary>
        /// Cap on active stations. Reaching it sets _oversize, and every query then returns false
        /// or null.
        /// </summary>
        private const int MaxStations = 1024;
        /// <summary>
        /// Edge length in metres of a grid cell on the XZ plane.
        /// </summary>
        private const float CellSize = 40f;
        /// <summary>
        /// Indexes match Source after a rebuild. Node objects are reused across rebuilds instead of
        /// being reallocated.
        /// </summary>
        private static readonly List<Node> Nodes = new(64);
        private static readonly List<CraftingStation> Source = new(64);
        private static readonly HashSet<string> SeenNames = new(StringComparer.Ordinal);
        /// <summary>
        /// One reused argument array for the reflective call. It is emptied after each call so it
        /// holds no station.
        /// </summary>
        private static readonly object[] AddKnownStationArguments = new object[1];
        private static readonly HashSet<int> LocalGroups = new();
        /// <summary>
        /// Maps a packed cell key to the indexes of nodes positioned in that cell. The lists come
        /// from CellBuffers.
        /// </summary>
        private static readonly Dictionary<long, List<int>> Cells = new(64);
        /// <summary>
        /// Pool of cell lists kept across rebuilds. _usedCellBuffers counts how many are handed out
        /// in the current rebuild.
        /// </summary>
        private static readonly List<List<int>> CellBuffers = new(64);
        private static readonly BindingFlags Flags =
            BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Read with GetValue(null), so this is treated as a static collection of stations.
        /// </summary>
        private static readonly FieldInfo AllStationsField = typeof(CraftingStation).GetField("m_allStations", Flags);
        /// <summary>
        /// Tries a second field name when the first is absent. If both are missing, GetBuildRange
        /// falls back to 20.
        /// </summary>
        private static readonly FieldInfo StationBuildRangeField =
            typeof(CraftingStation).GetField("m_rangeBuild", Flags) ?? typeof(CraftingStation).GetField("m_buildRange", Flags);
        /// <summary>
        /// When this is null, DiscoverLinkedStations returns at once.
        /// </summary>
        private static readonly MethodInfo AddKnownStationMethod =
            typeof(Player).GetMethod("AddKnownStation", Flags, null, new[] { typeof(CraftingStation) }, null);

        /// <summary>
        /// -1 means not yet counted, or the source is not an ICollection.
        /// </summary>
        private static int _sourceCount = -1;
        private static int _usedCellBuffers;
        private static float _nextRebuild;
        private static float _nextDiscovery;
        /// <summary>
        /// Largest build range among the nodes, never below 1. It sets how many cells a search must
        /// reach.
        /// </summary>
        private static float _maxRange = 1f;
        private static bool _oversize;
        /// <summary>
        /// Set when the reflective call throws. It stays set until Reset.
        /// </summary>
        private static bool _discoveryDisabled;

        internal static string GetDiagnosticSummary()
        {
            return "Enabled=" + Enabled + "; cachedStations=" + Nodes.Count +
                "; sourceCount=" + _sourceCount + "; overflow=" + _oversize +
                "; provider=" + Core.Compatibility.ExternalGameplayCompatibilityService.DreichLinkedStationsLoaded;
        }

        /// <summary>
        /// False when the config entry is absent or off, or when the compatibility service reports
        /// its linked-stations flag.
        /// </summary>
        internal static bool Enabled =>
            QualityOfLifeConfig.LinkedCraftingStations != null &&
            QualityOfLifeConfig.LinkedCraftingStations.Value &&
            !Core.Compatibility.ExternalGameplayCompatibilityService.DreichLinkedStationsLoaded;

        /// <summary>
        /// With _nextRebuild at 0 and _sourceCount at -1, the next Refresh rebuilds immediately.
        /// </summary>
        internal static void Reset()
        {
            Nodes.Clear();
            Source.Clear();
            SeenNames.Clear();
            AddKnownStationArguments[0] = null;
            LocalGroups.Clear();
            Cells.Clear();
            CellBuffers.Clear();
            _usedCellBuffers = 0;
            _maxRange = 1f;
            _sourceCount = -1;
            _oversize = false;
            _discoveryDisabled = false;
            _nextRebuild = 0f;
            _nextDiscovery = 0f;
        }

        /// <summary>
        /// Snapshot of a station's position and clamped build range taken at the last rebuild.
        /// Parent is the union-find link, and after a rebuild it holds the cluster root.
        /// </summary>
        private sealed class Node
        {
            internal CraftingStation Station;
            internal Vector3 Position;
            internal float Range;
            internal int Parent;
        }

        private static void Refresh()
        {
            // A missing field or a non-enumerable value drops any cached state. Reset is only
            // called when something is cached.
            if (!(AllStationsField?.GetValue(null) is System.Collections.IEnumerable sourceEnumerable))
            {
                if (Nodes.Count > 0 || Source.Count > 0 || _oversize)
                    Reset();
                return;
            }

            int sourceCount = sourceEnumerable is System.Collections.ICollection sourceCollection
                ? sourceCollection.Count
                : -1;
            float now = Time.realtimeSinceStartup;
            // Example: a rebuild runs at t=0 and a station is added at t=1. The count changes, so
            // the rebuild happens at once. A station that only moves is not picked up until t=3.
            if (now < _nextRebuild && sourceCount == _sourceCount)
                return;
            _sourceCount = sourceCount;
            _nextRebuild = now + RebuildInterval;

            Source.Clear();
            _oversize = false;
            foreach (object item in sourceEnumerable)
            {
                // Skips destroyed objects (through Unity's bool conversion), disabled components
                // and inactive objects.
                if (item is not CraftingStation station || !station || !station.isActiveAndEnabled ||
                    !station.gameObject.activeInHierarchy)
                    continue;
                if (Source.Count >= MaxStations)
                {
                    _oversize = true;
                    break;
                }

                Source.Add(station);
            }

            // On overflow the whole cache is dropped, so the queries bail out. Pooled lists in
            // CellBuffers are kept.
            if (_oversize)
            {
                Nodes.Clear();
                Source.Clear();
                Cells.Clear();
                return;
            }

            // Each node starts as its own root before any union.
            for (int index = 0; index < Source.Count; index++)
            {
                CraftingStation station = Source[index];
                Node node;
                if (index < Nodes.Count) node = Nodes[index];
                else
                {
                    node = new Node();
                    Nodes.Add(node);
                }
                node.Station = station;
                node.Position = station.transform.position;
                node.Range = GetBuildRange(station);
                node.Parent = index;
            }

            if (Nodes.Count > Source.Count)
                Nodes.RemoveRange(Source.Count, Nodes.Count - Source.Count);

            // Example: ranges of 20 and 55 give _maxRange = 55.
            _maxRange = 1f;
            for (int index = 0; index < Nodes.Count; index++)
                _maxRange = Mathf.Max(_maxRange, Nodes[index].Range);

            Cells.Clear();
            _usedCellBuffers = 0;
            // Nodes are inserted one at a time. Each is tested only against nodes already placed
            // in nearby cells, so each pair is tested once.
            for (int outer = 0; outer < Nodes.Count; outer++)
            {
                Node station = Nodes[outer];
                int x = Mathf.FloorToInt(station.Position.x / CellSize);
                int z = Mathf.FloorToInt(station.Position.z / CellSize);
                // Any earlier node that could link lies within station.Range + _maxRange. Example:
                // a range of 20 with a max of 55 gives ceil(75/40) = 2, so a 5×5 block of cells is
                // scanned.
                int reach = Mathf.CeilToInt((station.Range + _maxRange) / CellSize);

                for (int dx = -reach; dx <= reach; dx++)
                for (int dz = -reach; dz <= reach; dz++)
                {
                    if (!Cells.TryGetValue(CellKey(x + dx, z + dz), out List<int> nearby))
                        continue;
                    foreach (int inner in nearby)
                    {
                        Node other = Nodes[inner];
                        float range = station.Range + other.Range;
                        Vector3 delta = station.Position - other.Position;
                        // Two stations link when their horizontal distance is at most the sum of
                        // their ranges and their heights differ by at most 6 m. Two range-20
                        // stations link at 35 m apart but not at 41 m.
                        if (Mathf.Abs(delta.y) <= 6f && delta.x * delta.x + delta.z * delta.z <= range * range)
                            Union(outer, inner);
                    }
                }

                // The node is registered in its own cell only after its neighbour scan, so later
                // nodes can find it.
                long key = CellKey(x, z);
                if (!Cells.TryGetValue(key, out List<int> cell))
                {
                    if (_usedCellBuffers < CellBuffers.Count) cell = CellBuffers[_usedCellBuffers];
                    else
                    {
                        cell = new List<int>(4);
                        CellBuffers.Add(cell);
                    }
                    _usedCellBuffers++;
                    // Pooled lists may still hold indexes from an earlier rebuild.
                    cell.Clear();
                    Cells[key] = cell;
                }
                cell.Add(outer);
            }

            // Flattens the forest so each Parent is its root, which lets queries compare Parent
            // values directly.
            for (int index = 0; index < Nodes.Count; index++)
                Nodes[index].Parent = Find(index);
        }

        /// <summary>
        /// Puts x in the high 32 bits and z, as unsigned, in the low 32. For example, (1, -1)
        /// becomes 0x1_FFFFFFFF.
        /// </summary>
        private static long CellKey(int x, int z)
        {
            return ((long)x << 32) ^ (uint)z;
        }

        /// <summary>
        /// Defaults to 20 when the field is missing, is not a float, or is NaN or infinite. The
        /// result is clamped to 1–100, so 150 becomes 100 and 0 becomes 1.
        /// </summary>
        private static float GetBuildRange(CraftingStation station)
        {
            float range = 20f;
            if (StationBuildRangeField != null)
            {
                object value = StationBuildRangeField.GetValue(station);
                if (value is float floatValue)
                    range = floatValue;
            }
            if (float.IsNaN(range) || float.IsInfinity(range))
                range = 20f;
            return Mathf.Clamp(range, 1f, 100f);
        }

        /// <summary>
        /// Recursive find with path compression: every node on the path is repointed to the root.
        /// </summary>
        private static int Find(int index)
        {
            int parent = Nodes[index].Parent;
            return parent == index ? index : Nodes[index].Parent = Find(parent);
        }

        /// <summary>
        /// Attaches b's root under a's root without ranking.
        /// </summary>
        private static void Union(int a, int b)
        {
            a = Find(a);
            b = Find(b);
            if (a != b)
                Nodes[b].Parent = a;
        }

        /// <summary>
        /// Uses only this node's own range, unlike the summed ranges used when linking, with the
        /// same 6 m height limit.
        /// </summary>
        private static bool Covers(Node node, Vector3 point)
        {
            Vector3 delta = node.Position - point;
            return Mathf.Abs(delta.y) <= 6f &&
                   delta.x * delta.x + delta.z * delta.z <= node.Range * node.Range;
        }

        /// <summary>
        /// Returns the shared LocalGroups set, which the next call overwrites.
        /// </summary>
        private static HashSet<int> FindLocalGroups(Vector3 point)
        {
            LocalGroups.Clear();
            int x = Mathf.FloorToInt(point.x / CellSize), z = Mathf.FloorToInt(point.z / CellSize);
            int reach = Mathf.CeilToInt(_maxRange / CellSize), span = reach * 2 + 1;
            // When there are no more nodes than cells to probe, every node is checked directly.
            // Example: reach 2 gives span 5, so up to 25 nodes are scanned linearly.
            if (Nodes.Count <= span * span)
            {
                for (int index = 0; index < Nodes.Count; index++)
                {
                    Node station = Nodes[index];
                    // Liveness is checked again because stations can be disabled between rebuilds.
                    if (station.Station && station.Station.isActiveAndEnabled && Covers(station, point))
                        LocalGroups.Add(station.Parent);
                }
                return LocalGroups;
            }

            // A reach based on _maxRange is enough, because a covering node lies within its own
            // range, which is at most _maxRange, of the point.
            for (int dx = -reach; dx <= reach; dx++)
            for (int dz = -reach; dz <= reach; dz++)
            {
                if (!Cells.TryGetValue(CellKey(x + dx, z + dz), out List<int> cell))
                    continue;
                for (int index = 0; index < cell.Count; index++)
                {
                    Node station = Nodes[cell[index]];
                    if (station.Station && station.Station.isActiveAndEnabled && Covers(station, point))
                        LocalGroups.Add(station.Parent);
                }
            }
            return LocalGroups;
        }

        /// <summary>
        /// Returns true when a station with this exact name (ordinal comparison) belongs to any
        /// cluster covering the position. That station itself need not cover the position.
        /// </summary>
        internal static bool HaveLinkedStation(string stationName, Vector3 position)
        {
            if (!Enabled || string.IsNullOrEmpty(stationName))
                return false;
            Refresh();
            if (_oversize || Nodes.Count == 0)
                return false;
            HashSet<int> groups = FindLocalGroups(position);
            if (groups.Count == 0)
                return false;

            for (int index = 0; index < Nodes.Count; index++)
            {
                Node station = Nodes[index];
                if (groups.Contains(station.Parent) && station.Station &&
                    string.Equals(station.Station.m_name, stationName, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same cluster rule as HaveLinkedStation, but returns the match closest to the position by
        /// cached 3D squared distance. On a tie the earlier node is kept.
        /// </summary>
        internal static CraftingStation FindLinkedStation(string stationName, Vector3 position)
        {
            if (!Enabled || string.IsNullOrEmpty(stationName))
                return null;
            Refresh();
            if (_oversize || Nodes.Count == 0)
                return null;
            HashSet<int> groups = FindLocalGroups(position);
            if (groups.Count == 0)
                return null;

            CraftingStation closest = null;
            float closestDistanceSq = float.PositiveInfinity;
            for (int index = 0; index < Nodes.Count; index++)
            {
                Node candidate = Nodes[index];
                if (!groups.Contains(candidate.Parent) || !candidate.Station ||
                    !string.Equals(candidate.Station.m_name, stationName, StringComparison.Ordinal))
                    continue;
                float distanceSq = (candidate.Position - position).sqrMagnitude;
                if (distanceSq < closestDistanceSq)
                {
                    closest = candidate.Station;
                    closestDistanceSq = distanceSq;
                }
            }
            return closest;
        }

        /// <summary>
        /// Adds one station per distinct name, taken from the clusters covering the local player,
        /// to that player's known stations. It runs at most every 1.5 s.
        /// </summary>
        internal static void DiscoverLinkedStations()
        {
            if (!Enabled || _discoveryDisabled || AddKnownStationMethod == null || !Player.m_localPlayer ||
                Time.realtimeSinceStartup < _nextDiscovery)
                return;
            // The throttle is set before Refresh, so calls that return early also wait out the
            // interval.
            _nextDiscovery = Time.realtimeSinceStartup + 1.5f;
            Refresh();
            if (_oversize || Nodes.Count == 0)
                return;
            HashSet<int> groups = FindLocalGroups(Player.m_localPlayer.transform.position);
            if (groups.Count == 0)
                return;

            // SeenNames makes only the first node of each name get invoked.
            SeenNames.Clear();
            foreach (Node node in Nodes)
            {
                if (!node.Station || !groups.Contains(node.Parent) || !SeenNames.Add(node.Station.m_name))
                    continue;
                try
                {
                    AddKnownStationArguments[0] = node.Station;
                    AddKnownStationMethod.Invoke(Player.m_localPlayer, AddKnownStationArguments);
                }
                catch (Exception)
                {
                    // Any exception from the call turns discovery off until Reset.
                    _discoveryDisabled = true;
                    break;
                }
                finally
                {
                    AddKnownStationArguments[0] = null;
                }
            }
        }
    }
}
