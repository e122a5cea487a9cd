using Brivovel.Core.Compatibility;
using Brivovel.Core.Lifecycle;
using Brivovel.Features.Forsaken;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class ForsakenPowerTests
    {
        private static string GuardianPower(Player player)
        {
            return (string)AccessTools.Field(typeof(Player), "m_guardianPower").GetValue(player);
        }

        [Fact]
        public void ConsumingACurseArtifactAttunesItsCurse()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            ObjectDB db = ObjectDB.instance;
            string before = GuardianPower(player);
            GameObject prefab = new GameObject("GreydwarfCharm_bal");
            ItemDrop drop = prefab.AddComponent<ItemDrop>();
            drop.m_itemData.m_dropPrefab = prefab;
            db.m_items.Add(prefab);
            db.UpdateRegisters();
            try
            {
                ObjectDbContentService.Reset();
                db.Awake();
                Assert.Equal(ItemDrop.ItemData.ItemType.Consumable, drop.m_itemData.m_shared.m_itemType);
                ItemDrop.ItemData item = drop.m_itemData.Clone();
                player.GetInventory().AddItem(item);

                Assert.True(player.ConsumeItem(player.GetInventory(), item));

                Assert.Equal("CurseOfGreydwarf", ForsakenPowerService.GetCurrentCurse(player));
            }
            finally
            {
                ForsakenPowerService.ClearCurse(player, true);
                player.SetGuardianPower(before ?? string.Empty);
                db.m_items.Remove(prefab);
                db.UpdateRegisters();
                Object.DestroyImmediate(prefab);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ACursePowerStartsOnlyThroughTheGuardianPower(bool activate)
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            string before = GuardianPower(player);
            int active = BrivovelHashCompat.StableHash("GP_CurseGreydwarf_bal");
            try
            {
                player.GetSEMan().AddStatusEffect(CurseStatusFactory.GetPassive("CurseOfGreydwarf"));

                if (activate) player.ActivateGuardianPower();
                else player.GetSEMan().AddStatusEffect(active);

                Assert.Equal(activate, player.GetSEMan().HaveStatusEffect(active));
            }
            finally
            {
                ForsakenPowerService.ClearCurse(player, true);
                player.GetSEMan().RemoveStatusEffect(active);
                player.SetGuardianPower(before ?? string.Empty);
            }
        }
    }
}
