/*
 * Registers seven death mark manual items from the rd_archer bundle, tier 01 to 07. Each one gets
 * a station, three material costs and a MaterialReplacer shader-swap entry. The stations, levels
 * and costs match the barrage manuals line for line; only the prefab names differ. The first four
 * tiers are crafted at RDA_archer_table_01, at level 1 and then level 2, and the last three at
 * RDA_archer_table_02.
 */
using PieceManager;

namespace Vikings_Archer;

internal static class Registrations_DeathMarkManuals
{
    public static void RegisterDeathMarkManuals()
    {
        // The prefab name must exist in the rd_archer bundle under the assets folder, or this item
        // has no prefab to register.
        ItemManager.Item deathMarkManual01 = new ItemManager.Item("rd_archer", "RD_instructions_deathmark_01", "assets");
        // The station is given by the string name of the first archer table build piece; the 1 is
        // the station level the recipe needs.
        deathMarkManual01.Crafting.Add("RDA_archer_table_01", 1);
        deathMarkManual01.RequiredItems.Add("DeerHide", 10);
        deathMarkManual01.RequiredItems.Add("LeatherScraps", 15);
        deathMarkManual01.RequiredItems.Add("Wood", 15);
        // Each tier's prefab is queued for a shader swap with the UseUnityShader mode right after
        // its costs are added.
        MaterialReplacer.RegisterGameObjectForShaderSwap(deathMarkManual01.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item deathMarkManual02 = new ItemManager.Item("rd_archer", "RD_instructions_deathmark_02", "assets");
        deathMarkManual02.Crafting.Add("RDA_archer_table_01", 1);
        deathMarkManual02.RequiredItems.Add("DeerHide", 10);
        deathMarkManual02.RequiredItems.Add("RoundLog", 15);
        deathMarkManual02.RequiredItems.Add("FineWood", 15);
        MaterialReplacer.RegisterGameObjectForShaderSwap(deathMarkManual02.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item deathMarkManual03 = new ItemManager.Item("rd_archer", "RD_instructions_deathmark_03", "assets");
        // From tier 03, the required level of the first table rises to 2.
        deathMarkManual03.Crafting.Add("RDA_archer_table_01", 2);
        deathMarkManual03.RequiredItems.Add("ElderBark", 15);
        deathMarkManual03.RequiredItems.Add("Iron", 20);
        deathMarkManual03.RequiredItems.Add("Guck", 15);
        MaterialReplacer.RegisterGameObjectForShaderSwap(deathMarkManual03.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item deathMarkManual04 = new ItemManager.Item("rd_archer", "RD_instructions_deathmark_04", "assets");
        deathMarkManual04.Crafting.Add("RDA_archer_table_01", 2);
        deathMarkManual04.RequiredItems.Add("FineWood", 20);
        deathMarkManual04.RequiredItems.Add("Silver", 20);
        deathMarkManual04.RequiredItems.Add("TrophySGolem", 1);
        MaterialReplacer.RegisterGameObjectForShaderSwap(deathMarkManual04.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        // Tiers 05 to 07 need the second archer table, so a player must have built
        // RDA_archer_table_02 to craft them.
        ItemManager.Item deathMarkManual05 = new ItemManager.Item("rd_archer", "RD_instructions_deathmark_05", "assets");
        deathMarkManual05.Crafting.Add("RDA_archer_table_02", 1);
        deathMarkManual05.RequiredItems.Add("RoundLog", 20);
        deathMarkManual05.RequiredItems.Add("BlackMetal", 20);
        deathMarkManual05.RequiredItems.Add("GoblinTotem", 2);
        MaterialReplacer.RegisterGameObjectForShaderSwap(deathMarkManual05.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item deathMarkManual06 = new ItemManager.Item("rd_archer", "RD_instructions_deathmark_06", "assets");
        deathMarkManual06.Crafting.Add("RDA_archer_table_02", 1);
        deathMarkManual06.RequiredItems.Add("YggdrasilWood", 20);
        deathMarkManual06.RequiredItems.Add("Eitr", 10);
        deathMarkManual06.RequiredItems.Add("BlackCore", 3);
        MaterialReplacer.RegisterGameObjectForShaderSwap(deathMarkManual06.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        ItemManager.Item deathMarkManual07 = new ItemManager.Item("rd_archer", "RD_instructions_deathmark_07", "assets");
        deathMarkManual07.Crafting.Add("RDA_archer_table_02", 1);
        deathMarkManual07.RequiredItems.Add("Blackwood", 20);
        deathMarkManual07.RequiredItems.Add("FlametalNew", 20);
        // CelestialFeather is the scarce input for the top tier; two are needed along with 20 each
        // of Blackwood and FlametalNew.
        deathMarkManual07.RequiredItems.Add("CelestialFeather", 2);
        MaterialReplacer.RegisterGameObjectForShaderSwap(deathMarkManual07.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
    }
}
