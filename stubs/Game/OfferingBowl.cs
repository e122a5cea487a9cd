// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class OfferingBowl : MonoBehaviour
{
    public ItemDrop m_bossItem;
    public int m_bossItems = 1;
    public GameObject m_bossPrefab;
    public ZNetView m_nview;
    public Humanoid m_interactUser;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_nview = GetComponentInParent<ZNetView>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void InitiateSpawnBoss(Vector3 point, bool removeItemsFromInventory)
    {
        if (removeItemsFromInventory && m_interactUser != null)
        {
            m_interactUser.GetInventory().RemoveItem(m_bossItem.m_itemData.m_shared.m_name, m_bossItems);
        }
        // Spawns the boss at once, without the delay and effects the game uses before the boss
        // appears.
        Instantiate(m_bossPrefab, point, Quaternion.identity);
    }
}
