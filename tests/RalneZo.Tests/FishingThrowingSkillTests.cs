using Brivovel.Features.FishingThrowing;
using Xunit;

namespace RalneZo.Tests
{
    public class FishingThrowingSkillTests
    {
        [Fact]
        public void TheThrowingSkillCanBeRaisedAndResetByName()
        {
            Host unused = Host.Instance;
            Skills skills = Player.m_localPlayer.GetSkills();
            try
            {
                skills.CheatRaiseSkill("Throwing", 15f);

                Skills.Skill skill = skills.GetSkill(FishingThrowingContent.ThrowingSkill);
                Assert.NotNull(skill);
                Assert.Equal(15f, skill.m_level);
            }
            finally
            {
                skills.CheatResetSkill("Throwing");
            }
            Assert.Equal(0f, skills.GetSkill(FishingThrowingContent.ThrowingSkill).m_level);
        }
    }
}
