/*
 * Resolves the Cooking skill type by name on first use and caches the result. It then reports the
 * player's skill factor clamped to 0 to 1, and returns 0 when the player is null, the skill is
 * missing, or reading it throws. Reset clears the cache so the next call parses again.
 */
using System;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Crafting;

internal static class CookingSkillResolver
{
    private static bool _resolved;
    private static bool _available;
    private static Skills.SkillType _cooking;

    internal static float GetFactor(Player player)
    {
        if (player == null) return 0f;
        EnsureResolved();
        if (!_available) return 0f;
        try { return Mathf.Clamp01(player.GetSkillFactor(_cooking)); }
        catch (Exception ex) { ModLog.WarningOnce("perfect-meal-cooking-skill-read", "[Cooking] Could not read Cooking skill: " + ex.Message); return 0f; }
    }

    internal static bool IsAvailable { get { EnsureResolved(); return _available; } }

    internal static void Reset() { _resolved = false; _available = false; _cooking = default(Skills.SkillType); }

    private static void EnsureResolved()
    {
        if (_resolved) return;
        // The flag is set before parsing, so a failed lookup is not retried until Reset is called.
        _resolved = true;
        // The name is matched ignoring case.
        try { _cooking = (Skills.SkillType)Enum.Parse(typeof(Skills.SkillType), "Cooking", true); _available = true; }
        catch { _available = false; ModLog.WarningOnce("perfect-meal-cooking-skill-missing", "[Cooking] Skills.SkillType.Cooking is unavailable; Perfect Meal proc chance is 0."); }
    }
}
