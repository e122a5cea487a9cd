/*
 * Adds loot entries to container prefabs whose names appear in a fixed list, and gives three of
 * them a fully rebuilt small loot table. Prepare must be called with the prefab list before
 * ApplySingle, because it resets the per-list tracking and fills RuntimeRegistry.Prefabs, which
 * every item lookup reads. ApplySingle then runs once per prefab. It first adds a gold staff
 * entry, copied from a mold entry, to any container table that has one. On an exact name match it
 * hands the prefab to EditChest, which appends weighted drops through addToChest. Item names that
 * do not resolve are recorded and skipped, and a prefab with no Container is logged once by name.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Misc
{
    public class TreasureChestBuilder
    {
        /// <summary>
        /// Exact prefab names, compared with ordinal equality in ApplySingle. The last six are
        /// handled in two ways: three by the special branches at the top of EditChest, and three by
        /// the shared wreck case in its switch.
        /// </summary>
        private readonly string[] chestNames =
        {
            "TreasureChest_ashland_stone", "TreasureChest_Ashlands", "TreasureChest_blackforest",
            "TreasureChest_charredfortress", "TreasureChest_dvergr_loose_stone",
            "TreasureChest_dvergrtower", "TreasureChest_dvergrtown", "TreasureChest_fCrypt",
            "TreasureChest_forestcrypt", "TreasureChest_heath", "TreasureChest_heath_hildir",
            "TreasureChest_meadows", "TreasureChest_meadows_buried", "TreasureChest_mountaincave",
            "TreasureChest_mountains", "TreasureChest_plains_stone", "TreasureChest_sunkencrypt",
            "TreasureChest_swamp", "TreasureChest_trollcave",
            "StubbeHiddenCache_bal", "AbandonedSatchel_bal", "RottenSupplyCrate_bal",
            "FloatingDebris_bal", "LeviathanBone_bal", "LeviathanWreck_bal"
        };
        /// <summary>
        /// Names already warned about for lacking a Container, so each name is logged at most once
        /// per source list. The set is keyed by name, not instance, so two prefabs with the same
        /// name share one warning.
        /// </summary>
        private readonly HashSet<string> missingContainerWarnings = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Instance IDs of prefabs EditChest has already processed. Every edit appends to an
        /// existing drop list, so a second pass over the same prefab would duplicate each entry;
        /// this set keeps EditChest to one run per prefab until Prepare sees a new list.
        /// </summary>
        private readonly HashSet<int> _configuredChestIds = new HashSet<int>();
        /// <summary>
        /// The list Prepare last received, compared by reference only: a different list object
        /// resets both sets above, even if its contents are the same.
        /// </summary>
        private List<GameObject> _configuredSource;

        internal void Prepare(List<GameObject> gameObjects)
        {
            if (gameObjects == null) return;
            // A new list means a new prefab set, so earlier edit records and warnings are dropped.
            // Passing the same list again keeps them, which stops a repeated run from editing
            // chests a second time.
            if (!ReferenceEquals(_configuredSource, gameObjects)) { _configuredSource = gameObjects; _configuredChestIds.Clear(); missingContainerWarnings.Clear(); }
            // The registry is rebuilt only when it holds nothing; if it already has entries, this
            // list is not added to it.
            if (RuntimeRegistry.Prefabs.Count == 0) RuntimeRegistry.Prefabs.Rebuild(gameObjects);
        }

        /// <summary>
        /// The mold step runs on every prefab, chest or not, because a mold entry can sit in any
        /// container's table. Only a name found in chestNames goes on to EditChest, and the scan
        /// stops at the first match.
        /// </summary>
        internal void ApplySingle(PrefabEditContext context)
        {
            if (context == null || context.Prefab == null) return;
            TryAddStaffMoldToExistingMoldTable(context.Prefab);
            for (int i = 0; i < chestNames.Length; i++)
            {
                // A name that differs in case or carries any suffix does not match and is left
                // unedited.
                if (context.Name != chestNames[i]) continue;
                EditChest(context.Prefab);
                return;
            }
        }

        /// <summary>
        /// Appends five gem entries with weights rising from 0.01 to 0.05. These weights are
        /// relative to every other entry in the same table, so in a table whose weights total 10,
        /// Amethyst wins about one pick in a thousand.
        /// </summary>
        private void addGems(GameObject chest)
        {
            addToChest(chest, "Amethyst_bal", 1, 1, 0.01f);
            addToChest(chest, "Sapphire_bal", 1, 1, 0.02f);
            addToChest(chest, "Emerald_bal", 1, 1, 0.03f);
            addToChest(chest, "Opal_bal", 1, 1, 0.04f);
            addToChest(chest, "Onyx_bal", 1, 1, 0.05f);
        }

        /// <summary>
        /// The three one-shot names get a rebuilt table and return before anything else. Every
        /// other listed chest keeps its existing drops and has new entries appended. The switch
        /// reads the GameObject's own name, not the context name that ApplySingle matched on.
        /// </summary>
        private void EditChest(GameObject chest)
        {
            // Add returns false for an instance ID seen before, which stops a repeat call from
            // appending the same entries twice.
            if (chest == null || !_configuredChestIds.Add(chest.GetInstanceID())) return;
            if (chest.name == "AbandonedSatchel_bal") { ConfigureOneShotFind(chest, 1, 1); return; }
            if (chest.name == "RottenSupplyCrate_bal") { ConfigureOneShotFind(chest, 4, 4); return; }
            if (chest.name == "StubbeHiddenCache_bal") { ConfigureHiddenStumpCache(chest); return; }
            // Added before the switch so it lands in every case below; the one-shot containers
            // returned above never receive it.
            addToChest(chest, "RustyBrokenSword_bal", 1, 1, 0.5f);

            // Where editDropAmount is called, it sets how many stacks the chest rolls across its
            // original and appended entries together; for example, 3 and 5 give three to five
            // picks. Cases that skip it keep the prefab's own range.
            switch (chest.name)
            {
                // The three wreck names share one salvage table. Together with the entry added
                // before the switch, these tables hold two RustyBrokenSword_bal entries, at 0.5
                // and 0.1.
                case "LeviathanWreck_bal":
                case "LeviathanBone_bal":
                case "FloatingDebris_bal":
                    editDropAmount(chest, 3, 5);
                    addToChest(chest, "RustedScrap_bal", 1, 1, 0.2f);
                    addToChest(chest, "Peningar_bal", 2, 6, 0.33f);
                    addToChest(chest, "Coins", 2, 6, 0.33f);
                    addToChest(chest, "Amber", 1, 1, 0.2f);
                    addToChest(chest, "AmberPearl", 1, 1, 0.2f);
                    addToChest(chest, "Ruby", 1, 1, 0.2f);
                    addToChest(chest, "SilverNecklace", 1, 1, 0.2f);
                    addToChest(chest, "BasicSeed_bal", 1, 3, 0.2f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.5f);
                    addToChest(chest, "RottenVegetable_bal", 1, 1, 0.5f);
                    addToChest(chest, "BoneFragments", 2, 3, 0.6f);
                    addToChest(chest, "Wood", 2, 4, 1f);
                    addToChest(chest, "LeatherScraps", 2, 3, 0.8f);
                    addToChest(chest, "FineWood", 2, 4, 0.9f);
                    addToChest(chest, "Straw_bal", 3, 5, 1f);
                    addToChest(chest, "DyeKit_bal", 1, 1, 0.1f);
                    addToChest(chest, "NumbMeal_bal", 1, 1, 0.3f);
                    addToChest(chest, "FishingBait", 5, 10, 0.7f);
                    addToChest(chest, "Moss_bal", 3, 5, 0.7f);
                    addToChest(chest, "Oil_bal", 1, 1, 0.2f);
                    addToChest(chest, "RustyBrokenSword_bal", 1, 1, 0.1f);
                    addToChest(chest, "SeaPearl_bal", 1, 1, 0.2f);
                    addToChest(chest, "SpiceSet_bal", 1, 1, 0.1f);
                    break;
                // Both ashland chests gain only a low-weight corrupted eitr entry and keep their
                // original stack counts.
                case "TreasureChest_ashland_stone":
                    addToChest(chest, "CorruptedEitr_bal", 2, 5, 0.1f);
                    break;
                case "TreasureChest_Ashlands":
                    addToChest(chest, "CorruptedEitr_bal", 2, 5, 0.1f);
                    break;
                case "TreasureChest_blackforest":
                    editDropAmount(chest, 3, 5);
                    addGems(chest);
                    addToChest(chest, "RustedScrap_bal", 1, 2, 0.1f);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "StrawSeeds_bal", 1, 3, 0.2f);
                    addToChest(chest, "AppleSeeds_bal", 1, 3, 0.2f);
                    addToChest(chest, "NumbMeal_bal", 1, 1, 0.1f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.1f);
                    addToChest(chest, "CrowEgg_bal", 1, 1, 0.1f);
                    break;
                case "TreasureChest_charredfortress":
                    addToChest(chest, "FlametalScrap_bal", 4, 8, 0.1f);
                    addToChest(chest, "SurtrAmulet_bal", 1, 1, 0.1f);
                    break;
                // Rolls fewer stacks (2 to 3) than the other dvergr chests, and is the only table
                // given MythicEye_bal, at weight 0.005.
                case "TreasureChest_dvergr_loose_stone":
                    editDropAmount(chest, 2, 3);
                    addGems(chest);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "SilverPouch_bal", 1, 1, 0.01f);
                    addToChest(chest, "ErythiumOre_bal", 1, 1, 0.1f);
                    addToChest(chest, "MythicEye_bal", 1, 1, 0.005f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.1f);
                    addToChest(chest, "MedPack_bal", 1, 2, 0.1f);
                    addToChest(chest, "RustedScrap_bal", 2, 3, 0.1f);
                    break;
                // The dvergrtower and dvergrtown cases append identical entries.
                case "TreasureChest_dvergrtower":
                    editDropAmount(chest, 3, 5);
                    addGems(chest);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "SilverPouch_bal", 1, 1, 0.01f);
                    addToChest(chest, "ErythiumOre_bal", 1, 1, 0.1f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.1f);
                    addToChest(chest, "MedPack_bal", 1, 2, 0.1f);
                    addToChest(chest, "RustedScrap_bal", 2, 3, 0.1f);
                    break;
                case "TreasureChest_dvergrtown":
                    editDropAmount(chest, 3, 5);
                    addGems(chest);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "SilverPouch_bal", 1, 1, 0.01f);
                    addToChest(chest, "ErythiumOre_bal", 1, 1, 0.1f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.1f);
                    addToChest(chest, "MedPack_bal", 1, 2, 0.1f);
                    addToChest(chest, "RustedScrap_bal", 2, 3, 0.1f);
                    break;
                // The fCrypt and forestcrypt cases append identical entries.
                case "TreasureChest_fCrypt":
                    editDropAmount(chest, 3, 5);
                    addGems(chest);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "AppleSeeds_bal", 1, 3, 0.2f);
                    addToChest(chest, "NumbMeal_bal", 1, 1, 0.1f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.1f);
                    addToChest(chest, "RustedScrap_bal", 1, 2, 0.1f);
                    break;
                case "TreasureChest_forestcrypt":
                    editDropAmount(chest, 3, 5);
                    addGems(chest);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "AppleSeeds_bal", 1, 3, 0.2f);
                    addToChest(chest, "NumbMeal_bal", 1, 1, 0.1f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.1f);
                    addToChest(chest, "RustedScrap_bal", 1, 2, 0.1f);
                    break;
                case "TreasureChest_heath":
                    editDropAmount(chest, 3, 4);
                    addGems(chest);
                    addToChest(chest, "SilverScrap_bal", 1, 2, 0.1f);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "SilverPouch_bal", 1, 1, 0.01f);
                    addToChest(chest, "AppleSeeds_bal", 1, 3, 0.2f);
                    addToChest(chest, "GarlicSeeds_bal", 1, 3, 0.2f);
                    addToChest(chest, "NumbMeal_bal", 1, 1, 0.1f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.1f);
                    addToChest(chest, "MedPack_bal", 1, 1, 0.1f);
                    addToChest(chest, "RustedScrap_bal", 2, 3, 0.1f);
                    break;
                // Unlike TreasureChest_heath, this table adds corrupted eitr and rotten
                // vegetables, leaves out apple seeds, and rolls 4 to 7 stacks.
                case "TreasureChest_heath_hildir":
                    editDropAmount(chest, 4, 7);
                    addGems(chest);
                    addToChest(chest, "SilverScrap_bal", 1, 2, 0.1f);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "CorruptedEitr_bal", 1, 3, 0.1f);
                    addToChest(chest, "SilverPouch_bal", 1, 1, 0.01f);
                    addToChest(chest, "GarlicSeeds_bal", 1, 3, 0.2f);
                    addToChest(chest, "NumbMeal_bal", 1, 1, 0.1f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.1f);
                    addToChest(chest, "MedPack_bal", 1, 1, 0.1f);
                    addToChest(chest, "RustedScrap_bal", 2, 3, 0.1f);
                    addToChest(chest, "RottenVegetable_bal", 1, 1, 0.2f);
                    break;
                // The meadows chests keep their original stack counts, since editDropAmount is not
                // called for them.
                case "TreasureChest_meadows":
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "NumbMeal_bal", 1, 1, 0.1f);
                    addToChest(chest, "RustedScrap_bal", 1, 1, 0.1f);
                    addToChest(chest, "RottenVegetable_bal", 1, 1, 0.2f);
                    break;
                case "TreasureChest_meadows_buried":
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "NumbMeal_bal", 1, 1, 0.1f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.3f);
                    addToChest(chest, "RustedScrap_bal", 1, 1, 0.1f);
                    addToChest(chest, "RottenVegetable_bal", 1, 1, 0.2f);
                    break;
                case "TreasureChest_mountaincave":
                    editDropAmount(chest, 3, 5);
                    addGems(chest);
                    addToChest(chest, "SilverScrap_bal", 1, 2, 0.1f);
                    addToChest(chest, "IronScrap", 1, 2, 0.1f);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "SilverPouch_bal", 1, 1, 0.01f);
                    addToChest(chest, "CorruptedEitr_bal", 1, 2, 0.1f);
                    addToChest(chest, "CabbageSeeds_bal", 1, 1, 0.01f);
                    addToChest(chest, "NumbMeal_bal", 1, 2, 0.1f);
                    addToChest(chest, "RottenMeat", 1, 2, 0.3f);
                    addToChest(chest, "RottenVegetable_bal", 1, 2, 0.2f);
                    addToChest(chest, "MedPack_bal", 1, 1, 0.1f);
                    addToChest(chest, "RustedScrap_bal", 1, 2, 0.1f);
                    break;
                case "TreasureChest_mountains":
                    editDropAmount(chest, 3, 5);
                    addGems(chest);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "ArrowBronze", 5, 10, 0.33f);
                    addToChest(chest, "ArrowIron", 5, 10, 0.33f);
                    addToChest(chest, "SilverPouch_bal", 1, 1, 0.01f);
                    addToChest(chest, "NumbMeal_bal", 1, 1, 0.1f);
                    addToChest(chest, "CabbageSeeds_bal", 1, 1, 0.01f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.3f);
                    addToChest(chest, "RottenVegetable_bal", 1, 2, 0.2f);
                    addToChest(chest, "MedPack_bal", 1, 1, 0.1f);
                    addToChest(chest, "RustedScrap_bal", 1, 2, 0.1f);
                    break;
                case "TreasureChest_plains_stone":
                    editDropAmount(chest, 3, 5);
                    addGems(chest);
                    addToChest(chest, "SilverScrap_bal", 1, 2, 0.1f);
                    addToChest(chest, "IronScrap", 1, 2, 0.1f);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "ArrowIron", 5, 10, 0.33f);
                    addToChest(chest, "SilverPouch_bal", 1, 1, 0.01f);
                    addToChest(chest, "CabbageSeeds_bal", 1, 1, 0.01f);
                    addToChest(chest, "GarlicSeeds_bal", 1, 3, 0.2f);
                    addToChest(chest, "NumbMeal_bal", 1, 1, 0.1f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.3f);
                    addToChest(chest, "MedPack_bal", 1, 1, 0.1f);
                    addToChest(chest, "RustedScrap_bal", 1, 2, 0.1f);
                    break;
                // Rolls 5 to 8 stacks, the highest range set here, and weights silver scrap at 0.5
                // where every other chest uses 0.1.
                case "TreasureChest_sunkencrypt":
                    editDropAmount(chest, 5, 8);
                    addGems(chest);
                    addToChest(chest, "SilverScrap_bal", 1, 2, 0.5f);
                    addToChest(chest, "IronScrap", 1, 2, 0.1f);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "ArrowBronze", 5, 10, 0.33f);
                    addToChest(chest, "SilverPouch_bal", 1, 1, 0.01f);
                    addToChest(chest, "NumbMeal_bal", 1, 1, 0.1f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.3f);
                    addToChest(chest, "RottenVegetable_bal", 1, 2, 0.2f);
                    addToChest(chest, "MedPack_bal", 1, 1, 0.1f);
                    addToChest(chest, "RustedScrap_bal", 1, 2, 0.1f);
                    addToChest(chest, "SwampTreeSeeds_bal", 1, 3, 0.1f);
                    break;
                case "TreasureChest_swamp":
                    editDropAmount(chest, 3, 4);
                    addGems(chest);
                    addToChest(chest, "RustedScrap_bal", 1, 2, 0.1f);
                    addToChest(chest, "SilverScrap_bal", 1, 2, 0.1f);
                    addToChest(chest, "IronScrap", 1, 2, 0.1f);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.33f);
                    addToChest(chest, "ArrowBronze", 5, 10, 0.33f);
                    addToChest(chest, "SilverPouch_bal", 1, 1, 0.01f);
                    addToChest(chest, "NumbMeal_bal", 1, 1, 0.1f);
                    addToChest(chest, "RottenMeat", 1, 1, 0.3f);
                    addToChest(chest, "MedPack_bal", 1, 1, 0.1f);
                    addToChest(chest, "SwampTreeSeeds_bal", 1, 3, 0.1f);
                    addToChest(chest, "RottenVegetable_bal", 1, 2, 0.2f);
                    break;
                // Uses higher weights than any other chest here for coins (0.44) and the silver
                // pouch (0.1).
                case "TreasureChest_trollcave":
                    editDropAmount(chest, 4, 6);
                    addGems(chest);
                    addToChest(chest, "Peningar_bal", 10, 20, 0.44f);
                    addToChest(chest, "ArrowBronze", 5, 10, 0.33f);
                    addToChest(chest, "SilverPouch_bal", 1, 1, 0.1f);
                    addToChest(chest, "NumbMeal_bal", 1, 2, 0.22f);
                    addToChest(chest, "RottenMeat", 1, 2, 0.3f);
                    addToChest(chest, "RustedScrap_bal", 1, 2, 0.1f);
                    addToChest(chest, "RottenVegetable_bal", 1, 2, 0.2f);
                    break;
            }
        }

        /// <summary>
        /// Turns the container into a one-row public box and replaces its default loot outright,
        /// discarding the prefab's own drop table. dropMin 1 with dropChance 1 gives at least one
        /// stack, and oneOfEach stops the same entry from being picked twice. As a result, the
        /// satchel (width 1, maxStacks 1) yields exactly one stack and the crate (4, 4) yields one
        /// to four distinct stacks in a four-slot row.
        /// </summary>
        private void ConfigureOneShotFind(GameObject chest, int width, int maxStacks)
        {
            var container = GetContainer(chest);
            if (container == null) return;
            container.m_width = width;
            container.m_height = 1;
            container.m_privacy = Container.PrivacySetting.Public;
            // Guard-stone checks are turned off, and the container is flagged to destroy itself
            // once empty, which makes it a one-time find.
            container.m_checkGuardStone = false;
            container.m_autoDestroyEmpty = true;
            container.m_defaultItems = new DropTable
            {
                m_dropMin = 1,
                m_dropMax = maxStacks,
                m_dropChance = 1f,
                m_oneOfEach = true,
                m_drops = new List<DropTable.DropData>()
            };
            // Weights are relative within this new table. The satchel's nine entries total 75, so
            // Coins (16) is picked about 21% of the time and AmberPearl (0.5) under 1%.
            if (chest.name == "AbandonedSatchel_bal")
            {
                addToChest(chest, "Coins", 4, 12, 16f);
                addToChest(chest, "Resin", 3, 6, 14f);
                addToChest(chest, "Feathers", 3, 6, 12f);
                addToChest(chest, "Flint", 3, 6, 10f);
                addToChest(chest, "LeatherScraps", 3, 5, 10f);
                addToChest(chest, "CarrotSeeds", 3, 5, 5f);
                addToChest(chest, "Dandelion", 3, 5, 6f);
                addToChest(chest, "Amber", 1, 1, 1.5f);
                addToChest(chest, "AmberPearl", 1, 1, 0.5f);
                return;
            }
            // The crate's eleven entries total 100.8, so on the first pick each weight is close to
            // a percentage; Wood at 16, for example, is about 15.9%.
            addToChest(chest, "Wood", 3, 7, 16f);
            addToChest(chest, "Stone", 3, 7, 15f);
            addToChest(chest, "Resin", 3, 6, 13f);
            addToChest(chest, "Flint", 3, 6, 12f);
            addToChest(chest, "LeatherScraps", 3, 6, 10f);
            addToChest(chest, "Feathers", 3, 6, 10f);
            addToChest(chest, "FishingBait", 3, 6, 7f);
            addToChest(chest, "Dandelion", 3, 5, 7f);
            addToChest(chest, "Coins", 4, 12, 7f);
            addToChest(chest, "CarrotSeeds", 3, 5, 3f);
            addToChest(chest, "Amber", 1, 1, 0.8f);
        }

        /// <summary>
        /// Same rebuild as ConfigureOneShotFind, with three differences: a two-slot row, dropMin 0
        /// so the cache can roll nothing, and no auto-destroy, so the container remains after it is
        /// emptied. The eleven entries total 67.4, giving Stone (12) about 18% of a first pick and
        /// Ruby (0.15) about 0.2%.
        /// </summary>
        private void ConfigureHiddenStumpCache(GameObject chest)
        {
            var container = GetContainer(chest);
            if (container == null) return;
            container.m_width = 2;
            container.m_height = 1;
            container.m_privacy = Container.PrivacySetting.Public;
            container.m_checkGuardStone = false;
            container.m_autoDestroyEmpty = false;
            container.m_defaultItems = new DropTable
            {
                m_dropMin = 0,
                m_dropMax = 2,
                m_dropChance = 1f,
                m_oneOfEach = true,
                m_drops = new List<DropTable.DropData>()
            };
            addToChest(chest, "Stone", 3, 5, 12f);
            addToChest(chest, "Wood", 3, 5, 10f);
            addToChest(chest, "Resin", 3, 5, 10f);
            addToChest(chest, "Flint", 3, 5, 8f);
            addToChest(chest, "Feathers", 3, 5, 8f);
            addToChest(chest, "Dandelion", 3, 5, 6f);
            addToChest(chest, "Coins", 3, 9, 8f);
            addToChest(chest, "CarrotSeeds", 3, 5, 3f);
            addToChest(chest, "Amber", 1, 1, 1.5f);
            addToChest(chest, "AmberPearl", 1, 1, 0.75f);
            addToChest(chest, "Ruby", 1, 1, 0.15f);
        }

        /// <summary>
        /// Works on each Container on the prefab or any child, inactive ones included. For each, it
        /// adds one MoldStaffGold_bal entry cloned from the first drop whose item name contains
        /// "Mold" or "Mould" in any case. Stack range, weight and dontScale are copied, so the
        /// staff is exactly as likely as that mold. Tables that are empty, have no such entry, or
        /// already list the staff are skipped, so a second run on the same prefab adds nothing.
        /// </summary>
        private void TryAddStaffMoldToExistingMoldTable(GameObject root)
        {
            if (root == null) return;
            var containers = root.GetComponentsInChildren<Container>(true);
            if (containers == null || containers.Length == 0) return;
            // Resolved once before the loop. If the registry lacks the staff, no container is
            // touched and nothing is logged here.
            var staff = FindObjectByName("MoldStaffGold_bal");
            if (staff == null) return;
            for (int containerIndex = 0; containerIndex < containers.Length; containerIndex++)
            {
                var container = containers[containerIndex];
                var table = container != null ? container.m_defaultItems : null;
                if (table == null || table.m_drops == null || table.m_drops.Count == 0) continue;
                int moldLikeIndex = -1;
                bool alreadyPresent = false;
                for (int i = 0; i < table.m_drops.Count; i++)
                {
                    var drop = table.m_drops[i];
                    var item = drop.m_item;
                    if (item == null) continue;
                    // The exact-name test comes first, because the staff's own name also contains
                    // "Mold" and would otherwise be taken as the template.
                    if (string.Equals(item.name, "MoldStaffGold_bal", StringComparison.Ordinal)) { alreadyPresent = true; break; }
                    // Only the first match is kept: with drops [Coins, AxeMold, BowMold],
                    // moldLikeIndex ends at 1 and the staff copies AxeMold's values.
                    if (moldLikeIndex < 0 && (item.name.IndexOf("Mold", StringComparison.OrdinalIgnoreCase) >= 0 || item.name.IndexOf("Mould", StringComparison.OrdinalIgnoreCase) >= 0))
                        moldLikeIndex = i;
                }
                if (alreadyPresent || moldLikeIndex < 0) continue;
                var source = table.m_drops[moldLikeIndex];
                var clone = new DropTable.DropData();
                clone.m_item = staff;
                clone.m_stackMin = source.m_stackMin;
                clone.m_stackMax = source.m_stackMax;
                clone.m_weight = source.m_weight;
                clone.m_dontScale = source.m_dontScale;
                table.m_drops.Add(clone);
                ModLog.Debug("Loot", "Added MoldStaffGold_bal to existing Mold/Mould table on " + root.name + ".");
            }
        }

        private GameObject FindObjectByName(string name)
        {
            // A null or empty name returns null without querying the registry. Any other name
            // resolves only if RuntimeRegistry.Prefabs has been filled, which Prepare does when
            // the registry is empty.
            if (string.IsNullOrEmpty(name)) return null;
            return RuntimeRegistry.Prefabs.Find(name);
        }

        /// <summary>
        /// Looks on the root first, then on children including inactive ones, and uses the first
        /// Container found. A missing drop table or drop list is created empty here so every caller
        /// can append without its own null checks. A prefab with no Container is logged once and
        /// yields null, which makes each caller skip it.
        /// </summary>
        private Container GetContainer(GameObject chest)
        {
            if (chest == null) return null;
            Container container = chest.GetComponent<Container>();
            if (container == null) container = chest.GetComponentInChildren<Container>(true);
            if (container == null) { LogMissingContainerOnce(chest); return null; }
            if (container.m_defaultItems == null) container.m_defaultItems = new DropTable();
            if (container.m_defaultItems.m_drops == null) container.m_defaultItems.m_drops = new List<DropTable.DropData>();
            return container;
        }

        private void LogMissingContainerOnce(GameObject chest)
        {
            if (chest == null) return;
            // Chests with an empty name share the "<unnamed>" key, so only the first of them is
            // reported.
            string name = string.IsNullOrEmpty(chest.name) ? "<unnamed>" : chest.name;
            if (missingContainerWarnings.Contains(name)) return;
            missingContainerWarnings.Add(name);
            ModLog.Warning("[RalneZo] Treasure chest has no Container on root or children, skipped: " + name);
        }

        /// <summary>
        /// Sets only the table's stack-count range; entries and weights are untouched, and the
        /// values are stored as given with no check that min is at most max.
        /// </summary>
        private void editDropAmount(GameObject chest, int min, int max)
        {
            Container container = GetContainer(chest);
            if (container == null || container.m_defaultItems == null) return;
            container.m_defaultItems.m_dropMin = min;
            container.m_defaultItems.m_dropMax = max;
        }

        /// <summary>
        /// An unresolved name is recorded under the TreasureChestDrop source on every call, while
        /// the warning is keyed per item name so it appears once. Returning null makes addToChest
        /// skip just that entry.
        /// </summary>
        private GameObject GetItem(string name)
        {
            GameObject item = FindObjectByName(name);
            if (item != null) return item;
            MissingItemFallbackRegistry.Record(name, "TreasureChestDrop");
            ModLog.WarningOnce("treasure-drop-missing:" + name, "[RalneZo] Treasure drop item is unresolved; drop entry skipped: " + name);
            return null;
        }

        /// <summary>
        /// Appends one entry without checking for an existing entry of the same item, so two calls
        /// for one item leave two entries. The defaults give a single item at weight 0.5.
        /// </summary>
        private void addToChest(GameObject chest, string item, int min = 1, int max = 1, float weight = 0.5f)
        {
            Container container = GetContainer(chest);
            if (container == null || container.m_defaultItems == null || container.m_defaultItems.m_drops == null) return;
            GameObject obj = GetItem(item);
            if (obj == null) return;
            container.m_defaultItems.m_drops.Add(createDropData(obj, min, max, weight));
        }

        /// <summary>
        /// m_dontScale is left at its default, unlike the entries cloned in
        /// TryAddStaffMoldToExistingMoldTable, which copy it from their template.
        /// </summary>
        private DropTable.DropData createDropData(GameObject item, int min, int max, float weight)
        {
            return new DropTable.DropData
            {
                m_stackMin = min,
                m_stackMax = max,
                m_weight = weight,
                m_item = item
            };
        }
    }
}
