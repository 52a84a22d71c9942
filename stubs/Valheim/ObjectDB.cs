// Stand-in for the game's ObjectDB and Recipe (not the real game): the register of item prefabs (by name hash, built on
// Awake and by UpdateRegisters), recipes and status effects.
using System.Collections.Generic;
using UnityEngine;

public partial class ObjectDB : MonoBehaviour
{
    private static ObjectDB m_instance;
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    public static ObjectDB instance => m_instance;

    public void Awake()
    {
        m_instance = this;
        UpdateRegisters();
    }

    public void OnDestroy() { if (m_instance == this) m_instance = null; }

    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
        m_StatusEffects = new List<StatusEffect>(other.m_StatusEffects);
        UpdateRegisters();
    }

    // Rebuilds the name-hash register from m_items; each prefab's template item data learns its drop prefab, and the
    // status effects the items carry (equip, set, attack, consume) join m_StatusEffects.
    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
        {
            if (item == null) continue;
            int hash = item.name.GetStableHashCode();
            if (!m_itemByHash.ContainsKey(hash)) m_itemByHash.Add(hash, item);
            ItemDrop drop = item.GetComponent<ItemDrop>();
            if (drop == null || drop.m_itemData == null) continue;
            if (drop.m_itemData.m_dropPrefab == null) drop.m_itemData.m_dropPrefab = item;
            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            if (shared == null) continue;
            foreach (StatusEffect se in new[] { shared.m_equipStatusEffect, shared.m_setStatusEffect, shared.m_attackStatusEffect, shared.m_consumeStatusEffect })
                if (se != null && GetStatusEffect(se.NameHash()) == null) m_StatusEffects.Add(se);
        }
    }

    public GameObject GetItemPrefab(string name) => string.IsNullOrEmpty(name) ? null : GetItemPrefab(name.GetStableHashCode());
    public GameObject GetItemPrefab(int hash) => m_itemByHash.TryGetValue(hash, out GameObject item) && item != null ? item : null;

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_StatusEffects)
            if (se != null && se.NameHash() == nameHash) return se;
        return null;
    }
}

public partial class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}
