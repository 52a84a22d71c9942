// Stand-in for the game's ZoneSystem (not the real game): the world's ground. Awake lays one flat box collider on the
// "terrain" layer whose top is at height 0; ground heights are found by a ray down onto the terrain layer.
using UnityEngine;

public partial class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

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
        if (Physics.Raycast(new Vector3(p.x, 10000f, p.z), Vector3.down, out RaycastHit hit, 20000f, TerrainMask, QueryTriggerInteraction.Ignore))
            return hit.point.y;
        return 0f;
    }
}
