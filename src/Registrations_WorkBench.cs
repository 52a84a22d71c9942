/*
 * Registers nine build pieces from the rd_archer bundle: two archer tables, four pieces named as
 * extensions of the first and three named as extensions of the second. Each piece is placed at the
 * vanilla Workbench, listed under the custom Archer Mastery build category, open to non-admins,
 * and costs three resources that are all flagged true. The two table prefab names are the station
 * strings used by the manual and quiver recipes in the other registration classes, so the names
 * here and in those recipes must stay the same.
 */
namespace Vikings_Archer;

using PieceManager;

internal static class Registrations_WorkBench
{
    public static void RegisterWorkBench()
    {
        // The first table uses only early materials (Resin, Wood, DeerHide), so it is the entry
        // station for the low-tier manuals and the first two quivers.
        BuildPiece archerTable01 = new BuildPiece("rd_archer", "RDA_archer_table_01", "assets");
        // CraftingTable.Workbench means a vanilla workbench must be in range to place this piece;
        // it does not make this piece a workbench itself.
        archerTable01.Crafting.Set(CraftingTable.Workbench);
        // The category is a plain string, so every piece must spell it the same way to share one
        // build tab.
        archerTable01.Category.Set("Archer Mastery");
        // With AdminOnly false, any player can build the piece, not only server admins.
        archerTable01.SpecialProperties.AdminOnly = false;
        // The third argument marks the resource as recovered when the piece is deconstructed;
        // every resource in this method passes true.
        archerTable01.RequiredItems.Add("Resin", 10, true);
        archerTable01.RequiredItems.Add("Wood", 20, true);
        archerTable01.RequiredItems.Add("DeerHide", 10, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(archerTable01.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        // The extensions of the first table repeat the same setup steps, and their main metal
        // rises from Tin through Bronze and Iron to Silver.
        BuildPiece archerTable01Ext01 = new BuildPiece("rd_archer", "RDA_archer_table_01_ext_01", "assets");
        archerTable01Ext01.Crafting.Set(CraftingTable.Workbench);
        archerTable01Ext01.Category.Set("Archer Mastery");
        archerTable01Ext01.SpecialProperties.AdminOnly = false;
        archerTable01Ext01.RequiredItems.Add("Tin", 10, true);
        archerTable01Ext01.RequiredItems.Add("Wood", 10, true);
        archerTable01Ext01.RequiredItems.Add("DeerHide", 5, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(archerTable01Ext01.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        BuildPiece archerTable01Ext02 = new BuildPiece("rd_archer", "RDA_archer_table_01_ext_02", "assets");
        archerTable01Ext02.Crafting.Set(CraftingTable.Workbench);
        archerTable01Ext02.Category.Set("Archer Mastery");
        archerTable01Ext02.SpecialProperties.AdminOnly = false;
        archerTable01Ext02.RequiredItems.Add("Bronze", 10, true);
        archerTable01Ext02.RequiredItems.Add("FineWood", 10, true);
        archerTable01Ext02.RequiredItems.Add("Feathers", 5, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(archerTable01Ext02.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        BuildPiece archerTable01Ext03 = new BuildPiece("rd_archer", "RDA_archer_table_01_ext_03", "assets");
        archerTable01Ext03.Crafting.Set(CraftingTable.Workbench);
        archerTable01Ext03.Category.Set("Archer Mastery");
        archerTable01Ext03.SpecialProperties.AdminOnly = false;
        archerTable01Ext03.RequiredItems.Add("Iron", 10, true);
        archerTable01Ext03.RequiredItems.Add("ElderBark", 15, true);
        archerTable01Ext03.RequiredItems.Add("Entrails", 10, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(archerTable01Ext03.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        BuildPiece archerTable01Ext04 = new BuildPiece("rd_archer", "RDA_archer_table_01_ext_04", "assets");
        archerTable01Ext04.Crafting.Set(CraftingTable.Workbench);
        archerTable01Ext04.Category.Set("Archer Mastery");
        archerTable01Ext04.SpecialProperties.AdminOnly = false;
        archerTable01Ext04.RequiredItems.Add("Silver", 10, true);
        archerTable01Ext04.RequiredItems.Add("FineWood", 10, true);
        // FreezeGland appears here and in quiver02's cost, so both draw on the same resource.
        archerTable01Ext04.RequiredItems.Add("FreezeGland", 6, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(archerTable01Ext04.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

        // RDA_archer_table_02 is the station for manual tiers 5 to 7 and the third quiver.
        BuildPiece archerTable02 = new BuildPiece("rd_archer", "RDA_archer_table_02", "assets");
        archerTable02.Crafting.Set(CraftingTable.Workbench);
        archerTable02.Category.Set("Archer Mastery");
        archerTable02.SpecialProperties.AdminOnly = false;
        // The second table's BlackMetal 20 and GoblinTotem 2 match the costs of tier 05 manuals.
        archerTable02.RequiredItems.Add("BlackMetal", 20, true);
        archerTable02.RequiredItems.Add("FineWood", 20, true);
        archerTable02.RequiredItems.Add("GoblinTotem", 2, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(archerTable02.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        // This extension costs half of the second table: 10, 10 and 1 against 20, 20 and 2.
        BuildPiece archerTable02Ext01 = new BuildPiece("rd_archer", "RDA_archer_table_02_ext_01", "assets");
        archerTable02Ext01.Crafting.Set(CraftingTable.Workbench);
        archerTable02Ext01.Category.Set("Archer Mastery");
        archerTable02Ext01.SpecialProperties.AdminOnly = false;
        archerTable02Ext01.RequiredItems.Add("BlackMetal", 10, true);
        archerTable02Ext01.RequiredItems.Add("FineWood", 10, true);
        archerTable02Ext01.RequiredItems.Add("GoblinTotem", 1, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(archerTable02Ext01.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        BuildPiece archerTable02Ext02 = new BuildPiece("rd_archer", "RDA_archer_table_02_ext_02", "assets");
        archerTable02Ext02.Crafting.Set(CraftingTable.Workbench);
        archerTable02Ext02.Category.Set("Archer Mastery");
        archerTable02Ext02.SpecialProperties.AdminOnly = false;
        // Eitr and BlackCore are also tier 06 manual inputs, with BlackCore only 1 here against 3
        // there.
        archerTable02Ext02.RequiredItems.Add("Eitr", 10, true);
        archerTable02Ext02.RequiredItems.Add("FineWood", 10, true);
        archerTable02Ext02.RequiredItems.Add("BlackCore", 1, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(archerTable02Ext02.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        BuildPiece archerTable02Ext03 = new BuildPiece("rd_archer", "RDA_archer_table_02_ext_03", "assets");
        archerTable02Ext03.Crafting.Set(CraftingTable.Workbench);
        archerTable02Ext03.Category.Set("Archer Mastery");
        archerTable02Ext03.SpecialProperties.AdminOnly = false;
        archerTable02Ext03.RequiredItems.Add("Eitr", 8, true);
        archerTable02Ext03.RequiredItems.Add("Blackwood", 10, true);
        // Blackwood and FlametalNew are the tier 07 manual materials, and this is the only build
        // piece that uses them.
        archerTable02Ext03.RequiredItems.Add("FlametalNew", 10, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(archerTable02Ext03.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
    }
}
