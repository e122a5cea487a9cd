/*
 * Keeps a beehive registered with FarmingPollinationService while enabled and shows its
 * pollination range as a temporary ring. Each TouchRangeMarker call shows the ring and pushes its
 * hide back to 0.3 s later, so the ring disappears once calls stop. Rescheduling is throttled to
 * once every 0.1 s. The ring is a copy of the workbench's AreaMarker, parented to the hive and
 * resized to PollinationRadius.
 */
using Brivovel.Core.Diagnostics;
using System;
using UnityEngine;

namespace Brivovel.Features.Farming
{
    internal sealed class BeehivePollinationBehaviour : MonoBehaviour
    {
        private Beehive _beehive;
        private GameObject _marker;
        /// <summary>
        /// Earliest Time.time at which the hide may be rescheduled. A value of 0 forces
        /// rescheduling on the next touch.
        /// </summary>
        private float _nextHideRescheduleTime;
        internal Beehive Beehive => _beehive;
        private void Awake() { _beehive = GetComponent<Beehive>(); }
        /// <summary>
        /// Registers on every enable, and OnDisable and OnDestroy unregister, so the service only
        /// sees active hives.
        /// </summary>
        private void OnEnable() { if (_beehive == null) _beehive = GetComponent<Beehive>(); FarmingPollinationService.RegisterBeehive(this); }
        /// <summary>
        /// Resets the throttle so the first touch after re-enabling schedules a hide.
        /// </summary>
        private void OnDisable() { CancelInvoke("HideMarker"); FarmingPollinationService.UnregisterBeehive(this); if (_marker != null) _marker.SetActive(false); _nextHideRescheduleTime = 0f; }
        private void OnDestroy() { FarmingPollinationService.UnregisterBeehive(this); }
        private void HideMarker() { if (_marker != null) _marker.SetActive(false); }
        internal void TouchRangeMarker()
        {
            // Any disabled or missing setting hides the ring instead of leaving it visible.
            if (!FarmingUtilityService.Enabled() || FarmingUtilityConfig.EnableBeehivePollination == null || !FarmingUtilityConfig.EnableBeehivePollination.Value || FarmingUtilityConfig.ShowBeehivePollinationRange == null || !FarmingUtilityConfig.ShowBeehivePollinationRange.Value) { HideMarker(); return; }
            // A newly shown ring resets the throttle, so the hide is scheduled on this same call.
            EnsureMarker(); if (_marker == null) return; ConfigureMarkerRadius(FarmingPollinationService.PollinationRadius); if (!_marker.activeSelf) { _marker.SetActive(true); _nextHideRescheduleTime = 0f; }
            // Touches at t=1.00, 1.05 and 1.12: the first schedules a hide at 1.30, the second is
            // skipped, and the third moves the hide to 1.42.
            if (Time.time < _nextHideRescheduleTime) return;
            _nextHideRescheduleTime = Time.time + 0.1f;
            CancelInvoke("HideMarker"); Invoke("HideMarker", 0.3f);
        }
        /// <summary>
        /// Starts at -1, so the first call applies any radius not within 0.01 of that value.
        /// </summary>
        private float _lastConfiguredRadius = -1f;
        private void EnsureMarker()
        {
            if (_marker != null) return;
            try
            {
                // A missing prefab or child leaves _marker null, so every later touch retries the
                // lookup.
                var prefab = Brivovel.Core.Runtime.ContentResolver.FindPrefab("piece_workbench"); if (prefab == null) return;
                var marker = FindChildRecursive(prefab.transform, "AreaMarker"); if (marker == null) return;
                // Position and rotation are zeroed after parenting, so the ring is centred on the
                // hive.
                _marker = UnityEngine.Object.Instantiate(marker.gameObject, transform, false); _marker.name = "NORLAZO_PollinationAreaMarker"; _marker.transform.localPosition = Vector3.zero; _marker.transform.localRotation = Quaternion.identity; _marker.SetActive(false); ConfigureMarkerRadius(FarmingPollinationService.PollinationRadius);
            }
            catch (Exception ex) { _marker = null; FarmingPollinationService.ReportMarkerFailureOnce(ex); }
        }
        private void ConfigureMarkerRadius(float radius)
        {
            // Radius changes below 0.01 are skipped, and projectors in inactive children are
            // resized too.
            if (_marker == null || Mathf.Abs(_lastConfiguredRadius - radius) < 0.01f) return; _lastConfiguredRadius = radius; var projectors = _marker.GetComponentsInChildren<CircleProjector>(true); if (projectors != null) for (int i = 0; i < projectors.Length; i++) if (projectors[i] != null) projectors[i].m_radius = radius;
            // Only enabled particle shapes are resized. A failure on one system is logged once and
            // does not stop the others.
            var systems = _marker.GetComponentsInChildren<ParticleSystem>(true); if (systems != null) for (int i = 0; i < systems.Length; i++) { var s = systems[i]; if (s == null) continue; try { var shape = s.shape; if (shape.enabled) shape.radius = radius; } catch (Exception ex) { ModLog.DebugOnce("beehive-marker-shape", "Farming", "Optional pollination marker radius update failed: " + ex.Message); } }
        }
        /// <summary>
        /// Checks the direct children first, then searches each child's subtree depth-first.
        /// </summary>
        private static Transform FindChildRecursive(Transform root, string childName) { if (root == null) return null; var f = root.Find(childName); if (f != null) return f; for (int i = 0; i < root.childCount; i++) { var r = FindChildRecursive(root.GetChild(i), childName); if (r != null) return r; } return null; }
    }
}
