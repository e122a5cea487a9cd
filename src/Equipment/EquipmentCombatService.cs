/*
 * Adjusts the local player's movement speed, melee attack setup and choice of blocking item when
 * the Equipment feature is enabled. ApplyJogSpeed and IncludeTwoHandedBlocker change a result
 * passed by reference and leave it alone when their checks fail. BeforeMeleeAttack may clear a
 * harpoon's attack status effect and hands back a HarpoonAttackState. That state must later be
 * passed to RestoreHarpoonAttackState, the only place the effect is put back.
 */
using Brivovel.Core.Configuration;

namespace Brivovel.Equipment
{
    internal static class EquipmentCombatService
    {
        /// <summary>
        /// Draw times at or below this are treated as zero.
        /// </summary>
        private const float FloatEpsilon = 0.0001f;
        private const float ActiveDrawOrReloadSlowFactor = 0.50f;
        private const int ReloadMinorActionType = 2;

        private static bool IsPositive(float value)
        {
            return value > FloatEpsilon;
        }

        private static bool IsLocalPlayer(Player player)
        {
            return player != null && player == Player.m_localPlayer;
        }

        private static bool TryGetPlayer(Character character, out Player player)
        {
            player = character as Player;
            return player != null;
        }

        private static bool TryGetShared(
            ItemDrop.ItemData item,
            out ItemDrop.ItemData.SharedData shared)
        {
            shared = null;
            if (item == null || item.m_shared == null)
                return false;

            shared = item.m_shared;
            return true;
        }

        private static float SanitizeFloat(float value, float fallback)
        {
            return float.IsNaN(value) || float.IsInfinity(value)
                ? fallback
                : value;
        }

        /// <summary>
        /// While drawing or reloading the speed is halved, so 1.2 becomes 0.6. The result is then
        /// forced to a usable number: NaN or infinity becomes 1 and negatives become 0. None of
        /// this runs for other players, for dead players or with the feature off.
        /// </summary>
        internal static void ApplyJogSpeed(Player player, ref float result)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.Equipment)
                || !IsLocalPlayer(player)
                || player.IsDead())
                return;

            if (IsDrawingOrReloading(player))
                result *= ActiveDrawOrReloadSlowFactor;

            result = SanitizeFloat(result, 1f);
            if (result < 0f) result = 0f;
        }

        /// <summary>
        /// A positive draw time is enough. Otherwise only the first queued minor action is checked:
        /// it must have the ReloadMinorActionType type and target the weapon currently held, and
        /// that weapon's primary or secondary attack must require a reload.
        /// </summary>
        private static bool IsDrawingOrReloading(Player player)
        {
            if (IsPositive(player.m_attackDrawTime)) return true;
            if (player.m_actionQueue == null || player.m_actionQueue.Count == 0)
                return false;

            Player.MinorActionData action = player.m_actionQueue[0];
            if (action == null || action.m_type != (Player.MinorActionData.ActionType)ReloadMinorActionType)
                return false;

            ItemDrop.ItemData current = player.GetCurrentWeapon();
            ItemDrop.ItemData.SharedData shared;
            if (current == null || action.m_item != current
                || !TryGetShared(current, out shared))
                return false;

            return (shared.m_attack != null && shared.m_attack.m_requiresReload)
                || (shared.m_secondaryAttack != null
                    && shared.m_secondaryAttack.m_requiresReload);
        }

        /// <summary>
        /// Sets state to null first so the caller always receives a defined value. The harpoon
        /// check below does not look at who is attacking, while the aim changes further down apply
        /// only to the local player.
        /// </summary>
        internal static void BeforeMeleeAttack(Attack attack, ref HarpoonAttackState state)
        {
            state = null;
            if (!FeatureGate.Enabled(RuntimeFeature.Equipment) || attack == null)
                return;

            // A harpoon without a projectile drops its attack status effect for this
            // attack; RestoreHarpoonAttackState puts it back.
            ItemDrop.ItemData.SharedData projectileWeapon;
            if (TryGetShared(attack.m_weapon, out projectileWeapon)
                && EquipmentRuntime.IsHarpoon(projectileWeapon)
                && attack.m_attackProjectile == null)
            {
                state = new HarpoonAttackState
                {
                    Shared = projectileWeapon,
                    OriginalStatusEffect = projectileWeapon.m_attackStatusEffect,
                    Mutated = true
                };
                projectileWeapon.m_attackStatusEffect = null;
            }

            if (attack.m_character == null)
                return;

            Player player;
            if (!TryGetPlayer(attack.m_character, out player) || !IsLocalPlayer(player))
                return;

            ItemDrop.ItemData.SharedData shared;
            if (!TryGetShared(attack.m_weapon, out shared)
                || !EquipmentRuntime.IsHarpoon(shared))
                return;

            // The vertical angle limit is raised to 180, with zero attack offset and an attack
            // height of 1.
            attack.m_maxYAngle = 180f;
            attack.m_attackOffset = 0f;
            attack.m_attackHeight = 1f;
        }

        /// <summary>
        /// Runs at most once per state because of the Restored flag. It writes the saved effect
        /// back only if the slot is still empty, so an effect assigned in the meantime is kept.
        /// </summary>
        internal static void RestoreHarpoonAttackState(HarpoonAttackState state)
        {
            if (state == null || state.Restored) return;
            state.Restored = true;
            if (state.Mutated && state.Shared != null && state.Shared.m_attackStatusEffect == null)
                state.Shared.m_attackStatusEffect = state.OriginalStatusEffect;
        }

        /// <summary>
        /// Makes an eligible two-handed weapon in the right hand the blocker; otherwise result
        /// keeps whatever the caller passed in.
        /// </summary>
        internal static void IncludeTwoHandedBlocker(Humanoid humanoid, ref ItemDrop.ItemData result)
        {
            if (!FeatureGate.Enabled(RuntimeFeature.Equipment) || humanoid == null) return;
            ItemDrop.ItemData right = humanoid.m_rightItem;
            if (!IsEligibleWeapon(right)) return;

            // A usable shield in the left hand keeps precedence.
            if (IsVanillaPreferredLeftHandBlocker(humanoid.m_leftItem))
                return;

            result = right;
        }

        private static bool IsVanillaPreferredLeftHandBlocker(ItemDrop.ItemData item)
        {
            return item != null && item.m_shared != null
                && item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield
                && item.m_durability > 0f;
        }

        /// <summary>
        /// Eligible means a two-handed weapon that is not a bow, elemental magic or blood magic
        /// item, with positive block power and durability above zero.
        /// </summary>
        private static bool IsEligibleWeapon(ItemDrop.ItemData item)
        {
            if (item == null || item.m_shared == null) return false;
            ItemDrop.ItemData.SharedData s = item.m_shared;
            if (s.m_itemType != ItemDrop.ItemData.ItemType.TwoHandedWeapon) return false;
            if (s.m_skillType == Skills.SkillType.Bows || s.m_skillType == Skills.SkillType.ElementalMagic || s.m_skillType == Skills.SkillType.BloodMagic)
                return false;
            return s.m_blockPower > 0f && item.m_durability > 0f;
        }

        internal sealed class HarpoonAttackState
        {
            internal ItemDrop.ItemData.SharedData Shared;
            internal StatusEffect OriginalStatusEffect;
            internal bool Mutated;
            internal bool Restored;
        }
    }
}
