/*
 * Swaps equipment between the local player and a supported armor stand, and restores both sides
 * when the swap is interrupted. TryInteract first checks range, player state and area access, and
 * claims stand ownership when it is missing. It then pairs each stand slot with at most one
 * matching equipped item, builds Exchange records, and checks stackability, free space and that
 * nothing has changed. The commit removes outgoing items, adds incoming items, rechecks, then
 * writes each slot to the ZDO. If the commit did not finish, the finally block undoes ZDO writes
 * and inventory moves in reverse order.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Features
{
    /// <summary>
    /// Exchanges equipment between the local player and a supported armor stand,
    /// writing the stand's slots to its ZDO while the stand is owned locally and
    /// restoring both sides if the exchange is interrupted.
    /// </summary>
    internal static class ArmorStandSwapService
    {
        /// <summary>
        /// Set for the whole commit-and-recovery phase, so a nested TryInteract on the same thread
        /// returns false instead of starting a second exchange. Because the field is ThreadStatic,
        /// each thread has its own flag.
        /// </summary>
        [ThreadStatic] private static bool _exchanging;
        /// <summary>
        /// Counts swaps that completed every ZDO slot write, while _cancelled counts exceptions
        /// raised before that point; both are only read by GetDiagnosticSummary.
        /// </summary>
        private static int _committed;
        private static int _cancelled;

        internal static string GetDiagnosticSummary()
        {
            return "committed=" + _committed + "; cancelled=" + _cancelled;
        }

        /// <summary>
        /// Accepts only objects whose name is exactly ArmorStand or ArmorStand(Clone), compared
        /// ordinally, and that also carry a Piece component. Null stands or game objects return
        /// false.
        /// </summary>
        internal static bool IsSupportedStand(ArmorStand stand)
        {
            if (stand == null || stand.gameObject == null) return false;
            string name = stand.gameObject.name;
            if (!String.Equals(name, "ArmorStand", StringComparison.Ordinal)
                && !String.Equals(name, "ArmorStand(Clone)", StringComparison.Ordinal)) return false;
            if (stand.GetComponent<Piece>() == null) return false;
            return true;
        }

        /// <summary>
        /// Player must be the standard use attempt, in interaction range, and have
        /// Valheim management rights for the current private area.
        /// Returns true when the attempt is handled, including a failure notice.
        /// </summary>
        internal static bool TryInteract(ArmorStand stand, Humanoid actor, bool entireOutfit)
        {
            // Returns false (not handled) when EpicLootCompatibilityService.IsLoaded is set, the
            // actor is not the local player, a swap is already running, the player is dead or
            // teleporting, or the stand is more than 5 units away (squared distance above 25).
            Player player = actor as Player;
            if (EpicLootCompatibilityService.IsLoaded || !IsSupportedStand(stand) || player == null
                || player != Player.m_localPlayer || _exchanging
                || player.IsDead() || player.IsTeleporting()
                || (player.transform.position - stand.transform.position).sqrMagnitude > 25f) return false;

            // A missing network view, ZDO, item database or slot list also means the attempt is
            // not handled.
            ZNetView view = stand.m_nview;
            if (view == null || !view.IsValid() || view.GetZDO() == null || ObjectDB.instance == null || stand.m_slots == null) return false;
            // This is the standard mutation gate for supported-stand inventory transfers.
            // A failure here means the player no longer has Valheim management rights for this area.
            if (!PrivateArea.CheckAccess(stand.transform.position, 0f, false, false)) return false;
            // When this client does not own the stand, it requests ownership and reports the
            // attempt as handled with a retry notice. The swap itself can only happen on a later
            // interaction, once this client owns the ZDO.
            if (!view.IsOwner()) { view.ClaimOwnership(); Notice(player, "Armor stand is synchronizing. Try again in a moment."); return true; }

            Inventory inventory = player.GetInventory();
            if (inventory == null) return false;
            // m_hiddenLeftItem and m_hiddenRightItem are appended when they are still in the
            // inventory and not already listed, so they can be matched to stand slots too.
            List<ItemDrop.ItemData> equipped = inventory.GetEquippedItems() ?? new List<ItemDrop.ItemData>();
            AddHidden(equipped, inventory, player.m_hiddenLeftItem);
            AddHidden(equipped, inventory, player.m_hiddenRightItem);
            ZDO zdo = view.GetZDO();
            // used makes sure each player item is assigned to at most one stand slot across the
            // whole loop.
            List<Exchange> changes = new List<Exchange>(); HashSet<ItemDrop.ItemData> used = new HashSet<ItemDrop.ItemData>();
            // Only slots that have both an item-key hash and a variant-key hash are processed; for
            // example, 6 slots with 5 item keys gives slotCount 5.
            int slotCount = Mathf.Min(stand.m_slots.Count, ArmorStand.s_itemKeyHashes.Length);
            slotCount = Mathf.Min(slotCount, ArmorStand.s_variantKeyHashes.Length);
            for (int i = 0; i < slotCount; i++)
            {
                // ReadAttachment rebuilds the stand item from the ZDO. A null result while
                // HaveAttachment is true means the stored hash could not be resolved, so the whole
                // swap is refused rather than overwriting that slot.
                ItemDrop.ItemData onStand = ReadAttachment(stand, zdo, i);
                if (stand.HaveAttachment(i) && onStand == null) { Notice(player, "Armor stand has an unresolved item; swap cancelled."); return true; }
                // In single-item mode, an empty stand slot is only considered when some unused
                // wielded item (one-handed, two-handed, bow or shield) fits it. Occupied slots are
                // considered in both modes.
                if (!entireOutfit && onStand == null && !CanTakeWielded(stand.m_slots[i], equipped, used)) continue;
                ItemDrop.ItemData fromPlayer = null;
                // Takes the first unused equipped item that is still in the inventory and that the
                // slot accepts, so list order decides which item wins when several fit.
                for (int j = 0; j < equipped.Count; j++)
                {
                    ItemDrop.ItemData candidate = equipped[j]; if (candidate == null || used.Contains(candidate) || !inventory.ContainsItem(candidate)) continue;
                    if (!stand.CanAttach(stand.m_slots[i], candidate)) continue;
                    fromPlayer = candidate; break;
                }
                // A slot produces an exchange when at least one side has an item; one-sided
                // entries just move an item onto or off the stand.
                if (onStand == null && fromPlayer == null) continue;
                if (fromPlayer != null) used.Add(fromPlayer);
                // FromPlayerEquipped captures the equipped state now, before UnequipItem runs, so
                // recovery knows whether to re-equip the item.
                changes.Add(new Exchange { Slot = i, FromStand = onStand, FromPlayer = fromPlayer, FromPlayerEquipped = fromPlayer != null && fromPlayer.m_equipped });
            }
            // An empty change list is reported as not handled.
            if (changes.Count == 0) return false;
            // Stackable or multi-count items on either side refuse the swap before anything is
            // changed; a null side passes IsSingleInstance.
            foreach (Exchange change in changes)
                if (!IsSingleInstance(change.FromStand) || !IsSingleInstance(change.FromPlayer))
                {
                    Notice(player, "Armor stand swap requires non-stackable equipment.");
                    return true;
                }
            // Each outgoing player item frees a slot and each incoming stand item needs one. For
            // example, 1 empty slot with 2 outgoing and 3 incoming passes, because 1 + 2 >= 3.
            int playerSlots = 0, standSlots = 0;
            foreach (Exchange change in changes) { if (change.FromPlayer != null) playerSlots++; if (change.FromStand != null) standSlots++; }
            if (inventory.GetEmptySlots() + playerSlots < standSlots)
            {
                Notice(player, "Not enough inventory space to swap the armor stand.");
                return true;
            }
            // Before anything is touched, ownership, range and access are re-validated, and each
            // slot must still hold the item captured earlier.
            if (!CanCommit(player, stand, view, zdo) || !AttachmentsUnchanged(stand, zdo, changes))
            {
                Notice(player, "Armor stand contents or ownership changed. Try again.");
                return true;
            }
            // From here on, every exit passes through the finally block, which clears _exchanging
            // and rolls back if committed is still false.
            _exchanging = true;
            // These lists record only the moves that actually took effect, so rollback undoes
            // exactly those and nothing else.
            List<ItemDrop.ItemData> removedFromPlayer = new List<ItemDrop.ItemData>(), acquiredFromStand = new List<ItemDrop.ItemData>();
            // storeStarted counts ZDO slot writes that have begun; rollback restores the original
            // stand item only for exchanges whose index is below it.
            bool committed = false; int storeStarted = 0;
            try
            {
                foreach (Exchange change in changes)
                {
                    if (change.FromPlayer == null) continue;
                    // The item is unequipped first so it leaves the equipment slots before it
                    // leaves the inventory.
                    player.UnequipItem(change.FromPlayer, false);
                    try
                    {
                        // A false result aborts through an exception. The finally clause still
                        // records the item as removed if it is no longer in the inventory.
                        if (!inventory.RemoveItem(change.FromPlayer)) throw new InvalidOperationException("Could not remove outgoing inventory item.");
                    }
                    finally { if (!inventory.ContainsItem(change.FromPlayer)) removedFromPlayer.Add(change.FromPlayer); }
                }
                foreach (Exchange change in changes)
                {
                    if (change.FromStand == null) continue;
                    try
                    {
                        // Stand items are added after player items are removed, so they can use
                        // the freed slots. acquiredFromStand only gets items that really landed in
                        // the inventory.
                        if (!inventory.AddItem(change.FromStand)) throw new InvalidOperationException("Could not receive item from armor stand.");
                    }
                    finally { if (inventory.ContainsItem(change.FromStand)) acquiredFromStand.Add(change.FromStand); }
                }
                // Second check after the inventory moves, because ownership, access or stand
                // contents may have changed in the meantime; any change throws into rollback.
                if (!CanCommit(player, stand, view, zdo) || !AttachmentsUnchanged(stand, zdo, changes))
                    throw new InvalidOperationException("Armor stand changed during inventory transfer.");
                foreach (Exchange change in changes)
                {
                    // Ownership is checked before each slot write. storeStarted is incremented
                    // before StoreAttachment, so a write that throws partway through is still
                    // rolled back.
                    if (!StillOwns(view, zdo)) throw new InvalidOperationException("Armor stand ownership changed.");
                    storeStarted++; StoreAttachment(zdo, change.Slot, change.FromPlayer);
                }
                // Once committed is true, later failures in the visual refresh, equipping or
                // notices no longer trigger rollback or count as cancelled.
                committed = true; _committed++;
                // A failed visual refresh is only logged, because the ZDO already holds the new
                // contents.
                try { stand.UpdateAttach(); } catch (Exception ex) { ModLog.WarningOnce("norlazo-armor-swap-visual", "Armor stand swap committed, but visual refresh failed: " + ex.Message); }
                Notice(player, entireOutfit ? "Armor stand: outfit swapped." : "Armor stand: equipment swapped.");
                // Incoming items are equipped one at a time; a failure leaves the item in the
                // inventory and is logged at debug level only.
                foreach (Exchange change in changes)
                {
                    if (change.FromStand == null) continue;
                    try { player.EquipItem(change.FromStand, false); }
                    catch (Exception ex) { ModLog.Debug("ArmorStand", "Item transferred but could not be equipped: " + ex.Message); }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Only failures before commit count as cancelled; either way the attempt is
                // reported as handled by returning true.
                if (!committed) _cancelled++;
                ModLog.WarningOnce("norlazo-armor-swap-failure", "Armor stand swap interrupted: " + ex.Message);
                Notice(player, committed ? "Armor stand swap committed; presentation failed." : "Armor stand swap interrupted; checking recovery.");
                return true;
            }
            finally
            {
                try
                {
                    if (!committed)
                    {
                        bool recovered = true;
                        // Rollback walks the exchanges in reverse order. Where a slot write had
                        // begun, it first restores the original stand item to the ZDO; if
                        // ownership was lost, that exchange is skipped and recovery is marked
                        // incomplete. It then undoes the inventory moves.
                        for (int i = changes.Count - 1; i >= 0; i--)
                        {
                            Exchange change = changes[i];
                            if (i < storeStarted)
                            {
                                try
                                {
                                    if (!StillOwns(view, zdo)) { recovered = false; continue; }
                                    StoreAttachment(zdo, change.Slot, change.FromStand);
                                }
                                catch (Exception) { recovered = false; continue; }
                            }
                            try
                            {
                                // Removes a received stand item, puts back a removed player item,
                                // and re-equips it if it was equipped before. Each step only runs
                                // when the earlier move is known to have happened.
                                if (change.FromStand != null && acquiredFromStand.Contains(change.FromStand) && inventory.ContainsItem(change.FromStand) && !inventory.RemoveItem(change.FromStand)) recovered = false;
                                if (change.FromPlayer != null && removedFromPlayer.Contains(change.FromPlayer) && !inventory.ContainsItem(change.FromPlayer) && !inventory.AddItem(change.FromPlayer)) recovered = false;
                                if (change.FromPlayer != null && change.FromPlayerEquipped && inventory.ContainsItem(change.FromPlayer)) player.EquipItem(change.FromPlayer, false);
                            }
                            catch (Exception) { recovered = false; }
                        }
                        // Visuals are refreshed only if the ZDO was written and this client still
                        // owns it.
                        if (storeStarted > 0 && StillOwns(view, zdo))
                        {
                            stand.UpdateAttach();
                        }
                        if (!recovered) ModLog.WarningOnce("norlazo-armor-swap-recovery", "Armor stand recovery was incomplete; check the stand and player inventory.");
                    }
                }
                catch (Exception ex)
                {
                    // Errors in recovery itself are logged, not rethrown, and the inner finally
                    // still clears _exchanging.
                    ModLog.WarningOnce("norlazo-armor-swap-recovery-error", "Armor stand recovery failed: " + ex.Message);
                }
                finally { _exchanging = false; }
            }
        }

        /// <summary>
        /// True for null, or for an item whose shared data has a max stack size of 1 and a stack
        /// count of 1. Missing shared data returns false and so blocks the swap.
        /// </summary>
        private static bool IsSingleInstance(ItemDrop.ItemData item)
        {
            return item == null || (item.m_shared != null && item.m_shared.m_maxStackSize == 1 && item.m_stack == 1);
        }

        /// <summary>
        /// Ownership also requires the view to still return the same ZDO instance captured at the
        /// start; a view pointing at another ZDO counts as lost.
        /// </summary>
        private static bool StillOwns(ZNetView view, ZDO zdo)
        {
            return view != null && view.IsValid() && view.IsOwner() && view.GetZDO() == zdo;
        }

        /// <summary>
        /// Same gate as the start of TryInteract (local player, alive, not teleporting, squared
        /// distance at most 25, area access) plus ownership. It is evaluated before and after the
        /// inventory moves.
        /// </summary>
        private static bool CanCommit(Player player, ArmorStand stand, ZNetView view, ZDO zdo)
        {
            return player != null && player == Player.m_localPlayer && !player.IsDead() && !player.IsTeleporting() && stand != null && StillOwns(view, zdo)
                && (player.transform.position - stand.transform.position).sqrMagnitude <= 25f
                && PrivateArea.CheckAccess(stand.transform.position, 0f, false, false);
        }

        /// <summary>
        /// Compares each exchange's captured stand item with a fresh read of its slot. Two nulls
        /// pass only if the raw attached hash is also 0, so an unresolvable item appearing in an
        /// empty slot fails.
        /// </summary>
        private static bool AttachmentsUnchanged(ArmorStand stand, ZDO zdo, List<Exchange> changes)
        {
            foreach (Exchange change in changes)
            {
                ItemDrop.ItemData expected = change.FromStand;
                ItemDrop.ItemData current = ReadAttachment(stand, zdo, change.Slot);
                if (expected == null || current == null)
                {
                    if (expected != current || (current == null && stand.GetAttachedItem(change.Slot) != 0)) return false;
                    continue;
                }
                // Fields are compared one by one because ReadAttachment builds a fresh clone on
                // each call, so the two objects are different instances.
                if (expected.m_dropPrefab != current.m_dropPrefab || expected.m_quality != current.m_quality
                    || expected.m_variant != current.m_variant || expected.m_stack != current.m_stack
                    || expected.m_durability != current.m_durability || expected.m_worldLevel != current.m_worldLevel
                    || expected.m_crafterID != current.m_crafterID || expected.m_crafterName != current.m_crafterName) return false;
                // Custom data must match exactly: same entry count, and every expected key present
                // with the same value. With equal counts, this also rules out extra keys.
                var expectedData = expected.m_customData; var currentData = current.m_customData;
                int expectedCount = expectedData != null ? expectedData.Count : 0;
                if (expectedCount != (currentData != null ? currentData.Count : 0)) return false;
                if (expectedCount == 0) continue;
                foreach (KeyValuePair<string, string> entry in expectedData)
                {
                    string currentValue;
                    if (!currentData.TryGetValue(entry.Key, out currentValue) || currentValue != entry.Value) return false;
                }
            }
            return true;
        }

        private static void AddHidden(List<ItemDrop.ItemData> equipped, Inventory inventory, ItemDrop.ItemData hidden)
        {
            if (hidden != null && inventory.ContainsItem(hidden) && !equipped.Contains(hidden)) equipped.Add(hidden);
        }

        /// <summary>
        /// True when an unused equipped item that is a one-handed weapon, bow, shield or two-handed
        /// weapon appears in the slot's supported types. Other item types are not checked here.
        /// </summary>
        private static bool CanTakeWielded(ArmorStand.ArmorStandSlot slot, List<ItemDrop.ItemData> equipped, HashSet<ItemDrop.ItemData> used)
        {
            for (int i = 0; i < equipped.Count; i++)
            {
                ItemDrop.ItemData item = equipped[i];
                if (item == null || used.Contains(item) || item.m_shared == null) continue;
                if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.OneHandedWeapon && item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Bow && item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield && item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.TwoHandedWeapon) continue;
                if (slot.m_supportedTypes != null && slot.m_supportedTypes.Contains(item.m_shared.m_itemType)) return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a detached item from the slot's prefab hash: clones the prefab's item data, sets
        /// the drop prefab and the ZDO variant, then loads per-slot data. Returns null for hash 0
        /// or for a hash without a usable ItemDrop prefab.
        /// </summary>
        private static ItemDrop.ItemData ReadAttachment(ArmorStand stand, ZDO zdo, int index)
        {
            int hash = stand.GetAttachedItem(index);
            if (hash == 0) return null;
            GameObject go = ObjectDB.instance.GetItemPrefab(hash);
            ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
            if (drop == null || drop.m_itemData == null) return null;
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_dropPrefab = go;
            item.m_variant = zdo.GetInt(ArmorStand.s_variantKeyHashes[index], 0);
            ItemDrop.LoadFromZDO(item, zdo, index);
            return item;
        }

        /// <summary>
        /// Inverse of ReadAttachment. A null or prefab-less item sets the item and variant keys to
        /// 0; otherwise it stores the prefab name's stable hash, the variant and the per-slot item
        /// data.
        /// </summary>
        private static void StoreAttachment(ZDO zdo, int slot, ItemDrop.ItemData item)
        {
            if (item == null || item.m_dropPrefab == null)
            {
                zdo.Set(ArmorStand.s_itemKeyHashes[slot], 0);
                zdo.Set(ArmorStand.s_variantKeyHashes[slot], 0);
                return;
            }
            zdo.Set(ArmorStand.s_itemKeyHashes[slot], item.m_dropPrefab.name.GetStableHashCode());
            zdo.Set(ArmorStand.s_variantKeyHashes[slot], item.m_variant);
            ItemDrop.SaveToZDO(item, zdo, slot);
        }

        private static void Notice(Player player, string text)
        {
            if (player != null) player.Message(MessageHud.MessageType.Center, text);
        }

        /// <summary>
        /// One planned slot change: FromStand goes to the player and FromPlayer goes onto Slot.
        /// TryInteract only builds one when at least one side is set.
        /// </summary>
        private sealed class Exchange
        {
            internal int Slot;
            internal ItemDrop.ItemData FromStand;
            internal ItemDrop.ItemData FromPlayer;
            internal bool FromPlayerEquipped;
        }
    }
}
