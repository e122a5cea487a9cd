// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class StationExtension : MonoBehaviour
{
    public CraftingStation m_craftingStation;
    public float m_maxStationDistance = 5f;
    public GameObject m_connectionPrefab;
}
