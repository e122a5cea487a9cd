/*
 * Checks that the local player's spawn puts a runtime-registered bronze pickaxe back to tool tier
 * 3. The test first lowers the tier to 1, so the assertion can only pass if the spawn step writes
 * the tier again.
 */
using Brivovel.Core.Runtime;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class CraftingPickaxeTests
    {
        [Fact]
        public void SpawnRestoresADriftedPickaxeTier()
        {
            Assert.NotNull(Host.Instance.Console);
            GameObject pickaxe = new GameObject("PickaxeBronze");
            ItemDrop drop = pickaxe.AddComponent<ItemDrop>();
            RuntimeRegistry.Prefabs.Register(pickaxe);
            try
            {
                drop.m_itemData.m_shared.m_toolTier = 1;

                Player.m_localPlayer.OnSpawned(false);

                Assert.Equal(3, drop.m_itemData.m_shared.m_toolTier);
            }
            finally
            {
                // The prefab is destroyed even when the assertion fails, so the drifted test
                // object does not linger for later tests.
                Object.Destroy(pickaxe);
            }
        }
    }
}
