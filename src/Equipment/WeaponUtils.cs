/*
 * Classifies weapon skills as two-handed and applies tier-scaled perks by adding to fields of an
 * item's SharedData. Each perk is a table entry that maps a skill or a WeaponSubtype to an action.
 * That action adds tier times a fixed step to one field, and Scale does the multiplication. Skill
 * perks come from either a one-handed or a two-handed table, chosen by the caller's flag.
 */
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Equipment
{
    public static class WeaponUtils
    {
        /// <summary>
        /// None is a sentinel with no table entry; ApplySubtypePerk returns early for it.
        /// </summary>
        public enum WeaponSubtype
        {
            Evasive, Defensive, Magical,
            Aggressive, Vaulting, Swift,
            Discreet, Forceful, Critical, Nimble,
            None
        }

        /// <summary>
        /// Polearms, Bows, ElementalMagic, BloodMagic and Crossbows count as two-handed; every
        /// other skill, including None, returns false.
        /// </summary>
        public static bool IsTwoHanded(Skills.SkillType skill)
        {
            return skill == Skills.SkillType.Polearms ||
                   skill == Skills.SkillType.Bows ||
                   skill == Skills.SkillType.ElementalMagic ||
                   skill == Skills.SkillType.BloodMagic ||
                   skill == Skills.SkillType.Crossbows;
        }

        /// <summary>
        /// Steps are scaled per tier and added, not assigned. For example, Axes at tier 3 adds 3 ×
        /// -0.015 = -0.045 to m_attackStaminaModifier. Negative steps lower stamina modifiers,
        /// while positive steps raise force, backstab, movement or eitr regen.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Skills.SkillType, System.Action<ItemDrop.ItemData.SharedData, int>> SkillPerkMap1H =
            new System.Collections.Generic.Dictionary<Skills.SkillType, System.Action<ItemDrop.ItemData.SharedData, int>>
            {
                { Skills.SkillType.Swords,      (s,t) => s.m_blockStaminaModifier  += Scale(t, -0.01f) },
                { Skills.SkillType.Axes,        (s,t) => s.m_attackStaminaModifier += Scale(t, -0.015f) },
                { Skills.SkillType.Clubs,       (s,t) => s.m_attackForce           += Scale(t,  2f) },
                { Skills.SkillType.Polearms,    (s,t) => s.m_runStaminaModifier    += Scale(t, -0.015f) },
                { Skills.SkillType.Spears,      (s,t) => s.m_runStaminaModifier    += Scale(t, -0.015f) },
                { Skills.SkillType.Knives,      (s,t) => s.m_sneakStaminaModifier  += Scale(t, -0.025f) },
                { Skills.SkillType.Unarmed,     (s,t) => s.m_movementModifier      += Scale(t,  0.01f) },
                { Skills.SkillType.Bows,        (s,t) => s.m_backstabBonus         += Scale(t,  0.2f) },
                { Skills.SkillType.Crossbows,   (s,t) => s.m_backstabBonus         += Scale(t,  0.2f) },
                { Skills.SkillType.ElementalMagic, (s,t) => s.m_eitrRegenModifier  += Scale(t,  0.05f) },
                { Skills.SkillType.BloodMagic,  (s,t) => s.m_eitrRegenModifier     += Scale(t,  0.05f) },
            };

        /// <summary>
        /// Covers the same skills and fields as the one-handed table, with larger steps for most;
        /// Unarmed, ElementalMagic and BloodMagic keep the same step. Axes at tier 3 here adds 3 ×
        /// -0.025 = -0.075.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Skills.SkillType, System.Action<ItemDrop.ItemData.SharedData, int>> SkillPerkMap2H =
            new System.Collections.Generic.Dictionary<Skills.SkillType, System.Action<ItemDrop.ItemData.SharedData, int>>
            {
                { Skills.SkillType.Swords,      (s,t) => s.m_blockStaminaModifier  += Scale(t, -0.015f) },
                { Skills.SkillType.Axes,        (s,t) => s.m_attackStaminaModifier += Scale(t, -0.025f) },
                { Skills.SkillType.Clubs,       (s,t) => s.m_attackForce           += Scale(t,  3f) },
                { Skills.SkillType.Polearms,    (s,t) => s.m_runStaminaModifier    += Scale(t, -0.02f) },
                { Skills.SkillType.Spears,      (s,t) => s.m_runStaminaModifier    += Scale(t, -0.02f) },
                { Skills.SkillType.Knives,      (s,t) => s.m_sneakStaminaModifier  += Scale(t, -0.05f) },
                { Skills.SkillType.Unarmed,     (s,t) => s.m_movementModifier      += Scale(t,  0.01f) },
                { Skills.SkillType.Bows,        (s,t) => s.m_backstabBonus         += Scale(t,  0.25f) },
                { Skills.SkillType.Crossbows,   (s,t) => s.m_backstabBonus         += Scale(t,  0.25f) },
                { Skills.SkillType.ElementalMagic, (s,t) => s.m_eitrRegenModifier  += Scale(t,  0.05f) },
                { Skills.SkillType.BloodMagic,  (s,t) => s.m_eitrRegenModifier     += Scale(t,  0.05f) },
            };

        public static void ApplySkillPerk(Skills.SkillType skill, ItemDrop.ItemData.SharedData shared, int tier, bool trueTwoHanded)
        {
            if (shared == null || skill == Skills.SkillType.None) return;
            // The table is chosen by trueTwoHanded alone, not by IsTwoHanded, so a Polearms item
            // passed with false gets the one-handed step. Skills with no entry change nothing.
            // Because the actions add, calling this twice on the same SharedData doubles the perk.
            var map = trueTwoHanded ? SkillPerkMap2H : SkillPerkMap1H;
            if (map.TryGetValue(skill, out var action))
                action(shared, tier);
        }

        public static void ApplySkillPerk(Skills.SkillType skill, ItemDrop.ItemData.SharedData shared, int tier)
        {
            // Always uses the one-handed table.
            ApplySkillPerk(skill, shared, tier, false);
        }

        /// <summary>
        /// Each subtype adds to one field with the same step the one-handed skill table uses for
        /// that field. Evasive and Vaulting are the exceptions: their dodge and jump fields appear
        /// only in this table.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<WeaponSubtype, System.Action<ItemDrop.ItemData.SharedData, int>> SubtypePerkMap =
            new System.Collections.Generic.Dictionary<WeaponSubtype, System.Action<ItemDrop.ItemData.SharedData, int>>
            {
                { WeaponSubtype.Evasive,   (s,t) => s.m_dodgeStaminaModifier  += Scale(t, -0.01f) },
                { WeaponSubtype.Defensive, (s,t) => s.m_blockStaminaModifier  += Scale(t, -0.01f) },
                { WeaponSubtype.Magical,   (s,t) => s.m_eitrRegenModifier     += Scale(t,  0.05f) },
                { WeaponSubtype.Aggressive,(s,t) => s.m_attackStaminaModifier += Scale(t, -0.015f) },
                { WeaponSubtype.Vaulting,  (s,t) => s.m_jumpStaminaModifier   += Scale(t, -0.015f) },
                { WeaponSubtype.Swift,     (s,t) => s.m_runStaminaModifier    += Scale(t, -0.015f) },
                { WeaponSubtype.Discreet,  (s,t) => s.m_sneakStaminaModifier  += Scale(t, -0.025f) },
                { WeaponSubtype.Forceful,  (s,t) => s.m_attackForce           += Scale(t,  2f) },
                { WeaponSubtype.Critical,  (s,t) => s.m_backstabBonus         += Scale(t,  0.2f) },
                { WeaponSubtype.Nimble,    (s,t) => s.m_movementModifier      += Scale(t,  0.01f) },
            };

        public static void ApplySubtypePerk(WeaponSubtype subtype, ItemDrop.ItemData.SharedData shared, int tier)
        {
            if (shared == null || subtype == WeaponSubtype.None) return;
            // Like the skill version, this adds rather than assigns, so repeated calls stack on
            // the same SharedData.
            if (SubtypePerkMap.TryGetValue(subtype, out var action))
                action(shared, tier);
        }

        /// <summary>
        /// Tier 0 yields zero and a negative tier flips the sign; for example, tier 4 with step 0.2
        /// gives 0.8.
        /// </summary>
        private static float Scale(int tier, float step) { return tier * step; }
    }
}
