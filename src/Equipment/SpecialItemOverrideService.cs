/*
 * Changes an item prefab's shared data according to its name. Weapons in the first set get a
 * maximum quality of 4, the two-handed subset also gets a 0.5 second equip duration, and
 * SpearWolfFang gets replacement name and description tokens plus a fixed pierce value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Equipment
{
    /// <summary>Applies targeted quality, equip-time and stat overrides to special weapons.</summary>
    internal static class SpecialItemOverrideService
    {
        /// <summary>
        /// Matched by ordinal, case-sensitive comparison against the GameObject name.
        /// </summary>
        private static readonly HashSet<string> QualityFourWeapons = new HashSet<string>(StringComparer.Ordinal)
        {
            "SpearChitin", "SpearWolfFang", "SwordBronze", "SwordIron", "SwordSilver", "SwordBlackmetal",
            "SwordMistwalker", "Club", "MaceBronze", "MaceIron", "MaceSilver", "MaceNeedle", "AxeStone", "AxeFlint",
            "AxeBronze", "AxeIron", "AxeSilver", "AxeBlackmetal", "AxeJotunBane", "SpearFlint", "SpearBronze", "SpearElderbark",
            "SpearCarapace", "AtgeirBronze", "AtgeirIron", "AtgeirBlackmetal", "AtgeirHimminAfl", "KnifeFlint", "KnifeCopper",
            "KnifeChitin", "KnifeButcher", "KnifeSilver", "KnifeBlackMetal", "KnifeSkollAndHati", "Bow", "BowFineWood",
            "BowHuntsman", "BowDraugrFang", "BowSpineSnap", "CrossbowArbalest", "Battleaxe", "BattleaxeCrystal", "SledgeStagbreaker", "SledgeIron",
            "SledgeDemolisher", "THSwordKrom"
        };

        /// <summary>
        /// Each name here also appears in QualityFourWeapons, so these items get both overrides.
        /// </summary>
        private static readonly HashSet<string> LegacyHalfSecondEquipWeapons = new HashSet<string>(StringComparer.Ordinal)
        {
            "Battleaxe", "BattleaxeCrystal", "SledgeStagbreaker", "SledgeIron", "SledgeDemolisher", "THSwordKrom"
        };

        internal static void Apply(GameObject go)
        {
            // Null objects, and prefabs without ItemDrop or shared data, are left untouched.
            if (go == null) return;
            ItemDrop item = go.GetComponent<ItemDrop>();
            if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null) return;
            ItemDrop.ItemData.SharedData shared = item.m_itemData.m_shared;
            // Matching uses the exact GameObject name, so instantiated copies that carry Unity's
            // "(Clone)" suffix are not matched.
            if (QualityFourWeapons.Contains(go.name)) shared.m_maxQuality = 4;
            if (LegacyHalfSecondEquipWeapons.Contains(go.name)) shared.m_equipDuration = 0.5f;
            if (go.name == "SpearWolfFang")
            {
                // Pierce is set to 26, replacing the old value rather than adding to it; the other
                // damage types keep their values.
                shared.m_name = "$tag_bonespear_bal"; shared.m_description = "$tag_bonespear_bal_description"; shared.m_damages.m_pierce = 26f;
            }
        }
    }
}
