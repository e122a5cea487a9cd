/*
 * Tests the sprint-jump boost and the featherfall cap on the game's local player. One helper sets
 * up a running player with a fresh Rigidbody, a forward move direction, 8 m/s forward speed and a
 * temporary ground collider, calls Jump, then hands the player and body to the test's own check.
 * The helper's finally block restores input, movement fields, position, stamina and eitr, resets
 * both movement services and destroys the body and ground, so each test leaves the shared player
 * as it found it.
 */
using Brivovel.Features.Movement;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class MovementSprintJumpTests
    {
        /// <summary>
        /// The local player sprint-jumps from the ground at 8 m/s, then <paramref name="after"/>
        /// runs; the player is put back afterwards.
        /// </summary>
        private static void AfterGroundedSprintJump(System.Action<Player, Rigidbody> after)
        {
            // Host.Instance is read only so the shared host is set up before Player.m_localPlayer
            // is used.
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject ground = new GameObject("TestGround");
            Rigidbody body = player.gameObject.AddComponent<Rigidbody>();
            Vector3 start = player.transform.position;
            float stamina = player.m_stamina, eitr = player.m_eitr;
            try
            {
                player.m_body = body;
                // Gives the player a ground collider so that the jump below is the grounded jump
                // the summary describes.
                player.m_lastGroundCollider = ground.AddComponent<BoxCollider>();
                player.m_running = true;
                player.m_moveDir = Vector3.forward;
                // The boosted velocity is derived from this 8 m/s. With a forward boost of 0.25,
                // for example, z becomes 8 × 1.25 = 10, and y is likewise 8 × (1 + vertical
                // boost).
                player.m_currentVel = new Vector3(0f, 0f, 8f);

                player.Jump();

                after(player, body);
            }
            finally
            {
                // Jump is removed even when the test never added it, so no test leaves the button
                // held.
                ZInput.s_heldButtons.Remove("Jump");
                player.m_body = null;
                player.m_lastGroundCollider = null;
                player.m_running = false;
                player.m_moveDir = Vector3.zero;
                player.m_currentVel = Vector3.zero;
                player.transform.position = start;
                player.m_stamina = stamina;
                player.m_eitr = eitr;
                // Both services are reset so state from this jump does not carry into other tests.
                SprintJumpBoostService.ResetSession();
                FeatherfallService.Reset();
                Object.DestroyImmediate(body);
                Object.DestroyImmediate(ground);
            }
        }

        [Fact]
        public void GroundedSprintJumpIsBoosted()
        {
            AfterGroundedSprintJump((player, body) =>
            {
                float forward = MovementConfig.SprintJumpForwardBoost.Value;
                float upward = MovementConfig.SprintJumpVerticalBoost.Value;
                // The upward speed is asserted as a share of the 8 m/s run speed, not as a fixed
                // jump force.
                Assert.Equal(8f * (1f + upward), body.linearVelocity.y, 3);
                Assert.Equal(8f * (1f + forward), body.linearVelocity.z, 3);
            });
        }

        [Fact]
        public void FeatherfallCapsAFallAfterASprintJumpHasLanded()
        {
            AfterGroundedSprintJump((player, body) =>
            {
                // Landed back at the takeoff height.
                Vector3 takeoff = player.transform.position;
                player.m_running = false;
                player.m_moveDir = Vector3.zero;
                player.m_currentVel = Vector3.zero;
                // Twenty frames pass with the player stopped. Then it is put back at takeoff
                // height and one 0.1 s motion update runs, so the sprint jump counts as landed
                // before the fall.
                Frames.Run(20);
                player.transform.position = takeoff;
                player.UpdateMotion(0.1f);

                // Off an edge: a fast fall holding Jump.
                player.m_lastGroundCollider = null;
                // The player has 50 eitr to pay for featherfall, and falls at 20 m/s with Jump
                // held. The update must cap the vertical speed at minus FeatherfallTerminalSpeed.
                player.m_eitr = 50f;
                body.linearVelocity = new Vector3(0f, -20f, 0f);
                ZInput.s_heldButtons.Add("Jump");
                player.UpdateMotion(0.1f);

                Assert.Equal(-MovementConfig.FeatherfallTerminalSpeed.Value, body.linearVelocity.y, 3);
            });
        }
    }
}
