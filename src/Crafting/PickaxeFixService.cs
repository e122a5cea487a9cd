/*
 * Forces a fixed tool tier onto five pickaxe item prefabs and keeps it in place for each scene.
 * ApplyOnce writes the tiers from ToolTiers into each prefab's shared item data and records the
 * scene, so later calls for the same ZNetScene do nothing; Reset clears that record so the next
 * call writes again. VerifyAndReapplyIfChanged is the polling path: on a new scene it defers to
 * ApplyOnce, and otherwise it compares the current tiers against the table and rewrites all of
 * them when any differ.
 */
using System.Collections.Generic;
using Brivovel.Core.Runtime;

namespace Brivovel.Crafting
{
    internal static class PickaxeFixService
    {
        private static readonly Dictionary<string, int> ToolTiers = new Dictionary<string, int>(System.StringComparer.Ordinal)
        {
            { "PickaxeBlackMetal", 5 },
            { "PickaxeBronze", 3 },
            { "PickaxeIron", 4 },
            { "PickaxeAntler", 2 },
            { "PickaxeStone", 1 }
        };

        private static ZNetScene _lastScene;

        internal static void ApplyOnce(ZNetScene scene, PrefabRuntimeIndex prefabs)
        {
            // The scene is compared by reference, so a newly loaded scene object triggers a fresh
            // pass even while an earlier scene is still recorded.
            if (scene == null || prefabs == null || ReferenceEquals(_lastScene, scene))
                return;

            ApplyExpectedTiers(prefabs);
            _lastScene = scene;
        }

        internal static bool VerifyAndReapplyIfChanged()
        {
            var scene = ZNetScene.instance;
            if (scene == null)
                return false;

            if (!ReferenceEquals(_lastScene, scene))
            {
                ApplyOnce(scene, RuntimeRegistry.Prefabs);
                return true;
            }

            // Prefabs that are missing or lack item data are skipped and never count as a
            // mismatch. The first differing tier, such as PickaxeIron at 3 instead of 4, ends the
            // scan.
            var mismatch = false;
            foreach (var kv in ToolTiers)
            {
                var go = RuntimeRegistry.Prefabs.Find(kv.Key);
                var item = go != null ? go.GetComponent<ItemDrop>() : null;
                if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null)
                    continue;

                if (item.m_itemData.m_shared.m_toolTier != kv.Value)
                {
                    mismatch = true;
                    break;
                }
            }

            if (!mismatch)
                return false;

            ApplyExpectedTiers(RuntimeRegistry.Prefabs);
            return true;
        }

        internal static void Reset()
        {
            _lastScene = null;
        }

        private static void ApplyExpectedTiers(PrefabRuntimeIndex prefabs)
        {
            if (prefabs == null)
                return;

            foreach (var kv in ToolTiers)
            {
                var go = prefabs.Find(kv.Key);
                var item = go != null ? go.GetComponent<ItemDrop>() : null;
                if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null)
                    continue;

                item.m_itemData.m_shared.m_toolTier = kv.Value;
            }
        }
    }
}
