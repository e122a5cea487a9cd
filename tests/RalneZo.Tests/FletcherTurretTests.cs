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
            db.m_items.Add(bolt);
            db.UpdateRegisters();
            GameObject ballista = new GameObject("piece_early_ballista_bal");
            new GameObject("FletcherBoltVisual").transform.SetParent(ballista.transform);
            Turret turret = ballista.AddComponent<Turret>();
            try
            {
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
    }
}
