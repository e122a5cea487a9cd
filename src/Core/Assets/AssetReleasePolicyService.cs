/*
 * Sorts declared-but-missing prefab IDs into release classes using two fixed, case-sensitive ID
 * sets, and maps each class to a suggested action text.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Core.Assets
{
    internal static class AssetReleasePolicyService
    {
        private static readonly HashSet<string> LegacyDormantIds = new HashSet<string>(StringComparer.Ordinal)
        {
            "BowDraugrFang_bal",
            "StaffSkeleton_bal",
            "AxeJotunBane_bal",
            "BattleaxeCrystal_bal",
            "MaceAwakenedSilver_bal",
            "SledgeAwekenedStagbreaker_bal",
            "SwordDyrnwyn_bal",
            "THSwordKrom_bal"
        };

        private static readonly HashSet<string> RequiredWorldFindIds = new HashSet<string>(StringComparer.Ordinal)
        {
            "AbandonedSatchel_bal",
            "RottenSupplyCrate_bal",
            "StubbeHiddenCache_bal",
            "Pickable_BirdNest_bal",
            "Pickable_WormMound_bal"
        };

        /// <summary>
        /// Required applies only when the category is exactly "Vegetation" (ordinal, so
        /// "vegetation" fails) and the ID is in the world-find set. For example,
        /// "Pickable_BirdNest_bal" under category "Items" falls through to Optional. The Required
        /// test runs before the LegacyDormant one, and null or empty IDs end as Optional.
        /// </summary>
        internal static AssetReleaseClass ClassifyDeclaredMissing(string prefabId, string category)
        {
            if (string.Equals(category, "Vegetation", System.StringComparison.Ordinal) &&
                !string.IsNullOrEmpty(prefabId) &&
                RequiredWorldFindIds.Contains(prefabId))
                return AssetReleaseClass.Required;

            if (!string.IsNullOrEmpty(prefabId) && LegacyDormantIds.Contains(prefabId))
                return AssetReleaseClass.LegacyDormant;

            return AssetReleaseClass.Optional;
        }

        internal static bool IsLegacyDormant(string prefabId)
        {
            return !string.IsNullOrEmpty(prefabId) && LegacyDormantIds.Contains(prefabId);
        }

        /// <summary>
        /// Any value other than Required or LegacyDormant gets the review text.
        /// </summary>
        internal static string SuggestedAction(AssetReleaseClass releaseClass)
        {
            if (releaseClass == AssetReleaseClass.Required)
                return "restore/add asset before release";
            if (releaseClass == AssetReleaseClass.LegacyDormant)
                return "remove stale declaration when convenient; runtime use is forbidden";
            return "review: add asset if intended, otherwise remove stale declaration";
        }
    }
}
