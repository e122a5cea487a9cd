/*
 * Lets projectiles fired by players pass through a fixed set of iron building pieces when the
 * pass-through option is on. Those pieces are matched case-insensitively against the prefab name
 * of the root object of the hit collider. Every other case, including unknown names, non-player
 * owners and the feature being off, keeps normal hit processing. SmokeRuntimeService reuses
 * GetRootPrefabName for its own filter.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features;

internal static class ProjectileCollisionService
{
    private static readonly HashSet<string> IgnoredPrefabIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
        "iron_floor_1x1",
        "iron_floor_2x2",
        "iron_grate",
        "iron_wall_1x1",
        "iron_wall_2x2"
    };

    internal static bool ShouldProcessHit(Collider collider, Projectile projectile)
    {
        // Returning true means "process the hit normally". Every early exit here keeps vanilla
        // behaviour.
        if (!FeatureGate.Enabled(RuntimeFeature.QualityOfLife) || QualityOfLifeConfig.ProjectilePassThrough == null || !QualityOfLifeConfig.ProjectilePassThrough.Value || collider == null || projectile == null) return true;
        var owner = projectile.m_owner;
        if (owner == null || !owner.IsPlayer()) return true;
        var prefabName = GetRootPrefabName(collider);
        return string.IsNullOrEmpty(prefabName) || !IgnoredPrefabIds.Contains(prefabName);
    }

    internal static string GetRootPrefabName(Collider collider)
    {
        if (collider == null) return string.Empty;
        try
        {
            var root = collider.transform.root;
            // Uses the root object so that a collider on a child of a building piece still
            // resolves to the piece's prefab name.
            var instance = root != null ? root.gameObject : collider.gameObject;
            return Utils.GetPrefabName(instance);
        }
        catch
        {
            // Any failure while resolving the name yields an empty string, and callers treat an
            // empty name as "not ignored".
            return string.Empty;
        }
    }

    internal static void Reset()
    {
    }
}
