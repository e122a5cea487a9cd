/*
 * Checks that every hidden curse power's authored artifact prefab is present in the asset
 * registry. Each one found is also filed as a consumable. A missing one only logs a diagnostic.
 * Next, it builds the lucky charm item by cloning a donor charm prefab, when the charm is not
 * already present, and turns the clone into a stackable consumable. All lookups are ordinal,
 * case-sensitive name matches over `AssetRegistry.Items`. A prefab therefore has to be in `Items`
 * to count as loaded.
 */
using System;
using Brivovel.Core.Assets;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Features.Forsaken
{
    internal static class CurseArtifactPrefabFactory
    {
        /// <summary>
        /// The drop-prefab rebuild runs last, after both the curse artifacts and the lucky charm
        /// have been added to the registry lists.
        /// </summary>
        internal static void Build()
        {
            foreach (HiddenCursePowerDefinition definition in HiddenCursePowerRegistry.All)
                EnsurePrefab(definition);

            EnsureLuckyCharmPrefab();

            AssetRegistry.RebuildAllItemDropPrefabs();
        }

        private static void EnsureLuckyCharmPrefab()
        {
            // Returning early once the charm is in `Items` means repeated builds never clone it
            // twice.
            if (FindLoaded("LuckyCharm_bal") != null)
                return;

            // The second donor is tried only when the first is absent.
            GameObject donor = FindLoaded("GreydwarfCharm_bal") ?? FindLoaded("VikingTalisman_bal");
            if (donor == null)
            {
                ModLog.WarningOnce("lucky-charm-no-donor", "[Forsaken] LuckyCharm_bal cannot be created: curse-item visual donor is missing.");
                return;
            }

            GameObject clone = PrefabCloneService.Clone(donor, "LuckyCharm_bal", false, false);
            if (clone == null)
            {
                ModLog.WarningOnce("lucky-charm-clone-failed", "[Forsaken] LuckyCharm_bal could not be cloned into NORLAZO's inactive prefab container.");
                return;
            }

            ItemDrop item = clone.GetComponent<ItemDrop>();
            if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null)
            {
                // A clone without usable item data is destroyed before returning, so it is never
                // left behind unregistered.
                UnityEngine.Object.Destroy(clone);
                ModLog.WarningOnce("lucky-charm-invalid-donor", "[Forsaken] LuckyCharm_bal ItemDrop donor is invalid.");
                return;
            }

            // The clone's item data is pointed at the clone itself as its drop prefab, not at the
            // donor.
            item.m_itemData.m_dropPrefab = clone;
            item.m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            item.m_itemData.m_shared.m_name = "$item_luckycharm_bal";
            item.m_itemData.m_shared.m_description = "$item_luckycharm_bal_description";
            item.m_itemData.m_shared.m_maxStackSize = 10;
            item.m_itemData.m_shared.m_weight = 0.2f;
            // With this cleared, consuming the charm applies no status effect carried over from
            // the donor.
            item.m_itemData.m_shared.m_consumeStatusEffect = null;

            // Adding to `Items` is what lets `FindLoaded` find the charm on the next build.
            AssetRegistry.Items.Add(clone);
            AssetRegistry.MiscItems.Add(clone);
            AssetRegistry.ConsumableItems.Add(clone);
        }

        private static void EnsurePrefab(HiddenCursePowerDefinition definition)
        {
            // A null definition or an empty prefab id is skipped without any log.
            if (definition == null || string.IsNullOrEmpty(definition.ArtifactPrefabId))
                return;

            GameObject existing = FindLoaded(definition.ArtifactPrefabId);
            if (existing == null)
                ModLog.DiagnosticWarning(
                    "Forsaken",
                    "Missing authored curse artifact '" + definition.ArtifactPrefabId +
                    "'. Feature entry stays inactive; no fallback prefab is created.");
            else EnsureConsumableCategory(existing);
        }

        private static void EnsureConsumableCategory(GameObject prefab)
        {
            if (prefab == null) return;
            // The `Contains` checks keep both lists free of duplicates when `Build` runs more than
            // once.
            if (!AssetRegistry.ConsumableItems.Contains(prefab))
                AssetRegistry.ConsumableItems.Add(prefab);
            if (!AssetRegistry.Items.Contains(prefab))
                AssetRegistry.Items.Add(prefab);
        }

        private static GameObject FindLoaded(string prefabId)
        {
            // Scans `Items` in order, skips null entries and returns the first exact ordinal name
            // match.
            if (string.IsNullOrEmpty(prefabId)) return null;
            for (int i = 0; i < AssetRegistry.Items.Count; i++)
            {
                GameObject item = AssetRegistry.Items[i];
                if (item != null && string.Equals(item.name, prefabId, StringComparison.Ordinal))
                    return item;
            }
            return null;
        }
    }

}
