/*
 * Maps 25 catalyst prefab ids to definitions of two kinds. Three group catalysts each stand for a
 * whole formula group (Core, Resistance or Oil). The other 22 are exact catalysts, each tied to
 * one formula id. Callers read them with TryGet or Contains, or enumerate AllPrefabIds; the table
 * is built once and never changes.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Alchemy
{
    internal static class AlchemyCatalystCatalog
    {
        /// <summary>
        /// Keys are compared ordinally, so trophy and item names must match case exactly. Each key
        /// repeats the id passed to Group or Exact, and the two must stay identical, because
        /// callers may read PrefabId from the value.
        /// </summary>
        private static readonly Dictionary<string, AlchemyCatalystDefinition> ByPrefab = new Dictionary<string, AlchemyCatalystDefinition>(StringComparer.Ordinal)
        {
            { "VitalBinder_bal", Group("VitalBinder_bal", AlchemyFormulaGroup.Core, "Core Potions", "Dedicated binder for Vitality, Endurance and Arcane mixtures.") },
            { "ElementalExtract_bal", Group("ElementalExtract_bal", AlchemyFormulaGroup.Resistance, "Resistance Potions", "Dedicated catalyst for elemental/spiritual resistance mixtures.") },
            { "Oil_bal", Group("Oil_bal", AlchemyFormulaGroup.Oil, "Elemental Oils", "Oil carrier for weapon-coating mixtures.") },
            { "TrophyDeer", Exact("TrophyDeer", "vanilla_ratatosk", "Tonic of Ratatosk") },
            { "TrophyFrostTroll", Exact("TrophyFrostTroll", "vanilla_troll_endurance", "Mead of Troll Endurance") },
            { "TrophySerpent", Exact("TrophySerpent", "vanilla_vananidir", "Draught of Vananidir") },
            { "TrophyBoar", Exact("TrophyBoar", "vanilla_animal_whispers", "Brew of Animal Whispers") },
            { "TrophyDeathsquito", Exact("TrophyDeathsquito", "vanilla_antisting", "Anti-Sting Concoction") },
            { "TrophyGoblinBrute", Exact("TrophyGoblinBrute", "vanilla_berserkir", "Berserkir Mead") },
            { "TrophyCultist", Exact("TrophyCultist", "tonic_blade_ward", "Blade Ward Tonic") },
            { "TrophyFallenValkyrie", Exact("TrophyFallenValkyrie", "tonic_sky_fall", "Sky Fall Tonic") },
            { "TrophySGolem", Exact("TrophySGolem", "tonic_stone_skin", "Stone Skin Tonic") },
            { "TrophyWraith", Exact("TrophyWraith", "tonic_stealth", "Stealth Tonic") },
            { "TrophyEikthyr", Exact("TrophyEikthyr", "boss_eikthyr", "Eikthyr Draught") },
            { "TrophyTheElder", Exact("TrophyTheElder", "boss_elder", "Elder Draught") },
            { "TrophyBonemass", Exact("TrophyBonemass", "boss_bonemass", "Bonemass Draught") },
            { "TrophyDragonQueen", Exact("TrophyDragonQueen", "boss_moder", "Moder Draught") },
            { "TrophyGoblinKing", Exact("TrophyGoblinKing", "boss_yagluth", "Yagluth Draught") },
            { "TrophySeekerQueen", Exact("TrophySeekerQueen", "boss_queen", "Queen Draught") },
            { "TrophyFader", Exact("TrophyFader", "boss_fader", "Fader Draught") },
            { "TrophyFenring", Exact("TrophyFenring", "flask_agility", "Agility Flask") },
            { "TrophyWolf", Exact("TrophyWolf", "flask_vigor", "Vigor Flask") },
            { "TrophyGoblinShaman", Exact("TrophyGoblinShaman", "flask_wisdom", "Wisdom Flask") },
            { "TrophySeekerBrute", Exact("TrophySeekerBrute", "flask_strength", "Strength Flask") },
            { "TrophyCharredMage", Exact("TrophyCharredMage", "flask_intellect", "Intellect Flask") }
        };

        /// <summary>
        /// Group catalysts carry no ExactFormulaId. They are told apart from exact ones only by
        /// Mode being CatalystMode.Group.
        /// </summary>
        private static AlchemyCatalystDefinition Group(string id, AlchemyFormulaGroup group, string purpose, string tip)
        {
            return new AlchemyCatalystDefinition { PrefabId = id, Mode = CatalystMode.Group, Group = group, DisplayPurpose = purpose, Tip = tip };
        }

        /// <summary>
        /// Every exact catalyst gets Group set to Tonic, including the boss draught and flask
        /// entries, so Group alone does not separate those kinds for exact catalysts. Only
        /// ExactFormulaId does. The tip is built from the purpose: for "Agility Flask" it becomes
        /// "Unique catalyst for Agility Flask.".
        /// </summary>
        private static AlchemyCatalystDefinition Exact(string id, string formula, string purpose)
        {
            return new AlchemyCatalystDefinition { PrefabId = id, Mode = CatalystMode.Exact, Group = AlchemyFormulaGroup.Tonic, ExactFormulaId = formula, DisplayPurpose = purpose, Tip = "Unique catalyst for " + purpose + "." };
        }

        /// <summary>
        /// A null or empty id returns false with value null and never reaches the dictionary, which
        /// would throw on a null key.
        /// </summary>
        internal static bool TryGet(string prefabId, out AlchemyCatalystDefinition value)
        {
            value = null;
            return !string.IsNullOrEmpty(prefabId) && ByPrefab.TryGetValue(prefabId, out value);
        }

        /// <summary>
        /// This makes the same null and empty guard as TryGet, for callers that only need
        /// membership.
        /// </summary>
        internal static bool Contains(string prefabId)
        {
            return !string.IsNullOrEmpty(prefabId) && ByPrefab.ContainsKey(prefabId);
        }

        /// <summary>
        /// This exposes the dictionary's live key view rather than a copy, in the dictionary's own
        /// enumeration order.
        /// </summary>
        internal static IEnumerable<string> AllPrefabIds { get { return ByPrefab.Keys; } }
    }
}
