/*
 * Keeps at most one InventoryStatusHudController on the current Hud. It tears the controller down
 * when a different Hud attaches, on Detach of that Hud, or when a layout compatibility flag is
 * set. LayoutPanel and ApplyConfiguredLayout forward to the controller and do nothing without one.
 */
using Brivovel.Core.Compatibility;
using UnityEngine;

namespace Brivovel.Features.Interface
{
    internal static class InventoryStatusHudService
    {
        private static Hud _hud;
        private static InventoryStatusHudController _controller;

        internal static void Attach(Hud hud)
        {
            if (hud == null) return;
            if (SeneaLUiCompatibility.IsLoaded)
            {
                Reset();
                return;
            }
            // Reattaching the same Hud keeps its controller, while a different Hud first removes
            // the old one through Detach.
            if (_hud == hud && _controller != null) return;
            Detach(_hud);
            _hud = hud;
            _controller = hud.gameObject.AddComponent<InventoryStatusHudController>();
        }

        internal static void Detach(Hud hud)
        {
            if (_hud == null || hud != _hud) return;
            Reset();
        }

        /// <summary>
        /// The controller is disabled and released before Destroy, whose removal Unity defers to
        /// the end of the frame.
        /// </summary>
        internal static void Reset()
        {
            if (_controller != null)
            {
                _controller.enabled = false;
                _controller.Release();
                Object.Destroy(_controller);
            }
            _controller = null;
            _hud = null;
        }

        internal static RectTransform LayoutPanel
        {
            get { return _controller != null ? _controller.LayoutPanel : null; }
        }

        internal static void ApplyConfiguredLayout()
        {
            if (_controller != null) _controller.ApplyConfiguredLayout();
        }
    }
}
