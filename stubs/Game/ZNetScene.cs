// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        foreach (GameObject prefab in m_prefabs)
        {
            if (prefab != null)
            {
                m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
            }
        }
        foreach (GameObject prefab in m_nonNetViewPrefabs)
        {
            if (prefab != null)
            {
                m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
            }
        }
    }

    public GameObject GetPrefab(string name)
    {
        return GetPrefab(name.GetStableHashCode());
    }

    public GameObject GetPrefab(int hash)
    {
        GameObject prefab;
        if (m_namedPrefabs.TryGetValue(hash, out prefab))
        {
            return prefab;
        }
        return null;
    }
}
