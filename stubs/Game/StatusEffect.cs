// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class StatusEffect : ScriptableObject
{
    public enum StatusAttribute
    {
        None = 0
    }

    public string m_name = "";
    public string m_category = "";
    public Sprite m_icon;
    public bool m_flashIcon;
    public bool m_cooldownIcon;
    public string m_tooltip = "";
    public StatusAttribute m_attributes;
    public MessageHud.MessageType m_startMessageType = MessageHud.MessageType.TopLeft;
    public string m_startMessage = "";
    public MessageHud.MessageType m_stopMessageType = MessageHud.MessageType.TopLeft;
    public float m_ttl;
    public EffectList m_startEffects = new EffectList();
    public EffectList m_stopEffects = new EffectList();
    public float m_cooldown;
    public string m_activationAnimation = "gpower";
    public bool m_effectsOnlyOnPlayer;

    public int m_nameHash;
    public Character m_character;
    public float m_time;

    public int NameHash()
    {
        if (m_nameHash == 0)
        {
            m_nameHash = name.GetStableHashCode();
        }
        return m_nameHash;
    }

    public StatusEffect Clone()
    {
        return (StatusEffect)MemberwiseClone();
    }

    /// <summary>Joins the effect to its character and shows the character its start message.</summary>
    public virtual void Setup(Character character)
    {
        // The game's Setup also triggers the start effects after the message; this stub leaves
        // that to TriggerStartEffects being called elsewhere.
        m_character = character;
        if (!string.IsNullOrEmpty(m_startMessage))
        {
            m_character.Message(m_startMessageType, m_startMessage);
        }
    }

    public virtual void SetAttacker(Character attacker)
    {
    }

    public virtual void SetLevel(int itemLevel, float skillLevel)
    {
    }

    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public virtual bool IsDone()
    {
        return m_ttl > 0f && m_time > m_ttl;
    }

    protected void TriggerStartEffects()
    {
        if (m_character == null)
        {
            return;
        }
        m_startEffects.Create(m_character.transform.position, m_character.transform.rotation, m_character.transform, 1f, -1);
    }

    public virtual void ResetTime()
    {
        m_time = 0f;
    }

    /// <summary>
    /// An empty body in this stub, whereas the game's Stop removes the start effects and plays the
    /// stop effects.
    /// </summary>
    public virtual void Stop()
    {
    }

    public float GetRemaningTime()
    {
        return m_ttl - m_time;
    }

    public virtual string GetTooltipString()
    {
        return m_tooltip;
    }

    public virtual void OnDamaged(HitData hit, Character attacker)
    {
    }

    public virtual void ModifyHealthRegen(ref float regenMultiplier)
    {
    }

    public virtual void ModifyStaminaRegen(ref float staminaRegen)
    {
    }

    public virtual void ModifyEitrRegen(ref float eitrRegen)
    {
    }

    public virtual void ModifyArmorMods(ref float armor)
    {
    }

    public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
    }

    public virtual void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
    }

    public virtual void ModifyStagger(float baseValue, ref float use)
    {
    }

    public virtual void ModifyTimedBlockBonus(ref float timedBlockBonus)
    {
    }

    public virtual void ModifySkillLevel(Skills.SkillType skill, ref float value)
    {
    }

    public virtual void ModifyDamageMods(ref HitData.DamageModifiers modifiers)
    {
    }
}
