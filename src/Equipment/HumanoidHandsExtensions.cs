/*
 * Records which inventory item fills a humanoid's hands slot as two networked ZDO strings: the
 * item's drop prefab name and a per-item uid kept in the item's custom data. Only the peer that
 * owns the net view writes; other peers only read and resolve. GetHandsItem turns the stored pair
 * back into an inventory item, and on the owner it also repairs empty, stale or duplicated uids.
 * The file also has a coroutine that toggles the "equipping" animator flag and Player extensions
 * that queue equip and unequip actions for Hands-type items.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Equipment
{
    public static class BrivovelZDOVars
    {
        /// <summary>
        /// Both keys are hashed once when the type initializes, and every read and write of the
        /// hands slot goes through them.
        /// </summary>
        public static readonly int s_handsItem = BrivovelHashCompat.StableHash("bal_handsItem");
        public static readonly int s_handsItemUid = BrivovelHashCompat.StableHash("bal_handsItemUid");
    }

    public static class HumanoidHandsExtensions
    {
        /// <summary>
        /// Uids stored under this key are GUIDs in "N" format: 32 hex digits with no hyphens.
        /// </summary>
        private const string HandsUidCustomDataKey = "norlazo_hands_uid";

        /// <summary>
        /// Every write path checks this first, so a non-owning peer never changes the ZDO or the
        /// uids on items.
        /// </summary>
        internal static bool OwnsHandsSlot(Humanoid h)
        {
            return h != null && h.m_nview != null && h.m_nview.IsValid() && h.m_nview.IsOwner();
        }

        /// <summary>
        /// With no name stored, the owner clears a leftover uid and the method returns null. With a
        /// uid, the first item matching both name and uid wins. With only a name, the first item of
        /// that prefab is taken, and the owner gives it a unique uid and stores that uid. If no
        /// item is found, the owner clears the slot; a non-owner just returns null.
        /// </summary>
        public static ItemDrop.ItemData GetHandsItem(this Humanoid h)
        {
            if (h == null || h.m_inventory == null || h.m_nview == null) return null;
            var zdo = h.m_nview.GetZDO();
            if (zdo == null) return null;

            bool owner = OwnsHandsSlot(h);
            string name = zdo.GetString(BrivovelZDOVars.s_handsItem, "");
            string uid = zdo.GetString(BrivovelZDOVars.s_handsItemUid, "");

            if (string.IsNullOrEmpty(name))
            {
                if (owner && !string.IsNullOrEmpty(uid)) zdo.Set(BrivovelZDOVars.s_handsItemUid, "");
                return null;
            }

            var items = h.m_inventory.GetAllItems();
            if (!string.IsNullOrEmpty(uid))
            {
                ItemDrop.ItemData found = null;
                foreach (var it in items)
                {
                    // Any later item that carries the same name and uid gets a fresh GUID on the
                    // owner, so after one owner pass only the first match keeps the stored uid.
                    if (!MatchesPrefab(it, name) || GetUid(it) != uid) continue;
                    if (found == null) found = it;
                    else if (owner) SetUid(it, System.Guid.NewGuid().ToString("N"));
                }
                if (found != null) return found;
                if (owner) h.ClearHandsSlot();
                return null;
            }

            foreach (var it in items)
            {
                if (!MatchesPrefab(it, name)) continue;
                if (owner)
                {
                    uid = EnsureUniqueUid(h, it);
                    zdo.Set(BrivovelZDOVars.s_handsItemUid, uid);
                }
                return it;
            }
            if (owner) h.ClearHandsSlot();
            return null;
        }

        /// <summary>
        /// A null item, or one with no drop prefab, clears both keys. Otherwise the item's uid is
        /// made unique within the inventory before the name and uid are written together.
        /// </summary>
        public static void SetHandsItem(this Humanoid h, ItemDrop.ItemData item)
        {
            if (!OwnsHandsSlot(h)) return;
            var zdo = h.m_nview.GetZDO();
            if (zdo == null) return;

            if (item == null || item.m_dropPrefab == null)
            {
                zdo.Set(BrivovelZDOVars.s_handsItem, "");
                zdo.Set(BrivovelZDOVars.s_handsItemUid, "");
                return;
            }

            string uid = EnsureUniqueUid(h, item);
            zdo.Set(BrivovelZDOVars.s_handsItem, item.m_dropPrefab.name);
            zdo.Set(BrivovelZDOVars.s_handsItemUid, uid);
        }

        public static void ClearHandsSlot(this Humanoid h)
        {
            if (!OwnsHandsSlot(h)) return;
            var zdo = h.m_nview.GetZDO();
            if (zdo == null) return;
            zdo.Set(BrivovelZDOVars.s_handsItem, "");
            zdo.Set(BrivovelZDOVars.s_handsItemUid, "");
        }

        /// <summary>
        /// Changes only the given item, never the others. An empty uid gets a new GUID; a uid that
        /// another item in the same inventory also carries is replaced, and the loop stops at the
        /// first clash.
        /// </summary>
        private static string EnsureUniqueUid(Humanoid h, ItemDrop.ItemData item)
        {
            string uid = GetUid(item);
            if (string.IsNullOrEmpty(uid))
            {
                uid = System.Guid.NewGuid().ToString("N");
                SetUid(item, uid);
                return uid;
            }
            if (h != null && h.m_inventory != null)
            {
                var items = h.m_inventory.GetAllItems();
                for (int i = 0; i < items.Count; i++)
                {
                    var other = items[i];
                    if (other == item) continue;
                    if (GetUid(other) != uid) continue;
                    uid = System.Guid.NewGuid().ToString("N");
                    SetUid(item, uid);
                    break;
                }
            }
            return uid;
        }

        private static bool MatchesPrefab(ItemDrop.ItemData item, string prefabName)
        {
            return item != null && item.m_dropPrefab != null && item.m_dropPrefab.name == prefabName;
        }

        /// <summary>
        /// Returns an empty string rather than null, so comparisons against the non-empty ZDO uid
        /// simply fail for items without one.
        /// </summary>
        private static string GetUid(ItemDrop.ItemData item)
        {
            if (item == null || item.m_customData == null) return string.Empty;
            return item.m_customData.TryGetValue(HandsUidCustomDataKey, out var value) ? value ?? string.Empty : string.Empty;
        }

        private static void SetUid(ItemDrop.ItemData item, string uid)
        {
            if (item == null) return;
            if (item.m_customData == null) item.m_customData = new Dictionary<string, string>();
            item.m_customData[HandsUidCustomDataKey] = uid ?? string.Empty;
        }
    }

    public static class HandsConfig
    {
        public static float EquipAnimDuration = 0.5f;
    }

    public static class HandsAnimHelper
    {
        /// <summary>
        /// Must be run as a Unity coroutine. It sets "equipping" to true, waits duration seconds,
        /// then sets it back to false; it exits at once if there is no animator.
        /// </summary>
        public static IEnumerator PlayEquipAnimOnce(Humanoid humanoid, float duration)
        {
            if (humanoid == null || humanoid.m_animator == null) yield break;
            humanoid.m_animator.SetBool("equipping", true);
            yield return new WaitForSeconds(duration);
            humanoid.m_animator.SetBool("equipping", false);
        }
    }

    public static class PlayerHandsQueueExtensions
    {
        /// <summary>
        /// Ignores any item that is not of type Hands. It cancels a pending reload, then queues an
        /// Equip action lasting at least 0.5 seconds, so an m_equipDuration of 0.2 becomes 0.5.
        /// </summary>
        public static void QueueEquipAction(this Player player, ItemDrop.ItemData item)
        {
            if (player == null || item == null || item.m_shared == null) return;
            if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Hands) return;

            player.CancelReloadAction();

            var action = new Player.MinorActionData
            {
                m_item = item,
                m_type = Player.MinorActionData.ActionType.Equip,
                m_duration = Mathf.Max(0.5f, item.m_shared.m_equipDuration),
                m_progressText = "$hud_equipping " + item.m_shared.m_name,
                m_animation = "equipping",
                m_time = Time.time,
            };
            player.m_actionQueue.Add(action);
        }

        /// <summary>
        /// Mirrors QueueEquipAction, with the Unequip type and text; it uses the same "equipping"
        /// animation and the same 0.5-second minimum.
        /// </summary>
        public static void QueueUnequipAction(this Player player, ItemDrop.ItemData item)
        {
            if (player == null || item == null || item.m_shared == null) return;
            if (item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Hands) return;

            player.CancelReloadAction();

            var action = new Player.MinorActionData
            {
                m_item = item,
                m_type = Player.MinorActionData.ActionType.Unequip,
                m_duration = Mathf.Max(0.5f, item.m_shared.m_equipDuration),
                m_progressText = "$hud_unequipping " + item.m_shared.m_name,
                m_animation = "equipping",
                m_time = Time.time,
            };
            player.m_actionQueue.Add(action);
        }
    }
}
