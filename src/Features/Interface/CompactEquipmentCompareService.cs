/*
 * Adds a short block to an equipable item's tooltip that shows how the item differs from what the
 * local player has equipped in the matching slot. Append works out which slot is occupied from the
 * item type and takes a cached comparison snapshot of both items. If every stat is within its
 * tolerance, it leaves the tooltip untouched. Otherwise each differing stat becomes one line of
 * signed, colored change text under a gray header. Reset only forwards to the cache's
 * invalidation.
 */
using System.Globalization;
using System.Text;
using Brivovel.Core.Configuration;
using UnityEngine;

namespace Brivovel.Features.Interface
{
    internal static class CompactEquipmentCompareService
    {
        internal static void Append(ItemDrop.ItemData candidate, ref string tooltip)
        {
            // Every early return leaves the tooltip unchanged: when the feature is off, when the
            // item or its shared data is missing, or when there is no tooltip text to extend.
            if (!Enabled() || candidate == null || candidate.m_shared == null || string.IsNullOrEmpty(tooltip)) return;
            if (!candidate.IsEquipable()) return;
            Player player = Player.m_localPlayer;
            if (player == null) return;
            ItemDrop.ItemData equipped = ResolveEquipped(player, candidate);
            // Hovering the item that is already equipped, or an item whose slot is empty, adds
            // nothing.
            if (equipped == null || ReferenceEquals(equipped, candidate) || equipped.m_shared == null) return;

            ItemComparisonSnapshot c = InterfacePerformanceCache.GetSnapshot(equipped);
            ItemComparisonSnapshot n = InterfacePerformanceCache.GetSnapshot(candidate);
            // This check uses the same tolerances that AppendDelta applies below, so it avoids
            // building the text when no row would be written. For example, armor of 10.03 against
            // 10.0 is inside 0.05 and counts as equal.
            if (Mathf.Abs(c.Armor - n.Armor) <= 0.05f &&
                Mathf.Abs(c.Damage - n.Damage) <= 0.05f &&
                Mathf.Abs(c.Block - n.Block) <= 0.05f &&
                Mathf.Abs(c.MaxDurability - n.MaxDurability) <= 0.5f &&
                Mathf.Abs(c.Weight - n.Weight) <= 0.01f &&
                Mathf.Abs(c.MoveModifier - n.MoveModifier) <= 0.0001f &&
                c.Quality == n.Quality) return;

            StringBuilder sb = new StringBuilder(192);
            int rows = 0;
            // Each row shows next minus current, so a positive number means the hovered item has
            // more of that stat.
            AppendDelta(sb, "$item_armor", c.Armor, n.Armor, ref rows, 0.05f);
            AppendDelta(sb, "$item_damage", c.Damage, n.Damage, ref rows, 0.05f);
            AppendDelta(sb, "$item_blockpower", c.Block, n.Block, ref rows, 0.05f);
            AppendDelta(sb, "$item_durability", c.MaxDurability, n.MaxDurability, ref rows, 0.5f);
            // Weight passes inverse because a drop is the better outcome: a change of -1.5 is
            // colored green and +1.5 red.
            AppendDelta(sb, "$item_weight", c.Weight, n.Weight, ref rows, 0.01f, true);
            if (Mathf.Abs(c.MoveModifier - n.MoveModifier) > 0.0001f)
            {
                // The movement modifier is a fraction shown as a percent. Going from -0.05 to 0.0
                // gives +5%.
                float percent = (n.MoveModifier - c.MoveModifier) * 100f;
                sb.Append("\n$item_movement_modifier ");
                sb.Append(FormatSigned(percent));
                sb.Append("%");
                rows++;
            }
            if (c.Quality != n.Quality)
            {
                sb.Append("\n$inventory_quality ");
                sb.Append(c.Quality.ToString(CultureInfo.InvariantCulture));
                // Quality is written as old→new rather than as a signed change, and it gets no
                // color.
                sb.Append("→");
                sb.Append(n.Quality.ToString(CultureInfo.InvariantCulture));
                rows++;
            }
            if (rows == 0) return;
            // The header is gray and set off from the existing tooltip by a blank line. Each row
            // starts with its own newline, so the rows stack under the header.
            tooltip += "\n\n<color=#A0A0A0>$tag_compare_compact_bal</color>" + sb;
        }

        internal static void Reset()
        {
            InterfacePerformanceCache.InvalidateComparisonCache();
        }

        /// <summary>
        /// Returns the player's equipped item for the slot the candidate would take. Shields and
        /// left-hand two-handers compare against the left hand. One-handers, bows, two-handed
        /// weapons and torches compare against the right hand. Any other type returns null, which
        /// makes Append stop.
        /// </summary>
        private static ItemDrop.ItemData ResolveEquipped(Player player, ItemDrop.ItemData candidate)
        {
            switch (candidate.m_shared.m_itemType)
            {
                case ItemDrop.ItemData.ItemType.Helmet: return player.m_helmetItem;
                case ItemDrop.ItemData.ItemType.Chest: return player.m_chestItem;
                case ItemDrop.ItemData.ItemType.Legs: return player.m_legItem;
                case ItemDrop.ItemData.ItemType.Shoulder: return player.m_shoulderItem;
                case ItemDrop.ItemData.ItemType.Utility: return player.m_utilityItem;
                case ItemDrop.ItemData.ItemType.Trinket: return player.m_trinketItem;
                case ItemDrop.ItemData.ItemType.Shield:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    return player.m_leftItem;
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.Torch:
                    return player.m_rightItem;
                default: return null;
            }
        }

        private static void AppendDelta(StringBuilder sb, string label, float current, float next,
            ref int rows, float epsilon, bool inverse = false)
        {
            // A difference up to epsilon is treated as no change: no row is written and rows is
            // not counted up.
            if (Mathf.Abs(current - next) <= epsilon) return;
            float delta = next - current;
            sb.Append("\n");
            sb.Append(label);
            sb.Append(" ");
            sb.Append(FormatSigned(delta, inverse));
            rows++;
        }

        private static string FormatSigned(float value, bool inverse = false)
        {
            // Green marks an improvement: a positive value by default, a negative one when inverse
            // is set. Both callers filter out near-zero values, so zero does not reach here from
            // them.
            string color = (inverse ? value < 0f : value > 0f) ? "#80FF80" : "#FF8080";
            // The format writes at most two decimals with an explicit sign, using a period in
            // every culture: 2.5 becomes "+2.5" and -0.333 becomes "-0.33".
            return "<color=" + color + ">" + value.ToString("+0.##;-0.##;0", CultureInfo.InvariantCulture) + "</color>";
        }

        private static bool Enabled()
        {
            // A config entry that is not bound (null) counts as enabled, so the block shows unless
            // the setting exists and is false.
            return QualityOfLifeConfig.CompactEquipmentCompare == null ||
                   QualityOfLifeConfig.CompactEquipmentCompare.Value;
        }
    }
}
