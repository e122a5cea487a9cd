/*
 * Maps equipment prefab ids to three tier values (stats, item perk and armor perk) and reduces
 * them to one average tier rounded to the nearest half. The table starts with a fixed set of
 * belts, rings, capes, helmets and armor pieces. Register can add or replace entries at runtime,
 * so every lookup sees whatever was registered before it. Lookups take either an item instance,
 * resolved to an id through EquipmentRuntime, or a raw prefab name normalized through
 * ResistanceUtils. Both paths end in calculateTier, and any id with no entry yields 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Equipment
{
    /// <summary>
    /// All state lives in the static _map, which every caller in the process shares. Nothing in
    /// this class removes entries, so whatever is added stays for as long as the class is loaded.
    /// </summary>
    public static class ArmorTierIndex
    {
        /// <summary>
        /// Average tier for a live item. The prefab id from EquipmentRuntime.TryGetPrefabId goes to
        /// calculateTier as it is. Unlike the string overload, no NormalizePrefabId step runs here,
        /// so the resolved id must already be in the exact key form the map holds.
        /// </summary>
        public static float GetAverageTier(ItemDrop.ItemData data)
        {
            // An item whose id cannot be resolved scores 0, the same value an unknown id gets from
            // calculateTier. Callers therefore cannot tell an unresolvable item from an untiered
            // one.
            if (!EquipmentRuntime.TryGetPrefabId(data, out var name)) return 0;
            return calculateTier(name);
        }

        /// <summary>
        /// The name is normalized the same way Register normalizes its keys, so any entry added
        /// through Register is found here when looked up by the same name.
        /// </summary>
        public static float GetAverageTier(string prefabName)
        {
            // Whether an initializer key is found depends on NormalizePrefabId returning exactly
            // that spelling. Initializer keys are stored as written, and Dictionary's default
            // string comparer is ordinal and case-sensitive.
            var name = ResistanceUtils.NormalizePrefabId(prefabName);
            return calculateTier(name);
        }

        /// <summary>
        /// Shared core of both GetAverageTier overloads. It looks up the triple, averages the three
        /// parts and rounds to a multiple of 0.5, so every result is 0, 0.5, 1.0, 1.5 and so on.
        /// With the initializer's values, which run from 0 to 7, results stay within 0 to 7.
        /// </summary>
        private static float calculateTier(string name)
        {
            // A missing key skips to the 0 return below. An unknown id throws no exception.
            if (_map.TryGetValue(name, out var t))
            {
                var sum = t.ArmorPerkTier + t.ItemPerkTier + t.StatsTier;
                // Entries whose tiers add up to zero or less return exactly 0. This covers the
                // all-zero rows, such as the rags and basic belts, and negative values passed to
                // Register, which would otherwise produce a negative average.
                if (sum <= 0) return 0f;
                // Plain mean of the three tiers; the order of addition does not change it.
                // Example: HelmetPointyHat is (0.50, 1.00, 2.00), so the mean is 3.5 / 3 ≈ 1.167.
                var avg = (t.StatsTier + t.ItemPerkTier + t.ArmorPerkTier) / 3f;
                // Doubling, rounding to a whole number and halving snaps the mean to the nearest
                // half step. Continuing the example, 1.167 × 2 ≈ 2.33, which rounds to 2 and
                // halves to 1.0. ArmorLeatherChest (0.35, 0.25, 0.25) averages ≈ 0.283, doubles to
                // ≈ 0.567, rounds to 1 and returns 0.5. Mathf.Round sends exact halves to the even
                // neighbour, so a mean of exactly 1.25 gives 2.5 → 2 → 1.0, not 1.5.
                return Mathf.Round(avg * 2f) / 2f;
            }

            return 0f;
        }

        /// <summary>
        /// Adds or overwrites one entry under the normalized name. The arguments are stored in the
        /// order stats, item perk, armor perk, the same order the initializer rows use. A later
        /// call for the same normalized name replaces the earlier triple. It also replaces an
        /// initializer row when normalization yields that row's exact key.
        /// </summary>
        public static void Register(string prefabName, float statsTier, float itemPerkTier, float armorPerkTier)
        {
            // Null or empty names are dropped without any message, so such a name never reaches
            // NormalizePrefabId or the dictionary.
            if (string.IsNullOrEmpty(prefabName)) return;
            _map[ResistanceUtils.NormalizePrefabId(prefabName)] = new TierTriple(statsTier, itemPerkTier, armorPerkTier);
        }

        /// <summary>
        /// Raw lookup with no normalizing, unlike GetAverageTier(string), Register and
        /// GetOrDefault. It matches only a key spelled exactly as stored. On a miss, TryGetValue
        /// sets triple to the default TierTriple value and the method returns false.
        /// </summary>
        public static bool TryGet(string prefabName, out TierTriple triple) => _map.TryGetValue(prefabName, out triple);

        /// <summary>
        /// Normalizes the name and returns its triple, or (0, 0, 0) when it is absent.
        /// calculateTier would also score that fallback as 0. The result cannot tell a missing
        /// entry from a registered all-zero one.
        /// </summary>
        public static TierTriple GetOrDefault(string prefabName)
            => _map.TryGetValue(ResistanceUtils.NormalizePrefabId(prefabName), out var v) ? v : new TierTriple(0f, 0f, 0f);

        /// <summary>
        /// Each key is a prefab id and each value its (stats, item perk, armor perk) tiers. Only
        /// the field reference is readonly: Register changes the contents, and since the field is
        /// public, so can any other code. Index-initializer syntax assigns through the indexer, so
        /// a key written twice keeps its last value instead of throwing. Mixed rows still reduce to
        /// one half step; HelmetBronzeHorned_bal (2.10, 0, 1) averages ≈ 1.033, doubles to ≈ 2.07
        /// and rounds back to 1.0.
        /// </summary>
        public readonly static Dictionary<string, TierTriple> _map = new()
        {
            ["BeltLeather_bal"] = new(0f, 0f, 0f),
            ["BeltDeerHide_bal"] = new(0f, 0f, 0f),
            ["BeltBoneReinforced_bal"] = new(0f, 0f, 0f),
            ["BeltTroll_bal"] = new(1f, 1f, 1f),
            ["BeltBronze_bal"] = new(1f, 1f, 1f),
            ["BeltHeavyBronze_bal"] = new(1f, 1f, 1f),
            ["BeltLightIron_bal"] = new(2f, 2f, 2f),
            ["BeltIron_bal"] = new(2f, 2f, 2f),
            ["BeltHeavyIron_bal"] = new(2f, 2f, 2f),
            ["BeltStrength"] = new(2f, 2f, 2f),
            ["BeltLeatherWolf_bal"] = new(3f, 3f, 3f),
            ["BeltSilver_bal"] = new(3f, 3f, 3f),
            ["BeltForester_bal"] = new(3f, 3f, 3f),
            ["BeltMountaineer_bal"] = new(3f, 3f, 3f),
            ["BeltSailor_bal"] = new(4f, 4f, 4f),
            ["BeltBlackmetal_bal"] = new(4f, 4f, 4f),
            ["BeltLeatherLox_bal"] = new(4f, 4f, 4f),
            ["BeltAssasin_bal"] = new(5f, 5f, 5f),
            ["BeltVidar_bal"] = new(5f, 5f, 5f),
            ["BeltThorium_bal"] = new(5f, 5f, 5f),
            ["BeltAshen_bal"] = new(6f, 6f, 6f),
            ["BeltFlametal_bal"] = new(6f, 6f, 6f),
            ["BeltVanadium_bal"] = new(6f, 6f, 6f),
            ["BeltNorn_bal"] = new(7f, 7f, 7f),
            ["BeltBloodgold_bal"] = new(7f, 7f, 7f),
            ["BeltJotun_bal"] = new(7f, 7f, 7f),
            ["RingBronzeRuby_bal"] = new(1f, 1f, 1f),
            ["RingBellOpal_bal"] = new(2f, 2f, 2f),
            ["RingNickelEmeraldOpal_bal"] = new(2f, 2f, 2f),
            ["RingIronOnyx_bal"] = new(3f, 3f, 3f),
            ["RingCrystalSilver_bal"] = new(3f, 3f, 3f),
            ["RingBlackmetalRubyEmerald_bal"] = new(4f, 4f, 4f),
            ["RingBlackmetalOpalSapphire_bal"] = new(4f, 4f, 4f),
            ["RingBlackmetalOnyxAmethyst_bal"] = new(4f, 4f, 4f),
            ["RingErythiumBorax_bal"] = new(5f, 5f, 5f),
            ["RingThoriumDiamond_bal"] = new(5f, 5f, 5f),
            ["RingCarapaceEmeraldAmethyst_bal"] = new(5f, 5f, 5f),
            ["RingFlametalRed_bal"] = new(6f, 6f, 6f),
            ["RingFlametalBlue_bal"] = new(6f, 6f, 6f),
            ["RingFlametalGreen_bal"] = new(6f, 6f, 6f),
            ["RingGoldGrimvarnSolryth_bal"] = new(7f, 7f, 7f),
            ["RingGoldSolrythVeydris_bal"] = new(7f, 7f, 7f),
            ["RingGoldVeydrisDraumyx_bal"] = new(7f, 7f, 7f),
            ["RingGoldDraumyxGrimvarn_bal"] = new(7f, 7f, 7f),
            ["CapeRags_bal"] = new(0f, 0f, 0f),
            ["ArmorLeatherChest"] = new(0.35f, 0.25f, 0.25f),
            ["ArmorLeatherLegs"] = new(0.25f, 0.50f, 0.25f),
            ["ArmorRagsChest"] = new(0f, 0f, 0f),
            ["ArmorRagsLegs"] = new(0f, 0f, 0f),
            ["HelmetLeather"] = new(0.25f, 0.25f, 0.50f),
            ["HelmetLeatherNew_bal"] = new(0.75f, 0.25f, 0.25f),
            ["HelmetRags_bal"] = new(0f, 0f, 0f),
            ["HelmetLeatherCap_bal"] = new(0.20f, 0.60f, 0.20f),
            ["HelmetPointyHat"] = new(0.50f, 1.00f, 2.00f),
            ["HelmetFishingHat"] = new(0.50f, 2.00f, 1f),
            ["HelmetBronzeHorn_bal"] = new(1f, 0.75f, 1.50f),
            ["CapeStained_bal"] = new(0.65f, 1.3f, 0.90f),
            ["HelmetLeatherHood_bal"] = new(1f, 1f, 1f),
            ["ArmorCupronickelChest_bal"] = new(1.70f, 1.10f, 1.60f),
            ["ArmorCupronickelLegs_bal"] = new(1.60f, 1.45f, 1.50f),
            ["ArmorBearChest_bal"] = new(0.9f, 0.4f, 0.7f),
            ["ArmorBearLegs_bal"] = new(0.8f, 0.5f, 0.7f),
            ["ArmorBronzeChest"] = new(1.15f, 0.75f, 1f),
            ["ArmorBronzeLegs"] = new(1.1f, 0.85f, 1f),
            ["ArmorTrollLeatherChest"] = new(0.85f, 1.10f, 1.25f),
            ["ArmorTrollLeatherLegs"] = new(0.8f, 1.25f, 1.15f),
            ["ArmorHeavyTrollChest_bal"] = new(1.25f, 1f, 1.5f),
            ["ArmorHeavyTrollLegs_bal"] = new(1.25f, 1.25f, 1.5f),
            ["ArmorCarapaceBronzeChest_bal"] = new(1.25f, 1.50f, 1.50f),
            ["ArmorBerserkerChest"] = new(0.50f, 1.50f, 0.75f),
            ["ArmorBerserkerLegs"] = new(0.50f, 1.50f, 0.75f),
            ["ArmorPaddedBronzeCuirass_bal"] = new(1.25f, 1.50f, 1f),
            ["ArmorBronzeShinLegs_bal"] = new(1.25f, 1.50f, 1f),
            ["ArmorNickelHarnessChest_bal"] = new(1.25f, 1.50f, 1.25f),
            ["ArmorBronzeLeatherChest_bal"] = new(1.15f, 0.75f, 1.20f),
            ["ArmorIronBronzeChest_bal"] = new(1.50f, 1f, 1.25f),
            ["ArmorIronBronzeLegs_bal"] = new(1.25f, 1f, 1.50f),
            ["ArmorThickLeatherChest_bal"] = new(0.95f, 1.20f, 1.05f),
            ["ArmorThickHideLegs_bal"] = new(0.9f, 1.30f, 1.05f),
            ["ArmorBronzeLegionary_bal"] = new(1.50f, 1.50f, 1.25f),
            ["ArmorBronzePlateChest_bal"] = new(1.75f, 0.75f, 1.50f),
            ["ArmorBronzeLegguards_bal"] = new(1.50f, 1.50f, 1.25f),
            ["HelmetAntler_bal"] = new(1f, 1.50f, 1.25f),
            ["HelmetCupronickel_bal"] = new(1.45f, 1.10f, 1.75f),
            ["HelmetBronze"] = new(1f, 0.80f, 1.15f),
            ["HelmetDverger"] = new(1.25f, 1.75f, 1.50f),
            ["HelmetPaddedBronze_bal"] = new(1f, 1.25f, 1.25f),
            ["HelmetBerserkerHood"] = new(0.50f, 1.50f, 0.75f),
            ["HelmetSweatBand"] = new(1f, 1f, 1f),
            ["HelmetCarapaceBronze_bal"] = new(1.25f, 1f, 1.50f),
            ["HelmetTrollLeather"] = new(0.75f, 1.15f, 1.30f),
            ["HelmetLeatherStraw_bal"] = new(1f, 1f, 1f),
            ["HelmetGreenHood_bal"] = new(1f, 1f, 1f),
            ["HelmetThickTrollHide_bal"] = new(1f, 1.50f, 1.25f),
            ["HelmetBronzeHorned_bal"] = new(2.10f, 0f, 1f),
            ["HelmetHeavyTroll_bal"] = new(1.50f, 1f, 1.50f),
            ["CapeBear_bal"] = new(1f, 1.50f, 1f),
            ["CapeDeerHide"] = new(0.20f, 0.40f, 0.25f),
            ["CapeHeavyStraw_bal"] = new(0.45f, 0.80f, 0.50f),
            ["CapeTrollHide"] = new(0.60f, 1.35f, 1.20f),
            ["CapeHeavyBear_bal"] = new(1.25f, 1f, 1.50f),
            ["ArmorBellIronLegs_bal"] = new(2f, 2f, 2f),
            ["ArmorChitinChest_bal"] = new(2.00f, 2.00f, 2.00f),
            ["ArmorChitinLegs_bal"] = new(2.00f, 2.00f, 2.00f),
            ["ArmorDruidChest_bal"] = new(2.00f, 2.50f, 2.25f),
            ["ArmorDruidLegs_bal"] = new(2.00f, 2.00f, 2.00f),
            ["ArmorIronChest"] = new(2.00f, 2.00f, 2.00f),
            ["ArmorIronLegs"] = new(2.00f, 2.00f, 2.00f),
            ["ArmorIronDarkLegs_bal"] = new(2.75f, 2.00f, 2.00f),
            ["ArmorIronPlateLegs_bal"] = new(2.50f, 2.00f, 2.00f),
            ["ArmorIronShinLegs_bal"] = new(2.00f, 2.00f, 2.00f),
            ["ArmorRootChest"] = new(2.00f, 2.25f, 2.25f),
            ["ArmorRootLegs"] = new(2.00f, 2.25f, 2.25f),
            ["ArmorTrollIronChest_bal"] = new(2.25f, 2.00f, 2.00f),
            ["ArmorIronDarkChest_bal"] = new(2.50f, 3.00f, 4f),
            ["ArmorCarapaceChitinChest_bal"] = new(2.50f, 2.00f, 2.50f),
            ["ArmorCarapaceChitinLegs_bal"] = new(2.50f, 2.00f, 2.50f),
            ["ArmorIronPlateChest_bal"] = new(2.50f, 2.25f, 2.00f),
            ["ArmorIronLegguards_bal"] = new(2.50f, 2.25f, 2.00f),
            ["ArmorFurIronPaddedLegs_bal"] = new(2.50f, 2.00f, 2.00f),
            ["ArmorMercChest_bal"] = new(2.50f, 2.50f, 2.00f),
            ["ArmorMercLegs_bal"] = new(2.50f, 2.00f, 2.50f),
            ["HelmetBlackHood_bal"] = new(2.00f, 2.00f, 2.00f),
            ["HelmetWideHood_bal"] = new(2.00f, 2.00f, 2.00f),
            ["HelmetChitin_bal"] = new(2.00f, 2.00f, 2.00f),
            ["HelmetDruid_bal"] = new(2.00f, 2.50f, 2.25f),
            ["HelmetIron"] = new(2.00f, 2.00f, 2.00f),
            ["HelmetIronNew_bal"] = new(2.25f, 1.75f, 2.00f),
            ["HelmetRoot"] = new(2.00f, 2.00f, 2.00f),
            ["HelmetBellIron_bal"] = new(2.50f, 1.50f, 2.00f),
            ["HelmetIronCapHorned_bal"] = new(1.80f, 2.00f, 2.00f),
            ["HelmetIronKettle_bal"] = new(1.90f, 2.00f, 2.00f),
            ["HelmetIronHide_bal"] = new(2.00f, 2.00f, 2.00f),
            ["HelmetIronRider_bal"] = new(2.00f, 2.00f, 2.00f),
            ["HelmetIronPlate_bal"] = new(2.25f, 2.00f, 2.00f),
            ["HelmetIronSpikePlate_bal"] = new(2.75f, 2.25f, 2.50f),
            ["HelmetIronHeavyPlate_bal"] = new(2.25f, 2.25f, 2.25f),
            ["HelmetBellSteel_bal"] = new(2.75f, 2.00f, 2.00f),
            ["HelmetDarksteelBlackhorn_bal"] = new(3f, 2.5f, 2.5f),
            ["CapeChain_bal"] = new(2.00f, 2.00f, 2.00f),
            ["CapeSwamp_bal"] = new(2.00f, 2.00f, 2.00f),
            ["CapeTest"] = new(2.00f, 2.00f, 2.00f),
            ["CapeSailor"] = new(2.00f, 2.00f, 2.00f),
            ["ArmorCultistChest_bal"] = new(3.00f, 3.00f, 3.00f),
            ["ArmorDarkSteelChest_bal"] = new(3.00f, 3.00f, 3.00f),
            ["ArmorDarkSteelLegs_bal"] = new(3.00f, 3.00f, 3.00f),
            ["ArmorCultistLegs_bal"] = new(3.00f, 3.00f, 3.00f),
            ["ArmorFenringChest"] = new(3.00f, 3.00f, 3.00f),
            ["ArmorFenringLegs"] = new(3.00f, 3.00f, 3.00f),
            ["ArmorIronSilverChest_bal"] = new(3.50f, 3.00f, 2.50f),
            ["ArmorIronSilverLegs_bal"] = new(2f, 4f, 3.00f),
            ["ArmorSerpentLordChest_bal"] = new(3.50f, 3.25f, 3.00f),
            ["ArmorSerpentLordLegs_bal"] = new(3.50f, 3.00f, 3.25f),
            ["ArmorWolfChest"] = new(3.50f, 3.00f, 3.00f),
            ["ArmorWolfLegs"] = new(3.50f, 3.00f, 3.00f),
            ["ArmorTrollSilverChest_bal"] = new(3.00f, 3.00f, 3.00f),
            ["ArmorDragonPlateChest_bal"] = new(3.50f, 3.50f, 3.00f),
            ["ArmorDragonPlateLegs_bal"] = new(3.50f, 3.50f, 3.00f),
            ["HelmetRedJuteHood_bal"] = new(3.00f, 3.00f, 3.00f),
            ["HelmetSerpentLord_bal"] = new(3.25f, 3.25f, 3.25f),
            ["HelmetCultist_bal"] = new(3.00f, 3.00f, 3.00f),
            ["HelmetDrake"] = new(3.00f, 3.00f, 3.00f),
            ["HelmetSilverNew_bal"] = new(3.25f, 2.75f, 3.00f),
            ["HelmetFenring"] = new(3.00f, 3.00f, 3.00f),
            ["HelmetPirateBandana"] = new(3.00f, 3.00f, 2.00f),
            ["HelmetDragonSpike_bal"] = new(3.50f, 3.50f, 3.00f),
            ["HelmetOdin"] = new(3.00f, 3.00f, 3.00f),
            ["HelmetWolfHead_bal"] = new(2.75f, 3.25f, 3.00f),
            ["CapeSerpent_bal"] = new(3.00f, 3.00f, 3.00f),
            ["CapeCultist_bal"] = new(3.00f, 3.00f, 3.00f),
            ["CapeWolf"] = new(3.00f, 3.00f, 3.00f),
            ["CapeDrakeScale_bal"] = new(3.00f, 3.00f, 3.00f),
            ["CapeBlackWolf_bal"] = new(3.00f, 3.00f, 3.00f),
            ["CapeOdin"] = new(3.00f, 3.00f, 3.00f),
            ["ArmorGoblinSlayerChest_bal"] = new(4.5f, 4.5f, 4.5f),
            ["ArmorGoblinSlayerLegs_bal"] = new(4.5f, 4.5f, 4.5f),
            ["ArmorBlackmetalRangerChest_bal"] = new(4.00f, 4.00f, 4.00f),
            ["ArmorIronBlackmetalLegs_bal"] = new(3.50f, 4.5f, 4f),
            ["ArmorBellBlackLegs_bal"] = new(4.00f, 4.00f, 4.00f),
            ["ArmorHabrokSkinLegs_bal"] = new(3.50f, 4f, 4.50f),
            ["ArmorIronBlackmetalChest_bal"] = new(4.00f, 4.00f, 4.00f),
            ["ArmorLoxChest"] = new(3.50f, 4.25f, 4.25f),
            ["ArmorLoxLegs"] = new(3.50f, 4.25f, 4.25f),
            ["ArmorLoxChest_bal"] = new(4.00f, 4.00f, 4.00f),
            ["ArmorLoxLegs_bal"] = new(4.00f, 4.00f, 4.00f),
            ["ArmorPaddedCuirass"] = new(4.00f, 4.00f, 4.00f),
            ["ArmorPaddedGreaves"] = new(4.00f, 4.00f, 4.00f),
            ["ArmorShamanChest_bal"] = new(4.00f, 4.50f, 3.50f),
            ["ArmorShamanLegs_bal"] = new(4.00f, 4.50f, 3.50f),
            ["ArmorNecromancerChest_bal"] = new(4.00f, 3.50f, 4.50f),
            ["ArmorNecromancerLegs_bal"] = new(4.00f, 3.50f, 4.50f),
            ["ArmorBerserkerUndeadChest"] = new(3.00f, 5.00f, 4.00f),
            ["ArmorBerserkerUndeadLegs"] = new(3.00f, 5.00f, 4.00f),
            ["HelmetLinenHood_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetVileSkull_bal"] = new(3.00f, 5.00f, 4.00f),
            ["HelmetBerserkerUndead"] = new(2.00f, 5.00f, 5.00f),
            ["HelmetCrown_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetFallenKing_bal"] = new(5.00f, 3.00f, 5.00f),
            ["HelmetGoblinSlayer_bal"] = new(5.00f, 3.00f, 5.00f),
            ["HelmetLox"] = new(3.50f, 4.25f, 4.25f),
            ["HelmetLox_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetMerc_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetPadded"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetShaman_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetVileHood_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetBlackmetalScrap_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetBlackmetalHorn_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetBellBlack_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetLoxHood_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetBlackhound_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetRoughHood_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetRanger_bal"] = new(3.00f, 5.00f, 4.00f),
            ["HelmetPirateHat"] = new(4.00f, 4.00f, 3.00f),
            ["HelmetCarapaceBlackmetal_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetBlackmetalBone_bal"] = new(4.00f, 4.00f, 4.00f),
            ["HelmetHabrokHood_bal"] = new(4.00f, 5.00f, 3.00f),
            ["HelmetHoodedHat_bal"] = new(3.00f, 4.00f, 2.00f),
            ["HelmetWolfHideHood_bal"] = new(2f, 4f, 3f),
            ["CapeFox_bal"] = new(4.00f, 4.00f, 4.00f),
            ["CapeBloody_bal"] = new(4.00f, 4.00f, 4.00f),
            ["CapeClaws_bal"] = new(4.00f, 4.00f, 4.00f),
            ["CapeLinen"] = new(4.00f, 4.00f, 4.00f),
            ["CapeLox"] = new(4.00f, 4.00f, 4.00f),
            ["CapeVileHide_bal"] = new(4.00f, 4.00f, 4.00f),
            ["ArmorThoriumChest_bal"] = new(5.00f, 5.25f, 5.00f),
            ["ArmorThoriumLegs_bal"] = new(5.00f, 5.00f, 5.25f),
            ["ArmorCarapaceChest"] = new(5.50f, 5.00f, 5.00f),
            ["ArmorCarapaceLegs"] = new(5.50f, 5.00f, 5.00f),
            ["ArmorCarapaceMediumChest_bal"] = new(5.00f, 5.00f, 5.00f),
            ["ArmorCarapaceMediumLegs_bal"] = new(5.00f, 5.00f, 5.00f),
            ["ArmorMageChest"] = new(5.00f, 5.00f, 5.00f),
            ["ArmorMageLegs"] = new(5.00f, 5.00f, 5.00f),
            ["ArmorPriest_bal"] = new(5.00f, 5.00f, 5.00f),
            ["HelmetThorium_bal"] = new(5.25f, 5.00f, 5.00f),
            ["HelmetCarapace"] = new(5.00f, 5.50f, 5.00f),
            ["HelmetMage"] = new(5.00f, 5.00f, 5.00f),
            ["HelmetWizardHat_bal"] = new(5.50f, 5.00f, 5.00f),
            ["HelmetWizardGreenHat_bal"] = new(5.00f, 5.50f, 5.00f),
            ["HelmetWizardBlackHat_bal"] = new(5.00f, 5.00f, 5.50f),
            ["HelmetSeekerFace_bal"] = new(5.00f, 5.00f, 5.00f),
            ["HelmetInfernalNomad_bal"] = new(5.00f, 5.00f, 5.00f),
            ["HelmetDarkHood_bal"] = new(5.00f, 5.00f, 5.00f),
            ["CapeFeather"] = new(5.00f, 5.00f, 5.00f),
            ["CapeInfernalNomad_bal"] = new(5.00f, 5.00f, 5.00f),
            ["CapeBri_bal"] = new(5.00f, 5.00f, 5.00f),
            ["CapeCootie_bal"] = new(5.00f, 5.00f, 5.00f),
            ["CapeCon_bal"] = new(5.00f, 5.00f, 5.00f),
            ["CapeHaloa_bal"] = new(5.00f, 5.00f, 5.00f),
            ["CapeHobo_bal"] = new(5.00f, 5.00f, 5.00f),
            ["ArmorEminenceChest_bal"] = new(6.25f, 6.00f, 6.00f),
            ["ArmorEminenceLegs_bal"] = new(6.00f, 6.25f, 6.00f),
            ["ArmorIronFlametalChest_bal"] = new(6.00f, 6.00f, 6.00f),
            ["ArmorMageChest_Ashlands"] = new(6.00f, 6.00f, 6.00f),
            ["ArmorMageLegs_Ashlands"] = new(6.00f, 6.00f, 6.00f),
            ["ArmorAshlandsMediumChest"] = new(6.00f, 6.00f, 6.00f),
            ["ArmorAshlandsMediumlegs"] = new(6.00f, 6.00f, 6.00f),
            ["ArmorFlametalChest"] = new(6.00f, 6.00f, 6.00f),
            ["ArmorFlametalLegs"] = new(6.00f, 6.00f, 6.00f),
            ["HelmetEminence_bal"] = new(6.00f, 6.00f, 6.25f),
            ["HelmetMage_Ashlands"] = new(6.00f, 6.00f, 6.00f),
            ["HelmetVanadium_bal"] = new(6.00f, 6.00f, 6.00f),
            ["HelmetFlametal"] = new(6.00f, 6.00f, 6.00f),
            ["HelmetAshlandsMediumHood"] = new(6.00f, 6.00f, 6.00f),
            ["CapeAshtyrant_bal"] = new(6.00f, 6.50f, 6.00f),
            ["CapeAsksvin"] = new(6.00f, 6.00f, 6.00f),
            ["CapeAsh"] = new(6.25f, 6.00f, 6.00f),
            ["ArmorFaderPlateChest_bal"] = new(6.50f, 6.00f, 6.00f),
            ["ArmorFaderPlateLegs_bal"] = new(6.50f, 6.00f, 6.00f),
            ["HelmetFaderPlate_bal"] = new(6.50f, 6.00f, 6.00f),
            ["HelmetFrosteel_bal"] = new(7.00f, 7.00f, 7.00f),
            ["ArmorFrosteelChest_bal"] = new(7.00f, 7.00f, 7.00f),
            ["ArmorFrosteelLegs_bal"] = new(7.00f, 7.00f, 7.00f),
            ["ArmorDeepNorthHeavyChest"] = new(7.00f, 7.00f, 7.00f),
            ["ArmorDeepNorthHeavylegs"] = new(7.00f, 7.00f, 7.00f),
            ["ArmorDeepNorthMageChest"] = new(7.00f, 7.00f, 7.00f),
            ["ArmorDeepNorthMagelegs"] = new(7.00f, 7.00f, 7.00f),
            ["ArmorDeepNorthMediumChest"] = new(7.00f, 7.00f, 7.00f),
            ["ArmorDeepNorthMediumlegs"] = new(7.00f, 7.00f, 7.00f),
            ["HelmetCrownofValheim"] = new(7.00f, 7.00f, 7.00f),
            ["HelmetDNHeavy"] = new(7.00f, 7.00f, 7.00f),
            ["HelmetDNMage"] = new(7.00f, 7.00f, 7.00f),
            ["HelmetDNMediumHood"] = new(7.00f, 7.00f, 7.00f),
            ["CapeDeepNorth"] = new(7.00f, 7.00f, 7.00f),
            ["CapeDeepNorthMage"] = new(7.00f, 7.00f, 7.00f),
            ["ArmorSkaldChest_bal"] = new(7.00f, 7.00f, 7.00f),
            ["ArmorSkaldLegs_bal"] = new(7.00f, 7.00f, 7.00f),
            ["CapeNorth_bal"] = new(7.00f, 7.00f, 7.00f),
            ["HelmetSkald_bal"] = new(7.00f, 7.00f, 7.00f),
            ["HelmetGriffith_bal"] = new(7.00f, 7.00f, 7.00f),
        };
    }
}
