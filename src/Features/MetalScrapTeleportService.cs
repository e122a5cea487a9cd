/*
 * Sets the teleportable flag on a fixed set of scrap item prefabs in the ObjectDB. The
 * one-argument Apply reads the Portals feature gate and forwards it. The two-argument form walks
 * db.m_items, matches prefab names ordinally against MetalScrapIds, writes m_teleportable only
 * where it differs, and logs how many prefabs changed.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features
{
    internal static class MetalScrapTeleportService
    {
        internal static void Apply(ObjectDB db)
        {
            Apply(db, FeatureGate.Enabled(RuntimeFeature.Portals));
        }

        /// <summary>
        /// A null database or item list is ignored, and prefabs without an ItemDrop or shared item
        /// data are skipped.
        /// </summary>
        internal static void Apply(ObjectDB db, bool allowMetalScraps)
        {
            if (db == null || db.m_items == null) return;
            int changed = 0;
            for (int index = 0; index < db.m_items.Count; index++)
            {
                GameObject prefab = db.m_items[index];
                if (prefab == null || !MetalScrapIds.Contains(prefab.name)) continue;
                ItemDrop drop = prefab.GetComponent<ItemDrop>();
                if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) continue;
                if (drop.m_itemData.m_shared.m_teleportable != allowMetalScraps)
                {
                    drop.m_itemData.m_shared.m_teleportable = allowMetalScraps;
                    changed++;
                }
            }
            ModLog.Debug("Portals", "Metal scrap teleportability applied. enabled=" + allowMetalScraps + ", changed=" + changed + ".");
        }

        /// <summary>
        /// Names are matched case-sensitively against prefab names; entries with no matching prefab
        /// in the database are never touched.
        /// </summary>
        private static readonly HashSet<string> MetalScrapIds = new HashSet<string>(StringComparer.Ordinal)
        {
            "IronScrap", "BlackMetalScrap", "AurametalScrap_bal", "BrassScrap_bal",
            "CeriumScrap_bal", "CobaltScrap_bal", "DarksteelScrap_bal", "EldmetalScrap_bal",
            "ErythiumScrap_bal", "FlametalScrap_bal", "FrosteelScrap_bal", "GoldScrap_bal",
            "HelmetBlackmetalScrap_bal", "NickelScrap_bal", "RustedScrap_bal", "SilverScrap_bal",
            "ThoriumScrap_bal", "TinScrap_bal", "ZincScrap_bal"
        };
    }
}
