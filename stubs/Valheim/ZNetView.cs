// Stand-in for the game's ZNetView (not the real game): ties a scene object to its ZDO. On Awake (or on first use, if
// another component of the object asks earlier) it takes a new ZDO owned by this session and registers with ZNetScene.
// RPCs dispatch locally to the handlers registered here.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;
    public static bool m_forceDisableInit;

    public bool m_persistent;

    // Kept per component instance (not in fields) so that a copy made by Instantiate never shares its source's ZDO or handlers.
    private sealed class NetState
    {
        internal bool initTried;
        internal ZDO zdo;
        internal readonly Dictionary<int, Action<long, object[]>> functions = new Dictionary<int, Action<long, object[]>>();
    }
    private static readonly ConditionalWeakTable<ZNetView, NetState> s_states = new ConditionalWeakTable<ZNetView, NetState>();
    private NetState State => s_states.GetValue(this, _ => new NetState());

    public void Awake() => Init();

    private void Init()
    {
        NetState state = State;
        if (state.initTried) return;
        state.initTried = true;
        if (m_forceDisableInit || gameObject.IsAsset || ZDOMan.instance == null) return;
        ZDO zdo = ZDOMan.instance.CreateNewZDO();
        state.zdo = zdo;
        if (ZNetScene.instance != null) ZNetScene.instance.AddInstance(zdo, this);
    }

    public void OnDestroy()
    {
        ZDO zdo = State.zdo;
        if (zdo != null && ZNetScene.instance != null) ZNetScene.instance.RemoveInstance(zdo, this);
    }

    public ZDO GetZDO() { Init(); return State.zdo; }
    public bool IsValid() { ZDO zdo = GetZDO(); return zdo != null && zdo.IsValid(); }
    public void ResetZDO() => State.zdo = null;
    public bool IsOwner() => IsValid() && State.zdo.IsOwner();
    public void ClaimOwnership() { if (IsValid() && ZDOMan.instance != null) State.zdo.SetOwner(ZDOMan.instance.GetSessionID()); }

    private void Put(string name, Action<long, object[]> f) => State.functions[name.GetStableHashCode()] = f;
    public void Register(string name, Action<long> f) => Put(name, (s, p) => f(s));
    public void Register<T>(string name, Action<long, T> f) => Put(name, (s, p) => f(s, RpcArgs.Get<T>(p, 0)));

    // To the object's owner: delivered here when this session owns it (a remote owner is not connected).
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (!IsValid()) return;
        if (!State.zdo.HasOwner() || State.zdo.IsOwner()) HandleRPC(ZRoutedRpc.GetLocalID(), method, parameters);
    }

    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (!IsValid()) return;
        if (targetID == Everybody || targetID == ZRoutedRpc.GetLocalID()) HandleRPC(ZRoutedRpc.GetLocalID(), method, parameters);
    }

    public void HandleRPC(long sender, string method, object[] parameters)
    {
        if (State.functions.TryGetValue(method.GetStableHashCode(), out Action<long, object[]> f)) f(sender, parameters);
    }
}
