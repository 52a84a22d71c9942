/*
 * Adds a tier-matched upgrader item to the recipes of the archer armor and bows. Two Harmony
 * postfixes on ItemManager's Item call Apply after recipes are registered into ObjectDB and again
 * after the craft config changes. Apply maps the prefab name to a tier, finds the item
 * Upgrader{tier}Armor or Upgrader{tier}Weapon, and rewrites every matching recipe's requirement
 * list.
 */
using System.Collections.Generic;
using ItemManager;
using UnityEngine;

namespace Vikings_Archer
{
    internal static class Registrations_Upgraders
    {// Upgraders so you can make the armor stronger at the cost of materials

        /// <summary>
        /// Keys must equal the registered prefab names; each value becomes the number in the
        /// upgrader's name.
        /// </summary>
        static readonly Dictionary<string, int> ArmorTiers = new Dictionary<string, int>
        {
            // Meadows set.
            { "RD_arc_chest_meadows", 0 },
            { "RD_arc_helmet_meadows", 0 },
            { "RD_arc_legs_meadows", 0 },
            { "RD_arc_cape_meadows", 0 },

            // Black Forest set.
            { "RD_arc_chest_bforest", 1 },
            { "RD_arc_helmet_bforest", 1 },
            { "RD_arc_legs_bforest", 1 },
            { "RD_arc_cape_bforest", 1 },

            // Swamp set.
            { "RD_arc_chest_swamp", 2 },
            { "RD_arc_helmet_swamp", 2 },
            { "RD_arc_legs_swamp", 2 },
            { "RD_arc_cape_swamp", 2 },

            // Mountain set.
            { "RD_arc_chest_mountain", 3 },
            { "RD_arc_helmet_mountain", 3 },
            { "RD_arc_legs_mountain", 3 },
            { "RD_arc_cape_mountain", 3 },

            // Plains set.
            { "RD_arc_chest_plains", 4 },
            { "RD_arc_helmet_plains", 4 },
            { "RD_arc_legs_plains", 4 },
            { "RD_arc_cape_plains", 4 },

            // Mistlands set.
            { "RD_arc_chest_mistlands", 5 },
            { "RD_arc_helmet_mistlands", 5 },
            { "RD_arc_legs_mistlands", 5 },
            { "RD_arc_cape_mistlands", 5 },

            // Ashlands set.
            { "RD_arc_chest_ashlands", 6 },
            { "RD_arc_helmet_ashlands", 6 },
            { "RD_arc_legs_ashlands", 6 },
            { "RD_arc_cape_ashlands", 6 }
        };

        /// <summary>
        /// Bows use the same 0 to 6 tiers but resolve to the Weapon upgrader.
        /// </summary>
        static readonly Dictionary<string, int> WeaponTiers = new Dictionary<string, int>
        {
            { "RDA_bow_meadows", 0 },
            { "RDA_bow_bforest", 1 },
            { "RDA_bow_swamp", 2 },
            { "RDA_bow_mountain", 3 },
            { "RDA_bow_plains", 4 },
            { "RDA_bow_mistlands", 5 },
            { "RDA_bow_ashlands", 6 }
        };

        static void Apply(Item item, ObjectDB objectDB)
        {
            if (objectDB == null) return;

            bool isArmor = ArmorTiers.TryGetValue(item.Prefab.name, out int tier);
            // Armor is tried first, and only on a miss does the weapon lookup fill tier; for
            // example, RDA_bow_swamp gives tier 2 and Upgrader2Weapon.
            if (!isArmor && !WeaponTiers.TryGetValue(item.Prefab.name, out tier)) return;

            string upgraderName = isArmor ? "Upgrader" + tier + "Armor" : "Upgrader" + tier + "Weapon";
            GameObject upgraderPrefab = objectDB.GetItemPrefab(upgraderName);
            ItemDrop upgraderDrop = upgraderPrefab != null ? upgraderPrefab.GetComponent<ItemDrop>() : null;
            ItemDrop itemDrop = item.Prefab.GetComponent<ItemDrop>();
            // A missing upgrader item or ItemDrop leaves every recipe untouched.
            if (upgraderDrop == null || itemDrop == null) return;

            foreach (Recipe recipe in objectDB.m_recipes)
            {
                // Every recipe producing this item is rewritten, not just the first.
                if (recipe.m_item != itemDrop)
                {
                    continue;
                }

                // Remove any declared upgrader only; normal references keep their amount/level semantics.
                List<Piece.Requirement> resources = new List<Piece.Requirement>(recipe.m_resources);
                // Dropping earlier upgrader entries first keeps repeated calls from stacking, so
                // after registration and any number of config updates each recipe holds exactly
                // one.
                resources.RemoveAll(requirement => requirement.m_upgraderResource);
                // One upgrader per craft, with nothing extra per quality level.
                resources.Add(new Piece.Requirement
                {
                    m_resItem = upgraderDrop,
                    m_amount = 1,
                    m_amountPerLevel = 0,
                    m_upgraderResource = true
                });
                recipe.m_resources = resources.ToArray();
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Item), "registerRecipesInObjectDB")]
        static class Patch_Item_RegisterRecipesInObjectDB
        {
            // Normal registration already performs recipe lookup.
            static void Postfix(Item __instance, ObjectDB objectDB) => Apply(__instance, objectDB);
        }

        /// <summary>
        /// This hook receives no ObjectDB, so ObjectDB.instance is used; a null instance makes
        /// Apply return early.
        /// </summary>
        [HarmonyLib.HarmonyPatch(typeof(Item), "UpdateCraftConfig")]
        static class Patch_Item_UpdateCraftConfig
        {
            // Reapply after craft config changes.
            static void Postfix(Item __instance) => Apply(__instance, ObjectDB.instance);
        }
    }
}
