/*
 * Shows a building piece's health, and optionally its structural support, under the game's piece
 * health display while the local player holds the Hammer in place mode. A Harmony postfix on
 * Hud.UpdateCrosshair hands every crosshair update to Update. Update builds one label lazily by
 * cloning hud.m_healthText and rebuilds it when the Hud instance changes. The text is refreshed at
 * most every 0.2 s for the same hovered piece. Reset destroys the label and clears all cached
 * state.
 */
using System;
using System.Reflection;
using TMPro;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features.QualityOfLife
{
    [HarmonyPatch(typeof(Hud), "UpdateCrosshair")]
    internal static class NorlazoHammerBuildingHealthPatch
    {
        private static void Postfix(Hud __instance, Player player)
        {
            NextHammerHealthRuntime.Update(__instance, player);
        }
    }

    internal static class NextHammerHealthRuntime
    {
        /// <summary>
        /// Both methods are looked up once by reflection. If either one is null, the support line
        /// is left out.
        /// </summary>
        private static readonly MethodInfo GetSupport = AccessTools.Method(typeof(WearNTear), "GetSupport");
        private static readonly MethodInfo GetMaxSupport = AccessTools.Method(typeof(WearNTear), "GetMaxSupport");
        private static TMP_Text _label;
        private static Hud _hud;
        private static float _nextUpdate;
        private static WearNTear _lastPiece;
        /// <summary>
        /// Becomes true after any support invoke throws. It stays true until Reset, so a failing
        /// reflection call is not retried on every frame.
        /// </summary>
        private static bool _supportUnavailable;

        internal static void Reset()
        {
            if (_label != null) UnityEngine.Object.Destroy(_label.gameObject);
            _label = null; _hud = null; _lastPiece = null; _nextUpdate = 0f; _supportUnavailable = false;
        }
        private static bool HammerEquipped(Player player)
        {
            // The player must be the local player and in place mode, and the right-hand item's
            // drop prefab name must be exactly "Hammer" (ordinal, case-sensitive).
            return player != null && player == Player.m_localPlayer && player.InPlaceMode() && player.m_rightItem != null &&
                   player.m_rightItem.m_dropPrefab != null &&
                   string.Equals(Utils.GetPrefabName(player.m_rightItem.m_dropPrefab), "Hammer", StringComparison.Ordinal);
        }
        internal static void Update(Hud hud, Player player)
        {
            // Hides the label but keeps it so it can be reused.
            if (NextQolConfig.BuildingHealth == null || !NextQolConfig.BuildingHealth.Value || hud == null || !HammerEquipped(player) || hud.m_pieceHealthRoot == null) { if (_label != null) _label.gameObject.SetActive(false); return; }
            Piece piece = player.GetHoveringPiece();
            WearNTear wear = piece != null ? piece.GetComponent<WearNTear>() : null;
            ZNetView nview = piece != null ? piece.GetComponent<ZNetView>() : null;
            // Clearing _lastPiece makes the next valid hover refresh at once, even if it is the
            // same piece.
            if (wear == null || nview == null || !nview.IsValid()) { if (_label != null) _label.gameObject.SetActive(false); _lastPiece = null; return; }

            // Reset destroys a label that belongs to a previous Hud before a new one is cloned.
            if (_label == null || _hud != hud)
            {
                Reset();
                // Without a template, Update returns with no label and tries again on the next
                // call.
                if (hud.m_healthText == null) return;
                _label = UnityEngine.Object.Instantiate(hud.m_healthText, hud.m_pieceHealthRoot);
                _label.gameObject.name = "NORLAZO_HammerHealthDetails";
                _label.fontSize = 16f;
                _label.alignment = TextAlignmentOptions.Center;
                var rect = _label.GetComponent<RectTransform>();
                if (rect != null) rect.anchoredPosition = new Vector2(0f, -60f);
                _hud = hud;
            }
            if (!_label.gameObject.activeSelf) _label.gameObject.SetActive(true);
            // Hovering the same piece within 0.2 s keeps the old text. A different piece refreshes
            // immediately.
            if (wear == _lastPiece && Time.unscaledTime < _nextUpdate) return;
            _lastPiece = wear; _nextUpdate = Time.unscaledTime + 0.2f;

            // Reads the "health" value stored in the ZDO and falls back to the prefab's m_health
            // when none is stored.
            float health = nview.GetZDO().GetFloat("health", wear.m_health);
            // Max is floored at 1 so the division below is safe. For example, a stored 300 on a
            // piece with m_health 400 gives "HP 300/400 (75%)". The percentage is clamped, so
            // health above max shows 100%.
            float max = Mathf.Max(1f, wear.m_health);
            string text = string.Format("HP {0:0}/{1:0} ({2:0}%)", health, max, 100f * Mathf.Clamp01(health / max));
            if (NextQolConfig.BuildingSupport != null && NextQolConfig.BuildingSupport.Value && GetSupport != null && GetMaxSupport != null && !_supportUnavailable)
            {
                try
                {
                    float support = (float)GetSupport.Invoke(wear, null);
                    float maxSupport = (float)GetMaxSupport.Invoke(wear, null);
                    // Support 50 of max 200 appends "Support 25%". A zero max or a negative
                    // support adds nothing.
                    if (maxSupport > 0f && support >= 0f) text += string.Format("\nSupport {0:0}%", 100f * Mathf.Clamp01(support / maxSupport));
                }
                catch (Exception) { _supportUnavailable = true; }
            }
            _label.text = text;
        }
    }
}
