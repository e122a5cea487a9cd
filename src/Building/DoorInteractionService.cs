/*
 * Mirrors a local player's tap on a door onto a matching second door, and makes opening a sunken
 * crypt gate use up one key. BeforeInteract gathers nearby pieces into a shared static buffer,
 * filters them through DoubleDoorCheck, and calls Interact on each match. The _playerInitiated
 * flag is lowered during that pass, so any nested BeforeInteract raised by those Interact calls
 * returns at once instead of mirroring back. Reset returns the buffer and the flag to their idle
 * state.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Building
{
    internal static class DoorInteractionService
    {
        /// <summary>
        /// The search sphere is centred on the character rather than on the clicked door, and its
        /// radius is twice the 5-unit pairing distance.
        /// </summary>
        private const float DoubleDoorSearchRadius = 10f;
        private const float MaxDoubleDoorDistance = 5f;
        /// <summary>
        /// Squared limit (25) lets DoubleDoorCheck compare sqrMagnitude without taking a square
        /// root.
        /// </summary>
        private const float MaxDoubleDoorDistanceSqr = MaxDoubleDoorDistance * MaxDoubleDoorDistance;
        private const float MaxHeightDifference = 0.01f;
        /// <summary>
        /// Allowed deviation, in degrees, of the door-to-door offset from exactly perpendicular to
        /// the first door's forward axis.
        /// </summary>
        private const float MaxSignedAngleDifference = 0.1f;
        /// <summary>
        /// Allowed deviation, in degrees, of the two doors' relative rotation from exactly 180.
        /// </summary>
        private const float MaxRotationDifference = 0.5f;

        /// <summary>
        /// Reusable buffer for GetAllPiecesInRadius; being static, it is shared by every call and
        /// is cleared both before and after each use.
        /// </summary>
        private static readonly List<Piece> Doors = new List<Piece>(32);
        /// <summary>
        /// True outside a mirroring pass; BeforeInteract lowers it while it interacts with partner
        /// doors.
        /// </summary>
        private static bool _playerInitiated = true;

        // Opening a sunken crypt gate consumes one of its keys from the local player's inventory.
        internal static void OnDoorOpened(Door door)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.Building) || door == null)
                return;
            if (ZenWorldSettingsCompatibility.IsLoaded())
                return;
            // The match is a case-insensitive substring test, so a name such as
            // "sunken_crypt_gate(Clone)" also qualifies.
            if (door.gameObject == null || door.gameObject.name.IndexOf("sunken_crypt_gate", StringComparison.OrdinalIgnoreCase) < 0)
                return;

            Inventory inv = Player.m_localPlayer != null ? Player.m_localPlayer.GetInventory() : null;
            if (inv == null)
                return;

            // Any missing link in the key chain yields null, and a null or empty name ends the
            // method before the inventory is touched.
            string keyName = door.m_keyItem != null && door.m_keyItem.m_itemData != null && door.m_keyItem.m_itemData.m_shared != null
                ? door.m_keyItem.m_itemData.m_shared.m_name
                : null;
            if (string.IsNullOrEmpty(keyName))
                return;

            ItemDrop.ItemData key = inv.GetItem(keyName, -1, false);
            // Only one key is removed per opening, and nothing is removed if the player holds
            // none.
            if (key != null)
                inv.RemoveOneItem(key);
        }

        /// <summary>
        /// Runs before a door interaction: when the local player taps rather than holds a door they
        /// may access, each paired door that DoubleDoorCheck accepts within the search radius
        /// receives the same Interact call.
        /// </summary>
        internal static void BeforeInteract(Humanoid character, bool hold, bool alt, Door door)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.Building) || !_playerInitiated)
                return;

            if (hold
                || character == null
                || character != Player.m_localPlayer
                || door == null
                || door.m_nview == null
                || !door.m_nview.IsValid()
                || !PrivateArea.CheckAccess(door.transform.position, 0f, false, false))
            {
                return;
            }

            try
            {
                // Lowered before any partner Interact, so a nested call into this method from that
                // Interact hits the guard at the top and returns.
                _playerInitiated = false;
                Doors.Clear();
                Piece.GetAllPiecesInRadius(character.transform.position, DoubleDoorSearchRadius, Doors);
                for (int i = 0; i < Doors.Count; i++)
                {
                    Piece piece = Doors[i];
                    if (piece == null || piece.m_nview == null || piece.m_nview.gameObject == null)
                    {
                        continue;
                    }

                    // Skips pieces that have no Door, and skips the clicked door itself, which the
                    // radius search can also return.
                    if (!piece.m_nview.gameObject.TryGetComponent(out Door otherDoor) || otherDoor == door)
                    {
                        continue;
                    }

                    if (!DoubleDoorCheck(door, otherDoor))
                    {
                        continue;
                    }

                    // The partner also needs its own valid network view and must pass the
                    // private-area check at its own position.
                    if (otherDoor.m_nview == null
                        || !otherDoor.m_nview.IsValid()
                        || !PrivateArea.CheckAccess(otherDoor.transform.position, 0f, false, false))
                    {
                        continue;
                    }

                    // Passes on the original character, hold and alt values; if more than one
                    // partner matches, each one is interacted with.
                    otherDoor.Interact(character, hold, alt);
                }
            }
            finally
            {
                // The finally block restores the buffer and the flag even if an Interact throws,
                // so later interactions are not left blocked by the guard.
                Doors.Clear();
                _playerInitiated = true;
            }
        }

        /// <summary>
        /// Example: point at (0,0,0) facing +z and next at (2,0,0) rotated 180 degrees about y
        /// gives delta (-2,0,0) with squared length 4, equal heights, a signed angle of magnitude
        /// 90 (difference 0) and a rotation angle of 180 (difference 0), so the result depends only
        /// on the stored states.
        /// </summary>
        internal static bool DoubleDoorCheck(Door point, Door next)
        {
            if (point == null || next == null || point.m_nview == null || next.m_nview == null)
            {
                return false;
            }

            ZDO pointZdo = point.m_nview.GetZDO();
            ZDO nextZdo = next.m_nview.GetZDO();
            if (pointZdo == null || nextZdo == null)
            {
                return false;
            }

            Transform pointTransform = point.transform;
            Transform nextTransform = next.transform;
            Vector3 pointPosition = pointTransform.position;
            Vector3 nextPosition = nextTransform.position;
            Vector3 positionDelta = pointPosition - nextPosition;

            // Rejects pairs more than 5 units apart, and coincident doors closer than 0.01 units
            // (0.0001 is 0.01 squared).
            if (positionDelta.sqrMagnitude > MaxDoubleDoorDistanceSqr || positionDelta.sqrMagnitude < 0.0001f)
            {
                return false;
            }

            if (Mathf.Abs(pointPosition.y - nextPosition.y) > MaxHeightDifference)
            {
                return false;
            }

            float signedAngle = Vector3.SignedAngle(positionDelta, pointTransform.forward, Vector3.up);
            float signedAngleDifference = Mathf.Abs(Mathf.Abs(signedAngle) - 90f);
            if (signedAngleDifference > MaxSignedAngleDifference)
            {
                return false;
            }

            float rotationDifference = Mathf.Abs(Quaternion.Angle(pointTransform.rotation, nextTransform.rotation) - 180f);
            if (rotationDifference > MaxRotationDifference)
            {
                return false;
            }

            // A missing state reads as 0. The sum is zero when both doors read 0, or when the
            // states are opposite, such as 1 and -1; 1 paired with 0 fails.
            int pointState = pointZdo.GetInt(ZDOVars.s_state, 0);
            int nextState = nextZdo.GetInt(ZDOVars.s_state, 0);
            return pointState + nextState == 0;
        }

        /// <summary>
        /// Returns the shared buffer and the guard flag to their idle state.
        /// </summary>
        internal static void Reset()
        {
            Doors.Clear();
            _playerInitiated = true;
        }
    }
}
