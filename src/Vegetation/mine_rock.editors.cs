/*
 * Fetches the MineRock component from the edit context and passes it to owner.fixMineRock; nothing
 * happens if either is null.
 */
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Vegetation
{
    internal static class MineRockEditor
    {
        internal static void Apply(PrefabEditContext context, VegetationDropFix owner)
        {
            var component = context?.Get<MineRock>();
            if (component != null && owner != null)
            {
                owner.fixMineRock(component);
            }
        }
    }
}
