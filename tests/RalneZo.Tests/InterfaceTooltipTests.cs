/*
 * Checks that an item's tooltip compares its armor with the helmet the local player is wearing.
 */
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class InterfaceTooltipTests
    {
        private static ItemDrop.ItemData Helmet(float armor)
        {
            ItemDrop.ItemData item = new ItemDrop.ItemData();
            item.m_shared.m_name = "$item_test_helmet";
            item.m_shared.m_description = "A helmet";
            item.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Helmet;
            item.m_shared.m_armor = armor;
            return item;
        }

        [Fact]
        public void TooltipComparesWithTheEquippedHelmet()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData previous = player.m_helmetItem;
            // The player wears a helmet with armor 2; the previous helmet is put back in finally.
            player.m_helmetItem = Helmet(2f);
            try
            {
                string tooltip = ItemDrop.ItemData.GetTooltip(Helmet(5f), 1, false, 0f, -1, false);

                Assert.Contains("$item_armor", tooltip);
                // Worked number: the shown helmet has armor 5 and the worn one 2, so the tooltip
                // must show +3.
                Assert.Contains("+3", tooltip);
            }
            finally
            {
                player.m_helmetItem = previous;
            }
        }
    }
}
