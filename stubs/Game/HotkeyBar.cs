// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class HotkeyBar : MonoBehaviour
{
    private class ElementData
    {
        public GameObject m_go;
    }

    private readonly List<ElementData> m_elements = new List<ElementData>();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void UpdateIcons(Player player)
    {
    }
}
