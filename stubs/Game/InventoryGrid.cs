// Stand-in for the game's own classes, written from this plug-in's calls.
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

    public GameObject m_elementPrefab;

    private Inventory m_inventory;

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
    }
}
