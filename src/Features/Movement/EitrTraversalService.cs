using UnityEngine;

namespace Brivovel.Features.Movement
{
    /// <summary>
    /// Lets Eitr pay for the Stamina that the local player lacks for Sprint, Jump, Sneak and Swim,
    /// prices a sprint-boosted jump by its multiplier, and drives Arcane Step, a boosted dodge
    /// paid in Eitr.
    /// </summary>
    internal static class EitrTraversalService
    {
        private enum Activity { None, Sprint, Jump, Sneak, Swim }

        private static Character _jumping;
        private static bool _sprintJumpEligible;
        private static Character _moving;
        private static bool _landingRecoveryArmed;
        private static float _landingArmedAt;
        private static float _arcaneStepReadyAt;
        private static float _arcaneStepUntil;
        private static Vector3 _arcaneStepDirection;
        private const float ArcaneStepDuration = 0.25f;
        private const float LandingDebounce = 0.15f;

        internal static void ResetSession()
        {
            _jumping = null;
            _sprintJumpEligible = false;
            _moving = null;
            _landingRecoveryArmed = false;
            _landingArmedAt = 0f;
            _arcaneStepReadyAt = 0f;
            _arcaneStepUntil = 0f;
            _arcaneStepDirection = Vector3.zero;
        }

        internal static void BeginJump(Character character)
        {
            _jumping = character;
            _sprintJumpEligible = false;
        }

        internal static void SetSprintJumpCostEligibility(Character character, bool eligible)
        {
            if (character != null && character == _jumping) _sprintJumpEligible = eligible;
        }

        internal static void EndJump(Character character)
        {
            if (character != _jumping) return;
            _jumping = null;
            _sprintJumpEligible = false;
        }

        internal static void BeginMotion(Character character) { _moving = character; }

        internal static void EndMotion(Character character) { if (character == _moving) _moving = null; }

        /// <summary>
        /// A sprint-boosted jump costs its Stamina multiplied, e.g. 10 at 1.5 becomes 15.
        /// </summary>
        internal static void AdjustJumpStaminaCharge(Player player, ref float amount) => AdjustJumpStaminaCheck(player, ref amount);

        /// <summary>
        /// The Stamina check of the same jump asks for the multiplied amount, so the charge never
        /// exceeds what was checked.
        /// </summary>
        internal static void AdjustJumpStaminaCheck(Character character, ref float amount)
        {
            if (character == null || character != _jumping || !_sprintJumpEligible || amount <= 0f) return;
            amount *= Mathf.Max(1f, MovementConfig.SprintJumpStaminaMultiplier?.Value ?? 1f);
        }

        /// <summary>
        /// Pays the missing Stamina in Eitr before the native use. The native use still runs and
        /// empties the Stamina that is there; true lets it run.
        /// </summary>
        internal static bool BeforeUseStamina(Player player, float amount)
        {
            float eitr = EitrCost(player, amount);
            if (eitr > 0f && player.GetEitr() >= eitr) player.UseEitr(eitr);
            return true;
        }

        /// <summary>
        /// A failed Stamina check passes when the Eitr on hand covers the missing Stamina.
        /// </summary>
        internal static void AfterHaveStamina(Player player, float amount, ref bool result)
        {
            if (result) return;
            float eitr = EitrCost(player, amount);
            if (eitr > 0f && player.GetEitr() >= eitr) result = true;
        }

        /// <summary>
        /// The Eitr that replaces the Stamina missing for amount, or 0 when no fallback applies.
        /// </summary>
        private static float EitrCost(Player player, float amount)
        {
            if (player == null || player != Player.m_localPlayer || amount <= 0f || player.IsDead()
                || MovementConfig.EnableEitrTraversal?.Value != true) return 0f;
            float missing = amount - player.GetStamina();
            if (missing <= 0f) return 0f;
            switch (CurrentActivity(player))
            {
                case Activity.Jump:
                    return MovementConfig.EnableEitrJump?.Value == true ? missing * (MovementConfig.EitrJumpMultiplier?.Value ?? 1f) : 0f;
                case Activity.Swim:
                    return MovementConfig.EnableEitrSwim?.Value == true ? missing * (MovementConfig.EitrSwimMultiplier?.Value ?? 2f) : 0f;
                case Activity.Sprint:
                    return MovementConfig.EnableEitrSprint?.Value == true ? missing * (MovementConfig.EitrSprintMultiplier?.Value ?? 2f) : 0f;
                case Activity.Sneak:
                    return MovementConfig.EnableEitrSneak?.Value == true ? missing * (MovementConfig.EitrSneakMultiplier?.Value ?? 2f) : 0f;
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// A jump is known from BeginJump; the others only count inside the motion update, where
        /// the native code spends movement Stamina.
        /// </summary>
        private static Activity CurrentActivity(Player player)
        {
            if (player == _jumping) return Activity.Jump;
            if (player != _moving) return Activity.None;
            if (player.IsSwimming()) return Activity.Swim;
            if (player.IsRunning()) return Activity.Sprint;
            if (player.IsSneaking()) return Activity.Sneak;
            return Activity.None;
        }

        /// <summary>
        /// Holding the Arcane Step key during a normal dodge pays the Eitr cost once per cooldown
        /// and drives the dodge at the configured planar speed for a short time.
        /// </summary>
        internal static void TryArcaneStep(Player player)
        {
            if (player == null || player != Player.m_localPlayer || MovementConfig.EnableArcaneStep?.Value != true
                || player.IsDead() || !player.InDodge() || Time.time < _arcaneStepReadyAt || Time.time < _arcaneStepUntil) return;
            KeyCode key = MovementConfig.ArcaneStepKey != null ? MovementConfig.ArcaneStepKey.Value : KeyCode.LeftAlt;
            if (key == KeyCode.None || !Input.GetKey(key)) return;
            float cost = Mathf.Max(0f, MovementConfig.ArcaneStepCost?.Value ?? 15f);
            if (player.GetEitr() < cost) return;
            Vector3 direction = player.GetMoveDir(); direction.y = 0f;
            if (direction.sqrMagnitude < 0.01f) { direction = player.transform.forward; direction.y = 0f; }
            if (direction.sqrMagnitude < 0.01f) return;
            player.UseEitr(cost);
            _arcaneStepDirection = direction.normalized;
            _arcaneStepUntil = Time.time + ArcaneStepDuration;
            _arcaneStepReadyAt = Time.time + Mathf.Max(0f, MovementConfig.ArcaneStepCooldown?.Value ?? 3f);
        }

        /// <summary>
        /// Keeps an Arcane Step at its planar speed until it runs out or the dodge ends. Only the
        /// velocity is set, so the physics still stops the player at walls.
        /// </summary>
        internal static void AfterMotion(Character character, float dt)
        {
            Player player = character as Player;
            if (Time.time >= _arcaneStepUntil || player == null || player != Player.m_localPlayer || player.m_body == null) return;
            if (player.IsDead() || !player.InDodge()) { _arcaneStepUntil = 0f; return; }
            float speed = Mathf.Max(0f, MovementConfig.ArcaneStepSpeed?.Value ?? 9f);
            Vector3 velocity = player.m_body.linearVelocity;
            Vector3 planar = _arcaneStepDirection * speed;
            player.m_body.linearVelocity = new Vector3(planar.x, velocity.y, planar.z);
        }

        /// <summary>
        /// Armed by a boosted sprint jump. The recovery ends on the first ground contact after
        /// the takeoff debounce.
        /// </summary>
        internal static void ArmLandingAnimationRecovery()
        {
            _landingRecoveryArmed = true;
            _landingArmedAt = Time.time;
        }

        internal static void ReconcileGroundedAnimation(Character character, float dt)
        {
            if (!_landingRecoveryArmed || character == null || character != Player.m_localPlayer) return;
            if (Time.time - _landingArmedAt <= LandingDebounce || !character.IsOnGround()) return;
            _landingRecoveryArmed = false;
        }
    }
}
