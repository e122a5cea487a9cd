// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class TextViewer : MonoBehaviour
{
    public enum Style
    {
        Rune
    }

    public static TextViewer instance;

    public void Awake()
    {
        instance = this;
    }

    public void ShowText(Style style, string topic, string text, bool autoHide)
    {
        System.Console.WriteLine(Localization.instance.Localize(topic) + "\n" + Localization.instance.Localize(text));
    }
}
