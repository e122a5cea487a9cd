/*
 * Runs two movement assists for the local player: stepping up small obstacles while moving, and
 * climbing a ledge when jump is pressed. Each assist is a static state machine. A Start method
 * fills its fields, a per-frame call (TryAutomaticStep for steps, Tick for climbs) moves the
 * rigidbody or transform along an eased path, and a Cancel method clears the fields. Ledges and
 * steps are found in the same way: a forward raycast finds a wall face, a downward raycast from
 * above it finds the top surface, and capsule overlap tests confirm the body fits. A jump that
 * finds no ledge opens a short retry window, which TryPendingGrab polls.
 */
using System;
using BepInEx.Configuration;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Features.Movement
{
    internal static class TraversalService
    {
        /// <summary>
        /// These fixed buffers are shared by every ray and overlap query in this class. A query
        /// that fills all 32 slots is treated as a failure, since further hits may have been
        /// dropped.
        /// </summary>
        private static readonly RaycastHit[] RaycastHits = new RaycastHit[32];
        private static readonly Collider[] ClearanceHits = new Collider[32];
        /// <summary>
        /// Unscaled time before which no new step probe is made; it limits probing to once every
        /// 0.06 s.
        /// </summary>
        private static float _nextStepProbe;
        private const float StepProbeInterval = 0.06f;
        /// <summary>
        /// These fields describe the step in progress and are meaningful only while _stepping is
        /// true.
        /// </summary>
        private static Player _stepPlayer;
        private static Rigidbody _stepBody;
        private static bool _stepping;
        private static float _stepElapsed;
        private static float _stepDuration;
        private static float _stepStartY;
        private static float _stepTargetY;
        private static Vector3 _stepDirection;
        private static float _stepForwardRemaining;
        /// <summary>
        /// These fields describe the ledge climb in progress and are meaningful only while
        /// _climbing is true.
        /// </summary>
        private static Player _player;
        private static Rigidbody _body;
        private static bool _climbing;
        private static float _elapsed;
        private static float _duration;
        private static Vector3 _start;
        private static Vector3 _mid;
        private static Vector3 _target;
        /// <summary>
        /// After a jump fails to find a ledge, TryPendingGrab retries every 0.055 s for 0.48 s,
        /// which gives at most eight retries.
        /// </summary>
        private const float GrabRetryWindow = 0.48f;
        private const float GrabRetryInterval = 0.055f;
        private static Player _pendingGrabPlayer;
        private static float _pendingGrabUntil;
        private static float _nextGrabProbe;
        /// <summary>
        /// Frame of the last jump seen while swimming. TrySwimmingJumpInput skips that frame, so
        /// one press is not handled twice.
        /// </summary>
        private static int _lastVanillaSwimJumpFrame = -1;

        /// <summary>
        /// Clears both assists and any pending grab. The remaining climb and step fields are
        /// rewritten on the next start, so they are left as they are.
        /// </summary>
        internal static void Reset()
        {
            _player = null;
            _body = null;
            _climbing = false;
            _elapsed = 0f;
            _nextStepProbe = 0f;
            _lastVanillaSwimJumpFrame = -1;
            ClearPendingGrab();
            CancelAutomaticStep();
        }

        internal static void TryAutomaticStep(Character character, float dt)
        {
            Player player = character as Player;
            if (player == null || player != Player.m_localPlayer)
            {
                return;
            }

            // A running step is advanced first. If it finishes or is cancelled during this call,
            // the same call may go on to probe for the next step.
            if (_stepping)
            {
                // Reached only when a different player object is now local. The old step is
                // dropped, and the ContinueAutomaticStep call below then returns at once.
                if (player != _stepPlayer)
                {
                    CancelAutomaticStep();
                }

                ContinueAutomaticStep(player, dt);
                if (_stepping)
                {
                    return;
                }
            }

            if (!CanUseStepAssist(player) || _climbing || Time.unscaledTime < _nextStepProbe)
            {
                return;
            }

            _nextStepProbe = Time.unscaledTime + StepProbeInterval;
            // A jump pressed this frame is left to the jump and ledge handling instead of starting
            // a step.
            if (!player.IsOnGround() || player.IsSwimming() || IsAttached(player) || ZInput.GetButtonDown("Jump"))
            {
                return;
            }

            Vector3 move = player.GetMoveDir();
            move.y = 0f;
            // Ignores movement input shorter than 0.2, since 0.04 is the square of 0.2.
            if (move.sqrMagnitude < 0.04f)
            {
                return;
            }

            move.Normalize();
            Vector3 velocity = player.GetVelocity();
            velocity.y = 0f;
            float horizontalSpeed = velocity.magnitude;
            float maxStepHeight = ResolveStepHeight(horizontalSpeed);
            if (maxStepHeight <= 0.05f)
            {
                return;
            }

            Vector3 position = player.transform.position;
            // The forward look grows with speed: at 4 units/s it reaches 0.30 + 0.10 = 0.40, and
            // it reaches its cap of 0.54 at 9.6 units/s.
            float lookDistance = Mathf.Clamp(0.30f + horizontalSpeed * 0.025f, 0.30f, 0.54f);
            // Casts at ankle height (0.12 above the feet) along the move direction to find the
            // obstacle face.
            if (!RaycastNonSelf(player,
                position + Vector3.up * 0.12f,
                move,
                lookDistance,
                out RaycastHit obstacle))
            {
                return;
            }

            // A hit whose normal is mostly vertical (|dot| above 0.72) is floor or ceiling, not a
            // face to step over.
            if (Mathf.Abs(Vector3.Dot(obstacle.normal, Vector3.up)) > 0.72f)
            {
                return;
            }

            // Casts down from 0.16 past the face, starting 0.24 above the height limit and ending
            // 0.10 below the obstacle hit point, to find the surface to stand on.
            Vector3 above = obstacle.point + move * 0.16f + Vector3.up * (maxStepHeight + 0.24f);
            if (!RaycastNonSelf(player, above, Vector3.down, maxStepHeight + 0.34f, out RaycastHit surface))
            {
                return;
            }

            float height = surface.point.y - position.y;
            // The surface must be 0.08 to maxStepHeight above the feet and no steeper than 48°.
            // With the walking default of 0.6, a 0.35 rise qualifies and a 0.7 rise does not.
            if (height < 0.08f || height > maxStepHeight || Vector3.Angle(surface.normal, Vector3.up) > 48f)
            {
                return;
            }

            Vector3 target = position;
            target.y = surface.point.y + 0.06f;
            // Lands 0.06 above the surface and moves forward lookDistance*0.32, clamped to
            // 0.08–0.16. A look of 0.40 gives 0.128.
            target += move * Mathf.Clamp(lookDistance * 0.32f, 0.08f, 0.16f);
            if (!HasCapsuleClearance(player, target))
            {
                return;
            }

            StartAutomaticStep(player, target, move, height);
        }

        private static void StartAutomaticStep(Player player,
            Vector3 target,
            Vector3 move,
            float height)
        {
            if (player == null)
            {
                return;
            }

            // Falls back to GetComponent when m_body is null. With no rigidbody at all, each step
            // moves the transform directly.
            Rigidbody body = player.m_body != null
                ? player.m_body
                : player.GetComponent<Rigidbody>();
            _stepPlayer = player;
            _stepBody = body;
            _stepping = true;
            _stepElapsed = 0f;
            _stepStartY = body != null ? body.position.y : player.transform.position.y;
            _stepTargetY = target.y;
            _stepDirection = move;
            _stepForwardRemaining = Mathf.Clamp(Vector3.ProjectOnPlane(
                target - player.transform.position,
                Vector3.up).magnitude,
                0f,
                0.16f);
            // Duration is 0.10 s plus 0.10 s per unit of height, clamped to 0.11–0.24 s. A 0.5
            // rise takes 0.15 s, and a 0.05 rise is raised from 0.105 s to 0.11 s.
            _stepDuration = Mathf.Clamp(0.10f + Mathf.Max(0f, height) * 0.10f, 0.11f, 0.24f);
        }

        private static void ContinueAutomaticStep(Player player, float dt)
        {
            if (!_stepping)
            {
                return;
            }

            // The step is dropped as soon as it no longer applies: the feature is off, the player
            // died, started swimming, became attached, or a climb began.
            if (player == null ||
                player != _stepPlayer ||
                !CanUseStepAssist(player) ||
                player.IsDead() ||
                player.IsSwimming() ||
                IsAttached(player) ||
                _climbing)
            {
                CancelAutomaticStep(player);
                return;
            }

            _stepElapsed += Mathf.Max(0f, dt);
            float t = Mathf.Clamp01(_stepElapsed / Mathf.Max(0.01f, _stepDuration));
            // Smoothstep (3t² − 2t³) starts and ends slowly; at t = 0.5 the eased value is also
            // 0.5.
            float eased = t * t * (3f - 2f * t);
            float y = Mathf.Lerp(_stepStartY, _stepTargetY, eased);
            Vector3 current = _stepBody != null ? _stepBody.position : player.transform.position;
            // Only ever lifts. If the body is already above the curve, its height is left alone.
            // The lift is capped at 3.5 units/s with at least 0.025 per call, so a dt of 0.02
            // allows 0.07.
            if (y > current.y)
            {
                float maxRise = Mathf.Max(0.025f, 3.5f * Mathf.Max(0.001f, dt));
                current.y = Mathf.MoveTowards(current.y, y, maxRise);
            }

            if (_stepForwardRemaining > 0f)
            {
                // Pushes forward at 1.15 units/s until the stored forward distance (at most 0.16)
                // is used up.
                float advance = Mathf.Min(_stepForwardRemaining,
                    1.15f * Mathf.Max(0.001f, dt));
                current += _stepDirection * advance;
                _stepForwardRemaining -= advance;
            }

            if (_stepBody != null)
            {
                Vector3 velocity = _stepBody.linearVelocity;
                // Only downward velocity is cleared, so gravity built up during the step does not
                // pull the body back down. Horizontal and upward motion are kept.
                if (velocity.y < 0f)
                {
                    velocity.y = 0f;
                }

                _stepBody.position = current;
                _stepBody.linearVelocity = velocity;
            }
            else
            {
                player.transform.position = current;
            }

            // The step ends at full time or once within 0.01 of the target height, whichever comes
            // first.
            if (t >= 1f || current.y >= _stepTargetY - 0.01f)
            {
                CancelAutomaticStep(player);
            }
        }

        private static void CancelAutomaticStep(Player player = null)
        {
            // A call naming a player other than the stepping one is ignored. Calling with no
            // player always clears the step.
            if (player != null && _stepPlayer != null && player != _stepPlayer)
            {
                return;
            }

            _stepping = false;
            _stepElapsed = 0f;
            _stepDuration = 0f;
            _stepForwardRemaining = 0f;
            _stepPlayer = null;
            _stepBody = null;
        }

        private static bool CanUseStepAssist(Player player)
        {
            return player != null
                && player == Player.m_localPlayer
                && !player.IsDead()
                && FeatureGate.Enabled(RuntimeFeature.Movement)
                && MovementConfig.EnableStepAssist != null
                && MovementConfig.EnableStepAssist.Value;
        }

        /// <summary>
        /// Speed bands are 6 and above for sprint, 2.8 and above for jog, and walk below that. Each
        /// configured value is clamped to its own range, and a missing entry uses 1.2, 0.9 or 0.6.
        /// </summary>
        private static float ResolveStepHeight(float horizontalSpeed)
        {
            if (horizontalSpeed >= 6.0f) return Mathf.Clamp(MovementConfig.StepSprintHeight != null ? MovementConfig.StepSprintHeight.Value : 1.2f, 0.25f, 2.0f);
            if (horizontalSpeed >= 2.8f) return Mathf.Clamp(MovementConfig.StepJogHeight != null ? MovementConfig.StepJogHeight.Value : 0.9f, 0.20f, 1.8f);
            return Mathf.Clamp(MovementConfig.StepWalkHeight != null ? MovementConfig.StepWalkHeight.Value : 0.6f, 0.15f, 1.5f);
        }

        /// <summary>
        /// Returns true only while a climb by this player is running or when one starts now. Every
        /// other path returns false.
        /// </summary>
        internal static bool TryConsumeJump(Character character, bool force)
        {
            Player player = character as Player;
            // Recorded before the feature check, so the swim-jump guard also works while ledge
            // climbing is off.
            if (player != null && player.IsSwimming()) _lastVanillaSwimJumpFrame = Time.frameCount;
            if (force || !CanUseFeature(player)) return false;
            CancelAutomaticStep(player);
            // While a climb runs, jumps by the climbing player are swallowed and jumps by anyone
            // else are not.
            if (_climbing) return _player == player;
            if (IsAttached(player))
            {
                ClearPendingGrab();
                return false;
            }

            if (TryStartClimb(player))
            {
                ClearPendingGrab();
                return true;
            }

            // No ledge was found, so the retry window opens; TryPendingGrab then keeps probing
            // while the jump carries the player upward.
            _pendingGrabPlayer = player;
            _pendingGrabUntil = Time.unscaledTime + GrabRetryWindow;
            _nextGrabProbe = Time.unscaledTime + GrabRetryInterval;
            return false;
        }

        internal static void TrySwimmingJumpInput(Player player)
        {
            // Skips a press that TryConsumeJump already saw this frame, and any press while the
            // console, text input or a menu is open.
            if (!CanUseFeature(player) || !player.IsSwimming() || _climbing ||
                _lastVanillaSwimJumpFrame == Time.frameCount || Console.IsVisible() ||
                TextInput.IsVisible() || Menu.IsVisible())
            {
                return;
            }

            if (ZInput.GetButtonDown("Jump"))
                TryConsumeJump(player, false);
        }

        internal static void TryPendingGrab(Character character)
        {
            Player player = character as Player;
            if (player == null || _pendingGrabPlayer != player) return;
            float now = Time.unscaledTime;
            if (now >= _pendingGrabUntil || !CanUseFeature(player) || player.IsDead() ||
                IsAttached(player) || _climbing)
            {
                ClearPendingGrab();
                return;
            }

            // While the player stands on the ground nothing is retried, but the window keeps
            // running out.
            if (!player.IsSwimming() && player.IsOnGround()) return;
            if (now < _nextGrabProbe) return;

            // Stop retrying once the player has clearly entered a normal airborne fall.
            Vector3 velocity = player.GetVelocity();
            if (!player.IsSwimming() && velocity.y < -0.25f)
            {
                ClearPendingGrab();
                return;
            }

            // The next probe is scheduled before trying, so a failed try waits a full interval.
            _nextGrabProbe = now + GrabRetryInterval;
            if (TryStartClimb(player)) ClearPendingGrab();
        }

        private static void ClearPendingGrab()
        {
            _pendingGrabPlayer = null;
            _pendingGrabUntil = 0f;
            _nextGrabProbe = 0f;
        }

        internal static bool IsActive(Character character)
        {
            return _climbing && character != null && _player == character;
        }

        internal static void Tick(Character character, float dt)
        {
            Player player = character as Player;
            if (!IsActive(character) || player == null) return;
            if (!CanUseFeature(player) || player.IsDead())
            {
                Cancel(character);
                return;
            }

            ContinueClimb(player, dt);
        }

        private static bool CanUseFeature(Player player)
        {
            return player != null
                && player == Player.m_localPlayer
                && !player.IsDead()
                && FeatureGate.Enabled(RuntimeFeature.Movement)
                && MovementConfig.EnableLedgeClimb != null
                && MovementConfig.EnableLedgeClimb.Value;
        }

        /// <summary>
        /// Stamina is checked and spent only after a ledge is found. A missing entry costs 8, and a
        /// negative setting is treated as 0.
        /// </summary>
        private static bool TryStartClimb(Player player)
        {
            if (!TryFindLedge(player, out Vector3 mid, out Vector3 target)) return false;
            float stamina = Mathf.Max(0f, MovementConfig.LedgeStaminaCost != null ? MovementConfig.LedgeStaminaCost.Value : 8f);
            if (!HasStamina(player, stamina)) return false;
            if (stamina > 0f) SpendStamina(player, stamina);
            _player = player;
            _body = player.GetComponent<Rigidbody>();
            _start = _body != null ? _body.position : player.transform.position;
            _mid = mid;
            _target = target;
            _elapsed = 0f;
            float baseDuration = MovementConfig.LedgeDuration != null ? MovementConfig.LedgeDuration.Value : 0.34f;
            float height = Mathf.Max(0f, _target.y - _start.y);
            // Duration is the larger of the base value and 0.28 s per unit of rise, clamped to
            // 0.12–1.25 s. A 2.0 rise with the default 0.34 s base takes 0.56 s.
            _duration = Mathf.Clamp(Mathf.Max(baseDuration, height * 0.28f), 0.12f, 1.25f);
            _climbing = true;
            // Clears momentum so the jump's velocity does not carry into the scripted path.
            if (_body != null) _body.linearVelocity = Vector3.zero;
            return true;
        }

        private static void ContinueClimb(Player player, float dt)
        {
            if (player == null || player.IsDead())
            {
                Cancel(player);
                return;
            }

            _elapsed += Mathf.Max(0f, dt);
            float t = Mathf.Clamp01(_elapsed / Mathf.Max(0.01f, _duration));
            float eased = t * t * (3f - 2f * t);
            Vector3 pos;
            // The path has two legs. The first 55% of eased progress goes from start to mid, and
            // the rest from mid to target. An eased value of 0.7 is one third of the way along the
            // second leg.
            if (eased < 0.55f)
            {
                float a = eased / 0.55f;
                pos = Vector3.Lerp(_start, _mid, a);
            }
            else
            {
                float a = (eased - 0.55f) / 0.45f;
                pos = Vector3.Lerp(_mid, _target, a);
            }

            if (_body != null)
            {
                // Velocity is cleared every tick so physics does not push against the scripted
                // position.
                _body.linearVelocity = Vector3.zero;
                _body.position = pos;
            }
            else
            {
                player.transform.position = pos;
            }

            // Snaps exactly onto the target, then Cancel ends the climb and also clears any
            // pending grab.
            if (t >= 1f)
            {
                if (_body != null)
                {
                    _body.position = _target;
                    _body.linearVelocity = Vector3.zero;
                }
                else player.transform.position = _target;
                Cancel();
            }
        }

        private static bool TryFindLedge(Player player, out Vector3 mid, out Vector3 target)
        {
            mid = Vector3.zero;
            target = Vector3.zero;
            bool swimming = player.IsSwimming();
            // Swimming uses its own ranges. maxHeight is always at least minHeight + 0.10.
            float minHeight = swimming
                ? Mathf.Clamp(MovementConfig.SwimLedgeMinHeight != null ? MovementConfig.SwimLedgeMinHeight.Value : 0.20f, 0.10f, 2.0f)
                : Mathf.Clamp(MovementConfig.LedgeMinHeight != null ? MovementConfig.LedgeMinHeight.Value : 0.55f, 0.20f, 2.5f);
            float maxHeight = swimming
                ? Mathf.Clamp(MovementConfig.SwimLedgeMaxHeight != null ? MovementConfig.SwimLedgeMaxHeight.Value : 3.50f, minHeight + 0.10f, 5.00f)
                : Mathf.Clamp(MovementConfig.LedgeMaxHeight != null ? MovementConfig.LedgeMaxHeight.Value : 1.85f, minHeight + 0.10f, 3.00f);
            float reach = swimming
                ? Mathf.Clamp(MovementConfig.SwimLedgeReach != null ? MovementConfig.SwimLedgeReach.Value : 1.65f, 0.50f, 2.50f)
                : Mathf.Clamp(MovementConfig.LedgeReach != null ? MovementConfig.LedgeReach.Value : 0.85f, 0.35f, 1.80f);
            Vector3 forward = player.transform.forward;
            forward.y = 0f;
            // A facing that is almost straight up or down has no usable horizontal direction.
            if (forward.sqrMagnitude < 0.01f) return false;
            forward.Normalize();
            Vector3 origin = player.transform.position;
            // On land the forward ray is cast at 80% of minHeight, capped at 0.45, so the default
            // 0.55 gives 0.44. While swimming it is cast at 0.65.
            float lookOrigin = swimming ? 0.65f : Mathf.Min(0.45f, minHeight * 0.8f);
            if (!RaycastNonSelf(player, origin + Vector3.up * lookOrigin, forward, reach, out RaycastHit wall)) return false;
            // On land, hits that look like floor or ceiling are rejected; while swimming any hit
            // counts as a wall.
            if (!swimming && Mathf.Abs(Vector3.Dot(wall.normal, Vector3.up)) > 0.65f) return false;
            // The downward ray starts 0.65 above maxHeight, just past the wall, and reaches 0.55
            // below the wall hit point, so any top within range is found.
            Vector3 above = wall.point + forward * (swimming ? 0.48f : 0.38f) + Vector3.up * (maxHeight + 0.65f);
            if (!RaycastNonSelf(player, above, Vector3.down, maxHeight + 1.20f, out RaycastHit top)) return false;
            float height = top.point.y - origin.y;
            if (height < minHeight || height > maxHeight) return false;
            if (Vector3.Angle(top.normal, Vector3.up) > 50f) return false;
            target = top.point + forward * (swimming ? 0.40f : 0.32f) + Vector3.up * 0.10f;
            // Mid sits straight above the start at the target height plus 0.10 (nudged 0.08
            // forward on land), so the body rises first and then moves over the edge.
            Vector3 intermediateMid = origin;
            intermediateMid.y = target.y + 0.10f;
            if (!swimming) intermediateMid += forward * 0.08f;
            mid = intermediateMid;

            // Validate every sampled point of the selected two-segment ascent.
            if (!HasTrajectoryClearance(player, origin, mid, target)) return false;
            return true;
        }

        private static bool RaycastNonSelf(Player player, Vector3 origin, Vector3 direction, float distance, out RaycastHit selected)
        {
            // Mask -5 has every bit set except bit 2. Trigger colliders are skipped.
            int count = Physics.RaycastNonAlloc(origin, direction, RaycastHits, distance, -5, QueryTriggerInteraction.Ignore);
            // A full buffer may have dropped hits, so the whole query is treated as a miss.
            if (count >= RaycastHits.Length)
            {
                selected = default;
                return false;
            }

            float best = float.MaxValue;
            selected = default;
            bool found = false;
            for (int i = 0; i < count; i++)
            {
                Collider collider = RaycastHits[i].collider;
                // The player's own colliders are skipped, and the closest remaining hit is kept.
                if (collider == null || collider.transform.IsChildOf(player.transform)) continue;
                if (RaycastHits[i].distance < best)
                {
                    best = RaycastHits[i].distance;
                    selected = RaycastHits[i];
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// Tests four evenly spaced points on each leg, excluding the start but including mid and
        /// target, for eight capsule checks in total.
        /// </summary>
        private static bool HasTrajectoryClearance(Player player, Vector3 start, Vector3 mid, Vector3 target)
        {
            const int samples = 4;
            for (int index = 1; index <= samples; index++)
            {
                float t = index / (float)samples;
                Vector3 position = Vector3.Lerp(start, mid, t);
                if (!HasCapsuleClearance(player, position)) return false;
            }

            for (int index = 1; index <= samples; index++)
            {
                float t = index / (float)samples;
                Vector3 position = Vector3.Lerp(mid, target, t);
                if (!HasCapsuleClearance(player, position)) return false;
            }

            return true;
        }

        private static bool HasCapsuleClearance(Player player, Vector3 position)
        {
            CapsuleCollider capsule = player.GetComponent<CapsuleCollider>();
            // With no capsule the defaults are radius 0.36 and height 1.80. The test shape uses
            // 78% of the radius and is raised 0.06, so the ground the body stands on is not
            // counted as blocking.
            float radius = capsule != null ? Mathf.Max(0.16f, capsule.radius) : 0.36f;
            float height = capsule != null ? Mathf.Max(radius * 2f, capsule.height) : 1.80f;
            float pointRadius = radius * 0.78f;
            float segmentLength = Mathf.Max(pointRadius * 2f, height * 0.82f);
            Vector3 localCenter = capsule != null ? capsule.center : Vector3.up * (height * 0.5f);
            Vector3 center = position + localCenter + Vector3.up * 0.06f;
            // For example, radius 0.4 and height 1.8 give a point radius of 0.312 and a segment of
            // 1.476. The sphere centres sit 0.426 above and below the capsule centre.
            float halfSegment = Mathf.Max(0f, segmentLength * 0.5f - pointRadius);
            Vector3 point0 = center + Vector3.up * halfSegment;
            Vector3 point1 = center - Vector3.up * halfSegment;
            try
            {
                int count = Physics.OverlapCapsuleNonAlloc(point0, point1, pointRadius, ClearanceHits, -5, QueryTriggerInteraction.Ignore);
                // A full buffer counts as blocked.
                if (count >= ClearanceHits.Length) return false;
                for (int index = 0; index < count; index++)
                {
                    Collider hit = ClearanceHits[index];
                    if (hit == null) continue;
                    if (hit.transform.IsChildOf(player.transform)) continue;
                    return false;
                }
                return true;
            }
            finally
            {
                // Emptied after every query, whatever the result, so no collider references stay
                // in the shared buffer.
                Array.Clear(ClearanceHits, 0, ClearanceHits.Length);
            }
        }

        private static bool IsAttached(Player player)
        {
            if (player == null) return false;
            // An exception is treated as not attached.
            try { return player.IsAttached(); }
            catch { return false; }
        }

        private static bool HasStamina(Player player, float amount)
        {
            if (amount <= 0f) return true;
            // If HaveStamina throws, this compares the current stamina directly.
            try { return player.HaveStamina(amount); }
            catch { return player.GetStamina() >= amount; }
        }

        private static void SpendStamina(Player player, float amount)
        {
            if (player == null || amount <= 0f) return;
            // A failure is logged once and the climb still goes ahead.
            try { player.UseStamina(amount); }
            catch (Exception ex) { ModLog.DebugOnce("ledge-climb-use-stamina", "Movement", "UseStamina failed during ledge climb: " + ex.Message); }
        }

        internal static void Cancel(Character character = null)
        {
            // A cancel naming another character is ignored, and calling with no character always
            // cancels. Any pending grab is cleared as well.
            if (character != null && _player != null && _player != character) return;
            _climbing = false;
            _elapsed = 0f;
            ClearPendingGrab();
            _player = null;
            _body = null;
        }
    }
}
