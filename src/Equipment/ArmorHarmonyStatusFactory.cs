/*
 * Builds and holds one SE_Stats per armor-set kind and registers each with the game's ObjectDB.
 * Initialize fills the dictionary once, and Get and All serve the lookups made by
 * ArmorHarmonyService. Rebind hands the same instances to a new ObjectDB, and Reset clears the
 * dictionary so the next Initialize builds fresh ones.
 */
using System.Collections.Generic;
using Brivovel.Core;
using Brivovel.Core.Assets;
using Brivovel.Status;
using UnityEngine;

namespace Brivovel.Equipment
{
    /// <summary>Which set bonus the worn armor gives; None gives no effect.</summary>
    internal enum ArmorHarmonyKind
    {
        None, Light, Medium, Heavy, Hybrid
    }

    internal static class ArmorHarmonyStatusFactory
    {
        private static readonly Dictionary<ArmorHarmonyKind, SE_Stats> Effects = new Dictionary<ArmorHarmonyKind, SE_Stats>();

        internal static void Initialize(ObjectDB db)
        {
            // The Count guard makes repeated calls no-ops; after Reset the effects are created
            // again.
            if (db == null || Effects.Count != 0)
                return;

            Add(db, ArmorHarmonyKind.Light, "SE_ArmorHarmony_Light_bal", "$tag_armorharmony_light_bal", "$tag_armorharmony_light_tooltip_bal", "ArmorHarmonyLight", eitr: 0.05f);
            Add(db, ArmorHarmonyKind.Medium, "SE_ArmorHarmony_Medium_bal", "$tag_armorharmony_medium_bal", "$tag_armorharmony_medium_tooltip_bal", "ArmorHarmonyMedium", dodge: -0.05f);
            Add(db, ArmorHarmonyKind.Heavy, "SE_ArmorHarmony_Heavy_bal", "$tag_armorharmony_heavy_bal", "$tag_armorharmony_heavy_tooltip_bal", "ArmorHarmonyHeavy", block: -0.05f);
            // Hybrid gives a smaller share of all three set bonuses: an eitr regen multiplier of
            // 1.02 and dodge and block stamina use modifiers of -0.02.
            Add(db, ArmorHarmonyKind.Hybrid, "SE_ArmorHarmony_Hybrid_bal", "$tag_armorharmony_hybrid_bal", "$tag_armorharmony_hybrid_tooltip_bal", "ArmorHarmonyHybrid", eitr: 0.02f, dodge: -0.02f, block: -0.02f);
        }

        internal static SE_Stats Get(ArmorHarmonyKind kind) => Effects.TryGetValue(kind, out SE_Stats status) ? status : null;

        internal static Dictionary<ArmorHarmonyKind, SE_Stats>.ValueCollection All => Effects.Values;

        internal static void Rebind(ObjectDB db)
        {
            // Reuses the existing instances rather than building new ones, so the effects in the
            // dictionary and in the new database are the same objects.
            if (db != null)
                foreach (SE_Stats status in Effects.Values)
                    Launch.databaseAddMethods.AddStatusEffects(db, new StatusEffect[] { status });
        }

        internal static void Reset() => Effects.Clear();

        private static void Add(ObjectDB db, ArmorHarmonyKind kind, string id, string name, string tooltip, string iconKey,
            float eitr = 0f, float dodge = 0f, float block = 0f)
        {
            // Eitr regen is a multiplier on base 1.0; dodge/block stamina use modifiers are stored as given (negative = less stamina).
            var instance = ScriptableObject.CreateInstance<SE_Stats>();
            Sprite sprite = AssetRegistry.GetIcon(iconKey);
            instance.name = id;
            instance.m_name = name;
            instance.m_tooltip = tooltip;
            instance.m_ttl = 0f;
            instance.m_icon = sprite != null ? sprite : StatusEffectFactory.GetPlaceholderIcon();
            // Example: Light passes eitr 0.05, giving a multiplier of 1.05; kinds without eitr get
            // exactly 1.
            instance.m_eitrRegenMultiplier = 1f + eitr;
            instance.m_dodgeStaminaUseModifier = dodge;
            instance.m_blockStaminaUseModifier = block;
            // Indexer assignment replaces any earlier effect for the same kind rather than
            // throwing.
            Effects[kind] = instance;
            Launch.databaseAddMethods.AddStatusEffects(db, new StatusEffect[] { instance });
        }
    }
}
