/*
 * Maps item prefab ids to fixed alchemy reagent stats and answers lookups against that table. The
 * table is built once, when the class is first used, and every row goes through the R helper so
 * its eight values land in the matching AlchemyReagentDefinition properties. Both the single
 * lookup and the full listing check AlchemyCatalystCatalog first and hide any id it contains, so
 * an item registered as a catalyst never shows up as a reagent here, even when it also has a row
 * in this table. Matching is an exact, case-sensitive string comparison.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Alchemy
{
    /// <summary>
    /// Has no instance state. The only state is the static table, and nothing in this class changes
    /// it after it is built, so every lookup for the same id hands back the same definition object.
    /// </summary>
    internal static class AlchemyReagentCatalog
    {
        /// <summary>
        /// The ordinal comparer makes keys case-sensitive and culture-free: "Dandelion" is found,
        /// but "dandelion" is not. The collection initializer calls Add for each row, so a repeated
        /// key would throw while the type initializes and leave the whole class unusable. Lookups
        /// use the dictionary key only, while the stored PrefabId comes from R's first argument, so
        /// keep the two strings equal when adding a row. Reading one row: Thistle gives Essence
        /// Endurance with value 1, Affinity Poison with value 1, Stability 1, Volatility 0 and
        /// MaxEffectiveQuantity 6. Rows with EssenceType.None or AffinityType.None, such as
        /// Obsidian and Dandelion, give the matching value 0.
        /// </summary>
        private static readonly Dictionary<string, AlchemyReagentDefinition> ByPrefab = new Dictionary<string, AlchemyReagentDefinition>(StringComparer.Ordinal)
        {
            { "Dandelion", R("Dandelion", EssenceType.Endurance, 1, AffinityType.None, 0, 2, 0, 6) },
            { "Thistle", R("Thistle", EssenceType.Endurance, 1, AffinityType.Poison, 1, 1, 0, 6) },
            { "Mushroom", R("Mushroom", EssenceType.Endurance, 1, AffinityType.None, 0, 1, 0, 6) },
            { "MushroomYellow", R("MushroomYellow", EssenceType.Endurance, 2, AffinityType.None, 0, 1, 0, 5) },
            { "GrayMushroom_bal", R("GrayMushroom_bal", EssenceType.Arcane, 1, AffinityType.Frost, 2, 2, 0, 4) },
            { "MushroomBlue", R("MushroomBlue", EssenceType.Arcane, 1, AffinityType.Frost, 2, 1, 0, 5) },
            { "MushroomMagecap", R("MushroomMagecap", EssenceType.Arcane, 3, AffinityType.None, 0, 1, 1, 4) },
            { "MushroomJotunPuffs", R("MushroomJotunPuffs", EssenceType.Endurance, 3, AffinityType.None, 0, 1, 0, 4) },
            { "MushroomSmokePuff", R("MushroomSmokePuff", EssenceType.Endurance, 2, AffinityType.Poison, 1, 0, 1, 4) },
            { "Fiddlehead", R("Fiddlehead", EssenceType.Vitality, 2, AffinityType.None, 0, 2, 0, 4) },
            { "Blueberries", R("Blueberries", EssenceType.Vitality, 1, AffinityType.None, 0, 2, 0, 6) },
            { "Raspberry", R("Raspberry", EssenceType.Vitality, 1, AffinityType.None, 0, 2, 0, 6) },
            { "Cloudberry", R("Cloudberry", EssenceType.Endurance, 2, AffinityType.None, 0, 1, 0, 5) },
            { "Vineberry", R("Vineberry", EssenceType.Vitality, 2, AffinityType.Poison, 1, 1, 1, 5) },
            { "Honey", R("Honey", EssenceType.Vitality, 1, AffinityType.None, 0, 3, 0, 6) },
            { "RoyalJelly", R("RoyalJelly", EssenceType.Endurance, 3, AffinityType.None, 0, 2, 0, 4) },
            { "Sap", R("Sap", EssenceType.Arcane, 2, AffinityType.None, 0, 2, 0, 4) },
            { "Onion", R("Onion", EssenceType.Vitality, 1, AffinityType.None, 0, 2, 0, 5) },
            { "Carrot", R("Carrot", EssenceType.Endurance, 1, AffinityType.None, 0, 2, 0, 5) },
            { "Turnip", R("Turnip", EssenceType.Vitality, 1, AffinityType.None, 0, 2, 0, 5) },

            { "Cattail_bal", R("Cattail_bal", EssenceType.Endurance, 1, AffinityType.None, 0, 3, 0, 5) },
            { "Darkbul_bal", R("Darkbul_bal", EssenceType.Arcane, 2, AffinityType.Poison, 1, 1, 1, 4) },
            { "Ignicap_bal", R("Ignicap_bal", EssenceType.Arcane, 3, AffinityType.Fire, 4, 0, 2, 3) },
            { "Mugwort_bal", R("Mugwort_bal", EssenceType.Arcane, 2, AffinityType.Spirit, 1, 2, 0, 5) },
            { "MushroomInkcap_bal", R("MushroomInkcap_bal", EssenceType.Arcane, 3, AffinityType.Poison, 2, 0, 1, 4) },
            { "MushroomIcecap_bal", R("MushroomIcecap_bal", EssenceType.Arcane, 4, AffinityType.Frost, 4, 2, 0, 3) },
            { "RedKelp_bal", R("RedKelp_bal", EssenceType.Vitality, 2, AffinityType.Poison, 1, 2, 0, 4) },
            { "Snowleaf_bal", R("Snowleaf_bal", EssenceType.Endurance, 4, AffinityType.Frost, 3, 3, 0, 3) },
            { "Yarrow_bal", R("Yarrow_bal", EssenceType.Vitality, 3, AffinityType.None, 0, 3, 0, 4) },
            { "Iceberry_bal", R("Iceberry_bal", EssenceType.Vitality, 4, AffinityType.Frost, 3, 1, 0, 3) },
            { "Bearberry_bal", R("Bearberry_bal", EssenceType.Endurance, 2, AffinityType.Frost, 1, 2, 0, 5) },
            { "Blackberries_bal", R("Blackberries_bal", EssenceType.Arcane, 1, AffinityType.None, 0, 2, 0, 5) },
            { "Garlic_bal", R("Garlic_bal", EssenceType.Vitality, 2, AffinityType.Poison, 1, 2, 0, 5) },
            { "PepperCorn_bal", R("PepperCorn_bal", EssenceType.Endurance, 2, AffinityType.Fire, 1, 1, 1, 4) },
            { "Moss_bal", R("Moss_bal", EssenceType.Endurance, 2, AffinityType.None, 0, 3, 0, 5) },
            { "Mycelium_bal", R("Mycelium_bal", EssenceType.Arcane, 2, AffinityType.Poison, 2, 1, 1, 4) },
            { "WaterLily_bal", R("WaterLily_bal", EssenceType.Arcane, 1, AffinityType.Spirit, 2, 3, 0, 4) },
            { "WillowBark_bal", R("WillowBark_bal", EssenceType.Vitality, 1, AffinityType.None, 0, 3, 0, 4) },
            { "YewBark_bal", R("YewBark_bal", EssenceType.Arcane, 1, AffinityType.None, 0, 3, 0, 4) },
            { "Lavender_bal", R("Lavender_bal", EssenceType.Arcane, 2, AffinityType.Spirit, 2, 3, 0, 4) },
            { "Bloodfruit_bal", R("Bloodfruit_bal", EssenceType.Vitality, 4, AffinityType.None, 0, 1, 1, 3) },
            { "Mint_bal", R("Mint_bal", EssenceType.Endurance, 1, AffinityType.Frost, 1, 3, 0, 6) },
            { "Nettle_bal", R("Nettle_bal", EssenceType.Endurance, 3, AffinityType.Lightning, 2, 1, 1, 4) },
            { "Sage_bal", R("Sage_bal", EssenceType.Arcane, 2, AffinityType.Spirit, 1, 3, 0, 5) },
            { "Root", R("Root", EssenceType.Endurance, 2, AffinityType.Poison, 1, 3, 0, 4) },
            { "Wisp", R("Wisp", EssenceType.Arcane, 2, AffinityType.Spirit, 3, 2, 1, 4) },
            { "Obsidian", R("Obsidian", EssenceType.None, 0, AffinityType.Frost, 2, 4, 0, 4) },
            { "Ooze", R("Ooze", EssenceType.None, 0, AffinityType.Poison, 3, 0, 2, 5) },
            { "PowderedDragonEgg", R("PowderedDragonEgg", EssenceType.Arcane, 2, AffinityType.Frost, 3, 2, 1, 3) },
            { "FreshSeaweed", R("FreshSeaweed", EssenceType.Endurance, 2, AffinityType.None, 0, 3, 0, 5) },
            { "FragrantBundle", R("FragrantBundle", EssenceType.Vitality, 1, AffinityType.Poison, 1, 4, 0, 4) },
            { "MushroomBzerker", R("MushroomBzerker", EssenceType.Endurance, 3, AffinityType.Fire, 1, 0, 2, 4) },
            { "CuredSquirrelHamstring", R("CuredSquirrelHamstring", EssenceType.Endurance, 3, AffinityType.None, 0, 1, 1, 4) },
            { "PungentPebbles", R("PungentPebbles", EssenceType.Arcane, 1, AffinityType.None, 0, 4, 0, 4) },
            { "Resin", R("Resin", EssenceType.Arcane, 1, AffinityType.Fire, 1, 2, 0, 6) },
            { "BoneFragments", R("BoneFragments", EssenceType.Vitality, 1, AffinityType.Spirit, 1, 2, 0, 6) },
            { "AncientSeed", R("AncientSeed", EssenceType.Arcane, 2, AffinityType.Poison, 1, 1, 1, 4) },
            { "Entrails", R("Entrails", EssenceType.Vitality, 2, AffinityType.Poison, 1, 0, 1, 5) },
            { "DragonTear", R("DragonTear", EssenceType.Arcane, 3, AffinityType.Frost, 2, 3, 0, 3) },
            { "YmirRemains", R("YmirRemains", EssenceType.Vitality, 2, AffinityType.Frost, 2, 3, 0, 3) },
            { "Bilebag", R("Bilebag", EssenceType.Arcane, 3, AffinityType.Poison, 4, 0, 3, 3) },
            { "BlackCore", R("BlackCore", EssenceType.Arcane, 4, AffinityType.Spirit, 2, 3, 1, 2) },
            { "Softtissue", R("Softtissue", EssenceType.Arcane, 3, AffinityType.None, 0, 2, 1, 4) },
            { "MoltenCore", R("MoltenCore", EssenceType.Arcane, 3, AffinityType.Fire, 4, 0, 3, 3) },
            { "CharcoalResin", R("CharcoalResin", EssenceType.None, 0, AffinityType.Fire, 4, 1, 3, 3) },
            { "QueenDrop", R("QueenDrop", EssenceType.Arcane, 4, AffinityType.Poison, 2, 3, 2, 2) },
            { "FaderDrop", R("FaderDrop", EssenceType.Arcane, 4, AffinityType.Fire, 3, 1, 3, 2) },
            { "Ice", R("Ice", EssenceType.None, 0, AffinityType.Frost, 2, 3, 0, 5) },
            { "SealBlubber", R("SealBlubber", EssenceType.Vitality, 3, AffinityType.Frost, 1, 2, 0, 4) },
            { "GemChunks_bal", R("GemChunks_bal", EssenceType.Arcane, 2, AffinityType.None, 0, 4, 0, 3) },
            { "CursedBone_bal", R("CursedBone_bal", EssenceType.Arcane, 2, AffinityType.Spirit, 3, 0, 2, 3) },
            { "Onyx_bal", R("Onyx_bal", EssenceType.Endurance, 2, AffinityType.Spirit, 2, 4, 0, 3) },
            { "Opal_bal", R("Opal_bal", EssenceType.Vitality, 2, AffinityType.Spirit, 1, 4, 0, 3) },
            { "SaltCrystal_bal", R("SaltCrystal_bal", EssenceType.None, 0, AffinityType.None, 0, 5, 0, 4) },
            { "ProustitePowder", R("ProustitePowder", EssenceType.Arcane, 4, AffinityType.None, 0, 3, 1, 3) },
            { "CelestialFeather", R("CelestialFeather", EssenceType.Endurance, 4, AffinityType.Spirit, 3, 2, 0, 2) },
            { "CrownJewel", R("CrownJewel", EssenceType.Arcane, 3, AffinityType.None, 0, 6, 0, 2) },
            { "HatefulBlood", R("HatefulBlood", EssenceType.Vitality, 4, AffinityType.Poison, 2, 0, 3, 2) },
            { "OrbThunderBlood", R("OrbThunderBlood", EssenceType.Vitality, 4, AffinityType.Lightning, 4, 1, 3, 2) },
            { "Chitin", R("Chitin", EssenceType.Endurance, 2, AffinityType.None, 0, 4, 0, 4) },
            { "SerpentScale", R("SerpentScale", EssenceType.Vitality, 3, AffinityType.None, 0, 4, 0, 3) },
            { "WolfFang", R("WolfFang", EssenceType.Vitality, 2, AffinityType.Frost, 1, 1, 1, 4) },
            { "Tar", R("Tar", EssenceType.Arcane, 2, AffinityType.Fire, 2, 0, 3, 4) },
            { "Carapace", R("Carapace", EssenceType.Vitality, 3, AffinityType.None, 0, 5, 0, 3) },
            { "YagluthDrop", R("YagluthDrop", EssenceType.Arcane, 4, AffinityType.Spirit, 3, 2, 1, 2) },
            { "FrozenFuel", R("FrozenFuel", EssenceType.Arcane, 4, AffinityType.Frost, 4, 1, 3, 2) },
            { "WrithanRoots", R("WrithanRoots", EssenceType.Vitality, 4, AffinityType.Spirit, 2, 3, 0, 2) },
            { "FirConeFrost", R("FirConeFrost", EssenceType.Endurance, 3, AffinityType.Frost, 3, 2, 0, 3) },
            { "MooseSinew", R("MooseSinew", EssenceType.Endurance, 4, AffinityType.None, 0, 2, 0, 3) },
            { "Lingonberry", R("Lingonberry", EssenceType.Vitality, 3, AffinityType.Frost, 1, 2, 0, 4) },
            { "NornThread", R("NornThread", EssenceType.Arcane, 3, AffinityType.Spirit, 2, 3, 0, 3) },
            { "MoleClaws", R("MoleClaws", EssenceType.Endurance, 3, AffinityType.Frost, 2, 1, 1, 3) },
            { "Bloodbag", R("Bloodbag", EssenceType.Vitality, 3, AffinityType.None, 0, 0, 1, 4) },
            { "GiantBloodSack", R("GiantBloodSack", EssenceType.Vitality, 4, AffinityType.None, 0, 0, 2, 3) },
            { "SmallBloodSack_bal", R("SmallBloodSack_bal", EssenceType.Vitality, 2, AffinityType.None, 0, 0, 1, 4) },
            { "BeeWax_bal", R("BeeWax_bal", EssenceType.Vitality, 1, AffinityType.None, 0, 4, 0, 4) },
            { "GreydwarfEye", R("GreydwarfEye", EssenceType.Arcane, 1, AffinityType.None, 0, 2, 0, 6) },
            { "Eitr", R("Eitr", EssenceType.Arcane, 3, AffinityType.None, 0, 1, 2, 4) },
            { "CorruptedEitr_bal", R("CorruptedEitr_bal", EssenceType.Arcane, 3, AffinityType.Poison, 1, 0, 2, 4) },
            { "EnrichedEitr_bal", R("EnrichedEitr_bal", EssenceType.Arcane, 4, AffinityType.None, 0, 1, 3, 3) },
            { "Ectoplasm", R("Ectoplasm", EssenceType.Arcane, 2, AffinityType.Spirit, 2, 1, 1, 4) },
            { "SpiritDust_bal", R("SpiritDust_bal", EssenceType.Arcane, 1, AffinityType.Spirit, 3, 2, 0, 4) },
            { "SoulCore_bal", R("SoulCore_bal", EssenceType.Arcane, 3, AffinityType.Spirit, 4, 1, 2, 3) },
            { "WispCore_bal", R("WispCore_bal", EssenceType.Arcane, 3, AffinityType.Spirit, 3, 2, 1, 3) },
            { "WispCorrupted_bal", R("WispCorrupted_bal", EssenceType.Arcane, 3, AffinityType.Poison, 2, 0, 3, 3) },
            { "SurtlingCore", R("SurtlingCore", EssenceType.Arcane, 1, AffinityType.Fire, 3, 0, 2, 4) },
            { "SulfurStone", R("SulfurStone", EssenceType.None, 0, AffinityType.Fire, 3, 0, 3, 5) },
            { "FireGland_bal", R("FireGland_bal", EssenceType.None, 0, AffinityType.Fire, 4, 0, 3, 4) },
            { "MagmaStone_bal", R("MagmaStone_bal", EssenceType.None, 0, AffinityType.Fire, 4, 1, 3, 3) },
            { "SurtSpark_bal", R("SurtSpark_bal", EssenceType.Arcane, 1, AffinityType.Fire, 4, 0, 3, 3) },
            { "Coal", R("Coal", EssenceType.None, 0, AffinityType.Fire, 1, 0, 2, 5) },
            { "FreezeGland", R("FreezeGland", EssenceType.None, 0, AffinityType.Frost, 4, 1, 1, 4) },
            { "Crystal", R("Crystal", EssenceType.None, 0, AffinityType.Frost, 2, 3, 0, 4) },
            { "EverFrostCrystal_bal", R("EverFrostCrystal_bal", EssenceType.Arcane, 1, AffinityType.Frost, 4, 2, 1, 3) },
            { "Guck", R("Guck", EssenceType.None, 0, AffinityType.Poison, 3, 1, 2, 4) },
            { "AcidSludge_bal", R("AcidSludge_bal", EssenceType.None, 0, AffinityType.Poison, 4, 0, 3, 4) },
            { "BlackTissue_bal", R("BlackTissue_bal", EssenceType.Arcane, 1, AffinityType.Poison, 2, 0, 2, 4) },
            { "Mandible", R("Mandible", EssenceType.None, 0, AffinityType.Poison, 2, 0, 1, 3) },
            { "Thunderstone", R("Thunderstone", EssenceType.Arcane, 1, AffinityType.Lightning, 3, 1, 2, 3) },
            { "ThunderGland_bal", R("ThunderGland_bal", EssenceType.None, 0, AffinityType.Lightning, 4, 0, 3, 4) },
            { "Eldmetal_bal", R("Eldmetal_bal", EssenceType.None, 0, AffinityType.Lightning, 3, 1, 2, 3) },
            { "Feathers", R("Feathers", EssenceType.Endurance, 1, AffinityType.Lightning, 1, 1, 0, 8) },
            { "Ruby", R("Ruby", EssenceType.Vitality, 1, AffinityType.Fire, 2, 4, 0, 3) },
            { "Sapphire_bal", R("Sapphire_bal", EssenceType.Arcane, 1, AffinityType.Frost, 2, 4, 0, 3) },
            { "Emerald_bal", R("Emerald_bal", EssenceType.Endurance, 1, AffinityType.Poison, 2, 4, 0, 3) },
            { "Amethyst_bal", R("Amethyst_bal", EssenceType.Arcane, 2, AffinityType.Spirit, 2, 4, 0, 3) },
            { "Diamond_bal", R("Diamond_bal", EssenceType.None, 0, AffinityType.None, 0, 6, 0, 2) },
            { "GemstoneRed", R("GemstoneRed", EssenceType.Vitality, 1, AffinityType.Fire, 3, 3, 0, 3) },
            { "GemstoneBlue", R("GemstoneBlue", EssenceType.Arcane, 1, AffinityType.Frost, 3, 3, 0, 3) },
            { "GemstoneGreen", R("GemstoneGreen", EssenceType.Endurance, 1, AffinityType.Poison, 3, 3, 0, 3) }
        };

        /// <summary>
        /// Keeps each table row to a single line by taking the eight values by position. Stability
        /// and volatility are adjacent ints, as are the two values around the enum arguments, so
        /// the compiler cannot catch them being swapped; the order must match this signature. For
        /// example, GrayMushroom_bal passes Arcane, 1, Frost, 2, 2, 0, 4, which gives EssenceValue
        /// 1, AffinityValue 2, Stability 2, Volatility 0 and MaxEffectiveQuantity 4.
        /// </summary>
        private static AlchemyReagentDefinition R(string id, EssenceType essence, int ev, AffinityType affinity, int av, int stability, int volatility, int max)
        {
            // Builds a separate object for each call, so no two table rows share a definition
            // instance.
            return new AlchemyReagentDefinition { PrefabId = id, Essence = essence, EssenceValue = ev, Affinity = affinity, AffinityValue = av, Stability = stability, Volatility = volatility, MaxEffectiveQuantity = max };
        }
        /// <summary>
        /// Returns true and the stored definition only when the id is non-empty, is not a catalyst,
        /// and has a row in the table. Otherwise it returns false with value set to null. Because
        /// of the catalyst check, an id that appears in both catalogs is reported as missing here.
        /// </summary>
        internal static bool TryGet(string prefabId, out AlchemyReagentDefinition value)
        {
            // The out parameter has to be assigned before the early return below, so callers that
            // get false always see null rather than a leftover value.
            value = null;
            // Catalyst items are never treated as reagents.
            if (string.IsNullOrEmpty(prefabId) || AlchemyCatalystCatalog.Contains(prefabId)) return false;
            // On a miss, TryGetValue returns false and sets value to null, the default for this
            // reference type. So a false result always comes with null whether it came from the
            // guard above or from here. An id that differs only in case, such as "thistle", ends
            // up here and misses.
            return ByPrefab.TryGetValue(prefabId, out value);
        }
        /// <summary>
        /// A lazy iterator: the catalyst filter runs each time the sequence is enumerated, not when
        /// the property is read, so the result reflects AlchemyCatalystCatalog as it stands at that
        /// moment. Nothing is cached, and each enumeration walks the full table again. The order is
        /// whatever order the dictionary enumerates in. Since nothing in this class adds to or
        /// removes from the table, enumerating it does not fail because the collection changed.
        /// </summary>
        internal static IEnumerable<AlchemyReagentDefinition> All { get { foreach (var pair in ByPrefab) if (!AlchemyCatalystCatalog.Contains(pair.Key)) yield return pair.Value; } }
    }
}
