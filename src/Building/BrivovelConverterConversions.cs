/*
 * Declares the converter recipe table as one static array of ProductionConversionRoute rows. Each
 * row names a station, the converter kind, an input item, an output item, three integers and a
 * flag. The rows are grouped by station in this order: leather rack, sawmill, stonebound kiln,
 * boiler, oil press. Every row uses ProductionConversionKind.BrivovelConverter, and several
 * inputs, such as RoundLog, FineWood, the barks, HardWood_bal, YggdrasilWood and Blackwood, appear
 * under both the sawmill and the kiln.
 */
namespace Brivovel.Building
{
    /// <summary>
    /// The leather rack rows give each hide back as its own item, with only the third integer
    /// changing between them. The boiler rows set the flag to true for the mead base and bulion
    /// rows and false for the oil rows. Every oil press row sets the flag to true and has a third
    /// integer of 0. Because Routes is a shared static array, any edit here changes what every
    /// reader of it sees. New rows should go next to the other rows for the same station, as the
    /// grouping comment asks.
    /// </summary>
    internal static class BrivovelConverterConversions
    {
        // Keep each station's recipes grouped together.
        internal static readonly ProductionConversionRoute[] Routes = new[]
        {
            // Leather rack: hide processing.
            new ProductionConversionRoute("piece_leatherRack_bal", ProductionConversionKind.BrivovelConverter, "NeckSkin_bal", "NeckSkin_bal", 2, 0, 1, false),
            new ProductionConversionRoute("piece_leatherRack_bal", ProductionConversionKind.BrivovelConverter, "DeerHide", "DeerHide", 2, 0, 2, false),
            new ProductionConversionRoute("piece_leatherRack_bal", ProductionConversionKind.BrivovelConverter, "BoarHide_bal", "BoarHide_bal", 2, 0, 2, false),
            new ProductionConversionRoute("piece_leatherRack_bal", ProductionConversionKind.BrivovelConverter, "BjornHide", "BjornHide", 2, 0, 3, false),
            new ProductionConversionRoute("piece_leatherRack_bal", ProductionConversionKind.BrivovelConverter, "TrollHide", "TrollHide", 2, 0, 3, false),
            new ProductionConversionRoute("piece_leatherRack_bal", ProductionConversionKind.BrivovelConverter, "DrakeSkin_bal", "DrakeSkin_bal", 2, 0, 4, false),
            new ProductionConversionRoute("piece_leatherRack_bal", ProductionConversionKind.BrivovelConverter, "WolfPelt", "WolfPelt", 2, 0, 4, false),
            new ProductionConversionRoute("piece_leatherRack_bal", ProductionConversionKind.BrivovelConverter, "LoxPelt", "LoxPelt", 2, 0, 5, false),
            new ProductionConversionRoute("piece_leatherRack_bal", ProductionConversionKind.BrivovelConverter, "AskHide", "AskHide", 2, 0, 5, false),

            // Sawmill: raw wood / bark to refined wood.
            new ProductionConversionRoute("piece_sawmill_bal", ProductionConversionKind.BrivovelConverter, "RoundLog", "Wood", 3, 0, 1, false),
            new ProductionConversionRoute("piece_sawmill_bal", ProductionConversionKind.BrivovelConverter, "FineWood", "Wood", 4, 0, 1, false),
            new ProductionConversionRoute("piece_sawmill_bal", ProductionConversionKind.BrivovelConverter, "ElderBark", "Wood", 2, 0, 1, false),
            new ProductionConversionRoute("piece_sawmill_bal", ProductionConversionKind.BrivovelConverter, "YewBark_bal", "Wood", 2, 0, 1, false),
            new ProductionConversionRoute("piece_sawmill_bal", ProductionConversionKind.BrivovelConverter, "WillowBark_bal", "Wood", 2, 0, 1, false),
            new ProductionConversionRoute("piece_sawmill_bal", ProductionConversionKind.BrivovelConverter, "HardWood_bal", "FineWood", 3, 0, 2, false),
            new ProductionConversionRoute("piece_sawmill_bal", ProductionConversionKind.BrivovelConverter, "YggdrasilWood", "FineWood", 3, 0, 1, false),
            new ProductionConversionRoute("piece_sawmill_bal", ProductionConversionKind.BrivovelConverter, "Blackwood", "HardWood_bal", 2, 0, 3, false),

            // Stonebound kiln: coal / ceramic / wood charcoal production.
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "WoodBundle_bal", "Coal", 10, 60, 2, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "ClayMoldBundle_bal", "ClayBrick_bal", 10, 60, 2, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "CeramicMoldBundle_bal", "CeramicPlate", 40, 60, 2, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "Wood", "Coal", 1, 5, 1, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "FineWood", "Coal", 1, 10, 1, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "RoundLog", "Coal", 1, 10, 1, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "TarBase_bal", "Tar", 1, 5, 1, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "Moss_bal", "CoalPowder_bal", 1, 5, 1, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "Straw_bal", "CoalPowder_bal", 1, 5, 1, false),

            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "ElderBark", "CoalPowder_bal", 1, 5, 1, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "YewBark_bal", "CoalPowder_bal", 1, 5, 1, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "WillowBark_bal", "CoalPowder_bal", 1, 5, 1, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "HardWood_bal", "Coal", 2, 10, 1, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "YggdrasilWood", "Coal", 2, 10, 1, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "Blackwood", "Coal", 2, 10, 1, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "ClayBrickMold_bal", "ClayBrick_bal", 1, 5, 1, false),
            new ProductionConversionRoute("StoneboundKiln_bal", ProductionConversionKind.BrivovelConverter, "CeramicMold_bal", "CeramicPlate", 1, 5, 1, false),

            // Boiler: mead base boil and oil boil.
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "RawMeadBase_Minor_bal", "MeadBase_Minor_bal", 10, 900, 5, true),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "RawMeadBase_Medium_bal", "MeadBase_Medium_bal", 10, 900, 5, true),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "RawMeadBase_Major_bal", "MeadBase_Major_bal", 10, 900, 5, true),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "RawMeadBase_Tonic_bal", "MeadBase_Tonic_bal", 10, 900, 5, true),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "RawMeadBase_Draught_bal", "MeadBase_Draught_bal", 10, 900, 5, true),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "RawMeadBase_Flask_bal", "MeadBase_Flask_bal", 10, 900, 5, true),

            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "BulionBase_bal", "Bulion_bal", 10, 900, 5, true),

            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFireStandard_bal", "Oil_Standard_Fire_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFrostStandard_bal", "Oil_Standard_Frost_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBasePoisonStandard_bal", "Oil_Standard_Poison_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseSpiritStandard_bal", "Oil_Standard_Spirit_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseThunderStandard_bal", "Oil_Standard_Thunder_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFireStrong_bal", "Oil_Strong_Fire_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFireWeak_bal", "Oil_Weak_Fire_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFrostStrong_bal", "Oil_Strong_Frost_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFrostWeak_bal", "Oil_Weak_Frost_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBasePoisonStrong_bal", "Oil_Strong_Poison_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBasePoisonWeak_bal", "Oil_Weak_Poison_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseSpiritStrong_bal", "Oil_Strong_Spirit_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseSpiritWeak_bal", "Oil_Weak_Spirit_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseThunderStrong_bal", "Oil_Strong_Thunder_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseThunderWeak_bal", "Oil_Weak_Thunder_bal", 3, 900, 5, false),

            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFireFrostStandard_bal", "Oil_Standard_FireFrost_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFirePoisonStandard_bal", "Oil_Standard_FirePoison_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFireThunderStandard_bal", "Oil_Standard_FireThunder_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFireSpiritStandard_bal", "Oil_Standard_FireSpirit_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFrostPoisonStandard_bal", "Oil_Standard_FrostPoison_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFrostThunderStandard_bal", "Oil_Standard_FrostThunder_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFrostSpiritStandard_bal", "Oil_Standard_FrostSpirit_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBasePoisonThunderStandard_bal", "Oil_Standard_PoisonThunder_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBasePoisonSpiritStandard_bal", "Oil_Standard_PoisonSpirit_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseThunderSpiritStandard_bal", "Oil_Standard_ThunderSpirit_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFireFrostStrong_bal", "Oil_Strong_FireFrost_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFirePoisonStrong_bal", "Oil_Strong_FirePoison_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFireThunderStrong_bal", "Oil_Strong_FireThunder_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFireSpiritStrong_bal", "Oil_Strong_FireSpirit_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFrostPoisonStrong_bal", "Oil_Strong_FrostPoison_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFrostThunderStrong_bal", "Oil_Strong_FrostThunder_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseFrostSpiritStrong_bal", "Oil_Strong_FrostSpirit_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBasePoisonThunderStrong_bal", "Oil_Strong_PoisonThunder_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBasePoisonSpiritStrong_bal", "Oil_Strong_PoisonSpirit_bal", 3, 900, 5, false),
            new ProductionConversionRoute("Boiler_bal", ProductionConversionKind.BrivovelConverter, "OilBaseThunderSpiritStrong_bal", "Oil_Strong_ThunderSpirit_bal", 3, 900, 5, false),

            // Oil press: fruit bases to drinks/juices/oils.
            new ProductionConversionRoute("oilpress_bal", ProductionConversionKind.BrivovelConverter, "BlackBerryJuiceBase_bal", "BlackBerryJuice_bal", 4, 180, 0, true),
            new ProductionConversionRoute("oilpress_bal", ProductionConversionKind.BrivovelConverter, "FruitPunchBase_bal", "FruitPunch_bal", 4, 180, 0, true),
            new ProductionConversionRoute("oilpress_bal", ProductionConversionKind.BrivovelConverter, "VineBerryJuiceBase_bal", "VineBerryJuice_bal", 4, 180, 0, true),
            new ProductionConversionRoute("oilpress_bal", ProductionConversionKind.BrivovelConverter, "MagmaCoctailBase_bal", "MagmaCoctail_bal", 4, 180, 0, true),
            new ProductionConversionRoute("oilpress_bal", ProductionConversionKind.BrivovelConverter, "PerfectBlackBerryJuiceBase_bal", "PerfectBlackBerryJuice_bal", 4, 180, 0, true),
            new ProductionConversionRoute("oilpress_bal", ProductionConversionKind.BrivovelConverter, "PerfectFruitPunchBase_bal", "PerfectFruitPunch_bal", 4, 180, 0, true),
            new ProductionConversionRoute("oilpress_bal", ProductionConversionKind.BrivovelConverter, "PerfectVineBerryJuiceBase_bal", "PerfectVineBerryJuice_bal", 4, 180, 0, true),
            new ProductionConversionRoute("oilpress_bal", ProductionConversionKind.BrivovelConverter, "PerfectMagmaCoctailBase_bal", "PerfectMagmaCoctail_bal", 4, 180, 0, true),
            new ProductionConversionRoute("oilpress_bal", ProductionConversionKind.BrivovelConverter, "OilBase_bal", "Oil_bal", 4, 180, 0, true),
            new ProductionConversionRoute("oilpress_bal", ProductionConversionKind.BrivovelConverter, "PerfectOilBase_bal", "Oil_bal", 6, 180, 0, true),

            // Oil press: raw binders to finished binders.
            new ProductionConversionRoute("oilpress_bal", ProductionConversionKind.BrivovelConverter, "VitalBinderRaw_bal", "VitalBinder_bal", 4, 180, 0, true),
            new ProductionConversionRoute("oilpress_bal", ProductionConversionKind.BrivovelConverter, "ElementalExtractRaw_bal", "ElementalExtract_bal", 4, 180, 0, true)
        };
    }
}
