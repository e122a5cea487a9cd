// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Incinerator : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }

    [Serializable]
    public class IncineratorConversion
    {
        public List<Requirement> m_requirements = new List<Requirement>();
        public ItemDrop m_result;
        public int m_priority;
        public bool m_requireOnlyOneIngredient;
    }

    public List<IncineratorConversion> m_conversions = new List<IncineratorConversion>();
}
