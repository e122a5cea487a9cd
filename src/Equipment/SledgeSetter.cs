/*
 * Reworks a sledge prefab's attacks. A clone of a battleaxe prefab's primary becomes the sledge's
 * primary, and a clone of the sledge's own Area primary moves to its secondary slot. Effects each
 * item keeps on its shared data are copied onto its own attack clone, and the sledge's
 * shared-level effects are then cleared. A null sledge logs a warning; a non-Area sledge primary,
 * or a missing ItemDrop on either prefab, leaves the sledge unchanged.
 */
using Brivovel.Core.Diagnostics;
using UnityEngine;
using Brivovel.Core.Configuration;

namespace Brivovel.Equipment
{
    public class SledgeSetter
    {
        /// <summary>
        /// Every check runs before any assignment, so an early return leaves the sledge untouched.
        /// </summary>
        public static void EditSledge(GameObject sledge, GameObject battleaxe)
        {
            if (sledge == null)
            {
                ModLog.Warning("Sledge is null");
            }
            else
            {
                ItemDrop sledgeItem = sledge.GetComponent<ItemDrop>();
                if (sledgeItem == null)
                {
                    return;
                }
                if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Debug("Weapons", "Working with sledge: " + sledge.name);
                Attack sledgeAttack = sledgeItem.m_itemData.m_shared.m_attack.Clone();
                if (sledgeAttack == null || sledgeAttack.m_attackType != Attack.AttackType.Area)
                {
                    if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Debug("Weapons", "Sledge Primary not standard; skipping: " + sledge.name);
                    return;
                }
                ItemDrop battleaxeItem = battleaxe.GetComponent<ItemDrop>();
                if (battleaxeItem == null)
                {
                    return;
                }
                Attack battleaxeAttack = battleaxeItem.m_itemData.m_shared.m_attack.Clone();
                if (battleaxeAttack == null)
                {
                    return;
                }
                // Order matters: the sledge clone takes the sledge's shared effects before
                // ClearAttackEffects nulls them, or it would receive nulls.
                CopyAttackEffects(battleaxeAttack, battleaxeItem.m_itemData.m_shared);
                CopyAttackEffects(sledgeAttack, sledgeItem.m_itemData.m_shared);
                ClearAttackEffects(sledgeItem.m_itemData.m_shared);
                sledgeItem.m_itemData.m_shared.m_attack = battleaxeAttack;
                sledgeItem.m_itemData.m_shared.m_secondaryAttack = sledgeAttack;
            }
        }

        private static void CopyAttackEffects(Attack attack, ItemDrop.ItemData.SharedData shared)
        {
            attack.m_hitEffect = shared.m_hitEffect;
            attack.m_hitTerrainEffect = shared.m_hitTerrainEffect;
            attack.m_startEffect = shared.m_startEffect;
            attack.m_trailStartEffect = shared.m_trailStartEffect;
            attack.m_triggerEffect = shared.m_triggerEffect;
        }

        private static void ClearAttackEffects(ItemDrop.ItemData.SharedData shared)
        {
            shared.m_hitEffect = null;
            shared.m_hitTerrainEffect = null;
            shared.m_startEffect = null;
            shared.m_trailStartEffect = null;
            shared.m_triggerEffect = null;
        }
    }
}
