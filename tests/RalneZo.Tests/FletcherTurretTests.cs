/*
 * Checks two turret changes. On the early ballista, the arrow entry in the allowed ammunition is
 * removed and BoltIron from the object database takes its place, so FindAmmoItem returns that
 * bolt. A newly placed piece_turret copies the boar trophy target of the registered piece_turret
 * prefab. It also gains a TrophyCrow_bal entry aimed at the registered Crow_bal creature.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class FletcherTurretTests
    {
        [Fact]
        public void EarlyBallistaKeepsOnlyBoltsAndTakesTheNativeOnes()
        {
            Assert.NotNull(Host.Instance.Console);
            ObjectDB db = ObjectDB.instance;
            GameObject arrow = new GameObject("ArrowWood");
            arrow.AddComponent<ItemDrop>();
            GameObject bolt = new GameObject("BoltIron");
            bolt.AddComponent<ItemDrop>();
            // Only the bolt is registered in the database; the arrow exists solely as an
            // allowed-ammo entry.
            db.m_items.Add(bolt);
            db.UpdateRegisters();
            GameObject ballista = new GameObject("piece_early_ballista_bal");
            new GameObject("FletcherBoltVisual").transform.SetParent(ballista.transform);
            Turret turret = ballista.AddComponent<Turret>();
            try
            {
                // The arrow is the only allowed ammunition before the call, and afterwards the
                // list must hold BoltIron alone.
                turret.m_allowedAmmo.Add(new Turret.AmmoType { m_ammo = arrow.GetComponent<ItemDrop>() });

                ItemDrop ammo = turret.FindAmmoItem();

                Assert.Same(bolt.GetComponent<ItemDrop>(), ammo);
                Assert.Equal(new[] { "BoltIron" }, turret.m_allowedAmmo.Select(a => a.m_ammo.name));
            }
            finally
            {
                db.m_items.Remove(bolt);
                db.UpdateRegisters();
                Object.Destroy(ballista);
                Object.Destroy(arrow);
                Object.Destroy(bolt);
            }
        }

        [Fact]
        public void PlacedTurretTakesTheTrophyOfARegisteredCreature()
        {
            Assert.NotNull(Host.Instance.Console);
            ObjectDB db = ObjectDB.instance;
            ZNetScene scene = ZNetScene.instance;
            // Passing typeof(ItemDrop) to the constructor adds the component when the object is
            // made.
            GameObject boarTrophy = new GameObject("TrophyBoar", typeof(ItemDrop));
            GameObject vanilla = new GameObject("piece_turret");
            vanilla.AddComponent<Turret>().m_configTargets.Add(new Turret.TrophyTarget { m_item = boarTrophy.GetComponent<ItemDrop>() });
            GameObject crowTrophy = new GameObject("TrophyCrow_bal", typeof(ItemDrop));
            // Only the crow trophy is typed Trophy. The boar trophy reaches the turret through the
            // vanilla prefab's target list instead.
            crowTrophy.GetComponent<ItemDrop>().m_itemData.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Trophy;
            GameObject crow = new GameObject("Crow_bal", typeof(Character));
            GameObject placed = new GameObject("piece_turret(Clone)");
            db.m_items.Add(crowTrophy);
            db.UpdateRegisters();
            // Both prefabs are keyed by the stable hash of their names, the key that
            // m_namedPrefabs uses.
            scene.m_namedPrefabs["piece_turret".GetStableHashCode()] = vanilla;
            scene.m_namedPrefabs["Crow_bal".GetStableHashCode()] = crow;
            try
            {
                // The database start runs with the crow trophy registered before the Turret
                // component is added, so the new turret's setup can see that trophy.
                db.Awake();
                Turret turret = placed.AddComponent<Turret>();

                // Order matters here: the vanilla boar entry comes first and the added crow entry
                // second. The crow entry targets exactly the crow's Character.
                Assert.Equal(new[] { "TrophyBoar", "TrophyCrow_bal" }, turret.m_configTargets.Select(t => t.m_item.name));
                Assert.Same(crow.GetComponent<Character>(), turret.m_configTargets[1].m_targets.Single());
            }
            finally
            {
                db.m_items.Remove(crowTrophy);
                db.UpdateRegisters();
                scene.m_namedPrefabs.Remove("piece_turret".GetStableHashCode());
                scene.m_namedPrefabs.Remove("Crow_bal".GetStableHashCode());
                foreach (GameObject made in new[] { boarTrophy, vanilla, crowTrophy, crow, placed })
                    Object.Destroy(made);
            }
        }
    }
}
