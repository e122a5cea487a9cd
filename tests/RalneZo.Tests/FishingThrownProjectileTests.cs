/*
 * Checks thrown items fired as projectiles. A thrown stone must raise the throwing skill both at
 * launch and when it hits a creature. A thrown spear with m_respawnItemOnHit must be left as an
 * item drop at the hit point, carrying a ThrownWeaponDropTag. Thrown builds the item data a
 * projectile is set up with, and Progress turns a skill into one comparable number.
 */
using Brivovel.Features.FishingThrowing;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class FishingThrownProjectileTests
    {
        /// <summary>
        /// Adds an ItemDrop to the prefab and makes the prefab its own drop prefab, with the given
        /// skill type. The stone test passes SkillType.None and the spear test passes Spears.
        /// </summary>
        private static ItemDrop.ItemData Thrown(GameObject prefab, Skills.SkillType skill)
        {
            ItemDrop drop = prefab.AddComponent<ItemDrop>();
            drop.m_itemData.m_dropPrefab = prefab;
            drop.m_itemData.m_shared.m_skillType = skill;
            return drop.m_itemData;
        }

        /// <summary>
        /// Folds level and accumulator into one number, so any gain can be compared with an earlier
        /// reading. For example, level 2 with 35 accumulated gives 2035.
        /// </summary>
        private static float Progress(Skills.Skill skill)
        {
            return skill.m_level * 1000f + skill.m_accumulator;
        }

        [Fact]
        public void AThrownStoneThatHitsACreatureRaisesThrowingOnLaunchAndOnHit()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            Skills.Skill skill = player.GetSkills().GetSkill(FishingThrowingContent.ThrowingSkill);
            GameObject stone = new GameObject("Stone");
            GameObject flying = new GameObject("TestThrownStone");
            // The target is made by CombatJobsTests.MakeTarget and gets a collider below, so the
            // hit has a body to strike.
            Character target = CombatJobsTests.MakeTarget(new Vector3(340f, 0f, 340f));
            try
            {
                Collider body = target.gameObject.AddComponent<BoxCollider>();
                Projectile projectile = flying.AddComponent<Projectile>();
                // Progress is read before Setup, after Setup and after OnHit, so the launch gain
                // and the hit gain are checked apart.
                float before = Progress(skill);

                projectile.Setup(player, Vector3.forward, -1f, new HitData(), Thrown(stone, Skills.SkillType.None), null);
                float launched = Progress(skill);
                projectile.OnHit(body, target.transform.position, false, Vector3.up);

                Assert.True(launched > before);
                Assert.True(Progress(skill) > launched);
            }
            finally
            {
                // Resetting the skill by name undoes both gains for later tests.
                player.GetSkills().CheatResetSkill("Throwing");
                Object.DestroyImmediate(flying);
                Object.DestroyImmediate(stone);
                Object.DestroyImmediate(target.gameObject);
            }
        }

        [Fact]
        public void AThrownSpearIsLeftWhereItHitAndTaggedForItsThrower()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject spear = new GameObject("SpearFlint");
            GameObject flying = new GameObject("TestThrownSpear");
            GameObject ground = new GameObject("TestGround");
            Vector3 point = new Vector3(360f, 0f, 360f);
            try
            {
                ItemDrop.ItemData item = Thrown(spear, Skills.SkillType.Spears);
                Projectile projectile = flying.AddComponent<Projectile>();
                // m_respawnItemOnHit is set before Setup, so the hit on the ground collider must
                // leave the spear as an item drop.
                projectile.m_respawnItemOnHit = true;
                projectile.Setup(player, Vector3.forward, -1f, new HitData(), item, null);

                projectile.OnHit(ground.AddComponent<BoxCollider>(), point, false, Vector3.up);

                ItemDrop left = null;
                // The dropped spear is found among the live ItemDrop instances by its name prefix
                // and by lying exactly at the hit point.
                foreach (ItemDrop drop in ItemDrop.s_instances)
                    if (drop != null && drop.name.StartsWith("SpearFlint") && drop.transform.position == point) left = drop;
                Assert.NotNull(left);
                Assert.NotNull(left.GetComponent<ThrownWeaponDropTag>());
            }
            finally
            {
                // The loop walks a copy of s_instances because the drops it finds are destroyed as
                // it goes. The spear prefab itself is skipped and destroyed further down.
                foreach (ItemDrop drop in ItemDrop.s_instances.ToArray())
                    if (drop != null && drop.name.StartsWith("SpearFlint") && drop.gameObject != spear) Object.DestroyImmediate(drop.gameObject);
                // The recovery state is reset so the tagged drop leaves nothing behind for other
                // tests.
                ThrownWeaponRecovery.Reset();
                Object.DestroyImmediate(flying);
                Object.DestroyImmediate(ground);
                Object.DestroyImmediate(spear);
            }
        }
    }
}
