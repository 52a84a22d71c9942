/*
 * Registers the effect, sound, quiver and turret prefabs from the "rd_archer" source that are not
 * tied to an Item. Most calls discard the GameObject that PrefabManager.RegisterPrefab returns.
 * Only the sentinel turret, its fx prefabs and the deathmark area keep it and pass it to
 * MaterialReplacer.RegisterGameObjectForMatSwap. That is a different MaterialReplacer call from
 * the shader swap the item files apply to Item prefabs.
 */
using ItemManager;
using PieceManager;
using UnityEngine;

namespace Vikings_Archer
{
    internal static class Registrations_GameObjects
    {
        /// <summary>
        /// Each name is a separate literal with no shared suffix: _rd_archer, _archer, ViewOnly and
        /// none all appear. None of these names can be built from a common pattern, and each must
        /// be edited on its own line.
        /// </summary>
        public static void RegisterGameObjects()
        {
            //fx_block_camshake_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "fx_block_camshake_rd_archer");

            //sfx_wood_blocked_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "sfx_wood_blocked_rd_archer");

            //vfx_blocked_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "vfx_blocked_rd_archer");

            //sfx_bow_draw_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "sfx_bow_draw_rd_archer");

            //fx_swing_camshake_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "fx_swing_camshake_rd_archer");

            //sfx_bow_fire_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "sfx_bow_fire_rd_archer");

            //vfx_bow_fire_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "vfx_bow_fire_rd_archer");

            //sfx_unarmed_hit_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "sfx_unarmed_hit_rd_archer");

            //sfx_arrow_hit_archer
            PrefabManager.RegisterPrefab("rd_archer", "sfx_arrow_hit_archer");

            //vfx_arrowhit_archer
            PrefabManager.RegisterPrefab("rd_archer", "vfx_arrowhit_archer");

            //vfx_SawDust_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "vfx_SawDust_rd_archer");

            //sfx_wood_destroyed_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "sfx_wood_destroyed_rd_archer");

            //sfx_gui_craftitem_workbench_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "sfx_gui_craftitem_workbench_rd_archer");

            //sfx_gui_craftitem_workbench_end_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "sfx_gui_craftitem_workbench_end_rd_archer");

            //sfx_gui_repairitem_workbench_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "sfx_gui_repairitem_workbench_rd_archer");

            //vfx_Place_workbench_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "vfx_Place_workbench_rd_archer");

            //sfx_build_hammer_wood_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "sfx_build_hammer_wood_rd_archer");

            //vfx_Place_stone_wall_2x1_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "vfx_Place_stone_wall_2x1_rd_archer");

            //vfx_ExtensionConnection_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "vfx_ExtensionConnection_rd_archer");

            //RDA_quiver
            PrefabManager.RegisterPrefab("rd_archer", "RDA_quiver_01ViewOnly");
            // The three quiver variants differ only in the number before ViewOnly, and each is
            // registered on its own line.
            PrefabManager.RegisterPrefab("rd_archer", "RDA_quiver_02ViewOnly");
            PrefabManager.RegisterPrefab("rd_archer", "RDA_quiver_03ViewOnly");

            //sfx_varcher_quiver_arrow_select_rd_archer
            PrefabManager.RegisterPrefab("rd_archer", "sfx_varcher_quiver_arrow_select_rd_archer");

            //RDA_sentinel_turret
            GameObject SentinelTurret = PrefabManager.RegisterPrefab("rd_archer", "RDA_sentinel_turret");
            // Every GameObject kept in this group is used once, on the line right after it is
            // registered, and no variable is read again.
            MaterialReplacer.RegisterGameObjectForMatSwap(SentinelTurret);

            //fx_raven_despawn_rd_archer
            GameObject TurretRavenDespawn = PrefabManager.RegisterPrefab("rd_archer", "fx_raven_despawn_rd_archer");
            MaterialReplacer.RegisterGameObjectForMatSwap(TurretRavenDespawn);

            //fx_turret_fire_rd_archer
            GameObject TurretFire = PrefabManager.RegisterPrefab("rd_archer", "fx_turret_fire_rd_archer");
            MaterialReplacer.RegisterGameObjectForMatSwap(TurretFire);

            //fx_turret_warmup_rd_archer
            GameObject TurretWarmup = PrefabManager.RegisterPrefab("rd_archer", "fx_turret_warmup_rd_archer");
            MaterialReplacer.RegisterGameObjectForMatSwap(TurretWarmup);

            //fx_turret_reload_rd_archer
            GameObject TurretReload = PrefabManager.RegisterPrefab("rd_archer", "fx_turret_reload_rd_archer");
            MaterialReplacer.RegisterGameObjectForMatSwap(TurretReload);

            //fx_turret_newtarget_rd_archer
            GameObject NewTarget = PrefabManager.RegisterPrefab("rd_archer", "fx_turret_newtarget_rd_archer");
            MaterialReplacer.RegisterGameObjectForMatSwap(NewTarget);

            //fx_turret_notarget_rd_archer
            GameObject NoTarget = PrefabManager.RegisterPrefab("rd_archer", "fx_turret_notarget_rd_archer");
            MaterialReplacer.RegisterGameObjectForMatSwap(NoTarget);

            //RDA_deathmark_area
            GameObject DeathmarkArea = PrefabManager.RegisterPrefab("rd_archer", "RDA_deathmark_area");
            // The deathmark area closes the material-swap group and is registered the same way as
            // the turret prefabs above.
            MaterialReplacer.RegisterGameObjectForMatSwap(DeathmarkArea);
        }
    }
}
