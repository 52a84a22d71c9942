namespace Vikings_Archer
{
    internal static class Registrations_Armor
    {// Armor equipment registration

        /// <summary>
        /// This registers 28 pieces, four per tier across seven tiers, from the "rd_archer" bundle.
        /// Each prefab name must match a key in Registrations_Upgraders.ArmorTiers, otherwise no
        /// tier upgrader item is added to its recipe.
        /// </summary>
        public static void RegisterArmor()
        {
            // Meadows tier
            ItemManager.Item item5 = new ItemManager.Item("rd_archer", "RD_arc_chest_meadows");
            // Crafting sets the station and its minimum level. Meadows and Black Forest need
            // RDA_archer_table_01 at level 1, Swamp and Mountain need it at level 2, and Plains to
            // Ashlands need RDA_archer_table_02 at level 1.
            item5.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            item5.RequiredItems.Add("DeerHide", 6);
            // RequiredItems is the first-craft cost and RequiredUpgradeItems is the cost per
            // quality upgrade. The tier upgrader is not listed here. Registrations_Upgraders.Apply
            // appends it later, removing only upgrader entries and keeping these amounts.
            item5.RequiredUpgradeItems.Add("DeerHide", 6);
            item5.RequiredUpgradeItems.Add("BoneFragments", 5);
            // Every piece in this method registers the same shader swap, so a new piece needs this
            // line too to be handled like the others.
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item5.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item4 = new ItemManager.Item("rd_archer", "RD_arc_helmet_meadows");
            item4.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            item4.RequiredItems.Add("DeerHide", 6);
            item4.RequiredUpgradeItems.Add("DeerHide", 6);
            item4.RequiredUpgradeItems.Add("BoneFragments", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item4.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item9 = new ItemManager.Item("rd_archer", "RD_arc_legs_meadows");
            item9.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            item9.RequiredItems.Add("DeerHide", 6);
            item9.RequiredUpgradeItems.Add("DeerHide", 6);
            item9.RequiredUpgradeItems.Add("BoneFragments", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item9.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item32 = new ItemManager.Item("rd_archer", "RD_arc_cape_meadows");
            item32.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            item32.RequiredItems.Add("DeerHide", 5);
            // The cape costs less than the other Meadows pieces: 5 deer hide to craft, then 4 deer
            // hide and 4 bone fragments per upgrade.
            item32.RequiredUpgradeItems.Add("DeerHide", 4);
            item32.RequiredUpgradeItems.Add("BoneFragments", 4);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item32.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Black Forest tier
            ItemManager.Item item17 = new ItemManager.Item("rd_archer", "RD_arc_legs_bforest");
            // In Black Forest, the legs and chest use troll hide only, 5 to craft and 2 per
            // upgrade. The helmet and cape also need bone fragments.
            item17.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            item17.RequiredItems.Add("TrollHide", 5);
            item17.RequiredUpgradeItems.Add("TrollHide", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item17.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item12 = new ItemManager.Item("rd_archer", "RD_arc_chest_bforest");
            item12.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            item12.RequiredItems.Add("TrollHide", 5);
            item12.RequiredUpgradeItems.Add("TrollHide", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item12.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item15 = new ItemManager.Item("rd_archer", "RD_arc_helmet_bforest");
            item15.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            item15.RequiredItems.Add("TrollHide", 5);
            item15.RequiredItems.Add("BoneFragments", 5);
            item15.RequiredUpgradeItems.Add("TrollHide", 2);
            item15.RequiredUpgradeItems.Add("BoneFragments", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item15.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item37 = new ItemManager.Item("rd_archer", "RD_arc_cape_bforest");
            item37.Crafting.Add("RDA_archer_table_01", 1); // Archery table
            // The cape doubles the troll hide of the other Black Forest pieces, taking 10 to craft
            // and 5 per upgrade.
            item37.RequiredItems.Add("TrollHide", 10);
            item37.RequiredItems.Add("BoneFragments", 5);
            item37.RequiredUpgradeItems.Add("TrollHide", 5);
            item37.RequiredUpgradeItems.Add("BoneFragments", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item37.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Swamp tier
            ItemManager.Item item29 = new ItemManager.Item("rd_archer", "RD_arc_legs_swamp");
            // Swamp and Mountain stay on the first table but need it at level 2.
            item29.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            item29.RequiredItems.Add("Root", 10);
            item29.RequiredItems.Add("ElderBark", 10);
            item29.RequiredItems.Add("DeerHide", 10);
            item29.RequiredUpgradeItems.Add("Root", 2);
            item29.RequiredUpgradeItems.Add("ElderBark", 5);
            item29.RequiredUpgradeItems.Add("DeerHide", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item29.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item28 = new ItemManager.Item("rd_archer", "RD_arc_chest_swamp");
            item28.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            item28.RequiredItems.Add("Root", 10);
            item28.RequiredItems.Add("ElderBark", 10);
            item28.RequiredItems.Add("DeerHide", 10);
            item28.RequiredUpgradeItems.Add("Root", 2);
            item28.RequiredUpgradeItems.Add("ElderBark", 5);
            item28.RequiredUpgradeItems.Add("DeerHide", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item28.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item30 = new ItemManager.Item("rd_archer", "RD_arc_helmet_swamp");
            item30.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            item30.RequiredItems.Add("Root", 10);
            item30.RequiredItems.Add("ElderBark", 10);
            // The helmet uses leather scraps instead of deer hide, in both the craft and the
            // upgrade cost.
            item30.RequiredItems.Add("LeatherScraps", 10);
            item30.RequiredUpgradeItems.Add("Root", 2);
            item30.RequiredUpgradeItems.Add("ElderBark", 5);
            item30.RequiredUpgradeItems.Add("LeatherScraps", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item30.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item31 = new ItemManager.Item("rd_archer", "RD_arc_cape_swamp");
            item31.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            // The cape has no roots and lower amounts, with 5 of each to craft and 2 of each per
            // upgrade.
            item31.RequiredItems.Add("ElderBark", 5);
            item31.RequiredItems.Add("DeerHide", 5);
            item31.RequiredUpgradeItems.Add("ElderBark", 2);
            item31.RequiredUpgradeItems.Add("DeerHide", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item31.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Mountain tier
            ItemManager.Item item16 = new ItemManager.Item("rd_archer", "RD_arc_helmet_mountain");
            item16.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            item16.RequiredItems.Add("WolfHairBundle", 20);
            item16.RequiredItems.Add("WolfPelt", 4);
            // Trophies appear only in first-craft costs, so one is used once and never per
            // upgrade.
            item16.RequiredItems.Add("TrophyCultist", 1);
            item16.RequiredUpgradeItems.Add("WolfHairBundle", 6);
            item16.RequiredUpgradeItems.Add("WolfPelt", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item16.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item19 = new ItemManager.Item("rd_archer", "RD_arc_chest_mountain");
            item19.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            item19.RequiredItems.Add("WolfHairBundle", 20);
            item19.RequiredItems.Add("WolfPelt", 5);
            // The chest and legs need leather scraps and take 1 less wolf hair bundle per upgrade
            // than the helmet.
            item19.RequiredItems.Add("LeatherScraps", 10);
            item19.RequiredUpgradeItems.Add("WolfHairBundle", 5);
            item19.RequiredUpgradeItems.Add("WolfPelt", 2);
            item19.RequiredUpgradeItems.Add("LeatherScraps", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item19.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item18 = new ItemManager.Item("rd_archer", "RD_arc_legs_mountain");
            item18.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            item18.RequiredItems.Add("WolfHairBundle", 20);
            item18.RequiredItems.Add("WolfPelt", 5);
            item18.RequiredItems.Add("LeatherScraps", 10);
            item18.RequiredUpgradeItems.Add("WolfHairBundle", 5);
            item18.RequiredUpgradeItems.Add("WolfPelt", 2);
            item18.RequiredUpgradeItems.Add("LeatherScraps", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item18.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item36 = new ItemManager.Item("rd_archer", "RD_arc_cape_mountain");
            item36.Crafting.Add("RDA_archer_table_01", 2); // Archery table 2
            item36.RequiredItems.Add("WolfPelt", 10);
            item36.RequiredItems.Add("Silver", 5);
            // As with the helmet, the wolf trophy is a craft-only cost, while silver also appears
            // in each upgrade.
            item36.RequiredItems.Add("TrophyWolf", 1);
            item36.RequiredUpgradeItems.Add("WolfPelt", 4);
            item36.RequiredUpgradeItems.Add("Silver", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item36.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Plains tier
            ItemManager.Item item3 = new ItemManager.Item("rd_archer", "RD_arc_helmet_plains");
            // From Plains on, crafting moves to RDA_archer_table_02 at level 1. The level of the
            // first table no longer matters for these pieces.
            item3.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            item3.RequiredItems.Add("BlackMetal", 15);
            item3.RequiredItems.Add("LinenThread", 15);
            item3.RequiredUpgradeItems.Add("BlackMetal", 8);
            item3.RequiredUpgradeItems.Add("LinenThread", 8);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item3.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item6 = new ItemManager.Item("rd_archer", "RD_arc_chest_plains");
            item6.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            item6.RequiredItems.Add("BlackMetal", 20);
            item6.RequiredItems.Add("LinenThread", 20);
            item6.RequiredUpgradeItems.Add("BlackMetal", 10);
            item6.RequiredUpgradeItems.Add("LinenThread", 10);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item6.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item2 = new ItemManager.Item("rd_archer", "RD_arc_legs_plains");
            item2.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            item2.RequiredItems.Add("BlackMetal", 20);
            item2.RequiredItems.Add("LinenThread", 20);
            item2.RequiredUpgradeItems.Add("BlackMetal", 10);
            item2.RequiredUpgradeItems.Add("LinenThread", 10);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item2.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // The cape uses lox pelt instead of black metal, with 10 of each material to craft and
            // 5 per upgrade.
            ItemManager.Item item35 = new ItemManager.Item("rd_archer", "RD_arc_cape_plains");
            item35.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            item35.RequiredItems.Add("LoxPelt", 10);
            item35.RequiredItems.Add("LinenThread", 10);
            item35.RequiredUpgradeItems.Add("LoxPelt", 5);
            item35.RequiredUpgradeItems.Add("LinenThread", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item35.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Mistlands Tier
            ItemManager.Item item10 = new ItemManager.Item("rd_archer", "RD_arc_helmet_mistlands");
            item10.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            item10.RequiredItems.Add("Carapace", 15);
            item10.RequiredItems.Add("ScaleHide", 3);
            // Mandible, like Iron on the chest and legs, is craft-only. Upgrades for this tier
            // take carapace, scale hide and eitr.
            item10.RequiredItems.Add("Mandible", 2);
            item10.RequiredItems.Add("Eitr", 4);
            item10.RequiredUpgradeItems.Add("Carapace", 8);
            item10.RequiredUpgradeItems.Add("ScaleHide", 1);
            item10.RequiredUpgradeItems.Add("Eitr", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item10.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item11 = new ItemManager.Item("rd_archer", "RD_arc_chest_mistlands");
            item11.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            item11.RequiredItems.Add("Carapace", 15);
            item11.RequiredItems.Add("ScaleHide", 3);
            item11.RequiredItems.Add("Iron", 10);
            item11.RequiredItems.Add("Eitr", 4);
            item11.RequiredUpgradeItems.Add("Carapace", 8);
            item11.RequiredUpgradeItems.Add("ScaleHide", 1);
            item11.RequiredUpgradeItems.Add("Eitr", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item11.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item8 = new ItemManager.Item("rd_archer", "RD_arc_legs_mistlands");
            item8.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            item8.RequiredItems.Add("Carapace", 15);
            item8.RequiredItems.Add("ScaleHide", 3);
            item8.RequiredItems.Add("Iron", 10);
            item8.RequiredItems.Add("Eitr", 4);
            item8.RequiredUpgradeItems.Add("Carapace", 8);
            item8.RequiredUpgradeItems.Add("ScaleHide", 1);
            item8.RequiredUpgradeItems.Add("Eitr", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item8.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item33 = new ItemManager.Item("rd_archer", "RD_arc_cape_mistlands");
            item33.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            item33.RequiredItems.Add("Carapace", 5);
            item33.RequiredItems.Add("ScaleHide", 2);
            item33.RequiredItems.Add("Eitr", 2);
            // The cape upgrade needs no scale hide, only carapace and eitr.
            item33.RequiredUpgradeItems.Add("Carapace", 2);
            item33.RequiredUpgradeItems.Add("Eitr", 1);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item33.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            // Ashlands Tier
            ItemManager.Item item26 = new ItemManager.Item("rd_archer", "RD_arc_helmet_ashlands");
            // The Ashlands helmet has no FlametalNew and needs no ask hide per upgrade. The chest
            // and legs need 5 FlametalNew to craft and 2 per upgrade.
            item26.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            item26.RequiredItems.Add("LinenThread", 15);
            item26.RequiredItems.Add("AskHide", 2);
            item26.RequiredItems.Add("Eitr", 15);
            item26.RequiredUpgradeItems.Add("LinenThread", 5);
            item26.RequiredUpgradeItems.Add("Eitr", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item26.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item27 = new ItemManager.Item("rd_archer", "RD_arc_chest_ashlands");
            item27.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            item27.RequiredItems.Add("LinenThread", 20);
            item27.RequiredItems.Add("FlametalNew", 5);
            item27.RequiredItems.Add("AskHide", 10);
            item27.RequiredItems.Add("Eitr", 20);
            item27.RequiredUpgradeItems.Add("LinenThread", 10);
            item27.RequiredUpgradeItems.Add("FlametalNew", 2);
            item27.RequiredUpgradeItems.Add("Eitr", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item27.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item25 = new ItemManager.Item("rd_archer", "RD_arc_legs_ashlands");
            item25.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            item25.RequiredItems.Add("LinenThread", 20);
            item25.RequiredItems.Add("FlametalNew", 5);
            item25.RequiredItems.Add("AskHide", 10);
            item25.RequiredItems.Add("Eitr", 20);
            item25.RequiredUpgradeItems.Add("LinenThread", 10);
            item25.RequiredUpgradeItems.Add("FlametalNew", 2);
            item25.RequiredUpgradeItems.Add("Eitr", 5);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item25.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);

            ItemManager.Item item34 = new ItemManager.Item("rd_archer", "RD_arc_cape_ashlands");
            item34.Crafting.Add("RDA_archer_table_02", 1); // Archery table 2
            item34.RequiredItems.Add("MorgenSinew", 2);
            item34.RequiredItems.Add("FlametalNew", 5);
            item34.RequiredItems.Add("AskHide", 6);
            // The Ashlands cape upgrades with ask hide alone, since its morgen sinew and
            // FlametalNew are craft-only.
            item34.RequiredUpgradeItems.Add("AskHide", 2);
            PieceManager.MaterialReplacer.RegisterGameObjectForShaderSwap(item34.Prefab, PieceManager.MaterialReplacer.ShaderType.UseUnityShader);
        }
    }
}
