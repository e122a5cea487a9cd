using Brivovel.Features.Movement;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class MovementSprintJumpTests
    {
        [Fact]
        public void GroundedSprintJumpIsBoosted()
        {
            Host unused = Host.Instance;
            Player player = Player.m_localPlayer;
            GameObject ground = new GameObject("TestGround");
            Rigidbody body = player.gameObject.AddComponent<Rigidbody>();
            try
            {
                player.m_body = body;
                player.m_lastGroundCollider = ground.AddComponent<BoxCollider>();
                player.m_running = true;
                player.m_moveDir = Vector3.forward;
                player.m_currentVel = new Vector3(0f, 0f, 8f);

                player.Jump();

                float forward = MovementConfig.SprintJumpForwardBoost.Value;
                float upward = MovementConfig.SprintJumpVerticalBoost.Value;
                Assert.Equal(8f * (1f + upward), body.linearVelocity.y, 3);
                Assert.Equal(8f * (1f + forward), body.linearVelocity.z, 3);
            }
            finally
            {
                player.m_body = null;
                player.m_lastGroundCollider = null;
                player.m_running = false;
                player.m_moveDir = Vector3.zero;
                player.m_currentVel = Vector3.zero;
                SprintJumpBoostService.ResetSession();
                Object.DestroyImmediate(body);
                Object.DestroyImmediate(ground);
            }
        }
    }
}
