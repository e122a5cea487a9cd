/*
 * Makes a monster keep chasing whoever applied this effect. Setup caches the afflicted character's
 * MonsterAI, SetAttacker stores the attacker, and each update overwrites the AI's target creature
 * with that attacker while all three are present.
 */
using UnityEngine;

namespace Brivovel.Status
{
    public class SE_AttackTaunt : StatusEffect
    {
        public override void Setup(Character character)
        {
            base.Setup(character);
            m_monsterAI = character != null ? character.GetComponent<MonsterAI>() : null;
        }

        public override void SetAttacker(Character attacker)
        {
            m_attacker = attacker;
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            if (m_attacker != null && m_character != null && m_monsterAI != null)
            {
                m_monsterAI.m_targetCreature = m_attacker;
            }
        }

        private Character m_attacker = null;
        private MonsterAI m_monsterAI = null;
    }
}
