/*
 * Checks the staging and prefab registration helpers. CloneMe makes a renamed, inactive copy under
 * the plug-in's prefab container. A registration session adds only names the scene lacks.
 * PrefabRuntimeIndex keeps the first prefab of each name and lists names that repeat.
 */
using Brivovel.Core;
using Brivovel.Core.Runtime;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class CoreRuntimeTests
    {
        public CoreRuntimeTests()
        {
            Assert.NotNull(Host.Instance.Console);
        }

        [Fact]
        public void CloneIsStagedUnderTheInactiveContainerWithItsNewName()
        {
            GameObject source = new GameObject("TestSource");
            GameObject clone = Launch.CloneMe(source, "TestClone_bal");
            try
            {
                Assert.Equal("TestClone_bal", clone.name);
                Assert.Same(Launch.PrefabContainer.transform, clone.transform.parent);
                Assert.False(clone.activeInHierarchy);
                // Only the clone is renamed. The source keeps its name.
                Assert.Equal("TestSource", source.name);
            }
            finally
            {
                Object.DestroyImmediate(clone);
                Object.DestroyImmediate(source);
            }
        }

        [Fact]
        public void RegistrationKeepsTheFirstPrefabOfAName()
        {
            GameObject holder = new GameObject("_TestRegistration");
            holder.SetActive(false);
            try
            {
                ZNetScene scene = holder.AddComponent<ZNetScene>();
                GameObject first = new GameObject("TestRock_bal");
                scene.m_prefabs.Add(first);
                PrefabRegistrationService.Session session = PrefabRegistrationService.Begin(scene);

                // The range holds a new TestRock_bal, the scene's own first, a TestTree_bal and a
                // null. Only the tree is new, so 1 is added, the list grows from 1 to 2, and first
                // stays at index 0.
                int added = session.RegisterRange(new[] { new GameObject("TestRock_bal"), first, new GameObject("TestTree_bal"), null }, "Test");

                Assert.Equal(1, added);
                Assert.Equal(2, scene.m_prefabs.Count);
                Assert.Same(first, scene.m_prefabs[0]);
            }
            finally
            {
                Object.DestroyImmediate(holder);
            }
        }

        [Fact]
        public void RuntimeIndexFindsTheFirstOfADuplicateNameAndListsIt()
        {
            PrefabRuntimeIndex index = new PrefabRuntimeIndex();
            GameObject first = new GameObject("TestBush_bal");

            // first appears twice and another object shares its name. Count stays 1, both lookups
            // return first, and the name is listed once among the duplicates.
            index.Rebuild(new[] { first, new GameObject("TestBush_bal"), first });

            Assert.Equal(1, index.Count);
            Assert.Same(first, index.Find("TestBush_bal"));
            // FindHash takes the game's stable hash of the name as its key.
            Assert.Same(first, index.FindHash("TestBush_bal".GetStableHashCode()));
            Assert.Equal(new[] { "TestBush_bal" }, index.DuplicateNames);
        }
    }
}
