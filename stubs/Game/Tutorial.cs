// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Tutorial : MonoBehaviour
{
    [Serializable]
    public class TutorialText
    {
        public string m_name = "";
        public string m_globalKeyTrigger = "";
        public string m_tutorialTrigger = "";
        public string m_topic = "";
        public string m_label = "";
        public bool m_isMunin;
        public string m_text = "";
    }

    public List<TutorialText> m_texts = new List<TutorialText>();

    private static Tutorial m_instance;

    public static Tutorial instance
    {
        get { return m_instance; }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_instance = this;
    }

    public void ShowText(string name, bool force)
    {
        foreach (TutorialText text in m_texts)
        {
            if (text.m_name == name)
            {
                Player player = Player.m_localPlayer;
                if (player != null && (force || !player.m_shownTutorials.Contains(name)))
                {
                    player.m_shownTutorials.Add(name);
                    player.Message(MessageHud.MessageType.Center, text.m_topic);
                }
                return;
            }
        }
    }
}
