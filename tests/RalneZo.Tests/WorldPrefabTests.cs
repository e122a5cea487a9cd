/*
 * Tests prefab edits by running game or mod methods on bare objects. The cases are drop counts
 * from CharacterDrop.GenerateDropList, the Leviathan leave delay set by WorldPrefabEditService,
 * and the wild bee nest drop swapped by SpecialObjectService. The Leviathan edit gets a null
 * prefab index. The nest edit gets a PrefabRuntimeIndex built from only its three objects.
 */
using System.Collections.Generic;
using Brivovel.Core.Runtime;
using Brivovel.Misc;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class WorldPrefabTests
    {
        [Theory]
        [InlineData("Greyling", 1, false, 3)]
        [InlineData("Troll", 1, false, 5)]
        [InlineData("GoblinCheftain_bal", 2, false, 7)]
        [InlineData("Eikthyr", 1, true, 12)]
        public void MonsterDropsAreCappedByLevelAndSize(string monster, int level, bool boss, int expected)
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject creature = new GameObject(monster + "(Clone)");
            GameObject loot = new GameObject("Loot");
            try
            {
                Character character = creature.AddComponent<Character>();
                character.m_level = level;
                character.m_boss = boss;
                CharacterDrop drops = creature.AddComponent<CharacterDrop>();
                // Twelve drops are offered, at least as many as any expected count, so the count
                // returned is the cap. Greyling gets 3, Troll 5, a level-2 GoblinCheftain_bal 7,
                // and boss Eikthyr 12, which is all of them.
                for (int i = 0; i < 12; i++)
                    drops.m_drops.Add(new CharacterDrop.Drop { m_prefab = loot });

                List<KeyValuePair<GameObject, int>> dropped = drops.GenerateDropList();

                Assert.Equal(expected, dropped.Count);
            }
            finally
            {
                Object.DestroyImmediate(creature);
                Object.DestroyImmediate(loot);
            }
        }

        [Theory]
        [InlineData("Leviathan", 25f)]
        [InlineData("LeviathanLava", 40f)]
        public void LeviathanLeaveDelayIsSetPerVariant(string name, float delay)
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject prefab = new GameObject(name);
            try
            {
                Leviathan leviathan = prefab.AddComponent<Leviathan>();

                // A null index is passed, so the delay of 25 or 40 must come from the prefab
                // itself, whose name is the only difference between the two cases.
                WorldPrefabEditService.ApplySingle(new PrefabEditContext(prefab, null));

                Assert.Equal(delay, leviathan.m_leaveDelay);
            }
            finally
            {
                Object.DestroyImmediate(prefab);
            }
        }

        [Fact]
        public void WildBeeNestDropsTheModsHoneycombInsteadOfHoney()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject nest = new GameObject("Beehive");
            GameObject honey = new GameObject("Honey");
            GameObject comb = new GameObject("HoneyComb_bal");
            comb.AddComponent<ItemDrop>();
            List<GameObject> prefabs = new List<GameObject> { nest, honey, comb };
            try
            {
                DropOnDestroyed drop = nest.AddComponent<DropOnDestroyed>();
                drop.m_dropWhenDestroyed.m_drops.Add(new DropTable.DropData { m_item = honey });
                // The index holds only nest, honey and comb, so HoneyComb_bal can only be resolved
                // from it.
                PrefabRuntimeIndex index = new PrefabRuntimeIndex();
                index.Rebuild(prefabs);

                SpecialObjectService.ApplySingle(new PrefabEditContext(nest, index));

                Assert.Same(comb, drop.m_dropWhenDestroyed.m_drops[0].m_item);
            }
            finally
            {
                foreach (GameObject prefab in prefabs)
                    Object.DestroyImmediate(prefab);
            }
        }
    }
}
