// Stand-in for the game's ZRoutedRpc (not the real game): routed calls are delivered locally and at once, since this
// machine is every peer there is. A call to Everybody or to this session reaches the registered handler (sender = this
// session); one aimed at a ZDO reaches the handler its ZNetView registered.
using System;
using System.Collections.Generic;
using System.Globalization;

public partial class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;
    private readonly Dictionary<int, Action<long, object[]>> m_functions = new Dictionary<int, Action<long, object[]>>();

    public ZRoutedRpc()
    {
        instance = this;
    }

    public void Register<T, U, V>(string name, Action<long, T, U, V> f) =>
        m_functions[name.GetStableHashCode()] = (s, p) => f(s, RpcArgs.Get<T>(p, 0), RpcArgs.Get<U>(p, 1), RpcArgs.Get<V>(p, 2));

    public static long GetLocalID() => ZNet.instance != null ? ZNet.instance.GetUID() : ZDOMan.instance != null ? ZDOMan.instance.GetSessionID() : 0L;

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters) =>
        InvokeRoutedRPC(targetPeerID, ZDOID.None, methodName, parameters);

    public void InvokeRoutedRPC(long targetPeerID, ZDOID targetZDO, string methodName, params object[] parameters)
    {
        long local = GetLocalID();
        if (targetPeerID != Everybody && targetPeerID != local) return;
        if (targetZDO.IsNone())
        {
            if (m_functions.TryGetValue(methodName.GetStableHashCode(), out Action<long, object[]> f)) f(local, parameters);
            return;
        }
        UnityEngine.GameObject go = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(targetZDO) : null;
        ZNetView view = go != null ? go.GetComponent<ZNetView>() : null;
        if (view != null) view.HandleRPC(local, methodName, parameters);
    }
}

// Turns the boxed parameters of a call into the handler's types, as reading them off the wire would.
internal static class RpcArgs
{
    internal static T Get<T>(object[] parameters, int index)
    {
        object value = parameters != null && index < parameters.Length ? parameters[index] : null;
        if (value is T typed) return typed;
        if (value == null) return default;
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}
