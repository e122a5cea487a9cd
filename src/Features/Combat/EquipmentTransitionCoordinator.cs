/*
 * Guards the local player's attacks against hand equipment swaps by comparing an equip epoch with
 * a snapshot taken when an attack starts. OnHandEquipmentChanged bumps the epoch, OnStartAttack
 * records the attack, weapon and epoch, and OnAttackStopped marks that recorded attack as stopped.
 * AllowNativeHitTrigger then rejects triggers from a stopped attack, a replaced weapon or an
 * attack started before the last equip change. CanStartAttack blocks untargeted starts during
 * death, stagger, teleport, attachment, dodge or a queued hand equip or unequip. Two counters
 * record rejections and blocks until Reset.
 */
using Brivovel.Core.Configuration;
using Brivovel.Core.Compatibility;

namespace Brivovel.Features.Combat {
  /// <summary>
  /// Tracks hand equipment changes of the local player and rejects attack starts
  /// and hit triggers that belong to a stale weapon or an equip/unequip in progress.
  /// </summary>
  internal static class EquipmentTransitionCoordinator {
    /// <summary>
    /// Incremented on each hand item change. Example: an attack started at epoch 2 whose weapon is
    /// swapped, raising the epoch to 3, has its later triggers rejected.
    /// </summary>
    private static int _equipEpoch;
    private static int _attackEpoch;
    private static Attack _committedAttack;
    private static ItemDrop.ItemData _committedItem;
    private static bool _stopped;
    private static int _rejectedTriggers;
    private static int _blockedStarts;

    internal static int RejectedTriggerCount { get { return _rejectedTriggers; } }
    internal static int BlockedStartCount { get { return _blockedStarts; } }

    internal static void OnHandActionQueued(Player player, ItemDrop.ItemData item) {
      if (!IsLocal(player) || !IsHandItem(item)) return;
      if (HasQueuedHandTransition(player)) CombatFlowService.Reset(false);
    }

    internal static void OnHandEquipmentChanged(Humanoid humanoid, ItemDrop.ItemData item) {
      if (!IsLocal(humanoid as Player) || !IsHandItem(item)) return;
      _equipEpoch++;
      CombatFlowService.Reset(false);
    }

    internal static bool CanStartAttack(Humanoid humanoid, Character target) {
      var player = humanoid as Player;
      // Other players, a disabled feature gate and calls with a target are never blocked.
      if (!IsLocal(player) || target != null) return true;
      if (player.IsDead() || player.IsStaggering() || player.IsTeleporting() ||
          player.IsAttached() || player.InDodge() ||
          HasQueuedHandTransition(player)) {
        _blockedStarts++;
        return false;
      }
      return true;
    }

    internal static void OnStartAttack(Humanoid humanoid, bool succeeded) {
      // Only a successful start by the local player replaces the snapshot and clears the stopped
      // flag.
      if (!succeeded || humanoid != Player.m_localPlayer) return;
      var player = Player.m_localPlayer;
      _committedAttack = player.m_currentAttack;
      _committedItem = player.GetCurrentWeapon();
      _attackEpoch = _equipEpoch;
      _stopped = false;
    }

    internal static void OnAttackStopped(Attack attack) {
      if (attack != null && ReferenceEquals(attack, _committedAttack)) _stopped = true;
    }

    internal static bool AllowNativeHitTrigger(Attack attack) {
      // Attacks by other characters, and attacks with a weapon that is not a hand item, always
      // pass.
      if (attack == null || !ReferenceEquals(attack.m_character, Player.m_localPlayer)) return true;
      var player = Player.m_localPlayer;
      if (!IsLocal(player) || !IsHandItem(attack.m_weapon)) return true;
      if (_stopped && ReferenceEquals(attack, _committedAttack)) return Reject();

      if (player.IsDead() || player.IsStaggering() || player.IsTeleporting() || player.IsAttached() ||
          !ReferenceEquals(player.m_currentAttack, attack)) return Reject();

      if (attack.m_weapon != null && !ReferenceEquals(player.GetCurrentWeapon(), attack.m_weapon)) return Reject();
      // Epoch and item checks apply only to the attack captured at start; other attacks are judged
      // by the checks above.
      if (ReferenceEquals(_committedAttack, attack) &&
          (_attackEpoch != _equipEpoch || !ReferenceEquals(_committedItem, player.GetCurrentWeapon()))) return Reject();
      return true;
    }

    private static bool Reject() {
      _rejectedTriggers++;
      return false;
    }

    /// <summary>
    /// The whole queue is scanned, so any pending hand equip or unequip counts, not just the next
    /// action.
    /// </summary>
    internal static bool HasQueuedHandTransition(Player player) {
      if (player == null || player.m_actionQueue == null) return false;
      for (int i = 0; i < player.m_actionQueue.Count; i++) {
        var action = player.m_actionQueue[i];
        if (action != null && IsHandItem(action.m_item) &&
            (action.m_type == Player.MinorActionData.ActionType.Equip ||
             action.m_type == Player.MinorActionData.ActionType.Unequip)) return true;
      }
      return false;
    }

    internal static bool IsHandItem(ItemDrop.ItemData item) {
      if (item == null || item.m_shared == null) return false;
      switch (item.m_shared.m_itemType) {
        case ItemDrop.ItemData.ItemType.OneHandedWeapon:
        case ItemDrop.ItemData.ItemType.Bow:
        case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
        case ItemDrop.ItemData.ItemType.Shield:
        case ItemDrop.ItemData.ItemType.Torch:
        case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
          return true;
        default: return false;
      }
    }

    /// <summary>
    /// Also false when the feature gate is off or the compatibility check reports the other combat
    /// mod loaded, which makes every public check here a pass-through.
    /// </summary>
    private static bool IsLocal(Player player) {
      return player != null && ReferenceEquals(player, Player.m_localPlayer) &&
        FeatureGate.Enabled(RuntimeFeature.Equipment) &&
        !ZenCombatCompatibility.IsLoaded() &&
        player.m_nview != null && player.m_nview.IsValid() && player.m_nview.IsOwner();
    }

    internal static void Reset() {
      _equipEpoch = 0;
      _attackEpoch = 0;
      _committedAttack = null;
      _committedItem = null;
      _stopped = false;
      _rejectedTriggers = 0;
      _blockedStarts = 0;
    }
  }
}
