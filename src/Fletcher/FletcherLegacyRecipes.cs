/*
 * Hides stock ammo recipes whose replacement catalog variant is available, and puts them back when
 * it is not, or when crafting or building is switched off. Each change records the original value
 * first. Reset can then restore recipe enabled flags and the stock wood arrow damage however many
 * times Reconcile has run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Brivovel.Core.Configuration;

namespace Brivovel.Fletcher
{
    internal static class FletcherLegacyRecipes
    {
        /// <summary>
        /// Maps each recipe to its enabled flag from before it was first disabled; entries exist
        /// only while the recipe is hidden.
        /// </summary>
        private static readonly Dictionary<Recipe,bool> Disabled=new Dictionary<Recipe,bool>();
        private static readonly Dictionary<ItemDrop.ItemData.SharedData,HitData.DamageTypes> OriginalWoodDamage=new Dictionary<ItemDrop.ItemData.SharedData,HitData.DamageTypes>();

        /// <summary>
        /// Maps a stock item prefab name to a catalog id suffix; the full id adds
        /// "NORLAZO_Ammo_v2_". Several stock items share a variant, such as ArrowFrost and
        /// ArrowBlizzard_bal.
        /// </summary>
        private static readonly Dictionary<string,string> Replaced=
            new Dictionary<string,string>(StringComparer.Ordinal){
            {"ArrowWood","Arrow_basic_wood"},{"ArrowFlint","Arrow_flint_none"},
            {"ArrowBronze","Arrow_bronze_none"},{"ArrowIron","Arrow_iron_none"},
            {"ArrowObsidian","Arrow_obsidian_none"},{"ArrowSilver","Arrow_silver_none"},
            {"ArrowNeedle","Arrow_flint_needle"},{"ArrowFire","Arrow_flint_resin"},
            {"ArrowFrost","Arrow_obsidian_frost"},{"ArrowPoison","Arrow_obsidian_poison"},
            {"ArrowCarapace","Arrow_carapace_none"},{"ArrowBloodGold","Arrow_bloodgold_none"},
            {"BoltBloodGold","Bolt_bloodgold_none"},
            {"ArrowChitin_bal","Arrow_iron_chitin"},{"ArrowCerium_bal","Arrow_flametal_none"},
            {"ArrowCharred","Arrow_charred_none"},{"ArrowBone_bal","Arrow_bone_none"},
            {"ArrowThunder_bal","Arrow_iron_lightning"},{"ArrowBlizzard_bal","Arrow_obsidian_frost"},
            {"ArrowBlunt_bal","Arrow_copper_lead"},{"BoltBone","Bolt_bone_none"},
            {"BoltIron","Bolt_iron_none"},{"BoltBlackmetal","Bolt_blackmetal_none"},
            {"BoltCarapace","Bolt_carapace_none"},{"BoltFlametal","Bolt_flametal_none"},
            {"BoltCharred","Bolt_charred_none"},{"CharredBoneBolt","Bolt_charred_none"},
            {"BoltBlunt_bal","Bolt_copper_lead"},{"BoltChitin_bal","Bolt_iron_chitin"},
            {"BoltFire_bal","Bolt_flint_resin"},{"BoltSilver_bal","Bolt_silver_none"},
            {"BoltThunder_bal","Bolt_iron_lightning"}};

        internal static void Reconcile(ObjectDB db)
        {
            if(db==null)return;
            if(!FeatureGate.Enabled(RuntimeFeature.Crafting) ||
               !FeatureGate.Enabled(RuntimeFeature.Building))
            {
                Reset();return;
            }

            AmmoDefinition basic=FletcherCatalog.Find("NORLAZO_Ammo_v2_Arrow_basic_wood");
            GameObject vanilla=db.GetItemPrefab("ArrowWood");
            ItemDrop drop=vanilla!=null ? vanilla.GetComponent<ItemDrop>() : null;
            if(FletcherPrefabService.Available(basic) && drop!=null && drop.m_itemData!=null)
            {
                ItemDrop.ItemData.SharedData shared=drop.m_itemData.m_shared;
                if(shared!=null)
                {
                    // Only the first damages seen are stored, so later calls, which find pierce
                    // already at 15, do not overwrite what Reset restores.
                    if(!OriginalWoodDamage.ContainsKey(shared))OriginalWoodDamage.Add(shared,shared.m_damages);
                    HitData.DamageTypes dt=shared.m_damages;dt.m_pierce=15;shared.m_damages=dt;
                }
            }

            foreach(Recipe recipe in db.m_recipes)
            {
                if(recipe==null || recipe.m_item==null)continue;
                string variant;
                // Matched on the output prefab's GameObject name; recipes for anything not in the
                // table are untouched.
                if(!Replaced.TryGetValue(recipe.m_item.gameObject.name,out variant))continue;
                AmmoDefinition d=FletcherCatalog.Find("NORLAZO_Ammo_v2_"+variant);
                if(!FletcherPrefabService.Available(d))
                {
                    bool original;
                    // When the variant is unavailable, a recipe this class hid is re-enabled with
                    // its saved flag and forgotten; a recipe never hidden is left as is.
                    if(Disabled.TryGetValue(recipe,out original)){recipe.m_enabled=original;Disabled.Remove(recipe);}
                    continue;
                }
                // Saving only on the first disable keeps the true original flag, not the false set
                // on an earlier run.
                if(!Disabled.ContainsKey(recipe))Disabled.Add(recipe,recipe.m_enabled);
                recipe.m_enabled=false;
            }
        }

        internal static void Reset()
        {
            // Entries with a null key are skipped; both tables are emptied afterwards so a later
            // Reconcile records fresh originals.
            foreach(KeyValuePair<Recipe,bool> saved in Disabled)if(saved.Key!=null)saved.Key.m_enabled=saved.Value;
            Disabled.Clear();
            foreach(KeyValuePair<ItemDrop.ItemData.SharedData,HitData.DamageTypes> item in OriginalWoodDamage)
                if(item.Key!=null)item.Key.m_damages=item.Value;
            OriginalWoodDamage.Clear();
        }
    }
}
