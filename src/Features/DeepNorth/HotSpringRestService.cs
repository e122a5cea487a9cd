/*
 * Turns the vanilla Resting status effect on and off for the local player while they stand in the
 * water of a registered hot-spring location. OnLocationAwake adds each HotSpring1–3 location to a
 * shared static list, together with its liquid-looking colliders and a radius taken from the zone
 * data. UpdatePlayer runs per frame, re-probes at most every 0.25 s through IsPlayerInHotSpring,
 * and adds Resting while the cached result is true. ReleaseResting removes Resting only when this
 * service added it. AddComfort reuses the same probe to add comfort, and Reset releases Resting
 * and clears all shared state.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features.DeepNorth
{
    internal static class HotSpringRestService
    {
        /// <summary>
        /// Stable hash of the Resting status effect; it is used to check for, add and remove the
        /// effect on the player's SEMan.
        /// </summary>
        private static readonly int RestingHash = BrivovelHashCompat.StableHash("Resting");
        /// <summary>
        /// Entries whose Root transform has been destroyed are not removed eagerly. They are pruned
        /// when OnLocationAwake or IsPlayerInHotSpring walks the list.
        /// </summary>
        private static readonly List<HotSpringEntry> Springs = new List<HotSpringEntry>();
        /// <summary>
        /// Used when the zone lookup fails or gives a radius of 1 or less. HotSpringEntry still
        /// raises any radius below 4 up to 4.
        /// </summary>
        private const float FallbackRadius = 14f;

        private static Player _lastPlayer;
        /// <summary>
        /// True only while Resting is on the player because this service added it. ReleaseResting
        /// checks it so that Resting from any other source is left in place.
        /// </summary>
        private static bool _norlazoAppliedResting;
        /// <summary>
        /// Time.time at which the next in-spring probe may run. Setting it to 0 forces a probe on
        /// the next update.
        /// </summary>
        private static float _nextProbe;
        private static bool _insideSpring;

        internal static void Reset()
        {
            // Runs before _lastPlayer is nulled, because ReleaseResting needs that player to
            // remove the effect from.
            ReleaseResting(_lastPlayer);
            Springs.Clear();
            _lastPlayer = null;
            _nextProbe = 0f;
            _insideSpring = false;
            _norlazoAppliedResting = false;
        }

        internal static void OnLocationAwake(Location location)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.World) || location == null)
                return;
            // Strips the "(Clone)" suffix so that instantiated locations match the exact prefab
            // names in IsHotSpringName.
            string locationName = Normalize(location.gameObject != null ? location.gameObject.name : string.Empty);
            if (!IsHotSpringName(locationName))
                return;

            int i;
            // Walks backwards so RemoveAt does not skip entries. Returns early when this location
            // is already registered, which stops duplicate awakes from adding a second entry.
            for (i = Springs.Count - 1; i >= 0; i--)
            {
                if (Springs[i].Root == null)
                    Springs.RemoveAt(i);
                else if (Springs[i].Root == location.transform)
                    return;
            }

            List<Collider> liquids = new List<Collider>();
            // The true argument also collects colliders on inactive children.
            Collider[] colliders = location.GetComponentsInChildren<Collider>(true);
            for (i = 0; i < colliders.Length; i++)
            {
                Collider candidate = colliders[i];
                if (candidate == null)
                    continue;
                string objectName = candidate.gameObject.name ?? string.Empty;
                Component[] components = candidate.GetComponents<Component>();
                // A collider counts as liquid when its GameObject name, or the type name of any
                // component on it, contains water, liquid or spring. The inner loop stops at the
                // first match.
                bool liquidName = ContainsLiquidWord(objectName);
                for (int c = 0; c < components.Length && !liquidName; c++)
                {
                    Component component = components[c];
                    if (component != null && ContainsLiquidWord(component.GetType().Name))
                        liquidName = true;
                }
                if (liquidName)
                    liquids.Add(candidate);
            }

            float radius = FallbackRadius;
            try
            {
                // Uses the exterior radius of the zone location whose prefab name matches. Any
                // exception keeps the 14-unit fallback.
                ZoneSystem.ZoneLocation zone = FindZoneLocation(locationName);
                if (zone != null && zone.m_exteriorRadius > 1f)
                    radius = zone.m_exteriorRadius;
            }
            catch (Exception ex)
            {
                Brivovel.Core.Diagnostics.ModLog.DebugOnce("hotspring-zone-radius", "DeepNorth", "Hot-spring zone radius lookup failed; using fallback radius: " + ex.Message);
            }

            Springs.Add(new HotSpringEntry(location.transform, radius, liquids.ToArray()));
        }

        internal static void UpdatePlayer(Player player)
        {
            // Only the local player is handled, and only when it has an SEMan.
            if (player == null || player != Player.m_localPlayer || player.m_seman == null)
                return;
            // When the feature is switched off, Resting is released and the probe state is reset,
            // so the next enable starts with a fresh probe.
            if (!FeatureGate.Enabled(RuntimeFeature.World))
            {
                ReleaseResting(_lastPlayer);
                _lastPlayer = null;
                _nextProbe = 0f;
                _insideSpring = false;
                return;
            }
            // On a player change, Resting is released from the old player before tracking the new
            // one.
            if (_lastPlayer != player)
            {
                ReleaseResting(_lastPlayer);
                _lastPlayer = player;
                _nextProbe = 0f;
                _insideSpring = false;
            }
            if (player.IsDead() || player.IsTeleporting())
            {
                ReleaseResting(player);
                _insideSpring = false;
                _nextProbe = 0f;
                return;
            }
            if (Springs.Count == 0)
            {
                ReleaseResting(player);
                _insideSpring = false;
                _nextProbe = 0f;
                return;
            }

            // Throttles the probe. For example, a probe at Time.time 10.0 sets the next one to
            // 10.25, and frames in between reuse the cached _insideSpring.
            if (Time.time >= _nextProbe)
            {
                _nextProbe = Time.time + 0.25f;
                _insideSpring = IsPlayerInHotSpring(player);
            }

            if (_insideSpring)
            {
                // The ownership flag is set only when this call adds Resting. If Resting was
                // already present from elsewhere, the flag stays false and leaving the spring will
                // not strip it.
                if (!player.m_seman.HaveStatusEffect(RestingHash))
                {
                    player.m_seman.AddStatusEffect(RestingHash, true);
                    _norlazoAppliedResting = true;
                }
            }
            else
            {
                ReleaseResting(player);
            }
        }

        private static void ReleaseResting(Player player)
        {
            // The flag is cleared before the null checks, so ownership is dropped even when there
            // is no player to remove the effect from.
            if (!_norlazoAppliedResting)
                return;
            _norlazoAppliedResting = false;
            if (player == null || player.m_seman == null)
                return;
            try
            {
                // Resting is left on the player while their position lies inside a Fire effect
                // area.
                if (!EffectArea.IsPointInsideArea(player.transform.position, EffectArea.Type.Fire))
                    player.m_seman.RemoveStatusEffect(RestingHash);
            }
            catch (Exception ex)
            {
                Brivovel.Core.Diagnostics.ModLog.DebugOnce("hotspring-fire-probe", "DeepNorth", "Vanilla fire-area probe failed: " + ex.Message);
            }
        }

        internal static bool IsPlayerInHotSpring(Player player)
        {
            if (player == null || Springs.Count == 0)
                return false;

            Vector3 playerPosition = player.transform.position;
            bool? swimming = null;
            // Walks backwards so that destroyed spring roots can be removed in place.
            for (int i = Springs.Count - 1; i >= 0; i--)
            {
                HotSpringEntry spring = Springs[i];
                if (spring.Root == null)
                {
                    Springs.RemoveAt(i);
                    continue;
                }

                Vector3 delta = playerPosition - spring.Root.position;
                // A spring is skipped when the vertical offset exceeds 6 units or the horizontal
                // distance exceeds its radius. For example, with radius 14 an offset of 10,10
                // gives a squared distance of 200, which is more than 196, so that spring is
                // skipped.
                if (Mathf.Abs(delta.y) > 6f)
                    continue;
                delta.y = 0f;
                if (delta.sqrMagnitude > spring.Radius * spring.Radius)
                    continue;

                // The probe point is 0.15 units above the player's feet, and each collider's
                // bounds are widened by 0.2 on every side.
                Vector3 probePoint = playerPosition + Vector3.up * 0.15f;
                for (int c = 0; c < spring.LiquidColliders.Length; c++)
                {
                    Collider liquid = spring.LiquidColliders[c];
                    if (liquid != null && liquid.bounds.ExpandContains(probePoint, 0.2f))
                        return true;
                }

                // When no liquid collider contains the point but the player is within range, the
                // swim/liquid check decides. It is evaluated at most once per call.
                if (!swimming.HasValue)
                    swimming = IsInLiquid(player);
                if (swimming.Value)
                    return true;
            }
            return false;
        }

        internal static void AddComfort(Player player, ref int comfort)
        {
            // Adds 5 comfort only while the feature is enabled and the probe finds the player in a
            // spring.
            if (FeatureGate.Enabled(RuntimeFeature.World) && IsPlayerInHotSpring(player))
                comfort += 5;
        }

        private static bool IsInLiquid(Player player)
        {
            if (player == null)
                return false;
            try
            {
                // If InLiquid throws, the result falls back to IsSwimming alone.
                return player.IsSwimming() || player.InLiquid();
            }
            catch
            {
                return player.IsSwimming();
            }
        }

        private static ZoneSystem.ZoneLocation FindZoneLocation(string prefab)
        {
            ZoneSystem zs = ZoneSystem.instance;
            if (zs == null || zs.m_locations == null)
                return null;
            for (int i = 0; i < zs.m_locations.Count; i++)
            {
                ZoneSystem.ZoneLocation candidate = zs.m_locations[i];
                // Exact ordinal match on the prefab name, and the first match wins.
                if (candidate != null && string.Equals(candidate.m_prefabName, prefab, StringComparison.Ordinal))
                    return candidate;
            }
            return null;
        }

        private static string Normalize(string name)
        {
            if (string.IsNullOrEmpty(name))
                return string.Empty;
            int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
            return clone >= 0 ? name.Substring(0, clone) : name;
        }

        private static bool IsHotSpringName(string name)
        {
            return string.Equals(name, "HotSpring1", StringComparison.Ordinal) ||
                string.Equals(name, "HotSpring2", StringComparison.Ordinal) ||
                string.Equals(name, "HotSpring3", StringComparison.Ordinal);
        }

        private static bool ContainsLiquidWord(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            value = value.ToLowerInvariant();
            // Case-insensitive substring test, so for example "WaterVolume" counts as liquid.
            return value.Contains("water") || value.Contains("liquid") || value.Contains("spring");
        }

        private sealed class HotSpringEntry
        {
            internal readonly Transform Root;
            internal readonly float Radius;
            internal readonly Collider[] LiquidColliders;

            /// <summary>
            /// The radius is raised to at least 4, and a null collider array becomes an empty one
            /// so that probes can loop over it safely.
            /// </summary>
            internal HotSpringEntry(Transform root, float radius, Collider[] liquidColliders)
            {
                Root = root;
                Radius = Mathf.Max(4f, radius);
                LiquidColliders = liquidColliders ?? new Collider[0];
            }
        }
    }

    internal static class BoundsExtensions
    {
        internal static bool ExpandContains(this Bounds bounds, Vector3 point, float expansion)
        {
            // Bounds.Expand grows the total size, so expanding by twice the amount widens each
            // side by the given expansion.
            bounds.Expand(expansion * 2f);
            return bounds.Contains(point);
        }
    }
}
