/*
 * Holds crafted items that do not fit the local player's inventory in a queue, drops them on the
 * ground in front of that player later, and stores the queue in the player's m_customData so it
 * survives saves. Callers open scopes with BeginCraft or BeginCapacityScope and close them with
 * EndCraftAndFlush or EndCapacityScope. While those depth counters are above zero, inventory hooks
 * use ShouldBypassCapacity, CaptureFailedAdd and TryDeliverCraftOutput to send overflow into
 * Pending. _deliveryDepth is raised around this class's own AddItem and DropItem calls so those
 * calls are not redirected again. The queue belongs to one player ID at a time, and TickPending
 * retries drops at most once per second.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Crafting
{
    internal static class CraftingOverflowDeliveryService
    {
        /// <summary>
        /// Items waiting to be dropped, in order; FlushPending always takes index 0 first.
        /// </summary>
        private static readonly List<ItemDrop.ItemData> Pending = new List<ItemDrop.ItemData>();
        /// <summary>
        /// BeginCraft raises this as well as _craftScopeDepth, so every open craft scope also
        /// counts as a capacity scope.
        /// </summary>
        private static int _capacityScopeDepth;
        private static int _craftScopeDepth;
        /// <summary>
        /// Counts refinement clicks inside capacity scopes; only ShouldBypassRefinementSpace reads
        /// it.
        /// </summary>
        private static int _refinementClickDepth;
        /// <summary>
        /// Above zero while this class itself adds or drops items, so hooks that check it let those
        /// inner calls run normally.
        /// </summary>
        private static int _deliveryDepth;
        /// <summary>
        /// Player of the open scope; it is cleared once both the craft and capacity depths reach
        /// zero.
        /// </summary>
        private static Player _player;
        /// <summary>
        /// Caches each method's parameter list so reflection runs once per method; only Reset
        /// clears it.
        /// </summary>
        private static readonly Dictionary<MethodBase, ParameterInfo[]> CraftOutputParameters = new Dictionary<MethodBase, ParameterInfo[]>();
        private const string PendingSaveKey = "NORLAZO.CraftingOverflow.v1";
        /// <summary>
        /// The object reference and the ID are kept separately, so a different Player object with
        /// the same ID can take over the queue without a restore.
        /// </summary>
        private static Player _pendingOwner;
        private static long _pendingOwnerId;
        /// <summary>
        /// Set when a saved payload could not be restored; queueing is then refused and
        /// PersistPending leaves the saved string untouched.
        /// </summary>
        private static bool _restoreBlocked;
        /// <summary>
        /// Time.unscaledTime value before which TickPending will not try again.
        /// </summary>
        private static float _nextDeliveryAttempt;
        /// <summary>
        /// Decides whether the queue may be used for this player, binding or switching ownership as
        /// needed; it returns false for anyone but the local player.
        /// </summary>
        private static bool EnsureQueueOwner(Player player)
        {
            if (player == null || player != Player.m_localPlayer) return false;
            if (ReferenceEquals(_pendingOwner, player)) return !_restoreBlocked;
            long playerId = player.GetPlayerID();
            // An ID of zero is refused, so ownership is never bound to it.
            if (playerId == 0L) return false;
            // First owner: adopt the player and load any queue saved in their custom data.
            if (ReferenceEquals(_pendingOwner, null))
            {
                _pendingOwner = player;
                _pendingOwnerId = playerId;
                _nextDeliveryAttempt = 0f;
                if (player.m_customData != null && player.m_customData.TryGetValue(PendingSaveKey, out string payload))
                    _restoreBlocked = !RestorePending(payload);
                return !_restoreBlocked;
            }
            // A new object with the owner's ID takes over and immediately receives the in-memory
            // queue.
            if (_pendingOwnerId == playerId && !_restoreBlocked)
            {
                _pendingOwner = player;
                PersistPending(player);
                return true;
            }
            // Switching to another player saves the old owner's queue first; if that fails, the
            // queue stays in memory and the new player is refused.
            if (!PersistPending(_pendingOwner)) return false;
            ClearQueueOwner();
            _pendingOwner = player;
            _pendingOwnerId = playerId;
            _nextDeliveryAttempt = 0f;
            if (player.m_customData != null && player.m_customData.TryGetValue(PendingSaveKey, out string replacementPayload))
                _restoreBlocked = !RestorePending(replacementPayload);
            return !_restoreBlocked;
        }
        /// <summary>
        /// Appends the saved items to Pending only after every entry has parsed and loaded, so one
        /// bad entry adds nothing. It returns false if ObjectDB is not ready, which also blocks the
        /// queue.
        /// </summary>
        private static bool RestorePending(string payload)
        {
            try
            {
                if (string.IsNullOrEmpty(payload)) return true;
                if (ObjectDB.instance == null) return false;
                string[] entries = payload.Split(';');
                // A bare "1" is rejected because PersistPending removes the key instead of writing
                // an empty list.
                if (entries.Length < 2 || entries[0] != "1") throw new FormatException("Unknown overflow save format.");
                var items = new List<ItemDrop.ItemData>(entries.Length - 1);
                for (int i = 1; i < entries.Length; i++)
                {
                    int separator = entries[i].IndexOf(':');
                    // NumberStyles.None accepts plain digits only, with no sign or spaces.
                    if (!(separator > 0 && int.TryParse(entries[i].Substring(0, separator), NumberStyles.None, CultureInfo.InvariantCulture, out int stack) && stack > 0))
                        throw new FormatException("Invalid overflow stack.");
                    // Each entry is an Inventory save of one item, so it is loaded through a 1x1
                    // inventory.
                    var probe = new Inventory("NORLAZO overflow recovery", null, 1, 1);
                    probe.Load(new ZPackage(entries[i].Substring(separator + 1)));
                    List<ItemDrop.ItemData> loaded = probe.GetAllItems();
                    // The loaded stack must equal the count written before the colon, and the
                    // prefab must resolve.
                    if (!(loaded.Count == 1 && loaded[0] != null && loaded[0].m_dropPrefab != null && loaded[0].m_stack == stack))
                        throw new InvalidOperationException("Overflow item is unavailable or has changed.");
                    items.Add(loaded[0]);
                }
                Pending.AddRange(items);
                return true;
            }
            catch (Exception e)
            {
                // Nothing is removed from m_customData here, so the saved string remains for a
                // later attempt.
                ModLog.WarningOnce("norlazo-overflow-restore", "[Crafting] Pending outputs could not be restored; saved data retained: " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Writes the queue as "1;stack:base64;..." under PendingSaveKey, or removes the key when
        /// the queue is empty. While restore is blocked, it returns true without writing, which
        /// keeps the unrestored data.
        /// </summary>
        private static bool PersistPending(Player player)
        {
            if (player == null || !ReferenceEquals(player, _pendingOwner)) return false;
            if (_restoreBlocked) return true;
            try
            {
                if (Pending.Count == 0)
                {
                    if (player.m_customData != null) player.m_customData.Remove(PendingSaveKey);
                    return true;
                }
                var payload = new System.Text.StringBuilder("1");
                var probe = new Inventory("NORLAZO overflow save", null, 1, 1);
                // Each pass puts one clone into probeItems before saving, so each entry holds
                // exactly one item.
                List<ItemDrop.ItemData> probeItems = probe.GetAllItems();
                for (int i = 0; i < Pending.Count; i++)
                {
                    ItemDrop.ItemData source = Pending[i];
                    if (!(source != null && source.m_dropPrefab != null && source.m_stack > 0))
                        throw new InvalidOperationException("Invalid pending craft output.");
                    // The clone is placed at 0,0 and unequipped so it fits the 1x1 probe; the
                    // queued item itself is not changed.
                    ItemDrop.ItemData item = source.Clone();
                    item.m_gridPos = new Vector2i(0, 0);
                    item.m_equipped = false;
                    probeItems.Clear();
                    probeItems.Add(item);
                    var package = new ZPackage();
                    probe.Save(package);
                    // The stack is written in front of the package so RestorePending can check it.
                    payload.Append(';').Append(source.m_stack.ToString(CultureInfo.InvariantCulture))
                        .Append(':').Append(package.GetBase64());
                }
                if (player.m_customData == null) player.m_customData = new Dictionary<string, string>();
                player.m_customData[PendingSaveKey] = payload.ToString();
                return true;
            }
            catch (Exception e) { ModLog.WarningOnce("norlazo-overflow-save", "[Crafting] Pending output serialization failed: " + e.Message); return false; }
        }
        /// <summary>
        /// Discards the queue without saving it; callers persist it first.
        /// </summary>
        private static void ClearQueueOwner()
        {
            Pending.Clear();
            _pendingOwner = null;
            _pendingOwnerId = 0L;
            _restoreBlocked = false;
            _nextDeliveryAttempt = 0f;
        }
        internal static void BeforePlayerSave(Player player)
        {
            if (player != null && ReferenceEquals(player, _pendingOwner)) PersistPending(player);
        }
        internal static void AfterPlayerSpawned(Player player)
        {
            if (player != null && player == Player.m_localPlayer) EnsureQueueOwner(player);
        }
        /// <summary>
        /// Does nothing while any scope or delivery is open. When a retry changes the count, for
        /// example three items with two dropped before a spawn fails, it persists the remaining
        /// one.
        /// </summary>
        internal static void TickPending(Player player)
        {
            if (Pending.Count == 0 || _craftScopeDepth != 0 || _capacityScopeDepth != 0 || _deliveryDepth != 0
                || !ReferenceEquals(player, _pendingOwner) || Time.unscaledTime < _nextDeliveryAttempt) return;
            _nextDeliveryAttempt = Time.unscaledTime + 1.0f;
            int before = Pending.Count;
            FlushPending(player);
            if (before != Pending.Count) PersistPending(player);
        }
        /// <summary>
        /// Returns false without changing any counter, so only a true result should be paired with
        /// one EndCapacityScope that uses the same refinementClick value.
        /// </summary>
        internal static bool BeginCapacityScope(Player player, bool refinementClick = false)
        {
            if (EpicLootCompatibilityService.IsLoaded || player == null || player != Player.m_localPlayer
                || !EnsureQueueOwner(player)) return false;
            _capacityScopeDepth++;
            if (refinementClick) _refinementClickDepth++;
            _player = player;
            return true;
        }

        internal static void EndCapacityScope(bool refinementClick = false)
        {
            if (refinementClick && _refinementClickDepth > 0) _refinementClickDepth--;
            if (_capacityScopeDepth > 0) _capacityScopeDepth--;
            // _player survives while a craft scope is still open.
            if (_capacityScopeDepth == 0 && _craftScopeDepth == 0) _player = null;
        }

        /// <summary>
        /// The outermost craft first drops earlier leftovers, so old overflow reaches the ground
        /// before new overflow is queued.
        /// </summary>
        internal static bool BeginCraft(Player player)
        {
            if (EpicLootCompatibilityService.IsLoaded || player == null || player != Player.m_localPlayer
                || !EnsureQueueOwner(player)) return false;
            if (_craftScopeDepth == 0)
            {
                int before = Pending.Count;
                FlushPending(player);
                if (before != Pending.Count) PersistPending(player);
            }
            _craftScopeDepth++;
            _capacityScopeDepth++;
            _player = player;
            return true;
        }

        /// <summary>
        /// Only the outermost end flushes; the finally block saves the queue even if the flush
        /// throws, and keeps _player while a capacity scope remains.
        /// </summary>
        internal static void EndCraftAndFlush()
        {
            if (_craftScopeDepth <= 0) return;
            _craftScopeDepth--;
            if (_capacityScopeDepth > 0) _capacityScopeDepth--;
            if (_craftScopeDepth != 0) return;
            try { FlushPending(_player); }
            finally { if (ReferenceEquals(_player, _pendingOwner)) PersistPending(_player); if (_capacityScopeDepth == 0) _player = null; }
        }

        /// <summary>
        /// Drops queued items one by one at a point ahead of the player, shifting 0.12 units along
        /// world X for each item. It stops at the first failed spawn and leaves that item at the
        /// head for the next try.
        /// </summary>
        private static void FlushPending(Player player)
        {
            if (Pending.Count == 0 || _deliveryDepth != 0) return;
            if (!ReferenceEquals(player, _pendingOwner) || player == null || player != Player.m_localPlayer
                || player.IsDead() || player.IsTeleporting() || ZNet.instance == null || ZNetScene.instance == null) return;

            Vector3 pos = DropPosition(player);
            while (Pending.Count > 0)
            {
                ItemDrop.ItemData item = Pending[0];
                if (item != null && item.m_stack > 0)
                {
                    // Raised so the drop is not captured by this class's own hooks.
                    _deliveryDepth++;
                    try
                    {
                        if (ItemDrop.DropItem(item, item.m_stack, pos, Quaternion.identity) == null)
                        {
                            ModLog.WarningOnce("cooking-overflow-spawn-null", "[Cooking] Could not spawn queued craft output; keeping it pending for the next craft.");
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        ModLog.WarningOnce("cooking-overflow-spawn-exception", "[Cooking] Failed to spawn queued craft output: " + e.Message);
                        return;
                    }
                    finally { _deliveryDepth--; }
                }
                // Reached after a successful drop, or for a null or empty entry, which is
                // discarded without dropping.
                Pending.RemoveAt(0);
                pos += Vector3.right * 0.12f;
            }
        }

        /// <summary>
        /// Adds the item with _deliveryDepth raised, so capacity bypass and capture stay off for
        /// this add.
        /// </summary>
        internal static bool TryInsertBonus(Inventory inventory, ItemDrop.ItemData item)
        {
            if (inventory == null || item == null || item.m_stack <= 0) return false;
            _deliveryDepth++;
            try { return inventory.AddItem(item); }
            finally { _deliveryDepth--; }
        }

        /// <summary>
        /// True only inside a scope, for the scope player's inventory, and never during this
        /// class's own deliveries.
        /// </summary>
        internal static bool ShouldBypassCapacity(Inventory inventory)
        {
            return _capacityScopeDepth > 0 && _deliveryDepth == 0 && !EpicLootCompatibilityService.IsLoaded
                && IsLocalInventory(inventory);
        }

        /// <summary>
        /// Applies only to upgrade-tab refinement: an upgrade item must be selected and the current
        /// station must pass UpgradeStationCraftingService.IsUpgradeStation.
        /// </summary>
        internal static bool ShouldBypassRefinementSpace(Inventory inventory)
        {
            if (_refinementClickDepth <= 0 || _deliveryDepth != 0 || EpicLootCompatibilityService.IsLoaded
                || !IsLocalInventory(inventory)) return false;
            InventoryGui gui = InventoryGui.instance;
            if (gui == null || gui.InCraftTab() || gui.m_craftUpgradeItem == null) return false;
            Player player = _player;
            CraftingStation station = player ? player.GetCurrentCraftingStation() : null;
            return station != null && station.m_upgrader && UpgradeStationCraftingService.IsUpgradeStation(station);
        }

        /// <summary>
        /// A true result means the item was queued, so the caller can treat the failed add as
        /// handled.
        /// </summary>
        internal static bool CaptureFailedAdd(Inventory inventory, ItemDrop.ItemData item)
        {
            if (_craftScopeDepth <= 0 || _deliveryDepth > 0 || EpicLootCompatibilityService.IsLoaded
                || !IsLocalInventory(inventory)) return false;
            if (item == null || item.m_stack <= 0) return false;
            return QueueRemainder(inventory, item);
        }

        /// <summary>
        /// An item already in the inventory is not queued, so it is never both held and dropped;
        /// the same reference is never queued twice.
        /// </summary>
        private static bool QueueRemainder(Inventory inventory, ItemDrop.ItemData item)
        {
            if (_restoreBlocked || !ReferenceEquals(_player, _pendingOwner) || _player == null || item == null || item.m_stack <= 0
                || inventory == null || inventory.ContainsItem(item)) return false;
            if (!Pending.Contains(item)) Pending.Add(item);
            return true;
        }

        /// <summary>
        /// Rebuilds the crafted item from args by parameter name rather than position and splits it
        /// into stacks of at most the prefab's max size. Each chunk is added, and any chunk that
        /// does not fit is queued. For example, stack 25 with max 10 gives chunks of 10, 10 and 5.
        /// It returns true once the prefab resolves, with result set to the last chunk.
        /// </summary>
        internal static bool TryDeliverCraftOutput(Inventory inventory, MethodBase method, object[] args, out ItemDrop.ItemData result)
        {
            result = null;
            if (_craftScopeDepth <= 0 || _deliveryDepth > 0 || EpicLootCompatibilityService.IsLoaded
                || !IsLocalInventory(inventory) || method == null || args == null) return false;
            ParameterInfo[] parameters;
            if (!CraftOutputParameters.TryGetValue(method, out parameters))
            {
                parameters = method.GetParameters();
                CraftOutputParameters[method] = parameters;
            }
            string name = null;
            int stack = 1;
            int quality = 1;
            int variant = 0;
            long crafterId = 0L;
            string crafterName = string.Empty;
            Vector2i position = new Vector2i(-1, -1);
            bool cheated = false;
            bool pickedUp = false;
            // Parameters with an unknown name or type leave the defaults above.
            for (int i = 0; i < parameters.Length && i < args.Length; i++)
            {
                string arg = parameters[i].Name ?? string.Empty;
                object value = args[i];
                if (arg == "name" && value is string) name = (string)value;
                else if ((arg == "stack" || arg == "amount") && value is int) stack = (int)value;
                else if (arg == "quality" && value is int) quality = (int)value;
                else if (arg == "variant" && value is int) variant = (int)value;
                else if ((arg == "crafterID" || arg == "crafterId") && value is long) crafterId = (long)value;
                else if (arg == "crafterName" && value is string) crafterName = (string)value;
                else if (arg == "position" && value is Vector2i) position = (Vector2i)value;
                else if (arg == "cheated" && value is bool) cheated = (bool)value;
                else if (arg == "pickedUp" && value is bool) pickedUp = (bool)value;
            }

            if (string.IsNullOrEmpty(name) || stack <= 0 || ObjectDB.instance == null) return false;
            GameObject prefab = ObjectDB.instance.GetItemPrefab(name);
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null) return false;
            // Clamped to at least 1 so a zero max cannot stall the split loop.
            int maxStack = Mathf.Max(1, drop.m_itemData.m_shared.m_maxStackSize);

            int remaining = stack;
            while (remaining > 0)
            {
                ItemDrop.ItemData item = drop.m_itemData.Clone();
                item.m_dropPrefab = prefab;
                item.m_stack = Mathf.Min(remaining, maxStack);
                remaining -= item.m_stack;
                item.m_quality = quality;
                item.m_variant = variant;
                item.m_crafterID = crafterId;
                item.m_crafterName = crafterName;
                item.m_worldLevel = (byte)Game.m_worldLevel;
                item.m_pickedUp = pickedUp;
                item.m_cheated = cheated;
                // Each chunk starts at full durability for its quality.
                item.m_durability = item.GetMaxDurability();
                _deliveryDepth++;
                bool handled;
                try
                {
                    // The requested slot is used only when it lies inside the grid; otherwise
                    // AddItem picks the slot.
                    handled = position.x >= 0 && position.y >= 0 && position.x < inventory.GetWidth()
                              && position.y < inventory.GetHeight()
                        ? inventory.AddItem(item, position)
                        : inventory.AddItem(item);
                }
                finally { _deliveryDepth--; }
                if (!handled && item.m_stack > 0) QueueRemainder(inventory, item);
                result = item;
            }
            return true;
        }

        /// <summary>
        /// Returns the live list, so callers see later changes; another player gets an empty array.
        /// </summary>
        internal static IReadOnlyList<ItemDrop.ItemData> GetPendingItems()
        {
            IReadOnlyList<ItemDrop.ItemData> items;
            if (_pendingOwner != Player.m_localPlayer)
            {
                items = EmptyPending;
            }
            else
            {
                items = Pending;
            }

            return items;
        }

        private static readonly ItemDrop.ItemData[] EmptyPending = new ItemDrop.ItemData[0];

        /// <summary>
        /// Removes part of one queued stack, for example 2 from 5 leaves 3, and removes the entry
        /// at zero. Amounts larger than the stack are refused, and nothing is persisted here.
        /// </summary>
        internal static bool RemovePending(ItemDrop.ItemData item, int amount)
        {
            if (_pendingOwner != Player.m_localPlayer || item == null || amount <= 0 || !Pending.Contains(item) || amount > item.m_stack) return false;
            item.m_stack -= amount;
            if (item.m_stack == 0) Pending.Remove(item);
            return true;
        }

        /// <summary>
        /// Sums the stacks whose prefab ID matches, skipping items in previous; a negative stack
        /// counts as zero.
        /// </summary>
        internal static int CountPending(string prefabId, HashSet<ItemDrop.ItemData> previous = null)
        {
            if (_pendingOwner != Player.m_localPlayer || string.IsNullOrEmpty(prefabId)) return 0;
            int total = 0;
            for (int i = 0; i < Pending.Count; i++)
            {
                ItemDrop.ItemData item = Pending[i];
                if (item != null && (previous == null || !previous.Contains(item)) && item.m_dropPrefab != null && string.Equals(GetPrefabId(item.m_dropPrefab), prefabId, StringComparison.Ordinal))
                {
                    total += Mathf.Max(0, item.m_stack);
                }
            }
            return total;
        }

        /// <summary>
        /// Turns one unit of the first matching entry into the replacement prefab, copying quality
        /// and variant. A stack of 3 becomes 2 with the new single item inserted just before it; a
        /// stack of 1 is replaced in place.
        /// </summary>
        internal static bool ReplaceOnePending(string basePrefabId, GameObject replacementPrefab, HashSet<ItemDrop.ItemData> previous = null)
        {
            if (_pendingOwner != Player.m_localPlayer || string.IsNullOrEmpty(basePrefabId) || replacementPrefab == null) return false;
            ItemDrop replacementDrop = replacementPrefab.GetComponent<ItemDrop>();
            if (replacementDrop == null || replacementDrop.m_itemData == null) return false;
            for (int i = 0; i < Pending.Count; i++)
            {
                ItemDrop.ItemData item = Pending[i];
                if (item == null || item.m_stack <= 0 || item.m_dropPrefab == null || (previous != null && previous.Contains(item)))
                    continue;
                string itemPrefab = GetPrefabId(item.m_dropPrefab);
                if (!string.Equals(itemPrefab, basePrefabId, StringComparison.Ordinal)) continue;

                ItemDrop.ItemData one = replacementDrop.m_itemData.Clone();
                one.m_dropPrefab = replacementPrefab;
                one.m_stack = 1;
                one.m_quality = item.m_quality;
                one.m_variant = item.m_variant;
                if (item.m_stack == 1)
                {
                    Pending[i] = one;
                }
                else
                {
                    item.m_stack--;
                    Pending.Insert(i, one);
                }
                return true;
            }
            return false;
        }

        internal static void Reset()
        {
            CraftOutputParameters.Clear();
            ResetSession();
        }

        /// <summary>
        /// If the queue cannot be saved, the owner and queue stay in memory; the scope counters are
        /// always reset.
        /// </summary>
        internal static void ResetSession()
        {
            if (_pendingOwner == null || PersistPending(_pendingOwner)) ClearQueueOwner();
            _capacityScopeDepth = 0;
            _craftScopeDepth = 0;
            _refinementClickDepth = 0;
            _deliveryDepth = 0;
            _player = null;
        }

        /// <summary>
        /// Compares by reference against the scope player's inventory, or the local player's when
        /// no scope player is set.
        /// </summary>
        private static bool IsLocalInventory(Inventory inventory)
        {
            Player player = _player ? _player : Player.m_localPlayer;
            return player != null && inventory != null && player.GetInventory() == inventory;
        }

        /// <summary>
        /// Falls back to the object's own name when Utils.GetPrefabName gives an empty result.
        /// </summary>
        private static string GetPrefabId(GameObject prefab)
        {
            if (prefab == null) return string.Empty;
            string name = Utils.GetPrefabName(prefab);
            return string.IsNullOrEmpty(name) ? prefab.name : name;
        }

        private static Vector3 DropPosition(Player player)
        {
            if (player == null) return Vector3.zero;
            // 0.85 units ahead of the player and 0.35 units up.
            return player.transform.position + player.transform.forward * 0.85f + Vector3.up * 0.35f;
        }
    }
}
