/*
 * Gives the local player two rewards while a matching source status effect is active: a momentum
 * status effect after a kill, and a small heal after a successful block. Each reward has its own
 * cooldown in unscaled time, and killed characters are remembered so one death is rewarded at most
 * once.
 */
using System.Runtime.CompilerServices;
using Brivovel.Core.Configuration;
using RuntimeFeature = Brivovel.Core.Configuration.RuntimeFeature;
using Brivovel.Core.Compatibility;
using BepInEx.Configuration;
using UnityEngine;

namespace Brivovel.Features.Combat;

internal static class CombatReactiveEffectService
{
    /// <summary>
    /// Status effect hashes: two source effects that enable the rewards and the momentum effect
    /// that is granted.
    /// </summary>
    private static readonly int KillSource = BrivovelHashCompat.StableHash("SE_ReactiveKillMomentumSource_bal");
    private static readonly int BlockSource = BrivovelHashCompat.StableHash("SE_ReactiveBlockRenewalSource_bal");
    private static readonly int KillMomentum = BrivovelHashCompat.StableHash("SE_ReactiveKillMomentum_bal");
    /// <summary>
    /// Victims already rewarded, held with weak keys. Reset swaps in a new table instead of
    /// clearing it.
    /// </summary>
    private static ConditionalWeakTable<Character, object> _killedCharacters = new ConditionalWeakTable<Character, object>();
    private static float _nextKill;
    private static float _nextBlock;

    internal static void Reset()
    {
        _killedCharacters = new ConditionalWeakTable<Character, object>();
        _nextKill = 0f;
        _nextBlock = 0f;
    }

    /// <summary>
    /// Rewards only a hit that left a previously living victim dead, made by the local player
    /// against another character, once per victim and outside the cooldown. The cooldown is clamped
    /// to 1–120 s with a default of 12. The marker and cooldown are set before the momentum effect
    /// is looked up, so they apply even if ObjectDB lacks it.
    /// </summary>
    internal static void OnResolvedDamage(Character victim, HitData hit, bool wasAlive)
    {
        if (!Enabled || !wasAlive || victim == null || hit == null || !victim.IsDead()) return;
        Player player = Player.m_localPlayer;
        if (player == null || victim == player || player.m_seman == null || player.IsDead() || !player.m_seman.HaveStatusEffect(KillSource) ||
            Time.unscaledTime < _nextKill) return;
        Character attacker;
        try { attacker = hit.GetAttacker(); }
        catch { return; }
        object marker;
        if (attacker != player || _killedCharacters.TryGetValue(victim, out marker)) return;

        _killedCharacters.Add(victim, new object());
        _nextKill = Time.unscaledTime + Mathf.Clamp(CombatConfig.ReactiveKillCooldown != null ? CombatConfig.ReactiveKillCooldown.Value : 12f, 1f, 120f);
        if (ObjectDB.instance != null && ObjectDB.instance.GetStatusEffect(KillMomentum) != null)
            player.m_seman.AddStatusEffect(KillMomentum, true);
    }

    /// <summary>
    /// Heals by the configured amount, clamped to 0–20 with a default of 3. The cooldown, 1–120 s
    /// with a default of 20, starts even when the heal is 0.
    /// </summary>
    internal static void OnSuccessfulBlock(Humanoid blocker, HitData hit, bool blocked)
    {
        if (!Enabled || !blocked || hit == null) return;
        Player player = Player.m_localPlayer;
        if (blocker != player || player == null || player.IsDead() || player.m_seman == null || !player.m_seman.HaveStatusEffect(BlockSource) ||
            Time.unscaledTime < _nextBlock) return;
        _nextBlock = Time.unscaledTime + Mathf.Clamp(CombatConfig.ReactiveBlockCooldown != null ? CombatConfig.ReactiveBlockCooldown.Value : 20f, 1f, 120f);
        float heal = Mathf.Clamp(CombatConfig.ReactiveBlockHeal != null ? CombatConfig.ReactiveBlockHeal.Value : 3f, 0f, 20f);
        if (heal > 0f) player.Heal(heal, true);
    }

    private static bool Enabled => FeatureGate.Enabled(RuntimeFeature.Equipment) && CombatConfig.EnableReactiveEffects != null && CombatConfig.EnableReactiveEffects.Value;
}
