// Stand-in for the game's build pieces and crafting stations (not the real game): Piece with its requirements and
// category, PieceTable (a build tool's pieces), CraftingStation (level 1 plus one per distinct extension attached nearby)
// and StationExtension.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc = 0, Crafting = 1, BuildingWorkbench = 2, BuildingStonecutter = 3, Furniture = 4, Max = 5, All = 100 }

    [Serializable]
    public partial class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_extraAmountOnlyOneIngredient;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
        public bool m_upgraderResource;

        // Crafting (quality 1) takes m_amount; each upgrade to a higher quality takes m_amountPerLevel.
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : m_amountPerLevel;
    }

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category = PieceCategory.Misc;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    public int m_comfort;
    public bool m_isUpgrade;
    public bool m_canBeRemoved = true;
}

public partial class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public List<Piece.PieceCategory> m_categories = new List<Piece.PieceCategory>();
    public List<string> m_categoryLabels = new List<string>();
    public bool m_useCategories = true;
    public bool m_canRemovePieces = true;
    public Piece.PieceCategory m_selectedCategory;
}

public partial class CraftingStation : MonoBehaviour
{
    public static readonly List<CraftingStation> m_allStations = new List<CraftingStation>();
    public string m_name = "";
    public Sprite m_icon;
    public float m_discoverRange = 4f;
    public float m_rangeBuild = 10f;
    public float m_useDistance = 2f;
    public bool m_showBasicRecipies;
    public List<StationExtension> m_attachedExtensions = new List<StationExtension>();

    public void Awake()
    {
        m_attachedExtensions = new List<StationExtension>();
        if (!gameObject.IsAsset && !m_allStations.Contains(this)) m_allStations.Add(this);
    }

    public void OnDestroy() => m_allStations.Remove(this);

    public int GetLevel()
    {
        var kinds = new HashSet<string>();
        foreach (StationExtension extension in m_attachedExtensions)
            if (extension != null) kinds.Add(Utils.GetPrefabName(extension.gameObject));
        return 1 + kinds.Count;
    }

    public static CraftingStation FindClosestStationInRange(string name, Vector3 point, float range)
    {
        CraftingStation best = null;
        float bestDistance = range;
        foreach (CraftingStation station in m_allStations)
        {
            if (station == null || station.m_name != name) continue;
            float distance = Vector3.Distance(station.transform.position, point);
            if (distance <= bestDistance) { best = station; bestDistance = distance; }
        }
        return best;
    }
}

public partial class StationExtension : MonoBehaviour
{
    public CraftingStation m_craftingStation;
    public float m_maxStationDistance = 5f;
    private CraftingStation m_attachedTo;

    public void Start()
    {
        if (m_craftingStation == null) return;
        m_attachedTo = CraftingStation.FindClosestStationInRange(m_craftingStation.m_name, transform.position, m_maxStationDistance);
        if (m_attachedTo != null && !m_attachedTo.m_attachedExtensions.Contains(this)) m_attachedTo.m_attachedExtensions.Add(this);
    }

    public void OnDestroy()
    {
        if (m_attachedTo != null) m_attachedTo.m_attachedExtensions.Remove(this);
    }
}
