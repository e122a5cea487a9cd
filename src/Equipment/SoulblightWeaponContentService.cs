/*
 * Rebuilds each catalog weapon's item data from its base weapon once per ObjectDB instance.
 * ApplyObjectDb first rebuilds the resource item and resolves the attack status effect. It then
 * clones each definition's base shared data onto the target and writes the catalog stats over it,
 * and finally asks the glow service to add upgrade visuals. The only state, _configuredDb, turns
 * repeat calls with the same database into no-ops until Reset clears it. Items whose prefab or
 * base is missing are skipped whole, with a one-time warning.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Equipment
{
    internal static class SoulblightWeaponContentService
    {
        /// <summary>
        /// Compared by reference, so a different ObjectDB instance triggers a full pass even if its
        /// content is the same.
        /// </summary>
        private static ObjectDB _configuredDb;

        internal static void ApplyObjectDb(ObjectDB db)
        {
            // A null database or item list returns without being recorded, so a later call with a
            // ready database still runs.
            if (db == null || db.m_items == null || ReferenceEquals(_configuredDb, db))
                return;

            ConfigureResource();
            var immobilized = ResolveStatusEffect(db, SoulblightCatalog.SoulblightStatusEffectName);
            if (immobilized == null)
                ModLog.WarningOnce("soulblight-immobilized-missing", "Soulblight could not resolve vanilla StatusEffect 'Immobilized'; weapon proc will remain disabled until ObjectDB is rebuilt.");

            var configured = 0;
            for (var i = 0; i < SoulblightCatalog.Weapons.Count; i++)
            {
                var definition = SoulblightCatalog.Weapons[i];
                var target = ContentResolver.FindItemDrop(definition.PrefabName);
                var source = ContentResolver.FindItemDrop(definition.BasePrefabName);
                if (!TryPrepare(target, source, definition, immobilized))
                    continue;
                configured++;
            }

            // Glow is applied and the database is marked done even when no weapon was configured.
            // A database that lacks the prefabs is therefore not retried until Reset is called or
            // a new instance arrives.
            ApplyUpgradeGlow(db);
            _configuredDb = db;
            if (configured > 0)
                ModLog.DiagnosticInfo("Soulblight", "Configured " + configured + "/" +
                    SoulblightCatalog.Weapons.Count + " Deep North Soulblight weapons.");
        }

        /// <summary>
        /// Clears the marker so the next ApplyObjectDb call reapplies everything, even to the same
        /// database.
        /// </summary>
        internal static void Reset()
        {
            _configuredDb = null;
        }

        /// <summary>
        /// Collects the target prefabs that exist and passes them to WeaponUpgraderGlowService with
        /// three log callbacks. Warnings are keyed by their own text, so each distinct message is
        /// logged only once.
        /// </summary>
        private static void ApplyUpgradeGlow(ObjectDB db)
        {
            var targets = new List<GameObject>();
            for (var i = 0; i < SoulblightCatalog.Weapons.Count; i++)
            {
                var drop = ContentResolver.FindItemDrop(SoulblightCatalog.Weapons[i].PrefabName);
                if (drop != null)
                    targets.Add(drop.gameObject);
            }

            var result = WeaponUpgraderGlowService.ApplyToPrefabs(
                db,
                targets,
                message => ModLog.Debug("Soulblight", message),
                message => ModLog.WarningOnce("soulblight-glow:" + message, message),
                message => ModLog.WarningOnce("soulblight-glow-error:" + message, message));
            // A missing glow source only leaves out the visuals; the stats already written stay in
            // place.
            if (!result.SourceReady)
                ModLog.WarningOnce("soulblight-glow-source-not-ready",
                    "Soulblight upgrade glow template is unavailable; gameplay remains configured but visual upgrader glow was not added.");
        }

        /// <summary>
        /// Swaps the resource's shared data for a shallow copy of the template's, keeping the
        /// resource's icons when it has any. Returns early with a one-time warning if either item
        /// or its data is missing, leaving the resource untouched.
        /// </summary>
        private static void ConfigureResource()
        {
            var resource = ContentResolver.FindItemDrop(SoulblightCatalog.ResourcePrefabName);
            var template = ContentResolver.FindItemDrop(SoulblightCatalog.ResourceTemplatePrefabName);
            if (!Valid(resource) || !Valid(template))
            {
                ModLog.WarningOnce("soulblight-resource-template-missing",
                    "OrbSoulBlight_bal or OrbFrostFire template is missing; Soulblight resource configuration skipped.");
                return;
            }

            var resourceIcons = resource.m_itemData.m_shared.m_icons;
            var shared = ShallowClone(template.m_itemData.m_shared);
            if (shared == null) return;
            if (resourceIcons != null && resourceIcons.Length > 0)
                shared.m_icons = resourceIcons;
            shared.m_name = SoulblightCatalog.GetLocalizationNameTag(SoulblightCatalog.ResourcePrefabName);
            shared.m_description = SoulblightCatalog.GetLocalizationDescriptionTag(SoulblightCatalog.ResourcePrefabName);
            resource.m_itemData.m_shared = shared;
            resource.m_itemData.m_dropPrefab = resource.gameObject;
        }

        private static bool TryPrepare(ItemDrop target, ItemDrop source,
            SoulblightWeaponDefinition definition, StatusEffect immobilized)
        {
            if (!Valid(target) || !Valid(source))
            {
                ModLog.WarningOnce("soulblight-template-missing:" + definition.PrefabName,
                    "Soulblight item/template missing; skipped without partial configuration: " + definition.PrefabName + " <- " + definition.BasePrefabName);
                return false;
            }

            // Read before the swap, because the copied data carries the base weapon's icons.
            var targetIcons = target.m_itemData.m_shared.m_icons;
            var shared = ShallowClone(source.m_itemData.m_shared);
            if (shared == null)
                return false;
            // A memberwise copy shares the attack objects with the base weapon. They are replaced
            // with Clone() results so that ApplyStats' stamina and multiplier writes do not reach
            // the base weapon through those shared references.
            shared.m_attack = source.m_itemData.m_shared.m_attack != null ? source.m_itemData.m_shared.m_attack.Clone() : null;
            shared.m_secondaryAttack = source.m_itemData.m_shared.m_secondaryAttack != null ? source.m_itemData.m_shared.m_secondaryAttack.Clone() : null;
            if (targetIcons != null && targetIcons.Length > 0)
                shared.m_icons = targetIcons;
            target.m_itemData.m_shared = shared;
            target.m_itemData.m_dropPrefab = target.gameObject;
            // Runs after the swap, so it writes into the copy the target now owns.
            ApplyStats(shared, definition, immobilized);
            return true;
        }

        /// <summary>
        /// Checked before any write, so a half-built item is never modified.
        /// </summary>
        private static bool Valid(ItemDrop drop)
        {
            return drop != null && drop.m_itemData != null && drop.m_itemData.m_shared != null;
        }

        /// <summary>
        /// Writes absolute catalog values rather than increments, so running it again gives the
        /// same result.
        /// </summary>
        private static void ApplyStats(ItemDrop.ItemData.SharedData shared,
            SoulblightWeaponDefinition weapon, StatusEffect immobilized)
        {
            shared.m_name = SoulblightCatalog.GetLocalizationNameTag(weapon.PrefabName);
            shared.m_description = SoulblightCatalog.GetLocalizationDescriptionTag(weapon.PrefabName);
            shared.m_damages = ToDamageTypes(weapon.Damage);
            shared.m_damagesPerLevel = ToDamageTypes(weapon.DamagePerLevel);
            shared.m_maxDurability = weapon.MaxDurability;
            shared.m_durabilityPerLevel = weapon.DurabilityPerLevel;
            shared.m_weight = weapon.Weight;
            shared.m_movementModifier = weapon.MovementModifier;
            shared.m_blockPower = weapon.BlockPower;
            shared.m_blockPowerPerLevel = weapon.BlockPowerPerLevel;
            shared.m_timedBlockBonus = weapon.ParryBonus;
            shared.m_backstabBonus = weapon.BackstabBonus;
            shared.m_attackForce = weapon.AttackForce;
            shared.m_maxQuality = weapon.MaxQuality;
            shared.m_toolTier = weapon.ToolTier;
            shared.m_attackStatusEffect = immobilized;
            // Without a resolved effect the chance is forced to 0, so no roll is made against a
            // null effect.
            shared.m_attackStatusEffectChance = immobilized != null ? weapon.AttackStatusEffectChance : 0f;

            if (shared.m_attack != null)
            {
                shared.m_attack.m_attackStamina = weapon.PrimaryStamina;
                shared.m_attack.m_damageMultiplier = weapon.PrimaryDamageMultiplier;
                shared.m_attack.m_forceMultiplier = weapon.PrimaryForceMultiplier;
                shared.m_attack.m_staggerMultiplier = weapon.PrimaryStaggerMultiplier;
                // Both missing-health damage scalings are zeroed on each attack, so any scaling
                // inherited from the base weapon does not add to the catalog damage.
                shared.m_attack.m_damageMultiplierPerMissingHP = 0f;
                shared.m_attack.m_damageMultiplierByTotalHealthMissing = 0f;
                // Only positive values override. The Bow gets draw 2.5 and drain 14, the Crossbow
                // gets reload 3.5 and drain 1, and every other weapon keeps its base values.
                if (weapon.DrawDurationMin > 0f)
                {
                    shared.m_attack.m_drawDurationMin = weapon.DrawDurationMin;
                    shared.m_attack.m_drawStaminaDrain = weapon.DrawStaminaDrain;
                }
                if (weapon.ReloadTime > 0f)
                {
                    shared.m_attack.m_reloadTime = weapon.ReloadTime;
                    shared.m_attack.m_reloadStaminaDrain = weapon.ReloadStaminaDrain;
                }
            }

            // Applied only if the base weapon has a secondary attack; otherwise the Secondary*
            // values are ignored.
            if (shared.m_secondaryAttack != null)
            {
                shared.m_secondaryAttack.m_attackStamina = weapon.SecondaryStamina;
                shared.m_secondaryAttack.m_damageMultiplier = weapon.SecondaryDamageMultiplier;
                shared.m_secondaryAttack.m_forceMultiplier = weapon.SecondaryForceMultiplier;
                shared.m_secondaryAttack.m_staggerMultiplier = weapon.SecondaryStaggerMultiplier;
                shared.m_secondaryAttack.m_damageMultiplierPerMissingHP = 0f;
                shared.m_secondaryAttack.m_damageMultiplierByTotalHealthMissing = 0f;
            }
        }

        /// <summary>
        /// Copies the ten damage components field by field; any DamageTypes field not listed keeps
        /// its default.
        /// </summary>
        private static HitData.DamageTypes ToDamageTypes(DamageProfile damage)
        {
            return new HitData.DamageTypes
            {
                m_blunt = damage.Blunt,
                m_slash = damage.Slash,
                m_pierce = damage.Pierce,
                m_chop = damage.Chop,
                m_pickaxe = damage.Pickaxe,
                m_fire = damage.Fire,
                m_frost = damage.Frost,
                m_lightning = damage.Lightning,
                m_poison = damage.Poison,
                m_spirit = damage.Spirit,
            };
        }

        /// <summary>
        /// Returns null for a null database or empty name, and also when no effect has that exact
        /// name.
        /// </summary>
        private static StatusEffect ResolveStatusEffect(ObjectDB db, string exactName)
        {
            if (db == null || string.IsNullOrEmpty(exactName))
                return null;

            // Fast path by stable hash, accepted only if the returned effect's name matches
            // exactly, so a hash hit on a different name is rejected.
            var direct = db.GetStatusEffect(exactName.GetStableHashCode());
            if (direct != null && string.Equals(direct.name, exactName, StringComparison.Ordinal))
                return direct;

            if (db.m_StatusEffects == null)
                return null;

            // Fallback linear scan in which the first exact ordinal match wins.
            for (var i = 0; i < db.m_StatusEffects.Count; i++)
            {
                var candidate = db.m_StatusEffects[i];
                if (candidate != null && string.Equals(candidate.name, exactName, StringComparison.Ordinal))
                    return candidate;
            }
            return null;
        }

        /// <summary>
        /// Calls object.MemberwiseClone through reflection because it is protected. Fields are
        /// copied one level deep, so reference fields still point at the original's objects.
        /// Returns null on null input or if the method lookup fails, and callers stop when they get
        /// null.
        /// </summary>
        private static T ShallowClone<T>(T value) where T : class
        {
            if (value == null)
                return null;
            var method = typeof(object).GetMethod(
                "MemberwiseClone",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (method == null)
                return null;
            return method.Invoke(value, null) as T;
        }
    }
}
