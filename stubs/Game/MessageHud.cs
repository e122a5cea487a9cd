// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MessageHud : MonoBehaviour
{
    public static MessageHud instance;

    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }

    private GameObject m_biomeMsgInstance;
    private Queue<string> m_unlockMsgQueue = new Queue<string>();

    public void Awake()
    {
        instance = this;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool insertFirst = false, bool skipDuplicates = false)
    {
        // Writes the localized text to the console, adding " xN" for a positive amount, and
        // ignores icon, insertFirst and skipDuplicates; the game draws it on the HUD.
        string line = Localization.instance.Localize(text);
        System.Console.WriteLine(amount > 0 ? line + " x" + amount : line);
    }

    public void ShowBiomeFoundMsg(string text, bool playStinger)
    {
        System.Console.WriteLine(Localization.instance.Localize(text));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void QueueUnlockMsg(Sprite icon, string topic, string description)
    {
        m_unlockMsgQueue.Enqueue(Localization.instance.Localize(topic) + ": " + Localization.instance.Localize(description));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void UpdateBiomeFound(float dt)
    {
    }
}
