/*
 * Lets smoke drift through, and stops it from being blocked by, a fixed set of iron, stair and
 * decorative wall pieces when smoke pass-through is on. SmokeCollisionFilter sits on each smoke
 * object and turns off collision with a listed piece the first time the two touch. PrepareSpawner
 * puts the filter on a spawner's prefab so each spawned puff carries it. IsBlocked replaces a
 * plain raycast: it ignores hits on listed pieces and reports the nearest remaining hit. Both
 * checks resolve pieces with ProjectileCollisionService.GetRootPrefabName.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features;

internal sealed class SmokeCollisionFilter : MonoBehaviour
{
    private Collider _ownCollider;

    private void Awake() => _ownCollider = GetComponent<Collider>();

    private void OnCollisionEnter(Collision collision)
    {
        if (_ownCollider == null || collision == null || collision.collider == null) return;
        if (!SmokeRuntimeService.IsIgnored(collision.collider)) return;
        // Ignoring the pair only from now on means this first contact may still have had an
        // effect. Every later contact between these two colliders is skipped by physics.
        Physics.IgnoreCollision(_ownCollider, collision.collider, true);
    }
}

internal static class SmokeRuntimeService
{
    /// <summary>
    /// One shared buffer caps each query at 128 hits. Its contents are overwritten by the next
    /// call, but info receives a copy of the chosen hit.
    /// </summary>
    private static readonly RaycastHit[] ObstructionHits = new RaycastHit[128];

    private static readonly HashSet<string> IgnoredPrefabIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "darkwood_decowall",
        "iron_floor_1x1",
        "iron_floor_2x2",
        "iron_grate",
        "iron_wall_1x1",
        "iron_wall_2x2",
        "wood_stair",
        "wood_stepladder"
    };

    internal static void ConfigureSmoke(Smoke smoke)
    {
        if (!Enabled() || smoke == null) return;
        // Checked first so that configuring the same smoke twice does not add a second filter.
        if (smoke.GetComponent<SmokeCollisionFilter>() == null) smoke.gameObject.AddComponent<SmokeCollisionFilter>();
    }

    /// <summary>
    /// Gives the spawner's smoke prefab the filter, so every puff it spawns already carries it.
    /// </summary>
    internal static void PrepareSpawner(SmokeSpawner spawner)
    {
        if (spawner != null && spawner.m_smokePrefab != null) ConfigureSmoke(spawner.m_smokePrefab.GetComponent<Smoke>());
    }

    internal static bool IsIgnored(Collider collider)
    {
        if (!Enabled() || collider == null) return false;
        var prefabName = ProjectileCollisionService.GetRootPrefabName(collider);
        return !string.IsNullOrEmpty(prefabName) && IgnoredPrefabIds.Contains(prefabName);
    }

    internal static bool IsBlocked(Vector3 origin, Vector3 direction, out RaycastHit info, float maxDistance, int layerMask)
    {
        // With the feature off, this behaves exactly like the single-hit raycast it stands in for.
        if (!Enabled()) return Physics.Raycast(origin, direction, out info, maxDistance, layerMask);
        info = default;
        if (maxDistance <= 0f) return false;

        // Use a bounded hit cache instead of allocating a trimmed array on
        // every frame for every active smoke blocker.
        var count = Physics.RaycastNonAlloc(origin, direction, ObstructionHits, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        float nearest = float.MaxValue;
        bool found = false;
        // Every returned hit is scanned for the smallest distance rather than taking the first
        // one, because the non-allocating query returns hits in no guaranteed order.
        for (int i = 0; i < count; i++)
        {
            var hit = ObstructionHits[i];
            if (hit.collider == null || IsIgnored(hit.collider)) continue;
            if (hit.distance >= nearest) continue;
            nearest = hit.distance;
            info = hit;
            found = true;
        }
        // A full buffer may contain a pruned hit beyond the inspected entries,
        // so it is not accepted as proof that the smoke is clear.
        return found || count >= ObstructionHits.Length;
    }

    internal static void Reset()
    {
    }

    private static bool Enabled()
    {
        return FeatureGate.Enabled(RuntimeFeature.QualityOfLife) && QualityOfLifeConfig.SmokePassThrough != null && QualityOfLifeConfig.SmokePassThrough.Value;
    }
}
