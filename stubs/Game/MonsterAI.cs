// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class MonsterAI : BaseAI
{
    public List<ItemDrop> m_consumeItems = new List<ItemDrop>();
    public Character m_targetCreature;

    /// <summary>
    /// Only drops a dead target; the game runs the full monster behaviour here.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public override bool UpdateAI(float dt)
    {
        if (!base.UpdateAI(dt))
        {
            return false;
        }
        if (m_targetCreature != null && m_targetCreature.IsDead())
        {
            m_targetCreature = null;
        }
        return true;
    }
}
