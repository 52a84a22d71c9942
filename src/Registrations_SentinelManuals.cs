using PieceManager;

namespace Vikings_Archer;

internal static class Registrations_SentinelManuals
{
    /// <summary>
    /// Seven sentinel manual tiers, priced the same as the other three techniques. Tiers 1 to 4 use
    /// RDA_archer_table_01 (levels 1, 1, 2, 2) and tiers 5 to 7 use RDA_archer_table_02 at level 1.
    /// </summary>
    public static void RegisterSentinelManuals()
    {
        ItemManager.Item sentinalManual01 = new ItemManager.Item("rd_archer", "RD_instructions_sentinel_01", "assets");
        // The station is looked up by prefab name, so this must match the name registered in
        // Registrations_WorkBench.
        sentinalManual01.Crafting.Add("RDA_archer_table_01", 1);
        sentinalManual01.RequiredItems.Add("DeerHide", 10);
        sentinalManual01.RequiredItems.Add("LeatherScraps", 15);
        sentinalManual01.RequiredItems.Add("Wood", 15);
        // The prefab is registered for the Unity shader swap as soon as the item exists.
        MaterialReplacer.RegisterGameObjectForShaderSwap(sentinalManual01.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item sentinalManual02 = new ItemManager.Item("rd_archer", "RD_instructions_sentinel_02", "assets");
        sentinalManual02.Crafting.Add("RDA_archer_table_01", 1);
        sentinalManual02.RequiredItems.Add("DeerHide", 10);
        sentinalManual02.RequiredItems.Add("RoundLog", 15);
        sentinalManual02.RequiredItems.Add("FineWood", 15);
        MaterialReplacer.RegisterGameObjectForShaderSwap(sentinalManual02.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item sentinalManual03 = new ItemManager.Item("rd_archer", "RD_instructions_sentinel_03", "assets");
        // From tier 3, table 01 must be at level 2.
        sentinalManual03.Crafting.Add("RDA_archer_table_01", 2);
        sentinalManual03.RequiredItems.Add("ElderBark", 15);
        sentinalManual03.RequiredItems.Add("Iron", 20);
        sentinalManual03.RequiredItems.Add("Guck", 15);
        MaterialReplacer.RegisterGameObjectForShaderSwap(sentinalManual03.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item sentinalManual04 = new ItemManager.Item("rd_archer", "RD_instructions_sentinel_04", "assets");
        sentinalManual04.Crafting.Add("RDA_archer_table_01", 2);
        sentinalManual04.RequiredItems.Add("FineWood", 20);
        sentinalManual04.RequiredItems.Add("Silver", 20);
        sentinalManual04.RequiredItems.Add("TrophySGolem", 1);
        MaterialReplacer.RegisterGameObjectForShaderSwap(sentinalManual04.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item sentinalManual05 = new ItemManager.Item("rd_archer", "RD_instructions_sentinel_05", "assets");
        // Tiers 5 to 7 switch to the second table at level 1.
        sentinalManual05.Crafting.Add("RDA_archer_table_02", 1);
        sentinalManual05.RequiredItems.Add("RoundLog", 20);
        sentinalManual05.RequiredItems.Add("BlackMetal", 20);
        sentinalManual05.RequiredItems.Add("GoblinTotem", 2);
        MaterialReplacer.RegisterGameObjectForShaderSwap(sentinalManual05.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item sentinalManual06 = new ItemManager.Item("rd_archer", "RD_instructions_sentinel_06", "assets");
        sentinalManual06.Crafting.Add("RDA_archer_table_02", 1);
        sentinalManual06.RequiredItems.Add("YggdrasilWood", 20);
        sentinalManual06.RequiredItems.Add("Eitr", 10);
        sentinalManual06.RequiredItems.Add("BlackCore", 3);
        MaterialReplacer.RegisterGameObjectForShaderSwap(sentinalManual06.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item sentinalManual07 = new ItemManager.Item("rd_archer", "RD_instructions_sentinel_07", "assets");
        sentinalManual07.Crafting.Add("RDA_archer_table_02", 1);
        sentinalManual07.RequiredItems.Add("Blackwood", 20);
        sentinalManual07.RequiredItems.Add("FlametalNew", 20);
        sentinalManual07.RequiredItems.Add("CelestialFeather", 2);
        MaterialReplacer.RegisterGameObjectForShaderSwap(sentinalManual07.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
    }
}
