// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class TextInput : MonoBehaviour
{
    public static TextInput instance;

    private bool m_visibleFrame;
    private TextReceiver m_queuedSign;
    private int m_charLimit;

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
        m_queuedSign = sign;
        m_charLimit = charLimit;
        m_visibleFrame = true;
    }

    /// <summary>
    /// Stand-in only: the host types a text and presses enter. The prompt closes, then its receiver
    /// gets the text, cut to the prompt's character limit as the input field would hold it.
    /// </summary>
    public void Submit(string text)
    {
        TextReceiver receiver = m_queuedSign;
        m_queuedSign = null;
        m_visibleFrame = false;
        if (receiver != null)
        {
            receiver.SetText(m_charLimit > 0 && text.Length > m_charLimit ? text.Substring(0, m_charLimit) : text);
        }
    }
}
