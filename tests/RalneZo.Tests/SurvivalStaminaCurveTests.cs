using Xunit;

namespace RalneZo.Tests
{
    public class SurvivalStaminaCurveTests
    {
        [Fact]
        public void OneStatUpdateBendsTheStaminaGainOnce()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            float stamina = player.m_stamina;
            try
            {
                player.m_stamina = 30f;

                player.UpdateStats(1f);

                // The game's second of regeneration brings 30 to 36 of 50; the curve scales that
                // gain by Lerp(1.5, 0.75, (14 / 50)^1.35) once, to 38.19 (twice gives 41.41).
                Assert.Equal(50f, player.GetMaxStamina());
                Assert.Equal(38.19f, player.m_stamina, 2);
            }
            finally
            {
                player.m_stamina = stamina;
            }
        }
    }
}
