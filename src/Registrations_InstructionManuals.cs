/*
 * Registers four instruction manual items and gives each prefab a shader swap. Every manual costs
 * 20 DeerHide, 15 Coal and one further ingredient. The first three use RDA_archer_table_01 with 1,
 * 2 and 3, and the fourth uses RDA_archer_table_02 with 1.
 */
using ItemManager;
using PieceManager;

namespace Vikings_Archer
{
    internal static class Registrations_InstructionManuals
    {
        /// <summary>
        /// Only the middle ingredient changes between manuals: 15 Feathers for the first, then 2 of
        /// a trophy or 2 GoblinTotem for the others.
        /// </summary>
        public static void RegisterInstructionManuals()
        {
            Item InstructionMeadows = new("rd_archer", "RD_instructions_01");
            InstructionMeadows.Crafting.Add("RDA_archer_table_01", 1);
            InstructionMeadows.RequiredItems.Add("DeerHide", 20);
            InstructionMeadows.RequiredItems.Add("Feathers", 15);
            InstructionMeadows.RequiredItems.Add("Coal", 15);
            MaterialReplacer.RegisterGameObjectForShaderSwap(InstructionMeadows.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            Item Instructionbforest = new("rd_archer", "RD_instructions_02");
            Instructionbforest.Crafting.Add("RDA_archer_table_01", 2);
            Instructionbforest.RequiredItems.Add("DeerHide", 20);
            Instructionbforest.RequiredItems.Add("TrophyDraugrElite", 2);
            Instructionbforest.RequiredItems.Add("Coal", 15);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Instructionbforest.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            Item InstructionSwamp = new("rd_archer", "RD_instructions_03");
            // This is the only recipe in these files that passes 3 with a table; every other one
            // passes 1 or 2.
            InstructionSwamp.Crafting.Add("RDA_archer_table_01", 3);
            InstructionSwamp.RequiredItems.Add("DeerHide", 20);
            InstructionSwamp.RequiredItems.Add("TrophyHatchling", 2);
            InstructionSwamp.RequiredItems.Add("Coal", 15);
            MaterialReplacer.RegisterGameObjectForShaderSwap(InstructionSwamp.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            Item InstructionPlains = new Item("rd_archer", "RD_instructions_04");
            InstructionPlains.Crafting.Add("RDA_archer_table_02", 1);
            InstructionPlains.RequiredItems.Add("DeerHide", 20);
            InstructionPlains.RequiredItems.Add("GoblinTotem", 2);
            InstructionPlains.RequiredItems.Add("Coal", 15);
            MaterialReplacer.RegisterGameObjectForShaderSwap(InstructionPlains.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        }
    }
}
