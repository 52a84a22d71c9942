// Stand-in for the game's network objects (not the real game): ZDOID, ZDO (an object's synced key/value data with an
// owner), ZDOMan (this machine's ZDOs) and ZDOVars (hashed key names). One machine is server and client: ZDOs are kept
// here, owned by this session unless a run sets another owner.
using System;
using System.Collections.Generic;

[Serializable]
public partial struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);
    private long m_userID;
    private uint m_id;

    public ZDOID(long userID, uint id) { m_userID = userID; m_id = id; }

    public bool IsNone() => m_userID == 0L && m_id == 0u;

    public static bool operator ==(ZDOID a, ZDOID b) => a.m_userID == b.m_userID && a.m_id == b.m_id;
    public static bool operator !=(ZDOID a, ZDOID b) => !(a == b);
    public bool Equals(ZDOID other) => this == other;
    public override bool Equals(object obj) => obj is ZDOID other && this == other;
    public override int GetHashCode() => m_userID.GetHashCode() ^ (int)m_id * 486187739;
    public override string ToString() => m_userID + ":" + m_id;
}

public partial class ZDO
{
    public ZDOID m_uid;
    private long m_owner;
    internal bool m_valid = true;

    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    private readonly Dictionary<int, ZDOID> m_zdoids = new Dictionary<int, ZDOID>();
    private readonly Dictionary<int, byte[]> m_bytes = new Dictionary<int, byte[]>();

    public ZDO(ZDOID uid) { m_uid = uid; }

    public bool IsValid() => m_valid;

    public void SetOwner(long uid) => m_owner = uid;
    public bool HasOwner() => m_owner != 0L;
    public bool IsOwner() => ZDOMan.instance != null && m_owner == ZDOMan.instance.GetSessionID();


    /// <summary>
    /// Put only writes the local dictionary. The game's ZDO also raises its data revision when a
    /// value changes, so that ZDOMan sends the change to peers; this stub never does.
    /// </summary>
    private static void Put<T>(Dictionary<int, T> map, int hash, T value) => map[hash] = value;
    private static T Take<T>(Dictionary<int, T> map, int hash, T defaultValue) => map.TryGetValue(hash, out T v) ? v : defaultValue;

    public void Set(string name, float value) => Put(m_floats, name.GetStableHashCode(), value);
    public void Set(string name, int value) => Put(m_ints, name.GetStableHashCode(), value);
    public void Set(string name, long value) => Put(m_longs, name.GetStableHashCode(), value);
    public void Set(string name, bool value) => Put(m_ints, name.GetStableHashCode(), value ? 1 : 0);
    public void Set(string name, string value) => Put(m_strings, name.GetStableHashCode(), value ?? "");
    public void Set(string name, ZDOID value) => Put(m_zdoids, name.GetStableHashCode(), value);
    public void Set(int hash, float value) => Put(m_floats, hash, value);
    public void Set(int hash, int value) => Put(m_ints, hash, value);
    public void Set(int hash, long value) => Put(m_longs, hash, value);
    public void Set(int hash, bool value) => Put(m_ints, hash, value ? 1 : 0);
    public void Set(int hash, string value) => Put(m_strings, hash, value ?? "");
    public void Set(int hash, byte[] value) => Put(m_bytes, hash, value);

    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(name.GetStableHashCode(), defaultValue);
    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
    public ZDOID GetZDOID(string name) => GetZDOID(name.GetStableHashCode());
    public float GetFloat(int hash, float defaultValue = 0f) => Take(m_floats, hash, defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => Take(m_ints, hash, defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Take(m_longs, hash, defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out int v) ? v != 0 : defaultValue;
    public string GetString(int hash, string defaultValue = "") => Take(m_strings, hash, defaultValue);
    public ZDOID GetZDOID(int hash) => Take(m_zdoids, hash, ZDOID.None);
    public byte[] GetByteArray(int hash, byte[] defaultValue = null) => Take(m_bytes, hash, defaultValue);
}

public partial class ZDOMan
{
    public static ZDOMan instance;
    private readonly long m_sessionID;
    private uint m_nextUid = 1;
    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();

    public ZDOMan(long sessionID)
    {
        m_sessionID = sessionID;
        instance = this;
    }

    public long GetSessionID() => m_sessionID;

    public ZDO CreateNewZDO()
    {
        ZDOID uid;
        do uid = new ZDOID(m_sessionID, m_nextUid++); while (m_objectsByID.ContainsKey(uid));
        ZDO zdo = new ZDO(uid);
        zdo.SetOwner(m_sessionID);
        m_objectsByID[uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => id.IsNone() ? null : m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;

    public void DestroyZDO(ZDO zdo)
    {
        if (zdo == null) return;
        zdo.m_valid = false;
        m_objectsByID.Remove(zdo.m_uid);
    }
}

public static partial class ZDOVars
{
    /// <summary>
    /// These key hashes come from this stub's GetStableHashCode, which is not the game's string
    /// hash. They match only keys hashed by the same function here, not the values the game uses
    /// for the same names.
    /// </summary>
    public static readonly int s_ammoType = "ammoType".GetStableHashCode();
    public static readonly int s_items = "items".GetStableHashCode();
    public static readonly int s_inUse = "inUse".GetStableHashCode();
    public static readonly int s_durability = "durability".GetStableHashCode();
    public static readonly int s_stack = "stack".GetStableHashCode();
    public static readonly int s_quality = "quality".GetStableHashCode();
    public static readonly int s_variant = "variant".GetStableHashCode();
    public static readonly int s_crafterID = "crafterID".GetStableHashCode();
    public static readonly int s_crafterName = "crafterName".GetStableHashCode();
    public static readonly int s_customData = "customData".GetStableHashCode();
    public static readonly int s_worldLevel = "worldLevel".GetStableHashCode();
    public static readonly int s_pickedUp = "pickedUp".GetStableHashCode();
}
