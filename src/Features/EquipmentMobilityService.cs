/*
 * Lets hand equip and unequip actions continue while the local player runs. BeginRunCheck and
 * EndRunCheck bracket a run check with a thread-static depth counter. While that depth is above
 * zero, AdjustMinorActionForRun turns a true result into false and AllowNativeClearActionQueue
 * withholds the queue clear. Both only act when every queued action is a hand-item equip or
 * unequip and the player is neither attacking nor dodging. AdjustMinorActionSlowdown separately
 * drops the slowdown for a leading hand switch or a non-equip consumable action.
 */
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using HarmonyLib;

namespace Brivovel.Features
{
    /// <summary>
    /// Keeps hand equip/unequip actions usable while the local player is running,
    /// without clearing the queue or slowing movement for those actions.
    /// </summary>
    internal static class EquipmentMobilityService
    {
        /// <summary>
        /// Nesting depth of BeginRunCheck calls on this thread; the run hooks only act while it is
        /// above zero.
        /// </summary>
        [System.ThreadStatic] private static int _runCheckDepth;

        /// <summary>
        /// Returns whether the depth was raised; pass that value to EndRunCheck so an ineligible
        /// call is not decremented.
        /// </summary>
        internal static bool BeginRunCheck(Player player)
        {
            if (!Eligible(player)) return false;
            _runCheckDepth++;
            return true;
        }

        internal static void EndRunCheck(bool entered)
        {
            // The depth is never decremented below zero, even when calls are unbalanced.
            if (entered && _runCheckDepth > 0) _runCheckDepth--;
        }

        private static bool Eligible(Player player)
        {
            // Eligibility requires the local player, alive and not staggering, with the Equipment
            // feature gate enabled.
            return player != null && player == Player.m_localPlayer && !player.IsDead() && !player.IsStaggering()
                && FeatureGate.Enabled(RuntimeFeature.Equipment);
        }

        private static bool IsHandItem(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            switch (item.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Shield:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.Torch:
                    return true;
                default: return false;
            }
        }

        private static bool IsHandSwitch(Player.MinorActionData action)
        {
            return action != null && (action.m_type == Player.MinorActionData.ActionType.Equip || action.m_type == Player.MinorActionData.ActionType.Unequip)
                && IsHandItem(action.m_item);
        }

        /// <summary>
        /// Requires a non-empty queue made only of hand switches, with no current attack and no
        /// dodge. An empty queue returns false, which leaves the native result untouched.
        /// </summary>
        private static bool IsSafeHandSwitchQueue(Player player)
        {
            if (player.m_currentAttack != null || player.InDodge() || player.m_actionQueue == null || player.m_actionQueue.Count == 0) return false;
            for (int i = 0; i < player.m_actionQueue.Count; i++) if (!IsHandSwitch(player.m_actionQueue[i])) return false;
            return true;
        }

        internal static void AdjustMinorActionForRun(Player player, ref bool result)
        {
            if (result && _runCheckDepth > 0 && Eligible(player) && IsSafeHandSwitchQueue(player)) result = false;
        }

        internal static bool AllowNativeClearActionQueue(Player player)
        {
            // True, so the native clear proceeds, outside a run check, for an ineligible player,
            // or when the queue holds anything other than hand switches.
            return !(_runCheckDepth > 0 && Eligible(player)) || !IsSafeHandSwitchQueue(player);
        }

        internal static void AdjustMinorActionSlowdown(Player player, ref bool slowdown)
        {
            // Only the head of the action queue is inspected.
            if (!slowdown || !Eligible(player) || player.m_actionQueue == null || player.m_actionQueue.Count == 0) return;
            Player.MinorActionData action = player.m_actionQueue[0];
            if (IsHandSwitch(action)) { slowdown = false; return; }
            // Consumable items lose the slowdown only for action types other than equip and
            // unequip.
            if (action != null && action.m_item != null && action.m_item.m_shared != null
                && action.m_item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable
                && action.m_type != Player.MinorActionData.ActionType.Equip
                && action.m_type != Player.MinorActionData.ActionType.Unequip)
                slowdown = false;
        }
    }
}
