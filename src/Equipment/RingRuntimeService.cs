/*
 * Runs rings for the local player. Patch hooks put ring items in a hands slot, or defer to an
 * external ring slot when that mode is on, and keep the ring's passive status effect matched to
 * the equipped ring. Each stats update tracks the health fraction. A drop through the surge
 * threshold adds a surge effect and starts a coroutine that later swaps it for an exhausted
 * cooldown, which blocks passives. Per-player state sits in static maps keyed by a string from the
 * player's ZDO. Reset, ClearPlayerState and CancelSurge tear that state down when the player, the
 * feature flag or the player's life state changes.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brivovel.Core.Compatibility;
using Brivovel.Core;
using Brivovel.Core.Configuration;
using RuntimeFeature = Brivovel.Core.Configuration.RuntimeFeature;
using Brivovel.Status;
using UnityEngine;

namespace Brivovel.Equipment
{
    internal static class RingRuntimeService
    {
        /// <summary>
        /// Last seen health as a 0..1 fraction of max. A surge fires only on a frame where health
        /// falls to the threshold from above this value.
        /// </summary>
        private static readonly Dictionary<string, float> LastHealthFractionByPlayer = new Dictionary<string, float>();
        /// <summary>
        /// Exhaustion state from the previous update, used to detect the frame on which the
        /// cooldown effect ends.
        /// </summary>
        private static readonly Dictionary<string, bool> LastExhaustedStateByPlayer = new Dictionary<string, bool>();
        /// <summary>
        /// Marks a surge in progress for a key. CancelSurge clears every entry, not only the
        /// owner's.
        /// </summary>
        private static readonly Dictionary<string, Coroutine> ActiveSurgeCoroutineByPlayer = new Dictionary<string, Coroutine>();
        /// <summary>
        /// Prefab and quality of the ring last reconciled, so the passive is rebuilt only when the
        /// equipped ring changes.
        /// </summary>
        private static readonly Dictionary<string, RingIdentity> LastRingSignatureByPlayer = new Dictionary<string, RingIdentity>();
        /// <summary>
        /// Weakly keyed by player, so cached keys don't keep destroyed players alive. It is not
        /// readonly because Reset swaps in a fresh table.
        /// </summary>
        private static ConditionalWeakTable<Player, PlayerKeyIdentity> CachedPlayerKeys = new ConditionalWeakTable<Player, PlayerKeyIdentity>();
        private static readonly ConditionalWeakTable<Player, PlayerKeyIdentity>.CreateValueCallback PlayerKeyFactory = CreatePlayerKeyIdentity;
        /// <summary>
        /// The local player the maps currently belong to. Seeing a different player instance
        /// triggers a full Reset.
        /// </summary>
        private static Player _trackedLocal;
        /// <summary>
        /// Only one surge runs at a time, and the owner and routine let CancelSurge stop it.
        /// </summary>
        private static Player _surgeOwner;
        private static Coroutine _surgeRoutine;
        /// <summary>
        /// CancelSurge increments this. Each surge coroutine captures the value when it starts and
        /// stops acting once the value no longer matches.
        /// </summary>
        private static int _surgeEpoch;

        /// <summary>
        /// A cached key for a player plus the ZDO it was built from, so the key can be rebuilt when
        /// the ZDO changes.
        /// </summary>
        private sealed class PlayerKeyIdentity
        {
            internal ZDO LastZdo;
            internal string Key;
        }

        /// <summary>
        /// Value identity of a ring: the same prefab reference and the same quality. The default
        /// value (null prefab, quality 0) stands for no ring.
        /// </summary>
        private struct RingIdentity
        {
            internal GameObject Prefab;
            internal int Quality;
        }

        private static PlayerKeyIdentity CreatePlayerKeyIdentity(Player player)
        {
            return new PlayerKeyIdentity();
        }

        /// <summary>
        /// Returns the ZDO uid as text when the player has a ZDO, else "instance_" plus the Unity
        /// instance id. A null player gets an empty string, which the setters and HasActiveSurge
        /// ignore.
        /// </summary>
        private static string PlayerKey(Player player)
        {
            if (player == null) return string.Empty;
            ZDO currentZdo = player.m_nview != null ? player.m_nview.GetZDO() : null;
            PlayerKeyIdentity cached = CachedPlayerKeys.GetValue(player, PlayerKeyFactory);
            // Rebuilds the key when it was never built or when the ZDO changed, for example a null
            // ZDO at spawn later replaced by a real one.
            if (cached.Key == null || cached.LastZdo != currentZdo)
            {
                cached.LastZdo = currentZdo;
                cached.Key = currentZdo != null ? currentZdo.m_uid.ToString() : "instance_" + player.GetInstanceID();
            }
            return cached.Key;
        }
        private static bool HasActiveSurge(string playerKey)
        {
            return !string.IsNullOrEmpty(playerKey) && ActiveSurgeCoroutineByPlayer.ContainsKey(playerKey);
        }

        private static float GetLastHealth(string playerKey)
        {
            float value;
            // Unknown keys count as full health (1), so a first reading below the threshold can
            // fire a surge unless a value was seeded first.
            return LastHealthFractionByPlayer.TryGetValue(playerKey, out value) ? value : 1f;
        }

        private static void SetLastHealth(string playerKey, float value)
        {
            if (!string.IsNullOrEmpty(playerKey)) LastHealthFractionByPlayer[playerKey] = value;
        }

        private static bool IsExhausted(Player player)
        {
            return player != null
                && player.m_seman != null
                && RingBootstrap.GlobalExhaustedSE != null
                && player.m_seman.HaveStatusEffect(RingBootstrap.GlobalExhaustedSE.NameHash());
        }

        private static bool TryGetRing(ItemDrop.ItemData item, out RingDefinition definition)
        {
            return RingBootstrap.TryGet(item, out definition);
        }

        private static bool IsValidRing(ItemDrop.ItemData item)
        {
            // In hands-slot mode only items of type Hands qualify. With the external ring slot,
            // any item with a ring definition qualifies.
            if (item == null || item.m_shared == null || !TryGetRing(item, out _)) return false;
            return AzumattCompatibilityService.UseAzuEpiRingSlot || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Hands;
        }

        private static ItemDrop.ItemData GetEquippedRing(Player player)
        {
            return AzumattCompatibilityService.GetEquippedRing(player);
        }

        private static void RemoveAllPassives(Player player)
        {
            if (player != null) RingStatusFactory.RemoveAllPassives(player.m_seman);
        }

        private static void ApplyCurrentPassive(Player player)
        {
            ApplyCurrentPassive(player, GetEquippedRing(player));
        }

        /// <summary>
        /// Works out the single passive that should be active and brings the status manager in line
        /// with it. Exhaustion suppresses the passive entirely. Quality is clamped to 1..4, so a
        /// quality 6 ring uses the level 4 passive and quality 0 uses level 1.
        /// </summary>
        private static void ApplyCurrentPassive(Player player, ItemDrop.ItemData ring)
        {
            if (player == null || player.m_seman == null) return;

            StatusEffect wanted = null;
            RingDefinition definition;
            if (!IsExhausted(player) && TryGetRing(ring, out definition))
            {
                wanted = RingStatusFactory.GetPassive(definition.PassiveGem, Mathf.Clamp(ring.m_quality, 1, 4));
            }

            // 0 stands for no wanted passive. The wanted passive is added only if it isn't already
            // present, so repeated calls don't stack it.
            int wantedHash = wanted != null ? wanted.NameHash() : 0;
            RingStatusFactory.RemoveAllPassives(player.m_seman, wantedHash);
            if (wanted != null && !player.m_seman.HaveStatusEffect(wantedHash))
            {
                player.m_seman.AddStatusEffect(wanted);
            }
        }

        private static RingIdentity RingSignature(ItemDrop.ItemData item)
        {
            if (item == null || item.m_dropPrefab == null) return default(RingIdentity);
            return new RingIdentity { Prefab = item.m_dropPrefab, Quality = item.m_quality };
        }

        /// <summary>
        /// Called on every stats update. It only reapplies the passive when the prefab reference or
        /// quality changes, for example when the same ring goes from quality 2 to 3. With no ring
        /// on either side, both signatures are default and nothing happens.
        /// </summary>
        private static void ReconcileEquippedRing(Player player, ItemDrop.ItemData ring, string playerKey)
        {
            if (player == null || player.m_seman == null) return;

            RingIdentity expected = RingSignature(ring);
            RingIdentity previous;
            LastRingSignatureByPlayer.TryGetValue(playerKey, out previous);
            if (ReferenceEquals(previous.Prefab, expected.Prefab)
                && previous.Quality == expected.Quality)
                return;

            LastRingSignatureByPlayer[playerKey] = expected;
            ApplyCurrentPassive(player, ring);
        }

        /// <summary>
        /// Stops any surge and drops every trace of the player: map entries under its key, its
        /// cached key, and all ring passives and surges on its status manager.
        /// </summary>
        private static void ClearPlayerState(Player player)
        {
            // Cancelling bumps the epoch first, so a pending SurgeLifecycle exits instead of
            // applying exhaustion to a player being cleared.
            if (ReferenceEquals(player, _surgeOwner)) CancelSurge();
            string key = PlayerKey(player);
            Coroutine surgeRoutine;
            if (!string.IsNullOrEmpty(key) && ActiveSurgeCoroutineByPlayer.TryGetValue(key, out surgeRoutine))
            {
                if (surgeRoutine != null && player != null) player.StopCoroutine(surgeRoutine);
                ActiveSurgeCoroutineByPlayer.Remove(key);
            }
            if (!string.IsNullOrEmpty(key))
            {
                LastHealthFractionByPlayer.Remove(key);
                LastExhaustedStateByPlayer.Remove(key);
                LastRingSignatureByPlayer.Remove(key);
            }

            // The cached key is removed only after its use above, so a later lookup builds it
            // afresh.
            if (player != null) CachedPlayerKeys.Remove(player);

            if (player != null && player.m_seman != null)
            {
                RingStatusFactory.RemoveAllPassives(player.m_seman);
                RingStatusFactory.RemoveAllSurges(player.m_seman);
            }
        }

        /// <summary>
        /// Waits out the surge's ttl, then replaces the surge with an exhausted effect that lasts
        /// cooldown seconds and carries the surge icon. The epoch argument ties the run to the
        /// surge that started it.
        /// </summary>
        private static System.Collections.IEnumerator SurgeLifecycle(Player player, string key, SE_Stats surgeSe, float cooldown, int epoch)
        {
            if (player == null || surgeSe == null) yield break;
            yield return new WaitForSeconds(Mathf.Max(0f, surgeSe.m_ttl));

            // A CancelSurge during the wait changed the epoch, and the canceller already cleared
            // shared state, so this run exits without touching it.
            if (epoch != _surgeEpoch) yield break;

            try
            {
                // Bails out if the player is no longer the living local player or the feature was
                // switched off. The outer finally still clears shared state.
                if (player == null || player != Player.m_localPlayer || player.IsDead()
                    || !FeatureGate.Enabled(RuntimeFeature.Rings) || player.m_seman == null) yield break;

                SEMan manager = player.m_seman;
                manager.RemoveStatusEffect(surgeSe.NameHash());
                // Passives come off here, and ApplyCurrentPassive keeps them off while the
                // exhausted effect is active.
                RingStatusFactory.RemoveAllPassives(manager);
                SE_RingExhausted template = RingBootstrap.CreateExhaustedInstance(cooldown, surgeSe.m_icon);
                if (template != null)
                {
                    StatusEffect applied = null;
                    // The template is a fresh instance. If the manager neither returned it nor
                    // lists it as active, it is destroyed, and the finally makes this check run
                    // even when AddStatusEffect throws.
                    try
                    {
                        applied = manager.AddStatusEffect(template);
                    }
                    finally
                    {
                        List<StatusEffect> active = manager.GetStatusEffects();
                        if (!ReferenceEquals(applied, template) && active != null && !active.Contains(template))
                            UnityEngine.Object.Destroy(template);
                    }
                }
                // Recording exhaustion here lets a later stats update see the true-to-false change
                // when the cooldown effect ends.
                if (!string.IsNullOrEmpty(key))
                    LastExhaustedStateByPlayer[key] = true;
            }
            finally
            {
                // Only the surge this run belongs to may clear the single-surge slot. A newer
                // surge started after a cancel keeps its own state.
                if (epoch == _surgeEpoch)
                {
                    ActiveSurgeCoroutineByPlayer.Remove(key);
                    _surgeOwner = null;
                    _surgeRoutine = null;
                }
            }
        }

        /// <summary>
        /// Invalidates any running surge through the epoch, stops the coroutine on its owner and
        /// empties the whole active-surge map. After this, a new surge may start for any player.
        /// </summary>
        private static void CancelSurge()
        {
            _surgeEpoch++;
            if (_surgeOwner != null && _surgeRoutine != null) _surgeOwner.StopCoroutine(_surgeRoutine);
            _surgeOwner = null;
            _surgeRoutine = null;
            ActiveSurgeCoroutineByPlayer.Clear();
        }
        /// <summary>
        /// Gives other code the same hands-slot unequip handling as the patch. It returns false
        /// when the ring was unequipped here and true otherwise.
        /// </summary>
        internal static bool BeforeUnequipItem(Humanoid humanoid, ItemDrop.ItemData item, bool triggerEquipEffects)
        {
            return Humanoid_UnequipItem_Hands_Patch.Prefix(humanoid, item, triggerEquipEffects);
        }

        /// <summary>
        /// Disabling unequips the hands ring, clears player state and the exhausted effect,
        /// rebuilds equipment, then turns the runtime off. Enabling turns the runtime on before
        /// rebuilding equipment and reapplying the passive.
        /// </summary>
        internal static void OnFeatureChanged(bool enabled)
        {
            Player player = Player.m_localPlayer;
            if (!enabled)
            {
                if (player != null)
                {
                    // With the external ring slot the ring isn't held in the hands slot, so there
                    // is no flag to reset here.
                    ItemDrop.ItemData ring = AzumattCompatibilityService.UseAzuEpiRingSlot ? null : HumanoidHandsExtensions.GetHandsItem(player);
                    if (ring != null) ring.m_equipped = false;
                    HumanoidHandsExtensions.ClearHandsSlot(player);
                    ClearPlayerState(player);
                    if (RingBootstrap.GlobalExhaustedSE != null && player.m_seman != null)
                        player.m_seman.RemoveStatusEffect(RingBootstrap.GlobalExhaustedSE.NameHash());
                    player.SetupEquipment();
                }
                RingBootstrap.SetRuntimeEnabled(ObjectDB.instance, false);
                return;
            }

            RingBootstrap.SetRuntimeEnabled(ObjectDB.instance, true);
            if (player != null)
            {
                player.SetupEquipment();
                ApplyCurrentPassive(player);
            }
        }

        /// <summary>
        /// Returns the service to an empty state. It cancels any surge, strips ring passives and
        /// surges from the previously tracked player, empties all maps and replaces the key cache.
        /// </summary>
        internal static void Reset()
        {
            CancelSurge();
            Player old = _trackedLocal;
            _trackedLocal = null;
            if (old != null && old.m_seman != null)
            {
                RingStatusFactory.RemoveAllPassives(old.m_seman);
                RingStatusFactory.RemoveAllSurges(old.m_seman);
            }
            LastHealthFractionByPlayer.Clear();
            LastExhaustedStateByPlayer.Clear();
            ActiveSurgeCoroutineByPlayer.Clear();
            LastRingSignatureByPlayer.Clear();
            CachedPlayerKeys = new ConditionalWeakTable<Player, PlayerKeyIdentity>();
        }
        public static class Player_UpdateStats_RingSurge_Patch
        {
            /// <summary>
            /// Runs on each stats update, for the local player only. It syncs the passive to the
            /// equipped ring, reapplies it when exhaustion ends, and fires a surge when health
            /// crosses the gem's threshold downward.
            /// </summary>
            internal static void Postfix(Player player, float dt)
            {
                if (player == null || player != Player.m_localPlayer) return;
                // Death or a disabled feature resets state once, and only if this player was being
                // tracked, so later frames return early.
                if (!FeatureGate.Enabled(RuntimeFeature.Rings) || player.IsDead())
                {
                    if (ReferenceEquals(_trackedLocal, player)) Reset();
                    return;
                }

                // A new player instance gets a clean state. Its current health is seeded so that
                // the first frame can't count as a crossing.
                if (!ReferenceEquals(_trackedLocal, player))
                {
                    Reset();
                    _trackedLocal = player;
                    float initialMax = player.GetMaxHealth();
                    SetLastHealth(PlayerKey(player), initialMax > 0f ? Mathf.Clamp01(player.GetHealth() / initialMax) : 1f);
                }

                string key = PlayerKey(player);
                ItemDrop.ItemData ring = GetEquippedRing(player);
                ReconcileEquippedRing(player, ring, key);

                bool exhausted = IsExhausted(player);
                bool wasExhausted;
                // A missing entry reads as false, so the first frame never counts as a recovery.
                LastExhaustedStateByPlayer.TryGetValue(key, out wasExhausted);
                LastExhaustedStateByPlayer[key] = exhausted;

                float maxHealth = player.GetMaxHealth();
                // Without a positive max health there is no fraction, and the last health stays as
                // it was.
                if (maxHealth <= 0f) return;
                float health = Mathf.Clamp01(Mathf.Max(0f, player.GetHealth()) / maxHealth);
                // Exhaustion just ended, so the passive comes back. Last health is set to the
                // current value so the recovery itself can't be read as a crossing.
                if (wasExhausted && !exhausted)
                {
                    SetLastHealth(key, health);
                    ApplyCurrentPassive(player, ring);
                }

                RingDefinition definition;
                // With no ring or no surge data, last health is still kept current, so a ring
                // equipped later is compared against fresh health.
                if (!TryGetRing(ring, out definition) || definition == null)
                {
                    SetLastHealth(key, health);
                    return;
                }

                GemEffect surgeGem = GemLibrary.GetSurgeBase(definition.SurgeGem, definition.SurgeType);
                if (surgeGem == null || surgeGem.Threshold <= 0f || player.m_seman == null)
                {
                    SetLastHealth(key, health);
                    return;
                }

                float lastHealth = GetLastHealth(key);
                // Fires only on the frame health goes from above the threshold to at or below it.
                // With threshold 0.3, last 0.35 and now 0.28 fires, while last 0.28 and now 0.25
                // doesn't. Exhaustion or any surge already running also blocks it.
                if (health <= surgeGem.Threshold && lastHealth > surgeGem.Threshold && !exhausted
                    && _surgeOwner == null && !HasActiveSurge(key))
                {
                    // Uses the same 1..4 quality clamp as the passive.
                    SE_Stats surgeSe = RingStatusFactory.GetSurge(definition.SurgeGem, Mathf.Clamp(ring.m_quality, 1, 4));
                    if (surgeSe != null)
                    {
                        player.m_seman.AddStatusEffect(surgeSe);
                        if (Hud.instance != null) Hud.instance.FlashHealthBar();
                        _surgeOwner = player;
                        // The current epoch is captured, so a later CancelSurge stops this run
                        // from applying exhaustion.
                        _surgeRoutine = player.StartCoroutine(SurgeLifecycle(player, key, surgeSe, surgeGem.Cooldown, _surgeEpoch));
                        ActiveSurgeCoroutineByPlayer[key] = _surgeRoutine;
                    }
                }
                // Every path past the max-health check updates last health, so crossings are
                // measured from one frame to the next.
                SetLastHealth(key, health);
            }
        }

        public static class ItemData_IsEquipable_Hands_Patch
        {
            /// <summary>
            /// While the feature is on, valid rings are equipable whatever the original result was.
            /// </summary>
            internal static void Postfix(ItemDrop.ItemData item, ref bool result)
            {
                if (FeatureGate.Enabled(RuntimeFeature.Rings) && IsValidRing(item)) result = true;
            }
        }

        public static class Humanoid_IsItemEquiped_Hands_Patch
        {
            /// <summary>
            /// With the external slot, "equipped" means the item's own flag. Otherwise it means
            /// being the exact item held in the hands slot.
            /// </summary>
            internal static void Postfix(Humanoid humanoid, ItemDrop.ItemData item, ref bool result)
            {
                if (!FeatureGate.Enabled(RuntimeFeature.Rings) || humanoid == null || !IsValidRing(item)) return;
                if (AzumattCompatibilityService.UseAzuEpiRingSlot)
                {
                    if (item.m_equipped) result = true;
                }
                else if (HumanoidHandsExtensions.GetHandsItem(humanoid) == item) result = true;
            }
        }

        public static class Humanoid_EquipItem_Hands_Patch
        {
            /// <summary>
            /// Handles hands-slot rings directly: stores the ring, marks it equipped, rebuilds
            /// equipment and the passive, and can play the equip animation. It returns true to
            /// leave the call to the normal path when the external slot is used or this humanoid
            /// has no hands slot.
            /// </summary>
            internal static bool Prefix(Humanoid humanoid, ItemDrop.ItemData item, bool triggerEquipEffects, ref bool result)
            {
                if (!FeatureGate.Enabled(RuntimeFeature.Rings) || humanoid == null || !IsValidRing(item)) return true;
                if (AzumattCompatibilityService.UseAzuEpiRingSlot || !HumanoidHandsExtensions.OwnsHandsSlot(humanoid))
                {
                    return true;
                }
                ItemDrop.ItemData old = HumanoidHandsExtensions.GetHandsItem(humanoid);
                // A different ring already in the slot is unequipped first. Re-equipping the ring
                // already held skips this step.
                if (old != null && !ReferenceEquals(old, item)) humanoid.UnequipItem(old, triggerEquipEffects);
                HumanoidHandsExtensions.SetHandsItem(humanoid, item);
                item.m_equipped = true;
                humanoid.SetupEquipment();
                Player player = humanoid as Player;
                if (player != null) ApplyCurrentPassive(player);
                if (triggerEquipEffects && player != null) player.StartCoroutine(HandsAnimHelper.PlayEquipAnimOnce(player, HandsConfig.EquipAnimDuration));
                result = true;
                return false;
            }
        }

        public static class Humanoid_UnequipItem_Hands_Patch
        {
            /// <summary>
            /// Clears the hands slot only when it holds this exact item. Any other item falls
            /// through to the normal path.
            /// </summary>
            internal static bool Prefix(Humanoid humanoid, ItemDrop.ItemData item, bool triggerEquipEffects)
            {
                if (!FeatureGate.Enabled(RuntimeFeature.Rings) || humanoid == null || !IsValidRing(item)) return true;
                if (AzumattCompatibilityService.UseAzuEpiRingSlot || !HumanoidHandsExtensions.OwnsHandsSlot(humanoid))
                {
                    return true;
                }
                if (!ReferenceEquals(HumanoidHandsExtensions.GetHandsItem(humanoid), item)) return true;
                HumanoidHandsExtensions.SetHandsItem(humanoid, null);
                item.m_equipped = false;
                Player player = humanoid as Player;
                if (player != null) RemoveAllPassives(player);
                humanoid.SetupEquipment();
                if (humanoid.m_visEquipment != null) humanoid.m_visEquipment.UpdateEquipmentVisuals();
                if (triggerEquipEffects && player != null) player.StartCoroutine(HandsAnimHelper.PlayEquipAnimOnce(player, HandsConfig.EquipAnimDuration));
                return false;
            }
        }

        public static class Humanoid_UnequipAllItems_Hands_Patch
        {
            internal static void Postfix(Humanoid humanoid)
            {
                // Also empties the hands slot when all items are unequipped, passing false so no
                // equip effects play.
                if (!FeatureGate.Enabled(RuntimeFeature.Rings) || humanoid == null || AzumattCompatibilityService.UseAzuEpiRingSlot) return;
                ItemDrop.ItemData ring = HumanoidHandsExtensions.GetHandsItem(humanoid);
                if (ring != null) humanoid.UnequipItem(ring, false);
            }
        }

        public static class Player_ToggleEquipped_Hands_Patch
        {
            /// <summary>
            /// Queues an equip or unequip instead of toggling at once. The direction comes from
            /// IsItemEquiped, which the patch above answers for rings.
            /// </summary>
            internal static bool Prefix(Player player, ItemDrop.ItemData item, ref bool result)
            {
                if (!FeatureGate.Enabled(RuntimeFeature.Rings) || player == null || !IsValidRing(item)) return true;
                if (AzumattCompatibilityService.UseAzuEpiRingSlot) return true;
                if (player.IsItemEquiped(item)) player.QueueUnequipAction(item);
                else player.QueueEquipAction(item);
                result = true;
                return false;
            }
        }

        public static class Player_UseHotbarItem_Hands_Patch
        {
            internal static bool Prefix(Player player, int index)
            {
                // The hotbar index is 1-based and reads row 0 at column index-1, so index 1 reads
                // cell (0,0). Index 0 or below is left to the normal handler.
                if (!FeatureGate.Enabled(RuntimeFeature.Rings) || player == null || index <= 0 || player.m_inventory == null) return true;
                ItemDrop.ItemData item = player.m_inventory.GetItemAt(index - 1, 0);
                if (!IsValidRing(item)) return true;
                if (AzumattCompatibilityService.UseAzuEpiRingSlot) return true;
                // Here the item's own equipped flag decides the direction.
                if (item.m_equipped) player.QueueUnequipAction(item);
                else player.QueueEquipAction(item);
                return false;
            }
        }

        public static class Humanoid_DropItem_Hands_Patch
        {
            /// <summary>
            /// Runs before the drop, while the item is still marked equipped, to remove the passive
            /// and release the hands slot.
            /// </summary>
            internal static void Prefix(Humanoid humanoid, Inventory inventory, ItemDrop.ItemData item, int amount)
            {
                if (!FeatureGate.Enabled(RuntimeFeature.Rings) || humanoid == null || !IsValidRing(item)) return;
                if (AzumattCompatibilityService.UseAzuEpiRingSlot)
                {
                    Player player = humanoid as Player;
                    // With the external slot only the passive is removed here, and slot state is
                    // left alone.
                    if (player != null && item.m_equipped) RemoveAllPassives(player);
                    return;
                }
                if (!HumanoidHandsExtensions.OwnsHandsSlot(humanoid) || !ReferenceEquals(HumanoidHandsExtensions.GetHandsItem(humanoid), item)) return;
                HumanoidHandsExtensions.SetHandsItem(humanoid, null);
                item.m_equipped = false;
                Player droppingPlayer = humanoid as Player;
                if (droppingPlayer != null) RemoveAllPassives(droppingPlayer);
                humanoid.SetupEquipment();
            }
        }

        public static class Inventory_RemoveItem_Hands_Patch
        {
            /// <summary>
            /// Does the same cleanup as dropping, but only for rings removed from the local
            /// player's own inventory.
            /// </summary>
            internal static void Prefix(Inventory inventory, ItemDrop.ItemData item, int amount)
            {
                Player player = Player.m_localPlayer;
                if (!FeatureGate.Enabled(RuntimeFeature.Rings) || player == null || player.m_inventory != inventory || !IsValidRing(item)) return;
                if (AzumattCompatibilityService.UseAzuEpiRingSlot)
                {
                    if (item.m_equipped) RemoveAllPassives(player);
                    return;
                }
                if (!HumanoidHandsExtensions.OwnsHandsSlot(player) || !ReferenceEquals(HumanoidHandsExtensions.GetHandsItem(player), item)) return;
                HumanoidHandsExtensions.SetHandsItem(player, null);
                item.m_equipped = false;
                RemoveAllPassives(player);
                player.SetupEquipment();
            }
        }

        public static class Humanoid_SetupEquipment_Hands_Patch
        {
            /// <summary>
            /// Keeps the passive matched after every equipment rebuild of the local player.
            /// </summary>
            internal static void Postfix(Humanoid humanoid)
            {
                Player player = humanoid as Player;
                if (FeatureGate.Enabled(RuntimeFeature.Rings) && player != null && player == Player.m_localPlayer) ApplyCurrentPassive(player);
            }
        }

        public static class Player_OnDestroy_ClearHands_Patch
        {
            /// <summary>
            /// Also runs for the tracked player even when it is no longer the local one, so its
            /// state doesn't outlive the object.
            /// </summary>
            internal static void Prefix(Player player)
            {
                if (player == null || (player != Player.m_localPlayer && !ReferenceEquals(_trackedLocal, player))) return;
                HumanoidHandsExtensions.ClearHandsSlot(player);
                ClearPlayerState(player);
                if (ReferenceEquals(_trackedLocal, player)) _trackedLocal = null;
            }
        }

        public static class Player_OnDeath_ClearHands_Patch
        {
            internal static void Postfix(Player player)
            {
                if (!FeatureGate.Enabled(RuntimeFeature.Rings) || player == null || player != Player.m_localPlayer) return;
                // Reads the ring before ClearHandsSlot runs, so its equipped flag can still be
                // reset afterwards.
                ItemDrop.ItemData ring = AzumattCompatibilityService.UseAzuEpiRingSlot ? null : HumanoidHandsExtensions.GetHandsItem(player);
                HumanoidHandsExtensions.ClearHandsSlot(player);
                if (ring != null) ring.m_equipped = false;
                ClearPlayerState(player);
            }
        }

        public static class Player_OnSpawned_ClearInvalidHands_Patch
        {
            /// <summary>
            /// Adopts the player if it is a new instance. It drops a hands item that no longer
            /// qualifies as a ring, or clears the whole slot in external-slot mode. It seeds health
            /// and exhaustion history from the current state so no surge or recovery fires
            /// spuriously, then applies the passive.
            /// </summary>
            internal static void Postfix(Player player)
            {
                if (!FeatureGate.Enabled(RuntimeFeature.Rings) || player == null || player != Player.m_localPlayer) return;
                if (!ReferenceEquals(_trackedLocal, player))
                {
                    Reset();
                    _trackedLocal = player;
                }
                if (AzumattCompatibilityService.UseAzuEpiRingSlot)
                {
                    HumanoidHandsExtensions.ClearHandsSlot(player);
                }
                else
                {
                    ItemDrop.ItemData hand = HumanoidHandsExtensions.GetHandsItem(player);
                    if (hand != null && !IsValidRing(hand))
                    {
                        HumanoidHandsExtensions.ClearHandsSlot(player);
                        hand.m_equipped = false;
                    }
                }
                float max = player.GetMaxHealth();
                SetLastHealth(PlayerKey(player), max > 0f ? Mathf.Clamp01(player.GetHealth() / max) : 1f);
                LastExhaustedStateByPlayer[PlayerKey(player)] = IsExhausted(player);
                ApplyCurrentPassive(player);
            }
        }
    }
}
