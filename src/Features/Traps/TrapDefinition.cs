/*
 * Holds the data types for traps. A TrapDefinition ties a target prefab to a trigger type, a trap
 * chance, a visible chance and a default spawn offset. It also holds an ordered list of
 * TrapVariant payloads, built by chained AddVariant calls. Both constructors turn null strings
 * into empty ones and clamp their numbers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Features.Traps;

internal sealed class TrapVariant
{
    internal readonly string Id;
    internal readonly string PayloadPrefabId;
    internal readonly float Weight;
    internal readonly Vector3? LocalSpawnOffset;
    internal readonly Vector3 LocalRotationOffset;
    internal readonly TrapSpawnRotation RotationMode;
    internal readonly string TriggerMessage;
    internal TrapVariant(string id, string payloadPrefabId, float weight, Vector3? localSpawnOffset,
        Vector3 localRotationOffset, TrapSpawnRotation rotationMode, string triggerMessage)
    {
        // A negative weight is stored as 0, so -2 gives 0; a null id or prefab id becomes empty.
        Id = id ?? string.Empty; PayloadPrefabId = payloadPrefabId ?? string.Empty; Weight = Mathf.Max(0f, weight);
        LocalSpawnOffset = localSpawnOffset; LocalRotationOffset = localRotationOffset;
        // A null or empty message falls back to the generic text, so TriggerMessage is never
        // empty.
        RotationMode = rotationMode; TriggerMessage = string.IsNullOrEmpty(triggerMessage) ? "You triggered a trap!" : triggerMessage;
    }
}

internal sealed class TrapDefinition
{
    internal readonly string Id;
    internal readonly int Version;
    internal readonly string TargetPrefabId;
    internal readonly TrapTriggerType TriggerType;
    internal readonly float TrapChance;
    internal readonly float VisibleChance;
    internal readonly Vector3 DefaultLocalSpawnOffset;
    /// <summary>
    /// The field is readonly but the list is not, and AddVariant appends to it after construction.
    /// </summary>
    internal readonly List<TrapVariant> Variants = new();
    private TrapDefinition(string id, int version, string targetPrefabId, TrapTriggerType triggerType,
        float trapChance, float visibleChance, Vector3 defaultLocalSpawnOffset)
    {
        // Version is at least 1 and both chances are clamped to 0..1; for example, a trap chance
        // of 1.5 is stored as 1.
        Id = id ?? string.Empty; Version = Math.Max(1, version); TargetPrefabId = targetPrefabId ?? string.Empty;
        TriggerType = triggerType; TrapChance = Mathf.Clamp01(trapChance); VisibleChance = Mathf.Clamp01(visibleChance);
        DefaultLocalSpawnOffset = defaultLocalSpawnOffset;
    }
    internal static TrapDefinition ForContainer(string id, string targetPrefabId, float trapChance, float visibleChance,
        Vector3 defaultLocalSpawnOffset, int version = 1) => new(id, version, targetPrefabId,
        TrapTriggerType.ContainerInteract, trapChance, visibleChance, defaultLocalSpawnOffset);
    internal static TrapDefinition ForDoor(string id, string targetPrefabId, float trapChance, float visibleChance,
        Vector3 defaultLocalSpawnOffset, int version = 1) => new(id, version, targetPrefabId,
        TrapTriggerType.DoorInteract, trapChance, visibleChance, defaultLocalSpawnOffset);
    /// <summary>
    /// Appends without checking for an existing id and returns this for chaining. A null rotation
    /// offset becomes zero, while a null spawn offset stays null.
    /// </summary>
    internal TrapDefinition AddVariant(string id, string payloadPrefabId, float weight, Vector3? localSpawnOffset = null,
        TrapSpawnRotation rotationMode = TrapSpawnRotation.Target, Vector3? localRotationOffset = null,
        string triggerMessage = null)
    {
        Variants.Add(new TrapVariant(id, payloadPrefabId, weight, localSpawnOffset, localRotationOffset ?? Vector3.zero,
            rotationMode, triggerMessage));
        return this;
    }
}
