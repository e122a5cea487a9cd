/*
 * Adjusts the local player's melee attacks: it tracks the current attack and records when its hit
 * trigger fires. After the trigger it eases movement and rotation speed back toward normal, lets
 * block, dodge or sprint stop the attack early for a stamina cost, and buffers an attack press to
 * replay once no attack runs. TickInput drives this state machine, and the other internal entry
 * points report attack start, stop and trigger. All state is static and tied to one observed
 * attack. Whenever that attack changes or the flow becomes unusable, the captured speed factors
 * are written back before tracking restarts.
 */
using System;
using Brivovel.Core.Configuration;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using BepInEx.Configuration;
using UnityEngine;

namespace Brivovel.Features.Combat;

internal static class CombatFlowService
{
    /// <summary>
    /// Only whether the value is None is checked; any other value means a cancel button was pressed
    /// this call.
    /// </summary>
    private enum RecoveryAction
    {
        None,
        Block,
        Dodge,
        Sprint
    }

    /// <summary>
    /// The attack being tracked. When the player's current attack differs from it, tracking
    /// restarts and the old attack's speed factors are restored.
    /// </summary>
    private static Attack _observedAttack;
    /// <summary>
    /// The last local-player attack reported as stopped. A trigger that arrives for it later is
    /// rejected.
    /// </summary>
    private static Attack _stoppedAttack;
    private static int _blockedLateTriggers;
    /// <summary>
    /// _triggered is set once the observed attack's hit trigger fires. _triggeredAt, in unscaled
    /// seconds, starts the recovery timers, and _triggerFrame keeps a press in the trigger's own
    /// frame out of the buffer.
    /// </summary>
    private static bool _triggered;
    private static float _triggeredAt;
    private static int _triggerFrame = -1;
    /// <summary>
    /// Speed factors read from the attack before any change; they are valid only while
    /// _movementCaptured is true.
    /// </summary>
    private static float _originalSpeedFactor;
    private static float _originalRotationFactor;
    private static bool _movementCaptured;
    /// <summary>
    /// The pending attack press: which button, the weapon held at press time, and the unscaled time
    /// after which it is dropped.
    /// </summary>
    private static bool _bufferedAttack;
    private static bool _bufferedSecondary;
    private static ItemDrop.ItemData _bufferedWeapon;
    private static float _bufferExpiresAt;

    /// <summary>
    /// Only attacks owned by the local player are remembered, for RejectInterruptedTrigger.
    /// </summary>
    internal static void NoteAttackStopped(Attack attack)
    {
        if (attack != null && attack.m_character != null && attack.m_character == Player.m_localPlayer)
            _stoppedAttack = attack;
    }

    internal static void NoteAttackStarted() => _stoppedAttack = null;

    /// <summary>
    /// Returns true to reject a trigger for the local player's safe melee attack when the player is
    /// dead or staggering, the attack was reported stopped, or it is no longer the current attack.
    /// Any failed precondition returns false so the trigger goes ahead. Each rejection increments
    /// BlockedLateTriggerCount.
    /// </summary>
    internal static bool RejectInterruptedTrigger(Attack attack)
    {
        if (attack == null || CombatConfig.EnableCombatFlow == null || !CombatConfig.EnableCombatFlow.Value ||
            !FeatureGate.Enabled(RuntimeFeature.Equipment)) return false;
        Player player = Player.m_localPlayer;
        if (player == null || attack.m_character != player || !IsSafeMelee(player, attack)) return false;
        bool interrupted = player.IsDead() || player.IsStaggering() || _stoppedAttack == attack ||
                           player.m_currentAttack != attack;
        if (interrupted) _blockedLateTriggers++;
        return interrupted;
    }
    internal static int BlockedLateTriggerCount => _blockedLateTriggers;

    internal static void Reset(bool clearInterruptionMarker = false)
    {
        // Restoring comes first because RestoreMovement needs the observed attack and the capture
        // flag still set; the stopped marker survives unless clearInterruptionMarker is true.
        RestoreMovement(_observedAttack);
        _observedAttack = null;
        if (clearInterruptionMarker) _stoppedAttack = null;
        _triggered = false;
        _triggeredAt = 0f;
        _triggerFrame = -1;
        _movementCaptured = false;
        _bufferedAttack = false;
        _bufferedSecondary = false;
        _bufferedWeapon = null;
        _bufferExpiresAt = 0f;
    }

    internal static void TickInput()
    {
        Player player = Player.m_localPlayer;
        if (!CanUse(player))
        {
            Reset();
            return;
        }

        Attack attack = player.m_currentAttack;
        if (attack != _observedAttack)
        {
            RestoreMovement(_observedAttack);
            _observedAttack = attack;
            // The buffer is dropped when a new attack starts but kept when the attack becomes
            // null, so it can be replayed below.
            if (attack != null) ClearAttackBuffer();
            _triggered = false;
            _triggeredAt = 0f;
            _triggerFrame = -1;
            _movementCaptured = false;
        }

        if (attack != null && IsSafeMelee(player, attack))
        {
            CaptureBufferedAttackInput();
            // Before the trigger only the rotation assist applies; after it, recovery smoothing
            // and the cancel check run every call.
            if (_triggered)
            {
                ApplyRecoverySmoothing(attack);
                TryRecoveryCancel(player, attack);
            }
            else ApplyWindupRotation(attack);
        }
        else
        {
            // A non-melee or finished attack gets its factors back; the buffered press is replayed
            // only when no attack is running.
            RestoreMovement(_observedAttack);
            if (attack == null) TryConsumeAttackBuffer(player);
        }
    }

    /// <summary>
    /// Marks the hit moment of the player's current safe melee attack and captures its baseline
    /// speed factors before smoothing changes them. If TickInput has not yet seen this attack,
    /// tracking switches to it here.
    /// </summary>
    internal static void OnAttackTrigger(Attack attack)
    {
        Player player = Player.m_localPlayer;
        if (attack == null || !CanUse(player) || player.m_currentAttack != attack || !IsSafeMelee(player, attack)) return;
        if (attack != _observedAttack)
        {
            RestoreMovement(_observedAttack);
            _observedAttack = attack;
            ClearAttackBuffer();
            _movementCaptured = false;
        }
        _triggered = true;
        _triggeredAt = Time.unscaledTime;
        _triggerFrame = Time.frameCount;
        CaptureMovement(attack);
    }

    /// <summary>
    /// True only for a living local player with no queued hand transition, the feature gate and
    /// config on, no stagger, attachment or teleport, the HUD layout editor closed, the
    /// compatibility check false, and no pause, menu, inventory, console or text input.
    /// </summary>
    private static bool CanUse(Player player) => player != null && !player.IsDead() &&
                                                !EquipmentTransitionCoordinator.HasQueuedHandTransition(player) &&
           FeatureGate.Enabled(RuntimeFeature.Equipment) && CombatConfig.EnableCombatFlow != null && CombatConfig.EnableCombatFlow.Value &&
           !player.IsStaggering() && !player.IsAttached() && !player.IsTeleporting() &&
           !Interface.HudLayoutEditorService.IsOpen &&
           !ZenCombatCompatibility.IsLoaded() &&
           !Game.IsPaused() && !Menu.IsVisible() && !InventoryGui.IsVisible() && !Console.IsVisible() &&
           !TextInput.IsVisible();

    /// <summary>
    /// Waits for the configured delay after the trigger, clamped to 0–0.3 s, and needs stamina for
    /// a share of the attack's cost. For example, stamina 20 at percent 0.25 costs 5, and costs of
    /// 0.01 or less are free. Stamina is charged only after Stop succeeds. Clearing _observedAttack
    /// makes the next TickInput re-check tracking against the current attack.
    /// </summary>
    private static void TryRecoveryCancel(Player player, Attack attack)
    {
        RecoveryAction action = ReadRecoveryAction();
        if (action == RecoveryAction.None) return;
        float delay = CombatConfig.RecoveryCancelDelaySeconds != null
            ? Mathf.Clamp(CombatConfig.RecoveryCancelDelaySeconds.Value, 0f, 0.3f)
            : 0f;
        if (Time.unscaledTime - _triggeredAt < delay) return;
        float staminaCost = ResolveAttackStamina(attack) *
                            Mathf.Clamp(CombatConfig.RecoveryCancelStaminaPercent != null
                                            ? CombatConfig.RecoveryCancelStaminaPercent.Value
                                            : 0.25f, 0f, 1f);
        if (staminaCost > 0.01f && !player.HaveStamina(staminaCost)) return;

        try { attack.Stop(); }
        catch (Exception exception)
        {
            ModLog.DebugOnce("combat-flow-stop", "Combat", "Attack.Stop failed during recovery cancel: " + exception.Message);
            return;
        }
        if (staminaCost > 0.01f) player.UseStamina(staminaCost);
        RestoreMovement(attack);
        _observedAttack = null;
        _triggered = false;
    }

    /// <summary>
    /// Block is checked first, then dodge, then sprint; the first enabled button pressed down this
    /// call wins.
    /// </summary>
    private static RecoveryAction ReadRecoveryAction()
    {
        if (CombatConfig.CancelRecoveryWithBlock != null && CombatConfig.CancelRecoveryWithBlock.Value && ZInput.GetButtonDown("Block"))
            return RecoveryAction.Block;
        if (CombatConfig.CancelRecoveryWithDodge != null && CombatConfig.CancelRecoveryWithDodge.Value && ZInput.GetButtonDown("AltDodge"))
            return RecoveryAction.Dodge;
        if (CombatConfig.CancelRecoveryWithSprint != null && CombatConfig.CancelRecoveryWithSprint.Value && ZInput.GetButtonDown("Run"))
            return RecoveryAction.Sprint;
        return RecoveryAction.None;
    }

    /// <summary>
    /// Records a press made after the trigger frame. A later press overwrites an earlier one and
    /// renews the expiry, and secondary wins when both buttons are pressed together. The window is
    /// clamped to 0.05–0.35 s, so 0.15 s pressed at t=10.00 expires at 10.15.
    /// </summary>
    private static void CaptureBufferedAttackInput()
    {
        if (CombatConfig.EnableAttackInputBuffer == null || !CombatConfig.EnableAttackInputBuffer.Value ||
            !_triggered || Time.frameCount == _triggerFrame) return;
        bool primary = ZInput.GetButtonDown("Attack");
        bool secondary = ZInput.GetButtonDown("SecondAttack");
        if (!primary && !secondary) return;
        _bufferedAttack = true;
        _bufferedSecondary = secondary;
        Player player = Player.m_localPlayer;
        _bufferedWeapon = _observedAttack != null
            ? _observedAttack.m_weapon ?? (player != null
                ? player.GetCurrentWeapon()
                : null)
            : null;
        float duration = Mathf.Clamp(CombatConfig.AttackInputBufferSeconds != null ? CombatConfig.AttackInputBufferSeconds.Value : 0.15f, 0.05f, 0.35f);
        _bufferExpiresAt = Time.unscaledTime + duration;
    }

    /// <summary>
    /// Drops the buffer once it has expired, no weapon was recorded, or the held weapon differs
    /// from the recorded one. If StartAttack refuses, the buffer stays and is retried on later
    /// calls until expiry; an exception clears it.
    /// </summary>
    private static void TryConsumeAttackBuffer(Player player)
    {
        if (!_bufferedAttack) return;
        if (Time.unscaledTime > _bufferExpiresAt || _bufferedWeapon == null ||
            player.GetCurrentWeapon() != _bufferedWeapon)
        {
            ClearAttackBuffer();
            return;
        }
        try
        {
            if (player.StartAttack(null, _bufferedSecondary)) ClearAttackBuffer();
        }
        catch (Exception exception)
        {
            ModLog.DebugOnce("combat-flow-buffer", "Combat", "Buffered StartAttack failed: " + exception.Message);
            ClearAttackBuffer();
        }
    }

    private static void ClearAttackBuffer()
    {
        _bufferedAttack = false;
        _bufferedSecondary = false;
        _bufferedWeapon = null;
        _bufferExpiresAt = 0f;
    }

    /// <summary>
    /// The baseline is taken once per capture, so factors that were already modified are never
    /// recorded as the originals.
    /// </summary>
    private static void CaptureMovement(Attack attack)
    {
        if (_movementCaptured || attack == null) return;
        _originalSpeedFactor = attack.m_speedFactor;
        _originalRotationFactor = attack.m_speedFactorRotation;
        _movementCaptured = true;
    }

    /// <summary>
    /// Before the trigger, scales the captured rotation baseline by the configured factor, clamped
    /// to 1–1.4, and caps the result at 1. Baseline 0.5 with factor 1.1 gives 0.55, and baseline
    /// 0.95 gives 1. Working from the baseline each call keeps the boost from compounding.
    /// </summary>
    private static void ApplyWindupRotation(Attack attack)
    {
        if (attack == null || _triggered || CombatConfig.EnableWindupRotationAssist == null ||
            !CombatConfig.EnableWindupRotationAssist.Value) return;
        CaptureMovement(attack);
        if (!_movementCaptured) return;
        float factor = Mathf.Clamp(CombatConfig.WindupRotationFactor != null
                                       ? CombatConfig.WindupRotationFactor.Value
                                       : 1.1f, 1f, 1.4f);
        attack.m_speedFactorRotation = Mathf.Min(1f, _originalRotationFactor * factor);
    }

    /// <summary>
    /// Moves both factors from their baseline toward 1 over separate windows measured from the
    /// trigger. Movement is linear, so baseline 0.2 over 0.35 s reaches 0.6 at 0.175 s. Rotation
    /// follows a smoothstep curve, so a quarter of its window gives progress 0.15625.
    /// </summary>
    private static void ApplyRecoverySmoothing(Attack attack)
    {
        if (CombatConfig.EnableRecoveryMovementSmoothing == null || !CombatConfig.EnableRecoveryMovementSmoothing.Value ||
            !_movementCaptured || attack == null) return;
        float seconds = Mathf.Clamp(CombatConfig.RecoveryMovementSeconds != null ? CombatConfig.RecoveryMovementSeconds.Value : 0.35f, 0.05f, 1f);
        float progress = Mathf.Clamp01((Time.unscaledTime - _triggeredAt) / seconds);
        attack.m_speedFactor = Mathf.Lerp(_originalSpeedFactor, 1f, progress);
        float rotationSeconds = Mathf.Clamp(CombatConfig.RecoveryRotationSeconds != null ? CombatConfig.RecoveryRotationSeconds.Value : 0.22f, 0.05f, 1f);
        float rotationProgress = Mathf.Clamp01((Time.unscaledTime - _triggeredAt) / rotationSeconds);
        rotationProgress = rotationProgress * rotationProgress * (3f - 2f * rotationProgress);
        attack.m_speedFactorRotation = Mathf.Lerp(_originalRotationFactor, 1f, rotationProgress);
    }

    /// <summary>
    /// Clearing the capture flag makes later calls do nothing until a new capture, so the baseline
    /// is written back once.
    /// </summary>
    private static void RestoreMovement(Attack attack)
    {
        if (!_movementCaptured || attack == null) return;
        attack.m_speedFactor = _originalSpeedFactor;
        attack.m_speedFactorRotation = _originalRotationFactor;
        _movementCaptured = false;
    }

    /// <summary>
    /// Accepts one- or two-handed weapons whose skill is not bows, crossbows or either magic. It
    /// rejects any animation name containing jump, leap or throw, ignoring case. The weapon comes
    /// from the attack, or from the player's hands if the attack has none.
    /// </summary>
    internal static bool IsSafeMelee(Player player, Attack attack)
    {
        if (player == null || attack == null) return false;
        ItemDrop.ItemData weapon = attack.m_weapon != null ? attack.m_weapon : player.GetCurrentWeapon();
        if (weapon == null || weapon.m_shared == null) return false;
        Skills.SkillType skill = weapon.m_shared.m_skillType;
        ItemDrop.ItemData.ItemType type = weapon.m_shared.m_itemType;
        if (type != ItemDrop.ItemData.ItemType.OneHandedWeapon &&
            type != ItemDrop.ItemData.ItemType.TwoHandedWeapon) return false;
        if (skill == Skills.SkillType.Bows || skill == Skills.SkillType.Crossbows ||
            skill == Skills.SkillType.ElementalMagic || skill == Skills.SkillType.BloodMagic) return false;
        string animation = attack.m_attackAnimation ?? string.Empty;
        if (animation.IndexOf("jump", StringComparison.OrdinalIgnoreCase) >= 0 ||
            animation.IndexOf("leap", StringComparison.OrdinalIgnoreCase) >= 0 ||
            animation.IndexOf("throw", StringComparison.OrdinalIgnoreCase) >= 0) return false;
        return true;
    }

    /// <summary>
    /// NaN, infinity, negative values and exceptions all become 0, which makes the cancel cost
    /// nothing.
    /// </summary>
    private static float ResolveAttackStamina(Attack attack)
    {
        if (attack == null) return 0f;
        try
        {
            float value = attack.GetAttackStamina();
            return float.IsNaN(value) || float.IsInfinity(value) ? 0f : Mathf.Max(0f, value);
        }
        catch { return 0f; }
    }
}
