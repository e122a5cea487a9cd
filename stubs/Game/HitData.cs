// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class HitData
{
    [Flags]
    public enum DamageType
    {
        Blunt = 1,
        Slash = 2,
        Pierce = 4,
        Chop = 8,
        Pickaxe = 16,
        Fire = 32,
        Frost = 64,
        Lightning = 128,
        Poison = 256,
        Spirit = 512,
        Damage = 1023
    }

    public enum DamageModifier
    {
        Normal,
        Resistant,
        Weak,
        Immune,
        Ignore,
        VeryResistant,
        VeryWeak,
        SlightlyResistant,
        SlightlyWeak
    }

    /// <summary>
    /// This stub defines only five hit kinds, numbered from Undefined upward. The game's HitType
    /// has many more kinds, so the numbers behind the shared names need not match.
    /// </summary>
    public enum HitType
    {
        Undefined,
        PlayerHit,
        Burning,
        Freezing,
        Poisoned
    }

    [Serializable]
    public struct DamageModPair
    {
        public DamageType m_type;
        public DamageModifier m_modifier;
    }

    [Serializable]
    public struct DamageModifiers
    {
        public DamageModifier m_blunt;
        public DamageModifier m_slash;
        public DamageModifier m_pierce;
        public DamageModifier m_chop;
        public DamageModifier m_pickaxe;
        public DamageModifier m_fire;
        public DamageModifier m_frost;
        public DamageModifier m_lightning;
        public DamageModifier m_poison;
        public DamageModifier m_spirit;

        public DamageModifiers Clone()
        {
            return (DamageModifiers)MemberwiseClone();
        }

        public void Apply(List<DamageModPair> modifiers)
        {
            if (modifiers == null)
            {
                return;
            }
            foreach (DamageModPair pair in modifiers)
            {
                foreach (DamageType type in Enum.GetValues(typeof(DamageType)))
                {
                    if (type != DamageType.Damage && (pair.m_type & type) != 0)
                    {
                        SetModifier(type, pair.m_modifier);
                    }
                }
            }
        }

        public DamageModifier GetModifier(DamageType type)
        {
            switch (type)
            {
                case DamageType.Blunt: return m_blunt;
                case DamageType.Slash: return m_slash;
                case DamageType.Pierce: return m_pierce;
                case DamageType.Chop: return m_chop;
                case DamageType.Pickaxe: return m_pickaxe;
                case DamageType.Fire: return m_fire;
                case DamageType.Frost: return m_frost;
                case DamageType.Lightning: return m_lightning;
                case DamageType.Poison: return m_poison;
                case DamageType.Spirit: return m_spirit;
                default: return DamageModifier.Normal;
            }
        }

        private void SetModifier(DamageType type, DamageModifier modifier)
        {
            switch (type)
            {
                case DamageType.Blunt: m_blunt = modifier; break;
                case DamageType.Slash: m_slash = modifier; break;
                case DamageType.Pierce: m_pierce = modifier; break;
                case DamageType.Chop: m_chop = modifier; break;
                case DamageType.Pickaxe: m_pickaxe = modifier; break;
                case DamageType.Fire: m_fire = modifier; break;
                case DamageType.Frost: m_frost = modifier; break;
                case DamageType.Lightning: m_lightning = modifier; break;
                case DamageType.Poison: m_poison = modifier; break;
                case DamageType.Spirit: m_spirit = modifier; break;
            }
        }
    }

    [Serializable]
    public struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;

        public DamageTypes Clone()
        {
            return (DamageTypes)MemberwiseClone();
        }

        public float GetTotalPhysicalDamage()
        {
            return m_blunt + m_slash + m_pierce;
        }

        public float GetTotalElementalDamage()
        {
            return m_fire + m_frost + m_lightning;
        }

        public float GetTotalDamage()
        {
            return m_damage + m_blunt + m_slash + m_pierce + m_chop + m_pickaxe + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        }

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
            m_chop *= multiplier;
            m_pickaxe *= multiplier;
            m_fire *= multiplier;
            m_frost *= multiplier;
            m_lightning *= multiplier;
            m_poison *= multiplier;
            m_spirit *= multiplier;
        }

        public DamageType GetMajorityDamageType(out float damage)
        {
            DamageType best = DamageType.Blunt;
            float most = m_blunt;
            if (m_slash > most) { most = m_slash; best = DamageType.Slash; }
            if (m_pierce > most) { most = m_pierce; best = DamageType.Pierce; }
            if (m_fire > most) { most = m_fire; best = DamageType.Fire; }
            if (m_frost > most) { most = m_frost; best = DamageType.Frost; }
            if (m_lightning > most) { most = m_lightning; best = DamageType.Lightning; }
            if (m_poison > most) { most = m_poison; best = DamageType.Poison; }
            if (m_spirit > most) { most = m_spirit; best = DamageType.Spirit; }
            damage = most;
            return best;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static float ApplyArmor(float dmg, float ac)
        {
            float result = Mathf.Clamp01(dmg / (ac * 4f)) * dmg;
            if (ac < dmg / 2f)
            {
                result = dmg - ac;
            }
            return result;
        }

        public void ApplyArmor(float ac)
        {
            if (ac <= 0f)
            {
                return;
            }
            float total = m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
            if (total <= 0f)
            {
                return;
            }
            float factor = ApplyArmor(total, ac) / total;
            m_blunt *= factor;
            m_slash *= factor;
            m_pierce *= factor;
            m_fire *= factor;
            m_frost *= factor;
            m_lightning *= factor;
            m_poison *= factor;
            m_spirit *= factor;
        }
    }

    public DamageTypes m_damage;
    public bool m_dodgeable;
    public bool m_blockable;
    public bool m_ranged;
    public float m_pushForce;
    public float m_backstabBonus = 1f;
    public float m_staggerMultiplier = 1f;
    public Vector3 m_point;
    public Vector3 m_dir;
    public HitType m_hitType;
    public Skills.SkillType m_skill;
    public short m_weakSpot = -1;
    public short m_variant;
    /// <summary>
    /// The attacker is held here as a direct Character reference. The game's HitData stores the
    /// attacker's network object id instead, and GetAttacker looks the character up by that id,
    /// giving null once it is gone.
    /// </summary>
    private Character m_attackerCharacter;

    public HitData()
    {
    }

    public HitData(float damage)
    {
        m_damage.m_damage = damage;
    }

    public HitData Clone()
    {
        return (HitData)MemberwiseClone();
    }

    public Character GetAttacker()
    {
        return m_attackerCharacter;
    }

    public void SetAttacker(Character attacker)
    {
        m_attackerCharacter = attacker;
    }

    public void ApplyModifier(float multiplier)
    {
        m_damage.Modify(multiplier);
    }

    public void ApplyArmor(float ac)
    {
        m_damage.ApplyArmor(ac);
    }

    public float GetTotalDamage()
    {
        return m_damage.GetTotalDamage();
    }

    public float GetTotalPhysicalDamage()
    {
        return m_damage.GetTotalPhysicalDamage();
    }

    public float GetTotalElementalDamage()
    {
        return m_damage.GetTotalElementalDamage();
    }

    public void ApplyResistance(DamageModifiers modifiers, out DamageModifier significantModifier)
    {
        significantModifier = DamageModifier.Normal;
        m_damage.m_blunt = ApplyModifier(m_damage.m_blunt, modifiers.m_blunt, ref significantModifier);
        m_damage.m_slash = ApplyModifier(m_damage.m_slash, modifiers.m_slash, ref significantModifier);
        m_damage.m_pierce = ApplyModifier(m_damage.m_pierce, modifiers.m_pierce, ref significantModifier);
        m_damage.m_chop = ApplyModifier(m_damage.m_chop, modifiers.m_chop, ref significantModifier);
        m_damage.m_pickaxe = ApplyModifier(m_damage.m_pickaxe, modifiers.m_pickaxe, ref significantModifier);
        m_damage.m_fire = ApplyModifier(m_damage.m_fire, modifiers.m_fire, ref significantModifier);
        m_damage.m_frost = ApplyModifier(m_damage.m_frost, modifiers.m_frost, ref significantModifier);
        m_damage.m_lightning = ApplyModifier(m_damage.m_lightning, modifiers.m_lightning, ref significantModifier);
        m_damage.m_poison = ApplyModifier(m_damage.m_poison, modifiers.m_poison, ref significantModifier);
        m_damage.m_spirit = ApplyModifier(m_damage.m_spirit, modifiers.m_spirit, ref significantModifier);
    }

    private static float ApplyModifier(float value, DamageModifier modifier, ref DamageModifier significant)
    {
        if (value <= 0f || modifier == DamageModifier.Ignore)
        {
            return value;
        }
        float factor;
        switch (modifier)
        {
            case DamageModifier.Resistant: factor = 0.5f; break;
            case DamageModifier.VeryResistant: factor = 0.25f; break;
            case DamageModifier.SlightlyResistant: factor = 0.75f; break;
            case DamageModifier.Weak: factor = 1.5f; break;
            case DamageModifier.VeryWeak: factor = 2f; break;
            case DamageModifier.SlightlyWeak: factor = 1.25f; break;
            case DamageModifier.Immune: factor = 0f; break;
            default: factor = 1f; break;
        }
        if (factor != 1f)
        {
            significant = modifier;
        }
        return value * factor;
    }
}
