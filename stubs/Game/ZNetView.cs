// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;

    public static bool m_forceDisableInit;
    private static bool m_ghostInit;

    private ZDO m_zdo;
    private Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    public void Awake()
    {
        if (m_forceDisableInit || m_ghostInit)
        {
            return;
        }
        m_zdo = ZDOMan.instance.CreateNewZDO(ZNet.GetUID());
        LoadFields();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void LoadFields()
    {
    }

    public static void StartGhostInit()
    {
        m_ghostInit = true;
    }

    public static void FinishGhostInit()
    {
        m_ghostInit = false;
    }

    public bool IsValid()
    {
        return m_zdo != null;
    }

    public string GetPrefabName()
    {
        return Utils.GetPrefabName(gameObject);
    }

    public ZDO GetZDO()
    {
        return m_zdo;
    }

    public bool IsOwner()
    {
        return m_zdo != null && m_zdo.GetOwner() == ZNet.GetUID();
    }

    /// <summary>
    /// Empty here, while the game makes the local peer the object's owner.
    /// </summary>
    public void ClaimOwnership()
    {
    }

    public void Register(string name, Action<long> f)
    {
        m_functions[name.GetStableHashCode()] = f;
    }

    public void Register<T>(string name, Action<long, T> f)
    {
        m_functions[name.GetStableHashCode()] = f;
    }

    public void Register<T, U>(string name, Action<long, T, U> f)
    {
        m_functions[name.GetStableHashCode()] = f;
    }

    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        // This runs the handler here whatever targetID is, while the game routes the call to that
        // peer.
        ZRoutedRpc.Dispatch(m_functions, method, parameters);
    }

    public void InvokeRPC(string method, params object[] parameters)
    {
        InvokeRPC(m_zdo != null ? m_zdo.GetOwner() : Everybody, method, parameters);
    }
}
