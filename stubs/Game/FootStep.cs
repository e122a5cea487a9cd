// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FootStep : MonoBehaviour
{
    [Serializable]
    public class StepEffect
    {
        public GameObject[] m_effectPrefabs = new GameObject[0];
    }

    public List<StepEffect> m_effects = new List<StepEffect>();
}
