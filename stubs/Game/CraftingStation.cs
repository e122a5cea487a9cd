// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class CraftingStation : MonoBehaviour
{
    private static List<CraftingStation> m_allStations = new List<CraftingStation>();

    public string m_name = "";
    public float m_useDistance = 2f;
    public float m_rangeBuild = 10f;
    public bool m_craftRequireRoof = true;
    public bool m_hasCraftTab;
    public bool m_upgrader;
    public EffectList m_repairItemDoneEffects = new EffectList();

    public void Awake()
    {
        m_allStations.Add(this);
    }

    public void OnDestroy()
    {
        m_allStations.Remove(this);
    }

    /// <summary>
    /// Checks only that there is a player; m_craftRequireRoof and showMessage are ignored, unlike
    /// the game, which refuses a station that has no roof.
    /// </summary>
    public bool CheckUsable(Player player, bool showMessage)
    {
        return player != null;
    }

    /// <summary>One, plus one for each kind of extension of this station (named after the same station) within the extension's reach.</summary>
    public int GetLevel(bool fromItems = true)
    {
        HashSet<string> kinds = new HashSet<string>();
        foreach (StationExtension extension in FindObjectsByType<StationExtension>(FindObjectsSortMode.None))
        {
            if (extension.m_craftingStation != null && extension.m_craftingStation.m_name == m_name &&
                Vector3.Distance(extension.transform.position, transform.position) < extension.m_maxStationDistance)
            {
                kinds.Add(extension.name);
            }
        }
        return 1 + kinds.Count;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool UseItem(Humanoid user, ItemDrop.ItemData item)
    {
        return false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void UpdateKnownStationsInRange(Player player)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        foreach (CraftingStation station in m_allStations)
        {
            if (station.m_name == name && Vector3.Distance(station.transform.position, point) < station.m_rangeBuild)
            {
                return station;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the first matching station in range in list order, not the nearest one as the game
    /// does.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static CraftingStation FindClosestStationInRange(string name, Vector3 point, float range)
    {
        foreach (CraftingStation station in m_allStations)
        {
            if (station.m_name == name && Vector3.Distance(station.transform.position, point) < range)
            {
                return station;
            }
        }
        return null;
    }
}
