/*
 * Upserts drops into a drop list. An entry already holding the same GameObject, or an item with
 * the same name, gets its stack range, weight and scaling flag overwritten in place; otherwise a
 * new entry is appended. The string overload resolves the item through the edit context first, so
 * a null context adds nothing.
 */
using System.Collections.Generic;
using System;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Vegetation
{
    internal static class DropTableEditor
    {
        internal static GameObject ResolveItem(PrefabEditContext context, string prefabName)
        {
            return context?.Find(prefabName);
        }

        internal static void Add(List<DropTable.DropData> target, GameObject item, int min, int max, float weight, bool dontScale)
        {
            if (target == null || item == null)
            {
                return;
            }

            var itemName = item.name;
            for (int i = 0; i < target.Count; i++)
            {
                var existing = target[i];
                // Null-item entries never match; only the first match is updated before returning,
                // so later duplicates keep their old values.
                if (existing.m_item == null || existing.m_item != item && !string.Equals(existing.m_item.name, itemName, StringComparison.Ordinal))
                {
                    continue;
                }

                // The item is replaced too, so a name-only match now points at the GameObject
                // passed in.
                existing.m_item = item;
                existing.m_stackMin = min;
                existing.m_stackMax = max;
                existing.m_weight = weight;
                existing.m_dontScale = dontScale;
                target[i] = existing;
                return;
            }

            target.Add(new DropTable.DropData
            {
                m_item = item,
                m_stackMin = min,
                m_stackMax = max,
                m_weight = weight,
                m_dontScale = dontScale
            });
        }

        internal static void Add(List<DropTable.DropData> target, PrefabEditContext context, string prefabName, int min, int max, float weight, bool dontScale)
        {
            Add(target, ResolveItem(context, prefabName), min, max, weight, dontScale);
        }
    }
}
