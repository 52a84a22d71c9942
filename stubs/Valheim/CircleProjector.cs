// Stand-in for the game's CircleProjector (not the real game): marks a circle of m_radius on the ground with
// m_nrOfSegments copies of m_prefab, laid each frame onto whatever m_mask finds below them.
using System.Collections.Generic;
using UnityEngine;

public partial class CircleProjector : MonoBehaviour
{
    public float m_radius = 5f;
    public int m_nrOfSegments = 20;
    public GameObject m_prefab;
    public LayerMask m_mask;
    public List<GameObject> m_segments = new List<GameObject>();

    public void Start()
    {
        m_segments = new List<GameObject>();
        if (m_mask.value == 0) m_mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");
        CreateSegments();
    }

    public void Update() => UpdateSegments();

    public void CreateSegments()
    {
        foreach (GameObject segment in m_segments) if (segment != null) Destroy(segment);
        m_segments.Clear();
        if (m_prefab == null) return;
        for (int i = 0; i < m_nrOfSegments; i++) m_segments.Add(Instantiate(m_prefab, transform));
    }

    public void UpdateSegments()
    {
        if (m_segments.Count != (m_prefab != null ? m_nrOfSegments : 0)) CreateSegments();
        for (int i = 0; i < m_segments.Count; i++)
        {
            if (m_segments[i] == null) continue;
            float angle = i * Mathf.PI * 2f / m_segments.Count;
            Vector3 point = transform.position + new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)) * m_radius;
            if (Physics.Raycast(point + Vector3.up * 500f, Vector3.down, out RaycastHit hit, 1000f, m_mask.value, QueryTriggerInteraction.Ignore))
                point.y = hit.point.y;
            m_segments[i].transform.position = point;
            m_segments[i].transform.rotation = Quaternion.LookRotation(new Vector3(Mathf.Cos(angle), 0f, -Mathf.Sin(angle)), Vector3.up);
        }
    }

    public float GetRadius() => m_radius;
}
