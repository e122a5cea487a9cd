/*
 * Drops the camera base offset by a clamped amount while the local player crouches on the ground,
 * in the crouch state chosen by the LowerCameraWhen setting.
 */
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife;

/// Lowers the camera base offset while the local player is crouching.
[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.GetCameraBaseOffset))]
internal static class NorlazoSneakCameraPatch
{
    private static void Postfix(Player player, ref Vector3 __result)
    {
        if (!MicDropAndSneakConfig.SneakEnabled || player == null || player != Player.m_localPlayer || player.m_eye == null || player.IsDead() || player.IsTeleporting() || !player.IsOnGround())
            return;

        if (!player.IsCrouching())
            return;

        bool walking = player.IsSneaking();
        // Crouch walking means IsSneaking is true; CrouchStanding applies only when it is false;
        // any unknown value leaves the camera alone.
        switch (MicDropAndSneakConfig.LowerCameraWhen.Value)
        {
            case MicDropAndSneakConfig.CrouchPosition.CrouchWalking: if (!walking) return; break;
            case MicDropAndSneakConfig.CrouchPosition.CrouchStanding: if (walking) return; break;
            case MicDropAndSneakConfig.CrouchPosition.Crouching: break;
            default: return;
        }

        Vector3 eyeLocal = player.m_eye.transform.position - player.transform.position;
        // The offset is lowered only if it still equals the eye position relative to the player,
        // so an offset already changed elsewhere is left as it is.
        if ((__result - eyeLocal).sqrMagnitude > 1e-6f) return;

        // The drop is clamped to 0–1 units, so a setting of 1.5 lowers the camera by 1.
        __result.y -= Mathf.Clamp(MicDropAndSneakConfig.CameraHeightReduction.Value, 0f, 1f);
    }
}
