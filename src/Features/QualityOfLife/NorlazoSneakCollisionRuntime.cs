/*
 * Shortens the local player's upright capsule collider while the player crouches on the ground,
 * and puts back the saved standing height and center afterwards. Tick, called with the player,
 * saves the standing size just before adjusting and records the values it applied. RestoreCollider
 * writes the standing values back only if the collider still holds exactly the applied values, so
 * a size set by other code is not overwritten. Reset restores and forgets the owner.
 */
using UnityEngine;

namespace Brivovel.Features.QualityOfLife;

/// Shortens the local player's capsule collider while crouching and restores it afterwards.
internal static class NorlazoSneakCollisionRuntime
{
    private static Player _owner;
    private static CapsuleCollider _appliedCollider;
    private static float _standingHeight;
    private static Vector3 _standingCenter;
    private static bool _adjusted;
    private static float _appliedHeight;
    private static Vector3 _appliedCenter;

    internal static void Tick(Player player)
    {
        if (player == null || player != Player.m_localPlayer) return;

        CapsuleCollider collider = player.GetCollider();
        // Direction 1 is the Y axis; a missing or non-vertical capsule is never adjusted, and any
        // earlier change is undone.
        if (collider == null || collider.direction != 1) { RestoreCollider(); return; }
        // A different player, or a new collider after an adjustment, means the saved state no
        // longer belongs to this collider, so it is restored and the state taken again.
        if (_owner != player || (_adjusted && _appliedCollider != collider))
        {
            RestoreCollider();
            _owner = player;
            _standingHeight = collider.height;
            _standingCenter = collider.center;
            _adjusted = false;
        }

        bool active = MicDropAndSneakConfig.CollisionChange != null && MicDropAndSneakConfig.CollisionChange.Value &&
                      !player.IsDead() && !player.IsTeleporting() && player.IsCrouching() && player.IsOnGround();
        if (active && !_adjusted)
        {
            _standingHeight = collider.height;
            _standingCenter = collider.center;
            // The multiplier is clamped to 0.75–1 and the height never goes below the capsule's
            // diameter: with height 2, radius 0.5 and multiplier 0.9, the new height is max(1,
            // 1.8) = 1.8.
            collider.height = Mathf.Max(2f * collider.radius, _standingHeight * Mathf.Clamp(MicDropAndSneakConfig.CollisionHeightMultiplier.Value, 0.75f, 1f));
            _appliedHeight = collider.height;
            // The center moves down by half the height lost, here (2 − 1.8) × 0.5 = 0.1, so the
            // bottom of the capsule stays on the ground.
            collider.center = _standingCenter - Vector3.up * ((_standingHeight - _appliedHeight) * 0.5f);
            _appliedCenter = collider.center;
            _appliedCollider = collider;
            _adjusted = true;
        }
        else if (!active && _adjusted)
        {
            RestoreCollider();
        }
    }

    private static void RestoreCollider()
    {
        CapsuleCollider collider = _appliedCollider;
        // If other code has since changed the height or center, the standing values are not
        // written back, but the adjusted state is still cleared.
        if (_adjusted && collider != null && Mathf.Abs(collider.height - _appliedHeight) < 0.001f &&
            (collider.center - _appliedCenter).sqrMagnitude < 1e-6f)
        {
            collider.height = _standingHeight;
            collider.center = _standingCenter;
        }
        _adjusted = false;
        _appliedCollider = null;
    }

    internal static void Reset()
    {
        RestoreCollider();
        _owner = null;
    }
}
