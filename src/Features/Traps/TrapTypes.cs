namespace Brivovel.Features.Traps;

/// <summary>
/// The interaction that sets off a trap on its host object.
/// </summary>
internal enum TrapTriggerType
{
    ContainerInteract,
    DoorInteract
}

/// <summary>
/// Target spawns the payload with the host's rotation; Identity ignores it.
/// </summary>
internal enum TrapSpawnRotation
{
    Target,
    Identity
}

/// <summary>
/// The rolled state of one trap as stored on its host's ZDO.
/// </summary>
internal struct TrapResolvedState
{
    internal bool HasTrap;
    internal bool Visible;
    internal bool Triggered;
    internal string VariantId;
}
