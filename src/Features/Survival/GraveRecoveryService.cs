using System.Collections.Generic;
using Brivovel.Core.Compatibility;
using Brivovel.Features.QualityOfLife;
using UnityEngine;

namespace Brivovel.Features.Survival
{
    /// <summary>
    /// Smarter corpse run. A grave may be emptied when the carry weight that its equippable items
    /// add makes room for its contents, and while the corpse run effect lasts it also grants the
    /// carry weight of such items that are recovered but not yet equipped again.
    /// </summary>
    internal static class GraveRecoveryService
    {
        private static readonly int CorpseRun = BrivovelHashCompat.StableHash("CorpseRun");
        private static Player _player;
        private static SE_Stats _effect;
        private static float _baseCarryWeight;

        /// <summary>
        /// The vanilla check failed; the grave is still taken when its gear raises the capacity
        /// enough for the combined weight.
        /// </summary>
        internal static bool CanRecover(TombStone grave, Player player)
        {
            if (!NorlazoCorpseRunConfig.Active || NorlazoCorpseRunConfig.EnableSmartTombStoneWeightCheck == null
                || !NorlazoCorpseRunConfig.EnableSmartTombStoneWeightCheck.Value || grave == null || player == null) return false;
            Container container = grave.GetComponent<Container>();
            Inventory contents = container != null ? container.GetInventory() : null;
            Inventory own = player.GetInventory();
            if (contents == null || own == null) return false;
            float bonus = CarryBonus(contents.GetAllItems(), false);
            if (bonus <= 0f) return false;
            return own.GetTotalWeight() + contents.GetTotalWeight() <= player.GetMaxCarryWeight() + bonus;
        }

        /// <summary>
        /// Called once the corpse run effect is given: the local player's effect is tracked from
        /// here on.
        /// </summary>
        internal static void OnRecovered(TombStone grave)
        {
            Player player = Player.m_localPlayer;
            if (player == null || player.m_seman == null || !NorlazoCorpseRunConfig.Active) return;
            SE_Stats effect = player.m_seman.GetStatusEffect(CorpseRun) as SE_Stats;
            if (effect == null) return;
            Restore();
            _player = player;
            _effect = effect;
            _baseCarryWeight = effect.m_addMaxCarryWeight;
            Refresh(player);
        }

        /// <summary>
        /// Sets the tracked effect to its own carry weight plus that of the carried, unequipped
        /// carry-weight gear. Re-equipping such gear lowers the extra again.
        /// </summary>
        internal static void Refresh(Player player)
        {
            if (player == null || player != _player || _effect == null) return;
            bool dynamic = NorlazoCorpseRunConfig.Active && NorlazoCorpseRunConfig.EnableSmartCorpseRunBuff != null && NorlazoCorpseRunConfig.EnableSmartCorpseRunBuff.Value;
            Inventory inventory = player.GetInventory();
            float extra = dynamic && inventory != null ? CarryBonus(inventory.GetAllItems(), true) : 0f;
            _effect.m_addMaxCarryWeight = _baseCarryWeight + extra;
        }

        internal static void CheckLifetime(Player player)
        {
            if (player == null || player != _player) return;
            // The effect ended or was replaced: tracking stops.
            if (player.m_seman == null || player.m_seman.GetStatusEffect(CorpseRun) != _effect) Restore();
        }

        internal static void ReconcileConfig()
        {
            if (_player == null) return;
            if (!NorlazoCorpseRunConfig.Active) { Restore(); return; }
            Refresh(_player);
        }

        internal static void ReleasePlayer(Player player)
        {
            if (player != null && player == _player) Restore();
        }

        internal static void Reset() { Restore(); }

        private static void Restore()
        {
            if (_effect != null) _effect.m_addMaxCarryWeight = _baseCarryWeight;
            _player = null;
            _effect = null;
            _baseCarryWeight = 0f;
        }

        /// <summary>
        /// The carry weight that the equip effects of the equippable items add. With onlyUnequipped
        /// the items already worn are left out.
        /// </summary>
        private static float CarryBonus(List<ItemDrop.ItemData> items, bool onlyUnequipped)
        {
            if (items == null) return 0f;
            ItemsToCheck which = NorlazoCorpseRunConfig.WhichItemsToCheck != null ? NorlazoCorpseRunConfig.WhichItemsToCheck.Value : ItemsToCheck.AllEquippableItems;
            float bonus = 0f;
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData item = items[i];
                if (item == null || item.m_shared == null || (onlyUnequipped && item.m_equipped)) continue;
                if (which == ItemsToCheck.AllEquippableItems && !item.IsEquipable()) continue;
                SE_Stats stats = item.m_shared.m_equipStatusEffect as SE_Stats;
                if (stats != null) bonus += Mathf.Max(0f, stats.m_addMaxCarryWeight);
            }
            return bonus;
        }
    }
}
