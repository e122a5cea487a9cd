/*
 * Adds a one-use Hearthstone item built from the Stone prefab, sells it through the BogWitch
 * trader, and teleports the local player to their custom spawn point or start location when it is
 * consumed. RegisterObjectDb builds the prefab once and adds it to each ObjectDB it is given,
 * RegisterScene hands it to scene registration, and ReconcileOffer keeps at most one matching
 * trade entry in step with the config. The Harmony prefix on Player.ConsumeItem sends Hearthstones
 * to TryConsume, which removes one only after TeleportTo accepts the move. An exception in
 * building or consuming sets a session fault flag that turns the feature off until ResetSession.
 */
using System;
using System.Reflection;
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife {
    internal static class HearthstoneService {
        internal const string Id = "Hearthstone_bal";
        internal static ConfigEntry<bool> Enable = null!;
        internal static ConfigEntry<int> Price = null!;
        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the Hearthstone gets its own SharedData object
        /// and the name, type and stack overrides below do not change the Stone's shared data.
        /// </summary>
        private static readonly MethodInfo? MemberClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// Built once and reused on later ObjectDB loads; while it is null, the next
        /// RegisterObjectDb call rebuilds it.
        /// </summary>
        private static GameObject? _prefab;
        /// <summary>
        /// Set by Fault and cleared only by ResetSession; while set, registration, the trader offer
        /// and consumption all stop.
        /// </summary>
        private static bool _faulted;
        /// <summary>
        /// Blocks a nested TryConsume while a teleport attempt is running; it is cleared in a
        /// finally block.
        /// </summary>
        private static bool _busy;

        internal static void Initialize(Launch plugin) {
            string section = "27 - Quality of Life - Hearthstone";
            Enable = ConfigurationManagerIntegration.Bind(plugin.Config, section, "Enable Hearthstone", true, "One-use return to the current character's assigned bed or starting location; native teleport restrictions apply. Unknown custom-data payloads are rejected.", 20);
            // Price is read from the config on every reconcile, so a synced change shows up at the
            // next trader refresh; the range keeps it between 1 and 100000.
            Price = ConfigurationManagerIntegration.Bind(plugin.Config, section, "Bog Witch Price", 500, "Provisional coin price per Hearthstone; server configurable.", 19, false, new AcceptableValueRange<int>(1, 100000));
            // Both entries are added to server sync, so the server's values apply to clients.
            ServerSyncBridge.AddConfigEntry(Enable);
            ServerSyncBridge.AddConfigEntry(Price);
        }

        internal static void RegisterObjectDb(ObjectDB? db) {
            if (db == null || _faulted) return;
            try {
                if (_prefab == null) {
                    // Runs only before our prefab exists: an existing item with this ID belongs to
                    // something else, so the build stops rather than shadowing it.
                    if (db.GetItemPrefab(Id) != null) throw new InvalidOperationException("Hearthstone prefab ID collision");
                    GameObject? source = db.GetItemPrefab("Stone");
                    ItemDrop? sourceItem = source != null ? source.GetComponent<ItemDrop>() : null;
                    if (sourceItem == null || sourceItem.m_itemData == null || sourceItem.m_itemData.m_shared == null || MemberClone == null) throw new InvalidOperationException("Stone visual chassis unavailable");
                    GameObject prefab = PrefabCloneService.Clone(source!, Id, true, true);
                    if (prefab == null) throw new InvalidOperationException("Could not create Hearthstone");
                    try {
                        ItemDrop item = prefab.GetComponent<ItemDrop>();
                        if (item == null || prefab.GetComponent<ZNetView>() == null) throw new InvalidOperationException("Invalid item chassis");
                        item.m_itemData = sourceItem!.m_itemData.Clone();
                        item.m_itemData.m_shared = (ItemDrop.ItemData.SharedData)MemberClone.Invoke(sourceItem.m_itemData.m_shared, null)!;
                        // IsHearthstone identifies the item by its drop prefab's name, so this
                        // link is what makes stacks and dropped items recognised.
                        item.m_itemData.m_dropPrefab = prefab;
                        // A new trade or drop starts as a single item.
                        item.m_itemData.m_stack = 1;
                        ItemDrop.ItemData.SharedData shared = item.m_itemData.m_shared;
                        shared.m_name = "Hearthstone";
                        shared.m_description = "Returns you to your assigned spawn point. Consumed only when travel is accepted.";
                        shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
                        shared.m_maxStackSize = 10;
                        shared.m_maxQuality = 1;
                        shared.m_weight = 0.2f;
                        shared.m_value = 0;
                        shared.m_teleportable = true;
                        shared.m_consumeStatusEffect = null;
                        _prefab = prefab;
                    } catch { UnityEngine.Object.Destroy(prefab); throw; }
                }
                // Runs on every call, including after the first build, so each new ObjectDB
                // instance also gets the item.
                Launch.databaseAddMethods.AddItems(db!, [_prefab]);
                // Checks that the lookup returns this exact instance; if another entry won, the
                // feature faults instead of selling an item it cannot match.
                if (db!.GetItemPrefab(Id) != _prefab) throw new InvalidOperationException("Hearthstone ObjectDB registration not accepted");
            } catch (Exception ex) { Fault(ex); }
        }

        internal static void RegisterScene(PrefabRegistrationService.Session registration) {
            // Skipped when the prefab was never built, so a faulted build registers nothing.
            if (_prefab != null) registration.RegisterRange([_prefab], "NORLAZO.Hearthstone");
        }

        internal static void ResetSession() { _busy = false; _faulted = false; }

        private static void Fault(Exception ex) {
            _faulted = true;
            ModLog.WarningOnce("norlazo-hearthstone-fault", "Hearthstone disabled for this session: " + ex.GetBaseException().Message);
        }

        /// <summary>
        /// Matches any item whose drop prefab carries the Hearthstone ID as its name.
        /// </summary>
        internal static bool IsHearthstone(ItemDrop.ItemData? item) => item != null && item.m_dropPrefab != null && item.m_dropPrefab.name == Id;

        internal static void ReconcileOffer(Trader trader) {
            if (trader == null || Utils.GetPrefabName(trader.gameObject) != "BogWitch" || trader.m_items == null) return;
            ItemDrop? item = _prefab != null ? _prefab.GetComponent<ItemDrop>() : null;
            // The offer also requires that the scene lookup returns this same prefab, so the
            // trader never sells an item the scene cannot spawn.
            bool offerValid = !_faulted && Enable != null && Enable.Value && item != null
                && Price != null
                && ZNetScene.instance != null && ZNetScene.instance.GetPrefab(Id) == _prefab;
            Trader.TradeItem? entry = null;
            // Walks backwards so RemoveAt does not shift unvisited entries. When the offer is
            // valid, the last matching entry in the list is kept and the rest are removed; for
            // matches at indices 2, 5 and 7, index 7 stays. When it is not valid, every match is
            // removed.
            for (int i = trader.m_items.Count - 1; i >= 0; --i) {
                Trader.TradeItem existing = trader.m_items[i];
                if (existing != null && existing.m_prefab == item && item != null) {
                    if (offerValid && entry == null) entry = existing;
                    else trader.m_items.RemoveAt(i);
                }
            }
            if (!offerValid) return;
            if (entry != null) entry.m_price = Price.Value;
            else {
                // The global-key requirement is empty, so the entry is offered without progression
                // gating.
                Trader.TradeItem trade = new() { m_prefab = item, m_stack = 1, m_price = Price.Value, m_requiredGlobalKey = string.Empty };
                TraderCompat.PrepareTradeItem(trade, item);
                trader.m_items.Add(trade);
            }
        }

        private static bool TrySpawnPoint(out Vector3 target) {
            target = Vector3.zero;
            if (Game.instance == null) return false;
            // The profile and its spawn methods are found by reflection, and their return types
            // are checked before the results are cast.
            MethodInfo? profileMethod = AccessTools.Method(typeof(Game), nameof(Game.GetPlayerProfile), Type.EmptyTypes);
            object? profile = profileMethod != null ? profileMethod.Invoke(Game.instance, null) : null;
            if (profile == null) return false;
            MethodInfo? hasSpawn = AccessTools.Method(profile.GetType(), "HaveCustomSpawnPoint", Type.EmptyTypes);
            MethodInfo? getSpawn = AccessTools.Method(profile.GetType(), "GetCustomSpawnPoint", Type.EmptyTypes);
            if (hasSpawn == null || getSpawn == null || hasSpawn.ReturnType != typeof(bool) || getSpawn.ReturnType != typeof(Vector3)) return false;
            if ((bool)hasSpawn.Invoke(profile, null)!) target = (Vector3)getSpawn.Invoke(profile, null)!;
            else {
                // Without a custom spawn, the start location's map icon is used and raised 2
                // units, so that position is the target.
                FieldInfo? startField = AccessTools.Field(typeof(Game), "m_StartLocation");
                string? location = startField != null ? startField.GetValue(Game.instance) as string : null;
                if (ZoneSystem.instance == null || string.IsNullOrEmpty(location) || !ZoneSystem.instance.GetLocationIcon(location!, out target)) return false;
                target += Vector3.up * 2f;
            }
            // Rejects NaN or infinite coordinates so TeleportTo never receives an unusable
            // position.
            return !float.IsNaN(target.x) && !float.IsNaN(target.y) && !float.IsNaN(target.z)
                && !float.IsInfinity(target.x) && !float.IsInfinity(target.y) && !float.IsInfinity(target.z);
        }

        internal static bool TryConsume(Player? player, Inventory? inventory, ItemDrop.ItemData item) {
            // Only the local, living player who is not already teleporting can consume, and only
            // from their own inventory while it still holds the item.
            if (_faulted || _busy || Enable == null || !Enable.Value || player == null || player != Player.m_localPlayer || player.IsDead() || player.IsTeleporting() || inventory == null || inventory != player.GetInventory() || !inventory.ContainsItem(item) || item.m_stack < 1) return false;
            _busy = true;
            try {
                if (!player.IsTeleportable()) { player.Message(MessageHud.MessageType.Center, "You cannot teleport with these items."); return false; }
                foreach (ItemDrop.ItemData carried in inventory.GetAllItems()) {
                    // Any carried item that is not teleportable, has no shared data or holds
                    // custom data blocks use, which is stricter than the native teleport check.
                    if (carried == null || carried.m_shared == null || !carried.m_shared.m_teleportable || (carried.m_customData != null && carried.m_customData.Count > 0)) {
                        player.Message(MessageHud.MessageType.Center, "Hearthstone cannot verify carried item data.");
                        return false;
                    }
                }
                if (!TrySpawnPoint(out Vector3 target)) { player.Message(MessageHud.MessageType.Center, "No valid spawn point is available."); return false; }
                // When TeleportTo refuses, the stone is kept and the call returns false.
                if (!player.TeleportTo(target, player.transform.rotation, true)) return false;
                // The teleport has already begun here, so a failed removal is treated as a fault
                // rather than a quiet failure.
                if (!inventory.RemoveItem(item, 1)) throw new InvalidOperationException("Accepted teleport but native item removal failed");
                return true;
            } catch (Exception ex) { Fault(ex); return false; }
            finally { _busy = false; }
        }
    }

    [OptionalHarmonyPatch]
    [HarmonyPatch(typeof(Player), nameof(Player.ConsumeItem), new[] { typeof(Inventory), typeof(ItemDrop.ItemData), typeof(bool) })]
    internal static class HearthstoneConsumePatch {
        // Runs after other prefixes. When one of them has already cancelled the original, the
        // Hearthstone is left alone and their result stands. Otherwise the native consume always
        // gets skipped and TryConsume's result replaces it.
        [HarmonyPriority(Priority.Last)]
        private static bool Prefix(Player __instance, Inventory __0, ItemDrop.ItemData __1, bool __runOriginal, ref bool __result) {
            if (!HearthstoneService.IsHearthstone(__1)) return true;
            if (!__runOriginal) return false;
            __result = HearthstoneService.TryConsume(__instance, __0, __1);
            return false;
        }
    }
}
