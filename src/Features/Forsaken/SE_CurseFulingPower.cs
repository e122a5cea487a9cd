/*
 * Two status effects: one adds a flat bonus to nine weapon skills, the other reports to
 * ForsakenPowerService when applied to a player and raises three regeneration rates by 1%.
 */
using Brivovel.Core;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Brivovel.Features.Forsaken;

/// <summary>Adds a flat skill-level bonus to martial weapon skills.</summary>
internal sealed class SE_CurseFulingPower : SE_Stats
{
    /// <summary>
    /// Zero leaves every skill unchanged; any other value, including a negative one, is added to
    /// the nine listed skills.
    /// </summary>
    internal float MartialSkillBonus;

    public override void ModifySkillLevel(Skills.SkillType skill, ref float value)
    {
        // Base modifications run first, so the flat bonus lands on top of them.
        base.ModifySkillLevel(skill, ref value);
        if (MartialSkillBonus == 0f) return;

        switch (skill)
        {
            case Skills.SkillType.Swords:
            case Skills.SkillType.Knives:
            case Skills.SkillType.Clubs:
            case Skills.SkillType.Polearms:
            case Skills.SkillType.Unarmed:
            case Skills.SkillType.Bows:
            case Skills.SkillType.Crossbows:
            case Skills.SkillType.Axes:
            case Skills.SkillType.Spears:
                value += MartialSkillBonus;
                break;
        }
    }
}

internal sealed class SE_LuckyCharmCleanse : StatusEffect
{
    public override void Setup(Character character)
    {
        base.Setup(character);
        // Only players cause the ForsakenPowerService call; other characters just get the
        // regeneration boost.
        if (character is Player player && player != null)
            ForsakenPowerService.OnLuckyProtectionApplied(player);
    }

    public override void ModifyHealthRegen(ref float regenMultiplier)
    {
        // Each rate rises by 1%, so 1.0 becomes 1.01 and 1.5 becomes 1.515; the same applies to
        // stamina and eitr below.
        regenMultiplier *= 1.01f;
    }

    public override void ModifyStaminaRegen(ref float staminaMultiplier)
    {
        staminaMultiplier *= 1.01f;
    }

    public override void ModifyEitrRegen(ref float eitrMultiplier)
    {
        eitrMultiplier *= 1.01f;
    }
}
