/*
 * Adds a small forward and upward push to a grounded sprint jump by the local player, then briefly
 * suppresses Featherfall. A caller captures a JumpStart before the jump runs and passes it to
 * ApplyAfterJump afterwards, which acts only if vertical speed rose. The boost writes the
 * rigidbody velocity and records the player, takeoff height and time in static fields that
 * SuppressFeatherfall reads. ResetSession clears that state.
 */
using UnityEngine;

namespace Brivovel.Features.Movement
{
    internal static class SprintJumpBoostService
    {
        /// <summary>
        /// Snapshot taken before the jump. A default value has Eligible false, which makes
        /// ApplyAfterJump do nothing.
        /// </summary>
        internal struct JumpStart
        {
            internal bool Eligible;
            internal float InitialVerticalSpeed;
            internal Vector3 PlanarDirection;
            internal float PlanarSpeed;
        }

        /// <summary>
        /// Tracks a single boosted player; a later boost overwrites the earlier one.
        /// </summary>
        private static Player _boostedPlayer;
        private static float _boostTakeoffY;
        private static float _boostedAt;
        private const float BoostedJumpFallClearance = 1.5f;
        private const float GroundContactDebounce = 0.15f;

        internal static void ResetSession()
        {
            _boostedPlayer = null;
            _boostTakeoffY = 0f;
            _boostedAt = 0f;
        }

        /// <summary>
        /// With takeoff at y 10, this returns true until y falls to 8.5. Ground contact more than
        /// 0.15 s after the boost clears the state, so the takeoff frame does not count as a
        /// landing.
        /// </summary>
        internal static bool SuppressFeatherfall(Player player)
        {
            if (player == null || _boostedPlayer != player) return false;
            if (Time.time - _boostedAt > GroundContactDebounce && player.IsOnGround())
            {
                ResetSession();
                return false;
            }

            return player.transform.position.y > _boostTakeoffY - BoostedJumpFallClearance;
        }

        internal static JumpStart Capture(Character character)
        {
            JumpStart state = new JumpStart();
            Player player = character as Player;
            if (player == null || player != Player.m_localPlayer
                || MovementConfig.EnableSprintJumpBoost?.Value != true
                || player.IsDead() || !player.IsOnGround() || !player.IsRunning()
                || player.IsSwimming() || player.IsAttached() || player.IsDebugFlying()
                || TraversalService.IsActive(player)) return state;
            Vector3 direction = player.GetMoveDir(); direction.y = 0f;
            // A squared length below 0.04 means a move direction shorter than 0.2, which is
            // treated as no input.
            if (direction.sqrMagnitude < 0.04f) return state;
            Vector3 velocity = player.GetVelocity();
            Vector3 planar = Vector3.ProjectOnPlane(velocity, Vector3.up);
            float speed = planar.magnitude;
            if (speed < 0.1f) return state;
            state.Eligible = true; state.InitialVerticalSpeed = velocity.y;
            state.PlanarDirection = direction.normalized; state.PlanarSpeed = speed;
            return state;
        }

        internal static void ApplyAfterJump(Character character, JumpStart state)
        {
            if (!state.Eligible || character == null || MovementConfig.EnableSprintJumpBoost?.Value != true || character != Player.m_localPlayer || character.IsDead() || character.IsAttached() || character.IsSwimming() || TraversalService.IsActive(character)) return;
            // The jump must have raised vertical speed above the captured value and above 0.01;
            // otherwise no boost is applied.
            Vector3 velocity = character.GetVelocity(); if (velocity.y <= Mathf.Max(0.01f, state.InitialVerticalSpeed + .01f)) return;
            float forward = Mathf.Clamp(MovementConfig.SprintJumpForwardBoost?.Value ?? 0f, 0f, .12f); float upward = Mathf.Clamp(MovementConfig.SprintJumpVerticalBoost?.Value ?? 0f, 0f, .05f);
            if (forward <= 0f && upward <= 0f) return;
            // With planar speed 7 and forward 0.05, this adds 0.35 m/s along the input direction,
            // and a vertical speed of 8 with upward 0.05 becomes 8.4.
            velocity += state.PlanarDirection * (state.PlanarSpeed * forward); velocity.y *= 1f + upward;
            // Without a rigidbody, nothing is written and no boost state is recorded.
            if (character.m_body != null) { character.m_body.linearVelocity = velocity; _boostedPlayer = character as Player; _boostTakeoffY = character.transform.position.y; _boostedAt = Time.time; EitrTraversalService.ArmLandingAnimationRecovery(); }
        }
    }
}
