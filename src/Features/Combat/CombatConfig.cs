/*
 * Declares the combat feature's settings and binds each one to the plugin's BepInEx config file
 * through ConfigurationManagerIntegration.Bind, spread over several "32 - Combat" sections.
 * Initialize must run first, using the Config of the Launch plugin it receives; until then every
 * field is null. Most entries go through Sync, which hands the bound entry to ServerSyncBridge
 * before it is stored, but the two recent-shield entries are stored without that call. Reset sets
 * every field back to null.
 */
using BepInEx;
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Configuration;

namespace Brivovel.Features.Combat
{
    /// <summary>
    /// The class stores the ConfigEntry objects, not their values, so reading an entry's Value
    /// gives its current setting rather than the one at bind time. Every field is null before
    /// Initialize and after Reset, and reading Value at those times throws NullReferenceException.
    /// </summary>
    internal static class CombatConfig
    {
        // 32 - Combat - Quality of Life
        internal static ConfigEntry<bool> KeepLoadedWeapons;
        internal static ConfigEntry<bool> CorrectTerrainMultiHit;
        // Flow
        internal static ConfigEntry<bool> EnableCombatFlow;
        /// <summary>
        /// Block, Dodge and Sprint are three independent booleans, each defaulting to true and each
        /// taking the next counter value in Initialize (98, 97 and 96).
        /// </summary>
        internal static ConfigEntry<bool> CancelRecoveryWithBlock;
        internal static ConfigEntry<bool> CancelRecoveryWithDodge;
        internal static ConfigEntry<bool> CancelRecoveryWithSprint;
        /// <summary>
        /// Default 0.25 with a 0..1 range. Its description defines it as a fraction of the attack's
        /// normal stamina cost, so at the default an attack costing 20 stamina carries a surcharge
        /// of 5.
        /// </summary>
        internal static ConfigEntry<float> RecoveryCancelStaminaPercent;
        /// <summary>
        /// Default 0 with a 0..0.3 second range. Its description says 0 keeps the earlier timing
        /// and that the stamina surcharge still applies.
        /// </summary>
        internal static ConfigEntry<float> RecoveryCancelDelaySeconds;
        internal static ConfigEntry<bool> EnableAttackInputBuffer;
        /// <summary>
        /// Default 0.15 seconds with a 0.05..0.35 range. It is bound directly after
        /// EnableAttackInputBuffer, with the next counter value.
        /// </summary>
        internal static ConfigEntry<float> AttackInputBufferSeconds;
        internal static ConfigEntry<bool> EnableRecoveryMovementSmoothing;
        /// <summary>
        /// Default 0.35 seconds with a 0.05..1 range. RecoveryRotationSeconds is a separate timer
        /// for rotation, and its description says movement keeps this timer.
        /// </summary>
        internal static ConfigEntry<float> RecoveryMovementSeconds;
        // 32 close-contact and QoL
        internal static ConfigEntry<bool> EnableCloseContactCharacterAssist;
        /// <summary>
        /// Default 0.1 meters of extra character hit-ray width. It is bound with the fixed order
        /// 108, directly below its toggle at 109.
        /// </summary>
        internal static ConfigEntry<float> CloseContactCharacterMargin;
        internal static ConfigEntry<bool> EnableVerticalMeleeAim;
        /// <summary>
        /// Default 65 degrees with a 0..90 range. Its description makes it a floor, so an attack
        /// authored with a wider angle keeps that wider angle.
        /// </summary>
        internal static ConfigEntry<float> VerticalMeleeMaxAngle;
        internal static ConfigEntry<bool> PreventUnarmedObjectAttacks;
        internal static ConfigEntry<bool> NoRangedAttackerStaggerOnParry;
        internal static ConfigEntry<bool> AutoEquipRecentShield;
        /// <summary>
        /// Stored as one comma-separated string whose default lists five prefab IDs. This field and
        /// AutoEquipRecentShield are the only fields not passed through Sync.
        /// </summary>
        internal static ConfigEntry<string> AutoShieldIgnoredPrefabs;

        // 32 combat combo
        internal static ConfigEntry<bool> EnableCombatCombo;
        /// <summary>
        /// Default 5 seconds with a 1..10 range. Its description says this is how long each earned
        /// combo stage lasts before expiring.
        /// </summary>
        internal static ConfigEntry<float> CombatComboWindowSeconds;
        /// <summary>
        /// Default 3 seconds with a 1..8 range. It is a separate timer from the status window
        /// above.
        /// </summary>
        internal static ConfigEntry<float> CombatComboActionWindowSeconds;
        /// <summary>
        /// The four Flow bonuses are fractions bound with a 0..0.5 range. At the 0.10 default, a
        /// 20-point stamina cost is discounted by 2 points. Flow II to IV default to 0.10, 0.05 and
        /// 0.05.
        /// </summary>
        internal static ConfigEntry<float> CombatComboFlow1ResourceDiscount;
        internal static ConfigEntry<float> CombatComboFlow2StaggerBonus;
        internal static ConfigEntry<float> CombatComboFlow3MobilityBonus;
        internal static ConfigEntry<float> CombatComboFlow4DamageBonus;

        // 32 reactive effects
        internal static ConfigEntry<bool> EnableReactiveEffects;
        /// <summary>
        /// Default 1.08 with a 1..1.25 range. As a movement multiplier, the lower bound of 1
        /// matches an unchanged speed.
        /// </summary>
        internal static ConfigEntry<float> ReactiveKillSpeed;
        /// <summary>
        /// Default 4 seconds with a 1..15 range. The description ties it to a verified killing hit
        /// while the source status is present.
        /// </summary>
        internal static ConfigEntry<float> ReactiveKillDuration;
        /// <summary>
        /// Default 12 seconds with a 1..120 range. It spaces out Momentum grants independently of
        /// the 4-second duration above.
        /// </summary>
        internal static ConfigEntry<float> ReactiveKillCooldown;
        /// <summary>
        /// Default 3 health with a 0..20 range. The 0 lower bound lets the heal amount be set to
        /// nothing while the toggle stays on.
        /// </summary>
        internal static ConfigEntry<float> ReactiveBlockHeal;
        /// <summary>
        /// Default 20 seconds with a 1..120 range. It is the minimum gap between block-based heals.
        /// </summary>
        internal static ConfigEntry<float> ReactiveBlockCooldown;

        // 32 positioning
        internal static ConfigEntry<bool> EnableRearFlankAttack;
        /// <summary>
        /// Default 0.20 with a 0..0.5 range. By its description, a 100-damage hit from behind an
        /// alerted creature would deal 120. The flank bonus below defaults to 0.10 with a narrower
        /// 0..0.35 range.
        /// </summary>
        internal static ConfigEntry<float> RearAttackBonus;
        internal static ConfigEntry<float> FlankAttackBonus;

        // 32 shield bash
        internal static ConfigEntry<bool> EnableShieldBash;
        /// <summary>
        /// Default 15 stamina with a 0..60 range. Its description says it is spent when a valid
        /// bash begins.
        /// </summary>
        internal static ConfigEntry<float> ShieldBashStamina;
        /// <summary>
        /// Default 3 seconds with a 1..15 range. Its lower bound of 1 rules out a zero cooldown.
        /// </summary>
        internal static ConfigEntry<float> ShieldBashCooldown;
        /// <summary>
        /// Default 5 blunt damage with a 0..30 range. Its description says no extra weapon attack
        /// is triggered.
        /// </summary>
        internal static ConfigEntry<float> ShieldBashBluntDamage;
        /// <summary>
        /// Default 18 with a 0..40 range. Its description says bosses receive less than this base
        /// force.
        /// </summary>
        internal static ConfigEntry<float> ShieldBashPushForce;

        // Wind-up rotation and recovery timing
        internal static ConfigEntry<bool> EnableWindupRotationAssist;
        /// <summary>
        /// Default 1.10 with a 1..1.4 range. Its description says it multiplies the weapon-authored
        /// turning speed and is capped at 1.0 absolute, so an authored 0.5 would become 0.55, while
        /// 0.95 would be held at 1.0.
        /// </summary>
        internal static ConfigEntry<float> WindupRotationFactor;
        /// <summary>
        /// Default 0.22 seconds with a 0.05..1 range, which is shorter by default than the
        /// 0.35-second movement restore timer.
        /// </summary>
        internal static ConfigEntry<float> RecoveryRotationSeconds;

        /// <summary>
        /// Uses only plugin.Config from the Launch instance. The order arguments follow two
        /// schemes: entries that pass o-- receive the counter's current value and then lower it,
        /// while the rest pass fixed numbers.
        /// </summary>
        internal static void Initialize(Launch plugin)
        {
            // This is the running order counter. Because o-- passes the current value before
            // decrementing, KeepLoadedWeapons gets 100, EnableCombatFlow 99, and the last user,
            // AutoShieldIgnoredPrefabs, gets 84. Inserting, removing or reordering any o-- call
            // shifts the number of every later o-- entry.
            int o = 100;
            KeepLoadedWeapons = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Quality of Life", "Keep Crossbow and Grappling Hook Loaded", true,
                "Preserve the reload state of crossbows and Grappling Hook when holstered or unequipped. Automatically yields to Dreich KeepLoaded if installed.",
                o--));
            // Uses the fixed order 110 instead of o, so the counter is still 99 when
            // EnableCombatFlow is bound.
            CorrectTerrainMultiHit = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Quality of Life", "Correct Terrain Multi-Hit Penalty", true,
                "Exclude environmental contacts from multi-hit damage reduction on characters only. Mining, chopping and object hit logic remain vanilla.",
                110));
            // The description is built by concatenating two string literals. The order value here
            // is 99.
            EnableCombatFlow = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Enable Combat Flow", true,
                "Keep melee wind-up committed, then allow selected actions to cancel post-trigger recovery. " +
                "Also enables NORLAZO's conservative combat input buffer and recovery flow options.",
                o--));
            CancelRecoveryWithBlock = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Cancel Recovery With Block", true,
                "Allow Block to cancel a qualifying melee attack only after its authored attack trigger has fired.",
                o--));
            CancelRecoveryWithDodge = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Cancel Recovery With Dodge", true,
                "Allow AltDodge to cancel a qualifying melee recovery after the attack trigger.",
                o--));
            CancelRecoveryWithSprint = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Cancel Recovery With Sprint", true,
                "Allow Sprint/Run to cancel a qualifying melee recovery after the attack trigger.",
                o--));
            // From here some calls pass extra arguments after the order: a bool, an
            // AcceptableValueRange, and on this call a trailing true. Their effect is decided
            // inside ConfigurationManagerIntegration.Bind, not here.
            RecoveryCancelStaminaPercent = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Recovery Cancel Stamina Surcharge", 0.25f,
                "Additional stamina spent when cancelling recovery, expressed as a fraction of the attack's normal stamina cost.",
                o--, true, new AcceptableValueRange<float>(0f, 1f), true));
            RecoveryCancelDelaySeconds = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Minimum Recovery Cancel Delay Seconds", 0f,
                "Optional minimum time after the melee animation's attack trigger before a recovery action can cancel. 0 preserves previous NORLAZO timing. Does not remove stamina cost.",
                o--, true, new AcceptableValueRange<float>(0f, 0.3f)));
            EnableAttackInputBuffer = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Enable Attack Input Buffer", true,
                "Remember a primary/secondary attack input pressed during post-trigger recovery for a short window and submit it once vanilla can start the next attack.",
                o--));
            AttackInputBufferSeconds = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Attack Input Buffer Seconds", 0.15f,
                "Maximum time a buffered attack input remains valid.",
                o--, true, new AcceptableValueRange<float>(0.05f, 0.35f)));
            EnableRecoveryMovementSmoothing = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Enable Recovery Movement Smoothing", true,
                "Gradually return authored attack movement and rotation factors toward normal after the hit trigger, then restore the authored values when the attack ends.",
                o--));
            RecoveryMovementSeconds = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Recovery Movement Restore Seconds", 0.35f,
                "Time used to ease melee movement/rotation restrictions toward normal during recovery.",
                o--, true, new AcceptableValueRange<float>(0.05f, 1f)));
            // The fixed orders 109 and 108 place these two entries next to 110 without touching o,
            // which is still 89 when EnableVerticalMeleeAim is bound.
            EnableCloseContactCharacterAssist = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Quality of Life", "Close Contact Character Assist", true,
                "Character-only melee hit-ray margin. Does not add damage, change weapon range, or touch terrain/buildings. Requires in-game verification with Valheim 1.0.20.",
                109));
            CloseContactCharacterMargin = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Quality of Life", "Close Contact Character Margin", 0.1f,
                "Extra character hit-ray width (meters), hard-clamped to 0..0.15. Only applies during local melee hit evaluation.",
                108));
            EnableVerticalMeleeAim = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Enable Vertical Melee Aim", true,
                "Allow ordinary local-player melee attacks to follow targets above/below on slopes without changing authored horizontal range or attack origin.",
                o--));
            VerticalMeleeMaxAngle = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Vertical Melee Max Angle", 65f,
                "Minimum vertical hit angle NORLAZO permits for qualifying melee attacks. Existing attacks authored with a wider angle are never narrowed.",
                o--, true, new AcceptableValueRange<float>(0f, 90f)));
            PreventUnarmedObjectAttacks = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Quality of Life", "Prevent Unarmed Object Attacks", true,
                "Prevent the local player from accidentally punching hovered build/interactable objects while effectively unarmed. Creatures, mineables and terrain remain attackable.",
                o--));
            NoRangedAttackerStaggerOnParry = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Quality of Life", "No Ranged Attacker Stagger On Parry", true,
                "A successful block/parry of a ranged hit does not remotely stagger the ranged attacker. The projectile/hit is still blocked normally.",
                o--));

            // The combo entries use fixed orders 95 down to 89. The two window settings pass true
            // after the order, while the four Flow bonuses pass false.
            EnableCombatCombo = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Combo", "Enable Combat Combo", true,
                "Enable NORLAZO's universal four-stage combo chain for qualifying melee, ranged and magic attacks.",
                95));
            CombatComboWindowSeconds = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Combo", "Combo Status Window Seconds", 5f,
                "How long each earned combo stage remains available before expiring.",
                94, true, new AcceptableValueRange<float>(1f, 10f)));
            CombatComboActionWindowSeconds = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Combo", "Combo Launched Action Window Seconds", 3f,
                "How long NORLAZO waits for a launched attack to confirm a damaging character hit before abandoning that specific combo action context.",
                93, true, new AcceptableValueRange<float>(1f, 8f)));
            CombatComboFlow1ResourceDiscount = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Combo", "Flow I Resource Discount", 0.10f,
                "Fractional stamina/Eitr discount for the first combo stage.",
                92, false, new AcceptableValueRange<float>(0f, 0.5f), true));
            CombatComboFlow2StaggerBonus = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Combo", "Flow II Stagger Bonus", 0.10f,
                "Fractional stagger bonus for the second combo stage.",
                91, false, new AcceptableValueRange<float>(0f, 0.5f), true));
            CombatComboFlow3MobilityBonus = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Combo", "Flow III Mobility Bonus", 0.05f,
                "Fractional movement-speed bonus while the third combo stage is active.",
                90, false, new AcceptableValueRange<float>(0f, 0.5f), true));
            CombatComboFlow4DamageBonus = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Combo", "Flow IV Damage Bonus", 0.05f,
                "Fractional damage bonus for the fourth combo stage.",
                89, false, new AcceptableValueRange<float>(0f, 0.5f), true));

            // Reactive
            EnableReactiveEffects = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Reactive Effects", "Enable Dormant Reactive Effects", true,
                "Allows future equipment to activate NORLAZO reactive source statuses. No existing item grants them by default.",
                90));
            // The reactive tuning values use fixed orders 89 down to 85 under their own section
            // string.
            ReactiveKillSpeed = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Reactive Effects", "Kill Momentum Speed Multiplier", 1.08f,
                "Movement multiplier for the on-kill Momentum effect (requires its source status).",
                89, false, new AcceptableValueRange<float>(1f, 1.25f)));
            ReactiveKillDuration = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Reactive Effects", "Kill Momentum Duration", 4f,
                "Seconds of speed after a verified killing hit (requires its source status).",
                88, false, new AcceptableValueRange<float>(1f, 15f)));
            ReactiveKillCooldown = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Reactive Effects", "Kill Momentum Cooldown", 12f,
                "Minimum seconds between on-kill Momentum grants.",
                87, false, new AcceptableValueRange<float>(1f, 120f)));
            ReactiveBlockHeal = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Reactive Effects", "Block Renewal Heal", 3f,
                "Health restored on a valid block when its source status is equipped.",
                86, false, new AcceptableValueRange<float>(0f, 20f)));
            ReactiveBlockCooldown = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Reactive Effects", "Block Renewal Cooldown", 20f,
                "Minimum seconds between block-based heals.",
                85, false, new AcceptableValueRange<float>(1f, 120f)));

            // The positioning entries use fixed orders 100, 99 and 98. The rear and flank bonuses
            // also pass a trailing true after their ranges.
            EnableRearFlankAttack = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "32 - Combat - Positioning", "Enable Rear and Flank Attacks", true,
                "Apply small positional melee bonuses against alert hostile creatures. Does not stack with vanilla unaware-target Backstab and does not affect ranged attacks, PvP or tamed creatures.",
                100));
            RearAttackBonus = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "32 - Combat - Positioning", "Rear Attack Bonus", 0.20f,
                "Extra melee damage from behind an alerted creature (fraction).", 99, false, new AcceptableValueRange<float>(0f, 0.5f), true));
            FlankAttackBonus = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "32 - Combat - Positioning", "Flank Attack Bonus", 0.10f,
                "Extra melee damage from the side of an alerted creature (fraction).", 98, false, new AcceptableValueRange<float>(0f, 0.35f), true));
            // This is the only toggle in the class that defaults to false. The four shield bash
            // values that follow use orders 99 down to 96 in the same section.
            EnableShieldBash = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "32 - Combat - Shield Bash", "Enable Shield Bash", false,
                "Experimental. Requires a shieldbash_bal state/trigger on the player Animator and one NORLAZO_ShieldBashHit animation event. Disabled until the Unity clip/controller is integrated.",
                100));
            ShieldBashStamina = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "32 - Combat - Shield Bash", "Stamina Cost", 15f,
                "Stamina consumed when a valid shield bash begins.", 99, false, new AcceptableValueRange<float>(0f, 60f)));
            ShieldBashCooldown = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "32 - Combat - Shield Bash", "Cooldown Seconds", 3f,
                "Minimum time between shield bashes.", 98, false, new AcceptableValueRange<float>(1f, 15f)));
            ShieldBashBluntDamage = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "32 - Combat - Shield Bash", "Blunt Damage", 5f,
                "Base blunt damage on contact. No extra weapon attack is triggered.", 97, false, new AcceptableValueRange<float>(0f, 30f)));
            ShieldBashPushForce = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "32 - Combat - Shield Bash", "Push Force", 18f,
                "Base knockback force (bosses receive less).", 96, false, new AcceptableValueRange<float>(0f, 40f)));

            // Bound directly without Sync, so this class never hands this entry to
            // ServerSyncBridge. It still takes order 85 from the counter.
            AutoEquipRecentShield = ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Quality of Life", "Auto Equip Recent Shield", true,
                "Local QoL: when a one-handed weapon is equipped and the offhand is free, re-equip the most recently used shield. NORLAZO never replaces a torch/lantern/other occupied offhand and yields to ZenCombat and BrivovelDualMastery.",
                o--);
            // This call uses a string default and ends with order 84 and true, with no range
            // argument.
            AutoShieldIgnoredPrefabs = ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Quality of Life", "Auto Shield Ignored Prefabs",
                "KnifeButcher,Tankard,Tankard_dvergr,TankardAnniversary,TankardOdin",
                "Comma-separated one-handed prefab IDs that should not trigger recent-shield auto equip.",
                o--, true);

            // Rotation assist and recovery timing.
            EnableWindupRotationAssist = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Enable Windup Rotation Assist", true,
                "Small additive allowance to authored melee turning during wind-up. Uses existing Combat Flow movement ownership.",
                70));
            // The rotation entries use fixed orders 70, 69 and 68, which are below every other
            // order number in the Flow section.
            WindupRotationFactor = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Windup Rotation Allowance", 1.10f,
                "Multiplier of the weapon-authored turning speed; capped at 1.0 absolute. 1.0 preserves vanilla timing.",
                69, true, new AcceptableValueRange<float>(1f, 1.4f)));
            RecoveryRotationSeconds = Sync(ConfigurationManagerIntegration.Bind(plugin.Config,
                "32 - Combat - Flow", "Recovery Rotation Restore Seconds", 0.22f,
                "Separate easing duration for rotation after hit trigger; movement retains its previous timer.",
                68, true, new AcceptableValueRange<float>(0.05f, 1f)));
        }

        /// <summary>
        /// Registers the entry with ServerSyncBridge and returns the same instance, so each Bind
        /// result can be wrapped inline inside its field assignment. Being generic over T, one
        /// method serves bool, float and string entries.
        /// </summary>
        private static ConfigEntry<T> Sync<T>(ConfigEntry<T> entry)
        {
            ServerSyncBridge.AddConfigEntry(entry);
            return entry;
        }

        /// <summary>
        /// Only clears these static references; nothing here removes entries from plugin.Config or
        /// from ServerSyncBridge. Reading a field's Value after this and before the next Initialize
        /// throws NullReferenceException.
        /// </summary>
        internal static void Reset()
        {
            KeepLoadedWeapons = null; CorrectTerrainMultiHit = null;
            // Chained assignments are grouped by type. An assignment expression has the type of
            // its left side, so a ConfigEntry<float> field cannot sit in a chain of
            // ConfigEntry<bool> fields. A new field must join a chain of its own type or get its
            // own statement.
            EnableCombatFlow = CancelRecoveryWithBlock = CancelRecoveryWithDodge = CancelRecoveryWithSprint = null;
            RecoveryCancelStaminaPercent = RecoveryCancelDelaySeconds = null;
            EnableAttackInputBuffer = null; AttackInputBufferSeconds = null;
            EnableRecoveryMovementSmoothing = null; RecoveryMovementSeconds = null;
            EnableCloseContactCharacterAssist = null; CloseContactCharacterMargin = null;
            EnableVerticalMeleeAim = null; VerticalMeleeMaxAngle = null;
            PreventUnarmedObjectAttacks = null; NoRangedAttackerStaggerOnParry = null; AutoEquipRecentShield = null;
            AutoShieldIgnoredPrefabs = null;
            EnableCombatCombo = null; CombatComboWindowSeconds = null; CombatComboActionWindowSeconds = null;
            CombatComboFlow1ResourceDiscount = CombatComboFlow2StaggerBonus =
            CombatComboFlow3MobilityBonus = CombatComboFlow4DamageBonus = null;
            EnableReactiveEffects = null; ReactiveKillSpeed = ReactiveKillDuration = ReactiveKillCooldown = null; ReactiveBlockHeal = ReactiveBlockCooldown = null;
            EnableRearFlankAttack = null; RearAttackBonus = FlankAttackBonus = null;
            EnableShieldBash = null; ShieldBashStamina = ShieldBashCooldown = ShieldBashBluntDamage = ShieldBashPushForce = null;
            // Every field declared on the class is set to null somewhere in this method, including
            // the two that skip Sync.
            EnableWindupRotationAssist = null; WindupRotationFactor = null; RecoveryRotationSeconds = null;
        }
    }
}
