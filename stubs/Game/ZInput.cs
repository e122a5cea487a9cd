// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using UnityEngine;

public class ZInput
{
    // Buttons held down, and buttons pressed in this frame; the host has no input device, so whoever
    // drives it presses them here.
    public static readonly HashSet<string> s_heldButtons = new HashSet<string>();
    public static readonly HashSet<string> s_pressedButtons = new HashSet<string>();

    public static bool GetButton(string name)
    {
        return s_heldButtons.Contains(name);
    }

    public static bool GetButtonDown(string name)
    {
        return s_pressedButtons.Contains(name);
    }

    /// <summary>A key reads as the engine's input reads it.</summary>
    public static bool GetKey(KeyCode key, bool logWarning = true)
    {
        return Input.GetKey(key);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static float GetMouseScrollWheel()
    {
        return 0f;
    }
}
