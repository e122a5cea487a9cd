/*
 * Fetches the MineRock5 component from the edit context and passes it to owner.fixMineRock5;
 * nothing happens if either is null.
 */
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Vegetation
{
    internal static class MineRock5Editor
    {
        internal static void Apply(PrefabEditContext context, VegetationDropFix owner)
        {
            var component = context?.Get<MineRock5>();
            if (component != null && owner != null)
            {
                owner.fixMineRock5(component);
            }
        }
    }
}
