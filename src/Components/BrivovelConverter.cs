/*
 * Runs a networked processing station that queues accepted input items on its ZDO, burns abstract
 * fuel units and turns each input into its configured output after a set number of seconds. Switch
 * handlers take items from the player and send RPCs. The ZDO owner applies those RPCs, runs the
 * once-per-second loop and spawns output. The loop turns elapsed network time into whole seconds.
 * It starts jobs from the queue head by reserving fuel, advances a bake timer scaled by windmill
 * power, and batches finished products until a flush. A cheated marker follows every item through
 * queue, fuel, job and batch, and destruction drops whatever is still held.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Components
{
    // Converter workstation (original Sawmill path):
    //  - one input ore slot
    //  - fuel is m_fuelItem, stored as units (m_usesPerBlade per item)
    //  - queued ore is per-item (ZDO: item0/item1/...)
    //  - baking time is per source ore item: m_conversion[].m_secPerProduct
    //  - default finish time for other stations: m_defaultSecPerProduct (e.g. 60 for 60s/product)
    [Serializable]
    public class BrivovelConverter : MonoBehaviour
    {
        /// <summary>
        /// Display name that starts every hover string; it is localized together with the rest of
        /// that string.
        /// </summary>
        public string m_name = "BrivovelConverter";

        // NOTE: Brivovel workstations must set prefabName in the Inspector (prefab names are not saved in ZDO).
        public string prefabName = null;

        /// <summary>
        /// One route from an input item to an output item. Lookups are keyed by the GameObject name
        /// of m_from, so when two entries share an input name the later one wins.
        /// </summary>
        [Serializable]
        public class ItemConversion
        {
            /// <summary>
            /// Entries with a null m_from are skipped when the lookup cache is built, so they never
            /// accept input.
            /// </summary>
            public ItemDrop m_from;
            /// <summary>
            /// Prefab that Spawn instantiates at the output point; with a null value the route
            /// still accepts and consumes input, but Spawn creates nothing.
            /// </summary>
            public ItemDrop m_to;

            /// <summary>
            /// Added to the processed batch each time a job finishes; Spawn raises a stack of zero
            /// or less to 1, and hover text shows at least 1.
            /// </summary>
            [Tooltip("How many of m_to to produce per 1 input")]
            public int m_count = 1;

            /// <summary>
            /// Values below 1 are treated as 1 both when a job starts and in the cost shown on
            /// hover.
            /// </summary>
            [Tooltip("Fuel units consumed per 1 input processed. Sawmill: 1. Tanning: bundles needed per hide.")]
            public int m_fuelCost = 1;

            /// <summary>
            /// This is measured at power 1; with a windmill the real seconds are divided by its
            /// power output, so 60 at power 0.5 takes 120 real seconds.
            /// </summary>
            [Tooltip("Seconds per product for THIS conversion. If 0, station uses m_defaultSecPerProduct (default 60).")]
            public float m_secPerProduct = 0f;
        }

        /// <summary>
        /// Capacity in whole fuel items; the unit capacity is this times GetPerFuelItemUnits. Zero
        /// makes the station run without fuel: jobs start with no fuel check, AddFuel is refused,
        /// and destruction drops no fuel items.
        /// </summary>
        public int m_maxFuel = 1;
        /// <summary>
        /// Units credited per fuel item, clamped to at least 1 wherever it is read; with m_maxFuel
        /// 3 and this at 100 the capacity is 300 units.
        /// </summary>
        public int m_usesPerBlade = 100;
        /// <summary>
        /// Queue capacity that OnAddOre compares with the current queue size before it takes an
        /// item from the player.
        /// </summary>
        [Header("Input")]
        public int m_maxOre = 1;

        /// <summary>
        /// Appended after the use-key prompt in OnHoverAddOre and localized with the rest of the
        /// hover string.
        /// </summary>
        public string m_addOreTooltip = "$tag_sawmill_addWood";
        /// <summary>
        /// Appended after the use-key prompt in OnHoverEmptyOre.
        /// </summary>
        public string m_emptyOreTooltip = "$tag_sawmill_pickupWood";

        // Accepted conversion list
        public List<ItemConversion> m_conversion = new List<ItemConversion>();

        /// <summary>
        /// GetSecondsForConversion reads this only for routes whose own time is not positive; if
        /// this value is not positive either, 60 is used.
        /// </summary>
        [Header("Timing")]
        // Default processing speed for all conversions that don't define their own.
        public float m_defaultSecPerProduct = 60f;

        /// <summary>
        /// When true, finished products collect in one batch on the ZDO until it is flushed; when
        /// false, each finished job spawns its products at once.
        /// </summary>
        [Header("Output")]
        public bool m_spawnStack = true;
        public bool m_requiresRoof = false;

        // Effects
        public EffectList m_oreAddedEffects = new EffectList();
        /// <summary>
        /// Played by the owner in RPC_AddFuel, parented to the station transform.
        /// </summary>
        public EffectList m_fuelAddedEffects = new EffectList();
        /// <summary>
        /// Played at the station on each Spawn call, so a stack overflow in QueueProcessed that
        /// spawns two stacks plays it twice.
        /// </summary>
        public EffectList m_produceEffects = new EffectList();
        /// <summary>
        /// Local time of the last successful OnAddOre. It starts far in the past so the
        /// add-animation window is closed at first, and it is not synced, so only the interacting
        /// client holds its animation.
        /// </summary>
        private float m_addedOreTime = -1000f;

        /// <summary>
        /// Station state keys on the ZDO. Fuel units is the free pool, and reserved fuel is what
        /// the running job has already taken from that pool.
        /// </summary>
        private static readonly int s_fuelUnitsHash = BrivovelHashCompat.StableHash("brivovel_fuelUnits");
        /// <summary>
        /// Key for the input prefab name that identifies the processed batch; products are batched
        /// by input name, not output name.
        /// </summary>
        private static readonly int s_currentOreHash = BrivovelHashCompat.StableHash("brivovel_currentOre");
        /// <summary>
        /// Key for the batch count, which OnEmpty and the empty-ore hover treat as the number of
        /// ready products.
        /// </summary>
        private static readonly int s_currentAmountHash = BrivovelHashCompat.StableHash("brivovel_currentAmount");
        /// <summary>
        /// Input prefab name of the job in progress; an empty string means no job is running.
        /// </summary>
        private static readonly int s_jobOreHash = BrivovelHashCompat.StableHash("brivovel_jobOre");
        private static readonly int s_reservedFuelHash = BrivovelHashCompat.StableHash("brivovel_reservedFuel");
        /// <summary>
        /// Cheated markers are stored as 0/1 ints, one each for the fuel pool, reserved fuel, job
        /// input and batch; queued items use per-index keys from GetQueuedCheatedHash.
        /// </summary>
        private static readonly int s_fuelCheatedHash = BrivovelHashCompat.StableHash("brivovel_fuelCheated");
        private static readonly int s_reservedFuelCheatedHash = BrivovelHashCompat.StableHash("brivovel_reservedFuelCheated");
        private static readonly int s_jobInputCheatedHash = BrivovelHashCompat.StableHash("brivovel_jobInputCheated");
        private static readonly int s_currentCheatedHash = BrivovelHashCompat.StableHash("brivovel_currentCheated");
        /// <summary>
        /// Shared keys: start time holds the ticks of the last GetDeltaTime call, acc time holds
        /// unspent seconds, bake timer holds job progress in product seconds, and queued holds the
        /// number of filled item slots.
        /// </summary>
        private static readonly int s_startTimeHash = ZDOVars.s_startTime;
        private static readonly int s_accTimeHash = ZDOVars.s_accTime;
        private static readonly int s_bakeTimerHash = ZDOVars.s_bakeTimer;
        private static readonly int s_queuedHash = ZDOVars.s_queued;

        /// <summary>
        /// Found on this object or a parent. Every ZDO helper below returns a default or does
        /// nothing while it is missing or invalid.
        /// </summary>
        private ZNetView m_nview;
        /// <summary>
        /// Its m_onDestroyed callback drops the station's contents; this is subscribed in Awake and
        /// removed in OnDestroy.
        /// </summary>
        private WearNTear m_wearNTear;

        // Switches
        public Switch m_addWoodSwitch;
        /// <summary>
        /// Adds one input per use; its hover replaces any earlier hover callback, while its use
        /// handler is added alongside existing ones.
        /// </summary>
        public Switch m_addOreSwitch;
        /// <summary>
        /// Asks the owner to flush the processed batch; unlike the other switches, its hover is
        /// added with += rather than assigned.
        /// </summary>
        public Switch m_emptyOreSwitch;

        // Transforms
        public Transform m_outputPoint;
        public Transform m_roofCheckPoint;

        // GameObjects
        public GameObject m_enabledObject;
        public GameObject m_disabledObject;
        /// <summary>
        /// Shown only while fuel is available and the station is idle, as set in UpdateState.
        /// </summary>
        public GameObject m_haveFuelObject;
        /// <summary>
        /// Shown while anything is queued or a job is running; m_noOreObject shows the opposite
        /// state.
        /// </summary>
        public GameObject m_haveOreObject;
        public GameObject m_noOreObject;

        // Animations
        public Animator[] m_animators;
        /// <summary>
        /// Seconds after a local ore add during which UpdateState keeps the animators active; zero
        /// or less turns this off.
        /// </summary>
        public float m_addOreAnimationDuration;
        /// <summary>
        /// Last value sent to the animators; once it is initialized, SetAnimation skips calls that
        /// repeat it.
        /// </summary>
        private bool m_lastAnimationState;
        private bool m_animationStateInitialized;

        // Components
        [Header("Fuel")]
        public ItemDrop m_fuelItem;
        /// <summary>
        /// Its power output scales processing speed; when it is null the multiplier is 1, and a
        /// non-positive output stops progress.
        /// </summary>
        public Windmill m_windmill;
        public SmokeSpawner m_smokeSpawner;

        /// <summary>
        /// Set only after Awake finishes its setup with a valid view, so OnEnable does not schedule
        /// ticks for an instance that skipped RPC registration.
        /// </summary>
        private bool m_awakeComplete;
        /// <summary>
        /// Reused by all hover builders to avoid allocations; each one clears it first.
        /// </summary>
        private readonly StringBuilder m_sb = new StringBuilder();
        /// <summary>
        /// Maps an input prefab name to its route; it is rebuilt by EnsureConversionCache and uses
        /// ordinal, case-sensitive keys.
        /// </summary>
        private readonly Dictionary<string, ItemConversion> m_conversionByPrefab = new Dictionary<string, ItemConversion>(StringComparer.Ordinal);
        /// <summary>
        /// The list identity and count that the cache was last built from; a count of -1 forces the
        /// first build.
        /// </summary>
        private List<ItemConversion> m_cachedConversionList;
        private int m_cachedConversionCount = -1;

        /// <summary>
        /// Finds the view, recovers authored routes, and, if the view is valid, wires the switches,
        /// registers the three RPCs and the destroy callback, then starts the tick. If it returns
        /// early, nothing is wired and m_awakeComplete stays false.
        /// </summary>
        private void Awake()
        {
            m_nview = GetComponent<ZNetView>();
            if (m_nview == null) m_nview = GetComponentInParent<ZNetView>();

            EnsureConversionsLoaded();

            // EnsureConversionsLoaded runs before this check, but it returns early on an invalid
            // view by itself.
            if (m_nview == null || !m_nview.IsValid()) return;

            if (m_addOreSwitch)
            {
                m_addOreSwitch.m_onUse += OnAddOre;
                m_addOreSwitch.m_onHover = OnHoverAddOre;
            }
            if (m_addWoodSwitch)
            {
                // For the fuel-free kiln the wood switch also adds input. When both fields point
                // at the same switch it is skipped, which avoids subscribing OnAddOre twice.
                if (IsFuelFreeStoneboundKiln())
                {
                    if (m_addWoodSwitch != m_addOreSwitch)
                    {
                        m_addWoodSwitch.m_onUse += OnAddOre;
                        m_addWoodSwitch.m_onHover = OnHoverAddOre;
                    }
                }
                else
                {
                    m_addWoodSwitch.m_onUse += OnAddFuel;
                    m_addWoodSwitch.m_onHover = OnHoverAddFuel;
                }
            }
            if (m_emptyOreSwitch)
            {
                m_emptyOreSwitch.m_onUse += OnEmpty;
                m_emptyOreSwitch.m_onHover += OnHoverEmptyOre;
            }

            // These names must match the InvokeRPC calls below. The AddOre payload comes from
            // EncodeOreRpcPayload, and the AddFuel payload is "1" or "0".
            m_nview.Register<string>("AddOre", RPC_AddOre);
            m_nview.Register<string>("AddFuel", RPC_AddFuel);
            m_nview.Register("ConverterEmptyProcessed", RPC_ConverterEmptyProcessed);

            m_wearNTear = GetComponent<WearNTear>();
            if (m_wearNTear) m_wearNTear.m_onDestroyed += OnDestroyed;

            // This is set before scheduling so that later OnEnable calls reschedule after an
            // OnDisable has cancelled the tick.
            m_awakeComplete = true;
            ScheduleUpdates();
        }

        /// <summary>
        /// Awake and OnDestroy both call this, so they subscribe and unsubscribe along the same
        /// branch as long as m_maxFuel and prefabName do not change in between.
        /// </summary>
        private bool IsFuelFreeStoneboundKiln()
        {
            return m_maxFuel == 0 &&
                   string.Equals(prefabName, "StoneboundKiln_bal", StringComparison.Ordinal);
        }

        /// <summary>
        /// Restores the tick cancelled by OnDisable. The first OnEnable after Awake only replaces
        /// the existing schedule, because ScheduleUpdates cancels first.
        /// </summary>
        private void OnEnable()
        {
            if (m_awakeComplete) ScheduleUpdates();
        }

        private void OnDisable()
        {
            CancelInvoke(nameof(UpdateBrivovelConverter));
        }

        /// <summary>
        /// Mirrors the wiring done in Awake so that destroyed stations leave no handlers on
        /// switches that outlive them.
        /// </summary>
        private void OnDestroy()
        {
            CancelInvoke(nameof(UpdateBrivovelConverter));
            if (m_wearNTear) m_wearNTear.m_onDestroyed -= OnDestroyed;

            if (m_addOreSwitch)
            {
                m_addOreSwitch.m_onUse -= OnAddOre;
                m_addOreSwitch.m_onHover = null;
            }
            if (m_addWoodSwitch)
            {
                if (IsFuelFreeStoneboundKiln())
                {
                    if (m_addWoodSwitch != m_addOreSwitch)
                    {
                        m_addWoodSwitch.m_onUse -= OnAddOre;
                        m_addWoodSwitch.m_onHover = null;
                    }
                }
                else
                {
                    m_addWoodSwitch.m_onUse -= OnAddFuel;
                    m_addWoodSwitch.m_onHover = null;
                }
            }
            if (m_emptyOreSwitch)
            {
                m_emptyOreSwitch.m_onUse -= OnEmpty;
                m_emptyOreSwitch.m_onHover -= OnHoverEmptyOre;
            }
        }

        /// <summary>
        /// Restarts the one-second tick with a first delay between 1 and nearly 2 seconds taken
        /// from the ZDO id, which spreads stations apart. A masked hash of 123456 gives 456 % 1000,
        /// so the first tick comes at 1.456 s.
        /// </summary>
        private void ScheduleUpdates()
        {
            CancelInvoke(nameof(UpdateBrivovelConverter));
            if (!m_nview || !m_nview.IsValid()) return;

            // The mask clears the sign bit, so the modulo below is never negative.
            int uidHash = m_nview.GetZDO().m_uid.GetHashCode() & int.MaxValue;
            float offset = (uidHash % 1000) / 1000f;

            InvokeRepeating(nameof(UpdateBrivovelConverter), 1f + offset, 1f);
        }

        /// <summary>
        /// Copies routes from the registered prefab with the same prefabName when this instance has
        /// none. The new list holds the template's ItemConversion objects themselves, not copies.
        /// Every cache check calls this, but it returns at once when the list is non-empty.
        /// </summary>
        private void EnsureConversionsLoaded()
        {
            if (m_conversion == null)
                m_conversion = new List<ItemConversion>();

            if (m_conversion.Count > 0 || !m_nview || !m_nview.IsValid() || string.IsNullOrEmpty(prefabName) || ZNetScene.instance == null)
                return;

            GameObject templatePrefab = ZNetScene.instance.GetPrefab(prefabName);
            // Comparing with gameObject stops the instance from copying from itself when it is the
            // registered prefab.
            if (templatePrefab == null || templatePrefab == gameObject)
                return;

            BrivovelConverter template = templatePrefab.GetComponent<BrivovelConverter>();
            if (template == null || template.m_conversion == null || template.m_conversion.Count == 0)
                return;

            m_conversion = new List<ItemConversion>(template.m_conversion);
            // Resetting the markers forces EnsureConversionCache to rebuild the name lookup from
            // the recovered list.
            m_cachedConversionList = null;
            m_cachedConversionCount = -1;
            ModLog.DiagnosticInfo("Production", "Recovered authored converter routes on existing instance: " + prefabName + " count=" + m_conversion.Count + ".");
        }

        /// <summary>
        /// A missing key reads as 0, so every flag starts out false.
        /// </summary>
        private bool GetFlag(int hash)
        {
            return m_nview && m_nview.IsValid() && m_nview.GetZDO().GetInt(hash, 0) != 0;
        }

        private void SetFlag(int hash, bool value)
        {
            if (!m_nview || !m_nview.IsValid()) return;
            m_nview.GetZDO().Set(hash, value ? 1 : 0, false);
        }

        private bool GetFuelCheated() => GetFlag(s_fuelCheatedHash);
        private void SetFuelCheated(bool value) => SetFlag(s_fuelCheatedHash, value);
        private bool GetReservedFuelCheated() => GetFlag(s_reservedFuelCheatedHash);
        private void SetReservedFuelCheated(bool value) => SetFlag(s_reservedFuelCheatedHash, value);
        private bool GetJobInputCheated() => GetFlag(s_jobInputCheatedHash);
        private void SetJobInputCheated(bool value) => SetFlag(s_jobInputCheatedHash, value);
        private bool GetCurrentProcessedCheated() => GetFlag(s_currentCheatedHash);
        private void SetCurrentProcessedCheated(bool value) => SetFlag(s_currentCheatedHash, value);

        /// <summary>
        /// Per-slot cheated key that parallels the "item"+index name keys; RemoveOneOre and
        /// QueueOre keep both in step.
        /// </summary>
        private static int GetQueuedCheatedHash(int index)
        {
            return BrivovelHashCompat.StableHash("brivovel_itemCheated" + index);
        }

        private bool GetQueuedOreCheatedAt(int index)
        {
            return index >= 0 && GetFlag(GetQueuedCheatedHash(index));
        }

        private void SetQueuedOreCheatedAt(int index, bool value)
        {
            if (index < 0) return;
            SetFlag(GetQueuedCheatedHash(index), value);
        }

        private int GetFuelUnits()
        {
            return !m_nview || !m_nview.IsValid() ? 0 : m_nview.GetZDO().GetInt(s_fuelUnitsHash, 0);
        }

        /// <summary>
        /// Negative values are clamped to zero, and reaching zero clears the pool's cheated flag so
        /// fresh fuel starts unmarked.
        /// </summary>
        private void SetFuelUnits(int units)
        {
            if (!m_nview || !m_nview.IsValid()) return;
            if (units < 0) units = 0;
            m_nview.GetZDO().Set(s_fuelUnitsHash, units);
            if (units == 0) SetFuelCheated(false);
        }

        private int GetReservedFuelUnits()
        {
            return !m_nview || !m_nview.IsValid() ? 0 : m_nview.GetZDO().GetInt(s_reservedFuelHash, 0);
        }

        /// <summary>
        /// Same rules as SetFuelUnits: it clamps at zero and clears the reserved cheated flag when
        /// empty, which CompleteJobAndSpawnOutput relies on.
        /// </summary>
        private void SetReservedFuelUnits(int units)
        {
            if (!m_nview || !m_nview.IsValid()) return;
            if (units < 0) units = 0;
            m_nview.GetZDO().Set(s_reservedFuelHash, units);
            if (units == 0) SetReservedFuelCheated(false);
        }

        private int GetPerFuelItemUnits()
        {
            // Inventory bundles/logs still contribute 1×m_usesPerBlade when consumed via AddFuel; the
            // station deducts per-job m_fuelCost from that stored pool.
            return Mathf.Max(1, m_usesPerBlade);
        }

        /// <summary>
        /// Example: m_maxFuel 3 with 100 units per item gives 300, and a negative m_maxFuel gives
        /// 0.
        /// </summary>
        private int GetFuelUnitsCapacity()
        {
            int maxItems = Mathf.Max(0, m_maxFuel);
            return maxItems * GetPerFuelItemUnits();
        }

        /// <summary>
        /// Stations with zero capacity count as fuelled, which keeps the have-fuel indicator on
        /// while they are idle.
        /// </summary>
        private bool HasAnyFuel() => m_maxFuel == 0 || GetFuelUnits() > 0;

        private string GetJobOre()
        {
            return !m_nview || !m_nview.IsValid() ? "" : m_nview.GetZDO().GetString(s_jobOreHash, "");
        }

        private void SetJobOre(string ore)
        {
            if (!m_nview || !m_nview.IsValid()) return;
            m_nview.GetZDO().Set(s_jobOreHash, ore ?? "");
        }

        private bool HasActiveJob() => !string.IsNullOrEmpty(GetJobOre());

        /// <summary>
        /// Unknown inputs cost 1. This is used only for hover text and IsActive;
        /// TryStartJobIfPossible computes its own cost.
        /// </summary>
        private int GetFuelCostForOre(string orePrefabName)
        {
            ItemConversion conv = GetItemConversion(orePrefabName);
            if (conv == null) return 1;
            return Mathf.Max(1, conv.m_fuelCost);
        }

        /// <summary>
        /// Moves the queue head into the active job when there is enough free fuel, and returns
        /// whether a job is active afterwards. A head with no route is discarded and false is
        /// returned. Fuel moves from the pool to the reserved counter so DropAllItems can still
        /// refund it while the job runs: with 250 units and cost 100, the pool becomes 150 and
        /// reserved becomes 100.
        /// </summary>
        private bool TryStartJobIfPossible()
        {
            if (HasActiveJob()) return true;

            string ore = GetQueuedOre();
            if (string.IsNullOrEmpty(ore)) return false;

            ItemConversion conv = GetItemConversion(ore);
            if (conv == null)
            {
                ZLog.LogWarning($"[BrivovelConverter] Missing conversion for '{ore}', dropping it from queue.");
                RemoveOneOre();
                return false;
            }

            int cost = Mathf.Max(1, conv.m_fuelCost);
            // Not enough fuel leaves the queue untouched, so the job waits for an AddFuel.
            if (m_maxFuel > 0 && GetFuelUnits() < cost) return false;

            // Both flags are read before RemoveOneOre shifts the slots and before SetFuelUnits can
            // clear the pool flag on reaching zero.
            bool queuedCheated = GetQueuedOreCheatedAt(0);
            bool stationFuelCheated = m_maxFuel > 0 && GetFuelCheated();

            RemoveOneOre();
            SetJobOre(ore);
            SetJobInputCheated(queuedCheated);
            // Resets progress so the new job starts from zero.
            SetBakeTimer(0f);

            if (m_maxFuel > 0)
            {
                int units = GetFuelUnits();
                SetFuelUnits(units - cost);
                SetReservedFuelUnits(GetReservedFuelUnits() + cost);
                // The reserved flag is only ever set here and is cleared only when reserved units
                // return to zero.
                if (stationFuelCheated)
                    SetReservedFuelCheated(true);
            }
            else
            {
                SetReservedFuelCheated(false);
            }

            return true;
        }

        /// <summary>
        /// Uses up the reserved fuel, passes the product to QueueProcessed marked cheated if the
        /// input or the reserved fuel was, then clears the job so the loop can start the next one.
        /// </summary>
        private void CompleteJobAndSpawnOutput()
        {
            string ore = GetJobOre();
            if (string.IsNullOrEmpty(ore)) return;

            bool inputCheated = GetJobInputCheated() || GetReservedFuelCheated();

            // Setting zero also clears the reserved cheated flag through SetReservedFuelUnits.
            SetReservedFuelUnits(0);
            QueueProcessed(ore, inputCheated);
            SetJobOre("");
            SetJobInputCheated(false);
            SetBakeTimer(0f);
        }

        // Queue helpers (robust: no spawning items in EffectList)
        private int GetQueueSize()
        {
            // The count stored under the queued key is the only record of size; slots item0 to
            // item(n-1) hold prefab names.
            return !m_nview || !m_nview.IsValid() ? 0 : m_nview.GetZDO().GetInt(s_queuedHash, 0);
        }

        /// <summary>
        /// Progress of the current job in product seconds, already scaled by power, and compared
        /// with GetSecondsForConversion.
        /// </summary>
        private float GetBakeTimer()
        {
            return !m_nview || !m_nview.IsValid() ? 0f : m_nview.GetZDO().GetFloat(s_bakeTimerHash, 0f);
        }

        private void SetBakeTimer(float t)
        {
            if (!m_nview || !m_nview.IsValid()) return;
            m_nview.GetZDO().Set(s_bakeTimerHash, t);
        }

        /// <summary>
        /// Holds the fraction of a second left over from the last tick, carried into the next one.
        /// </summary>
        private float GetAccumulator()
        {
            return !m_nview || !m_nview.IsValid() ? 0f : m_nview.GetZDO().GetFloat(s_accTimeHash, 0f);
        }

        private void SetAccumulator(float t)
        {
            if (!m_nview || !m_nview.IsValid()) return;
            m_nview.GetZDO().Set(s_accTimeHash, t);
        }

        /// <summary>
        /// Writes into the slot at the current size, then raises the count. With two items queued,
        /// the new one goes to item2 and the count becomes 3.
        /// </summary>
        private void QueueOre(string prefabName, bool cheated)
        {
            if (!m_nview || !m_nview.IsValid()) return;
            int size = GetQueueSize();
            m_nview.GetZDO().Set("item" + size, prefabName);
            SetQueuedOreCheatedAt(size, cheated);
            m_nview.GetZDO().Set(s_queuedHash, size + 1);
        }

        /// <summary>
        /// Returns the head of the queue, or an empty string when the count is zero.
        /// </summary>
        private string GetQueuedOre()
        {
            if (GetQueueSize() == 0) return "";
            return !m_nview || !m_nview.IsValid() ? "" : m_nview.GetZDO().GetString(ZDOVars.s_item0, "");
        }

        private string GetQueuedOreAt(int index)
        {
            if (index < 0 || !m_nview || !m_nview.IsValid()) return "";
            return m_nview.GetZDO().GetString("item" + index, "");
        }

        /// <summary>
        /// Shifts every slot down one place, clears the last slot and its flag, and lowers the
        /// count. For [A,B,C] the result is [B,C], with slot 2 emptied and a count of 2.
        /// </summary>
        private void RemoveOneOre()
        {
            if (!m_nview || !m_nview.IsValid()) return;
            int size = GetQueueSize();
            if (size <= 0) return;

            for (int i = 0; i < size - 1; i++)
            {
                string prefab = m_nview.GetZDO().GetString("item" + (i + 1), "");
                bool cheated = GetQueuedOreCheatedAt(i + 1);
                m_nview.GetZDO().Set("item" + i, prefab);
                SetQueuedOreCheatedAt(i, cheated);
            }

            int last = size - 1;
            m_nview.GetZDO().Set("item" + last, "");
            SetQueuedOreCheatedAt(last, false);
            m_nview.GetZDO().Set(s_queuedHash, last);
        }

        /// <summary>
        /// This is the batch count of finished products, not a queue length.
        /// </summary>
        private int GetProcessedQueueSize()
        {
            return !m_nview || !m_nview.IsValid() ? 0 : m_nview.GetZDO().GetInt(s_currentAmountHash, 0);
        }

        // Processed items are batched (same as Sawmill)
        private void QueueProcessed(string fromOrePrefab, bool cheated)
        {
            // Adds one finished job's output. A batch with a different input is spawned first and
            // replaced. A same-input job whose new total reaches the output's max stack spawns the
            // old amount and this job's count as two stacks and empties the batch. Otherwise the
            // count is added. With max 50, count 10 and amount 40, the total of 50 spawns stacks
            // of 40 and 10.
            ItemConversion conv = GetItemConversion(fromOrePrefab);
            if (conv == null)
            {
                ZLog.LogWarning($"[BrivovelConverter] Missing conversion for '{fromOrePrefab}'");
                return;
            }

            // Without stacking, each finished job spawns directly and the batch keys are left
            // untouched.
            if (!m_spawnStack)
            {
                Spawn(fromOrePrefab, conv.m_count, cheated);
                return;
            }

            if (!m_nview || !m_nview.IsValid()) return;

            string currentOre = m_nview.GetZDO().GetString(s_currentOreHash, "");
            int amount = m_nview.GetZDO().GetInt(s_currentAmountHash, 0);

            // Different product => flush old batch first
            if (!string.IsNullOrEmpty(currentOre))
            {
                if (currentOre != fromOrePrefab)
                {
                    SpawnProcessed();
                    m_nview.GetZDO().Set(s_currentOreHash, fromOrePrefab);
                    m_nview.GetZDO().Set(s_currentAmountHash, conv.m_count);
                    SetCurrentProcessedCheated(cheated);
                }
                else
                {
                    int newAmount = amount + conv.m_count;
                    // A missing output or shared data yields 1, so every same-input job after the
                    // first triggers the overflow branch.
                    int maxStack = conv.m_to?.m_itemData?.m_shared?.m_maxStackSize ?? 1;

                    // If overflow, finalize old stack, then start a new one
                    if (newAmount >= maxStack)
                    {
                        bool curCheated = GetCurrentProcessedCheated();
                        Spawn(fromOrePrefab, amount, curCheated);
                        Spawn(fromOrePrefab, conv.m_count, cheated);
                        m_nview.GetZDO().Set(s_currentOreHash, "");
                        m_nview.GetZDO().Set(s_currentAmountHash, 0);
                        SetCurrentProcessedCheated(false);
                    }
                    else
                    {
                        m_nview.GetZDO().Set(s_currentAmountHash, newAmount);
                        // Batch cheated state is sticky: one cheated contribution marks the whole
                        // stack until it is flushed.
                        if (cheated) SetCurrentProcessedCheated(true);
                    }
                }
            }
            else
            {
                // First processed batch
                m_nview.GetZDO().Set(s_currentOreHash, fromOrePrefab);
                m_nview.GetZDO().Set(s_currentAmountHash, conv.m_count);
                SetCurrentProcessedCheated(cheated);
            }
        }

        /// <summary>
        /// Spawns the whole batch as one stack and clears it; an empty batch does nothing, so it
        /// can be called freely.
        /// </summary>
        private void SpawnProcessed()
        {
            if (!m_nview || !m_nview.IsValid()) return;

            int amount = m_nview.GetZDO().GetInt(s_currentAmountHash, 0);
            if (amount <= 0) return;

            string currentOre = m_nview.GetZDO().GetString(s_currentOreHash, "");
            bool cheated = GetCurrentProcessedCheated();
            Spawn(currentOre, amount, cheated);

            m_nview.GetZDO().Set(s_currentOreHash, "");
            m_nview.GetZDO().Set(s_currentAmountHash, 0);
            SetCurrentProcessedCheated(false);
        }

        /// <summary>
        /// Takes the input prefab name, not the output, and resolves the route to find what to
        /// instantiate. It returns without spawning if the route, output prefab or output point is
        /// missing. The effects play before the instance is checked.
        /// </summary>
        private void Spawn(string orePrefab, int stack, bool cheated)
        {
            ItemConversion conv = GetItemConversion(orePrefab);
            if (conv == null || conv.m_to == null || m_outputPoint == null) return;

            // A zero or negative count still produces one item.
            int s = Mathf.Max(1, stack);

            // Effects only (no item spawn inside EffectList => no NPE)
            m_produceEffects.Create(transform.position, transform.rotation);

            GameObject go = UnityEngine.Object.Instantiate(conv.m_to.gameObject, m_outputPoint.position, m_outputPoint.rotation);
            ItemDrop drop = go.GetComponent<ItemDrop>();
            if (drop == null)
            {
                // A prefab without an ItemDrop is discarded instead of being left as a stray
                // object.
                UnityEngine.Object.Destroy(go);
                return;
            }

            drop.m_itemData.m_stack = s;
            CheatedItemCompat.FinalizeNewItem(go, cheated);
        }

        /// <summary>
        /// Drops exactly one unit of the given prefab; without an output point it appears one unit
        /// above the station's position.
        /// </summary>
        private void DropItemPrefab(ItemDrop itemPrefab, bool cheated)
        {
            if (itemPrefab == null) return;

            // Prefer output point so temporary stored fuel/ore is visible; fallback to station position.
            Vector3 dropPos = m_outputPoint != null ? m_outputPoint.position : transform.position + Vector3.up;
            Quaternion dropRot = m_outputPoint != null ? m_outputPoint.rotation : transform.rotation;

            GameObject go = UnityEngine.Object.Instantiate(itemPrefab.gameObject, dropPos, dropRot);
            ItemDrop drop = go.GetComponent<ItemDrop>();
            if (drop == null)
            {
                UnityEngine.Object.Destroy(go);
            }
            else
            {
                drop.m_itemData.m_stack = 1;
                CheatedItemCompat.FinalizeNewItem(go, cheated);
            }
        }

        /// <summary>
        /// Allowed items are identified by their drop prefab's name, matching the keys used by
        /// QueueOre and the RPC payload.
        /// </summary>
        private bool IsItemAllowed(ItemDrop.ItemData item)
        {
            return item != null && item.m_dropPrefab != null && IsItemAllowed(item.m_dropPrefab.name);
        }

        private bool IsItemAllowed(string itemPrefabName)
        {
            if (string.IsNullOrEmpty(itemPrefabName)) return false;
            EnsureConversionCache();
            return m_conversionByPrefab.ContainsKey(itemPrefabName);
        }

        /// <summary>
        /// Returns the first item with a route and a positive stack, in the order the inventory
        /// lists them.
        /// </summary>
        private ItemDrop.ItemData FindProcessableItem(Inventory inventory)
        {
            if (inventory == null) return null;

            EnsureConversionCache();
            List<ItemDrop.ItemData> items = inventory.GetAllItems();
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                if (item?.m_dropPrefab == null || item.m_stack <= 0) continue;
                if (m_conversionByPrefab.ContainsKey(item.m_dropPrefab.name)) return item;
            }

            return null;
        }

        private ItemConversion GetItemConversion(string fromPrefabName)
        {
            if (string.IsNullOrEmpty(fromPrefabName)) return null;
            EnsureConversionCache();
            m_conversionByPrefab.TryGetValue(fromPrefabName, out ItemConversion conversion);
            return conversion;
        }

        /// <summary>
        /// Rebuilds the name lookup when the list object is replaced or its count changes. It skips
        /// null entries and entries without m_from, and a later entry overwrites an earlier one
        /// with the same input name.
        /// </summary>
        private void EnsureConversionCache()
        {
            EnsureConversionsLoaded();

            int count = m_conversion != null ? m_conversion.Count : 0;
            if (ReferenceEquals(m_cachedConversionList, m_conversion) && m_cachedConversionCount == count) return;

            m_conversionByPrefab.Clear();
            m_cachedConversionList = m_conversion;
            m_cachedConversionCount = count;
            if (m_conversion == null) return;

            for (int i = 0; i < m_conversion.Count; i++)
            {
                ItemConversion item = m_conversion[i];
                if (item == null || item.m_from == null) continue;
                string name = item.m_from.gameObject.name;
                if (!string.IsNullOrEmpty(name)) m_conversionByPrefab[name] = item;
            }
        }

        /// <summary>
        /// The fallback chain is the route's own time, then m_defaultSecPerProduct, then 60, taking
        /// the first that is positive.
        /// </summary>
        private float GetSecondsForConversion(string fromPrefabName)
        {
            ItemConversion conv = GetItemConversion(fromPrefabName);
            float secPerProduct = conv != null ? conv.m_secPerProduct : 0f;
            if (secPerProduct <= 0f) secPerProduct = m_defaultSecPerProduct;
            if (secPerProduct <= 0f) secPerProduct = 60f; // Vanilla fallback/default

            return secPerProduct;
        }

        /// <summary>
        /// Packs the name and cheated flag into one string argument, for example "abc\n1".
        /// </summary>
        private static string EncodeOreRpcPayload(string prefabName, bool cheated)
        {
            return (prefabName ?? string.Empty) + "\n" + (cheated ? "1" : "0");
        }

        /// <summary>
        /// Splits at the last newline, so "abc\n1" yields "abc" and true. A payload without a
        /// newline is treated as a bare name that is not cheated.
        /// </summary>
        private static void DecodeOreRpcPayload(string payload, out string prefabName, out bool cheated)
        {
            prefabName = payload ?? string.Empty;
            cheated = false;
            int separator = prefabName.LastIndexOf('\n');
            if (separator < 0) return;

            string cheatedText = prefabName.Substring(separator + 1);
            prefabName = prefabName.Substring(0, separator);
            cheated = cheatedText == "1";
        }

        // ---------------- Add Ore (matches Sawmill behavior) ----------------
        private bool OnAddOre(Switch sw, Humanoid user, ItemDrop.ItemData item)
        {
            // Runs on the interacting client. It checks capacity, validates or picks an input,
            // takes one unit from the player and asks the owner to queue it through RPC_AddOre.
            if (!m_nview || !m_nview.IsValid()) return false;

            // queue capacity
            if (GetQueueSize() >= m_maxOre)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
                return false;
            }

            // If caller didn't pass an item (common for converter stations), pick the first processable stack.
            if (item != null && !IsItemAllowed(item))
            {
                user.Message(MessageHud.MessageType.Center, "$msg_wontwork");
                return false;
            }

            // A null item means the switch was used without a held item, so the first processable
            // stack in the inventory is used.
            if (item == null)
            {
                item = FindProcessableItem(user.GetInventory());
                if (item == null)
                {
                    user.Message(MessageHud.MessageType.Center, "$msg_noprocessableitems");
                    return false;
                }
            }

            user.Message(MessageHud.MessageType.Center, "$msg_added " + item.m_shared.m_name);

            // The cheated flag and name are read before RemoveItem, because removal can change or
            // drop the item.
            bool cheated = CheatedItemCompat.IsCheated(item);
            var itemPrefabName = item.m_dropPrefab.name;

            user.GetInventory().RemoveItem(item, 1);
            m_nview.InvokeRPC("AddOre", EncodeOreRpcPayload(itemPrefabName, cheated));

            // optional animation
            m_addedOreTime = Time.time;
            // Starts the animation at once on this client; UpdateState keeps it on for
            // m_addOreAnimationDuration.
            if (m_addOreAnimationDuration > 0f) SetAnimation(true);

            return true;
        }

        /// <summary>
        /// Only the owner queues. The name is rechecked against the routes, and the owner plays the
        /// ore-added effects.
        /// </summary>
        private void RPC_AddOre(long sender, string payload)
        {
            if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner()) return;

            DecodeOreRpcPayload(payload, out string prefabName, out bool cheated);
            if (!IsItemAllowed(prefabName))
            {
                ZLog.LogWarning($"[BrivovelConverter] Item not allowed '{prefabName}'");
                return;
            }

            QueueOre(prefabName, cheated);

            m_oreAddedEffects.Create(transform.position, transform.rotation);
        }

        // ---------------- Add Fuel ----------------
        private bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item)
        {
            // Client-side handler: checks capacity, finds one matching fuel item, removes it and
            // sends its cheated flag to the owner.
            if (!m_nview || !m_nview.IsValid()) return false;
            if (m_maxFuel == 0) return false;
            if (m_fuelItem == null) return false;

            string requiredPrefab = m_fuelItem.gameObject.name;
            string requiredItemName = m_fuelItem.m_itemData.m_shared.m_name;

            // A held item must have the exact fuel prefab name.
            if (item != null && item.m_dropPrefab.name != requiredPrefab)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_wrongitem");
                return false;
            }

            int capacityUnits = GetFuelUnitsCapacity();
            int currentUnits = GetFuelUnits();
            int addUnits = Mathf.Max(1, m_usesPerBlade);
            // Only whole items are accepted: with capacity 300 and 250 stored, adding 100 would
            // reach 350, so the station reports full. The long cast keeps the sum from
            // overflowing.
            if (currentUnits >= capacityUnits || (long)currentUnits + addUnits > capacityUnits)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_itsfull");
                return false;
            }

            // Without a held item, the inventory is searched by the shared display name, and the
            // prefab is verified next.
            ItemDrop.ItemData inventoryFuel = item ?? user.GetInventory().GetItem(requiredItemName);
            if (inventoryFuel == null || inventoryFuel.m_dropPrefab == null || inventoryFuel.m_dropPrefab.name != requiredPrefab)
            {
                user.Message(MessageHud.MessageType.Center, "$msg_donthaveany " + m_fuelItem.m_itemData.m_shared.m_name);
                return false;
            }

            bool cheated = CheatedItemCompat.IsCheated(inventoryFuel);
            user.Message(MessageHud.MessageType.Center, "$msg_added " + m_fuelItem.m_itemData.m_shared.m_name);
            user.GetInventory().RemoveItem(inventoryFuel, 1);
            m_nview.InvokeRPC("AddFuel", cheated ? "1" : "0");
            return true;
        }

        /// <summary>
        /// Only the owner applies the fuel, and it caps the result at capacity: two
        /// near-simultaneous adds at 250 of 300 end at 300.
        /// </summary>
        private void RPC_AddFuel(long sender, string cheatedFlag)
        {
            if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner()) return;

            int addUnits = Mathf.Max(1, m_usesPerBlade);
            int capacityUnits = GetFuelUnitsCapacity();
            int units = GetFuelUnits();

            // Defensive clamp: if multiple RPCs beat the fast InvokeRPC-side capacity check,
            // the server must not accumulate more fuel than the configured station capacity.
            units = Mathf.Min(capacityUnits, units + addUnits);

            SetFuelUnits(units);
            // A cheated item marks the whole pool until it empties.
            if (cheatedFlag == "1") SetFuelCheated(true);
            m_fuelAddedEffects.Create(transform.position, transform.rotation, transform);
        }

        // ---------------- Empty Processed ----------------
        private bool OnEmpty(Switch sw, Humanoid user, ItemDrop.ItemData item)
        {
            // Only requests a flush; the owner spawns the batch in RPC_ConverterEmptyProcessed.
            if (!m_nview || !m_nview.IsValid()) return false;

            // Nothing batched means the use is not consumed.
            if (GetProcessedQueueSize() <= 0) return false;

            // server flushes batch
            m_nview.InvokeRPC("ConverterEmptyProcessed");
            return true;
        }

        private void RPC_ConverterEmptyProcessed(long sender)
        {
            if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner()) return;
            SpawnProcessed();
        }

        // ---------------- Core Processing Loop (per-item timing) ----------------
        private double GetDeltaTime()
        {
            // Returns seconds since the stored tick count and stores the current time. The first
            // call finds no key, uses now as the default and returns 0. A negative gap, such as
            // after a clock change, returns 0 but still stores the new time.
            if (!m_nview || !m_nview.IsValid() || ZNet.instance == null) return 0;

            System.DateTime currentTime = ZNet.instance.GetTime();
            System.DateTime lastTime = new System.DateTime(m_nview.GetZDO().GetLong(s_startTimeHash, currentTime.Ticks));

            double dt = (currentTime - lastTime).TotalSeconds;
            m_nview.GetZDO().Set(s_startTimeHash, currentTime.Ticks);
            if (dt < 0) return 0;
            return dt;
        }

        /// <summary>
        /// Tick run on every client. Visuals update everywhere; the owner turns elapsed time into
        /// whole seconds and spends them on jobs. Each job uses the seconds needed at the current
        /// power, and leftovers carry into the next job within the same tick.
        /// </summary>
        private void UpdateBrivovelConverter()
        {
            if (!m_nview || !m_nview.IsValid()) return;

            // Runs before the owner check so that non-owners keep their indicators and animators
            // in step with the ZDO.
            UpdateState();

            if (!m_nview.IsOwner()) return;

            double dtd = GetDeltaTime();
            float acc = GetAccumulator();

            // like Sawmill: if game catches up large time, treat as active
            if (dtd < 2 || IsActive()) acc += (float)dtd;
            // Gaps of 2 seconds or more are added only when IsActive, so an idle station does not
            // bank offline time for items added later. Banked time is capped at one hour.
            if (acc > 3600f) acc = 3600f;
            // Less than one second is saved and waits for the next tick.
            if (acc < 1f)
            {
                SetAccumulator(acc);
                return;
            }

            float powerMul = m_windmill ? m_windmill.GetPowerOutput() : 1f;

            // With zero power, whole seconds are discarded and only the fraction is kept.
            if (powerMul <= 0f)
            {
                SetAccumulator(acc % 1f);
                return;
            }

            while (acc >= 1f)
            {
                // Stops when no job can start because the queue is empty, fuel is short or the
                // head route is missing, and keeps only the fraction.
                if (!HasActiveJob() && !TryStartJobIfPossible())
                {
                    // out of ore/fuel/invalid recipe
                    acc = acc % 1f;
                    break;
                }

                string ore = GetJobOre();
                if (string.IsNullOrEmpty(ore))
                {
                    acc = acc % 1f;
                    break;
                }

                // The time is at least 1 second from the fallback chain in normal configurations;
                // this guard ends the loop otherwise.
                float secPerProduct = GetSecondsForConversion(ore);
                if (secPerProduct <= 0f)
                {
                    acc = acc % 1f;
                    break;
                }

                float timer = GetBakeTimer();
                int sec = Mathf.FloorToInt(acc);

                // Example: 60 product seconds, timer at 45 and power 0.5 give ceil(15 / 0.5) = 30
                // real seconds.
                int neededSeconds = Mathf.Max(1, Mathf.CeilToInt((secPerProduct - timer) / powerMul));

                // Too few seconds: with 10 available in that example, the timer advances by 5 to
                // 50, the accumulator loses 10, and the loop ends.
                if (sec < neededSeconds)
                {
                    timer += sec * powerMul;
                    acc -= sec;
                    SetBakeTimer(timer);
                    break;
                }

                // Rounding up may spend slightly more than needed; power 0.7 with 10 remaining
                // uses ceil(14.29) = 15 seconds. Any overshoot is not credited to the next job.
                acc -= neededSeconds;
                CompleteJobAndSpawnOutput();
            }

            // empty queue => flush processed if nothing left
            if (GetQueuedOre() == "" && !HasActiveJob()) SpawnProcessed();

            // The line above flushes the batch as soon as both queue and job are empty, so
            // products do not wait for a manual empty. Every exit path leaves under one second to
            // store here.
            SetAccumulator(acc);
        }

        /// <summary>
        /// Sets the enabled/disabled objects from IsActive. The have-fuel object shows only while
        /// idle with fuel, and the ore objects follow queue-or-job state. The animation stays on
        /// during the local add window even when the station is idle.
        /// </summary>
        private void UpdateState()
        {
            bool isActive = IsActive();

            SetActiveIfChanged(m_enabledObject, isActive);
            SetActiveIfChanged(m_disabledObject, !isActive);

            if (m_haveFuelObject) SetActiveIfChanged(m_haveFuelObject, HasAnyFuel() && !isActive);

            bool hasOre = GetQueueSize() > 0 || HasActiveJob();
            if (m_haveOreObject) SetActiveIfChanged(m_haveOreObject, hasOre);
            if (m_noOreObject) SetActiveIfChanged(m_noOreObject, !hasOre);

            if (m_addOreAnimationDuration > 0f && Time.time - m_addedOreTime < m_addOreAnimationDuration)
                isActive = true;

            SetAnimation(isActive);
        }

        /// <summary>
        /// Skips redundant SetActive calls on every one-second tick.
        /// </summary>
        private static void SetActiveIfChanged(GameObject target, bool value)
        {
            if (target != null && target.activeSelf != value)
                target.SetActive(value);
        }

        /// <summary>
        /// Animators that are inactive in the hierarchy are skipped, yet the state is still
        /// recorded, so they receive the value only on the next change.
        /// </summary>
        private void SetAnimation(bool active)
        {
            if (m_animators == null) return;
            if (m_animationStateInitialized && m_lastAnimationState == active) return;

            m_animationStateInitialized = true;
            m_lastAnimationState = active;

            foreach (Animator anim in m_animators)
            {
                if (anim != null && anim.gameObject.activeInHierarchy)
                {
                    anim.SetBool("active", active);
                    anim.SetFloat("activef", active ? 1f : 0f);
                }
            }
        }

        /// <summary>
        /// True while a job runs. With only a queue, it is true when the station needs no fuel or
        /// the pool covers the head's cost. The update loop also uses this to decide whether long
        /// time gaps count.
        /// </summary>
        public bool IsActive()
        {
            if (!m_nview || !m_nview.IsValid()) return false;

            bool hasJob = HasActiveJob();
            bool hasQueue = GetQueueSize() > 0;
            if (!hasJob && !hasQueue) return false;
            if (hasJob) return true;

            if (m_maxFuel == 0) return true;

            string ore = GetQueuedOre();
            if (string.IsNullOrEmpty(ore)) return false;

            int fuelCost = GetFuelCostForOre(ore);
            return GetFuelUnits() >= fuelCost;
        }

        /// <summary>
        /// Fuel-switch hover: shows fuel as units, then either the running job's progress or the
        /// next input's route, time and cost, followed by the use prompt.
        /// </summary>
        private string OnHoverAddFuel()
        {
            if (!m_nview || !m_nview.IsValid()) return LocalizeHoverText(m_name);

            string fuelName = m_fuelItem ? m_fuelItem.m_itemData.m_shared.m_name : "Fuel";
            int fuelUnitsPerItem = GetPerFuelItemUnits();
            int fuelUnits = GetFuelUnits();
            int fuelCapacity = GetFuelUnitsCapacity();
            int queueSize = GetQueueSize();

            m_sb.Clear();
            m_sb.Append(m_name);
            // Example line: "Fuel: 150/300 units (+100 per X)", where X is the fuel item's display
            // name.
            AppendHoverDetail(m_sb, HoverFormat("$tag_norlazo_station_fuel", "Fuel: {0}", fuelUnits + "/" + fuelCapacity + " units (+" + fuelUnitsPerItem + " per " + fuelName + ")"));

            if (HasActiveJob())
            {
                AppendActiveJobHover(m_sb);
            }
            else
            {
                string nextOre = GetQueuedOre();
                if (!string.IsNullOrEmpty(nextOre))
                {
                    ItemConversion conv = GetItemConversion(nextOre);
                    string fromName = GetItemName(conv != null ? conv.m_from : null, nextOre);
                    string toName = GetItemName(conv != null ? conv.m_to : null, "?");
                    int nextCost = GetFuelCostForOre(nextOre);
                    float nextSeconds = GetSecondsForConversion(nextOre);
                    int nextProducts = conv != null ? Mathf.Max(1, conv.m_count) : 1;
                    // Example: "A → B x2 • 60s • cost 100"; the cost part is omitted for stations
                    // without fuel.
                    string nextText = fromName + " → " + toName + " x" + nextProducts + " • " + Mathf.CeilToInt(nextSeconds) + "s" + (m_maxFuel > 0 ? " • cost " + nextCost : string.Empty);
                    AppendHoverDetail(m_sb, HoverFormat("$tag_norlazo_station_next", "Next: {0}", nextText));

                    if (m_maxFuel > 0 && fuelUnits < nextCost)
                    {
                        // The shortfall is measured against free units only; fuel already reserved
                        // by a job is not counted.
                        AppendHoverDetail(m_sb, "Need " + (nextCost - fuelUnits) + " more units to start");
                    }
                    else if (queueSize > 0)
                    {
                        AppendHoverDetail(m_sb, HoverLocalize("$tag_norlazo_station_ready", "Ready"));
                    }
                }
                else if (string.Equals(prefabName, "piece_leatherRack_bal", StringComparison.Ordinal))
                {
                    // With nothing queued, only this named station adds an extra hint; other
                    // stations show just the fuel line.
                    AppendHoverDetail(m_sb, "Add a hide to see cost");
                }
            }

            m_sb.Append("\n[<color=yellow><b>$KEY_Use</b></color>] Add ").Append(fuelName);
            return LocalizeHoverText(m_sb.ToString());
        }

        /// <summary>
        /// Shows the batch count as ready products, followed by the empty-switch prompt.
        /// </summary>
        private string OnHoverEmptyOre()
        {
            if (!m_nview || !m_nview.IsValid()) return LocalizeHoverText(m_name);

            m_sb.Clear();
            m_sb.Append(m_name);
            AppendHoverDetail(m_sb, "Ready: " + GetProcessedQueueSize());
            m_sb.Append("\n[<color=yellow><b>$KEY_Use</b></color>] ").Append(m_emptyOreTooltip);
            return LocalizeHoverText(m_sb.ToString());
        }

        /// <summary>
        /// Input-switch hover: queue fill against m_maxOre, fuel units when the station uses fuel,
        /// and then job progress or next-input details.
        /// </summary>
        private string OnHoverAddOre()
        {
            if (!m_nview || !m_nview.IsValid()) return LocalizeHoverText(m_name);

            int fuelUnits = GetFuelUnits();
            int fuelCapacity = GetFuelUnitsCapacity();
            int queueSize = GetQueueSize();
            m_sb.Clear();
            m_sb.Append(m_name);
            AppendHoverDetail(m_sb, HoverFormat("$tag_norlazo_station_queue", "Queue: {0}", queueSize + "/" + m_maxOre));
            if (m_maxFuel > 0)
            {
                AppendHoverDetail(m_sb, HoverFormat("$tag_norlazo_station_fuel", "Fuel: {0}", fuelUnits + "/" + fuelCapacity + " units"));
            }

            if (HasActiveJob())
            {
                AppendActiveJobHover(m_sb);
            }
            else
            {
                string nextOre = GetQueuedOre();
                if (!string.IsNullOrEmpty(nextOre))
                {
                    ItemConversion conv = GetItemConversion(nextOre);
                    string fromName = GetItemName(conv != null ? conv.m_from : null, nextOre);
                    string toName = GetItemName(conv != null ? conv.m_to : null, "?");
                    int nextCost = GetFuelCostForOre(nextOre);
                    float nextSeconds = GetSecondsForConversion(nextOre);
                    int nextProducts = conv != null ? Mathf.Max(1, conv.m_count) : 1;
                    string nextText = fromName + " → " + toName + " x" + nextProducts + " • " + Mathf.CeilToInt(nextSeconds) + "s" + (m_maxFuel > 0 ? " • cost " + nextCost : string.Empty);
                    AppendHoverDetail(m_sb, HoverFormat("$tag_norlazo_station_next", "Next: {0}", nextText));
                    // Here the no-shortfall case always says Ready, whereas the fuel hover also
                    // requires a non-empty queue.
                    if (m_maxFuel > 0 && fuelUnits < nextCost) AppendHoverDetail(m_sb, "Need " + (nextCost - fuelUnits) + " more units"); else AppendHoverDetail(m_sb, HoverLocalize("$tag_norlazo_station_ready", "Ready"));
                }
            }

            m_sb.Append("\n[<color=yellow><b>$KEY_Use</b></color>] ").Append(m_addOreTooltip);
            return LocalizeHoverText(m_sb.ToString());
        }

        /// <summary>
        /// Shows the running route and progress. Percent is capped at 99 while a job exists, and
        /// remaining time is in real seconds at the current power. Example: 60 s, timer 45, power
        /// 0.5 gives 75% and 15 / 0.5 = 30 s, shown as "00:30".
        /// </summary>
        private void AppendActiveJobHover(StringBuilder sb)
        {
            string ore = GetJobOre();
            if (string.IsNullOrEmpty(ore)) return;

            ItemConversion conv = GetItemConversion(ore);
            string fromName = GetItemName(conv != null ? conv.m_from : null, ore);
            string toName = GetItemName(conv != null ? conv.m_to : null, "?");
            int products = conv != null ? Mathf.Max(1, conv.m_count) : 1;
            float seconds = Mathf.Max(0.01f, GetSecondsForConversion(ore));
            float timer = Mathf.Clamp(GetBakeTimer(), 0f, seconds);
            int percent = Mathf.Clamp(Mathf.FloorToInt((timer / seconds) * 100f), 0, 99);
            // The floor keeps the division finite when the windmill is stopped; the remaining time
            // then shows as very large.
            float power = m_windmill != null ? Mathf.Max(0.0001f, m_windmill.GetPowerOutput()) : 1f;
            float remainingRealSeconds = Mathf.Max(0f, seconds - timer) / power;

            AppendHoverDetail(sb, HoverFormat2("$tag_norlazo_station_processing_route", "Processing: {0} → {1}", fromName, toName + " x" + products));
            AppendHoverDetail(sb, HoverFormat2("$tag_norlazo_station_progress_remaining", "Progress: {0}% • {1}", percent.ToString(), FormatHoverTime(remainingRealSeconds)));
        }

        /// <summary>
        /// Each detail goes on its own yellow line; null or empty text adds nothing.
        /// </summary>
        private static void AppendHoverDetail(StringBuilder sb, string text)
        {
            if (sb == null || string.IsNullOrEmpty(text)) return;
            sb.Append("\n<color=yellow>").Append(text).Append("</color>");
        }

        /// <summary>
        /// Falls back when localization is missing or returns the token unchanged, with or without
        /// its leading '$', because that means no translation exists.
        /// </summary>
        private static string HoverLocalize(string token, string fallback)
        {
            if (Localization.instance == null) return fallback;
            string value = Localization.instance.Localize(token);
            if (string.IsNullOrEmpty(value) || string.Equals(value, token, StringComparison.Ordinal) || string.Equals(value, token.TrimStart('$'), StringComparison.Ordinal)) return fallback;
            return value;
        }

        /// <summary>
        /// The fallback or translated text must contain "{0}"; the value is substituted by plain
        /// string replacement, not string.Format.
        /// </summary>
        private static string HoverFormat(string token, string fallback, string value)
        {
            return HoverLocalize(token, fallback).Replace("{0}", value ?? string.Empty);
        }

        private static string HoverFormat2(string token, string fallback, string value0, string value1)
        {
            return HoverLocalize(token, fallback).Replace("{0}", value0 ?? string.Empty).Replace("{1}", value1 ?? string.Empty);
        }

        private static string LocalizeHoverText(string text)
        {
            return Localization.instance != null ? Localization.instance.Localize(text ?? string.Empty) : text ?? string.Empty;
        }

        private static string GetItemName(ItemDrop item, string fallback)
        {
            if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null || string.IsNullOrEmpty(item.m_itemData.m_shared.m_name)) return fallback;
            return item.m_itemData.m_shared.m_name;
        }

        /// <summary>
        /// Rounds up to whole seconds and adds an hours field only from one hour on: 89.5 gives
        /// "01:30", and 3725.2 gives 3726, shown as "01:02:06".
        /// </summary>
        private static string FormatHoverTime(float seconds)
        {
            seconds = Mathf.Max(0f, seconds);
            TimeSpan timeSpan = TimeSpan.FromSeconds(Math.Ceiling(seconds));
            if (timeSpan.TotalHours >= 1.0)
                return ((int)timeSpan.TotalHours).ToString("00") + ":" + timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
            return timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
        }

        /// <summary>
        /// Only the owner drops contents, so the items appear once and not on every client.
        /// </summary>
        private void OnDestroyed()
        {
            if (!m_nview || !m_nview.IsValid() || !m_nview.IsOwner()) return;
            DropAllItems();
        }

        /// <summary>
        /// Empties the station in order: the batch, the running job's input, fuel as whole items,
        /// then every queued input, each item keeping its cheated marker.
        /// </summary>
        private void DropAllItems()
        {
            // Dump processed
            SpawnProcessed();

            // Dump one active job input (if any)
            string activeOre = GetJobOre();
            if (!string.IsNullOrEmpty(activeOre))
            {
                ItemConversion activeConv = GetItemConversion(activeOre);
                // The input of an unfinished job is returned as one unit, and its progress is
                // discarded.
                if (activeConv?.m_from != null) DropItemPrefab(activeConv.m_from, GetJobInputCheated());
                SetJobOre("");
                SetJobInputCheated(false);
                SetBakeTimer(0f);
            }

            // Dump fuel
            if (m_fuelItem != null && m_maxFuel > 0)
            {
                // Reserved fuel is refunded together with the pool, since the job it was reserved
                // for is being dropped.
                int fuelUnits = GetFuelUnits() + GetReservedFuelUnits();
                bool fuelCheated = GetFuelCheated() || GetReservedFuelCheated();
                SetFuelUnits(0);
                SetReservedFuelUnits(0);

                // Queued fuel is stored as abstract units. Destructible wood stations must still
                // drop real, destructible fuel items; otherwise accumulated fuel is silently lost.
                int perFuelUnits = Mathf.Max(1, m_usesPerBlade);
                // Only whole items drop: 250 units at 100 per item gives 2 items, and the
                // remaining 50 units produce nothing.
                int items = fuelUnits / perFuelUnits;
                for (int i = 0; i < items; i++) DropItemPrefab(m_fuelItem, fuelCheated);
            }
            else
            {
                // Stations without fuel capacity or a fuel item just zero both counters.
                SetFuelUnits(0);
                SetReservedFuelUnits(0);
            }

            // Dump queued ore
            while (GetQueueSize() > 0)
            {
                // The head and its flag are read before RemoveOneOre shifts the slots down.
                string ore = GetQueuedOre();
                bool cheated = GetQueuedOreCheatedAt(0);
                RemoveOneOre();

                ItemConversion conv = GetItemConversion(ore);
                if (conv?.m_from != null) DropItemPrefab(conv.m_from, cheated);
            }
        }
    }
}
