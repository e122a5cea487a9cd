/*
 * Declares three more name lists in the same shape as the other asset lists, each an internal
 * static class whose single member is a static readonly string array named Names. LocationList and
 * MinimapIconList have empty initializers and so hold arrays of length 0, while OtherList holds
 * projectile, effect, sound, log and spawn names. Nothing here reads the arrays or links them, so
 * each can be read on its own.
 */
namespace Brivovel.Core.Assets
{
    internal static class LocationList
    {
        /// <summary>
        /// Names is a real array of length 0, not null, so a foreach over it runs zero times,
        /// Names.Length == 0 is the emptiness test, and reading Names[0] throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static readonly string[] Names =
        {
        };
    }

    /// <summary>
    /// Shares the empty shape of LocationList; being static it cannot be instantiated.
    /// </summary>
    internal static class MinimapIconList
    {
        /// <summary>
        /// The blank line inside the braces adds no element, so this array is also empty, and
        /// Array.IndexOf on it returns -1 for any name, null included.
        /// </summary>
        internal static readonly string[] Names =
        {
            
        };
    }

    /// <summary>
    /// Names mixes prefixes and casings: vfx_, projectile_, sfx_ and fx_ appear beside bare names
    /// such as Acai_log_bal and acidvial_explosion_bal, and vfx_Firstaidkit_bal spells its word
    /// differently from FirstAidKit_bal in ConsumableList, so an ordinal search built from that
    /// spelling misses it. The run from Acai_log_bal onward is mostly alphabetical, but the staff
    /// and scepter effects come before it and SwampTree1_logLive_bal and both CedarTree entries
    /// follow it, so no lookup may rely on order.
    /// </summary>
    internal static class OtherList
    {
        /// <summary>
        /// Not every name here ends in "_bal". The three norlazo/NORLAZO spawn names at the top do not, so
        /// no code may assume that suffix for this list. Many effect names reuse a staff or scepter
        /// word from WeaponList, for example projectile_Stormbranch_bal and ScepterStormbranch_bal,
        /// so renaming one leaves the other unchanged.
        /// </summary>
        internal static readonly string[] Names =
        {
            "norlazo_staff_skeleton_swamp_spawn",
            "NORLAZO_Skelett_Swamp",
            "norlazo_staff_charredraiser_spawn",
            "projectile_Stormbranch_bal",
            "projectile_Emberroot_bal",
            "vfx_BarkwardHeal_bal",
            "projectile_DruidVine_bal",
            "projectile_Mirefrost_bal",
            "vfx_ThunderrootTelegraph_bal",
            "vfx_ThunderrootStrike_bal",
            "vfx_SkullfaceSpray_bal",
            "projectile_CrystalRime_bal",
            "projectile_Pyreglass_bal",
            "vfx_MoonwellHeal_bal",
            "vfx_DragonBreath_bal",
            "vfx_Cinderbreath_bal",
            "projectile_Chainstorm_bal",
            "projectile_Pitchbind_bal",
            "projectile_Totemward_bal",
            "vfx_TotemwardBarrier_bal",
            "projectile_VileSkull_bal",
            "projectile_DvergerFire_bal",
            "projectile_VenomOrb_bal",
            "vfx_VenomOrbZone_bal",
            "vfx_LanternZone_bal",
            "projectile_CharredSoul_bal",
            "vfx_CharredSoulVortex_bal",
            "vfx_CharredRaiserCast_bal",
            "projectile_StaffGold_bal",
            "vfx_BloodLightningChain_bal",
            "vfx_StaffGold_FrostFire_wave_bal",
            "vfx_FrostFireTrail_bal",
            "projectile_StaffGold_Soulblight_bal",
            "vfx_SoulblightRift_bal",
            "Acai_log_bal",
            "Acai_log_half_bal",
            "acidvial_explosion_bal",
            "acidvial_projectile_bal",
            "ashclad_fireball_projectile_bal",
            "bigyggashoot_log_bal",
            "bigyggashoot_log_half_bal",
            "bigyggashoot_log_quarter_bal",
            "bow_projectile_blizzard_bal",
            "bow_projectile_chitin_bal",
            "bow_projectile_flametal_bal",
            "Cypress_log_bal",
            "DeadTreeLog1_bal",
            "DeadTreeLogHalf1_bal",
            "ElderMushroomCapGreen_bal",
            "ElderMushroomCapPurple_bal",
            "ElderMushroomCapYellow_bal",
            "ElderMushroomCap_bal",
            "ElderMushroomLog_bal",
            "ElderTreeLogHalf_bal",
            "ElderTreeLog_bal",
            "elementalbrew_projectile_bal",
            "firevial_projectile_bal",
            "frost_ball_projectile_bal",
            "fx_eikthyr_forwardshockwave_himl_bal",
            "fx_eikthyr_forwardshockwave_UP_bal",
            "IcedTree_log_bal",
            "jotunbane_spit_projectile_bal",
            "Maple_log_bal",
            "Oak2_log_bal",
            "Oak2_log_half_bal",
            "poison_projectile_bal",
            "Poplar_log_bal",
            "projectile_anguish_bal",
            "projectile_darksteelAxe_bal",
            "projectile_frosteelSpear_bal",
            "projectile_gaebolg_bal",
            "projectile_groundWave_bal",
            "projectile_ringblade_bal",
            "projectile_shield_cap_bal",
            "projectile_silverSpear_bal",
            "radiation1_bal",
            "radiation2_bal",
            "rocketProjectile_bal",
            "rocket_fireball_aoe_bal",
            "sfx_firestep_bal",
            "sfx_Potion_resist_bal",
            "sfx_Potion_strong_resist_bal",
            "spiritbolt_projectile_bal",
            "staff_chared_spawn_bal",
            "staff_tentacle_spawn_bal",
            "staff_ulv_spawn_bal",
            "stalagmite_ash_destruction_bal",
            "templar_aoe_shield_bal",
            "vfx_bar_aurametal_stack_destroyed_bal",
            "vfx_bar_brass_stack_destroyed_bal",
            "vfx_bar_cobalt_stack_destroyed_bal",
            "vfx_bar_cupronickel_stack_destroyed_bal",
            "vfx_bar_darksteel_stack_destroyed_bal",
            "vfx_bar_eldmetal_stack_destroyed_bal",
            "vfx_bar_erythium_stack_destroyed_bal",
            "vfx_bar_frosteel_stack_destroyed_bal",
            "vfx_bar_lead_stack_destroyed_bal",
            "vfx_bar_nickel_stack_destroyed_bal",
            "vfx_bar_thorium_stack_destroyed_bal",
            "vfx_bar_vanadium_stack_destroyed_bal",
            "vfx_bar_zin_stack_destroyed_bal",
            "vfx_basalt_destroyed_bal",
            "vfx_basalt_hit_bal",
            "vfx_Bleeding_bal",
            "vfx_Chilled_bal",
            "vfx_coin_silver_pile_destroyed_bal",
            "vfx_coin_silver_stack_destroyed_bal",
            "vfx_CrystalSpike_bal",
            "vfx_dragonhead_destruction_bal",
            "vfx_Enfeebled_bal",
            "vfx_fireball_explosion_bal",
            "vfx_firestap_bal",
            "vfx_Firstaidkit_bal",
            "vfx_Fractured_bal",
            "vfx_FreezingWater_bal",
            "vfx_frostbolt_explosion_bal",
            "vfx_FrozenSpikeAoe_bal",
            "vfx_FrozenSpike_bal",
            "vfx_jotunbaneHit_bal",
            "vfx_Lacerated_bal",
            "vfx_mammothhead_destruction_bal",
            "vfx_mammothribs_destruction_bal",
            "vfx_MeteoriteDestroyed_bal",
            "vfx_MeteoriteDestroyed_large_bal",
            "vfx_poisonburst_bal",
            "vfx_Punctured_bal",
            "vfx_rainbowSpin_bal",
            "vfx_Scorched_bal",
            "vfx_scytheSpike2Aoe_bal",
            "vfx_scytheSpikeAoe_bal",
            "vfx_scytheSpike_bal",
            "vfx_scythExplosion_bal",
            "vfx_scythe_ground_bal",
            "vfx_shadow_explosion_bal",
            "vfx_Sick_bal",
            "vfx_Soulsapped_bal",
            "vfx_spiritbolt_explosion_bal",
            "vfx_Staticcharge_bal",
            "vfx_taunted_bal",
            "vfx_wood_ember_stack_destroyed_bal",
            "waterbucket_projectile_bal",
            "waterSplashAoe_bal",
            "Wet_log_bal",
            "Wet_log_half_bal",
            "Willow_log_bal",
            "wintervial_projectile_bal",
            "YewTreeLog_bal",
            "yggashoot_logDry_bal",
            "yggashoot_log_halfDry_bal",
            "SwampTree1_logLive_bal",
            "CedarTree_log_bal",
            "CedarTree_log_half_bal"
        };
    }
}
