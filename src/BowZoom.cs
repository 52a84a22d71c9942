/*
 * After the game camera's LateUpdate each frame, this narrows the world and sky camera FOV while
 * the local player draws a bow-draw weapon. The zoom holds for a set delay after the draw ends,
 * then eases back to the camera's base FOV. When the zoom has settled or is cancelled, the shared
 * state resets and the game's own FOV is left as it is.
 */
using HarmonyLib;
using UnityEngine;

namespace Vikings_Archer
{
    /// <summary>
    /// Post-processes the world camera FOV while the local player holds a drawn bow. This
    /// runs after GameCamera.LateUpdate and eases back to the base FOV once the draw ends.
    /// </summary>
    internal static class BowZoom
    {
        private const float MinFov = 20f;
        private const float SettleThreshold = 0.05f;

        /// <summary>
        /// A value of -1 means no zoom is running, and Apply then leaves the camera's field of view
        /// alone.
        /// </summary>
        private static float _currentFov = -1f;
        /// <summary>
        /// This starts far in the past so the hold window is not already open when the game starts.
        /// </summary>
        private static float _lastZoomTime = -999f;

        private static bool ShouldZoom(Player player)
        {
            if (InventoryGui.IsVisible() || Menu.IsVisible() || Minimap.IsOpen() ||
                Hud.IsPieceSelectionVisible() || player.IsDead() || player.InCutscene())
            {
                return false;
            }

            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            if (weapon?.m_shared?.m_attack == null || !weapon.m_shared.m_attack.m_bowDraw)
            {
                return false;
            }

            // The draw percentage covers pulling the bow back, and InAttack covers the release
            // frames after the draw.
            return player.GetAttackDrawPercentage() > 0f || player.InAttack();
        }

        private static void Reset()
        {
            _currentFov = -1f;
        }

        private static void Apply(GameCamera camera)
        {
            Camera cam = camera.m_camera;
            Player player = Player.m_localPlayer;
            if (cam == null || player == null)
            {
                Reset();
                return;
            }

            float baseFov = camera.m_fov;
            float now = Time.unscaledTime;
            if (ShouldZoom(player))
            {
                _lastZoomTime = now;
            }

            // The zoom is held until ReturnDelay seconds have passed since ShouldZoom last passed.
            // A negative delay is treated as zero.
            bool holdingZoom = now - _lastZoomTime <= Mathf.Max(0f, Vikings_ArcherPlugin.CE_BowZoom_ReturnDelay.Value);
            // A new zoom starts from the base FOV so it eases in from the current view. If there
            // is no zoom and nothing to hold, the camera is not touched.
            if (_currentFov < 0f)
            {
                if (!holdingZoom)
                {
                    return;
                }
                _currentFov = baseFov;
            }
            // The configured FOV is clamped between 20 and the base FOV. For example, a setting of
            // 10 with a base of 65 gives 20. A base below 20 also gives 20.
            float target = holdingZoom
                ? Mathf.Clamp(Vikings_ArcherPlugin.CE_BowZoom_Fov.Value, MinFov, Mathf.Max(MinFov, baseFov))
                : baseFov;

            // Lerp with a factor of deltaTime times speed gives an exponential ease. Speed has a
            // floor of 0.1, and Mathf.Lerp clamps any factor above 1 to the target.
            _currentFov = Mathf.Lerp(_currentFov, target, Time.unscaledDeltaTime * Mathf.Max(0.1f, Vikings_ArcherPlugin.CE_BowZoom_Speed.Value));
            // Once the FOV is within 0.05 of the base and the zoom is no longer held, the state
            // resets. The last frame skips the write and lets the game's FOV stand.
            if (!holdingZoom && Mathf.Abs(_currentFov - baseFov) < SettleThreshold)
            {
                Reset();
                return;
            }
            cam.fieldOfView = _currentFov;
            if (camera.m_skyCamera != null)
            {
                camera.m_skyCamera.fieldOfView = _currentFov;
            }
        }

        [HarmonyPatch(typeof(GameCamera), nameof(GameCamera.LateUpdate))]
        private static class Patch_GameCamera_LateUpdate
        {
            private static void Postfix(GameCamera __instance)
            {
                // Turning the zoom off or entering free-fly clears the state, so a half-finished
                // ease does not come back later.
                if (!Vikings_ArcherPlugin.CE_BowZoom_Enabled.Value || GameCamera.InFreeFly())
                {
                    Reset();
                    return;
                }
                Apply(__instance);
            }
        }
    }
}
