// Stand-in for the game's build pieces and crafting stations (not the real game): Piece with its requirements and
// category, PieceTable (a build tool's pieces) and CraftingStation (a named station).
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
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
        public bool m_upgraderResource;
    }

    public string m_name = "";
    public PieceCategory m_category = PieceCategory.Misc;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
}

public partial class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public List<Piece.PieceCategory> m_categories = new List<Piece.PieceCategory>();
    public List<string> m_categoryLabels = new List<string>();
}

public partial class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}
