/*
 * Tests two eitr-based traversal features on the local player. Featherfall, while Jump is held,
 * caps a fast fall and charges eitr for the length of the motion step. A jump made without enough
 * stamina is paid in eitr instead. Each test saves the player fields it changes, then restores
 * them and resets the related service in a finally block.
 */
using Brivovel.Features.Movement;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class MovementTraversalTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void HoldingJumpWhileFallingCapsTheDescent(bool holdJump)
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            Rigidbody body = player.gameObject.AddComponent<Rigidbody>();
            float eitr = player.m_eitr;
            try
            {
                player.m_body = body;
                player.m_eitr = 50f;
                // Without Jump held, the speed stays at -20 m/s and no eitr is spent. With it
                // held, the speed is capped.
                body.linearVelocity = new Vector3(0f, -20f, 0f);
                if (holdJump) ZInput.s_heldButtons.Add("Jump");

                player.UpdateMotion(0.1f);

                Assert.Equal(holdJump ? -MovementConfig.FeatherfallTerminalSpeed.Value : -20f, body.linearVelocity.y, 3);
                // The eitr cost scales with the step. At 10 eitr per second over 0.1 s, for
                // example, 50 − 1 leaves 49.
                Assert.Equal(holdJump ? 50f - MovementConfig.FeatherfallEitrPerSecond.Value * 0.1f : 50f, player.m_eitr, 3);
            }
            finally
            {
                ZInput.s_heldButtons.Remove("Jump");
                player.m_body = null;
                player.m_eitr = eitr;
                FeatherfallService.Reset();
                Object.DestroyImmediate(body);
            }
        }

        [Fact]
        public void AJumpWithoutStaminaIsPaidInEitr()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject ground = new GameObject("TestGround");
            float stamina = player.m_stamina, eitr = player.m_eitr;
            Vector3 velocity = player.m_currentVel;
            try
            {
                player.m_lastGroundCollider = ground.AddComponent<BoxCollider>();
                // With 4 stamina, the jump is expected to be paid as 6 × EitrJumpMultiplier eitr.
                // A multiplier of 2, for example, takes 12 from 50 and leaves 38.
                player.m_stamina = 4f;
                player.m_eitr = 50f;

                player.Jump();

                // The jump still happens: vertical velocity must rise above its saved value.
                Assert.True(player.m_currentVel.y > velocity.y);
                Assert.Equal(50f - 6f * MovementConfig.EitrJumpMultiplier.Value, player.m_eitr, 3);
            }
            finally
            {
                player.m_lastGroundCollider = null;
                player.m_stamina = stamina;
                player.m_eitr = eitr;
                player.m_currentVel = velocity;
                EitrTraversalService.ResetSession();
                Object.DestroyImmediate(ground);
            }
        }
    }
}
