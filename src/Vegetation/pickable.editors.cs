/*
 * Fetches the Pickable component from the edit context, passes it to owner.fixPlant when both
 * exist, and returns the component or null.
 */
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Vegetation
{
    internal static class PickableEditor
    {
        internal static Pickable Apply(PrefabEditContext context, VegetationDropFix owner)
        {
            var component = context?.Get<Pickable>();
            if (component != null && owner != null)
            {
                owner.fixPlant(component);
            }

            return component;
        }
    }
}
