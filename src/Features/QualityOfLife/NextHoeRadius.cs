/*
 * Lets the player resize the hoe's terrain operation by turning the mouse wheel while holding a
 * configured modifier. Tick keeps a single _delta offset measured from the largest enabled radius
 * of the selected TerrainOp. It also scales the placement ghost's "_GhostOnly" child to match.
 * Around Player.PlacePiece, BeginPlacement writes the adjusted radii into the op's settings and
 * returns a Snapshot, and the finalizer restores them even if placement throws. While the modifier
 * is held, a second patch makes ZInput report zero scroll so the game does not also react to the
 * wheel.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife
{
    internal static class NextHoeRadiusRuntime
    {
        private static readonly FieldInfo BuildPieces = AccessTools.Field(typeof(Player), "m_buildPieces");
        private static readonly FieldInfo PlacementGhost = AccessTools.Field(typeof(Player), "m_placementGhost");
        /// <summary>
        /// _delta is the offset added to every enabled radius. _appliedVisualRatio is the scale
        /// factor currently applied to the ghost visual, where 1 means untouched.
        /// </summary>
        private static float _delta, _appliedVisualRatio = 1f;
        private static Transform _ghostVisual;
        /// <summary>
        /// Captured when a ghost visual is first seen, before any scaling is applied.
        /// </summary>
        private static Vector3 _originalGhostScale;
        private static Piece _selectedPiece;

        /// <summary>
        /// Holds the op and all four radii as they were before placement, so EndPlacement can write
        /// them back.
        /// </summary>
        internal struct Snapshot { internal TerrainOp Op; internal float Level, Raise, Smooth, Paint; }

        internal static void Reset()
        {
            // Also clears _delta, so switching pieces or leaving hoe mode starts again at the
            // original radius.
            RestoreGhost();
            _delta = 0;
            _selectedPiece = null;
        }
        private static void RestoreGhost()
        {
            // The original scale is written back only if the current scale still equals the one
            // set here, so a scale changed elsewhere is left alone.
            if (_ghostVisual != null && Mathf.Abs(_appliedVisualRatio - 1f) > 0.0001f &&
                Vector3.Distance(_ghostVisual.localScale, _originalGhostScale * _appliedVisualRatio) < 0.001f)
                _ghostVisual.localScale = _originalGhostScale;
            _ghostVisual = null;
            _appliedVisualRatio = 1f;
        }
        private static bool IsHoe(Player p)
        {
            return p != null && p == Player.m_localPlayer && p.InPlaceMode() && p.m_rightItem != null &&
                   p.m_rightItem.m_dropPrefab != null &&
                   string.Equals(Utils.GetPrefabName(p.m_rightItem.m_dropPrefab), "Hoe", StringComparison.Ordinal);
        }
        /// <summary>
        /// Uses the same conditions as Tick, plus the modifier being held and a terrain op being
        /// selected. It decides whether the wheel is consumed.
        /// </summary>
        internal static bool CapturesMouseWheel()
        {
            var p = Player.m_localPlayer;
            return NextQolConfig.HoeRadius != null && NextQolConfig.HoeRadius.Value && NextQolConfig.HoeModifier != null &&
                   NextQolConfig.HoeModifier.Value.IsPressed() && IsHoe(p) && !Hud.IsPieceSelectionVisible() && !Menu.IsVisible() &&
                   !InventoryGui.IsVisible() && SelectedOp(p) != null;
        }
        internal static TerrainOp SelectedOp(Player p)
        {
            // m_buildPieces is read by reflection, and BuildPieces is null if the field is absent.
            if (!IsHoe(p) || BuildPieces == null) return null;
            PieceTable table = BuildPieces.GetValue(p) as PieceTable;
            Piece piece = table != null ? table.GetSelectedPiece() : null;
            return piece != null ? piece.GetComponent<TerrainOp>() : null;
        }
        internal static void Tick(Player p)
        {
            if (NextQolConfig.HoeRadius == null || !NextQolConfig.HoeRadius.Value || !IsHoe(p) || Hud.IsPieceSelectionVisible() || Menu.IsVisible() || InventoryGui.IsVisible()) { Reset(); return; }
            TerrainOp op = SelectedOp(p);
            if (op == null) { Reset(); return; }

            var piece = op.GetComponent<Piece>();
            // Selecting a different piece drops the offset carried over from the previous piece.
            if (piece != _selectedPiece) { Reset(); _selectedPiece = piece; }

            float original = MaxOriginalRadius(op);
            // Ops with no enabled mode, or only zero radii, are not adjusted.
            if (original <= 0f) { Reset(); return; }

            if (NextQolConfig.HoeModifier.Value.IsPressed())
            {
                float scroll = Input.mouseScrollDelta.y;
                if (Mathf.Abs(scroll) > 0.001f)
                {
                    float min = Mathf.Max(0.5f, NextQolConfig.HoeMinRadius.Value);
                    float max = Mathf.Max(min, Mathf.Min(8f, NextQolConfig.HoeMaxRadius.Value));
                    float step = Mathf.Clamp(NextQolConfig.HoeStep.Value, 0.05f, 2f);
                    // The absolute radius is clamped and the offset is stored back. For example,
                    // original 2, delta 0, scroll +1 and step 0.5 give clamp(2.5, 0.5, 8) = 2.5,
                    // so delta becomes 0.5. Min is at least 0.5, and max is at most 8 but never
                    // below min.
                    _delta = Mathf.Clamp(original + _delta + scroll * step, min, max) - original;
                }
            }
            // Runs even without scrolling so that a replaced ghost object is picked up and
            // rescaled.
            UpdateGhost(p, original);
        }
        /// <summary>
        /// Radii of disabled modes are ignored, so only enabled modes decide the base radius.
        /// </summary>
        private static float MaxOriginalRadius(TerrainOp op)
        {
            float value = 0f;
            if (op.m_settings.m_level) value = Mathf.Max(value, op.m_settings.m_levelRadius);
            if (op.m_settings.m_raise) value = Mathf.Max(value, op.m_settings.m_raiseRadius);
            if (op.m_settings.m_smooth) value = Mathf.Max(value, op.m_settings.m_smoothRadius);
            if (op.m_settings.m_paintCleared) value = Mathf.Max(value, op.m_settings.m_paintRadius);
            return value;
        }
        private static void UpdateGhost(Player p, float originalRadius)
        {
            if (PlacementGhost == null) return;
            var ghost = PlacementGhost.GetValue(p) as GameObject;
            var visual = ghost != null ? ghost.transform.Find("_GhostOnly") : null;
            // When the ghost object changes or disappears, the old visual is restored and the new
            // one's scale becomes the baseline.
            if (visual != _ghostVisual)
            {
                RestoreGhost();
                if (visual != null) { _ghostVisual = visual; _originalGhostScale = visual.localScale; }
            }
            if (_ghostVisual == null || originalRadius <= 0f) return;
            // The ratio is taken against the largest radius, with a floor of 0.1. For example,
            // original 2 and delta 1 give 1.5.
            float ratio = Mathf.Max(0.1f, (originalRadius + _delta) / originalRadius);
            if (Mathf.Abs(ratio - _appliedVisualRatio) <= 0.001f) return;
            // Rescales only while the current scale matches the last ratio applied here. The ratio
            // is recorded either way.
            if (Vector3.Distance(_ghostVisual.localScale, _originalGhostScale * _appliedVisualRatio) < 0.001f)
                _ghostVisual.localScale = _originalGhostScale * ratio;
            _appliedVisualRatio = ratio;
        }
        private static float Adjust(float original)
        {
            // Each enabled radius gets the same delta and is then clamped. For example, level 2
            // and smooth 3 with delta 1 become 3 and 4.
            if (original <= 0f) return original;
            float min = Mathf.Max(0.5f, NextQolConfig.HoeMinRadius.Value);
            float max = Mathf.Max(min, Mathf.Min(8f, NextQolConfig.HoeMaxRadius.Value));
            return Mathf.Clamp(original + _delta, min, max);
        }
        internal static Snapshot BeginPlacement(Player p)
        {
            var s = new Snapshot();
            // An empty snapshot has a null Op, which makes EndPlacement do nothing.
            if (NextQolConfig.HoeRadius == null || !NextQolConfig.HoeRadius.Value || Mathf.Abs(_delta) < 0.0001f) return s;
            TerrainOp op = SelectedOp(p);
            if (op == null) return s;
            // All four radii are saved, including those of disabled modes, and all four are
            // restored later.
            s.Op = op; s.Level = op.m_settings.m_levelRadius; s.Raise = op.m_settings.m_raiseRadius; s.Smooth = op.m_settings.m_smoothRadius; s.Paint = op.m_settings.m_paintRadius;
            if (op.m_settings.m_level) op.m_settings.m_levelRadius = Adjust(s.Level);
            if (op.m_settings.m_raise) op.m_settings.m_raiseRadius = Adjust(s.Raise);
            if (op.m_settings.m_smooth) op.m_settings.m_smoothRadius = Adjust(s.Smooth);
            if (op.m_settings.m_paintCleared) op.m_settings.m_paintRadius = Adjust(s.Paint);
            return s;
        }
        internal static void EndPlacement(Snapshot snap)
        {
            if (snap.Op == null) return;
            snap.Op.m_settings.m_levelRadius = snap.Level; snap.Op.m_settings.m_raiseRadius = snap.Raise; snap.Op.m_settings.m_smoothRadius = snap.Smooth; snap.Op.m_settings.m_paintRadius = snap.Paint;
        }
    }

    [HarmonyPatch(typeof(Player), "PlacePiece")]
    internal static class NorlazoHoeRadiusPlacementPatch
    {
        /// <summary>
        /// Harmony passes __state from this prefix to the finalizer below.
        /// </summary>
        private static void Prefix(Player __instance, ref NextHoeRadiusRuntime.Snapshot __state) { __state = NextHoeRadiusRuntime.BeginPlacement(__instance); }
        /// <summary>
        /// The finalizer runs whether or not PlacePiece throws, so the TerrainOp's settings go back
        /// to their saved radii. The exception is returned unchanged so it still propagates.
        /// </summary>
        private static Exception Finalizer(Exception __exception, NextHoeRadiusRuntime.Snapshot __state) { NextHoeRadiusRuntime.EndPlacement(__state); return __exception; }
    }

    [HarmonyPatch(typeof(ZInput), "GetMouseScrollWheel")]
    internal static class NorlazoHoeRadiusWheelConsumePatch
    {
        private static bool Prefix(ref float __result)
        {
            // Returning false skips the original method, so the game sees zero scroll.
            if (!NextHoeRadiusRuntime.CapturesMouseWheel()) return true;
            __result = 0f;
            return false;
        }
    }
}
