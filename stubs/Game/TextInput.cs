// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class TextInput : MonoBehaviour
{
    public static TextInput instance;

    private bool m_visibleFrame;

    public void Awake()
    {
        instance = this;
    }

    public static bool IsVisible()
    {
        return instance != null && instance.m_visibleFrame;
    }

    public void RequestText(TextReceiver sign, string topic, int charLimit)
    {
        m_visibleFrame = true;
    }
}
