/*
 * Fetches the TreeLog component from the edit context and passes it to owner.fixTreeLog; nothing
 * happens if either is null.
 */
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Vegetation
{
    internal static class TreeLogEditor
    {
        internal static void Apply(PrefabEditContext context, VegetationDropFix owner)
        {
            var component = context?.Get<TreeLog>();
            if (component != null && owner != null)
            {
                owner.fixTreeLog(component);
            }
        }
    }
}
