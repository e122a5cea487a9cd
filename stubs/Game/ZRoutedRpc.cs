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
        Delegate f;
        if (!m_functions.TryGetValue(methodName.GetStableHashCode(), out f))
        {
            return;
        }
        object[] args = new object[parameters.Length + 1];
        args[0] = ZNet.GetUID();
        Array.Copy(parameters, 0, args, 1, parameters.Length);
        f.DynamicInvoke(args);
    }
}
