/*
 * Holds the fixed data for twelve weapon variants and the shared resource and effect constants
 * used by the content service. That service copies a base item's shared data and then writes these
 * values over it. Each SoulblightWeaponDefinition pairs a target prefab name with the base prefab
 * it is built from, plus absolute stat values. The static Weapons list is the only place in this
 * file where definitions are created. The two tag helpers derive the localization keys that become
 * item names and descriptions, so renaming a prefab also changes its keys.
 */
using System.Collections.Generic;
namespace Brivovel.Equipment
{
    /// <summary>
    /// Read-only record of one weapon's stats: each property is set once in the constructor and has
    /// no setter.
    /// </summary>
    internal sealed class SoulblightWeaponDefinition
    {
        public string PrefabName { get; }
        public string BasePrefabName { get; }
        public string DisplayName { get; }
        public DamageProfile Damage { get; }
        public DamageProfile DamagePerLevel { get; }
        public float MaxDurability { get; }
        public float DurabilityPerLevel { get; }
        public float Weight { get; }
        public float MovementModifier { get; }
        public float BlockPower { get; }
        public float BlockPowerPerLevel { get; }
        public float ParryBonus { get; }
        public float BackstabBonus { get; }
        public float AttackForce { get; }
        public int MaxQuality { get; }
        public int ToolTier { get; }
        public float PrimaryStamina { get; }
        public float PrimaryDamageMultiplier { get; }
        public float PrimaryForceMultiplier { get; }
        public float PrimaryStaggerMultiplier { get; }
        public float SecondaryStamina { get; }
        public float SecondaryDamageMultiplier { get; }
        public float SecondaryForceMultiplier { get; }
        public float SecondaryStaggerMultiplier { get; }
        /// <summary>
        /// Draw and reload values stay at their zero defaults for melee entries. The content
        /// service copies them onto the primary attack only when they are above zero, so zero means
        /// the base weapon's value is kept.
        /// </summary>
        public float DrawDurationMin { get; }
        public float DrawStaminaDrain { get; }
        public float ReloadTime { get; }
        public float ReloadStaminaDrain { get; }
        /// <summary>
        /// Never null, because the constructor turns a null argument into an empty string.
        /// </summary>
        public string AttackStatusEffect { get; }
        public float AttackStatusEffectChance { get; }

        /// <summary>
        /// Parameters after primaryStamina have defaults: multipliers 1, stamina and draw/reload 0,
        /// and no effect. Every catalog entry still passes all of them by position. A float
        /// parameter inserted in the middle of the list would therefore shift every later value
        /// without a compile error.
        /// </summary>
        public SoulblightWeaponDefinition(
            string prefabName, string basePrefabName, string displayName,
            DamageProfile damage, DamageProfile damagePerLevel,
            float maxDurability, float durabilityPerLevel, float weight,
            float movementModifier, float blockPower, float blockPowerPerLevel,
            float parryBonus, float backstabBonus, float attackForce,
            int maxQuality, int toolTier,
            float primaryStamina,
            float primaryDamageMultiplier = 1f,
            float primaryForceMultiplier = 1f,
            float primaryStaggerMultiplier = 1f,
            float secondaryStamina = 0f,
            float secondaryDamageMultiplier = 1f,
            float secondaryForceMultiplier = 1f,
            float secondaryStaggerMultiplier = 1f,
            float drawDurationMin = 0f,
            float drawStaminaDrain = 0f,
            float reloadTime = 0f,
            float reloadStaminaDrain = 0f,
            string attackStatusEffect = "",
            float attackStatusEffectChance = 0f)
        {
            PrefabName = prefabName;
            BasePrefabName = basePrefabName;
            DisplayName = displayName;
            Damage = damage;
            DamagePerLevel = damagePerLevel;
            MaxDurability = maxDurability;
            DurabilityPerLevel = durabilityPerLevel;
            Weight = weight;
            MovementModifier = movementModifier;
            BlockPower = blockPower;
            BlockPowerPerLevel = blockPowerPerLevel;
            ParryBonus = parryBonus;
            BackstabBonus = backstabBonus;
            AttackForce = attackForce;
            MaxQuality = maxQuality;
            ToolTier = toolTier;
            PrimaryStamina = primaryStamina;
            PrimaryDamageMultiplier = primaryDamageMultiplier;
            PrimaryForceMultiplier = primaryForceMultiplier;
            PrimaryStaggerMultiplier = primaryStaggerMultiplier;
            SecondaryStamina = secondaryStamina;
            SecondaryDamageMultiplier = secondaryDamageMultiplier;
            SecondaryForceMultiplier = secondaryForceMultiplier;
            SecondaryStaggerMultiplier = secondaryStaggerMultiplier;
            DrawDurationMin = drawDurationMin;
            DrawStaminaDrain = drawStaminaDrain;
            ReloadTime = reloadTime;
            ReloadStaminaDrain = reloadStaminaDrain;
            AttackStatusEffect = attackStatusEffect ?? string.Empty;
            AttackStatusEffectChance = attackStatusEffectChance;
        }
    }

    /// <summary>
    /// Weapons is a fixed array exposed as IReadOnlyList, and its order is the order in which the
    /// service configures the items.
    /// </summary>
    internal static class SoulblightCatalog
    {
        public const string AssetBundleName = "brivoveldnweapons";
        /// <summary>
        /// The resource item's shared data is rebuilt from a shallow copy of the template item's
        /// data, keeping only the resource's own icons, name and description.
        /// </summary>
        public const string ResourcePrefabName = "OrbSoulBlight_bal";
        public const string ResourceTemplatePrefabName = "OrbFrostFire";
        public const string FallenWarriorPrefabName = "FallenWarrior";
        public const string FallenWarriorDropTemplatePrimary = "OrbFrostFire";
        public const string FallenWarriorDropTemplateFallback = "OrbThunderBlood";
        public const string BloodgoldPrefabName = "Gold";
        public const string BloodgoldBattleIdolPrefabName = "Upgrader7Weapon";
        public const string BlackForgePrefabName = "blackforge";
        public const int BlackForgeLevel = 4;
        /// <summary>
        /// Every entry puts these poison and spirit amounts in the last two slots of its base
        /// damage. Its per-level profile puts SoulblightSpiritPerLevel last with a zero before it,
        /// so spirit grows by 5 per level and poison does not grow.
        /// </summary>
        public const float SoulblightPoisonDamage = 15f;
        public const float SoulblightSpiritDamage = 50f;
        public const float SoulblightSpiritPerLevel = 5f;
        /// <summary>
        /// Looked up in ObjectDB by exact, case-sensitive name. If it is not found, weapons get no
        /// attack effect and a chance of 0 instead of 0.25.
        /// </summary>
        public const string SoulblightStatusEffectName = "Immobilized";
        public const float SoulblightStatusEffectChance = 0.25f;

        /// <summary>
        /// Lower-cases with the invariant culture and adds the "$tag_" prefix, so
        /// "AtgeirGold_Soulblight_bal" gives "$tag_atgeirgold_soulblight_bal". A null name throws.
        /// </summary>
        public static string GetLocalizationNameTag(string prefabName)
        {
            return "$tag_" + prefabName.ToLowerInvariant();
        }

        /// <summary>
        /// Appends "_description" to the name tag, so the example above becomes
        /// "$tag_atgeirgold_soulblight_bal_description".
        /// </summary>
        public static string GetLocalizationDescriptionTag(string prefabName)
        {
            return GetLocalizationNameTag(prefabName) + "_description";
        }

        /// <summary>
        /// Arguments follow constructor order. Traced for the Atgeir: durability 400 plus 50 per
        /// level, weight 2.5, movement -0.05, block power 88 with 0 per level, parry bonus 2,
        /// backstab 3, attack force 30, max quality 4, tool tier 6. Next comes primary stamina 20
        /// with multipliers 1/1/1, then secondary stamina 40 with damage 1, force 5 and stagger 6,
        /// then four zeros for draw and reload. The Bow sets draw minimum 2.5 and draw drain 14.
        /// The Crossbow sets reload time 3.5 and reload drain 1 instead, and has durability 300.
        /// </summary>
        public static readonly IReadOnlyList<SoulblightWeaponDefinition> Weapons = new SoulblightWeaponDefinition[]
        {
            new SoulblightWeaponDefinition("AtgeirGold_Soulblight_bal", "AtgeirGold", "Soulblight Atgeir", new DamageProfile(0,0,177,0,0,0,0,0,SoulblightPoisonDamage,SoulblightSpiritDamage), new DamageProfile(0,0,10,0,0,0,0,0,0,SoulblightSpiritPerLevel), 400, 50, 2.5f, -0.05f, 88, 0, 2, 3, 30, 4, 6, 20, 1,1,1, 40, 1,5,6, 0,0,0,0, SoulblightStatusEffectName, SoulblightStatusEffectChance),
            new SoulblightWeaponDefinition("AxeGold_Soulblight_bal", "AxeGold", "Soulblight Axe", new DamageProfile(0,171,0,90,0,0,0,0,SoulblightPoisonDamage,SoulblightSpiritDamage), new DamageProfile(0,10,0,3,0,0,0,0,0,SoulblightSpiritPerLevel), 400, 50, 2.0f, -0.05f, 66, 0, 2, 3, 60, 4, 6, 16, 1,1,1, 28, 1.5f,1.5f,1, 0,0,0,0, SoulblightStatusEffectName, SoulblightStatusEffectChance),
            new SoulblightWeaponDefinition("BattleaxeGold_Soulblight_bal", "BattleaxeGold", "Soulblight Greataxe", new DamageProfile(0,183,0,40,0,0,0,0,SoulblightPoisonDamage,SoulblightSpiritDamage), new DamageProfile(0,10,0,2.5f,0,0,0,0,0,SoulblightSpiritPerLevel), 400, 50, 2.5f, -0.20f, 76, 0, 2, 3, 70, 4, 6, 22, 1,1,1.5f, 11, 0.5f,2,4, 0,0,0,0, SoulblightStatusEffectName, SoulblightStatusEffectChance),
            new SoulblightWeaponDefinition("BowGold_Soulblight_bal", "BowGold", "Soulblight Bow", new DamageProfile(0,0,95,0,0,0,0,0,SoulblightPoisonDamage,SoulblightSpiritDamage), new DamageProfile(0,0,8,0,0,0,0,0,0,SoulblightSpiritPerLevel), 400, 50, 1.5f, -0.05f, 3, 0, 1.5f, 3, 25, 4, 6, 0, 1,1,1, 0, 1,1,1, 2.5f,14,0,0, SoulblightStatusEffectName, SoulblightStatusEffectChance),
            new SoulblightWeaponDefinition("CrossbowGold_Soulblight_bal", "CrossbowGold", "Soulblight Crossbow", new DamageProfile(0,0,259,180,0,0,0,0,SoulblightPoisonDamage,SoulblightSpiritDamage), new DamageProfile(0,0,8,5,0,0,0,0,0,SoulblightSpiritPerLevel), 300, 50, 1.5f, -0.05f, 3, 0, 1.5f, 3, 210, 4, 6, 0, 1,1,1, 0, 1,1,1, 0,0,3.5f,1, SoulblightStatusEffectName, SoulblightStatusEffectChance),
            new SoulblightWeaponDefinition("FistGold_Soulblight_bal", "FistGold", "Soulblight Knucklechains", new DamageProfile(109,0,0,0,0,0,0,0,SoulblightPoisonDamage,SoulblightSpiritDamage), new DamageProfile(8,0,0,0,0,0,0,0,0,SoulblightSpiritPerLevel), 400, 50, 2.0f, 0, 5, 0, 6, 6, 20, 4, 6, 14, 1,1,1, 20, 1,4,6, 0,0,0,0, SoulblightStatusEffectName, SoulblightStatusEffectChance),
            new SoulblightWeaponDefinition("KnifeGold_Soulblight_bal", "KnifeGold", "Soulblight Dagger", new DamageProfile(0,70,70,0,0,0,0,0,SoulblightPoisonDamage,SoulblightSpiritDamage), new DamageProfile(0,5,5,0,0,0,0,0,0,SoulblightSpiritPerLevel), 400, 50, 0.3f, 0, 2, 0, 4, 6, 10, 4, 6, 14, 1,1,1, 42, 3,4,1, 0,0,0,0, SoulblightStatusEffectName, SoulblightStatusEffectChance),
            new SoulblightWeaponDefinition("MaceGold_Soulblight_bal", "MaceGold", "Soulblight Mace", new DamageProfile(165,0,0,0,0,0,0,0,SoulblightPoisonDamage,SoulblightSpiritDamage), new DamageProfile(10,0,0,0,0,0,0,0,0,SoulblightSpiritPerLevel), 400, 50, 2.0f, -0.05f, 66, 0, 2, 3, 90, 4, 6, 16, 1,1,1, 28, 2.5f,2,2, 0,0,0,0, SoulblightStatusEffectName, SoulblightStatusEffectChance),
            new SoulblightWeaponDefinition("SledgeGold_Soulblight_bal", "SledgeGold", "Soulblight Sledge", new DamageProfile(220,0,0,0,0,0,0,0,SoulblightPoisonDamage,SoulblightSpiritDamage), new DamageProfile(10,0,0,0,0,0,0,0,0,SoulblightSpiritPerLevel), 400, 50, 4.0f, -0.20f, 52, 0, 2, 2, 210, 4, 6, 28, 1,1,2, 0, 1,1,1, 0,0,0,0, SoulblightStatusEffectName, SoulblightStatusEffectChance),
            new SoulblightWeaponDefinition("SpearGold_Soulblight_bal", "SpearGold", "Soulblight Spear", new DamageProfile(0,0,165,0,0,0,0,0,SoulblightPoisonDamage,SoulblightSpiritDamage), new DamageProfile(0,0,10,0,0,0,0,0,0,SoulblightSpiritPerLevel), 400, 50, 1.5f, -0.05f, 66, 0, 2, 3, 20, 4, 6, 16, 1,1,1, 18, 1.5f,1.5f,1, 0,0,0,0, SoulblightStatusEffectName, SoulblightStatusEffectChance),
            new SoulblightWeaponDefinition("SwordGold_Soulblight_bal", "SwordGold", "Soulblight Sword", new DamageProfile(0,165,0,0,0,0,0,0,SoulblightPoisonDamage,SoulblightSpiritDamage), new DamageProfile(0,10,0,0,0,0,0,0,0,SoulblightSpiritPerLevel), 400, 50, 0.8f, -0.05f, 66, 0, 2, 3, 40, 4, 6, 16, 1,1,1, 28, 3,1,1, 0,0,0,0, SoulblightStatusEffectName, SoulblightStatusEffectChance),
            new SoulblightWeaponDefinition("THSwordGold_Soulblight_bal", "THSwordGold", "Soulblight Greatsword", new DamageProfile(0,205,0,0,0,0,0,0,SoulblightPoisonDamage,SoulblightSpiritDamage), new DamageProfile(0,10,0,0,0,0,0,0,0,SoulblightSpiritPerLevel), 400, 50, 4.0f, -0.05f, 76, 0, 2, 3, 55, 4, 6, 20, 1,1,1, 40, 3,1,1, 0,0,0,0, SoulblightStatusEffectName, SoulblightStatusEffectChance),
        };
    }
}
