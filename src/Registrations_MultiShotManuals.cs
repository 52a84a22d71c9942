/*
 * Registers seven multishot manual items, RD_instructions_multishot_01 to _07, each with a table
 * setting, three crafting ingredients and a shader swap on its prefab. Each recipe, table and
 * number included, is identical to the bow of the matching group in Registrations_Bows. The two
 * files have to be edited together to stay equal. No upgrade costs or craft amounts are set here.
 */
using ItemManager;
using PieceManager;

namespace Vikings_Archer
{
    internal static class Registrations_MultiShotManuals
    {
        /// <summary>
        /// The variable names reuse those in Registrations_InstructionManuals, but they are locals
        /// in separate methods, so they do not clash.
        /// </summary>
        public static void RegisterMultiShotManuals()
        {
            Item InstructionMeadows = new("rd_archer", "RD_instructions_multishot_01");
            // Meadows and bforest manuals use RDA_archer_table_01 with 1, swamp and mountain the
            // same table with 2, and plains, mistlands and ashlands RDA_archer_table_02 with 1.
            InstructionMeadows.Crafting.Add("RDA_archer_table_01", 1);
            InstructionMeadows.RequiredItems.Add("DeerHide", 10);
            InstructionMeadows.RequiredItems.Add("LeatherScraps", 15);
            InstructionMeadows.RequiredItems.Add("Wood", 15);
            MaterialReplacer.RegisterGameObjectForShaderSwap(InstructionMeadows.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            Item Instructionbforest = new("rd_archer", "RD_instructions_multishot_02");
            Instructionbforest.Crafting.Add("RDA_archer_table_01", 1);
            Instructionbforest.RequiredItems.Add("DeerHide", 10);
            Instructionbforest.RequiredItems.Add("RoundLog", 15);
            Instructionbforest.RequiredItems.Add("FineWood", 15);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Instructionbforest.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            Item InstructionSwamp = new("rd_archer", "RD_instructions_multishot_03");
            InstructionSwamp.Crafting.Add("RDA_archer_table_01", 2);
            InstructionSwamp.RequiredItems.Add("ElderBark", 15);
            InstructionSwamp.RequiredItems.Add("Iron", 20);
            InstructionSwamp.RequiredItems.Add("Guck", 15);
            MaterialReplacer.RegisterGameObjectForShaderSwap(InstructionSwamp.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            Item InstructionMountain = new("rd_archer", "RD_instructions_multishot_04");
            InstructionMountain.Crafting.Add("RDA_archer_table_01", 2);
            InstructionMountain.RequiredItems.Add("FineWood", 20);
            InstructionMountain.RequiredItems.Add("Silver", 20);
            InstructionMountain.RequiredItems.Add("TrophySGolem", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(InstructionMountain.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            Item InstructionPlains = new Item("rd_archer", "RD_instructions_multishot_05");
            InstructionPlains.Crafting.Add("RDA_archer_table_02", 1);
            InstructionPlains.RequiredItems.Add("RoundLog", 20);
            InstructionPlains.RequiredItems.Add("BlackMetal", 20);
            InstructionPlains.RequiredItems.Add("GoblinTotem", 2);
            MaterialReplacer.RegisterGameObjectForShaderSwap(InstructionPlains.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            // The mistlands manual needs 20 YggdrasilWood, 10 Eitr and 3 BlackCore. This matches
            // the mistlands bow's crafting cost, not its upgrade cost.
            Item Instructionmistlands = new Item("rd_archer", "RD_instructions_multishot_06");
            Instructionmistlands.Crafting.Add("RDA_archer_table_02", 1);
            Instructionmistlands.RequiredItems.Add("YggdrasilWood", 20);
            Instructionmistlands.RequiredItems.Add("Eitr", 10);
            Instructionmistlands.RequiredItems.Add("BlackCore", 3);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Instructionmistlands.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            Item Instructionashlands = new Item("rd_archer", "RD_instructions_multishot_07");
            Instructionashlands.Crafting.Add("RDA_archer_table_02", 1);
            Instructionashlands.RequiredItems.Add("Blackwood", 20);
            Instructionashlands.RequiredItems.Add("FlametalNew", 20);
            Instructionashlands.RequiredItems.Add("CelestialFeather", 2);
            // As in every block here, the shader swap reads the item's Prefab right after the
            // recipe is set, so the Prefab must already be loaded when the Item constructor
            // returns.
            MaterialReplacer.RegisterGameObjectForShaderSwap(Instructionashlands.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        }
    }
}
