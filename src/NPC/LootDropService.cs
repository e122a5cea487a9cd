/*
 * Caps how many drop entries a non-boss creature yields, unless the Loot feature is off or a
 * plugin with the ID checked here is loaded. The cap is 2 plus the creature's level, plus 1 for
 * names in EliteMonsters and 2 for names in BigMonsters, so GoblinCheftain_bal, which is in both
 * sets, gets 3 more. When there are more entries than the cap, a random subset of that size
 * replaces the list.
 */
using System.Collections.Generic;
using BepInEx.Bootstrap;
using UnityEngine;
using Brivovel.Core.Configuration;
using Brivovel.Locations;

namespace Brivovel.NPC
{
    internal static class LootDropService
    {
        private static readonly HashSet<string> BigMonsters = new HashSet<string>(System.StringComparer.Ordinal) { "Serpent", "Troll", "Morgen", "BonemawSerpent", "TrollOutcast_bal", "TrollBrute_bal", "Abomination", "AshlandsGolem_bal", "StoneGolem", "TrollUndead_bal", "TrollAshlands", "FallenValkyrie", "Gjall", "GoblinBruteBros", "Skeleton_Hildir", "GoblinShaman_Hildir", "Fenring_Cultist_Hildir", "GoblinCheftain_bal", "Bjorn", "Unbjorn", "PolarBear_bal" };
        private static readonly HashSet<string> EliteMonsters = new HashSet<string>(System.StringComparer.Ordinal) { "Shark_bal", "DraugrElite", "CorpseCollector_bal", "Bear_bal", "Stormdrake_bal", "Fenring_Brute_bal", "Frostbjorn_bal", "Lox", "GoblinBrute", "Skeleton_Hildir_nochest", "GoblinBruteBros_nochest", "GoblinShaman_Hildir_nochest", "GoblinBrute_Hildir", "Fenring_Cultist_Hildir_nochest", "FrostbjornBrown_bal", "Greydwarf_Crusher_bal", "GreylingElite_bal", "LeechPrimal_bal", "NeckBrute_bal", "Moth_bal", "Goleming_bal", "FrostDrake_bal", "Wyvern_bal", "GoblinCheftain_bal" };

        internal static void LimitDrops(CharacterDrop characterDrop, ref List<KeyValuePair<GameObject, int>> drops)
        {
            if (Chainloader.PluginInfos.ContainsKey("brivovel.beldevio.BrivovelMonsterMayhem")) return;
            if (!FeatureGate.Enabled(RuntimeFeature.Loot) || characterDrop == null || drops == null) return;
            var character = characterDrop.GetComponent<Character>();
            if (character == null || character.IsBoss()) return;
            // Example: a level 2 Lox, which is elite, gets at most 2 + 2 + 1 = 5 entries.
            var limit = 2 + character.m_level;
            // The sets are matched against the name that editZnetName returns, not the raw object
            // name.
            var name = WorldGenRuntimeService.editZnetName(characterDrop.name);
            if (EliteMonsters.Contains(name)) limit += 1;
            if (BigMonsters.Contains(name)) limit += 2;
            drops = GetLimitedDrops(drops, limit);
        }

        private static List<KeyValuePair<GameObject, int>> GetLimitedDrops(List<KeyValuePair<GameObject, int>> drops, int limit)
        {
            if (drops.Count <= limit) return drops;
            var pool = new List<KeyValuePair<GameObject, int>>(drops);
            var result = new List<KeyValuePair<GameObject, int>>(limit);
            // A partial Fisher-Yates shuffle: each step swaps a random entry not yet chosen into
            // position index, so limit distinct entries are picked without repeats and the
            // caller's list keeps its order. The integer Random.Range excludes its upper bound, so
            // swapIndex stays inside pool. Example: 6 entries and a cap of 4 keep 4 of the 6, in
            // random order.
            for (var index = 0; index < limit; index++)
            {
                var swapIndex = Random.Range(index, pool.Count);
                var selected = pool[swapIndex];
                pool[swapIndex] = pool[index];
                pool[index] = selected;
                result.Add(selected);
            }
            return result;
        }
    }
}
