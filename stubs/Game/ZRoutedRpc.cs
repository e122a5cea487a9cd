// Stand-in for the game's own classes, written from this plug-in's calls.
using System;
using System.Collections.Generic;

public class ZRoutedRpc
{
    public static ZRoutedRpc instance = new ZRoutedRpc();

    private Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    public long GetServerPeerID()
    {
        return ZNet.GetUID();
    }

    public void Register<T>(string name, Action<long, T> f)
    {
        m_functions[name.GetStableHashCode()] = f;
    }

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        Dispatch(m_functions, methodName, parameters);
    }

    /// <summary>Runs a registered handler here, as sent by this peer, each package a fresh copy.</summary>
    internal static void Dispatch(Dictionary<int, Delegate> functions, string method, object[] parameters)
    {
        Delegate f;
        if (!functions.TryGetValue(method.GetStableHashCode(), out f))
        {
            return;
        }
        object[] args = new object[parameters.Length + 1];
        args[0] = ZNet.GetUID();
        for (int i = 0; i < parameters.Length; i++)
        {
            ZPackage package = parameters[i] as ZPackage;
            args[i + 1] = package != null ? new ZPackage(package.GetBase64()) : parameters[i];
        }
        f.DynamicInvoke(args);
    }
}
