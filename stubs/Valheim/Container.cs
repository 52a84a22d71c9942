// Stand-in for the game's Container (not the real game): a chest-like object holding an Inventory that is saved into its
// ZDO on every change and loaded from it on Awake; Interact opens it in InventoryGui.
using UnityEngine;

public partial class Container : MonoBehaviour
{
    public string m_name = "Container";
    public int m_width = 3;
    public int m_height = 2;
    public Inventory m_inventory;
    public ZNetView m_nview;
    private bool m_loading;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null) m_nview = GetComponentInParent<ZNetView>();
        m_inventory = new Inventory(m_name, null, m_width, m_height);
        m_inventory.m_onChanged += OnContainerChanged;
        Load();
    }

    public Inventory GetInventory() => m_inventory;
    public string GetHoverName() => Localization.instance.Localize(m_name);

    /// <summary>
    /// Opens the chest at once after taking ownership; the game instead checks access and asks the
    /// owner through the RequestOpen RPC, which refuses while the chest is in use.
    /// </summary>
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        if (hold || InventoryGui.instance == null) return false;
        if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) m_nview.ClaimOwnership();
        InventoryGui.instance.Show(this);
        return true;
    }

    public void SetInUse(bool inUse)
    {
        if (m_nview != null && m_nview.IsValid() && m_nview.IsOwner()) m_nview.GetZDO().Set(ZDOVars.s_inUse, inUse);
    }

    private void OnContainerChanged()
    {
        if (!m_loading) Save();
    }

    public void Save()
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        var pkg = new ZPackage();
        m_inventory.Save(pkg);
        m_nview.GetZDO().Set(ZDOVars.s_items, pkg.GetBase64());
    }

    public void Load()
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        string data = m_nview.GetZDO().GetString(ZDOVars.s_items, "");
        if (string.IsNullOrEmpty(data)) return;
        m_loading = true;
        try { m_inventory.Load(new ZPackage(data)); }
        finally { m_loading = false; }
    }
}
