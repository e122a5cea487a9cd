/*
 * Swaps the boss summoning item on two altars when the World feature is on. The deer altar
 * summoning Eikthyr then takes three of one item, and the queen altar summoning SeekerQueen takes
 * five of another. The Awake patch calls Configure for each bowl, and an altar is matched by both
 * its object name and its boss prefab name. If ObjectDB is not loaded or the item prefab is
 * missing, the bowl keeps its own settings.
 */
using Brivovel.Core.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Locations
{
    internal static class OfferingBowlService
    {
        internal static void Configure(OfferingBowl bowl)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.World) || bowl == null || ObjectDB.instance == null)
                return;

            if (IsEikthyrAltar(bowl))
            {
                GameObject carvedPrefab = ObjectDB.instance.GetItemPrefab("CarvedDeerSkull_bal");
                if (carvedPrefab != null)
                {
                    bowl.m_bossItem = carvedPrefab.GetComponent<ItemDrop>();
                    bowl.m_bossItems = 3;
                }
            }

            if (IsQueenAltar(bowl))
            {
                GameObject brainPrefab = ObjectDB.instance.GetItemPrefab("SeekerBrain_bal");
                if (brainPrefab != null)
                {
                    bowl.m_bossItem = brainPrefab.GetComponent<ItemDrop>();
                    bowl.m_bossItems = 5;
                }
            }
        }

        /// <summary>
        /// Object and boss names are compared exactly, so a name with any suffix does not match.
        /// </summary>
        private static bool IsEikthyrAltar(OfferingBowl bowl)
        {
            return bowl.gameObject.name == "offeraltar_deer"
                   && bowl.m_bossPrefab != null
                   && bowl.m_bossPrefab.name == "Eikthyr";
        }

        private static bool IsQueenAltar(OfferingBowl bowl)
        {
            return bowl.gameObject.name == "offeraltar_queen"
                   && bowl.m_bossPrefab != null
                   && bowl.m_bossPrefab.name == "SeekerQueen";
        }
    }

    /// <summary>
    /// Altars take their boss item when they wake in a spawned location.
    /// </summary>
    [HarmonyPatch(typeof(OfferingBowl), "Awake")]
    internal static class OfferingBowlAwakePatch
    {
        private static void Postfix(OfferingBowl __instance) => OfferingBowlService.Configure(__instance);
    }
}
