// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class OfferingBowl : MonoBehaviour
{
    public ItemDrop m_bossItem;
    public int m_bossItems = 1;
    public GameObject m_bossPrefab;
    public ZNetView m_nview;
    public Humanoid m_interactUser;
}
