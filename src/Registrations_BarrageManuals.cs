/*
 * Registers seven barrage manual items from the rd_archer bundle. Each one gets a crafting
 * station, three material costs and a shader-swap entry. Tiers 01 and 02 need RDA_archer_table_01
 * at level 1, tiers 03 and 04 need the same table at level 2, and tiers 05 to 07 need
 * RDA_archer_table_02 at level 1. The method returns nothing and works only through the
 * ItemManager and MaterialReplacer calls it makes.
 */
using PieceManager;

namespace Vikings_Archer;

internal static class Registrations_BarrageManuals
{
    public static void RegisterBarrageManuals()
    {
        // Bundle and folder are the same for every item, so only the prefab name changes, and it
        // must name an asset inside rd_archer.
        ItemManager.Item barrageManual01 = new ItemManager.Item("rd_archer", "RD_instructions_barrage_01", "assets");
        // The station is matched by prefab name string, the same name the workbench registration
        // gives the first archer table; 1 is the minimum station level.
        barrageManual01.Crafting.Add("RDA_archer_table_01", 1);
        barrageManual01.RequiredItems.Add("DeerHide", 10);
        barrageManual01.RequiredItems.Add("LeatherScraps", 15);
        barrageManual01.RequiredItems.Add("Wood", 15);
        // The prefab is queued for MaterialReplacer with the UseUnityShader mode; each tier
        // repeats this after its recipe.
        MaterialReplacer.RegisterGameObjectForShaderSwap(barrageManual01.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item barrageManual02 = new ItemManager.Item("rd_archer", "RD_instructions_barrage_02", "assets");
        barrageManual02.Crafting.Add("RDA_archer_table_01", 1);
        barrageManual02.RequiredItems.Add("DeerHide", 10);
        barrageManual02.RequiredItems.Add("RoundLog", 15);
        barrageManual02.RequiredItems.Add("FineWood", 15);
        MaterialReplacer.RegisterGameObjectForShaderSwap(barrageManual02.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item barrageManual03 = new ItemManager.Item("rd_archer", "RD_instructions_barrage_03", "assets");
        // Level 2 makes tiers 03 and 04 need a higher-level first table, not just the table being
        // nearby.
        barrageManual03.Crafting.Add("RDA_archer_table_01", 2);
        barrageManual03.RequiredItems.Add("ElderBark", 15);
        barrageManual03.RequiredItems.Add("Iron", 20);
        barrageManual03.RequiredItems.Add("Guck", 15);
        MaterialReplacer.RegisterGameObjectForShaderSwap(barrageManual03.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item barrageManual04 = new ItemManager.Item("rd_archer", "RD_instructions_barrage_04", "assets");
        barrageManual04.Crafting.Add("RDA_archer_table_01", 2);
        barrageManual04.RequiredItems.Add("FineWood", 20);
        barrageManual04.RequiredItems.Add("Silver", 20);
        barrageManual04.RequiredItems.Add("TrophySGolem", 1);
        MaterialReplacer.RegisterGameObjectForShaderSwap(barrageManual04.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item barrageManual05 = new ItemManager.Item("rd_archer", "RD_instructions_barrage_05", "assets");
        // From tier 05 on, recipes move to the second table, which is built from BlackMetal,
        // FineWood and GoblinTotem.
        barrageManual05.Crafting.Add("RDA_archer_table_02", 1);
        barrageManual05.RequiredItems.Add("RoundLog", 20);
        barrageManual05.RequiredItems.Add("BlackMetal", 20);
        barrageManual05.RequiredItems.Add("GoblinTotem", 2);
        MaterialReplacer.RegisterGameObjectForShaderSwap(barrageManual05.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item barrageManual06 = new ItemManager.Item("rd_archer", "RD_instructions_barrage_06", "assets");
        barrageManual06.Crafting.Add("RDA_archer_table_02", 1);
        barrageManual06.RequiredItems.Add("YggdrasilWood", 20);
        barrageManual06.RequiredItems.Add("Eitr", 10);
        barrageManual06.RequiredItems.Add("BlackCore", 3);
        MaterialReplacer.RegisterGameObjectForShaderSwap(barrageManual06.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item barrageManual07 = new ItemManager.Item("rd_archer", "RD_instructions_barrage_07", "assets");
        barrageManual07.Crafting.Add("RDA_archer_table_02", 1);
        barrageManual07.RequiredItems.Add("Blackwood", 20);
        barrageManual07.RequiredItems.Add("FlametalNew", 20);
        barrageManual07.RequiredItems.Add("CelestialFeather", 2);
        // No tier here sets RequiredUpgradeItems, unlike the quivers, so each manual has a craft
        // cost only.
        MaterialReplacer.RegisterGameObjectForShaderSwap(barrageManual07.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
    }
}
