using HarmonyLib;
using UnityEngine;

namespace Vikings_Archer
{
    /// <summary>
    /// Reduces only the Archer bow's shot/impact alert noise, scaled by bow skill. Attack keeps
    /// separate start and hit noise values; the hit noise includes the selected ammo's value, so
    /// this postfix reads the ammo's hit noise and scales only the bow-owned portion.
    /// </summary>
    internal static class BowNoiseReduction
    {
        private static bool ShouldApply(Humanoid character, ItemDrop.ItemData weapon, Attack attack)
        {
            if (!Vikings_ArcherPlugin.CE_BowNoiseReduction_Enabled.Value)
                return false;
            if (character == null || !character.IsPlayer())
                return false;
            if (weapon?.m_shared == null || weapon.m_shared.m_skillType != Skills.SkillType.Bows)
                return false;
            // Only draw-type attacks by a player's bow-skill weapon are affected.
            return attack.m_bowDraw;
        }

        private static float GetNoiseMultiplier(Humanoid character)
        {
            // Skill is clamped to 0..100 and the configured max to 0..1. With max 0.5 and skill
            // 60, the reduction is 0.3, giving a multiplier of 0.7.
            float level = Mathf.Clamp(character.GetSkillLevel(Skills.SkillType.Bows), 0f, 100f);
            float reduction = Mathf.Clamp01(Vikings_ArcherPlugin.CE_BowNoiseReduction_Max.Value)
                * (level / 100f);
            return Mathf.Clamp01(1f - reduction);
        }

        private static float GetAmmoHitNoise(Humanoid character)
        {
            ItemDrop.ItemData ammo = character.GetAmmoItem();
            Attack ammoAttack = ammo?.m_shared?.m_attack;
            // Ammo noise counts only when the ammo attack has a projectile; otherwise it is 0.
            return ammoAttack != null && ammoAttack.m_attackProjectile != null
                ? ammoAttack.m_attackHitNoise
                : 0f;
        }

        [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
        private static class Patch_Attack_Start
        {
            private static void Postfix(Attack __instance, Humanoid character,
                ItemDrop.ItemData weapon, bool __result)
            {
                // Skipped when the attack failed to start.
                if (!__result || !ShouldApply(character, weapon, __instance))
                    return;

                float multiplier = GetNoiseMultiplier(character);
                float ammoHitNoise = GetAmmoHitNoise(character);
                __instance.m_attackStartNoise *= multiplier;
                // Sets the stored hit noise so that stored plus ammo noise equals the scaled
                // combined value. With hit 10, ammo 4 and multiplier 0.7, the result is 14 × 0.7 −
                // 4 = 5.8.
                __instance.m_attackHitNoise =
                    (__instance.m_attackHitNoise + ammoHitNoise) * multiplier - ammoHitNoise;
            }
        }
    }
}
