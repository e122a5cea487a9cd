/*
 * Keeps building pieces wet for a while after a watering request, sharing the wet window between
 * peers as an absolute expiry stored on the object's ZDO. A request goes out as an RPC carrying
 * expiry 0. The owner checks the sender, writes or keeps the expiry, and broadcasts the new expiry
 * to everybody. Other peers accept the broadcast only from the owner and within bounds. Each peer
 * then clears the burn timer and keeps a local wet component running for the remaining seconds.
 * Objects that wake while the stored expiry is still ahead restore that guard themselves.
 */
using System;
using Brivovel.Core.Networking;
using UnityEngine;

namespace Brivovel.Features.Farming
{
    internal static class FarmingStructureWaterService
    {
        /// <summary>
        /// The RPC name and ZDO key must match on every peer. The key holds an expiry in
        /// network-time ticks, and 0 means not wet.
        /// </summary>
        private const string WetStructureRpc = "NORLAZO_WaterWet_v2";
        private const string WetUntilKey = "norlazo_waterwet_until";

        /// <summary>
        /// Registers the handler on each instance with a valid view, then restores the local guard
        /// if the stored expiry is still ahead. Remaining ticks divided by 10,000,000 give seconds,
        /// so 45,000,000 ticks become 4.5 s.
        /// </summary>
        internal static void OnWearNTearAwake(WearNTear wearNTear)
        {
            if (wearNTear == null) return;
            ZNetView nview = wearNTear.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return;
            nview.Register<long>(WetStructureRpc, delegate(long sender, long expiry) { RpcWetStructure(wearNTear, nview, sender, expiry); });
            if (FarmingUtilityService.Enabled() && ZNet.instance != null && nview.GetZDO() != null)
            {
                long remainingTicks = nview.GetZDO().GetLong(WetUntilKey, 0L) - ZNet.instance.GetTime().Ticks;
                if (remainingTicks > 0L) ApplyLocalWetGuard(wearNTear, (float)(remainingTicks / 10000000.0));
            }
        }

        /// <summary>
        /// Sends expiry 0, which the handler reads as a new request rather than a broadcast.
        /// Without a valid view, only the local burn timer is cleared.
        /// </summary>
        internal static void RequestWetStructure(WearNTear wearNTear)
        {
            if (!FarmingUtilityService.Enabled() || wearNTear == null) return;
            ZNetView nview = wearNTear.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) { ClearBurnTimer(wearNTear); return; }
            nview.InvokeRPC(WetStructureRpc, new object[] { 0L });
        }

        /// <summary>
        /// Reads the shared expiry rather than the local component, so peers agree once the ZDO has
        /// synced.
        /// </summary>
        internal static bool IsTemporarilyWet(WearNTear wearNTear)
        {
            if (!FarmingUtilityService.Enabled() || wearNTear == null || ZNet.instance == null) return false;
            ZNetView nview = wearNTear.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid() || nview.GetZDO() == null) return false;
            long expiry = nview.GetZDO().GetLong(WetUntilKey, 0L);
            return expiry > ZNet.instance.GetTime().Ticks;
        }

        /// <summary>
        /// Runs regardless of the feature switch. It removes local wet components from every loaded
        /// WearNTear and zeroes the stored expiry only on objects this peer owns.
        /// </summary>
        internal static void ClearAllWetState()
        {
            WearNTear[] items = UnityEngine.Object.FindObjectsByType<WearNTear>(FindObjectsSortMode.None);
            for (int i = 0; i < items.Length; ++i)
            {
                WearNTear current = items[i];
                if (current == null) continue;
                TemporaryWetStructureBehaviour behaviour = current.GetComponent<TemporaryWetStructureBehaviour>();
                if (behaviour != null) UnityEngine.Object.Destroy(behaviour);
                ZNetView nview = current.GetComponent<ZNetView>();
                if (nview != null && nview.IsValid() && nview.IsOwner() && nview.GetZDO() != null)
                    if (nview.GetZDO().GetLong(WetUntilKey, 0L) != 0L) nview.GetZDO().Set(WetUntilKey, 0L);
            }
        }

        /// <summary>
        /// A nonzero expiry is an owner broadcast. Non-owners accept it only from the current ZDO
        /// owner, only if it is not already past, and only if it is at most the configured duration
        /// plus one second ahead. A zero expiry is a request that only the owner handles, after the
        /// watering guard accepts the sender.
        /// </summary>
        private static void RpcWetStructure(WearNTear wearNTear, ZNetView nview, long sender, long expiry)
        {
            if (!FarmingUtilityService.Enabled() || wearNTear == null || ZNet.instance == null || nview == null || !nview.IsValid() || sender == 0L) return;
            ZDO zdo = nview.GetZDO();
            if (zdo == null) return;
            // Clamped to 0–120 s, with a 10 s fallback. NaN passes through Clamp unchanged, hence
            // the explicit check.
            float duration = FarmingUtilityConfig.WaterStructureWetDuration != null ? Mathf.Clamp(FarmingUtilityConfig.WaterStructureWetDuration.Value, 0f, 120f) : 10f;
            if (float.IsNaN(duration)) return;
            long now = ZNet.instance.GetTime().Ticks;
            long maxTicks = TimeSpan.FromSeconds(duration).Ticks;
            if (expiry != 0L)
            {
                if (nview.IsOwner() || sender != zdo.GetOwner() || expiry < now || expiry - now > maxTicks + 10000000L) return;
                ApplyLocalWetGuard(wearNTear, (float)((expiry - now) / 10000000.0));
                return;
            }
            if (!nview.IsOwner() || !NetworkInteractionGuard.IsWateringSender(sender, wearNTear.transform.position, zdo)) return;
            long currentExpiry = zdo.GetLong(WetUntilKey, 0L);
            // The tolerance is a tenth of the window, capped at 0.25 s. With 10 s it is 0.25 s, so
            // a repeat request while more than 9.75 s remain only reapplies the local guard.
            long tolerance = Math.Min(2500000L, maxTicks / 10L);
            if (maxTicks > 0L && currentExpiry > now && currentExpiry - now >= maxTicks - tolerance)
            {
                ApplyLocalWetGuard(wearNTear, (float)((currentExpiry - now) / 10000000.0));
                return;
            }
            long requestedExpiry = now + maxTicks;
            // An existing later expiry is never shortened.
            if (currentExpiry > requestedExpiry)
            {
                ApplyLocalWetGuard(wearNTear, (float)((currentExpiry - now) / 10000000.0));
            }
            else
            {
                // With a zero duration nothing is written, and the local guard only clears the
                // burn timer.
                if (maxTicks > 0L && requestedExpiry > currentExpiry) zdo.Set(WetUntilKey, requestedExpiry);
                ApplyLocalWetGuard(wearNTear, duration);
                nview.InvokeRPC(ZNetView.Everybody, WetStructureRpc, new object[] { requestedExpiry });
            }
        }

        /// <summary>
        /// The burn timer is cleared first, even for a zero or NaN duration. An existing wet
        /// component is reused, and Apply receives the remaining seconds.
        /// </summary>
        private static void ApplyLocalWetGuard(WearNTear wearNTear, float duration)
        {
            ClearBurnTimer(wearNTear);
            if (!(duration > 0f)) return;
            TemporaryWetStructureBehaviour behaviour = wearNTear.GetComponent<TemporaryWetStructureBehaviour>();
            if (behaviour == null) behaviour = wearNTear.gameObject.AddComponent<TemporaryWetStructureBehaviour>();
            behaviour.Apply(duration);
        }

        private static void ClearBurnTimer(WearNTear wearNTear)
        {
            if (wearNTear == null) return;
            wearNTear.m_burnDamageTime = 0f;
        }
    }
}
