/*
 * Handles water-bucket hits: a water projectile or splash area effect is recognized by its prefab
 * name, its damage payload is zeroed, and the colliders it reaches are passed to the
 * structure-wetting and plant-watering services. Direct splash hits, projectile impacts and area
 * sweeps all end in DispatchWaterCollider, which removes repeat targets per frame by instance ID.
 * Work is dispatched only while the feature gate is on and any network view present is valid and
 * locally owned. Two behaviours follow: one registers plants for pollination and drives their bee
 * visual, and the other keeps a wetted structure non-burnable until its wet time ends.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Configuration;
using BepInEx.Configuration;
using UnityEngine;

namespace Brivovel.Features.Farming;

internal static class FarmingUtilityService
{
    private const string WaterSplashPrefab = "waterSplashAoe_bal";
    private const string WaterProjectilePrefab = "waterbucket_projectile_bal";

    /// <summary>
    /// GetField may yield null if the field is absent; ClearDamage returns early on a null field,
    /// so a missing field only skips the reset.
    /// </summary>
    private static readonly System.Reflection.FieldInfo ProjectileDamageField =
        typeof(Projectile).GetField("m_damage", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

    private static readonly System.Reflection.FieldInfo AoeDamageField =
        typeof(Aoe).GetField("m_damage", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

    /// <summary>
    /// This set is shared by the hit path and the area path, so an object reached by both in one
    /// frame is handled once; it is cleared lazily when the frame number changes.
    /// </summary>
    private static readonly HashSet<int> WaterHitObjectsThisFrame = new();
    private static int _waterHitFrame = -1;
    /// <summary>
    /// This is a reusable buffer for the non-allocating overlap queries; DispatchWaterArea doubles
    /// it up to 4096 slots and Reset shrinks it back to 64.
    /// </summary>
    private static Collider[] _waterColliders = new Collider[64];
    /// <summary>
    /// These three fields are a one-entry cache for IsWaterSplashAoe, keyed on frame and Aoe
    /// instance ID.
    /// </summary>
    private static int _lastSplashProbeFrame = -1;
    private static int _lastSplashProbeInstanceId = int.MinValue;
    private static bool _lastSplashProbeResult;

    internal static bool Enabled() =>
        FeatureGate.Enabled(RuntimeFeature.FarmingUtility);

    internal static void Reset()
    {
        WaterHitObjectsThisFrame.Clear();
        _waterHitFrame = -1;
        _lastSplashProbeFrame = -1;
        _lastSplashProbeInstanceId = int.MinValue;
        _lastSplashProbeResult = false;
        // A grown buffer is replaced to release its memory; otherwise only the references are
        // cleared so destroyed colliders are not held.
        if (_waterColliders.Length > 64)
            _waterColliders = new Collider[64];
        else
            Array.Clear(_waterColliders, 0, _waterColliders.Length);
        FarmingPollinationService.Reset();
        BeePollinationVisualService.Reset();
        FarmingPresentationService.Reset();
    }

    internal static void OnFeatureChanged(bool enabled)
    {
        // A null config entry counts as off, so pollination runs only when the feature and the
        // setting are both on.
        bool pollinationEnabled = enabled &&
                                  FarmingUtilityConfig.EnableBeehivePollination is not null &&
                                  FarmingUtilityConfig.EnableBeehivePollination.Value;
        FarmingPollinationService.ReconcileRuntime(pollinationEnabled);

        // Wet state is dropped only when the feature turns off; enabling does not touch it.
        if (!enabled) FarmingStructureWaterService.ClearAllWetState();
    }

    internal static void OnPollinationSettingChanged()
    {
        bool enabled = Enabled() &&
                       FarmingUtilityConfig.EnableBeehivePollination is not null &&
                       FarmingUtilityConfig.EnableBeehivePollination.Value;
        FarmingPollinationService.ReconcileRuntime(enabled);
    }

    internal static bool TryHandleWaterSplashHit(Aoe aoe, Collider? collider)
    {
        // False tells the caller the Aoe is not a water splash; every water splash returns true
        // below, even when nothing is dispatched.
        if (aoe == null || !IsWaterSplashAoe(aoe)) return false;
        // With a network view only the valid owner dispatches; an Aoe with no network view
        // dispatches locally.
        if (!Enabled() || collider == null || aoe.m_nview != null && (!aoe.m_nview.IsValid() || !aoe.m_nview.IsOwner()))
            return true;

        DispatchWaterCollider(collider);
        return true;
    }

    private static void DispatchWaterCollider(Collider collider)
    {
        if (collider == null) return;
        if (_waterHitFrame != Time.frameCount)
        {
            _waterHitFrame = Time.frameCount;
            WaterHitObjectsThisFrame.Clear();
        }

        WearNTear? wear = collider.GetComponentInParent<WearNTear>();
        // HashSet.Add returns false for an ID already seen this frame; the structure and the plant
        // are checked separately, so one collider can trigger both requests.
        if (wear != null && WaterHitObjectsThisFrame.Add(wear.GetInstanceID()))
            FarmingStructureWaterService.RequestWetStructure(wear);

        Plant? plant = collider.GetComponentInParent<Plant>();
        if (plant != null && WaterHitObjectsThisFrame.Add(plant.GetInstanceID()))
            FarmingPlantService.RequestWaterPlant(plant);
    }

    internal static void WaterProjectileImpact(Projectile? projectile, Collider? collider, Vector3 point)
    {
        // Damage is cleared before the other checks, so a projectile that already hit or is owned
        // elsewhere still carries none.
        NeutralizeWaterProjectileDamage(projectile);
        if (projectile == null || !IsExactPrefab(projectile.gameObject, WaterProjectilePrefab) ||
            projectile.m_didHit || !Enabled() || projectile.m_nview == null ||
            !projectile.m_nview.IsValid() || !projectile.m_nview.IsOwner())
        {
            return;
        }

        // DispatchWaterCollider returns at once on a null collider.
        DispatchWaterCollider(collider!);
        // The sweep reuses the shape of the Aoe in the spawn-on-hit prefab, including inactive
        // children, centred on the impact point.
        Aoe? splash = projectile.m_spawnOnHit != null
            ? projectile.m_spawnOnHit.GetComponentInChildren<Aoe>(true)
            : null;
        if (splash != null) DispatchWaterArea(point, splash);
    }

    internal static bool TryHandleWaterSplashArea(Aoe? aoe)
    {
        if (aoe == null || !IsWaterSplashAoe(aoe)) return false;
        if (Enabled() && (aoe.m_nview == null || aoe.m_nview.IsValid() && aoe.m_nview.IsOwner()))
            DispatchWaterArea(aoe.transform.position, aoe);
        return true;
    }

    private static void DispatchWaterArea(Vector3 point, Aoe splash)
    {
        try
        {
            while (true)
            {
                // OverlapBox takes half extents, so a collider size of (4, 2, 4) gives (2, 1, 2);
                // the sphere radius is clamped to zero or more.
                int count = splash.m_useCollider != null
                    ? Physics.OverlapBoxNonAlloc(
                        point + splash.m_useCollider.center,
                        splash.m_useCollider.size * 0.5f,
                        _waterColliders,
                        splash.transform.rotation,
                        ~0,
                        QueryTriggerInteraction.Collide)
                    : Physics.OverlapSphereNonAlloc(
                        point,
                        Mathf.Max(0f, splash.m_radius),
                        _waterColliders,
                        ~0,
                        QueryTriggerInteraction.Collide);
                // A full buffer may mean results were cut off, so only a count below the length is
                // trusted; 64 hits in 64 slots triggers a retry with 128 slots.
                if (count < _waterColliders.Length)
                {
                    for (int i = 0; i < count; i++)
                        DispatchWaterCollider(_waterColliders[i]);
                    return;
                }

                // Past 4096 slots the allocating overlap call is used, since it returns every
                // collider without a size limit.
                if (_waterColliders.Length >= 4096)
                {
                    Collider[] overflow = splash.m_useCollider != null
                        ? Physics.OverlapBox(
                            point + splash.m_useCollider.center,
                            splash.m_useCollider.size * 0.5f,
                            splash.transform.rotation,
                            ~0,
                            QueryTriggerInteraction.Collide)
                        : Physics.OverlapSphere(
                            point,
                            Mathf.Max(0f, splash.m_radius),
                            ~0,
                            QueryTriggerInteraction.Collide);
                    foreach (Collider collider in overflow)
                        DispatchWaterCollider(collider);
                    return;
                }

                // Doubling goes 64, 128 and so on up to 4096, so at most six resizes happen before
                // the allocating fallback.
                Array.Resize(ref _waterColliders, _waterColliders.Length * 2);
            }
        }
        finally
        {
            // Runs even if a dispatch throws, so the buffer never keeps collider references
            // between calls.
            Array.Clear(_waterColliders, 0, _waterColliders.Length);
        }
    }

    /// <summary>
    /// Clears the damage payload of the water-bucket projectile prefab.
    /// </summary>
    internal static void NeutralizeWaterProjectileDamage(Projectile? projectile)
    {
        if (projectile == null || !IsExactPrefab(projectile.gameObject, WaterProjectilePrefab))
            return;
        ClearDamage(ProjectileDamageField, projectile);
    }

    /// <summary>Clears the damage payload on the two water-only prefabs.</summary>
    internal static void PrepareScenePrefabs(IList<GameObject?>? prefabs)
    {
        if (prefabs is null) return;
        for (int index = 0; index < prefabs.Count; index++)
        {
            GameObject? prefab = prefabs[index];
            if (prefab == null) continue;
            if (IsExactPrefab(prefab, WaterProjectilePrefab))
                ClearDamage(ProjectileDamageField, prefab.GetComponent<Projectile>());
            else if (IsExactPrefab(prefab, WaterSplashPrefab))
                ClearDamage(AoeDamageField, prefab.GetComponent<Aoe>());
        }
    }

    private static void ClearDamage(System.Reflection.FieldInfo? field, object? target)
    {
        if (field is null || target is null) return;
        try
        {
            // The value is written back after zeroing m_damage so the change sticks even if
            // HitData is a value type.
            if (field.GetValue(target) is HitData hit)
            {
                hit.m_damage = default;
                field.SetValue(target, hit);
            }
            else if (field.FieldType == typeof(HitData.DamageTypes))
            {
                field.SetValue(target, default(HitData.DamageTypes));
            }
        }
        catch (Exception ex)
        {
            // The warning key includes the target type name, so Projectile and Aoe failures are
            // reported under separate keys.
            Core.Diagnostics.ModLog.WarningOnce(
                "norlazo-water-damage-reset:" + target.GetType().Name,
                "Farming: could not clear damage from the water-only prefab: " + ex.Message);
        }
    }

    /// <summary>Matches the exact prefab identifier and its (Clone) variant.</summary>
    private static bool IsExactPrefab(GameObject? prefab, string id)
    {
        if (prefab == null) return false;
        // The prefab name from Utils is tried first, then the Unity object name.
        string valheimName = Utils.GetPrefabName(prefab);
        if (string.Equals(valheimName, id, StringComparison.Ordinal)) return true;
        string unityName = prefab.name;
        return string.Equals(unityName, id, StringComparison.Ordinal) ||
               unityName is not null &&
               unityName.Length == id.Length + 7 &&
               unityName.StartsWith(id, StringComparison.Ordinal) &&
               unityName.EndsWith("(Clone)", StringComparison.Ordinal);
    }

    private static bool IsWaterSplashAoe(Aoe aoe)
    {
        if (aoe == null) return false;
        int frame = Time.frameCount;
        int instanceId = aoe.GetInstanceID();
        // Repeated checks of the same Aoe within one frame reuse the stored result.
        if (_lastSplashProbeFrame == frame && _lastSplashProbeInstanceId == instanceId)
            return _lastSplashProbeResult;

        // Cheap name comparisons run before the Utils lookup, which is only a fallback.
        string unityName = aoe.gameObject.name;
        bool result = string.Equals(unityName, WaterSplashPrefab, StringComparison.Ordinal) ||
                     string.Equals(unityName, WaterSplashPrefab + "(Clone)", StringComparison.Ordinal);
        if (!result)
        {
            string valheimName = Utils.GetPrefabName(aoe.gameObject);
            result = string.Equals(valheimName, WaterSplashPrefab, StringComparison.Ordinal);
        }

        _lastSplashProbeFrame = frame;
        _lastSplashProbeInstanceId = instanceId;
        _lastSplashProbeResult = result;
        return result;
    }
}

/// <summary>
/// Registers the plant for pollination and toggles its bee visual.
/// </summary>
internal sealed class PlantPollinationBehaviour : MonoBehaviour
{
    private Plant? _plant;
    private GameObject? _beeEffect;

    private void Awake()
    {
        _plant = GetComponent<Plant>();
        _beeEffect = BeePollinationVisualService.FindEffect(_plant);
    }

    private void OnEnable()
    {
        // These lookups are repeated in case Awake ran before the plant or its effect existed; the
        // visual starts hidden until SetBeeVisual turns it on.
        if (_plant == null) _plant = GetComponent<Plant>();
        if (_beeEffect == null) _beeEffect = BeePollinationVisualService.FindEffect(_plant);
        BeePollinationVisualService.SetVisible(_beeEffect, false);
        FarmingPollinationService.RegisterPlant(_plant);
    }

    internal void SetBeeVisual(bool active)
    {
        // The visual needs both the active flag and local enabling; a runtime effect is created
        // only when it is about to be shown.
        bool visible = active && BeePollinationVisualService.IsEnabledLocally();
        if (visible && _beeEffect == null)
            _beeEffect = BeePollinationVisualService.GetOrCreateRuntimeEffect(_plant);
        BeePollinationVisualService.SetVisible(_beeEffect, visible);
    }

    private void OnDisable()
    {
        BeePollinationVisualService.SetVisible(_beeEffect, false);
        // Unregistering keeps disabled plants out of the pollination service.
        FarmingPollinationService.UnregisterPlant(_plant);
    }
}

/// <summary>
/// Temporarily makes a water-hit structure non-burnable and restores its
/// original burnable state once it is no longer wet.
/// </summary>
internal sealed class TemporaryWetStructureBehaviour : MonoBehaviour
{
    private WearNTear? _wearNTear;
    private bool _originalBurnable;
    /// <summary>
    /// This guard keeps the first capture, so a later Apply does not record the false value Apply
    /// itself wrote.
    /// </summary>
    private bool _captured;
    private float _localWetUntil;

    internal void Apply(float seconds)
    {
        if (_wearNTear == null) _wearNTear = GetComponent<WearNTear>();
        if (_wearNTear == null) return;

        if (!_captured)
        {
            _originalBurnable = _wearNTear.m_burnable;
            _captured = true;
        }

        _wearNTear.m_burnable = false;
        // The deadline only moves later: wet until 10, Apply(3) at time 5 gives max(10, 8) = 10.
        _localWetUntil = Mathf.Max(_localWetUntil, Time.time + Mathf.Max(0f, seconds));
    }

    private void OnEnable()
    {
        // On re-enable the structure is made non-burnable again with zero seconds, which keeps the
        // deadline unchanged; on a first enable _wearNTear is still null, so this is skipped.
        if (_wearNTear != null && FarmingUtilityService.Enabled() &&
            (Time.time < _localWetUntil || FarmingStructureWaterService.IsTemporarilyWet(_wearNTear)))
        {
            Apply(0f);
        }

        // Per-instance check, staggered so instances do not all run on the same frame.
        float stagger = Mathf.Repeat(GetInstanceID() * 0.037f, 0.25f);
        // Instance ID 10 gives 0.37 wrapped into 0.12, so its first check runs at 0.17 seconds.
        InvokeRepeating(nameof(CheckWetState), 0.05f + stagger, 0.25f);
    }

    private void OnDisable()
    {
        CancelInvoke(nameof(CheckWetState));
        Restore();
    }

    private void CheckWetState()
    {
        // Without a WearNTear there is nothing to track, so the component removes itself.
        if (_wearNTear == null)
        {
            Destroy(this);
            return;
        }

        if (!FarmingUtilityService.Enabled())
        {
            Restore();
            Destroy(this);
            return;
        }

        // The structure stays wet while either the local deadline or the structure service says
        // so.
        if (Time.time < _localWetUntil || FarmingStructureWaterService.IsTemporarilyWet(_wearNTear)) return;

        Restore();
        Destroy(this);
    }

    private void OnDestroy() => Restore();

    private void Restore()
    {
        // Burnability is restored only if it is still false, leaving a true value set elsewhere
        // untouched; clearing _captured lets the next Apply take a fresh capture.
        if (_wearNTear != null && _captured && !_wearNTear.m_burnable)
            _wearNTear.m_burnable = _originalBurnable;
        _captured = false;
    }
}
