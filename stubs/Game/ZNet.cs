// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private const double StartTime = 2040.0;

    public static long GetUID()
    {
        return 1L;
    }

    public void Awake()
    {
        instance = this;
    }

    public bool IsServer()
    {
        return true;
    }

    public bool IsDedicated()
    {
        return false;
    }

    public DateTime GetTime()
    {
        return new DateTime(TimeSpan.FromSeconds(GetTimeSeconds()).Ticks);
    }

    /// <summary>The network time starts at a fixed hour of the world and advances with the engine's frames.</summary>
    public double GetTimeSeconds()
    {
        return StartTime + Time.time;
    }

    /// <summary>The stand-in has no connected peers.</summary>
    public ZNetPeer GetPeer(long uid)
    {
        return null;
    }

    /// <summary>The stand-in's admin list is empty.</summary>
    public bool IsAdmin(string hostName)
    {
        return false;
    }

    public long GetWorldUID()
    {
        return 1L;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Shutdown()
    {
    }
}
