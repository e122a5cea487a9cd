// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    public enum SpawnMode
    {
        Full,
        Client,
        Ghost
    }

    [Serializable]
    public class ZoneVegetation
    {
        public string m_name = "veg";
        public GameObject m_prefab;
        public bool m_enable = true;
        public float m_min;
        public float m_max = 10f;
        public bool m_forcePlacement;
        public float m_scaleMin = 1f;
        public float m_scaleMax = 1f;
        public float m_randTilt;
        public float m_chanceToUseGroundTilt;
        public Heightmap.Biome m_biome;
        public Heightmap.BiomeArea m_biomeArea = Heightmap.BiomeArea.Everything;
        public bool m_blockCheck = true;
        public bool m_snapToStaticSolid;
        public float m_minAltitude = -1000f;
        public float m_maxAltitude = 1000f;
        public float m_minVegetation;
        public float m_maxVegetation;
        public bool m_surroundCheckVegetation;
        public float m_surroundCheckDistance = 20f;
        public int m_surroundCheckLayers = 2;
        public float m_surroundBetterThanAverage;
        public float m_minOceanDepth;
        public float m_maxOceanDepth;
        public float m_minTilt;
        public float m_maxTilt = 90f;
        public float m_terrainDeltaRadius;
        public float m_minTerrainDelta;
        public float m_maxTerrainDelta = 2f;
        public bool m_snapToWater;
        public float m_groundOffset;
        public int m_groupSizeMin = 1;
        public int m_groupSizeMax = 1;
        public float m_groupRadius;
        public bool m_inForest;
        public float m_forestTresholdMin;
        public float m_forestTresholdMax = 1f;
        public float m_minDistanceFromCenter;
        public float m_maxDistanceFromCenter;
        /// <summary>Name of the alternative biome this record belongs to; null for the base biome.</summary>
        public string AltBiomeParent;
    }

    [Serializable]
    public class ZoneLocation
    {
        public bool m_enable = true;
        public string m_prefabName;
        public SoftReferenceableAssets.SoftReference<GameObject> m_prefab;
        public Heightmap.Biome m_biome;
        public Heightmap.BiomeArea m_biomeArea = Heightmap.BiomeArea.Everything;
        public int m_quantity;
        public bool m_prioritized;
        public bool m_centerFirst;
        public bool m_unique;
        public string m_group = "";
        public float m_minDistanceFromSimilar;
        public string m_groupMax = "";
        public float m_maxDistanceFromSimilar;
        public bool m_iconAlways;
        public bool m_iconPlaced;
        public bool m_randomRotation = true;
        public bool m_slopeRotation;
        public bool m_snapToWater;
        public float m_exteriorRadius;
        public bool m_clearArea;
        public float m_minTerrainDelta;
        public float m_maxTerrainDelta = 2f;
        public float m_minimumVegetation;
        public float m_maximumVegetation = 1f;
        public bool m_surroundCheckVegetation;
        public float m_surroundCheckDistance = 20f;
        public int m_surroundCheckLayers = 2;
        public float m_surroundBetterThanAverage;
        public bool m_inForest;
        public float m_forestTresholdMin;
        public float m_forestTresholdMax = 1f;
        public float m_minDistance;
        public float m_maxDistance;
        public float m_minDistanceFromCenter;
        public float m_maxDistanceFromCenter;
        public float m_minAltitude = -1000f;
        public float m_maxAltitude = 1000f;
        /// <summary>Name of the alternative biome this record belongs to; null for the base biome.</summary>
        public string AltBiomeParent;
    }

    public static ZoneSystem instance;

    public List<ZoneVegetation> m_vegetation = new List<ZoneVegetation>();
    public List<ZoneLocation> m_locations = new List<ZoneLocation>();
    public List<AltBiomeList> m_altBiomeLists = new List<AltBiomeList>();
    public readonly HashSet<string> m_globalKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        SetupLocations();
    }

    /// <summary>Assembles the location list; the stand-in world has only the records the host put in m_locations.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SetupLocations()
    {
        m_locations.RemoveAll(x => x == null);
    }

    public ZoneLocation GetLocation(int hash)
    {
        foreach (ZoneLocation location in m_locations)
        {
            if (location != null && location.m_prefabName != null && location.m_prefabName.GetStableHashCode() == hash)
            {
                return location;
            }
        }
        return null;
    }

    public ZoneLocation GetLocation(string name)
    {
        foreach (ZoneLocation location in m_locations)
        {
            if (location != null && location.m_prefabName == name)
            {
                return location;
            }
        }
        return null;
    }

    /// <summary>Position of a placed location's map icon; the stand-in world places no locations.</summary>
    public bool GetLocationIcon(string name, out Vector3 pos)
    {
        pos = Vector3.zero;
        return false;
    }

    public bool GetGlobalKey(GlobalKeys key)
    {
        return GetGlobalKey(key.ToString());
    }

    public bool GetGlobalKey(string name)
    {
        return name != null && m_globalKeys.Contains(name);
    }
}
