// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class SE_Stats : StatusEffect
{
    public float m_healthOverTime;
    public float m_healthOverTimeDuration;
    public float m_healthOverTimeInterval = 5f;
    public float m_tickInterval;
    public EffectList m_tickEffect = new EffectList();
    public float m_staminaUpFront;
    public float m_staminaOverTime;
    public float m_staminaOverTimeDuration;
    public float m_eitrUpFront;
    public float m_eitrOverTime;
    public float m_eitrOverTimeDuration;
    public float m_adrenalineUpFront;
    public float m_adrenalineModifier;
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;
    public float m_armorMultiplier;
    public float m_addArmor;
    public Skills.SkillType m_raiseSkill;
    public float m_raiseSkillModifier;
    public Skills.SkillType m_skillLevel;
    public float m_skillLevelModifier;
    public Skills.SkillType m_skillLevel2;
    public float m_skillLevelModifier2;
    public List<HitData.DamageModPair> m_mods = new List<HitData.DamageModPair>();
    public Skills.SkillType m_modifyAttackSkill;
    public float m_damageModifier = 1f;
    public HitData.DamageTypes m_percentigeDamageModifiers;
    public float m_noiseModifier;
    public float m_stealthModifier;
    public float m_addMaxCarryWeight;
    public float m_speedModifier;
    public Vector3 m_jumpModifier;
    public float m_fallDamageModifier;
    public float m_runStaminaDrainModifier;
    public float m_runStaminaUseModifier;
    public float m_jumpStaminaUseModifier;
    public float m_attackStaminaUseModifier;
    public float m_blockStaminaUseModifier;
    public float m_dodgeStaminaUseModifier;
    public float m_swimStaminaUseModifier;
    public float m_sneakStaminaUseModifier;
    public float m_timedBlockBonus;
    public float m_staggerModifier;

    /// <summary>
    /// Unlike the game's version, this Setup only calls the base; the game also prepares the
    /// effect's over-time health, stamina and eitr amounts here.
    /// </summary>
    public override void Setup(Character character)
    {
        base.Setup(character);
    }

    /// <summary>
    /// Only the base timer advances in this stub, whereas the game's version also applies the
    /// over-time health, stamina and eitr values and plays the tick effect at each interval.
    /// </summary>
    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
    }

    public override void ModifyHealthRegen(ref float regenMultiplier)
    {
        regenMultiplier *= m_healthRegenMultiplier;
    }

    public override void ModifyStaminaRegen(ref float staminaRegen)
    {
        staminaRegen *= m_staminaRegenMultiplier;
    }

    public override void ModifyEitrRegen(ref float eitrRegen)
    {
        eitrRegen *= m_eitrRegenMultiplier;
    }

    public override void ModifyArmorMods(ref float armor)
    {
        armor += m_addArmor + armor * m_armorMultiplier;
    }

    public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
        speed += baseSpeed * m_speedModifier;
    }

    public override void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse += baseStaminaUse * m_blockStaminaUseModifier;
    }

    public override void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        staminaUse += baseStaminaUse * m_dodgeStaminaUseModifier;
    }

    public override void ModifyStagger(float baseValue, ref float use)
    {
        use += baseValue * m_staggerModifier;
    }

    public override void ModifyTimedBlockBonus(ref float timedBlockBonus)
    {
        timedBlockBonus += m_timedBlockBonus;
    }

    public override void ModifySkillLevel(Skills.SkillType skill, ref float value)
    {
        if (m_skillLevel != Skills.SkillType.None && (m_skillLevel == Skills.SkillType.All || m_skillLevel == skill))
        {
            value += m_skillLevelModifier;
        }
        if (m_skillLevel2 != Skills.SkillType.None && (m_skillLevel2 == Skills.SkillType.All || m_skillLevel2 == skill))
        {
            value += m_skillLevelModifier2;
        }
    }

    public override void ModifyDamageMods(ref HitData.DamageModifiers modifiers)
    {
        modifiers.Apply(m_mods);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static string GetDamageModifiersTooltipString(List<HitData.DamageModPair> mods)
    {
        if (mods == null || mods.Count == 0)
        {
            return "";
        }
        StringBuilder text = new StringBuilder();
        foreach (HitData.DamageModPair pair in mods)
        {
            if (pair.m_modifier == HitData.DamageModifier.Ignore || pair.m_modifier == HitData.DamageModifier.Normal)
            {
                continue;
            }
            // This stub appends the raw enum names of modifier and damage type, whereas the game
            // builds each line from localization tokens for them.
            text.Append("\n$inventory_dmgmod: ").Append(pair.m_modifier).Append(' ').Append(pair.m_type);
        }
        return text.ToString();
    }
}
