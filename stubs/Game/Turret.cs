// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Turret : MonoBehaviour
{
    [Serializable]
    public class AmmoType
    {
        public ItemDrop m_ammo;
        public GameObject m_visual;
    }

    [Serializable]
    public class TrophyTarget
    {
        public ItemDrop m_item;
        public List<Character> m_targets = new List<Character>();
    }

    public List<AmmoType> m_allowedAmmo = new List<AmmoType>();
    public List<TrophyTarget> m_configTargets = new List<TrophyTarget>();
    public int m_maxAmmo = 40;

    public int m_ammo;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
    }

    /// <summary>The first allowed ammunition, or null when none is allowed.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ItemDrop FindAmmoItem()
    {
        foreach (AmmoType ammo in m_allowedAmmo)
        {
            if (ammo != null && ammo.m_ammo != null)
            {
                return ammo.m_ammo;
            }
        }
        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void RPC_AddAmmo(long sender, string name)
    {
        // The ammo name is never checked here, unlike the game, which rejects ammunition the
        // turret does not allow.
        if (m_ammo >= m_maxAmmo)
        {
            return;
        }
        m_ammo++;
    }
}
