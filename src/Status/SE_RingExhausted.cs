namespace Brivovel.Status;
using UnityEngine;

/// <summary>
/// Uses dynamicTTL and dynamicIcon in place of the stats effect's defaults when they are set.
/// </summary>
public class SE_RingExhausted : SE_Stats
{
    public float dynamicTTL;
    public Sprite dynamicIcon;

    public override void Setup(Character character)
    {
        base.Setup(character);
        if (dynamicTTL > 0f) m_ttl = dynamicTTL;
        if (dynamicIcon != null) m_icon = dynamicIcon;
    }
}
