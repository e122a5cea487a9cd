/*
 * Passes only when the rework service reports TranspilerMatched as true after Host.Instance has
 * been read.
 */
using Brivovel.Features.Combat;
using Xunit;

namespace RalneZo.Tests
{
    public class CombatElementalReworkTests
    {
        [Fact]
        public void TheInstantSplitIsWovenIntoCharacterDamage()
        {
            Host unused = Host.Instance;

            Assert.True(ElementalDamageReworkService.TranspilerMatched);
        }
    }
}
