namespace Vikings_Archer;

using PieceManager;

internal static class Registrations_WorkBench
{
    /// <summary>
    /// Registers the two archer tables and their extensions. Their prefab names are the station
    /// names that the manual and quiver recipes use, so renaming one here breaks those recipes.
    /// </summary>
    public static void RegisterWorkBench()
    {
        BuildPiece smithingTable01 = new BuildPiece("rd_archer", "RDA_archer_table_01", "assets");
        // Every piece needs a vanilla workbench in range before it can be built.
        smithingTable01.Crafting.Set(CraftingTable.Workbench);
        // All pieces share this exact category string so they appear in one build tab; a different
        // spelling would split them.
        smithingTable01.Category.Set("Archer Mastery");
        // Set to false so any player can build the piece, not only admins.
        smithingTable01.SpecialProperties.AdminOnly = false;
        // The third argument, true, lets these materials be recovered when the piece is taken
        // down.
        smithingTable01.RequiredItems.Add("Resin", 10, true);
        smithingTable01.RequiredItems.Add("Wood", 20, true);
        smithingTable01.RequiredItems.Add("DeerHide", 10, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(smithingTable01.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        // The table 01 extensions step through tin, bronze, iron and silver as their metal cost.
        BuildPiece smithingTable02 = new BuildPiece("rd_archer", "RDA_archer_table_01_ext_01", "assets");
        smithingTable02.Crafting.Set(CraftingTable.Workbench);
        smithingTable02.Category.Set("Archer Mastery");
        smithingTable02.SpecialProperties.AdminOnly = false;
        smithingTable02.RequiredItems.Add("Tin", 10, true);
        smithingTable02.RequiredItems.Add("Wood", 10, true);
        smithingTable02.RequiredItems.Add("DeerHide", 5, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(smithingTable02.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        BuildPiece smithingTable03 = new BuildPiece("rd_archer", "RDA_archer_table_01_ext_02", "assets");
        smithingTable03.Crafting.Set(CraftingTable.Workbench);
        smithingTable03.Category.Set("Archer Mastery");
        smithingTable03.SpecialProperties.AdminOnly = false;
        smithingTable03.RequiredItems.Add("Bronze", 10, true);
        smithingTable03.RequiredItems.Add("FineWood", 10, true);
        smithingTable03.RequiredItems.Add("Feathers", 5, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(smithingTable03.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        BuildPiece smithingTable04 = new BuildPiece("rd_archer", "RDA_archer_table_01_ext_03", "assets");
        smithingTable04.Crafting.Set(CraftingTable.Workbench);
        smithingTable04.Category.Set("Archer Mastery");
        smithingTable04.SpecialProperties.AdminOnly = false;
        smithingTable04.RequiredItems.Add("Iron", 10, true);
        smithingTable04.RequiredItems.Add("ElderBark", 15, true);
        smithingTable04.RequiredItems.Add("Entrails", 10, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(smithingTable04.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        BuildPiece smithingTable05 = new BuildPiece("rd_archer", "RDA_archer_table_01_ext_04", "assets");
        smithingTable05.Crafting.Set(CraftingTable.Workbench);
        smithingTable05.Category.Set("Archer Mastery");
        smithingTable05.SpecialProperties.AdminOnly = false;
        smithingTable05.RequiredItems.Add("Silver", 10, true);
        smithingTable05.RequiredItems.Add("FineWood", 10, true);
        smithingTable05.RequiredItems.Add("FreezeGland", 6, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(smithingTable05.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

        // Named forge01 but registers RDA_archer_table_02, the station for manual tiers 5 to 7 and
        // the third quiver.
        BuildPiece forge01 = new BuildPiece("rd_archer", "RDA_archer_table_02", "assets");
        forge01.Crafting.Set(CraftingTable.Workbench);
        forge01.Category.Set("Archer Mastery");
        forge01.SpecialProperties.AdminOnly = false;
        forge01.RequiredItems.Add("BlackMetal", 20, true);
        forge01.RequiredItems.Add("FineWood", 20, true);
        forge01.RequiredItems.Add("GoblinTotem", 2, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(forge01.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        // The table 02 extensions cost less than the table itself, except the last one, which adds
        // Blackwood and FlametalNew.
        BuildPiece forge02 = new BuildPiece("rd_archer", "RDA_archer_table_02_ext_01", "assets");
        forge02.Crafting.Set(CraftingTable.Workbench);
        forge02.Category.Set("Archer Mastery");
        forge02.SpecialProperties.AdminOnly = false;
        forge02.RequiredItems.Add("BlackMetal", 10, true);
        forge02.RequiredItems.Add("FineWood", 10, true);
        forge02.RequiredItems.Add("GoblinTotem", 1, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(forge02.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        BuildPiece forge03 = new BuildPiece("rd_archer", "RDA_archer_table_02_ext_02", "assets");
        forge03.Crafting.Set(CraftingTable.Workbench);
        forge03.Category.Set("Archer Mastery");
        forge03.SpecialProperties.AdminOnly = false;
        forge03.RequiredItems.Add("Eitr", 10, true);
        forge03.RequiredItems.Add("FineWood", 10, true);
        forge03.RequiredItems.Add("BlackCore", 1, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(forge03.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        
        BuildPiece forge04 = new BuildPiece("rd_archer", "RDA_archer_table_02_ext_03", "assets");
        forge04.Crafting.Set(CraftingTable.Workbench);
        forge04.Category.Set("Archer Mastery");
        forge04.SpecialProperties.AdminOnly = false;
        forge04.RequiredItems.Add("Eitr", 8, true);
        forge04.RequiredItems.Add("Blackwood", 10, true);
        forge04.RequiredItems.Add("FlametalNew", 10, true);
        MaterialReplacer.RegisterGameObjectForShaderSwap(forge04.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
    }
}
