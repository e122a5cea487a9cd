// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class TreeBase : MonoBehaviour
{
    public float m_health = 1f;
    public int m_minToolTier;
    public GameObject m_stubPrefab;
    public GameObject m_logPrefab;
    public DropTable m_dropWhenDestroyed = new DropTable();
}
