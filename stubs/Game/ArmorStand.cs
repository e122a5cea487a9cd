// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ArmorStand : MonoBehaviour
{
    public static int[] s_itemKeyHashes = CreateKeys("item");
    public static int[] s_variantKeyHashes = CreateKeys("variant");

    [Serializable]
    public class ArmorStandSlot
    {
        public List<ItemDrop.ItemData.ItemType> m_supportedTypes = new List<ItemDrop.ItemData.ItemType>();
    }

    public List<ArmorStandSlot> m_slots = new List<ArmorStandSlot>();
    public ZNetView m_nview;

    private static int[] CreateKeys(string name)
    {
        int[] keys = new int[16];
        for (int i = 0; i < keys.Length; i++)
        {
            keys[i] = (i.ToString() + "_" + name).GetStableHashCode();
        }
        return keys;
    }

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
    }

    public bool CanAttach(ArmorStandSlot slot, ItemDrop.ItemData item)
    {
        return slot != null && item != null && slot.m_supportedTypes.Contains(item.m_shared.m_itemType);
    }

    public int GetAttachedItem(int index)
    {
        if (m_nview == null || !m_nview.IsValid() || index < 0 || index >= s_itemKeyHashes.Length)
        {
            return 0;
        }
        return m_nview.GetZDO().GetInt(s_itemKeyHashes[index], 0);
    }

    public bool HaveAttachment(int index)
    {
        return GetAttachedItem(index) != 0;
    }

    /// <summary>
    /// Empty in this stub, so nothing appears on the stand, whereas the game's ArmorStand rebuilds
    /// the shown items from the stand's stored data here.
    /// </summary>
    public void UpdateAttach()
    {
    }
}
