/*
 * Measures the health a player's 10 slash hit takes from an alerted creature at (500, 0, 500) with
 * identity rotation, placing the player 2 m along +z, −z or +x from it. With identity rotation the
 * creature faces +z, so these offsets are the front, the rear and a flank. The test then expects
 * rear and flank damage to equal front damage times one plus the matching bonus from CombatConfig.
 * HealthLost moves the player each time and puts it back in finally.
 */
using Brivovel.Features.Combat;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class CombatPositioningTests
    {
        private static float HealthLost(Vector3 attackerOffset)
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            Vector3 playerStart = player.transform.position;
            GameObject go = new GameObject("TestBoar");
            try
            {
                Character target = go.AddComponent<Character>();
                MonsterAI ai = go.AddComponent<MonsterAI>();
                ai.m_character = target;
                // The creature is alerted so that the positional bonuses can apply to its hits.
                ai.SetAlerted(true);
                target.m_faction = Character.Faction.ForestMonsters;
                target.m_health = 1000f;
                target.SetHealth(1000f);
                go.transform.position = new Vector3(500f, 0f, 500f);
                go.transform.rotation = Quaternion.identity;
                player.transform.position = go.transform.position + attackerOffset;
                HitData hit = new HitData { m_hitType = HitData.HitType.PlayerHit, m_skill = Skills.SkillType.Swords };
                hit.m_damage.m_slash = 10f;
                hit.SetAttacker(player);
                target.RPC_Damage(0L, hit);
                return 1000f - target.GetHealth();
            }
            finally
            {
                player.transform.position = playerStart;
                Object.DestroyImmediate(go);
            }
        }

        [Fact]
        public void HitFromBehindAnAlertedCreatureGetsTheRearBonus()
        {
            float front = HealthLost(new Vector3(0f, 0f, 2f));
            float rear = HealthLost(new Vector3(0f, 0f, -2f));
            float flank = HealthLost(new Vector3(2f, 0f, 0f));

            Assert.True(front > 0f);
            // Rear and flank results are compared to three decimals as front damage times one plus
            // each configured bonus.
            Assert.Equal(front * (1f + CombatConfig.RearAttackBonus.Value), rear, 3);
            Assert.Equal(front * (1f + CombatConfig.FlankAttackBonus.Value), flank, 3);
        }
    }
}
