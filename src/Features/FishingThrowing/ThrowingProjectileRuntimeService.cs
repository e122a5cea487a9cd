/*
 * Static hooks that connect projectile launch, impact, item-drop creation and pickup to the
 * throwing and thrown-weapon recovery components. OnProjectileSetup attaches and initializes
 * ProjectileThrowingState and, for weapons that should come back, ThrownWeaponProjectileState.
 * BeforeProjectileHit fills a HitState value that AfterProjectileHit then acts on, while
 * FinalizeProjectileHit clears any open recovery hit context. BeforePickup and AfterPickup pass a
 * PickupState the same way, so a tracked drop's map pin is removed only after a successful pickup.
 */
using Brivovel.Core;
using Brivovel.Core.Compatibility;
using UnityEngine;

namespace Brivovel.Features.FishingThrowing;

internal static class ThrowingProjectileRuntimeService
{
    /// <summary>
    /// Carries data from BeforeProjectileHit to AfterProjectileHit. The default value makes
    /// AfterProjectileHit and FinalizeProjectileHit do nothing.
    /// </summary>
    internal struct HitState
    {
        internal ThrownWeaponProjectileState Recovery;
        internal ProjectileThrowingState Throwing;
        internal Fish Fish;
        internal Player Owner;
        internal Vector3 HitPoint;
        internal bool CharacterHit;
    }

    /// <summary>
    /// Records whether the object was a tracked thrown-weapon drop, and its network id, captured
    /// before the pickup runs.
    /// </summary>
    internal struct PickupState
    {
        internal bool Tracked;
        internal ZDOID Id;
    }

    internal static void OnProjectileSetup(Projectile projectile, Character owner, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        // Only launches by the local player are tracked.
        if (!FishingThrowingRuntimeService.Enabled() || projectile == null || !(owner is Player player) || player != Player.m_localPlayer)
        {
            return;
        }

        bool throwingAction = FishingThrowingContent.IsThrowingAction(item, ammo);
        // Ammo recovery and thrown-weapon recovery are each skipped when the compatibility service
        // says to yield them.
        bool recoverableAmmo = FishingThrowingContent.IsRecoverableAmmunition(ammo) && !ExternalGameplayCompatibilityService.ShouldYieldArrowRecovery();
        bool nativeRecovery = FishingThrowingContent.ShouldRecoverPermanentProjectile(projectile, item) && !ExternalGameplayCompatibilityService.ShouldYieldMountedThrownWeaponRecovery(player);
        if (!throwingAction && !recoverableAmmo && !nativeRecovery)
        {
            return;
        }

        // For fletcher ammunition the game's respawn-on-hit is switched off, so only the roll in
        // ProjectileThrowingState can return the arrow. Because this runs first, the native flag
        // passed below is false for such ammo.
        if (recoverableAmmo && FishingThrowingContent.IsFletcherAmmunition(ammo))
        {
            projectile.m_respawnItemOnHit = false;
            projectile.m_spawnItem = null;
        }

        // Existing components are reused, so a repeated setup reinitializes instead of stacking
        // components.
        ProjectileThrowingState state = projectile.GetComponent<ProjectileThrowingState>();
        if (state == null)
        {
            state = projectile.gameObject.AddComponent<ProjectileThrowingState>();
        }

        // The last argument reports that the game will spawn the item itself, which makes
        // TryRecoverStackable skip its own roll.
        state.Initialize(player, item, ammo, throwingAction, recoverableAmmo, projectile.m_respawnItemOnHit || projectile.m_spawnItem != null);
        if (throwingAction && FishingThrowingRuntimeService.ThrowXpOnLaunch > 0f)
        {
            player.RaiseSkill(FishingThrowingContent.ThrowingSkill, FishingThrowingRuntimeService.ThrowXpOnLaunch);
        }

        // The rest runs only for permanent thrown weapons. It queues auto-equip of another copy,
        // keeps the projectile alive for at least MinimumProjectileTtl seconds, and attaches the
        // recovery state.
        if (!nativeRecovery)
        {
            return;
        }

        ThrownWeaponRecovery.RequestReplacementEquip(player, item);
        projectile.m_ttl = Mathf.Max(projectile.m_ttl, ThrownWeaponRecovery.MinimumProjectileTtl);
        ThrownWeaponProjectileState recoveryState = projectile.GetComponent<ThrownWeaponProjectileState>();
        if (recoveryState == null)
        {
            recoveryState = projectile.gameObject.AddComponent<ThrownWeaponProjectileState>();
        }

        recoveryState.Initialize(player, item);
    }

    internal static void BeforeProjectileHit(Projectile projectile, Collider collider, Vector3 hitPoint, ref HitState state)
    {
        // State is reset first so every early return leaves nothing for the later hooks to act on.
        state = default;
        if (!FishingThrowingRuntimeService.Enabled() || projectile == null)
        {
            return;
        }

        state.HitPoint = hitPoint;
        state.Throwing = projectile.GetComponent<ProjectileThrowingState>();
        ThrownWeaponProjectileState recovery = projectile.GetComponent<ThrownWeaponProjectileState>();
        if (recovery != null)
        {
            state.Recovery = recovery;
            // BeginHit runs for any owner, before the local-player check, and opens the window in
            // which CaptureNativeDrop can claim the drop the game spawns.
            recovery.BeginHit(hitPoint);
        }

        if (projectile.m_owner is not Player player || player != Player.m_localPlayer || collider == null)
        {
            return;
        }

        // A character is found through the game's hit-object lookup first, then through any
        // Character above the collider.
        GameObject intendedTarget = Projectile.FindHitObject(collider);
        Character characterTarget = intendedTarget != null ? intendedTarget.GetComponent<Character>() : null;
        if (characterTarget == null)
        {
            characterTarget = collider.GetComponentInParent<Character>();
        }

        state.CharacterHit = characterTarget != null;
        // Only a permanent thrown weapon hitting a Fish is recorded, so AfterProjectileHit can
        // pick the fish up for the thrower.
        if (FishingThrowingContent.IsPermanentThrownWeapon(projectile.m_weapon)
            && collider.GetComponentInParent<Fish>() is Fish fish)
        {
            state.Fish = fish;
            state.Owner = player;
        }
    }

    internal static void AfterProjectileHit(HitState state)
    {
        // EndHit runs first so the weapon drop is settled before XP and stackable recovery.
        if (state.Recovery != null)
        {
            state.Recovery.EndHit();
        }

        if (state.Throwing != null)
        {
            if (state.CharacterHit)
            {
                state.Throwing.AwardHitXp();
            }

            // Runs on every hit, character or not. The state's own flag limits it to one roll.
            state.Throwing.TryRecoverStackable(state.HitPoint, state.CharacterHit);
        }

        if (state.Fish != null && state.Owner != null)
        {
            state.Fish.Pickup(state.Owner);
            FishingFeatureService.AwardSpearfishingXp(state.Owner);
        }
    }

    /// <summary>
    /// Returns the given exception unchanged, null included, after closing any open hit context so
    /// it cannot carry into a later drop.
    /// </summary>
    internal static System.Exception FinalizeProjectileHit(System.Exception exception, HitState state)
    {
        if (state.Recovery != null)
        {
            state.Recovery.CancelHitContext();
        }

        return exception;
    }

    /// <summary>
    /// Called for each created drop while the feature is on. ThrownWeaponRecovery decides whether
    /// the drop belongs to the open hit.
    /// </summary>
    internal static void CaptureNativeDrop(ItemDrop result)
    {
        if (FishingThrowingRuntimeService.Enabled() && result != null)
        {
            ThrownWeaponRecovery.CaptureNativeDrop(result);
        }
    }

    internal static void RestoreLoadedDrop(ItemDrop itemDrop)
    {
        if (FishingThrowingRuntimeService.Enabled())
        {
            ThrownWeaponRecovery.RestoreLoadedDrop(itemDrop);
        }
    }

    internal static void BeforePickup(GameObject go, ref PickupState state)
    {
        state = default;
        if (!FishingThrowingRuntimeService.Enabled() || go == null)
        {
            return;
        }

        ItemDrop drop = go.GetComponent<ItemDrop>();
        if (ThrownWeaponRecovery.TryGetTrackedDropId(drop, out ZDOID id))
        {
            state.Tracked = true;
            state.Id = id;
        }
    }

    internal static void AfterPickup(bool result, PickupState state)
    {
        // The pin is removed only when the pickup returned true, so a failed pickup keeps the map
        // marker.
        if (result && state.Tracked)
        {
            ThrownWeaponRecovery.RemoveTrackedPin(state.Id);
        }
    }
}
