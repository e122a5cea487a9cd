/*
 * Maps weapon and tool prefab names to a record of three integer tiers plus a skill and a weapon
 * subtype, all held in one shared static dictionary filled by a collection initializer.
 * GetOrDefault, TryGet and GetAverageTier only read that dictionary, while Register writes into it
 * at runtime, adding a name or replacing its record. GetOrDefault first passes the name through
 * ResistanceUtils.NormalizePrefabId and falls back to an all-zero record, whereas TryGet,
 * GetAverageTier and Register use the name exactly as given. GetAverageTier condenses a record's
 * three tiers into one value rounded to the nearest half.
 */
using System;
using System.Collections.Generic;
using SkillType = Skills.SkillType;
using Brivovel.Equipment;

namespace Brivovel.Equipment
{
    /// <summary>
    /// Holds no instance state: every method works on the one static _map, so a record added
    /// through Register is seen by every later lookup, and code outside this class can also change
    /// _map directly because the field is public. The readonly modifier only fixes which dictionary
    /// _map refers to; the entries inside it stay writable. Because the dictionary is created by a
    /// static field initializer, it is fully populated before any of these methods first reads it.
    /// </summary>
    public static class WeaponTierIndex
    {
        /// <summary>
        /// Always returns a record, so callers need no miss check: the stored record when the
        /// normalized name is a key, otherwise tiers 0, 0, 0 with SkillType.None and
        /// WeaponSubtype.None. Among the seeded entries, SkillType.None appears only on the bomb
        /// entries, and those carry tiers 1, 1, 1, so the fallback differs from every seeded
        /// record; an entry added through Register with the same values would not. Use TryGet
        /// instead when a miss must be told apart, keeping in mind that TryGet does not normalize.
        /// </summary>
        public static WeaponTierTriple GetOrDefault(string prefabName)
        {
            // The dictionary uses the default string comparer, which is ordinal and
            // case-sensitive, so whatever NormalizePrefabId returns must match a stored key
            // character for character, for example "SwordIron" and not "swordiron". Keys that
            // reach _map through Register are stored without this step, so a registered name is
            // found here only if it already equals its own normalized form.
            string normalizedKey = ResistanceUtils.NormalizePrefabId(prefabName);
            // A hit returns the stored record as it is; no tier is clamped or recomputed here, so
            // values placed by Register, including negative or above-7 ones, come back unchanged.
            // The skill and subtype come from the same entry, so for a seeded name such as
            // "AxeIron" the caller gets tiers 2, 2, 2 with SkillType.Axes and
            // WeaponUtils.WeaponSubtype.Defensive.
            if (_map.TryGetValue(normalizedKey, out var exact)) return exact;
            // Built fresh on each miss rather than kept in a shared field. Its arguments follow
            // the constructor order, tiers first, then skill, then subtype, so the three zeros are
            // the stats, skill and subtype tiers. Run through the averaging rule of
            // GetAverageTier, these tiers would sum to 0 and give 0, the same result
            // GetAverageTier returns for a missing name.
            return new WeaponTierTriple(0, 0, 0, SkillType.None, WeaponUtils.WeaponSubtype.None);
        }

        /// <summary>
        /// Adds or replaces the record for a name at runtime. The parameter order differs from the
        /// WeaponTierTriple constructor: here the skill and subtype come before the three tiers,
        /// and the body reorders them into stats tier, skill tier, subtype tier, skill, subtype.
        /// The name is stored exactly as passed, with no call to NormalizePrefabId, and no range
        /// check is made on the tiers, so values outside the 0 to 7 span used by the seeded table
        /// are accepted and flow into GetAverageTier. A null name makes the dictionary indexer
        /// throw ArgumentNullException.
        /// </summary>
        public static void Register(string prefabName, SkillType skill, WeaponUtils.WeaponSubtype subtype, int statsTier, int skillTier, int subtypeTier)
        {
            // The indexer setter is used rather than Add, so a name that already exists is
            // overwritten instead of throwing. For example, Register("SwordIron",
            // SkillType.Swords, WeaponUtils.WeaponSubtype.Aggressive, 3, 3, 3) replaces the seeded
            // 2, 2, 2 record, and from then on GetAverageTier("SwordIron") returns 3 instead of 2.
            // Registering a key that differs only in case, such as "swordiron", creates a second,
            // separate entry because the comparer is case-sensitive.
            _map[prefabName] = new WeaponTierTriple(statsTier, skillTier, subtypeTier, skill, subtype);
        }

        /// <summary>
        /// Reports whether a name has a record, looking it up exactly as given: unlike GetOrDefault
        /// it does not normalize the name first, so the two methods can disagree for the same input
        /// whenever normalizing changes it. On a miss it returns false and sets data to the default
        /// value of WeaponTierTriple, which callers should not read as a real record.
        /// </summary>
        public static bool TryGet(string prefabName, out WeaponTierTriple data)
        {
            // Passes straight through to the dictionary: a null name throws ArgumentNullException
            // instead of returning false, and a name that differs from a key only in case is
            // simply a miss. The lookup is a hash lookup, so its cost does not grow with the size
            // of the table.
            return _map.TryGetValue(prefabName, out data);
        }

        /// <summary>
        /// Returns the mean of a record's three tiers rounded to the nearest half step, or 0 when
        /// the name is missing or the tier sum is not positive. The lookup uses the name as given,
        /// without NormalizePrefabId, the same as TryGet. For every seeded record the tiers lie
        /// between 0 and 7, so the result lies between 0 and 7 in steps of 0.5. The skill and
        /// subtype fields play no part; two records with equal tier sums give equal results
        /// whatever their skill.
        /// </summary>
        public static float GetAverageTier(string prefabName)
        {
            // Only a name present in _map reaches the averaging; any other name, including one
            // that GetOrDefault would find after normalizing, skips it and ends at the 0 below.
            // The record is read once into triple, so the three tiers summed next all come from
            // the same entry.
            if (_map.TryGetValue(prefabName, out var triple))
            {
                // All three tiers are weighted equally. With seeded values the sum ranges from 0
                // (for example "SwordWood") to 21 (for example "SwordCrystal_bal" at 7, 7, 7).
                // Many magic staves store a third tier of 0, which pulls their average down:
                // "StaffThunderBlood" at 7, 7, 0 sums to 14, while "StaffGold_bal" at 7, 7, 7 sums
                // to 21.
                int sum = triple.StatsTier + triple.SkillPerkTier + triple.SubtypePerkTier;
                // Returns 0 for a zero sum and also clips a negative sum, which can only come from
                // tiers set through Register or direct writes to _map, since the seeded table
                // holds no negative values. A record such as -1, 0, 0 therefore yields 0 rather
                // than a negative average; a mixed record such as -1, 2, 0 still sums to 1, passes
                // through and gives 0.5.
                if (sum <= 0) return 0f;
                // Dividing by 3f forces floating-point division; with an int divisor the int sum
                // would be truncated, so a sum of 7 would become 2 instead of about 2.333 and the
                // half-step rounding below would never see the fraction. The divisor stays 3 even
                // when a record's third tier is 0, as on many staves, so such a tier counts as a
                // real zero rather than being left out.
                float avg = sum / 3f;
                // Doubling, rounding to a whole number and halving rounds to the nearest 0.5.
                // Because the sum is a whole number, twice the average is the sum times 2 divided
                // by 3, whose fractional part is only ever 0, one third or two thirds, so one
                // third rounds down and two thirds rounds up. Traces: "SwordDyrnwyn" at 7, 6, 6
                // sums to 19, average 6.333, doubled 12.667, rounded 13, result 6.5;
                // "SwordBone_bal" at 0, 0, 1 gives 0.333, 0.667, 1, result 0.5;
                // "StaffThunderBlood" at 7, 7, 0 gives 4.667, 9.333, 9, result 4.5.
                return (float)Math.Round(avg * 2f, MidpointRounding.AwayFromZero) / 2f;
            }
            // A missing name yields the same 0 as a record whose tiers are all 0, such as
            // "SwordWood", "Club" or "PlayerUnarmed", and the same 0 as a record with a
            // non-positive sum. Callers that must tell these cases apart should call TryGet first,
            // with the same unnormalized name.
            return 0f;
        }

        /// <summary>
        /// Seeded records keyed by name. The collection initializer calls Add for each entry, so a
        /// duplicate key here would throw during type initialization and surface as a
        /// TypeInitializationException on first use of the class; keys differing only in case count
        /// as distinct. Each entry's arguments follow the constructor order: stats, skill and
        /// subtype tiers, then skill, then subtype. Seeded tiers stay within 0 to 7; SkillType.None
        /// appears only on the bomb entries, and WeaponSubtype.None appears on the pickaxe entries,
        /// "Scythe", "PlayerUnarmed" and several wooden entries.
        /// </summary>
        public static readonly Dictionary<string, WeaponTierTriple> _map = new Dictionary<string, WeaponTierTriple>
        {
            { "SwordBronze", new WeaponTierTriple(1, 1, 1, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "SwordIron", new WeaponTierTriple(2, 2, 2, SkillType.Swords, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SwordSilver", new WeaponTierTriple(3, 3, 3, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "SwordBlackmetal", new WeaponTierTriple(4, 4, 4, SkillType.Swords, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SwordMistwalker", new WeaponTierTriple(5, 5, 5, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "SwordNiedhogg", new WeaponTierTriple(6, 6, 6, SkillType.Swords, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SwordNiedhoggBlood", new WeaponTierTriple(6, 6, 6, SkillType.Swords, WeaponUtils.WeaponSubtype.Magical) },
            { "SwordNiedhoggLightning", new WeaponTierTriple(6, 6, 6, SkillType.Swords, WeaponUtils.WeaponSubtype.Critical) },
            { "SwordNiedhoggNature", new WeaponTierTriple(6, 6, 6, SkillType.Swords, WeaponUtils.WeaponSubtype.Discreet) },
            { "SwordDyrnwyn", new WeaponTierTriple(7, 6, 6, SkillType.Swords, WeaponUtils.WeaponSubtype.Magical) },

            { "SwordMythic_bal", new WeaponTierTriple(5, 5, 5, SkillType.Swords, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SwordBetrayer_bal", new WeaponTierTriple(2, 3, 2, SkillType.Swords, WeaponUtils.WeaponSubtype.Discreet) },
            { "SwordBonemaw_bal", new WeaponTierTriple(6, 6, 6, SkillType.Swords, WeaponUtils.WeaponSubtype.Discreet) },
            { "SwordBone_bal", new WeaponTierTriple(0, 0, 1, SkillType.Swords, WeaponUtils.WeaponSubtype.Discreet) },
            { "SwordCarapace_bal", new WeaponTierTriple(5, 5, 5, SkillType.Swords, WeaponUtils.WeaponSubtype.Nimble) },
            { "SwordChitin_bal", new WeaponTierTriple(1, 2, 1, SkillType.Swords, WeaponUtils.WeaponSubtype.Swift) },
            { "SwordCrystal_bal", new WeaponTierTriple(7, 7, 7, SkillType.Swords, WeaponUtils.WeaponSubtype.Forceful) },
            { "SwordDarkSteel_bal", new WeaponTierTriple(3, 2, 2, SkillType.Swords, WeaponUtils.WeaponSubtype.Critical) },
            { "SwordFader_bal", new WeaponTierTriple(6, 6, 6, SkillType.Swords, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SwordFrosteel_bal", new WeaponTierTriple(7, 7, 7, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "SwordThorium_bal", new WeaponTierTriple(5, 5, 5, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "SwordTaunt_bal", new WeaponTierTriple(1, 1, 1, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "SwordFakeSilver_Bal", new WeaponTierTriple(2, 3, 2, SkillType.Swords, WeaponUtils.WeaponSubtype.Critical) },
            { "SwordCheat", new WeaponTierTriple(7, 7, 7, SkillType.Swords, WeaponUtils.WeaponSubtype.Magical) },
            { "SwordIronFire", new WeaponTierTriple(5, 5, 5, SkillType.Swords, WeaponUtils.WeaponSubtype.Magical) },
            { "SwordWood", new WeaponTierTriple(0, 0, 0, SkillType.Swords, WeaponUtils.WeaponSubtype.None) },
            { "SwordSaber", new WeaponTierTriple(2, 2, 2, SkillType.Swords, WeaponUtils.WeaponSubtype.Nimble) },
            { "SwordRoot_bal", new WeaponTierTriple(2, 2, 2, SkillType.Swords, WeaponUtils.WeaponSubtype.Magical) },

            { "THSwordSlayer", new WeaponTierTriple(6, 6, 6, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "THSwordSlayerBlood", new WeaponTierTriple(6, 6, 6, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "THSwordSlayerLightning", new WeaponTierTriple(6, 6, 6, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "THSwordSlayerNature", new WeaponTierTriple(6, 6, 6, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "THSwordKrom", new WeaponTierTriple(2, 2, 2, SkillType.Swords, WeaponUtils.WeaponSubtype.Forceful) },
            { "THSwordGoblinKing_bal", new WeaponTierTriple(4, 4, 4, SkillType.Swords, WeaponUtils.WeaponSubtype.Critical) },
            { "THSwordNorger_bal", new WeaponTierTriple(6, 5, 5, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "THSwordBlackmetal_bal", new WeaponTierTriple(4, 4, 4, SkillType.Swords, WeaponUtils.WeaponSubtype.Aggressive) },
            { "THSwordFrosteel_bal", new WeaponTierTriple(7, 7, 7, SkillType.Swords, WeaponUtils.WeaponSubtype.Magical) },
            { "THSwordMuspellEdge_bal", new WeaponTierTriple(6, 5, 6, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "THSwordSilver_bal", new WeaponTierTriple(2, 3, 2, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "THSwordThorium_bal", new WeaponTierTriple(5, 5, 5, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "THSwordBronze_bal", new WeaponTierTriple(1, 1, 1, SkillType.Swords, WeaponUtils.WeaponSubtype.Forceful) },
            { "THSwordBone_bal", new WeaponTierTriple(0, 1, 0, SkillType.Swords, WeaponUtils.WeaponSubtype.Forceful) },
            { "THSwordChitin_bal", new WeaponTierTriple(2, 1, 1, SkillType.Swords, WeaponUtils.WeaponSubtype.Defensive) },
            { "THSwordWood", new WeaponTierTriple(0, 0, 0, SkillType.Swords, WeaponUtils.WeaponSubtype.None) },

            { "AxeBlackmetalDouble_bal", new WeaponTierTriple(4, 4, 4, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },
            { "AxeBerzerkr", new WeaponTierTriple(6, 6, 6, SkillType.Axes, WeaponUtils.WeaponSubtype.Defensive) },
            { "AxeBerzerkrBlood", new WeaponTierTriple(6, 6, 6, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },
            { "AxeBerzerkrLightning", new WeaponTierTriple(6, 6, 6, SkillType.Axes, WeaponUtils.WeaponSubtype.Critical) },
            { "AxeBerzerkrNature", new WeaponTierTriple(6, 6, 6, SkillType.Axes, WeaponUtils.WeaponSubtype.Nimble) },
            { "AxeStone", new WeaponTierTriple(0, 0, 0, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },
            { "AxeFlint", new WeaponTierTriple(0, 1, 0, SkillType.Axes, WeaponUtils.WeaponSubtype.Critical) },
            { "AxeBronze", new WeaponTierTriple(1, 1, 1, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },
            { "AxeIron", new WeaponTierTriple(2, 2, 2, SkillType.Axes, WeaponUtils.WeaponSubtype.Defensive) },
            { "AxeJotunBane", new WeaponTierTriple(5, 5, 5, SkillType.Axes, WeaponUtils.WeaponSubtype.Magical) },
            { "AxeBlackMetal", new WeaponTierTriple(4, 4, 4, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },
            { "AxeWood", new WeaponTierTriple(0, 0, 0, SkillType.Axes, WeaponUtils.WeaponSubtype.None) },

            { "AxeBone_bal", new WeaponTierTriple(1, 0, 0, SkillType.Axes, WeaponUtils.WeaponSubtype.Forceful) },
            { "AxeAnguish_bal", new WeaponTierTriple(2, 2, 2, SkillType.Axes, WeaponUtils.WeaponSubtype.Magical) },
            { "AxeChitin_bal", new WeaponTierTriple(1, 1, 1, SkillType.Axes, WeaponUtils.WeaponSubtype.Nimble) },
            { "AxeDarkSteel_bal", new WeaponTierTriple(3, 3, 3, SkillType.Axes, WeaponUtils.WeaponSubtype.Defensive) },
            { "AxeAshclad_bal", new WeaponTierTriple(6, 6, 6, SkillType.Axes, WeaponUtils.WeaponSubtype.Forceful) },
            { "AxeFrosteel_bal", new WeaponTierTriple(7, 7, 7, SkillType.Axes, WeaponUtils.WeaponSubtype.Forceful) },
            { "AxeSilver_bal", new WeaponTierTriple(3, 3, 3, SkillType.Axes, WeaponUtils.WeaponSubtype.Discreet) },
            { "AxeLogblade_bal", new WeaponTierTriple(3, 2, 3, SkillType.Axes, WeaponUtils.WeaponSubtype.Critical) },
            { "AxeCopper_bal", new WeaponTierTriple(0, 1, 1, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },
            { "AxeEarly", new WeaponTierTriple(1, 2, 1, SkillType.Axes, WeaponUtils.WeaponSubtype.Forceful) },

            { "Battleaxe", new WeaponTierTriple(2, 2, 2, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BattleaxeSkullSplittur", new WeaponTierTriple(5, 5, 5, SkillType.Axes, WeaponUtils.WeaponSubtype.Forceful) },
            { "BattleaxeBlackmetal", new WeaponTierTriple(4, 4, 4, SkillType.Axes, WeaponUtils.WeaponSubtype.Defensive) },
            { "BattleaxeCrystal", new WeaponTierTriple(3, 3, 3, SkillType.Axes, WeaponUtils.WeaponSubtype.Defensive) },

            { "BattleaxeBrass_bal", new WeaponTierTriple(1, 1, 1, SkillType.Axes, WeaponUtils.WeaponSubtype.Defensive) },
            { "BattleaxeButcher_bal", new WeaponTierTriple(3, 3, 2, SkillType.Axes, WeaponUtils.WeaponSubtype.Forceful) },
            { "BattleaxeDarkSteel_bal", new WeaponTierTriple(3, 3, 3, SkillType.Axes, WeaponUtils.WeaponSubtype.Defensive) },
            { "BattleaxeElder_bal", new WeaponTierTriple(2, 2, 2, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BattleaxeVanadium_bal", new WeaponTierTriple(6, 6, 6, SkillType.Axes, WeaponUtils.WeaponSubtype.Forceful) },
            { "BattleaxeFlametal_bal", new WeaponTierTriple(6, 6, 6, SkillType.Axes, WeaponUtils.WeaponSubtype.Forceful) },
            { "BattleaxeFlametal_Blood_bal", new WeaponTierTriple(6, 6, 6, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BattleaxeFlametal_Lightning_bal", new WeaponTierTriple(6, 6, 6, SkillType.Axes, WeaponUtils.WeaponSubtype.Critical) },
            { "BattleaxeFlametal_Nature_bal", new WeaponTierTriple(6, 6, 6, SkillType.Axes, WeaponUtils.WeaponSubtype.Nimble) },
            { "BattleaxeFrosteel_bal", new WeaponTierTriple(7, 7, 7, SkillType.Axes, WeaponUtils.WeaponSubtype.Critical) },
            { "BattleaxeThorium_bal", new WeaponTierTriple(5, 5, 5, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BattleaxeQeen_bal", new WeaponTierTriple(6, 6, 6, SkillType.Axes, WeaponUtils.WeaponSubtype.Defensive) },
            { "BattleaxeTytaen_bal", new WeaponTierTriple(5, 5, 5, SkillType.Axes, WeaponUtils.WeaponSubtype.Defensive) },
            { "BattleaxeWood", new WeaponTierTriple(0, 0, 0, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },

            { "Club", new WeaponTierTriple(0, 0, 0, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },
            { "MaceBone_bal", new WeaponTierTriple(1, 0, 0, SkillType.Clubs, WeaponUtils.WeaponSubtype.Discreet) },
            { "MaceBronze", new WeaponTierTriple(2, 1, 1, SkillType.Clubs, WeaponUtils.WeaponSubtype.Defensive) },
            { "MaceIron", new WeaponTierTriple(2, 2, 2, SkillType.Clubs, WeaponUtils.WeaponSubtype.Swift) },
            { "MaceSilver", new WeaponTierTriple(4, 3, 3, SkillType.Clubs, WeaponUtils.WeaponSubtype.Critical) },
            { "MaceNeedle", new WeaponTierTriple(4, 4, 4, SkillType.Clubs, WeaponUtils.WeaponSubtype.Aggressive) },
            { "MaceBonemass_bal", new WeaponTierTriple(2, 2, 2, SkillType.Clubs, WeaponUtils.WeaponSubtype.Magical) },
            { "MaceDarkSteel_bal", new WeaponTierTriple(3, 3, 3, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },
            { "MaceFrosteel_bal", new WeaponTierTriple(7, 7, 7, SkillType.Clubs, WeaponUtils.WeaponSubtype.Defensive) },
            { "MaceHardWood_bal", new WeaponTierTriple(1, 1, 1, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },
            { "MaceThorium_bal", new WeaponTierTriple(5, 5, 5, SkillType.Clubs, WeaponUtils.WeaponSubtype.Aggressive) },
            { "MaceGore_bal", new WeaponTierTriple(3, 3, 3, SkillType.Clubs, WeaponUtils.WeaponSubtype.Aggressive) },
            { "MaceEldner", new WeaponTierTriple(6, 6, 6, SkillType.Clubs, WeaponUtils.WeaponSubtype.Defensive) },
            { "MaceEldnerBlood", new WeaponTierTriple(6, 6, 6, SkillType.Clubs, WeaponUtils.WeaponSubtype.Critical) },
            { "MaceEldnerLightning", new WeaponTierTriple(6, 6, 6, SkillType.Clubs, WeaponUtils.WeaponSubtype.Nimble) },
            { "MaceEldnerNature", new WeaponTierTriple(6, 6, 6, SkillType.Clubs, WeaponUtils.WeaponSubtype.Aggressive) },
            { "MaceWood", new WeaponTierTriple(0, 0, 0, SkillType.Clubs, WeaponUtils.WeaponSubtype.None) },

            { "Torch", new WeaponTierTriple(0, 0, 0, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },
            { "TorchMist", new WeaponTierTriple(5, 5, 5, SkillType.Clubs, WeaponUtils.WeaponSubtype.Magical) },

            { "MaceFakeSilver_bal", new WeaponTierTriple(2, 3, 2, SkillType.Clubs, WeaponUtils.WeaponSubtype.Magical) },
            { "MaceCopper_bal", new WeaponTierTriple(1, 1, 0, SkillType.Clubs, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SledgeStagbreaker", new WeaponTierTriple(1, 1, 1, SkillType.Clubs, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SledgeIron", new WeaponTierTriple(2, 2, 2, SkillType.Clubs, WeaponUtils.WeaponSubtype.Defensive) },
            { "SledgeBlackmetal_bal", new WeaponTierTriple(4, 4, 4, SkillType.Clubs, WeaponUtils.WeaponSubtype.Critical) },
            { "SledgeDarksteel_bal", new WeaponTierTriple(3, 3, 3, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },
            { "SledgeVanadium_bal", new WeaponTierTriple(6, 6, 6, SkillType.Clubs, WeaponUtils.WeaponSubtype.Defensive) },
            { "SledgeFlametal_bal", new WeaponTierTriple(6, 6, 6, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },
            { "SledgeFlametal_Blood_bal", new WeaponTierTriple(6, 6, 6, SkillType.Clubs, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SledgeFlametal_Lightning_bal", new WeaponTierTriple(6, 6, 6, SkillType.Clubs, WeaponUtils.WeaponSubtype.Critical) },
            { "SledgeFlametal_Nature_bal", new WeaponTierTriple(6, 6, 6, SkillType.Clubs, WeaponUtils.WeaponSubtype.Nimble) },
            { "SledgeFrosteel_bal", new WeaponTierTriple(7, 7, 7, SkillType.Clubs, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SledgeSilver_bal", new WeaponTierTriple(3, 3, 3, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },
            { "SledgeStagbreakerNEW_bal", new WeaponTierTriple(1, 1, 1, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },
            { "SledgeStone_bal", new WeaponTierTriple(0, 0, 0, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },
            { "SledgeTemplar_bal", new WeaponTierTriple(7, 7, 7, SkillType.Clubs, WeaponUtils.WeaponSubtype.Defensive) },
            { "SledgeDoom_bal", new WeaponTierTriple(6, 6, 6, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },
            { "SledgeDemolisher", new WeaponTierTriple(5, 5, 5, SkillType.Clubs, WeaponUtils.WeaponSubtype.Defensive) },
            { "SledgeCheat", new WeaponTierTriple(7, 7, 7, SkillType.Clubs, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SledgeWood", new WeaponTierTriple(0, 0, 0, SkillType.Clubs, WeaponUtils.WeaponSubtype.Critical) },
            { "SledgeAnchor", new WeaponTierTriple(2, 2, 2, SkillType.Clubs, WeaponUtils.WeaponSubtype.Critical) },

            { "KnifeFlint", new WeaponTierTriple(0, 0, 0, SkillType.Knives, WeaponUtils.WeaponSubtype.Discreet) },
            { "KnifeCopper", new WeaponTierTriple(1, 1, 1, SkillType.Knives, WeaponUtils.WeaponSubtype.Critical) },
            { "KnifeChitin", new WeaponTierTriple(1, 1, 2, SkillType.Knives, WeaponUtils.WeaponSubtype.Swift) },
            { "KnifeButcher", new WeaponTierTriple(2, 2, 2, SkillType.Knives, WeaponUtils.WeaponSubtype.Forceful) },
            { "KnifeSilver", new WeaponTierTriple(3, 3, 3, SkillType.Knives, WeaponUtils.WeaponSubtype.Discreet) },
            { "KnifeBlackMetal", new WeaponTierTriple(4, 4, 4, SkillType.Knives, WeaponUtils.WeaponSubtype.Aggressive) },
            { "KnifeSkollAndHati", new WeaponTierTriple(5, 5, 5, SkillType.Knives, WeaponUtils.WeaponSubtype.Swift) },

            { "KnifeBone_bal", new WeaponTierTriple(0, 1, 0, SkillType.Knives, WeaponUtils.WeaponSubtype.Discreet) },
            { "KnifeFader_bal", new WeaponTierTriple(6, 6, 6, SkillType.Knives, WeaponUtils.WeaponSubtype.Aggressive) },
            { "KnifeMandible_bal", new WeaponTierTriple(5, 5, 5, SkillType.Knives, WeaponUtils.WeaponSubtype.Forceful) },
            { "KnifeDarkSteel_bal", new WeaponTierTriple(3, 3, 3, SkillType.Knives, WeaponUtils.WeaponSubtype.Nimble) },
            { "KnifeVanadium_bal", new WeaponTierTriple(6, 6, 6, SkillType.Knives, WeaponUtils.WeaponSubtype.Magical) },
            { "KnifeFlametal_bal", new WeaponTierTriple(6, 6, 6, SkillType.Knives, WeaponUtils.WeaponSubtype.Swift) },
            { "KnifeFlametal_Blood_bal", new WeaponTierTriple(6, 6, 6, SkillType.Knives, WeaponUtils.WeaponSubtype.Aggressive) },
            { "KnifeFlametal_Lightning_bal", new WeaponTierTriple(6, 6, 6, SkillType.Knives, WeaponUtils.WeaponSubtype.Critical) },
            { "KnifeFlametal_Nature_bal", new WeaponTierTriple(6, 6, 6, SkillType.Knives, WeaponUtils.WeaponSubtype.Nimble) },
            { "KnifeFrosteel_bal", new WeaponTierTriple(7, 7, 7, SkillType.Knives, WeaponUtils.WeaponSubtype.Critical) },
            { "KnifeHuginMunin_bal", new WeaponTierTriple(3, 3, 3, SkillType.Knives, WeaponUtils.WeaponSubtype.Magical) },
            { "KnifeWood", new WeaponTierTriple(0, 0, 0, SkillType.Knives, WeaponUtils.WeaponSubtype.None) },

            { "SpearFlint", new WeaponTierTriple(0, 0, 0, SkillType.Spears, WeaponUtils.WeaponSubtype.Swift) },
            { "SpearBronze", new WeaponTierTriple(1, 1, 1, SkillType.Spears, WeaponUtils.WeaponSubtype.Swift) },
            { "SpearElderbark", new WeaponTierTriple(2, 2, 2, SkillType.Spears, WeaponUtils.WeaponSubtype.Defensive) },
            { "SpearCarapace", new WeaponTierTriple(5, 5, 5, SkillType.Spears, WeaponUtils.WeaponSubtype.Swift) },

            { "SpearBlackmetal_bal", new WeaponTierTriple(4, 4, 4, SkillType.Spears, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SpearSilver_bal", new WeaponTierTriple(3, 3, 3, SkillType.Spears, WeaponUtils.WeaponSubtype.Defensive) },
            { "SpearFrosteel_bal", new WeaponTierTriple(7, 7, 7, SkillType.Spears, WeaponUtils.WeaponSubtype.Swift) },
            { "SpearChitin", new WeaponTierTriple(2, 2, 2, SkillType.Spears, WeaponUtils.WeaponSubtype.Forceful) },
            { "SpearSplitner", new WeaponTierTriple(6, 6, 6, SkillType.Spears, WeaponUtils.WeaponSubtype.Discreet) },
            { "SpearSplitner_Blood", new WeaponTierTriple(6, 6, 6, SkillType.Spears, WeaponUtils.WeaponSubtype.Critical) },
            { "SpearSplitner_Lightning", new WeaponTierTriple(6, 6, 6, SkillType.Spears, WeaponUtils.WeaponSubtype.Discreet) },
            { "SpearSplitner_Nature", new WeaponTierTriple(6, 6, 6, SkillType.Spears, WeaponUtils.WeaponSubtype.Magical) },
            { "SpearWolfFang", new WeaponTierTriple(0, 1, 1, SkillType.Spears, WeaponUtils.WeaponSubtype.Nimble) },
            { "SpearWood", new WeaponTierTriple(0, 0, 0, SkillType.Spears, WeaponUtils.WeaponSubtype.None) },

            { "AtgeirWood", new WeaponTierTriple(0, 0, 0, SkillType.Polearms, WeaponUtils.WeaponSubtype.None) },
            { "AtgeirWood_bal", new WeaponTierTriple(0, 0, 0, SkillType.Polearms, WeaponUtils.WeaponSubtype.Swift) },
            { "AtgeirBronze", new WeaponTierTriple(1, 1, 1, SkillType.Polearms, WeaponUtils.WeaponSubtype.Aggressive) },
            { "AtgeirIron", new WeaponTierTriple(2, 2, 2, SkillType.Polearms, WeaponUtils.WeaponSubtype.Swift) },
            { "AtgeirBlackmetal", new WeaponTierTriple(4, 4, 4, SkillType.Polearms, WeaponUtils.WeaponSubtype.Aggressive) },
            { "AtgeirHimminAfl", new WeaponTierTriple(5, 5, 5, SkillType.Polearms, WeaponUtils.WeaponSubtype.Magical) },

            { "AtgeirBone_bal", new WeaponTierTriple(1, 1, 1, SkillType.Polearms, WeaponUtils.WeaponSubtype.Swift) },
            { "AtgeirChitin_bal", new WeaponTierTriple(1, 1, 1, SkillType.Polearms, WeaponUtils.WeaponSubtype.Nimble) },
            { "AtgeirVanadium_bal", new WeaponTierTriple(6, 6, 6, SkillType.Polearms, WeaponUtils.WeaponSubtype.Defensive) },
            { "AtgeirFlametal_bal", new WeaponTierTriple(6, 6, 6, SkillType.Polearms, WeaponUtils.WeaponSubtype.Defensive) },
            { "AtgeirFlametal_Blood_bal", new WeaponTierTriple(6, 6, 6, SkillType.Polearms, WeaponUtils.WeaponSubtype.Aggressive) },
            { "AtgeirFlametal_Lightning_bal", new WeaponTierTriple(6, 6, 6, SkillType.Polearms, WeaponUtils.WeaponSubtype.Critical) },
            { "AtgeirFlametal_Nature_bal", new WeaponTierTriple(6, 6, 6, SkillType.Polearms, WeaponUtils.WeaponSubtype.Nimble) },
            { "AtgeirFrosteel_bal", new WeaponTierTriple(7, 7, 7, SkillType.Polearms, WeaponUtils.WeaponSubtype.Forceful) },
            { "AtgeirGilotine_bal", new WeaponTierTriple(3, 3, 3, SkillType.Polearms, WeaponUtils.WeaponSubtype.Defensive) },
            { "AtgeirSilver_bal", new WeaponTierTriple(3, 3, 3, SkillType.Polearms, WeaponUtils.WeaponSubtype.Critical) },

            { "Bow", new WeaponTierTriple(0, 0, 0, SkillType.Bows, WeaponUtils.WeaponSubtype.Critical) },
            { "BowFineWood", new WeaponTierTriple(1, 1, 1, SkillType.Bows, WeaponUtils.WeaponSubtype.Critical) },
            { "BowHuntsman", new WeaponTierTriple(2, 2, 2, SkillType.Bows, WeaponUtils.WeaponSubtype.Discreet) },
            { "BowDraugrFang", new WeaponTierTriple(3, 3, 3, SkillType.Bows, WeaponUtils.WeaponSubtype.Critical) },
            { "BowSpineSnap", new WeaponTierTriple(5, 5, 5, SkillType.Bows, WeaponUtils.WeaponSubtype.Forceful) },

            { "BowBlackmetal_bal", new WeaponTierTriple(4, 4, 4, SkillType.Bows, WeaponUtils.WeaponSubtype.Discreet) },
            { "BowVanadium_bal", new WeaponTierTriple(6, 6, 6, SkillType.Bows, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BowThorium_bal", new WeaponTierTriple(5, 5, 5, SkillType.Bows, WeaponUtils.WeaponSubtype.Forceful) },
            { "BowFrosteel_bal", new WeaponTierTriple(7, 7, 7, SkillType.Bows, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BowModer_bal", new WeaponTierTriple(3, 3, 3, SkillType.Bows, WeaponUtils.WeaponSubtype.Magical) },
            { "BowBone_bal", new WeaponTierTriple(0, 1, 1, SkillType.Bows, WeaponUtils.WeaponSubtype.Forceful) },
            { "BowAshlands", new WeaponTierTriple(6, 6, 6, SkillType.Bows, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BowAshlandsBlood", new WeaponTierTriple(6, 6, 6, SkillType.Bows, WeaponUtils.WeaponSubtype.Magical) },
            { "BowAshlandsRoot", new WeaponTierTriple(6, 6, 6, SkillType.Bows, WeaponUtils.WeaponSubtype.Discreet) },
            { "BowAshlandsStorm", new WeaponTierTriple(6, 6, 6, SkillType.Bows, WeaponUtils.WeaponSubtype.Critical) },

            { "CrossbowArbalest", new WeaponTierTriple(3, 3, 3, SkillType.Crossbows, WeaponUtils.WeaponSubtype.Critical) },

            { "Crossbone_bal", new WeaponTierTriple(3, 2, 1, SkillType.Crossbows, WeaponUtils.WeaponSubtype.Discreet) },
            { "CrossbowRipper", new WeaponTierTriple(6, 6, 6, SkillType.Crossbows, WeaponUtils.WeaponSubtype.Forceful) },
            { "CrossbowRipperBlood", new WeaponTierTriple(6, 6, 6, SkillType.Crossbows, WeaponUtils.WeaponSubtype.Magical) },
            { "CrossbowRipperLightning", new WeaponTierTriple(6, 6, 6, SkillType.Crossbows, WeaponUtils.WeaponSubtype.Critical) },
            { "CrossbowRipperNature", new WeaponTierTriple(6, 6, 6, SkillType.Crossbows, WeaponUtils.WeaponSubtype.Discreet) },

            { "ScepterStormbranch_bal", new WeaponTierTriple(0, 0, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffEmberroot_bal", new WeaponTierTriple(1, 1, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffBarkward_bal", new WeaponTierTriple(1, 1, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffDruid_bal", new WeaponTierTriple(2, 2, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffMirefrost_bal", new WeaponTierTriple(2, 2, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffThunderroot_bal", new WeaponTierTriple(2, 2, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },

            { "StaffSkeleton", new WeaponTierTriple(2, 2, 0, SkillType.BloodMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "ScepterSkullface_bal", new WeaponTierTriple(3, 3, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffCrystalRime_bal", new WeaponTierTriple(3, 3, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffPyreglass_bal", new WeaponTierTriple(3, 3, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "ScepterMoonwell_bal", new WeaponTierTriple(3, 3, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "ScepterDragon_bal", new WeaponTierTriple(4, 4, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "ScepterCinderbreath_bal", new WeaponTierTriple(4, 4, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffChainstorm_bal", new WeaponTierTriple(4, 4, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "ScepterPitchbind_bal", new WeaponTierTriple(4, 4, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffTotemward_bal", new WeaponTierTriple(4, 4, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffFireball", new WeaponTierTriple(5, 5, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffFireballNew_bal", new WeaponTierTriple(5, 5, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffIce", new WeaponTierTriple(5, 5, 5, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Aggressive) },
            { "StaffIceShards", new WeaponTierTriple(5, 5, 5, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Critical) },
            { "StaffShield", new WeaponTierTriple(5, 5, 5, SkillType.BloodMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffVileSkull_bal", new WeaponTierTriple(5, 5, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffDvergerFire_bal", new WeaponTierTriple(5, 5, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffDvergerShield_bal", new WeaponTierTriple(5, 5, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffDvergerHeal_bal", new WeaponTierTriple(5, 5, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffDvergerIce_bal", new WeaponTierTriple(3, 3, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },

            { "StaffCharred_bal", new WeaponTierTriple(6, 6, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffCharredRaiser_bal", new WeaponTierTriple(6, 6, 0, SkillType.BloodMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffClusterbomb", new WeaponTierTriple(6, 6, 6, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Aggressive) },
            { "StaffGreenRoots", new WeaponTierTriple(6, 6, 6, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffLightning", new WeaponTierTriple(6, 6, 6, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Critical) },
            { "StaffRedTroll", new WeaponTierTriple(6, 6, 6, SkillType.BloodMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffGold_bal", new WeaponTierTriple(7, 7, 7, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffGold_BloodLightning_bal", new WeaponTierTriple(7, 7, 7, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffGold_FrostFire_bal", new WeaponTierTriple(7, 7, 7, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffGold_Soulblight_bal", new WeaponTierTriple(7, 7, 7, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },

            { "StaffThunderBlood", new WeaponTierTriple(7, 7, 0, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffOrbofAhri", new WeaponTierTriple(7, 7, 0, SkillType.BloodMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffFrostOrbs", new WeaponTierTriple(7, 7, 0, SkillType.BloodMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffSpiritCaller", new WeaponTierTriple(7, 7, 0, SkillType.BloodMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffBlood", new WeaponTierTriple(6, 6, 6, SkillType.BloodMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffGreen_bal", new WeaponTierTriple(4, 4, 4, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Magical) },
            { "StaffShamanSkull_bal", new WeaponTierTriple(4, 4, 4, SkillType.ElementalMagic, WeaponUtils.WeaponSubtype.Aggressive) },
            { "Sparkler", new WeaponTierTriple(0, 0, 0, SkillType.Clubs, WeaponUtils.WeaponSubtype.Magical) },
            { "BattleHorn_bal", new WeaponTierTriple(1, 1, 1, SkillType.Clubs, WeaponUtils.WeaponSubtype.Magical) },

            { "PlayerUnarmed", new WeaponTierTriple(0, 0, 0, SkillType.Unarmed, WeaponUtils.WeaponSubtype.None) },
            { "FistFenrirClaw", new WeaponTierTriple(3, 3, 3, SkillType.Unarmed, WeaponUtils.WeaponSubtype.Aggressive) },
            { "FistBjornUndeadClaw", new WeaponTierTriple(4, 4, 4, SkillType.Unarmed, WeaponUtils.WeaponSubtype.Nimble) },
            { "FistBjornClaw", new WeaponTierTriple(1, 1, 1, SkillType.Unarmed, WeaponUtils.WeaponSubtype.Swift) },
            { "FistWeapon", new WeaponTierTriple(3, 3, 3, SkillType.Unarmed, WeaponUtils.WeaponSubtype.Nimble) },
            { "CursedHand_bal", new WeaponTierTriple(3, 3, 3, SkillType.Unarmed, WeaponUtils.WeaponSubtype.Magical) },
            { "FistFlametal_bal", new WeaponTierTriple(6, 6, 6, SkillType.Unarmed, WeaponUtils.WeaponSubtype.Swift) },
            { "FistFlametal_Blood_bal", new WeaponTierTriple(6, 6, 6, SkillType.Unarmed, WeaponUtils.WeaponSubtype.Aggressive) },
            { "FistFlametal_Lightning_bal", new WeaponTierTriple(6, 6, 6, SkillType.Unarmed, WeaponUtils.WeaponSubtype.Critical) },
            { "FistFlametal_Nature_bal", new WeaponTierTriple(6, 6, 6, SkillType.Unarmed, WeaponUtils.WeaponSubtype.Nimble) },

            { "EternalTorch_bal", new WeaponTierTriple(6, 6, 6, SkillType.Clubs, WeaponUtils.WeaponSubtype.Magical) },

            { "SwordGold", new WeaponTierTriple(7, 7, 7, SkillType.Swords, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SwordGold_BloodLightning", new WeaponTierTriple(7, 7, 7, SkillType.Swords, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SwordGold_FrostFire", new WeaponTierTriple(7, 7, 7, SkillType.Swords, WeaponUtils.WeaponSubtype.Aggressive) },
            { "SwordGold_Soulblight_bal", new WeaponTierTriple(7, 7, 7, SkillType.Swords, WeaponUtils.WeaponSubtype.Aggressive) },

            { "AxeGold", new WeaponTierTriple(7, 7, 7, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },
            { "AxeGold_BloodLightning", new WeaponTierTriple(7, 7, 7, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },
            { "AxeGold_FrostFire", new WeaponTierTriple(7, 7, 7, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },
            { "AxeGold_Soulblight_bal", new WeaponTierTriple(7, 7, 7, SkillType.Axes, WeaponUtils.WeaponSubtype.Aggressive) },

            { "BowGold", new WeaponTierTriple(7, 7, 7, SkillType.Bows, WeaponUtils.WeaponSubtype.Critical) },
            { "BowGold_BloodLightning", new WeaponTierTriple(7, 7, 7, SkillType.Bows, WeaponUtils.WeaponSubtype.Critical) },
            { "BowGold_FrostFire", new WeaponTierTriple(7, 7, 7, SkillType.Bows, WeaponUtils.WeaponSubtype.Critical) },
            { "BowGold_Soulblight_bal", new WeaponTierTriple(7, 7, 7, SkillType.Bows, WeaponUtils.WeaponSubtype.Critical) },

            { "CrossbowGold", new WeaponTierTriple(7, 7, 7, SkillType.Crossbows, WeaponUtils.WeaponSubtype.Critical) },
            { "CrossbowGold_BloodLightning", new WeaponTierTriple(7, 7, 7, SkillType.Crossbows, WeaponUtils.WeaponSubtype.Critical) },
            { "CrossbowGold_FrostFire", new WeaponTierTriple(7, 7, 7, SkillType.Crossbows, WeaponUtils.WeaponSubtype.Critical) },
            { "CrossbowGold_Soulblight_bal", new WeaponTierTriple(7, 7, 7, SkillType.Crossbows, WeaponUtils.WeaponSubtype.Critical) },

            { "BattleaxeGold", new WeaponTierTriple(7, 7, 7, SkillType.Axes, WeaponUtils.WeaponSubtype.Forceful) },
            { "BattleaxeGold_BloodLightning", new WeaponTierTriple(7, 7, 7, SkillType.Axes, WeaponUtils.WeaponSubtype.Forceful) },
            { "BattleaxeGold_FrostFire", new WeaponTierTriple(7, 7, 7, SkillType.Axes, WeaponUtils.WeaponSubtype.Forceful) },
            { "BattleaxeGold_Soulblight_bal", new WeaponTierTriple(7, 7, 7, SkillType.Axes, WeaponUtils.WeaponSubtype.Forceful) },

            { "AtgeirGold", new WeaponTierTriple(7, 7, 7, SkillType.Polearms, WeaponUtils.WeaponSubtype.Swift) },
            { "AtgeirGold_BloodLightning", new WeaponTierTriple(7, 7, 7, SkillType.Polearms, WeaponUtils.WeaponSubtype.Swift) },
            { "AtgeirGold_FrostFire", new WeaponTierTriple(7, 7, 7, SkillType.Polearms, WeaponUtils.WeaponSubtype.Swift) },
            { "AtgeirGold_Soulblight_bal", new WeaponTierTriple(7, 7, 7, SkillType.Polearms, WeaponUtils.WeaponSubtype.Swift) },

            { "MaceGold", new WeaponTierTriple(7, 7, 7, SkillType.Clubs, WeaponUtils.WeaponSubtype.Aggressive) },
            { "MaceGold_BloodLightning", new WeaponTierTriple(7, 7, 7, SkillType.Clubs, WeaponUtils.WeaponSubtype.Aggressive) },
            { "MaceGold_FrostFire", new WeaponTierTriple(7, 7, 7, SkillType.Clubs, WeaponUtils.WeaponSubtype.Aggressive) },
            { "MaceGold_Soulblight_bal", new WeaponTierTriple(7, 7, 7, SkillType.Clubs, WeaponUtils.WeaponSubtype.Aggressive) },

            { "KnifeGold", new WeaponTierTriple(7, 7, 7, SkillType.Knives, WeaponUtils.WeaponSubtype.Swift) },
            { "KnifeGold_BloodLightning", new WeaponTierTriple(7, 7, 7, SkillType.Knives, WeaponUtils.WeaponSubtype.Swift) },
            { "KnifeGold_FrostFire", new WeaponTierTriple(7, 7, 7, SkillType.Knives, WeaponUtils.WeaponSubtype.Swift) },
            { "KnifeGold_Soulblight_bal", new WeaponTierTriple(7, 7, 7, SkillType.Knives, WeaponUtils.WeaponSubtype.Swift) },

            { "SpearGold", new WeaponTierTriple(7, 7, 7, SkillType.Spears, WeaponUtils.WeaponSubtype.Defensive) },
            { "SpearGold_BloodLightning", new WeaponTierTriple(7, 7, 7, SkillType.Spears, WeaponUtils.WeaponSubtype.Defensive) },
            { "SpearGold_FrostFire", new WeaponTierTriple(7, 7, 7, SkillType.Spears, WeaponUtils.WeaponSubtype.Defensive) },
            { "SpearGold_Soulblight_bal", new WeaponTierTriple(7, 7, 7, SkillType.Spears, WeaponUtils.WeaponSubtype.Defensive) },

            { "SledgeGold", new WeaponTierTriple(7, 7, 7, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },
            { "SledgeGold_BloodLightning", new WeaponTierTriple(7, 7, 7, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },
            { "SledgeGold_FrostFire", new WeaponTierTriple(7, 7, 7, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },
            { "SledgeGold_Soulblight_bal", new WeaponTierTriple(7, 7, 7, SkillType.Clubs, WeaponUtils.WeaponSubtype.Forceful) },

            { "FistGold", new WeaponTierTriple(7, 7, 7, SkillType.Unarmed, WeaponUtils.WeaponSubtype.Swift) },
            { "FistGold_BloodLightning", new WeaponTierTriple(7, 7, 7, SkillType.Unarmed, WeaponUtils.WeaponSubtype.Swift) },
            { "FistGold_FrostFire", new WeaponTierTriple(7, 7, 7, SkillType.Unarmed, WeaponUtils.WeaponSubtype.Swift) },

            { "THSwordGold", new WeaponTierTriple(7, 7, 7, SkillType.Swords, WeaponUtils.WeaponSubtype.Forceful) },
            { "THSwordGold_BloodLightning", new WeaponTierTriple(7, 7, 7, SkillType.Swords, WeaponUtils.WeaponSubtype.Forceful) },
            { "THSwordGold_FrostFire", new WeaponTierTriple(7, 7, 7, SkillType.Swords, WeaponUtils.WeaponSubtype.Forceful) },

            { "FistGold_Soulblight_bal", new WeaponTierTriple(7, 7, 7, SkillType.Unarmed, WeaponUtils.WeaponSubtype.Swift) },
            { "THSwordGold_Soulblight_bal", new WeaponTierTriple(7, 7, 7, SkillType.Swords, WeaponUtils.WeaponSubtype.Forceful) },

            { "PickaxeVanadium_bal", new WeaponTierTriple(6, 6, 6, SkillType.Pickaxes, WeaponUtils.WeaponSubtype.None) },
            { "PickaxeAntler", new WeaponTierTriple(0, 0, 0, SkillType.Pickaxes, WeaponUtils.WeaponSubtype.None) },
            { "PickaxeBlackMetal", new WeaponTierTriple(4, 4, 4, SkillType.Pickaxes, WeaponUtils.WeaponSubtype.None) },
            { "PickaxeBronze", new WeaponTierTriple(2, 2, 2, SkillType.Pickaxes, WeaponUtils.WeaponSubtype.None) },
            { "PickaxeIron", new WeaponTierTriple(3, 3, 3, SkillType.Pickaxes, WeaponUtils.WeaponSubtype.None) },
            { "PickaxeStone", new WeaponTierTriple(1, 1, 1, SkillType.Pickaxes, WeaponUtils.WeaponSubtype.None) },

            { "Scythe", new WeaponTierTriple(0, 0, 0, SkillType.Polearms, WeaponUtils.WeaponSubtype.None) },

            { "BombBile", new WeaponTierTriple(1, 1, 1, SkillType.None, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BombBlob_Frost", new WeaponTierTriple(1, 1, 1, SkillType.None, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BombBlob_Lava", new WeaponTierTriple(1, 1, 1, SkillType.None, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BombBlob_Poison", new WeaponTierTriple(1, 1, 1, SkillType.None, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BombBlob_PoisonElite", new WeaponTierTriple(1, 1, 1, SkillType.None, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BombBlob_Tar", new WeaponTierTriple(1, 1, 1, SkillType.None, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BombLava", new WeaponTierTriple(1, 1, 1, SkillType.None, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BombOoze", new WeaponTierTriple(1, 1, 1, SkillType.None, WeaponUtils.WeaponSubtype.Aggressive) },
            { "BombSmoke", new WeaponTierTriple(1, 1, 1, SkillType.None, WeaponUtils.WeaponSubtype.Aggressive) }
        };
    }
}
