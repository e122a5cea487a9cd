// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClutterSystem : MonoBehaviour
{
    [Serializable]
    public class Clutter
    {
        public string m_name = "";
        public bool m_enabled = true;
        public GameObject m_prefab;
    }

    public static ClutterSystem instance;

    public List<Clutter> m_clutter = new List<Clutter>();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Empty in this stub, whereas the game rebuilds grass within the radius.
    /// </summary>
    public void ResetGrass(Vector3 center, float radius)
    {
    }
}
