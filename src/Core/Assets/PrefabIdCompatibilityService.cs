/*
 * Bridges AssetBundle roots still named with legacy IDs to their canonical IDs, using the
 * asset-root migrations in PrefabIdMigrationRegistry. A loader can find a bundle path under the
 * legacy ID with TryResolveLegacyAssetPath and rename the loaded root in place with
 * NormalizeLoadedRoot. ValidateCanonicalRoots then logs any legacy-named root that reached the
 * registry unrenamed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Core.Assets
{
    internal static class PrefabIdCompatibilityService
    {
        /// <summary>
        /// The out values are nulled first, so every false return leaves them null. Example:
        /// canonical "Thorium_bal" maps to legacy "Ferroboron_bal", and the path is whatever
        /// prefabPaths holds under "Ferroboron_bal"; a missing or empty path returns false.
        /// </summary>
        internal static bool TryResolveLegacyAssetPath(string canonicalId, IDictionary<string, string> prefabPaths, out string legacyId, out string path)
        {
            legacyId = null;
            path = null;

            if (string.IsNullOrEmpty(canonicalId) || prefabPaths == null)
                return false;

            if (!PrefabIdMigrationRegistry.TryGetAssetRootMigrationByCanonical(canonicalId, out PrefabIdMigrationEntry entry))
                return false;

            if (!prefabPaths.TryGetValue(entry.LegacyId, out string asset) || string.IsNullOrEmpty(asset))
                return false;

            legacyId = entry.LegacyId;
            path = asset;
            return true;
        }

        /// <summary>
        /// Returns true if the root already has the canonical name or was renamed to it. Returns
        /// false if the prefab is null, the ID has no asset-root migration, or the root matches
        /// neither the resolved legacy ID nor the registry's legacy ID.
        /// </summary>
        internal static bool NormalizeLoadedRoot(string canonicalId, GameObject prefab, string assetPath, string resolvedLegacyId)
        {
            if (prefab == null || string.IsNullOrEmpty(canonicalId))
                return false;

            if (string.Equals(prefab.name, canonicalId, StringComparison.Ordinal))
                return true;

            if (!PrefabIdMigrationRegistry.TryGetAssetRootMigrationByCanonical(canonicalId, out PrefabIdMigrationEntry entry))
                return false;

            // A caller-supplied resolvedLegacyId is accepted alongside the registry's own legacy
            // ID; when none is given, both checks compare against the registry value.
            string legacy = string.IsNullOrEmpty(resolvedLegacyId) ? entry.LegacyId : resolvedLegacyId;
            if (!string.Equals(prefab.name, legacy, StringComparison.Ordinal) &&
                !string.Equals(prefab.name, entry.LegacyId, StringComparison.Ordinal))
                return false;

            string oldName = prefab.name;
            prefab.name = canonicalId;

            ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
            // Points the item data's drop prefab at this renamed root.
            if (itemDrop != null && itemDrop.m_itemData != null)
                itemDrop.m_itemData.m_dropPrefab = prefab;

            ApplyCanonicalLocalization(prefab, canonicalId);

            // Keyed by canonical ID, so each migrated root is logged once however often it is
            // normalized.
            ModLog.DebugOnce(
                "prefab-id-normalized:" + canonicalId,
                "PrefabID Migration",
                $"Recovered legacy AssetBundle root '{oldName}' -> canonical '{canonicalId}' before registration. Rename the Unity asset permanently when the bundle is next rebuilt. Path={assetPath ?? "<unknown>"}");

            return true;
        }

        internal static void ValidateCanonicalRoots(IEnumerable<GameObject> prefabs, string category)
        {
            if (prefabs == null)
                return;

            foreach (GameObject prefab in prefabs)
            {
                if (prefab == null || string.IsNullOrEmpty(prefab.name))
                    continue;

                // Only asset-root renames are in the legacy lookup, so roots named after other
                // policies' legacy IDs are not flagged. Nothing is renamed or cloned here; it only
                // logs, once per name.
                if (PrefabIdMigrationRegistry.TryGetAssetRootMigrationByLegacy(prefab.name, out PrefabIdMigrationEntry entry))
                {
                    ModLog.ErrorOnce(
                        "legacy-prefab-reached-registry:" + prefab.name,
                        "[PrefabID Migration] Legacy prefab root '" + prefab.name + "' reached AssetRegistry after normalization [" + category + "]. Expected canonical '" + entry.CanonicalId + "'. No compatibility clone/alias will be created.");
                }
            }
        }

        private static void ApplyCanonicalLocalization(GameObject prefab, string canonicalId)
        {
            if (prefab == null || string.IsNullOrEmpty(canonicalId))
                return;

            // Tokens are built from the lowercased canonical ID: "SwordThorium_bal" gives the name
            // "$tag_swordthorium_bal" and the description "$tag_swordthorium_bal_description".
            // Both the ItemDrop and Piece components get them when present.
            string token = canonicalId.ToLowerInvariant();

            ItemDrop itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop != null && itemDrop.m_itemData != null && itemDrop.m_itemData.m_shared != null)
            {
                ItemDrop.ItemData.SharedData shared = itemDrop.m_itemData.m_shared;
                shared.m_name = "$tag_" + token;
                shared.m_description = "$tag_" + token + "_description";
            }

            Piece piece = prefab.GetComponent<Piece>();
            if (piece != null)
            {
                piece.m_name = "$tag_" + token;
                piece.m_description = "$tag_" + token + "_description";
            }
        }
    }
}
