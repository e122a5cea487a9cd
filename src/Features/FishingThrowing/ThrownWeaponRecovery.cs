/*
 * Keeps thrown weapons recoverable. Around each projectile hit it finds or creates one item drop
 * for the weapon and writes a marker and the thrower's player id into the drop's network data. It
 * also disables auto pickup and auto destroy and attaches a ThrownWeaponDropTag. Shared static
 * state ties this together: _activeHit holds the open hit between BeginHit and EndHit or
 * CancelHit, ActiveTags lists live drop tags, and _pendingReplacement queues re-equipping another
 * copy of a thrown spear. TickPins handles the queued equip, refreshes owner auto-pickup every
 * 0.15 s and refreshes map pins every second.
 */
using System.Collections.Generic;
using Brivovel.Core;
using Brivovel.Core.Compatibility;
using Brivovel.Features.Interface;
using UnityEngine;

namespace Brivovel.Features.FishingThrowing;

internal static class ThrownWeaponRecovery
{
    /// <summary>
    /// Lower bound on the lifetime of projectiles whose weapon must come back.
    /// </summary>
    internal const float MinimumProjectileTtl = 60f;

    /// <summary>
    /// Network-data keys. Because they are stored on the drop's ZDO, RestoreLoadedDrop and
    /// TryGetTrackedDropId can recognize a drop that has no tag yet.
    /// </summary>
    private const string MarkerKey = "norlazo_thrown_weapon";
    private const string OwnerKey = "norlazo_thrown_weapon_owner";
    /// <summary>
    /// Native drops within 4 m of the hit point count as the weapon's drop.
    /// </summary>
    private const float NativeDropCaptureRadius = 4f;
    private static readonly List<ThrownWeaponDropTag> ActiveTags = new List<ThrownWeaponDropTag>();

    /// <summary>
    /// ThreadStatic gives each thread its own open hit.
    /// </summary>
    [System.ThreadStatic]
    private static HitContext _activeHit;
    private static float _nextPinRefresh;
    private static float _nextPickupPolicyRefresh;
    private static PendingReplacement _pendingReplacement;

    /// <summary>
    /// Clears all shared state. Pins already placed on the map are not removed here.
    /// </summary>
    internal static void Reset()
    {
        _activeHit = null;
        ActiveTags.Clear();
        _nextPinRefresh = 0f;
        _nextPickupPolicyRefresh = 0f;
        _pendingReplacement = null;
    }

    internal static void TickPins()
    {
        TickPendingReplacement();
        if (ActiveTags.Count == 0)
        {
            return;
        }

        float now = Time.unscaledTime;
        // Example: a call at 10.0 refreshes both and schedules the next policy refresh at 10.15
        // and the next pin refresh at 11.0. A call at 10.2 then refreshes only the policy.
        bool refreshPolicy = now >= _nextPickupPolicyRefresh;
        bool refreshPins = now >= _nextPinRefresh;
        if (!refreshPolicy && !refreshPins)
        {
            return;
        }

        if (refreshPolicy)
        {
            _nextPickupPolicyRefresh = now + 0.15f;
        }
        if (refreshPins)
        {
            _nextPinRefresh = now + 1f;
        }

        // Iterates backwards so RemoveAt on destroyed tags does not skip entries. A destroyed
        // Unity object compares equal to null.
        for (int i = ActiveTags.Count - 1; i >= 0; i--)
        {
            ThrownWeaponDropTag tag = ActiveTags[i];
            if (tag == null)
            {
                ActiveTags.RemoveAt(i);
                continue;
            }

            if (refreshPolicy)
            {
                tag.RefreshPickupPolicy();
            }

            if (refreshPins)
            {
                EnsurePin(tag);
            }
        }
    }

    /// <summary>
    /// A queued auto-equip: the owning player, the item prefab and the time window in which it may
    /// run.
    /// </summary>
    private sealed class PendingReplacement
    {
        internal long OwnerPlayerId;
        internal string PrefabId;
        internal float EarliestTime;
        internal float ExpireTime;
    }

    /// <summary>
    /// One open projectile hit: its projectile state, the hit point, any drop captured during the
    /// hit, and the instance ids of matching drops already near the point before the hit.
    /// </summary>
    private sealed class HitContext
    {
        internal ThrownWeaponProjectileState State;
        internal Vector3 HitPoint;
        internal ItemDrop CapturedDrop;
        internal HashSet<int> ExistingInstanceIds;
    }

    internal static void RequestReplacementEquip(Player owner, ItemDrop.ItemData thrownItem)
    {
        if (owner == null || owner != Player.m_localPlayer || thrownItem == null || thrownItem.m_shared == null)
        {
            return;
        }

        // Auto-equip needs the config on, a spear-skill item, neither conflicting mod loaded and a
        // prefab id. A new request replaces any older pending one.
        if (FishingThrowingConfig.AutoEquipNextSpear == null || !FishingThrowingConfig.AutoEquipNextSpear.Value)
        {
            return;
        }

        if (thrownItem.m_shared.m_skillType != Skills.SkillType.Spears)
        {
            return;
        }

        if (ZenCombatCompatibility.IsLoaded()
            || BrivovelModRegistry.IsLoaded(BrivovelModId.DualMastery))
        {
            return;
        }

        string prefab = FishingThrowingContent.GetPrefabId(thrownItem);
        if (string.IsNullOrEmpty(prefab))
        {
            return;
        }

        // The equip may run from 0.12 s after the throw until 1.5 s after it. After that the
        // request is dropped.
        _pendingReplacement = new PendingReplacement
        {
            OwnerPlayerId = owner.GetPlayerID(),
            PrefabId = prefab,
            EarliestTime = Time.unscaledTime + 0.12f,
            ExpireTime = Time.unscaledTime + 1.5f
        };
    }

    private static void TickPendingReplacement()
    {
        PendingReplacement pending = _pendingReplacement;
        if (pending == null || Time.unscaledTime < pending.EarliestTime)
        {
            return;
        }

        if (Time.unscaledTime > pending.ExpireTime)
        {
            _pendingReplacement = null;
            return;
        }

        Player player = Player.m_localPlayer;
        // A missing, different or dead player keeps the request waiting until it expires instead
        // of cancelling it.
        if (player == null || player.GetPlayerID() != pending.OwnerPlayerId || player.IsDead())
        {
            return;
        }

        if (FishingThrowingConfig.AutoEquipNextSpear == null || !FishingThrowingConfig.AutoEquipNextSpear.Value
            || ZenCombatCompatibility.IsLoaded()
            || BrivovelModRegistry.IsLoaded(BrivovelModId.DualMastery))
        {
            _pendingReplacement = null;
            return;
        }

        ItemDrop.ItemData current = player.GetCurrentWeapon();
        // If the player already holds the same prefab, there is nothing left to do.
        if (current != null
            && string.Equals(FishingThrowingContent.GetPrefabId(current), pending.PrefabId, System.StringComparison.Ordinal))
        {
            _pendingReplacement = null;
            return;
        }

        Inventory inventory = player.GetInventory();
        List<ItemDrop.ItemData> allItems = inventory?.GetAllItems();
        if (allItems == null)
        {
            return;
        }

        // Equips the first unequipped spear-skill item with the same prefab. If none is found, the
        // request keeps retrying on later ticks until it expires.
        for (int i = 0; i < allItems.Count; i++)
        {
            ItemDrop.ItemData item = allItems[i];
            if (item == null || item.m_shared == null || item.m_equipped)
            {
                continue;
            }

            if (item.m_shared.m_skillType != Skills.SkillType.Spears)
            {
                continue;
            }

            if (!string.Equals(FishingThrowingContent.GetPrefabId(item), pending.PrefabId, System.StringComparison.Ordinal))
            {
                continue;
            }

            player.EquipItem(item, true);
            _pendingReplacement = null;
            return;
        }
    }

    internal static void RegisterTag(ThrownWeaponDropTag tag)
    {
        if (tag != null && !ActiveTags.Contains(tag))
        {
            ActiveTags.Add(tag);
        }
    }

    internal static void UnregisterTag(ThrownWeaponDropTag tag)
    {
        if (tag != null)
        {
            ActiveTags.Remove(tag);
        }
    }

    internal static void BeginHit(ThrownWeaponProjectileState state, Vector3 hitPoint)
    {
        if (state == null)
        {
            return;
        }

        HitContext context = new HitContext
        {
            State = state,
            HitPoint = hitPoint,
            ExistingInstanceIds = new HashSet<int>()
        };

        // Matching drops already within 4 m (16 is 4 squared) are recorded, so
        // FindNearestMatchingDrop does not claim one that was lying there before the hit.
        if (ItemDrop.s_instances != null)
        {
            float searchRadiusSqr = 16f;
            for (int i = 0; i < ItemDrop.s_instances.Count; i++)
            {
                ItemDrop drop = ItemDrop.s_instances[i];
                if (drop == null || drop.m_itemData == null || !state.Matches(drop.m_itemData))
                {
                    continue;
                }

                if ((drop.transform.position - hitPoint).sqrMagnitude <= searchRadiusSqr)
                {
                    context.ExistingInstanceIds.Add(drop.GetInstanceID());
                }
            }
        }

        // Replaces any earlier open hit on this thread.
        _activeHit = context;
    }

    internal static void CaptureNativeDrop(ItemDrop drop)
    {
        HitContext context = _activeHit;
        if (context == null || context.State == null || drop == null || drop.m_itemData == null)
        {
            return;
        }

        if (!context.State.Matches(drop.m_itemData))
        {
            return;
        }

        // Distances are compared squared: a 4 m radius allows sqrMagnitude up to 16.
        if ((drop.transform.position - context.HitPoint).sqrMagnitude > NativeDropCaptureRadius * NativeDropCaptureRadius)
        {
            return;
        }

        // A later matching drop in the same hit overwrites the earlier capture.
        context.CapturedDrop = drop;
        ConfigureDrop(drop, context.State.OwnerPlayerId);
    }

    internal static void EndHit(ThrownWeaponProjectileState state)
    {
        HitContext context = _activeHit;
        // Only the state that opened the hit can close it.
        if (context == null || state == null || context.State != state)
        {
            return;
        }

        // Fallback order: the captured drop, then the nearest new matching drop within 4 m, then a
        // freshly dropped one-item copy of the snapshot. The weapon therefore lands even when the
        // game spawns nothing.
        ItemDrop drop = context.CapturedDrop;
        if (drop == null)
        {
            drop = FindNearestMatchingDrop(state, context.HitPoint);
        }

        if (drop == null && state.Snapshot != null)
        {
            ItemDrop.ItemData dropped = state.Snapshot.Clone();
            dropped.m_stack = 1;
            drop = ItemDrop.DropItem(dropped, 1, context.HitPoint, Quaternion.identity);
        }

        if (drop != null)
        {
            // A captured drop is configured a second time here. The existing tag is reused and
            // reinitialized.
            ConfigureDrop(drop, state.OwnerPlayerId);
        }

        _activeHit = null;
    }

    internal static void CancelHit(ThrownWeaponProjectileState state)
    {
        HitContext context = _activeHit;
        if (context != null && context.State == state)
        {
            _activeHit = null;
        }
    }

    /// <summary>
    /// For loaded drops, only those carrying the marker get the runtime rules again, with the
    /// stored owner id or 0 if none is stored.
    /// </summary>
    internal static void RestoreLoadedDrop(ItemDrop drop)
    {
        if (drop == null || drop.m_nview == null || !drop.m_nview.IsValid())
        {
            return;
        }

        ZDO zdo = drop.m_nview.GetZDO();
        if (zdo == null || !zdo.GetBool(MarkerKey, false))
        {
            return;
        }

        long ownerPlayerId = zdo.GetLong(OwnerKey, 0L);
        ApplyRuntimeDropRules(drop, ownerPlayerId);
    }

    internal static bool TryGetTrackedDropId(ItemDrop drop, out ZDOID id)
    {
        id = default;
        if (drop == null)
        {
            return false;
        }

        // The tag's id is preferred. Otherwise a valid network object carrying the marker supplies
        // its ZDO id.
        ThrownWeaponDropTag tag = drop.GetComponent<ThrownWeaponDropTag>();
        if (tag != null && tag.HasZdoId)
        {
            id = tag.ZdoId;
            return true;
        }

        if (drop.m_nview == null || !drop.m_nview.IsValid())
        {
            return false;
        }

        ZDO zdo = drop.m_nview.GetZDO();
        if (zdo == null || !zdo.GetBool(MarkerKey, false))
        {
            return false;
        }

        id = zdo.m_uid;
        return true;
    }

    internal static void RemoveTrackedPin(ZDOID id)
    {
        MapPinService.RemoveNetworkPin(id);
    }

    internal static void EnsurePin(ThrownWeaponDropTag tag)
    {
        // Pins count as enabled when the config is not bound. Turning them off removes the tag's
        // pin on every refresh.
        bool mapPinsEnabled = QualityOfLifeConfig.ShowThrownWeaponMapPins == null
            || QualityOfLifeConfig.ShowThrownWeaponMapPins.Value;
        if (!mapPinsEnabled)
        {
            if (tag != null && tag.HasZdoId)
            {
                MapPinService.RemoveNetworkPin(tag.ZdoId);
            }

            return;
        }

        // Only the owner's client places a pin, and only when the tag has a network id and a
        // minimap exists.
        if (tag == null || !tag.HasZdoId || Player.m_localPlayer == null || Minimap.instance == null
            || tag.OwnerPlayerId == 0L || Player.m_localPlayer.GetPlayerID() != tag.OwnerPlayerId)
        {
            return;
        }

        string itemName = tag.ItemName;
        if (Localization.instance != null && !string.IsNullOrEmpty(itemName))
        {
            itemName = Localization.instance.Localize(itemName);
        }

        // Falls back to a generic weapon name when the item has none.
        if (string.IsNullOrEmpty(itemName))
        {
            itemName = Localize("$tag_weapon_generic_bal");
        }

        string label = Localize("$tag_thrown_weapon_pin_bal").Replace("{0}", itemName);
        MapPinService.UpsertNetworkPin(tag.ZdoId, tag.transform.position, Minimap.PinType.Icon3, label);
    }

    private static string Localize(string token)
    {
        return Localization.instance != null ? Localization.instance.Localize(token) : token;
    }

    internal static void HandleDropObjectDestroyed(ThrownWeaponDropTag tag)
    {
        if (tag == null || !tag.HasZdoId)
        {
            return;
        }

        // The pin stays while ZDOMan still knows the ZDO. It is removed once the ZDO is gone or
        // when ZDOMan has no instance.
        if (ZDOMan.instance != null && ZDOMan.instance.GetZDO(tag.ZdoId) != null)
        {
            return;
        }

        MapPinService.RemoveNetworkPin(tag.ZdoId);
    }

    private static void ConfigureDrop(ItemDrop drop, long ownerPlayerId)
    {
        if (drop == null)
        {
            return;
        }

        if (drop.m_nview != null && drop.m_nview.IsValid())
        {
            ZDO zdo = drop.m_nview.GetZDO();
            // Only the network owner writes the marker and owner id. Non-owners still apply the
            // local rules.
            if (zdo != null && drop.m_nview.IsOwner())
            {
                zdo.Set(MarkerKey, true);
                zdo.Set(OwnerKey, ownerPlayerId);
            }
        }

        ApplyRuntimeDropRules(drop, ownerPlayerId);
    }

    private static void ApplyRuntimeDropRules(ItemDrop drop, long ownerPlayerId)
    {
        // Auto pickup starts off, and RefreshPickupPolicy later turns it on only for the owner
        // within range.
        drop.m_autoPickup = false;
        drop.m_autoDestroy = false;
        ThrownWeaponDropTag tag = drop.GetComponent<ThrownWeaponDropTag>();
        if (tag == null)
        {
            tag = drop.gameObject.AddComponent<ThrownWeaponDropTag>();
        }

        tag.Initialize(drop, ownerPlayerId);
    }

    private static ItemDrop FindNearestMatchingDrop(ThrownWeaponProjectileState state, Vector3 position)
    {
        if (state == null || ItemDrop.s_instances == null)
        {
            return null;
        }

        // Linear scan that keeps the closest match. The radius shrinks to each accepted distance.
        // Example: drops at 3 m then 1 m are both accepted (9 ≤ 16, then 1 ≤ 9), so the 1 m drop
        // wins. A later drop at an equal distance replaces the earlier one.
        ItemDrop best = null;
        float searchRadiusSqr = NativeDropCaptureRadius * NativeDropCaptureRadius;
        for (int i = 0; i < ItemDrop.s_instances.Count; i++)
        {
            ItemDrop drop = ItemDrop.s_instances[i];
            if (drop == null || drop.m_itemData == null || !state.Matches(drop.m_itemData))
            {
                continue;
            }

            HitContext context = _activeHit;
            if (context != null && context.ExistingInstanceIds != null && context.ExistingInstanceIds.Contains(drop.GetInstanceID()))
            {
                continue;
            }

            float distanceSqr = (drop.transform.position - position).sqrMagnitude;
            if (distanceSqr > searchRadiusSqr)
            {
                continue;
            }

            best = drop;
            searchRadiusSqr = distanceSqr;
        }

        return best;
    }
}

/// <summary>
/// Per-projectile record of the thrower, the weapon's prefab id and a one-item snapshot, used to
/// match and recreate the weapon's drop.
/// </summary>
internal sealed class ThrownWeaponProjectileState : MonoBehaviour
{
    internal long OwnerPlayerId { get; private set; }
    internal string PrefabId { get; private set; }
    internal ItemDrop.ItemData Snapshot { get; private set; }

    internal void Initialize(Player owner, ItemDrop.ItemData item)
    {
        OwnerPlayerId = owner != null ? owner.GetPlayerID() : 0L;
        PrefabId = FishingThrowingContent.GetPrefabId(item);
        Snapshot = item?.Clone();
        if (Snapshot != null)
        {
            Snapshot.m_stack = 1;
        }
    }

    internal bool Matches(ItemDrop.ItemData item)
    {
        // Matching uses the prefab id only, compared ordinally. An empty id matches nothing.
        return item != null && !string.IsNullOrEmpty(PrefabId)
            && string.Equals(FishingThrowingContent.GetPrefabId(item), PrefabId, System.StringComparison.Ordinal);
    }

    internal void BeginHit(Vector3 hitPoint)
    {
        ThrownWeaponRecovery.BeginHit(this, hitPoint);
    }

    internal void EndHit()
    {
        ThrownWeaponRecovery.EndHit(this);
    }

    internal void CancelHitContext()
    {
        ThrownWeaponRecovery.CancelHit(this);
    }
}

/// <summary>
/// Attached to each recovered weapon drop. It registers in ActiveTags, carries the owner, name and
/// ZDO id used for pins, and switches auto pickup on or off.
/// </summary>
internal sealed class ThrownWeaponDropTag : MonoBehaviour
{
    private ItemDrop _drop;

    internal long OwnerPlayerId { get; private set; }
    internal ZDOID ZdoId { get; private set; }
    internal bool HasZdoId { get; private set; }
    internal string ItemName { get; private set; }

    internal void Initialize(ItemDrop drop, long ownerPlayerId)
    {
        _drop = drop;
        OwnerPlayerId = ownerPlayerId;
        ItemName = drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null
            ? drop.m_itemData.m_shared.m_name
            : string.Empty;
        // HasZdoId stays false without a valid network object, which turns off pin handling and id
        // lookup through the tag.
        HasZdoId = false;
        if (drop != null && drop.m_nview != null && drop.m_nview.IsValid() && drop.m_nview.GetZDO() != null)
        {
            ZdoId = drop.m_nview.GetZDO().m_uid;
            HasZdoId = true;
        }

        ThrownWeaponRecovery.RegisterTag(this);
        ThrownWeaponRecovery.EnsurePin(this);
    }

    internal void RefreshPickupPolicy()
    {
        if (_drop == null)
        {
            return;
        }

        bool ownedForPickup = false;
        Player player = Player.m_localPlayer;
        if (player != null && !player.IsDead() && OwnerPlayerId != 0L && player.GetPlayerID() == OwnerPlayerId
            && FishingThrowingConfig.AutoPickupOwnedThrownWeapons != null
            && FishingThrowingConfig.AutoPickupOwnedThrownWeapons.Value)
        {
            // The radius is clamped to 0.5..4 m, with 1.6 as the default. For example, a
            // configured 10 becomes 4, so pickup needs a distance of at most 4 m.
            float radius = FishingThrowingConfig.OwnedThrownWeaponPickupRadius != null
                ? Mathf.Clamp(FishingThrowingConfig.OwnedThrownWeaponPickupRadius.Value, 0.5f, 4f)
                : 1.6f;
            ownedForPickup = (player.transform.position - transform.position).sqrMagnitude <= radius * radius;
        }

        // Assigned on every refresh, so leaving the radius or dying turns auto pickup back off.
        _drop.m_autoPickup = ownedForPickup;
    }

    /// <summary>
    /// Removes the tag from ActiveTags and drops its pin if the ZDO is gone.
    /// </summary>
    private void OnDestroy()
    {
        ThrownWeaponRecovery.UnregisterTag(this);
        ThrownWeaponRecovery.HandleDropObjectDestroyed(this);
    }
}
