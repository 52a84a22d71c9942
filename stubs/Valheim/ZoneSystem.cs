// Stand-in for the game's ZoneSystem (not the real game): the world's ground. Awake lays one flat box collider on the
// "terrain" layer whose top is at height 0; ground heights are found by a ray down onto the terrain layer.
using UnityEngine;

public partial class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    public float m_waterLevel = -30f;
    public float m_groundSize = 4000f;
    public GameObject m_ground;

    public void Awake()
    {
        instance = this;
        if (m_ground != null) return;
        m_ground = new GameObject("Terrain");
        m_ground.layer = LayerMask.NameToLayer("terrain");
        m_ground.transform.SetParent(transform, false);
        var box = m_ground.AddComponent<BoxCollider>();
        box.size = new Vector3(m_groundSize, 10f, m_groundSize);
        box.center = new Vector3(0f, -5f, 0f);
    }

    public void OnDestroy() { if (instance == this) instance = null; }

    public static int TerrainMask => LayerMask.GetMask("terrain");

    public float GetGroundHeight(Vector3 p)
    {
        return GetGroundHeight(p, out float height) ? height : 0f;
    }

    public bool GetGroundHeight(Vector3 p, out float height)
    {
        if (Physics.Raycast(new Vector3(p.x, 10000f, p.z), Vector3.down, out RaycastHit hit, 20000f, TerrainMask, QueryTriggerInteraction.Ignore))
        {
            height = hit.point.y;
            return true;
        }
        height = 0f;
        return false;
    }

    public bool GetSolidHeight(Vector3 p, out float height, int heightMargin = 1000)
    {
        int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");
        if (Physics.Raycast(new Vector3(p.x, p.y + heightMargin, p.z), Vector3.down, out RaycastHit hit, heightMargin * 2f, mask, QueryTriggerInteraction.Ignore))
        {
            height = hit.point.y;
            return true;
        }
        height = GetGroundHeight(p);
        return false;
    }

    public bool IsZoneLoaded(Vector3 point) => true;
    public bool IsBlocked(Vector3 p) => false;
}
