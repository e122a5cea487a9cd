/*
 * Lists fermenting conversions for two stations, fermenter and AgingBarrel_bal, both under the
 * Fermenter kind, as ProductionConversionRoute rows that turn a base prefab into a finished one.
 * Each row passes only an output amount, so process time falls to the constructor default of 0 and
 * fuel cost to 1. The fermenter's potion rows come first and the AgingBarrel_bal resistance rows
 * second. A final fermenter block of cheeses and drinks then sets requireExactPrefabs, so the
 * fermenter's rows are split across two places in the array.
 */
namespace Brivovel.Building
{
    /// <summary>
    /// Like the cooking table, it holds nothing but Routes, built once during static initialization
    /// of the class. The two tables share the route type and differ only in their rows and kind.
    /// </summary>
    internal static class FermenterConversions
    {
        /// <summary>
        /// The fifth argument becomes OutputAmount: MeadBaseHealingMinor_bal maps to
        /// MinorHealthPotion_bal with 5, AcidSludgeBase_bal gets 3, and the cheese and Surstromming
        /// rows get 2. A value below 1 would be raised to 1 by the constructor. The 30 fermenter
        /// potion rows give each base a plain and a Lingering form, with Rejuvenation,
        /// Revitalization and Invigoration having no Minor tier. The 36 AgingBarrel_bal rows cover
        /// five single resistances in three tiers, the acid sludge row, and ten two-resistance
        /// pairs in Medium and Major.
        /// </summary>
        internal static readonly ProductionConversionRoute[] Routes =
        {
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseHealingMinor_bal", "MinorHealthPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseHealingMedium_bal", "MediumHealthPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseHealingMajor_bal", "MajorHealthPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseStaminaMinor_bal", "MinorStaminaPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseStaminaMedium_bal", "MediumStaminaPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseStaminaMajor_bal", "MajorStaminaPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseEitrMinor_bal", "MinorEitrPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseEitrMedium_bal", "MediumEitrPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseEitrMajor_bal", "MajorEitrPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseRejuvenationMedium_bal", "MediumRejuvenationPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseRejuvenationMajor_bal", "MajorRejuvenationPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseRevitalizationMedium_bal", "MediumRevitalizePotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseRevitalizationMajor_bal", "MajorRevitalizePotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseInvigorationMedium_bal", "MediumInvigorationPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseInvigorationMajor_bal", "MajorInvigorationPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringHealingMinor_bal", "MinorLingeringHealthPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringHealingMedium_bal", "MediumLingeringHealthPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringHealingMajor_bal", "MajorLingeringHealthPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringStaminaMinor_bal", "MinorLingeringStaminaPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringStaminaMedium_bal", "MediumLingeringStaminaPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringStaminaMajor_bal", "MajorLingeringStaminaPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringEitrMinor_bal", "MinorLingeringEitrPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringEitrMedium_bal", "MediumLingeringEitrPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringEitrMajor_bal", "MajorLingeringEitrPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringRejuvenationMedium_bal", "MediumLingeringRejuvenationPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringRejuvenationMajor_bal", "MajorLingeringRejuvenationPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringRevitalizationMedium_bal", "MediumLingeringRevitalizePotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringRevitalizationMajor_bal", "MajorLingeringRevitalizePotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringInvigorationMedium_bal", "MediumLingeringInvigorationPotion_bal", 5),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseLingeringInvigorationMajor_bal", "MajorLingeringInvigorationPotion_bal", 5),

            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "AcidSludgeBase_bal", "AcidSludge_bal", 3),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFireResistMinor_bal", "MinorFirePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFireResistMedium_bal", "MediumFirePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFireResistMajor_bal", "MajorFirePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFrostResistMinor_bal", "MinorFrostPotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFrostResistMedium_bal", "MediumFrostPotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFrostResistMajor_bal", "MajorFrostPotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBasePoisonResistMinor_bal", "MinorPoisonPotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBasePoisonResistMedium_bal", "MediumPoisonPotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBasePoisonResistMajor_bal", "MajorPoisonPotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseLightingResistMinor_bal", "MinorThunderPotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseLightingResistMedium_bal", "MediumThunderPotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseLightingResistMajor_bal", "MajorThunderPotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseSpiritResistMinor_bal", "MinorSpiritPotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseSpiritResistMedium_bal", "MediumSpiritPotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseSpiritResistMajor_bal", "MajorSpiritPotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFireFrostResistMedium_bal", "MediumFireFrostResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFirePoisonResistMedium_bal", "MediumFirePoisonResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFireThunderResistMedium_bal", "MediumFireThunderResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFireSpiritResistMedium_bal", "MediumFireSpiritResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFrostPoisonResistMedium_bal", "MediumFrostPoisonResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFrostThunderResistMedium_bal", "MediumFrostThunderResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFrostSpiritResistMedium_bal", "MediumFrostSpiritResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBasePoisonThunderResistMedium_bal", "MediumPoisonThunderResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBasePoisonSpiritResistMedium_bal", "MediumPoisonSpiritResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseThunderSpiritResistMedium_bal", "MediumThunderSpiritResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFireFrostResistMajor_bal", "MajorFireFrostResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFirePoisonResistMajor_bal", "MajorFirePoisonResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFireThunderResistMajor_bal", "MajorFireThunderResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFireSpiritResistMajor_bal", "MajorFireSpiritResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFrostPoisonResistMajor_bal", "MajorFrostPoisonResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFrostThunderResistMajor_bal", "MajorFrostThunderResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseFrostSpiritResistMajor_bal", "MajorFrostSpiritResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBasePoisonThunderResistMajor_bal", "MajorPoisonThunderResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBasePoisonSpiritResistMajor_bal", "MajorPoisonSpiritResistancePotion_bal", 5),
            new ProductionConversionRoute("AgingBarrel_bal", ProductionConversionKind.Fermenter, "MeadBaseThunderSpiritResistMajor_bal", "MajorThunderSpiritResistancePotion_bal", 5),

            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBaseWhiteCheese_bal", "WhiteCheese_bal", 2, requireExactPrefabs: true),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "SurstrommingBase_bal", "Surstromming_bal", 2, requireExactPrefabs: true),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "WaxedCheeseBase_bal", "Cheese_bal", 2, requireExactPrefabs: true),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "PerfectMeadBaseWhiteCheese_bal", "PerfectWhiteCheese_bal", 2, requireExactPrefabs: true),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "PerfectWaxedCheeseBase_bal", "PerfectCheese_bal", 2, requireExactPrefabs: true),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBase_Alc_Cider_bal", "Cider_bal", 5, requireExactPrefabs: true),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBase_Alc_Tasty_bal", "MeadTasty_bal", 5, requireExactPrefabs: true),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBase_Alc_BarleyWine_bal", "BarleyWine_bal", 5, requireExactPrefabs: true),
            new ProductionConversionRoute("fermenter", ProductionConversionKind.Fermenter, "MeadBase_Alc_AshlandsWine_bal", "AshlandsWine_bal", 5, requireExactPrefabs: true),
        };
    }
}
