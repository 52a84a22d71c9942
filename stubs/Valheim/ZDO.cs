// Stand-in for the game's network objects (not the real game): ZDOID, ZDO (an object's synced key/value data with an
// owner), ZDOMan (this machine's ZDOs) and ZDOVars (hashed key names). One machine is server and client: ZDOs are kept
// here, owned by this session unless a run sets another owner.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);
    private long m_userID;
    private uint m_id;

    public ZDOID(long userID, uint id) { m_userID = userID; m_id = id; }

    public long UserID => m_userID;
    public uint ID => m_id;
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
    public enum ObjectType { Default, Prioritized, Solid, Terrain }

    public ZDOID m_uid;
    public bool m_persistent;
    public bool m_distant;
    public ObjectType m_type;
    private long m_owner;
    private int m_prefab;
    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;
    internal bool m_valid = true;

    private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
    private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
    private readonly Dictionary<int, long> m_longs = new Dictionary<int, long>();
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    private readonly Dictionary<int, Vector3> m_vecs = new Dictionary<int, Vector3>();
    private readonly Dictionary<int, Quaternion> m_quats = new Dictionary<int, Quaternion>();
    private readonly Dictionary<int, ZDOID> m_zdoids = new Dictionary<int, ZDOID>();
    private readonly Dictionary<int, byte[]> m_bytes = new Dictionary<int, byte[]>();

    public ZDO(ZDOID uid, Vector3 position) { m_uid = uid; m_position = position; }

    public bool IsValid() => m_valid;
    public bool Persistent => m_persistent;

    public long GetOwner() => m_owner;
    public void SetOwner(long uid) => m_owner = uid;
    public bool HasOwner() => m_owner != 0L;
    public bool IsOwner() => ZDOMan.instance != null && m_owner == ZDOMan.instance.GetSessionID();

    public int GetPrefab() => m_prefab;
    public void SetPrefab(int prefab) => m_prefab = prefab;
    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 pos) => m_position = pos;
    public Quaternion GetRotation() => m_rotation;
    public void SetRotation(Quaternion rot) => m_rotation = rot;

    private static void Put<T>(Dictionary<int, T> map, int hash, T value) => map[hash] = value;
    private static T Take<T>(Dictionary<int, T> map, int hash, T defaultValue) => map.TryGetValue(hash, out T v) ? v : defaultValue;

    public void Set(string name, float value) => Put(m_floats, name.GetStableHashCode(), value);
    public void Set(string name, int value) => Put(m_ints, name.GetStableHashCode(), value);
    public void Set(string name, long value) => Put(m_longs, name.GetStableHashCode(), value);
    public void Set(string name, bool value) => Put(m_ints, name.GetStableHashCode(), value ? 1 : 0);
    public void Set(string name, string value) => Put(m_strings, name.GetStableHashCode(), value ?? "");
    public void Set(string name, Vector3 value) => Put(m_vecs, name.GetStableHashCode(), value);
    public void Set(string name, Quaternion value) => Put(m_quats, name.GetStableHashCode(), value);
    public void Set(string name, ZDOID value) => Put(m_zdoids, name.GetStableHashCode(), value);
    public void Set(string name, byte[] value) => Put(m_bytes, name.GetStableHashCode(), value);
    public void Set(int hash, float value) => Put(m_floats, hash, value);
    public void Set(int hash, int value) => Put(m_ints, hash, value);
    public void Set(int hash, long value) => Put(m_longs, hash, value);
    public void Set(int hash, bool value) => Put(m_ints, hash, value ? 1 : 0);
    public void Set(int hash, string value) => Put(m_strings, hash, value ?? "");
    public void Set(int hash, Vector3 value) => Put(m_vecs, hash, value);
    public void Set(int hash, Quaternion value) => Put(m_quats, hash, value);
    public void Set(int hash, ZDOID value) => Put(m_zdoids, hash, value);
    public void Set(int hash, byte[] value) => Put(m_bytes, hash, value);

    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(name.GetStableHashCode(), defaultValue);
    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
    public Vector3 GetVec3(string name, Vector3 defaultValue) => GetVec3(name.GetStableHashCode(), defaultValue);
    public Quaternion GetQuaternion(string name, Quaternion defaultValue) => GetQuaternion(name.GetStableHashCode(), defaultValue);
    public ZDOID GetZDOID(string name) => GetZDOID(name.GetStableHashCode());
    public byte[] GetByteArray(string name, byte[] defaultValue = null) => GetByteArray(name.GetStableHashCode(), defaultValue);
    public float GetFloat(int hash, float defaultValue = 0f) => Take(m_floats, hash, defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => Take(m_ints, hash, defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Take(m_longs, hash, defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out int v) ? v != 0 : defaultValue;
    public string GetString(int hash, string defaultValue = "") => Take(m_strings, hash, defaultValue);
    public Vector3 GetVec3(int hash, Vector3 defaultValue) => Take(m_vecs, hash, defaultValue);
    public Quaternion GetQuaternion(int hash, Quaternion defaultValue) => Take(m_quats, hash, defaultValue);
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

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        ZDOID uid;
        do uid = new ZDOID(m_sessionID, m_nextUid++); while (m_objectsByID.ContainsKey(uid));
        ZDO zdo = CreateNewZDO(uid, position, prefabHash);
        zdo.SetOwner(m_sessionID);
        return zdo;
    }

    // A ZDO under a given id, as one arriving from another peer: no owner until SetOwner.
    public ZDO CreateNewZDO(ZDOID uid, Vector3 position, int prefabHash = 0)
    {
        ZDO zdo = new ZDO(uid, position);
        zdo.SetPrefab(prefabHash);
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

    // No other peer is connected, so there is no one to send it to.
    public void ForceSendZDO(ZDOID id) { }
}

public static partial class ZDOVars
{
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
    public static readonly int s_spawnTime = "spawntime".GetStableHashCode();
    public static readonly int s_scale = "scale".GetStableHashCode();
}
