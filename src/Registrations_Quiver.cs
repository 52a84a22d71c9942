/*
 * Registers three quiver items from the rd_archer bundle. Each one gets a craft cost, a
 * per-upgrade cost, a QuiverItemData entry on its prefab's item data and a shader-swap entry.
 * Quivers 01 and 02 are crafted at the first archer table and quiver 03 at the second, all at
 * station level 1.
 */
using ItemDataManager;
using PieceManager;

namespace Vikings_Archer;

internal static class Registrations_Quiver
{
    public static void RegisterQuiver()
    {
        ItemManager.Item quiver01 = new ItemManager.Item("rd_archer", "RDA_quiver_01", "assets");
        quiver01.Crafting.Add("RDA_archer_table_01", 1);
        quiver01.RequiredItems.Add("DeerHide", 15);
        quiver01.RequiredItems.Add("LeatherScraps", 15);
        quiver01.RequiredItems.Add("HardAntler", 2);

        // RequiredUpgradeItems is the cost of raising the quiver's quality, and it is smaller than
        // the first craft, here 5, 5 and 1.
        quiver01.RequiredUpgradeItems.Add("DeerHide", 5);
        quiver01.RequiredUpgradeItems.Add("LeatherScraps", 5);
        quiver01.RequiredUpgradeItems.Add("HardAntler", 1);

        // This attaches QuiverItemData to the prefab's template ItemData through ItemDataManager.
        // GetComponent returns null if the prefab has no ItemDrop, so that component is required.
        ItemExtensions.Data(quiver01.Prefab.GetComponent<ItemDrop>().m_itemData).Add<QuiverItemData>();
        MaterialReplacer.RegisterGameObjectForShaderSwap(quiver01.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

        ItemManager.Item quiver02 = new ItemManager.Item("rd_archer", "RDA_quiver_02", "assets");
        quiver02.Crafting.Add("RDA_archer_table_01", 1);
        quiver02.RequiredItems.Add("WolfPelt", 20);
        quiver02.RequiredItems.Add("WolfFang", 5);
        quiver02.RequiredItems.Add("FreezeGland", 3);

        // The upgrade costs for quiver02 reuse its three craft materials at reduced counts.
        quiver02.RequiredUpgradeItems.Add("WolfPelt", 5);
        quiver02.RequiredUpgradeItems.Add("WolfFang", 1);
        quiver02.RequiredUpgradeItems.Add("FreezeGland", 1);
        ItemExtensions.Data(quiver02.Prefab.GetComponent<ItemDrop>().m_itemData).Add<QuiverItemData>();
        MaterialReplacer.RegisterGameObjectForShaderSwap(quiver02.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

        ItemManager.Item quiver03 = new ItemManager.Item("rd_archer", "RDA_quiver_03", "assets");
        // Only the third quiver needs the second table; its upgrade still costs 2 Eitr.
        quiver03.Crafting.Add("RDA_archer_table_02", 1);
        quiver03.RequiredItems.Add("Carapace", 10);
        quiver03.RequiredItems.Add("YggdrasilWood", 10);
        quiver03.RequiredItems.Add("Eitr", 15);

        quiver03.RequiredUpgradeItems.Add("Carapace", 5);
        quiver03.RequiredUpgradeItems.Add("YggdrasilWood", 5);
        quiver03.RequiredUpgradeItems.Add("Eitr", 2);
        ItemExtensions.Data(quiver03.Prefab.GetComponent<ItemDrop>().m_itemData).Add<QuiverItemData>();
        MaterialReplacer.RegisterGameObjectForShaderSwap(quiver03.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
    }
}
