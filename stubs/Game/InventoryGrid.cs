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
}
