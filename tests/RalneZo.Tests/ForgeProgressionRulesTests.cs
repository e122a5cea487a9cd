/*
 * Checks ForgeProgressionRules.TryResolveStep. Qualities 1 and 4 both give step 0, and at 5 and 11
 * the step is quality minus 4, so 5 gives 1 and 11 gives 7. Quality 0 and quality 12 lie outside
 * the forge range and fail.
 */
using Brivovel.Crafting;
using Xunit;

namespace RalneZo.Tests
{
    public class ForgeProgressionRulesTests
    {
        [Theory]
        [InlineData(1, 0)]
        [InlineData(4, 0)]
        [InlineData(5, 1)]
        [InlineData(11, 7)]
        public void StepFollowsQuality(int quality, int expected)
        {
            Assert.True(ForgeProgressionRules.TryResolveStep(quality, out int step));
            Assert.Equal(expected, step);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(12)]
        public void QualityOutsideTheForgeRangeFails(int quality)
        {
            Assert.False(ForgeProgressionRules.TryResolveStep(quality, out _));
        }
    }
}
