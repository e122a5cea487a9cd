/*
 * Creates status effect templates in code, names them with the string constants below, and
 * attaches icons, start visuals and configured durations to them. BindExplicitIcons fills the
 * static sprite fields first, and the Create methods copy those fields into each new effect, so an
 * effect keeps whatever sprite a field held when it was built. BuildGeneratedStatusEffects clears
 * the caller's list and refills it with new instances. It then gives the placeholder icon to any
 * entry that still has none, and rewrites durations across the registry lists and the live
 * ObjectDB. InitVisuals and BindCombatComboIcons run separately, once a ZNetScene or ObjectDB
 * exists, and find the effects they change by name. The name comparisons in this class are exact,
 * so a constant must match its effect's name character for character.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Assets;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Status
{
    public static class StatusEffectFactory
    {
        /// <summary>
        /// These strings become each created effect's object name. The sleep duration pass, the
        /// combo icon rebinding and the visual map in InitVisuals find effects by comparing against
        /// them, so changing one detaches its effect from those steps.
        /// </summary>
        public const string SE_SCORCHED = "SE_Scorched_bal";
        public const string SE_CHILLED = "SE_Chilled_bal";
        public const string SE_ENFEEBLED = "SE_Enfeebled_bal";
        public const string SE_STATIC_CHARGE = "SE_StaticCharge_bal";
        public const string SE_SOUL_SAPPED = "SE_SoulSapped_bal";
        public const string SE_FRACTURED = "SE_Fractured_bal";
        public const string SE_LACERATED = "SE_Lacerated_bal";
        public const string SE_PUNCTURED = "SE_Punctured_bal";
        public const string SE_FIRST_AID_KIT = "SE_FirstAidKit_T1_bal";
        public const string SE_FIRST_AID_KIT2 = "SE_FirstAidKit_T2_bal";
        public const string SE_FIRST_AID_KIT3 = "SE_FirstAidKit_T3_bal";
        public const string SE_REPAIR_KIT = "SE_RepairKit_T1_bal";
        public const string SE_REPAIR_KIT2 = "SE_RepairKit_T2_bal";
        public const string SE_REPAIR_KIT3 = "SE_RepairKit_T3_bal";
        /// <summary>
        /// Unlike most names here, this one has no SE_ prefix or _bal suffix. BindExplicitIcons
        /// also uses it as the icon lookup key, so renaming it changes both the effect name and the
        /// sprite that is fetched.
        /// </summary>
        public const string SE_WATERPROOF = "Waterproof";
        public const string SE_TAUNT_ATTACK = "TauntAttack";
        public const string SE_NOT_TIRED = "SE_NotTired_bal";
        public const string SE_TIRED = "SE_Tired_bal";
        public const string SE_FREEZING_WATER = "SE_FreezingWater_bal";
        public const string SE_BLEEDING = "SE_Bleeding_bal";
        public const string SE_SICK = "SE_Sick_bal";
        public const string SE_MIST_SICKNESS = "SE_MistSickness";
        public const string SE_PLAINS_HEAT = "SE_PlainsHeat";
        public const string SE_SIT_HEAL = "SE_SitHeal_bal";
        public const string SE_TOTEMWARD = "SE_Totemward_bal";
        public const string SE_LANTERN_EITR = "SE_LanternEitr_bal";
        public const string SE_PATH_TRAVEL = "SE_PathTravel_bal";
        public const string SE_COMBO_FLOW_1 = "SE_ComboFlow1_bal";
        public const string SE_COMBO_FLOW_2 = "SE_ComboFlow2_bal";
        public const string SE_COMBO_FLOW_3 = "SE_ComboFlow3_bal";
        public const string SE_COMBO_FLOW_4 = "SE_ComboFlow4_bal";
        public const string SE_ASHLANDS_EXPOSURE = "SE_AshlandsExposure_bal";
        public const string SE_DEEPNORTH_EXPOSURE = "SE_DeepNorthExposure_bal";
        public const string SE_REACTIVE_KILL_SOURCE = "SE_ReactiveKillMomentumSource_bal";
        public const string SE_REACTIVE_BLOCK_SOURCE = "SE_ReactiveBlockRenewalSource_bal";
        public const string SE_REACTIVE_KILL_MOMENTUM = "SE_ReactiveKillMomentum_bal";

        /// <summary>
        /// These are effect prefab names passed to InitVisuals, one per mapped effect name.
        /// VFX_REPAIR is the only sfx_ name, and all three repair kit tiers share it, just as the
        /// three first aid tiers share VFX_FIRST_AID.
        /// </summary>
        public const string VFX_SCORCHED = "vfx_Scorched_bal";
        public const string VFX_CHILLED = "vfx_Chilled_bal";
        public const string VFX_ENFEEBLED = "vfx_Enfeebled_bal";
        public const string VFX_STATIC_CHARGE = "vfx_Staticcharge_bal";
        public const string VFX_SOUL_SAPPED = "vfx_Soulsapped_bal";
        public const string VFX_FRACTURED = "vfx_Fractured_bal";
        public const string VFX_LACERATED = "vfx_Lacerated_bal";
        public const string VFX_PUNCTURED = "vfx_Punctured_bal";
        public const string VFX_FIRST_AID = "vfx_Firstaidkit_bal";
        public const string VFX_WATERPROOF = "vfx_Waterproof_bal";
        public const string VFX_TAUNT = "vfx_Taunted_bal";
        public const string VFX_FREEZING_WATER = "vfx_FreezingWater_bal";
        public const string VFX_BLEEDING = "vfx_Bleeding_bal";
        public const string VFX_SICK = "vfx_Sick_bal";
        public const string VFX_REPAIR = "sfx_gui_repairitem_forge";
        
        
        /// <summary>
        /// BindExplicitIcons fills this sprite cache and the Create methods read it. Each field
        /// stays null until that call, and stays null if its lookup returns nothing.
        /// </summary>
        public static Sprite ScorchedIcon;
        public static Sprite ChilledIcon;
        public static Sprite EnfeebledIcon;
        public static Sprite StaticChargeIcon;
        public static Sprite SoulSappedIcon;
        public static Sprite FracturedIcon;
        public static Sprite LaceratedIcon;
        public static Sprite PuncturedIcon;
        public static Sprite FirstAidKitIcon;
        public static Sprite waterProofIco;
        public static Sprite awakeIcon;
        public static Sprite tiredIcon;
        public static Sprite MistSicknessIcon;
        public static Sprite PlainsHeatIcon;
        public static Sprite FreezingWaterIcon;
        public static Sprite BleedingIcon;
        public static Sprite SickIcon;
        public static Sprite RepairKitIcon;
        public static Sprite InspiredIcon;
        public static Sprite PathTravelIcon;
        /// <summary>
        /// This is the shared fallback for effects whose own sprite is missing. It holds the first
        /// non-null of awakeIcon, FirstAidKitIcon and SickIcon, and is null only when all three
        /// are.
        /// </summary>
        public static Sprite PlaceholderIcon;
        /// <summary>
        /// This must run before BuildGeneratedStatusEffects, because the Create methods copy these
        /// fields into m_icon when they build an effect. Binding later does not update effects
        /// already built. Calling again rebinds every field from AssetRegistry.
        /// </summary>
        public static void BindExplicitIcons()
        {
            ScorchedIcon = AssetRegistry.GetIcon("Scorched");
            ChilledIcon = AssetRegistry.GetIcon("Chilled");
            EnfeebledIcon = AssetRegistry.GetIcon("Enfeebled");
            StaticChargeIcon = AssetRegistry.GetIcon("StaticCharge");
            SoulSappedIcon = AssetRegistry.GetIcon("SoulSapped");
            FracturedIcon = AssetRegistry.GetIcon("Fractured");
            LaceratedIcon = AssetRegistry.GetIcon("Lacerated");
            PuncturedIcon = AssetRegistry.GetIcon("Punctured");
            FirstAidKitIcon = AssetRegistry.GetIcon("FirstAid");
            waterProofIco = AssetRegistry.GetIcon(SE_WATERPROOF);
            tiredIcon = AssetRegistry.GetIcon("Tired");
            awakeIcon = AssetRegistry.GetIcon("Awake");
            MistSicknessIcon = AssetRegistry.GetIcon("MistSickness");
            PlainsHeatIcon = AssetRegistry.GetIcon("PlainsHeat");
            BleedingIcon = AssetRegistry.GetIcon("Bleeding");
            SickIcon = AssetRegistry.GetIcon("Sick");
            // Freezing water has no icon key of its own and reuses the Chilled sprite.
            FreezingWaterIcon = ChilledIcon;
            // The placeholder is set before the last three lines so they can fall back to it.
            // RepairKitIcon tries FirstAidKitIcon before the placeholder.
            PlaceholderIcon = awakeIcon != null ? awakeIcon : (FirstAidKitIcon != null ? FirstAidKitIcon : SickIcon);
            InspiredIcon = AssetRegistry.GetIcon("Inspired") ?? PlaceholderIcon;
            PathTravelIcon = AssetRegistry.GetIcon("PathTravel") ?? PlaceholderIcon;
            RepairKitIcon = AssetRegistry.GetIcon("RepairKit") ?? FirstAidKitIcon ?? PlaceholderIcon;
        }

        /// <summary>
        /// Scans AssetRegistry.AllItemDropPrefabs in order for the first prefab whose name equals
        /// prefabId exactly, and returns that prefab's first shared icon. The scan stops at the
        /// first name match even if that prefab has no usable icon, so a later prefab with the same
        /// name is never tried. A null or empty id, no match, or a missing icon all return
        /// fallback, which may itself be null. Example: FindItemIcon("SwordIron", PlaceholderIcon)
        /// gives the iron sword's first icon, or the placeholder if that item drop has none.
        /// </summary>
        private static Sprite FindItemIcon(string prefabId, Sprite fallback)
        {
            if (!string.IsNullOrEmpty(prefabId))
            {
                for (int i = 0; i < AssetRegistry.AllItemDropPrefabs.Count; i++)
                {
                    GameObject prefab = AssetRegistry.AllItemDropPrefabs[i];
                    if (prefab == null || !string.Equals(prefab.name, prefabId, StringComparison.Ordinal))
                        continue;

                    ItemDrop item = prefab.GetComponent<ItemDrop>();
                    if (item != null && item.m_itemData != null && item.m_itemData.m_shared != null &&
                        item.m_itemData.m_shared.m_icons != null && item.m_itemData.m_shared.m_icons.Length > 0 &&
                        item.m_itemData.m_shared.m_icons[0] != null)
                        return item.m_itemData.m_shared.m_icons[0];

                    break;
                }
            }

            return fallback;
        }

        /// <summary>
        /// Rebuilds the generated set in target. The list is cleared first, so calling twice gives
        /// a fresh list of new instances rather than duplicates. A null target makes the whole call
        /// do nothing, including the duration passes at the end.
        /// </summary>
        public static void BuildGeneratedStatusEffects(List<StatusEffect> target)
        {
            if (target == null)
                return;

            target.Clear();
            // This helper effect lives for one second and sits at index 0, ahead of all other
            // generated effects. EnsureVisibleGeneratedIcons skips it by the name "EmptyJugDrop",
            // so the name here and the name there must stay equal.
            SE_SpawnItemDropOnConsume emptyJug = ScriptableObject.CreateInstance<SE_SpawnItemDropOnConsume>();
            emptyJug.name = "EmptyJugDrop";
            emptyJug.m_name = "$tag_emptyJugSpawnStatus";
            emptyJug.m_ttl = 1f;
            target.Add(emptyJug);
            initAllStatus(target);
            target.Add(CreateLuckyCharmCleanseStatus());
            // Curse effects are added after the core set so the icon fallback below sees them too.
            // That fallback still skips the ones the hidden curse registry knows.
            Features.Forsaken.CurseStatusFactory.Build(target);
            // This runs after every Add so the fallback reaches all generated entries, including
            // those built while a sprite field was still null.
            EnsureVisibleGeneratedIcons(target);
            // These two passes work on AssetRegistry's lists and the live ObjectDB, not on target
            // by reference. They apply configured durations over the defaults the Create methods
            // set, so they must come after creation.
            ApplyConfiguredSleepDurations();
            ApplyConfiguredSurvivalDebuffDurations();
        }

        /// <summary>
        /// Applies the configured sleep-chain durations to the loaded list, the generated list and,
        /// when an ObjectDB exists, its registered effects. Before the ObjectDB exists, only the
        /// two registry lists change; calling this again afterwards also reaches the database
        /// copies.
        /// </summary>
        public static void ApplyConfiguredSleepDurations()
        {
            ApplyConfiguredSleepDurations(AssetRegistry.LoadedStatusEffects);
            ApplyConfiguredSleepDurations(AssetRegistry.GeneratedStatusEffects);

            ObjectDB db = ObjectDB.instance;
            if (db != null)
                ApplyConfiguredSleepDurations(db.m_StatusEffects);
        }

        /// <summary>
        /// Overwrites m_ttl only for the three sleep-chain names and leaves every other effect
        /// untouched. Each duration comes from its config entry when that entry exists, and is 1800
        /// seconds (30 minutes) otherwise. Example: with AwakeDurationSeconds unset, an
        /// SE_NotTired_bal found here gets m_ttl 1800. SE_NoSleep_bal is matched by a literal
        /// rather than a constant, and gets a duration only when an effect with that name is in the
        /// list.
        /// </summary>
        private static void ApplyConfiguredSleepDurations(List<StatusEffect> effects)
        {
            if (effects == null)
                return;

            for (int i = 0; i < effects.Count; i++)
            {
                StatusEffect effect = effects[i];
                if (effect == null)
                    continue;

                int seconds;
                if (effect.name == SE_NOT_TIRED)
                    seconds = Features.ShareSleepConfig.AwakeDurationSeconds != null ? Features.ShareSleepConfig.AwakeDurationSeconds.Value : 1800;
                else if (effect.name == SE_TIRED)
                    seconds = Features.ShareSleepConfig.TiredDurationSeconds != null ? Features.ShareSleepConfig.TiredDurationSeconds.Value : 1800;
                else if (effect.name == "SE_NoSleep_bal")
                    seconds = Features.ShareSleepConfig.SleepyDurationSeconds != null ? Features.ShareSleepConfig.SleepyDurationSeconds.Value : 1800;
                else
                    continue;

                // seconds is an int, so the duration reaches m_ttl as a whole number of seconds.
                effect.m_ttl = seconds;
            }
        }

        /// <summary>
        /// Walks the same three targets as ApplyConfiguredSleepDurations, but takes each effect's
        /// duration from SurvivalDebuffConfig by the effect's name.
        /// </summary>
        internal static void ApplyConfiguredSurvivalDebuffDurations()
        {
            ApplyConfiguredSurvivalDebuffDurations(AssetRegistry.LoadedStatusEffects);
            ApplyConfiguredSurvivalDebuffDurations(AssetRegistry.GeneratedStatusEffects);

            ObjectDB db = ObjectDB.instance;
            if (db != null)
                ApplyConfiguredSurvivalDebuffDurations(db.m_StatusEffects);
        }

        /// <summary>
        /// An effect for which SurvivalDebuffConfig reports no duration keeps its current m_ttl.
        /// Null entries are skipped.
        /// </summary>
        private static void ApplyConfiguredSurvivalDebuffDurations(List<StatusEffect> effects)
        {
            if (effects == null)
                return;

            foreach (StatusEffect effect in effects)
            {
                if (effect == null)
                    continue;

                if (Features.SurvivalDebuffConfig.TryGetDuration(effect.name, out float duration))
                    effect.m_ttl = duration;
            }
        }
        
        /// <summary>
        /// Appends to the list rather than clearing it, so whatever the list already holds is up to
        /// the caller; BuildGeneratedStatusEffects clears it first. The order of the Add calls is
        /// the order the effects appear in the list.
        /// </summary>
        public static void initAllStatus(List<StatusEffect> statusEffects)
        {
            statusEffects.Add(CreateScorchedStatusEffect());
            statusEffects.Add(CreateChilledStatusEffect());
            statusEffects.Add(CreateEnfeebledStatusEffect());
            statusEffects.Add(CreateStaticChargeStatusEffect());
            statusEffects.Add(CreateSoulSappedStatusEffect());
            statusEffects.Add(CreateFracturedStatusEffect());
            statusEffects.Add(CreateLaceratedStatusEffect());
            statusEffects.Add(CreatePuncturedStatusEffect());
            statusEffects.Add(CreateFirstAidKitStatusEffect());
            statusEffects.Add(CreateFirstAidKitStatusEffect2());
            statusEffects.Add(CreateFirstAidKitStatusEffect3());
            statusEffects.Add(createWateproofStatusEffect());
            statusEffects.Add(createTauntStatusEffect());
            statusEffects.Add(createNotTiredStatusEffect());
            statusEffects.Add(createTiredStatusEffect());
            statusEffects.Add(CreateFreezingWaterStatusEffect());
            statusEffects.Add(CreateBleedingStatusEffect());
            statusEffects.Add(CreateSicknessStatusEffect());
            statusEffects.Add(CreateRepairKitT1());
            statusEffects.Add(CreateRepairKitT2());
            statusEffects.Add(CreateRepairKitT3());
            statusEffects.Add(CreateSitHealStatusEffect());
            statusEffects.Add(CreateTotemwardStatusEffect());
            statusEffects.Add(CreateLanternEitrStatusEffect());
            statusEffects.Add(CreatePathTravelStatusEffect());
            statusEffects.Add(CreateCombatComboFlow1StatusEffect());
            statusEffects.Add(CreateCombatComboFlow2StatusEffect());
            statusEffects.Add(CreateCombatComboFlow3StatusEffect());
            statusEffects.Add(CreateCombatComboFlow4StatusEffect());
            statusEffects.Add(CreateBiomeExposure(true));
            statusEffects.Add(CreateBiomeExposure(false));
            statusEffects.Add(CreateReactiveSource(true));
            statusEffects.Add(CreateReactiveSource(false));
            statusEffects.Add(CreateReactiveMomentum());

            // Mist sickness is created before plains heat but added after it, so plains heat sits
            // earlier in the list.
            StatusEffect mistSickness = CreateMistSicknessStatusEffect();
            StatusEffect plainsHeat = CreatePlainsHeatStatusEffect();
            statusEffects.Add(plainsHeat);
            statusEffects.Add(mistSickness);
            // Applies survival durations to this list directly, because it need not be one of the
            // registry lists the public pass walks. BuildGeneratedStatusEffects applies the same
            // durations again afterwards.
            ApplyConfiguredSurvivalDebuffDurations(statusEffects);
        }
        /// <summary>
        /// Builds one of two exposure effects from a single flag. true gives the Ashlands heat
        /// variant with the Scorched sprite; false gives the Deep North cold variant with the
        /// Chilled sprite. Each falls back to the placeholder, and m_ttl is 0, as for plains heat
        /// and mist sickness.
        /// </summary>
        private static SE_BiomeExposure_bal CreateBiomeExposure(bool ashlands)
        {
            SE_BiomeExposure_bal se = ScriptableObject.CreateInstance<SE_BiomeExposure_bal>();
            se.name = ashlands ? SE_ASHLANDS_EXPOSURE : SE_DEEPNORTH_EXPOSURE;
            se.m_name = ashlands ? "Ashlands Heat Exposure" : "Deep North Cold Exposure";
            se.m_tooltip = ashlands
                ? "The Ashlands drain your stamina regeneration without Fire resistance."
                : "Deep North chills you without Frost resistance; vanilla freezing still applies.";
            se.m_icon = ashlands ? ScorchedIcon ?? PlaceholderIcon : ChilledIcon ?? PlaceholderIcon;
            se.m_ttl = 0f;
            return se;
        }

        /// <summary>
        /// Builds a plain SE_Stats for either the kill source or the block source, with only name,
        /// text and icon set and no stat fields. The icon comes from the iron sword or iron shield
        /// item, or the placeholder.
        /// </summary>
        private static StatusEffect CreateReactiveSource(bool kill)
        {
            SE_Stats event_se = ScriptableObject.CreateInstance<SE_Stats>();
            event_se.name = kill ? SE_REACTIVE_KILL_SOURCE : SE_REACTIVE_BLOCK_SOURCE;
            event_se.m_name = kill ? "Momentum on Kill" : "Renewal on Block";
            event_se.m_tooltip = kill
                ? "A killing blow grants a brief movement speed bonus (internal cooldown)."
                : "A successful block restores a small amount of Health (internal cooldown).";
            event_se.m_icon = FindItemIcon(kill ? "SwordIron" : "ShieldIron", PlaceholderIcon);
            event_se.m_ttl = 0f;
            return event_se;
        }

        /// <summary>
        /// The momentum effect lasts CombatConfig.ReactiveKillDuration when that entry exists, and
        /// 4 seconds otherwise. Its icon uses the same iron sword fallback as the kill source.
        /// </summary>
        private static SE_ReactiveMomentum_bal CreateReactiveMomentum()
        {
            SE_ReactiveMomentum_bal se = ScriptableObject.CreateInstance<SE_ReactiveMomentum_bal>();
            se.name = SE_REACTIVE_KILL_MOMENTUM;
            se.m_name = "Momentum";
            se.m_tooltip = "Movement speed temporarily increased after a killing blow.";
            se.m_icon = FindItemIcon("SwordIron", PlaceholderIcon);
            se.m_ttl = Features.Combat.CombatConfig.ReactiveKillDuration != null ? Features.Combat.CombatConfig.ReactiveKillDuration.Value : 4f;
            return se;
        }
        
        /// <summary>
        /// A 30 second barrier with m_baseCapacity 110 and m_capacityPerQuality 15. Its icon comes
        /// from the StaffTotemward_bal item, or the placeholder.
        /// </summary>
        public static SE_NORLAZOMagicBarrier CreateTotemwardStatusEffect()
        {
            SE_NORLAZOMagicBarrier se = ScriptableObject.CreateInstance<SE_NORLAZOMagicBarrier>();
            se.name = SE_TOTEMWARD;
            se.m_name = "$tag_status_totemward_bal";
            se.m_tooltip = "$tag_status_totemward_bal_description";
            se.m_ttl = 30f;
            se.m_baseCapacity = 110f;
            se.m_capacityPerQuality = 15f;
            se.m_icon = FindItemIcon("StaffTotemward_bal", PlaceholderIcon);
            return se;
        }

        /// <summary>
        /// Lasts 4 seconds and multiplies eitr regeneration by 1.15, i.e. 15% more. Its icon comes
        /// from the StaffDvergerHeal_bal item.
        /// </summary>
        public static SE_NORLAZOLanternEitr CreateLanternEitrStatusEffect()
        {
            SE_NORLAZOLanternEitr se = ScriptableObject.CreateInstance<SE_NORLAZOLanternEitr>();
            se.name = SE_LANTERN_EITR;
            se.m_name = "$tag_status_lantern_bal";
            se.m_tooltip = "$tag_status_lantern_bal_description";
            se.m_ttl = 4f;
            se.m_eitrRegenMultiplier = 1.15f;
            se.m_icon = FindItemIcon("StaffDvergerHeal_bal", PlaceholderIcon);
            return se;
        }

        /// <summary>
        /// A short 1.5 second effect with no stat fields set. BindExplicitIcons has already given
        /// PathTravelIcon the placeholder as its fallback, so the extra check here only matters if
        /// that field was never bound.
        /// </summary>
        public static SE_Stats CreatePathTravelStatusEffect()
        {
            SE_Stats se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = SE_PATH_TRAVEL;
            se.m_name = "$tag_status_pathtravel_bal";
            se.m_tooltip = "$tag_status_pathtravel_tooltip_bal";
            se.m_ttl = 1.5f;
            se.m_icon = PathTravelIcon != null ? PathTravelIcon : PlaceholderIcon;
            return se;
        }

        /// <summary>
        /// The four combo stages share one window: CombatComboWindowSeconds, or 5 seconds when
        /// unset. They differ only in name, text, speed multiplier and icon. Their names and
        /// tooltips are plain text, not $-prefixed keys like the other effects here.
        /// </summary>
        public static StatusEffect CreateCombatComboFlow1StatusEffect()
        {
            SE_CombatComboStage se = ScriptableObject.CreateInstance<SE_CombatComboStage>();
            se.name = SE_COMBO_FLOW_1;
            se.m_name = "Combat Flow I";
            se.m_tooltip = "Next qualifying attack uses 10% less stamina or Eitr.";
            se.m_ttl = Features.Combat.CombatConfig.CombatComboWindowSeconds != null ? Features.Combat.CombatConfig.CombatComboWindowSeconds.Value : 5f;
            se.m_speedMultiplier = 1f;
            // Prefers the ComboFlow1_bal sprite and falls back to the wooden sword item.
            // BindCombatComboIcons later repeats the same pairing against the ObjectDB.
            se.m_icon = AssetRegistry.GetIcon("ComboFlow1_bal") ?? FindItemIcon("SwordWood", PlaceholderIcon);
            return se;
        }

        public static StatusEffect CreateCombatComboFlow2StatusEffect()
        {
            SE_CombatComboStage se = ScriptableObject.CreateInstance<SE_CombatComboStage>();
            se.name = SE_COMBO_FLOW_2;
            se.m_name = "Combat Flow II";
            se.m_tooltip = "Next qualifying attack gains 10% more stagger power.";
            se.m_ttl = Features.Combat.CombatConfig.CombatComboWindowSeconds != null ? Features.Combat.CombatConfig.CombatComboWindowSeconds.Value : 5f;
            se.m_speedMultiplier = 1f;
            se.m_icon = AssetRegistry.GetIcon("ComboFlow2_bal") ?? FindItemIcon("SwordBronze", PlaceholderIcon);
            return se;
        }

        public static StatusEffect CreateCombatComboFlow3StatusEffect()
        {
            SE_CombatComboStage se = ScriptableObject.CreateInstance<SE_CombatComboStage>();
            se.name = SE_COMBO_FLOW_3;
            se.m_name = "Combat Flow III";
            se.m_tooltip = "Gain 5% movement speed while the combo window is open for the next qualifying attack.";
            se.m_ttl = Features.Combat.CombatConfig.CombatComboWindowSeconds != null ? Features.Combat.CombatConfig.CombatComboWindowSeconds.Value : 5f;
            // Only stage three changes speed, to 1 plus CombatComboFlow3MobilityBonus. An unset
            // bonus gives 1 + 0.05 = 1.05; a configured 0.1 gives 1.1.
            se.m_speedMultiplier = 1f + (Features.Combat.CombatConfig.CombatComboFlow3MobilityBonus != null ? Features.Combat.CombatConfig.CombatComboFlow3MobilityBonus.Value : 0.05f);
            se.m_icon = AssetRegistry.GetIcon("ComboFlow3_bal") ?? FindItemIcon("SwordIron", PlaceholderIcon);
            return se;
        }

        public static StatusEffect CreateCombatComboFlow4StatusEffect()
        {
            SE_CombatComboStage se = ScriptableObject.CreateInstance<SE_CombatComboStage>();
            se.name = SE_COMBO_FLOW_4;
            se.m_name = "Combat Flow IV";
            se.m_tooltip = "Next qualifying attack deals 5% more damage.";
            se.m_ttl = Features.Combat.CombatConfig.CombatComboWindowSeconds != null ? Features.Combat.CombatConfig.CombatComboWindowSeconds.Value : 5f;
            se.m_speedMultiplier = 1f;
            se.m_icon = AssetRegistry.GetIcon("ComboFlow4_bal") ?? FindItemIcon("SwordSilver", PlaceholderIcon);
            return se;
        }

        /// <summary>
        /// Reassigns the four combo stage icons on effects already in the ObjectDB. It uses the
        /// same sprite keys and sword fallbacks as the Create methods, but finds the fallback item
        /// through db.GetItemPrefab instead of the registry list. The three arrays are read at the
        /// same index, so an entry added to one must be added to the others in the same position.
        /// Every database effect with a matching name is updated, so duplicates all get the icon. A
        /// stage with neither a sprite nor a fallback icon keeps the icon it already has.
        /// </summary>
        internal static void BindCombatComboIcons(ObjectDB db)
        {
            if (db == null || db.m_StatusEffects == null)
                return;

            string[] names = { SE_COMBO_FLOW_1, SE_COMBO_FLOW_2, SE_COMBO_FLOW_3, SE_COMBO_FLOW_4 };
            string[] icons = { "ComboFlow1_bal", "ComboFlow2_bal", "ComboFlow3_bal", "ComboFlow4_bal" };
            string[] fallbacks = { "SwordWood", "SwordBronze", "SwordIron", "SwordSilver" };

            for (int i = 0; i < names.Length; i++)
            {
                Sprite icon = AssetRegistry.GetIcon(icons[i]);
                if (icon == null)
                {
                    GameObject fallbackPrefab = db.GetItemPrefab(fallbacks[i]);
                    ItemDrop fallbackItem = fallbackPrefab != null ? fallbackPrefab.GetComponent<ItemDrop>() : null;
                    if (fallbackItem != null && fallbackItem.m_itemData != null && fallbackItem.m_itemData.m_shared != null &&
                        fallbackItem.m_itemData.m_shared.m_icons != null && fallbackItem.m_itemData.m_shared.m_icons.Length > 0)
                        icon = fallbackItem.m_itemData.m_shared.m_icons[0];
                }

                if (icon == null)
                    continue;

                for (int j = 0; j < db.m_StatusEffects.Count; j++)
                {
                    StatusEffect effect = db.m_StatusEffects[j];
                    if (effect != null && string.Equals(effect.name, names[i], StringComparison.Ordinal))
                        effect.m_icon = icon;
                }
            }
        }

        /// <summary>
        /// A cleanse effect lasting 600 seconds, ten minutes, with its icon from the LuckyCharm_bal
        /// item.
        /// </summary>
        private static StatusEffect CreateLuckyCharmCleanseStatus()
        {
            Features.Forsaken.SE_LuckyCharmCleanse se = ScriptableObject.CreateInstance<Features.Forsaken.SE_LuckyCharmCleanse>();
            se.name = "SE_LuckyCharmCleanse_bal";
            se.m_name = "$se_luckycharm_bal";
            se.m_tooltip = "$se_luckycharm_bal_description";
            se.m_ttl = 600f;
            se.m_icon = FindItemIcon("LuckyCharm_bal", PlaceholderIcon);
            return se;
        }

        /// <summary>
        /// Returns the placeholder, or awakeIcon when the placeholder is null. Before
        /// BindExplicitIcons runs, both are null and so is the result.
        /// </summary>
        internal static Sprite GetPlaceholderIcon()
        {
            return PlaceholderIcon != null ? PlaceholderIcon : awakeIcon;
        }

        /// <summary>
        /// Gives PlaceholderIcon to every entry that still has no icon, with two exceptions: the
        /// jug drop helper, and effects the hidden curse registry lists as passive or active curse
        /// statuses. Both stay iconless. Nothing happens when the placeholder itself is null. The
        /// patched names are collected and reported in one warning under a fixed key passed to
        /// ModLog.WarningOnce. Example: if the Fractured sprite failed to bind, SE_Fractured_bal
        /// gets the placeholder and its name appears in that warning.
        /// </summary>
        private static void EnsureVisibleGeneratedIcons(List<StatusEffect> statusEffects)
        {
            if (statusEffects == null || PlaceholderIcon == null)
                return;

            List<string> placeholderNames = null;
            for (int i = 0; i < statusEffects.Count; i++)
            {
                StatusEffect effect = statusEffects[i];
                if (effect == null || effect.m_icon != null || string.Equals(effect.name, "EmptyJugDrop", StringComparison.Ordinal))
                    continue;

                if (Features.Forsaken.HiddenCursePowerRegistry.TryGetByPassiveStatus(effect.name, out _) ||
                    Features.Forsaken.HiddenCursePowerRegistry.TryGetByActiveStatus(effect.name, out _))
                    continue;

                effect.m_icon = PlaceholderIcon;
                if (placeholderNames == null) placeholderNames = new List<string>();
                placeholderNames.Add(effect.name ?? "<unnamed>");
            }

            if (placeholderNames != null && placeholderNames.Count > 0)
            {
                ModLog.WarningOnce(
                    "generated-status-placeholder-icons",
                    "Generated player-facing status effect(s) had no icon and received the NORLAZO placeholder: " +
                    string.Join(", ", placeholderNames.ToArray()));
            }
        }
        
        /// <summary>
        /// Attaches start visuals to effects in the loaded and generated registry lists. It pairs
        /// each effect name in the map with an effect prefab name from the constants above. Effects
        /// with no entry in the map are passed along, but no prefab is named for them. A null scene
        /// skips the whole step.
        /// </summary>
        public static void InitVisuals(ZNetScene zNetScene)
        {
            if (zNetScene == null)
                return;

            // Składaj z żywych źródeł: zasoby ładowane z AB oraz obiekty wygenerowane.
            List<StatusEffect> all = new List<StatusEffect>();
            // A new list is built on each call, so it combines the two registry lists as they are
            // at that moment. Effects generated after this call are not included until it runs
            // again.
            all.AddRange(AssetRegistry.LoadedStatusEffects);
            all.AddRange(AssetRegistry.GeneratedStatusEffects);

            StatusEffectVisualFactory.AssignStartEffects(zNetScene, all, new Dictionary<string, string>
            {
                { SE_SCORCHED, VFX_SCORCHED },
                { SE_CHILLED, VFX_CHILLED },
                { SE_ENFEEBLED, VFX_ENFEEBLED },
                { SE_STATIC_CHARGE, VFX_STATIC_CHARGE },
                { SE_SOUL_SAPPED, VFX_SOUL_SAPPED },
                { SE_FRACTURED, VFX_FRACTURED },
                { SE_LACERATED, VFX_LACERATED },
                { SE_PUNCTURED, VFX_PUNCTURED },
                { SE_FIRST_AID_KIT, VFX_FIRST_AID },
                { SE_FIRST_AID_KIT2, VFX_FIRST_AID },
                { SE_FIRST_AID_KIT3, VFX_FIRST_AID },
                { SE_FREEZING_WATER, VFX_FREEZING_WATER },
                { SE_BLEEDING, VFX_BLEEDING },
                { SE_SICK, VFX_SICK },
                { SE_REPAIR_KIT, VFX_REPAIR },
                { SE_REPAIR_KIT2, VFX_REPAIR },
                { SE_REPAIR_KIT3, VFX_REPAIR }
            }, true, -1);
        }


        /// <summary>
        /// A sitting heal effect with m_ttl 0 and the awake sprite as its icon.
        /// </summary>
        public static SE_SitHeal CreateSitHealStatusEffect()
        {
            SE_SitHeal se = ScriptableObject.CreateInstance<SE_SitHeal>();
            se.name = SE_SIT_HEAL;
            se.m_name = "$tag_status_rest_bal";
            se.m_tooltip = "$tag_status_rest_bal_tooltip";
            se.m_icon = awakeIcon;
            se.m_ttl = 0f;
            return se;
        }
        
        /// <summary>
        /// The three repair kit tiers differ only in effect name and base repair fraction: 0.2, 0.5
        /// and 0.75. They share one display name key and one tooltip key.
        /// </summary>
        public static StatusEffect CreateRepairKitT1()
        {
            return CreateRepairKitEffect(0.2f, SE_REPAIR_KIT, "$tag_status_repairkit_bal", "$tag_status_repairkit_tooltip");
        }
        public static StatusEffect CreateRepairKitT2()
        {
            return CreateRepairKitEffect(0.5f, SE_REPAIR_KIT2, "$tag_status_repairkit_bal", "$tag_status_repairkit_tooltip");
        }
        public static StatusEffect CreateRepairKitT3()
        {
            return CreateRepairKitEffect(0.75f, SE_REPAIR_KIT3, "$tag_status_repairkit_bal", "$tag_status_repairkit_tooltip");
        }
        /// <summary>
        /// Shared builder for the repair kit tiers. It sets no m_ttl, so each tier keeps the class
        /// default. The icon is RepairKitIcon, which is bound to the RepairKit sprite or, failing
        /// that, the first aid sprite or the placeholder.
        /// </summary>
        private static SE_RepairKit CreateRepairKitEffect(float baseRepairFraction, string seName, string displayName, string displayTooltip)
        {
            SE_RepairKit repairKitStatus = ScriptableObject.CreateInstance<SE_RepairKit>();
            repairKitStatus.m_icon = RepairKitIcon;
            repairKitStatus.name = seName;
            repairKitStatus.m_name = displayName;
            repairKitStatus.m_tooltip = displayTooltip;
            repairKitStatus.m_baseRepairFraction = baseRepairFraction;
            repairKitStatus.m_requireVanillaRepairRules = false;
            repairKitStatus.m_showMessage = true;
            return repairKitStatus;
        }
        
        /// <summary>
        /// Plains heat lowers health regeneration to 90% and applies a -0.05 speed modifier; its
        /// icon falls back to the sick sprite. Its m_ttl of 0 is only a default, which the survival
        /// duration pass in initAllStatus may replace.
        /// </summary>
        public static SE_Stats CreatePlainsHeatStatusEffect()
        {
            SE_Stats effect = ScriptableObject.CreateInstance<SE_Stats>();
            effect.name = SE_PLAINS_HEAT;
            effect.m_name = "$tag_status_plainsheat_bal";
            effect.m_tooltip = "$tag_status_plainsheat_bal_tooltip";
            effect.m_icon = PlainsHeatIcon != null ? PlainsHeatIcon : SickIcon;
            effect.m_ttl = 0;

            effect.m_healthRegenMultiplier = 0.9f;
            effect.m_speedModifier = -0.05f;
            return effect;
        }
        
        /// <summary>
        /// Mist sickness lowers stamina regeneration (0.9) and speed (-0.15) but raises eitr
        /// regeneration (1.2). Like plains heat, its icon falls back to the sick sprite.
        /// </summary>
        public static SE_Stats CreateMistSicknessStatusEffect()
        {
            SE_Stats effect = ScriptableObject.CreateInstance<SE_Stats>();
            effect.name = SE_MIST_SICKNESS;
            effect.m_name = "$tag_status_mistsickness_bal";
            effect.m_tooltip = "$tag_status_mistsickness_bal_tooltip";
            effect.m_icon = MistSicknessIcon != null ? MistSicknessIcon : SickIcon;
            effect.m_ttl = 0;

            effect.m_staminaRegenMultiplier = 0.9f;
            effect.m_eitrRegenMultiplier = 1.2f;
            effect.m_speedModifier = -0.15f;
            return effect;
        }
        
        /// <summary>
        /// The eight elemental and wound debuffs all use SE_BrivovelAcceleratedDebuff with a 120
        /// second lifetime, and take their icon straight from a bound field. If that field is null,
        /// EnsureVisibleGeneratedIcons supplies the icon later. A multiplier below 1 scales a regen
        /// rate down; for example, 0.75 keeps three quarters of health regeneration.
        /// </summary>
        public static SE_BrivovelAcceleratedDebuff CreateScorchedStatusEffect()
        {
            SE_BrivovelAcceleratedDebuff effect = ScriptableObject.CreateInstance<SE_BrivovelAcceleratedDebuff>();
            effect.name = SE_SCORCHED;
            effect.m_name = "$tag_status_Scorched_bal";
            effect.m_tooltip = "$tag_status_Scorched_bal_tooltip";
            effect.m_icon = ScorchedIcon;
            effect.m_ttl = 120;

            effect.m_healthRegenMultiplier = 0.75f;
            effect.m_staminaRegenMultiplier = 0.85f;
            effect.m_armorMultiplier = -0.2f;
            return effect;
        }
        
        /// <summary>
        /// Chilled mainly costs stamina: stamina regeneration drops to 75% and eitr regeneration to
        /// 85%. Running, jumping, swimming and sneaking get stamina use modifiers of 0.15 to 0.2.
        /// </summary>
        public static SE_BrivovelAcceleratedDebuff CreateChilledStatusEffect()
        {
            SE_BrivovelAcceleratedDebuff effect = ScriptableObject.CreateInstance<SE_BrivovelAcceleratedDebuff>();
            effect.name = SE_CHILLED;
            effect.m_name = "$tag_status_Chilled_bal";
            effect.m_tooltip = "$tag_status_Chilled_bal_tooltip";
            effect.m_icon = ChilledIcon;
            effect.m_ttl = 120;

            effect.m_staminaRegenMultiplier = 0.75f;
            effect.m_eitrRegenMultiplier = 0.85f;
            effect.m_runStaminaDrainModifier = 0.15f;
            effect.m_jumpStaminaUseModifier = 0.2f;
            effect.m_swimStaminaUseModifier = 0.2f;
            effect.m_sneakStaminaUseModifier = 0.15f;
            return effect;
        }

        /// <summary>
        /// Enfeebled lowers health regeneration to 70% and stamina regeneration to 85%, and applies
        /// a -0.10 speed modifier.
        /// </summary>
        public static SE_BrivovelAcceleratedDebuff CreateEnfeebledStatusEffect()
        {
            SE_BrivovelAcceleratedDebuff effect = ScriptableObject.CreateInstance<SE_BrivovelAcceleratedDebuff>();
            effect.name = SE_ENFEEBLED;
            effect.m_name = "$tag_status_Enfeebled_bal";
            effect.m_tooltip = "$tag_status_Enfeebled_bal_tooltip";
            effect.m_icon = EnfeebledIcon;
            effect.m_ttl = 120;

            effect.m_healthRegenMultiplier = 0.70f;
            effect.m_staminaRegenMultiplier = 0.85f;
            effect.m_speedModifier = -0.10f;
            return effect;
        }

        /// <summary>
        /// Static charge lowers stamina and eitr regeneration to 80% each and adds a 0.2 stagger
        /// modifier.
        /// </summary>
        public static SE_BrivovelAcceleratedDebuff CreateStaticChargeStatusEffect()
        {
            SE_BrivovelAcceleratedDebuff effect = ScriptableObject.CreateInstance<SE_BrivovelAcceleratedDebuff>();
            effect.name = SE_STATIC_CHARGE;
            effect.m_name = "$tag_status_StaticCharge_bal";
            effect.m_tooltip = "$tag_status_StaticCharge_bal_tooltip";
            effect.m_icon = StaticChargeIcon;
            effect.m_ttl = 120;

            effect.m_staminaRegenMultiplier = 0.8f;
            effect.m_eitrRegenMultiplier = 0.8f;
            effect.m_staggerModifier = 0.2f;
            return effect;
        }

        /// <summary>
        /// Soul sapped applies a -10 skill level modifier to SkillType.All rather than to a single
        /// skill, along with lower health and eitr regeneration.
        /// </summary>
        public static SE_BrivovelAcceleratedDebuff CreateSoulSappedStatusEffect()
        {
            SE_BrivovelAcceleratedDebuff effect = ScriptableObject.CreateInstance<SE_BrivovelAcceleratedDebuff>();
            effect.name = SE_SOUL_SAPPED;
            effect.m_name = "$tag_status_SoulSapped_bal";
            effect.m_tooltip = "$tag_status_SoulSapped_bal_tooltip";
            effect.m_icon = SoulSappedIcon;
            effect.m_ttl = 120;

            effect.m_healthRegenMultiplier = 0.85f;
            effect.m_eitrRegenMultiplier = 0.7f;
            effect.m_skillLevel = Skills.SkillType.All;
            effect.m_skillLevelModifier = -10f;
            return effect;
        }
        
        /// <summary>
        /// Only the vertical part of the jump modifier is set, to -0.5; the other two parts are 0.
        /// </summary>
        public static SE_BrivovelAcceleratedDebuff CreateFracturedStatusEffect()
        {
            SE_BrivovelAcceleratedDebuff effect = ScriptableObject.CreateInstance<SE_BrivovelAcceleratedDebuff>();
            effect.name = SE_FRACTURED;
            effect.m_name = "$tag_status_Fractured_bal";
            effect.m_tooltip = "$tag_status_Fractured_bal_tooltip";
            effect.m_icon = FracturedIcon;
            effect.m_ttl = 120;

            effect.m_staminaRegenMultiplier = 0.8f;
            effect.m_speedModifier = -0.1f;
            effect.m_jumpModifier = new Vector3(0f, -0.5f,0f);
            return effect;
        }

        /// <summary>
        /// Built like Scorched, except that health regeneration drops to 70% instead of 75%.
        /// </summary>
        public static SE_BrivovelAcceleratedDebuff CreateLaceratedStatusEffect()
        {
            SE_BrivovelAcceleratedDebuff effect = ScriptableObject.CreateInstance<SE_BrivovelAcceleratedDebuff>();
            effect.name = SE_LACERATED;
            effect.m_name = "$tag_status_Lacerated_bal";
            effect.m_tooltip = "$tag_status_Lacerated_bal_tooltip";
            effect.m_icon = LaceratedIcon;
            effect.m_ttl = 120;

            effect.m_healthRegenMultiplier = 0.7f;
            effect.m_staminaRegenMultiplier = 0.85f;
            effect.m_armorMultiplier = -0.2f;
            return effect;
        }

        /// <summary>
        /// Punctured lowers health, stamina and eitr regeneration evenly, each to 85%.
        /// </summary>
        public static SE_BrivovelAcceleratedDebuff CreatePuncturedStatusEffect()
        {
            SE_BrivovelAcceleratedDebuff effect = ScriptableObject.CreateInstance<SE_BrivovelAcceleratedDebuff>();
            effect.name = SE_PUNCTURED;
            effect.m_name = "$tag_status_Punctured_bal";
            effect.m_tooltip = "$tag_status_Punctured_bal_tooltip";
            effect.m_icon = PuncturedIcon;
            effect.m_ttl = 120;

            effect.m_healthRegenMultiplier = 0.85f;
            effect.m_staminaRegenMultiplier = 0.85f;
            effect.m_eitrRegenMultiplier = 0.85f;
            return effect;
        }

        /// <summary>
        /// The three first aid tiers share the name key, tooltip, icon, a 10 second lifetime and a
        /// 1 second tick interval. They differ only in m_secondsRemovedPerTick: 4, 8 and 12. At
        /// most ten 1 second intervals fit in the 10 second lifetime.
        /// </summary>
        public static SE_FirstAidKit CreateFirstAidKitStatusEffect()
        {
            SE_FirstAidKit effect = ScriptableObject.CreateInstance<SE_FirstAidKit>();
            effect.name = SE_FIRST_AID_KIT;
            effect.m_name = "$tag_status_FirstAidKit_bal";
            effect.m_tooltip = "$tag_status_FirstAidKit_bal_tooltip";
            effect.m_icon = FirstAidKitIcon;
            effect.m_ttl = 10f;
            effect.m_tickInterval = 1f;
            effect.m_secondsRemovedPerTick = 4f;
            return effect;
        }

        public static SE_FirstAidKit CreateFirstAidKitStatusEffect2()
        {
            SE_FirstAidKit effect = ScriptableObject.CreateInstance<SE_FirstAidKit>();
            effect.name = SE_FIRST_AID_KIT2;
            effect.m_name = "$tag_status_FirstAidKit_bal";
            effect.m_tooltip = "$tag_status_FirstAidKit_bal_tooltip";
            effect.m_icon = FirstAidKitIcon;
            effect.m_ttl = 10f;
            effect.m_tickInterval = 1f;
            effect.m_secondsRemovedPerTick = 8f;
            return effect;
        }

        public static SE_FirstAidKit CreateFirstAidKitStatusEffect3()
        {
            SE_FirstAidKit effect = ScriptableObject.CreateInstance<SE_FirstAidKit>();
            effect.name = SE_FIRST_AID_KIT3;
            effect.m_name = "$tag_status_FirstAidKit_bal";
            effect.m_tooltip = "$tag_status_FirstAidKit_bal_tooltip";
            effect.m_icon = FirstAidKitIcon;
            effect.m_ttl = 10f;
            effect.m_tickInterval = 1f;
            effect.m_secondsRemovedPerTick = 12f;
            return effect;
        }
        
        /// <summary>
        /// No m_ttl is set here, so the class default applies. The icon is the sprite looked up
        /// under the SE_WATERPROOF name.
        /// </summary>
        public static SE_WetImmunity createWateproofStatusEffect()
        {
            SE_WetImmunity effect = ScriptableObject.CreateInstance<SE_WetImmunity>();
            effect.name = SE_WATERPROOF;
            effect.m_name = "$tag_status_raincoat_bal";
            effect.m_tooltip = "$tag_status_raincoat_tooltip_bal";
            effect.m_icon = waterProofIco;
            return effect;
        }
        
        /// <summary>
        /// A 5 second taunt whose icon is looked up directly instead of read from a bound field. If
        /// that lookup finds nothing, the icon fallback can still give it the placeholder.
        /// </summary>
        public static SE_AttackTaunt createTauntStatusEffect()
        {
            SE_AttackTaunt effect = ScriptableObject.CreateInstance<SE_AttackTaunt>();
            effect.name = SE_TAUNT_ATTACK;
            effect.m_name = "$tag_status_tauntattack_bal";
            effect.m_tooltip = "$tag_status_tauntattack_tooltip_bal";
            effect.m_icon = AssetRegistry.GetIcon("BetrayerMark");
            effect.m_ttl = 5f;
            return effect;
        }
        /// <summary>
        /// First stage of a timed chain: nextStatusName names SE_Tired_bal, whose own next name is
        /// SE_NoSleep_bal. The duration is read from config here and again in
        /// ApplyConfiguredSleepDurations, with the same 1800 second fallback; regenvalue is 0.
        /// </summary>
        public static SE_TimedStatusChange createNotTiredStatusEffect()
        {
            SE_TimedStatusChange effect = ScriptableObject.CreateInstance<SE_TimedStatusChange>();
            effect.name = SE_NOT_TIRED;
            effect.m_name = "$tag_nottired_bal";
            effect.m_tooltip = "$tag_nottired_bal_status";
            effect.m_ttl = Features.ShareSleepConfig.AwakeDurationSeconds != null ? Features.ShareSleepConfig.AwakeDurationSeconds.Value : 1800f;
            effect.nextStatusName = SE_TIRED;
            effect.m_icon = awakeIcon;
            effect.regenvalue = 0f;
            return effect;
        }
        
        /// <summary>
        /// Second stage: lasts TiredDurationSeconds, or 1800 seconds when unset. It names
        /// SE_NoSleep_bal as next and sets regenvalue to 0.02, where the first stage uses 0.
        /// </summary>
        public static SE_TimedStatusChange createTiredStatusEffect()
        {
            SE_TimedStatusChange effect = ScriptableObject.CreateInstance<SE_TimedStatusChange>();
            effect.name = SE_TIRED;
            effect.m_name = "$tag_tired_bal";
            effect.m_tooltip = "$tag_tired_bal_status";
            effect.m_ttl = Features.ShareSleepConfig.TiredDurationSeconds != null ? Features.ShareSleepConfig.TiredDurationSeconds.Value : 1800f;
            effect.nextStatusName = "SE_NoSleep_bal";
            effect.m_icon = tiredIcon;
            effect.regenvalue = 0.02f;
            return effect;
        }
        /// <summary>
        /// Freezing water sets m_neverExpire with m_ttl 0 and deals frost damage every 2 seconds,
        /// starting at 1, with m_damageIncreasePerStage 2, 3 ticks per stage and at most 6 stages.
        /// At a 2 second interval, 3 ticks span 6 seconds, so if each stage takes its 3 ticks, all
        /// six take 36 seconds.
        /// </summary>
        public static SE_ProgressiveDamageOverTime CreateFreezingWaterStatusEffect()
        {
            SE_ProgressiveDamageOverTime effect = ScriptableObject.CreateInstance<SE_ProgressiveDamageOverTime>();
            effect.name = SE_FREEZING_WATER;
            effect.m_name = "$tag_status_FreezingWater_bal";
            effect.m_tooltip = "$tag_status_FreezingWater_bal_tooltip";
            effect.m_icon = FreezingWaterIcon;

            effect.m_ttl = 0;
            effect.m_neverExpire = true;
            effect.m_startMessage = "$msg_freezingwater_enter_bal";
            effect.m_startMessageType = MessageHud.MessageType.TopLeft;
            effect.m_damageType = HitData.DamageType.Frost;
            effect.m_damageInterval = 2f;
            effect.m_baseDamage = 1f;
            effect.m_damageIncreasePerStage = 2f;
            effect.m_ticksPerStage = 3;
            effect.m_useMovingAcceleration = false;
            effect.m_maxStage = 6;
            effect.m_showDamageText = true;
            effect.m_triggerHitEffects = false;

            return effect;
        }
        /// <summary>
        /// Bleeding lasts 30 seconds and deals slash damage every 2 seconds, starting at 2, with +1
        /// per stage, 5 ticks per stage and at most 3 stages. Both stage tick counts are 5.
        /// </summary>
        public static SE_ProgressiveDamageOverTime CreateBleedingStatusEffect()
        {
            SE_ProgressiveDamageOverTime effect = ScriptableObject.CreateInstance<SE_ProgressiveDamageOverTime>();
            effect.name = SE_BLEEDING;
            effect.m_name = "$tag_status_Bleeding_bal";
            effect.m_tooltip = "$tag_status_Bleeding_bal_tooltip";
            effect.m_icon = BleedingIcon;

            effect.m_ttl = 30;
            effect.m_neverExpire = false;
            effect.m_startMessage = "$msg_bleeding_enter_bal";
            effect.m_startMessageType = MessageHud.MessageType.TopLeft;
            effect.m_damageType = HitData.DamageType.Slash;
            effect.m_damageInterval = 2f;
            effect.m_baseDamage = 2f;
            effect.m_damageIncreasePerStage = 1f;
            effect.m_ticksPerStage = 5;
            effect.m_useMovingAcceleration = false;
            effect.m_ticksPerStageMoving = 5;
            effect.m_maxStage = 3;
            effect.m_showDamageText = true;
            effect.m_triggerHitEffects = false;

            return effect;
        }
        /// <summary>
        /// Sickness copies bleeding's timing and stages, but deals poison damage and sets
        /// m_ticksPerStageMoving to 8 instead of 5.
        /// </summary>
        public static SE_ProgressiveDamageOverTime CreateSicknessStatusEffect()
        {
            SE_ProgressiveDamageOverTime effect = ScriptableObject.CreateInstance<SE_ProgressiveDamageOverTime>();
            effect.name = SE_SICK;
            effect.m_name = "$tag_status_sick_bal";
            effect.m_tooltip = "$tag_status_sick_bal_tooltip";
            effect.m_icon = SickIcon;

            effect.m_ttl = 30;
            effect.m_neverExpire = false;
            effect.m_startMessage = "$msg_sick_enter_bal";
            effect.m_startMessageType = MessageHud.MessageType.TopLeft;
            effect.m_damageType = HitData.DamageType.Poison;
            effect.m_damageInterval = 2f;
            effect.m_baseDamage = 2f;
            effect.m_damageIncreasePerStage = 1f;
            effect.m_ticksPerStage = 5;
            effect.m_useMovingAcceleration = false;
            effect.m_ticksPerStageMoving = 8;
            effect.m_maxStage = 3;
            effect.m_showDamageText = true;
            effect.m_triggerHitEffects = false;

            return effect;
        }
    }
}
