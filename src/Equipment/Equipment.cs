/*
 * Defines the belt catalogue: each belt's tier, armor class, carry bonus and unique stat effects,
 * plus the class-driven formulas for armor, durability, weight and movement.
 * BeltDefinitionRegistry holds the fixed table of normal belts and a separate special
 * BeltStrength, and resolves items or prefab ids to definitions. It also maps belt classes onto
 * ResistanceUtils armor types. BuildCombinedEffect merges a belt's unique profile with its class
 * bonus, and ApplyResistanceMappings pushes the class of each normal belt into ResistanceUtils.
 */
using System;
using System.Collections.Generic;

namespace Brivovel.Equipment
{
    // Armor class of a belt; Special is BeltStrength, which has no class.
    internal enum BeltArmorClass
    {
        Light, Medium, Heavy, Special
    }

    // Stat contributions a belt can grant (additive across profiles).
    internal sealed class BeltEffectProfile
    {
        internal float EitrRegen;
        internal float StaminaRegen;
        internal float HealthRegen;
        internal float Speed;
        internal float DodgeStamina;
        internal float BlockStamina;
        internal float AttackStamina;
        internal float RunStamina;
        internal float JumpStamina;
        internal float SwimStamina;
        internal float SneakStamina;

        /// <summary>
        /// All fields are floats, so the memberwise copy is fully independent and changing the
        /// clone leaves the source profile untouched.
        /// </summary>
        internal BeltEffectProfile Clone() => (BeltEffectProfile)MemberwiseClone();

        /// <summary>
        /// Field-by-field sum; a null profile adds nothing.
        /// </summary>
        internal void Add(BeltEffectProfile other)
        {
            if (other is null) return;
            EitrRegen += other.EitrRegen;
            StaminaRegen += other.StaminaRegen;
            HealthRegen += other.HealthRegen;
            Speed += other.Speed;
            DodgeStamina += other.DodgeStamina;
            BlockStamina += other.BlockStamina;
            AttackStamina += other.AttackStamina;
            RunStamina += other.RunStamina;
            JumpStamina += other.JumpStamina;
            SwimStamina += other.SwimStamina;
            SneakStamina += other.SneakStamina;
        }
    }

    // One belt definition. Normal belts carry (tier, class, unique); BeltStrength is special.
    internal sealed class BeltDefinition
    {
        internal readonly string PrefabId;
        internal readonly int Tier;                 // 0..7 for normal belts, 2 for BeltStrength
        internal readonly BeltArmorClass ArmorClass;
        internal readonly int CarryBonus;
        internal readonly BeltEffectProfile UniqueEffect;

        internal BeltDefinition(string prefabId, int tier, BeltArmorClass armorClass, int carryBonus, BeltEffectProfile uniqueEffect)
        {
            PrefabId = prefabId; Tier = tier; ArmorClass = armorClass;
            // A null unique effect becomes an all-zero profile, so BuildCombinedEffect can clone
            // it without a null check.
            CarryBonus = carryBonus; UniqueEffect = uniqueEffect ?? new BeltEffectProfile();
        }

        internal bool IsSpecial { get { return ArmorClass == BeltArmorClass.Special; } }

        // Class bonus: 2% + 0.5% per tier to the class resource.
        internal float ClassBonusFraction { get { return IsSpecial ? 0f : 0.02f + 0.005f * Tier; } }

        /// <summary>
        /// Starts from a clone of the unique effect so the stored definition is never changed, then
        /// adds the class bonus to one field. Example: BeltSilver_bal (tier 3, Medium, healthRegen
        /// 0.04) has a bonus of 0.02 + 0.015 = 0.035 and yields HealthRegen 0.04 and DodgeStamina
        /// -0.035. Special adds nothing because no case matches.
        /// </summary>
        internal BeltEffectProfile BuildCombinedEffect()
        {
            BeltEffectProfile total = UniqueEffect.Clone();
            float bonus = ClassBonusFraction;
            switch (ArmorClass)
            {
                case BeltArmorClass.Light: total.EitrRegen += bonus; break;
                // Stamina-use fields are reduced because lower values mean less stamina spent,
                // while eitr regen is raised.
                case BeltArmorClass.Medium: total.DodgeStamina -= bonus; break;
                case BeltArmorClass.Heavy: total.BlockStamina -= bonus; break;
            }
            return total;
        }

        // Armor at quality 1: class base (Light=1, Medium=2, Heavy=3) + tier; BeltStrength fixed 2.
        // Per quality: Heavy +2, all others +1.
        internal float ArmorQ1 { get { return IsSpecial ? 2f : ArmorClass == BeltArmorClass.Light ? 1f + Tier : ArmorClass == BeltArmorClass.Medium ? 2f + Tier : ArmorClass == BeltArmorClass.Heavy ? 3f + Tier : 0f; } }
        /// <summary>
        /// Example: a tier-2 Heavy belt has 3 + 2 = 5 armor at quality 1 and gains 2 per quality
        /// after that; a tier-2 Light belt has 3 and gains 1.
        /// </summary>
        internal float ArmorPerQuality { get { return IsSpecial ? 1f : ArmorClass == BeltArmorClass.Heavy ? 2f : 1f; } }

        // Durability (Q1):
        //   Light  line:  600 + 100*tier  (T0=600, T1=700, ..., T7=1300)
        //   Medium line:  800 + 125*tier  (T0=800, T1=925, ..., T7=1675)
        //   Heavy  line: 1000 + 150*tier  (T0=1000, T1=1150, ..., T7=2050)
        internal float DurabilityQ1
        {
            get
            {
                // BeltStrength durability does not depend on its tier of 2.
                if (IsSpecial) return 900f;                    // BeltStrength fixed
                switch (ArmorClass)
                {
                    case BeltArmorClass.Light:  return 600f + 100f * Tier;   // 600-1300
                    case BeltArmorClass.Medium: return 800f + 125f * Tier;   // 800-1675
                    case BeltArmorClass.Heavy:  return 1000f + 150f * Tier;  // 1000-2050
                }
                return 0f;
            }
        }
        /// <summary>
        /// Per-quality durability equals each line's per-tier step (a tier-4 Medium belt has 1300
        /// at quality 1 and gains 125 per quality); BeltStrength uses 100.
        /// </summary>
        internal float DurabilityPerQuality { get { return IsSpecial ? 100f : ArmorClass == BeltArmorClass.Light ? 100f : ArmorClass == BeltArmorClass.Medium ? 125f : ArmorClass == BeltArmorClass.Heavy ? 150f : 0f; } }

        // One weight per class, applied uniformly to every tier.
        // Light class = 1.0, Medium = 2.0, Heavy = 3.0.
        internal float Weight { get { return IsSpecial ? 2f : ArmorClass == BeltArmorClass.Light ? 1f : ArmorClass == BeltArmorClass.Medium ? 2f : ArmorClass == BeltArmorClass.Heavy ? 3f : 0f; } }

        // Movement: Light=+1%, Medium=0, Heavy=-1% — class-driven, independent of tier.
        internal float MovementModifier { get { return IsSpecial ? -0.01f : ArmorClass == BeltArmorClass.Light ? 0.01f : ArmorClass == BeltArmorClass.Medium ? 0f : ArmorClass == BeltArmorClass.Heavy ? -0.01f : 0f; } }
    }

    // ---------------------------------------------------------
    // Registry: the canonical belts
    // ---------------------------------------------------------
    internal static class BeltDefinitionRegistry
    {
        /// <summary>
        /// Builds a profile with named optional arguments so each table row sets only the stats it
        /// changes.
        /// </summary>
        private static BeltEffectProfile Fx(float eitr = 0f, float staminaRegen = 0f, float healthRegen = 0f, float speed = 0f,
            float dodge = 0f, float block = 0f, float attack = 0f, float run = 0f, float jump = 0f, float swim = 0f, float sneak = 0f)
        {
            return new BeltEffectProfile { EitrRegen = eitr, StaminaRegen = staminaRegen, HealthRegen = healthRegen, Speed = speed,
                DodgeStamina = dodge, BlockStamina = block, AttackStamina = attack, RunStamina = run, JumpStamina = jump,
                SwimStamina = swim, SneakStamina = sneak };
        }

        /// <summary>
        /// BeltStrength is kept out of Canonical, so it never appears in ById or AllNormal and is
        /// reached only through the explicit check in TryGet.
        /// </summary>
        internal static readonly BeltDefinition BeltStrength = new BeltDefinition("BeltStrength", 2, BeltArmorClass.Special, 150, Fx());

        private static readonly BeltDefinition[] Canonical = new BeltDefinition[]
        {
            // prefabId             tier armorclass                  carry
            new BeltDefinition("BeltLeather_bal",        0, BeltArmorClass.Light,  50,  Fx(swim: -0.05f)),
            new BeltDefinition("BeltDeerHide_bal",       0, BeltArmorClass.Medium, 50,  Fx(run: -0.05f)),
            new BeltDefinition("BeltBoneReinforced_bal", 0, BeltArmorClass.Heavy,  50,  Fx(jump: -0.04f)),
            new BeltDefinition("BeltTroll_bal",          1, BeltArmorClass.Light,  100, Fx(sneak: -0.10f)),
            new BeltDefinition("BeltBronze_bal",         1, BeltArmorClass.Medium, 100, Fx(attack: -0.04f)),
            new BeltDefinition("BeltHeavyBronze_bal",    1, BeltArmorClass.Heavy,  100, Fx(block: -0.04f)),
            new BeltDefinition("BeltLightIron_bal",      2, BeltArmorClass.Light,  150, Fx(run: -0.05f)),
            new BeltDefinition("BeltIron_bal",           2, BeltArmorClass.Medium, 150, Fx(attack: -0.05f)),
            new BeltDefinition("BeltHeavyIron_bal",      2, BeltArmorClass.Heavy,  150, Fx(block: -0.05f)),
            new BeltDefinition("BeltLeatherWolf_bal",    3, BeltArmorClass.Light,  175, Fx(staminaRegen: 0.04f)),
            new BeltDefinition("BeltSilver_bal",         3, BeltArmorClass.Medium, 175, Fx(healthRegen: 0.04f)),
            new BeltDefinition("BeltForester_bal",       3, BeltArmorClass.Medium, 175, Fx(sneak: -0.12f)),
            new BeltDefinition("BeltMountaineer_bal",    3, BeltArmorClass.Heavy,  175, Fx(jump: -0.10f)),
            new BeltDefinition("BeltSailor_bal",         4, BeltArmorClass.Light,  200, Fx(swim: -0.15f)),
            new BeltDefinition("BeltBlackmetal_bal",     4, BeltArmorClass.Medium, 200, Fx(attack: -0.06f)),
            new BeltDefinition("BeltLeatherLox_bal",     4, BeltArmorClass.Heavy,  200, Fx(healthRegen: 0.05f)),
            new BeltDefinition("BeltAssasin_bal",        5, BeltArmorClass.Light,  225, Fx(sneak: -0.15f)),
            new BeltDefinition("BeltVidar_bal",          5, BeltArmorClass.Medium, 225, Fx(attack: -0.05f, run: -0.05f)),
            new BeltDefinition("BeltThorium_bal",        5, BeltArmorClass.Heavy,  225, Fx(eitr: 0.05f)),
            new BeltDefinition("BeltAshen_bal",          6, BeltArmorClass.Light,  250, Fx(dodge: -0.08f)),
            new BeltDefinition("BeltFlametal_bal",       6, BeltArmorClass.Medium, 250, Fx(attack: -0.07f)),
            new BeltDefinition("BeltVanadium_bal",       6, BeltArmorClass.Heavy,  250, Fx(block: -0.07f)),
            new BeltDefinition("BeltNorn_bal",           7, BeltArmorClass.Light,  275, Fx(speed: 0.05f)),
            new BeltDefinition("BeltBloodgold_bal",      7, BeltArmorClass.Medium, 275, Fx(staminaRegen: 0.05f)),
            new BeltDefinition("BeltJotun_bal",          7, BeltArmorClass.Heavy,  275, Fx(healthRegen: 0.07f)),
        };

        /// <summary>
        /// Static field initializers run in declaration order, so Canonical must stay above this
        /// line; otherwise BuildMap would read a null array.
        /// </summary>
        private static readonly Dictionary<string, BeltDefinition> ById = BuildMap();

        private static Dictionary<string, BeltDefinition> BuildMap()
        {
            var map = new Dictionary<string, BeltDefinition>(StringComparer.Ordinal);
            // Keys are ordinal and case-sensitive; a repeated prefab id would keep the last row.
            for (int i = 0; i < Canonical.Length; i++) map[Canonical[i].PrefabId] = Canonical[i];
            return map;
        }

        internal static IEnumerable<BeltDefinition> AllNormal { get { return Canonical; } }

        internal static bool TryGet(string prefabId, out BeltDefinition definition)
        {
            // BeltStrength is matched before the map lookup, because the map does not contain it.
            if (string.Equals(prefabId, BeltStrength.PrefabId, StringComparison.Ordinal)) { definition = BeltStrength; return true; }
            // A null id is replaced by an empty string because Dictionary lookups throw on null
            // keys; the empty key simply misses.
            return ById.TryGetValue(prefabId ?? string.Empty, out definition);
        }

        internal static bool TryGet(ItemDrop.ItemData item, out BeltDefinition definition)
        {
            definition = null;
            string prefabId;
            // Items whose prefab id cannot be found return false with definition left null.
            if (!EquipmentRuntime.TryGetPrefabId(item, out prefabId)) return false;
            return TryGet(prefabId, out definition);
        }

        internal static bool IsBelt(string prefabId) { BeltDefinition d; return TryGet(prefabId, out d); }
        /// <summary>
        /// Unlike IsBelt, this returns false for BeltStrength and for null or empty ids.
        /// </summary>
        internal static bool IsNormalBelt(string prefabId) { return !string.IsNullOrEmpty(prefabId) && ById.ContainsKey(prefabId); }

        internal static bool IsFunctional(ItemDrop.ItemData item)
        {
            // An item counts as working when it does not use durability or has durability above
            // zero.
            return item != null && item.m_shared != null && (!item.m_shared.m_useDurability || item.m_durability > 0f);
        }

        internal static ResistanceUtils.ArmorType ToArmorType(BeltArmorClass armorClass)
        {
            switch (armorClass)
            {
                case BeltArmorClass.Light: return ResistanceUtils.ArmorType.Light;
                case BeltArmorClass.Medium: return ResistanceUtils.ArmorType.Medium;
                case BeltArmorClass.Heavy: return ResistanceUtils.ArmorType.Heavy;
                // Special, and any other value, maps to Unknown, which ArmorHarmonyService treats
                // as no discipline.
                default: return ResistanceUtils.ArmorType.Unknown;
            }
        }

        // Registers each normal belt's class in ResistanceUtils; BeltStrength stays unclassified.
        internal static void ApplyResistanceMappings()
        {
            for (int i = 0; i < Canonical.Length; i++)
                ResistanceUtils.RegisterArmorType(Canonical[i].PrefabId, ToArmorType(Canonical[i].ArmorClass));
            ResistanceUtils.RemoveArmorType(BeltStrength.PrefabId);
        }
    }
}
