/*
 * Indexes prefabs by exact name and by the stable hash of that name, keeping the first object
 * registered under each. Register rejects a second object with an existing name and records it in
 * DuplicateNames. It still accepts a new name whose hash collides, logging an error and leaving
 * the hash slot to the earlier prefab. Rebuild clears everything and registers a list in order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core.Runtime
{
    /// <summary>
    /// Exact-name prefab index for prefabs instantiated by this mod. It never
    /// renames prefab IDs; Hash is only a diagnostic/lookup-consistency aid.
    /// </summary>
    internal sealed class PrefabRuntimeIndex
    {
        private readonly Dictionary<string, GameObject> _byName
            = new Dictionary<string, GameObject>(StringComparer.Ordinal);
        private readonly Dictionary<int, GameObject> _byHash
            = new Dictionary<int, GameObject>();
        /// <summary>
        /// Names that were offered for a different object than the one kept; re-offering the same
        /// object is not a duplicate.
        /// </summary>
        private readonly HashSet<string> _duplicates
            = new HashSet<string>(StringComparer.Ordinal);

        internal int Count
        {
            get { return _byName.Count; }
        }

        internal IEnumerable<string> DuplicateNames
        {
            get { return _duplicates; }
        }

        internal void Clear()
        {
            _byName.Clear();
            _byHash.Clear();
            _duplicates.Clear();
        }

        internal void Rebuild(IList<GameObject> prefabs)
        {
            Clear();
            if (prefabs == null)
                return;

            for (int i = 0; i < prefabs.Count; i++)
                Register(prefabs[i]);
        }

        internal bool Register(GameObject prefab)
        {
            if (prefab == null || string.IsNullOrEmpty(prefab.name))
                return false;

            GameObject existingByName;
            if (_byName.TryGetValue(prefab.name, out existingByName))
            {
                // Registering the same object twice returns false without logging.
                if (!ReferenceEquals(existingByName, prefab))
                {
                    _duplicates.Add(prefab.name);
                    ModLog.WarningOnce(
                        "prefab-runtime-name-duplicate:" + prefab.name,
                        "duplicate prefab ID preserved first runtime registration: '" + prefab.name + "'.");
                }

                return false;
            }

            // The name is indexed before the hash check, so Find works for a name even when its
            // hash collides.
            _byName.Add(prefab.name, prefab);
            int hash = BrivovelHashCompat.StableHash(prefab.name);
            GameObject existingByHash;
            if (_byHash.TryGetValue(hash, out existingByHash))
            {
                // Example: two names with equal stable hashes both resolve through Find, but
                // FindHash returns the first. If the earlier entry was destroyed, it fails the
                // Unity null check, so nothing is logged and the slot is not replaced.
                if (existingByHash != null &&
                    !string.Equals(existingByHash.name, prefab.name, StringComparison.Ordinal))
                {
                    ModLog.ErrorOnce(
                        "prefab-runtime-hash-collision:" + hash,
                        "stable-hash collision preserved first hash registration: hash=" + hash +
                        ", existing='" + existingByHash.name + "', candidate='" + prefab.name +
                        "'. Exact-name lookup remains available; prefab IDs were not renamed.");
                }
            }
            else
            {
                _byHash.Add(hash, prefab);
            }

            // True means the name was newly indexed, even when its hash slot belonged to another
            // prefab.
            return true;
        }

        internal GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            GameObject prefab;
            return _byName.TryGetValue(name, out prefab) ? prefab : null;
        }

        internal GameObject FindHash(int hash)
        {
            GameObject prefab;
            return _byHash.TryGetValue(hash, out prefab) ? prefab : null;
        }

        internal bool Contains(string name)
        {
            return !string.IsNullOrEmpty(name) && _byName.ContainsKey(name);
        }
    }
}
