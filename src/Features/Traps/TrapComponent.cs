/*
 * Handles a trap on one object in two steps. The local player's interaction calls RequestTrigger,
 * which shows the trigger message and sends an RPC. The owner's RpcTrigger checks the sender and
 * the state again, marks the trap triggered and spawns the payload. Awake must find a valid
 * ZNetView on the object or a parent; otherwise no RPC is registered and RequestTrigger returns
 * early.
 */
using System;
using Brivovel.Core.Networking;
using UnityEngine;

namespace Brivovel.Features.Traps;

internal sealed class TrapComponent : MonoBehaviour
{
    private const string TriggerRpc = "NORLAZO_TriggerTrap";
    [SerializeField] internal string DefinitionId = string.Empty;
    private ZNetView _nview;
    internal ZNetView NetView => _nview;

    internal TrapTriggerType TriggerType =>
        TrapService.TryGetDefinition(DefinitionId, out var d) ? d.TriggerType : TrapTriggerType.ContainerInteract;

    private void Awake()
    {
        _nview = GetComponent<ZNetView>();
        if (_nview == null) _nview = GetComponentInParent<ZNetView>();
        if (_nview == null || !_nview.IsValid()) return;
        _nview.Register(TriggerRpc, RpcTrigger);
        TrapService.ResolveAndPersistIfOwner(this);
    }

    internal void RequestTrigger(Humanoid user)
    {
        // Only the local player's own request is acted on, and only for an untriggered trap whose
        // definition and payload both resolve.
        if (user == null || user != Player.m_localPlayer || _nview == null || !_nview.IsValid()) return;
        TrapResolvedState state = TrapService.GetState(this);
        if (!state.HasTrap || state.Triggered) return;
        if (!TrapService.TryGetDefinition(DefinitionId, out _) ||
            !TrapService.TryResolvePayload(DefinitionId, state.VariantId, out _, out TrapVariant selected)) return;
        // The message is shown locally before the owner has checked anything, so it appears even
        // if the owner then refuses.
        string message = selected is null ? "You triggered a trap!" : selected.TriggerMessage;
        if (!string.IsNullOrEmpty(message)) user.Message(MessageHud.MessageType.Center, message);
        _nview.InvokeRPC(TriggerRpc);
    }

    private void RpcTrigger(long sender)
    {
        if (_nview == null || !_nview.IsValid() || !_nview.IsOwner()) return;
        if (!NetworkInteractionGuard.TryResolveNearby(sender, transform.position, 36f, out Player _, 0L)) return;
        // TryMarkTriggered runs before the payload lookup, so a failed lookup afterwards does not
        // undo the marking.
        if (!TrapService.TryMarkTriggered(this, out TrapDefinition definition, out TrapResolvedState state)) return;
        if (!TrapService.TryResolvePayload(DefinitionId, state.VariantId, out GameObject payload, out TrapVariant selected) ||
            payload == null) return;
        Vector3 position = TrapService.GetSpawnPosition(this, definition, selected);
        Quaternion rotation = TrapService.GetSpawnRotation(this, selected);
        UnityEngine.Object.Instantiate(payload, position, rotation);
    }
}
