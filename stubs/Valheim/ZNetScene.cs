// Stand-in for the game's ZNetScene (not the real game): the network prefab register (by name hash, built on Awake from
// m_prefabs) and the map from ZDOs to the scene objects that show them.
using System.Collections.Generic;
using UnityEngine;

public partial class ZNetScene : MonoBehaviour
{
    private static ZNetScene m_instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    public Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    public static ZNetScene instance => m_instance;

    public void Awake()
    {
        m_instance = this;
        m_namedPrefabs = new Dictionary<int, GameObject>();
        m_instances = new Dictionary<ZDO, ZNetView>();
        foreach (GameObject prefab in m_prefabs) AddNamed(prefab);
        foreach (ZNetView view in FindObjectsOfType<ZNetView>())
            if (view.GetZDO() != null) m_instances[view.GetZDO()] = view;
    }

    private void AddNamed(GameObject prefab)
    {
        if (prefab == null) return;
        // This hash also comes from the stub's GetStableHashCode, so a prefab hash taken from the
        // game's own data finds nothing here.
        int hash = prefab.name.GetStableHashCode();
        if (m_namedPrefabs.ContainsKey(hash)) Debug.LogWarning("ZNetScene: two prefabs named " + prefab.name);
        else m_namedPrefabs.Add(hash, prefab);
    }

    public void OnDestroy() { if (m_instance == this) m_instance = null; }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());
    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out GameObject prefab) && prefab != null ? prefab : null;

    public void AddInstance(ZDO zdo, ZNetView nview) { if (zdo != null) m_instances[zdo] = nview; }
    public void RemoveInstance(ZDO zdo, ZNetView nview) { if (zdo != null && m_instances.TryGetValue(zdo, out ZNetView v) && ReferenceEquals(v, nview)) m_instances.Remove(zdo); }

    public GameObject FindInstance(ZDO zdo) => zdo != null && m_instances.TryGetValue(zdo, out ZNetView v) && v != null ? v.gameObject : null;
    public GameObject FindInstance(ZDOID id) => ZDOMan.instance != null ? FindInstance(ZDOMan.instance.GetZDO(id)) : null;

    // The owner destroys the ZDO with its object; anyone else only drops its local copy.
    public void Destroy(GameObject go)
    {
        if (go == null) return;
        ZNetView nview = go.GetComponent<ZNetView>();
        if (nview != null && nview.GetZDO() != null)
        {
            ZDO zdo = nview.GetZDO();
            RemoveInstance(zdo, nview);
            nview.ResetZDO();
            if (zdo.IsOwner() && ZDOMan.instance != null) ZDOMan.instance.DestroyZDO(zdo);
        }
        Object.Destroy(go);
    }
}
