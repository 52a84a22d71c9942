// Stand-in for the game's ZNet (not the real game): this machine is the server and its only client. Awake opens the
// session (ZDOMan, ZRoutedRpc); the network clock runs with Time.time and carries over to the next ZNet (the world's
// time survives a scene reload).
using System;
using UnityEngine;

public partial class ZNet : MonoBehaviour
{
    public const double StartTime = 1000.0;
    private static ZNet m_instance;
    private static double s_worldTime = StartTime;
    private static readonly System.Random s_random = new System.Random();

    private double m_netTimeBase;
    private float m_timeBase;
    private ZDOMan m_zdoMan;
    private ZRoutedRpc m_routedRpc;

    public static ZNet instance => m_instance;

    public void Awake()
    {
        m_instance = this;
        m_netTimeBase = s_worldTime;
        m_timeBase = Time.time;
        if (ZDOMan.instance == null) m_zdoMan = new ZDOMan(s_random.Next(1, int.MaxValue) * 16L + 1);
        if (ZRoutedRpc.instance == null) m_routedRpc = new ZRoutedRpc();
    }

    public void OnDestroy()
    {
        if (m_instance != this) return;
        s_worldTime = GetTimeSeconds();
        m_instance = null;
        if (m_zdoMan != null && ZDOMan.instance == m_zdoMan) ZDOMan.instance = null;
        if (m_routedRpc != null && ZRoutedRpc.instance == m_routedRpc) ZRoutedRpc.instance = null;
    }

    public long GetUID() => ZDOMan.instance != null ? ZDOMan.instance.GetSessionID() : 0L;

    public double GetTimeSeconds() => m_netTimeBase + (Time.time - m_timeBase);
    public DateTime GetTime() => new DateTime((long)(GetTimeSeconds() * TimeSpan.TicksPerSecond));
}
