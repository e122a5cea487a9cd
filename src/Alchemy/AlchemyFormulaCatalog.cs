/*
 * Holds a fixed, in-memory table of alchemy formula definitions and lets callers look one up by
 * its id. Private factory helpers turn a short argument list per row into the long positional
 * AlchemyFormulaDefinition constructor call, filling the slots a group does not use with None, 0,
 * -1, empty strings or null, so the table reads as one row per formula. The Formulas array is
 * built once by the static initializer from those helpers, and CoreBalanceMinimum supplies
 * tier-based thresholds to the core and lingering rows. TryGet then scans that array for an exact
 * id match. Nothing in this class writes to the array after initialization.
 */
using System;

namespace Brivovel.Alchemy
{
    /// <summary>
    /// The helpers are static methods, not static fields, so the Formulas initializer can call them
    /// without depending on the order in which static fields are initialized.
    /// </summary>
    internal static class AlchemyFormulaCatalog
    {
        /// <summary>
        /// Wraps one reagent id and amount for a Special row. The amount goes through unchanged and
        /// nothing here checks it, so Need("Honey", 10) carries exactly 10, and a zero or negative
        /// amount would also be stored as written.
        /// </summary>
        private static AlchemyRequiredReagent Need(string id, int amount)
        {
            return new AlchemyRequiredReagent(id, amount);
        }

        /// <summary>
        /// Builds a single-essence row in the Core group. Essence e with minimum min fills the
        /// first essence slot, while the second essence and both affinity slots are None/0. The
        /// slot after the affinities gets CoreBalanceMinimum(t) and the next one gets 0. For
        /// example, Core(..., Minor, ..., Vitality, 8, 2) yields a Vitality minimum of 8, a first
        /// threshold of 6, a second threshold of 0 and a distinct count of 2.
        /// </summary>
        private static AlchemyFormulaDefinition Core(string id, AlchemyTier t, string output, string name, EssenceType e, int min, int distinct)
        {
            // Both descriptive string slots are empty and the reagent list is null; only Special
            // rows fill these. The constant 10 after the two -1 values differs from the value
            // every other helper puts there.
            return new AlchemyFormulaDefinition(id, AlchemyFormulaGroup.Core, t, output, name, "", "", e, min, EssenceType.None, 0, AffinityType.None, 0, AffinityType.None, 0, CoreBalanceMinimum(t), 0, -1, -1, 10, distinct, null);
        }

        /// <summary>
        /// Same layout as Core, but with two essences, each with its own minimum, and the constant
        /// 30 in place of 10. For example, the Medium rejuvenation row gets Vitality 14, Endurance
        /// 10, first threshold CoreBalanceMinimum(Medium) = 12 and distinct 4.
        /// </summary>
        private static AlchemyFormulaDefinition CorePair(string id, AlchemyTier t, string output, string name, EssenceType e1, EssenceType e2, int min1, int min2, int distinct)
        {
            return new AlchemyFormulaDefinition(id, AlchemyFormulaGroup.Core, t, output, name, "", "", e1, min1, e2, min2, AffinityType.None, 0, AffinityType.None, 0, CoreBalanceMinimum(t), 0, -1, -1, 30, distinct, null);
        }

        /// <summary>
        /// Maps a tier to a threshold that rises by 6 per step: Minor 6, Medium 12, Major 18. Only
        /// the Core, CorePair, Lingering and LingeringPair helpers call this. The single resistance
        /// rows pass 6, 12 and 18 as literals, so editing this method does not change them.
        /// </summary>
        private static int CoreBalanceMinimum(AlchemyTier tier)
        {
            switch (tier)
            {
                case AlchemyTier.Minor: return 6;
                case AlchemyTier.Medium: return 12;
                case AlchemyTier.Major: return 18;
                // Every other tier, AlchemyTier.None included, falls through to 0. A row built
                // with an unlisted tier therefore gets a zero threshold instead of an error.
                default: return 0;
            }
        }

        /// <summary>
        /// Matches Core except that the tier value moves one slot later: the first threshold slot
        /// is 0 and the second gets CoreBalanceMinimum(t). The constant is 40. The group is still
        /// AlchemyFormulaGroup.Core, so code that filters by group sees lingering and plain rows
        /// together; only the id, output, those two slots and the constant set them apart. For
        /// example, the Major lingering healing row has 0 and 18 in those slots.
        /// </summary>
        private static AlchemyFormulaDefinition Lingering(string id, AlchemyTier t, string output, string name, EssenceType e, int min, int distinct)
        {
            return new AlchemyFormulaDefinition(id, AlchemyFormulaGroup.Core, t, output, name, "", "", e, min, EssenceType.None, 0, AffinityType.None, 0, AffinityType.None, 0, 0, CoreBalanceMinimum(t), -1, -1, 40, distinct, null);
        }

        /// <summary>
        /// Two-essence version of Lingering, with the constant 50. For example, the Major lingering
        /// invigoration row has Endurance 20, Arcane 14, 0 in the first threshold slot and 18 in
        /// the second.
        /// </summary>
        private static AlchemyFormulaDefinition LingeringPair(string id, AlchemyTier t, string output, string name, EssenceType e1, EssenceType e2, int min1, int min2, int distinct)
        {
            return new AlchemyFormulaDefinition(id, AlchemyFormulaGroup.Core, t, output, name, "", "", e1, min1, e2, min2, AffinityType.None, 0, AffinityType.None, 0, 0, CoreBalanceMinimum(t), -1, -1, 50, distinct, null);
        }

        /// <summary>
        /// Builds a Resistance-group row driven by one affinity instead of an essence. Both essence
        /// slots are None/0. The caller's stab value goes straight into the first threshold slot,
        /// the one Core fills from CoreBalanceMinimum, and the second slot is 0. The constant is
        /// 20.
        /// </summary>
        private static AlchemyFormulaDefinition Resistance(string id, AlchemyTier t, string output, string name, AffinityType a, int min, int stab, int distinct)
        {
            // For example, Resistance(..., Fire, 16, 12, 3) yields a Fire minimum of 16, a first
            // threshold of 12 and a distinct count of 3.
            return new AlchemyFormulaDefinition(id, AlchemyFormulaGroup.Resistance, t, output, name, "", "", EssenceType.None, 0, EssenceType.None, 0, a, min, AffinityType.None, 0, stab, 0, -1, -1, 20, distinct, null);
        }

        /// <summary>
        /// Two-affinity version of Resistance, with the constant 35. In the table, the pair rows
        /// pass stab values of 14 at Medium and 22 at Major, so their thresholds do not follow the
        /// 6/12/18 step of the single rows.
        /// </summary>
        private static AlchemyFormulaDefinition ResistancePair(string id, AlchemyTier t, string output, string name, AffinityType a1, AffinityType a2, int min1, int min2, int stab, int distinct)
        {
            return new AlchemyFormulaDefinition(id, AlchemyFormulaGroup.Resistance, t, output, name, "", "", EssenceType.None, 0, EssenceType.None, 0, a1, min1, a2, min2, stab, 0, -1, -1, 35, distinct, null);
        }

        /// <summary>
        /// Builds an Oil-group row from one affinity. It differs from Resistance in where the
        /// caller's number lands: the first threshold slot is 0 and vol fills the second, the same
        /// slot Lingering uses. The constant 20 is shared with Resistance, so only the group value
        /// distinguishes these rows from resistance rows.
        /// </summary>
        private static AlchemyFormulaDefinition Oil(string id, AlchemyTier t, string output, string name, AffinityType a, int min, int vol, int distinct)
        {
            // For example, Oil(..., Frost, 16, 8, 3) yields a Frost minimum of 16, thresholds 0
            // and 8, and a distinct count of 3.
            return new AlchemyFormulaDefinition(id, AlchemyFormulaGroup.Oil, t, output, name, "", "", EssenceType.None, 0, EssenceType.None, 0, a, min, AffinityType.None, 0, 0, vol, -1, -1, 20, distinct, null);
        }

        /// <summary>
        /// Two-affinity version of Oil, with the constant 35, the same value ResistancePair uses.
        /// In the table, pair rows pass vol 10 at Medium and 14 at Major.
        /// </summary>
        private static AlchemyFormulaDefinition OilPair(string id, AlchemyTier t, string output, string name, AffinityType a1, AffinityType a2, int min1, int min2, int vol, int distinct)
        {
            return new AlchemyFormulaDefinition(id, AlchemyFormulaGroup.Oil, t, output, name, "", "", EssenceType.None, 0, EssenceType.None, 0, a1, min1, a2, min2, 0, vol, -1, -1, 35, distinct, null);
        }

        /// <summary>
        /// Builds a Tonic-group row with tier None and every essence and affinity slot empty, so
        /// all of its requirements come from the needs array. Unlike the other helpers, it fills
        /// both string slots: the id is repeated in the first and baseId goes in the second. The
        /// constant is 100 and the needs array is stored as the last argument.
        /// </summary>
        private static AlchemyFormulaDefinition Special(string id, string baseId, string output, string name, params AlchemyRequiredReagent[] needs)
        {
            // The distinct count follows the length of the reagent list but never drops below 1. A
            // null list gives 1, an empty array gives Math.Max(1, 0) = 1, and three needs give 3.
            // It counts array entries, so two Need calls with the same reagent id would count as
            // 2.
            int d = needs != null ? Math.Max(1, needs.Length) : 1;
            // Because needs is a params array, callers may pass Need values directly or wrap them
            // in new[] as the table does; both reach this call as one array.
            return new AlchemyFormulaDefinition(id, AlchemyFormulaGroup.Tonic, AlchemyTier.None, output, name, id, baseId, EssenceType.None, 0, EssenceType.None, 0, AffinityType.None, 0, AffinityType.None, 0, 0, 0, -1, -1, 100, d, needs);
        }

        /// <summary>
        /// Rows are grouped in this order: core, lingering, single and paired resistance, single
        /// and paired oil, then special rows. Within the generated groups, single-element minimums
        /// run 8/16/24 with distinct counts 2/3/4 from Minor to Major. The core and lingering pairs
        /// need 14+10 at Medium and 20+14 at Major, with distinct counts 4 and 5. The resistance
        /// and oil pairs need 12+10 and 20+16. At both Medium and Major, the pair rows cover all
        /// ten two-way combinations of Fire, Frost, Poison, Lightning and Spirit. Special rows name
        /// one of three base ids. Each id must stay unique, because TryGet returns the first match.
        /// </summary>
        internal static readonly AlchemyFormulaDefinition[] Formulas = new AlchemyFormulaDefinition[]
        {
            Core("core_healing_minor",       AlchemyTier.Minor,  "MeadBaseHealingMinor_bal",        "Prepared Minor Healing",       EssenceType.Vitality,  8,  2),
            Core("core_stamina_minor",       AlchemyTier.Minor,  "MeadBaseStaminaMinor_bal",        "Prepared Minor Stamina",       EssenceType.Endurance, 8,  2),
            Core("core_eitr_minor",          AlchemyTier.Minor,  "MeadBaseEitrMinor_bal",           "Prepared Minor Eitr",          EssenceType.Arcane,    8,  2),
            CorePair("core_rejuvenation_medium",  AlchemyTier.Medium, "MeadBaseRejuvenationMedium_bal",  "Prepared Medium Rejuvenation",  EssenceType.Vitality,  EssenceType.Endurance, 14, 10, 4),
            CorePair("core_revitalization_medium",AlchemyTier.Medium, "MeadBaseRevitalizationMedium_bal","Prepared Medium Revitalization", EssenceType.Vitality,  EssenceType.Arcane,    14, 10, 4),
            CorePair("core_invigoration_medium",  AlchemyTier.Medium, "MeadBaseInvigorationMedium_bal",  "Prepared Medium Invigoration",  EssenceType.Endurance, EssenceType.Arcane,    14, 10, 4),
            Core("core_healing_medium",      AlchemyTier.Medium, "MeadBaseHealingMedium_bal",       "Prepared Medium Healing",      EssenceType.Vitality,  16, 3),
            Core("core_stamina_medium",      AlchemyTier.Medium, "MeadBaseStaminaMedium_bal",       "Prepared Medium Stamina",      EssenceType.Endurance, 16, 3),
            Core("core_eitr_medium",         AlchemyTier.Medium, "MeadBaseEitrMedium_bal",          "Prepared Medium Eitr",         EssenceType.Arcane,    16, 3),
            CorePair("core_rejuvenation_major",   AlchemyTier.Major,  "MeadBaseRejuvenationMajor_bal",    "Prepared Major Rejuvenation",   EssenceType.Vitality,  EssenceType.Endurance, 20, 14, 5),
            CorePair("core_revitalization_major", AlchemyTier.Major,  "MeadBaseRevitalizationMajor_bal",  "Prepared Major Revitalization", EssenceType.Vitality,  EssenceType.Arcane,    20, 14, 5),
            CorePair("core_invigoration_major",   AlchemyTier.Major,  "MeadBaseInvigorationMajor_bal",    "Prepared Major Invigoration",   EssenceType.Endurance, EssenceType.Arcane,    20, 14, 5),
            Core("core_healing_major",       AlchemyTier.Major,  "MeadBaseHealingMajor_bal",        "Prepared Major Healing",       EssenceType.Vitality,  24, 4),
            Core("core_stamina_major",       AlchemyTier.Major,  "MeadBaseStaminaMajor_bal",        "Prepared Major Stamina",       EssenceType.Endurance, 24, 4),
            Core("core_eitr_major",          AlchemyTier.Major,  "MeadBaseEitrMajor_bal",           "Prepared Major Eitr",          EssenceType.Arcane,    24, 4),
            Lingering("core_lingering_healing_minor",  AlchemyTier.Minor,  "MeadBaseLingeringHealingMinor_bal",  "Prepared Minor Lingering Healing",  EssenceType.Vitality,  8,  2),
            Lingering("core_lingering_stamina_minor",  AlchemyTier.Minor,  "MeadBaseLingeringStaminaMinor_bal",  "Prepared Minor Lingering Stamina",  EssenceType.Endurance, 8,  2),
            Lingering("core_lingering_eitr_minor",     AlchemyTier.Minor,  "MeadBaseLingeringEitrMinor_bal",     "Prepared Minor Lingering Eitr",     EssenceType.Arcane,    8,  2),
            Lingering("core_lingering_healing_medium", AlchemyTier.Medium, "MeadBaseLingeringHealingMedium_bal", "Prepared Medium Lingering Healing", EssenceType.Vitality,  16, 3),
            Lingering("core_lingering_stamina_medium", AlchemyTier.Medium, "MeadBaseLingeringStaminaMedium_bal", "Prepared Medium Lingering Stamina", EssenceType.Endurance, 16, 3),
            Lingering("core_lingering_eitr_medium",    AlchemyTier.Medium, "MeadBaseLingeringEitrMedium_bal",    "Prepared Medium Lingering Eitr",    EssenceType.Arcane,    16, 3),
            LingeringPair("core_lingering_rejuvenation_medium", AlchemyTier.Medium, "MeadBaseLingeringRejuvenationMedium_bal", "Prepared Medium Lingering Rejuvenation", EssenceType.Vitality,  EssenceType.Endurance, 14, 10, 4),
            LingeringPair("core_lingering_revitalization_medium", AlchemyTier.Medium, "MeadBaseLingeringRevitalizationMedium_bal", "Prepared Medium Lingering Revitalization", EssenceType.Vitality,  EssenceType.Arcane,    14, 10, 4),
            LingeringPair("core_lingering_invigoration_medium", AlchemyTier.Medium, "MeadBaseLingeringInvigorationMedium_bal", "Prepared Medium Lingering Invigoration", EssenceType.Endurance, EssenceType.Arcane,    14, 10, 4),
            Lingering("core_lingering_healing_major",  AlchemyTier.Major,  "MeadBaseLingeringHealingMajor_bal",  "Prepared Major Lingering Healing",  EssenceType.Vitality,  24, 4),
            Lingering("core_lingering_stamina_major",  AlchemyTier.Major,  "MeadBaseLingeringStaminaMajor_bal",  "Prepared Major Lingering Stamina",  EssenceType.Endurance, 24, 4),
            Lingering("core_lingering_eitr_major",     AlchemyTier.Major,  "MeadBaseLingeringEitrMajor_bal",     "Prepared Major Lingering Eitr",     EssenceType.Arcane,    24, 4),
            LingeringPair("core_lingering_rejuvenation_major", AlchemyTier.Major, "MeadBaseLingeringRejuvenationMajor_bal", "Prepared Major Lingering Rejuvenation", EssenceType.Vitality,  EssenceType.Endurance, 20, 14, 5),
            LingeringPair("core_lingering_revitalization_major", AlchemyTier.Major, "MeadBaseLingeringRevitalizationMajor_bal", "Prepared Major Lingering Revitalization", EssenceType.Vitality,  EssenceType.Arcane,    20, 14, 5),
            LingeringPair("core_lingering_invigoration_major", AlchemyTier.Major, "MeadBaseLingeringInvigorationMajor_bal", "Prepared Major Lingering Invigoration", EssenceType.Endurance, EssenceType.Arcane,    20, 14, 5),
            Resistance("resist_fire_minor",      AlchemyTier.Minor,  "MeadBaseFireResistMinor_bal",        "Prepared Minor Fire Resistance",        AffinityType.Fire,      8,  6,  2),
            Resistance("resist_frost_minor",     AlchemyTier.Minor,  "MeadBaseFrostResistMinor_bal",       "Prepared Minor Frost Resistance",       AffinityType.Frost,     8,  6,  2),
            Resistance("resist_poison_minor",    AlchemyTier.Minor,  "MeadBasePoisonResistMinor_bal",      "Prepared Minor Poison Resistance",      AffinityType.Poison,    8,  6,  2),
            Resistance("resist_lightning_minor", AlchemyTier.Minor,  "MeadBaseLightingResistMinor_bal",    "Prepared Minor Lightning Resistance",   AffinityType.Lightning, 8,  6,  2),
            Resistance("resist_spirit_minor",    AlchemyTier.Minor,  "MeadBaseSpiritResistMinor_bal",      "Prepared Minor Spirit Resistance",      AffinityType.Spirit,    8,  6,  2),
            Resistance("resist_fire_medium",     AlchemyTier.Medium, "MeadBaseFireResistMedium_bal",       "Prepared Medium Fire Resistance",       AffinityType.Fire,      16, 12, 3),
            Resistance("resist_frost_medium",    AlchemyTier.Medium, "MeadBaseFrostResistMedium_bal",      "Prepared Medium Frost Resistance",      AffinityType.Frost,     16, 12, 3),
            Resistance("resist_poison_medium",   AlchemyTier.Medium, "MeadBasePoisonResistMedium_bal",     "Prepared Medium Poison Resistance",     AffinityType.Poison,    16, 12, 3),
            Resistance("resist_lightning_medium",AlchemyTier.Medium, "MeadBaseLightingResistMedium_bal",   "Prepared Medium Lightning Resistance",  AffinityType.Lightning, 16, 12, 3),
            Resistance("resist_spirit_medium",   AlchemyTier.Medium, "MeadBaseSpiritResistMedium_bal",     "Prepared Medium Spirit Resistance",     AffinityType.Spirit,    16, 12, 3),
            Resistance("resist_fire_major",      AlchemyTier.Major,  "MeadBaseFireResistMajor_bal",        "Prepared Major Fire Resistance",        AffinityType.Fire,      24, 18, 4),
            Resistance("resist_frost_major",     AlchemyTier.Major,  "MeadBaseFrostResistMajor_bal",       "Prepared Major Frost Resistance",       AffinityType.Frost,     24, 18, 4),
            Resistance("resist_poison_major",    AlchemyTier.Major,  "MeadBasePoisonResistMajor_bal",      "Prepared Major Poison Resistance",      AffinityType.Poison,    24, 18, 4),
            Resistance("resist_lightning_major", AlchemyTier.Major,  "MeadBaseLightingResistMajor_bal",    "Prepared Major Lightning Resistance",   AffinityType.Lightning, 24, 18, 4),
            Resistance("resist_spirit_major",    AlchemyTier.Major,  "MeadBaseSpiritResistMajor_bal",      "Prepared Major Spirit Resistance",      AffinityType.Spirit,    24, 18, 4),
            ResistancePair("resist_fire_frost_medium",     AlchemyTier.Medium, "MeadBaseFireFrostResistMedium_bal",     "Prepared Medium Fire + Frost Resistance",     AffinityType.Fire,      AffinityType.Frost,     12, 10, 14, 4),
            ResistancePair("resist_fire_poison_medium",    AlchemyTier.Medium, "MeadBaseFirePoisonResistMedium_bal",    "Prepared Medium Fire + Poison Resistance",    AffinityType.Fire,      AffinityType.Poison,    12, 10, 14, 4),
            ResistancePair("resist_fire_lightning_medium", AlchemyTier.Medium, "MeadBaseFireThunderResistMedium_bal",   "Prepared Medium Fire + Lightning Resistance", AffinityType.Fire,      AffinityType.Lightning, 12, 10, 14, 4),
            ResistancePair("resist_fire_spirit_medium",    AlchemyTier.Medium, "MeadBaseFireSpiritResistMedium_bal",    "Prepared Medium Fire + Spirit Resistance",    AffinityType.Fire,      AffinityType.Spirit,    12, 10, 14, 4),
            ResistancePair("resist_frost_poison_medium",   AlchemyTier.Medium, "MeadBaseFrostPoisonResistMedium_bal",   "Prepared Medium Frost + Poison Resistance",   AffinityType.Frost,     AffinityType.Poison,    12, 10, 14, 4),
            ResistancePair("resist_frost_lightning_medium",AlchemyTier.Medium, "MeadBaseFrostThunderResistMedium_bal",  "Prepared Medium Frost + Lightning Resistance",AffinityType.Frost,      AffinityType.Lightning, 12, 10, 14, 4),
            ResistancePair("resist_frost_spirit_medium",   AlchemyTier.Medium, "MeadBaseFrostSpiritResistMedium_bal",   "Prepared Medium Frost + Spirit Resistance",   AffinityType.Frost,     AffinityType.Spirit,    12, 10, 14, 4),
            ResistancePair("resist_poison_lightning_medium",AlchemyTier.Medium,"MeadBasePoisonThunderResistMedium_bal", "Prepared Medium Poison + Lightning Resistance",AffinityType.Poison,   AffinityType.Lightning, 12, 10, 14, 4),
            ResistancePair("resist_poison_spirit_medium",  AlchemyTier.Medium, "MeadBasePoisonSpiritResistMedium_bal",  "Prepared Medium Poison + Spirit Resistance",  AffinityType.Poison,    AffinityType.Spirit,    12, 10, 14, 4),
            ResistancePair("resist_lightning_spirit_medium",AlchemyTier.Medium,"MeadBaseThunderSpiritResistMedium_bal", "Prepared Medium Lightning + Spirit Resistance",AffinityType.Lightning, AffinityType.Spirit,    12, 10, 14, 4),
            ResistancePair("resist_fire_frost_major",      AlchemyTier.Major,  "MeadBaseFireFrostResistMajor_bal",      "Prepared Major Fire + Frost Resistance",      AffinityType.Fire,      AffinityType.Frost,     20, 16, 22, 5),
            ResistancePair("resist_fire_poison_major",     AlchemyTier.Major,  "MeadBaseFirePoisonResistMajor_bal",     "Prepared Major Fire + Poison Resistance",     AffinityType.Fire,      AffinityType.Poison,    20, 16, 22, 5),
            ResistancePair("resist_fire_lightning_major",  AlchemyTier.Major,  "MeadBaseFireThunderResistMajor_bal",    "Prepared Major Fire + Lightning Resistance",  AffinityType.Fire,      AffinityType.Lightning, 20, 16, 22, 5),
            ResistancePair("resist_fire_spirit_major",     AlchemyTier.Major,  "MeadBaseFireSpiritResistMajor_bal",     "Prepared Major Fire + Spirit Resistance",     AffinityType.Fire,      AffinityType.Spirit,    20, 16, 22, 5),
            ResistancePair("resist_frost_poison_major",    AlchemyTier.Major,  "MeadBaseFrostPoisonResistMajor_bal",    "Prepared Major Frost + Poison Resistance",    AffinityType.Frost,     AffinityType.Poison,    20, 16, 22, 5),
            ResistancePair("resist_frost_lightning_major", AlchemyTier.Major,  "MeadBaseFrostThunderResistMajor_bal",   "Prepared Major Frost + Lightning Resistance", AffinityType.Frost,     AffinityType.Lightning, 20, 16, 22, 5),
            ResistancePair("resist_frost_spirit_major",    AlchemyTier.Major,  "MeadBaseFrostSpiritResistMajor_bal",    "Prepared Major Frost + Spirit Resistance",    AffinityType.Frost,     AffinityType.Spirit,    20, 16, 22, 5),
            ResistancePair("resist_poison_lightning_major",AlchemyTier.Major,  "MeadBasePoisonThunderResistMajor_bal",  "Prepared Major Poison + Lightning Resistance",AffinityType.Poison,    AffinityType.Lightning, 20, 16, 22, 5),
            ResistancePair("resist_poison_spirit_major",   AlchemyTier.Major,  "MeadBasePoisonSpiritResistMajor_bal",   "Prepared Major Poison + Spirit Resistance",   AffinityType.Poison,    AffinityType.Spirit,    20, 16, 22, 5),
            ResistancePair("resist_lightning_spirit_major",AlchemyTier.Major,  "MeadBaseThunderSpiritResistMajor_bal",  "Prepared Major Lightning + Spirit Resistance",AffinityType.Lightning, AffinityType.Spirit,    20, 16, 22, 5),
            Oil("oil_fire_weak",      AlchemyTier.Minor,  "OilBaseFireWeak_bal",          "Prepared Weak Fire Oil",       AffinityType.Fire,      8,  4, 2),
            Oil("oil_frost_weak",     AlchemyTier.Minor,  "OilBaseFrostWeak_bal",         "Prepared Weak Frost Oil",      AffinityType.Frost,     8,  4, 2),
            Oil("oil_poison_weak",    AlchemyTier.Minor,  "OilBasePoisonWeak_bal",        "Prepared Weak Poison Oil",     AffinityType.Poison,    8,  4, 2),
            Oil("oil_lightning_weak", AlchemyTier.Minor,  "OilBaseThunderWeak_bal",       "Prepared Weak Lightning Oil",  AffinityType.Lightning, 8,  4, 2),
            Oil("oil_spirit_weak",    AlchemyTier.Minor,  "OilBaseSpiritWeak_bal",        "Prepared Weak Spirit Oil",     AffinityType.Spirit,    8,  4, 2),
            Oil("oil_fire_standard",  AlchemyTier.Medium, "OilBaseFireStandard_bal",      "Prepared Fire Oil",            AffinityType.Fire,      16, 8, 3),
            Oil("oil_frost_standard", AlchemyTier.Medium, "OilBaseFrostStandard_bal",     "Prepared Frost Oil",           AffinityType.Frost,     16, 8, 3),
            Oil("oil_poison_standard",AlchemyTier.Medium, "OilBasePoisonStandard_bal",    "Prepared Poison Oil",          AffinityType.Poison,    16, 8, 3),
            Oil("oil_lightning_standard",AlchemyTier.Medium,"OilBaseThunderStandard_bal", "Prepared Lightning Oil",       AffinityType.Lightning, 16, 8, 3),
            Oil("oil_spirit_standard", AlchemyTier.Medium, "OilBaseSpiritStandard_bal",   "Prepared Spirit Oil",          AffinityType.Spirit,    16, 8, 3),
            Oil("oil_fire_strong",    AlchemyTier.Major,  "OilBaseFireStrong_bal",        "Prepared Strong Fire Oil",     AffinityType.Fire,      24, 12, 4),
            Oil("oil_frost_strong",   AlchemyTier.Major,  "OilBaseFrostStrong_bal",       "Prepared Strong Frost Oil",    AffinityType.Frost,     24, 12, 4),
            Oil("oil_poison_strong",  AlchemyTier.Major,  "OilBasePoisonStrong_bal",      "Prepared Strong Poison Oil",   AffinityType.Poison,    24, 12, 4),
            Oil("oil_lightning_strong",AlchemyTier.Major, "OilBaseThunderStrong_bal",     "Prepared Strong Lightning Oil",AffinityType.Lightning, 24, 12, 4),
            Oil("oil_spirit_strong",  AlchemyTier.Major,  "OilBaseSpiritStrong_bal",      "Prepared Strong Spirit Oil",   AffinityType.Spirit,    24, 12, 4),
            OilPair("oil_fire_frost_standard",      AlchemyTier.Medium, "OilBaseFireFrostStandard_bal",      "Prepared Fire + Frost Oil",           AffinityType.Fire,      AffinityType.Frost,     12, 10, 10, 4),
            OilPair("oil_fire_poison_standard",     AlchemyTier.Medium, "OilBaseFirePoisonStandard_bal",     "Prepared Fire + Poison Oil",           AffinityType.Fire,      AffinityType.Poison,    12, 10, 10, 4),
            OilPair("oil_fire_lightning_standard",  AlchemyTier.Medium, "OilBaseFireThunderStandard_bal",    "Prepared Fire + Lightning Oil",        AffinityType.Fire,      AffinityType.Lightning, 12, 10, 10, 4),
            OilPair("oil_fire_spirit_standard",     AlchemyTier.Medium, "OilBaseFireSpiritStandard_bal",     "Prepared Fire + Spirit Oil",           AffinityType.Fire,      AffinityType.Spirit,    12, 10, 10, 4),
            OilPair("oil_frost_poison_standard",    AlchemyTier.Medium, "OilBaseFrostPoisonStandard_bal",    "Prepared Frost + Poison Oil",          AffinityType.Frost,     AffinityType.Poison,    12, 10, 10, 4),
            OilPair("oil_frost_lightning_standard", AlchemyTier.Medium, "OilBaseFrostThunderStandard_bal",   "Prepared Frost + Lightning Oil",       AffinityType.Frost,     AffinityType.Lightning, 12, 10, 10, 4),
            OilPair("oil_frost_spirit_standard",    AlchemyTier.Medium, "OilBaseFrostSpiritStandard_bal",    "Prepared Frost + Spirit Oil",         AffinityType.Frost,     AffinityType.Spirit,    12, 10, 10, 4),
            OilPair("oil_poison_lightning_standard",AlchemyTier.Medium, "OilBasePoisonThunderStandard_bal",  "Prepared Poison + Lightning Oil",    AffinityType.Poison,    AffinityType.Lightning, 12, 10, 10, 4),
            OilPair("oil_poison_spirit_standard",   AlchemyTier.Medium, "OilBasePoisonSpiritStandard_bal",   "Prepared Poison + Spirit Oil",        AffinityType.Poison,    AffinityType.Spirit,    12, 10, 10, 4),
            OilPair("oil_lightning_spirit_standard",AlchemyTier.Medium, "OilBaseThunderSpiritStandard_bal",  "Prepared Lightning + Spirit Oil",     AffinityType.Lightning, AffinityType.Spirit,    12, 10, 10, 4),
            OilPair("oil_fire_frost_strong",       AlchemyTier.Major,  "OilBaseFireFrostStrong_bal",        "Prepared Strong Fire + Frost Oil",     AffinityType.Fire,      AffinityType.Frost,     20, 16, 14, 5),
            OilPair("oil_fire_poison_strong",      AlchemyTier.Major,  "OilBaseFirePoisonStrong_bal",       "Prepared Strong Fire + Poison Oil",   AffinityType.Fire,      AffinityType.Poison,    20, 16, 14, 5),
            OilPair("oil_fire_lightning_strong",   AlchemyTier.Major,  "OilBaseFireThunderStrong_bal",      "Prepared Strong Fire + Lightning Oil", AffinityType.Fire,      AffinityType.Lightning, 20, 16, 14, 5),
            OilPair("oil_fire_spirit_strong",      AlchemyTier.Major,  "OilBaseFireSpiritStrong_bal",       "Prepared Strong Fire + Spirit Oil",  AffinityType.Fire,      AffinityType.Spirit,    20, 16, 14, 5),
            OilPair("oil_frost_poison_strong",     AlchemyTier.Major,  "OilBaseFrostPoisonStrong_bal",      "Prepared Strong Frost + Poison Oil",  AffinityType.Frost,     AffinityType.Poison,    20, 16, 14, 5),
            OilPair("oil_frost_lightning_strong",  AlchemyTier.Major,  "OilBaseFrostThunderStrong_bal",     "Prepared Strong Frost + Lightning Oil",AffinityType.Frost,     AffinityType.Lightning, 20, 16, 14, 5),
            OilPair("oil_frost_spirit_strong",     AlchemyTier.Major,  "OilBaseFrostSpiritStrong_bal",      "Prepared Strong Frost + Spirit Oil",  AffinityType.Frost,     AffinityType.Spirit,    20, 16, 14, 5),
            OilPair("oil_poison_lightning_strong", AlchemyTier.Major,  "OilBasePoisonThunderStrong_bal",   "Prepared Strong Poison + Lightning Oil",AffinityType.Poison,AffinityType.Lightning, 20, 16, 14, 5),
            OilPair("oil_poison_spirit_strong",    AlchemyTier.Major,  "OilBasePoisonSpiritStrong_bal",     "Prepared Strong Poison + Spirit Oil",  AffinityType.Poison,    AffinityType.Spirit,    20, 16, 14, 5),
            OilPair("oil_lightning_spirit_strong", AlchemyTier.Major,  "OilBaseThunderSpiritStrong_bal",    "Prepared Strong Lightning + Spirit Oil",AffinityType.Lightning,AffinityType.Spirit, 20, 16, 14, 5),
            Special("vanilla_ratatosk", "MeadBase_Tonic_bal", "MeadBaseHasty", "Prepared Tonic of Ratatosk", new[] { Need("Honey", 10), Need("Blueberries", 10) }),
            Special("vanilla_troll_endurance", "MeadBase_Tonic_bal", "MeadBaseStrength", "Prepared Troll Endurance", new[] { Need("Honey", 10) }),
            Special("vanilla_vananidir", "MeadBase_Tonic_bal", "MeadBaseSwimmer", "Prepared Vananidir", new[] { Need("Dandelion", 10) }),
            Special("vanilla_animal_whispers", "MeadBase_Tonic_bal", "MeadBaseTamer", "Prepared Animal Whispers", new[] { Need("Onion", 5), Need("Carrot", 10) }),
            Special("vanilla_antisting", "MeadBase_Tonic_bal", "MeadBaseBugRepellent", "Prepared Anti-Sting", new[] { Need("Cloudberry", 10) }),
            Special("vanilla_berserkir", "MeadBase_Tonic_bal", "MeadBaseBzerker", "Prepared Berserkir Mead", new[] { Need("Mushroom", 10), Need("MushroomYellow", 10) }),
            Special("tonic_blade_ward", "MeadBase_Tonic_bal", "MeadBaseBladeWard_bal", "Prepared Blade Ward Tonic", new[] { Need("Root", 2), Need("Thistle", 2) }),
            Special("tonic_sky_fall", "MeadBase_Tonic_bal", "MeadBaseSkyFall_bal", "Prepared Sky Fall Tonic", new[] { Need("Wisp", 1), Need("Feathers", 6), Need("Cloudberry", 2) }),
            Special("tonic_stone_skin", "MeadBase_Tonic_bal", "MeadBaseStoneSkin_bal", "Prepared Stone Skin Tonic", new[] { Need("Obsidian", 2), Need("Crystal", 1) }),
            Special("tonic_stealth", "MeadBase_Tonic_bal", "MeadBaseStealth_bal", "Prepared Stealth Tonic", new[] { Need("Ooze", 2), Need("MushroomBlue", 2) }),
            Special("boss_eikthyr", "MeadBase_Draught_bal", "MeadBaseElixirEikthyr_bal", "Prepared Eikthyr Draught", new[] { Need("Dandelion", 5), Need("SpiritDust_bal", 5) }),
            Special("boss_elder", "MeadBase_Draught_bal", "MeadBaseElixirElder_bal", "Prepared Elder Draught", new[] { Need("GreydwarfEye", 5), Need("SpiritDust_bal", 5) }),
            Special("boss_bonemass", "MeadBase_Draught_bal", "MeadBaseElixirBonemass_bal", "Prepared Bonemass Draught", new[] { Need("Guck", 3), Need("SpiritDust_bal", 5) }),
            Special("boss_moder", "MeadBase_Draught_bal", "MeadBaseElixirModer_bal", "Prepared Moder Draught", new[] { Need("FreezeGland", 3), Need("SpiritDust_bal", 5) }),
            Special("boss_yagluth", "MeadBase_Draught_bal", "MeadBaseElixirGoblinKing_bal", "Prepared Yagluth Draught", new[] { Need("Cloudberry", 5), Need("SpiritDust_bal", 5) }),
            Special("boss_queen", "MeadBase_Draught_bal", "MeadBaseElixirQueen_bal", "Prepared Queen Draught", new[] { Need("Mandible", 3), Need("SpiritDust_bal", 5) }),
            Special("boss_fader", "MeadBase_Draught_bal", "MeadBaseElixirFader_bal", "Prepared Fader Draught", new[] { Need("SulfurStone", 5), Need("SpiritDust_bal", 5) }),
            Special("flask_agility", "MeadBase_Flask_bal", "FlaskBase_Agility_bal", "Prepared Agility Flask", new[] { Need("Mint_bal", 3), Need("Feathers", 4) }),
            Special("flask_vigor", "MeadBase_Flask_bal", "FlaskBase_Vigor_bal", "Prepared Vigor Flask", new[] { Need("Bloodfruit_bal", 3), Need("Yarrow_bal", 2) }),
            Special("flask_wisdom", "MeadBase_Flask_bal", "FlaskBase_Wisdom_bal", "Prepared Wisdom Flask", new[] { Need("Sage_bal", 3), Need("Mugwort_bal", 2) }),
            Special("flask_strength", "MeadBase_Flask_bal", "FlaskBase_Strength_bal", "Prepared Strength Flask", new[] { Need("MushroomBzerker", 2), Need("CuredSquirrelHamstring", 2) }),
            Special("flask_intellect", "MeadBase_Flask_bal", "FlaskBase_Intelect_bal", "Prepared Intellect Flask", new[] { Need("Lavender_bal", 3), Need("Wisp", 1) })
        };

        /// <summary>
        /// Looks up a formula by a linear scan of Formulas, so cost grows with the table size. The
        /// comparison is ordinal and case-sensitive. It returns true with the first matching row,
        /// or false with formula set to null.
        /// </summary>
        internal static bool TryGet(string id, out AlchemyFormulaDefinition formula)
        {
            // Set before any check so that every false return, including the guard below, leaves
            // the out value null.
            formula = null;
            // A null or empty id can never match a row and returns false without scanning.
            if (string.IsNullOrEmpty(id)) return false;
            for (int i = 0; i < Formulas.Length; i++)
            {
                AlchemyFormulaDefinition f = Formulas[i];
                // Null entries are skipped rather than dereferenced. With ordinal comparison,
                // "Core_healing_minor" does not match "core_healing_minor". Returning on the first
                // hit means a duplicate id later in the table would never be reached.
                if (f != null && string.Equals(f.Id, id, StringComparison.Ordinal)) { formula = f; return true; }
            }
            // Reached only when no row matched; formula is still the null assigned at the start.
            return false;
        }
    }
}
