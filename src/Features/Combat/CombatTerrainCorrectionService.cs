/*
 * Replaces hit counts in the local player's multi-hit swings that lower damage per hit with the
 * number of character victims, when that pattern fits. Begin and End push and pop Swing entries on
 * a per-thread stack around an attack. GetEffectiveHitCount reads the top entry, counts victims
 * once per swing and caches the result. Pickaxe, woodcutting and skill-less weapons are not
 * tracked, and counters feed a diagnostic summary.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Configuration;
using BepInEx.Configuration;

namespace Brivovel.Features.Combat;

internal static class CombatTerrainCorrectionService
{
    /// <summary>
    /// A default entry with a null Attack stands in for an untracked attack nested inside a tracked
    /// one, so each End pops its own entry. Counted, All and Effective cache the first read.
    /// </summary>
    private struct Swing
    {
        internal Attack Attack;
        internal bool Counted;
        internal int All;
        internal int Effective;
    }

    /// <summary>
    /// Each thread gets its own stack, created on first tracked use.
    /// </summary>
    [ThreadStatic] private static List<Swing> _swings;
    private static readonly int WoodCuttingSkillId = ResolveWoodCuttingSkillId();
    private static int _countedSwings;
    private static int _correctedCountReads;
    private static int _changedHitLists;
    private static bool _nativePatternMatched;

    /// <summary>
    /// Finds the WoodCutting skill by name, ignoring case, and falls back to int.MinValue if the
    /// name does not parse.
    /// </summary>
    private static int ResolveWoodCuttingSkillId() => Enum.TryParse("WoodCutting", true, out Skills.SkillType skill) ? (int)skill : int.MinValue;

    /// <summary>
    /// Pushes nothing and returns false only when the attack is untracked and the stack is empty.
    /// Otherwise it pushes an entry and returns true, so End belongs only to calls that returned
    /// true.
    /// </summary>
    internal static bool Begin(Attack attack)
    {
        bool shouldTrack = attack != null && attack.m_character != null && attack.m_character == Player.m_localPlayer &&
                           attack.m_multiHit && attack.m_lowerDamagePerHit &&
                           CombatConfig.CorrectTerrainMultiHit != null && CombatConfig.CorrectTerrainMultiHit.Value;
        if (shouldTrack)
        {
            ItemDrop.ItemData weapon = attack.m_weapon;
            shouldTrack = weapon != null && weapon.m_shared != null &&
                          weapon.m_shared.m_skillType != Skills.SkillType.Pickaxes &&
                          weapon.m_shared.m_skillType != Skills.SkillType.None &&
                          (int)weapon.m_shared.m_skillType != WoodCuttingSkillId;
        }
        if (!shouldTrack && (_swings == null || _swings.Count == 0)) return false;
        if (_swings == null) _swings = new List<Swing>(4);
        _swings.Add(shouldTrack ? new Swing { Attack = attack } : default(Swing));
        return true;
    }

    internal static void End()
    {
        if (_swings != null && _swings.Count > 0) _swings.RemoveAt(_swings.Count - 1);
    }

    /// <summary>
    /// Returns the native count for 0–1 or over 128 hits, a non-character target, an empty stack,
    /// the option off, or a top entry for another attack. The victim count is used only when some
    /// but not all points are characters and the ratio is at most 8. For example, 4 hits with 1
    /// victim gives 3 and returns 1, while 12 hits with 1 victim gives 9 and keeps 12.
    /// </summary>
    internal static int GetEffectiveHitCount(List<Attack.HitPoint> hits, Attack attack, IDestructible target)
    {
        int nativeCount = hits.Count;
        var targetCharacter = target as Character;
        if (nativeCount <= 1 || nativeCount > 128 || targetCharacter == null || _swings == null || _swings.Count == 0 ||
            CombatConfig.CorrectTerrainMultiHit == null || !CombatConfig.CorrectTerrainMultiHit.Value)
            return nativeCount;
        int swingIndex = _swings.Count - 1;
        Swing swing = _swings[swingIndex];
        if (swing.Attack == null || swing.Attack != attack) return nativeCount;
        // If the hit list size differs from the first read, the cached result is not trusted.
        if (swing.Counted && swing.All != nativeCount)
        {
            _changedHitLists++;
            return nativeCount;
        }
        if (!swing.Counted)
        {
            int victims = 0;
            for (int index = 0; index < nativeCount; index++)
            {
                Attack.HitPoint point = hits[index];
                if (point == null || point.go == null) continue;
                // Only hit points whose IDestructible is a Character count as victims; others,
                // such as terrain, are left out.
                var hitCharacter = point.go.GetComponent<IDestructible>() as Character;
                if (hitCharacter != null) victims++;
            }
            int effective = nativeCount;
            if (victims > 0 && victims < nativeCount)
            {
                float missingTerrainTotal = victims == 1 ? 0.75f * nativeCount : (float)nativeCount / victims;
                if (missingTerrainTotal <= 8f) effective = victims;
            }
            swing.Counted = true;
            swing.All = nativeCount;
            swing.Effective = effective;
            _swings[swingIndex] = swing;
            _countedSwings++;
        }
        if (swing.Effective < nativeCount) _correctedCountReads++;
        return swing.Effective;
    }

    internal static void SetNativePatternMatched(bool matched)
    {
        _nativePatternMatched = matched;
    }

    /// <summary>
    /// Only this thread's stack is cleared; the diagnostic counters keep their values.
    /// </summary>
    internal static void ResetSession()
    {
        if (_swings != null) _swings.Clear();
    }

    internal static string GetDiagnosticSummary()
    {
        return "nativePatternMatched=" + _nativePatternMatched +
               "; countedSwings=" + _countedSwings +
               "; correctedCountReads=" + _correctedCountReads +
               "; changedHitLists=" + _changedHitLists;
    }
}
