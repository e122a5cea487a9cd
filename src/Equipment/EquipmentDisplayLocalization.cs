/*
 * Turns equipment enums and resistance values into player-facing text. Each method maps a value to
 * a localization token and passes it through L. Unlisted weapon subtypes, armor types and damage
 * types share one unknown token. Shields fall back to the round text, and resistances fall back to
 * the normal text.
 */
namespace Brivovel.Equipment;
internal static class EquipmentDisplayLocalization
{
    /// <summary>
    /// Each of the ten listed subtypes has its own token; any other enum value gets the shared
    /// unknown token.
    /// </summary>
    internal static string WeaponSubtype(WeaponUtils.WeaponSubtype subtype) => subtype switch
    {
        WeaponUtils.WeaponSubtype.Evasive => L("$tag_equipment_subtype_evasive_bal"),
        WeaponUtils.WeaponSubtype.Defensive => L("$tag_equipment_subtype_defensive_bal"),
        WeaponUtils.WeaponSubtype.Magical => L("$tag_equipment_subtype_magical_bal"),
        WeaponUtils.WeaponSubtype.Aggressive => L("$tag_equipment_subtype_aggressive_bal"),
        WeaponUtils.WeaponSubtype.Vaulting => L("$tag_equipment_subtype_vaulting_bal"),
        WeaponUtils.WeaponSubtype.Swift => L("$tag_equipment_subtype_swift_bal"),
        WeaponUtils.WeaponSubtype.Discreet => L("$tag_equipment_subtype_discreet_bal"),
        WeaponUtils.WeaponSubtype.Forceful => L("$tag_equipment_subtype_forceful_bal"),
        WeaponUtils.WeaponSubtype.Critical => L("$tag_equipment_subtype_critical_bal"),
        WeaponUtils.WeaponSubtype.Nimble => L("$tag_equipment_subtype_nimble_bal"),
        _ => L("$tag_equipment_unknown_bal")
    };
    internal static string ArmorType(ResistanceUtils.ArmorType type) => type switch
    {
        ResistanceUtils.ArmorType.Light => L("$tag_equipment_armor_light_bal"),
        ResistanceUtils.ArmorType.Medium => L("$tag_equipment_armor_medium_bal"),
        ResistanceUtils.ArmorType.Heavy => L("$tag_equipment_armor_heavy_bal"),
        _ => L("$tag_equipment_unknown_bal")
    };
    /// <summary>
    /// Any archetype other than Buckler or Tower is shown as a round shield, so shields never show
    /// the unknown text.
    /// </summary>
    internal static string ShieldArchetypeText(ShieldArchetype archetype) => archetype switch
    {
        ShieldArchetype.Buckler => L("$tag_equipment_shield_buckler_bal"),
        ShieldArchetype.Tower => L("$tag_equipment_shield_tower_bal"),
        _ => L("$tag_equipment_shield_round_bal")
    };
    internal static string DamageType(HitData.DamageType type) => type switch
    {
        HitData.DamageType.Blunt => L("$tag_damage_blunt_bal"),
        HitData.DamageType.Slash => L("$tag_damage_slash_bal"),
        HitData.DamageType.Pierce => L("$tag_damage_pierce_bal"),
        HitData.DamageType.Chop => L("$tag_damage_chop_bal"),
        HitData.DamageType.Pickaxe => L("$tag_damage_pickaxe_bal"),
        HitData.DamageType.Fire => L("$tag_damage_fire_bal"),
        HitData.DamageType.Frost => L("$tag_damage_frost_bal"),
        HitData.DamageType.Lightning => L("$tag_damage_lightning_bal"),
        HitData.DamageType.Poison => L("$tag_damage_poison_bal"),
        HitData.DamageType.Spirit => L("$tag_damage_spirit_bal"),
        _ => L("$tag_equipment_unknown_bal")
    };
    internal static string ResistanceDescriptor(float value)
    {
        // The float is converted to a damage modifier by ResistanceUtils.FloatToModifier first.
        // The text therefore follows whichever modifier that conversion picks, not the raw number.
        var modifier = ResistanceUtils.FloatToModifier(value);
        switch (modifier)
        {
            case HitData.DamageModifier.VeryWeak: return L("$tag_resistance_veryweak_bal");
            case HitData.DamageModifier.Weak: return L("$tag_resistance_weak_bal");
            case HitData.DamageModifier.SlightlyWeak: return L("$tag_resistance_slightlyweak_bal");
            case HitData.DamageModifier.SlightlyResistant: return L("$tag_resistance_slightlyresistant_bal");
            case HitData.DamageModifier.Resistant: return L("$tag_resistance_resistant_bal");
            case HitData.DamageModifier.VeryResistant: return L("$tag_resistance_veryresistant_bal");
            case HitData.DamageModifier.Immune: return L("$tag_resistance_immune_bal");
            // Normal and every modifier without its own case above fall back to the normal text
            // rather than the unknown token.
            default: return L("$tag_resistance_normal_bal");
        }
    }
    /// <summary>
    /// When the game's Localization instance does not exist yet, the token itself is returned
    /// unchanged, so callers get the raw key instead of a null error.
    /// </summary>
    private static string L(string token) => Localization.instance != null ? Localization.instance.Localize(token) : token;
}
