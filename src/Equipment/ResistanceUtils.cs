/*
 * Turns equipped gear into resistance numbers and labels. Each damage modifier is placed on a -3
 * (Very Weak) to 4 (Immune) scale, averaged per item over physical or elemental types, and
 * weighted by slot, and empty helmet, chest or leg slots can count as -1. Three paths do the
 * weighting: a per-group average, a per-damage-type average, and a per-player snapshot that is
 * cached until an equipped item or its modifier list changes. A prefab-name table classes armor as
 * Light, Medium or Heavy and carries a version counter that its mutator methods raise. Helpers
 * convert modifiers to floats and text and merge gear values with status-effect values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.CompilerServices;

namespace Brivovel.Equipment
{
    /// <summary>
    /// All state here is static and process-wide: the prefab table and its counter, the slot-weight
    /// table and the snapshot cache. None of it is guarded by a lock.
    /// </summary>
    public static class ResistanceUtils
    {
        #region ArmorType Mapping

        /// <summary>
        /// The numeric values matter because default(ArmorType) is Heavy (0). That is the value a
        /// failed dictionary lookup leaves in an out parameter.
        /// </summary>
        public enum ArmorType
        {
            Heavy = 0,
            Medium = 1,
            Light = 2,
            /// <summary>
            /// The shield prefabs in the table below are classed as Light, Medium or Heavy instead
            /// of by this value: bucklers are Light and towers are Heavy.
            /// </summary>
            Shield = 3,
            /// <summary>
            /// GetArmorType returns this for any miss, and TryGetArmorType returns it only for a
            /// null or empty id.
            /// </summary>
            Unknown = 4
        }

        // Centralized mapping of prefab name to armor type. Exposed for lookups elsewhere.
        public static readonly Dictionary<string, ArmorType> ArmorTypeByPrefab = new Dictionary<string, ArmorType>()
        {
            { "BeltLeather_bal", ArmorType.Light },
            { "BeltTroll_bal", ArmorType.Light },
            { "BeltLightIron_bal", ArmorType.Light },
            { "BeltLeatherWolf_bal", ArmorType.Light },
            { "BeltSailor_bal", ArmorType.Light },
            { "BeltAssasin_bal", ArmorType.Light },
            { "BeltAshen_bal", ArmorType.Light },
            { "BeltNorn_bal", ArmorType.Light },
            { "ArmorCultistChest_bal", ArmorType.Light },
            { "ArmorCultistLegs_bal", ArmorType.Light },
            { "ArmorDruidChest_bal", ArmorType.Light },
            { "ArmorDruidLegs_bal", ArmorType.Light },
            { "ArmorEminenceChest_bal", ArmorType.Light },
            { "ArmorEminenceLegs_bal", ArmorType.Light },
            { "ArmorTrollLeatherChest", ArmorType.Light },
            { "ArmorTrollLeatherLegs", ArmorType.Light },
            { "ArmorMageChest", ArmorType.Light },
            { "ArmorMageChest_Ashlands", ArmorType.Light },
            { "ArmorMageLegs", ArmorType.Light },
            { "ArmorMageLegs_Ashlands", ArmorType.Light },
            { "ArmorNecromancerChest_bal", ArmorType.Light },
            { "ArmorNecromancerLegs_bal", ArmorType.Light },
            { "ArmorPriest_bal", ArmorType.Light },
            { "ArmorShamanChest_bal", ArmorType.Light },
            { "ArmorShamanLegs_bal", ArmorType.Light },
            { "ArmorDeepNorthMageChest", ArmorType.Light },
            { "ArmorDeepNorthMagelegs", ArmorType.Light },
            { "CapeDeepNorthMage", ArmorType.Light },
            { "HelmetDNMage", ArmorType.Light },
            { "ArmorSkaldChest_bal", ArmorType.Light },
            { "ArmorSkaldLegs_bal", ArmorType.Light },
            { "ArmorWolfbaneChest_bal", ArmorType.Light },
            { "ArmorBronzeLeatherChest_bal", ArmorType.Light },
            { "ArmorThickLeatherChest_bal", ArmorType.Light },
            { "ArmorThickHideLegs_bal", ArmorType.Light },
            { "CapeAshtyrant_bal", ArmorType.Light },
            { "CapeCootie_bal", ArmorType.Light },
            { "CapeFeather", ArmorType.Light },
            { "CapeFox_bal", ArmorType.Light },
            { "CapeInfernalNomad_bal", ArmorType.Light },
            { "CapeLinen", ArmorType.Light },
            { "CapeTest", ArmorType.Light },
            { "CapeTrollHide", ArmorType.Light },
            { "HelmetGreenHood_bal", ArmorType.Light },
            { "HelmetWideHood_bal", ArmorType.Light },
            { "HelmetLeatherStraw_bal", ArmorType.Light },
            { "HelmetBlackmetalScrap_bal", ArmorType.Light },
            { "HelmetCrown_bal", ArmorType.Light },
            { "HelmetCultist_bal", ArmorType.Light },
            { "HelmetDarkHood_bal", ArmorType.Light },
            { "HelmetDruid_bal", ArmorType.Light },
            { "HelmetDverger", ArmorType.Light },
            { "HelmetEminence_bal", ArmorType.Light },
            { "HelmetTrollLeather", ArmorType.Light },
            { "HelmetLoxHood_bal", ArmorType.Light },
            { "HelmetMage", ArmorType.Light },
            { "HelmetMage_Ashlands", ArmorType.Light },
            { "HelmetPointyHat", ArmorType.Light },
            { "HelmetRoughHood_bal", ArmorType.Light },
            { "HelmetShaman_bal", ArmorType.Light },
            { "HelmetSkald_bal", ArmorType.Light },
            { "HelmetVileHood_bal", ArmorType.Light },
            { "HelmetVileSkull_bal", ArmorType.Light },
            { "HelmetWizardBlackHat_bal", ArmorType.Light },
            { "HelmetWizardGreenHat_bal", ArmorType.Light },
            { "HelmetWizardHat_bal", ArmorType.Light },
            { "HelmetHoodedHat_bal", ArmorType.Light },
            { "HelmetLinenHood_bal", ArmorType.Light },
            { "HelmetLeatherHood_bal", ArmorType.Light },
            { "HelmetRedJuteHood_bal", ArmorType.Light },
            { "BeltDeerHide_bal", ArmorType.Medium },
            { "BeltBronze_bal", ArmorType.Medium },
            { "BeltIron_bal", ArmorType.Medium },
            { "BeltSilver_bal", ArmorType.Medium },
            { "BeltForester_bal", ArmorType.Medium },
            { "BeltBlackmetal_bal", ArmorType.Medium },
            { "BeltVidar_bal", ArmorType.Medium },
            { "BeltFlametal_bal", ArmorType.Medium },
            { "BeltBloodgold_bal", ArmorType.Medium },
            { "ArmorDeepNorthMediumChest", ArmorType.Medium },
            { "ArmorDeepNorthMediumlegs", ArmorType.Medium },
            { "CapeDeepNorth", ArmorType.Medium },
            { "HelmetDNMediumHood", ArmorType.Medium },
            { "ArmorAshlandsMediumChest", ArmorType.Medium },
            { "ArmorAshlandsMediumlegs", ArmorType.Medium },
            { "ArmorBerserkerChest", ArmorType.Medium },
            { "ArmorBerserkerLegs", ArmorType.Medium },
            { "ArmorBerserkerUndeadChest", ArmorType.Medium },
            { "ArmorBerserkerUndeadLegs", ArmorType.Medium },
            { "ArmorBlackmetalRangerChest_bal", ArmorType.Medium },
            { "ArmorCarapaceChest", ArmorType.Medium },
            { "ArmorCarapaceLegs", ArmorType.Medium },
            { "ArmorCarapaceMediumChest_bal", ArmorType.Medium },
            { "ArmorCarapaceMediumLegs_bal", ArmorType.Medium },
            { "ArmorChitinChest_bal", ArmorType.Medium },
            { "ArmorChitinLegs_bal", ArmorType.Medium },
            { "ArmorFenringChest", ArmorType.Medium },
            { "ArmorFenringLegs", ArmorType.Medium },
            { "ArmorFurIronPaddedLegs_bal", ArmorType.Medium },
            { "ArmorHabrokSkinLegs_bal", ArmorType.Medium },
            { "ArmorRagsChest", ArmorType.Medium },
            { "ArmorRagsLegs", ArmorType.Medium },
            { "ArmorLeatherChest", ArmorType.Medium },
            { "ArmorLeatherLegs", ArmorType.Medium },
            { "ArmorLoxChest", ArmorType.Medium },
            { "ArmorLoxLegs", ArmorType.Medium },
            { "ArmorNickelHarnessChest_bal", ArmorType.Medium },
            { "ArmorPaddedBronzeCuirass_bal", ArmorType.Medium },
            { "ArmorBronzeShinLegs_bal", ArmorType.Medium },
            { "ArmorPaddedCuirass", ArmorType.Medium },
            { "ArmorPaddedGreaves", ArmorType.Medium },
            { "ArmorRootChest", ArmorType.Medium },
            { "ArmorRootLegs", ArmorType.Medium },
            { "ArmorSerpentLordChest_bal", ArmorType.Medium },
            { "ArmorSerpentLordLegs_bal", ArmorType.Medium },
            { "ArmorTrollIronChest_bal", ArmorType.Medium },
            { "ArmorTrollSilverChest_bal", ArmorType.Medium },
            { "CapeAsksvin", ArmorType.Medium },
            { "CapeBlackWolf_bal", ArmorType.Medium },
            { "CapeBloody_bal", ArmorType.Medium },
            { "CapeClaws_bal", ArmorType.Medium },
            { "CapeCultist_bal", ArmorType.Medium },
            { "CapeRags_bal", ArmorType.Medium },
            { "CapeBear_bal", ArmorType.Medium },
            { "CapeDeerHide", ArmorType.Medium },
            { "CapeHaloa_bal", ArmorType.Medium },
            { "CapeHobo_bal", ArmorType.Medium },
            { "CapeOdin", ArmorType.Medium },
            { "CapeSailor", ArmorType.Medium },
            { "CapeSerpent_bal", ArmorType.Medium },
            { "CapeStained_bal", ArmorType.Medium },
            { "CapeSwamp_bal", ArmorType.Medium },
            { "CapeVileHide_bal", ArmorType.Medium },
            { "HelmetBlackHood_bal", ArmorType.Medium },
            { "HelmetWolfHideHood_bal", ArmorType.Medium },
            { "HelmetAshlandsMediumHood", ArmorType.Medium },
            { "HelmetBerserkerHood", ArmorType.Medium },
            { "HelmetBerserkerUndead", ArmorType.Medium },
            { "HelmetCarapace", ArmorType.Medium },
            { "HelmetChitin_bal", ArmorType.Medium },
            { "HelmetFallenKing_bal", ArmorType.Light },
            { "HelmetFenring", ArmorType.Medium },
            { "HelmetFishingHat", ArmorType.Medium },
            { "HelmetHabrokHood_bal", ArmorType.Medium },
            { "HelmetInfernalNomad_bal", ArmorType.Medium },
            { "HelmetIronCapHorned_bal", ArmorType.Medium },
            { "HelmetIronKettle_bal", ArmorType.Medium },
            { "HelmetRags_bal", ArmorType.Medium },
            { "HelmetLeather", ArmorType.Medium },
            { "HelmetLox", ArmorType.Medium },
            { "HelmetLeatherCap_bal", ArmorType.Medium },
            { "HelmetLeatherNew_bal", ArmorType.Medium },
            { "HelmetOdin", ArmorType.Medium },
            { "HelmetPadded", ArmorType.Medium },
            { "HelmetPaddedBronze_bal", ArmorType.Medium },
            { "HelmetRanger_bal", ArmorType.Medium },
            { "HelmetRoot", ArmorType.Medium },
            { "HelmetSerpentLord_bal", ArmorType.Medium },
            { "HelmetSweatBand", ArmorType.Medium },
            { "HelmetThickTrollHide_bal", ArmorType.Medium },
            { "HelmetWolfHead_bal", ArmorType.Medium },
            { "HelmetCarapaceBlackmetal_bal", ArmorType.Medium },
            { "ArmorCarapaceBronzeChest_bal", ArmorType.Medium },
            { "ArmorCarapaceChitinChest_bal", ArmorType.Medium },
            { "ArmorCarapaceChitinLegs_bal", ArmorType.Medium },
            { "ArmorGoblinSlayerChest_bal", ArmorType.Medium },
            { "ArmorGoblinSlayerLegs_bal", ArmorType.Medium },
            { "BeltBoneReinforced_bal", ArmorType.Heavy },
            { "BeltHeavyBronze_bal", ArmorType.Heavy },
            { "BeltHeavyIron_bal", ArmorType.Heavy },
            { "BeltMountaineer_bal", ArmorType.Heavy },
            { "BeltLeatherLox_bal", ArmorType.Heavy },
            { "BeltThorium_bal", ArmorType.Heavy },
            { "BeltVanadium_bal", ArmorType.Heavy },
            { "BeltJotun_bal", ArmorType.Heavy },
            { "ArmorBronzePlateChest_bal", ArmorType.Heavy },
            { "ArmorBronzeLegionary_bal", ArmorType.Heavy },
            { "ArmorIronDarkChest_bal", ArmorType.Heavy },
            { "ArmorDarkSteelChest_bal", ArmorType.Heavy },
            { "ArmorDarkSteelLegs_bal", ArmorType.Heavy },
            { "ArmorThoriumChest_bal", ArmorType.Heavy },
            { "ArmorThoriumLegs_bal", ArmorType.Heavy },
            { "ArmorBearChest_bal", ArmorType.Heavy },
            { "ArmorBronzeChest", ArmorType.Heavy },
            { "ArmorBronzeLegs", ArmorType.Heavy },
            { "ArmorHeavyTrollChest_bal", ArmorType.Heavy },
            { "ArmorHeavyTrollLegs_bal", ArmorType.Heavy },
            { "ArmorBearLegs_bal", ArmorType.Heavy },
            { "ArmorBellIronLegs_bal", ArmorType.Heavy },
            { "ArmorCupronickelChest_bal", ArmorType.Heavy },
            { "ArmorCupronickelLegs_bal", ArmorType.Heavy },
            { "ArmorBellBlackLegs_bal", ArmorType.Heavy },
            { "ArmorBronzeLegguards_bal", ArmorType.Heavy },
            { "ArmorDragonPlateChest_bal", ArmorType.Heavy },
            { "ArmorDragonPlateLegs_bal", ArmorType.Heavy },
            { "ArmorFlametalChest", ArmorType.Heavy },
            { "ArmorFlametalLegs", ArmorType.Heavy },
            { "ArmorFrosteelChest_bal", ArmorType.Heavy },
            { "ArmorFrosteelLegs_bal", ArmorType.Heavy },
            { "ArmorIronBlackmetalChest_bal", ArmorType.Heavy },
            { "ArmorIronBlackmetalLegs_bal", ArmorType.Heavy },
            { "ArmorIronBronzeChest_bal", ArmorType.Heavy },
            { "ArmorIronBronzeLegs_bal", ArmorType.Heavy },
            { "ArmorDeepNorthHeavyChest", ArmorType.Heavy },
            { "ArmorDeepNorthHeavylegs", ArmorType.Heavy },
            { "HelmetDNHeavy", ArmorType.Heavy },
            { "ArmorIronChest", ArmorType.Heavy },
            { "ArmorIronDarkLegs_bal", ArmorType.Heavy },
            { "ArmorIronFlametalChest_bal", ArmorType.Heavy },
            { "ArmorIronLegguards_bal", ArmorType.Heavy },
            { "ArmorIronLegs", ArmorType.Heavy },
            { "ArmorIronPlateChest_bal", ArmorType.Heavy },
            { "ArmorIronPlateLegs_bal", ArmorType.Heavy },
            { "ArmorIronShinLegs_bal", ArmorType.Heavy },
            { "ArmorIronSilverChest_bal", ArmorType.Heavy },
            { "ArmorIronSilverLegs_bal", ArmorType.Heavy },
            { "ArmorLoxChest_bal", ArmorType.Heavy },
            { "ArmorLoxLegs_bal", ArmorType.Heavy },
            { "ArmorMercChest_bal", ArmorType.Heavy },
            { "ArmorMercLegs_bal", ArmorType.Heavy },
            { "ArmorWolfChest", ArmorType.Heavy },
            { "ArmorWolfLegs", ArmorType.Heavy },
            { "ArmorFaderPlateChest_bal", ArmorType.Heavy },
            { "ArmorFaderPlateLegs_bal", ArmorType.Heavy },
            { "HelmetFaderPlate_bal", ArmorType.Heavy },
            { "CapeAsh", ArmorType.Heavy },
            { "CapeBri_bal", ArmorType.Heavy },
            { "CapeChain_bal", ArmorType.Heavy },
            { "CapeCon_bal", ArmorType.Heavy },
            { "CapeDrakeScale_bal", ArmorType.Heavy },
            { "CapeHeavyBear_bal", ArmorType.Heavy },
            { "CapeHeavyStraw_bal", ArmorType.Heavy },
            { "CapeLox", ArmorType.Heavy },
            { "CapeNorth_bal", ArmorType.Heavy },
            { "CapeWolf", ArmorType.Heavy },
            { "HelmetBlackmetalBone_bal", ArmorType.Heavy },
            { "HelmetIronSpikePlate_bal", ArmorType.Heavy },
            { "HelmetThorium_bal", ArmorType.Heavy },
            { "HelmetAntler_bal", ArmorType.Heavy },
            { "HelmetBronze", ArmorType.Heavy },
            { "HelmetHeavyTroll_bal", ArmorType.Heavy },
            { "HelmetBellBlack_bal", ArmorType.Heavy },
            { "HelmetBellIron_bal", ArmorType.Heavy },
            { "HelmetCupronickel_bal", ArmorType.Heavy },
            { "HelmetBellSteel_bal", ArmorType.Heavy },
            { "HelmetBlackhound_bal", ArmorType.Heavy },
            { "HelmetBlackmetalHorn_bal", ArmorType.Heavy },
            { "HelmetBronzeHorn_bal", ArmorType.Heavy },
            { "HelmetBronzeHorned_bal", ArmorType.Heavy },
            { "HelmetCarapaceBronze_bal", ArmorType.Heavy },
            { "HelmetDarksteelBlackhorn_bal", ArmorType.Heavy },
            { "HelmetDragonSpike_bal", ArmorType.Heavy },
            { "HelmetDrake", ArmorType.Heavy },
            { "HelmetFrosteel_bal", ArmorType.Heavy },
            { "HelmetFlametal", ArmorType.Heavy },
            { "HelmetGoblinSlayer_bal", ArmorType.Medium },
            { "HelmetGriffith_bal", ArmorType.Heavy },
            { "HelmetIron", ArmorType.Heavy },
            { "HelmetIronHeavyPlate_bal", ArmorType.Heavy },
            { "HelmetIronHide_bal", ArmorType.Heavy },
            { "HelmetIronNew_bal", ArmorType.Heavy },
            { "HelmetIronPlate_bal", ArmorType.Heavy },
            { "HelmetIronRider_bal", ArmorType.Heavy },
            { "HelmetLox_bal", ArmorType.Heavy },
            { "HelmetMerc_bal", ArmorType.Heavy },
            { "HelmetVanadium_bal", ArmorType.Heavy },
            { "HelmetSeekerFace_bal", ArmorType.Heavy },
            { "HelmetSilverNew_bal", ArmorType.Heavy },
            { "ShieldWood", ArmorType.Medium },
            { "ShieldCopper_bal", ArmorType.Medium },
            { "ShieldBronze_bal", ArmorType.Medium },
            { "ShieldChitin_bal", ArmorType.Medium },
            { "ShieldBanded", ArmorType.Medium },
            { "ShieldDarkSteel_bal", ArmorType.Medium },
            { "ShieldSilver", ArmorType.Medium },
            { "ShieldRunecarved_bal", ArmorType.Medium },
            { "ShieldBlackmetal", ArmorType.Medium },
            { "ShieldCarapace", ArmorType.Medium },
            { "ShieldFlametal", ArmorType.Medium },
            { "ShieldDragonTower_bal", ArmorType.Heavy },
            { "ShieldFrosteel_bal", ArmorType.Medium },
            { "ShieldGold", ArmorType.Medium },
            { "ShieldSerpent_bal", ArmorType.Medium },
            { "ShieldBronzeBuckler", ArmorType.Light },
            { "ShieldIronBuckler", ArmorType.Light },
            { "ShieldGoldBuckler", ArmorType.Light },
            { "ShieldSpiked_bal", ArmorType.Light },
            { "ShieldSilverBuckler_bal", ArmorType.Light },
            { "ShieldBlackmetalBuckler_bal", ArmorType.Light },
            { "ShieldCarapaceBuckler", ArmorType.Light },
            { "ShieldFlametalBuckler_bal", ArmorType.Light },
            { "ShieldWoodTower", ArmorType.Heavy },
            { "ShieldBoneTower", ArmorType.Heavy },
            { "ShieldBrassTower_bal", ArmorType.Heavy },
            { "ShieldIronSquare", ArmorType.Heavy },
            { "ShieldIronTower", ArmorType.Heavy },
            { "ShieldGoldTower", ArmorType.Heavy },
            { "ShieldSerpentscale", ArmorType.Heavy },
            { "ShieldDarkSteelTower_bal", ArmorType.Heavy },
            { "ShieldSilverTower_bal", ArmorType.Heavy },
            { "ShieldBlackmetalTower", ArmorType.Heavy },
            { "ShieldThoriumTower_bal", ArmorType.Heavy },
            { "ShieldFlametalTower", ArmorType.Heavy },
            { "ShieldFrosteelTower_bal", ArmorType.Heavy }
        };

        // cache version so consumers can detect when the ArmorTypeByPrefab dictionary changes
        internal static int ArmorTypeMapVersion => _armorTypeMapVersion;
        /// <summary>
        /// Raised by SetArmorTypeMap, by RegisterArmorType and by a RemoveArmorType that actually
        /// removes something. Edits made straight through the public ArmorTypeByPrefab dictionary
        /// do not change it, so consumers comparing versions only see changes made through those
        /// methods.
        /// </summary>
        private static int _armorTypeMapVersion = 0;

        // Lightweight snapshot struct for projected weighted resistances used for UI prediction
        public struct WeightedResistanceSnapshot
        {
            /// <summary>
            /// Each field holds a weighted value on the -3 to 4 modifier scale, rounded to two
            /// decimals. CreateEmptySnapshot fills Chop and Pickaxe with 4; they are not computed.
            /// </summary>
            public float Blunt;
            public float Slash;
            public float Pierce;
            public float Chop;
            public float Pickaxe;
            public float Fire;
            public float Frost;
            public float Lightning;
            public float Poison;
            public float Spirit;

            /// <summary>
            /// Maps a damage type to its field. Any type not listed reads as 0, the Normal value.
            /// </summary>
            public float Get(HitData.DamageType type)
            {
                return type switch
                {
                    HitData.DamageType.Blunt => Blunt,
                    HitData.DamageType.Slash => Slash,
                    HitData.DamageType.Pierce => Pierce,
                    HitData.DamageType.Chop => Chop,
                    HitData.DamageType.Pickaxe => Pickaxe,
                    HitData.DamageType.Fire => Fire,
                    HitData.DamageType.Frost => Frost,
                    HitData.DamageType.Lightning => Lightning,
                    HitData.DamageType.Poison => Poison,
                    HitData.DamageType.Spirit => Spirit,
                    _ => 0f,
                };
            }
        }

        /// <summary>
        /// Replaces the whole table. All existing entries, the built-in ones included, are dropped
        /// before the copy, and the version rises by exactly one whatever the input is.
        /// </summary>
        public static void SetArmorTypeMap(IDictionary<string, ArmorType> map)
        {
            // Because the table is cleared first, a null map leaves it empty, not unchanged.
            ArmorTypeByPrefab.Clear();

            if (map != null)
            {
                foreach (var kv in map)
                {
                    // Null or empty keys are skipped. The indexer is used here, unlike the
                    // initializer, which calls Add and fails on a repeated key, so a key that
                    // appears twice in the input keeps its last value.
                    if (!string.IsNullOrEmpty(kv.Key))
                        ArmorTypeByPrefab[kv.Key] = kv.Value;
                }
            }

            _armorTypeMapVersion++;
        }

        /// <summary>
        /// Adds or overwrites one entry and bumps the version even when the stored type does not
        /// change. A null or empty id is ignored and leaves the version alone.
        /// </summary>
        public static void RegisterArmorType(string prefabId, ArmorType type)
        {
            if (string.IsNullOrEmpty(prefabId)) return;

            ArmorTypeByPrefab[prefabId] = type;
            _armorTypeMapVersion++;
        }

        public static void RemoveArmorType(string prefabId)
        {
            if (string.IsNullOrEmpty(prefabId)) return;

            // The version moves only when an entry existed, so removing an unknown id changes
            // nothing at all.
            if (ArmorTypeByPrefab.Remove(prefabId))
            {
                _armorTypeMapVersion++;
            }
        }

        /// <summary>
        /// Keys are matched exactly, with the dictionary's default case-sensitive string comparison
        /// and without NormalizePrefabId.
        /// </summary>
        public static bool TryGetArmorType(string prefabId, out ArmorType type)
        {
            if (string.IsNullOrEmpty(prefabId))
            {
                type = ArmorType.Unknown;
                return false;
            }

            // On a plain miss, TryGetValue leaves type at default(ArmorType), which is Heavy, not
            // Unknown. Callers must test the return value before they use type.
            return ArmorTypeByPrefab.TryGetValue(prefabId, out type);
        }

        /// <summary>
        /// Resolves the item's prefab id through EquipmentRuntime.TryGetPrefabId and returns the
        /// enum name, such as "Medium". A null item, an unresolved id or an id missing from the
        /// table all give "Unknown".
        /// </summary>
        public static string GetArmorTypeText(ItemDrop.ItemData data)
        {
            if (data == null) return "Unknown";
            var key = EquipmentRuntime.TryGetPrefabId(data, out var prefabKey) ? prefabKey : null;
            if (key != null && ArmorTypeByPrefab.TryGetValue(key, out var t))
                return t.ToString();
            return "Unknown";
        }
        /// <summary>
        /// Looks up the object's name exactly as it is, with no "(Clone)" suffix stripped. A name
        /// like "ShieldWood(Clone)" therefore misses and yields "Unknown" unless the caller
        /// normalizes it first.
        /// </summary>
        public static string GetArmorTypeText(GameObject go)
        {
            // This == null uses UnityEngine.Object's overloaded equality, so a destroyed object
            // also counts as null.
            if (go == null) return "Unknown";
            if (ArmorTypeByPrefab.TryGetValue(go.name, out var t))
                return t.ToString();
            return "Unknown";
        }
        /// <summary>
        /// Uses the same exact-name lookup as the GameObject text overload but returns the enum,
        /// and maps every miss to Unknown instead of Heavy.
        /// </summary>
        public static ArmorType GetArmorType(GameObject go)
        {
            if (go == null) return ArmorType.Unknown;
            return ArmorTypeByPrefab.TryGetValue(go.name, out var t) ? t : ArmorType.Unknown;
        }

        // Normalize a prefab/item id to remove clone suffixes and whitespace.
        public static string NormalizePrefabId(string id)
        {
            // Null or empty input is returned unchanged, so null stays null.
            if (string.IsNullOrEmpty(id)) return id;
            // Every "(Clone)" occurrence is removed, not only a trailing one, and outer whitespace
            // is trimmed afterwards. For example, "ShieldWood(Clone) " becomes "ShieldWood". Inner
            // spaces are kept.
            return id.Replace("(Clone)", "").Trim();
        }

        #endregion

        /// <summary>
        /// A null item and an item with no shared data both get the neutral weight 1. This matters
        /// because the accumulators ask for a weight before they check for null: an empty helmet,
        /// chest or leg slot is penalized at weight 1, not at its slot's weight.
        /// </summary>
        public static float GetSlotWeight(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return 1f;
            return GetSlotWeight(item.m_shared.m_itemType);
        }

        /// <summary>
        /// Chest counts most and belt least. Any other item type, such as a weapon held in a hand,
        /// weighs 1. ItemSlotWeights holds the same numbers keyed by slot name for the
        /// per-damage-type path, so a change here must be mirrored there.
        /// </summary>
        public static float GetSlotWeight(ItemDrop.ItemData.ItemType type)
        {
            return type switch
            {
                ItemDrop.ItemData.ItemType.Chest => 2f,
                ItemDrop.ItemData.ItemType.Legs => 1.5f,
                ItemDrop.ItemData.ItemType.Helmet => 1.25f,
                ItemDrop.ItemData.ItemType.Shield => 1.25f,
                ItemDrop.ItemData.ItemType.Shoulder => 0.75f, // Cape
                ItemDrop.ItemData.ItemType.Belt => 0.5f,
                _ => 1f
            };
        }
        /// <summary>
        /// Holds a value and a display label for each modifier. FloatToModifier searches the values
        /// and FormatResistance reads the labels. The values match ModifierToFloat, so the two must
        /// be kept in step.
        /// </summary>
        private static readonly Dictionary<HitData.DamageModifier, (float, string)> ModifierMap = new()
        {
            { HitData.DamageModifier.VeryWeak, (-3f, "Very Weak") },
            { HitData.DamageModifier.Weak, (-2f, "Weak") },
            { HitData.DamageModifier.SlightlyWeak, (-1f, "Slightly Weak") },
            { HitData.DamageModifier.Normal, (0f, "Normal") },
            { HitData.DamageModifier.SlightlyResistant, (1f, "Slightly Resistant") },
            { HitData.DamageModifier.Resistant, (2f, "Resistant") },
            { HitData.DamageModifier.VeryResistant, (3f, "Very Resistant") },
            { HitData.DamageModifier.Immune, (4f, "Immune") },
        };
        /// <summary>
        /// Places a modifier on the -3 to 4 scale. Normal and any modifier not listed fall through
        /// to 0.
        /// </summary>
        public static float ModifierToFloat(HitData.DamageModifier mod)
        {
            return mod switch
            {
                HitData.DamageModifier.VeryWeak => -3f,
                HitData.DamageModifier.Weak => -2f,
                HitData.DamageModifier.SlightlyWeak => -1f,
                HitData.DamageModifier.SlightlyResistant => 1f,
                HitData.DamageModifier.Resistant => 2f,
                HitData.DamageModifier.VeryResistant => 3f,
                HitData.DamageModifier.Immune => 4f,
                _ => 0f,
            };
        }
        /// <summary>
        /// Snaps any float to the modifier whose ModifierMap value is nearest. For example, 2.4
        /// gives Resistant (distance 0.4, against 0.6 to Very Resistant), and 10 gives Immune.
        /// </summary>
        public static HitData.DamageModifier FloatToModifier(float v)
        {
            float closestDiff = float.MaxValue;
            // Normal is the fallback when no entry is closer. A NaN input also returns Normal,
            // because every comparison with NaN is false.
            var result = HitData.DamageModifier.Normal;

            // We use the existing ModifierMap to find the nearest value
            foreach (var entry in ModifierMap)
            {
                float diff = Mathf.Abs(entry.Value.Item1 - v);
                // The comparison is strict less-than, so on an exact tie, such as 0.5 lying
                // between Normal and Slightly Resistant, the entry the enumeration reached first
                // is kept.
                if (diff < closestDiff)
                {
                    closestDiff = diff;
                    result = entry.Key;
                }
            }

            return result;
        }
        /// <summary>
        /// Gives the slot's display name, which is also the key into ItemSlotWeights. A null item,
        /// missing shared data or a non-armor type returns "Misc". "Misc" has no entry there and so
        /// weighs 1.
        /// </summary>
        public static string GetSlotName(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return "Misc";

            return item.m_shared.m_itemType switch
            {
                ItemDrop.ItemData.ItemType.Helmet => "Helmet",
                ItemDrop.ItemData.ItemType.Chest => "Chest",
                ItemDrop.ItemData.ItemType.Legs => "Legs",
                ItemDrop.ItemData.ItemType.Shoulder => "Cape", // In Valheim cape is "Shoulder" at runtime
                ItemDrop.ItemData.ItemType.Shield => "Shield",
                ItemDrop.ItemData.ItemType.Belt => "Belt",
                _ => "Misc"
            };
        }

        /// <summary>
        /// Delegates entirely to EquipmentDisplayLocalization.ResistanceDescriptor; no scaling or
        /// rounding is done here.
        /// </summary>
        public static string ResistanceDescriptor(float v)
        {
            return EquipmentDisplayLocalization.ResistanceDescriptor(v);
        }
        /// <summary>
        /// Averages the item's modifiers over the three physical or the five elemental types; Chop
        /// and Pickaxe never enter. A type with no entry counts as Normal (0). An item with Blunt
        /// Resistant (2) and Slash Slightly Resistant (1) averages (2 + 1 + 0) / 3 = 1 physically,
        /// and an item with only Fire Weak (-2) averages -2 / 5 = -0.4 elementally.
        /// </summary>
        public static float GetAvgResValueForItem(ItemDrop.ItemData item, bool elemental)
        {
            if (item == null || item.m_shared?.m_damageModifiers == null) return 0f;

            var mods = item.m_shared.m_damageModifiers;
            var types = elemental ? ElementalTypes : PhysicalTypes;

            float sum = 0f;
            int count = 0;
            foreach (var t in types)
            {
                var modType = HitData.DamageModifier.Normal;
                // Only the first entry for a type is used; the break ignores later duplicates.
                foreach (var m in mods)
                {
                    if (m.m_type == t)
                    {
                        modType = m.m_modifier;
                        break;
                    }
                }
                sum += ModifierToFloat(modType);
                count++;
            }

            // count is always 3 or 5 here, so the zero guard only matters if a type array were
            // empty.
            return count > 0 ? sum / count : 0f;
        }

        /// <summary>
        /// Merges a gear value with a status-effect value on the same scale. If either side is zero
        /// (within Mathf.Approximately), the other is returned. A positive status returns the
        /// larger of the two. A negative status against non-positive gear wins outright.
        /// </summary>
        public static float CombineGearAndStatus(float gearVal, float statusVal)
        {
            if (Mathf.Approximately(statusVal, 0f)) return gearVal;
            if (Mathf.Approximately(gearVal, 0f)) return statusVal;

            if (statusVal > 0f)
            {
                // If gear is higher, keep it, else status wins.
                return gearVal >= statusVal ? gearVal : statusVal;
            }
            else if (statusVal < 0f)
            {
                // Non-positive gear yields the status value even when the gear is more negative.
                // For example, gear -3 with status -1 returns -1.
                if (gearVal <= 0f) return statusVal;

                // Here gear is positive and status is negative, so diff is always positive. A gap
                // of 2 or more splits the difference: gear 3 with status -1 gives 1, and gear 2
                // with status -1 gives 0.5.
                float diff = gearVal - statusVal;
                if (diff >= 2f)
                {
                    // Average and round to half.
                    float avg = (gearVal + statusVal) / 2f;
                    // Doubling, rounding and halving snaps the result to the nearest 0.5.
                    // Mathf.Round sends exact halves to the even integer, so an average of 0.25
                    // becomes 0 and an average of 0.75 becomes 1.
                    return Mathf.Round(avg * 2f) / 2f;
                }
                else
                {
                    // A gap under 2 lets the status win. For example, gear 0.5 against status -1
                    // returns -1.
                    return statusVal;
                }
            }
            // Reached only when statusVal is NaN, since every other non-zero status is either
            // positive or negative.
            return gearVal;
        }


        /// <summary>
        /// Weighted average of the physical or elemental resistances across equipped items.
        /// </summary>
        public static float ComputeCurrentWeightedAverage(Player player, bool elemental, bool applyMissingPenalty = true, ItemDrop.ItemData exclude = null)
        {
            // A null player gives 0, not a penalized value.
            if (player == null) return 0f;

            float total = 0f;
            float weightSum = 0f;

            // Helmet, chest and legs are core slots: when empty, each counts -1 at weight 1 if
            // applyMissingPenalty is set. Example: no helmet, chest averaging 2 and legs averaging
            // 1 give a total of -1 + 4 + 1.5 = 4.5 over a weight of 1 + 2 + 1.5 = 4.5, so the
            // result is 1.0.
            AccumulateAverage(player.m_helmetItem, true, elemental, applyMissingPenalty, exclude, ref total, ref weightSum);
            AccumulateAverage(player.m_chestItem, true, elemental, applyMissingPenalty, exclude, ref total, ref weightSum);
            AccumulateAverage(player.m_legItem, true, elemental, applyMissingPenalty, exclude, ref total, ref weightSum);
            // Cape, utility and hand slots count only when they are filled.
            AccumulateAverage(player.m_shoulderItem, false, elemental, applyMissingPenalty, exclude, ref total, ref weightSum);
            AccumulateAverage(player.m_utilityItem, false, elemental, applyMissingPenalty, exclude, ref total, ref weightSum);
            // Hand items count at their slot weight even with no modifiers. Adding a right-hand
            // weapon without modifiers to the example above gives 4.5 / 5.5, which rounds to 0.82.
            AccumulateAverage(player.m_leftItem, false, elemental, applyMissingPenalty, exclude, ref total, ref weightSum);

            // A two-handed item sits in both hands as one reference and is counted once. Two
            // different one-handed items are both counted.
            if (player.m_rightItem != player.m_leftItem)
                AccumulateAverage(player.m_rightItem, false, elemental, applyMissingPenalty, exclude, ref total, ref weightSum);

            // Possible only when nothing is equipped and no penalty applies, or when every filled
            // slot was excluded.
            if (weightSum <= 0f) return 0f;

            float average = total / weightSum;
            // Rounded to two decimals with Math.Round's default to-even midpoint rule, then
            // clamped to the modifier scale of -3 to 4.
            return Mathf.Clamp((float)Math.Round(average, 2), -3f, 4f);
        }

        /// <summary>
        /// Adds one slot's weighted group average and its weight to the running sums that
        /// ComputeCurrentWeightedAverage divides.
        /// </summary>
        private static void AccumulateAverage(
            ItemDrop.ItemData item,
            bool isCore,
            bool elemental,
            bool applyMissingPenalty,
            ItemDrop.ItemData exclude,
            ref float total,
            ref float weightSum)
        {
            // An excluded item is skipped entirely, even in a core slot. It adds no value and
            // takes no -1 penalty, so the average is computed as if that slot were not part of the
            // set.
            if (exclude != null && item == exclude) return;

            // The weight is taken before the null test, so an empty slot gets GetSlotWeight(null),
            // which is 1.
            float weight = GetSlotWeight(item);

            if (item == null)
            {
                if (applyMissingPenalty && isCore)
                {
                    total += -1f * weight;
                    weightSum += weight;
                }

                return;
            }

            float val = GetAvgResValueForItem(item, elemental);
            total += val * weight;
            weightSum += weight;
        }

        /// <summary>
        /// Returns the weighted contribution of a single item to the weighted average.
        /// </summary>
        public static float GetContributionForItem(ItemDrop.ItemData item, bool elemental)
        {
            // The product is not divided by any weight sum and carries no missing-slot penalty, so
            // it is on a different scale from the averages. For example, a chest averaging 1
            // contributes 1 × 2 = 2.
            if (item == null) return 0f;

            float avg = GetAvgResValueForItem(item, elemental);
            float weight = GetSlotWeight(item);

            return avg * weight;
        }

        /// <summary>
        /// Together with ElementalTypes, this defines the groups that are averaged. Chop and
        /// Pickaxe are in neither list, so they never affect the physical or elemental averages.
        /// </summary>
        private static readonly HitData.DamageType[] PhysicalTypes = new[]
        {
            HitData.DamageType.Blunt,
            HitData.DamageType.Slash,
            HitData.DamageType.Pierce
        };

        private static readonly HitData.DamageType[] ElementalTypes = new[]
        {
            HitData.DamageType.Fire,
            HitData.DamageType.Frost,
            HitData.DamageType.Lightning,
            HitData.DamageType.Poison,
            HitData.DamageType.Spirit
        };

        /// <summary>
        /// Snapshot cache keyed by player. ConditionalWeakTable holds its keys weakly, so an entry
        /// goes away together with its Player object. The field is not readonly because
        /// ClearAllWeightedResistanceCache swaps in a new table.
        /// </summary>
        private static ConditionalWeakTable<Player, WeightedResistanceCacheEntry> WeightedResistanceCache = new ConditionalWeakTable<Player, WeightedResistanceCacheEntry>();

        /// <summary>
        /// Returns the cached snapshot when every slot holds the same item reference and each
        /// item's signature is unchanged; otherwise it recomputes and overwrites the entry.
        /// Signatures are needed because an item keeps its reference while its modifier list can be
        /// edited in place.
        /// </summary>
        public static WeightedResistanceSnapshot GetWeightedResistanceSnapshot(Player player)
        {
            // A null player gets 0 for every type except Chop and Pickaxe, which get 4.
            if (player == null)
                return CreateEmptySnapshot();

            // All signatures are computed before the cache check because both the hit test and the
            // refresh need them.
            var helmetSignature = ComputeResistanceSignature(player.m_helmetItem);
            var chestSignature = ComputeResistanceSignature(player.m_chestItem);
            var legsSignature = ComputeResistanceSignature(player.m_legItem);
            var shoulderSignature = ComputeResistanceSignature(player.m_shoulderItem);
            var utilitySignature = ComputeResistanceSignature(player.m_utilityItem);
            var leftSignature = ComputeResistanceSignature(player.m_leftItem);
            // When both hands hold the same reference, the left signature is reused instead of
            // hashing the item twice.
            var rightSignature = player.m_leftItem == player.m_rightItem ? leftSignature : ComputeResistanceSignature(player.m_rightItem);

            // cached is still read after a miss. If the player had no entry, it is null and a new
            // entry is added below.
            if (WeightedResistanceCache.TryGetValue(player, out var cached) &&
                cached != null &&
                ReferenceEquals(cached.Helmet, player.m_helmetItem) &&
                ReferenceEquals(cached.Chest, player.m_chestItem) &&
                ReferenceEquals(cached.Legs, player.m_legItem) &&
                ReferenceEquals(cached.Shoulder, player.m_shoulderItem) &&
                ReferenceEquals(cached.Utility, player.m_utilityItem) &&
                ReferenceEquals(cached.Left, player.m_leftItem) &&
                ReferenceEquals(cached.Right, player.m_rightItem) &&
                cached.HelmetSignature == helmetSignature &&
                cached.ChestSignature == chestSignature &&
                cached.LegsSignature == legsSignature &&
                cached.ShoulderSignature == shoulderSignature &&
                cached.UtilitySignature == utilitySignature &&
                cached.LeftSignature == leftSignature &&
                cached.RightSignature == rightSignature)
            {
                return cached.Snapshot;
            }

            var snapshot = ComputeWeightedResistanceSnapshot(player);

            // Add is called only when no entry exists, since ConditionalWeakTable.Add throws for a
            // key that is already present. An existing entry is updated in place.
            if (cached == null)
            {
                cached = new WeightedResistanceCacheEntry();
                WeightedResistanceCache.Add(player, cached);
            }

            // Every field is rewritten on a miss so that the next call compares against the
            // current equipment.
            cached.Helmet = player.m_helmetItem;
            cached.Chest = player.m_chestItem;
            cached.Legs = player.m_legItem;
            cached.Shoulder = player.m_shoulderItem;
            cached.Utility = player.m_utilityItem;
            cached.Left = player.m_leftItem;
            cached.Right = player.m_rightItem;
            cached.HelmetSignature = helmetSignature;
            cached.ChestSignature = chestSignature;
            cached.LegsSignature = legsSignature;
            cached.ShoulderSignature = shoulderSignature;
            cached.UtilitySignature = utilitySignature;
            cached.LeftSignature = leftSignature;
            cached.RightSignature = rightSignature;
            cached.Snapshot = snapshot;
            return snapshot;
        }

        /// <summary>
        /// Drops one player's entry so that the next snapshot request recomputes. ReferenceEquals
        /// tests only for a true null reference and bypasses any overloaded == on the type.
        /// </summary>
        public static void ClearWeightedResistanceCache(Player player)
        {
            if (ReferenceEquals(player, null))
                return;

            WeightedResistanceCache.Remove(player);
        }

        /// <summary>
        /// Replaces the table instead of clearing it; entries in the old table become unreachable.
        /// </summary>
        public static void ClearAllWeightedResistanceCache()
        {
            WeightedResistanceCache = new ConditionalWeakTable<Player, WeightedResistanceCacheEntry>();
        }

        /// <summary>
        /// Hashes what the snapshot reads from an item: its item type, which sets the slot weight,
        /// and its ordered modifier list. A null item gives 0, and missing shared data or a missing
        /// modifier list give their own fixed values. The cache treats equal signatures as
        /// unchanged modifiers.
        /// </summary>
        private static int ComputeResistanceSignature(ItemDrop.ItemData item)
        {
            if (item == null)
                return 0;

            // unchecked lets the multiply-and-add wrap on overflow instead of throwing in a
            // checked build.
            unchecked
            {
                var hash = 17;
                var shared = item.m_shared;

                if (shared == null)
                    return hash * 31 + 1;

                hash = (hash * 31) + (int)shared.m_itemType;
                var mods = shared.m_damageModifiers;

                if (mods == null)
                    return hash * 31;

                // The count and each entry's type and modifier are folded in order, so reordering
                // the same entries also changes the signature and forces a recompute.
                hash = (hash * 31) + mods.Count;
                for (int i = 0; i < mods.Count; i++)
                {
                    var mod = mods[i];
                    hash = (hash * 31) + (int)mod.m_type;
                    hash = (hash * 31) + (int)mod.m_modifier;
                }

                return hash;
            }
        }

        /// <summary>
        /// Base for every snapshot. All types start at 0 (Normal) except Chop and Pickaxe, which
        /// are 4 (Immune), the same constant ComputeWeightedForDamageType returns for those two.
        /// </summary>
        private static WeightedResistanceSnapshot CreateEmptySnapshot()
        {
            return new WeightedResistanceSnapshot
            {
                Chop = 4f,
                Pickaxe = 4f
            };
        }

        /// <summary>
        /// Builds all eight non-tool values in one pass. Armor slots share one weight sum across
        /// every type, and an empty core slot is always penalized here, with no flag. Hand items
        /// keep per-type weights, so they count only where they carry a non-Normal modifier.
        /// </summary>
        private static WeightedResistanceSnapshot ComputeWeightedResistanceSnapshot(Player player)
        {
            var totals = default(WeightedResistanceSnapshot);
            float weightSum = 0f;

            AccumulateSnapshotItem(player.m_helmetItem, true, ref totals, ref weightSum);
            AccumulateSnapshotItem(player.m_chestItem, true, ref totals, ref weightSum);
            AccumulateSnapshotItem(player.m_legItem, true, ref totals, ref weightSum);
            AccumulateSnapshotItem(player.m_shoulderItem, false, ref totals, ref weightSum);
            AccumulateSnapshotItem(player.m_utilityItem, false, ref totals, ref weightSum);

            // handTotals serves as a per-type weight sum, not as values: each field holds the
            // weight of hand items that carried that type.
            var handTotals = default(WeightedResistanceSnapshot);
            AccumulateSnapshotHand(player.m_leftItem, ref totals, ref handTotals);

            if (player.m_rightItem != player.m_leftItem)
                AccumulateSnapshotHand(player.m_rightItem, ref totals, ref handTotals);

            // Starting from the empty snapshot keeps Chop and Pickaxe at 4.
            var result = CreateEmptySnapshot();
            // Blunt example: a helmet with no Blunt entry adds 0 at weight 1.25, a chest with
            // Blunt Resistant adds 2 × 2 = 4, empty legs add -1 at weight 1, and a shield with
            // Blunt Resistant adds 2 × 1.25 = 2.5. That is 5.5 over 4.25 + 1.25 = 5.5, or 1.0. A
            // right-hand weapon with no Blunt modifier changes nothing.
            result.Blunt = FinalizeWeightedValue(totals.Blunt, weightSum + handTotals.Blunt);
            result.Slash = FinalizeWeightedValue(totals.Slash, weightSum + handTotals.Slash);
            result.Pierce = FinalizeWeightedValue(totals.Pierce, weightSum + handTotals.Pierce);
            result.Fire = FinalizeWeightedValue(totals.Fire, weightSum + handTotals.Fire);
            result.Frost = FinalizeWeightedValue(totals.Frost, weightSum + handTotals.Frost);
            result.Lightning = FinalizeWeightedValue(totals.Lightning, weightSum + handTotals.Lightning);
            result.Poison = FinalizeWeightedValue(totals.Poison, weightSum + handTotals.Poison);
            result.Spirit = FinalizeWeightedValue(totals.Spirit, weightSum + handTotals.Spirit);
            return result;
        }

        /// <summary>
        /// Zero weight means nothing contributed to this type, and the type is reported as 0.
        /// Otherwise the ratio is rounded to two decimals and clamped to -3..4.
        /// </summary>
        private static float FinalizeWeightedValue(float total, float weightSum)
        {
            if (weightSum <= 0f)
                return 0f;

            return Mathf.Clamp((float)Math.Round(total / weightSum, 2), -3f, 4f);
        }

        /// <summary>
        /// Hand version of the accumulator. The weight comes from the item's own type: 1.25 for a
        /// shield and 1 for most other held items. A type gains value and weight only when its
        /// modifier is non-zero, so an absent or Normal entry leaves that type's average untouched.
        /// </summary>
        private static void AccumulateSnapshotHand(ItemDrop.ItemData item, ref WeightedResistanceSnapshot totals, ref WeightedResistanceSnapshot weights)
        {
            if (item == null || item.m_shared == null || item.m_shared.m_damageModifiers == null)
                return;

            float weight = GetSlotWeight(item);
            var modifiers = item.m_shared.m_damageModifiers;

            // The seen flags keep only the first entry per type, matching the first-match rule of
            // GetAvgResValueForItem and GetModifierFloatForDamageType. Chop, Pickaxe and other
            // types have no case and are ignored.
            bool seenBlunt = false;
            bool seenSlash = false;
            bool seenPierce = false;
            bool seenFire = false;
            bool seenFrost = false;
            bool seenLightning = false;
            bool seenPoison = false;
            bool seenSpirit = false;

            for (int i = 0; i < modifiers.Count; i++)
            {
                var pair = modifiers[i];
                float modValue = ModifierToFloat(pair.m_modifier);

                switch (pair.m_type)
                {
                    case HitData.DamageType.Blunt:
                        if (seenBlunt)
                            break;
                        seenBlunt = true;
                        // Skipping zero values matters: adding the weight with a 0 value would
                        // pull the type toward Normal.
                        if (modValue != 0f)
                        {
                            totals.Blunt += modValue * weight;
                            weights.Blunt += weight;
                        }
                        break;
                    case HitData.DamageType.Slash:
                        if (seenSlash)
                            break;
                        seenSlash = true;
                        if (modValue != 0f)
                        {
                            totals.Slash += modValue * weight;
                            weights.Slash += weight;
                        }
                        break;
                    case HitData.DamageType.Pierce:
                        if (seenPierce)
                            break;
                        seenPierce = true;
                        if (modValue != 0f)
                        {
                            totals.Pierce += modValue * weight;
                            weights.Pierce += weight;
                        }
                        break;
                    case HitData.DamageType.Fire:
                        if (seenFire)
                            break;
                        seenFire = true;
                        if (modValue != 0f)
                        {
                            totals.Fire += modValue * weight;
                            weights.Fire += weight;
                        }
                        break;
                    case HitData.DamageType.Frost:
                        if (seenFrost)
                            break;
                        seenFrost = true;
                        if (modValue != 0f)
                        {
                            totals.Frost += modValue * weight;
                            weights.Frost += weight;
                        }
                        break;
                    case HitData.DamageType.Lightning:
                        if (seenLightning)
                            break;
                        seenLightning = true;
                        if (modValue != 0f)
                        {
                            totals.Lightning += modValue * weight;
                            weights.Lightning += weight;
                        }
                        break;
                    case HitData.DamageType.Poison:
                        if (seenPoison)
                            break;
                        seenPoison = true;
                        if (modValue != 0f)
                        {
                            totals.Poison += modValue * weight;
                            weights.Poison += weight;
                        }
                        break;
                    case HitData.DamageType.Spirit:
                        if (seenSpirit)
                            break;
                        seenSpirit = true;
                        if (modValue != 0f)
                        {
                            totals.Spirit += modValue * weight;
                            weights.Spirit += weight;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Armor version of the accumulator. Every present item adds its full weight to the shared
        /// sum even when it has no modifiers, so a type the item lacks counts as 0 for it.
        /// </summary>
        private static void AccumulateSnapshotItem(ItemDrop.ItemData item, bool isCore, ref WeightedResistanceSnapshot totals, ref float weightSum)
        {
            float weight = GetSlotWeight(item);

            if (item == null)
            {
                // An empty core slot subtracts 1 from all eight types at weight 1. Empty cape and
                // utility slots add nothing.
                if (isCore)
                {
                    totals.Blunt -= weight;
                    totals.Slash -= weight;
                    totals.Pierce -= weight;
                    totals.Fire -= weight;
                    totals.Frost -= weight;
                    totals.Lightning -= weight;
                    totals.Poison -= weight;
                    totals.Spirit -= weight;
                    weightSum += weight;
                }

                return;
            }

            // The weight is added before the shared-data check, so an item with no shared data or
            // no modifiers still pulls every type toward 0.
            weightSum += weight;

            var shared = item.m_shared;
            if (shared == null || shared.m_damageModifiers == null)
                return;

            // Same first-entry-per-type rule as the hand accumulator.
            bool seenBlunt = false;
            bool seenSlash = false;
            bool seenPierce = false;
            bool seenFire = false;
            bool seenFrost = false;
            bool seenLightning = false;
            bool seenPoison = false;
            bool seenSpirit = false;

            var modifiers = shared.m_damageModifiers;
            for (int i = 0; i < modifiers.Count; i++)
            {
                var pair = modifiers[i];

                switch (pair.m_type)
                {
                    case HitData.DamageType.Blunt:
                        if (seenBlunt)
                            break;
                        seenBlunt = true;
                        totals.Blunt += ModifierToFloat(pair.m_modifier) * weight;
                        break;
                    case HitData.DamageType.Slash:
                        if (seenSlash)
                            break;
                        seenSlash = true;
                        totals.Slash += ModifierToFloat(pair.m_modifier) * weight;
                        break;
                    case HitData.DamageType.Pierce:
                        if (seenPierce)
                            break;
                        seenPierce = true;
                        totals.Pierce += ModifierToFloat(pair.m_modifier) * weight;
                        break;
                    case HitData.DamageType.Fire:
                        if (seenFire)
                            break;
                        seenFire = true;
                        totals.Fire += ModifierToFloat(pair.m_modifier) * weight;
                        break;
                    case HitData.DamageType.Frost:
                        if (seenFrost)
                            break;
                        seenFrost = true;
                        totals.Frost += ModifierToFloat(pair.m_modifier) * weight;
                        break;
                    case HitData.DamageType.Lightning:
                        if (seenLightning)
                            break;
                        seenLightning = true;
                        totals.Lightning += ModifierToFloat(pair.m_modifier) * weight;
                        break;
                    case HitData.DamageType.Poison:
                        if (seenPoison)
                            break;
                        seenPoison = true;
                        totals.Poison += ModifierToFloat(pair.m_modifier) * weight;
                        break;
                    case HitData.DamageType.Spirit:
                        if (seenSpirit)
                            break;
                        seenSpirit = true;
                        totals.Spirit += ModifierToFloat(pair.m_modifier) * weight;
                        break;
                }
            }
        }



        /// <summary>
        /// Stores one player's last-seen slot references, their signatures and the snapshot built
        /// from them. All fields are overwritten together on each miss.
        /// </summary>
        private sealed class WeightedResistanceCacheEntry
        {
            public ItemDrop.ItemData Helmet;
            public ItemDrop.ItemData Chest;
            public ItemDrop.ItemData Legs;
            public ItemDrop.ItemData Shoulder;
            public ItemDrop.ItemData Utility;
            public ItemDrop.ItemData Left;
            public ItemDrop.ItemData Right;
            public int HelmetSignature;
            public int ChestSignature;
            public int LegsSignature;
            public int ShoulderSignature;
            public int UtilitySignature;
            public int LeftSignature;
            public int RightSignature;
            public WeightedResistanceSnapshot Snapshot;
        }

                /// <summary>
        /// Returns the modifier-as-float for a specific damage type on an item.
        /// </summary>
        public static float GetModifierFloatForDamageType(ItemDrop.ItemData item, HitData.DamageType dtype)
        {
            // A null item, null shared data or a null modifier list gives 0 (Normal).
            if (item?.m_shared?.m_damageModifiers == null) return 0f;
            // The first entry of the requested type wins; if the type is missing, the result is 0.
            foreach (var m in item.m_shared.m_damageModifiers)
                if (m.m_type == dtype) return ModifierToFloat(m.m_modifier);
            return 0f;
        }

        /// <summary>
        /// Computes the weighted average strictly for a single damage type.
        /// </summary>
        public static float ComputeWeightedForDamageType(Player player, HitData.DamageType dtype, bool applyMissingPenalty = true, ItemDrop.ItemData exclude = null)
        {
            // The null check runs before the tool check, so a null player gets 0 even for Chop or
            // Pickaxe, unlike the snapshot path, which gives 4.
            if (player == null) return 0f;

            // Chop and Pickaxe are always reported as immune.
            if (dtype == HitData.DamageType.Pickaxe || dtype == HitData.DamageType.Chop)
            {
                return 4f;
            }

            float total = 0f;
            float weightSum = 0f;

            // Same slots, core penalty, exclude rule and one-count rule for two-handed items as
            // ComputeCurrentWeightedAverage, except that each item contributes its single value
            // for dtype instead of a group average.
            AccumulateDamageType(player.m_helmetItem, true, dtype, applyMissingPenalty, exclude, ref total, ref weightSum);
            AccumulateDamageType(player.m_chestItem, true, dtype, applyMissingPenalty, exclude, ref total, ref weightSum);
            AccumulateDamageType(player.m_legItem, true, dtype, applyMissingPenalty, exclude, ref total, ref weightSum);
            AccumulateDamageType(player.m_shoulderItem, false, dtype, applyMissingPenalty, exclude, ref total, ref weightSum);
            AccumulateDamageType(player.m_utilityItem, false, dtype, applyMissingPenalty, exclude, ref total, ref weightSum);
            AccumulateDamageType(player.m_leftItem, false, dtype, applyMissingPenalty, exclude, ref total, ref weightSum);

            if (player.m_rightItem != player.m_leftItem)
                AccumulateDamageType(player.m_rightItem, false, dtype, applyMissingPenalty, exclude, ref total, ref weightSum);

            if (weightSum <= 0f) return 0f;

            float average = total / weightSum;
            return Mathf.Clamp((float)Math.Round(average, 2), -3f, 4f);
        }

        private static void AccumulateDamageType(
            ItemDrop.ItemData item,
            bool isCore,
            HitData.DamageType damageType,
            bool applyMissingPenalty,
            ItemDrop.ItemData exclude,
            ref float total,
            ref float weightSum)
        {
            // An excluded item adds neither value nor penalty, even in a core slot.
            if (exclude != null && item == exclude) return;

            // Get weight using slot names to match dictionary
            string slotName = GetSlotName(item);
            // The weight comes from ItemSlotWeights by slot name, not from GetSlotWeight, though
            // the numbers agree. A null item maps to "Misc", which is missing and gets 1, so the
            // empty-slot penalty again uses weight 1. Weapons also map to "Misc" and weigh 1.
            if (!ItemSlotWeights.TryGetValue(slotName, out float weight)) weight = 1f;

            if (item == null)
            {
                if (applyMissingPenalty && isCore)
                {
                    total += -1f * weight;
                    weightSum += weight;
                }
                return;
            }

            // Unlike the snapshot's hand path, a held item with no entry for the type still adds
            // its weight with a value of 0.
            float val = GetModifierFloatForDamageType(item, damageType);
            total += val * weight;
            weightSum += weight;
        }

        /// <summary>
        /// Maps modifier enum to human-readable string.
        /// </summary>
        public static string FormatResistance(HitData.DamageType type, HitData.DamageModifier mod)
        {
            // An unmapped modifier falls back to 0 and "Normal". A typical result reads "Set Fire
            // resistance to 2 (Resistant)".
            if (!ModifierMap.TryGetValue(mod, out var tuple)) tuple = (0f, "Normal");
            return $"Set {type} resistance to {tuple.Item1} ({tuple.Item2})";
        }

        /// <summary>
        /// Builds a DamageModifiers with only one type set to a given modifier (others normal).
        /// </summary>
        public static HitData.DamageModifiers BuildSingleTypeMods(HitData.DamageType type, float value)
        {
            // Every field starts as Normal so that only the requested type differs.
            var mods = new HitData.DamageModifiers
            {
                m_blunt = HitData.DamageModifier.Normal,
                m_slash = HitData.DamageModifier.Normal,
                m_pierce = HitData.DamageModifier.Normal,
                m_chop = HitData.DamageModifier.Normal,
                m_pickaxe = HitData.DamageModifier.Normal,
                m_fire = HitData.DamageModifier.Normal,
                m_frost = HitData.DamageModifier.Normal,
                m_lightning = HitData.DamageModifier.Normal,
                m_poison = HitData.DamageModifier.Normal,
                m_spirit = HitData.DamageModifier.Normal
            };

            // The float is snapped with FloatToModifier, so 1.6 becomes Resistant. A type the
            // switch does not list leaves every field Normal.
            var modVal = FloatToModifier(value);
            switch (type)
            {
                case HitData.DamageType.Blunt: mods.m_blunt = modVal; break;
                case HitData.DamageType.Slash: mods.m_slash = modVal; break;
                case HitData.DamageType.Pierce: mods.m_pierce = modVal; break;
                case HitData.DamageType.Chop: mods.m_chop = modVal; break;
                case HitData.DamageType.Pickaxe: mods.m_pickaxe = modVal; break;
                case HitData.DamageType.Fire: mods.m_fire = modVal; break;
                case HitData.DamageType.Frost: mods.m_frost = modVal; break;
                case HitData.DamageType.Lightning: mods.m_lightning = modVal; break;
                case HitData.DamageType.Poison: mods.m_poison = modVal; break;
                case HitData.DamageType.Spirit: mods.m_spirit = modVal; break;
            }
            return mods;
        }


        /// <summary>
        /// Holds the same weights as GetSlotWeight, keyed by GetSlotName's strings, and only
        /// AccumulateDamageType reads it. The dictionary's contents can be changed publicly, and
        /// such edits affect only the per-damage-type average.
        /// </summary>
        public static readonly Dictionary<string, float> ItemSlotWeights = new Dictionary<string, float>
        {
            { "Chest", 2f },
            { "Legs", 1.5f },
            { "Helmet", 1.25f },
            { "Shield", 1.25f },
            { "Cape", 0.75f },
            { "Belt", 0.5f }
        };
    }
}
