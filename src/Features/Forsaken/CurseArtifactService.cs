/*
 * Sets up the curse artifact items and the lucky charm in the item database. ApplyObjectDb runs
 * the full pass in a fixed order: it binds icons and cast effects onto the curse status effects,
 * then configures each artifact prefab, then the lucky charm, then checks recipes.
 * ReconcileAvailability repeats only the artifact step, so switching a curse on or off in config
 * changes its item's type and consume effect. Every edit is made directly on the prefab's shared
 * item data.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivovel.Core.Assets;
using Brivovel.Core.Compatibility;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Features.Forsaken
{
    internal static class CurseArtifactService
    {
        /// <summary>
        /// The two CurseStatusFactory calls come before ConfigureArtifact, so a passive status
        /// already has its artifact icon when it is attached as the consume effect. A null database
        /// leaves everything untouched.
        /// </summary>
        internal static void ApplyObjectDb(ObjectDB db)
        {
            if (db == null) return;
            CurseStatusFactory.BindRuntimeIcons(db);
            CurseStatusFactory.BindRuntimePowerEffects(db);
            foreach (HiddenCursePowerDefinition definition in HiddenCursePowerRegistry.All) ConfigureArtifact(db, definition);
            BindLuckyCharm(db);
            AuditRecipeIsolation(db);
        }

        /// <summary>
        /// Skips icon binding, effect binding, the lucky charm and the recipe audit. Only the
        /// per-definition availability and consume effect are rewritten, which makes it cheap to
        /// repeat.
        /// </summary>
        internal static void ReconcileAvailability(ObjectDB db)
        {
            if (db == null) return;
            foreach (HiddenCursePowerDefinition definition in HiddenCursePowerRegistry.All) ConfigureArtifact(db, definition);
        }

        /// <summary>
        /// The item is changed only when both the prefab and the cleanse status exist. If either is
        /// missing, a keyed warning is logged and the item keeps its current shared data.
        /// </summary>
        private static void BindLuckyCharm(ObjectDB db)
        {
            GameObject go = db.GetItemPrefab("LuckyCharm_bal");
            ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
            {
                ModLog.WarningOnce("lucky-charm-missing-db", "[Forsaken] LuckyCharm_bal missing from ObjectDB.");
                return;
            }

            StatusEffect cleanse = db.GetStatusEffect(BrivovelHashCompat.StableHash("SE_LuckyCharmCleanse_bal"));
            if (cleanse == null)
            {
                ModLog.WarningOnce("lucky-charm-missing-status", "[Forsaken] Lucky Charm cleanse status not registered.");
                return;
            }

            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            // The icon is copied from the item to the status, so the buff shows the charm's
            // picture. If the item has no icon, the status keeps its own.
            Sprite icon = drop.m_itemData.GetIcon();
            if (icon != null) cleanse.m_icon = icon;
            shared.m_name = "$item_luckycharm_bal";
            shared.m_description = "$item_luckycharm_bal_description";
            shared.m_consumeStatusEffect = cleanse;
            shared.m_maxStackSize = 10;
            shared.m_weight = 0.2f;
        }

        /// <summary>
        /// An enabled curse makes the artifact a Consumable that applies its passive. A disabled
        /// curse makes it Misc with no consume effect. Localization keys come from the prefab id in
        /// lower case: for example, "Foo_Bar" gives "$item_foo_bar" and
        /// "$item_foo_bar_description".
        /// </summary>
        private static void ConfigureArtifact(ObjectDB db, HiddenCursePowerDefinition definition)
        {
            if (definition == null) return;
            GameObject go = db.GetItemPrefab(definition.ArtifactPrefabId);
            ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
            if (drop == null || drop.m_itemData == null || drop.m_itemData.m_shared == null)
            {
                // The warning key includes the prefab id, so each missing artifact gets its own
                // key.
                ModLog.WarningOnce("curse-artifact-missing-db:" + definition.ArtifactPrefabId, "[Forsaken] Curse artifact is not present in ObjectDB: " + definition.ArtifactPrefabId);
                return;
            }

            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            bool enabled = HiddenCursePowerConfig.IsEnabled(definition.Id);
            shared.m_itemType = enabled ? ItemDrop.ItemData.ItemType.Consumable : ItemDrop.ItemData.ItemType.Misc;
            // Artifacts never stack, whatever the prefab declares.
            shared.m_maxStackSize = 1;
            // Sets a minimum weight without lowering heavier prefabs: 0 becomes 0.1, while 0.5
            // stays 0.5.
            shared.m_weight = Mathf.Max(0.1f, shared.m_weight);
            shared.m_name = "$item_" + definition.ArtifactPrefabId.ToLowerInvariant();
            shared.m_description = "$item_" + definition.ArtifactPrefabId.ToLowerInvariant() + "_description";
            StatusEffect passive = db.GetStatusEffect(BrivovelHashCompat.StableHash(definition.PassiveStatusName));
            // An enabled curse whose passive is not in the database also loses its consume effect.
            // The next line logs a warning for that case.
            if (enabled && passive != null) shared.m_consumeStatusEffect = passive;
            else shared.m_consumeStatusEffect = null;
            if (enabled && passive == null) ModLog.WarningOnce("curse-passive-missing:" + definition.Id, "[Forsaken] Passive curse status missing for " + definition.Id + ": " + definition.PassiveStatusName);
        }

        /// <summary>
        /// Only reports problems and never removes a recipe. It matches prefab GameObject names
        /// exactly against every registered artifact id, both as the recipe output and as each
        /// ingredient. Null recipes and null resource arrays are skipped.
        /// </summary>
        private static void AuditRecipeIsolation(ObjectDB db)
        {
            if (db.m_recipes == null) return;
            HashSet<string> curseArtifactIds = new HashSet<string>(System.StringComparer.Ordinal);
            foreach (HiddenCursePowerDefinition definition in HiddenCursePowerRegistry.All) curseArtifactIds.Add(definition.ArtifactPrefabId);
            for (int i = 0; i < db.m_recipes.Count; i++)
            {
                Recipe recipe = db.m_recipes[i]; if (recipe == null) continue;
                string outputId = recipe.m_item != null ? recipe.m_item.name : string.Empty;
                if (curseArtifactIds.Contains(outputId))
                    ModLog.WarningOnce("curse-artifact-crafted:" + outputId, "[Forsaken] RELEASE AUDIT: curse artifact still has a crafting recipe: " + outputId + " (" + recipe.name + ")");
                Piece.Requirement[] resources = recipe.m_resources; if (resources == null) continue;
                for (int j = 0; j < resources.Length; j++)
                {
                    string resourceId = resources[j] != null && resources[j].m_resItem != null ? resources[j].m_resItem.name : string.Empty;
                    if (curseArtifactIds.Contains(resourceId))
                        ModLog.WarningOnce("curse-artifact-ingredient:" + resourceId + ":" + recipe.name, "[Forsaken] RELEASE AUDIT: curse artifact is still used as an ingredient: " + resourceId + " in " + recipe.name);
                }
            }
        }
    }
}
