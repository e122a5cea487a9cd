// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
        public bool m_attach;
        public bool m_scale;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        List<GameObject> created = new List<GameObject>();
        foreach (EffectData effect in m_effectPrefabs)
        {
            if (effect != null && effect.m_enabled && effect.m_prefab != null && (effect.m_variant < 0 || variant < 0 || effect.m_variant == variant))
            {
                // Parents every effect to baseParent and ignores m_attach, m_scale and scale,
                // unlike the game, which parents only attached effects.
                created.Add(UnityEngine.Object.Instantiate(effect.m_prefab, basePos, baseRot, baseParent));
            }
        }
        return created.ToArray();
    }

    public bool HasEffects()
    {
        if (m_effectPrefabs == null)
        {
            return false;
        }
        foreach (EffectData effect in m_effectPrefabs)
        {
            if (effect != null && effect.m_enabled && effect.m_prefab != null)
            {
                return true;
            }
        }
        return false;
    }
}
