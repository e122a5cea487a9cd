// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public static class ZLog
{
    public static void LogWarning(object o)
    {
        Debug.LogWarning(o);
    }
}
