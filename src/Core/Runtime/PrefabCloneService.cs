/*
 * Instantiates a copy of a prefab under Launch.PrefabContainer, names it (falling back to the
 * source's name), optionally fixes its materials against the source, and sets its active state.
 * Returns null when there is no source or no container.
 */
using System;
using UnityEngine;

namespace Brivovel.Core.Runtime
{
    internal static class PrefabCloneService
    {
        internal static GameObject Clone(GameObject source, string name, bool fixMaterials, bool active)
        {
            if (source == null || Launch.PrefabContainer == null)
                return null;

            GameObject clone = UnityEngine.Object.Instantiate(source, Launch.PrefabContainer.transform);
            clone.name = string.IsNullOrEmpty(name) ? source.name : name;
            if (fixMaterials)
                Launch.FixMaterials(clone, source);

            clone.SetActive(active);
            return clone;
        }
    }
}
