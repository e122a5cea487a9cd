/*
 * Hooks that make the custom throwing skill known to the game's skill system and to the skill
 * console cheats. ResolveSkillDef supplies the throwing SkillDef when the lookup found none: it
 * creates the definition on demand, adds it to the list and registers its display name.
 * EnsureSkillValid forces the throwing type to count as valid. The cheat methods return true to
 * let the normal handling run, and false once they have handled the throwing skill themselves.
 */
using System.Collections.Generic;
using Brivovel.Core;
using Brivovel.Core.Compatibility;
using Brivovel.Features.Interface;
using UnityEngine;

namespace Brivovel.Features.FishingThrowing;

internal static class ThrowingSkillRuntimeService
{
    internal static void ResolveSkillDef(Skills.SkillType type, List<Skills.SkillDef> skills, ref Skills.SkillDef result)
    {
        // Other skill types and results that are already resolved are left untouched.
        if (type != FishingThrowingContent.ThrowingSkill || result != null)
        {
            return;
        }

        // The definition is built lazily from ObjectDB. If that still yields nothing, result stays
        // null.
        if (FishingThrowingContent.ThrowingSkillDef == null)
        {
            FishingThrowingContent.EnsureThrowingSkill(ObjectDB.instance);
        }

        Skills.SkillDef skillDef = FishingThrowingContent.ThrowingSkillDef;
        if (skillDef == null)
        {
            return;
        }

        // The Contains check keeps repeated lookups from adding duplicates to the list.
        if (skills != null && !skills.Contains(skillDef))
        {
            skills.Add(skillDef);
        }

        if (Localization.instance != null)
        {
            // Registers the word "skill_" plus the id, using the localized throwing label.
            Localization.instance.AddWord("skill_" + FishingThrowingContent.ThrowingSkillId, Localization.instance.Localize("$tag_skill_throwing_bal"));
        }

        result = skillDef;
    }

    internal static void EnsureSkillValid(Skills.SkillType type, ref bool result)
    {
        if (!result && type == FishingThrowingContent.ThrowingSkill)
        {
            result = true;
        }
    }

    internal static bool CheatRaiseSkill(Skills skills, string name, float value, Player player)
    {
        if (!FishingThrowingRuntimeService.Enabled() || !IsThrowingName(name))
        {
            return true;
        }

        // When that mod is loaded, the throwing skill is left to the normal cheat handling.
        if (ExternalGameplayCompatibilityService.SkillsReworkedLoaded)
        {
            return true;
        }

        Skills.Skill skill = skills.GetSkill(FishingThrowingContent.ThrowingSkill);
        // The level is clamped to 0..100. For example, 95 plus 10 becomes 100, and 5 plus -10
        // becomes 0.
        skill.m_level = Mathf.Clamp(skill.m_level + value, 0f, 100f);
        if (player != null && skill.m_info != null)
        {
            string message = Localize("$msg_skill_throwing_increased_bal");
            // The popup shows the level truncated to an integer, while the console prints the full
            // float value.
            message = message.Replace("{0}", ((int)skill.m_level).ToString());
            // The notification key is "skill-cheat:" followed by the numeric skill type.
            UnlockNotificationService.Notify("skill-cheat:" + ((int)FishingThrowingContent.ThrowingSkill), message, skill.m_info.m_icon, 0f, false, 4.5f);
        }

        if (Console.instance != null)
        {
            Console.instance.Print(Localize("$msg_skill_throwing_value_bal").Replace("{0}", skill.m_level.ToString()));
        }

        return false;
    }

    internal static bool CheatResetSkill(Skills skills, string name)
    {
        if (!FishingThrowingRuntimeService.Enabled() || !IsThrowingName(name))
        {
            return true;
        }

        if (ExternalGameplayCompatibilityService.SkillsReworkedLoaded)
        {
            return true;
        }

        skills.ResetSkill(FishingThrowingContent.ThrowingSkill);
        if (Console.instance != null)
        {
            Console.instance.Print(Localize("$msg_skill_throwing_reset_bal"));
        }

        return false;
    }

    /// <summary>
    /// Accepts the literal "Throwing", the enum name or the id, all compared case-insensitively.
    /// </summary>
    private static bool IsThrowingName(string name)
    {
        return string.Equals(name, "Throwing", System.StringComparison.OrdinalIgnoreCase)
            || string.Equals(name, FishingThrowingContent.ThrowingSkill.ToString(), System.StringComparison.OrdinalIgnoreCase)
            || string.Equals(name, FishingThrowingContent.ThrowingSkillId.ToString(), System.StringComparison.OrdinalIgnoreCase);
    }

    private static string Localize(string token)
    {
        return Localization.instance != null ? Localization.instance.Localize(token) : token;
    }
}
