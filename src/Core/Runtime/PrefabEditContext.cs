/*
 * Gives prefab-editing code a single object that holds the target prefab, memoized component
 * lookups and the runtime prefab index used to find other prefabs by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Core.Runtime
{
    /// <summary>
    /// Convenience wrapper for prefab mutators. Existing components are cached;
    /// absence is also remembered so a prefab is interrogated at most once per
    /// component type while preserving Unity's missing-component result.
    /// </summary>
    internal sealed class PrefabEditContext
    {
        internal GameObject Prefab { get; private set; }
        internal string Name
        {
            get { return Prefab != null ? Prefab.name : string.Empty; }
        }

        internal PrefabRuntimeIndex Prefabs { get; private set; }

        private readonly Dictionary<Type, Component> _components = new Dictionary<Type, Component>();
        /// <summary>
        /// Types already found absent, so repeated Get calls for them skip GetComponent.
        /// </summary>
        private readonly HashSet<Type> _missing = new HashSet<Type>();

        internal PrefabEditContext(GameObject prefab, PrefabRuntimeIndex prefabs)
        {
            Prefab = prefab;
            Prefabs = prefabs;
        }

        internal T Get<T>() where T : Component
        {
            if (Prefab == null)
                return null;

            Type type = typeof(T);
            Component cached;
            // A cached hit returns the component stored on the first lookup without asking the
            // prefab again.
            if (_components.TryGetValue(type, out cached))
                return cached as T;
            if (_missing.Contains(type))
                return null;

            // Only one GetComponent call happens per type, until GetOrAdd adds that type.
            T component = Prefab.GetComponent<T>();
            if (component == null)
                _missing.Add(type);
            else
                _components[type] = component;
            return component;
        }

        internal T GetOrAdd<T>() where T : Component
        {
            T existing = Get<T>();
            if (existing != null || Prefab == null)
                return existing;

            T component = Prefab.AddComponent<T>();
            Type type = typeof(T);
            // The type leaves the missing set so that later Get calls return the newly added
            // component instead of null.
            _missing.Remove(type);
            _components[type] = component;
            return component;
        }

        internal GameObject Find(string prefabName)
        {
            return Prefabs != null ? Prefabs.Find(prefabName) : null;
        }
    }
}
