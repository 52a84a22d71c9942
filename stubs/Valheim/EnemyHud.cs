// Stand-in for the game's EnemyHud (not the real game): a health bar with a name for each creature near the local
// player, kept in m_huds and refreshed by UpdateHuds every LateUpdate; a bar shows for m_hoverShowDuration seconds after
// the creature was hit or looked at (ShowHud), and while it is alerted.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class EnemyHud : MonoBehaviour
{
    public partial class HudData
    {
        public Character m_character;
        public BaseAI m_ai;
        public GameObject m_gui;
        public Image m_healthFast;
        public TMP_Text m_name;
        public float m_hoverTimer = 99999f;
    }

    public static EnemyHud instance;

    public GameObject m_hudRoot;
    public float m_maxShowDistance = 30f;
    public float m_hoverShowDuration = 60f;
    public Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();

    public void Awake()
    {
        instance = this;
        m_huds = new Dictionary<Character, HudData>();
        if (m_hudRoot == null)
        {
            m_hudRoot = new GameObject("HudRoot", typeof(RectTransform));
            m_hudRoot.transform.SetParent(transform, false);
        }
    }

    public void OnDestroy() { if (instance == this) instance = null; }

    public void LateUpdate() => UpdateHuds(Player.m_localPlayer, Time.deltaTime);

    /// <summary>
    /// Builds the bar here from plain UI objects with one health image and a name, where the game
    /// instantiates its hud prefabs instead, with a separate one for bosses.
    /// </summary>
    public HudData ShowHud(Character c)
    {
        if (c == null) return null;
        if (!m_huds.TryGetValue(c, out HudData hud))
        {
            hud = new HudData { m_character = c, m_ai = c.GetBaseAI() };
            hud.m_gui = new GameObject("EnemyHud " + c.name, typeof(RectTransform));
            hud.m_gui.transform.SetParent(m_hudRoot.transform, false);
            var health = new GameObject("Health", typeof(RectTransform), typeof(Image));
            health.transform.SetParent(hud.m_gui.transform, false);
            ((RectTransform)health.transform).sizeDelta = new Vector2(100f, 8f);
            hud.m_healthFast = health.GetComponent<Image>();
            var name = new GameObject("Name", typeof(RectTransform));
            name.transform.SetParent(hud.m_gui.transform, false);
            ((RectTransform)name.transform).anchoredPosition = new Vector2(0f, 14f);
            hud.m_name = name.AddComponent<TextMeshProUGUI>();
            m_huds[c] = hud;
        }
        hud.m_hoverTimer = 0f;
        return hud;
    }

    public void UpdateHuds(Player player, float dt)
    {
        if (player != null)
            foreach (Character c in Character.GetAllCharacters())
            {
                // Skips every player, where the game also gives other players a bar of their own.
                if (c == null || c == player || c.IsPlayer() || c.IsDead() || m_huds.ContainsKey(c)) continue;
                if (Vector3.Distance(player.transform.position, c.transform.position) > m_maxShowDistance) continue;
                ShowHud(c).m_hoverTimer = m_hoverShowDuration;
            }
        var gone = new List<Character>();
        Camera camera = GameCamera.instance != null ? GameCamera.instance.m_camera : null;
        foreach (KeyValuePair<Character, HudData> pair in m_huds)
        {
            Character c = pair.Key;
            HudData hud = pair.Value;
            if (c == null || c.IsDead() || player == null || Vector3.Distance(player.transform.position, c.transform.position) > m_maxShowDistance * 1.2f)
            {
                gone.Add(c);
                continue;
            }
            hud.m_hoverTimer += dt;
            bool show = hud.m_hoverTimer < m_hoverShowDuration || (hud.m_ai != null && hud.m_ai.IsAlerted());
            if (hud.m_gui.activeSelf != show) hud.m_gui.SetActive(show);
            hud.m_name.text = c.GetHoverName();
            // Only this single health image is filled, where the game's bar also has a slower
            // trailing fill.
            hud.m_healthFast.fillAmount = c.GetHealthPercentage();
            if (camera != null) hud.m_gui.transform.position = camera.WorldToScreenPoint(c.GetTopPoint());
        }
        foreach (Character c in gone)
        {
            HudData hud = m_huds[c];
            if (hud.m_gui != null) Destroy(hud.m_gui);
            m_huds.Remove(c);
        }
    }
}
