/*
 * Registers seven bows, one per biome-named group from meadows to ashlands. Each gets a crafting
 * table setting, three crafting ingredients, a list of upgrade ingredients, and a shader swap on
 * its prefab. Unlike the arrows, no projectile or extra prefab is registered and no CraftAmount is
 * set. Meadows and bforest use RDA_archer_table_01 with 1, swamp and mountain the same table with
 * 2, and plains, mistlands and ashlands RDA_archer_table_02 with 1.
 */
using ItemManager;
using PieceManager;

namespace Vikings_Archer
{
    internal static class Registrations_Bows
    {
        /// <summary>
        /// The RD_instructions_multishot recipes in Registrations_MultiShotManuals repeat these
        /// crafting costs and table settings as separate literals, so a price change here does not
        /// carry over to them.
        /// </summary>
        public static void RegisterBows()
        {
            //RDA_bow_meadows
            Item meadows_bow = new("rd_archer", "RDA_bow_meadows");
            meadows_bow.Crafting.Add("RDA_archer_table_01", 1);            
            meadows_bow.RequiredItems.Add("DeerHide", 10);
            meadows_bow.RequiredItems.Add("LeatherScraps", 15);
            meadows_bow.RequiredItems.Add("Wood", 15);
            // upgrade requirements
            meadows_bow.RequiredUpgradeItems.Add("DeerHide", 5);
            meadows_bow.RequiredUpgradeItems.Add("LeatherScraps", 5);

            MaterialReplacer.RegisterGameObjectForShaderSwap(meadows_bow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
            

            //RDA_bow_bforest
            Item bforest_bow = new("rd_archer", "RDA_bow_bforest");
            bforest_bow.Crafting.Add("RDA_archer_table_01", 1);
            bforest_bow.RequiredItems.Add("DeerHide", 10);
            bforest_bow.RequiredItems.Add("RoundLog", 15);
            bforest_bow.RequiredItems.Add("FineWood", 15);
            // upgrade requirements
            bforest_bow.RequiredUpgradeItems.Add("FineWood", 5);
            bforest_bow.RequiredUpgradeItems.Add("RoundLog", 5);
            bforest_bow.RequiredUpgradeItems.Add("DeerHide", 2);            

            MaterialReplacer.RegisterGameObjectForShaderSwap(bforest_bow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            //RDA_bow_swamp
            Item swamp_bow = new("rd_archer", "RDA_bow_swamp");
            swamp_bow.Crafting.Add("RDA_archer_table_01", 2);
            swamp_bow.RequiredItems.Add("ElderBark", 15);
            swamp_bow.RequiredItems.Add("Iron", 20);
            swamp_bow.RequiredItems.Add("Guck", 15);
            // upgrade requirements
            swamp_bow.RequiredUpgradeItems.Add("ElderBark", 10);
            swamp_bow.RequiredUpgradeItems.Add("Iron", 10);
            swamp_bow.RequiredUpgradeItems.Add("Guck", 5);

            MaterialReplacer.RegisterGameObjectForShaderSwap(swamp_bow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            //RDA_bow_mountain
            Item mountain_bow = new("rd_archer", "RDA_bow_mountain");
            mountain_bow.Crafting.Add("RDA_archer_table_01", 2);
            mountain_bow.RequiredItems.Add("FineWood", 20);
            mountain_bow.RequiredItems.Add("Silver", 20);
            mountain_bow.RequiredItems.Add("TrophySGolem", 1);
            // upgrade requirements
            mountain_bow.RequiredUpgradeItems.Add("FineWood", 10);
            mountain_bow.RequiredUpgradeItems.Add("Silver", 10);
            // WolfPelt appears only in the upgrade list. The TrophySGolem from the crafting cost
            // is not needed again when upgrading.
            mountain_bow.RequiredUpgradeItems.Add("WolfPelt", 5);

            MaterialReplacer.RegisterGameObjectForShaderSwap(mountain_bow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            //RDA_bow_plains
            Item plains_bow = new("rd_archer", "RDA_bow_plains");
            plains_bow.Crafting.Add("RDA_archer_table_02", 1);
            plains_bow.RequiredItems.Add("RoundLog", 20);
            plains_bow.RequiredItems.Add("BlackMetal", 20);
            plains_bow.RequiredItems.Add("GoblinTotem", 2);
            // upgrade requirements
            plains_bow.RequiredUpgradeItems.Add("RoundLog", 10);
            plains_bow.RequiredUpgradeItems.Add("BlackMetal", 10);
            // Like the mountain bow, the plains bow replaces its low-count crafting item
            // (GoblinTotem) with a pelt, LoxPelt, when upgrading.
            plains_bow.RequiredUpgradeItems.Add("LoxPelt", 5);

            MaterialReplacer.RegisterGameObjectForShaderSwap(plains_bow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            //RDA_bow_mistlands
            Item mistlands_bow = new("rd_archer", "RDA_bow_mistlands");
            mistlands_bow.Crafting.Add("RDA_archer_table_02", 1);
            mistlands_bow.RequiredItems.Add("YggdrasilWood", 20);
            mistlands_bow.RequiredItems.Add("Eitr", 10);
            mistlands_bow.RequiredItems.Add("BlackCore", 3);
            // upgrade requirements
            mistlands_bow.RequiredUpgradeItems.Add("YggdrasilWood", 10);
            // ScaleHide is needed only for upgrades, and Eitr drops from 10 for crafting to 5 per
            // upgrade.
            mistlands_bow.RequiredUpgradeItems.Add("ScaleHide", 10);
            mistlands_bow.RequiredUpgradeItems.Add("Eitr", 5);

            MaterialReplacer.RegisterGameObjectForShaderSwap(mistlands_bow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);

            //RDA_bow_ashlands
            Item ashlands_bow = new("rd_archer", "RDA_bow_ashlands");
            ashlands_bow.Crafting.Add("RDA_archer_table_02", 1);
            ashlands_bow.RequiredItems.Add("Blackwood", 20);
            ashlands_bow.RequiredItems.Add("FlametalNew", 20);
            ashlands_bow.RequiredItems.Add("CelestialFeather", 2);
            // upgrade requirements
            ashlands_bow.RequiredUpgradeItems.Add("Blackwood", 10);
            ashlands_bow.RequiredUpgradeItems.Add("FlametalNew", 10);
            // CelestialFeather goes from 2 to 1, while Blackwood and FlametalNew drop from 20 to
            // 10. This is the same 20-to-10 drop seen in the main materials of the swamp,
            // mountain, plains and mistlands bows.
            ashlands_bow.RequiredUpgradeItems.Add("CelestialFeather", 1);

            MaterialReplacer.RegisterGameObjectForShaderSwap(ashlands_bow.Prefab, MaterialReplacer.ShaderType.UseUnityShader);
        }
    }
}
