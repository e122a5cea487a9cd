using Brivovel.Core.Diagnostics;
using UnityEngine;
using Brivovel.Core.Configuration;

namespace Brivovel.Equipment
{
    public class SledgeSetter
    {
        /// <summary>
        /// Makes a clone of the battleaxe's primary the sledge's primary, and moves a clone of the
        /// sledge's Area primary to its secondary. Effects move from shared data onto each attack.
        /// </summary>
        public static void EditSledge(GameObject sledge, GameObject battleaxe)
        {
            if (sledge == null)
            {
                ModLog.Warning("Sledge is null");
            }
            else
            {
                ItemDrop component = sledge.GetComponent<ItemDrop>();
                if (component == null)
                {
                    return;
                }
                if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Debug("Weapons", "Working with sledge: " + sledge.name);
                Attack attack = component.m_itemData.m_shared.m_attack.Clone();
                if (attack == null || attack.m_attackType != Attack.AttackType.Area)
                {
                    if (UnboundConfig.FullDiagnosticsEnabled) ModLog.Debug("Weapons", "Sledge Primary not standard; skipping: " + sledge.name);
                    return;
                }
                ItemDrop component2 = battleaxe.GetComponent<ItemDrop>();
                if (component2 == null)
                {
                    return;
                }
                Attack attack2 = component2.m_itemData.m_shared.m_attack.Clone();
                if (attack2 == null)
                {
                    return;
                }
                CopyAttackEffects(attack2, component2.m_itemData.m_shared);
                // Must run before ClearAttackEffects, which empties the sledge shared effects read
                // here.
                CopyAttackEffects(attack, component.m_itemData.m_shared);
                // Hits then play only each attack's own effects.
                ClearAttackEffects(component.m_itemData.m_shared);
                component.m_itemData.m_shared.m_attack = attack2;
                component.m_itemData.m_shared.m_secondaryAttack = attack;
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
