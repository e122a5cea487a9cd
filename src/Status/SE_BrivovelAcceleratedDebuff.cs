/*
 * A stats status effect whose elapsed time can run faster than real time. Each update checks
 * whether the character also has one or both of two named status effects and adds extra time for
 * them. ReduceDuration lets other code cut the remaining time short, and the effect removes itself
 * once its time runs out.
 */
using Brivovel.Core.Compatibility;
using UnityEngine;

namespace Brivovel.Status
{
    public class SE_BrivovelAcceleratedDebuff : SE_Stats, IReducibleDebuff
    {
        [Header("Acceleration Conditions")]
        public string m_statusAName = StatusEffectFactory.SE_SIT_HEAL;
        public string m_statusBName = "CampFire";
        [Header("Acceleration Multipliers")]
        public float m_accelerationIfOnlyA = 3f;
        public float m_accelerationIfOnlyB = 6f;
        public float m_accelerationIfAAndB = 9f;

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);

            var multiplier = GetAccelerationMultiplier();
            // A multiplier of 1 or less adds no extra time, so without either status the effect
            // ages only through the base update.
            if (multiplier <= 1f) return;

            // Adds (multiplier - 1) * dt to m_time. With only B active (6) and dt 0.5, this adds
            // 2.5 extra seconds this frame.
            m_time += dt * (multiplier - 1f);
        }

        protected virtual float GetAccelerationMultiplier()
        {
            if (m_character == null) return 1f;
            var seman = m_character.GetSEMan();
            if (seman == null) return 1f;

            var hasA = HasRequiredStatus(seman, m_statusAName);
            var hasB = HasRequiredStatus(seman, m_statusBName);
            // Having both statuses takes priority over either one alone. A null character or SEMan
            // gives 1, meaning no speed-up.
            if (hasA && hasB) return m_accelerationIfAAndB;
            if (hasA) return m_accelerationIfOnlyA;
            if (hasB) return m_accelerationIfOnlyB;
            return 1f;
        }

        protected virtual bool HasRequiredStatus(SEMan seMan, string statusName)
        {
            if (string.IsNullOrEmpty(statusName)) return false;
            // Names are looked up by stable hash. A null or empty name never counts as present.
            return seMan.HaveStatusEffect(BrivovelHashCompat.StableHash(statusName));
        }

        public void ReduceDuration(float seconds)
        {
            if (seconds <= 0f) return;
            // m_time is capped at m_ttl. Reaching the cap removes this effect through its owner's
            // SEMan.
            m_time = Mathf.Min(m_ttl, m_time + seconds);
            if (m_time >= m_ttl && m_character != null)
            {
                m_character.GetSEMan()?.RemoveStatusEffect(NameHash(), false);
            }
        }
    }
}
