/*
 * Adds a shield bash for the local player. TryStart checks input and player state, charges
 * stamina, records a pending bash and fires the animation trigger. The ShieldBashAnimationEvent
 * component, placed on the animator's object by AttachReceiver, calls OnAnimationHit at the hit
 * frame. That call consumes the pending bash once and strikes up to two enemies in a cone in
 * front. All state is static and shared by these calls, and Reset clears it.
 */
using UnityEngine;

namespace Brivovel.Features.Combat;

internal static class ShieldBashService
{
    /// <summary>
    /// Full-path hash used both to confirm the animator has the bash state and to check that it is
    /// playing when the hit event arrives.
    /// </summary>
    private static readonly int StateHash = Animator.StringToHash("Base Layer.shieldbash_bal");
    /// <summary>
    /// The player whose bash is pending. Together with the expiry time and the consumed flag, it
    /// limits each bash to a single hit inside its window.
    /// </summary>
    private static Player? _pendingPlayer;
    private static float _pendingExpires;
    /// <summary>
    /// Earliest unscaled time at which a new bash may start.
    /// </summary>
    private static float _nextAllowed;
    private static bool _hitConsumed;

    internal static void Reset()
    {
        _pendingPlayer = null;
        _pendingExpires = 0.0f;
        _nextAllowed = 0.0f;
        _hitConsumed = false;
    }

    /// <summary>
    /// Adds the event receiver only if it is absent, so repeated calls are harmless.
    /// </summary>
    internal static void AttachReceiver(Character character)
    {
        if (character is not Player player || player.m_animator == null)
            return;

        GameObject go = player.m_animator.gameObject;
        if (go.GetComponent<ShieldBashAnimationEvent>() == null)
            go.AddComponent<ShieldBashAnimationEvent>();
    }

    /// <summary>
    /// Starts a bash only when Block and Attack are held together on a primary attack, a shield is
    /// in the left hand, and the player is free to act.
    /// </summary>
    internal static bool TryStart(Humanoid humanoid, bool secondaryAttack)
    {
        if ((CombatConfig.EnableShieldBash != null && CombatConfig.EnableShieldBash.Value &&
             Core.Configuration.FeatureGate.Enabled(Core.Configuration.RuntimeFeature.Survival)) &&
            !secondaryAttack && ZInput.GetButton("Block") && ZInput.GetButton("Attack") &&
            humanoid is Player player && player == Player.m_localPlayer && !player.IsDead() && !player.IsStaggering() &&
            !player.InAttack() && !player.InDodge() && !player.InPlaceMode() &&
            player.m_leftItem is { m_shared: not null } &&
            player.m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield &&
            player.m_animator != null && player.m_zanim != null &&
            player.m_animator.HasState(0, StateHash))
        {
            // Refuses during cooldown, and while an earlier bash is still pending and unused.
            if (Time.unscaledTime < _nextAllowed || _pendingPlayer == player && !_hitConsumed &&
                Time.unscaledTime < _pendingExpires)
                return false;

            float stamina = Mathf.Clamp(CombatConfig.ShieldBashStamina != null ? CombatConfig.ShieldBashStamina.Value : 15.0f, 0.0f, 60.0f);
            // Requires 0.1 more than the cost. A cost of 0 skips the stamina check entirely.
            if (stamina > 0.0f && !player.HaveStamina(stamina + 0.1f))
                return false;

            AttachReceiver(player);
            if (stamina > 0.0f)
                player.UseStamina(stamina);

            _pendingPlayer = player;
            _hitConsumed = false;
            _pendingExpires = Time.unscaledTime + 1.5f;
            // The cooldown is clamped to 1–15 s, so a configured 0.5 becomes 1 s.
            _nextAllowed = Time.unscaledTime + Mathf.Clamp(CombatConfig.ShieldBashCooldown != null ? CombatConfig.ShieldBashCooldown.Value : 3.0f, 1.0f, 15.0f);
            player.m_zanim.SetTrigger("shieldbash_bal");
            return true;
        }
        return false;
    }

    /// <summary>
    /// True only for the pending player, before the hit lands and within the 1.5 s window.
    /// </summary>
    internal static bool IsCurrentBash(Humanoid humanoid) => humanoid == _pendingPlayer && !_hitConsumed && Time.unscaledTime <= _pendingExpires;

    internal static void OnAnimationHit(ShieldBashAnimationEvent receiver)
    {
        if (CombatConfig.EnableShieldBash == null || !CombatConfig.EnableShieldBash.Value)
            return;
        Player? player = _pendingPlayer;
        // Ignores events from another animator, and events that arrive after the animator has left
        // the bash state.
        if (player == null || player != Player.m_localPlayer || receiver == null || player.m_animator == null ||
            receiver.gameObject != player.m_animator.gameObject || player.m_animator.GetCurrentAnimatorStateInfo(0).fullPathHash != StateHash ||
            _hitConsumed || Time.unscaledTime > _pendingExpires || player.m_leftItem == null ||
            player.m_leftItem.m_shared == null ||
            player.m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield || player.IsDead() ||
            player.IsStaggering())
            return;

        // The bash is consumed before the facing check, so a degenerate forward vector ends it
        // without a hit.
        _hitConsumed = true;
        Vector3 origin = player.transform.position;
        Vector3 forward = player.transform.forward;
        forward.y = 0.0f;
        if (forward.sqrMagnitude < 0.01f)
            return;
        forward.Normalize();

        float damage = Mathf.Clamp(CombatConfig.ShieldBashBluntDamage != null ? CombatConfig.ShieldBashBluntDamage.Value : 5.0f, 0.0f, 30.0f);
        float push = Mathf.Clamp(CombatConfig.ShieldBashPushForce != null ? CombatConfig.ShieldBashPushForce.Value : 18.0f, 0.0f, 40.0f);
        // Holds at most two targets, taken in enumeration order rather than by distance.
        Character[] hits = new Character[2];
        int count = 0;
        foreach (Character candidate in Character.GetAllCharacters())
        {
            if (candidate == null || candidate == player || candidate.IsPlayer() || candidate.IsTamed() ||
                candidate.IsDead() || candidate.GetBaseAI() == null || !BaseAI.IsEnemy(candidate, player))
                continue;
            Vector3 toTarget = candidate.GetCenterPoint() - origin;
            toTarget.y = 0.0f;
            float distanceSqr = toTarget.sqrMagnitude;
            // Keeps horizontal distances from 0.2 m (0.04 = 0.2²) to 2.3 m (5.29 = 2.3²) and
            // directions within about 50° of forward (dot 0.64).
            if (distanceSqr is < 0.04f or > 5.29f || Vector3.Dot(forward, toTarget.normalized) < 0.64f)
                continue;

            Vector3 attackerChest = player.GetCenterPoint();
            Vector3 targetChest = candidate.GetCenterPoint();
            int solid = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece");
            // Solid geometry between the two chests blocks the hit.
            if (Physics.Linecast(attackerChest, targetChest, solid))
                continue;

            hits[count++] = candidate;
            if (count == hits.Length)
                break;
        }

        for (int i = 0; i < count; ++i)
        {
            Character target = hits[i];
            if (target == null || target.IsDead())
                continue;
            Vector3 direction = target.GetCenterPoint() - origin;
            direction.y = 0.0f;
            HitData hit = new();
            hit.m_damage.m_blunt = damage;
            // Bosses get a quarter of the push, for example 18 becomes 4.5.
            hit.m_pushForce = target.IsBoss() ? push * 0.25f : push;
            hit.m_staggerMultiplier = 1.2f;
            hit.m_skill = Skills.SkillType.Blocking;
            // The hit can still be blocked or dodged by the target.
            hit.m_blockable = true;
            hit.m_dodgeable = true;
            hit.m_hitType = HitData.HitType.PlayerHit;
            hit.m_point = target.GetCenterPoint();
            hit.m_dir = direction.normalized;
            hit.SetAttacker(player);
            target.Damage(hit);
        }
    }
}

/// <summary>
/// Receives the animation event on the animator's GameObject and forwards it to ShieldBashService.
/// DisallowMultipleComponent keeps a single receiver per object.
/// </summary>
[DisallowMultipleComponent]
public sealed class ShieldBashAnimationEvent : MonoBehaviour
{
    public void NORLAZO_ShieldBashHit() => ShieldBashService.OnAnimationHit(this);
}
