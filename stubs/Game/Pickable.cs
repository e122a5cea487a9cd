// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public DropTable m_extraDrops = new DropTable();
    public string m_overrideName = "";
    public float m_respawnTimeMinutes;
    public bool m_dontScale;
    public EffectList m_pickEffector = new EffectList();
    public ZNetView m_nview;
    public bool m_picked;
    /// <summary>1 while the plant may be picked, 0 when disabled.</summary>
    public int m_enabled = 1;

    public string GetHoverName()
    {
        return m_overrideName;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        return m_picked ? "" : GetHoverName();
    }
}
