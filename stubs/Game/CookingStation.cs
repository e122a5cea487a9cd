// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class CookingStation : MonoBehaviour
{
    public enum Status
    {
        NotDone,
        Done,
        Burnt
    }

    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public float m_cookTime = 10f;
    }

    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public Transform[] m_slots = new Transform[0];
    public ItemDrop m_overCookedItem;
    public bool m_canOvercookItems = true;
    public ZNetView m_nview;

    /// <summary>Slot contents: item name, cooked time and status per slot.</summary>
    public string[] m_slotItems = new string[0];
    public float[] m_slotCookedTime = new float[0];
    public Status[] m_slotStatus = new Status[0];
    private double m_lastCookTime;

    /// <summary>One empty slot for each slot point.</summary>
    public void Awake()
    {
        m_slotItems = new string[m_slots.Length];
        Array.Fill(m_slotItems, "");
        m_slotCookedTime = new float[m_slots.Length];
        m_slotStatus = new Status[m_slots.Length];
    }

    /// <summary>Cooks the raw items on the slots by the network time passed since the last frame; a cooked item turns into its conversion's output.</summary>
    public void Update()
    {
        double now = ZNet.instance.GetTimeSeconds();
        float dt = m_lastCookTime > 0.0 ? (float)(now - m_lastCookTime) : 0f;
        m_lastCookTime = now;
        for (int slot = 0; slot < m_slotItems.Length; slot++)
        {
            ItemConversion conversion = m_slotStatus[slot] == Status.NotDone ? GetItemConversion(m_slotItems[slot]) : null;
            if (conversion == null)
            {
                continue;
            }
            m_slotCookedTime[slot] += dt;
            if (m_slotCookedTime[slot] >= conversion.m_cookTime)
            {
                m_slotItems[slot] = conversion.m_to.gameObject.name;
                m_slotStatus[slot] = Status.Done;
            }
        }
    }

    /// <summary>Takes the first done item off its slot.</summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        int slot = Array.IndexOf(m_slotStatus, Status.Done);
        if (hold || slot < 0)
        {
            return false;
        }
        SpawnItem(m_slotItems[slot], slot, user.transform.position);
        return true;
    }

    public ItemConversion GetItemConversion(string itemName)
    {
        foreach (ItemConversion conversion in m_conversion)
        {
            if (conversion.m_from != null && conversion.m_from.gameObject.name == itemName)
            {
                return conversion;
            }
        }
        return null;
    }

    /// <summary>Puts a raw item from the user's inventory into the first free slot.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        if (item == null || item.m_dropPrefab == null || GetItemConversion(item.m_dropPrefab.name) == null)
        {
            return false;
        }
        int slot = Array.IndexOf(m_slotItems, "");
        if (slot < 0)
        {
            return false;
        }
        m_slotItems[slot] = item.m_dropPrefab.name;
        m_slotCookedTime[slot] = 0f;
        m_slotStatus[slot] = Status.NotDone;
        user.GetInventory().RemoveOneItem(item);
        return true;
    }

    /// <summary>Takes the cooked item out of the slot and spawns it at the user's point (there is no physics to carry it over).</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SpawnItem(string name, int slot, Vector3 userPoint)
    {
        GameObject prefab = ObjectDB.instance.GetItemPrefab(name);
        if (prefab != null)
        {
            UnityEngine.Object.Instantiate(prefab, userPoint, Quaternion.identity);
        }
        if (slot >= 0 && slot < m_slotItems.Length)
        {
            m_slotItems[slot] = "";
        }
        if (slot >= 0 && slot < m_slotCookedTime.Length)
        {
            m_slotCookedTime[slot] = 0f;
        }
        if (slot >= 0 && slot < m_slotStatus.Length)
        {
            m_slotStatus[slot] = Status.NotDone;
        }
    }

    public void GetSlot(int slot, out string itemName, out float cookedTime, out Status status, out bool done)
    {
        itemName = slot >= 0 && slot < m_slotItems.Length ? m_slotItems[slot] : "";
        cookedTime = slot >= 0 && slot < m_slotCookedTime.Length ? m_slotCookedTime[slot] : 0f;
        status = slot >= 0 && slot < m_slotStatus.Length ? m_slotStatus[slot] : Status.NotDone;
        done = status != Status.NotDone;
    }
}
