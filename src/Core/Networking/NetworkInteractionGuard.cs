/*
 * Checks made when a networked interaction arrives, all keyed by the sender's peer id.
 * TryResolveNearby finds the living, non-teleporting player whose network object that sender owns
 * and who stands within range of the target. The other methods build on it or on the network
 * instance: ward permission for a resolved player, acceptance of a watering sender, and admin and
 * connected-peer checks that pass only on the server.
 */
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Core.Networking
{
    internal static class NetworkInteractionGuard
    {
        internal static bool TryResolveNearby(long sender, Vector3 target, float maxDistanceSquared, out Player actor, long expectedPlayerId = 0L)
        {
            actor = null;
            // maxDistanceSquared must be positive. The negated comparison also rejects NaN, which
            // fails every comparison.
            if (sender == 0L || !(maxDistanceSquared > 0f)) return false;
            Player local = Player.m_localPlayer;
            // The local player is tried first. The loop then skips it so it is not tested twice.
            if (Matches(local, sender, target, maxDistanceSquared, expectedPlayerId)) { actor = local; return true; }
            List<Player> players = Player.GetAllPlayers();
            if (players == null) return false;
            for (int i = 0; i < players.Count; i++)
            {
                Player player = players[i];
                if (player == local || !Matches(player, sender, target, maxDistanceSquared, expectedPlayerId)) continue;
                actor = player;
                return true;
            }
            return false;
        }

        private static bool Matches(Player player, long sender, Vector3 target, float rangeSquared, long expectedPlayerId)
        {
            if (player == null || player.IsDead() || player.IsTeleporting()) return false;
            if (!((player.transform.position - target).sqrMagnitude <= rangeSquared)) return false;
            long id = player.GetPlayerID();
            if (id == 0L || (expectedPlayerId != 0L && id != expectedPlayerId)) return false;
            ZNetView view = player.GetComponent<ZNetView>();
            ZDO zdo;
            // The sender must own the player's ZDO, which ties the peer id to that character. An
            // invalid view or missing ZDO fails the match.
            return view != null && view.IsValid() && (zdo = view.GetZDO()) != null && zdo.GetOwner() == sender;
        }

        internal static bool HasWardAccess(Player actor, Vector3 position)
        {
            if (actor == null) return false;
            // The local player goes through the game's own access check. Remote players are
            // checked below against each enabled ward whose area contains the position.
            if (actor == Player.m_localPlayer) return PrivateArea.CheckAccess(position, 0f, false, false);
            long playerId = actor.GetPlayerID();
            if (playerId == 0L || PrivateArea.m_allAreas == null) return false;
            foreach (PrivateArea area in PrivateArea.m_allAreas)
            {
                if (area == null || !area.IsEnabled() || !area.IsInside(position, 0f)) continue;
                // Access is denied as soon as one covering ward was not created by the player and
                // does not permit them. With no covering ward, access is granted.
                if ((area.m_piece == null || area.m_piece.GetCreator() != playerId) && !area.IsPermitted(playerId))
                    return false;
            }
            return true;
        }

        internal static bool IsWateringSender(long sender, Vector3 target, ZDO targetZdo)
        {
            if (sender == 0L || targetZdo == null || ZNet.instance == null) return false;
            // On the server the target's owner passes, and on a client the server peer passes. Any
            // other sender must resolve to a nearby player.
            if ((ZNet.instance.IsServer() && targetZdo.GetOwner() == sender)
                || (!ZNet.instance.IsServer() && ZRoutedRpc.instance != null && ZRoutedRpc.instance.GetServerPeerID() == sender))
                return true;
            Player actor;
            // 16384 is 128 squared, so the sender's player must be within 128 units of the target.
            return TryResolveNearby(sender, target, 16384f, out actor);
        }

        internal static bool IsVerifiedRemoteAdmin(long sender)
        {
            if (sender == 0L || ZNet.instance == null || !ZNet.instance.IsServer()) return false;
            ZNetPeer peer = ZNet.instance.GetPeer(sender);
            // Admin status is looked up by the host name of the peer's socket, so a peer without a
            // socket is never treated as admin.
            return peer != null && peer.m_socket != null && ZNet.instance.IsAdmin(peer.m_socket.GetHostName());
        }

        internal static bool IsConnectedRemotePeer(long sender)
        {
            return sender != 0L && ZNet.instance != null && ZNet.instance.IsServer() && ZNet.instance.GetPeer(sender) != null;
        }
    }
}
