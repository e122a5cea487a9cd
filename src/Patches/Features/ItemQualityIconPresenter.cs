using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Features.Interface;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace Brivovel.Patches.Features
{
    /// <summary>
    /// Draws the display quality of an item as a small number over its inventory or hotbar icon.
    /// The native slot lists are read by field name, so a missing field only leaves the icons
    /// unmarked. Nothing in the inventory is changed.
    /// </summary>
    internal static class ItemQualityIconPresenter
    {
        private const string OverlayName = "NORLAZO_Quality";
        private static readonly List<TextMeshProUGUI> Overlays = new List<TextMeshProUGUI>();
        private static readonly Dictionary<GameObject, ItemDrop.ItemData> Shown = new Dictionary<GameObject, ItemDrop.ItemData>();

        /// <summary>
        /// Forgets what each slot shows, so the next update redraws every slot.
        /// </summary>
        internal static void Invalidate() { Shown.Clear(); }

        internal static void Reset()
        {
            for (int i = 0; i < Overlays.Count; i++) if (Overlays[i] != null) Object.Destroy(Overlays[i].gameObject);
            Overlays.Clear();
            Shown.Clear();
        }

        internal static void ApplyInventory(InventoryGrid grid, Inventory inventory)
        {
            if (grid == null || inventory == null) return;
            IList elements = ReadList(grid, "m_elements");
            if (elements == null) return;
            foreach (object element in elements)
            {
                GameObject slot = ReadField(element, "m_go") as GameObject;
                object pos = ReadField(element, "m_pos");
                if (slot == null || !(pos is Vector2i)) continue;
                Vector2i cell = (Vector2i)pos;
                Show(slot, inventory.GetItemAt(cell.x, cell.y));
            }
        }

        /// <summary>
        /// Hotbar slot i shows the item in the first inventory row at column i.
        /// </summary>
        internal static void ApplyHotkey(object bar)
        {
            Player player = Player.m_localPlayer;
            if (bar == null || player == null || player.GetInventory() == null) return;
            IList elements = ReadList(bar, "m_elements");
            if (elements == null) return;
            for (int i = 0; i < elements.Count; i++)
            {
                GameObject slot = ReadField(elements[i], "m_go") as GameObject;
                if (slot != null) Show(slot, player.GetInventory().GetItemAt(i, 0));
            }
        }

        private static void Show(GameObject slot, ItemDrop.ItemData item)
        {
            // A slot still showing the same item keeps its number until Invalidate.
            if (Shown.TryGetValue(slot, out ItemDrop.ItemData shown) && ReferenceEquals(shown, item)) return;
            Shown[slot] = item;
            int quality = item != null ? ItemDisplayQuality.Get(item) : 0;
            Transform existing = slot.transform.Find(OverlayName);
            if (quality <= 0)
            {
                if (existing != null) existing.gameObject.SetActive(false);
                return;
            }
            TextMeshProUGUI text = existing != null ? existing.GetComponent<TextMeshProUGUI>() : null;
            if (text == null)
            {
                GameObject go = new GameObject(OverlayName, typeof(RectTransform));
                go.transform.SetParent(slot.transform, false);
                text = go.AddComponent<TextMeshProUGUI>();
                text.fontSize = 14f;
                Overlays.Add(text);
            }
            text.text = quality.ToString();
            text.gameObject.SetActive(true);
        }

        private static IList ReadList(object owner, string field) => ReadField(owner, field) as IList;

        private static object ReadField(object owner, string field)
        {
            if (owner == null) return null;
            FieldInfo info = AccessTools.Field(owner.GetType(), field);
            return info != null ? info.GetValue(owner) : null;
        }
    }
}
