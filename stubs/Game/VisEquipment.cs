// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
    public SkinnedMeshRenderer m_bodyModel;
    public Transform m_rightHand;
    public List<GameObject> m_chestItemInstances = new List<GameObject>();
    public List<GameObject> m_legItemInstances = new List<GameObject>();

    private int m_currentChestItemHash;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateEquipmentVisuals()
    {
        Humanoid humanoid = GetComponent<Humanoid>();
        // Only the chest slot is read here, while the game refreshes the visuals of every
        // equipment slot.
        int chest = humanoid != null && humanoid.m_chestItem != null && humanoid.m_chestItem.m_dropPrefab != null ? humanoid.m_chestItem.m_dropPrefab.name.GetStableHashCode() : 0;
        SetChestEquipped(chest);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool SetChestEquipped(int hash)
    {
        if (m_currentChestItemHash == hash)
        {
            return false;
        }
        m_currentChestItemHash = hash;
        return true;
    }
}
