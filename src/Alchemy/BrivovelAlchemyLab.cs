/*
 * A Unity component for a placeable alchemy lab. It shows localized hover text and, on a plain use
 * by the local player inside an area they may access, hands off to AlchemyLabService.Open. Using
 * an item on the lab is always refused.
 */
using UnityEngine;

namespace Brivovel.Alchemy
{
    public sealed class BrivovelAlchemyLab : MonoBehaviour, Hoverable, Interactable
    {
        public string m_name = "Alchemy Lab";
        public float m_useDistance = 4.5f;

        public string GetHoverText()
        {
            // When access is denied, the hover shows the no-access text in place of the use
            // prompt. The hover check passes false as the third argument, where Interact passes
            // true.
            if (!PrivateArea.CheckAccess(transform.position, 0f, false))
                return Localization.instance.Localize(m_name + "\n$piece_noaccess");
            return Localization.instance.Localize(m_name + "\n[<color=yellow><b>$KEY_Use</b></color>] $piece_use");
        }

        public string GetHoverName() { return Localization.instance != null ? Localization.instance.Localize(m_name) : m_name; }
        public float GetHoverOffset() { return 0f; }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            // A held-key repeat or a missing user returns false and does nothing.
            if (hold || user == null) return false;
            // Denied access returns true, so the use counts as handled even though nothing opens.
            if (!PrivateArea.CheckAccess(transform.position, 0f, true)) return true;
            Player player = user as Player;
            // Only the local Player can open the lab. Other humanoids, and other players'
            // characters, get false.
            if (player == null || player != Player.m_localPlayer) return false;
            return AlchemyLabService.Open(this, player);
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item) { return false; }
    }
}
