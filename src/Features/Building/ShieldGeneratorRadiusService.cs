/*
 * Lets a shield generator's creator change its radius in 1 m steps between 5 and 35 m, stored as
 * an int in the generator's ZDO. HandleLocalInput reads the keys, checks creator, distance, ward
 * access and bounds, and sends a "playerId:delta" string over the RPC. ApplyOwnerRequest runs on
 * the owning peer, repeats the checks and writes the new value. ApplyRadius copies the stored
 * value into the generator's radius fields. RegisterRpc has to run for a generator before any
 * request to it is handled.
 */
using System;
using System.Globalization;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features.Building
{
    internal static class ShieldGeneratorRadiusService
    {
        /// <summary>
        /// Inclusive bounds. DefaultRadius is used when nothing is stored or the view is not valid.
        /// </summary>
        internal const int MinimumRadius = 5, DefaultRadius = 30, MaximumRadius = 35;
        private const string PrefabId = "piece_shieldgenerator", RadiusKey = "NORLAZO_ShieldGen_Radius", RadiusRpc = "NORLAZO_ShieldGen_AdjustRadius";
        /// <summary>
        /// May be null, in which case ApplyRadius leaves the target radius untouched.
        /// </summary>
        private static readonly System.Reflection.FieldInfo RadiusTargetField = AccessTools.Field(typeof(ShieldGenerator), "m_radiusTarget");

        internal static bool Supports(ShieldGenerator generator)
        {
            return generator != null && string.Equals(Utils.GetPrefabName(generator.gameObject), PrefabId, StringComparison.Ordinal);
        }

        private static ZNetView GetView(ShieldGenerator generator)
        {
            return generator != null ? generator.GetComponent<ZNetView>() : null;
        }

        internal static int GetRadius(ShieldGenerator generator)
        {
            ZNetView view = GetView(generator);
            if (view == null || !view.IsValid()) return DefaultRadius;
            ZDO zdo = view.GetZDO();
            // Clamping makes an out-of-range stored value read as the nearest bound, so 50 reads
            // as 35.
            return zdo == null ? DefaultRadius : Mathf.Clamp(zdo.GetInt(RadiusKey, DefaultRadius), MinimumRadius, MaximumRadius);
        }

        internal static void RegisterRpc(ShieldGenerator generator)
        {
            if (!Supports(generator)) return;
            ZNetView view = GetView(generator);
            if (view == null || !view.IsValid()) return;
            // The handler captures this generator and view. On peers that do not own the view,
            // ApplyOwnerRequest ignores the request.
            view.Register<string>(RadiusRpc, (sender, payload) => ApplyOwnerRequest(generator, view, sender, payload));
        }

        internal static void ApplyRadius(ShieldGenerator generator)
        {
            if (!Supports(generator)) return;
            ZNetView view = GetView(generator);
            if (view == null || !view.IsValid() || view.GetZDO() == null) return;
            int radius = GetRadius(generator);
            // Setting min and max to the same value pins the radius. The Approximately checks skip
            // writes when nothing changed.
            if (!Mathf.Approximately(generator.m_minShieldRadius, radius)) generator.m_minShieldRadius = radius;
            if (!Mathf.Approximately(generator.m_maxShieldRadius, radius)) generator.m_maxShieldRadius = radius;
            // The current target is only overwritten while the generator has fuel.
            if (RadiusTargetField != null && generator.GetFuel() > 0f &&
                RadiusTargetField.GetValue(generator) is float target && !Mathf.Approximately(target, radius))
                RadiusTargetField.SetValue(generator, (float)radius);
        }

        internal static void AppendHover(ShieldGenerator generator, ref string text)
        {
            // Skips text that already contains the radius line, so repeated calls do not append it
            // twice.
            if (!Supports(generator) || string.IsNullOrEmpty(text) || text.IndexOf("NORLAZO Shield Radius:", StringComparison.Ordinal) >= 0) return;
            ZNetView view = GetView(generator);
            if (view == null || !view.IsValid()) return;
            text += "\nNORLAZO Shield Radius: <color=orange>"
                + GetRadius(generator).ToString(CultureInfo.InvariantCulture)
                + " m</color> (" + MinimumRadius + "–" + MaximumRadius + " m)"
                + "\n[<color=yellow><b>+ / -</b></color>] Increase / decrease by 1 m";
        }

        internal static void HandleLocalInput(Player player)
        {
            // Only acts for the local player while no console, text input, menu or inventory is
            // open.
            if (player == null || player != Player.m_localPlayer || Console.IsVisible() ||
                TextInput.IsVisible() || Menu.IsVisible() || InventoryGui.IsVisible()) return;
            bool increase = Input.GetKeyDown(KeyCode.Equals) || Input.GetKeyDown(KeyCode.KeypadPlus);
            bool decrease = Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus);
            // Nothing happens when both keys or neither key is pressed.
            if (increase == decrease) return;
            GameObject hover = player.GetHoverObject();
            if (hover == null) return;
            ShieldGenerator generator = hover.GetComponentInParent<ShieldGenerator>();
            if (!Supports(generator)) return;
            ZNetView view = GetView(generator);
            if (view == null || !view.IsValid() || view.GetZDO() == null) return;
            Piece piece = generator.GetComponent<Piece>();
            if (piece == null || piece.GetCreator() != player.GetPlayerID()) return;
            // 25 is a squared distance, so the player must be within 5 m.
            if ((player.transform.position - generator.transform.position).sqrMagnitude > 25f ||
                !PrivateArea.CheckAccess(generator.transform.position, 0f, false, false)) return;
            int delta = increase ? 1 : -1;
            int current = GetRadius(generator);
            // Local bounds check. At 35, the plus key is ignored. The owner checks the bounds
            // again.
            if (current + delta < MinimumRadius || current + delta > MaximumRadius) return;
            // Example: player ID 123 pressing plus sends "123:1".
            string payload = player.GetPlayerID().ToString(CultureInfo.InvariantCulture) + ":" + delta;
            view.InvokeRPC(RadiusRpc, payload);
        }

        /// <summary>
        /// Drops the request unless this peer owns the view and the payload is 1–32 characters.
        /// </summary>
        private static void ApplyOwnerRequest(ShieldGenerator generator, ZNetView view, long sender, string payload)
        {
            if (!Supports(generator) || view == null || !view.IsValid() || !view.IsOwner() ||
                view.GetZDO() == null || string.IsNullOrEmpty(payload) || payload.Length > 32) return;
            string[] pieces = payload.Split(':');
            // Needs exactly two parts, a nonzero player ID and a delta of exactly 1 or -1.
            if (pieces.Length != 2 || !long.TryParse(pieces[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out long claimedPlayer) ||
                !int.TryParse(pieces[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int delta) ||
                claimedPlayer == 0L || delta != 1 && delta != -1) return;
            Piece piece = generator.GetComponent<Piece>();
            if (piece == null || piece.GetCreator() != claimedPlayer) return;
            // NetworkInteractionGuard gets the sender, the position, a 25 limit and the claimed
            // ID. The request continues only when it resolves a player who also has ward access.
            if (!Core.Networking.NetworkInteractionGuard.TryResolveNearby(sender, generator.transform.position, 25f,
                out Player player, claimedPlayer) || !Core.Networking.NetworkInteractionGuard.HasWardAccess(player, generator.transform.position)) return;
            ZDO zdo = view.GetZDO();
            // Reads the ZDO directly, applying the same clamp GetRadius uses.
            int current = Mathf.Clamp(zdo.GetInt(RadiusKey, DefaultRadius), MinimumRadius, MaximumRadius);
            int next = current + delta;
            if (next < MinimumRadius || next > MaximumRadius) return;
            zdo.Set(RadiusKey, next);
        }
    }
}
