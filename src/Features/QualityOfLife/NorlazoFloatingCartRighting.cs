/*
 * Lets a player with ward access right a tipped cart. Alt plus interact on the local client sends
 * a request RPC to the cart's view. The cart's ZDO owner checks the sender, raises a per-cart
 * guard flag and runs a coroutine that lifts the existing rigidbody and turns it toward an upright
 * pose over several physics frames. The guard flag keeps a second request from starting a parallel
 * coroutine, and it drops when the coroutine ends or the cart is deactivated. The hover hint
 * appears only while the cart counts as tipped.
 */
using Brivovel.Core;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Networking;
using HarmonyLib;
using System;
using System.Collections;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife;

internal static class CartRecoveryConfig
{
    internal static BepInEx.Configuration.ConfigEntry<bool> Enabled;
    internal static BepInEx.Configuration.ConfigEntry<int> Retries;
    internal static void Initialize(Launch plugin)
    {
        Enabled = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Carts", "Enable Cart Righting", true,
            "Alt+Use on a tipped cart asks its ZDO owner to right its existing rigidbody.", 20);
        // The entry accepts any integer; the 1 to 5 clamp is applied where RightCartCore reads it.
        Retries = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Carts", "Max Righting Attempts", 3,
            "Maximum attempts, clamped from 1 to 5.", 19);
        ServerSyncBridge.AddConfigEntry(Enabled);
        ServerSyncBridge.AddConfigEntry(Retries);
    }
    internal static bool Active => Enabled != null && Enabled.Value;
}

internal sealed class NorlazoCartRightingGuard : MonoBehaviour
{
    /// <summary>
    /// Set by the RPC handler before the coroutine starts and cleared in RightCart's finally block
    /// or on deactivation; while it is true, further righting requests for this cart are ignored.
    /// </summary>
    internal bool Active;

    private void OnDisable()
    {
        // A cart can be unloaded while the righting coroutine is running.
        // Clear the flag so righting is not blocked for this cart forever.
        if (!gameObject.activeInHierarchy) Active = false;
    }
}

[HarmonyPatch(typeof(Vagon), "Awake")]
internal static class NorlazoCartRpcRegistration
{
    private const string Request = "NORLAZO_RightCart_v1";
    /// <summary>
    /// Both thresholds are dot products of the cart's up vector with world up. Below 0.5 (tilted
    /// more than 60 degrees) the cart counts as tipped, and righting stops at 0.98 (about 11.5
    /// degrees), so a cart left between the two is no longer offered righting.
    /// </summary>
    private const float TippedDot = 0.5f;
    private const float UprightDot = 0.98f;

    internal static bool NeedsRighting(Vagon cart)
    {
        return cart != null && Vector3.Dot(cart.transform.up, Vector3.up) < TippedDot;
    }

    internal static void Register(Vagon cart)
    {
        if (cart == null) return;
        ZNetView view = cart.GetComponent<ZNetView>();
        if (view == null || !view.IsValid()) return;
        // Only the ZDO owner acts. The guard check comes before authorization, so a cart that is
        // already being righted rejects repeats without resolving the sender.
        view.Register<string>(Request, (long sender, string payload) =>
        {
            if (!CartRecoveryConfig.Active || !view.IsValid() || !view.IsOwner()) return;
            if (payload != "right" || cart == null || !cart.gameObject.activeInHierarchy) return;
            if (!NeedsRighting(cart)) return;
            NorlazoCartRightingGuard guard = cart.GetComponent<NorlazoCartRightingGuard>();
            if (guard != null && guard.Active) return;
            if (!IsAuthorizedSender(cart, sender)) return;
            if (guard == null) guard = cart.gameObject.AddComponent<NorlazoCartRightingGuard>();
            guard.Active = true;
            // If StartCoroutine throws, the flag is reset in the catch so the cart is not locked
            // out of righting.
            try { cart.StartCoroutine(RightCart(cart, view, guard)); }
            catch (Exception ex)
            {
                guard.Active = false;
                ModLog.WarningOnce("norlazo-cart-start", "Cart righting could not start: " + ex);
            }
        });
    }

    private static bool IsAuthorizedSender(Vagon cart, long sender)
    {
        return NetworkInteractionGuard.TryResolveNearby(
                   sender, cart.transform.position, 25f, out Player player) &&
               NetworkInteractionGuard.HasWardAccess(
                   player, cart.transform.position);
    }

    /// <summary>
    /// Steps the core routine by hand inside try/finally, so the guard flag clears however the core
    /// finishes, including its early yield break exits.
    /// </summary>
    private static IEnumerator RightCart(Vagon cart, ZNetView view, NorlazoCartRightingGuard guard)
    {
        try
        {
            IEnumerator routine = RightCartCore(cart, view);
            while (routine.MoveNext()) yield return routine.Current;
        }
        finally
        {
            if (guard != null) guard.Active = false;
        }
    }

    private static IEnumerator RightCartCore(Vagon cart, ZNetView view)
    {
        Rigidbody body = cart != null ? cart.GetComponent<Rigidbody>() : null;
        if (body == null || view == null || !view.IsValid() || !view.IsOwner()) yield break;
        Vector3 lift = Vector3.up * 0.6f;
        int attempts = Mathf.Clamp(CartRecoveryConfig.Retries.Value, 1, 5);
        WaitForFixedUpdate wait = new WaitForFixedUpdate();
        // Flattening forward onto the horizontal plane keeps the cart's yaw and drops pitch and
        // roll. If forward points nearly straight up or down the projection is almost zero, so the
        // yaw comes from the euler angles instead.
        Vector3 heading = Vector3.ProjectOnPlane(body.rotation * Vector3.forward, Vector3.up);
        Quaternion goal = heading.sqrMagnitude > 0.0001f
            ? Quaternion.LookRotation(heading, Vector3.up)
            : Quaternion.Euler(0, cart.transform.eulerAngles.y, 0);
        // Each attempt runs up to 25 fixed steps. With a 0.02 s fixed step the turn is 3.6 degrees
        // per step, or 90 degrees per attempt, so a fully inverted cart needs two attempts. The
        // lift is 0.024 m per step, 0.6 m per attempt, and velocities are zeroed every step.
        for (int attempt = 0; attempt < attempts; attempt++)
        {
            if (!CartRecoveryConfig.Active || cart == null || body == null || view == null || !view.IsValid() || !view.IsOwner()) yield break;
            if (Vector3.Dot(body.rotation * Vector3.up, Vector3.up) >= UprightDot) yield break;
            for (int frame = 0; frame < 25; frame++)
            {
                if (!CartRecoveryConfig.Active || cart == null || body == null || view == null || !view.IsValid() || !view.IsOwner()) yield break;
                if (Vector3.Dot(body.rotation * Vector3.up, Vector3.up) >= UprightDot) yield break;
                body.angularVelocity = Vector3.zero;
                body.linearVelocity = Vector3.zero;
                body.MovePosition(body.position + lift * 0.04f);
                body.MoveRotation(Quaternion.RotateTowards(body.rotation, goal, 180f * Time.fixedDeltaTime));
                yield return wait;
            }
            // One extra physics frame between attempts before the upright check runs again.
            yield return wait;
        }
    }

    /// <summary>
    /// Runs after every Vagon.Awake, so every cart instance registers the handler.
    /// </summary>
    private static void Postfix(Vagon __instance) { Register(__instance); }

    internal static bool RequestRight(Vagon cart)
    {
        ZNetView view = cart != null ? cart.GetComponent<ZNetView>() : null;
        if (view == null || !view.IsValid()) return false;
        view.InvokeRPC(Request, "right");
        return true;
    }
}

[HarmonyPatch(typeof(Vagon), "GetHoverText")]
internal static class NorlazoCartHoverPatch
{
    private static void Postfix(Vagon __instance, ref string __result)
    {
        if (CartRecoveryConfig.Active && NorlazoCartRpcRegistration.NeedsRighting(__instance))
            __result += "\n[<color=yellow><b>Alt+E</b></color>] Right cart";
    }
}

[HarmonyPatch(typeof(Vagon), nameof(Vagon.Interact))]
internal static class NorlazoCartInteractPatch
{
    /// <summary>
    /// Returning false skips the original Interact and reports whether the RPC was sent. Any failed
    /// condition returns true, so normal cart use proceeds. Alt counts when it comes from the alt
    /// argument or from either Alt key being held.
    /// </summary>
    private static bool Prefix(Vagon __instance, Humanoid character, bool hold, bool alt, ref bool __result)
    {
        if (!CartRecoveryConfig.Active || hold || character == null ||
            character != Player.m_localPlayer || !NorlazoCartRpcRegistration.NeedsRighting(__instance) ||
            !(alt || ZInput.GetKey(KeyCode.LeftAlt, true) || ZInput.GetKey(KeyCode.RightAlt, true)) ||
            !PrivateArea.CheckAccess(__instance.transform.position, 0f, false, false))
            return true;
        __result = NorlazoCartRpcRegistration.RequestRight(__instance);
        return false;
    }
}
