// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using UnityEngine;

public class TerrainOp : MonoBehaviour
{
    [Serializable]
    public class Settings
    {
        public bool m_level;
        public float m_levelRadius = 2f;
        public bool m_raise;
        public float m_raiseRadius = 2f;
        public bool m_smooth;
        public float m_smoothRadius = 2f;
        public bool m_paintCleared = true;
        public float m_paintRadius = 2f;
    }

    public Settings m_settings = new Settings();
}
