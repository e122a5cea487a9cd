/*
 * Adjusts how the local player's melee swings and crossbows behave when the Survival feature gate
 * is on. Each path returns early when ZenCombatCompatibility, DreichKeepLoadedLoaded or
 * PathOfValheimanCompatibility reports that it handles the same behaviour. The close-contact
 * assist is a pair of calls: Begin widens one attack's per-character ray width and returns a
 * scope, and End uses that scope to put the old width back. The crossbow methods share one
 * custom-data key on the item: a loaded state is saved as "true" before unequip and reset to
 * "false" on attack, then read back to report or restore the loaded state.
 */
using System;
using BepInEx.Configuration;
using Brivovel.Alchemy;
using Brivovel.Core.Configuration;
using Brivovel.Core.Compatibility;
using Brivovel.Features.Combat;
using UnityEngine;

namespace Brivovel.Features
{
    internal static class GeneralCombatService
    {
        /// <summary>
        /// Goes up by one for each swing whose width Begin raised and is never reset here;
        /// CloseContactAdjustedSwings exposes it read-only.
        /// </summary>
        private static int _closeContactAdjustedSwings;
        /// <summary>
        /// Resolved once, when the type initializes, by parsing the enum member name. If the parse
        /// fails it holds int.MinValue, so the skill comparison in Begin never matches.
        /// </summary>
        private static readonly int WoodCuttingSkillId = ResolveWoodCuttingSkillId();

        /// <summary>
        /// Holds one widening: the attack, its width before and after, and whether Begin changed
        /// it. The default value has Changed false, which makes End do nothing.
        /// </summary>
        internal struct CloseContactScope
        {
            internal Attack Attack;
            internal float OriginalCharacterWidth;
            internal float AppliedCharacterWidth;
            internal bool Changed;
        }

        private static int ResolveWoodCuttingSkillId()
            => Enum.TryParse(nameof(Skills.SkillType.WoodCutting), true, out Skills.SkillType skill)
                ? (int)skill
                : int.MinValue;

        internal static int CloseContactAdjustedSwings => _closeContactAdjustedSwings;

        /// <summary>
        /// Only raises the width and never lowers it. For example, with a margin of 0.10 and an
        /// original width of 0.02, the width is set to 0.10, the counter goes up by one and the
        /// scope holds 0.02 and 0.10. With an original width of 0.12, nothing changes and the
        /// default scope comes back.
        /// </summary>
        internal static CloseContactScope BeginCloseContactAssist(Attack attack)
        {
            CloseContactScope scope = default;
            // Defensive skip: ZenCombat implements its own close-contact assist.
            if (attack == null || ZenCombatCompatibility.IsLoaded() ||
                !FeatureGate.Enabled(RuntimeFeature.Survival) ||
                CombatConfig.EnableCloseContactCharacterAssist == null ||
                !CombatConfig.EnableCloseContactCharacterAssist.Value ||
                attack.m_attackType == Attack.AttackType.Area)
                return scope;

            Player player = attack.m_character as Player;
            if (player == null || player != Player.m_localPlayer ||
                !CombatFlowService.IsSafeMelee(player, attack) || player.IsDead() || player.IsStaggering())
                return scope;

            ItemDrop.ItemData weapon = attack.m_weapon ?? player.GetCurrentWeapon();
            if (weapon == null || weapon.m_shared == null ||
                weapon.m_shared.m_skillType == Skills.SkillType.Pickaxes ||
                weapon.m_shared.m_skillType == Skills.SkillType.None ||
                (int)weapon.m_shared.m_skillType == WoodCuttingSkillId)
                return scope;

            // A null config entry falls back to 0.10, and the value is clamped to the range 0 to
            // 0.15, so 0.3 becomes 0.15. A NaN or zero margin turns the assist off.
            float configured = Mathf.Clamp(
                CombatConfig.CloseContactCharacterMargin?.Value ?? 0.10f,
                0f, 0.15f);
            if (float.IsNaN(configured) || configured <= 0f)
                return scope;

            float original = attack.m_attackRayWidthCharExtra;
            // Skips widths that are not finite or are negative, and any width already at or above
            // the margin.
            if (float.IsNaN(original) || float.IsInfinity(original) || original < 0f || original >= configured)
                return scope;

            scope.Attack = attack;
            scope.OriginalCharacterWidth = original;
            scope.AppliedCharacterWidth = configured;
            scope.Changed = true;
            attack.m_attackRayWidthCharExtra = configured;
            _closeContactAdjustedSwings++;
            return scope;
        }

        internal static void EndCloseContactAssist(CloseContactScope scope)
        {
            if (!scope.Changed || scope.Attack == null) return;
            // Restores the old width only when the attack still holds the value Begin wrote, so a
            // width that other code set in between is left alone.
            if (scope.Attack.m_attackRayWidthCharExtra == scope.AppliedCharacterWidth)
                scope.Attack.m_attackRayWidthCharExtra = scope.OriginalCharacterWidth;
        }

        internal static void PrepareMeleeAttack(Attack attack)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.Survival)) return;
            if (attack == null || ZenCombatCompatibility.IsLoaded()) return;
            if (!(attack.m_character is Player player) || player != Player.m_localPlayer) return;
            // Raises m_maxYAngle to at least the configured angle and never lowers it. A null
            // entry means 65, clamped to the range 0 to 90. For example, 30 becomes 65, while 80
            // stays 80.
            if (CombatConfig.EnableVerticalMeleeAim != null && CombatConfig.EnableVerticalMeleeAim.Value)
            {
                if (!CombatFlowService.IsSafeMelee(player, attack)) return;
                float configuredAngle = Mathf.Clamp(CombatConfig.VerticalMeleeMaxAngle?.Value ?? 65f, 0f, 90f);
                attack.m_maxYAngle = Mathf.Max(attack.m_maxYAngle, configuredAngle);
            }
        }

        /// <summary>
        /// Changes the caller's result only to false, and only for the local player who is blocking
        /// with m_attackTowardsPlayerLookDir set. Runs when either the Survival gate or the
        /// Equipment gate is on.
        /// </summary>
        internal static void ApplyAlwaysRotateCamera(Player player, ref bool result)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.Survival) && !FeatureGate.Enabled(RuntimeFeature.Equipment))
                return;
            if (player == null || ZenCombatCompatibility.IsLoaded())
                return;
            if (player != Player.m_localPlayer) return;
            if (player.IsBlocking() && player.m_attackTowardsPlayerLookDir) result = false;
        }

        /// <summary>
        /// Marks the current crossbow as unloaded once an attack resets, so ApplySavedLoadedState
        /// and RestoreLoadedWeapon do not later report or restore a shot that was already spent.
        /// </summary>
        internal static void ResetLoadedState(Attack attack)
        {
            // A null KeepLoadedWeapons entry counts as enabled, so only the Survival gate is then
            // needed; the crossbow methods below repeat this same check.
            bool keepLoadedWeapons = FeatureGate.Enabled(RuntimeFeature.Survival) &&
                (CombatConfig.KeepLoadedWeapons == null ||
                CombatConfig.KeepLoadedWeapons.Value);
            if (!keepLoadedWeapons)
                return;
            if (ExternalGameplayCompatibilityService.DreichKeepLoadedLoaded) return;
            if (attack == null || attack.m_character == null) return;
            if (attack.m_character != Player.m_localPlayer) return;
            ItemDrop.ItemData weapon = attack.m_character.GetCurrentWeapon();
            if (!IsCrossbowItem(weapon)) return;
            if (PathOfValheimanCompatibility.OwnsCrossbowState(weapon)) return;
            weapon.m_customData[CrossbowLoadedKey] = "false";
        }

        internal static void BeforeUnequipItem(Humanoid humanoid, ItemDrop.ItemData item, bool triggerEquipEffects)
        {
            bool keepLoadedWeapons = FeatureGate.Enabled(RuntimeFeature.Survival) &&
                (CombatConfig.KeepLoadedWeapons == null ||
                CombatConfig.KeepLoadedWeapons.Value);
            if (!keepLoadedWeapons)
                return;
            if (ExternalGameplayCompatibilityService.DreichKeepLoadedLoaded) return;
            if (humanoid == null || item == null) return;
            Player player = Player.m_localPlayer;
            // Skipped while the local player's m_isLoading flag is set.
            if (player == null || humanoid != player || player.m_isLoading) return;
            if (!IsCrossbowItem(item) || PathOfValheimanCompatibility.OwnsCrossbowState(item)) return;
            // Saves "true" only when the humanoid reports a loaded weapon right now.
            if (!humanoid.IsWeaponLoaded()) return;
            item.m_customData[CrossbowLoadedKey] = "true";
        }

        /// <summary>
        /// The key that all four crossbow methods share. Its value is compared to "true" ignoring
        /// case, and any other value, "false" included, means not loaded.
        /// </summary>
        private const string CrossbowLoadedKey = "bal_cbow_loaded";

        /// <summary>
        /// Only changes result from false to true. A result that is already true, or a missing or
        /// non-"true" saved value, leaves it as it was.
        /// </summary>
        internal static void ApplySavedLoadedState(Humanoid humanoid, ref bool result)
        {
            bool keepLoadedWeapons = FeatureGate.Enabled(RuntimeFeature.Survival) &&
                (CombatConfig.KeepLoadedWeapons == null ||
                CombatConfig.KeepLoadedWeapons.Value);
            if (result ||
                !keepLoadedWeapons ||
                humanoid == null)
                return;
            if (ExternalGameplayCompatibilityService.DreichKeepLoadedLoaded) return;
            ItemDrop.ItemData weapon = humanoid.GetCurrentWeapon();
            if (!IsCrossbowItem(weapon) || PathOfValheimanCompatibility.OwnsCrossbowState(weapon) || weapon.m_customData == null) return;
            if (weapon.m_customData.TryGetValue(CrossbowLoadedKey, out string loaded) && string.Equals(loaded, "true", StringComparison.OrdinalIgnoreCase))
            {
                result = true;
            }
        }

        internal static void RestoreLoadedWeapon(Humanoid humanoid, ItemDrop.ItemData item)
        {
            if (humanoid == null || item == null || humanoid != Player.m_localPlayer)
                return;
            bool keepLoadedWeapons = FeatureGate.Enabled(RuntimeFeature.Survival) &&
                (CombatConfig.KeepLoadedWeapons == null ||
                CombatConfig.KeepLoadedWeapons.Value);
            if (!keepLoadedWeapons ||
                (ExternalGameplayCompatibilityService.DreichKeepLoadedLoaded) ||
                !IsCrossbowItem(item) || PathOfValheimanCompatibility.OwnsCrossbowState(item) ||
                item.m_customData == null) return;
            // The cast to Player holds because humanoid was checked above to be the local player.
            if (item.m_customData.TryGetValue(CrossbowLoadedKey, out string loaded) && string.Equals(loaded, "true", StringComparison.OrdinalIgnoreCase))
            {
#pragma warning disable Publicizer001
                ((Player)humanoid).SetWeaponLoaded(item);
#pragma warning restore Publicizer001
            }
        }

        internal static void ApplyWeaponOil(HitData hit)
        {
            AlchemyWeaponOilService.Apply(hit);
        }

        /// <summary>
        /// An item counts as a crossbow when its attack needs a reload and it either uses the
        /// Crossbows skill or fires a projectile prefab that has a component named
        /// "GrapplingPoint". Any weapon whose attack does not need a reload is rejected first.
        /// </summary>
        internal static bool IsCrossbowItem(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            Attack attack = item.m_shared.m_attack;
            if (attack == null || !attack.m_requiresReload) return false;
            if (item.m_shared.m_skillType == Skills.SkillType.Crossbows) return true;
            GameObject prefab = attack.m_attackProjectile;
            return prefab != null && prefab.GetComponent("GrapplingPoint") != null;
        }
    }
}
