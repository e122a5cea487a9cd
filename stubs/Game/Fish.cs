// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Fish : MonoBehaviour
{
    [Serializable]
    public class BaitSetting
    {
        public ItemDrop m_bait;
        public float m_chance;
    }

    public float m_minDepth = 1f;
    public float m_maxDepth = 4f;
    public float m_staminaUse = 1f;
    public float m_escapeStaminaUse = 2f;
    public float m_escapeMaxPerLevel = 1.5f;
    public List<BaitSetting> m_baits = new List<BaitSetting>();

    private ItemDrop m_itemDrop;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_itemDrop = GetComponent<ItemDrop>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void OnHooked(FishingFloat ff)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Escape()
    {
    }

    public bool Pickup(Humanoid character)
    {
        if (character == null || m_itemDrop == null)
        {
            return false;
        }
        return character.Pickup(gameObject, false, false);
    }
}
