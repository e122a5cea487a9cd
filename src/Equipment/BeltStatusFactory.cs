/*
 * Builds one SE_Stats for each normal belt definition. It clones the live BeltStrength equip
 * effect from ObjectDB, resets the stats the clone inherited, writes the carry bonus through
 * reflection, applies the definition's combined profile, and registers the result with ObjectDB.
 * Get and AllGenerated return nothing until Initialize has built effects. Rebind registers the
 * existing clones with another ObjectDB instead of rebuilding them, and Reset empties the cache.
 * Start messages are blanked on the template and on every clone.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Brivovel.Core.Diagnostics;
using static Brivovel.Core.Launch;
using UnityEngine;

namespace Brivovel.Equipment
{
    internal static class BeltStatusFactory
    {
        /// <summary>
        /// Maps each belt PrefabId, compared ordinally, to its single generated effect.
        /// </summary>
        private static readonly Dictionary<string, SE_Stats> ByBeltId = new Dictionary<string, SE_Stats>(StringComparer.Ordinal);
        /// <summary>
        /// Cached reflection handle for the carry-weight field; Reset sets it back to null.
        /// </summary>
        private static FieldInfo _carryField;

        internal static void Initialize(ObjectDB db)
        {
            if (db == null) return;
            BeltDefinitionRegistry.ApplyResistanceMappings();

            GameObject templatePrefab = db.GetItemPrefab("BeltStrength");
            ItemDrop templateItem = templatePrefab != null ? templatePrefab.GetComponent<ItemDrop>() : null;
            SE_Stats template = templateItem != null && templateItem.m_itemData != null && templateItem.m_itemData.m_shared != null
                ? templateItem.m_itemData.m_shared.m_equipStatusEffect as SE_Stats
                : null;

            // If the template is missing, no effects are built and the error is logged once; Get
            // then returns null, so Refresh only strips effects.
            if (template == null)
            {
                ModLog.ErrorOnce("belt-carry-template-missing", "Belt subsystem requires the live BeltStrength equip SE_Stats template, but it was not available in ObjectDB.");
                return;
            }

            // This blanks the start message on the live BeltStrength effect itself, not just on
            // the clones made from it.
            ClearStartMessage(template);
            // The field is found by name at run time, and ConvertCarryValue adapts the integer
            // bonus to whatever numeric type the field has.
            _carryField = AccessTools.Field(typeof(SE_Stats), "m_addMaxCarryWeight");
            if (_carryField == null)
            {
                ModLog.ErrorOnce("belt-carry-field-missing", "Belt subsystem could not find SE_Stats.m_addMaxCarryWeight. Carry effects were not generated; inspect the current publicized Valheim API.");
                return;
            }

            foreach (BeltDefinition definition in BeltDefinitionRegistry.AllNormal)
            {
                // Belts that already have an effect are skipped, so calling again keeps the first
                // clones; belts whose prefab was missing are not added and get retried.
                if (definition == null || ByBeltId.ContainsKey(definition.PrefabId)) continue;
                GameObject prefab = db.GetItemPrefab(definition.PrefabId);
                ItemDrop itemDrop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null)
                {
                    ModLog.DebugOnce("belt-status-item-missing:" + definition.PrefabId, "Equipment", "Belt StatusEffect was not generated because the canonical item prefab is pending/missing: '" + definition.PrefabId + "'.");
                    continue;
                }

                // Instantiate copies every template value, which is why the inherited stats are
                // reset before the belt's own values are applied.
                SE_Stats effect = UnityEngine.Object.Instantiate(template);
                ClearStartMessage(effect);
                effect.name = "SE_" + definition.PrefabId;
                effect.m_name = itemDrop.m_itemData.m_shared.m_name;
                // For example, PrefabId "BeltStrength" gives the key
                // "$tag_status_beltstrength_tooltip".
                effect.m_tooltip = "$tag_status_" + definition.PrefabId.ToLowerInvariant() + "_tooltip";
                effect.m_ttl = 0f;
                effect.m_icon = itemDrop.m_itemData.m_shared.m_icons != null && itemDrop.m_itemData.m_shared.m_icons.Length > 0
                    ? itemDrop.m_itemData.m_shared.m_icons[0]
                    : null;
                // Order matters: reset first, then carry, then profile; reversed, the reset would
                // wipe the values just applied.
                ResetInheritedStats(effect);
                _carryField.SetValue(effect, ConvertCarryValue(_carryField.FieldType, definition.CarryBonus));
                ApplyProfile(effect, definition.BuildCombinedEffect());
                ByBeltId.Add(definition.PrefabId, effect);
                // Each effect is registered with ObjectDB as soon as it is built, rather than once
                // at the end.
                databaseAddMethods.AddStatusEffects(db, new StatusEffect[] { effect });
            }
        }

        internal static SE_Stats Get(string beltPrefabId)
        {
            // A null id or an unknown belt yields null, which Refresh treats as "no generated
            // effect wanted".
            return beltPrefabId != null && ByBeltId.TryGetValue(beltPrefabId, out SE_Stats effect) ? effect : null;
        }

        /// <summary>
        /// This is a live view of the cache, so it reflects later Initialize and Reset calls.
        /// </summary>
        internal static Dictionary<string, SE_Stats>.ValueCollection AllGenerated => ByBeltId.Values;

        internal static void Rebind(ObjectDB db)
        {
            if (db == null) return;
            GameObject templatePrefab = db.GetItemPrefab("BeltStrength");
            ItemDrop templateItem = templatePrefab != null ? templatePrefab.GetComponent<ItemDrop>() : null;
            if (templateItem != null && templateItem.m_itemData != null && templateItem.m_itemData.m_shared != null)
                ClearStartMessage(templateItem.m_itemData.m_shared.m_equipStatusEffect);
            foreach (SE_Stats effect in ByBeltId.Values) ClearStartMessage(effect);
            // All cached clones are re-registered with the given database; an empty cache
            // registers nothing.
            if (ByBeltId.Count > 0) databaseAddMethods.AddStatusEffects(db, ByBeltId.Values);
        }

        internal static void Reset()
        {
            ByBeltId.Clear();
            _carryField = null;
        }

        private static void ClearStartMessage(StatusEffect effect)
        {
            if (effect != null) effect.m_startMessage = string.Empty;
        }

        /// <summary>
        /// int, float and double are matched exactly; any other type goes through
        /// Convert.ChangeType, which throws if the conversion is not possible.
        /// </summary>
        private static object ConvertCarryValue(Type fieldType, int carry)
        {
            if (fieldType == typeof(int)) return carry;
            if (fieldType == typeof(float)) return (float)carry;
            if (fieldType == typeof(double)) return (double)carry;
            return Convert.ChangeType(carry, fieldType);
        }

        /// <summary>
        /// Multipliers go to 1 and additive modifiers to 0, and m_mods is cleared so the template's
        /// damage modifiers do not carry over.
        /// </summary>
        private static void ResetInheritedStats(SE_Stats effect)
        {
            if (effect == null) return;
            effect.m_damageModifier = 1f;
            effect.m_modifyAttackSkill = Skills.SkillType.None;
            effect.m_speedModifier = 0f;
            effect.m_healthRegenMultiplier = 1f;
            effect.m_staminaRegenMultiplier = 1f;
            effect.m_eitrRegenMultiplier = 1f;
            effect.m_adrenalineUpFront = 0f;
            effect.m_staminaUpFront = 0f;
            effect.m_eitrUpFront = 0f;
            effect.m_addArmor = 0f;
            effect.m_armorMultiplier = 0f;
            effect.m_jumpStaminaUseModifier = 0f;
            effect.m_attackStaminaUseModifier = 0f;
            effect.m_blockStaminaUseModifier = 0f;
            effect.m_dodgeStaminaUseModifier = 0f;
            effect.m_runStaminaUseModifier = 0f;
            effect.m_swimStaminaUseModifier = 0f;
            effect.m_sneakStaminaUseModifier = 0f;
            if (effect.m_mods != null) effect.m_mods.Clear();
        }

        /// <summary>
        /// Regen multipliers change only when the profile value is non-zero (above 0.0001); for
        /// example, EitrRegen 0.15 gives 1.15, and 0 keeps the reset value of 1.
        /// </summary>
        private static void ApplyProfile(SE_Stats effect, BeltEffectProfile profile)
        {
            if (effect == null || profile == null) return;
            if (Math.Abs(profile.EitrRegen) > 0.0001f) effect.m_eitrRegenMultiplier = 1f + profile.EitrRegen;
            if (Math.Abs(profile.StaminaRegen) > 0.0001f) effect.m_staminaRegenMultiplier = 1f + profile.StaminaRegen;
            if (Math.Abs(profile.HealthRegen) > 0.0001f) effect.m_healthRegenMultiplier = 1f + profile.HealthRegen;
            // Speed and stamina-use values are copied even when zero, which matches the reset
            // baseline anyway.
            effect.m_speedModifier = profile.Speed;
            effect.m_dodgeStaminaUseModifier = profile.DodgeStamina;
            effect.m_blockStaminaUseModifier = profile.BlockStamina;
            effect.m_attackStaminaUseModifier = profile.AttackStamina;
            effect.m_runStaminaUseModifier = profile.RunStamina;
            effect.m_jumpStaminaUseModifier = profile.JumpStamina;
            effect.m_swimStaminaUseModifier = profile.SwimStamina;
            effect.m_sneakStaminaUseModifier = profile.SneakStamina;
        }
    }
}
