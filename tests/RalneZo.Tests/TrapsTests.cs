/*
 * Checks that TrapService adds a TrapComponent to a treasure chest. Once the chest's network
 * record says it holds a visible, untriggered bees trap, its hover text must warn of it, and
 * opening it must mark it triggered, drop the warning and spawn the payload. The payload prefab is
 * registered in ZNetScene, and the local player gets a ZNetView. The finally block undoes every
 * one of these so the host scene is left as it was.
 */
using Brivovel.Core.Runtime;
using Brivovel.Features.Traps;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class TrapsTests
    {
        [Fact]
        public void AVisibleChestTrapWarnsThenFiresOnceWhenOpened()
        {
            // The value is never read; only the access to Host.Instance matters, and it happens
            // before the player and scene are used.
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject payload = new GameObject("bee_aoe");
            payload.AddComponent<ZNetView>();
            // The payload is keyed by the stable hash of its name, the same key removed in
            // finally. Its spawned copies are found later by the name Unity gives instantiated
            // objects, bee_aoe(Clone).
            ZNetScene.instance.m_namedPrefabs["bee_aoe".GetStableHashCode()] = payload;
            GameObject chest = new GameObject("TreasureChest_meadows");
            // The owner checks that the sender owns a networked player nearby; the host's player has no view.
            ZNetView playerView = player.gameObject.AddComponent<ZNetView>();
            try
            {
                chest.transform.position = player.transform.position;
                ZNetView view = chest.AddComponent<ZNetView>();
                Container container = chest.AddComponent<Container>();
                // ApplySingle edits only this chest, and the assertion shows the edit attaches a
                // TrapComponent.
                TrapService.ApplySingle(new PrefabEditContext(chest, RuntimeRegistry.Prefabs));
                Assert.NotNull(chest.GetComponent<TrapComponent>());
                // The trap state lives on the chest's ZDO. Writing it directly puts the chest in a
                // known state: resolved, holding a trap, visible, not yet triggered, and of the
                // bees variant.
                ZDO zdo = view.GetZDO();
                zdo.Set("norlazo_trap_resolved", true);
                zdo.Set("norlazo_trap_has", true);
                zdo.Set("norlazo_trap_visible", true);
                zdo.Set("norlazo_trap_triggered", false);
                zdo.Set("norlazo_trap_variant", "bees");
                Assert.Contains("[Trap detected]", container.GetHoverText());

                // Opening the chest as the local player is what fires the trap; the three checks
                // below confirm it.
                container.Interact(player, false, false);

                Assert.True(zdo.GetBool("norlazo_trap_triggered", false));
                Assert.DoesNotContain("[Trap detected]", container.GetHoverText());
                Assert.NotNull(GameObject.Find("bee_aoe(Clone)"));
            }
            finally
            {
                GameObject spawned;
                // Find returns one match at a time, so the loop destroys clones until none remain.
                // DestroyImmediate is used because a deferred Destroy would leave the object
                // findable in this same frame.
                while ((spawned = GameObject.Find("bee_aoe(Clone)")) != null)
                    Object.DestroyImmediate(spawned);
                ZNetScene.instance.m_namedPrefabs.Remove("bee_aoe".GetStableHashCode());
                Object.DestroyImmediate(payload);
                Object.DestroyImmediate(chest);
                Object.DestroyImmediate(playerView);
            }
        }
    }
}
