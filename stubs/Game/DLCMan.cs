// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class DLCMan : MonoBehaviour
{
    public static DLCMan instance;

    public void Awake()
    {
        instance = this;
    }

    /// <summary>The stand-in host owns every piece of content.</summary>
    public bool IsDLCInstalled(string name)
    {
        return true;
    }
}
