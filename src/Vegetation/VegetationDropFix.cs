/*
 * Rewrites destroy-drop tables, minimum tool tiers and pickup yields on world prefabs, choosing
 * each edit by the prefab's name once clone suffixes are stripped. Prepare must run first: it
 * stores the item list, empties the item cache, builds the runtime prefab index if that is empty,
 * and gives web prefabs a Destructible with health 5 and tier 0 plus a DropOnDestroyed.
 * ApplySingle then hands one prefab context and this instance to per-component editors, and may
 * copy a pickable's main item into its destroy table. The name-keyed methods reset a table's roll
 * bounds through an InitDropOnDestroyed overload and append entries through AddDrop, which
 * resolves names in the registry and caches hits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Vegetation
{
    /// <summary>
    /// Holds the item list and the name-to-prefab cache that every drop-adding method shares, so
    /// one instance is prepared once and then reused for each prefab. The public methods change the
    /// components they receive in place and return nothing; nothing here undoes an earlier edit.
    /// </summary>
    public class VegetationDropFix
    {
        /// <summary>
        /// Set by Prepare. It is handed to FindItem on each cache miss, and
        /// EnsureRuntimePrefabIndex builds the registry from the same list when the registry is
        /// still empty.
        /// </summary>
        public List<GameObject> items;

        /// <summary>
        /// Rebuilds the destroy-drop table of one DropOnDestroyed by name and, for some names,
        /// changes the sibling Destructible's minimum tool tier. A null argument returns at once. A
        /// matched case normally resets bounds and oneOfEach through InitDropOnDestroyed before
        /// adding entries; names with no case leave the table as it was, yet still reach
        /// MetalDepositDropBalance.Apply at the end.
        /// </summary>
        public void fixPDestructable(DropOnDestroyed dropable = null)
        {
            if (dropable == null)
                return;

            // Looked up on the same GameObject so cases can set its tool tier next to the drops;
            // the web case below checks it for null before writing health and thresholds.
            Destructible destructible = dropable.GetComponent<Destructible>();
            // Matching runs on the stripped name, so "Cypress_Stub_bal(Clone)" and
            // "Cypress_Stub_bal (2)" both reach the "Cypress_Stub_bal" case; see editZnetName for
            // the trimming rules.
            string name = editZnetName(dropable.name);

            switch (name)
            {
                #region wood vehicle drops
                // These ten names share one table: bounds of 1 to 2, oneOfEach on, and Wood as the
                // only entry with stacks of 1 to 2. Adding a name here gives it the same table
                // without touching its tool tier.
                case "Cypress_Stub_bal":
                case "DeathsquitoHive_bal":
                case "ElderTreeStump_bal":
                case "FloatingDebris_bal":
                case "Maple_Stub_bal":
                case "Oak2_Stub_bal":
                case "shrub_large_bal":
                case "TwistedTree_small_bal":
                case "Willow_Stub_bal":
                case "YewTree_Stub_bal":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 2, 1f);
                    break;
                #endregion
                #region bones vehicle drops
                // The six names here pass false for oneOfEach, so the table's previous setting is
                // overwritten with false rather than left alone; BoneFragments, stacks of 1 to 3,
                // is the only entry.
                case "clamChest_bal":
                case "clamChestSmall_bal":
                case "MammothSkull_bal":
                case "WhaleRibs_bal":
                case "WhaleSkull_bal":
                case "WhaleSpine_bal":
                    InitDropOnDestroyed(dropable, 1, 2, false);
                    AddDropToDropOnDestroyed(dropable, "BoneFragments", 1, 3, 1f);
                    break;
                #endregion
                #region grausten vehicle drop
                // Same shape as the wood group, with Grausten as the single entry.
                case "AshRock1_bal":
                case "AshRockPillar_bal":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Grausten", 1, 2, 1f);
                    break;
                #endregion
                #region stone vehicle drops
                // Twenty-one names share the single Stone entry with stacks of 1 to 2 and bounds
                // of 1 to 2. None of them changes the tool tier here, unlike the cliff and rock
                // names handled further down.
                case "basaltCliff_bal":
                case "cliff_deepnorth_Arch_bal":
                case "cliff_rock_bal":
                case "cliff_sand2_bal":
                case "cliff_sand_Arch_bal":
                case "cliff_sand_bal":
                case "cliff_sand_rock_bal":
                case "cliff_sandstone2_bal":
                case "rock3_sand_bal":
                case "rock_ashlands_bal":
                case "RockDolmenSand1_bal":
                case "RockDolmenSand2_bal":
                case "RockDolmenSand3_bal":
                case "RockDolmenSand4_bal":
                case "RockGolemSpawn_bal":
                case "SandRock1_bal":
                case "sandstonePillar_bal":
                case "SeekerBroodSpawner_bal":
                case "SurtlingSpawner_bal":
                case "Waystone_bal":
                case "widestone_bal":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 1f);
                    break;
                #endregion
                #region ice vehicle drop
                // Same bounds as the stone group but the only entry is a fixed stack of one Ice,
                // since min and max are both 1; SeekerEgg_bal below follows the same pattern with
                // Ooze.
                case "icePlate_bal":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Ice", 1, 1, 1f);
                    break;
                #endregion
                #region ooze vehicle drop
                case "SeekerEgg_bal":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Ooze", 1, 1, 1f);
                    break;
                #endregion
                #region vehicle boss drops
                // Bounds 2 to 4 with oneOfEach off and four entries weighted 0.1, 0.8, 0.9 and 1,
                // so DragonEgg carries a tenth of Stone's weight and 0.1 of the 2.8 total.
                case "DrakeSpawner_bal":
                    InitDropOnDestroyed(dropable, 2, 4, false);
                    AddDropToDropOnDestroyed(dropable, "DragonEgg", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "SaltCrystal_bal", 1, 2, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "Obsidian", 1, 2, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 1f);
                    break;
                #endregion
                #region special destructibles
                // SaltCrystal_bal outweighs Stone by 1 to 0.8. The two nickel rocks below use the
                // same bounds and weights with NickelOre_bal in the salt entry's place.
                case "MineRock_Salt_bal":
                    InitDropOnDestroyed(dropable, 2, 4, false);
                    AddDropToDropOnDestroyed(dropable, "SaltCrystal_bal", 1, 2, 1f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.8f);
                    break;
                case "rock_nickel_bal":
                case "rock_nickel_nomoss_bal":
                    InitDropOnDestroyed(dropable, 2, 4, false);
                    AddDropToDropOnDestroyed(dropable, "NickelOre_bal", 1, 2, 1f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.8f);
                    break;
                // Bounds fixed at exactly 1 and Feathers as the only entry, in stacks of 2 to 4;
                // the tool tier is left as the prefab had it.
                case "Tucan_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Feathers", 2, 4, 1f);
                    break;
                // Raises the Destructible's minimum tool tier to 4 before rebuilding drops. The
                // four entries climb in weight from Root at 0.1 to Wood at 0.9, so Wood carries
                // nine times Root's weight. YggShootStumpDry_bal below repeats the same list with
                // bounds 1 to 2 instead of 2 to 3.
                case "YggaShoot_small1Dry_bal":
                    destructible.m_minToolTier = 4;
                    InitDropOnDestroyed(dropable, 2, 3, true);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "YggdrasilWood", 1, 1, 0.3f);
                    AddDropToDropOnDestroyed(dropable, "FineWood", 1, 1, 0.75f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 0.9f);
                    break;
                case "YggShootStumpDry_bal":
                    destructible.m_minToolTier = 4;
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "YggdrasilWood", 1, 1, 0.3f);
                    AddDropToDropOnDestroyed(dropable, "FineWood", 1, 1, 0.75f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 0.9f);
                    break;
                // Tier 3 and a single Moss_bal entry; the fractured variant
                // giant_helmet1Early_frac_bal gets its own scrap table in fixMineRock5.
                case "giant_helmet1Early_bal":
                    destructible.m_minToolTier = 3;
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 1f);
                    break;
                // Tier 1 with one BoneFragments entry of 1 to 2.
                case "SmallSkull_bal":
                    destructible.m_minToolTier = 1;
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "BoneFragments", 1, 2, 1f);
                    break;
                // InitDropOnDestroyed is called without the third argument, so oneOfEach takes its
                // default of true. Ectoplasm's weight of 0.05 is a twentieth of BoneFragments' 1,
                // out of a 2.45 total.
                case "Skull1_big_bal":
                    destructible.m_minToolTier = 1;
                    InitDropOnDestroyed(dropable, 1, 2);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Ooze", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "BoneFragments", 2, 3, 1f);
                    AddDropToDropOnDestroyed(dropable, "Ectoplasm", 1, 1, 0.05f);
                    break;
                // Tier 2 with Stone as the sole entry at weight 0.4 and a fixed stack of 1. Their
                // _frac_bal variants are given a larger table in fixMineRock5.
                case "cliff_stone_bal":
                case "cliff_rock__bal":
                case "RockPillar_bal":
                    destructible.m_minToolTier = 2;
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 1, 0.4f);
                    break;
                // Tier 0, the lowest tier assigned anywhere here. Seven entries span weights from
                // Onyx_bal at 0.01 to Guck at 1, a hundredfold gap; the weights sum to 3.91.
                case "PoisonGeyser_bal":
                case "PoisonGeyserSpawner_bal":
                    destructible.m_minToolTier = 0;
                    InitDropOnDestroyed(dropable, 2, 3);
                    AddDropToDropOnDestroyed(dropable, "Onyx_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "Coal", 1, 2, 0.3f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 2, 3, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "Gabro_bal", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "Guck", 2, 3, 1f);
                    AddDropToDropOnDestroyed(dropable, "Ooze", 2, 3, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Ectoplasm", 1, 2, 0.8f);
                    break;
                // Only the tier changes; with no InitDropOnDestroyed call the table, its bounds
                // and its entries stay as the prefab had them. SnowyRockPillar_frac_bal gets drops
                // in fixMineRock5.
                case "SnowyRockPillar_bal":
                    destructible.m_minToolTier = 2;
                    break;
                // Appends Coal without calling InitDropOnDestroyed, so the entry joins the
                // prefab's existing list and the prefab's own bounds and oneOfEach stay in force.
                case "coal_rock1_bal":
                case "coal_rock_nomoss_bal":
                    destructible.m_minToolTier = 2;
                    AddDropToDropOnDestroyed(dropable, "Coal", 2, 3, 1f);
                    break;
                // Guck is added twice, at weights 0.9 and 1. AddDrop calls DropTableEditor.Add
                // once per call, so both lines are passed on separately, and together they make
                // 1.9 of the 3.6 total weight.
                case "MineRock_Guck_bal":
                    destructible.m_minToolTier = 3;
                    InitDropOnDestroyed(dropable, 1, 3);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "Gabro_bal", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "Ooze", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "Guck", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Guck", 1, 1, 1f);
                    break;
                // Obsidian is added three times at 0.8, 0.9 and 1, giving it 2.7 of the 3.91 total
                // weight; Onyx_bal at 0.01 is the smallest share.
                case "MineRock_Obsidian":
                    destructible.m_minToolTier = 3;
                    InitDropOnDestroyed(dropable, 1, 3);
                    AddDropToDropOnDestroyed(dropable, "Onyx_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "Coal", 1, 1, 0.3f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "Gabro_bal", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "Obsidian", 1, 2, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "Obsidian", 1, 2, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Obsidian", 1, 2, 1f);
                    break;
                // Three names share three entries weighted 0.25, 0.35 and 0.5; Wood is the only
                // one whose stack can reach 2.
                case "DryBush1_bal":
                case "DryBush2_bal":
                case "AshlandsDryBush_bal":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Blackwood", 1, 1, 0.25f);
                    AddDropToDropOnDestroyed(dropable, "ElderBark", 1, 1, 0.35f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 2, 0.5f);
                    break;
                // A single Crystal entry at weight 0.35 with stacks of 1 to 2.
                case "stalagmite_ice_bal":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Crystal", 1, 2, 0.35f);
                    break;
                // MagmaStone_bal has the widest stack here, 2 to 4, at weight 0.45, between
                // Grausten at 0.35 and Stone at 0.7.
                case "stalagmite_ash_bal":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Grausten", 1, 1, 0.35f);
                    AddDropToDropOnDestroyed(dropable, "MagmaStone_bal", 2, 4, 0.45f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.7f);
                    break;
                // Flint at 0.4 and Stone at 0.65, both with stacks of 1 to 2.
                case "flowstone_bal":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Flint", 1, 2, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.65f);
                    break;
                // Only the tier is raised to 3; iceLump_frac_bal gets its table in fixMineRock5.
                case "iceLump_bal":
                    destructible.m_minToolTier = 3;
                    break;
                case "flowstone_ice_bal":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Crystal", 1, 2, 0.4f);
                    break;
                // Five entries climbing from Root at 0.1 to Wood at 0.9, with the bounds fixed at
                // exactly 1.
                case "BigShootStump_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "Sap", 1, 2, 0.3f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.45f);
                    AddDropToDropOnDestroyed(dropable, "FineWood", 1, 1, 0.75f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 2, 0.9f);
                    break;
                // Each of the pickable names in this method also gets a destroy table whose item
                // matches what fixPlant sets as the picked item: Lavender_bal here and in
                // fixPlant's case for the same name.
                case "Pickable_Lavender_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Lavender_bal", 1, 2, 1f);
                    break;
                case "Pickable_Mint_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Mint_bal", 1, 2, 1f);
                    break;
                case "Pickable_Sage_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Sage_bal", 1, 2, 1f);
                    break;
                // Crystal at weight 0.4 matches fixPlant's picked item for this name.
                case "Pickable_MountainCaveCrystal_bal":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Crystal", 1, 1, 0.4f);
                    break;
                // Resets bounds to exactly 1 and oneOfEach to true but adds nothing, so whatever
                // entries the prefab already carries are what the table holds.
                case "ice1":
                case "ice1_0":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    break;
                // Same five-step list as the dry shoot stumps above, with Moss_bal at 0.45 in
                // place of nothing; bounds 1 to 2.
                case "ShootStump":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "YggdrasilWood", 1, 1, 0.3f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.45f);
                    AddDropToDropOnDestroyed(dropable, "FineWood", 1, 1, 0.75f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 0.9f);
                    break;
                // Both the suffixed and plain names share this table; the bounds of 1 to 3 use the
                // default oneOfEach of true.
                case "HugeRoot1_bal":
                case "HugeRoot1":
                    InitDropOnDestroyed(dropable, 1, 3);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "ElderBark", 1, 1, 0.25f);
                    AddDropToDropOnDestroyed(dropable, "RoundLog", 1, 1, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.6f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 0.8f);
                    break;
                // Both names drop GrayMushroom_bal, the item fixPlant assigns as the picked item
                // for Pickable_Mushroom_grayNew_bal.
                case "Pickable_Mushroom_grayNew_bal":
                case "GlowingMushroom":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "GrayMushroom_bal", 1, 1, 1f);
                    break;
                // These five names are the ones EnsureWebDestructibility prepares during Prepare,
                // where a missing Destructible and DropOnDestroyed are added. The null check lets
                // a web with no Destructible still reach the drop table below; the health,
                // threshold and tier values match what Prepare writes.
                case "web_vertical_bal":
                case "web_horizontal_bal":
                case "web_tunnel_bal":
                case "vertical_web":
                case "horizontal_web":
                    if (destructible != null)
                    {
                        destructible.m_health = 5;
                        destructible.m_minDamageTreshold = 0;
                        destructible.m_minToolTier = 0;
                    }
                    // Bounds fixed at 1 with three low-weight entries, 0.1, 0.2 and 0.3, summing
                    // to 0.6.
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "RawSilkScrap_bal", 1, 2, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "BoneFragments", 1, 2, 0.2f);
                    AddDropToDropOnDestroyed(dropable, "LeatherScraps", 1, 2, 0.3f);
                    break;
                // Five entries weighted 0.1, 0.25, 0.4, 0.7 and 0.9, a 2.35 total; RaspberryBush
                // below is identical except for the fruit entry, and fixPlant gives these bushes
                // their picked berries.
                case "BlueberryBush_bal":
                case "BlueberryBush":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "BasicSeed_bal", 1, 2, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.25f);
                    AddDropToDropOnDestroyed(dropable, "Straw_bal", 1, 2, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "Blueberries", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 0.9f);
                    break;
                case "RaspberryBush":
                case "RaspberryBush_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "BasicSeed_bal", 1, 2, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.25f);
                    AddDropToDropOnDestroyed(dropable, "Straw_bal", 1, 2, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "Raspberry", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 0.9f);
                    break;
                // Six bush names share four entries summing to 1.35, the berry bushes' list
                // without a fruit.
                case "BushDark_bal":
                case "Bush01_heath":
                case "Bush02_en":
                case "Bush01":
                case "BushBlue_bal":
                case "BushGreen_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "BasicSeed_bal", 1, 2, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.25f);
                    AddDropToDropOnDestroyed(dropable, "Straw_bal", 1, 2, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 0.6f);
                    break;
                // oneOfEach is forced off with bounds 1 to 3. The five entries rise from
                // WitheredBone at 0.05 to BoneFragments at 0.6.
                case "loxSkeleton2_bal":
                case "loxSkeleton_bal":
                    InitDropOnDestroyed(dropable, 1, 3, false);
                    AddDropToDropOnDestroyed(dropable, "WitheredBone", 1, 1, 0.05f);
                    AddDropToDropOnDestroyed(dropable, "RottenMeat", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "LeatherScraps", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "BoneFragments", 2, 3, 0.6f);
                    break;
                // Bounds of 4 to 8 are the highest in this method; oneOfEach is off and the
                // entries mirror the lox skeletons with smaller LeatherScraps and Stone stacks.
                case "WhaleSkeleton_bal":
                case "monsterSpine_bal":
                case "DragonRibcage_bal":
                case "MammothRibcage_bal":
                case "MammothSpine_bal":
                case "DragonSkull_bal":
                case "DragonSkull2_bal":
                    InitDropOnDestroyed(dropable, 4, 8, false);
                    AddDropToDropOnDestroyed(dropable, "WitheredBone", 1, 1, 0.05f);
                    AddDropToDropOnDestroyed(dropable, "RottenMeat", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "LeatherScraps", 1, 2, 0.2f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 1, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "BoneFragments", 2, 3, 0.6f);
                    break;
                // Crystal 0.25, Grausten 0.4 and Stone 0.9, bounds fixed at 1.
                case "caverockIce_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Crystal", 1, 2, 0.25f);
                    AddDropToDropOnDestroyed(dropable, "Grausten", 1, 1, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 1, 0.9f);
                    break;
                // Diamond_bal is the only entry here with a minimum stack of 0, at weight 0.01.
                case "deposit_jotunfinger_bal":
                    InitDropOnDestroyed(dropable, 1, 2);
                    AddDropToDropOnDestroyed(dropable, "Diamond_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "Crystal", 1, 3, 0.3f);
                    AddDropToDropOnDestroyed(dropable, "Grausten", 1, 2, 0.45f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.65f);
                    break;
                // MagmaStone_bal at 0.6 with stacks of 2 to 4 sits between Grausten at 0.4 and
                // Stone at 0.9.
                case "caverock_magma_stalagmite_broken_bal":
                    InitDropOnDestroyed(dropable, 1, 2);
                    AddDropToDropOnDestroyed(dropable, "Grausten", 1, 1, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "MagmaStone_bal", 2, 4, 0.6f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.9f);
                    break;
                // Tier 5 with MagmaStone_bal added twice, at weights 1 and 0.85 and different
                // stack ranges, so it holds 1.85 of the 4.2 total.
                case "MineRock_Basalt_bal":
                    destructible.m_minToolTier = 5;
                    InitDropOnDestroyed(dropable, 2, 4);
                    AddDropToDropOnDestroyed(dropable, "MagmaStone_bal", 2, 4, 1f);
                    AddDropToDropOnDestroyed(dropable, "MagmaStone_bal", 1, 3, 0.85f);
                    AddDropToDropOnDestroyed(dropable, "Grausten", 1, 2, 0.65f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "SulfurStone", 1, 2, 0.2f);
                    break;
                // VanadiumOre_bal appears three times at 0.75, 0.9 and 1, 2.65 of the 4.16 total;
                // Stone is added last with weight 0.7.
                case "MineRock_Vanadium_bal":
                    destructible.m_minToolTier = 5;
                    InitDropOnDestroyed(dropable, 2, 4);
                    AddDropToDropOnDestroyed(dropable, "GemChunks_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "MagmaStone_bal", 1, 2, 0.25f);
                    AddDropToDropOnDestroyed(dropable, "Grausten", 1, 2, 0.55f);
                    AddDropToDropOnDestroyed(dropable, "VanadiumOre_bal", 1, 2, 0.75f);
                    AddDropToDropOnDestroyed(dropable, "VanadiumOre_bal", 1, 2, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "VanadiumOre_bal", 1, 1, 1f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.7f);
                    break;
                // AddGemDrops resolves to the DropOnDestroyed overload and adds seven gem entries
                // weighted 0.01 to 0.07, 0.28 in all, before the seven entries listed here.
                // FlametalOre is added twice, at 0.6 and 1.
                case "MineRock_MeteoriteNew_bal":
                    destructible.m_minToolTier = 5;
                    InitDropOnDestroyed(dropable, 2, 3);
                    AddGemDrops(dropable);
                    AddDropToDropOnDestroyed(dropable, "Obsidian", 1, 2, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "BlackMarble", 1, 2, 0.2f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 3, 0.3f);
                    AddDropToDropOnDestroyed(dropable, "MagmaStone_bal", 2, 4, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "FlametalOre", 1, 3, 0.6f);
                    AddDropToDropOnDestroyed(dropable, "Grausten", 1, 2, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "FlametalOre", 1, 1, 1f);
                    break;
                // Four ice dolmens share five entries; Diamond_bal at 0.01 has a minimum stack of
                // 0 and Grausten at 1 carries the most weight.
                case "RockDolmenIce1_bal":
                case "RockDolmenIce2_bal":
                case "RockDolmenIce3_bal":
                case "RockDolmenIce4_bal":
                    InitDropOnDestroyed(dropable, 1, 2);
                    AddDropToDropOnDestroyed(dropable, "Diamond_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "Sapphire_bal", 1, 1, 0.02f);
                    AddDropToDropOnDestroyed(dropable, "Crystal", 1, 1, 0.2f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 3, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Grausten", 1, 2, 1f);
                    break;
                // Four snow dolmens share five entries; Gabro_bal at weight 1 outweighs the three
                // rare entries' 0.06 combined.
                case "RockDolmenSnow_bal":
                case "RockDolmenSnow2_bal":
                case "RockDolmenSnow3_bal":
                case "RockDolmenSnow4_bal":
                    InitDropOnDestroyed(dropable, 1, 2);
                    AddDropToDropOnDestroyed(dropable, "Crystal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "Sapphire_bal", 1, 1, 0.02f);
                    AddDropToDropOnDestroyed(dropable, "SilverOre", 1, 1, 0.03f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "Gabro_bal", 1, 2, 1f);
                    break;
                // Seven lava and ash dolmens share nine entries whose weights rise from Ruby at
                // 0.01 to Gabro_bal at 1, a 3.51 total.
                case "RockDolmenLava1_bal":
                case "RockDolmenLava2_bal":
                case "RockDolmenLava3_bal":
                case "RockDolmenLava4_bal":
                case "RockDolmenAshlands_1_bal":
                case "RockDolmenAshlands_2_bal":
                case "RockDolmenAshlands_3_bal":
                    InitDropOnDestroyed(dropable, 1, 2);
                    AddDropToDropOnDestroyed(dropable, "Ruby", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "Opal_bal", 1, 1, 0.02f);
                    AddDropToDropOnDestroyed(dropable, "Onyx_bal", 1, 1, 0.03f);
                    AddDropToDropOnDestroyed(dropable, "Obsidian", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "BlackMarble", 1, 2, 0.25f);
                    AddDropToDropOnDestroyed(dropable, "Grausten", 1, 2, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "MagmaStone_bal", 1, 2, 0.6f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 3, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Gabro_bal", 1, 2, 1f);
                    break;
                // Plain names with no suffix get Stone in stacks of 1 to 3 as the only entry.
                case "RockDolmen_1":
                case "RockDolmen_2":
                case "RockDolmen_3":
                    InitDropOnDestroyed(dropable, 1, 2);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 3, 1f);
                    break;
                // Tier only; the fractured rock2_heath_frac and rock4_heath_frac get their drops
                // in fixMineRock5.
                case "rock2_heath":
                case "rock4_heath":
                    destructible.m_minToolTier = 2;
                    break;
                // Seven names are set to tier 1 with drops untouched; several of their _frac
                // variants are filled in fixMineRock5.
                case "rock1_mountain":
                case "rock4_coast":
                case "rock2_mountain":
                case "rock3_mountain":
                case "rock2_ice_bal":
                case "rock3_ice_bal":
                case "rock4_forest":
                    destructible.m_minToolTier = 1;
                    break;
                // Tier 4 only; silvervein_frac, rock3_silver_frac and rock_silver_small_frac_bal
                // get tier 4 and silver tables in fixMineRock5.
                case "rock_silver_small_bal":
                case "silvervein":
                case "rock3_silver":
                    destructible.m_minToolTier = 4;
                    break;
                case "rock4_copper":
                    destructible.m_minToolTier = 1;
                    break;
                // Tier 3 plus a single IronScrap entry; fixMineRock5 has a case for the same three
                // names that only sets the MineRock5 tier.
                case "mudpile2":
                case "mudpile_beacon":
                case "mudpile":
                    destructible.m_minToolTier = 3;
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "IronScrap", 1, 1, 1f);
                    break;
                // Tier 2 with Wood at weight 1, RoundLog at 0.5 and Resin at 0.2.
                case "FirTree_small_snow_bal":
                    destructible.m_minToolTier = 2;
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Wood", 2, 3, 1f);
                    AddDropToDropOnDestroyed(dropable, "RoundLog", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "Resin", 1, 1, 0.2f);
                    break;
                // Wood and RoundLog both carry weight 1, so neither outweighs the other.
                case "FirTree_oldLog_snow_bal":
                    destructible.m_minToolTier = 2;
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Wood", 2, 3, 1f);
                    AddDropToDropOnDestroyed(dropable, "RoundLog", 1, 3, 1f);
                    break;
                // Tier 3 with bounds of 3 to 6; Wood at 1 outweighs Root and FineWood combined,
                // 0.1 plus 0.2.
                case "FallenTreeDeepNorth_bal":
                    destructible.m_minToolTier = 3;
                    InitDropOnDestroyed(dropable, 3, 6, true);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "FineWood", 1, 1, 0.2f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 1f);
                    break;
                // Tier 2 only, including the _frac_bal names; fixMineRock5 supplies drops for the
                // two frac names on their MineRock5 component.
                case "cliff_mistlands_Arch_bal":
                case "cliff_mistlands_Arch_frac_bal":
                case "cliff_mistlands_rock_bal":
                case "cliff_mistlands_rock_frac_bal":
                    destructible.m_minToolTier = 2;
                    break;
                // Eight cliff and ice block names go to tier 4 without a drop change; four of the
                // frac names get tables in fixMineRock5.
                case "cliff_deepnorth_rock_bal":
                case "cliff_deepnorth_rock_frac_bal":
                case "cliff_deepnorth_bal":
                case "cliff_deepnorth_frac_bal":
                case "basaltCliff_bal1":
                case "iceblock_rock_bal":
                case "basaltCliff_frac_bal":
                case "iceblock_rock_frac_bal":
                    destructible.m_minToolTier = 4;
                    break;
                // Tier 0 and oneOfEach off; IronScrap at 0.3, Straw_bal at 0.9 with stacks of 2 to
                // 3, Wood at 1.
                case "fuling_trap_wild_bal":
                    destructible.m_minToolTier = 0;
                    InitDropOnDestroyed(dropable, 1, 2, false);
                    AddDropToDropOnDestroyed(dropable, "IronScrap", 1, 1, 0.3f);
                    AddDropToDropOnDestroyed(dropable, "Straw_bal", 2, 3, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 2, 1f);
                    break;
                // Tier 1, oneOfEach off, bounds 2 to 3; Flint 0.3 and Stone 0.9.
                case "widestone_frac_bal":
                    destructible.m_minToolTier = 1;
                    InitDropOnDestroyed(dropable, 2, 3, false);
                    AddDropToDropOnDestroyed(dropable, "Flint", 1, 1, 0.3f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 1, 0.9f);
                    break;
                // Eight names set to tier 3 with drops untouched here; the four frac names get
                // their tables in fixMineRock5.
                case "IceCliff1_bal":
                case "IceCliff2_bal":
                case "IceCliff3_bal":
                case "cliff_deepnorth2_bal":
                case "IceCliff1_frac_bal":
                case "IceCliff2_frac_bal":
                case "IceCliff3_frac_bal":
                case "cliff_deepnorth2_frac_bal":
                    destructible.m_minToolTier = 3;
                    break;
                // oneOfEach off and LeadOre_bal added twice with identical arguments, so each call
                // sends its own entry to DropTableEditor.Add; lead holds 2 of the 3.89 total
                // weight.
                case "MineRock_Lead_bal":
                    destructible.m_minToolTier = 3;
                    InitDropOnDestroyed(dropable, 2, 4, false);
                    AddDropToDropOnDestroyed(dropable, "GemChunks_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "CopperOre", 1, 1, 0.08f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "LeadOre_bal", 1, 2, 1f);
                    AddDropToDropOnDestroyed(dropable, "LeadOre_bal", 1, 2, 1f);
                    break;
                // Same list as the lead rock with ZincOre_bal, but oneOfEach is passed as true
                // here.
                case "MineRock_Zinc_bal":
                    destructible.m_minToolTier = 3;
                    InitDropOnDestroyed(dropable, 2, 4, true);
                    AddDropToDropOnDestroyed(dropable, "GemChunks_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "CopperOre", 1, 1, 0.08f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "ZincOre_bal", 1, 2, 1f);
                    AddDropToDropOnDestroyed(dropable, "ZincOre_bal", 1, 2, 1f);
                    break;
                // NickelOre_bal and Stone both use a fixed stack of 2; the three rare entries sum
                // to 0.18.
                case "MineRock_Nickel_bal":
                    destructible.m_minToolTier = 3;
                    InitDropOnDestroyed(dropable, 2, 4, true);
                    AddDropToDropOnDestroyed(dropable, "GemChunks_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "CopperOre", 1, 1, 0.08f);
                    AddDropToDropOnDestroyed(dropable, "Coal", 1, 1, 0.09f);
                    AddDropToDropOnDestroyed(dropable, "NickelOre_bal", 2, 2, 1f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 2, 2, 0.8f);
                    break;
                // Tier 2 with CopperOre at 0.95 and Stone at 1; NickelOre_bal at 0.08 and Coal at
                // 0.15 are the smaller entries.
                case "MineRock_Copper_bal":
                    destructible.m_minToolTier = 2;
                    InitDropOnDestroyed(dropable, 2, 4, true);
                    AddDropToDropOnDestroyed(dropable, "GemChunks_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "NickelOre_bal", 1, 1, 0.08f);
                    AddDropToDropOnDestroyed(dropable, "Coal", 1, 1, 0.15f);
                    AddDropToDropOnDestroyed(dropable, "CopperOre", 1, 1, 0.95f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 1f);
                    break;
                // Coal is added twice, 3 to 5 at 0.9 and 2 to 4 at 1, so it holds 1.9 of the 3.4
                // total weight.
                case "MineRock_CoalSnow_bal":
                case "MineRock_Coal_bal":
                    destructible.m_minToolTier = 1;
                    InitDropOnDestroyed(dropable, 2, 4, true);
                    AddDropToDropOnDestroyed(dropable, "Coal", 3, 5, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Coal", 2, 4, 1f);
                    AddDropToDropOnDestroyed(dropable, "Flint", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.8f);
                    break;
                // Bounds 3 to 4 with oneOfEach off; TinOre at 1 against Stone at 0.2 and
                // GemChunks_bal at 0.01.
                case "MineRock_Tin":
                    destructible.m_minToolTier = 1;
                    InitDropOnDestroyed(dropable, 3, 4, false);
                    AddDropToDropOnDestroyed(dropable, "GemChunks_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "TinOre", 1, 2, 1f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 1, 0.2f);
                    break;
                // Same bounds as the tin rock; Clay_bal in stacks of 2 to 3 is the heaviest entry.
                case "ClayDeposit_bal":
                    destructible.m_minToolTier = 1;
                    InitDropOnDestroyed(dropable, 3, 4, false);
                    AddDropToDropOnDestroyed(dropable, "Flint", 1, 1, 0.06f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 1, 0.2f);
                    AddDropToDropOnDestroyed(dropable, "Clay_bal", 2, 3, 1f);
                    break;
                // Ten entries: BlackMetalOre_bal four times, 0.85, 0.95, 0.7 and 0.65 for 3.15 in
                // all; Obsidian twice with identical arguments; Stone twice at 1 and 0.9. The
                // total weight is 6.46.
                case "MineRock_Blackmetal_bal":
                    destructible.m_minToolTier = 4;
                    InitDropOnDestroyed(dropable, 2, 4, true);
                    AddDropToDropOnDestroyed(dropable, "GemChunks_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "Gabro_bal", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "Obsidian", 1, 3, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "BlackMetalOre_bal", 1, 3, 0.85f);
                    AddDropToDropOnDestroyed(dropable, "BlackMetalOre_bal", 1, 1, 0.95f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 1f);
                    AddDropToDropOnDestroyed(dropable, "Obsidian", 1, 3, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "BlackMetalOre_bal", 1, 2, 0.7f);
                    AddDropToDropOnDestroyed(dropable, "BlackMetalOre_bal", 1, 1, 0.65f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 0.9f);
                    break;
                // Tier 5 with ErythiumOre_bal added four times, weights 0.85, 0.75, 0.9 and 0.95,
                // totalling 3.45.
                case "MineRock_Erythium_bal":
                    destructible.m_minToolTier = 5;
                    InitDropOnDestroyed(dropable, 1, 3, true);
                    AddDropToDropOnDestroyed(dropable, "GemChunks_bal", 1, 1, 0.02f);
                    AddDropToDropOnDestroyed(dropable, "Opal_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "Gabro_bal", 1, 2, 0.75f);
                    AddDropToDropOnDestroyed(dropable, "Obsidian", 1, 3, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "BlackMarble", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "ErythiumOre_bal", 1, 1, 0.85f);
                    AddDropToDropOnDestroyed(dropable, "ErythiumOre_bal", 1, 1, 0.75f);
                    AddDropToDropOnDestroyed(dropable, "ErythiumOre_bal", 1, 2, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "ErythiumOre_bal", 1, 1, 0.95f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 1f);
                    break;
                // Six rare entries weighted 0.01 to 0.06 sum to 0.21, while CobaltOre_bal appears
                // four times for 3.46; Stone at 1 closes the list.
                case "MineRock_Cobalt_bal":
                    destructible.m_minToolTier = 5;
                    InitDropOnDestroyed(dropable, 2, 4);
                    AddDropToDropOnDestroyed(dropable, "Diamond_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "AncientRelic_bal", 1, 1, 0.02f);
                    AddDropToDropOnDestroyed(dropable, "Amethyst_bal", 1, 1, 0.03f);
                    AddDropToDropOnDestroyed(dropable, "Emerald_bal", 1, 1, 0.04f);
                    AddDropToDropOnDestroyed(dropable, "Onyx_bal", 1, 1, 0.05f);
                    AddDropToDropOnDestroyed(dropable, "Sapphire_bal", 1, 1, 0.06f);
                    AddDropToDropOnDestroyed(dropable, "Crystal", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "Obsidian", 1, 3, 0.6f);
                    AddDropToDropOnDestroyed(dropable, "Gabro_bal", 1, 2, 0.75f);
                    AddDropToDropOnDestroyed(dropable, "CobaltOre_bal", 1, 3, 0.95f);
                    AddDropToDropOnDestroyed(dropable, "CobaltOre_bal", 1, 1, 0.67f);
                    AddDropToDropOnDestroyed(dropable, "CobaltOre_bal", 1, 1, 0.87f);
                    AddDropToDropOnDestroyed(dropable, "CobaltOre_bal", 1, 1, 0.97f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 3, 1f);
                    break;
                // Two names share this table; IronOre is added three times, 0.8, 0.95 and 0.97,
                // with stacks reaching 3.
                case "MineRock_IronSnow_bal":
                case "MineRock_IronNew_bal":
                    destructible.m_minToolTier = 3;
                    InitDropOnDestroyed(dropable, 2, 4);
                    AddDropToDropOnDestroyed(dropable, "GemChunks_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "Gabro_bal", 1, 2, 0.66f);
                    AddDropToDropOnDestroyed(dropable, "IronOre", 1, 3, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 1, 0.85f);
                    AddDropToDropOnDestroyed(dropable, "IronOre", 2, 3, 0.95f);
                    AddDropToDropOnDestroyed(dropable, "IronOre", 2, 3, 0.97f);
                    break;
                // ThoriumOre_bal appears four times, weights 0.75, 0.5, 0.85 and 1 for 3.1, and
                // Obsidian twice at 0.8 and 0.3.
                case "MineRock_Thorium_bal":
                    destructible.m_minToolTier = 5;
                    InitDropOnDestroyed(dropable, 2, 4);
                    AddDropToDropOnDestroyed(dropable, "GemChunks_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "BlackMarble", 1, 3, 0.6f);
                    AddDropToDropOnDestroyed(dropable, "Gabro_bal", 1, 2, 0.66f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 3, 0.7f);
                    AddDropToDropOnDestroyed(dropable, "Obsidian", 1, 2, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "ThoriumOre_bal", 2, 2, 0.75f);
                    AddDropToDropOnDestroyed(dropable, "ThoriumOre_bal", 2, 3, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "Obsidian", 1, 2, 0.3f);
                    AddDropToDropOnDestroyed(dropable, "ThoriumOre_bal", 1, 2, 0.85f);
                    AddDropToDropOnDestroyed(dropable, "ThoriumOre_bal", 2, 2, 1f);
                    break;
                // Tier 3 with BoneFragments at 0.9 and Stone at 1.
                case "AncientSkullRock_bal":
                    destructible.m_minToolTier = 3;
                    InitDropOnDestroyed(dropable, 2, 4);
                    AddDropToDropOnDestroyed(dropable, "BoneFragments", 1, 3, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 2, 1f);
                    break;
                // Chitin is added four times with stacks from 1 up to 6 and weights 1, 0.9, 0.8
                // and 0.7; Stone at 0.5 is the only other entry.
                case "ChitinDeposit_bal":
                    destructible.m_minToolTier = 3;
                    InitDropOnDestroyed(dropable, 2, 3, true);
                    AddDropToDropOnDestroyed(dropable, "Stone", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "Chitin", 2, 4, 1f);
                    AddDropToDropOnDestroyed(dropable, "Chitin", 2, 3, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Chitin", 1, 4, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "Chitin", 3, 6, 0.7f);
                    break;
                // Tier 4 with four entries whose weights sit close together, 0.91 to 1.
                case "ElderMushroom_Stub_bal":
                    destructible.m_minToolTier = 4;
                    InitDropOnDestroyed(dropable, 2, 3, true);
                    AddDropToDropOnDestroyed(dropable, "Bloodbag", 1, 1, 0.91f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.92f);
                    AddDropToDropOnDestroyed(dropable, "Mushroom", 1, 1, 0.93f);
                    AddDropToDropOnDestroyed(dropable, "BlackTissue_bal", 1, 1, 1f);
                    break;
                // Diamond_bal and AncientRelic_bal both allow a stack of 0; Wood at weight 1 is
                // the heaviest entry.
                case "IcedTree_Stub_bal":
                    destructible.m_minToolTier = 4;
                    InitDropOnDestroyed(dropable, 2, 3, true);
                    AddDropToDropOnDestroyed(dropable, "Diamond_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(dropable, "AncientRelic_bal", 0, 1, 0.02f);
                    AddDropToDropOnDestroyed(dropable, "Crystal", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 1, 0.52f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 1f);
                    break;
                // Tier 0 and three entries; Moss_bal at 1 with stacks up to 2 outweighs Straw_bal
                // at 0.4.
                case "DeadBranch2_bal":
                case "DeadBush_bal":
                    destructible.m_minToolTier = 0;
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "Straw_bal", 1, 1, 0.4f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 2, 1f);
                    break;
                // Tier 3 with five entries; Root 0.1 and Mycelium_bal 0.11 are the light ones.
                case "WetTree_Stub_bal":
                    destructible.m_minToolTier = 3;
                    InitDropOnDestroyed(dropable, 2, 3);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "Mycelium_bal", 1, 1, 0.11f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(dropable, "ElderBark", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 2, 1f);
                    break;
                // Tier 2; Acai_Dead_Stub_bal below drops Moss_bal and weights HardWood_bal at 0.3
                // instead of 0.7.
                case "AcaiTree_Stub_bal":
                    destructible.m_minToolTier = 2;
                    InitDropOnDestroyed(dropable, 2, 3);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "HardWood_bal", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(dropable, "FineWood", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 1f);
                    break;
                // Tier only; drops stay as the prefab had them.
                case "AshlandsTreeStump1":
                case "AshlandsTreeStump2":
                case "AshlandsTreeStump3":
                    destructible.m_minToolTier = 3;
                    break;
                // Tier 0 for four shrub names; Moss_bal 0.5, Straw_bal 0.9, Wood 1.
                case "shrubSnow_bal":
                case "shrub_bal":
                case "shrubOrange_bal":
                case "shrubPurple_bal":
                    destructible.m_minToolTier = 0;
                    InitDropOnDestroyed(dropable, 1, 2);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "Straw_bal", 1, 2, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 1f);
                    break;
                case "Acai_Dead_Stub_bal":
                    destructible.m_minToolTier = 2;
                    InitDropOnDestroyed(dropable, 2, 3);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "HardWood_bal", 1, 1, 0.3f);
                    AddDropToDropOnDestroyed(dropable, "FineWood", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 1f);
                    break;
                // Bearberry_bal and Wood both carry weight 1; fixPlant sets Bearberry_bal as the
                // picked item for this name.
                case "Lingonberry_shrub_bal":
                    InitDropOnDestroyed(dropable, 1, 2);
                    AddDropToDropOnDestroyed(dropable, "BasicSeed_bal", 1, 2, 0.25f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "Straw_bal", 1, 2, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Bearberry_bal", 1, 2, 1f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 1f);
                    break;
                // Five colour variants share bounds fixed at 1 and fixed single stacks.
                case "ormbunke_red_bal":
                case "ormbunke_blue_bal":
                case "ormbunke_yellow_bal":
                case "ormbunke_green_bal":
                case "ormbunke_purple_bal":
                    InitDropOnDestroyed(dropable, 1, 1);
                    AddDropToDropOnDestroyed(dropable, "BasicSeed_bal", 1, 1, 0.25f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "Straw_bal", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 1f);
                    break;
                // Blackberries_bal matches the picked item fixPlant assigns to both blackberry
                // names.
                case "BlackberryBush_bal":
                case "BlackberryBush2_bal":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "BasicSeed_bal", 1, 2, 0.25f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(dropable, "Straw_bal", 1, 2, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Blackberries_bal", 1, 1, 1f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 1f);
                    break;
                // From here to the Snowleaf case, each name's destroy entry is the same item
                // fixPlant sets as its picked item; the Straw pair instead fixes bounds and stacks
                // at 2.
                case "Pickable_SeedGarlic_bal":
                    InitDropOnDestroyed(dropable, 1, 2, true);
                    AddDropToDropOnDestroyed(dropable, "GarlicSeeds_bal", 1, 2, 1f);
                    break;
                case "Pickable_Garlic_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Garlic_bal", 1, 1, 1f);
                    break;
                case "Pickable_Cabbage_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Cabbage_bal", 1, 1, 1f);
                    break;
                case "Pickable_SeedCabbage_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "CabbageSeeds_bal", 1, 1, 1f);
                    break;
                case "Pickable_Ignicap_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Ignicap_bal", 1, 1, 1f);
                    break;
                case "Pickable_Bloodvine_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Bloodfruit_bal", 1, 1, 1f);
                    break;
                case "Pickable_Mushroom_Darkbul_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Darkbul_bal", 1, 1, 1f);
                    break;
                case "Pickable_Plantain_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Cattail_bal", 1, 1, 1f);
                    break;
                case "Pickable_Mugwort_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Mugwort_bal", 1, 1, 1f);
                    break;
                case "Pickable_Yarrow_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Yarrow_bal", 1, 1, 1f);
                    break;
                case "Pickable_StrawPlant_bal":
                case "Pickable_Straw_bal":
                    InitDropOnDestroyed(dropable, 2, 2);
                    AddDropToDropOnDestroyed(dropable, "Straw_bal", 2, 2, 1f);
                    break;
                case "Pickable_Clay_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Clay_bal", 1, 1, 1f);
                    break;
                case "Pickable_MagmaStone_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "MagmaStone_bal", 1, 1, 1f);
                    break;
                case "Pickable_MeteoriteNew_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "FlametalOre", 1, 1, 1f);
                    break;
                case "Pickable_TinNew_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "TinOre", 1, 1, 1f);
                    break;
                case "Pickable_Kelp_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "RedKelp_bal", 1, 1, 1f);
                    break;
                case "Pickable_Snowleaf_bal":
                    InitDropOnDestroyed(dropable, 1, 1, true);
                    AddDropToDropOnDestroyed(dropable, "Snowleaf_bal", 1, 1, 1f);
                    break;
                // Tier 2 with bounds fixed at 1; three seed entries at 0.1 each, Root 0.3,
                // Moss_bal 0.6, Wood 0.8.
                case "root07":
                case "root08":
                case "root11":
                case "root12":
                    destructible.m_minToolTier = 2;
                    InitDropOnDestroyed(dropable, 1, 1);
                    AddDropToDropOnDestroyed(dropable, "Acorn", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "BirchSeeds", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "BeechSeeds", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 3, 0.3f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.6f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 3, 0.8f);
                    break;
                // fixTreeBase assigns BirchAutStub_bal as the stub prefab for Birch1_aut and
                // Birch2_aut; its list matches the DeadTreeStump1_bal and BirchStub case below.
                case "BirchAutStub_bal":
                    destructible.m_minToolTier = 2;
                    InitDropOnDestroyed(dropable, 2, 3);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "FineWood", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 1f);
                    break;
                case "DeadTreeStump1_bal":
                case "BirchStub":
                    destructible.m_minToolTier = 2;
                    InitDropOnDestroyed(dropable, 2, 3);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "FineWood", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 1f);
                    break;
                // fixTreeBase assigns OakStub as the stub prefab for Oak_Swamp_bal and Oak3_bal.
                // HardWood_bal at 0.9 is added only for this stub.
                case "OakStub":
                    destructible.m_minToolTier = 3;
                    InitDropOnDestroyed(dropable, 2, 3);
                    AddDropToDropOnDestroyed(dropable, "Root", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(dropable, "FineWood", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(dropable, "Moss_bal", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(dropable, "HardWood_bal", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(dropable, "Wood", 1, 1, 1f);
                    break;
                    #endregion
            }

            // Runs after the switch for every non-null argument, including names no case matched,
            // with the stripped name and the table as this method left it; fixMineRock5 ends the
            // same way.
            MetalDepositDropBalance.Apply(name, dropable.m_dropWhenDestroyed);
        }

        /// <summary>
        /// Name-keyed edits for MineRock components; tool tier is written on the MineRock itself.
        /// Its InitDropOnDestroyed overload sets only the bounds, so oneOfEach keeps the prefab's
        /// value, and unlike fixPDestructable and fixMineRock5 there is no MetalDepositDropBalance
        /// call after the switch.
        /// </summary>
        public void fixMineRock(MineRock minerock)
        {
            var name = editZnetName(minerock.name);
            switch (name)
            {
                #region trash destructible
                // Single Stone entry with bounds 1 to 2.
                case "rock_levitate_bal":
                    InitDropOnDestroyed(minerock, 1, 2);
                    AddDropToDropOnDestroyed(minerock, "Stone", 1, 2, 1f);
                    break;
                #endregion
                #region leviathan parts drops
                // Tier 2; Wood at weight 1 with stacks of 2 to 3 outweighs the other three entries
                // combined, 0.1 plus 0.25 plus 0.5.
                case "LeviathanWreck_bal":
                    minerock.m_minToolTier = 2;
                    InitDropOnDestroyed(minerock, 2, 3);
                    AddDropToDropOnDestroyed(minerock, "HardWood_bal", 1, 2, 0.1f);
                    AddDropToDropOnDestroyed(minerock, "FineWood", 1, 2, 0.25f);
                    AddDropToDropOnDestroyed(minerock, "RoundLog", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(minerock, "Wood", 2, 3, 1f);
                    break;
                // Chitin at 1 against BoneFragments at 0.01.
                case "LeviathanSmall_bal":
                    minerock.m_minToolTier = 2;
                    InitDropOnDestroyed(minerock, 1, 2);
                    AddDropToDropOnDestroyed(minerock, "BoneFragments", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock, "Chitin", 1, 1, 1f);
                    break;
                // Tier 3 and five entries weighted 0.1, 0.2, 0.75, 0.9 and 1; the same list is
                // used for giant_helmet1Early_frac_bal in fixMineRock5.
                case "LeviathanScrap_bal":
                    minerock.m_minToolTier = 3;
                    InitDropOnDestroyed(minerock, 1, 2);
                    AddDropToDropOnDestroyed(minerock, "BronzeScrap", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(minerock, "CopperScrap", 1, 1, 0.2f);
                    AddDropToDropOnDestroyed(minerock, "RustedScrap_bal", 1, 1, 0.75f);
                    AddDropToDropOnDestroyed(minerock, "Moss_bal", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(minerock, "BoneFragments", 1, 1, 1f);
                    break;
                // Bounds 3 to 9 are the widest in this method; Moss_bal and BoneFragments both use
                // stacks of 2 to 3.
                case "LeviathanBone_bal":
                    minerock.m_minToolTier = 1;
                    InitDropOnDestroyed(minerock, 3, 9);
                    AddDropToDropOnDestroyed(minerock, "Moss_bal", 2, 3, 0.9f);
                    AddDropToDropOnDestroyed(minerock, "RottenMeat", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(minerock, "BoneFragments", 2, 3, 1f);
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// Name-keyed edits for MineRock5 components. Its InitDropOnDestroyed overload logs and
        /// creates missing tables and always sets oneOfEach to true, so the explicit oneOfEach
        /// lines in some cases keep a value that is already true. m_dropChance, which Init never
        /// touches, is set directly where a case needs it.
        /// </summary>
        public void fixMineRock5(MineRock5 minerock5)
        {
            var name = editZnetName(minerock5.name);
            switch (name)
            {
                #region trash destructible
                // Eight sand and cliff frac names share one Stone entry with bounds 1 to 2.
                case "cliff_deepnorth_Arch_frac_bal":
                case "cliff_sand2_frac_bal":
                case "cliff_sand_Arch_frac_bal":
                case "cliff_sand_frac_bal":
                case "cliff_sand_rock_frac_bal":
                case "cliff_sandstone2_frac_bal":
                case "rock3_sand_frac_bal":
                case "SandRock1_frac_bal":
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 2, 1f);
                    break;
                // NickelOre_bal at 1 and Stone at 0.9, both fixed single stacks.
                case "rock_nickel_nomoss_frac_bal":
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "NickelOre_bal", 1, 1, 1f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 1, 0.9f);
                    break;
                // Tier 3 with two rare entries only; Sapphire_bal allows a stack of 0.
                case "iceLump_frac_bal":
                    minerock5.m_minToolTier = 3;
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "Sapphire_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "Crystal", 1, 1, 0.01f);
                    break;
                // Tier 1 with Crystal 0.01, Flint 0.3, Stone 0.9; the ice frac rocks below use the
                // identical list.
                case "SnowyRockPillar_frac_bal":
                    minerock5.m_minToolTier = 1;
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "Crystal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "Flint", 1, 1, 0.3f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 1, 0.9f);
                    break;
                case "rock2_ice_frac_bal":
                case "rock3_ice_frac_bal":
                case "ice_rock1_frac":
                    minerock5.m_minToolTier = 1;
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "Crystal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "Flint", 1, 1, 0.3f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 1, 0.9f);
                    break;
                // Tier 3 with seven entries; the three gem entries allow stacks of 0 and sum to
                // 0.06, against NickelOre_bal at 0.95 and Stone at 1.
                case "rock_nickel_frac_bal":
                    minerock5.m_minToolTier = 3;
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "Ruby", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "Onyx_bal", 0, 1, 0.02f);
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.03f);
                    AddDropToDropOnDestroyed(minerock5, "Gabro_bal", 1, 2, 0.1f);
                    AddDropToDropOnDestroyed(minerock5, "Flint", 1, 1, 0.3f);
                    AddDropToDropOnDestroyed(minerock5, "NickelOre_bal", 1, 1, 0.95f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 1, 1f);
                    break;
                // Tier 1; GemChunks_bal 0.01, Coal 0.1, Flint 0.5, Stone 1.
                case "cliff_stone_frac_bal":
                case "cliff_rock_frac_bal":
                case "RockPillar_frac_bal":
                    minerock5.m_minToolTier = 1;
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "Coal", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(minerock5, "Flint", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 1, 1f);
                    break;
                // No tier change here; fixPDestructable sets tier 2 for these names' Destructible.
                // BlackMarble at 1 and Obsidian at 0.6 dominate the five entries.
                case "cliff_mistlands_rock_frac_bal":
                case "cliff_mistlands_Arch_frac_bal":
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "Onyx_bal", 1, 1, 0.001f);
                    AddDropToDropOnDestroyed(minerock5, "Sapphire_bal", 1, 1, 0.002f);
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "Obsidian", 1, 1, 0.6f);
                    AddDropToDropOnDestroyed(minerock5, "BlackMarble", 1, 1, 1f);
                    break;
                // Nine entries, three of them gem entries with a minimum stack of 0; Obsidian and
                // Stone share the top weight of 0.9.
                case "cliff_deepnorth_rock_frac_bal":
                case "cliff_deepnorth_frac_bal":
                case "basaltCliff_frac_bal":
                case "iceblock_rock_frac_bal":
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "Sapphire_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "Onyx_bal", 0, 1, 0.02f);
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.03f);
                    AddDropToDropOnDestroyed(minerock5, "Crystal", 1, 1, 0.02f);
                    AddDropToDropOnDestroyed(minerock5, "AncientRelic_bal", 1, 1, 0.05f);
                    AddDropToDropOnDestroyed(minerock5, "Quartzite_bal", 1, 1, 0.4f);
                    AddDropToDropOnDestroyed(minerock5, "Gabro_bal", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(minerock5, "Obsidian", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 1, 0.9f);
                    break;
                // Tier 3 with the same five-entry scrap list as LeviathanScrap_bal in fixMineRock,
                // bounds fixed at 1.
                case "giant_helmet1Early_frac_bal":
                    minerock5.m_minToolTier = 3;
                    InitDropOnDestroyed(minerock5, 1, 1);
                    AddDropToDropOnDestroyed(minerock5, "BronzeScrap", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(minerock5, "CopperScrap", 1, 1, 0.2f);
                    AddDropToDropOnDestroyed(minerock5, "RustedScrap_bal", 1, 1, 0.75f);
                    AddDropToDropOnDestroyed(minerock5, "Moss_bal", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(minerock5, "BoneFragments", 1, 1, 1f);
                    break;
                // Four names share nine entries; the scrap weights step by 0.1 from
                // SilverScrap_bal at 0.2 to RustedScrap_bal at 0.7, then Moss_bal 0.9 and
                // BoneFragments 1.
                case "giant_helmet1_destruction":
                case "giant_helmet2_destruction":
                case "giant_sword1_destruction":
                case "giant_sword2_destruction":
                    minerock5.m_minToolTier = 3;
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "SilverScrap_bal", 1, 1, 0.2f);
                    AddDropToDropOnDestroyed(minerock5, "BlackMetalScrap", 1, 1, 0.3f);
                    AddDropToDropOnDestroyed(minerock5, "IronScrap", 1, 1, 0.4f);
                    AddDropToDropOnDestroyed(minerock5, "BronzeScrap", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(minerock5, "CopperScrap", 1, 1, 0.6f);
                    AddDropToDropOnDestroyed(minerock5, "RustedScrap_bal", 1, 2, 0.7f);
                    AddDropToDropOnDestroyed(minerock5, "Moss_bal", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(minerock5, "BoneFragments", 1, 1, 1f);
                    break;
                // Seven entries for four frac names; Diamond_bal and GemChunks_bal allow a stack
                // of 0, and Stone at 0.9 is the heaviest.
                case "IceCliff1_frac_bal":
                case "IceCliff2_frac_bal":
                case "IceCliff3_frac_bal":
                case "cliff_deepnorth2_frac_bal":
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "AncientRelic_bal", 1, 1, 0.05f);
                    AddDropToDropOnDestroyed(minerock5, "Diamond_bal", 0, 1, 0.02f);
                    AddDropToDropOnDestroyed(minerock5, "Sapphire_bal", 1, 1, 0.02f);
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.05f);
                    AddDropToDropOnDestroyed(minerock5, "Crystal", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(minerock5, "FreezeGland", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 1, 0.9f);
                    break;
                // GemChunks_bal 0.01, Flint 0.25, Gabro_bal 0.5, Stone 0.8.
                case "rock4_heath_frac":
                case "rock2_heath_frac":
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "Flint", 1, 1, 0.25f);
                    AddDropToDropOnDestroyed(minerock5, "Gabro_bal", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 2, 0.8f);
                    break;
                // Three ore and gem entries at 0.01 each, then Flint 0.5 and Stone 1.
                case "rock4_coast_frac":
                case "rock4_forest_frac":
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "NickelOre_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "LeadOre_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "Flint", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 2, 1f);
                    break;
                case "Rock_3_frac":
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "Flint", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 2, 1f);
                    break;
                // Four ores weighted 0.04, 0.03, 0.02 and 0.01; Gabro_bal at 1 is weighted above
                // Stone at 0.75.
                case "rock1_mountain_frac":
                case "rock2_mountain_frac":
                case "rock3_mountain_frac":
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "TinOre", 1, 1, 0.04f);
                    AddDropToDropOnDestroyed(minerock5, "CopperOre", 1, 1, 0.03f);
                    AddDropToDropOnDestroyed(minerock5, "NickelOre_bal", 1, 1, 0.02f);
                    AddDropToDropOnDestroyed(minerock5, "LeadOre_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "Gabro_bal", 1, 2, 1f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 2, 0.75f);
                    break;
                // Tier 4. The oneOfEach line follows Init, which already set it true, so the value
                // does not change. SilverOre is added four times, 0.7, 0.6, 0.8 and 1, for 3.1 of
                // the 4.46 total.
                case "silvervein_frac":
                case "rock3_silver_frac":
                    minerock5.m_minToolTier = 4;
                    InitDropOnDestroyed(minerock5, 1, 2);
                    minerock5.m_dropItems.m_oneOfEach = true;
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "TinOre", 1, 1, 0.15f);
                    AddDropToDropOnDestroyed(minerock5, "Gabro_bal", 1, 2, 0.2f);
                    AddDropToDropOnDestroyed(minerock5, "LeadOre_bal", 1, 2, 0.1f);
                    AddDropToDropOnDestroyed(minerock5, "SilverOre", 1, 2, 0.7f);
                    AddDropToDropOnDestroyed(minerock5, "SilverOre", 1, 2, 0.6f);
                    AddDropToDropOnDestroyed(minerock5, "SilverOre", 1, 2, 0.8f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(minerock5, "SilverOre", 1, 1, 1f);
                    break;
                // Tier 4; BlackMetalOre_bal twice at 0.7 and 0.9, IronOre 0.6 and Coal 0.8, with
                // Stone at 1.
                case "blackmetal_rock_frac_bal":
                    minerock5.m_minToolTier = 4;
                    InitDropOnDestroyed(minerock5, 1, 2);
                    minerock5.m_dropItems.m_oneOfEach = true;
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "Gabro_bal", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(minerock5, "IronOre", 1, 1, 0.6f);
                    AddDropToDropOnDestroyed(minerock5, "BlackMetalOre_bal", 1, 2, 0.7f);
                    AddDropToDropOnDestroyed(minerock5, "Coal", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(minerock5, "BlackMetalOre_bal", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 2, 1f);
                    break;
                // m_dropChance is set to 1 after Init; Init leaves that field alone, so the value
                // holds. Coal has the largest stack, 3 to 5, at weight 0.85.
                case "AshRock1_frac_bal":
                case "AshRockPillar_frac_bal":
                case "rock_ashlands_frac_bal":
                    InitDropOnDestroyed(minerock5, 1, 2);
                    minerock5.m_dropItems.m_dropChance = 1f;
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "Gabro_bal", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(minerock5, "Grausten", 1, 3, 0.7f);
                    AddDropToDropOnDestroyed(minerock5, "LeadOre_bal", 1, 1, 0.22f);
                    AddDropToDropOnDestroyed(minerock5, "Coal", 3, 5, 0.85f);
                    AddDropToDropOnDestroyed(minerock5, "BlackMarble", 1, 3, 0.7f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 3, 1f);
                    break;
                // m_dropChance is written before Init here; since Init does not touch it, the
                // order makes no difference. Coal is added twice, 3 to 5 and 2 to 4.
                case "coal_rock_nomoss_frac_bal":
                    minerock5.m_dropItems.m_dropChance = 1f;
                    InitDropOnDestroyed(minerock5, 1, 2);
                    minerock5.m_dropItems.m_oneOfEach = true;
                    AddDropToDropOnDestroyed(minerock5, "Diamond_bal", 1, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.02f);
                    AddDropToDropOnDestroyed(minerock5, "Obsidian", 1, 1, 0.25f);
                    AddDropToDropOnDestroyed(minerock5, "Gabro_bal", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(minerock5, "Coal", 3, 5, 0.85f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 2, 0.95f);
                    AddDropToDropOnDestroyed(minerock5, "Coal", 2, 4, 1f);
                    break;
                // Tier 1 and drop chance 1; Coal twice at 0.85 with different stack ranges, Stone
                // at 1.
                case "coal_rock1_frac_bal":
                    minerock5.m_minToolTier = 1;
                    minerock5.m_dropItems.m_dropChance = 1f;
                    InitDropOnDestroyed(minerock5, 1, 2);
                    minerock5.m_dropItems.m_oneOfEach = true;
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "Obsidian", 1, 1, 0.25f);
                    AddDropToDropOnDestroyed(minerock5, "Gabro_bal", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(minerock5, "Coal", 3, 5, 0.85f);
                    AddDropToDropOnDestroyed(minerock5, "Coal", 2, 4, 0.85f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 2, 1f);
                    break;
                // Tier 3 and drop chance 1; seven entries from GemChunks_bal at 0.01 to Stone at
                // 1.
                case "magma_Rock_frac_bal":
                    minerock5.m_minToolTier = 3;
                    minerock5.m_dropItems.m_dropChance = 1f;
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "BlackMarble", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(minerock5, "Gabro_bal", 1, 2, 0.6f);
                    AddDropToDropOnDestroyed(minerock5, "LeadOre_bal", 1, 1, 0.22f);
                    AddDropToDropOnDestroyed(minerock5, "MagmaStone_bal", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(minerock5, "Grausten", 1, 2, 0.9f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 1, 1f);
                    break;
                // Chance and oneOfEach are set before Init; Init then sets oneOfEach to true again
                // and keeps the chance. SilverOre at 0.95 and Stone at 1 dominate.
                case "rock_silver_small_frac_bal":
                    minerock5.m_minToolTier = 4;
                    minerock5.m_dropItems.m_dropChance = 1f;
                    minerock5.m_dropItems.m_oneOfEach = true;
                    InitDropOnDestroyed(minerock5, 1, 2);
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "LeadOre_bal", 1, 2, 0.05f);
                    AddDropToDropOnDestroyed(minerock5, "SilverOre", 1, 2, 0.95f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 2, 1f);
                    break;
                // Bounds 2 to 3; CopperOre is added four times at 0.6, 0.7, 0.8 and 0.9, 3.0 of
                // the 4.61 total.
                case "rock4_copper_frac":
                    minerock5.m_minToolTier = 2;
                    InitDropOnDestroyed(minerock5, 2, 3);
                    minerock5.m_dropItems.m_oneOfEach = true;
                    AddDropToDropOnDestroyed(minerock5, "GemChunks_bal", 0, 1, 0.01f);
                    AddDropToDropOnDestroyed(minerock5, "NickelOre_bal", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(minerock5, "LeadOre_bal", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(minerock5, "Coal", 1, 1, 0.4f);
                    AddDropToDropOnDestroyed(minerock5, "CopperOre", 1, 1, 0.6f);
                    AddDropToDropOnDestroyed(minerock5, "CopperOre", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(minerock5, "CopperOre", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(minerock5, "CopperOre", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(minerock5, "Stone", 1, 1, 1f);
                    break;
                // Tier only; the destroy drops for these names are set on the DropOnDestroyed in
                // fixPDestructable.
                case "mudpile2":
                case "mudpile_beacon":
                case "mudpile":
                    minerock5.m_minToolTier = 3;
                    break;
                // Tier 3 with nine scrap entries; IronScrap appears three times at 0.7, 0.8 and
                // 0.9.
                case "mudpile2_frac":
                case "mudpile_frac":
                    minerock5.m_minToolTier = 3;
                    InitDropOnDestroyed(minerock5, 2, 3);
                    AddDropToDropOnDestroyed(minerock5, "SilverScrap_bal", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(minerock5, "BoneFragments", 1, 2, 0.4f);
                    AddDropToDropOnDestroyed(minerock5, "Gabro_bal", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(minerock5, "NickelScrap_bal", 1, 2, 0.6f);
                    AddDropToDropOnDestroyed(minerock5, "BrassScrap_bal", 1, 2, 0.7f);
                    AddDropToDropOnDestroyed(minerock5, "IronScrap", 1, 2, 0.7f);
                    AddDropToDropOnDestroyed(minerock5, "IronScrap", 1, 2, 0.8f);
                    AddDropToDropOnDestroyed(minerock5, "IronScrap", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(minerock5, "RustedScrap_bal", 2, 3, 1f);
                    break;
                    #endregion
            }

            // Receives the stripped name and m_dropItems after the switch, for matched and
            // unmatched names alike.
            MetalDepositDropBalance.Apply(name, minerock5.m_dropItems);
        }

        /// <summary>
        /// Sets what a Pickable yields when picked (m_itemPrefab) by name, and for some names its
        /// amount, respawn time and extra drop table. When an item name is not in the registry,
        /// FindItem logs a warning and returns null, and that null is stored as the picked item.
        /// Cases that call makeAditionalDropForPickup get their extra entries from a second switch
        /// in addItemToPickable.
        /// </summary>
        public void fixPlant(Pickable pickable)
        {
            var name = editZnetName(pickable.name);
            switch (name)
            {
                #region special drops

                // Replaces m_extraDrops with a fresh table, so any extras the prefab had are
                // dropped; the new table has chance 0.1 and holds only CrowEgg_bal.
                // Pickable_WormMound_bal below follows the same pattern with chance 0.3 and
                // FishingBait.
                case "Pickable_BirdNest_bal":
                    pickable.m_itemPrefab = FindItem(items, "Feathers");
                    pickable.m_amount = 1;
                    pickable.m_dontScale = true;
                    pickable.m_respawnTimeMinutes = 240f;
                    pickable.m_extraDrops = new DropTable
                    {
                        m_dropMin = 1,
                        m_dropMax = 1,
                        m_dropChance = 0.1f,
                        m_oneOfEach = true,
                        m_drops = new List<DropTable.DropData>()
                    };
                    // Must follow the table creation above: AddDropToPickable writes into
                    // m_extraDrops.m_drops, which at this point is the new empty list.
                    AddDropToPickable(pickable, "CrowEgg_bal", 1, 1, 1f, true);
                    break;
                case "Pickable_WormMound_bal":
                    pickable.m_itemPrefab = FindItem(items, "EnrichedSoil_bal");
                    pickable.m_amount = 1;
                    pickable.m_dontScale = true;
                    pickable.m_respawnTimeMinutes = 180f;
                    pickable.m_extraDrops = new DropTable
                    {
                        m_dropMin = 1,
                        m_dropMax = 1,
                        m_dropChance = 0.3f,
                        m_oneOfEach = true,
                        m_drops = new List<DropTable.DropData>()
                    };
                    AddDropToPickable(pickable, "FishingBait", 1, 1, 1f, true);
                    break;
                #endregion
                #region gathers
                // Gather cases only swap the picked item; amount, respawn time and extra drops
                // stay as the prefab had them.
                case "Pickable_Mint_bal":
                    pickable.m_itemPrefab = FindItem(items, "Mint_bal");
                    break;
                case "Pickable_Sage_bal":
                    pickable.m_itemPrefab = FindItem(items, "Sage_bal");
                    break;
                case "Pickable_Mushroom_blue_bal":
                    pickable.m_itemPrefab = FindItem(items, "MushroomBlue");
                    break;
                case "Pickable_Lavender_bal":
                    pickable.m_itemPrefab = FindItem(items, "Lavender_bal");
                    break;
                case "BlueberryBush_bal":
                    pickable.m_itemPrefab = FindItem(items, "Blueberries");
                    break;
                case "RaspberryBush_bal":
                    pickable.m_itemPrefab = FindItem(items, "Raspberry");
                    break;
                case "Pickable_MountainCaveCrystal_bal":
                    pickable.m_itemPrefab = FindItem(items, "Crystal");
                    break;
                case "Pickable_Snowleaf_bal":
                    pickable.m_itemPrefab = FindItem(items, "Snowleaf_bal");
                    break;
                case "Pickable_AppleTree_bal":
                    pickable.m_itemPrefab = FindItem(items, "Apple_bal");
                    break;
                case "Pickable_Clay_bal":
                    pickable.m_itemPrefab = FindItem(items, "Clay_bal");
                    break;
                // makeAditionalDropForPickup looks the name up again in addItemToPickable, where
                // both straw names reach the case that sets the extra table's chance to 0.75.
                case "Pickable_Straw_DeepNorth_bal":
                case "Pickable_Straw_bal":
                    pickable.m_itemPrefab = FindItem(items, "Straw_bal");
                    makeAditionalDropForPickup(pickable);
                    break;
                case "Pickable_StrawPlant_bal":
                    pickable.m_itemPrefab = FindItem(items, "Straw_bal");
                    makeAditionalDropForPickup(pickable);
                    break;
                case "Pickable_Kelp_bal":
                    pickable.m_itemPrefab = FindItem(items, "RedKelp_bal");
                    break;
                case "Pickable_Mushroom_Darkbul_bal":
                    pickable.m_itemPrefab = FindItem(items, "Darkbul_bal");
                    break;
                case "Pickable_Nettle_bal":
                    pickable.m_itemPrefab = FindItem(items, "Nettle_bal");
                    break;
                case "Pickable_Plantain_bal":
                    pickable.m_itemPrefab = FindItem(items, "Cattail_bal");
                    break;
                case "Pickable_Mugwort_bal":
                    pickable.m_itemPrefab = FindItem(items, "Mugwort_bal");
                    break;
                case "Pickable_Yarrow_bal":
                    pickable.m_itemPrefab = FindItem(items, "Yarrow_bal");
                    break;
                case "Pickable_Bloodvine_bal":
                    pickable.m_itemPrefab = FindItem(items, "Bloodfruit_bal");
                    break;
                case "Pickable_MeteoriteNew_bal":
                    pickable.m_itemPrefab = FindItem(items, "FlametalOre");
                    break;
                case "Pickable_Mycelium_bal":
                    pickable.m_itemPrefab = FindItem(items, "Mycelium_bal");
                    break;
                case "Pickable_Ignicap_bal":
                    pickable.m_itemPrefab = FindItem(items, "Ignicap_bal");
                    break;
                case "Pickable_MagmaStone_bal":
                    pickable.m_itemPrefab = FindItem(items, "MagmaStone_bal");
                    break;
                case "Pickable_Mushroom_yellow_bal":
                    pickable.m_itemPrefab = FindItem(items, "MushroomYellow");
                    break;
                case "Pickable_Mushroom_grayNew_bal":
                    pickable.m_itemPrefab = FindItem(items, "GrayMushroom_bal");
                    break;
                case "Pickable_Mushroom_blueNew_bal":
                    pickable.m_itemPrefab = FindItem(items, "MushroomBlue");
                    break;
                case "Pickable_TinNew_bal":
                    pickable.m_itemPrefab = FindItem(items, "TinOre");
                    break;
                case "Lingonberry_shrub_bal":
                    pickable.m_itemPrefab = FindItem(items, "Bearberry_bal");
                    break;
                case "BlackberryBush2_bal":
                case "BlackberryBush_bal":
                    pickable.m_itemPrefab = FindItem(items, "Blackberries_bal");
                    break;
                case "IceberryBush_bal":
                    pickable.m_itemPrefab = FindItem(items, "Iceberry_bal");
                    break;
                case "Pickable_Mushroom_yellowFarm_bal":
                    pickable.m_itemPrefab = FindItem(items, "MushroomYellow");
                    break;
                case "Pickable_Mushroom_blueFarm_bal":
                    pickable.m_itemPrefab = FindItem(items, "MushroomBlue");
                    break;
                case "Pickable_MushroomFarm_bal":
                    pickable.m_itemPrefab = FindItem(items, "Mushroom");
                    break;
                case "Pickable_Mushroom_grayFarm_bal":
                    pickable.m_itemPrefab = FindItem(items, "GrayMushroom_bal");
                    break;
                case "Pickable_DandelionFarm_bal":
                    pickable.m_itemPrefab = FindItem(items, "Dandelion");
                    break;
                case "Pickable_ThistleFarm_bal":
                    pickable.m_itemPrefab = FindItem(items, "Thistle");
                    break;
                case "BlueberryBush":
                case "Pickable_BlueberryBush_bal":
                    pickable.m_itemPrefab = FindItem(items, "Blueberries");
                    break;
                // setPickablPlantSetup runs first so the extra table has bounds of 1 and chance 1
                // before addItemToPickable adds Wood, RoundLog and FineWood; the bottle and pouch
                // cases below use the same two calls.
                case "Pickable_Driftwood_bal":
                    pickable.m_itemPrefab = FindItem(items, "Wood");
                    setPickablPlantSetup(pickable);
                    makeAditionalDropForPickup(pickable);
                    break;
                case "Pickable_FloatingBottle_bal":
                    pickable.m_itemPrefab = FindItem(items, "WaterJugEmpty_bal");
                    setPickablPlantSetup(pickable);
                    makeAditionalDropForPickup(pickable);
                    break;
                case "Pickable_FloatingPouch_bal":
                    pickable.m_itemPrefab = FindItem(items, "LeatherScraps");
                    setPickablPlantSetup(pickable);
                    makeAditionalDropForPickup(pickable);
                    break;
                // addItemToPickable matches this name too and sets its own bounds and a 0.5
                // chance, so no setup call is made here.
                case "RaspberryBush":
                case "Pickable_RaspberryBush_bal":
                    pickable.m_itemPrefab = FindItem(items, "Raspberry");
                    makeAditionalDropForPickup(pickable);
                    break;
                // No setup call: addItemToPickable sets bounds and oneOfEach for the meat piles
                // but not m_dropChance, which keeps the prefab's value.
                case "Pickable_MeadowsMeatPile01_bal":
                    pickable.m_itemPrefab = FindItem(items, "RottenMeat");
                    makeAditionalDropForPickup(pickable);
                    break;
                case "Pickable_MeadowsMeatPile02_bal":
                    pickable.m_itemPrefab = FindItem(items, "RottenMeat");
                    makeAditionalDropForPickup(pickable);
                    break;
                // Picking yields one Moss_bal; addItemToPickable then adds four mushroom entries
                // with equal weight 1.
                case "Pickable_Mushroom_Random_bal":
                    pickable.m_itemPrefab = FindItem(items, "Moss_bal");
                    pickable.m_amount = 1;
                    makeAditionalDropForPickup(pickable);
                    break;
                // Amount 2 for the picked seeds; addItemToPickable's seed case applies
                // setPickableSeedSetup, leaving the extra chance at 0.8.
                case "Pickable_SeedGarlic_bal":
                    pickable.m_itemPrefab = FindItem(items, "GarlicSeeds_bal");
                    pickable.m_amount = 2;
                    makeAditionalDropForPickup(pickable);
                    break;
                // This name is also in PickableDestroyedDropSync, so after ApplySingle the destroy
                // table can receive Guck with amount 1.
                case "Pickable_GuckSack_bal":
                    pickable.m_amount = 1;
                    pickable.m_itemPrefab = FindItem(items, "Guck");
                    break;
                case "Pickable_Garlic_bal":
                    pickable.m_amount = 1;
                    pickable.m_itemPrefab = FindItem(items, "Garlic_bal");
                    break;
                // makeAditionalDropForPickup runs before the amount is set, which is harmless
                // since addItemToPickable never reads m_amount.
                case "Pickable_SeedCabbage_bal":
                    pickable.m_itemPrefab = FindItem(items, "CabbageSeeds_bal");
                    makeAditionalDropForPickup(pickable);
                    pickable.m_amount = 2;
                    break;
                case "Pickable_Cabbage_bal":
                    pickable.m_amount = 1;
                    pickable.m_itemPrefab = FindItem(items, "Cabbage_bal");
                    break;
                case "BlackberryBush_bal1":
                    pickable.m_itemPrefab = FindItem(items, "Blackberries_bal");
                    break;
                case "Pickable_Mushroom_Icecap_bal":
                    pickable.m_itemPrefab = FindItem(items, "MushroomIcecap_bal");
                    break;
                case "Pickable_Mushroom_Inkcap_bal":
                    pickable.m_itemPrefab = FindItem(items, "MushroomInkcap_bal");
                    break;
                case "Pickable_Mushroom_Random_Farm_bal":
                    pickable.m_itemPrefab = FindItem(items, "Moss_bal");
                    pickable.m_amount = 1;
                    makeAditionalDropForPickup(pickable);
                    break;
                case "Pickable_RottenVegetable_bal":
                    pickable.m_itemPrefab = FindItem(items, "RottenVegetable_bal");
                    break;
                case "Pickable_waterlily_bal":
                    pickable.m_itemPrefab = FindItem(items, "WaterLily_bal");
                    break;
                    #endregion
            }

        }

        /// <summary>
        /// Thin route into addItemToPickable, which re-derives the name and chooses the extra
        /// entries; fixPlant's case decides whether this runs at all.
        /// </summary>
        private void makeAditionalDropForPickup(Pickable pickable)
        {
            addItemToPickable(pickable);
        }

        /// <summary>
        /// Sets one-roll bounds and oneOfEach on the extra table. m_dropChance is written twice,
        /// and the later assignment wins, leaving 0.8.
        /// </summary>
        private void setPickableSeedSetup(Pickable pickable)
        {
            pickable.m_extraDrops.m_dropMin = 1;
            pickable.m_extraDrops.m_dropMax = 1;
            pickable.m_extraDrops.m_dropChance = 1f;
            pickable.m_extraDrops.m_oneOfEach = true;
            pickable.m_extraDrops.m_dropChance = 0.8f;
        }

        /// <summary>
        /// Sets bounds of 1, chance 1 and oneOfEach on the extra table without touching its
        /// entries; callers that need another chance overwrite it afterwards, as the straw case
        /// does.
        /// </summary>
        private void setPickablPlantSetup(Pickable pickable)
        {
            pickable.m_extraDrops.m_dropMin = 1;
            pickable.m_extraDrops.m_dropMax = 1;
            pickable.m_extraDrops.m_dropChance = 1f; ;
            pickable.m_extraDrops.m_oneOfEach = true;
        }

        /// <summary>
        /// Second name switch that fills m_extraDrops, reached through makeAditionalDropForPickup
        /// from fixPlant; names with no case add nothing. The entry list is not cleared here, so
        /// extras already on the prefab stay in it.
        /// </summary>
        private void addItemToPickable(Pickable pickable)
        {
            var name = editZnetName(pickable.name);
            switch (name)
            {
                // Wood 1, RoundLog 0.5, FineWood 0.25, each with stacks of 2 to 4.
                case "Pickable_Driftwood_bal":
                    AddDropToPickable(pickable, "Wood", 2, 4, 1f);
                    AddDropToPickable(pickable, "RoundLog", 2, 4, 0.5f);
                    AddDropToPickable(pickable, "FineWood", 2, 4, 0.25f);
                    break;
                // Thirteen entries whose weights total 5.3; WaterJug_bal at 1 is the heaviest and
                // five meads sit at 0.1.
                case "Pickable_FloatingBottle_bal":
                    AddDropToPickable(pickable, "MeadEitrLingering", 1, 1, 0.1f);
                    AddDropToPickable(pickable, "MeadEitrMinor", 1, 1, 0.1f);
                    AddDropToPickable(pickable, "MeadFrostResist", 1, 1, 0.3f);
                    AddDropToPickable(pickable, "MeadHealthLingering", 1, 1, 0.1f);
                    AddDropToPickable(pickable, "MeadHealthMajor", 1, 1, 0.1f);
                    AddDropToPickable(pickable, "MeadHealthMedium", 1, 1, 0.5f);
                    AddDropToPickable(pickable, "MeadHealthMinor", 1, 1, 0.7f);
                    AddDropToPickable(pickable, "MeadPoisonResist", 1, 1, 0.3f);
                    AddDropToPickable(pickable, "MeadStaminaLingering", 1, 1, 0.1f);
                    AddDropToPickable(pickable, "MeadStaminaMedium", 1, 1, 0.5f);
                    AddDropToPickable(pickable, "MeadStaminaMinor", 1, 1, 0.7f);
                    AddDropToPickable(pickable, "MeadTasty", 1, 1, 0.8f);
                    AddDropToPickable(pickable, "WaterJug_bal", 1, 1, 1f);
                    break;
                // Nine entries; Coins and Peningar_bal are the only ones with stacks of 10 to 20,
                // both at weight 0.5.
                case "Pickable_FloatingPouch_bal":
                    AddDropToPickable(pickable, "LeatherScraps", 1, 1, 1f);
                    AddDropToPickable(pickable, "Ruby", 1, 1, 0.1f);
                    AddDropToPickable(pickable, "SilverNecklace", 1, 1, 0.1f);
                    AddDropToPickable(pickable, "Onyx_bal", 1, 1, 0.1f);
                    AddDropToPickable(pickable, "Opal_bal", 1, 1, 0.1f);
                    AddDropToPickable(pickable, "Amber", 1, 1, 0.1f);
                    AddDropToPickable(pickable, "WaterJug_bal", 1, 1, 0.75f);
                    AddDropToPickable(pickable, "Coins", 10, 20, 0.5f);
                    AddDropToPickable(pickable, "Peningar_bal", 10, 20, 0.5f);
                    break;
                case "Pickable_Flax":
                    setPickableSeedSetup(pickable);
                    AddDropToPickable(pickable, "Straw_bal", 1, 1, 0.2f);
                    AddDropToPickable(pickable, "Flax", 1, 2, 0.8f);
                    break;
                case "Pickable_Barley":
                    setPickableSeedSetup(pickable);
                    AddDropToPickable(pickable, "Straw_bal", 1, 1, 0.2f);
                    AddDropToPickable(pickable, "Barley", 1, 2, 0.8f);
                    break;
                // The chance override must come after setPickablPlantSetup, or that call's 1 would
                // replace the 0.75. The three weights, 0.1, 0.25 and 0.65, add up to 1.
                case "Pickable_Straw_DeepNorth_bal":
                case "Pickable_Straw_bal":
                case "Pickable_StrawPlant_bal":
                    setPickablPlantSetup(pickable);
                    pickable.m_extraDrops.m_dropChance = 0.75f;
                    AddDropToPickable(pickable, "BasicSeed_bal", 1, 1, 0.1f);
                    AddDropToPickable(pickable, "StrawSeeds_bal", 1, 1, 0.25f);
                    AddDropToPickable(pickable, "Straw_bal", 1, 1, 0.65f);
                    break;
                // Four mushrooms at equal weight 1 with stacks of 2 to 3, on one-roll bounds from
                // setPickablPlantSetup.
                case "Pickable_Mushroom_Random_bal":
                case "Pickable_Mushroom_Random_Farm_bal":
                    setPickablPlantSetup(pickable);
                    AddDropToPickable(pickable, "MushroomBlue", 2, 3, 1f);
                    AddDropToPickable(pickable, "MushroomYellow", 2, 3, 1f);
                    AddDropToPickable(pickable, "Mushroom", 2, 3, 1f);
                    AddDropToPickable(pickable, "GrayMushroom_bal", 2, 3, 1f);
                    break;
                // The seed cases share one shape: setPickableSeedSetup leaves chance 0.8, then
                // RottenVegetable_bal at 0.05 and the seed at 0.95, weights that add to 1.
                case "Pickable_SeedCarrot":
                    setPickableSeedSetup(pickable);
                    AddDropToPickable(pickable, "RottenVegetable_bal", 1, 1, 0.05f);
                    AddDropToPickable(pickable, "CarrotSeeds", 1, 2, 0.95f);
                    break;
                case "Pickable_SeedTurnip":
                    setPickableSeedSetup(pickable);
                    AddDropToPickable(pickable, "RottenVegetable_bal", 1, 1, 0.05f);
                    AddDropToPickable(pickable, "TurnipSeeds", 1, 2, 0.95f);
                    break;
                case "Pickable_SeedOnion":
                    setPickableSeedSetup(pickable);
                    AddDropToPickable(pickable, "RottenVegetable_bal", 1, 1, 0.05f);
                    AddDropToPickable(pickable, "OnionSeeds", 1, 2, 0.95f);
                    break;
                case "Pickable_SeedCabbage_bal":
                    setPickableSeedSetup(pickable);
                    AddDropToPickable(pickable, "RottenVegetable_bal", 1, 1, 0.05f);
                    AddDropToPickable(pickable, "CabbageSeeds_bal", 1, 2, 0.95f);
                    break;
                case "Pickable_SeedGarlic_bal":
                    setPickableSeedSetup(pickable);
                    AddDropToPickable(pickable, "RottenVegetable_bal", 1, 1, 0.05f);
                    AddDropToPickable(pickable, "GarlicSeeds_bal", 1, 2, 0.95f);
                    break;
                // The plant cases also set m_overrideName to a localization key, then pair
                // RottenVegetable_bal at 0.05 with the crop at 0.95.
                case "Pickable_Onion":
                    setPickablPlantSetup(pickable);
                    pickable.m_overrideName = "$item_onion";
                    AddDropToPickable(pickable, "RottenVegetable_bal", 1, 1, 0.05f);
                    AddDropToPickable(pickable, "Onion", 1, 1, 0.95f);
                    break;
                case "Pickable_Garlic_bal":
                    setPickablPlantSetup(pickable);
                    pickable.m_overrideName = "$tag_garlic_bal";
                    AddDropToPickable(pickable, "RottenVegetable_bal", 1, 1, 0.05f);
                    AddDropToPickable(pickable, "Garlic_bal", 1, 1, 0.95f);
                    break;
                case "Pickable_Carrot":
                    setPickablPlantSetup(pickable);
                    pickable.m_overrideName = "$item_carrot";
                    AddDropToPickable(pickable, "RottenVegetable_bal", 1, 1, 0.05f);
                    AddDropToPickable(pickable, "Carrot", 1, 1, 0.95f);
                    break;
                case "Pickable_Turnip":
                    setPickablPlantSetup(pickable);
                    pickable.m_overrideName = "$item_turnip";
                    AddDropToPickable(pickable, "RottenVegetable_bal", 1, 1, 0.05f);
                    AddDropToPickable(pickable, "Turnip", 1, 1, 0.95f);
                    break;
                case "Pickable_Cabbage_bal":
                    setPickablPlantSetup(pickable);
                    pickable.m_overrideName = "$tag_cabbage_bal";
                    AddDropToPickable(pickable, "RottenVegetable_bal", 1, 1, 0.05f);
                    AddDropToPickable(pickable, "Cabbage_bal", 1, 1, 0.95f);
                    break;
                // Sets the table fields directly instead of through setPickablPlantSetup because
                // the chance here is 0.5; the weights 0.7 and 0.3 add to 1.
                case "BlackberryBush_bal":
                case "BlackberryBush2_bal":
                case "BlueberryBush":
                case "RaspberryBush":
                case "Pickable_BlueberryBush_bal":
                case "Pickable_RaspberryBush_bal":
                case "RaspberryBush_bal":
                case "BlueberryBush_bal":
                    pickable.m_extraDrops.m_dropMin = 1;
                    pickable.m_extraDrops.m_dropMax = 1;
                    pickable.m_extraDrops.m_dropChance = 0.5f;
                    pickable.m_extraDrops.m_oneOfEach = true;
                    AddDropToPickable(pickable, "BasicSeed_bal", 1, 1, 0.7f);
                    AddDropToPickable(pickable, "Moss_bal", 1, 1, 0.3f);
                    break;
                // Bounds 1 to 2 with oneOfEach; seven entries weighted from 0.1 to 0.4, 1.67 in
                // all, and m_dropChance left as the prefab had it.
                case "Pickable_MeadowsMeatPile01_bal":
                    pickable.m_extraDrops.m_dropMin = 1;
                    pickable.m_extraDrops.m_dropMax = 2;
                    pickable.m_extraDrops.m_oneOfEach = true;
                    AddDropToPickable(pickable, "DeerMeat", 1, 1, 0.1f);
                    AddDropToPickable(pickable, "RawMeat", 1, 1, 0.12f);
                    AddDropToPickable(pickable, "LeatherScraps", 1, 2, 0.25f);
                    AddDropToPickable(pickable, "RottenMeat", 1, 1, 0.25f);
                    AddDropToPickable(pickable, "RottenVegetable_bal", 1, 1, 0.25f);
                    AddDropToPickable(pickable, "Feathers", 1, 2, 0.3f);
                    AddDropToPickable(pickable, "BoneFragments", 1, 2, 0.4f);
                    break;
                // Bounds 1 to 3; thirteen entries, with Coins at 0.48 in stacks of 10 to 30 as the
                // heaviest.
                case "Pickable_MeadowsMeatPile02_bal":
                    pickable.m_extraDrops.m_dropMin = 1;
                    pickable.m_extraDrops.m_dropMax = 3;
                    pickable.m_extraDrops.m_oneOfEach = true;
                    AddDropToPickable(pickable, "RustyBrokenSword_bal", 1, 1, 0.1f);
                    AddDropToPickable(pickable, "WolfMeat", 1, 1, 0.12f);
                    AddDropToPickable(pickable, "WitheredBone", 1, 1, 0.14f);
                    AddDropToPickable(pickable, "Bloodbag", 1, 1, 0.2f);
                    AddDropToPickable(pickable, "Entrails", 1, 1, 0.22f);
                    AddDropToPickable(pickable, "RottenVegetable_bal", 1, 1, 0.25f);
                    AddDropToPickable(pickable, "RottenMeat", 1, 2, 0.25f);
                    AddDropToPickable(pickable, "RawMeat", 1, 1, 0.3f);
                    AddDropToPickable(pickable, "BoneFragments", 1, 2, 0.32f);
                    AddDropToPickable(pickable, "LeatherScraps", 1, 2, 0.34f);
                    AddDropToPickable(pickable, "Feathers", 1, 2, 0.36f);
                    AddDropToPickable(pickable, "Coins", 10, 30, 0.48f);
                    AddDropToPickable(pickable, "Mycelium_bal", 1, 1, 0.12f);
                    break;
            }
        }

        /// <summary>
        /// Name-keyed edits for TreeBase components. Its InitDropOnDestroyed overload logs and
        /// creates missing tables and always sets oneOfEach to true. Some cases also point
        /// m_stubPrefab and m_logPrefab at registry prefabs whose own tables are set in
        /// fixPDestructable and fixTreeLog.
        /// </summary>
        public void fixTreeBase(TreeBase treeBase, ZNetScene zNetScene)
        {
            var name = editZnetName(treeBase.name);
            switch (name)
            {
                #region partials trash
                // Three dry shoots share a single Wood entry with bounds 1 to 2.
                case "YggaShoot1Dry_bal":
                case "YggaShoot2Dry_bal":
                case "YggaShoot3Dry_bal":
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "Wood", 1, 2, 1f);
                    break;
                #endregion
                #region ygga trees
                // Tier 4 and five entries; Resin at 1 with stacks of 1 to 3 is the heaviest, Sap
                // at 0.05 the lightest.
                case "YggaBigShoot_bal":
                    treeBase.m_minToolTier = 4;
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "Sap", 1, 1, 0.05f);
                    AddDropToDropOnDestroyed(treeBase, "AncientSeed", 1, 1, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "RedwoodSeeds_bal", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.3f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                // Four colour variants share tier 3 and Ooze 0.2, Mushroom 0.5, Guck 1.
                case "ElderMushroomGreen_bal":
                case "ElderMushroomPurple_bal":
                case "ElderMushroomYellow_bal":
                case "ElderMushroom_bal":
                    treeBase.m_minToolTier = 3;
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "Ooze", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Mushroom", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "Guck", 1, 3, 1f);
                    break;
                // Tier 4; the YggaBigShoot_bal list without AncientSeed and RedwoodSeeds_bal.
                case "YggaShoot1":
                case "YggaShoot2":
                case "YggaShoot3":
                    treeBase.m_minToolTier = 4;
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "Sap", 1, 1, 0.05f);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                #endregion
                #region ashlands trees
                // Six names get tier 4; Coal and Blackwood both carry weight 1. The tier is
                // written again at the end of the case with the same value.
                case "AshlandsTree1_0":
                case "AshlandsTree3":
                case "AshlandsTree4":
                case "AshlandsTree5":
                case "AshlandsTree6_0":
                case "AshlandsTree6_big":
                    treeBase.m_minToolTier = 4;
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "CharcoalResin", 1, 1, 0.75f);
                    AddDropToDropOnDestroyed(treeBase, "AshtreeSeeds_bal", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "Coal", 1, 2, 1f);
                    AddDropToDropOnDestroyed(treeBase, "Blackwood", 1, 2, 1f);
                    treeBase.m_minToolTier = 4;
                    break;
                #endregion
                #region new trees
                // Tier 4 with Feathers 0.2 and ElderBark 1.
                case "IcedTree_bal":
                    treeBase.m_minToolTier = 4;
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "ElderBark", 1, 2, 1f);
                    break;
                case "AcaiTree_New_bal":
                    treeBase.m_minToolTier = 2;
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "AcaiSeeds_bal", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                // Tier 2 with bounds 1 to 3; FirTree below has the same list at tier 1.
                case "FirTreeSnow_bal":
                    treeBase.m_minToolTier = 2;
                    InitDropOnDestroyed(treeBase, 1, 3);
                    AddDropToDropOnDestroyed(treeBase, "Wood", 1, 1, 1f);
                    AddDropToDropOnDestroyed(treeBase, "RoundLog", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "FirCone", 1, 1, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                case "FirTree":
                    treeBase.m_minToolTier = 1;
                    InitDropOnDestroyed(treeBase, 1, 3);
                    AddDropToDropOnDestroyed(treeBase, "Wood", 1, 1, 1f);
                    AddDropToDropOnDestroyed(treeBase, "RoundLog", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "FirCone", 1, 1, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                // Tier 3 and six entries; RoundLog has the widest stack, 2 to 4.
                case "YewTreePurple_bal":
                case "YewTree_bal":
                    treeBase.m_minToolTier = 3;
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "Wood", 1, 1, 1f);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "RoundLog", 2, 4, 0.6f);
                    AddDropToDropOnDestroyed(treeBase, "YewBark_bal", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(treeBase, "YewSeeds_bal", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                case "WillowPurple_bal":
                case "Willow_bal":
                    treeBase.m_minToolTier = 2;
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "WillowSeeds_bal", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "WillowBark_bal", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                case "DeadTree1_bal":
                case "DeadTree2_bal":
                    treeBase.m_minToolTier = 2;
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                // Poplar_bal and the dead trees above share Feathers 0.5 and Resin 1.
                case "Poplar_bal":
                    treeBase.m_minToolTier = 2;
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                case "Cypress_bal":
                    treeBase.m_minToolTier = 2;
                    InitDropOnDestroyed(treeBase, 1, 3);
                    AddDropToDropOnDestroyed(treeBase, "CypressSeeds_bal", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                case "Maple_bal":
                    treeBase.m_minToolTier = 2;
                    InitDropOnDestroyed(treeBase, 1, 3);
                    AddDropToDropOnDestroyed(treeBase, "MapleSeeds_bal", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                case "Acai_Dead_bal":
                    treeBase.m_minToolTier = 2;
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "ElderBark", 1, 2, 1f);
                    break;
                case "SwampTree1":
                    treeBase.m_minToolTier = 2;
                    InitDropOnDestroyed(treeBase, 1, 3);
                    AddDropToDropOnDestroyed(treeBase, "SwampTreeSeeds_bal", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "ElderBark", 1, 1, 1f);
                    break;
                // Stub and log are looked up by name in the runtime registry; OakStub is handled
                // in fixPDestructable and Oak_log in fixTreeLog.
                case "Oak_Swamp_bal":
                    treeBase.m_minToolTier = 3;
                    treeBase.m_stubPrefab = Brivovel.Core.Runtime.RuntimeRegistry.Prefabs.Find("OakStub");
                    treeBase.m_logPrefab = Brivovel.Core.Runtime.RuntimeRegistry.Prefabs.Find("Oak_log");
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "ElderBark", 1, 2, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 1f);
                    break;
                // Five entries across three names; HangingMossSeeds_bal at 0.2 is added last.
                case "WetTree1_bal":
                case "WetTree2_bal":
                case "WetTree3_bal":
                    treeBase.m_minToolTier = 3;
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "ElderBark", 1, 2, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Wood", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.8f);
                    AddDropToDropOnDestroyed(treeBase, "Moss_bal", 1, 2, 1f);
                    AddDropToDropOnDestroyed(treeBase, "HangingMossSeeds_bal", 1, 3, 0.2f);
                    break;
                // Only the stub prefab changes, to BirchAutStub_bal; tier and drops stay as the
                // prefab had them.
                case "Birch1_aut":
                case "Birch2_aut":
                    treeBase.m_stubPrefab = Brivovel.Core.Runtime.RuntimeRegistry.Prefabs.Find("BirchAutStub_bal");
                    break;
                case "Oak2_bal":
                    treeBase.m_minToolTier = 3;
                    InitDropOnDestroyed(treeBase, 1, 2);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Acorn", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                // Same stub and log lookups as Oak_Swamp_bal, with bounds 1 to 3.
                case "Oak3_bal":
                    treeBase.m_minToolTier = 3;
                    treeBase.m_stubPrefab = Brivovel.Core.Runtime.RuntimeRegistry.Prefabs.Find("OakStub");
                    treeBase.m_logPrefab = Brivovel.Core.Runtime.RuntimeRegistry.Prefabs.Find("Oak_log");
                    InitDropOnDestroyed(treeBase, 1, 3);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Acorn", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                // The only case here that changes health, to 350.
                case "Oak1":
                    treeBase.m_health = 350f;
                    treeBase.m_minToolTier = 3;
                    InitDropOnDestroyed(treeBase, 1, 3);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Acorn", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(treeBase, "Resin", 1, 3, 1f);
                    break;
                case "ElderTree_bal":
                    treeBase.m_minToolTier = 3;
                    InitDropOnDestroyed(treeBase, 1, 3);
                    AddDropToDropOnDestroyed(treeBase, "Guck", 1, 2, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "Feathers", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeBase, "ElderBark", 1, 1, 1f);
                    break;
                    #endregion
            }
        }
        /// <summary>
        /// Name-keyed edits for TreeLog components. Its InitDropOnDestroyed overload sets only the
        /// bounds and returns quietly on null, so oneOfEach keeps the prefab's value.
        /// </summary>
        public void fixTreeLog(TreeLog treeLog)
        {
            var name = editZnetName(treeLog.name);
            switch (name)
            {
                #region ygga trees
                // Four cap variants share tier 4 and five entries; BlackTissue_bal at 1 is the
                // heaviest.
                case "ElderMushroomCapPurple_bal":
                case "ElderMushroomCapYellow_bal":
                case "ElderMushroomCapGreen_bal":
                case "ElderMushroomCap_bal":
                    treeLog.m_minToolTier = 4;
                    InitDropOnDestroyed(treeLog, 1, 2);
                    AddDropToDropOnDestroyed(treeLog, "BlackTissue_bal", 1, 1, 1f);
                    AddDropToDropOnDestroyed(treeLog, "Guck", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "Sap", 1, 1, 0.6f);
                    AddDropToDropOnDestroyed(treeLog, "Moss_bal", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(treeLog, "Ooze", 1, 1, 0.8f);
                    break;
                // No InitDropOnDestroyed call, so six entries are appended to the prefab's
                // existing list under its existing bounds.
                case "bigyggashoot_log_bal":
                    treeLog.m_minToolTier = 4;
                    AddDropToDropOnDestroyed(treeLog, "BlackTissue_bal", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(treeLog, "Guck", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "Sap", 1, 1, 0.6f);
                    AddDropToDropOnDestroyed(treeLog, "Moss_bal", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(treeLog, "Ooze", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 1, 1f);
                    break;
                // Bounds 2 to 4; the quarter log below fixes them at 6 and adds BlackTissue_bal at
                // 0.1.
                case "bigyggashoot_log_half_bal":
                    treeLog.m_minToolTier = 4;
                    InitDropOnDestroyed(treeLog, 2, 4);
                    AddDropToDropOnDestroyed(treeLog, "Ooze", 1, 1, 0.4f);
                    AddDropToDropOnDestroyed(treeLog, "Guck", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "Sap", 1, 1, 0.6f);
                    AddDropToDropOnDestroyed(treeLog, "Moss_bal", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 1, 1f);
                    break;
                case "bigyggashoot_log_quarter_bal":
                    treeLog.m_minToolTier = 4;
                    InitDropOnDestroyed(treeLog, 6, 6);
                    AddDropToDropOnDestroyed(treeLog, "BlackTissue_bal", 1, 1, 0.1f);
                    AddDropToDropOnDestroyed(treeLog, "Ooze", 1, 1, 0.4f);
                    AddDropToDropOnDestroyed(treeLog, "Guck", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "Sap", 1, 1, 0.6f);
                    AddDropToDropOnDestroyed(treeLog, "Moss_bal", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 1, 1f);
                    break;
                // Bounds fixed at 6; BlackTissue_bal at 1 is the heaviest of five entries.
                case "ElderMushroomLog_bal":
                    treeLog.m_minToolTier = 4;
                    InitDropOnDestroyed(treeLog, 6, 6);
                    AddDropToDropOnDestroyed(treeLog, "Mushroom", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "Bloodbag", 1, 1, 0.6f);
                    AddDropToDropOnDestroyed(treeLog, "Moss_bal", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(treeLog, "Ooze", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(treeLog, "BlackTissue_bal", 1, 1, 1f);
                    break;
                // Tier 4 with bounds 1 to 2; the half log below uses the same entries with bounds
                // fixed at 9.
                case "yggashoot_logDry_bal":
                    treeLog.m_minToolTier = 4;
                    InitDropOnDestroyed(treeLog, 1, 2);
                    AddDropToDropOnDestroyed(treeLog, "ElderBark", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 1, 1f);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(treeLog, "YggdrasilWood", 1, 1, 7f);
                    break;
                case "yggashoot_log_halfDry_bal":
                    treeLog.m_minToolTier = 4;
                    InitDropOnDestroyed(treeLog, 9, 9);
                    AddDropToDropOnDestroyed(treeLog, "ElderBark", 1, 1, 0.8f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 1, 1f);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(treeLog, "YggdrasilWood", 1, 1, 7f);
                    break;
                // Tier 4; FineWood 0.9 and YggdrasilWood 1. The half log below widens FineWood to
                // 1 to 2 and fixes bounds at 9.
                case "yggashoot_log":
                    treeLog.m_minToolTier = 4;
                    InitDropOnDestroyed(treeLog, 1, 2);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 1, 0.9f);
                    AddDropToDropOnDestroyed(treeLog, "YggdrasilWood", 1, 1, 1f);
                    break;
                case "yggashoot_log_half":
                    treeLog.m_minToolTier = 4;
                    InitDropOnDestroyed(treeLog, 9, 9);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 2, 0.9f);
                    AddDropToDropOnDestroyed(treeLog, "YggdrasilWood", 1, 1, 1f);
                    break;
                // Tier 2 with five entries; the half log below has the same list with bounds 7 to
                // 8.
                case "DeadTreeLog1_bal":
                    treeLog.m_minToolTier = 2;
                    InitDropOnDestroyed(treeLog, 1, 2);
                    AddDropToDropOnDestroyed(treeLog, "HardWood_bal", 1, 1, 0.75f);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 1, 0.15f);
                    AddDropToDropOnDestroyed(treeLog, "RoundLog", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 1, 1f);
                    AddDropToDropOnDestroyed(treeLog, "ElderBark", 1, 1, 0.5f);
                    break;
                case "DeadTreeLogHalf1_bal":
                    treeLog.m_minToolTier = 2;
                    InitDropOnDestroyed(treeLog, 7, 8);
                    AddDropToDropOnDestroyed(treeLog, "HardWood_bal", 1, 1, 0.75f);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 1, 0.15f);
                    AddDropToDropOnDestroyed(treeLog, "RoundLog", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 1, 1f);
                    AddDropToDropOnDestroyed(treeLog, "ElderBark", 1, 1, 0.5f);
                    break;
                #endregion
                #region ashlands
                // Tier 3 only, drops unchanged.
                case "AshlandsTreeLog1":
                case "AshlandsTreeLog2":
                case "AshlandsTreeLogHalf1":
                case "AshlandsTreeLogHalf2":
                    treeLog.m_minToolTier = 3;
                    break;
                #endregion
                #region new trees
                // Tier 4 with bounds 9 to 10, the highest minimum in this method.
                case "IcedTree_log_bal":
                    treeLog.m_minToolTier = 4;
                    InitDropOnDestroyed(treeLog, 9, 10);
                    AddDropToDropOnDestroyed(treeLog, "AncientRelic_bal", 1, 1, 0.05f);
                    AddDropToDropOnDestroyed(treeLog, "Blackwood", 1, 2, 0.4f);
                    AddDropToDropOnDestroyed(treeLog, "HardWood_bal", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "Crystal", 1, 2, 0.7f);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 2, 1f);
                    break;
                case "Acai_log_bal":
                    treeLog.m_minToolTier = 2;
                    InitDropOnDestroyed(treeLog, 1, 2);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 2, 1f);
                    break;
                // Resin has the widest stack here, 4 to 8, at weight 0.5.
                case "Maple_log_bal":
                    treeLog.m_minToolTier = 2;
                    InitDropOnDestroyed(treeLog, 7, 8);
                    AddDropToDropOnDestroyed(treeLog, "Resin", 4, 8, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 2, 0.7f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 2, 0.9f);
                    break;
                case "Cypress_log_bal":
                    treeLog.m_minToolTier = 2;
                    InitDropOnDestroyed(treeLog, 7, 8);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 2, 0.6f);
                    AddDropToDropOnDestroyed(treeLog, "RoundLog", 1, 2, 0.8f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 2, 1f);
                    break;
                case "Poplar_log_bal":
                    treeLog.m_minToolTier = 2;
                    InitDropOnDestroyed(treeLog, 8, 9);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 2, 1f);
                    break;
                case "Willow_log_bal":
                    treeLog.m_minToolTier = 2;
                    InitDropOnDestroyed(treeLog, 7, 8);
                    AddDropToDropOnDestroyed(treeLog, "Moss_bal", 1, 1, 0.4f);
                    AddDropToDropOnDestroyed(treeLog, "WillowBark_bal", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 1, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 2, 1f);
                    break;
                case "Acai_log_half_bal":
                    treeLog.m_minToolTier = 2;
                    InitDropOnDestroyed(treeLog, 7, 8);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 2, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 2, 1f);
                    break;
                // Bounds fixed at 1; the half log below uses bounds 5 to 6 and a wider ElderBark
                // stack.
                case "Wet_log_bal":
                    treeLog.m_minToolTier = 3;
                    InitDropOnDestroyed(treeLog, 1, 1);
                    AddDropToDropOnDestroyed(treeLog, "ElderBark", 1, 2, 0.2f);
                    AddDropToDropOnDestroyed(treeLog, "RoundLog", 1, 2, 0.4f);
                    AddDropToDropOnDestroyed(treeLog, "Moss_bal", 1, 3, 0.8f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 3, 1f);
                    break;
                case "Wet_log_half_bal":
                    treeLog.m_minToolTier = 3;
                    InitDropOnDestroyed(treeLog, 5, 6);
                    AddDropToDropOnDestroyed(treeLog, "ElderBark", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeLog, "RoundLog", 1, 2, 0.4f);
                    AddDropToDropOnDestroyed(treeLog, "Moss_bal", 1, 2, 0.8f);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 1, 3, 1f);
                    break;
                // Tier 3 and six entries; HardWood_bal at 1 is the heaviest.
                case "YewTreeLog_bal":
                    treeLog.m_minToolTier = 3;
                    InitDropOnDestroyed(treeLog, 7, 8);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeLog, "ElderBark", 1, 3, 0.3f);
                    AddDropToDropOnDestroyed(treeLog, "RoundLog", 2, 4, 0.6f);
                    AddDropToDropOnDestroyed(treeLog, "YewBark_bal", 1, 1, 0.7f);
                    AddDropToDropOnDestroyed(treeLog, "Moss_bal", 2, 4, 0.8f);
                    AddDropToDropOnDestroyed(treeLog, "HardWood_bal", 1, 2, 1f);
                    break;
                // Oak_log is the log prefab fixTreeBase assigns to Oak_Swamp_bal and Oak3_bal.
                case "Oak2_log_bal":
                case "Oak_log":
                    treeLog.m_minToolTier = 3;
                    InitDropOnDestroyed(treeLog, 1, 2);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 1, 3, 0.2f);
                    AddDropToDropOnDestroyed(treeLog, "RoundLog", 2, 4, 0.4f);
                    AddDropToDropOnDestroyed(treeLog, "HardWood_bal", 1, 2, 1f);
                    break;
                // Bounds 7 to 8; HardWood_bal at 1 with stacks of 2 to 4.
                case "Oak2_log_half_bal":
                case "Oak_log_half":
                    treeLog.m_minToolTier = 3;
                    InitDropOnDestroyed(treeLog, 7, 8);
                    AddDropToDropOnDestroyed(treeLog, "Wood", 2, 4, 0.3f);
                    AddDropToDropOnDestroyed(treeLog, "RoundLog", 1, 3, 0.4f);
                    AddDropToDropOnDestroyed(treeLog, "FineWood", 2, 4, 0.5f);
                    AddDropToDropOnDestroyed(treeLog, "HardWood_bal", 2, 4, 1f);
                    break;
                    #endregion
            }
        }

        /// <summary>
        /// Must run before ApplySingle. Each call replaces the item list and empties the cache, so
        /// prefabs cached from an earlier list are not reused.
        /// </summary>
        public void Prepare(List<GameObject> list)
        {
            items = list;
            _itemCache.Clear();
            // Runs before the web step because that step finds web prefabs through the registry
            // this call may build.
            EnsureRuntimePrefabIndex(list);
            EnsureWebDestructibility(list);
        }

        /// <summary>
        /// Applies every per-component editor to one prefab, passing this instance so they share
        /// the prepared item list and cache. A null context or prefab returns before any edit.
        /// </summary>
        internal void ApplySingle(Brivovel.Core.Runtime.PrefabEditContext context, ZNetScene zNetScene)
        {
            if (context == null || context.Prefab == null) return;

            // Runs first because its result is the pickable that the sync below reads; the picked
            // item must be final before it is copied.
            var pickable = PickableEditor.Apply(context, this);
            var destroyed = DropOnDestroyedEditor.Apply(context, this);
            // Sync only happens when a DropOnDestroyed came back; SyncPickableDestroyedDrop also
            // returns when the pickable is null or the name is not listed.
            if (destroyed != null)
                SyncPickableDestroyedDrop(context.Prefab, pickable, destroyed);
            TreeLogEditor.Apply(context, this);
            TreeBaseEditor.Apply(context, this, zNetScene);
            MineRock5Editor.Apply(context, this);
            MineRockEditor.Apply(context, this);
        }

        /// <summary>
        /// Builds the registry from the list only while it is empty; a registry that already has
        /// entries is left as it is, even if the list differs.
        /// </summary>
        private static void EnsureRuntimePrefabIndex(List<GameObject> list)
        {
            if (Brivovel.Core.Runtime.RuntimeRegistry.Prefabs.Count == 0 && list != null)
                Brivovel.Core.Runtime.RuntimeRegistry.Prefabs.Rebuild(list);
        }

        /// <summary>
        /// Gives each web prefab found in the registry a Destructible with health 5, zero damage
        /// threshold and tier 0, plus a DropOnDestroyed, so the web case in fixPDestructable has
        /// components to fill. A null list returns at once.
        /// </summary>
        private void EnsureWebDestructibility(List<GameObject> list)
        {
            if (list == null)
                return;

            Destructible templateDestructible = null;
            // Tried in order; a name that is missing, or whose prefab has no Destructible, leaves
            // the template null so the next name is tried.
            string[] templateNames = { "Bush01", "Bush01_heath", "Rock_4" };
            foreach (string templateName in templateNames)
            {
                if (templateDestructible != null)
                    break;

                GameObject template = Brivovel.Core.Runtime.RuntimeRegistry.Prefabs.Find(templateName);
                if (template != null)
                    templateDestructible = template.GetComponent<Destructible>();
            }

            string[] webNames =
            {
                "web_vertical_bal",
                "web_horizontal_bal",
                "web_tunnel_bal",
                "vertical_web",
                "horizontal_web"
            };

            for (int i = 0; i < webNames.Length; i++)
            {
                GameObject web = Brivovel.Core.Runtime.RuntimeRegistry.Prefabs.Find(webNames[i]);
                if (web == null)
                {
                    continue;
                }

                // Template fields are copied only onto a newly added Destructible; an existing one
                // keeps its own effects and type.
                Destructible destructible = web.GetComponent<Destructible>();
                if (destructible == null)
                {
                    destructible = web.AddComponent<Destructible>();
                    if (templateDestructible != null)
                    {
                        destructible.m_autoCreateFragments = templateDestructible.m_autoCreateFragments;
                        destructible.m_damages = templateDestructible.m_damages;
                        destructible.m_destroyed = templateDestructible.m_destroyed;
                        destructible.m_destroyNoise = templateDestructible.m_destroyNoise;
                        destructible.m_destructibleType = templateDestructible.m_destructibleType;
                        destructible.m_hitEffect = templateDestructible.m_hitEffect;
                        destructible.m_hitNoise = templateDestructible.m_hitNoise;
                    }
                }

                // Written for every web found, whether its Destructible was added or already
                // there.
                destructible.m_health = 5f;
                destructible.m_minDamageTreshold = 0f;
                destructible.m_minToolTier = 0;

                // The added DropOnDestroyed starts with whatever defaults the component has;
                // fixPDestructable's web case then fills its table.
                DropOnDestroyed drop = web.GetComponent<DropOnDestroyed>();
                if (drop == null)
                    web.AddComponent<DropOnDestroyed>();
            }
        }
        /// <summary>
        /// Looks the name up in the runtime prefab registry; when absent, logs a warning with the
        /// name and returns null.
        /// </summary>
        private GameObject FindItem(List<GameObject> list, string name)
        {
            GameObject item = Brivovel.Core.Runtime.RuntimeRegistry.Prefabs.Find(name);
            if (item != null)
            {
                return item;
            }

            Brivovel.Core.Diagnostics.ModLog.Warning("RalneZo: Item Not Found:" + name);
            return null;
        }

        /// <summary>
        /// Strips every "(Clone)", cuts at the first remaining "(", then trims. Example:
        /// "rock4_coast (1)" has no "(Clone)", the "(" sits at index 12, Substring gives
        /// "rock4_coast " and Trim gives "rock4_coast". A null name throws on Replace.
        /// </summary>
        public string editZnetName(string name)
        {
            name = name.Replace("(Clone)", "");
            int cloneIndex = name.IndexOf("(");
            if (cloneIndex >= 0)
                name = name.Substring(0, cloneIndex);
            return name.Trim();
        }
        /// <summary>
        /// Resolves the item through the cache, then FindItem on a miss. Only found items are
        /// cached, so a missing name is looked up, and warned about, again on every call. When no
        /// item is found the entry is skipped; otherwise DropTableEditor.Add receives it once per
        /// call.
        /// </summary>
        private void AddDrop(List<DropTable.DropData> dropList, string itemName, int min, int max, float weight, bool dontScale = false)
        {
            GameObject item;
            if (!_itemCache.TryGetValue(itemName, out item))
            {
                item = FindItem(items, itemName);
                if (item != null)
                {
                    _itemCache[itemName] = item;
                }
            }
            
            if (item != null)
                DropTableEditor.Add(dropList, item, min, max, weight, dontScale);
        }

        private void AddDropsToList(List<DropTable.DropData> dropList, params (string item, int min, int max, float weight, bool dontScale)[] drops)
        {
            foreach (var data in drops)
            {
                AddDrop(dropList, data.item, data.min, data.max, data.weight, data.dontScale);
            }
        }

        /// <summary>
        /// Writes into m_dropWhenDestroyed.m_drops; callers run InitDropOnDestroyed first when that
        /// list may be missing.
        /// </summary>
        private void AddDropToDropOnDestroyed(TreeLog treeLog, string itemName, int min, int max, float weight, bool dontScale = false)
        {
            AddDrop(treeLog.m_dropWhenDestroyed.m_drops, itemName, min, max, weight, dontScale);
        }

        /// <summary>
        /// Creates the table and list when null, then sets only the bounds; oneOfEach is left as it
        /// was, and existing entries stay.
        /// </summary>
        private void InitDropOnDestroyed(TreeLog treeLog, int dropMin, int dropMax)
        {
            if (treeLog == null) return;
            if (treeLog.m_dropWhenDestroyed == null) treeLog.m_dropWhenDestroyed = new DropTable();
            if (treeLog.m_dropWhenDestroyed.m_drops == null) treeLog.m_dropWhenDestroyed.m_drops = new List<DropTable.DropData>();
            treeLog.m_dropWhenDestroyed.m_dropMin = dropMin;
            treeLog.m_dropWhenDestroyed.m_dropMax = dropMax;
        }

        /// <summary>
        /// Same as the TreeLog overload for m_dropItems: creates what is missing, sets the bounds,
        /// returns quietly on null, and leaves oneOfEach alone.
        /// </summary>
        private void InitDropOnDestroyed(MineRock minerock, int dropMin, int dropMax)
        {
            if (minerock == null) return;
            if (minerock.m_dropItems == null) minerock.m_dropItems = new DropTable();
            if (minerock.m_dropItems.m_drops == null) minerock.m_dropItems.m_drops = new List<DropTable.DropData>();
            minerock.m_dropItems.m_dropMin = dropMin;
            minerock.m_dropItems.m_dropMax = dropMax;
        }

        /// <summary>
        /// Both MineRock adders append to m_dropItems.m_drops, the list the matching Init overload
        /// makes sure exists.
        /// </summary>
        private void AddDropToDropOnDestroyed(MineRock5 rock, string itemName, int min, int max, float weight, bool dontScale = false)
        {
            AddDrop(rock.m_dropItems.m_drops, itemName, min, max, weight, dontScale);
        }

        private void AddDropToDropOnDestroyed(MineRock rock, string itemName, int min, int max, float weight, bool dontScale = false)
        {
            AddDrop(rock.m_dropItems.m_drops, itemName, min, max, weight, dontScale);
        }

        /// <summary>
        /// Logs and creates a missing table or entry list, then forces oneOfEach to true and sets
        /// the bounds. It never clears m_drops or touches m_dropChance.
        /// </summary>
        private void InitDropOnDestroyed(MineRock5 rock, int dropMin, int dropMax)
        {
            if (rock == null)
            {
                Brivovel.Core.Diagnostics.ModLog.Warning("RalneZo: MineRock5 is null");
                return;
            }

            if (rock.m_dropItems == null)
            {
                Brivovel.Core.Diagnostics.ModLog.Warning("RalneZo: MineRock5.m_dropItems was null on " + (rock.gameObject != null ? rock.gameObject.name : "<unknown>"));
                rock.m_dropItems = new DropTable();
            }

            if (rock.m_dropItems.m_drops == null)
            {
                Brivovel.Core.Diagnostics.ModLog.Warning("RalneZo: MineRock5.m_dropItems.m_drops was null on " + (rock.gameObject != null ? rock.gameObject.name : "<unknown>"));
                rock.m_dropItems.m_drops = new List<DropTable.DropData>();
            }

            rock.m_dropItems.m_oneOfEach = true;
            rock.m_dropItems.m_dropMin = dropMin;
            rock.m_dropItems.m_dropMax = dropMax;
        }


        private void AddGemDrops(MineRock5 minerock5)
        {
            AddDropToDropOnDestroyed(minerock5, "Amethyst_bal", 0, 1, 0.01f);
            AddDropToDropOnDestroyed(minerock5, "Sapphire_bal", 0, 1, 0.02f);
            AddDropToDropOnDestroyed(minerock5, "Emerald_bal", 0, 1, 0.03f);
            AddDropToDropOnDestroyed(minerock5, "Opal_bal", 0, 1, 0.04f);
            AddDropToDropOnDestroyed(minerock5, "Onyx_bal", 0, 1, 0.05f);
            AddDropToDropOnDestroyed(minerock5, "Ruby", 0, 1, 0.06f);
        }
        /// <summary>
        /// Writes into m_extraDrops.m_drops, so the extra table must already exist; fixPlant
        /// creates one for the bird nest and worm mound before adding.
        /// </summary>
        private void AddDropToPickable(Pickable pickable, string itemName, int min, int max, float weight, bool dontScale = false)
        {
            AddDrop(pickable.m_extraDrops.m_drops, itemName, min, max, weight, dontScale);
        }
        /// <summary>
        /// Appends to m_dropWhenDestroyed.m_drops; the cases in fixPDestructable call
        /// InitDropOnDestroyed first so the list exists.
        /// </summary>
        private void AddDropToDropOnDestroyed(DropOnDestroyed dropable, string itemName, int min, int max, float weight, bool dontScale = false)
        {
            AddDrop(dropable.m_dropWhenDestroyed.m_drops, itemName, min, max, weight, dontScale);
        }

        /// <summary>
        /// Logs and creates a missing table or list, then sets oneOfEach from the argument, true by
        /// default, and the bounds. Existing entries are kept, so later adds go alongside them.
        /// </summary>
        private void InitDropOnDestroyed(DropOnDestroyed dropable, int dropMin, int dropMax, bool oneOfEach = true)
        {
            if (dropable == null)
            {
                Brivovel.Core.Diagnostics.ModLog.Warning("RalneZo: DropOnDestroyed is null");
                return;
            }

            if (dropable.m_dropWhenDestroyed == null)
            {
                Brivovel.Core.Diagnostics.ModLog.Warning("RalneZo: DropOnDestroyed.m_dropWhenDestroyed was null on " + (dropable.gameObject != null ? dropable.gameObject.name : "<unknown>"));
                dropable.m_dropWhenDestroyed = new DropTable();
            }

            if (dropable.m_dropWhenDestroyed.m_drops == null)
            {
                Brivovel.Core.Diagnostics.ModLog.Warning("RalneZo: DropOnDestroyed.m_dropWhenDestroyed.m_drops was null on " + (dropable.gameObject != null ? dropable.gameObject.name : "<unknown>"));
                dropable.m_dropWhenDestroyed.m_drops = new List<DropTable.DropData>();
            }

            dropable.m_dropWhenDestroyed.m_oneOfEach = oneOfEach;
            dropable.m_dropWhenDestroyed.m_dropMin = dropMin;
            dropable.m_dropWhenDestroyed.m_dropMax = dropMax;
        }

        /// <summary>
        /// Adds seven gem entries with a minimum stack of 0 and weights stepping by 0.01 from 0.01
        /// to 0.07, 0.28 in all; used by the meteorite case in fixPDestructable.
        /// </summary>
        private void AddGemDrops(DropOnDestroyed dropOnDestroyed)
        {
            AddDropToDropOnDestroyed(dropOnDestroyed, "Amethyst_bal", 0, 1, 0.01f);
            AddDropToDropOnDestroyed(dropOnDestroyed, "Sapphire_bal", 0, 1, 0.02f);
            AddDropToDropOnDestroyed(dropOnDestroyed, "Emerald_bal", 0, 1, 0.03f);
            AddDropToDropOnDestroyed(dropOnDestroyed, "Opal_bal", 0, 1, 0.04f);
            AddDropToDropOnDestroyed(dropOnDestroyed, "Onyx_bal", 0, 1, 0.05f);
            AddDropToDropOnDestroyed(dropOnDestroyed, "Ruby", 0, 1, 0.06f);
            AddDropToDropOnDestroyed(dropOnDestroyed, "GemChunks_bal", 0, 1, 0.07f);
        }

        /// <summary>
        /// Appends to m_dropWhenDestroyed.m_drops; fixTreeBase calls InitDropOnDestroyed first in
        /// each case that adds.
        /// </summary>
        private void AddDropToDropOnDestroyed(TreeBase treeBase, string itemName, int min, int max, float weight, bool dontScale = false)
        {
            AddDrop(treeBase.m_dropWhenDestroyed.m_drops, itemName, min, max, weight, dontScale);
        }

        /// <summary>
        /// Logs and creates a missing table or list, forces oneOfEach to true and sets the bounds,
        /// keeping existing entries.
        /// </summary>
        private void InitDropOnDestroyed(TreeBase treeBase, int dropMin, int dropMax)
        {
            if (treeBase == null)
            {
                Brivovel.Core.Diagnostics.ModLog.Warning("RalneZo: TreeBase is null");
                return;
            }

            if (treeBase.m_dropWhenDestroyed == null)
            {
                Brivovel.Core.Diagnostics.ModLog.Warning("RalneZo: TreeBase.m_dropWhenDestroyed was null on " + (treeBase.gameObject != null ? treeBase.gameObject.name : "<unknown>"));
                treeBase.m_dropWhenDestroyed = new DropTable();
            }

            if (treeBase.m_dropWhenDestroyed.m_drops == null)
            {
                Brivovel.Core.Diagnostics.ModLog.Warning("RalneZo: TreeBase.m_dropWhenDestroyed.m_drops was null on " + (treeBase.gameObject != null ? treeBase.gameObject.name : "<unknown>"));
                treeBase.m_dropWhenDestroyed.m_drops = new List<DropTable.DropData>();
            }

            treeBase.m_dropWhenDestroyed.m_oneOfEach = true;
            treeBase.m_dropWhenDestroyed.m_dropMin = dropMin;
            treeBase.m_dropWhenDestroyed.m_dropMax = dropMax;
        }

        /// <summary>
        /// For names in PickableDestroyedDropSync, adds the pickable's picked item to the destroy
        /// table. The item is re-resolved by name in the registry so the entry uses the registered
        /// prefab; a missing picked item or registry entry logs a warning and skips.
        /// </summary>
        private void SyncPickableDestroyedDrop(GameObject prefab, Pickable pickable, DropOnDestroyed destroyed)
        {
            if (prefab == null || pickable == null || destroyed == null)
                return;

            string name = editZnetName(prefab.name);
            if (!PickableDestroyedDropSync.Contains(name))
                return;

            GameObject primaryDrop = pickable.m_itemPrefab;
            if (primaryDrop == null)
            {
                Brivovel.Core.Diagnostics.ModLog.Warning("RalneZo: Pickable/DropOnDestroyed sync skipped; Pickable has no primary item: " + name);
                return;
            }

            GameObject resolvedDrop = Brivovel.Core.Runtime.RuntimeRegistry.Prefabs.Find(primaryDrop.name);
            if (resolvedDrop == null)
            {
                Brivovel.Core.Diagnostics.ModLog.Warning("RalneZo: Pickable/DropOnDestroyed sync skipped; current item prefab not registered: " + name + " -> " + primaryDrop.name);
                return;
            }

            // Resets bounds to exactly 1 and oneOfEach to true; entries already in the list are
            // not removed.
            InitDropOnDestroyed(destroyed, 1, 1, true);
            // Clamped so a zero or negative amount still drops one: m_amount 0 gives 1, m_amount 2
            // gives 2, used as both the minimum and maximum stack with weight 1.
            int amount = System.Math.Max(1, pickable.m_amount);
            DropTableEditor.Add(destroyed.m_dropWhenDestroyed.m_drops, resolvedDrop, amount, amount, 1f, false);
        }
        /// <summary>
        /// Maps item names to prefabs found by FindItem; filled by AddDrop and emptied by Prepare.
        /// </summary>
        private readonly Dictionary<string, GameObject> _itemCache = new Dictionary<string, GameObject>();
        /// <summary>
        /// Names whose destroy table is synced to their picked item in ApplySingle. Matching is
        /// ordinal and case-sensitive, against names already stripped by editZnetName.
        /// </summary>
        private static readonly HashSet<string> PickableDestroyedDropSync = new HashSet<string>(StringComparer.Ordinal)
        {
            "IceberryBush_bal",
            "Pickable_AppleTree_bal",
            "Pickable_DandelionFarm_bal",
            "Pickable_Driftwood_bal",
            "Pickable_FloatingBottle_bal",
            "Pickable_FloatingPouch_bal",
            "Pickable_GuckSack_bal",
            "Pickable_MeadowsMeatPile01_bal",
            "Pickable_MeadowsMeatPile02_bal",
            "Pickable_Mushroom_blueFarm_bal",
            "Pickable_Mushroom_blueNew_bal",
            "Pickable_Mushroom_grayFarm_bal",
            "Pickable_Mushroom_Random_bal",
            "Pickable_Mushroom_yellowFarm_bal",
            "Pickable_MushroomFarm_bal",
            "Pickable_Mycelium_bal",
            "Pickable_Nettle_bal",
            "Pickable_Straw_DeepNorth_bal",
            "Pickable_ThistleFarm_bal",
            "BlackberryBush_bal1",
            "Pickable_Mushroom_Icecap_bal",
            "Pickable_Mushroom_Inkcap_bal",
            "Pickable_Mushroom_Random_Farm_bal",
            "Pickable_RottenVegetable_bal",
            "Pickable_waterlily_bal"
        };
    }
}
