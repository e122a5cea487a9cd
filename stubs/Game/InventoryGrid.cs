// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class InventoryGrid : MonoBehaviour
{
    public enum Modifier
    {
        Select,
        Split,
        Move,
        Drag
    }

    public class Element
    {
        public Vector2i m_pos;
        public GameObject m_go;
    }

    public GameObject m_elementPrefab;

    private Inventory m_inventory;
    private readonly List<Element> m_elements = new List<Element>();

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        // Only the slot objects are rebuilt, and only when the grid size changes. No icons or
        // stack counts are drawn, unlike the game's grid, which refreshes every element from the
        // inventory.
        if (inventory == null || m_elements.Count == inventory.GetWidth() * inventory.GetHeight())
        {
            return;
        }
        foreach (Element element in m_elements)
        {
            Object.Destroy(element.m_go);
        }
        m_elements.Clear();
        for (int y = 0; y < inventory.GetHeight(); y++)
        {
            for (int x = 0; x < inventory.GetWidth(); x++)
            {
                GameObject go = m_elementPrefab != null ? Object.Instantiate(m_elementPrefab, transform) : new GameObject("element");
                go.transform.SetParent(transform, false);
                m_elements.Add(new Element { m_pos = new Vector2i(x, y), m_go = go });
            }
        }
    }
}
