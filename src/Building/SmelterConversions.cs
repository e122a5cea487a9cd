/*
 * Supplies the smelter-kind slice of the production routes as a static array.
 * ProductionConversionCatalog.BuildRoutes copies it into its combined list first, ahead of the
 * fermenter, cooking-station and converter tables. Each entry pairs a station prefab id with one
 * input prefab id and one output prefab id, followed by three numbers and a flag. The catalog
 * files every route under its station and under its input in array order, so an entry's position
 * here decides where it appears in both lookup lists.
 */
namespace Brivovel.Building
{
    /// <summary>
    /// Smelter-kind production routes for smelting, distilling, milling and kiln stations.
    /// </summary>
    internal static class SmelterConversions
    {
        /// <summary>
        /// Every entry uses ProductionConversionKind.Smelter and the same numeric arguments 1, 0,
        /// 1, and differs only in station, input, output and the final flag. Each of the nine
        /// inputs listed for smelter is listed again for blastfurnace, so a lookup by any of them
        /// puts the smelter route ahead of the blastfurnace route. Straw_bal leads to
        /// StrawThread_bal at piece_spinningwheel and to CoalPowder_bal at charcoal_kiln. The
        /// Moonshine entry comes after the kiln block, so it is the last route in the
        /// distillery_bal list.
        /// </summary>
        internal static readonly ProductionConversionRoute[] Routes =
        {
            // Eitr Refinery
            new ProductionConversionRoute("eitrrefinery", ProductionConversionKind.Smelter, "Oil_bal", "RefinedOil_bal", 1, 0, 1, false),
            new ProductionConversionRoute("eitrrefinery", ProductionConversionKind.Smelter, "BlackTissue_bal", "CorruptedEitr_bal", 1, 0, 1, false),
            // Distillery
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "FlaskBase_Agility_bal", "FlaskAgility_bal", 1, 0, 1, false),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "FlaskBase_Vigor_bal", "FlaskVigor_bal", 1, 0, 1, false),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "FlaskBase_Wisdom_bal", "FlaskWisdom_bal", 1, 0, 1, false),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "FlaskBase_Strength_bal", "FlaskStrength_bal", 1, 0, 1, false),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "FlaskBase_Intelect_bal", "FlaskIntelect_bal", 1, 0, 1, false),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseHasty", "MeadHasty", 1, 0, 1, true),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseStrength", "MeadStrength", 1, 0, 1, true),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseSwimmer", "MeadSwimmer", 1, 0, 1, true),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseTamer", "MeadTamer", 1, 0, 1, true),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseBugRepellent", "MeadBugRepellent", 1, 0, 1, true),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseBzerker", "MeadBzerker", 1, 0, 1, true),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseElixirBonemass_bal", "BossElixirBonemass_bal", 1, 0, 1, false),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseElixirEikthyr_bal", "BossElixirEikthyr_bal", 1, 0, 1, false),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseElixirElder_bal", "BossElixirElder_bal", 1, 0, 1, false),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseElixirModer_bal", "BossElixirModer_bal", 1, 0, 1, false),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseElixirGoblinKing_bal", "BossElixirYagluth_bal", 1, 0, 1, false),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseElixirQueen_bal", "BossElixirQueen_bal", 1, 0, 1, false),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseElixirFader_bal", "BossElixirFader_bal", 1, 0, 1, false),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseBladeWard_bal", "TonicBladeWard_bal", 1, 0, 1, true),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseStoneSkin_bal", "TonicStoneSkin_bal", 1, 0, 1, true),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseSkyFall_bal", "TonicSkyFall_bal", 1, 0, 1, true),
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBaseStealth_bal", "TonicStealth_bal", 1, 0, 1, true),
            // Composter
            new ProductionConversionRoute("composter_bal", ProductionConversionKind.Smelter, "CompostBundle_bal", "EnrichedSoil_bal", 1, 0, 1, true),
            // Smelter conversions
            new ProductionConversionRoute("smelter", ProductionConversionKind.Smelter, "SurtlingCoreCasing_bal", "SurtlingCore", 1, 0, 1, false),
            new ProductionConversionRoute("smelter", ProductionConversionKind.Smelter, "ZincOre_bal", "Zinc_bal", 1, 0, 1, false),
            new ProductionConversionRoute("smelter", ProductionConversionKind.Smelter, "CopperOre", "Copper", 1, 0, 1, false),
            new ProductionConversionRoute("smelter", ProductionConversionKind.Smelter, "LeadOre_bal", "Lead_bal", 1, 0, 1, false),
            new ProductionConversionRoute("smelter", ProductionConversionKind.Smelter, "TinOre", "Tin", 1, 0, 1, false),
            new ProductionConversionRoute("smelter", ProductionConversionKind.Smelter, "NickelOre_bal", "Nickel_bal", 1, 0, 1, false),
            new ProductionConversionRoute("smelter", ProductionConversionKind.Smelter, "IronOre", "Iron", 1, 0, 1, false),
            new ProductionConversionRoute("smelter", ProductionConversionKind.Smelter, "SilverOre", "Silver", 1, 0, 1, false),
            new ProductionConversionRoute("smelter", ProductionConversionKind.Smelter, "GoldOre", "Gold", 1, 0, 1, false),

            // Blast Furnace conversions
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "SurtlingCoreCasing_bal", "SurtlingCore", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "CopperOre", "Copper", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "ZincOre_bal", "Zinc_bal", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "LeadOre_bal", "Lead_bal", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "TinOre", "Tin", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "NickelOre_bal", "Nickel_bal", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "IronOre", "Iron", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "SilverOre", "Silver", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "GoldOre", "Gold", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "BlackMetalOre_bal", "BlackMetal", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "ThoriumOre_bal", "Thorium_bal", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "CobaltOre_bal", "Cobalt_bal", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "FlametalOre", "Flametal", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "FlametalOreNew", "FlametalNew", 1, 0, 1, false),
            new ProductionConversionRoute("blastfurnace", ProductionConversionKind.Smelter, "VanadiumOre_bal", "Vanadium_bal", 1, 0, 1, false),
            // Spinning Wheel
            new ProductionConversionRoute("piece_spinningwheel", ProductionConversionKind.Smelter, "Straw_bal", "StrawThread_bal", 1, 0, 1, false),
            new ProductionConversionRoute("piece_spinningwheel", ProductionConversionKind.Smelter, "RawSilk_bal", "SilkThread_bal", 1, 0, 1, false),
            // Windmill
            new ProductionConversionRoute("windmill", ProductionConversionKind.Smelter, "SaltCrystal_bal", "PowderedSalt_bal", 1, 0, 1, true),
            // Charcoal Kiln
            new ProductionConversionRoute("charcoal_kiln", ProductionConversionKind.Smelter, "TarBase_bal", "Tar", 1, 0, 1, false),
            new ProductionConversionRoute("charcoal_kiln", ProductionConversionKind.Smelter, "Moss_bal", "CoalPowder_bal", 1, 0, 1, false),
            new ProductionConversionRoute("charcoal_kiln", ProductionConversionKind.Smelter, "Straw_bal", "CoalPowder_bal", 1, 0, 1, false),
            new ProductionConversionRoute("charcoal_kiln", ProductionConversionKind.Smelter, "ElderBark", "CoalPowder_bal", 1, 0, 1, false),
            new ProductionConversionRoute("charcoal_kiln", ProductionConversionKind.Smelter, "YewBark_bal", "CoalPowder_bal", 1, 0, 1, false),
            new ProductionConversionRoute("charcoal_kiln", ProductionConversionKind.Smelter, "WillowBark_bal", "CoalPowder_bal", 1, 0, 1, false),
            new ProductionConversionRoute("charcoal_kiln", ProductionConversionKind.Smelter, "HardWood_bal", "Coal", 1, 0, 1, false),
            new ProductionConversionRoute("charcoal_kiln", ProductionConversionKind.Smelter, "YggdrasilWood", "Coal", 1, 0, 1, false),
            new ProductionConversionRoute("charcoal_kiln", ProductionConversionKind.Smelter, "Blackwood", "Coal", 1, 0, 1, false),
            new ProductionConversionRoute("charcoal_kiln", ProductionConversionKind.Smelter, "ClayBrickMold_bal", "ClayBrick_bal", 1, 0, 1, false),
            new ProductionConversionRoute("charcoal_kiln", ProductionConversionKind.Smelter, "CeramicMold_bal", "CeramicPlate", 1, 0, 1, false),
            // Moonshine
            new ProductionConversionRoute("distillery_bal", ProductionConversionKind.Smelter, "MeadBase_Alc_Moonshine_bal", "Moonshine_bal", 1, 0, 1, true),
        };
    }
}
