using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalneZo.Tests
{
    public class InterfaceFoodTests
    {
        [Fact]
        public void StaminaFoodTintsItsHudSlotYellow()
        {
            Host host = Host.Instance;
            Player player = Player.m_localPlayer;
            Hud previous = Hud.instance;
            GameObject hudObject = new GameObject("Hud_food_test");
            ItemDrop.ItemData berries = new ItemDrop.ItemData();
            berries.m_shared.m_food = 10f;
            berries.m_shared.m_foodStamina = 20f;
            player.m_foods.Add(new Player.Food { m_item = berries });
            try
            {
                Hud hud = hudObject.AddComponent<Hud>();
                Image bar = new GameObject("food0").AddComponent<Image>();
                bar.transform.SetParent(hudObject.transform);
                bar.color = Color.white;
                hud.m_foodBars = new[] { bar };

                hud.UpdateFood(player);

                Assert.True(bar.color.r > bar.color.b + 0.3f && bar.color.g > bar.color.b + 0.3f);
            }
            finally
            {
                player.m_foods.RemoveAt(player.m_foods.Count - 1);
                Object.DestroyImmediate(hudObject);
                Hud.instance = previous;
            }
        }
    }
}
