// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class Raven : MonoBehaviour
{
    public class RavenText
    {
        public string m_key = "";
    }

    public static List<RavenText> m_tempTexts = new List<RavenText>();
}
