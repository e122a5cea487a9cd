// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ArmorStand : MonoBehaviour
{
    public static int[] s_itemKeyHashes = new int[0];
    public static int[] s_variantKeyHashes = new int[0];

    [Serializable]
    public class ArmorStandSlot
    {
        public string m_visualName = "";
        public List<ItemDrop.ItemData.ItemType> m_supportedTypes = new List<ItemDrop.ItemData.ItemType>();
        public string m_item = "";
    }

    public List<ArmorStandSlot> m_slots = new List<ArmorStandSlot>();
}
