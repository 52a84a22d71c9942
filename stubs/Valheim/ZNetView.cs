// Stand-in for the game's ZNetView (not the real game): ties a scene object to its ZDO. On Awake (or on first use, if
// another component of the object asks earlier) it takes a new ZDO owned by this session, or the ZDO ZNetScene is
// creating the object for, and registers with ZNetScene. RPCs dispatch locally to the handlers registered here.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;
    public static bool m_forceDisableInit;
    public static ZDO m_initZDO;

    public bool m_persistent;
    public bool m_distant;
    public ZDO.ObjectType m_type;
    public bool m_syncInitialScale;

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
        if (m_forceDisableInit || gameObject.IsAsset) return;
        ZDO zdo = m_initZDO;
        m_initZDO = null;
        if (zdo == null)
        {
            if (ZDOMan.instance == null) return;
            zdo = ZDOMan.instance.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());
            zdo.m_persistent = m_persistent;
            zdo.m_distant = m_distant;
            zdo.m_type = m_type;
            zdo.SetRotation(transform.rotation);
            if (m_syncInitialScale) zdo.Set(ZDOVars.s_scale, transform.localScale);
        }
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
    public bool HasOwner() => IsValid() && State.zdo.HasOwner();
    public void ClaimOwnership() { if (IsValid() && ZDOMan.instance != null) State.zdo.SetOwner(ZDOMan.instance.GetSessionID()); }
    public GameObject GetPrefab() => ZNetScene.instance != null && IsValid() ? ZNetScene.instance.GetPrefab(State.zdo.GetPrefab()) : null;
    public void Destroy() { if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject); else UnityEngine.Object.Destroy(gameObject); }

    private void Put(string name, Action<long, object[]> f) => State.functions[name.GetStableHashCode()] = f;
    public void Register(string name, Action<long> f) => Put(name, (s, p) => f(s));
    public void Register<T>(string name, Action<long, T> f) => Put(name, (s, p) => f(s, RpcArgs.Get<T>(p, 0)));
    public void Register<T, U>(string name, Action<long, T, U> f) => Put(name, (s, p) => f(s, RpcArgs.Get<T>(p, 0), RpcArgs.Get<U>(p, 1)));
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) =>
        Put(name, (s, p) => f(s, RpcArgs.Get<T>(p, 0), RpcArgs.Get<U>(p, 1), RpcArgs.Get<V>(p, 2)));
    public void Register<T, U, V, B>(string name, Action<long, T, U, V, B> f) =>
        Put(name, (s, p) => f(s, RpcArgs.Get<T>(p, 0), RpcArgs.Get<U>(p, 1), RpcArgs.Get<V>(p, 2), RpcArgs.Get<B>(p, 3)));
    public void Unregister(string name) => State.functions.Remove(name.GetStableHashCode());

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
