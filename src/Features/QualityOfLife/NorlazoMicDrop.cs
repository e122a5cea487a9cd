/*
 * Moves items the local player drops to a configured spot. Begin and End bracket a drop attempt
 * and record who drops what. The postfix on ItemDrop.OnPlayerDrop passes each new drop to Apply,
 * which keeps the first one whose item name, quality and variant match the source. End then places
 * that drop at the chosen height, optionally one meter forward, and can cancel its momentum, with
 * a short coroutine zeroing linear velocity for two more frames. An exception during placement
 * turns the feature off until Reset, which also bumps a generation counter that stops pending
 * coroutines.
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

internal static class MicDropAndSneakConfig
{
    // MicDrop
    internal static BepInEx.Configuration.ConfigEntry<bool> MicDrop;
    internal static BepInEx.Configuration.ConfigEntry<bool> StopDropMomentum;
    internal static BepInEx.Configuration.ConfigEntry<DropHeight> DropPosition;
    internal static BepInEx.Configuration.ConfigEntry<DropHeight> DropWhileCrouching;
    internal static BepInEx.Configuration.ConfigEntry<DropHeight> DropWhileKeyHeld;
    internal static BepInEx.Configuration.ConfigEntry<DropForward> Forward;
    internal static BepInEx.Configuration.ConfigEntry<BepInEx.Configuration.KeyboardShortcut> HeldKeybind;

    // Sneak
    internal static BepInEx.Configuration.ConfigEntry<bool> Sneak;
    internal static BepInEx.Configuration.ConfigEntry<CrouchPosition> LowerCameraWhen;
    internal static BepInEx.Configuration.ConfigEntry<float> CameraHeightReduction;
    internal static BepInEx.Configuration.ConfigEntry<bool> CollisionChange;
    internal static BepInEx.Configuration.ConfigEntry<float> CollisionHeightMultiplier;

    internal static void Initialize(Launch plugin)
    {
        MicDrop = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - MicDrop", "Enable MicDrop", true,
            "Adjust the position and momentum of locally dropped items.", 20);
        StopDropMomentum = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - MicDrop", "Stop Momentum", true,
            "Stop throwing momentum when dropping items.", 19);
        DropPosition = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - MicDrop", "Normal Drop Position", DropHeight.Chest,
            "Placement height when standing.", 18);
        DropWhileCrouching = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - MicDrop", "Crouched Drop Position", DropHeight.Feet,
            "Placement height when crouching.", 17);
        DropWhileKeyHeld = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - MicDrop", "Key Held Drop Position", DropHeight.Disabled,
            "Overrides the normal drop position while shortcut is held.", 16);
        Forward = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - MicDrop", "Drop Forward", DropForward.Disabled,
            "Place drops one meter in front of player.", 15);
        HeldKeybind = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - MicDrop", "Held Keybind", new BepInEx.Configuration.KeyboardShortcut(KeyCode.None),
            "Optional override keybind.", 14);

        // The sneak camera entries below are not added to server sync and stay per client; only
        // the two collider entries are synced.
        Sneak = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Sneak", "Enable Sneak Camera And Collision", true,
            "Local crouch camera preference; collision is controlled separately by the server-synchronized Adjust Crouched Collider setting.", 20);
        LowerCameraWhen = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Sneak", "Lower Camera When", CrouchPosition.Crouching,
            "When the camera height is reduced.", 19);
        CameraHeightReduction = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Sneak", "Camera Height Reduction", 0.5f,
            "Reduction in meters, clamped 0–1.", 18);
        CollisionChange = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Sneak", "Adjust Crouched Collider", true,
            "Reduce player capsule height when crouching.", 17);
        CollisionHeightMultiplier = ConfigurationManagerIntegration.Bind(plugin.Config, "27 - Quality of Life - Sneak", "Crouched Height Multiplier", 0.8f,
            "Multiplier, clamped 0.75–1.", 16);
        ServerSyncBridge.AddConfigEntry(MicDrop);
        ServerSyncBridge.AddConfigEntry(StopDropMomentum);
        ServerSyncBridge.AddConfigEntry(DropPosition);
        ServerSyncBridge.AddConfigEntry(DropWhileCrouching);
        ServerSyncBridge.AddConfigEntry(DropWhileKeyHeld);
        ServerSyncBridge.AddConfigEntry(Forward);
        ServerSyncBridge.AddConfigEntry(CollisionChange);
        ServerSyncBridge.AddConfigEntry(CollisionHeightMultiplier);
    }

    internal enum DropHeight { Disabled, RightHand, Chest, Feet }
    internal enum DropForward { Disabled, ForChestAndFeet, Always }
    internal enum CrouchPosition { Disabled, Crouching, CrouchStanding, CrouchWalking }
    internal static bool DropEnabled => MicDrop != null && MicDrop.Value;
    internal static bool SneakEnabled => Sneak != null && Sneak.Value;
}

// One drop attempt runs between Begin and End; only the item dropped by the local
// player inside that scope is repositioned.
internal static class NorlazoMicDropRuntime
{
    /// <summary>
    /// Non-null while a scope is open; Begin refuses to open a second scope until End clears it.
    /// </summary>
    private static Player _dropper;
    private static ItemDrop.ItemData _source;
    /// <summary>
    /// Set by the first matching drop, so later drops within the same scope are ignored.
    /// </summary>
    private static bool _applied;
    // The matched drop instance; it is repositioned when the scope ends.
    private static ItemDrop _pendingDrop;
    /// <summary>
    /// Bumped by Reset; Settle coroutines compare their captured value against it and stop after a
    /// reset.
    /// </summary>
    private static int _generation;
    /// <summary>
    /// Set when placement throws; it blocks Begin, Apply and Settle until Reset.
    /// </summary>
    private static bool _faulted;

    /// <summary>
    /// Returns true only when it opened a scope. Callers pass this result to End as entered, so a
    /// refused Begin never clears another scope. It requires the local player, the player's own
    /// inventory and a view the player owns.
    /// </summary>
    internal static bool Begin(Humanoid humanoid, Inventory inventory, ItemDrop.ItemData item)
    {
        Player player = Player.m_localPlayer;
        if (_faulted || !MicDropAndSneakConfig.DropEnabled || _dropper != null ||
            player == null || humanoid != player || inventory != player.m_inventory ||
            item == null || item.m_shared == null || player.m_nview == null ||
            !player.m_nview.IsValid() || !player.m_nview.IsOwner())
            return false;
        _dropper = player;
        _source = item;
        _applied = false;
        _pendingDrop = null;
        return true;
    }

    /// <summary>
    /// Placement happens only when the drop succeeded and Apply recorded an instance. The finally
    /// block clears the scope in every case, so the next Begin can open one.
    /// </summary>
    internal static void End(bool entered, bool succeeded = false)
    {
        if (!entered) return;
        try
        {
            if (succeeded && _pendingDrop != null) ApplyPosition(_pendingDrop);
        }
        finally
        {
            _pendingDrop = null;
            _source = null;
            _dropper = null;
            _applied = false;
        }
    }

    /// <summary>
    /// Leaves the pending drop, the generation and the fault flag untouched; Reset clears those as
    /// well.
    /// </summary>
    private static void ClearScope()
    {
        _source = null;
        _dropper = null;
        _applied = false;
    }

    internal static void Reset()
    {
        ClearScope();
        _pendingDrop = null;
        _generation++;
        _faulted = false;
    }

    /// <summary>
    /// Matches by value (shared name, quality, variant) rather than by reference. It only records
    /// the drop; moving waits for End.
    /// </summary>
    internal static void Apply(ItemDrop drop)
    {
        Player player = _dropper;
        if (_faulted || _applied || !MicDropAndSneakConfig.DropEnabled ||
            player == null || player != Player.m_localPlayer || _source == null ||
            _source.m_shared == null || drop == null || drop.m_itemData == null ||
            drop.m_itemData.m_shared == null ||
            drop.m_itemData.m_shared.m_name != _source.m_shared.m_name ||
            drop.m_itemData.m_quality != _source.m_quality ||
            drop.m_itemData.m_variant != _source.m_variant)
            return;
        _applied = true;
        _pendingDrop = drop;
    }

    private static void ApplyPosition(ItemDrop drop)
    {
        Player player = _dropper;
        if (player == null || player != Player.m_localPlayer ||
            !MicDropAndSneakConfig.DropEnabled)
            return;
        try
        {
            ZNetView view = drop.GetComponent<ZNetView>();
            // The limit is a squared distance: drops more than 5 m from the player keep the game's
            // position.
            if (view == null || !view.IsValid() || !view.IsOwner() ||
                (drop.transform.position - player.transform.position).sqrMagnitude > 25f)
                return;
            MicDropAndSneakConfig.DropHeight normal =
                MicDropAndSneakConfig.DropPosition.Value;
            // The held key overrides crouching, which overrides standing. If the winning setting
            // is Disabled, the drop stays where the game put it.
            if (player.IsCrouching()) normal = MicDropAndSneakConfig.DropWhileCrouching.Value;
            if (Held(MicDropAndSneakConfig.HeldKeybind.Value)) normal = MicDropAndSneakConfig.DropWhileKeyHeld.Value;
            if (normal == MicDropAndSneakConfig.DropHeight.Disabled) return;
            Transform t = player.transform;
            Transform hand = player.m_visEquipment != null ? player.m_visEquipment.m_rightHand : null;
            // For a player at y = 10, Chest gives y = 11 (one unit along the player's up) and Feet
            // gives y = 10. RightHand uses the hand bone, but with no hand it falls through to
            // chest height. Forward then adds one unit along the player's facing when set to
            // Always, or to ForChestAndFeet for any height except RightHand.
            bool right = normal == MicDropAndSneakConfig.DropHeight.RightHand;
            Vector3 target = t.position;
            if (right && hand != null) target = hand.position;
            else if (normal != MicDropAndSneakConfig.DropHeight.Feet) target += t.up;
            MicDropAndSneakConfig.DropForward f = MicDropAndSneakConfig.Forward.Value;
            if (f == MicDropAndSneakConfig.DropForward.Always ||
                (!right && f == MicDropAndSneakConfig.DropForward.ForChestAndFeet))
                target += t.forward;
            Rigidbody body = drop.GetComponent<Rigidbody>();
            // Writes the rigidbody position directly when there is one; otherwise it moves the
            // transform.
            if (body != null) body.position = target;
            else drop.transform.position = target;
            if (body != null && MicDropAndSneakConfig.StopDropMomentum.Value)
            {
                body.rotation = Quaternion.identity;
                body.linearVelocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
                // A collider can generate momentum during the first physics frame
                // after the actual instantiation.
                drop.StartCoroutine(Settle(body, view, _generation));
            }
        }
        catch (Exception ex)
        {
            _faulted = true;
            ModLog.WarningOnce("norlazo-drop-placement", "Drop placement disabled until world reset: " + ex);
        }
    }

    /// <summary>
    /// Reads Unity input directly. The main key and every modifier must be down; a main key of
    /// KeyCode.None, the default binding, never counts as held.
    /// </summary>
    private static bool Held(BepInEx.Configuration.KeyboardShortcut key)
    {
        if (key.MainKey == KeyCode.None || !UnityEngine.Input.GetKey(key.MainKey)) return false;
        foreach (KeyCode modifier in key.Modifiers)
            if (!UnityEngine.Input.GetKey(modifier)) return false;
        return true;
    }

    /// <summary>
    /// Zeroes only linear velocity, once on each of the next two frames. It stops early on reset,
    /// fault, lost ownership or a disabled setting.
    /// </summary>
    private static IEnumerator Settle(Rigidbody body, ZNetView view, int generation)
    {
        for (int remaining = 2; remaining > 0; remaining--)
        {
            yield return null;
            if (generation != _generation || _faulted || body == null || view == null ||
                !view.IsValid() || !view.IsOwner() || !MicDropAndSneakConfig.DropEnabled ||
                !MicDropAndSneakConfig.StopDropMomentum.Value)
                yield break;
            body.linearVelocity = Vector3.zero;
        }
    }
}

[HarmonyPatch(typeof(ItemDrop), "OnPlayerDrop")]
internal static class NorlazoMicDropPatch
{
    /// <summary>
    /// Apply ignores calls made outside an open Begin and End scope, so drops from other paths are
    /// left unchanged.
    /// </summary>
    private static void Postfix(ItemDrop __instance) { NorlazoMicDropRuntime.Apply(__instance); }
}
