/*
 * Registers eighteen craftable arrow items, and for each one a separately named projectile prefab,
 * all from the same "rd_archer" source. There are six biome-named groups, each with a blunt, a
 * pierce and a slash kind, and all three kinds in a group share one recipe. Every block runs in
 * the same order: create the Item, set the crafting table and its number, set CraftAmount, add
 * three required items, pass the item's Prefab to MaterialReplacer for a shader swap, then
 * register the matching bow_projectile prefab. The method keeps no reference to the Items beyond
 * its local variables.
 */
using ItemManager;
using PieceManager;
using UnityEngine;

namespace Vikings_Archer
{
    /// <summary>
    /// Holds only the one static entry method and no fields, so everything it sets up goes through
    /// the ItemManager, PieceManager and MaterialReplacer calls.
    /// </summary>
    internal static class Registrations_Arrows
    {
        /// <summary>
        /// Runs straight through with no branches or checks. Every recipe follows one pattern: 10
        /// Wood (Blackwood in the ashlands group), 4 Feathers and 1 unit of a group-specific
        /// material. Changing a group's price therefore means editing all three kinds in that
        /// group.
        /// </summary>
        public static void RegisterArrows()
        {
            // The item name here and the projectile name registered at the end of the block are
            // independent literals. They are linked only by sharing the same group and kind, so
            // renaming one means renaming the other by hand.
            Item Bforest_BluntArrow = new("rd_archer", "RDA_bforest_blunt_arrow");
            // For the first three groups only the second Crafting argument differs: bforest passes
            // 1, while swamp and mountain pass 2, all on RDA_archer_table_01.
            Bforest_BluntArrow.Crafting.Add("RDA_archer_table_01", 1);
            // With CraftAmount 20, one craft of twenty bforest arrows costs 10 Wood, 4 Feathers
            // and 1 Bronze. That works out to half a Wood per arrow and one Bronze per twenty.
            Bforest_BluntArrow.CraftAmount = 20;
            Bforest_BluntArrow.RequiredItems.Add("Wood", 10);
            Bforest_BluntArrow.RequiredItems.Add("Feathers", 4);
            Bforest_BluntArrow.RequiredItems.Add("Bronze", 1);
            // Prefab is read right after the Item is constructed, so it must already be loaded at
            // this point. Only the item prefab gets the shader swap; the projectile prefab on the
            // next line is registered without one.
            MaterialReplacer.RegisterGameObjectForShaderSwap(Bforest_BluntArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            // The projectile goes through PrefabManager on its own, not through the Item, and the
            // GameObject it returns is discarded.
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_bforest_blunt");

            Item Bforest_PierceArrow = new("rd_archer", "RDA_bforest_pierce_arrow");
            Bforest_PierceArrow.Crafting.Add("RDA_archer_table_01", 1);
            Bforest_PierceArrow.CraftAmount = 20;
            Bforest_PierceArrow.RequiredItems.Add("Wood", 10);
            Bforest_PierceArrow.RequiredItems.Add("Feathers", 4);
            Bforest_PierceArrow.RequiredItems.Add("Bronze", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Bforest_PierceArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_bforest_pierce");

            Item Bforest_SlashArrow = new("rd_archer", "RDA_bforest_slash_arrow");
            Bforest_SlashArrow.Crafting.Add("RDA_archer_table_01", 1);
            Bforest_SlashArrow.CraftAmount = 20;
            Bforest_SlashArrow.RequiredItems.Add("Wood", 10);
            Bforest_SlashArrow.RequiredItems.Add("Feathers", 4);
            Bforest_SlashArrow.RequiredItems.Add("Bronze", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Bforest_SlashArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_bforest_slash");

            Item Swamp_BluntArrow = new("rd_archer", "RDA_swamp_blunt_arrow");
            // Apart from the 2 on this line, swamp arrows differ from bforest only in taking Iron
            // instead of Bronze.
            Swamp_BluntArrow.Crafting.Add("RDA_archer_table_01", 2);
            Swamp_BluntArrow.CraftAmount = 20;
            Swamp_BluntArrow.RequiredItems.Add("Wood", 10);
            Swamp_BluntArrow.RequiredItems.Add("Feathers", 4);
            Swamp_BluntArrow.RequiredItems.Add("Iron", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Swamp_BluntArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_swamp_blunt");

            Item Swamp_PierceArrow = new("rd_archer", "RDA_swamp_pierce_arrow");
            Swamp_PierceArrow.Crafting.Add("RDA_archer_table_01", 2);
            Swamp_PierceArrow.CraftAmount = 20;
            Swamp_PierceArrow.RequiredItems.Add("Wood", 10);
            Swamp_PierceArrow.RequiredItems.Add("Feathers", 4);
            Swamp_PierceArrow.RequiredItems.Add("Iron", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Swamp_PierceArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_swamp_pierce");

            Item Swamp_SlashArrow = new("rd_archer", "RDA_swamp_slash_arrow");
            Swamp_SlashArrow.Crafting.Add("RDA_archer_table_01", 2);
            Swamp_SlashArrow.CraftAmount = 20;
            Swamp_SlashArrow.RequiredItems.Add("Wood", 10);
            Swamp_SlashArrow.RequiredItems.Add("Feathers", 4);
            Swamp_SlashArrow.RequiredItems.Add("Iron", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Swamp_SlashArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_swamp_slash");

            // The mountain group copies the swamp recipe exactly, table and number included,
            // except that it uses Silver in place of Iron.
            Item Mountain_BluntArrow = new("rd_archer", "RDA_mountain_blunt_arrow");
            Mountain_BluntArrow.Crafting.Add("RDA_archer_table_01", 2);
            Mountain_BluntArrow.CraftAmount = 20;
            Mountain_BluntArrow.RequiredItems.Add("Wood", 10);
            Mountain_BluntArrow.RequiredItems.Add("Feathers", 4);
            Mountain_BluntArrow.RequiredItems.Add("Silver", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Mountain_BluntArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_mountain_blunt");

            Item Mountain_PierceArrow = new("rd_archer", "RDA_mountain_pierce_arrow");
            Mountain_PierceArrow.Crafting.Add("RDA_archer_table_01", 2);
            Mountain_PierceArrow.CraftAmount = 20;
            Mountain_PierceArrow.RequiredItems.Add("Wood", 10);
            Mountain_PierceArrow.RequiredItems.Add("Feathers", 4);
            Mountain_PierceArrow.RequiredItems.Add("Silver", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Mountain_PierceArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_mountain_pierce");

            Item Mountain_SlashArrow = new("rd_archer", "RDA_mountain_slash_arrow");
            Mountain_SlashArrow.Crafting.Add("RDA_archer_table_01", 2);
            Mountain_SlashArrow.CraftAmount = 20;
            Mountain_SlashArrow.RequiredItems.Add("Wood", 10);
            Mountain_SlashArrow.RequiredItems.Add("Feathers", 4);
            Mountain_SlashArrow.RequiredItems.Add("Silver", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Mountain_SlashArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_mountain_slash");

            Item Plains_BluntArrow = new("rd_archer", "RDA_plains_blunt_arrow");
            // Plains arrows move to RDA_archer_table_02 and go back to 1; mistlands and ashlands
            // use the same setting below.
            Plains_BluntArrow.Crafting.Add("RDA_archer_table_02", 1);
            Plains_BluntArrow.CraftAmount = 20;
            Plains_BluntArrow.RequiredItems.Add("Wood", 10);
            Plains_BluntArrow.RequiredItems.Add("Feathers", 4);
            Plains_BluntArrow.RequiredItems.Add("BlackMetal", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Plains_BluntArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_plains_blunt");

            Item Plains_PierceArrow = new("rd_archer", "RDA_plains_pierce_arrow");
            Plains_PierceArrow.Crafting.Add("RDA_archer_table_02", 1);
            Plains_PierceArrow.CraftAmount = 20;
            Plains_PierceArrow.RequiredItems.Add("Wood", 10);
            Plains_PierceArrow.RequiredItems.Add("Feathers", 4);
            Plains_PierceArrow.RequiredItems.Add("BlackMetal", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Plains_PierceArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_plains_pierce");

            Item Plains_SlashArrow = new("rd_archer", "RDA_plains_slash_arrow");
            Plains_SlashArrow.Crafting.Add("RDA_archer_table_02", 1);
            Plains_SlashArrow.CraftAmount = 20;
            Plains_SlashArrow.RequiredItems.Add("Wood", 10);
            Plains_SlashArrow.RequiredItems.Add("Feathers", 4);
            Plains_SlashArrow.RequiredItems.Add("BlackMetal", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Plains_SlashArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_plains_slash");

            Item Mistlands_BluntArrow = new("rd_archer", "RDA_mistlands_blunt_arrow");
            Mistlands_BluntArrow.Crafting.Add("RDA_archer_table_02", 1);
            Mistlands_BluntArrow.CraftAmount = 20;
            Mistlands_BluntArrow.RequiredItems.Add("Wood", 10);
            Mistlands_BluntArrow.RequiredItems.Add("Feathers", 4);
            // The mistlands recipe uses Carapace as its single-unit material. Its Wood and
            // Feathers amounts match every earlier group.
            Mistlands_BluntArrow.RequiredItems.Add("Carapace", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Mistlands_BluntArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_mistlands_blunt");

            Item Mistlands_PierceArrow = new("rd_archer", "RDA_mistlands_pierce_arrow");
            Mistlands_PierceArrow.Crafting.Add("RDA_archer_table_02", 1);
            Mistlands_PierceArrow.CraftAmount = 20;
            Mistlands_PierceArrow.RequiredItems.Add("Wood", 10);
            Mistlands_PierceArrow.RequiredItems.Add("Feathers", 4);
            Mistlands_PierceArrow.RequiredItems.Add("Carapace", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Mistlands_PierceArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_mistlands_pierce");

            Item Mistlands_SlashArrow = new("rd_archer", "RDA_mistlands_slash_arrow");
            Mistlands_SlashArrow.Crafting.Add("RDA_archer_table_02", 1);
            Mistlands_SlashArrow.CraftAmount = 20;
            Mistlands_SlashArrow.RequiredItems.Add("Wood", 10);
            Mistlands_SlashArrow.RequiredItems.Add("Feathers", 4);
            Mistlands_SlashArrow.RequiredItems.Add("Carapace", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Mistlands_SlashArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_mistlands_slash");

            // This block alone uses the full new Item(...) form instead of target-typed new(...);
            // both produce the same type, so registration is unaffected.
            Item Ashlands_BluntArrow = new Item("rd_archer", "RDA_ashlands_blunt_arrow");
            Ashlands_BluntArrow.Crafting.Add("RDA_archer_table_02", 1);
            Ashlands_BluntArrow.CraftAmount = 20;
            // Ashlands is the only group that replaces the 10 Wood with 10 Blackwood, and
            // FlametalNew is its single-unit material.
            Ashlands_BluntArrow.RequiredItems.Add("Blackwood", 10);
            Ashlands_BluntArrow.RequiredItems.Add("Feathers", 4);
            Ashlands_BluntArrow.RequiredItems.Add("FlametalNew", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Ashlands_BluntArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_ashlands_blunt");

            Item Ashlands_PierceArrow = new("rd_archer", "RDA_ashlands_pierce_arrow");
            Ashlands_PierceArrow.Crafting.Add("RDA_archer_table_02", 1);
            Ashlands_PierceArrow.CraftAmount = 20;
            Ashlands_PierceArrow.RequiredItems.Add("Blackwood", 10);
            Ashlands_PierceArrow.RequiredItems.Add("Feathers", 4);
            Ashlands_PierceArrow.RequiredItems.Add("FlametalNew", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Ashlands_PierceArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_ashlands_pierce");

            Item Ashlands_SlashArrow = new("rd_archer", "RDA_ashlands_slash_arrow");
            Ashlands_SlashArrow.Crafting.Add("RDA_archer_table_02", 1);
            Ashlands_SlashArrow.CraftAmount = 20;
            Ashlands_SlashArrow.RequiredItems.Add("Blackwood", 10);
            Ashlands_SlashArrow.RequiredItems.Add("Feathers", 4);
            Ashlands_SlashArrow.RequiredItems.Add("FlametalNew", 1);
            MaterialReplacer.RegisterGameObjectForShaderSwap(Ashlands_SlashArrow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            // Last projectile. The eighteen bow_projectile names mirror the eighteen item names
            // one to one, group by group and kind by kind.
            PrefabManager.RegisterPrefab("rd_archer", "bow_projectile_ashlands_slash");
        }
    }
}
