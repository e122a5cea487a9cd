// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private static long m_uid = 1L;

    private List<ZNetPeer> m_peers = new List<ZNetPeer>();
    private List<string> m_adminList = new List<string>();
    private double m_netTime = 2040.0;
    private long m_worldUID = 1L;
    private bool m_isServer = true;
    private bool m_isDedicated;

    public static long GetUID()
    {
        return m_uid;
    }

    public void Awake()
    {
        instance = this;
    }

    public bool IsServer()
    {
        return m_isServer;
    }

    public bool IsDedicated()
    {
        return m_isDedicated;
    }

    public DateTime GetTime()
    {
        return new DateTime(TimeSpan.FromSeconds(m_netTime).Ticks);
    }

    public double GetTimeSeconds()
    {
        return m_netTime;
    }

    public ZNetPeer GetPeer(long uid)
    {
        foreach (ZNetPeer peer in m_peers)
        {
            if (peer.m_uid == uid)
            {
                return peer;
            }
        }
        return null;
    }

    public bool IsAdmin(string hostName)
    {
        return m_adminList.Contains(hostName);
    }

    public long GetWorldUID()
    {
        return m_worldUID;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Shutdown()
    {
        m_peers.Clear();
    }
}
