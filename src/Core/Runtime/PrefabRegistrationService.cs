/*
 * Adds prefabs to ZNetScene.m_prefabs only when neither their name nor their stable name hash is
 * already present. A Session indexes the scene's list by name and by hash, keeping the first
 * object for each key, and re-indexes only when the list count differs from the count it last saw.
 * The static RegisterRange helper opens a new Session, and therefore builds a fresh index, on
 * every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core.Runtime
{
    /// <summary>
    /// Network prefab registration that keeps the first registration of any
    /// duplicate name or hash.
    /// </summary>
    internal static class PrefabRegistrationService
    {
        internal static Session Begin(ZNetScene scene)
        {
            return new Session(scene);
        }

        internal static int RegisterRange(ZNetScene scene, IEnumerable<GameObject> prefabs, string source)
        {
            return Begin(scene).RegisterRange(prefabs, source);
        }

        internal sealed class Session
        {
            private readonly ZNetScene _scene;
            /// <summary>
            /// -1 never matches a list count, so the constructor's first RefreshIndex always builds
            /// the index.
            /// </summary>
            private int _indexedCount = -1;
            private readonly Dictionary<string, GameObject> _byName
                = new Dictionary<string, GameObject>(StringComparer.Ordinal);
            private readonly Dictionary<int, GameObject> _byHash
                = new Dictionary<int, GameObject>();

            internal Session(ZNetScene scene)
            {
                _scene = scene;
                RefreshIndex();
            }

            private void RefreshIndex()
            {
                if (_scene == null || _scene.m_prefabs == null)
                    return;

                // Staleness is judged by count alone, so an entry swapped at the same count keeps
                // the old index.
                if (_indexedCount == _scene.m_prefabs.Count)
                    return;

                _byName.Clear();
                _byHash.Clear();
                for (int i = 0; i < _scene.m_prefabs.Count; i++)
                {
                    GameObject existing = _scene.m_prefabs[i];
                    if (existing == null || string.IsNullOrEmpty(existing.name))
                        continue;

                    int hash = BrivovelHashCompat.StableHash(existing.name);
                    // The first object for a name or hash wins, matching what RegisterRange
                    // preserves.
                    if (!_byName.ContainsKey(existing.name))
                        _byName.Add(existing.name, existing);
                    if (!_byHash.ContainsKey(hash))
                        _byHash.Add(hash, existing);
                }

                _indexedCount = _scene.m_prefabs.Count;
            }

            internal int RegisterRange(IEnumerable<GameObject> prefabs, string source)
            {
                if (_scene == null || _scene.m_prefabs == null || prefabs == null)
                    return 0;

                RefreshIndex();
                int added = 0;
                foreach (GameObject prefab in prefabs)
                {
                    if (prefab == null || string.IsNullOrEmpty(prefab.name))
                        continue;

                    int hash = BrivovelHashCompat.StableHash(prefab.name);
                    GameObject existingByName;
                    GameObject existingByHash;
                    bool hasName = _byName.TryGetValue(prefab.name, out existingByName);
                    bool hasHash = _byHash.TryGetValue(hash, out existingByHash);
                    if (hasName || hasHash)
                    {
                        // The name match is preferred for the identity test. Re-registering the
                        // very same object is skipped silently, while a different object with that
                        // name or a colliding hash logs a warning.
                        GameObject existing = hasName ? existingByName : existingByHash;
                        if (!ReferenceEquals(existing, prefab))
                        {
                            ModLog.Warning("RalneZo: duplicate network prefab preserved existing registration: " + prefab.name + " [" + source + "]");
                        }

                        continue;
                    }

                    // Updating both maps and the indexed count keeps later checks consistent
                    // without a rebuild, including checks for duplicates inside this same batch.
                    _scene.m_prefabs.Add(prefab);
                    _byName.Add(prefab.name, prefab);
                    _byHash.Add(hash, prefab);
                    _indexedCount = _scene.m_prefabs.Count;
                    added++;
                }

                // Returns only the number appended; skipped duplicates and null or unnamed prefabs
                // are not counted.
                return added;
            }
        }
    }
}
