/*
 * Binds a synced toggle for changing shield style and cycles a shield item's variant index.
 * TryChange returns false and changes nothing when the toggle is off or missing, or when the user
 * is not the local player taking input. It also refuses items that are not shields or not in that
 * player's inventory.
 */
using Brivovel.Core.Configuration;
using System;

namespace Brivovel.Equipment
{
    internal static class ShieldStyleService
    {
        private static BepInEx.Configuration.ConfigEntry<bool> _enabled;

        internal static void Initialize(Brivovel.Core.Launch plugin)
        {
            _enabled = ConfigurationManagerIntegration.Bind(plugin.Config,
                "27 - Quality of Life - Interactions", "Change Shield Style At Station", true,
                "Cycle a shield's authored visual styles by using it on a Workbench or Forge.",
                20, false, null, false, null, null, false);
            ServerSyncBridge.AddConfigEntry(_enabled);
        }

        internal static bool TryChange(Humanoid user, ItemDrop.ItemData item)
        {
            Player player = user as Player;
            if (_enabled == null || !_enabled.Value || player == null || player != Player.m_localPlayer
                || !player.TakeInput() || player.m_inventory == null || item == null
                || item.m_shared == null || item.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield
                || !player.m_inventory.GetAllItems().Contains(item)) return false;
            UnityEngine.Sprite[] icons = item.m_shared.m_icons;
            // At least two icons and an in-range current variant are required; with 3 icons the
            // variant cycles 0, 1, 2, 0.
            if (icons == null || icons.Length <= 1 || item.m_variant < 0 || item.m_variant >= icons.Length) return false;
            item.m_variant = item.m_variant + 1 == icons.Length ? 0 : item.m_variant + 1;
            // An equipped shield is set up again and its visuals updated so the new variant shows
            // at once.
            if (player.IsItemEquiped(item))
            {
                player.SetupEquipment();
                if (player.m_visEquipment != null) player.m_visEquipment.UpdateEquipmentVisuals();
            }
            // Notifies inventory listeners so icons and UI pick up the new variant.
            player.m_inventory.Changed(false, false);
            return true;
        }
    }
}
