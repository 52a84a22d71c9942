// Stand-in for the game's Hud, Menu and Minimap (not the real game): the screen parts that hide the HUD or take over
// input. Runs open and close them through Menu's Show/Hide, Minimap's m_mode, SetUserHidden, the piece selection window
// and the radial menu's m_open.
using UnityEngine;

public partial class RadialMenu : MonoBehaviour
{
    public bool m_open;
    public bool Active => m_open && gameObject.activeInHierarchy;
}

public partial class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_rootObject;
    public GameObject m_pieceSelectionWindow;
    public RadialMenu m_radialMenu;
    public bool m_userHidden;

    public void Awake()
    {
        instance = this;
        // Missing references are filled with new, empty RectTransform children, so this HUD shows
        // nothing. The game's Hud gets these objects from its own prefab and does not build them
        // here.
        if (m_rootObject == null) m_rootObject = Child("hudroot");
        if (m_pieceSelectionWindow == null) { m_pieceSelectionWindow = Child("PieceSelection"); m_pieceSelectionWindow.SetActive(false); }
        if (m_radialMenu == null) m_radialMenu = Child("RadialMenu").AddComponent<RadialMenu>();
    }

    private GameObject Child(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(transform, false);
        return go;
    }

    public void OnDestroy() { if (instance == this) instance = null; }

    public static bool IsUserHidden() => instance != null && instance.m_userHidden;
    public static bool IsPieceSelectionVisible() => instance != null && instance.m_pieceSelectionWindow != null && instance.m_pieceSelectionWindow.activeInHierarchy;
    public void SetUserHidden(bool hidden) { m_userHidden = hidden; if (m_rootObject != null) m_rootObject.SetActive(!hidden); }
}

public partial class Menu : MonoBehaviour
{
    public static Menu instance;
    public GameObject m_root;

    public void Awake()
    {
        instance = this;
        if (m_root == null) { m_root = new GameObject("MenuRoot", typeof(RectTransform)); m_root.transform.SetParent(transform, false); }
        m_root.SetActive(false);
    }

    public void OnDestroy() { if (instance == this) instance = null; }
    public static bool IsVisible() => instance != null && instance.m_root != null && instance.m_root.activeSelf;
    public void Show() => m_root.SetActive(true);
    public void Hide() => m_root.SetActive(false);
}

public partial class Minimap : MonoBehaviour
{
    public enum MapMode { None, Small, Large }
    public static Minimap instance;
    public MapMode m_mode = MapMode.Small;

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }
    public static bool IsOpen() => instance != null && instance.m_mode == MapMode.Large;
}
