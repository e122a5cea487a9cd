/*
 * Rebalances equipment prefabs in place. GetArmors filters a prefab by its name and item type,
 * then reads three tier values for it from ArmorTierIndex. It hands stats and perks to the cape,
 * belt or armor applier that matches the slot, and lays any hand-written ItemOverride on top.
 * TryAutoRegisterArmor fills the same tier index and calls the armor-type registry for prefabs
 * that have no entry, guessing a Light, Medium or Heavy type from the item's modifiers and a
 * fractional tier from its base armor. GetArmors ignores any prefab that has no tier entry, so an
 * unlisted helmet, chest, legs or cape is only balanced if its entry exists before GetArmors runs
 * for it, for example after TryAutoRegisterArmor has handled it.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Equipment;

/// <summary>
/// Holds three static tables keyed by exact prefab name, using the default case-sensitive string
/// comparison. GetArmors tests skipList before anything else. NoPerks turns off both perk kinds by
/// default. ItemOverrides entries are applied after stats and perks. skipList is public and only
/// its reference is readonly, so other code can add or remove names, and the change takes effect on
/// the next GetArmors call. In ItemOverrides, an entry whose Resist map is empty still counts as an
/// override: ApplyOverride sees a non-null map and clears that prefab's resistances.
/// </summary>
public static class ArmorBalancer
{
    /// <summary>
    /// Prefabs in the skip list don't get any modifications.
    /// </summary>
    public static readonly HashSet<string> skipList = new HashSet<string>
    {
        "GoblinHelmet", "Charred_Helmet", "HelmetMidsummerCrown",
        "HelmetHat1", "HelmetHat10", "HelmetHat2", "HelmetHat3", "HelmetHat4", "HelmetHat5",
        "HelmetHat6", "HelmetHat7", "HelmetHat8", "HelmetHat9", "HelmetFishingHat",
        "HelmetStrawHat", "HelmetYule", "ArmorDress1", "ArmorDress10", "ArmorDress2",
        "ArmorDress3", "ArmorDress4", "ArmorDress5", "ArmorDress6", "ArmorDress7",
        "ArmorDress8", "ArmorDress9", "ArmorTunic1", "ArmorTunic10", "ArmorTunic2",
        "ArmorTunic3", "ArmorTunic4", "ArmorTunic5", "ArmorTunic6", "ArmorTunic7",
        "ArmorTunic8", "ArmorTunic9", "ArmorHarvester1", "ArmorHarvester2",
    };

    /// <summary>
    /// Prefabs that receive no item-type or armor-type perk unless their override says otherwise.
    /// Stats still apply.
    /// </summary>
    private static readonly HashSet<string> NoPerks = new HashSet<string>
    {
        "ArmorRagsChest",
        "ArmorRagsLegs",
        "HelmetRags_bal",
        "CapeRags_bal",
    };

    // Per-prefab overrides applied after base stats and tier application.
    private static readonly Dictionary<string, ItemOverride> ItemOverrides = new Dictionary<string, ItemOverride>
    {
        { "ArmorThoriumChest_bal",         new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorThoriumLegs_bal",          new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorBearChest_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "ArmorCupronickelChest_bal",     new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Pierce, 1 }} } },
        { "ArmorCupronickelLegs_bal",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "ArmorBronzeChest",              new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "ArmorBronzeLegs",               new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "ArmorCarapaceChest",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorCarapaceLegs",             new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorChitinChest_bal",          new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Slash,  1 }} } },
        { "ArmorChitinLegs_bal",           new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Slash,  1 }} } },
        { "ArmorCultistChest_bal",         new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Spirit, -1 }} } },
        { "ArmorCultistLegs_bal",          new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Spirit, -1 }} } },
        { "ArmorDruidChest_bal",           new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Poison, 1 }, { HitData.DamageType.Fire,   -1 }} } },
        { "ArmorDruidLegs_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Poison, 1 }, { HitData.DamageType.Fire,   -1 }} } },
        { "ArmorEminenceChest_bal",        new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorEminenceLegs_bal",         new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorFenringChest",             new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   -1 }, { HitData.DamageType.Lightning, 1 }} } },
        { "ArmorFenringLegs",              new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   -1 }, { HitData.DamageType.Lightning, 1 }} } },
        { "ArmorFrosteelChest_bal",        new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Fire,   1 }} } },
        { "ArmorFrosteelLegs_bal",         new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Fire,   1 }} } },
        { "ArmorHabrokSkinLegs_bal",       new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Blunt,  1 }} } },
        { "ArmorHeavyTrollChest_bal",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Blunt,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorHeavyTrollLegs_bal",       new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "ArmorIronBlackmetalChest_bal",  new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Slash,  1 }} } },
        { "ArmorIronBlackmetalLegs_bal",   new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorIronBronzeChest_bal",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Slash,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorIronBronzeLegs_bal",       new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "ArmorIronChest",                new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorIronDarkChest_bal",        new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorIronDarkLegs_bal",         new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "ArmorIronLegs",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "ArmorIronPlateLegs_bal",        new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Slash,  1 }} } },
        { "ArmorIronShinLegs_bal",         new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Blunt,  1 }} } },
        { "ArmorIronSilverChest_bal",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Spirit, 1 }} } },
        { "ArmorIronSilverLegs_bal",       new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Spirit, 1 }} } },
        { "ArmorLeatherChest",             new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "ArmorLeatherLegs",              new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "ArmorLoxChest_bal",             new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Blunt,  1 }} } },
        { "ArmorLoxHideLegs_bal",          new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Blunt,  1 }} } },
        { "ArmorLoxLegs_bal",              new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Blunt,  1 }} } },
        { "ArmorMageChest",                new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Poison, 1 }} } },
        { "ArmorMageChest_Ashlands",       new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   1 }} } },
        { "ArmorMageLegs",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Poison, 1 }} } },
        { "ArmorMageLegs_Ashlands",        new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   1 }} } },
        { "ArmorMercChest_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Pierce, 1 }, { HitData.DamageType.Slash,  1 }} } },
        { "ArmorMercLegs_bal",             new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorPaddedCuirass",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Blunt,  1 }} } },
        { "ArmorPaddedGreaves",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorRagsChest",                new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "ArmorRagsLegs",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "ArmorRootChest",                new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   -1 }} } },
        { "ArmorRootLegs",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   -1 }} } },
        { "ArmorSerpentLordChest_bal",     new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }, { HitData.DamageType.Lightning, 1 }} } },
        { "ArmorSerpentLordLegs_bal",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }, { HitData.DamageType.Lightning, 1 }} } },
        { "ArmorShamanChest_bal",          new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   1 }, { HitData.DamageType.Spirit, 1 }} } },
        { "ArmorShamanLegs_bal",           new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Spirit, 1 }} } },
        { "ArmorSkaldChest_bal",           new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Lightning, 1 }} } },
        { "ArmorSkaldLegs_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Lightning, 1 }} } },
        { "ArmorTrollIronChest_bal",       new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorTrollLeatherChest",        new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "ArmorTrollLeatherLegs",         new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "ArmorWolfChest",                new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Spirit, 1 }} } },
        { "ArmorWolfLegs",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Spirit, 1 }} } },

        { "HelmetThorium_bal",             new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "HelmetCupronickel_bal",         new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "HelmetBronze",                  new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "HelmetCarapace",                new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "HelmetChitin_bal",              new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Pierce, 1 }} } },
        { "HelmetCultist_bal",             new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   -1 }} } },
        { "HelmetCrown_bal",               new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Spirit, 3 }} } },
        { "HelmetDarkHood_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Poison, 1 }} } },
        { "HelmetDrake",                   new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Slash,  1 }} } },
        { "HelmetDruid_bal",               new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Poison, 1 }, { HitData.DamageType.Fire,   -1 }} } },
        { "HelmetEminence_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "HelmetFallenKing_bal",          new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Fire,   2 }, { HitData.DamageType.Spirit, 2 }, { HitData.DamageType.Lightning, 2 }} } },
        { "HelmetFrosteel_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "HelmetGoblinSlayer_bal",        new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Spirit, 1 }, { HitData.DamageType.Fire, 1 }} } },
        { "HelmetHeavyTroll_bal",          new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Blunt,  1 }} } },
        { "HelmetIron",                    new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Pierce, 1 }} } },
        { "HelmetIronNew_bal",             new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Slash,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "HelmetLeather",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "HelmetLeatherNew_bal",          new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "HelmetLox_bal",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "HelmetMage",                    new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Spirit, 1 }} } },
        { "HelmetMage_Ashlands",           new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Fire,   1 }} } },
        { "HelmetMerc_bal",                new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Pierce, 1 }, { HitData.DamageType.Blunt,  1 }} } },
        { "HelmetVanadium_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   1 }, { HitData.DamageType.Spirit, 1 }} } },
        { "HelmetPadded",                  new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "HelmetRags_bal",                new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "HelmetRoot",                    new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Poison, 1 }, { HitData.DamageType.Fire,   -1 }} } },
        { "HelmetSerpentLord_bal",         new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Lightning, 1 }} } },
        { "HelmetShaman_bal",              new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Fire,   1 }, { HitData.DamageType.Lightning, 1 }} } },
        { "HelmetSilverNew_bal",           new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Spirit, 1 }, { HitData.DamageType.Slash, 1 }} } },
        { "HelmetSkald_bal",               new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Lightning, 1 }} } },
        { "HelmetTrollLeather",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "HelmetWizardHat_bal",           new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Spirit, 1 }, { HitData.DamageType.Lightning, 1 }} } },
        { "HelmetWolfHead_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Blunt,  1 }} } },
        { "HelmetWizardGreenHat_bal",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Poison, 1 }} } },
        { "HelmetWizardBlackHat_bal",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   1 }} } },

        { "ArmorAshlandsMediumChest",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   1 }} } },
        { "ArmorAshlandsMediumlegs",       new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   1 }} } },
        { "HelmetAshlandsMediumHood",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   1 }} } },
        { "ArmorPaddedBronzeCuirass_bal",  new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "HelmetPaddedBronze_bal",        new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "HelmetBronzeHorn_bal",          new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Pierce, 1 }} } },
        { "HelmetBellBlack_bal",           new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Blunt,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "HelmetBellIron_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Blunt,  1 }} } },
        { "HelmetBellSteel_bal",           new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Slash,  1 }} } },
        { "HelmetIronHide_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "HelmetIronRider_bal",           new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Slash,  1 }} } },
        { "HelmetDragonPlate_bal",         new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Spirit, 1 }} } },
        { "ArmorBronzeShinLegs_bal",       new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "ArmorTrollBlackmetalChest_bal", new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "ArmorTrollSilverChest_bal",     new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }, { HitData.DamageType.Spirit, 1 }} } },
        { "ArmorDragonPlateChest_bal",     new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  3 }} } },
        { "ArmorDragonPlateLegs_bal",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Lightning, 2 }} } },
        { "HelmetAntler_bal",              new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Pierce, 1 }} } },
        { "ArmorNecromancerChest_bal",     new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Spirit, 1 }} } },
        { "ArmorNecromancerLegs_bal",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Spirit, 1 }} } },
        { "ArmorCarapaceMediumChest_bal",  new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "ArmorCarapaceMediumLegs_bal",   new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "HelmetVileHood_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Lightning, 1 }} } },
        { "HelmetBlackmetalScrap_bal",     new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "HelmetBlackmetalHorn_bal",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Pierce, 1 }} } },
        { "HelmetIronCapHorned_bal",       new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "ArmorBronzeLegguards_bal",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "ArmorIronLegguards_bal",        new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "HelmetDarksteelBlackhorn_bal",  new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   1 }} } },
        { "HelmetPirateBandana",           new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Lightning, 1 }} } },
        { "HelmetPirateHat",               new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Lightning, 1 }} } },
        { "ArmorFlametalChest",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   1 }} } },
        { "ArmorFlametalLegs",             new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   1 }} } },
        { "HelmetFlametal",                new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   1 }} } },
        { "HelmetFenring",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Spirit, 1 }} } },
        { "HelmetDverger",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Blunt,  1 }} } },
        { "HelmetPointyHat",               new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "HelmetFishingHat",              new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "HelmetSweatBand",               new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "HelmetLeatherCap_bal",          new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "ArmorPriest_bal",               new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "HelmetOdin",                    new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Pierce, 2 }} } },
        { "HelmetBronzeHorned_bal",        new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {} } },
        { "HelmetInfernalNomad_bal",       new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Poison, 2 }} } },
        { "HelmetCarapaceBronze_bal",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Pierce, 1 }} } },
        { "HelmetDragonSpike_bal",         new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }} } },
        { "HelmetIronHeavyPlate_Bal",      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "ArmorBronzeLeatherChest_bal",   new ItemOverride { } },

        { "CapeInfernalNomad_bal",         new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Fire,   2 }} } },
        { "CapeBri_bal",                   new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Blunt,  3 }} } },
        { "CapeCootie_bal",                new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Fire,   1 }, { HitData.DamageType.Spirit, 1 }} } },
        { "CapeCon_bal",                   new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  3 }, { HitData.DamageType.Pierce, 3 }} } },
        { "CapeHaloa_bal",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  3 }, { HitData.DamageType.Spirit, 3 }} } },
        { "CapeHobo_bal",                  new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Poison, 2 }} } },
        { "CapeAsh",                       new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Fire,   1 }} } },
        { "CapeSailor",                    new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Lightning, 1 }} } },
        { "CapeDrakeScale_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  3 }, { HitData.DamageType.Pierce, 1 }} } },
        { "CapeVileHide_bal",              new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Poison, 1 }} } },
        { "CapeSerpent_bal",               new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Lightning, 1 }} } },
        { "CapeHeavyBear_bal",             new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   1 }} } },
        { "CapeLinen",                     new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   -1 }, { HitData.DamageType.Poison, 1 }} } },
        { "CapeClaws_bal",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   -1 }, { HitData.DamageType.Lightning, 1 }} } },
        { "CapeCultist_bal",               new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Spirit, 1 }, { HitData.DamageType.Fire, -1 }} } },
        { "CapeBloody_bal",                new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Spirit, 1 }} } },
        { "CapeChain_bal",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  -1 }, { HitData.DamageType.Fire,  -1 }, { HitData.DamageType.Slash, 2 }, { HitData.DamageType.Pierce, 2 }} } },
        { "CapeFeather",                   new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Spirit, 1 }} } },
        { "CapeAshtyrant_bal",             new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Fire,   1 }} } },
        { "CapeAsksvin",                   new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Fire,   1 }} } },
        { "CapeBear_bal",                  new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "CapeNorth_bal",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  3 }} } },
        { "CapeSwamp_bal",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "CapeHeavyStraw_bal",            new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }, { HitData.DamageType.Fire,   -1 }} } },
        { "CapeTrollHide",                 new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "CapeWolf",                      new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Pierce, 1 }} } },
        { "CapeBlackWolf_bal",             new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }, { HitData.DamageType.Blunt,  1 }} } },
        { "CapeFox_bal",                   new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  1 }} } },
        { "CapeLox",                       new ItemOverride { Resist = new Dictionary<HitData.DamageType, int> {{ HitData.DamageType.Frost,  2 }} } },

        { "ArmorBerserkerChest",           new ItemOverride { Armor = 5,  Movement = -0.01f } },
        { "ArmorBerserkerLegs",            new ItemOverride { Armor = 6,  Movement = -0.02f } },
        { "HelmetBerserkerHood",           new ItemOverride { Armor = 4,  Movement = 0.00f } },
        { "ArmorBerserkerUndeadChest",     new ItemOverride { Movement = -0.02f } },
        { "ArmorBerserkerUndeadLegs",      new ItemOverride { Movement = -0.01f } },
        { "HelmetBerserkerUndead",         new ItemOverride { Movement = 0.00f } },
    };

    /// <summary>
    /// Catches already loaded armor prefabs, then runs ApplyStats() and ApplyPerk() if not in SkipList.
    /// </summary>
    public static void GetArmors(GameObject go)
    {
        // The null test runs first so go.name is never read on a null object. Contains("Npc") is a
        // case-sensitive substring match anywhere in the name, while skipList needs the whole name
        // to match exactly.
        if (go == null || go.name.Contains("Npc") || skipList.Contains(go.name))
            return;

        // The property pattern succeeds only when the ItemDrop component exists and both
        // m_itemData and its m_shared are non-null. itemDrop is bound only in that case, so the
        // lines below can dereference it freely.
        if (go.GetComponent<ItemDrop>() is not { m_itemData: { m_shared: not null } } itemDrop)
            return;

        // The raw prefab name is the key for every lookup that follows: the belt registry, the
        // tier index, the armor-type registry, NoPerks and ItemOverrides. A prefab whose name
        // differs in case or suffix from a table key finds no match in that table.
        string s = go.name;
        ItemDrop.ItemData.SharedData data = itemDrop.m_itemData.m_shared;

        // Allow capes (shoulder), armor pieces (helmet/chest/legs), hands and belts (utility) through.
        if (data?.m_itemType is not ItemDrop.ItemData.ItemType.Shoulder
            and not ItemDrop.ItemData.ItemType.Chest
            and not ItemDrop.ItemData.ItemType.Legs
            and not ItemDrop.ItemData.ItemType.Helmet
            and not ItemDrop.ItemData.ItemType.Hands
            and not ItemDrop.ItemData.ItemType.Utility)
            return;

        // Belts resolve through their own registry. A successfully resolved
        // BeltDefinition is the dispatch signal; anything else falls through to skip.
        BeltDefinition? beltDef = null;
        // The && short-circuits, so BeltDefinitionRegistry.TryGet is only consulted for Utility
        // items. For every other slot, beltDef stays null and isBelt is false. A Utility item that
        // is not in the belt registry continues with isBelt false and is handled by the check
        // below and the Utility branch.
        bool isBelt = data.m_itemType == ItemDrop.ItemData.ItemType.Utility
                      && BeltDefinitionRegistry.TryGet(s, out beltDef);

        // Items must have a tier entry and, unless they are belts, a registered ArmorType.
        if (!ArmorTierIndex._map.ContainsKey(s) || !(isBelt || ResistanceUtils.ArmorTypeByPrefab.ContainsKey(s)))
        {
            // Exit when the prefab has no tier entry, or when it is not a resolved belt and has no
            // registered armor type. A registered belt still needs its own ArmorTierIndex entry. A
            // helmet, chest, legs or cape needs both a tier entry and an ArmorTypeByPrefab entry.
            return;
        }

        // The triple carries three separate tiers, so stats, the item-type perk and the armor-type
        // perk can scale at different levels for the same prefab. Auto-registered items get the
        // same value in all three.
        TierTriple tiers = ArmorTierIndex.GetOrDefault(s);
        // statsTier feeds the cape and armor stat appliers. The belt branch takes its values from
        // beltDef and receives none of these three tiers.
        float statsTier = tiers.StatsTier;
        float itemPerkTier = tiers.ItemPerkTier;
        float armorPerkTier = tiers.ArmorPerkTier;

        // Look up per-item overrides
        ItemOverride? ov = null;
        // ov stays null when the prefab has no override. Every later use is guarded by
        // hasOverride, which is what the null-forgiving ov! relies on.
        bool hasOverride = ItemOverrides.TryGetValue(s, out ov);

        // Membership in NoPerks sets both perk flags to false together. It does not touch stats,
        // durability or the override step, which still run for those prefabs.
        bool applyItemPerk = !NoPerks.Contains(s);
        bool applyArmorPerk = !NoPerks.Contains(s);
        // Durability reset defaults to true for every item. It is handed to whichever stat applier
        // runs below, and only an override can switch it off.
        bool resetDurability = true;

        // Each nullable override flag wins in either direction when it has a value. A NoPerks
        // prefab can get its perks back with true, and any other prefab can lose them with false.
        // A null flag keeps the default set above.
        if (hasOverride && ov!.ApplyItemTypePerks.HasValue) applyItemPerk = ov.ApplyItemTypePerks.Value;
        if (hasOverride && ov!.ApplyArmorTypePerks.HasValue) applyArmorPerk = ov.ApplyArmorTypePerks.Value;
        // This flag governs only the appliers' durability handling. Setting MaxDurability in
        // ApplyOverride refills current durability on its own, whatever this flag says.
        if (hasOverride && ov!.ResetCurrentDurabilityToMax.HasValue) resetDurability = ov.ResetCurrentDurabilityToMax.Value;

        // ---- Apply stats (cape / armor / belt branch) ----
        if (data.m_itemType is ItemDrop.ItemData.ItemType.Shoulder)
        {
            // Capes go through their own applier with statsTier. Only applyArmorPerk is consulted
            // in this branch, so an ApplyItemTypePerks value has no effect on Shoulder items.
            CapeTierApplier.ApplyCapeStats(go, statsTier, resetDurability);
            if (applyArmorPerk)
            {
                // The armor-type text is read only when a cape perk will actually be applied.
                string capeType = ResistanceUtils.GetArmorTypeText(go);
                // A null or empty type text falls back to "Light", so the cape perk lookup always
                // receives a type name.
                if (string.IsNullOrEmpty(capeType)) capeType = "Light";
                // The cape perk scales with armorPerkTier, not statsTier, so a cape can have
                // strong stats and a weaker perk, or the reverse, when the triple's values differ.
                CapeTierApplier.ApplyCapePerk(data, capeType, armorPerkTier);
            }
        }
        else if (data.m_itemType is ItemDrop.ItemData.ItemType.Utility)
        {
            // A Utility item reaches this point without a belt definition only when it has both a
            // tier entry and an armor-type entry. It leaves here with no stats applied and no
            // override step.
            if (!isBelt) return;
            // isBelt is true only when TryGet returned true, which is what the ! on beltDef relies
            // on. Belts take no perk calls here; whatever they receive comes from ApplyBelt and
            // the override step below.
            BeltApplier.ApplyBelt(go, beltDef!, resetDurability);
        }
        else if (data.m_itemType is ItemDrop.ItemData.ItemType.Chest
                                  or ItemDrop.ItemData.ItemType.Legs
                                  or ItemDrop.ItemData.ItemType.Helmet)
        {
            // The order is stats first, then the item-type perk, then the armor-type perk. The
            // override block after the branch runs last of all, so its absolute values replace
            // anything these three calls set.
            ArmorTierApplier.ApplyStats(go, statsTier, resetDurability);
            // The item-type perk is keyed by slot (Chest, Legs or Helmet) and scaled by
            // itemPerkTier. It is skipped for NoPerks prefabs unless an override sets
            // ApplyItemTypePerks to true.
            if (applyItemPerk)
                ArmorTierApplier.ApplyItemTypePerk(data, data.m_itemType, itemPerkTier);

            // Unlike the cape branch, the type text is resolved even when applyArmorPerk is false.
            // The result is unused in that case.
            string armorType = ResistanceUtils.GetArmorTypeText(go);
            // Missing type text defaults to "Light", the same fallback capes use, so
            // ApplyArmorTypePerk never receives an empty name.
            if (string.IsNullOrEmpty(armorType)) armorType = "Light";
            if (applyArmorPerk)
            {
                // The armor-type perk takes both the type name and the slot, so Heavy legs and a
                // Heavy helmet can get different perks at the same armorPerkTier.
                ArmorTierApplier.ApplyArmorTypePerk(data, armorType, data.m_itemType, armorPerkTier);
            }
        }
        else
        {
            // Types with no branch above return here. Among the types let through by the filter at
            // the top, that means Hands. Such items receive no stats, no perks and no override.
            return;
        }

        // ---- Apply per-item overrides (final stat tweaks + resist edits) ----
        if (hasOverride)
            ApplyOverride(go, ov!);
    }

    private static bool IsArmorPiece(ItemDrop.ItemData.ItemType t) =>
        t == ItemDrop.ItemData.ItemType.Helmet
        || t == ItemDrop.ItemData.ItemType.Chest
        || t == ItemDrop.ItemData.ItemType.Legs;

    /// <summary>
    /// Apply per-item ItemOverride after tier/perk are set. Uses the prefab's already-loaded
    /// SharedData.
    /// </summary>
    private static void ApplyOverride(GameObject go, ItemOverride ov)
    {
        // Looks ItemDrop up again from the GameObject rather than taking shared data from the
        // caller. A prefab without the component, or with null item data, is left untouched.
        if (go.GetComponent<ItemDrop>() is not { m_itemData: { m_shared: not null } } itemDrop)
            return;

        ItemDrop.ItemData.SharedData data = itemDrop.m_itemData.m_shared;

        // Absolute stat overrides
        if (ov.Armor.HasValue) data.m_armor = ov.Armor.Value;
        // Like the Armor line above, each HasValue check replaces the applier's result outright
        // instead of adjusting it. For example, ArmorBerserkerChest's Armor = 5 and Movement =
        // -0.01 leave m_armor at 5 and m_movementModifier at -0.01, whatever its statsTier
        // produced.
        if (ov.ArmorPerLevel.HasValue) data.m_armorPerLevel = ov.ArmorPerLevel.Value;
        if (ov.MaxDurability.HasValue)
        {
            // A MaxDurability override replaces the tier-derived maximum for this prefab.
            data.m_maxDurability = ov.MaxDurability.Value;
            // Current durability is refilled to the new maximum on the spot, independent of
            // ResetCurrentDurabilityToMax. With MaxDurability 800, m_durability also becomes 800.
            itemDrop.m_itemData.m_durability = data.m_maxDurability;
        }
        // Per-level durability growth is replaced, not added to, when the override sets it.
        if (ov.DurabilityPerLevel.HasValue) data.m_durabilityPerLevel = ov.DurabilityPerLevel.Value;
        // Replaces the drain value left by the appliers only when the override supplies one.
        if (ov.UseDurabilityDrain.HasValue) data.m_useDurabilityDrain = ov.UseDurabilityDrain.Value;
        // A Movement of 0.00f, as on HelmetBerserkerHood, is a real value and not an absence. It
        // sets m_movementModifier to zero, wiping any penalty the stat applier gave.
        if (ov.Movement.HasValue) data.m_movementModifier = ov.Movement.Value;

        // Stamina modifier absolute overrides
        SetIfHas(ref data.m_sneakStaminaModifier, ov.Sneak);
        // All absolute Set calls run before any Add call. An override with both Run = -0.1 and
        // RunAdd = 0.05 therefore ends at -0.05. With only RunAdd, the 0.05 lands on whatever the
        // tier and perk steps left.
        SetIfHas(ref data.m_attackStaminaModifier, ov.Attack);
        SetIfHas(ref data.m_runStaminaModifier, ov.Run);
        SetIfHas(ref data.m_dodgeStaminaModifier, ov.Dodge);
        SetIfHas(ref data.m_blockStaminaModifier, ov.Block);
        SetIfHas(ref data.m_swimStaminaModifier, ov.Swim);
        SetIfHas(ref data.m_jumpStaminaModifier, ov.Jump);
        // Eitr sets the regen modifier outright before its delta and the clamp below are applied.
        SetIfHas(ref data.m_eitrRegenModifier, ov.Eitr);

        // Stamina modifier deltas applied on top of current (tier + perk) values
        AddIfHas(ref data.m_sneakStaminaModifier, ov.SneakAdd);
        // Deltas accumulate onto the current field. An AttackAdd of -0.02 on an attack modifier of
        // -0.05 gives -0.07.
        AddIfHas(ref data.m_attackStaminaModifier, ov.AttackAdd);
        AddIfHas(ref data.m_runStaminaModifier, ov.RunAdd);
        AddIfHas(ref data.m_dodgeStaminaModifier, ov.DodgeAdd);
        AddIfHas(ref data.m_blockStaminaModifier, ov.BlockAdd);
        AddIfHas(ref data.m_swimStaminaModifier, ov.SwimAdd);
        AddIfHas(ref data.m_jumpStaminaModifier, ov.JumpAdd);
        // EitrAdd is applied before the clamp, so a base of 0.9 plus an EitrAdd of 0.3 gives 1.2,
        // which the clamp brings back to 1. The clamp runs for every overridden item, even one
        // without eitr fields, so a value such as -0.2 left by earlier steps becomes 0.
        AddIfHas(ref data.m_eitrRegenModifier, ov.EitrAdd);
        // Eitr regen is a multiplier-like value; clamp to a sane range
        data.m_eitrRegenModifier = Mathf.Clamp(data.m_eitrRegenModifier, 0f, 1f);

        // Resists
        if (ov.Resist != null)
        {
            // This runs whenever Resist is non-null, including the empty maps in the table. Those
            // prefabs still have their resistances cleared here before SetResistances is called.
            ResistanceEditUtil.ClearResistances(go);
            // The integer values from the table, such as Frost 2 or Fire -1, are handed over
            // unchanged. How each number maps to a resistance level is decided inside
            // ResistanceEditUtil, along with how the ClearExistingResists flag is used.
            ResistanceEditUtil.SetResistances(go, ov.Resist, ov.ClearExistingResists);
        }
    }

    /// <summary>
    /// Passing the field by ref lets the helper write straight into the SharedData field without a
    /// temporary copy and write-back.
    /// </summary>
    private static void SetIfHas(ref float target, float? value)
    {
        // A null value leaves the target exactly as the tier and perk steps set it.
        if (value.HasValue) target = value.Value;
    }

    /// <summary>
    /// Same ref pattern as SetIfHas, but the override value is treated as a delta to add.
    /// </summary>
    private static void AddIfHas(ref float target, float? delta)
    {
        // A null delta leaves the target unchanged. Otherwise the value is added, so positive and
        // negative deltas both work.
        if (delta.HasValue) target += delta.Value;
    }

    /// <summary>
    /// Best-effort auto-registration so unknown armor still receives tier scaling and a perk.
    /// </summary>
    /// <param name="go">Item prefab GameObject (must have ItemDrop).</param>
    public static void TryAutoRegisterArmor(GameObject? go)
    {
        // Accepts a nullable GameObject and returns quietly on null instead of throwing.
        if (go == null) return;
        // Uses the same component and shared-data guard as GetArmors. Unlike GetArmors, no
        // skipList or "Npc" name test happens here, so those prefabs can still get index entries,
        // and GetArmors filters them out later.
        if (go.GetComponent<ItemDrop>() is not { m_itemData: { m_shared: not null } } itemDrop) return;

        var s = go.name;
        // The type filter below admits only capes and the three armor slots. Hands and Utility
        // items are never auto-registered, so belts and hand items need explicit entries.
        var data = itemDrop.m_itemData.m_shared;
        // Auto-register capes (shoulder) and armor pieces (helmet/chest/legs).
        if (data.m_itemType is not ItemDrop.ItemData.ItemType.Shoulder
            and not ItemDrop.ItemData.ItemType.Chest
            and not ItemDrop.ItemData.ItemType.Legs
            and not ItemDrop.ItemData.ItemType.Helmet)
            return;

        // An existing tier entry wins, and the prefab's armor type is not re-registered either.
        // This keeps hand-tuned entries from being overwritten by guesses.
        if (ArmorTierIndex._map.ContainsKey(s))
        {
            // Returning here also skips the diagnostic log, so only newly guessed prefabs are
            // reported.
            return; // already registered
        }

        // Guess armor type from the item's stat modifiers, movement penalty and base armor.
        var guessedType = GuessArmorType(data);

        // The guessed type is registered before the tier is computed, and the same enum value
        // feeds the armor-table lookup below.
        ResistanceUtils.RegisterArmorType(s, guessedType);

        // ToString yields the enum member name, such as "Heavy", which selects the per-type,
        // per-slot armor table together with the item's base armor.
        float tierFloat = GuessTierFloat(guessedType.ToString(), data.m_itemType, data.m_armor);
        // All three tiers get the same guessed value, so stats, the item-type perk and the
        // armor-type perk scale together for auto-registered items.
        var triple = new TierTriple(tierFloat, tierFloat, tierFloat);
        // The indexer adds the entry, so after this line GetArmors' tier check passes for this
        // prefab name.
        ArmorTierIndex._map[s] = triple;

        // Logs only when full diagnostics are enabled, showing the guessed type, the fractional
        // tier and the base armor that produced them.
        if (UnboundConfig.FullDiagnosticsEnabled)
            ModLog.Verbose("Armor", $"Auto-registered {s} -> ArmorType={guessedType}, Tier={tierFloat}, Armor={data.m_armor}");
    }

    /// <summary>
    /// The checks run in a fixed order and the first match wins. Gear with eitr regen 0.05 and
    /// block stamina -0.1 is classed Light, because the eitr test comes before the block test.
    /// </summary>
    private static ResistanceUtils.ArmorType GuessArmorType(ItemDrop.ItemData.SharedData s)
    {
        // A positive eitr regen modifier marks caster gear, which is classed as Light.
        if (s.m_eitrRegenModifier > 0.01f) return ResistanceUtils.ArmorType.Light;

        // A negative dodge stamina modifier marks Medium gear; a negative block stamina
        // modifier marks Heavy gear.
        if (s.m_dodgeStaminaModifier < -0.001f) return ResistanceUtils.ArmorType.Medium;
        // The -0.001 and 0.01 margins treat tiny values as zero, so a dodge modifier of -0.0005
        // does not count as Medium. Dodge is tested before block, so an item negative on both is
        // Medium.
        if (s.m_blockStaminaModifier < -0.001f) return ResistanceUtils.ArmorType.Heavy;

        // Movement-penalty and armor-value fallback.
        if (s.m_movementModifier <= -0.06f || s.m_armor >= 25) return ResistanceUtils.ArmorType.Heavy;
        // This is reached only when no modifier rule fired. A movement modifier of -0.04, or armor
        // of 15 to 24, gives Medium. For example, movement 0 with armor 18 is Medium, while
        // movement -0.06 or armor 25 would already have been Heavy.
        if (s.m_movementModifier <= -0.03f || s.m_armor >= 15) return ResistanceUtils.ArmorType.Medium;
        // Everything else is Light. For example, movement -0.02 with armor 14 passes neither
        // threshold.
        return ResistanceUtils.ArmorType.Light;
    }

    /// <summary>
    /// Maps armor value to float index between tier[0] and tier[7] so perk tier picking is smooth.
    /// Returns a value between 0 and 7 (inclusive, possibly fractional).
    /// </summary>
    private static float GuessTierFloat(string type, ItemDrop.ItemData.ItemType slot, float armorValue)
    {
        // The table depends on both type name and slot. The scan below expects its values in
        // ascending order, one per tier index.
        int[] arr = ArmorTierApplier.GetArmorTable(type, slot);
        // Find the index where armorValue falls; interpolate to a fractional value.
        for (int i = 0; i < arr.Length - 1; i++)
        {
            // Each step looks at one adjacent pair of table entries, treating index i as the lower
            // tier of that interval.
            int lo = arr[i], hi = arr[i + 1];
            // Both ends are inclusive. An armor value exactly equal to arr[3] first matches the
            // interval starting at index 2, which gives 2 + 1.0 = 3.0, the same index it would
            // have by itself.
            if (armorValue >= lo && armorValue <= hi)
            {
                // Linear interpolation inside the interval. With arr[2] = 10 and arr[3] = 14, an
                // armor value of 12 gives t = 0.5 and a result of 2.5.
                float t = (armorValue - lo) / (hi - lo);
                // The clamp caps the result at 7 even when the table has more than eight entries,
                // keeping it in the 0 to 7 range that perk tier picking expects.
                return Mathf.Clamp(i + t, 0, 7);
            }
        }
        // Below tier 0 → clamp to 0 ; above tier 7 → clamp to 7
        if (armorValue < arr[0]) return 0;
        // Reached when the armor value lies above every table entry, or when no interval matched
        // and the value is not below the first entry. Either way the item is placed at the top
        // tier, 7.
        return 7;
    }
}
