/*
 * Creates and holds the movement settings for Eitr fallback, Arcane Step, Water Stride,
 * Featherfall, sprint-jump boost, step assist and ledge climbing. Initialize binds every entry
 * into the plugin's config under the "31 - Movement" section through
 * ConfigurationManagerIntegration.Bind. It passes all entries except the Arcane Step key through
 * Sync, which hands them to ServerSyncBridge. Other movement code reads these static fields, so
 * Initialize has to run before they are read. Reset puts them all back to null, which is why
 * readers such as SprintJumpBoostService use null-conditional access with fallback values.
 */
using BepInEx.Configuration;
using Brivovel.Core;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features.Movement
{
    /// <summary>
    /// Static holder whose fields stay null until Initialize assigns them, and become null again
    /// after Reset.
    /// </summary>
    internal static class MovementConfig
    {
        /// <summary>
        /// Master toggle for the Eitr fallback. The four per-action toggles below are separate
        /// entries with their own keys.
        /// </summary>
        internal static ConfigEntry<bool> EnableEitrTraversal;
        internal static ConfigEntry<bool> EnableEitrSprint;
        internal static ConfigEntry<bool> EnableEitrJump;
        internal static ConfigEntry<bool> EnableEitrSneak;
        internal static ConfigEntry<bool> EnableEitrSwim;
        /// <summary>
        /// Its description reads each multiplier as Eitr per missing Stamina point for its action,
        /// so 2 with 5 Stamina short would mean 10 Eitr. All four share the bound range 0.1 to 10.
        /// </summary>
        internal static ConfigEntry<float> EitrSprintMultiplier;
        internal static ConfigEntry<float> EitrJumpMultiplier;
        internal static ConfigEntry<float> EitrSneakMultiplier;
        internal static ConfigEntry<float> EitrSwimMultiplier;
        internal static ConfigEntry<bool> EnableArcaneStep;
        /// <summary>
        /// The only entry that is a KeyCode and the only one not passed through Sync, so each
        /// client keeps its own value. Its description says KeyCode.None turns the shortcut off.
        /// </summary>
        internal static ConfigEntry<KeyCode> ArcaneStepKey;
        internal static ConfigEntry<float> ArcaneStepCost;
        internal static ConfigEntry<float> ArcaneStepSpeed;
        internal static ConfigEntry<float> ArcaneStepCooldown;
        internal static ConfigEntry<bool> EnableWaterStride;
        internal static ConfigEntry<bool> WaterStrideConsumeEitr;
        internal static ConfigEntry<float> WaterStrideEitrMultiplier;
        /// <summary>
        /// Zero, the default, selects the multiplier-based rate per its description, and any
        /// positive value gives a fixed Eitr per second. The 0 to 100 range is what lets 0 be
        /// stored here.
        /// </summary>
        internal static ConfigEntry<float> WaterStrideEitrPerSecondOverride;
        internal static ConfigEntry<float> WaterStrideStaminaMultiplier;
        internal static ConfigEntry<float> WaterStrideRunSpeed;
        internal static ConfigEntry<bool> EnableFeatherfall;
        internal static ConfigEntry<bool> FeatherfallConsumeEitr;
        internal static ConfigEntry<float> FeatherfallEitrPerSecond;
        internal static ConfigEntry<float> FeatherfallTerminalSpeed;
        internal static ConfigEntry<bool> EnableSprintJumpBoost;
        /// <summary>
        /// These are fractions, not percentages: 0.05 means 5%. SprintJumpBoostService clamps the
        /// values it reads to 0 to 0.12 and 0 to 0.05, the same bounds bound here.
        /// </summary>
        internal static ConfigEntry<float> SprintJumpForwardBoost;
        internal static ConfigEntry<float> SprintJumpVerticalBoost;
        internal static ConfigEntry<float> SprintJumpStaminaMultiplier;
        internal static ConfigEntry<bool> EnableStepAssist;
        /// <summary>
        /// Three separate step heights for walk, jog and sprint. Their ranges overlap, so binding
        /// alone does not keep walk at or below jog, or jog at or below sprint.
        /// </summary>
        internal static ConfigEntry<float> StepWalkHeight;
        internal static ConfigEntry<float> StepJogHeight;
        internal static ConfigEntry<float> StepSprintHeight;
        internal static ConfigEntry<bool> EnableLedgeClimb;
        /// <summary>
        /// The minimum range of 0.2 to 2.5 overlaps the maximum range of 0.3 to 3, so a stored
        /// maximum can sit below the stored minimum unless the code that reads them checks it.
        /// </summary>
        internal static ConfigEntry<float> LedgeMinHeight;
        internal static ConfigEntry<float> LedgeMaxHeight;
        internal static ConfigEntry<float> LedgeReach;
        /// <summary>
        /// Swimming uses its own height and reach entries, apart from the ground ledge values
        /// above.
        /// </summary>
        internal static ConfigEntry<float> SwimLedgeMinHeight;
        internal static ConfigEntry<float> SwimLedgeMaxHeight;
        internal static ConfigEntry<float> SwimLedgeReach;
        internal static ConfigEntry<float> LedgeStaminaCost;
        internal static ConfigEntry<float> LedgeDuration;

        internal static void Initialize(Launch plugin)
        {
            // Post-decremented on every Bind call, so the first entry gets 100, the next 99, and
            // the 41st and last gets 60. Inserting an entry shifts the value of every entry after
            // it.
            int order = 100;
            // Arguments are the config file, section, key, default, description and ordering
            // value. BepInEx identifies an entry by section and key, so renaming either string
            // binds a fresh entry and ignores values saved under the old name.
            EnableEitrTraversal = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Enable Eitr Locomotion", true, "Allow Eitr to replace exhausted Stamina for Sprint, Jump, Sneak and Swim only.", order--));
            EnableEitrSprint = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Enable Eitr Sprint Fallback", true, "Sprint can use Eitr after Stamina is insufficient.", order--));
            EnableEitrJump = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Enable Eitr Jump Fallback", true, "A normal jump can use Eitr when Stamina is insufficient; no extra jump.", order--));
            EnableEitrSneak = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Enable Eitr Sneak Fallback", true, "Sneak can use Eitr after Stamina is insufficient.", order--));
            EnableEitrSwim = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Enable Eitr Swim Fallback", true, "Swim can use Eitr after Stamina is insufficient; Water Stride itself still requires Stamina.", order--));
            // Numeric entries also pass a true flag and an AcceptableValueRange that gives the
            // bounds for that setting, here 0.1 to 10.
            EitrSprintMultiplier = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Eitr Sprint Cost Multiplier", 2f, "Eitr per missing Sprint Stamina point.", order--, true, new AcceptableValueRange<float>(0.1f, 10f)));
            EitrJumpMultiplier = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Eitr Jump Cost Multiplier", 1f, "Eitr per missing Jump Stamina point.", order--, true, new AcceptableValueRange<float>(0.1f, 10f)));
            EitrSneakMultiplier = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Eitr Sneak Cost Multiplier", 2f, "Eitr per missing Sneak Stamina point.", order--, true, new AcceptableValueRange<float>(0.1f, 10f)));
            EitrSwimMultiplier = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Eitr Swim Cost Multiplier", 2f, "Eitr per missing Swim Stamina point; not used to pay Water Stride sprint Stamina.", order--, true, new AcceptableValueRange<float>(0.1f, 10f)));
            EnableArcaneStep = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Enable Arcane Step", true, "Hold Alt during a normal dodge to boost movement using Eitr.", order--));
            // Written out in full because it is not wrapped in Sync; its value stays local while
            // the toggle, cost, speed and cooldown around it are synced.
            ArcaneStepKey = ConfigurationManagerIntegration.Bind(
                plugin.Config,
                "31 - Movement",
                "Arcane Step Modifier Key",
                KeyCode.LeftAlt,
                "Local keybind. Hold during a normal dodge; None disables the shortcut. Ability costs and toggle remain server-synced.",
                order--);
            // Cost is bounded 1 to 100, so a boosted dodge can never be set to free.
            ArcaneStepCost = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Arcane Step Eitr Cost", 15f, "Eitr cost of a boosted dodge.", order--, true, new AcceptableValueRange<float>(1f, 100f)));
            ArcaneStepSpeed = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Arcane Step Planar Speed", 9f, "Planar speed applied during Arcane Step; does not teleport through walls.", order--, true, new AcceptableValueRange<float>(2f, 14f)));
            ArcaneStepCooldown = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Arcane Step Cooldown", 3f, "Seconds between Arcane Step boosts.", order--, true, new AcceptableValueRange<float>(0.25f, 15f)));
            // Its description counts native swim Stamina toward the sprint cost rather than adding
            // to it. The Eitr toggle, multiplier, override and Stamina multiplier that follow tune
            // this feature.
            EnableWaterStride = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Enable Water Stride", true, "Hold Sprint at the water surface: pay actual sprint Stamina and Eitr in parallel. Native swim Stamina expenditure counts toward the sprint cost.", order--));
            WaterStrideConsumeEitr = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Water Stride Consume Eitr", true, "Pay Eitr in addition to sprint Stamina while Water Stride is active.", order--));
            WaterStrideEitrMultiplier = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Water Stride Eitr Sprint Cost Multiplier", 2f, "Default Eitr/sec = 2x the current sprint Stamina/sec. Use the override below for a fixed Eitr/sec instead.", order--, true, new AcceptableValueRange<float>(0.1f, 10f)));
            WaterStrideEitrPerSecondOverride = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Water Stride Fixed Eitr Per Second Override", 0f, "0 = dynamic 2x sprint cost by default; positive value = fixed Eitr per second. Legacy 'Water Stride Eitr Per Second' is not used.", order--, true, new AcceptableValueRange<float>(0f, 100f)));
            WaterStrideStaminaMultiplier = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Water Stride Sprint Stamina Multiplier", 1f, "Total targeted movement Stamina/sec relative to ordinary sprint. Native swimming expenditure is counted before supplementing it.", order--, true, new AcceptableValueRange<float>(0.1f, 3f)));
            WaterStrideRunSpeed = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Water Stride Surface Speed", 6f, "Target minimum planar speed while Water Stride is active.", order--, true, new AcceptableValueRange<float>(2f, 10f)));
            // Its description says powered landings cap fall damage at half of base. Eitr use is
            // toggled separately just below, so the feature can run without spending Eitr.
            EnableFeatherfall = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Enable Featherfall", true, "Hold Jump during descent to slow downward velocity; powered landings cap fall damage at 50% of base. Eitr consumption has its own toggle and rate. No flight or extra jump.", order--));
            FeatherfallConsumeEitr = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Featherfall Consume Eitr", true, "When disabled Featherfall still works but spends no Eitr.", order--));
            FeatherfallEitrPerSecond = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Featherfall Eitr Per Second", 5f, "Eitr spent per second while descending with Featherfall.", order--, true, new AcceptableValueRange<float>(0.1f, 30f)));
            // The limit on downward speed in metres per second while Featherfall is powered,
            // bounded 2 to 10.
            FeatherfallTerminalSpeed = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Featherfall Maximum Descent Speed", 4f, "Maximum downward speed while Featherfall is actively powered (metres/second).", order--, true, new AcceptableValueRange<float>(2f, 10f)));
            EnableSprintJumpBoost = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Enable Sprint Jump Boost", true, "Extends a single grounded sprint jump; costs extra Stamina by the configured jump multiplier. No extra air jump.", order--));
            SprintJumpForwardBoost = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Sprint Jump Forward Boost", 0.05f, "Additional launch speed in the grounded movement direction (0.05 = 5%).", order--, true, new AcceptableValueRange<float>(0f, 0.12f)));
            SprintJumpVerticalBoost = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Sprint Jump Vertical Boost", 0.05f, "Small extra upward launch velocity (0.05 = 5%). Does not suppress fall damage.", order--, true, new AcceptableValueRange<float>(0f, 0.05f)));
            // Bounded 1 to 3, so it never lowers the cost. Per its description, 1.5 on a normal
            // jump cost of 10 Stamina would mean 15.
            SprintJumpStaminaMultiplier = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Sprint Jump Stamina Cost Multiplier", 1.5f, "Only for successful sprint-boost-eligible jumps: 1.5 = 50% more than normal jump Stamina cost.", order--, true, new AcceptableValueRange<float>(1f, 3f)));
            // Step assist is described as costing no Stamina, unlike ledge climbing, which has its
            // own cost entry further down.
            EnableStepAssist = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Enable Automatic Step Assist", true, "Automatically step onto small grounded obstacles without jumping or spending stamina. This complements, but does not replace, contextual ledge climbing.", order--));
            StepWalkHeight = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Walk Step Height", 0.6f, "Maximum automatic step height in metres at low movement speed.", order--, true, new AcceptableValueRange<float>(0.15f, 1.5f)));
            StepJogHeight = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Jog Step Height", 0.9f, "Maximum automatic step height in metres while moving at normal jogging speed.", order--, true, new AcceptableValueRange<float>(0.2f, 1.8f)));
            StepSprintHeight = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Sprint Step Height", 1.2f, "Maximum automatic step height in metres at high movement speed.", order--, true, new AcceptableValueRange<float>(0.25f, 2f)));
            EnableLedgeClimb = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Enable Contextual Ledge Climb", true, "Use the normal Jump input to climb a reachable ledge, including while swimming. Ordinary jumping is unchanged when no valid ledge exists.", order--));
            LedgeMinHeight = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Minimum Ledge Height", 0.55f, "Minimum vertical ledge height in metres.", order--, true, new AcceptableValueRange<float>(0.2f, 2.5f)));
            // The description relies on runtime validation elsewhere to keep this above the
            // minimum, since these bounds do not guarantee it.
            LedgeMaxHeight = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Maximum Ledge Height", 1.85f, "Maximum vertical ledge height in metres. Runtime validation also keeps this above the configured minimum.", order--, true, new AcceptableValueRange<float>(0.3f, 3f)));
            LedgeReach = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Ledge Reach", 0.85f, "Maximum forward reach used by ledge detection.", order--, true, new AcceptableValueRange<float>(0.35f, 1.8f)));
            SwimLedgeMinHeight = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Swim Exit Minimum Height", 0.2f, "Minimum height above the swimmer's origin to climb out of water.", order--, true, new AcceptableValueRange<float>(0.1f, 2f)));
            SwimLedgeMaxHeight = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Swim Exit Maximum Height", 3.5f, "Separate maximum elevation above the swimming character origin (which is below the water surface).", order--, true, new AcceptableValueRange<float>(1f, 5f)));
            SwimLedgeReach = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Swim Exit Reach", 1.65f, "Separate bank/ledge detection reach while swimming.", order--, true, new AcceptableValueRange<float>(0.5f, 2.5f)));
            // The range allows 0, which makes a ledge climb free; per its description the cost
            // applies only once a climb actually starts.
            LedgeStaminaCost = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Ledge Stamina Cost", 8f, "Stamina spent when a climb actually starts.", order--, true, new AcceptableValueRange<float>(0f, 100f)));
            // Seconds for the climb movement, bounded 0.12 to 1.25.
            LedgeDuration = Sync(ConfigurationManagerIntegration.Bind(plugin.Config, "31 - Movement", "Ledge Climb Duration", 0.34f, "Seconds used for the contextual climb movement.", order--, true, new AcceptableValueRange<float>(0.12f, 1.25f)));
        }

        /// <summary>
        /// Registers the entry with ServerSyncBridge and returns the same instance, so each field
        /// can be bound, registered and assigned in one expression.
        /// </summary>
        private static ConfigEntry<T> Sync<T>(ConfigEntry<T> entry)
        {
            ServerSyncBridge.AddConfigEntry(entry);
            return entry;
        }

        /// <summary>
        /// Clears only these static references and does nothing else to the config file or the sync
        /// bridge. Any field added above must also be bound in Initialize and nulled here.
        /// </summary>
        internal static void Reset()
        {
            EnableEitrTraversal = null;
            EnableEitrSprint = null;
            EnableEitrJump = null;
            EnableEitrSneak = null;
            EnableEitrSwim = null;
            EitrSprintMultiplier = null;
            EitrJumpMultiplier = null;
            EitrSneakMultiplier = null;
            EitrSwimMultiplier = null;
            EnableArcaneStep = null;
            ArcaneStepKey = null;
            ArcaneStepCost = null;
            ArcaneStepSpeed = null;
            ArcaneStepCooldown = null;
            EnableWaterStride = null;
            WaterStrideConsumeEitr = null;
            WaterStrideEitrMultiplier = null;
            WaterStrideEitrPerSecondOverride = null;
            WaterStrideStaminaMultiplier = null;
            WaterStrideRunSpeed = null;
            EnableFeatherfall = null;
            FeatherfallConsumeEitr = null;
            FeatherfallEitrPerSecond = null;
            FeatherfallTerminalSpeed = null;
            EnableSprintJumpBoost = null;
            SprintJumpForwardBoost = null;
            SprintJumpVerticalBoost = null;
            SprintJumpStaminaMultiplier = null;
            EnableStepAssist = null;
            StepWalkHeight = null;
            StepJogHeight = null;
            StepSprintHeight = null;
            EnableLedgeClimb = null;
            LedgeMinHeight = null;
            LedgeMaxHeight = null;
            LedgeReach = null;
            SwimLedgeMinHeight = null;
            SwimLedgeMaxHeight = null;
            SwimLedgeReach = null;
            LedgeStaminaCost = null;
            LedgeDuration = null;
        }
    }
}
