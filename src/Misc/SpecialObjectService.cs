/*
 * Adjusts a prefab's drops during prefab editing: when the Production feature is on and the prefab
 * is named Beehive, Honey entries in its destroy-drop table are swapped for HoneyComb_bal.
 */
using HarmonyLib;
using UnityEngine;

using Brivovel.Core.Configuration;
using Brivovel.Core.Runtime;

namespace Brivovel.Misc
{
    internal static class SpecialObjectService
    {
        internal static void ApplySingle(PrefabEditContext context)
        {
            if (context == null || context.Prefab == null) return;
            if (!FeatureGate.Enabled(RuntimeFeature.Production)) return;
            if (context.Name == "Beehive") ConfigureWildBeeNest(context);
        }

        private static void ConfigureWildBeeNest(PrefabEditContext context)
        {
            DropOnDestroyed drop = context.Get<DropOnDestroyed>(); GameObject honey = context.Find("HoneyComb_bal");
            // If any piece is missing, including an ItemDrop on the replacement object, the table
            // stays unchanged.
            if (drop == null || drop.m_dropWhenDestroyed == null || drop.m_dropWhenDestroyed.m_drops == null || honey == null || honey.GetComponent<ItemDrop>() == null) return;
            // Replaces every entry whose item is named exactly Honey and keeps the other fields.
            // The element is written back so the change holds even if DropData is a value type.
            for (int i = 0; i < drop.m_dropWhenDestroyed.m_drops.Count; i++) { DropTable.DropData data = drop.m_dropWhenDestroyed.m_drops[i]; if (data.m_item != null && data.m_item.name == "Honey") { data.m_item = honey; drop.m_dropWhenDestroyed.m_drops[i] = data; } }
        }
}
}
