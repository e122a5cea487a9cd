/*
 * Checks that adding the Greydwarf curse passive makes it the player's current curse. It must also
 * set the private m_guardianPower, read by reflection, to the name of the matching active effect.
 * The earlier power is restored afterwards.
 */
using Brivovel.Features.Forsaken;
using HarmonyLib;
using Xunit;

namespace RalneZo.Tests
{
    public class ForsakenCurseTests
    {
        [Fact]
        public void ACursePassiveAttunesThePlayerAndSetsItsPower()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            StatusEffect passive = CurseStatusFactory.GetPassive("CurseOfGreydwarf");
            StatusEffect active = CurseStatusFactory.GetActive("CurseOfGreydwarf");
            // Only the passive is asserted non-null; the active effect is used just for its name.
            Assert.NotNull(passive);
            string before = (string)AccessTools.Field(typeof(Player), "m_guardianPower").GetValue(player);
            try
            {
                player.GetSEMan().AddStatusEffect(passive);

                Assert.Equal("CurseOfGreydwarf", ForsakenPowerService.GetCurrentCurse(player));
                Assert.Equal(active.name, AccessTools.Field(typeof(Player), "m_guardianPower").GetValue(player));
            }
            finally
            {
                ForsakenPowerService.ClearCurse(player, true);
                // A null earlier power is restored as an empty string.
                player.SetGuardianPower(before ?? string.Empty);
            }
        }
    }
}
