/*
 * Reduces the player's stealth factor while they crouch holding a bow (Bow item type with the Bows
 * skill) or any Knives-skill weapon. The reduction grows linearly with that weapon's skill level.
 * TryGetWeapon checks the config toggle, crouching and weapon kind, and the Harmony postfix scales
 * the value the game already computed.
 */
using HarmonyLib;
using UnityEngine;

namespace Vikings_Archer;

internal static class BowAndKnifeStealthReduction
{
    private static bool TryGetWeapon(Player player, out ItemDrop.ItemData? weapon)
    {
        weapon = null;

        if (!Vikings_ArcherPlugin.CE_BowAndKnifeStealthReduction_Enabled.Value)
            return false;
        if (player == null || !player.IsCrouching())
            return false;

        ItemDrop.ItemData? currentWeapon = player.GetCurrentWeapon();
        if (currentWeapon?.m_shared == null)
            return false;

        Skills.SkillType skillType = currentWeapon.m_shared.m_skillType;
        bool isBow = currentWeapon.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow &&
                     skillType == Skills.SkillType.Bows;
        bool isKnife = skillType == Skills.SkillType.Knives;
        if (!isBow && !isKnife)
            return false;

        weapon = currentWeapon;
        return true;
    }

    [HarmonyPatch(typeof(Player), nameof(Player.GetStealthFactor))]
    private static class Patch_Player_GetStealthFactor
    {
        private static void Postfix(Player __instance, ref float __result)
        {
            if (!TryGetWeapon(__instance, out ItemDrop.ItemData? weapon))
                return;

            // Example: Knives skill 50 with max 0.9 gives progress 0.5 and reduction 0.45, so the
            // original factor is multiplied by 0.55; at skill 100 it is multiplied by 0.1.
            float skillLevel = Mathf.Clamp(__instance.GetSkillLevel(weapon!.m_shared.m_skillType), 0f, 100f);
            float skillProgress = skillLevel / 100f;
            float maxReduction = Mathf.Clamp01(Vikings_ArcherPlugin.CE_BowAndKnifeStealthReduction_Max.Value);
            float reduction = maxReduction * skillProgress;
            // The outer clamp keeps the final factor within 0..1 even if the game's own result was
            // outside it.
            __result = Mathf.Clamp01(__result * Mathf.Clamp01(1f - reduction));
        }
    }
}
