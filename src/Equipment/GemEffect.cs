/*
 * Defines the stat bundle a ring gem grants and the fixed table of those bundles, one passive and
 * one timed surge for each gem. GemLibrary's static constructor fills both dictionaries before any
 * member is first used. Callers ask GetPassive or GetSurge for an effect at an item quality, and
 * each call returns a fresh copy of the stored base with its stat fields scaled. BuildTooltip
 * turns the non-zero values of such a copy into newline-separated lines of text. PrefabMap links
 * item prefab names to gems, and GetPrefabId reads it backwards.
 */
using HarmonyLib;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Configuration;

namespace Brivovel.Equipment
{
    /// <summary>The gems that rings carry; GemLibrary.PrefabMap names the item for each.</summary>
    public enum GemType
    {
        Ruby, Emerald, Sapphire, Amethyst, Opal, Onyx, Diamond, Crystal, Borax,
        GemRed, GemBlue, GemGreen, Grimvarn, Solryth, Veydris, Draumyx
    }

    /// <summary>Kind of a gem's timed surge; GemLibrary holds surges only for Buff.</summary>
    public enum SurgeType
    {
        Buff
    }

    /// <summary>
    /// Fractional fields such as 0.03 mean 3 percent, as BuildTooltip prints them; ArmorBonus and
    /// the UpFront fields are flat amounts printed unscaled.
    /// </summary>
    public sealed class GemEffect
    {
        public string Id;
        public string Name;
        public string Tooltip;

        /// <summary>
        /// Only GemLibrary.Surge sets these three, so passives keep them at zero; WithQuality never
        /// scales them.
        /// </summary>
        public float Duration;
        public float Cooldown;
        public float Threshold;
        public SurgeType SurgeType = SurgeType.Buff;

        public float HealthRegen;
        public float StaminaRegen;
        public float EitrRegen;

        public float ArmorBonus;
        public float ArmorMultiplier;
        public float SpeedBoost;
        public float DamageBoost;
        public float AdrenalineUpFront;
        public float StaminaUpFront;
        public float EitrUpFront;

        /// <summary>
        /// Negative values in the library lower stamina cost, and the tooltip prints the stored
        /// sign, so -0.06 reads "-6%". Jump, Swim and Sneak cannot be set through GemLibrary's
        /// builders, so they stay zero there.
        /// </summary>
        public float JumpStaminaUseModifier;
        public float AttackStaminaUseModifier;
        public float BlockStaminaUseModifier;
        public float DodgeStaminaUseModifier;
        public float RunStaminaUseModifier;
        public float SwimStaminaUseModifier;
        public float SneakStaminaUseModifier;

        /// <summary>
        /// The field is readonly but its contents are not; GemLibrary adds entries after
        /// construction, and clones from WithQuality share this same dictionary instance.
        /// </summary>
        public readonly Dictionary<HitData.DamageType, HitData.DamageModifier> Resistances = new Dictionary<HitData.DamageType, HitData.DamageModifier>();

        /// <summary>
        /// Clamps quality to 1..4, so the factor is 1.0, 1.2, 1.4 or 1.6, and 0 or negative counts
        /// as 1. Ruby's passive health 0.03 at quality 3 becomes 0.03 * 1.4 = 0.042, shown as
        /// "+4.2%". Threshold, Duration, Cooldown and Resistances are copied unchanged.
        /// </summary>
        public GemEffect WithQuality(int quality, bool isSurge)
        {
            int q = Mathf.Clamp(quality, 1, 4);
            float factor = 1f + ((q - 1) * 0.20f);
            // MemberwiseClone is shallow, so the clone shares the strings and the Resistances
            // dictionary with the stored base. Writing to clone.Resistances would change the
            // GemLibrary entry for every later caller.
            GemEffect clone = (GemEffect)MemberwiseClone();
            clone.HealthRegen *= factor;
            clone.StaminaRegen *= factor;
            clone.EitrRegen *= factor;
            clone.ArmorBonus *= factor;
            clone.ArmorMultiplier *= factor;
            clone.SpeedBoost *= factor;
            clone.DamageBoost *= factor;
            clone.AdrenalineUpFront *= factor;
            clone.StaminaUpFront *= factor;
            clone.EitrUpFront *= factor;
            clone.JumpStaminaUseModifier *= factor;
            clone.AttackStaminaUseModifier *= factor;
            clone.BlockStaminaUseModifier *= factor;
            clone.DodgeStaminaUseModifier *= factor;
            clone.RunStaminaUseModifier *= factor;
            clone.SwimStaminaUseModifier *= factor;
            clone.SneakStaminaUseModifier *= factor;
            return clone;
        }

        /// <summary>
        /// Builds lines in a fixed order: percentage stats, then flat amounts, then stamina
        /// modifiers, then resistances. The helpers add a separator only when the builder already
        /// has text, so there is no leading or trailing newline. An effect with all values zero and
        /// no resistances yields an empty string.
        /// </summary>
        public string BuildTooltip()
        {
            StringBuilder sb = new StringBuilder();
            AppendPositive(sb, "Health regeneration", HealthRegen);
            AppendPositive(sb, "Stamina regeneration", StaminaRegen);
            AppendPositive(sb, "Eitr regeneration", EitrRegen);
            AppendPositive(sb, "Damage", DamageBoost);
            AppendPositive(sb, "Movement speed", SpeedBoost);
            AppendPositive(sb, "Armor multiplier", ArmorMultiplier);
            // AppendFlat has no zero check of its own, so flat values are filtered here with the
            // same 0.0001 tolerance the other helpers use.
            if (Math.Abs(ArmorBonus) > 0.0001f) AppendFlat(sb, "Armor", ArmorBonus);
            if (Math.Abs(AdrenalineUpFront) > 0.0001f) AppendFlat(sb, "Adrenaline immediately", AdrenalineUpFront);
            if (Math.Abs(StaminaUpFront) > 0.0001f) AppendFlat(sb, "Stamina immediately", StaminaUpFront);
            if (Math.Abs(EitrUpFront) > 0.0001f) AppendFlat(sb, "Eitr immediately", EitrUpFront);
            AppendModifier(sb, "Attack stamina use", AttackStaminaUseModifier);
            AppendModifier(sb, "Dodge stamina use", DodgeStaminaUseModifier);
            AppendModifier(sb, "Block stamina use", BlockStaminaUseModifier);
            AppendModifier(sb, "Run stamina use", RunStaminaUseModifier);
            AppendModifier(sb, "Jump stamina use", JumpStaminaUseModifier);
            AppendModifier(sb, "Swim stamina use", SwimStaminaUseModifier);
            AppendModifier(sb, "Sneak stamina use", SneakStaminaUseModifier);
            // Each resistance prints as its two enum names, for example "Fire Resistant", in the
            // dictionary's enumeration order.
            foreach (KeyValuePair<HitData.DamageType, HitData.DamageModifier> pair in Resistances)
            {
                if (sb.Length > 0) sb.Append("\n");
                sb.Append(pair.Key.ToString()).Append(" ").Append(pair.Value.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Scales by 100 and prints at most one decimal in the invariant culture, so "." is the
        /// decimal separator in any locale; 0.015 gives "+1.5%" and 0.12 gives "+12%".
        /// </summary>
        private static void AppendPositive(StringBuilder sb, string label, float value)
        {
            if (Math.Abs(value) < 0.0001f) return;
            if (sb.Length > 0) sb.Append("\n");
            sb.Append(label).Append(" +").Append((value * 100f).ToString("0.#", CultureInfo.InvariantCulture)).Append("%");
        }

        /// <summary>
        /// Prints no explicit "+", so the sign comes from the number itself: -0.08 gives "-8%".
        /// </summary>
        private static void AppendModifier(StringBuilder sb, string label, float value)
        {
            if (Math.Abs(value) < 0.0001f) return;
            if (sb.Length > 0) sb.Append("\n");
            sb.Append(label).Append(" ").Append((value * 100f).ToString("0.#", CultureInfo.InvariantCulture)).Append("%");
        }

        /// <summary>
        /// Prints the raw value with no scaling and no percent sign: 25 gives "+25".
        /// </summary>
        private static void AppendFlat(StringBuilder sb, string label, float value)
        {
            if (sb.Length > 0) sb.Append("\n");
            sb.Append(label).Append(" +").Append(value.ToString("0.#", CultureInfo.InvariantCulture));
        }
    }

    public static class GemLibrary
    {
        /// <summary>
        /// Each GemType value is registered in both dictionaries by the static constructor, so
        /// lookups for any defined gem succeed.
        /// </summary>
        public static readonly Dictionary<GemType, GemEffect> Passives = new Dictionary<GemType, GemEffect>();
        public static readonly Dictionary<GemType, GemEffect> Surges = new Dictionary<GemType, GemEffect>();
        /// <summary>
        /// Matching is ordinal and case-sensitive. Each GemType appears as a value exactly once, so
        /// GetPrefabId finds a single key for every gem.
        /// </summary>
        public static readonly Dictionary<string, GemType> PrefabMap = new Dictionary<string, GemType>(StringComparer.Ordinal)
        {
            {"Ruby", GemType.Ruby},
            {"Emerald_bal", GemType.Emerald},
            {"Sapphire_bal", GemType.Sapphire},
            {"Amethyst_bal", GemType.Amethyst},
            {"Opal_bal", GemType.Opal},
            {"Onyx_bal", GemType.Onyx},
            {"Diamond_bal", GemType.Diamond},
            {"Crystal", GemType.Crystal},
            {"ErythiumOre_bal", GemType.Borax},
            {"GemstoneRed", GemType.GemRed},
            {"GemstoneBlue", GemType.GemBlue},
            {"GemstoneGreen", GemType.GemGreen},
            {"AncientGemstoneGreen", GemType.Grimvarn},
            {"AncientGemstoneOrange", GemType.Solryth},
            {"AncientGemstonePurple", GemType.Veydris},
            {"AncientGemstoneBlack", GemType.Draumyx}
        };

        static GemLibrary()
        {
            // Surge's positional arguments are threshold, duration and cooldown, in that order,
            // followed by the named stat values.
            Add(GemType.Ruby, Passive("Ruby", health: 0.03f), Surge("Ruby", 0.10f, 10, 180, adrenaline: 20f, attack: -0.06f));
            Add(GemType.Emerald, Passive("Emerald", attack: -0.04f), Surge("Emerald", 0.12f, 8, 200, damage: 0.12f, dodge: -0.06f));
            Add(GemType.Sapphire, Passive("Sapphire", armorMult: 0.04f), Surge("Sapphire", 0.10f, 8, 210, speed: 0.08f, run: -0.08f));
            Add(GemType.Amethyst, Passive("Amethyst", eitr: 0.03f), Surge("Amethyst", 0.08f, 8, 210, armorMult: 0.08f, eitrUp: 25f));
            Add(GemType.Opal, Passive("Opal", stamina: 0.03f), Surge("Opal", 0.08f, 10, 180, staminaUp: 25f, dodge: -0.08f));
            Add(GemType.Onyx, Passive("Onyx", armor: 3f), Surge("Onyx", 0.12f, 8, 240, armor: 25f, block: -0.08f));
            Add(GemType.Diamond, Passive("Diamond", health: 0.015f, stamina: 0.015f, eitr: 0.015f), Surge("Diamond", 0.15f, 10, 300, armorMult: 0.08f, speed: 0.08f, damage: 0.08f));

            // Crystal, Borax and the three Gem colors are built in steps so a resistance can be
            // added before Add registers them. The passive gets Resistant and the surge
            // VeryResistant against the same damage type.
            GemEffect crystalPassive = Passive("Crystal", stamina: 0.015f, armorMult: 0.02f);
            crystalPassive.Resistances[HitData.DamageType.Fire] = HitData.DamageModifier.Resistant;
            GemEffect crystalSurge = Surge("Crystal", 0.12f, 10, 240, armor: 8f, speed: 0.08f, dodge: -0.06f);
            crystalSurge.Resistances[HitData.DamageType.Fire] = HitData.DamageModifier.VeryResistant;
            Add(GemType.Crystal, crystalPassive, crystalSurge);

            GemEffect boraxPassive = Passive("Borax", stamina: 0.015f, eitr: 0.015f);
            boraxPassive.Resistances[HitData.DamageType.Poison] = HitData.DamageModifier.Resistant;
            GemEffect boraxSurge = Surge("Borax", 0.10f, 10, 210, staminaUp: 20f, eitrUp: 20f, run: -0.06f);
            boraxSurge.Resistances[HitData.DamageType.Poison] = HitData.DamageModifier.VeryResistant;
            Add(GemType.Borax, boraxPassive, boraxSurge);

            GemEffect redPassive = Passive("GemRed", health: 0.015f, damage: 0.015f);
            redPassive.Resistances[HitData.DamageType.Pickaxe] = HitData.DamageModifier.Resistant;
            GemEffect redSurge = Surge("GemRed", 0.12f, 8, 240, damage: 0.10f, adrenaline: 20f, attack: -0.06f);
            redSurge.Resistances[HitData.DamageType.Pickaxe] = HitData.DamageModifier.VeryResistant;
            Add(GemType.GemRed, redPassive, redSurge);

            GemEffect bluePassive = Passive("GemBlue", stamina: 0.015f, speed: 0.015f);
            bluePassive.Resistances[HitData.DamageType.Frost] = HitData.DamageModifier.Resistant;
            GemEffect blueSurge = Surge("GemBlue", 0.12f, 8, 220, speed: 0.10f, dodge: -0.06f, run: -0.06f);
            blueSurge.Resistances[HitData.DamageType.Frost] = HitData.DamageModifier.VeryResistant;
            Add(GemType.GemBlue, bluePassive, blueSurge);

            GemEffect greenPassive = Passive("GemGreen", health: 0.015f, eitr: 0.015f);
            greenPassive.Resistances[HitData.DamageType.Lightning] = HitData.DamageModifier.Resistant;
            GemEffect greenSurge = Surge("GemGreen", 0.10f, 10, 230, armor: 10f, staminaUp: 20f, block: -0.06f);
            greenSurge.Resistances[HitData.DamageType.Lightning] = HitData.DamageModifier.VeryResistant;
            Add(GemType.GemGreen, greenPassive, greenSurge);

            Add(GemType.Grimvarn, Passive("Grimvarn", health: 0.015f, stamina: 0.015f), Surge("Grimvarn", 0.10f, 10, 220, health: 0.10f, staminaUp: 20f, run: -0.06f));
            Add(GemType.Solryth, Passive("Solryth", damage: 0.015f, attack: -0.02f), Surge("Solryth", 0.10f, 8, 240, speed: 0.05f, damage: 0.12f, adrenaline: 20f));
            Add(GemType.Veydris, Passive("Veydris", eitr: 0.015f, speed: 0.015f), Surge("Veydris", 0.09f, 10, 230, speed: 0.10f, eitrUp: 25f, dodge: -0.06f));
            Add(GemType.Draumyx, Passive("Draumyx", health: 0.010f, armorMult: 0.020f), Surge("Draumyx", 0.08f, 10, 260, armor: 12f, staminaUp: 15f, dodge: -0.06f, block: -0.06f));
        }

        /// <summary>
        /// Returns the stored instance itself, not a copy, so changes made to it show up in every
        /// later GetPassive and GetSurge result. Returns null for a gem that was not registered.
        /// </summary>
        public static GemEffect GetPassiveBase(GemType gem)
        {
            GemEffect effect;
            return Passives.TryGetValue(gem, out effect) ? effect : null;
        }

        /// <summary>
        /// Any surge type other than Buff returns null, because only Buff surges are stored.
        /// </summary>
        public static GemEffect GetSurgeBase(GemType gem, SurgeType type = SurgeType.Buff)
        {
            GemEffect effect;
            return type == SurgeType.Buff && Surges.TryGetValue(gem, out effect) ? effect : null;
        }

        /// <summary>
        /// Returns null when the gem has no base; otherwise returns a quality-scaled copy.
        /// </summary>
        public static GemEffect GetPassive(GemType gem, int quality)
        {
            GemEffect effect = GetPassiveBase(gem);
            return effect != null ? effect.WithQuality(quality, false) : null;
        }

        public static GemEffect GetSurge(GemType gem, int quality, SurgeType type = SurgeType.Buff)
        {
            GemEffect effect = GetSurgeBase(gem, type);
            return effect != null ? effect.WithQuality(quality, true) : null;
        }

        /// <summary>
        /// Scans PrefabMap linearly and returns the first key whose value matches; for example,
        /// Borax gives "ErythiumOre_bal".
        /// </summary>
        public static string GetPrefabId(GemType gem)
        {
            foreach (KeyValuePair<string, GemType> pair in PrefabMap)
                if (pair.Value == gem) return pair.Key;
            return null;
        }

        /// <summary>
        /// The indexer overwrites, so a second Add for the same gem replaces both of its entries.
        /// </summary>
        private static void Add(GemType type, GemEffect passive, GemEffect surge)
        {
            Passives[type] = passive;
            Surges[type] = surge;
        }

        /// <summary>
        /// Id and the two "$tag_" keys are derived from id, so the id text must match the existing
        /// key names. Only these eight stats can be set, and every other field stays at its
        /// default.
        /// </summary>
        private static GemEffect Passive(string id, float health = 0.0f, float stamina = 0.0f, float eitr = 0.0f,
            float armor = 0.0f, float armorMult = 0.0f, float speed = 0.0f, float damage = 0.0f, float attack = 0.0f)
        {
            return new GemEffect
            {
                Id = "SE_RingGem_" + id + "_Passive",
                Name = "$tag_SE_" + id + "_Passive_name_bal",
                Tooltip = "$tag_SE_" + id + "_Passive_tooltip_bal",
                HealthRegen = health, StaminaRegen = stamina, EitrRegen = eitr,
                ArmorBonus = armor, ArmorMultiplier = armorMult, SpeedBoost = speed,
                DamageBoost = damage, AttackStaminaUseModifier = attack
            };
        }

        /// <summary>
        /// Ids end in "_Surge_Buff". SurgeType is always Buff, and the stamina fields for jump,
        /// swim and sneak cannot be set here.
        /// </summary>
        private static GemEffect Surge(string id, float threshold, float duration, float cooldown,
            float health = 0.0f, float stamina = 0.0f, float eitr = 0.0f, float armor = 0.0f,
            float armorMult = 0.0f, float speed = 0.0f, float damage = 0.0f, float adrenaline = 0.0f,
            float staminaUp = 0.0f, float eitrUp = 0.0f, float attack = 0.0f, float dodge = 0.0f,
            float block = 0.0f, float run = 0.0f)
        {
            return new GemEffect
            {
                Id = "SE_RingGem_" + id + "_Surge_Buff",
                Name = "$tag_SE_" + id + "_Surge_Buff_name_bal",
                Tooltip = "$tag_SE_" + id + "_Surge_Buff_tooltip_bal",
                Threshold = threshold, Duration = duration, Cooldown = cooldown,
                SurgeType = SurgeType.Buff,
                HealthRegen = health, StaminaRegen = stamina, EitrRegen = eitr,
                ArmorBonus = armor, ArmorMultiplier = armorMult, SpeedBoost = speed,
                DamageBoost = damage, AdrenalineUpFront = adrenaline, StaminaUpFront = staminaUp,
                EitrUpFront = eitrUp, AttackStaminaUseModifier = attack,
                DodgeStaminaUseModifier = dodge, BlockStaminaUseModifier = block,
                RunStaminaUseModifier = run
            };
        }
    }
}
