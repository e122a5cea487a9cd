// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class Menu : MonoBehaviour
{
    /// <summary>The stand-in has no pause menu on screen.</summary>
    public static bool IsVisible()
    {
        return false;
    }
}
