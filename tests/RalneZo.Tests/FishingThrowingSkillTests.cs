/*
 * Checks the throwing skill under its console name "Throwing". Also checks the fishing rod's
 * quality range after the object database start runs again with ObjectDbContentService reset.
 */
using Brivovel.Core.Lifecycle;
using Brivovel.Features.FishingThrowing;
using UnityEngine;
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
                // The skill is raised by its console name and read back through
                // FishingThrowingContent.ThrowingSkill, so both must reach the same skill.
                skills.CheatRaiseSkill("Throwing", 15f);

                Skills.Skill skill = skills.GetSkill(FishingThrowingContent.ThrowingSkill);
                Assert.NotNull(skill);
                Assert.Equal(15f, skill.m_level);
            }
            finally
            {
                skills.CheatResetSkill("Throwing");
            }
            // This check runs after the finally block, so it confirms that resetting the skill by
            // name brought the level back to 0.
            Assert.Equal(0f, skills.GetSkill(FishingThrowingContent.ThrowingSkill).m_level);
        }

        [Fact]
        public void TheWorldsFishingRodGetsFourQualityLevels()
        {
            Host unused = Host.Instance;
            ObjectDB db = ObjectDB.instance;
            GameObject rod = CoreKit.Item("FishingRod", null);
            db.m_items.Add(rod);
            try
            {
                // The content service is reset before Awake so the start pass applies its content
                // again, now with the rod added. The finally block repeats the reset and Awake
                // without the rod.
                ObjectDbContentService.Reset();
                db.Awake();

                Assert.Equal(4, rod.GetComponent<ItemDrop>().m_itemData.m_shared.m_maxQuality);
            }
            finally
            {
                db.m_items.Remove(rod);
                ObjectDbContentService.Reset();
                db.Awake();
                Object.DestroyImmediate(rod);
            }
        }
    }
}
