// Stand-in for the game's InventoryGui (not the real game): the inventory screen. The Inventory button opens it, the
// Inventory or Use button or Escape closes it; while open it draws the player's grid and the open container's grid, and
// routes mouse clicks (Input.mousePosition, screen pixels) on cells to OnSelectedItem / OnRightClickItem and on buttons
// to their onClick. Left click picks up or drops a dragged item, Shift+click moves it between player and container,
// Ctrl+click splits a stack, right click uses it.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public RectTransform m_root;
    public RectTransform m_player;
    public RectTransform m_container;
    public RectTransform m_crafting;
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;
    public TMP_Text m_containerName;
    public TMP_Text m_containerWeight;
    public Button m_takeAllButton;
    public Button m_stackAllButton;
    public Button m_tabUpgrade;
    public Container m_currentContainer;
    public bool m_firstContainerUpdate = true;
    public ItemDrop.ItemData m_dragItem;
    public Inventory m_dragInventory;
    public int m_dragAmount = 1;
    public GameObject m_dragGo;
    public float m_autoCloseDistance = 4f;

    public void Awake()
    {
        instance = this;
        // The game's inventory screen comes from a scene object whose parts are assigned in the
        // Unity editor; here Awake builds bare panels, texts and buttons in code at fixed pixel
        // positions, with no sprites or fonts set.
        m_root = Panel("root", transform, Vector2.zero, new Vector2(Screen.width, Screen.height));
        m_player = Panel("Player", m_root, new Vector2(300f, 520f), new Vector2(580f, 320f));
        m_playerGrid = Panel("PlayerGrid", m_player, new Vector2(0f, -20f), new Vector2(560f, 280f)).gameObject.AddComponent<InventoryGrid>();
        m_playerGrid.m_showBindings = true;

        m_container = Panel("Container", m_root, new Vector2(1000f, 900f), new Vector2(600f, 420f));
        m_containerName = Text("container_name", m_container, new Vector2(0f, 30f), "");
        RectTransform weightPanel = Panel("Weight", m_container, new Vector2(-80f, -20f), new Vector2(70f, 70f));
        Panel("bkg", weightPanel, Vector2.zero, new Vector2(70f, 70f)).gameObject.AddComponent<Image>();
        m_containerWeight = Text("weight_text", weightPanel, new Vector2(10f, -30f), "");
        m_containerGrid = Panel("ContainerGrid", m_container, new Vector2(0f, -20f), new Vector2(560f, 280f)).gameObject.AddComponent<InventoryGrid>();
        m_takeAllButton = NewButton("TakeAll", m_container, new Vector2(0f, -340f), new Vector2(140f, 40f), "$inventory_takeall");
        m_stackAllButton = NewButton("StackAll", m_container, new Vector2(160f, -340f), new Vector2(140f, 40f), "$inventory_stackall");

        m_crafting = Panel("Crafting", m_root, new Vector2(300f, 1000f), new Vector2(580f, 300f));
        m_tabUpgrade = NewButton("TabUpgrade", m_crafting, new Vector2(150f, 0f), new Vector2(140f, 40f), "$inventory_upgradetab");

        m_playerGrid.m_onSelected = OnSelectedItem;
        m_playerGrid.m_onRightClick = OnRightClickItem;
        m_containerGrid.m_onSelected = OnSelectedItem;
        m_containerGrid.m_onRightClick = OnRightClickItem;
        m_takeAllButton.onClick.AddListener(OnTakeAll);
        m_stackAllButton.onClick.AddListener(OnStackAll);
        m_container.gameObject.SetActive(false);
        m_root.gameObject.SetActive(false);
    }

    private static RectTransform Panel(string name, Transform parent, Vector2 position, Vector2 size)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent, false);
        rt.pivot = new Vector2(0f, 1f);
        rt.anchoredPosition = position;
        rt.sizeDelta = size;
        return rt;
    }

    private static TMP_Text Text(string name, Transform parent, Vector2 position, string text)
    {
        TMP_Text label = Panel(name, parent, position, new Vector2(200f, 30f)).gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    private static Button NewButton(string name, Transform parent, Vector2 position, Vector2 size, string label)
    {
        RectTransform rt = Panel(name, parent, position, size);
        rt.gameObject.AddComponent<Image>();
        Text("Text", rt, Vector2.zero, Localization.instance.Localize(label));
        return rt.gameObject.AddComponent<Button>();
    }

    public void OnDestroy() { if (instance == this) instance = null; }

    public static bool IsVisible() => instance != null && instance.m_root != null && instance.m_root.gameObject.activeSelf;
    public bool IsContainerOpen() => m_currentContainer != null;

    public void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead())
        {
            if (IsVisible()) Hide();
            return;
        }
        if (!IsVisible())
        {
            if (ZInput.GetButtonDown("Inventory") && !Menu.IsVisible() && !Minimap.IsOpen()) Show(null);
            return;
        }
        if (ZInput.GetButtonDown("Inventory") || ZInput.GetButtonDown("Use") || ZInput.GetKeyDown(KeyCode.Escape))
        {
            ZInput.ResetButtonStatus("Inventory");
            ZInput.ResetButtonStatus("Use");
            Hide();
            return;
        }
        m_playerGrid.UpdateInventory(player.GetInventory(), player, m_dragItem);
        UpdateContainer(player);
        UpdateContainerWeight();
        UpdateClicks(player);
        if (m_dragGo != null) m_dragGo.transform.position = Input.mousePosition;
    }

    // A mouse press over the screen: buttons first, then the cells of the player grid and the container grid; a left
    // press elsewhere while dragging drops the dragged item into the world.
    public void UpdateClicks(Player player)
    {
        bool left = Input.GetKeyDown(KeyCode.Mouse0), right = Input.GetKeyDown(KeyCode.Mouse1);
        if (!left && !right) return;
        Vector2 point = Input.mousePosition;
        if (left)
            foreach (Button button in m_root.GetComponentsInChildren<Button>())
                if (button != null && RectTransformUtility.RectangleContainsScreenPoint((RectTransform)button.transform, point)) { button.Press(); return; }
        InventoryGrid.Modifier mod = ZInput.GetKey(KeyCode.LeftShift) || ZInput.GetKey(KeyCode.RightShift) ? InventoryGrid.Modifier.Move
            : ZInput.GetKey(KeyCode.LeftControl) ? InventoryGrid.Modifier.Split : InventoryGrid.Modifier.Select;
        if (m_playerGrid.OnClick(point, right, mod)) return;
        if (m_container.gameObject.activeInHierarchy && m_containerGrid.OnClick(point, right, mod)) return;
        if (left && m_dragItem != null && m_dragInventory == player.GetInventory() && !RectTransformUtility.RectangleContainsScreenPoint(m_container, point))
        {
            player.DropItem(m_dragInventory, m_dragItem, m_dragAmount);
            SetupDragItem(null, null, 1);
        }
    }

    public void Show(Container container, int activeGroup = 1)
    {
        m_root.gameObject.SetActive(true);
        if (container == null) return;
        if (container != m_currentContainer) CloseContainer();
        m_currentContainer = container;
        m_currentContainer.SetInUse(true);
        m_firstContainerUpdate = true;
    }

    public void Hide()
    {
        if (!IsVisible()) return;
        CloseContainer();
        SetupDragItem(null, null, 1);
        m_root.gameObject.SetActive(false);
    }

    public void CloseContainer()
    {
        if (m_dragInventory != null && Player.m_localPlayer != null && m_dragInventory != Player.m_localPlayer.GetInventory()) SetupDragItem(null, null, 1);
        if (m_currentContainer != null) m_currentContainer.SetInUse(false);
        m_currentContainer = null;
        m_container.gameObject.SetActive(false);
        m_firstContainerUpdate = true;
    }

    public void UpdateContainer(Player player)
    {
        if (m_currentContainer == null)
        {
            m_container.gameObject.SetActive(false);
            return;
        }
        if (Vector3.Distance(player.transform.position, m_currentContainer.transform.position) > m_autoCloseDistance)
        {
            CloseContainer();
            return;
        }
        m_container.gameObject.SetActive(true);
        m_takeAllButton.gameObject.SetActive(true);
        m_stackAllButton.gameObject.SetActive(true);
        m_containerGrid.UpdateInventory(m_currentContainer.GetInventory(), null, m_dragItem);
        m_containerName.text = m_currentContainer.GetHoverName();
        if (m_firstContainerUpdate)
        {
            m_containerGrid.ResetView();
            m_firstContainerUpdate = false;
        }
    }

    public void UpdateContainerWeight()
    {
        if (m_currentContainer == null) return;
        m_containerWeight.text = Mathf.CeilToInt(m_currentContainer.GetInventory().GetTotalWeight()).ToString();
    }

    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsTeleporting()) return;
        if (m_dragItem != null)
        {
            if (m_dragInventory == null || !m_dragInventory.ContainsItem(m_dragItem))
            {
                SetupDragItem(null, null, 1);
                return;
            }
            ItemDrop.ItemData dragged = m_dragItem;
            bool leavesPlayer = m_dragInventory == player.GetInventory() && grid.GetInventory() != player.GetInventory();
            if (grid.DropItem(m_dragInventory, dragged, m_dragAmount, pos))
            {
                if (leavesPlayer && player.IsItemEquiped(dragged)) player.UnequipItem(dragged, false);
                SetupDragItem(null, null, 1);
            }
            return;
        }
        if (item == null) return;
        if (mod == InventoryGrid.Modifier.Move)
        {
            if (m_currentContainer != null)
            {
                Inventory containerInventory = m_currentContainer.GetInventory();
                if (grid.GetInventory() == containerInventory)
                    player.GetInventory().MoveItemToThis(containerInventory, item);
                else if (containerInventory.MoveItemToThis(player.GetInventory(), item) && player.IsItemEquiped(item))
                    player.UnequipItem(item, false);
            }
            return;
        }
        if (mod == InventoryGrid.Modifier.Split)
        {
            if (item.m_stack > 1) SetupDragItem(item, grid.GetInventory(), item.m_stack / 2);
            return;
        }
        if (mod == InventoryGrid.Modifier.Drop)
        {
            player.DropItem(grid.GetInventory(), item, item.m_stack);
            return;
        }
        SetupDragItem(item, grid.GetInventory(), item.m_stack);
    }

    public void OnRightClickItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos)
    {
        Player player = Player.m_localPlayer;
        if (item == null || player == null) return;
        player.UseItem(grid.GetInventory(), item, true);
    }

    public void OnTakeAll()
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsTeleporting() || m_currentContainer == null) return;
        SetupDragItem(null, null, 1);
        player.GetInventory().MoveAll(m_currentContainer.GetInventory());
    }

    public void OnStackAll()
    {
        Player player = Player.m_localPlayer;
        if (player == null || player.IsTeleporting() || m_currentContainer == null) return;
        SetupDragItem(null, null, 1);
        m_currentContainer.GetInventory().StackAll(player.GetInventory(), true);
    }

    public void SetupDragItem(ItemDrop.ItemData item, Inventory inventory, int amount)
    {
        if (m_dragGo != null)
        {
            Destroy(m_dragGo);
            m_dragGo = null;
        }
        m_dragItem = item;
        m_dragInventory = inventory;
        m_dragAmount = amount;
        if (item == null) return;
        m_dragGo = new GameObject("drag_item", typeof(RectTransform), typeof(Image));
        m_dragGo.transform.SetParent(m_root, false);
        m_dragGo.GetComponent<Image>().sprite = item.GetIcon();
        m_dragGo.transform.position = Input.mousePosition;
    }
}
