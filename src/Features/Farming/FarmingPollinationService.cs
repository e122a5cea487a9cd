/*
 * Tracks beehives in a coarse XZ grid and networked plants in a dense list, then checks a capped
 * round-robin slice of plants on each Tick to see whether any live hive lies within the
 * pollination radius. Only the owner of a plant's network object writes state to its ZDO: an
 * active flag, a checkpoint time, and the bonus seconds already earned. Non-owners only mirror the
 * saved flag in the bee visual. ApplyGrowthAdjustmentReadOnly reads the same three values to add
 * bonus seconds to a growth result, and ReconcileRuntime attaches or tears down the per-object
 * behaviours when the feature is switched.
 */
using System.Collections.Generic;
using System.Globalization;
using Brivovel.Core.Diagnostics;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Brivovel.Features.Farming
{
    internal static class FarmingPollinationService
    {
        /// <summary>
        /// ZDO key for whether the owner last saw a hive in range; non-owners read it to drive the
        /// bee visual.
        /// </summary>
        private const string BeeActiveKey = "norlazo_bee_active";
        /// <summary>
        /// ZDO key holding the network-time tick at which the current active span was last
        /// checkpointed; 0 means no span is open.
        /// </summary>
        private const string BeeCheckpointKey = "norlazo_bee_active_since";
        /// <summary>
        /// ZDO key holding bonus seconds already folded in from closed or flushed active spans,
        /// excluding the open span.
        /// </summary>
        private const string BeeBonusSecondsKey = "norlazo_bee_bonus_seconds";
        /// <summary>
        /// Width of a square hive grid cell in world units on the XZ plane; GetCell floors, so x=-1
        /// falls in cell -1 and x=15.9 in cell 0.
        /// </summary>
        private const float HiveCellSize = 16f;
        /// <summary>
        /// Desired seconds between two checks of the same plant; Tick accrues Count/2 checks per
        /// second, so 100 plants yield about 50 checks per second.
        /// </summary>
        private const float PlantTargetIntervalSeconds = 2f;
        private const int MaxPlantChecksPerFrame = 64;
        /// <summary>
        /// Caps the frame delta fed into the credit, so one long hitch adds at most 0.25 seconds'
        /// worth of checks.
        /// </summary>
        private const float MaxSchedulerDeltaSeconds = 0.25f;
        /// <summary>
        /// While a span stays active, elapsed time is written to the ZDO only after this many
        /// seconds, which bounds writes per plant.
        /// </summary>
        private const float ActiveCheckpointFlushSeconds = 30f;
        private const float HiveIndexRefreshSeconds = 5f;

        // Compact scalable scheduler: plant state changes only on ownership/hive-index transitions.
        // Active bonus is backfilled in a bounded round-robin queue with transition checkpoints;
        // no RPC/ZDO traffic is sent when nothing changes.
        private static readonly System.Collections.Generic.Dictionary<Vector2Int, System.Collections.Generic.HashSet<BeehivePollinationBehaviour>> BeehivesByCell = new System.Collections.Generic.Dictionary<Vector2Int, System.Collections.Generic.HashSet<BeehivePollinationBehaviour>>();
        /// <summary>
        /// Reverse map from hive to the cell it was filed under, so moves and removals find the
        /// right bucket without scanning every cell.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<BeehivePollinationBehaviour, Vector2Int> CellByBeehive = new System.Collections.Generic.Dictionary<BeehivePollinationBehaviour, Vector2Int>();
        /// <summary>
        /// Dense list swept by _plantCursor; removal swaps the last entry into the freed slot, so
        /// order is not stable.
        /// </summary>
        private static readonly System.Collections.Generic.List<RegisteredPlant> RegisteredPlants = new System.Collections.Generic.List<RegisteredPlant>();
        /// <summary>
        /// Maps a plant's instance ID to its index in RegisteredPlants; RemoveRegisteredPlantAt
        /// keeps the two in sync.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<int, int> PlantIndexByInstanceId = new System.Collections.Generic.Dictionary<int, int>();
        /// <summary>
        /// Reused buffer of hive keys, so RefreshHiveIndexIfDue can change CellByBeehive without
        /// enumerating it at the same time.
        /// </summary>
        private static readonly System.Collections.Generic.List<BeehivePollinationBehaviour> HiveRefreshBuffer = new System.Collections.Generic.List<BeehivePollinationBehaviour>();
        private static int _plantCursor;
        /// <summary>
        /// Fractional checks carried between frames, so small deltas still add up to whole checks.
        /// </summary>
        private static float _plantWorkCredit;
        private static long _plantUpdatesProcessed;
        private static int _peakRegisteredPlants;
        private static float _nextHiveIndexRefreshAt;
        /// <summary>
        /// Set after the first marker warning so later failures are not reported again; only Reset
        /// clears it.
        /// </summary>
        private static bool _markerFailureReported;

        /// <summary>
        /// Keeps the instance ID captured at registration, so a destroyed plant's dictionary entry
        /// can still be removed by ID.
        /// </summary>
        private struct RegisteredPlant
        {
            internal Plant Plant;
            internal int InstanceId;
        }

        /// <summary>
        /// Configured radius clamped to zero or more, with 10 used when the config entry does not
        /// exist; zero disables IsPollinated.
        /// </summary>
        internal static float PollinationRadius
        {
            get
            {
                return FarmingUtilityConfig.BeehivePollinationRadius != null
                    ? Mathf.Max(0f, FarmingUtilityConfig.BeehivePollinationRadius.Value)
                    : 10f;
            }
        }

        /// <summary>
        /// Turns the percent setting into a per-second rate: 10 gives 0.1, so each second in range
        /// earns 0.1 bonus growth seconds. Negative values give 0.
        /// </summary>
        internal static float PollinationBonusFraction
        {
            get
            {
                float percent = FarmingUtilityConfig.BeehiveGrowthSpeedBonusPercent != null
                    ? FarmingUtilityConfig.BeehiveGrowthSpeedBonusPercent.Value
                    : 10f;
                return Mathf.Max(0f, percent) * 0.01f;
            }
        }

        /// <summary>
        /// Visuals are switched off first, while the list still holds the plants, and then every
        /// index and counter is cleared.
        /// </summary>
        internal static void Reset()
        {
            for (int i = 0; i < RegisteredPlants.Count; i++)
                SetPlantVisual(RegisteredPlants[i].Plant, false);
            BeehivesByCell.Clear();
            CellByBeehive.Clear();
            RegisteredPlants.Clear();
            PlantIndexByInstanceId.Clear();
            _plantCursor = 0;
            _plantWorkCredit = 0f;
            _plantUpdatesProcessed = 0L;
            _peakRegisteredPlants = 0;
            _nextHiveIndexRefreshAt = 0f;
            HiveRefreshBuffer.Clear();
            _markerFailureReported = false;
        }

        /// <summary>
        /// Does nothing unless the feature and the pollination setting are both on; reuses an
        /// existing behaviour, so repeated calls do not stack components.
        /// </summary>
        internal static void OnBeehiveAwake(Beehive beehive)
        {
            if (beehive == null || !FarmingUtilityService.Enabled() ||
                FarmingUtilityConfig.EnableBeehivePollination == null ||
                !FarmingUtilityConfig.EnableBeehivePollination.Value)
                return;

            BeehivePollinationBehaviour behaviour = beehive.GetComponent<BeehivePollinationBehaviour>();
            if (behaviour == null)
                behaviour = beehive.gameObject.AddComponent<BeehivePollinationBehaviour>();
            RegisterBeehive(behaviour);
        }

        /// <summary>
        /// A missing component is only added here; an existing one is registered directly, but only
        /// when it is active and enabled.
        /// </summary>
        internal static void EnsurePlantBehaviour(Plant plant)
        {
            if (!FarmingPlantService.IsNetworkedPlant(plant))
                return;

            PlantPollinationBehaviour behaviour = plant.GetComponent<PlantPollinationBehaviour>();
            if (behaviour == null)
                plant.gameObject.AddComponent<PlantPollinationBehaviour>();
            else if (behaviour.isActiveAndEnabled)
                RegisterPlant(plant);
        }

        /// <summary>
        /// Registering the same plant twice is a no-op. If the ID maps to a different object, that
        /// stale entry is removed before the plant is appended at the end.
        /// </summary>
        internal static void RegisterPlant(Plant plant)
        {
            if (!FarmingPlantService.IsNetworkedPlant(plant))
                return;
            int id = plant.GetInstanceID();
            int existingIndex;
            if (PlantIndexByInstanceId.TryGetValue(id, out existingIndex))
            {
                if (RegisteredPlants[existingIndex].Plant == plant)
                    return;
                RemoveRegisteredPlantAt(existingIndex);
            }

            PlantIndexByInstanceId.Add(id, RegisteredPlants.Count);
            RegisteredPlants.Add(new RegisteredPlant { Plant = plant, InstanceId = id });

            if (RegisteredPlants.Count > _peakRegisteredPlants)
                _peakRegisteredPlants = RegisteredPlants.Count;
        }

        /// <summary>
        /// Ignores plants that are not registered and IDs whose slot now holds a different object.
        /// </summary>
        internal static void UnregisterPlant(Plant plant)
        {
            if (plant == null)
                return;
            int id = plant.GetInstanceID();
            int index;
            if (!PlantIndexByInstanceId.TryGetValue(id, out index) || RegisteredPlants[index].Plant != plant)
                return;
            RemoveRegisteredPlantAt(index);
        }

        /// <summary>
        /// When the feature is off or the list is empty, the credit is zeroed so checks cannot
        /// build up for later. Otherwise the credit pays for a slice of plants starting at the
        /// cursor.
        /// </summary>
        internal static void Tick()
        {
            bool enabled = FarmingUtilityService.Enabled() &&
                FarmingUtilityConfig.EnableBeehivePollination != null &&
                FarmingUtilityConfig.EnableBeehivePollination.Value;
            if (!enabled)
            {
                _plantWorkCredit = 0f;
                return;
            }

            RefreshHiveIndexIfDue();

            if (RegisteredPlants.Count == 0)
            {
                _plantWorkCredit = 0f;
                return;
            }

            // Unscaled time keeps the sweep running when game time is paused or slowed.
            float delta = Mathf.Min(Mathf.Max(0f, Time.unscaledDeltaTime), MaxSchedulerDeltaSeconds);
            // Static grids are idle between transitions, but credit is still capped so a long
            // hitch cannot create a visible burst of checks or ZDO work on the next frame.
            _plantWorkCredit = Mathf.Min(MaxPlantChecksPerFrame, _plantWorkCredit + RegisteredPlants.Count * delta / PlantTargetIntervalSeconds);
            int checks = Mathf.FloorToInt(_plantWorkCredit);
            if (checks <= 0)
                return;
            // Limited to the plant count, so a single frame does not wrap around and check the
            // same plant twice.
            checks = Mathf.Min(checks, Mathf.Min(RegisteredPlants.Count, MaxPlantChecksPerFrame));
            _plantWorkCredit -= checks;

            int processed = 0;
            while (processed < checks && RegisteredPlants.Count > 0)
            {
                if (_plantCursor >= RegisteredPlants.Count)
                    _plantCursor = 0;
                Plant plant = RegisteredPlants[_plantCursor].Plant;
                // A destroyed plant is removed in place. The cursor is not advanced because the
                // last entry now sits in this slot, but the removal still uses one check.
                if (plant == null)
                {
                    RemoveRegisteredPlantAt(_plantCursor);
                    processed++;
                    continue;
                }

                UpdatePlantState(plant);
                _plantUpdatesProcessed++;
                _plantCursor++;
                processed++;
            }
        }

        internal static string BuildSchedulerDiagnosticText()
        {
            return "RegisteredPlants=" + RegisteredPlants.Count.ToString() +
                "; PeakRegisteredPlants=" + _peakRegisteredPlants.ToString() +
                "; UpdatesProcessed=" + _plantUpdatesProcessed.ToString() +
                "; TargetIntervalSeconds=" + PlantTargetIntervalSeconds.ToString("0.###", CultureInfo.InvariantCulture) +
                "; ActiveCheckpointFlushSeconds=" + ActiveCheckpointFlushSeconds.ToString("0.###", CultureInfo.InvariantCulture) +
                "; HiveIndexRefreshSeconds=" + HiveIndexRefreshSeconds.ToString("0.###", CultureInfo.InvariantCulture) +
                "; MaxPlantChecksPerFrame=" + MaxPlantChecksPerFrame.ToString() +
                "; Scheduler=central-round-robin-transition-driven";
        }

        /// <summary>
        /// Swap-with-last removal in constant time. Example: removing index 2 of 5 moves entry 4
        /// into slot 2 and updates its dictionary index to 2.
        /// </summary>
        private static void RemoveRegisteredPlantAt(int index)
        {
            int last = RegisteredPlants.Count - 1;
            if (index < 0 || index > last)
                return;
            RegisteredPlant removed = RegisteredPlants[index];
            PlantIndexByInstanceId.Remove(removed.InstanceId);
            if (index != last)
            {
                RegisteredPlant moved = RegisteredPlants[last];
                RegisteredPlants[index] = moved;
                PlantIndexByInstanceId[moved.InstanceId] = index;
            }
            RegisteredPlants.RemoveAt(last);
            // Keeps the cursor inside the shrunken list; an out-of-range cursor restarts the sweep
            // at 0.
            if (_plantCursor > index)
                _plantCursor--;
            if (_plantCursor < 0 || _plantCursor >= RegisteredPlants.Count)
                _plantCursor = 0;
        }

        /// <summary>
        /// Every 5 seconds of unscaled time, each known hive is re-checked. Disabled or destroyed
        /// hives are dropped, and moved hives are re-filed into their new cell.
        /// </summary>
        private static void RefreshHiveIndexIfDue()
        {
            float now = Time.unscaledTime;
            if (now < _nextHiveIndexRefreshAt || CellByBeehive.Count == 0)
                return;
            _nextHiveIndexRefreshAt = now + HiveIndexRefreshSeconds;
            // Fallback for missed lifecycle/custom block transitions; allocation occurs only
            // while hives exist and never per plant.
            HiveRefreshBuffer.Clear();
            foreach (System.Collections.Generic.KeyValuePair<BeehivePollinationBehaviour, Vector2Int> pair in CellByBeehive)
                HiveRefreshBuffer.Add(pair.Key);
            for (int i = 0; i < HiveRefreshBuffer.Count; i++)
                RefreshBeehive(HiveRefreshBuffer[i]);
            HiveRefreshBuffer.Clear();
        }

        /// <summary>
        /// Registering is idempotent for a hive that has not moved. A moved hive is taken out of
        /// its old bucket before being added to the new one.
        /// </summary>
        internal static void RegisterBeehive(BeehivePollinationBehaviour behaviour)
        {
            if (behaviour == null || behaviour.Beehive == null)
                return;
            Vector2Int cell = GetCell(behaviour.transform.position);
            Vector2Int current;
            if (CellByBeehive.TryGetValue(behaviour, out current))
            {
                if (current == cell)
                    return;
                RemoveFromCell(behaviour, current);
            }

            HashSet<BeehivePollinationBehaviour> bucket;
            if (!BeehivesByCell.TryGetValue(cell, out bucket))
            {
                bucket = new HashSet<BeehivePollinationBehaviour>();
                BeehivesByCell[cell] = bucket;
            }
            bucket.Add(behaviour);
            CellByBeehive[behaviour] = cell;
        }

        /// <summary>
        /// Drops a hive that is null, disabled or has lost its Beehive; otherwise re-files it by
        /// its current position.
        /// </summary>
        internal static void RefreshBeehive(BeehivePollinationBehaviour behaviour)
        {
            if (behaviour == null || !behaviour.isActiveAndEnabled || behaviour.Beehive == null)
            {
                UnregisterBeehive(behaviour);
                return;
            }
            RegisterBeehive(behaviour);
        }

        internal static void UnregisterBeehive(BeehivePollinationBehaviour behaviour)
        {
            if (behaviour == null)
                return;
            Vector2Int cell;
            if (!CellByBeehive.TryGetValue(behaviour, out cell))
                return;
            CellByBeehive.Remove(behaviour);
            RemoveFromCell(behaviour, cell);
        }

        /// <summary>
        /// Returns false early when the bonus, the radius or the hive index is empty, so owners
        /// then close any open span.
        /// </summary>
        internal static bool IsPollinated(Vector3 position)
        {
            if (!FarmingUtilityService.Enabled() || FarmingUtilityConfig.EnableBeehivePollination == null ||
                !FarmingUtilityConfig.EnableBeehivePollination.Value || PollinationBonusFraction <= 0f)
                return false;
            float radius = PollinationRadius;
            if (radius <= 0f || CellByBeehive.Count == 0)
                return false;

            float radiusSqr = radius * radius;
            // Scans only the cells covering the square around the radius. Example: x=20 with
            // radius 10 gives floor(10/16)=0 to floor(30/16)=1, so cells 0 and 1.
            int minX = Mathf.FloorToInt((position.x - radius) / HiveCellSize);
            int maxX = Mathf.FloorToInt((position.x + radius) / HiveCellSize);
            int minZ = Mathf.FloorToInt((position.z - radius) / HiveCellSize);
            int maxZ = Mathf.FloorToInt((position.z + radius) / HiveCellSize);
            for (int x = minX; x <= maxX; x++)
            {
                for (int z = minZ; z <= maxZ; z++)
                {
                    HashSet<BeehivePollinationBehaviour> bucket;
                    if (!BeehivesByCell.TryGetValue(new Vector2Int(x, z), out bucket) || bucket == null)
                        continue;
                    foreach (BeehivePollinationBehaviour behaviour in bucket)
                    {
                        // Buckets can still hold dead or disabled hives until the next refresh, so
                        // each one is checked again here.
                        if (behaviour == null || !behaviour.isActiveAndEnabled || behaviour.Beehive == null)
                            continue;
                        // Distance is full 3D, so a hive far above or below a plant can be out of
                        // range even inside a scanned cell.
                        if ((behaviour.transform.position - position).sqrMagnitude <= radiusSqr)
                            return true;
                    }
                }
            }
            return false;
        }

        private static Vector2Int GetCell(Vector3 position)
        {
            return new Vector2Int(Mathf.FloorToInt(position.x / HiveCellSize), Mathf.FloorToInt(position.z / HiveCellSize));
        }

        /// <summary>
        /// Empty buckets are dropped so the cell dictionary only holds occupied cells.
        /// </summary>
        private static void RemoveFromCell(BeehivePollinationBehaviour behaviour, Vector2Int cell)
        {
            HashSet<BeehivePollinationBehaviour> bucket;
            if (!BeehivesByCell.TryGetValue(cell, out bucket) || bucket == null)
                return;
            bucket.Remove(behaviour);
            if (bucket.Count == 0)
                BeehivesByCell.Remove(cell);
        }

        private static void SetPlantVisual(Plant plant, bool active)
        {
            // Headless/dedicated server: skip Unity object access
            if (Application.isBatchMode || plant == null) return;
            PlantPollinationBehaviour behaviour = plant.GetComponent<PlantPollinationBehaviour>();
            if (behaviour != null) behaviour.SetBeeVisual(active);
        }

        /// <summary>
        /// Owner-side state machine over the ZDO. Inactive with no hive clears a stray checkpoint,
        /// and entering range opens a span. Leaving range folds the span into the stored bonus, and
        /// staying in range flushes it every 30 seconds.
        /// </summary>
        internal static void UpdatePlantState(Plant plant)
        {
            if (plant == null || plant.m_nview == null || !plant.m_nview.IsValid() || ZNet.instance == null)
            {
                SetPlantVisual(plant, false);
                return;
            }

            ZDO zdo = plant.m_nview.GetZDO();
            if (zdo == null)
            {
                SetPlantVisual(plant, false);
                return;
            }

            // The flag saved by the owner; for non-owners it is the only input to the visual.
            bool savedActive = zdo.GetBool(BeeActiveKey, false);
            if (!plant.m_nview.IsOwner())
            {
                // Non-owners do not persist bonus state. Presentation can follow the saved mirror.
                SetPlantVisual(plant, savedActive);
                return;
            }

            // Network time in ticks of 100 ns, the unit stored under the checkpoint key.
            long now = ZNet.instance.GetTime().Ticks;
            // No cooldown is applied to hive presence. The checkpoint keeps ZDO writes small:
            // one transition write when appearance/disappearance is detected, plus a bounded flush
            // only while an active bonus remains active.
            bool pollinated = IsPollinated(plant.transform.position);

            SetPlantVisual(plant, pollinated);

            long activeSince = zdo.GetLong(BeeCheckpointKey, 0L);
            if (!savedActive && !pollinated)
            {
                // Writes only when a stale checkpoint is present, so idle plants cause no ZDO
                // traffic.
                if (activeSince != 0L)
                    zdo.Set(BeeCheckpointKey, 0L);
                return;
            }

            // Entering range opens a span at now; no bonus is earned until time has passed.
            if (!savedActive && pollinated)
            {
                zdo.Set(BeeActiveKey, true);
                zdo.Set(BeeCheckpointKey, now);
                return;
            }

            float materialized = Mathf.Max(0f, zdo.GetFloat(BeeBonusSecondsKey, 0f));
            // Elapsed time counts only when the checkpoint is set and earlier than now; a clock
            // that went backwards gives 0.
            double elapsedSeconds = activeSince > 0L && activeSince < now
                ? new System.TimeSpan(now - activeSince).TotalSeconds
                : 0d;

            // Leaving range closes the span. Example: 50 seconds at 0.1 adds 5 bonus seconds, then
            // the flag and checkpoint are cleared.
            if (savedActive && !pollinated)
            {
                float fraction = PollinationBonusFraction;
                if (fraction > 0f && elapsedSeconds > 0d)
                    materialized += (float)(elapsedSeconds * fraction);

                zdo.Set(BeeBonusSecondsKey, materialized);
                zdo.Set(BeeActiveKey, false);
                zdo.Set(BeeCheckpointKey, 0L);
                return;
            }

            // Still inside a bee hive: avoid sub-flush timer writes on every bounded 2s tick.
            if (activeSince <= 0L)
            {
                zdo.Set(BeeCheckpointKey, now);
                return;
            }
            // Under 30 seconds nothing is written; ApplyGrowthAdjustmentReadOnly adds the open
            // span live from the checkpoint.
            if (elapsedSeconds < ActiveCheckpointFlushSeconds)
                return;

            // Flush example: 30 seconds at 0.1 adds 3 bonus seconds, and the checkpoint moves to
            // now, so that time is not counted twice.
            float fractionNow = PollinationBonusFraction;
            if (fractionNow > 0f)
                materialized += (float)(elapsedSeconds * fractionNow);
            zdo.Set(BeeBonusSecondsKey, materialized);
            zdo.Set(BeeCheckpointKey, now);
        }

        /// <summary>
        /// Adds the accumulated pollination bonus seconds to the growth result.
        /// Never writes ZDO, Plant.m_updateTime, or the serialized growth target.
        /// </summary>
        internal static void ApplyGrowthAdjustmentReadOnly(Plant plant, ref double result)
        {
            // Uses the same formula as UpdatePlantState, so the result matches what the owner
            // would write, without any write of its own.
            if (!FarmingUtilityService.Enabled() || plant == null || plant.m_nview == null || !plant.m_nview.IsValid() || ZNet.instance == null)
                return;
            ZDO zdo = plant.m_nview.GetZDO();
            if (zdo == null)
                return;

            double bonus = Mathf.Max(0f, zdo.GetFloat(BeeBonusSecondsKey, 0f));
            bool active = zdo.GetBool(BeeActiveKey, false);
            long since = zdo.GetLong(BeeCheckpointKey, 0L);
            long now = ZNet.instance.GetTime().Ticks;
            // An open span adds its live share on top of the stored bonus, so growth keeps pace
            // between 30-second flushes.
            if (active && since > 0L && since < now)
            {
                float fraction = PollinationBonusFraction;
                if (fraction > 0f)
                    bonus += new System.TimeSpan(now - since).TotalSeconds * fraction;
            }

            if (bonus > 0d)
                result = result + bonus;
        }

        /// <summary>
        /// When disabling, each plant is updated one last time before its behaviour is destroyed.
        /// If pollination already reads as off, IsPollinated returns false and owners close their
        /// open spans. All indexes are then cleared.
        /// </summary>
        internal static void ReconcileRuntime(bool enabled)
        {
            PlantPollinationBehaviour[] plants = Object.FindObjectsByType<PlantPollinationBehaviour>(FindObjectsSortMode.None);
            BeehivePollinationBehaviour[] hives = Object.FindObjectsByType<BeehivePollinationBehaviour>(FindObjectsSortMode.None);
            if (!enabled)
            {
                for (int i = 0; i < plants.Length; i++)
                {
                    PlantPollinationBehaviour behaviour = plants[i];
                    if (behaviour == null)
                        continue;
                    Plant plant = behaviour.GetComponent<Plant>();
                    if (plant != null)
                    {
                        UpdatePlantState(plant);
                        behaviour.SetBeeVisual(false);
                    }
                    // Unity defers Object.Destroy to the end of the frame, so the components still
                    // exist until then.
                    Object.Destroy(behaviour);
                }
                for (int i = 0; i < hives.Length; i++)
                    if (hives[i] != null)
                        Object.Destroy(hives[i]);
                BeehivesByCell.Clear();
                CellByBeehive.Clear();
                RegisteredPlants.Clear();
                PlantIndexByInstanceId.Clear();
                _plantCursor = 0;
                _plantWorkCredit = 0f;
                _nextHiveIndexRefreshAt = 0f;
                HiveRefreshBuffer.Clear();
            }
            else
            {
                // Hives are attached before plants are ensured, so the hive index is already
                // filled when plants begin to be checked.
                Beehive[] beehives = Object.FindObjectsByType<Beehive>(FindObjectsSortMode.None);
                for (int i = 0; i < beehives.Length; i++)
                    OnBeehiveAwake(beehives[i]);
                Plant[] allPlants = Object.FindObjectsByType<Plant>(FindObjectsSortMode.None);
                for (int i = 0; i < allPlants.Length; i++)
                    EnsurePlantBehaviour(allPlants[i]);
            }
        }

        /// <summary>
        /// Logs the range-marker failure once, with the exception message when there is one.
        /// </summary>
        internal static void ReportMarkerFailureOnce(System.Exception ex)
        {
            if (_markerFailureReported)
                return;
            _markerFailureReported = true;
            ModLog.WarningOnce(
                "FarmingUtility.BeeRangeMarker",
                "RalneZo: Beehive pollination range marker could not be created from " +
                "piece_workbench/AreaMarker. Gameplay pollination remains active. " +
                (ex != null ? ex.Message : "Unknown error."));
        }
    }
}
