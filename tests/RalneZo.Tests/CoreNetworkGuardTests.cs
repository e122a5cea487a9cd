/*
 * Checks NetworkInteractionGuard, which matches a network sender to a nearby player it owns and
 * decides ward access. Each test gets a fresh visitor Player at Place, and MakeWard can add one
 * ward to the static PrivateArea.m_allAreas. Dispose removes both and restores the local player.
 */
using System;
using Brivovel.Core.Networking;
using UnityEngine;
using Xunit;

namespace RalneZo.Tests
{
    public class CoreNetworkGuardTests : IDisposable
    {
        private static readonly Vector3 Place = new Vector3(100f, 0f, 0f);
        private readonly Player _local;
        private readonly GameObject _visitorObject;
        private readonly Player _visitor;
        private GameObject _ward;

        public CoreNetworkGuardTests()
        {
            Assert.NotNull(Host.Instance.Console);
            _local = Player.m_localPlayer;
            _visitorObject = new GameObject("Visitor");
            _visitorObject.transform.position = Place;
            _visitorObject.AddComponent<ZNetView>();
            _visitor = _visitorObject.AddComponent<Player>();
            // Puts the saved local player back after the visitor's Player component is added, so
            // tests see the host's own player as local.
            Player.m_localPlayer = _local;
        }

        public void Dispose()
        {
            if (_ward != null)
            {
                // The ward is taken out of the static area list as well as destroyed, because the
                // list outlives this test.
                PrivateArea.m_allAreas.Remove(_ward.GetComponent<PrivateArea>());
                UnityEngine.Object.DestroyImmediate(_ward);
            }
            UnityEngine.Object.DestroyImmediate(_visitorObject);
            Player.m_localPlayer = _local;
        }

        [Fact]
        public void SenderOwningANearbyPlayerResolvesToThatPlayer()
        {
            // The range is squared: 25 allows 5 m, and the point is 3 m from the visitor, 9
            // squared. With this peer's own UID as sender, the test expects the visitor to match.
            Assert.True(NetworkInteractionGuard.TryResolveNearby(ZNet.GetUID(), Place + new Vector3(3f, 0f, 0f), 25f, out Player actor));
            Assert.Same(_visitor, actor);
        }

        /// <summary>
        /// The refused rows are: senders 0 and 99; a 6 m distance, which gives 36 against the
        /// squared range of 25; a NaN range; and an expected player ID of 7, which the visitor does
        /// not have.
        /// </summary>
        [Theory]
        [InlineData(0L, 3f, 25f, 0L)]
        [InlineData(99L, 3f, 25f, 0L)]
        [InlineData(1L, 6f, 25f, 0L)]
        [InlineData(1L, 3f, float.NaN, 0L)]
        [InlineData(1L, 3f, 25f, 7L)]
        public void RequestThatNoNearbyOwnedPlayerMatchesIsRefused(long sender, float distance, float rangeSquared, long expectedPlayerId)
        {
            Assert.False(NetworkInteractionGuard.TryResolveNearby(sender, Place + new Vector3(distance, 0f, 0f), rangeSquared, out Player actor, expectedPlayerId));
            // On refusal the out player is null.
            Assert.Null(actor);
        }

        /// <summary>An enabled ward built by the given player, a few metres from the place.</summary>
        private PrivateArea MakeWard(long creator)
        {
            _ward = new GameObject("Ward");
            // The ward stands 4 m from Place.
            _ward.transform.position = Place + new Vector3(4f, 0f, 0f);
            PrivateArea area = _ward.AddComponent<PrivateArea>();
            area.m_piece = _ward.AddComponent<Piece>();
            area.m_piece.SetCreator(creator);
            area.m_enabled = true;
            PrivateArea.m_allAreas.Add(area);
            return area;
        }

        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void RemotePlayerPassesAWardOnlyWhenPermitted(bool permitted, bool access)
        {
            PrivateArea area = MakeWard(99L);
            // The ward is built by 99, which is neither the local player nor the visitor, so only
            // the permitted list can let the visitor pass.
            if (permitted) area.m_permitted.Add(_visitor.GetPlayerID());

            Assert.Equal(access, NetworkInteractionGuard.HasWardAccess(_visitor, Place));
        }

        [Theory]
        [InlineData(true, true)]
        [InlineData(false, false)]
        public void LocalPlayerPassesOnlyTheWardItBuilt(bool owner, bool access)
        {
            // The local player passes a ward it built even with no permitted entry, but a ward
            // built by 99 blocks it.
            MakeWard(owner ? _local.GetPlayerID() : 99L);

            Assert.Equal(access, NetworkInteractionGuard.HasWardAccess(_local, Place));
        }
    }
}
