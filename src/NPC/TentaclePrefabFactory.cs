/*
 * Builds and caches a tamed, commandable clone of the TentaRoot prefab that belongs to the player
 * faction. GetOrCreate reuses a cached or already registered clone. Otherwise it clones the source
 * and copies taming settings from the Skeleton_Friendly Tameable. Any failure returns null without
 * caching, so the next call tries again.
 */
using BepInEx;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.NPC;

/// <summary>Creates the controlled hydra tentacle from TentaRoot.</summary>
internal static class TentaclePrefabFactory {
    private const string SourceName = "TentaRoot";
    private const string CloneName = "tentacle_plant_bal";
    private static GameObject? _cachedClone;

    public static GameObject? GetOrCreate(ZNetScene scene) {
        // Unity reports a destroyed object as null, so a cached clone that was destroyed leads to
        // a fresh lookup.
        if (_cachedClone != null) return _cachedClone;
        if (scene == null || scene.m_prefabs == null) return null;

        // A prefab already registered under the clone name is reused instead of cloning a second
        // copy.
        var existing = FindSerializedPrefab(scene, CloneName);
        if (existing != null) { _cachedClone = existing; return existing; }

        var source = FindSerializedPrefab(scene, SourceName);
        if (source == null) { ModLog.Warning("RalneZo: Tentacle source prefab not found: TentaRoot"); return null; }

        var skeletonFriendly = FindSerializedPrefab(scene, "Skeleton_Friendly");
        var sourceTameable = skeletonFriendly != null ? skeletonFriendly.GetComponent<Tameable>() : null;
        if (sourceTameable == null) { ModLog.Warning("RalneZo: Skeleton_Friendly Tameable template not found."); return null; }

        var clone = Core.Launch.CloneMe(source, CloneName);
        if (clone == null) return null;

        var humanoid = clone.GetComponent<Humanoid>();
        // The half-built clone is destroyed so that no copy without a Humanoid lingers.
        if (humanoid == null) { ModLog.Warning("RalneZo: Tentacle clone has no Humanoid component."); Object.Destroy(clone); return null; }

        humanoid.m_name = "$tag_tentaroot_bal";
        humanoid.m_faction = Character.Faction.Players;
        humanoid.m_health = 33f;

        var timedDestruction = clone.GetComponent<CharacterTimedDestruction>();
        // DestroyImmediate removes the component at once, before the clone is cached and returned,
        // whereas Destroy would only remove it later in the frame.
        if (timedDestruction != null) Object.DestroyImmediate(timedDestruction);

        var cloneTameable = clone.GetComponent<Tameable>();
        if (cloneTameable == null) cloneTameable = clone.AddComponent<Tameable>();

        CopyTameableSettings(cloneTameable, sourceTameable!);
        _cachedClone = clone;

        return clone;
    }

    private static GameObject? FindSerializedPrefab(ZNetScene scene, string prefabName) {
        for (int i = 0; i < scene.m_prefabs.Count; i++) { var prefab = scene.m_prefabs[i]; if (prefab != null && prefab.name == prefabName) return prefab; }
        return null;
    }

    private static void CopyTameableSettings(Tameable target, Tameable source) {
        // Commandable and starts-tamed are forced on whatever the template says, and the remaining
        // fields are copied from it.
        target.m_commandable = true; target.m_startsTamed = true;
        target.m_fedDuration = source.m_fedDuration; target.m_petEffect = source.m_petEffect; target.m_sootheEffect = source.m_sootheEffect;
        target.m_tamedEffect = source.m_tamedEffect; target.m_unsummonDistance = source.m_unsummonDistance; target.m_unSummonEffect = source.m_unSummonEffect;
        target.m_tamingTime = source.m_tamingTime; target.m_unsummonOnOwnerLogoutSeconds = source.m_unsummonOnOwnerLogoutSeconds;
        target.m_levelUpOwnerSkill = source.m_levelUpOwnerSkill; target.m_levelUpFactor = source.m_levelUpFactor; target.m_randomStartingName = source.m_randomStartingName;
    }
}
