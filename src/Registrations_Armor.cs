/*
 * Registers the archer armor through ItemManager: four pieces (chest, helmet, legs, cape) for each
 * of seven biome tiers, each loaded by prefab name from the rd_archer asset bundle. Every piece
 * gets a crafting station with a minimum level, a first-craft cost, an upgrade cost and a
 * PieceManager shader-swap registration. The prefab names used here must match the keys of the
 * armor tier table in the upgrader registrations. That table later appends a tier-numbered
 * upgrader item to each piece's recipe, so a piece whose name is not listed there gets no
 * upgrader.
 */
namespace Vikings_Archer
{
    /// <summary>
    /// Holds no state; its only member is the registration method below.
    /// </summary>
    internal static class Registrations_Armor
    {// Armor equipment registration

        /// <summary>
        /// Builds all 28 pieces in one pass and keeps no local references afterwards; each block
        /// configures its Item right after constructing it.
        /// </summary>
        public static void RegisterArmor()
        {
            // Meadows tier
            ItemManager.Item meadows_chest = new ItemManager.Item("rd_archer", "RD_arc_chest_meadows");
            // Station prefab name plus the minimum station level needed to craft; all four meadows
            // pieces need level 1 of RDA_archer_table_01.
            meadows_chest.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            // RequiredItems is the first-craft cost, here 6 DeerHide for the chest.
            meadows_chest.RequiredItems.Add("DeerHide", 6);
            // RequiredUpgradeItems is charged when raising the item's quality, separately from the
            // first craft; here it adds 5 BoneFragments, which the first craft does not need.
            meadows_chest.RequiredUpgradeItems.Add("DeerHide", 6);
            meadows_chest.RequiredUpgradeItems.Add("BoneFragments", 5);
            // Puts the loaded prefab on PieceManager's material replacer list with UseUnityShader;
            // every piece below repeats this call, and a piece added without it is left out of
            // that swap.
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(meadows_chest.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // The helmet and legs below copy the chest's costs exactly: 6 DeerHide to craft, 6
            // DeerHide and 5 BoneFragments to upgrade.
            ItemManager.Item meadows_helmet = new ItemManager.Item("rd_archer", "RD_arc_helmet_meadows");
            meadows_helmet.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            meadows_helmet.RequiredItems.Add("DeerHide", 6);
            meadows_helmet.RequiredUpgradeItems.Add("DeerHide", 6);
            meadows_helmet.RequiredUpgradeItems.Add("BoneFragments", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(meadows_helmet.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item meadows_legs = new ItemManager.Item("rd_archer", "RD_arc_legs_meadows");
            meadows_legs.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            meadows_legs.RequiredItems.Add("DeerHide", 6);
            meadows_legs.RequiredUpgradeItems.Add("DeerHide", 6);
            meadows_legs.RequiredUpgradeItems.Add("BoneFragments", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(meadows_legs.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // The cape is the cheapest meadows piece: 5 DeerHide to craft, then 4 DeerHide and 4
            // BoneFragments per upgrade.
            ItemManager.Item meadows_cape = new ItemManager.Item("rd_archer", "RD_arc_cape_meadows");
            meadows_cape.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            meadows_cape.RequiredItems.Add("DeerHide", 5);
            meadows_cape.RequiredUpgradeItems.Add("DeerHide", 4);
            meadows_cape.RequiredUpgradeItems.Add("BoneFragments", 4);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(meadows_cape.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Black Forest tier
            ItemManager.Item bforest_legs = new ItemManager.Item("rd_archer", "RD_arc_legs_bforest");
            bforest_legs.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            bforest_legs.RequiredItems.Add("TrollHide", 5);
            // Upgrading costs 2 TrollHide against 5 to craft; the chest below uses identical
            // numbers.
            bforest_legs.RequiredUpgradeItems.Add("TrollHide", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(bforest_legs.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item bforest_chest = new ItemManager.Item("rd_archer", "RD_arc_chest_bforest");
            bforest_chest.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            bforest_chest.RequiredItems.Add("TrollHide", 5);
            bforest_chest.RequiredUpgradeItems.Add("TrollHide", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(bforest_chest.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item bforest_helmet = new ItemManager.Item("rd_archer", "RD_arc_helmet_bforest");
            bforest_helmet.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            bforest_helmet.RequiredItems.Add("TrollHide", 5);
            // Only the helmet and cape of this tier add BoneFragments, to both the craft and the
            // upgrade cost.
            bforest_helmet.RequiredItems.Add("BoneFragments", 5);
            bforest_helmet.RequiredUpgradeItems.Add("TrollHide", 2);
            bforest_helmet.RequiredUpgradeItems.Add("BoneFragments", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(bforest_helmet.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item bforest_cape = new ItemManager.Item("rd_archer", "RD_arc_cape_bforest");
            bforest_cape.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            // The cape is the costliest Black Forest piece: 10 TrollHide and 5 BoneFragments to
            // craft, 5 and 2 to upgrade.
            bforest_cape.RequiredItems.Add("TrollHide", 10);
            bforest_cape.RequiredItems.Add("BoneFragments", 5);
            bforest_cape.RequiredUpgradeItems.Add("TrollHide", 5);
            bforest_cape.RequiredUpgradeItems.Add("BoneFragments", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(bforest_cape.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Swamp tier
            ItemManager.Item swamp_legs = new ItemManager.Item("rd_archer", "RD_arc_legs_swamp");
            swamp_legs.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            // Legs and chest share one recipe of 10 each of Root, ElderBark and DeerHide, with
            // upgrades of 2, 5 and 5.
            swamp_legs.RequiredItems.Add("Root", 10);
            swamp_legs.RequiredItems.Add("ElderBark", 10);
            swamp_legs.RequiredItems.Add("DeerHide", 10);
            swamp_legs.RequiredUpgradeItems.Add("Root", 2);
            swamp_legs.RequiredUpgradeItems.Add("ElderBark", 5);
            swamp_legs.RequiredUpgradeItems.Add("DeerHide", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(swamp_legs.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item swamp_chest = new ItemManager.Item("rd_archer", "RD_arc_chest_swamp");
            swamp_chest.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            swamp_chest.RequiredItems.Add("Root", 10);
            swamp_chest.RequiredItems.Add("ElderBark", 10);
            swamp_chest.RequiredItems.Add("DeerHide", 10);
            swamp_chest.RequiredUpgradeItems.Add("Root", 2);
            swamp_chest.RequiredUpgradeItems.Add("ElderBark", 5);
            swamp_chest.RequiredUpgradeItems.Add("DeerHide", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(swamp_chest.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // The helmet uses LeatherScraps where legs and chest use DeerHide; the amounts stay
            // the same.
            ItemManager.Item swamp_helmet = new ItemManager.Item("rd_archer", "RD_arc_helmet_swamp");
            swamp_helmet.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            swamp_helmet.RequiredItems.Add("Root", 10);
            swamp_helmet.RequiredItems.Add("ElderBark", 10);
            swamp_helmet.RequiredItems.Add("LeatherScraps", 10);
            swamp_helmet.RequiredUpgradeItems.Add("Root", 2);
            swamp_helmet.RequiredUpgradeItems.Add("ElderBark", 5);
            swamp_helmet.RequiredUpgradeItems.Add("LeatherScraps", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(swamp_helmet.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // The swamp cape drops Root entirely and needs 5 ElderBark and 5 DeerHide, upgrading
            // for 2 of each.
            ItemManager.Item swamp_cape = new ItemManager.Item("rd_archer", "RD_arc_cape_swamp");
            swamp_cape.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            swamp_cape.RequiredItems.Add("ElderBark", 5);
            swamp_cape.RequiredItems.Add("DeerHide", 5);
            swamp_cape.RequiredUpgradeItems.Add("ElderBark", 2);
            swamp_cape.RequiredUpgradeItems.Add("DeerHide", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(swamp_cape.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Mountain tier
            ItemManager.Item mountain_helmet = new ItemManager.Item("rd_archer", "RD_arc_helmet_mountain");
            mountain_helmet.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            mountain_helmet.RequiredItems.Add("WolfHairBundle", 20);
            mountain_helmet.RequiredItems.Add("WolfPelt", 4);
            // TrophyCultist is charged only on the first craft and never appears in the upgrade
            // cost.
            mountain_helmet.RequiredItems.Add("TrophyCultist", 1);
            mountain_helmet.RequiredUpgradeItems.Add("WolfHairBundle", 6);
            mountain_helmet.RequiredUpgradeItems.Add("WolfPelt", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(mountain_helmet.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Chest and legs share the same numbers: 20 WolfHairBundle, 5 WolfPelt and 10
            // LeatherScraps, upgrading for 5, 2 and 5.
            ItemManager.Item mountain_chest = new ItemManager.Item("rd_archer", "RD_arc_chest_mountain");
            mountain_chest.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            mountain_chest.RequiredItems.Add("WolfHairBundle", 20);
            mountain_chest.RequiredItems.Add("WolfPelt", 5);
            mountain_chest.RequiredItems.Add("LeatherScraps", 10);
            mountain_chest.RequiredUpgradeItems.Add("WolfHairBundle", 5);
            mountain_chest.RequiredUpgradeItems.Add("WolfPelt", 2);
            mountain_chest.RequiredUpgradeItems.Add("LeatherScraps", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(mountain_chest.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item mountain_legs = new ItemManager.Item("rd_archer", "RD_arc_legs_mountain");
            mountain_legs.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            mountain_legs.RequiredItems.Add("WolfHairBundle", 20);
            mountain_legs.RequiredItems.Add("WolfPelt", 5);
            mountain_legs.RequiredItems.Add("LeatherScraps", 10);
            mountain_legs.RequiredUpgradeItems.Add("WolfHairBundle", 5);
            mountain_legs.RequiredUpgradeItems.Add("WolfPelt", 2);
            mountain_legs.RequiredUpgradeItems.Add("LeatherScraps", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(mountain_legs.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // The cape skips WolfHairBundle and asks for WolfPelt, Silver and one TrophyWolf, the
            // trophy again only on the first craft.
            ItemManager.Item mountain_cape = new ItemManager.Item("rd_archer", "RD_arc_cape_mountain");
            mountain_cape.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            mountain_cape.RequiredItems.Add("WolfPelt", 10);
            mountain_cape.RequiredItems.Add("Silver", 5);
            mountain_cape.RequiredItems.Add("TrophyWolf", 1);
            mountain_cape.RequiredUpgradeItems.Add("WolfPelt", 4);
            mountain_cape.RequiredUpgradeItems.Add("Silver", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(mountain_cape.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Plains tier
            ItemManager.Item plains_helmet = new ItemManager.Item("rd_archer", "RD_arc_helmet_plains");
            plains_helmet.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            // The helmet takes 15 BlackMetal and 15 LinenThread, upgrading for 8 of each; chest
            // and legs below take 20 of each and upgrade for 10.
            plains_helmet.RequiredItems.Add("BlackMetal", 15);
            plains_helmet.RequiredItems.Add("LinenThread", 15);
            plains_helmet.RequiredUpgradeItems.Add("BlackMetal", 8);
            plains_helmet.RequiredUpgradeItems.Add("LinenThread", 8);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(plains_helmet.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item plains_chest = new ItemManager.Item("rd_archer", "RD_arc_chest_plains");
            plains_chest.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            plains_chest.RequiredItems.Add("BlackMetal", 20);
            plains_chest.RequiredItems.Add("LinenThread", 20);
            plains_chest.RequiredUpgradeItems.Add("BlackMetal", 10);
            plains_chest.RequiredUpgradeItems.Add("LinenThread", 10);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(plains_chest.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item plains_legs = new ItemManager.Item("rd_archer", "RD_arc_legs_plains");
            plains_legs.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            plains_legs.RequiredItems.Add("BlackMetal", 20);
            plains_legs.RequiredItems.Add("LinenThread", 20);
            plains_legs.RequiredUpgradeItems.Add("BlackMetal", 10);
            plains_legs.RequiredUpgradeItems.Add("LinenThread", 10);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(plains_legs.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // The plains cape replaces BlackMetal with LoxPelt: 10 LoxPelt and 10 LinenThread to
            // craft, 5 of each to upgrade.
            ItemManager.Item plains_cape = new ItemManager.Item("rd_archer", "RD_arc_cape_plains");
            plains_cape.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            plains_cape.RequiredItems.Add("LoxPelt", 10);
            plains_cape.RequiredItems.Add("LinenThread", 10);
            plains_cape.RequiredUpgradeItems.Add("LoxPelt", 5);
            plains_cape.RequiredUpgradeItems.Add("LinenThread", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(plains_cape.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Mistlands Tier
            ItemManager.Item mistlands_helmet = new ItemManager.Item("rd_archer", "RD_arc_helmet_mistlands");
            mistlands_helmet.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            mistlands_helmet.RequiredItems.Add("Carapace", 15);
            mistlands_helmet.RequiredItems.Add("ScaleHide", 3);
            // Mandible is part of the helmet's first craft only and is left out of its upgrade
            // cost.
            mistlands_helmet.RequiredItems.Add("Mandible", 2);
            mistlands_helmet.RequiredItems.Add("Eitr", 4);
            mistlands_helmet.RequiredUpgradeItems.Add("Carapace", 8);
            mistlands_helmet.RequiredUpgradeItems.Add("ScaleHide", 1);
            mistlands_helmet.RequiredUpgradeItems.Add("Eitr", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(mistlands_helmet.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item mistlands_chest = new ItemManager.Item("rd_archer", "RD_arc_chest_mistlands");
            mistlands_chest.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            mistlands_chest.RequiredItems.Add("Carapace", 15);
            mistlands_chest.RequiredItems.Add("ScaleHide", 3);
            // Iron appears only in the chest and legs craft costs; their upgrades, like the
            // helmet's, take Carapace, ScaleHide and Eitr.
            mistlands_chest.RequiredItems.Add("Iron", 10);
            mistlands_chest.RequiredItems.Add("Eitr", 4);
            mistlands_chest.RequiredUpgradeItems.Add("Carapace", 8);
            mistlands_chest.RequiredUpgradeItems.Add("ScaleHide", 1);
            mistlands_chest.RequiredUpgradeItems.Add("Eitr", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(mistlands_chest.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item mistlands_legs = new ItemManager.Item("rd_archer", "RD_arc_legs_mistlands");
            mistlands_legs.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            mistlands_legs.RequiredItems.Add("Carapace", 15);
            mistlands_legs.RequiredItems.Add("ScaleHide", 3);
            mistlands_legs.RequiredItems.Add("Iron", 10);
            mistlands_legs.RequiredItems.Add("Eitr", 4);
            mistlands_legs.RequiredUpgradeItems.Add("Carapace", 8);
            mistlands_legs.RequiredUpgradeItems.Add("ScaleHide", 1);
            mistlands_legs.RequiredUpgradeItems.Add("Eitr", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(mistlands_legs.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // The cape is the lightest Mistlands piece, and its upgrade needs no ScaleHide: 2
            // Carapace and 1 Eitr.
            ItemManager.Item mistlands_cape = new ItemManager.Item("rd_archer", "RD_arc_cape_mistlands");
            mistlands_cape.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            mistlands_cape.RequiredItems.Add("Carapace", 5);
            mistlands_cape.RequiredItems.Add("ScaleHide", 2);
            mistlands_cape.RequiredItems.Add("Eitr", 2);
            mistlands_cape.RequiredUpgradeItems.Add("Carapace", 2);
            mistlands_cape.RequiredUpgradeItems.Add("Eitr", 1);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(mistlands_cape.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Ashlands Tier
            ItemManager.Item ashlands_helmet = new ItemManager.Item("rd_archer", "RD_arc_helmet_ashlands");
            ashlands_helmet.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            ashlands_helmet.RequiredItems.Add("LinenThread", 15);
            ashlands_helmet.RequiredItems.Add("AskHide", 2);
            ashlands_helmet.RequiredItems.Add("Eitr", 15);
            ashlands_helmet.RequiredUpgradeItems.Add("LinenThread", 5);
            ashlands_helmet.RequiredUpgradeItems.Add("Eitr", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(ashlands_helmet.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item ashlands_chest = new ItemManager.Item("rd_archer", "RD_arc_chest_ashlands");
            ashlands_chest.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            ashlands_chest.RequiredItems.Add("LinenThread", 20);
            // Material ids such as FlametalNew are game prefab names passed as strings, so each
            // one must match an existing item name exactly.
            ashlands_chest.RequiredItems.Add("FlametalNew", 5);
            ashlands_chest.RequiredItems.Add("AskHide", 10);
            ashlands_chest.RequiredItems.Add("Eitr", 20);
            ashlands_chest.RequiredUpgradeItems.Add("LinenThread", 10);
            ashlands_chest.RequiredUpgradeItems.Add("FlametalNew", 2);
            ashlands_chest.RequiredUpgradeItems.Add("Eitr", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(ashlands_chest.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Legs repeat the chest numbers: 20 LinenThread, 5 FlametalNew, 10 AskHide and 20
            // Eitr, upgrading for 10, 2 and 5.
            ItemManager.Item ashlands_legs = new ItemManager.Item("rd_archer", "RD_arc_legs_ashlands");
            ashlands_legs.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            ashlands_legs.RequiredItems.Add("LinenThread", 20);
            ashlands_legs.RequiredItems.Add("FlametalNew", 5);
            ashlands_legs.RequiredItems.Add("AskHide", 10);
            ashlands_legs.RequiredItems.Add("Eitr", 20);
            ashlands_legs.RequiredUpgradeItems.Add("LinenThread", 10);
            ashlands_legs.RequiredUpgradeItems.Add("FlametalNew", 2);
            ashlands_legs.RequiredUpgradeItems.Add("Eitr", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(ashlands_legs.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // The cape uses a different material set from the other Ashlands pieces: MorgenSinew,
            // FlametalNew and AskHide.
            ItemManager.Item ashlands_cape = new ItemManager.Item("rd_archer", "RD_arc_cape_ashlands");
            ashlands_cape.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            ashlands_cape.RequiredItems.Add("MorgenSinew", 2);
            ashlands_cape.RequiredItems.Add("FlametalNew", 5);
            ashlands_cape.RequiredItems.Add("AskHide", 6);
            // The cape's upgrade costs only 2 AskHide; MorgenSinew and FlametalNew are charged on
            // the first craft alone.
            ashlands_cape.RequiredUpgradeItems.Add("AskHide", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(ashlands_cape.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);
        }
    }
}
