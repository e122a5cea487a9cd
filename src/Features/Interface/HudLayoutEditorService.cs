/*
 * Keeps at most one HudLayoutEditorController on the current Hud's GameObject. Dedicated servers
 * are skipped, and the editor is removed when SeneaLApiHudBridge reports a HUD provider. IsOpen
 * and EditingNotifications read from the controller and return false when none exists.
 */
using Brivovel.Core;
using Brivovel.Core.Compatibility;
using UnityEngine;

namespace Brivovel.Features.Interface;

internal static class HudLayoutEditorService
{
    private static HudLayoutEditorController? _controller;

    internal static bool IsOpen => _controller != null && _controller.IsEditing;
    internal static bool EditingNotifications => _controller != null && _controller.IsEditingNotifications;

    internal static void Attach(Hud? hud)
    {
        if (Launch.IsDedicatedServer() || hud == null)
        {
            return;
        }

        if (SeneaLApiHudBridge.HasHudProvider)
        {
            Reset();
            return;
        }

        // Attaching again to the same Hud object does nothing, so an existing editor keeps its
        // state.
        if (_controller != null && _controller.gameObject == hud.gameObject)
        {
            return;
        }

        Reset();
        _controller = hud.gameObject.AddComponent<HudLayoutEditorController>();
    }

    internal static void Detach(Hud? hud)
    {
        if (_controller != null && hud != null && _controller.gameObject == hud.gameObject)
        {
            Reset();
        }
    }

    internal static void Reset()
    {
        if (_controller == null)
        {
            return;
        }

        // The field is cleared before Release and Destroy run, so both properties report false
        // from that point on.
        var controller = _controller;
        _controller = null;
        controller.Release();
        UnityEngine.Object.Destroy(controller);
    }
}
