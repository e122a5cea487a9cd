/*
 * Declares category lists of asset name strings: each internal static class here holds exactly one
 * member, a static readonly string array called Names, filled by a collection initializer and
 * carrying no logic. The arrays share no state and no class refers to another, so they can be read
 * in any order; each field initializer runs once, no later than the first read of that class's
 * Names. A name belongs to a category only through the array it sits in, and nothing stops the
 * same string from appearing in more than one array. Every entry ends in the suffix _bal, though
 * the casing of that suffix is not the same in every entry.
 */
namespace Brivovel.Core.Assets
{
    /// <summary>
    /// Groups chest, leg, belt, cape and helmet names in one array, so its contents reach past
    /// chest and leg armor; the Belt, Cape and Helmet runs follow one another with only blank lines
    /// between them. Being a static class it cannot be instantiated or inherited, so the list is
    /// reached only as ArmorList.Names.
    /// </summary>
    internal static class ArmorList
    {
        /// <summary>
        /// readonly fixes only the array reference: a statement assigning ArmorList.Names[0] still
        /// compiles and replaces that element for every reader in the process. The blank lines
        /// inside the initializer only space the source and add no elements, so indices run without
        /// gaps, with index 0 being ArmorThoriumChest_bal. Order is declaration order and is not
        /// alphabetical (ArmorThoriumChest_bal precedes ArmorBearChest_bal), so a binary search
        /// over this array gives wrong results.
        /// </summary>
        internal static readonly string[] Names =
        {
            "ArmorThoriumChest_bal",
            "ArmorThoriumLegs_bal",

            "ArmorBearChest_bal",
            "ArmorBearLegs_bal",

            "ArmorBellBlackLegs_bal",
            "ArmorBellIronLegs_bal",

            "ArmorCupronickelChest_bal",
            "ArmorCupronickelLegs_bal",

            "ArmorBlackmetalRangerChest_bal",

            "ArmorBronzeLeatherChest_bal",
            "ArmorBronzeLegguards_bal",
            "ArmorBronzeLegionary_bal",
            "ArmorBronzePlateChest_bal",
            "ArmorBronzeShinLegs_bal",

            "ArmorCarapaceBronzeChest_bal",
            "ArmorCarapaceChitinChest_bal",
            "ArmorCarapaceChitinLegs_bal",
            "ArmorCarapaceMediumChest_bal",
            "ArmorCarapaceMediumLegs_bal",

            "ArmorChitinChest_bal",
            "ArmorChitinLegs_bal",

            "ArmorCultistChest_bal",
            "ArmorCultistLegs_bal",

            "ArmorDarkSteelChest_bal",
            "ArmorDarkSteelLegs_bal",

            "ArmorDragonPlateChest_bal",
            "ArmorDragonPlateLegs_bal",

            "ArmorDruidChest_bal",
            "ArmorDruidLegs_bal",

            "ArmorEminenceChest_bal",
            "ArmorEminenceLegs_bal",

            "ArmorFaderPlateChest_bal",
            "ArmorFaderPlateLegs_bal",

            "ArmorFrosteelChest_bal",
            "ArmorFrosteelLegs_bal",

            "ArmorFurIronPaddedLegs_bal",

            "ArmorGoblinSlayerChest_bal",
            "ArmorGoblinSlayerLegs_bal",

            "ArmorHabrokSkinLegs_bal",

            "ArmorHeavyTrollChest_bal",
            "ArmorHeavyTrollLegs_bal",

            "ArmorIronBlackmetalChest_bal",
            "ArmorIronBlackmetalLegs_bal",

            "ArmorIronBronzeChest_bal",
            "ArmorIronBronzeLegs_bal",

            "ArmorIronDarkChest_bal",
            "ArmorIronDarkLegs_bal",

            "ArmorIronFlametalChest_bal",
            "ArmorIronLegguards_bal",
            "ArmorIronPlateChest_bal",
            "ArmorIronShinLegs_bal",

            "ArmorIronSilverChest_bal",
            "ArmorIronSilverLegs_bal",

            "ArmorLoxChest_bal",
            "ArmorLoxLegs_bal",

            "ArmorMercChest_bal",
            "ArmorMercLegs_bal",

            "ArmorNecromancerChest_bal",
            "ArmorNecromancerLegs_bal",

            "ArmorNickelHarnessChest_bal",
            "ArmorPaddedBronzeCuirass_bal",

            "ArmorSerpentLordChest_bal",
            "ArmorSerpentLordLegs_bal",

            "ArmorShamanChest_bal",
            "ArmorShamanLegs_bal",

            "ArmorSkaldChest_bal",
            "ArmorSkaldLegs_bal",

            "ArmorThickHideLegs_bal",
            "ArmorThickLeatherChest_bal",

            "ArmorTrollIronChest_bal",
            "ArmorTrollSilverChest_bal",

            "BeltLeather_bal",
            "BeltDeerHide_bal",
            "BeltBoneReinforced_bal",
            "BeltTroll_bal",

            "BeltBronze_bal",
            "BeltHeavyBronze_bal",

            "BeltLightIron_bal",
            "BeltIron_bal",
            "BeltHeavyIron_bal",

            "BeltLeatherWolf_bal",
            "BeltSilver_bal",
            "BeltForester_bal",
            "BeltMountaineer_bal",
            "BeltSailor_bal",
            "BeltBlackmetal_bal",

            "BeltLeatherLox_bal",
            "BeltAssasin_bal",
            "BeltVidar_bal",
            "BeltThorium_bal",
            "BeltAshen_bal",
            "BeltFlametal_bal",
            "BeltVanadium_bal",
            "BeltNorn_bal",
            "BeltBloodgold_bal",
            "BeltJotun_bal",

            "CapeAshtyrant_bal",
            "CapeBear_bal",
            "CapeBlackWolf_bal",
            "CapeBloody_bal",
            "CapeChain_bal",
            "CapeClaws_bal",
            "CapeCultist_bal",
            "CapeDrakeScale_bal",
            "CapeFox_bal",
            "CapeHeavyBear_bal",
            "CapeHeavyStraw_bal",
            "CapeNorth_bal",
            "CapeRags_bal",
            "CapeSerpent_bal",
            "CapeStained_bal",
            "CapeSwamp_bal",
            "CapeVileHide_bal",

            "HelmetThorium_bal",
            "HelmetAntler_bal",

            "HelmetBellBlack_bal",
            "HelmetBellIron_bal",

            "HelmetCupronickel_bal",
            "HelmetBellSteel_bal",

            "HelmetBlackHood_bal",
            "HelmetBlackhound_bal",

            "HelmetBlackmetalBone_bal",
            "HelmetBlackmetalHorn_bal",
            "HelmetBlackmetalScrap_bal",

            "HelmetBronzeHorned_bal",
            "HelmetBronzeHorn_bal",

            "HelmetCarapaceBlackmetal_bal",
            "HelmetCarapaceBronze_bal",

            "HelmetChitin_bal",
            "HelmetCrown_bal",

            "HelmetCultist_bal",
            "HelmetDarkHood_bal",

            "HelmetDarksteelBlackhorn_bal",
            "HelmetDragonSpike_bal",

            "HelmetDruid_bal",
            "HelmetEminence_bal",

            "HelmetFaderPlate_bal",
            "HelmetFallenKing_bal",

            "HelmetFrosteel_bal",

            "HelmetGoblinSlayer_bal",
            "HelmetGreenHood_bal",
            "HelmetGriffith_bal",

            "HelmetHabrokHood_bal",
            "HelmetHeavyTroll_bal",

            "HelmetHoodedHat_bal",

            "HelmetIronCapHorned_bal",
            "HelmetIronHeavyPlate_bal",
            "HelmetIronHide_bal",
            "HelmetIronKettle_bal",
            "HelmetIronNew_bal",
            "HelmetIronPlate_bal",
            "HelmetIronRider_bal",
            "HelmetIronSpikePlate_bal",

            "HelmetLeatherCap_bal",
            "HelmetLeatherHood_bal",
            "HelmetLeatherNew_bal",
            "HelmetLeatherStraw_bal",
            "HelmetLinenHood_bal",

            "HelmetLoxHood_bal",
            "HelmetLox_bal",

            "HelmetMerc_bal",
            "HelmetVanadium_bal",

            "HelmetPaddedBronze_bal",
            "HelmetRags_bal",
            "HelmetRanger_bal",

            "HelmetRedJuteHood_bal",
            "HelmetRoughHood_bal",

            "HelmetSeekerFace_bal",
            "HelmetSerpentLord_bal",
            "HelmetShaman_bal",

            "HelmetSilverNew_bal",
            "HelmetSkald_bal",

            "HelmetThickTrollHide_bal",
            "HelmetVileHood_bal",
            "HelmetVileSkull_bal",
            "HelmetWideHood_bal",

            "HelmetWizardBlackHat_bal",
            "HelmetWizardGreenHat_bal",
            "HelmetWizardHat_bal",

            "HelmetWolfHead_bal",
            "HelmetWolfHideHood_bal"
        };
    }

    /// <summary>
    /// Holds a small mixed set of usable items: besides drinks and healing items such as
    /// Bandages_bal and MedPack_bal it opens with SurtrAmulet_bal, FenringInsygnia_bal and
    /// VikingTalisman_bal, so membership in this list alone does not tell what kind of item a name
    /// is.
    /// </summary>
    internal static class ConsumableList
    {
        /// <summary>
        /// Lookups such as Array.IndexOf or Contains on this array use default string equality,
        /// which is ordinal and case-sensitive, and scan entries one by one, so a miss costs a full
        /// pass. MeadTasty_bal here is a different string from MeadBase_Alc_Tasty_bal in
        /// RawConsumableList even though both carry the word Tasty.
        /// </summary>
        internal static readonly string[] Names =
        {
            "SurtrAmulet_bal",
            "FenringInsygnia_bal",
            "VikingTalisman_bal",

            "AshlandsWine_bal",

            "Bandages_bal",
            "BarleyWine_bal",

            "BloodyVial_bal",
            "Cider_bal",
            "ClamMeat_bal",

            "FirstAidKit_bal",

            "HoneyComb_bal",
            "Larva_bal",

            "MeadTasty_bal",
            "MedPack_bal",

            "Moonshine_bal",
            "PoisonApple_bal",
            "RottenVegetable_bal",
            "SpiritDust_bal"
        };
    }

    /// <summary>
    /// Holds ready-to-eat food and drink names. Many have a counterpart in RawFoodList whose string
    /// differs by a word, for example ApplePie_bal here and ApplePieUncooked_bal there, or
    /// TrollMushroomPie_bal and TrollMushroomPieUncooked_bal; the pairing exists only in the
    /// spelling, and no code in this file ties the two strings together.
    /// </summary>
    internal static class FoodList
    {
        /// <summary>
        /// The entries under the New cooking recipes comment come after WinterStew_bal rather than
        /// being merged into the run above, and even that run is not strictly sorted
        /// (GoblinEarCrunchy_bal precedes GoatStew_bal), so sorted order cannot be assumed.
        /// Inserting an entry in the middle shifts every later index, so code that stores an index
        /// instead of the name string ends up at a different entry after such an insertion.
        /// </summary>
        internal static readonly string[] Names =
        {
            "ApplePie_bal",

            "AppleVinegar_bal",
            "Apple_bal",

            "AshlandCurry_bal",
            "BatWingCooked_bal",

            "Bearberry_bal",
            "Blackberries_bal",
            "BlackBerryJuice_bal",

            "BloodfruitSoup_bal",
            "Bloodfruit_bal",
            "BloodyBearJerky_bal",
            "BloodyCreamPie_bal",
            "BlueberryPie_bal",

            "Breakfast_bal",
            "Bulion_bal",
            "Burger_bal",

            "CabbageSoup_bal",
            "CabbageWrapDrake_bal",
            "Cabbage_bal",
            "CarrotCrowSalad_bal",
            "CarrotFries_bal",
            "Cheese_bal",
            "ChickenMarsala_bal",
            "ChickenNuggets_bal",

            "CookedCrowMeat_bal",
            "CookedDragonRibs_bal",
            "CookedMeatScrap_bal",
            "Cotlet_bal",
            "CrabLegsCooked_bal",
            "CrustedMeat_bal",

            "DragonfireBarbecue_bal",
            "DrakeMeatCooked_bal",
            "EitrPills_bal",

            "FenringMeatCooked_bal",
            "FishSkewer_bal",
            "FruitPunch_bal",
            "FruitSalad_bal",

            "Garlic_bal",
            "GoatMeatCooked_bal",
            "GoblinEarCrunchy_bal",
            "GoatStew_bal",
            "GrayMushroom_bal",
            "GrilledCheese_bal",
            "GrilledShrooms_bal",

            "HappyMeal_bal",
            "HoneyGlazedApple_bal",

            "IceBerryPancake_bal",
            "Iceberry_bal",

            "KingsJam_bal",

            "Liverwurst_bal",

            "MagmaCoctail_bal",
            "MagnaTarta_bal",
            "MeatBalls_bal",
            "MeatRoll_bal",
            "Milk_bal",
            "MincedFenringStew_bal",
            "Mint_bal",
            "MushroomIcecap_bal",

            "NumbMeal_bal",

            "RatDinner_bal",
            "RedStew_bal",
            "RoastedFish_bal",
            "RostedTrollBits_bal",

            "SeaFoodPlatter_bal",
            "SharkMeatCooked_bal",
            "ShrededMeat_bal",
            "SpiecedDrakeChop_bal",
            "SteakCooked_bal",
            "Surstromming_bal",
            "SwampSkause_bal",

            "TeaMint_bal",
            "TrollMeatCooked_bal",

            "VegetablePuree_bal",
            "VegetableSoup_bal",
            "VineBerryJuice_bal",

            "WaterJugEnchanted_bal",
            "WaterJug_bal",
            "WhiteCheese_bal",
            "WinterStew_bal",

            // New cooking recipes
            "PrincesJam_bal",
            "MarinatedNeckTail_bal",
            "MarinatedBoarMeat_bal",
            "MarinatedDeerMeat_bal",
            "MarinatedCrowMeat_bal",
            "MarinatedBearMeat_bal",
            "MarinatedTrollMeat_bal",
            "HoneyGlazedSausages_bal",
            "MarinatedWolfMeat_bal",
            "MarinatedDrakeMeat_bal",
            "GreycapBroth_bal",
            "TrollRootStew_bal",
            "StuffedCabbage_bal",
            "HunterPatties_bal",
            "MountainMinceHash_bal",
            "PepperLoxSteak_bal",
            "SeekerMushroomStew_bal",
            "BonemawChowder_bal",
            "HabrokLiverPate_bal",
            "CrowEggOmelette_bal",
            "ClamKelpSalad_bal",
            "BjornRootPotRoast_bal",
            "BearberryBjornRoast_bal",
            "TrollMushroomPie_bal",
            "MountainHunterStew_bal",
            "CrowRootPie_bal",
            "SharkKelpSteak_bal",
            "CrabCheeseBake_bal",
            "DragonGlazedRibs_bal",
            "GoatCheeseRoast_bal",
            "FenringSausage_bal"
        };
    }

    /// <summary>
    /// Holds crafting material names: seeds, ores, refined metals, scraps, gems, hides and similar.
    /// Several names differ from entries in other lists only by a word or by letter case, for
    /// example EverFrostCrystal_bal here and EverfrostCrystalBase_bal in MiscItemList,
    /// AcidSludge_bal here and AcidSludgeBase_bal there, and WaterJugEmpty_bal here and
    /// WaterJug_bal in FoodList.
    /// </summary>
    internal static class MaterialList
    {
        /// <summary>
        /// Entries are mostly alphabetical, with exceptions such as GoblinEar_bal between
        /// CoalPowder_bal and CobaltOre_bal and the final pair VitalBinder_bal and
        /// ElementalExtract_bal, so position carries no meaning. A case-sensitive StartsWith on
        /// Cobalt matches CobaltOre_bal, CobaltScrap_bal and Cobalt_bal alike, so a prefix test
        /// cannot tell ore, scrap and bar apart; only an exact comparison singles one out.
        /// </summary>
        internal static readonly string[] Names =
        {
            "AcaiSeeds_bal",
            "AcidSludge_bal",
            "Amethyst_bal",
            "AppleSeeds_bal",
            "AshtreeSeeds_bal",
            "AurametalScrap_bal",
            "Aurametal_bal",
            "BarleyMalt_bal",
            "BarleySweetWort_bal",
            "BasicSeed_bal",
            "BeeWax_bal",
            "BlackMetalOre_bal",
            "BlackSkin_bal",
            "BlackTissue_bal",
            "BoarHide_bal",
            "BrassChain_bal",
            "BrassScrap_bal",
            "Brass_bal",
            "CabbageLeaf_bal",
            "CabbageSeeds_bal",
            "CeriumScrap_bal",
            "ClayPot_bal",
            "Clay_bal",
            "CoalPowder_bal",
            "GoblinEar_bal",
            "CobaltOre_bal",
            "CobaltScrap_bal",
            "Cobalt_bal",
            "CorruptedEitr_bal",
            "CupronickelPlate_bal",
            "Cupronickel_bal",
            "CursedBone_bal",
            "CypressSeeds_bal",
            "DarksteelNails_bal",
            "DarksteelScrap_bal",
            "DarkSteel_bal",
            "Diamond_bal",
            "DrakeSkin_bal",
            "DyeKit_bal",
            "EldmetalScrap_bal",
            "Eldmetal_bal",
            "Emerald_bal",
            "EnrichedEitr_bal",
            "EnrichedSoil_bal",
            "ErythiumOre_bal",
            "ErythiumScrap_bal",
            "Erythium_bal",
            "EverFrostCrystal_bal",
            "FireGland_bal",
            "FlametalScrap_bal",
            "FoxFur_bal",
            "FrosteelScrap_bal",
            "Frosteel_bal",
            "Gabro_bal",
            "GarlicSeeds_bal",
            "GemChunks_bal",
            "GoldScrap_bal",
            "HabrokHide_bal",
            "HangingMossSeeds_bal",
            "HardWood_bal",
            "IronPlate_bal",
            "JuteThread_bal",
            "LeadOre_bal",
            "Lead_bal",
            "LeechEgg_bal",
            "MagmaStone_bal",
            "MapleSeeds_bal",
            "MeatScrap_bal",
            "MoldStaffGold_bal",
            "Moss_bal",
            "Mycelium_bal",
            "NeckSkin_bal",
            "NickelOre_bal",
            "NickelScrap_bal",
            "Nickel_bal",
            "Onyx_bal",
            "Opal_bal",
            "OrbSoulBlight_bal",
            "Peningar_bal",
            "PolarBearPelt_bal",
            "PoplarSeeds_bal",
            "Quartzite_bal",
            "RawSilkScrap_bal",
            "RawSilk_bal",
            "RedwoodSeeds_bal",
            "RustedScrap_bal",
            "SaltCrystal_bal",
            "Sapphire_bal",
            "SawBlade_bal",
            "SilkThread_bal",
            "Silkworms_bal",
            "SilverPouch_bal",
            "SilverScrap_bal",
            "SmallBloodSack_bal",
            "SoulCore_bal",
            "StrawSeeds_bal",
            "StrawThread_bal",
            "Straw_bal",
            "SurtSpark_bal",    
            "SwampTreeSeeds_bal",
            "TernarySilver_bal",
            "ThoriumOre_bal",
            "ThoriumScrap_bal",
            "Thorium_bal",
            "ThunderGland_bal",
            "TinScrap_bal",
            "VanadiumOre_bal",
            "Vanadium_bal",
            "WaterJugEmpty_bal",
            "WaterLilySeeds_bal",
            "WaterLily_bal",
            "WhiteMarble_bal",
            "WillowBark_bal",
            "WillowSeeds_bal",
            "WispCore_bal",
            "WispCorrupted_bal",
            "WoodBucket_bal",
            "WoodBundle_bal",
            "WoodNails_bal",
            "YewBark_bal",
            "YewSeeds_bal",
            "YggTreeSeed_bal",
            "ZincOre_bal",
            "ZincScrap_bal",
            "Zinc_bal",
            "VitalBinder_bal",
            "ElementalExtract_bal"
        };
    }

    /// <summary>
    /// Holds a mix of names: charms and insignias at the top, a run of Bundle entries, bases such
    /// as TarBase_bal and SurtSparkBase_bal, clay and ceramic molds, and two whistles.
    /// SurtSparkBase_bal here and SurtSpark_bal in MaterialList are unrelated strings to the code,
    /// yet a StartsWith test on SurtSpark matches both.
    /// </summary>
    internal static class MiscItemList
    {
        /// <summary>
        /// Each entry is matched only as a whole string. CeramicMoldBundle_bal, CeramicMold_bal,
        /// ClayBrickMold_bal and ClayMoldBundle_bal are four distinct names, and a substring test
        /// for Mold matches all four while ClayBrick_bal is not among them.
        /// </summary>
        internal static readonly string[] Names =
        {
            "JotunInsygnia_bal",
            "DvergrRunePendant_bal",
            "KvasturCharm_bal",
            "GreydwarfCharm_bal",
            "FulingEffigy_bal",

            "AcidSludgeBase_bal",
            "AncientRelic_bal",

            "BundleArtisanBench_bal",
            "BundleBlackforgeBench_bal",
            "BundleCart_bal",
            "BundleConstructionBench_bal",
            "BundleForgeBench_bal",
            "BundleFletcherBench_bal",
            "BundleHut_bal",
            "BundleIronworksBench_bal",
            "BundlePortalStone_bal",
            "BundlePortal_bal",
            "BundleRuneforgeBench_bal",
            "BundleStoncutterBench_bal",

            "CarvedDeerSkull_bal",
            "CompostBundle_bal",
            "CultInsignia_bal",

            "EverfrostCrystalBase_bal",

            "MagmaBrokenSword_bal",
            "MythicEye_bal",
            "PaintBucket_bal",
            "PatchworkBundle_bal",

            "RustyBrokenSword_bal",
            "SeaPearl_bal",
            "SeekerBrain_bal",
            "SerpentEgg_bal",

            "SurtlingCoreCasing_bal",
            "SurtSparkBase_bal",

            "TarBase_bal",
            "WatcherHeart_bal",

            "CeramicMoldBundle_bal",
            "CeramicMold_bal",
            "ClayBrickMold_bal",
            "ClayBrick_bal",
            "ClayMoldBundle_bal",

            "HaldorWhistle_bal",
            "HildirWhistle_bal"
        };
    }

    /// <summary>
    /// The smallest non-empty list in this file, with four Tonic entries; each shares its trailing
    /// word with a MeadBase entry in RawConsumableList, such as TonicStoneSkin_bal and
    /// MeadBaseStoneSkin_bal, though nothing in the code links the two strings.
    /// </summary>
    internal static class PotionList
    {
        /// <summary>
        /// Names.Length is 4, so valid indices run from 0 to 3 and Names[4] throws
        /// IndexOutOfRangeException. Because the field is static readonly rather than const, the
        /// length is read at run time, and a cached length stays correct for the life of the
        /// process since the field cannot be pointed at another array and an array cannot be
        /// resized.
        /// </summary>
        internal static readonly string[] Names =
        {
            "TonicBladeWard_bal",
            "TonicSkyFall_bal",
            "TonicStoneSkin_bal",
            "TonicStealth_bal"
        };
    }

    /// <summary>
    /// Holds raw and intermediate names: VitalBinderRaw_bal and ElementalExtractRaw_bal, whose
    /// names without Raw sit in MaterialList rather than ConsumableList, followed by MeadBase
    /// entries in two spellings, one with words joined and one using internal underscores.
    /// </summary>
    internal static class RawConsumableList
    {
        /// <summary>
        /// Splitting on underscore gives different part counts here: MeadBase_Alc_Cider_bal yields
        /// MeadBase, Alc, Cider and bal, four parts, whereas MeadBaseStealth_bal yields two. Code
        /// that takes everything before the first underscore as the item word therefore gets
        /// MeadBase for all five Alc entries.
        /// </summary>
        internal static readonly string[] Names =
        {
            "VitalBinderRaw_bal",
            "ElementalExtractRaw_bal",

            "MeadBaseBladeWard_bal",
            "MeadBaseSkyFall_bal",
            "MeadBaseStoneSkin_bal",
            "MeadBaseStealth_bal",

            "MeadBase_Alc_AshlandsWine_bal",
            "MeadBase_Alc_BarleyWine_bal",
            "MeadBase_Alc_Cider_bal",
            "MeadBase_Alc_Moonshine_bal",
            "MeadBase_Alc_Tasty_bal"
        };
    }

    /// <summary>
    /// Holds uncooked food, herbs, bases and ingredients. Some are the uncooked side of a FoodList
    /// entry, such as BlueberryPieUncooked_bal or CrabCheeseBakeUncooked_bal; others, such as
    /// Sage_bal, Nettle_bal or PowderedSalt_bal, have no counterpart elsewhere in this file.
    /// </summary>
    internal static class RawFoodList
    {
        /// <summary>
        /// Yarrow_bal is declared last, after the New cooking recipes group, so the list is not
        /// alphabetical at its end. OilBase_bal, Oil_bal and RefinedOil_bal all sit in this array,
        /// so a case-sensitive substring search for Oil returns all three and only an exact match
        /// picks one.
        /// </summary>
        internal static readonly string[] Names =
        {
            "ApplePieUncooked_bal",

            "BatWing_bal",
            "BulionBase_bal",
            "BlackBerryJuiceBase_bal",
            "BlueberryPieUncooked_bal",

            "Cattail_bal",
            "CrabLegs_bal",
            "CrowEgg_bal",

            "Darkbul_bal",
            "DrakeMeat_bal",

            "FenringMeat_bal",
            "FishWrapsUncooked_bal",
            "FruitPunchBase_bal",

            "GoatMeat_bal",

            "HabrokLiver_bal",

            "Ignicap_bal",

            "Lavender_bal",
            "Leftovers_bal",

            "MagmaCoctailBase_bal",
            "MeadBaseWhiteCheese_bal",
            "MincedMeat_bal",
            "Mugwort_bal",
            "MushroomInkcap_bal",

            "Nettle_bal",

            "OilBase_bal",
            "Oil_bal",

            "PepperCorn_bal",
            "PowderedSalt_bal",

            "RawCrowMeat_bal",
            "RawDragonRibs_bal",
            "RawSteak_bal",
            "RedKelp_bal",
            "RefinedOil_bal",

            "Sage_bal",
            "SharkMeat_bal",
            "Snowleaf_bal",
            "SpiceSet_bal",
            "SpicyBurger_bal",
            "SurstrommingBase_bal",

            "TrollMeat_bal",

            "VineBerryJuiceBase_bal",

            "WaxedCheeseBase_bal",

            // New cooking recipes
            "TrollMushroomPieUncooked_bal",
            "CrowRootPieUncooked_bal",
            "CrabCheeseBakeUncooked_bal",

            "Yarrow_bal"
        };
    }

    /// <summary>
    /// By its contents the list holds far more than tools: 18 ring, 6 arrow and 5 bolt names make
    /// up most of its 37 entries, alongside a cultivator, a hoe, hammers, a pickaxe, a mug and
    /// WoodBucketWater_bal, which is a separate string from WoodBucket_bal in MaterialList.
    /// </summary>
    internal static class ToolList
    {
        /// <summary>
        /// Ring names contain several material words, as in RingNickelEmeraldOpal_bal, but nothing
        /// in this file splits them apart; each is compared as a whole string. Entries run in
        /// groups by prefix, Ring, Arrow, cultivator and hoe, Bolt, Hammer, then the rest, which is
        /// neither alphabetical nor anything a lookup can rely on.
        /// </summary>
        internal static readonly string[] Names =
        {
            "RingBronzeRuby_bal",
            "RingBellOpal_bal",
            "RingNickelEmeraldOpal_bal",
            "RingIronOnyx_bal",
            "RingCrystalSilver_bal",
            "RingBlackmetalRubyEmerald_bal",
            "RingBlackmetalOpalSapphire_bal",
            "RingBlackmetalOnyxAmethyst_bal",
            "RingErythiumBorax_bal",
            "RingThoriumDiamond_bal",
            "RingCarapaceEmeraldAmethyst_bal",
            "RingFlametalRed_bal",
            "RingFlametalBlue_bal",
            "RingFlametalGreen_bal",
            "RingGoldGrimvarnSolryth_bal",
            "RingGoldSolrythVeydris_bal",
            "RingGoldVeydrisDraumyx_bal",
            "RingGoldDraumyxGrimvarn_bal",

            "ArrowBlizzard_bal",
            "ArrowBlunt_bal",
            "ArrowBone_bal",
            "ArrowCerium_bal",
            "ArrowChitin_bal",
            "ArrowThunder_bal",

            "BlackMetalCultivator_bal",
            "BlackMetalHoe_bal",

            "BoltBlunt_bal",
            "BoltChitin_bal",
            "BoltFire_bal",
            "BoltSilver_bal",
            "BoltThunder_bal",

            "HammerBlackmetal_bal",
            "HammerDverger_bal",
            "HammerIron_bal",

            "KingMug_bal",
            "PickaxeVanadium_bal",

            "WoodBucketWater_bal"
        };
    }

    /// <summary>
    /// Holds trophy names only, each starting with Trophy. Unlike ArmorList or FoodList its entries
    /// are in ordinal order, in which an underscore sorts after letters, so TrophyHabrokBirb_bal
    /// precedes TrophyHabrok_bal and TrophyStagGhost_bal precedes TrophyStag_bal.
    /// </summary>
    internal static class TrophyList
    {
        /// <summary>
        /// Because this array is in ordinal order, Array.BinarySearch with StringComparer.Ordinal
        /// returns correct results on it as it stands, while the default comparer is
        /// culture-sensitive and may order the underscore cases differently; inserting a name out
        /// of place breaks binary search without any error, whereas a linear Array.IndexOf works in
        /// any order. Names.Length is 28.
        /// </summary>
        internal static readonly string[] Names =
        {
            "TrophyAshlandsGolem_bal",
            "TrophyBattleHog_bal",
            "TrophyBruteTroll_bal",
            "TrophyCorpseCollector_bal",
            "TrophyCrow_bal",
            "TrophyElderDrake_bal",
            "TrophyForestTroll_bal",
            "TrophyForsaken_bal",
            "TrophyFox_bal",
            "TrophyGoat_bal",
            "TrophyGoleming_bal",
            "TrophyGreywatcher_bal",
            "TrophyHabrokBirb_bal",
            "TrophyHabrok_bal",
            "TrophyHaugbui_bal",
            "TrophyLeechPrimal_bal",
            "TrophyNeckBrute_bal",
            "TrophyObsidianCrab_bal",
            "TrophyPolarBear_bal",
            "TrophyShark_bal",
            "TrophySouling_bal",
            "TrophySpectre_bal",
            "TrophyStagGhost_bal",
            "TrophyStag_bal",
            "TrophyStormdrake_bal",
            "TrophyTrollAshlands_bal",
            "TrophyTrollSkeleton_bal",
            "TrophyWolfUndead_bal"
        };
    }

    /// <summary>
    /// Holds weapon, shield, staff, scepter and vial names, with several material families repeated
    /// as variants that differ only by a suffix, for example KnifeFlametal_bal,
    /// KnifeFlametal_Blood_bal, KnifeFlametal_Lightning_bal and KnifeFlametal_Nature_bal. A
    /// StartsWith test on KnifeFlametal therefore matches all four, and only an exact comparison
    /// selects one.
    /// </summary>
    internal static class WeaponList
    {
        /// <summary>
        /// The section comments inside the initializer are for readers only and do not split the
        /// array: StaffCharred_bal through StaffVileSkull_bal follow the Spears heading, and
        /// everything is one flat array indexed from 0. SwordFakeSilver_Bal ends in _Bal with a
        /// capital B while MaceFakeSilver_bal uses _bal, so an ordinal EndsWith test for _bal is
        /// false for that one entry and true for all others in this file;
        /// StringComparison.OrdinalIgnoreCase makes it true for every entry.
        /// </summary>
        internal static readonly string[] Names =
        {
            "AtgeirBone_bal",
            "AtgeirChitin_bal",
            "AtgeirVanadium_bal",

            "AtgeirFlametal_bal",
            "AtgeirFlametal_Blood_bal",
            "AtgeirFlametal_Lightning_bal",
            "AtgeirFlametal_Nature_bal",

            "AtgeirFrosteel_bal",
            "AtgeirGilotine_bal",
            "AtgeirSilver_bal",
            "AtgeirWood_bal",

            "AxeAnguish_bal",
            "AxeBlackmetalDouble_bal",
            "AxeBone_bal",
            "AxeChitin_bal",
            "AxeCopper_bal",
            "AxeDarkSteel_bal",
            "AxeAshclad_bal",
            "AxeFrosteel_bal",
            "AxeLogblade_bal",
            "AxeSilver_bal",

            "BattleaxeBrass_bal",
            "BattleaxeButcher_bal",
            "BattleaxeDarkSteel_bal",
            "BattleaxeElder_bal",
            "BattleaxeVanadium_bal",

            "BattleaxeFlametal_bal",
            "BattleaxeFlametal_Blood_bal",
            "BattleaxeFlametal_Lightning_bal",
            "BattleaxeFlametal_Nature_bal",

            "BattleaxeFrosteel_bal",
            "BattleaxeThorium_bal",

            "BattleaxeQeen_bal",
            "BattleaxeTytaen_bal",

            "BowBlackmetal_bal",
            "BowBone_bal",
            "BowFrosteel_bal",
            "BowModer_bal",
            "BowVanadium_bal",
            "BowThorium_bal",

            "Crossbone_bal",
            "CursedHand_bal",

            "FistFlametal_bal",
            "FistFlametal_Blood_bal",
            "FistFlametal_Lightning_bal",
            "FistFlametal_Nature_bal",

            "EternalTorch_bal",

            "KnifeBone_bal",
            "KnifeDarkSteel_bal",
            "KnifeFader_bal",
            "KnifeVanadium_bal",

            "KnifeFlametal_bal",
            "KnifeFlametal_Blood_bal",
            "KnifeFlametal_Lightning_bal",
            "KnifeFlametal_Nature_bal",

            "KnifeFrosteel_bal",
            "KnifeHuginMunin_bal",
            "KnifeMandible_bal",

            "MaceBonemass_bal",
            "MaceBone_bal",
            "MaceCopper_bal",
            "MaceDarkSteel_bal",
            "MaceFakeSilver_bal",
            "MaceFrosteel_bal",
            "MaceGore_bal",
            "MaceHardWood_bal",
            "MaceThorium_bal",

            // Soulblight variants
            "AtgeirGold_Soulblight_bal",
            "AxeGold_Soulblight_bal",
            "BattleaxeGold_Soulblight_bal",
            "BowGold_Soulblight_bal",
            "CrossbowGold_Soulblight_bal",
            "FistGold_Soulblight_bal",
            "KnifeGold_Soulblight_bal",
            "MaceGold_Soulblight_bal",
            "SledgeGold_Soulblight_bal",
            "SpearGold_Soulblight_bal",
            "SwordGold_Soulblight_bal",
            "THSwordGold_Soulblight_bal",

            // Scepters
            "ScepterDragon_bal",
            "ScepterSkullface_bal",
            "ScepterStormbranch_bal",
            "ScepterMoonwell_bal",
            "ScepterCinderbreath_bal",
            "ScepterPitchbind_bal",

            // Staffs (Mage + Dvergr + Gold)
            "StaffEmberroot_bal",
            "StaffBarkward_bal",
            "StaffMirefrost_bal",
            "StaffThunderroot_bal",
            "StaffCrystalRime_bal",
            "StaffPyreglass_bal",
            "StaffChainstorm_bal",
            "StaffTotemward_bal",
            "StaffFireballNew_bal",
            "StaffCharredRaiser_bal",

            "StaffGold_bal",
            "StaffGold_BloodLightning_bal",
            "StaffGold_FrostFire_bal",
            "StaffGold_Soulblight_bal",

            // Shields
            "ShieldBrassTower_bal",
            "ShieldBlackmetalBuckler_bal",
            "ShieldBronze_bal",
            "ShieldChitin_bal",
            "ShieldCopper_bal",
            "ShieldDarkSteelTower_bal",
            "ShieldDarkSteel_bal",
            "ShieldDragonTower_bal",
            "ShieldThoriumTower_bal",
            "ShieldFlametalBuckler_bal",
            "ShieldFrosteelTower_bal",
            "ShieldFrosteel_bal",
            "ShieldRunecarved_bal",
            "ShieldSerpent_bal",
            "ShieldSilverBuckler_bal",
            "ShieldSilverTower_bal",
            "ShieldSpiked_bal",

            // Sledges
            "SledgeBlackmetal_bal",
            "SledgeDarksteel_bal",
            "SledgeDoom_bal",
            "SledgeVanadium_bal",

            "SledgeFlametal_bal",
            "SledgeFlametal_Blood_bal",
            "SledgeFlametal_Lightning_bal",
            "SledgeFlametal_Nature_bal",

            "SledgeFrosteel_bal",
            "SledgeSilver_bal",
            "SledgeStagbreakerNEW_bal",
            "SledgeStone_bal",
            "SledgeTemplar_bal",

            // Spears
            "SpearBlackmetal_bal",
            "SpearFrosteel_bal",
            "SpearSilver_bal",

            "StaffCharred_bal",
            "StaffDruid_bal",
            "StaffDvergerFire_bal",
            "StaffDvergerHeal_bal",
            "StaffDvergerIce_bal",
            "StaffDvergerShield_bal",
            "StaffGreen_bal",
            "StaffShamanSkull_bal",
            "StaffVileSkull_bal",

            // Swords
            "SwordBetrayer_bal",
            "SwordBonemaw_bal",
            "SwordBone_bal",
            "SwordCarapace_bal",
            "SwordChitin_bal",
            "SwordCrystal_bal",
            "SwordDarkSteel_bal",
            "SwordFader_bal",
            "SwordFakeSilver_Bal",
            "SwordFrosteel_bal",
            "SwordThorium_bal",
            "SwordMythic_bal",
            "SwordRoot_bal",
            "SwordTaunt_bal",

            // Two-handed Swords
            "THSwordBlackmetal_bal",
            "THSwordBone_bal",
            "THSwordBronze_bal",
            "THSwordChitin_bal",
            "THSwordFrosteel_bal",
            "THSwordGoblinKing_bal",
            "THSwordThorium_bal",
            "THSwordMuspellEdge_bal",
            "THSwordNorger_bal",
            "THSwordSilver_bal",

            // Vials
            "VialAcid_bal",
            "VialAlchemistFire_bal",
            "VialBottledWinter_bal",
            "VialElementalBrew_bal"
        };
    }
}
