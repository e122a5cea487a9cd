/*
 * Fetches the TreeBase component from the edit context and passes it with the scene to
 * owner.fixTreeBase when both exist.
 */
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Vegetation
{
    internal static class TreeBaseEditor
    {
        internal static void Apply(PrefabEditContext context, VegetationDropFix owner, ZNetScene scene)
        {
            var component = context?.Get<TreeBase>();
            if (component != null && owner != null)
            {
                owner.fixTreeBase(component, scene);
            }
        }
    }
}
