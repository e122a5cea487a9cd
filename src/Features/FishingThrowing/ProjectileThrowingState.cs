/*
 * Per-projectile component that records who threw what and, on impact, grants throwing-skill XP
 * once and rolls once to drop a single copy of the thrown item at the hit point. Initialize must
 * run before either hit method. Both hit methods act only for the local player, and each has its
 * own flag so its effect fires at most once per projectile, even when there are several hits.
 */
using UnityEngine;

namespace Brivovel.Features.FishingThrowing;

internal sealed class ProjectileThrowingState : MonoBehaviour
{
    private Player _owner;
    private ItemDrop.ItemData _payload;
    private bool _throwingAction;
    private bool _recoverableAmmo;
    private bool _bomb;
    private bool _recoverableConsumable;
    private bool _nativeRecovery;
    private bool _hitXpAwarded;
    private bool _recoveryRolled;

    internal void Initialize(Player owner, ItemDrop.ItemData item, ItemDrop.ItemData ammo, bool throwingAction, bool recoverableAmmo, bool nativeRecovery)
    {
        _owner = owner;
        _throwingAction = throwingAction;
        _recoverableAmmo = recoverableAmmo;
        // The bomb and consumable flags are computed from the selected payload. The payload is
        // then replaced by its clone with m_stack forced to 1, so later drops carry a single unit.
        _payload = FishingThrowingContent.SelectThrownPayload(item, ammo);
        _bomb = FishingThrowingContent.IsBomb(_payload);
        _recoverableConsumable = FishingThrowingContent.IsRecoverableConsumable(_payload);
        _nativeRecovery = nativeRecovery;
        if (_payload != null)
        {
            _payload = _payload.Clone();
            _payload.m_stack = 1;
        }
    }

    internal void AwardHitXp()
    {
        // XP is given only for throwing actions, at most once per projectile, and only on the
        // client whose local player threw it.
        if (!_throwingAction || _hitXpAwarded || _owner == null || _owner != Player.m_localPlayer)
        {
            return;
        }

        // The flag is set before the amount is checked, so a zero or negative configured amount
        // still uses up the one award.
        _hitXpAwarded = true;
        float xp = FishingThrowingRuntimeService.ThrowXpOnHit;
        if (xp > 0f)
        {
            _owner.RaiseSkill(FishingThrowingContent.ThrowingSkill, xp);
        }
    }

    internal void TryRecoverStackable(Vector3 hitPoint, bool characterHit)
    {
        if (_recoveryRolled || _payload == null || _owner == null || _owner != Player.m_localPlayer)
        {
            return;
        }

        // The roll is marked done before the bomb and native checks, so the first hit makes the
        // only recovery decision whatever its outcome.
        _recoveryRolled = true;
        // Bombs are never returned, and with native recovery the game's own spawn-on-hit returns
        // the item instead.
        if (_bomb || _nativeRecovery)
        {
            return;
        }

        float chance;
        // Consumables use their chance on any hit, but ammo only when it missed characters. Both
        // fall back to 0.1 when the config is not bound and are clamped to 0..1.
        if (_recoverableConsumable)
        {
            chance = FishingThrowingConfig.RecoverableThrowableChance != null
                ? Mathf.Clamp01(FishingThrowingConfig.RecoverableThrowableChance.Value)
                : 0.1f;
        }
        else if (_recoverableAmmo && !characterHit)
        {
            chance = FishingThrowingConfig.ArrowRecoveryChance != null
                ? Mathf.Clamp01(FishingThrowingConfig.ArrowRecoveryChance.Value)
                : 0.1f;
        }
        else
        {
            return;
        }

        // With chance 0.1, a roll of 0.05 drops the item and a roll of 0.3 does not. A chance of 0
        // never drops.
        if (Random.value >= chance)
        {
            return;
        }

        ItemDrop.ItemData recovered = _payload.Clone();
        recovered.m_stack = 1;
        ItemDrop.DropItem(recovered, 1, hitPoint, Quaternion.identity);
    }
}
