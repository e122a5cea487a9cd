/*
 * Splits a supported bed prefab into two halves. The left half keeps the bed's own "owner" value,
 * and the right half is tracked in separate ZDO keys. During a local interaction, BeginInteraction
 * records which half the camera faces. HandleInteraction then either lets the default bed handling
 * proceed, sends a claim or release RPC, or blocks the interaction. The Override methods swap the
 * owner, name and spawn point the game sees while the right half is in play, and EndInteraction
 * restores any spawn anchor that was swapped. HandleClaim runs on the ZDO owner, validates
 * requests, and writes the right-half keys. A requested release is tracked as a single pending
 * record that TickRelease polls until the owner key changes or five seconds pass.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brivovel.Core.Networking;
using UnityEngine;

namespace Brivovel.Features
{
    internal static class DoubleBedService
    {
        /// <summary>
        /// ZDO keys that hold the right-half owner's player id and display name. A value of 0 means
        /// unclaimed.
        /// </summary>
        private const string OwnerKey = "norlazo_doublebed_owner_right_1";
        private const string NameKey = "norlazo_doublebed_name_right_1";
        private const string ClaimRpc = "NORLAZO_DoubleBedClaim_1";
        /// <summary>
        /// These fields hold per-interaction selection state, per thread. They are set by
        /// BeginInteraction and cleared by EndInteraction, and _originalSpawnAnchor is non-null
        /// only while a second anchor is swapped in.
        /// </summary>
        [ThreadStatic] private static bool _interactionActive;
        [ThreadStatic] private static Bed _selectedBed;
        [ThreadStatic] private static bool _selectedRight;
        [ThreadStatic] private static Transform _originalSpawnAnchor;
        /// <summary>
        /// Distance along the bed's right axis from its center to each half. It is used for camera
        /// picking and for the right-half spawn offset.
        /// </summary>
        private const float HalfOffset = .52f;
        /// <summary>
        /// Only one release can be pending at a time. These fields hold the bed, player, ZDO, id
        /// and spawn point recorded when the release RPC was sent.
        /// </summary>
        private static Bed _pendingReleaseBed;
        private static Player _pendingReleasePlayer;
        private static ZDO _pendingReleaseZdo;
        private static long _pendingReleaseId;
        private static Vector3 _pendingReleaseSpawn;
        private static float _releaseDeadline;
        private static float _nextReleaseCheck;
        /// <summary>
        /// Diagnostic counters. Claims and releases are counted only on the peer that ran
        /// HandleClaim.
        /// </summary>
        private static int _registeredInstances;
        private static int _claims;
        private static int _releases;
        /// <summary>
        /// Prefab names are matched ordinally. RegisterPrefab can add more, and duplicates are
        /// ignored by the set.
        /// </summary>
        private static readonly HashSet<string> EnabledPrefabs = new HashSet<string>(StringComparer.Ordinal)
        {
            "piece_bed02"
        };

        internal static string GetDiagnosticSummary()
        {
            return "registeredInstances=" + _registeredInstances + "; claims=" + _claims +
                   "; releases=" + _releases + "; supportedPrefabs=" + EnabledPrefabs.Count;
        }

        internal static void RegisterPrefab(string prefabId)
        {
            if (!string.IsNullOrEmpty(prefabId))
                EnabledPrefabs.Add(prefabId);
        }

        internal static bool Supports(Bed bed)
        {
            if (bed == null || bed.m_nview == null || !bed.m_nview.IsValid())
                return false;
            string prefab = bed.m_nview.GetPrefabName();
            return !string.IsNullOrEmpty(prefab) && EnabledPrefabs.Contains(prefab);
        }

        /// <summary>
        /// Registers the claim RPC on each supported bed instance; unsupported beds are skipped.
        /// The counter counts registrations, not distinct beds.
        /// </summary>
        internal static void Initialize(Bed bed)
        {
            if (!Supports(bed))
                return;
            bed.m_nview.Register<string>(ClaimRpc,
                delegate(long sender, string command) { HandleClaim(bed, sender, command); });
            _registeredInstances++;
        }

        /// <summary>
        /// Accepts only the local player on a supported bed, and only when no interaction is
        /// already in progress. It fixes which half is targeted for the rest of the interaction.
        /// </summary>
        internal static bool BeginInteraction(Bed bed, Humanoid actor)
        {
            if (_interactionActive || actor == null || actor != Player.m_localPlayer || !Supports(bed))
                return false;
            bool right = IsLookingRight(bed);
            _selectedBed = bed;
            _selectedRight = right;
            _interactionActive = true;
            return true;
        }

        /// <summary>
        /// Puts the bed's original spawn transform back if UseSecondAnchor replaced it, then clears
        /// the selection.
        /// </summary>
        internal static void EndInteraction()
        {
            if (_selectedBed != null && _originalSpawnAnchor != null)
                _selectedBed.m_spawnPoint = _originalSpawnAnchor;
            _originalSpawnAnchor = null;
            _selectedBed = null;
            _selectedRight = false;
            _interactionActive = false;
        }

        internal static void ResetSession()
        {
            EndInteraction();
            ClearPendingRelease();
        }
        private static void ClearPendingRelease()
        {
            _pendingReleaseBed = null;
            _pendingReleasePlayer = null;
            _pendingReleaseZdo = null;
            _pendingReleaseId = 0L;
            _pendingReleaseSpawn = Vector3.zero;
            _releaseDeadline = _nextReleaseCheck = 0f;
        }

        /// <summary>
        /// Called with the current player; runs only while a release is pending. The pending
        /// release is dropped if the player changes, dies or teleports, or if five unscaled seconds
        /// pass.
        /// </summary>
        internal static void TickRelease(Player player)
        {
            if (_pendingReleasePlayer == null)
                return;
            if (player == null || player != _pendingReleasePlayer || _pendingReleaseBed == null ||
                player.IsDead() || player.IsTeleporting() || Time.unscaledTime >= _releaseDeadline)
            {
                ClearPendingRelease();
                return;
            }
            // Throttles the ZDO check to once every 0.2 s.
            if (Time.unscaledTime < _nextReleaseCheck)
                return;
            _nextReleaseCheck = Time.unscaledTime + .2f;
            Bed bed = _pendingReleaseBed;
            // The bed must still be supported and backed by the same ZDO. Otherwise the record no
            // longer describes it.
            if (!Supports(bed) || bed.m_nview.GetZDO() != _pendingReleaseZdo)
            {
                ClearPendingRelease();
                return;
            }
            ZDO zdo = _pendingReleaseZdo;
            // The owner key still holds this player's id, so the release has not arrived yet. Keep
            // polling.
            if (zdo.GetLong(OwnerKey, 0L) == _pendingReleaseId)
                return;
            bool fullBedOwner = zdo.GetLong("owner", 0L) == _pendingReleaseId;
            Vector3 spawn = _pendingReleaseSpawn;
            ClearPendingRelease();
            // The custom spawn point is removed only when the player does not also own the full
            // bed, because that bed's spawn belongs to the left half.
            if (!fullBedOwner && Game.instance != null)
                Game.instance.RemoveCustomSpawnPoint(spawn);
            player.Message(MessageHud.MessageType.Center, "Right bed space released.");
        }

        /// <summary>
        /// Returning true lets the default bed interaction run. Returning false with result set to
        /// true ends the interaction here. Holds, non-local actors, unsupported beds and dead or
        /// teleporting players all fall through to the default handling.
        /// </summary>
        internal static bool HandleInteraction(Bed bed, Humanoid humanoid, bool hold, bool alt, ref bool result)
        {
            if (hold || !Supports(bed) || humanoid != Player.m_localPlayer)
                return true;
            Player player = humanoid as Player;
            if (player == null || player.IsDead() || player.IsTeleporting())
                return true;
            ZDO zdo = bed.m_nview.GetZDO();
            if (zdo == null || !PrivateArea.CheckAccess(bed.transform.position, 0f, false, false))
                return true;

            long owner = zdo.GetLong(OwnerKey, 0L);
            long local = player.GetPlayerID();
            bool right = _selectedRight;
            // Shift, or the alt flag, marks a reservation or release request.
            bool reserveFull = alt || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            long fullOwner = zdo.GetLong("owner", 0L);
            // Explicit reservation means the player already owns the bed itself, the right half is
            // still free, and Shift is held. This lets the right half be reserved while facing the
            // left.
            bool explicitReservation = reserveFull && owner == 0L && fullOwner == local;
            // While this player's release of this bed is still pending, further uses are
            // swallowed.
            if (_pendingReleaseZdo == zdo && _pendingReleasePlayer == player)
            {
                result = true;
                return false;
            }
            // Facing left without a reservation keeps the default behavior. A right-half owner who
            // does not own the bed itself is moved to the offset anchor first.
            if (!right && !explicitReservation)
            {
                if (owner == local && fullOwner != local)
                    UseSecondAnchor(bed);
                return true;
            }
            // Shift on a right half the player owns sends a release request. A pending release on
            // any bed blocks a second one.
            if (reserveFull && owner == local)
            {
                if (_pendingReleasePlayer != null)
                {
                    result = true;
                    return false;
                }
                _pendingReleaseSpawn = bed.GetSpawnPoint();
                _pendingReleaseBed = bed;
                _pendingReleasePlayer = player;
                _pendingReleaseZdo = zdo;
                _pendingReleaseId = local;
                _releaseDeadline = Time.unscaledTime + 5f;
                _nextReleaseCheck = 0f;
                // If the RPC call throws, the pending record is discarded before rethrowing so
                // TickRelease does not wait on a request that was never sent.
                try
                {
                    bed.m_nview.InvokeRPC(ClaimRpc,
                        "release:" + local.ToString(CultureInfo.InvariantCulture));
                }
                catch
                {
                    ClearPendingRelease();
                    throw;
                }
                player.Message(MessageHud.MessageType.Center, "Releasing the right bed space.");
                result = true;
                return false;
            }
            // Unclaimed right half. An owner of the bed itself facing right without Shift gets
            // default handling. Everyone else sends a claim.
            if (owner == 0L)
            {
                if (fullOwner == local && !reserveFull)
                    return true;
                bed.m_nview.InvokeRPC(ClaimRpc,
                    "claim:" + local.ToString(CultureInfo.InvariantCulture));
                player.Message(MessageHud.MessageType.Center,
                    explicitReservation ? "Reserving the entire bed for yourself." : "Claiming the right bed space.");
                result = true;
                return false;
            }
            if (owner != local)
            {
                player.Message(MessageHud.MessageType.Center,
                    "That side of the bed belongs to somebody else.");
                result = true;
                return false;
            }
            // The player owns the right half: they use the offset anchor unless they also own the
            // bed itself, which keeps the untouched anchor.
            if (fullOwner != local)
                UseSecondAnchor(bed);
            return true;
        }

        /// <summary>
        /// Reports the right-half owner instead of the bed's own owner. This happens while the
        /// right half is selected, or when the local player owns the right half and the incoming
        /// value is not their id.
        /// </summary>
        internal static void OverrideOwner(Bed bed, ref long value)
        {
            if (!Supports(bed)) return;
            Player local = Player.m_localPlayer;
            long right = bed.m_nview.GetZDO().GetLong(OwnerKey, 0L);
            if (right == 0L) return;
            bool rightHalfSelected = _selectedBed == bed && _selectedRight;
            if (rightHalfSelected || (local != null && right == local.GetPlayerID() && value != local.GetPlayerID()))
                value = right;
        }

        /// <summary>
        /// Same selection rule as OverrideOwner, but the local branch also requires that the bed's
        /// reported owner equals the right-half owner. The name comes from the right-half name key.
        /// </summary>
        internal static void OverrideOwnerName(Bed bed, ref string value)
        {
            if (!Supports(bed)) return;
            Player local = Player.m_localPlayer;
            ZDO zdo = bed.m_nview.GetZDO();
            long owner = zdo.GetLong(OwnerKey, 0L);
            bool rightHalfSelected = _selectedBed == bed && _selectedRight;
            if (rightHalfSelected || (local != null && owner == local.GetPlayerID() && bed.GetOwner() == owner))
                value = zdo.GetString(NameKey, "");
        }

        internal static void OverrideSpawnPoint(Bed bed, ref Vector3 value)
        {
            if (!Supports(bed)) return;
            Player local = Player.m_localPlayer;
            long right = bed.m_nview.GetZDO().GetLong(OwnerKey, 0L);
            if (local == null || right != local.GetPlayerID()) return;
            // If the same player also owns the vanilla full bed, vanilla keeps its untouched left anchor.
            if (bed.m_nview.GetZDO().GetLong("owner", 0L) == right ||
                (_selectedBed == bed && _originalSpawnAnchor != null))
                return;
            // Shifts the spawn position to the right half. This is skipped when a swapped anchor
            // already carries the offset, so the shift is never applied twice.
            value += bed.transform.right * HalfOffset;
        }

        /// <summary>
        /// Uses the live camera direction rather than the stored selection, so the prompt follows
        /// the player's view before any interaction starts.
        /// </summary>
        internal static void AddHover(Bed bed, ref string hover)
        {
            if (!Supports(bed)) return;
            ZDO zdo = bed.m_nview.GetZDO();
            if (zdo == null) return;
            long owner = zdo.GetLong(OwnerKey, 0L);
            string ownerName = zdo.GetString(NameKey, "");
            bool selected = IsLookingRight(bed);
            bool localLeftOwner = Player.m_localPlayer != null &&
                zdo.GetLong("owner", 0L) == Player.m_localPlayer.GetPlayerID();
            // Facing left, only the bed's own owner sees the reserve hint (right half free) or the
            // reserved notice (right half theirs). The hint is appended to the default text.
            if (!selected)
            {
                if (localLeftOwner && owner == 0L)
                    hover += "\n[<color=yellow><b>Shift + $KEY_Use</b></color>] Reserve second half";
                else if (localLeftOwner && Player.m_localPlayer != null &&
                         owner == Player.m_localPlayer.GetPlayerID())
                    hover += "\nEntire bed reserved for you";
                if (Localization.instance != null)
                    hover = Localization.instance.Localize(hover);
                return;
            }

            // Facing an unclaimed right half, the bed's owner gets an extra Shift hint. Anyone
            // else sees the default text replaced with an unclaimed claim prompt.
            if (owner == 0L)
            {
                hover = localLeftOwner
                    ? hover + "\n[<color=yellow><b>Shift + $KEY_Use</b></color>] Claim right half"
                    : "$piece_bed_unclaimed\n[<color=yellow><b>$KEY_Use</b></color>] Claim right half";
            }
            else if (Player.m_localPlayer != null && Player.m_localPlayer.GetPlayerID() == owner)
                hover += "\n[<color=yellow><b>Shift + $KEY_Use</b></color>] Release right half";
            else
                hover = ownerName + "'s bed (right side)";
            // Localizing last resolves the $ tokens added above.
            if (Localization.instance != null)
                hover = Localization.instance.Localize(hover);
        }

        /// <summary>
        /// Swaps the bed's spawn transform for a child anchor offset to the right, at most once per
        /// interaction. It reuses a child anchor already created by name, and EndInteraction
        /// restores the original.
        /// </summary>
        private static void UseSecondAnchor(Bed bed)
        {
            if (bed.m_spawnPoint == null || _originalSpawnAnchor != null) return;
            Transform original = bed.m_spawnPoint;
            Transform anchor = bed.transform.Find("NORLAZO_DoubleBed_SecondAnchor");
            if (anchor == null)
            {
                var go = new GameObject("NORLAZO_DoubleBed_SecondAnchor");
                anchor = go.transform;
                anchor.SetParent(bed.transform, false);
            }
            anchor.position = original.position + bed.transform.right * HalfOffset;
            anchor.rotation = original.rotation;
            _originalSpawnAnchor = original;
            bed.m_spawnPoint = anchor;
        }

        /// <summary>
        /// Projects points half a bed-width to each side of a spot 0.4 above the bed into the
        /// viewport. The right half is selected when its point lies nearer the screen center. For
        /// example, right at (0.55, 0.5) gives 0.0025 and left at (0.3, 0.5) gives 0.04, so the
        /// result is right. If either point is behind the camera, the result is left.
        /// </summary>
        private static bool IsLookingRight(Bed bed)
        {
            Camera camera = Camera.main;
            if (camera == null || bed == null)
                return false;
            Vector3 center = bed.transform.position + Vector3.up * .4f;
            Vector3 left = camera.WorldToViewportPoint(center - bed.transform.right * HalfOffset);
            Vector3 right = camera.WorldToViewportPoint(center + bed.transform.right * HalfOffset);
            if (left.z <= 0f || right.z <= 0f)
                return false;
            Vector2 centre = new Vector2(.5f, .5f);
            return (new Vector2(right.x, right.y) - centre).sqrMagnitude <
                   (new Vector2(left.x, left.y) - centre).sqrMagnitude;
        }
        /// <summary>
        /// Only the ZDO owner acts on requests. A command must be at most 32 characters and split
        /// into exactly a verb and a non-zero invariant-culture id.
        /// </summary>
        private static void HandleClaim(Bed bed, long sender, string command)
        {
            if (!Supports(bed) || !bed.m_nview.IsOwner() || string.IsNullOrEmpty(command) || command.Length > 32)
                return;
            string[] parts = command.Split(':');
            long claimedPlayerId;
            if (parts.Length != 2 || !long.TryParse(parts[1], NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out claimedPlayerId) || claimedPlayerId == 0L)
                return;
            Player player;
            // The sender must resolve to a player within 20 units of the bed matching the claimed
            // id, and that player must have ward access at the bed.
            if (!NetworkInteractionGuard.TryResolveNearby(sender, bed.transform.position, 20f,
                    out player, claimedPlayerId) ||
                !NetworkInteractionGuard.HasWardAccess(player, bed.transform.position))
                return;
            ZDO zdo = bed.m_nview.GetZDO();
            if (zdo == null)
                return;
            long owner = zdo.GetLong(OwnerKey, 0L);
            // A claim succeeds only on a free right half. A release succeeds only when the id
            // matches the current owner. Any other verb, or a conflicting owner, changes nothing.
            if (parts[0] == "claim" && owner == 0L)
            {
                zdo.Set(OwnerKey, claimedPlayerId);
                zdo.Set(NameKey, player.GetPlayerName());
                _claims++;
            }
            else if (parts[0] == "release" && owner == claimedPlayerId)
            {
                zdo.Set(OwnerKey, 0L);
                zdo.Set(NameKey, "");
                _releases++;
            }
        }
    }
}
