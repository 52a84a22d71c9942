using PieceManager;

namespace Vikings_Archer;

internal static class Registrations_RicochetManuals
{
    /// <summary>
    /// Seven ricochet manual tiers, with the same stations, levels and costs as the barrage
    /// manuals. Tiers 1 and 2 need RDA_archer_table_01 at level 1 and tiers 3 and 4 need it at
    /// level 2. Tiers 5 to 7 need RDA_archer_table_02 at level 1.
    /// </summary>
    public static void RegisterRicochetManuals()
    {
        ItemManager.Item ricochetManual01 = new ItemManager.Item("rd_archer", "RD_instructions_ricochet_01", "assets");
        // This string must stay identical to the table's BuildPiece prefab name, because the
        // recipe finds its station by that name.
        ricochetManual01.Crafting.Add("RDA_archer_table_01", 1);
        ricochetManual01.RequiredItems.Add("DeerHide", 10);
        ricochetManual01.RequiredItems.Add("LeatherScraps", 15);
        ricochetManual01.RequiredItems.Add("Wood", 15);
        // Each prefab is queued for the Unity shader swap in the same way as the other items.
        MaterialReplacer.RegisterGameObjectForShaderSwap(ricochetManual01.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item ricochetManual02 = new ItemManager.Item("rd_archer", "RD_instructions_ricochet_02", "assets");
        ricochetManual02.Crafting.Add("RDA_archer_table_01", 1);
        ricochetManual02.RequiredItems.Add("DeerHide", 10);
        ricochetManual02.RequiredItems.Add("RoundLog", 15);
        ricochetManual02.RequiredItems.Add("FineWood", 15);
        MaterialReplacer.RegisterGameObjectForShaderSwap(ricochetManual02.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item ricochetManual03 = new ItemManager.Item("rd_archer", "RD_instructions_ricochet_03", "assets");
        // Level 2 of table 01 gates tiers 3 and 4.
        ricochetManual03.Crafting.Add("RDA_archer_table_01", 2);
        ricochetManual03.RequiredItems.Add("ElderBark", 15);
        ricochetManual03.RequiredItems.Add("Iron", 20);
        ricochetManual03.RequiredItems.Add("Guck", 15);
        MaterialReplacer.RegisterGameObjectForShaderSwap(ricochetManual03.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item ricochetManual04 = new ItemManager.Item("rd_archer", "RD_instructions_ricochet_04", "assets");
        ricochetManual04.Crafting.Add("RDA_archer_table_01", 2);
        ricochetManual04.RequiredItems.Add("FineWood", 20);
        ricochetManual04.RequiredItems.Add("Silver", 20);
        ricochetManual04.RequiredItems.Add("TrophySGolem", 1);
        MaterialReplacer.RegisterGameObjectForShaderSwap(ricochetManual04.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item ricochetManual05 = new ItemManager.Item("rd_archer", "RD_instructions_ricochet_05", "assets");
        // The later tiers move to the second table and need only its first level.
        ricochetManual05.Crafting.Add("RDA_archer_table_02", 1);
        ricochetManual05.RequiredItems.Add("RoundLog", 20);
        ricochetManual05.RequiredItems.Add("BlackMetal", 20);
        ricochetManual05.RequiredItems.Add("GoblinTotem", 2);
        MaterialReplacer.RegisterGameObjectForShaderSwap(ricochetManual05.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item ricochetManual06 = new ItemManager.Item("rd_archer", "RD_instructions_ricochet_06", "assets");
        ricochetManual06.Crafting.Add("RDA_archer_table_02", 1);
        ricochetManual06.RequiredItems.Add("YggdrasilWood", 20);
        ricochetManual06.RequiredItems.Add("Eitr", 10);
        ricochetManual06.RequiredItems.Add("BlackCore", 3);
        MaterialReplacer.RegisterGameObjectForShaderSwap(ricochetManual06.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item ricochetManual07 = new ItemManager.Item("rd_archer", "RD_instructions_ricochet_07", "assets");
        ricochetManual07.Crafting.Add("RDA_archer_table_02", 1);
        ricochetManual07.RequiredItems.Add("Blackwood", 20);
        ricochetManual07.RequiredItems.Add("FlametalNew", 20);
        ricochetManual07.RequiredItems.Add("CelestialFeather", 2);
        MaterialReplacer.RegisterGameObjectForShaderSwap(ricochetManual07.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
    }
}
