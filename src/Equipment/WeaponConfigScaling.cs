/*
 * Holds the baseline weapon stats for each skill and a per-prefab override map, and combines them
 * into stats for a given tier. GetConfig looks up the skill's entry and adds each PerTier rate
 * times the tier to force, weight, durability and armor. For two-handed weapons it then doubles
 * movement, force, durability, armor and weight. Finally it replaces any field that a registered
 * override sets. Overrides is one static map shared by all callers and filled through
 * RegisterOverride. An override only takes effect in GetConfig calls that pass the same prefab
 * name.
 */
using UnityEngine;
using Brivovel.Core.Diagnostics;
using System.Collections.Generic;

namespace Brivovel.Equipment;
public class WeaponConfigScaling
{
    /// <summary>
    /// Plain mutable bag of floats. In ScalingBySkill the Base fields are tier-0 values and the
    /// PerTier fields are increments per tier. In a GetConfig result the Base fields are already
    /// scaled, and the PerTier fields are carried through unchanged.
    /// </summary>
    public class WeaponStats
    {
        /// <summary>
        /// MoveBase and BackstabBase have no per-tier rate: movement changes only with the
        /// two-handed doubling, and backstab changes only through an override.
        /// </summary>
        public float MoveBase;
        public float ForceBase;
        public float ForcePerTier;
        public float WeightBase;
        public float WeightPerTier;
        public float DurabilityBase;
        public float DurabilityPerTier;
        public float ArmorBase;
        public float ArmorPerTier;
        public float BackstabBase;
    }

    /// <summary>
    /// Definicja bazowych parametrów broni dla skilli.
    /// </summary>
    public static readonly Dictionary<Skills.SkillType, WeaponStats> ScalingBySkill = new()
    {
        {
            Skills.SkillType.Swords,
            new WeaponStats
            {
                MoveBase = -0.03f,
                ForceBase = 15f,
                ForcePerTier = 2f,

                WeightBase = 1.75f,
                WeightPerTier = 0.15f,

                DurabilityBase = 175f,
                DurabilityPerTier = 25f,

                ArmorBase = 20f,
                ArmorPerTier = 1f,

                BackstabBase = 3f,
            }
        },
        {
            Skills.SkillType.Axes,
            new WeaponStats
            {
                MoveBase = -0.04f,
                ForceBase = 20f,
                ForcePerTier = 2f,

                WeightBase = 2.25f,
                WeightPerTier = 0.2f,

                DurabilityBase = 150f,
                DurabilityPerTier = 30f,

                ArmorBase = 22f,
                ArmorPerTier = 1f,

                BackstabBase = 2f
            }
        },
        {
            Skills.SkillType.Clubs,
            new WeaponStats
            {
                MoveBase = -0.05f,
                ForceBase = 25f,
                ForcePerTier = 3f,

                WeightBase = 2.5f,
                WeightPerTier = 0.25f,

                DurabilityBase = 175f,
                DurabilityPerTier = 30f,

                ArmorBase = 22f,
                ArmorPerTier = 1.5f,

                BackstabBase = 2f
            }
        },
        {
            Skills.SkillType.Pickaxes,
            new WeaponStats
            {
                MoveBase = -0.05f,
                ForceBase = 25f,
                ForcePerTier = 3f,

                WeightBase = 2.5f,
                WeightPerTier = 0.25f,

                DurabilityBase = 175f,
                DurabilityPerTier = 30f,

                ArmorBase = 22f,
                ArmorPerTier = 1.5f,

                BackstabBase = 2f
            }
        },
        {
            Skills.SkillType.Knives,
            new WeaponStats
            {
                MoveBase = -0.02f,
                ForceBase = 10f,
                ForcePerTier = 1.5f,

                WeightBase = 0.5f,
                WeightPerTier = 0.05f,

                DurabilityBase = 125f,
                DurabilityPerTier = 20f,

                ArmorBase = 10f,
                ArmorPerTier = 0.5f,

                BackstabBase = 4f,
            }
        },
        {
            Skills.SkillType.Spears,
            new WeaponStats
            {
                MoveBase = -0.03f,
                ForceBase = 18f,
                ForcePerTier = 2f,

                WeightBase = 1.5f,
                WeightPerTier = 0.1f,

                DurabilityBase = 150f,
                DurabilityPerTier = 25f,

                ArmorBase = 15f,
                ArmorPerTier = 1f,

                BackstabBase = 3f,
            }
        },
        {
            Skills.SkillType.Polearms,
            new WeaponStats
            {
                MoveBase = -0.05f,
                ForceBase = 28f,
                ForcePerTier = 3f,

                WeightBase = 3.5f,
                WeightPerTier = 0.25f,

                DurabilityBase = 220f,
                DurabilityPerTier = 35f,

                ArmorBase = 18f,
                ArmorPerTier = 1f,

                BackstabBase = 2f
            }
        },
        {
            Skills.SkillType.Bows,
            new WeaponStats
            {
                MoveBase = -0.02f,
                ForceBase = 12f,
                ForcePerTier = 2f,

                WeightBase = 1.2f,
                WeightPerTier = 0.1f,

                DurabilityBase = 125f,
                DurabilityPerTier = 20f,

                ArmorBase = 10f,
                ArmorPerTier = 0.5f,

                BackstabBase = 2.5f
            }
        },
        {
            Skills.SkillType.Crossbows,
            new WeaponStats
            {
                MoveBase = -0.04f,
                ForceBase = 20f,
                ForcePerTier = 3f,

                WeightBase = 2.5f,
                WeightPerTier = 0.2f,

                DurabilityBase = 175f,
                DurabilityPerTier = 25f,

                ArmorBase = 12f,
                ArmorPerTier = 0.5f,

                BackstabBase = 2.5f
            }
        },
        {
            Skills.SkillType.ElementalMagic,
            new WeaponStats
            {
                MoveBase = -0.02f,
                ForceBase = 8f,
                ForcePerTier = 1f,

                WeightBase = 0.8f,
                WeightPerTier = 0.05f,

                DurabilityBase = 100f,
                DurabilityPerTier = 15f,

                ArmorBase = 8f,
                ArmorPerTier = 0.5f,

                BackstabBase = 1f
            }
        },
        {
            Skills.SkillType.BloodMagic,
            new WeaponStats
            {
                MoveBase = -0.02f,
                ForceBase = 8f,
                ForcePerTier = 1f,

                WeightBase = 0.8f,
                WeightPerTier = 0.05f,

                DurabilityBase = 100f,
                DurabilityPerTier = 15f,

                ArmorBase = 8f,
                ArmorPerTier = 0.5f,

                BackstabBase = 1f
            }
        },
        {
            Skills.SkillType.Unarmed,
            new WeaponStats
            {
                MoveBase = -0.01f,
                ForceBase = 5f,
                ForcePerTier = 1f,

                WeightBase = 0.5f,
                WeightPerTier = 0.0f,

                DurabilityBase = 75f,
                DurabilityPerTier = 10f,

                ArmorBase = 5f,
                ArmorPerTier = 0.5f,

                BackstabBase = 1.5f,
            }
        },
        {
            Skills.SkillType.None,
            new WeaponStats
            {
                MoveBase = -0.01f,
                ForceBase = 5f,
                ForcePerTier = 1f,

                WeightBase = 0.5f,
                WeightPerTier = 0.00f,

                DurabilityBase = 75f,
                DurabilityPerTier = 10f,

                ArmorBase = 5f,
                ArmorPerTier = 0.5f,

                BackstabBase = 1.5f,
            }
        }
    };
    /// <summary>
    /// Keyed by prefab name with the default ordinal, case-sensitive string comparison; registering
    /// the same name again replaces the earlier entry.
    /// </summary>
    private static readonly Dictionary<string, WeaponStatsOverride> Overrides = new();
    /// <summary>
    /// A null field keeps the value GetConfig computed. A non-null field replaces it after tier and
    /// two-handed scaling, so an override value is final and is never multiplied.
    /// </summary>
    public class WeaponStatsOverride
    {
        public float? MoveBase;
        public float? ForceBase;
        public float? ForcePerTier;
        public float? WeightBase;
        public float? WeightPerTier;
        public float? DurabilityBase;
        public float? DurabilityPerTier;
        public float? ArmorBase;
        public float? ArmorPerTier;
        public float? BackstabBase;
    }
    public static void RegisterOverride(string prefabName,WeaponStatsOverride stats)
    {
        // Null or empty names and null stats are ignored without any message. The object itself is
        // stored, so later changes to it show up in later GetConfig calls.
        if (!string.IsNullOrEmpty(prefabName) && stats != null) Overrides[prefabName] = stats;
    }

    public static bool TryGetOverride(string prefabName, out WeaponStatsOverride stats)
    {
        // Unlike GetConfig, this does not check the name first, and Dictionary.TryGetValue throws
        // ArgumentNullException for a null key.
        return Overrides.TryGetValue(prefabName, out stats);
    }

    /// <summary>
    /// Zwraca true jeśli dany skill ma zdefiniowany scaling w ScalingBySkill.
    /// </summary>
    public static bool HasScaling(Skills.SkillType skill)
    {
        // True for every skill listed in ScalingBySkill, None included; for any other skill
        // GetConfig logs a warning and starts from zeros.
        return ScalingBySkill.ContainsKey(skill);
    }

    /// <summary>
    /// Builds a fresh WeaponStats on each call. The tier is not clamped here, so a negative tier
    /// lowers the values linearly. Example for Swords, tier 3, two-handed: force (15 + 2·3)·2 = 42,
    /// weight (1.75 + 0.15·3)·2 = 4.4, durability (175 + 25·3)·2 = 500, armor (20 + 3)·2 = 46, move
    /// −0.06, backstab 3.
    /// </summary>
    public static WeaponStats GetConfig(Skills.SkillType skill, int tier, bool twoHanded, string prefabName = null)
    {
        if (!ScalingBySkill.TryGetValue(skill, out var baseStats))
        {
            ModLog.Warning($"WeaponConfigScaling: No scaling found for skill {skill}, using defaults.");
            // Every field of the fallback is zero, so the tier sum adds nothing and the result
            // stays zero unless an override supplies values.
            baseStats = new WeaponStats(); // fallback
        }

        // Skalowanie bazowe (np. 2H = dwukrotne bonusy)
        var scaled = new WeaponStats
        {
            MoveBase = baseStats.MoveBase * (twoHanded ? 2f : 1f),
            ForceBase = baseStats.ForceBase + baseStats.ForcePerTier * tier,
            ForcePerTier = baseStats.ForcePerTier,
            WeightBase = baseStats.WeightBase + baseStats.WeightPerTier * tier,
            WeightPerTier = baseStats.WeightPerTier,
            DurabilityBase = baseStats.DurabilityBase + baseStats.DurabilityPerTier * tier,
            DurabilityPerTier = baseStats.DurabilityPerTier,
            ArmorBase = baseStats.ArmorBase + baseStats.ArmorPerTier * tier,
            ArmorPerTier = baseStats.ArmorPerTier,
            BackstabBase = baseStats.BackstabBase,
        };

        // Doubling comes after the tier sum, so the per-tier bonus is doubled as well. The PerTier
        // fields themselves stay at their one-handed values, and MoveBase was already doubled in
        // the initializer above.
        if (twoHanded)
        {
            scaled.ForceBase *= 2f;
            scaled.DurabilityBase *= 2f;
            scaled.ArmorBase *= 2f;
            scaled.WeightBase *= 2f;
        }
        // per-prefab override
        if (!string.IsNullOrEmpty(prefabName) && Overrides.TryGetValue(prefabName, out var o))
        {
            // Applied last, so an override wins over both tier scaling and two-handed doubling.
            scaled.MoveBase = o.MoveBase ?? scaled.MoveBase;
            scaled.ForceBase = o.ForceBase ?? scaled.ForceBase;
            scaled.ForcePerTier = o.ForcePerTier ?? scaled.ForcePerTier;
            scaled.WeightBase = o.WeightBase ?? scaled.WeightBase;
            scaled.WeightPerTier = o.WeightPerTier ?? scaled.WeightPerTier;
            scaled.DurabilityBase = o.DurabilityBase ?? scaled.DurabilityBase;
            scaled.DurabilityPerTier = o.DurabilityPerTier ?? scaled.DurabilityPerTier;
            scaled.ArmorBase = o.ArmorBase ?? scaled.ArmorBase;
            scaled.ArmorPerTier = o.ArmorPerTier ?? scaled.ArmorPerTier;
            scaled.BackstabBase = o.BackstabBase ?? scaled.BackstabBase;
        }
        // The result is a new object, so callers can change it without affecting ScalingBySkill.
        return scaled;
    }
}
