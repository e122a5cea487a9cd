// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;

public class ZInput
{
    public static bool GetButton(string name)
    {
        return false;
    }

    public static bool GetButtonDown(string name)
    {
        return false;
    }

    public static bool GetKey(KeyCode key, bool logWarning = true)
    {
        return false;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static float GetMouseScrollWheel()
    {
        return 0f;
    }
}
