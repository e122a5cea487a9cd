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

    public List<AmmoType> m_allowedAmmo = new List<AmmoType>();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
    }
}
