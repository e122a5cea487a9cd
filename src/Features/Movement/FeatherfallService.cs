using UnityEngine;

namespace Brivovel.Features.Movement
{
    /// <summary>
    /// Holding Jump while the local player falls caps the descent speed. Eitr is spent per second
    /// while the cap is active, unless its consumption is switched off.
    /// </summary>
    internal static class FeatherfallService
    {
        internal static void Reset()
        {
        }

        internal static void AfterMotion(Character character, float dt)
        {
            Player player = character as Player;
            // The sprint jump is asked before the ground check, so that landing ends its suppression.
            if (player == null || player != Player.m_localPlayer || MovementConfig.EnableFeatherfall?.Value != true
                || player.IsDead() || SprintJumpBoostService.SuppressFeatherfall(player) || player.IsOnGround() || player.IsSwimming()
                || player.IsAttached() || player.IsDebugFlying() || TraversalService.IsActive(player)
                || player.m_body == null || !ZInput.GetButton("Jump")) return;
            Vector3 velocity = player.m_body.linearVelocity;
            float terminal = Mathf.Max(0.1f, MovementConfig.FeatherfallTerminalSpeed?.Value ?? 4f);
            // Only a descent faster than the cap is slowed; rising or slow falls are left alone.
            if (velocity.y >= -terminal) return;
            if (MovementConfig.FeatherfallConsumeEitr?.Value != false)
            {
                float cost = Mathf.Max(0f, MovementConfig.FeatherfallEitrPerSecond?.Value ?? 5f) * dt;
                if (player.GetEitr() < cost) return;
                player.UseEitr(cost);
            }
            velocity.y = -terminal;
            player.m_body.linearVelocity = velocity;
        }
    }
}
