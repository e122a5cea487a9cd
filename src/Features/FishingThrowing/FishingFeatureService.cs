/*
 * Adjusts fish during fishing: when a fish awakes or is hooked, a FishingRuntimeState component on
 * it records the fish's original depth and stamina values, and depth range and hook difficulty are
 * then recomputed from that snapshot and the current config rather than from the already changed
 * fields. The service also awards Fishing XP for spearfishing, shows a throttled local "stop
 * reeling" message with a water sound when the hooked fish tries to escape, and hides repeated
 * fishing messages. Missing config entries fall back to hard-coded defaults, and a missing master
 * toggle counts as enabled.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Brivovel.Features.FishingThrowing;

internal static class FishingFeatureService
{
    /// <summary>
    /// Looked up by reflection over public and non-public instance methods; if it is null,
    /// OnFishEscape finds no owner and shows nothing.
    /// </summary>
    private static readonly MethodInfo FishingFloatGetOwner = typeof(FishingFloat).GetMethod("GetOwner", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    /// <summary>
    /// Only the single last shown fishing message and its unscaled time are kept for
    /// ShouldSuppressMessage to compare against; Reset clears both.
    /// </summary>
    private static string _lastFishingMessage;
    private static float _lastFishingMessageTime;

    internal static void OnFishAwake(Fish fish)
    {
        if (!Enabled() || fish == null) return;
        // Reusing an existing component keeps the snapshot from the first awake, because Capture
        // ignores later calls.
        var state = fish.GetComponent<FishingRuntimeState>();
        if (state == null) state = fish.gameObject.AddComponent<FishingRuntimeState>();
        state.Capture(fish);
        ApplyDepth(fish, state);
    }

    internal static void OnFishHooked(Fish fish, FishingFloat fishingFloat)
    {
        if (!Enabled() || fish == null) return;
        var state = fish.GetComponent<FishingRuntimeState>();
        if (state == null)
        {
            state = fish.gameObject.AddComponent<FishingRuntimeState>();
            // Captured only when the component is new; an existing one keeps its first snapshot.
            state.Capture(fish);
        }

        state.HookFloat = fishingFloat;
        // A long-past time lets the first escape cue for this hook fire at once instead of waiting
        // out the 2 second gap in OnFishEscape.
        state.LastEscapeCueTime = -999f;
        if (fishingFloat == null)
        {
            // A null float means the fish is no longer hooked, so its stamina values go back to
            // the captured originals.
            state.RestoreHookDifficulty(fish);
            return;
        }

        int quality = ResolveQuality(fish);
        float perQuality = FishingThrowingConfig.FishingDifficultyPerQuality != null
            ? Mathf.Max(0f, FishingThrowingConfig.FishingDifficultyPerQuality.Value)
            : 0.15f;
        // Quality 1 gives 1; quality 3 with 0.15 per step gives 1 + 2 * 0.15 = 1.3. Scaling the
        // captured base rather than the current field keeps repeated hooks from compounding.
        float multiplier = 1f + Mathf.Max(0, quality - 1) * perQuality;
        fish.m_staminaUse = state.BaseStaminaUse * multiplier;
        fish.m_escapeStaminaUse = state.BaseEscapeStaminaUse * multiplier;
        fish.m_escapeMaxPerLevel = state.BaseEscapeMaxPerLevel * multiplier;
    }

    internal static void ApplyDepth(Fish fish, FishingRuntimeState state)
    {
        if (fish == null || state == null) return;
        bool enabled = FishingThrowingConfig.FishingDeeperSwimming == null || FishingThrowingConfig.FishingDeeperSwimming.Value;
        if (!enabled)
        {
            state.RestoreDepth(fish);
            return;
        }

        float multiplier = FishingThrowingConfig.FishingDepthMultiplier != null
            ? Mathf.Clamp(FishingThrowingConfig.FishingDepthMultiplier.Value, 1f, 3f)
            : 1.35f;
        fish.m_minDepth = state.BaseMinDepth;
        // With base 4 and multiplier 1.35 the maximum becomes 5.4; Max keeps a negative base such
        // as -2 at -2 instead of -2.7. Minimum depth is reset to its original value.
        fish.m_maxDepth = Mathf.Max(state.BaseMaxDepth, state.BaseMaxDepth * multiplier);
    }

    internal static void AwardSpearfishingXp(Player player)
    {
        // Only the local player gains XP, and a setting of 0 skips the raise.
        if (!Enabled() || player == null || player != Player.m_localPlayer) return;
        const Skills.SkillType fishing = Skills.SkillType.Fishing;
        float amount = FishingThrowingConfig.SpearfishingXp != null
            ? Mathf.Max(0f, FishingThrowingConfig.SpearfishingXp.Value)
            : 0.5f;
        if (amount <= 0f) return;
        player.RaiseSkill(fishing, amount);
    }

    internal static bool IsFishingRod(ItemDrop.ItemData item)
    {
        if (item == null || item.m_shared == null) return false;
        // A rod is anything using the Fishing skill or whose drop prefab is named exactly
        // FishingRod.
        return item.m_shared.m_skillType == Skills.SkillType.Fishing ||
               string.Equals(item.m_dropPrefab != null ? item.m_dropPrefab.name : string.Empty, "FishingRod", StringComparison.Ordinal);
    }

    internal static void OnFishEscape(Fish fish)
    {
        if (!Enabled() || fish == null || FishingThrowingConfig.FishFightFeedback == null || !FishingThrowingConfig.FishFightFeedback.Value) return;
        FishingRuntimeState state = fish.GetComponent<FishingRuntimeState>();
        // Needs a fish that is still hooked and at least 2 unscaled seconds since its last cue.
        if (state == null || state.HookFloat == null || Time.unscaledTime - state.LastEscapeCueTime < 2f) return;

        Player owner = null;
        try
        {
            if (FishingFloatGetOwner != null)
                owner = FishingFloatGetOwner.Invoke(state.HookFloat, null) as Player;
        }
        catch { }

        if (owner == null || owner != Player.m_localPlayer) return;
        state.LastEscapeCueTime = Time.unscaledTime;
        string key = "$norlazo_fishing_stop_reeling";
        string text = Localization.instance != null
            ? Localization.instance.Localize(key)
            : null;
        // Falls back to English when localization is absent or returns the key itself, with or
        // without its leading $.
        if (string.IsNullOrEmpty(text) || text == key || text == "norlazo_fishing_stop_reeling")
            text = "Stop reeling!";
        owner.Message(MessageHud.MessageType.Center, text);
        TryPlayFishFightCue(fish.transform.position);
    }

    private static void TryPlayFishFightCue(Vector3 position)
    {
        if (ZNetScene.instance == null) return;
        // Only the first of these prefabs that exists is spawned; if none exist nothing plays.
        string[] candidates = { "sfx_land_water", "sfx_blob_jump", "sfx_blob_land" };
        for (int i = 0; i < candidates.Length; i++)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(candidates[i]);
            if (prefab == null) continue;
            UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
            return;
        }
    }

    internal static bool ShouldSuppressMessage(Player player, string message)
    {
        if (player == null || player != Player.m_localPlayer ||
            FishingThrowingConfig.FishingMessageThrottle == null ||
            !FishingThrowingConfig.FishingMessageThrottle.Value ||
            string.IsNullOrEmpty(message) ||
            !LooksLikeFishingMessage(message)) return false;

        float now = Time.unscaledTime;
        // An identical message within 1.25 s of the last shown one is hidden. The timestamp moves
        // only when a message is shown, so one repeated every second shows at 0 s, is hidden at 1
        // s and shows again at 2 s; alternating A, B, A is never hidden.
        if (string.Equals(_lastFishingMessage, message, StringComparison.Ordinal) && now - _lastFishingMessageTime < 1.25f)
            return true;

        _lastFishingMessage = message;
        _lastFishingMessageTime = now;
        return false;
    }

    internal static void Reset()
    {
        _lastFishingMessage = null;
        _lastFishingMessageTime = 0f;
    }

    private static int ResolveQuality(Fish fish)
    {
        ItemDrop drop = fish != null ? fish.GetComponent<ItemDrop>() : null;
        // Quality comes from the fish's ItemDrop and is floored at 1; without one it is 1.
        return drop != null && drop.m_itemData != null ? Mathf.Max(1, drop.m_itemData.m_quality) : 1;
    }

    private static bool LooksLikeFishingMessage(string message)
    {
        // Plain substring test on lowercased text, so a message containing any of these fragments
        // anywhere counts as fishing-related.
        string text = message.ToLowerInvariant();
        return text.Contains("fish") || text.Contains("bait") || text.Contains("hook") ||
               text.Contains("line") || text.Contains("$msg_fish") || text.Contains("$hud_fish");
    }

    private static bool Enabled()
    {
        return FishingThrowingConfig.FishingEnhancements == null ||
               FishingThrowingConfig.FishingEnhancements.Value;
    }
}

/// <summary>
/// Per-fish snapshot of the values the service changes, plus the current hook float and the time of
/// the last escape cue.
/// </summary>
internal sealed class FishingRuntimeState : MonoBehaviour
{
    internal float BaseMinDepth;
    internal float BaseMaxDepth;
    internal float BaseStaminaUse;
    internal float BaseEscapeStaminaUse;
    internal float BaseEscapeMaxPerLevel;
    internal FishingFloat HookFloat;
    internal float LastEscapeCueTime = -999f;
    /// <summary>
    /// Set by the first Capture; restores do nothing until a snapshot exists, and later captures
    /// never overwrite it.
    /// </summary>
    private bool _captured;

    internal void Capture(Fish fish)
    {
        if (_captured || fish == null) return;
        _captured = true;
        BaseMinDepth = fish.m_minDepth;
        BaseMaxDepth = fish.m_maxDepth;
        BaseStaminaUse = fish.m_staminaUse;
        BaseEscapeStaminaUse = fish.m_escapeStaminaUse;
        BaseEscapeMaxPerLevel = fish.m_escapeMaxPerLevel;
    }

    internal void RestoreDepth(Fish fish)
    {
        if (!_captured || fish == null) return;
        fish.m_minDepth = BaseMinDepth;
        fish.m_maxDepth = BaseMaxDepth;
    }

    internal void RestoreHookDifficulty(Fish fish)
    {
        if (!_captured || fish == null) return;
        fish.m_staminaUse = BaseStaminaUse;
        fish.m_escapeStaminaUse = BaseEscapeStaminaUse;
        fish.m_escapeMaxPerLevel = BaseEscapeMaxPerLevel;
    }
}
