// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Fermenter : MonoBehaviour
{
    public enum Status
    {
        Empty,
        Fermenting,
        Exposed,
        Ready
    }

    [Serializable]
    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public int m_producedItems = 4;
    }

    public float m_fermentationDuration = 2400f;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    /// <summary>Name of the item fermenting, empty when none.</summary>
    public string m_content = "";
    public double m_fermentationTime;
    public Status m_status = Status.Empty;

    public Status GetStatus()
    {
        return m_status;
    }

    public int GetContent()
    {
        return string.IsNullOrEmpty(m_content) ? 0 : m_content.GetStableHashCode();
    }

    public double GetFermentationTime()
    {
        return m_fermentationTime;
    }
}
