// Stand-in for the game's InventoryGrid (not the real game): one inventory drawn as a grid of cells on the screen. Each
// cell is a RectTransform in screen pixels (its world position is the cell centre) with an icon, an amount text, a
// hotkey text named "binding" and an equipped mark; clicks found by screen point go to m_onSelected / m_onRightClick.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class InventoryGrid : MonoBehaviour
{
    public enum Modifier { Select, Split, Move, Drop }

    public partial class Element
    {
        public Vector2i m_pos;
        public GameObject m_go;
        public Image m_icon;
        public TMP_Text m_amount;
        public TMP_Text m_binding;
        public GameObject m_equiped;
        public bool m_used;
    }

    public RectTransform m_gridRoot;
    public float m_elementSpace = 70f;
    public bool m_showBindings;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i, Modifier> m_onSelected;
    public Action<InventoryGrid, ItemDrop.ItemData, Vector2i> m_onRightClick;
    public Inventory m_inventory;
    public List<Element> m_elements = new List<Element>();
    public int m_width;
    public int m_height;
    public Vector2i m_selected = new Vector2i(0, 0);

    public void Awake()
    {
        if (m_gridRoot == null)
        {
            var root = new GameObject("Root", typeof(RectTransform));
            root.transform.SetParent(transform, false);
            m_gridRoot = (RectTransform)root.transform;
        }
        m_gridRoot.pivot = new Vector2(0f, 1f);
    }

    public Inventory GetInventory() => m_inventory;

    /// <summary>
    /// Only the icon, stack count, hotkey and equipped mark are drawn here. The game's grid also
    /// shows a durability bar and a quality number in each cell.
    /// </summary>
    public void UpdateInventory(Inventory inventory, Player player, ItemDrop.ItemData dragItem)
    {
        m_inventory = inventory;
        if (inventory == null) return;
        if (m_width != inventory.GetWidth() || m_height != inventory.GetHeight() || m_elements.Count != inventory.GetWidth() * inventory.GetHeight())
            BuildElements(inventory.GetWidth(), inventory.GetHeight());
        foreach (Element e in m_elements) e.m_used = false;
        foreach (ItemDrop.ItemData item in inventory.GetAllItems())
        {
            Element e = GetElement(item.m_gridPos.x, item.m_gridPos.y, m_width);
            if (e == null) continue;
            e.m_used = true;
            e.m_icon.enabled = true;
            e.m_icon.sprite = item.GetIcon();
            e.m_icon.color = item == dragItem ? new Color(1f, 1f, 1f, 0.5f) : Color.white;
            e.m_amount.enabled = item.m_shared.m_maxStackSize > 1;
            e.m_amount.text = item.m_shared.m_maxStackSize > 1 ? item.m_stack + "/" + item.m_shared.m_maxStackSize : "";
            e.m_equiped.SetActive(player != null && player.IsItemEquiped(item) || item.m_equipped);
        }
        foreach (Element e in m_elements)
        {
            bool binding = m_showBindings && player != null && e.m_pos.y == 0;
            e.m_binding.gameObject.SetActive(binding);
            e.m_binding.enabled = binding;
            e.m_binding.text = binding ? (e.m_pos.x + 1).ToString() : "";
            if (e.m_used) continue;
            e.m_icon.enabled = false;
            e.m_icon.sprite = null;
            e.m_amount.enabled = false;
            e.m_amount.text = "";
            e.m_equiped.SetActive(false);
        }
    }

    public void BuildElements(int width, int height)
    {
        foreach (Element e in m_elements) if (e.m_go != null) Destroy(e.m_go);
        m_elements.Clear();
        m_width = width;
        m_height = height;
        m_gridRoot.sizeDelta = new Vector2(width * m_elementSpace, height * m_elementSpace);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                var go = new GameObject("Element(" + x + "," + y + ")", typeof(RectTransform), typeof(Image));
                var rt = (RectTransform)go.transform;
                rt.SetParent(m_gridRoot, false);
                rt.sizeDelta = new Vector2(m_elementSpace - 2f, m_elementSpace - 2f);
                rt.anchoredPosition = new Vector2((x + 0.5f) * m_elementSpace, -(y + 0.5f) * m_elementSpace);
                var e = new Element { m_pos = new Vector2i(x, y), m_go = go };
                e.m_icon = Part(go, "icon").AddComponent<Image>();
                e.m_amount = Part(go, "amount").AddComponent<TextMeshProUGUI>();
                e.m_binding = Part(go, "binding").AddComponent<TextMeshProUGUI>();
                e.m_equiped = Part(go, "equiped");
                m_elements.Add(e);
            }
    }

    private static GameObject Part(GameObject parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public Element GetElement(int x, int y, int width)
    {
        int index = y * width + x;
        return x >= 0 && y >= 0 && x < width && index >= 0 && index < m_elements.Count ? m_elements[index] : null;
    }

    // The cell under a screen point; null when the point is over no cell.
    public Element GetHoveredElement(Vector2 screenPoint)
    {
        foreach (Element e in m_elements)
            if (e.m_go != null && e.m_go.activeInHierarchy && RectTransformUtility.RectangleContainsScreenPoint((RectTransform)e.m_go.transform, screenPoint))
                return e;
        return null;
    }

    public Vector3 GetElementScreenPosition(int x, int y)
    {
        Element e = GetElement(x, y, m_width);
        return e != null ? e.m_go.transform.position : Vector3.zero;
    }

    public ItemDrop.ItemData GetItem(Vector2i cursorPosition)
    {
        Element e = GetHoveredElement(new Vector2(cursorPosition.x, cursorPosition.y));
        return e != null && m_inventory != null ? m_inventory.GetItemAt(e.m_pos.x, e.m_pos.y) : null;
    }

    public ItemDrop.ItemData GetGamepadSelectedItem() => m_inventory != null ? m_inventory.GetItemAt(m_selected.x, m_selected.y) : null;
    public void ResetView() => m_selected = new Vector2i(0, 0);

    // A click on a cell: left goes to m_onSelected with the modifier held, right to m_onRightClick.
    public bool OnClick(Vector2 screenPoint, bool right, Modifier mod)
    {
        Element e = GetHoveredElement(screenPoint);
        if (e == null || m_inventory == null) return false;
        ItemDrop.ItemData item = m_inventory.GetItemAt(e.m_pos.x, e.m_pos.y);
        if (right) m_onRightClick?.Invoke(this, item, e.m_pos);
        else m_onSelected?.Invoke(this, item, e.m_pos, mod);
        return true;
    }

    // Moves amount of the item into the cell: onto an empty cell or a stack of its kind, else the two swap places.
    public bool DropItem(Inventory fromInventory, ItemDrop.ItemData item, int amount, Vector2i pos)
    {
        if (m_inventory == null || fromInventory == null || item == null) return false;
        ItemDrop.ItemData there = m_inventory.GetItemAt(pos.x, pos.y);
        if (there == item) return true;
        if (there != null && amount == item.m_stack && (there.m_shared.m_name != item.m_shared.m_name || there.m_quality != item.m_quality ||
            there.m_shared.m_maxStackSize <= 1 || there.m_stack >= there.m_shared.m_maxStackSize))
        {
            Vector2i from = item.m_gridPos;
            fromInventory.RemoveItem(item);
            m_inventory.RemoveItem(there);
            bool placed = m_inventory.AddItem(item, pos);
            fromInventory.AddItem(there, from);
            if (!placed) fromInventory.AddItem(item, from);
            return placed;
        }
        return m_inventory.MoveItemToThis(fromInventory, item, amount, pos.x, pos.y);
    }
}
