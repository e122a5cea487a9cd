// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using UnityEngine;

[Serializable]
public class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public bool m_attach;
        public bool m_follow;
        public bool m_inheritParentRotation;
        public bool m_inheritParentScale;
        public bool m_randomRotation;
        public bool m_scale;
        public string m_childTransform = "";
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];
}
