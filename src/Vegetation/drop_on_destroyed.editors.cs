/*
 * Fetches the DropOnDestroyed component from the edit context, passes it to owner.fixPDestructable
 * when both exist, and returns the component or null.
 */
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Vegetation
{
    internal static class DropOnDestroyedEditor
    {
        internal static DropOnDestroyed Apply(PrefabEditContext context, VegetationDropFix owner)
        {
            var component = context?.Get<DropOnDestroyed>();
            if (component != null && owner != null)
            {
                owner.fixPDestructable(component);
            }

            return component;
        }
    }
}
