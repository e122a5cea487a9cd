using Brivovel.Core;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Networking;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife;

//fire color
internal static class NorlazoFireColor
{
    /// <summary>
    /// Both keys must match on every peer: the tint is read and written under ZdoKey, so renaming
    /// it stops existing tints from being read.
    /// </summary>
    internal const string ZdoKey = "norlazo_fire_tint_v1";
    private const string CycleRpc = "NORLAZO_FireCycle_v1";

    // Palette cycled with each key press on a fireplace the player has access to.
    // "" = untinted (the fire's natural colour).
    internal static readonly string[] Palette =
    {
        "",        // untinted (natural fire)
        "#3C8CFF", // blue
        "#B04BFF", // purple
        "#3CFF6E", // green
        "#FF3C3C", // red
        "#FFC83C", // gold
        "#3CF0FF"  // cyan
    };

    internal static bool Active =>
        DeadheimQolConfig.FireColors != null && DeadheimQolConfig.FireColors.Value;

    // Ask the fire's ZDO owner to advance the colour. Without access → silently nothing.
    internal static void TryCycle(Fireplace fireplace)
    {
        if (!Active || fireplace == null || Player.m_localPlayer == null) return;
        // This check on the requesting client only avoids sending a pointless RPC. ApplyCycle
        // repeats the access check on the owner.
        if (!PrivateArea.CheckAccess(fireplace.transform.position, 0f, false, false)) return;
        ZNetView view = fireplace.GetComponent<ZNetView>();
        if (view == null || !view.IsValid()) return;
        view.InvokeRPC(CycleRpc);
    }

    internal static void RegisterCycle(Fireplace fireplace, ZNetView view)
    {
        if (fireplace == null || view == null || !view.IsValid()) return;
        view.Register(CycleRpc, (long sender) => ApplyCycle(fireplace, view, sender));
    }

    // The fire's ZDO owner applies the next palette colour (Set on the fire's ZDO).
    // Only the owner acts, and Set() replicates the new colour to every client.
    private static void ApplyCycle(Fireplace fireplace, ZNetView view, long sender)
    {
        if (!Active || fireplace == null || view == null || !view.IsValid() ||
            !view.IsOwner())
            return;

        // Any peer can invoke the RPC, not only through TryCycle. The owner therefore requires the
        // sender to be a player within 25 m who has ward access.
        if (!NetworkInteractionGuard.TryResolveNearby(sender, fireplace.transform.position,
                25f, out Player player) ||
            !NetworkInteractionGuard.HasWardAccess(
                player, fireplace.transform.position))
            return;

        ZDO zdo = view.GetZDO();
        if (zdo == null) return;
        string current = zdo.GetString(ZdoKey, "");
        // A stored value not in Palette gives -1, so the next index is 0 (untinted). Gold (5) →
        // cyan (6); cyan (6) → 7 % 7 = 0, untinted again.
        int idx = Array.IndexOf(Palette, current);
        string next = Palette[(idx + 1) % Palette.Length];
        // Avoids a ZDO write when the value would not change.
        if (next != current) zdo.Set(ZdoKey, next);
    }

    internal static void Input(Player player)
    {
        if (!Active || player != Player.m_localPlayer) return;
        if (Menu.IsVisible() || InventoryGui.IsVisible()) return;
        if (DeadheimQolConfig.FireKey == null || !DeadheimQolConfig.FireKey.Value.IsDown()) return;
        GameObject hover = player.GetHoverObject();
        Fireplace fire = hover != null ? hover.GetComponentInParent<Fireplace>() : null;
        if (fire == null) return;
        // The local press needs the fire within 5 m. The owner accepts senders up to 25 m away.
        if (Vector3.Distance(player.transform.position, fire.transform.position) > 5f) return;
        TryCycle(fire);
    }
}

// Applies/clears the light and flame tint from the fire's ZDO. Client-side only
// (cosmetic light/particle changes); the server never needs this. Created when a
// Fireplace is Awake'd.
internal sealed class NorlazoFireTintView : MonoBehaviour
{
    private Fireplace fireplace;
    private ZNetView view;
    private string applied;                    // last-applied tint hex
    private bool effectsCached;                // enumeration (GetComponentsInChildren) done once
    private Dictionary<Light, Color> lights;   // light → its natural color
    private Dictionary<ParticleSystem, ParticleSystem.MinMaxGradient> particles; // flame particle → natural color

    internal void Setup(Fireplace f)
    {
        fireplace = f;
        view = f != null ? f.GetComponent<ZNetView>() : null;
    }

    private void OnEnable()
    {
        // Poll the ZDO, but only re-apply when it changes. Windows are staggered per
        // fireplace so fires don't all query their view in the same frame.
        float interval = DeadheimQolConfig.FireRefreshInterval != null
            ? Mathf.Clamp(DeadheimQolConfig.FireRefreshInterval.Value, 1f, 10f)
            : 2.5f;
        // Instance IDs can be negative; Repeat keeps the phase in [0, interval). Example: ID
        // -12000 → -1524 → phase 1, so the first refresh comes at 1.1 s, then every 2.5 s.
        float phase = Mathf.Repeat(GetInstanceID() * 0.127f, interval);
        InvokeRepeating(nameof(RefreshTint), 0.1f + phase, interval);
    }

    private void OnDisable()
    {
        CancelInvoke(nameof(RefreshTint));
        // Restores natural colours. Resetting applied to null makes the next poll re-apply,
        // because the ZDO read never yields null.
        if (fireplace != null) Recolor("");
        applied = null;
    }

    private void RefreshTint()
    {
        if (view == null || !view.IsValid()) return;
        // With the feature off, every fire reads as untinted, so existing tints clear at the next
        // poll.
        string hex = NorlazoFireColor.Active
            ? view.GetZDO().GetString(NorlazoFireColor.ZdoKey, "")
            : "";
        if (hex == applied) return;
        Recolor(hex);
        applied = hex;
    }

    // Tints (or clears, if hex is empty) the fire's lights and flame particles.
    // Each light's/particle's natural color is cached on first tint so clearing restores
    // it exactly. Only particles named "fire" or "flame" are colored.
    private void Recolor(string hex)
    {
        Color tint = Color.white;
        bool tinted = !string.IsNullOrEmpty(hex) && ColorUtility.TryParseHtmlString(hex, out tint);
        if (!tinted) tint = Color.white; // clearing → restore the cached natural colors

        // Clearing before anything was tinted but nothing caches → nothing to do.
        if (fireplace == null || (!tinted && !effectsCached)) return;

        // Resolve lights + particles ONCE (GetComponentsInChildren allocates and
        // walks the whole fire hierarchy — too costly to repeat on every change).
        if (!effectsCached)
        {
            lights = new Dictionary<Light, Color>();
            particles = new Dictionary<ParticleSystem, ParticleSystem.MinMaxGradient>();
            // Passing true includes inactive children, so lights that are switched off when the
            // fire is out are still cached.
            foreach (Light l in fireplace.GetComponentsInChildren<Light>(true))
                if (l != null && !lights.ContainsKey(l)) lights.Add(l, l.color);
            foreach (ParticleSystem p in fireplace.GetComponentsInChildren<ParticleSystem>(true))
            {
                // The match is a case-insensitive substring. Particles whose names contain neither
                // word keep their colour.
                if (p == null ||
                    (p.name.IndexOf("fire", StringComparison.OrdinalIgnoreCase) < 0 &&
                     p.name.IndexOf("flame", StringComparison.OrdinalIgnoreCase) < 0))
                    continue;
                if (!particles.ContainsKey(p)) particles.Add(p, p.main.startColor);
            }
            // The cache is built once. Children added to the fire later are never tinted.
            effectsCached = true;
        }

        foreach (KeyValuePair<Light, Color> kv in lights)
            if (kv.Key != null) kv.Key.color = tinted ? tint : kv.Value;
        foreach (KeyValuePair<ParticleSystem, ParticleSystem.MinMaxGradient> kv in particles)
        {
            if (kv.Key == null) continue;
            var main = kv.Key.main;
            // The tint is a single colour. Restoring uses the cached MinMaxGradient, which brings
            // back the original gradient mode as well.
            main.startColor = tinted ? new ParticleSystem.MinMaxGradient(tint) : kv.Value;
        }
    }

    private void OnDestroy()
    {
        Recolor(""); // restore natural colors on world unload / fire destruction
    }
}

[HarmonyPatch(typeof(Fireplace), "Awake")]
internal static class NorlazoFireColorInitPatch
{
    private static void Postfix(Fireplace __instance)
    {
        if (__instance == null) return;
        ZNetView view = __instance.GetComponent<ZNetView>();
        if (view == null || !view.IsValid()) return;
        // The RPC is registered on every peer, headless server included, because the owner may be
        // any of them. The cosmetic view is added only on clients, and never twice.
        NorlazoFireColor.RegisterCycle(__instance, view);
        if (Launch.IsHeadless() || __instance.GetComponent<NorlazoFireTintView>() != null) return;
        __instance.gameObject.AddComponent<NorlazoFireTintView>().Setup(__instance);
    }
}

// Shows the action in the fireplace hover text when the player has access to the fire.
[HarmonyPatch(typeof(Fireplace), "GetHoverText")]
internal static class NorlazoFireColorHoverPatch
{
    private static void Postfix(Fireplace __instance, ref string __result)
    {
        if (NorlazoFireColor.Active && __instance != null && Player.m_localPlayer != null &&
            PrivateArea.CheckAccess(__instance.transform.position, 0f, false, false))
            __result += "\n[<color=yellow><b>Alt+F</b></color>] Change flame color";
    }
}
