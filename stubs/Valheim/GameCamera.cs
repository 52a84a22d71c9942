// Stand-in for the game's GameCamera (not the real game): the world camera sits m_distance behind the local player's
// eye on its look line and looks along the player's look direction (Player.SetLookDir / m_lookYaw, m_lookPitch), so the
// screen centre is what the player aims at; LateUpdate sets the field of view from m_fov every frame.
using UnityEngine;

public partial class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    public Camera m_camera;
    public Camera m_skyCamera;
    public float m_fov = 65f;
    public float m_distance = 4f;
    public bool m_freeFly;

    public void Awake()
    {
        instance = this;
        m_camera = GetComponent<Camera>();
        if (m_camera == null) m_camera = gameObject.AddComponent<Camera>();
        if (m_skyCamera == null)
        {
            var sky = new GameObject("SkyCamera");
            sky.transform.SetParent(transform, false);
            m_skyCamera = sky.AddComponent<Camera>();
        }
        m_camera.fieldOfView = m_fov;
        m_skyCamera.fieldOfView = m_fov;
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public static bool InFreeFly() => instance != null && instance.m_freeFly;

    public void LateUpdate()
    {
        UpdateCamera();
        m_camera.fieldOfView = m_fov;
        if (m_skyCamera != null) m_skyCamera.fieldOfView = m_fov;
    }

    public void UpdateCamera()
    {
        Player player = Player.m_localPlayer;
        if (m_freeFly || player == null) return;
        Vector3 look = player.GetLookDir();
        Vector3 eye = player.GetEyePoint();
        Vector3 pos = eye - look * m_distance;
        if (ZoneSystem.instance != null) pos.y = Mathf.Max(pos.y, ZoneSystem.instance.GetGroundHeight(pos) + 0.3f);
        transform.position = pos;
        transform.rotation = Quaternion.LookRotation(look, Vector3.up);
    }
}
