// Stand-in for the game's CircleProjector (not the real game): the ground circle of m_radius around a marker; the
// stand-in keeps the radius and draws nothing.
using UnityEngine;

public partial class CircleProjector : MonoBehaviour
{
    public float m_radius = 5f;
}
