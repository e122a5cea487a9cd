// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class SEMan
{
    public static readonly int s_statusEffectWet = "Wet".GetStableHashCode();
    public static readonly int s_statusEffectSpirit = "Spirit".GetStableHashCode();

    public Character m_character;

    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    private readonly List<StatusEffect> m_removeStatusEffects = new List<StatusEffect>();

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short worldLevel = -1)
    {
        if (nameHash == 0 || ObjectDB.instance == null)
        {
            return null;
        }
        StatusEffect statusEffect = ObjectDB.instance.GetStatusEffect(nameHash);
        if (statusEffect == null)
        {
            return null;
        }
        return AddStatusEffect(statusEffect, resetTime, itemLevel, skillLevel, worldLevel);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short worldLevel = -1)
    {
        if (statusEffect == null)
        {
            return null;
        }
        StatusEffect existing = GetStatusEffect(statusEffect.NameHash());
        if (existing != null)
        {
            if (resetTime)
            {
                existing.ResetTime();
                existing.SetLevel(itemLevel, skillLevel);
            }
            return null;
        }
        StatusEffect instance = statusEffect.Clone();
        m_statusEffects.Add(instance);
        instance.Setup(m_character);
        instance.SetLevel(itemLevel, skillLevel);
        return instance;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        if (nameHash == 0)
        {
            return false;
        }
        for (int i = 0; i < m_statusEffects.Count; i++)
        {
            StatusEffect statusEffect = m_statusEffects[i];
            if (statusEffect.NameHash() == nameHash)
            {
                m_statusEffects.RemoveAt(i);
                statusEffect.Stop();
                return true;
            }
        }
        return false;
    }

    public void Update(float dt)
    {
        foreach (StatusEffect statusEffect in m_statusEffects)
        {
            statusEffect.UpdateStatusEffect(dt);
            if (statusEffect.IsDone())
            {
                m_removeStatusEffects.Add(statusEffect);
            }
        }
        foreach (StatusEffect statusEffect in m_removeStatusEffects)
        {
            statusEffect.Stop();
            m_statusEffects.Remove(statusEffect);
        }
        m_removeStatusEffects.Clear();
    }

    public bool HaveStatusEffect(int nameHash)
    {
        return GetStatusEffect(nameHash) != null;
    }

    public bool HaveStatusEffectCategory(string cat)
    {
        if (string.IsNullOrEmpty(cat))
        {
            return false;
        }
        foreach (StatusEffect statusEffect in m_statusEffects)
        {
            if (statusEffect.m_category == cat)
            {
                return true;
            }
        }
        return false;
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect statusEffect in m_statusEffects)
        {
            if (statusEffect.NameHash() == nameHash)
            {
                return statusEffect;
            }
        }
        return null;
    }

    public List<StatusEffect> GetStatusEffects()
    {
        return m_statusEffects;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void ModifyHealthRegen(ref float regenMultiplier)
    {
        foreach (StatusEffect statusEffect in m_statusEffects)
        {
            statusEffect.ModifyHealthRegen(ref regenMultiplier);
        }
    }

    public void ModifyStaminaRegen(ref float staminaMultiplier)
    {
        foreach (StatusEffect statusEffect in m_statusEffects)
        {
            statusEffect.ModifyStaminaRegen(ref staminaMultiplier);
        }
    }

    public void ApplyArmorMods(ref float armor)
    {
        foreach (StatusEffect statusEffect in m_statusEffects)
        {
            statusEffect.ModifyArmorMods(ref armor);
        }
    }

    public void ApplyDamageMods(ref HitData.DamageModifiers mods)
    {
        foreach (StatusEffect statusEffect in m_statusEffects)
        {
            statusEffect.ModifyDamageMods(ref mods);
        }
    }

    public void OnDamaged(HitData hit, Character attacker)
    {
        foreach (StatusEffect statusEffect in m_statusEffects)
        {
            statusEffect.OnDamaged(hit, attacker);
        }
    }
}
