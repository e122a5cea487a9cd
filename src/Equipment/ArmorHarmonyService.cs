/*
 * Keeps at most one armor-set status effect on a player, chosen from the worn helmet, chest and
 * leg armor plus cape and belt. Refresh asks Resolve for the set kind and looks up the matching
 * effect in ArmorHarmonyStatusFactory. It then strips every other effect in that factory's
 * collection and adds the chosen one if it is absent. Until the factory is initialized, Get
 * returns null and All is empty, so Refresh changes nothing.
 */
using UnityEngine;

namespace Brivovel.Equipment
{
    internal static class ArmorHarmonyService
    {
        internal static void Refresh(Player player)
        {
            if (player == null || player.m_seman is null)
                return;

            // Effects are told apart by NameHash. A null target (kind None, or an unbuilt factory)
            // makes the loop remove every set effect and skips the add.
            SE_Stats target = ArmorHarmonyStatusFactory.Get(Resolve(player));
            int targetHash = target == null ? 0 : target.NameHash();
            foreach (SE_Stats status in ArmorHarmonyStatusFactory.All)
            {
                if (status == null)
                    continue;
                int hash = status.NameHash();
                if (target != null && hash == targetHash)
                    continue;
                if (player.m_seman.HaveStatusEffect(hash))
                    player.m_seman.RemoveStatusEffect(hash, false);
            }
            if (target != null && !player.m_seman.HaveStatusEffect(targetHash))
                player.m_seman.AddStatusEffect(target, false, 0, 0f, -1);
        }

        internal static void Reset()
        {
        }

        private static ArmorHarmonyKind Resolve(Player player)
        {
            ItemDrop.ItemData head = player.m_helmetItem, chest = player.m_chestItem, legs = player.m_legItem, back = player.m_shoulderItem, belt = player.m_utilityItem;
            // All three core slots must hold an item that either ignores durability or still has
            // durability above zero; a broken helmet ends the set.
            if (!Functional(head) || !Functional(chest) || !Functional(legs))
                return ArmorHarmonyKind.None;

            ResistanceUtils.ArmorType headType = ResolveArmor(head), chestType = ResolveArmor(chest), legType = ResolveArmor(legs);
            if (!IsDiscipline(headType) || !IsDiscipline(chestType) || !IsDiscipline(legType))
                return ArmorHarmonyKind.None;

            // Cape and belt are optional: missing, broken or unclassified ones resolve to Unknown
            // and never turn a matching set into Hybrid. For example, heavy helmet, chest and legs
            // with a light cape give Hybrid, but the same cape at zero durability gives Heavy.
            ResistanceUtils.ArmorType backType = (Functional(back) ? ResolveArmor(back) : ResistanceUtils.ArmorType.Unknown);
            BeltDefinition beltDefinition = null;
            // The short-circuit means beltDefinition is dereferenced only after TryGet succeeded.
            // A special belt counts as Unknown here.
            bool knownBelt = Functional(belt) && BeltDefinitionRegistry.TryGet(belt, out beltDefinition);
            ResistanceUtils.ArmorType beltType = knownBelt && !beltDefinition.IsSpecial
                ? BeltDefinitionRegistry.ToArmorType(beltDefinition.ArmorClass)
                : ResistanceUtils.ArmorType.Unknown;
            bool hybrid = headType != chestType || headType != legType || (IsDiscipline(backType) && backType != headType) || (IsDiscipline(beltType) && beltType != headType);
            if (hybrid)
                return ArmorHarmonyKind.Hybrid;

            return headType switch
            {
                ResistanceUtils.ArmorType.Light => ArmorHarmonyKind.Light,
                ResistanceUtils.ArmorType.Medium => ArmorHarmonyKind.Medium,
                ResistanceUtils.ArmorType.Heavy => ArmorHarmonyKind.Heavy,
                _ => ArmorHarmonyKind.None,
            };
        }

        private static bool IsDiscipline(ResistanceUtils.ArmorType type) => type == ResistanceUtils.ArmorType.Light || type == ResistanceUtils.ArmorType.Medium || type == ResistanceUtils.ArmorType.Heavy;

        private static ResistanceUtils.ArmorType ResolveArmor(ItemDrop.ItemData item) => EquipmentRuntime.TryGetPrefabId(item, out var id) && ResistanceUtils.TryGetArmorType(id, out var type) ? type : ResistanceUtils.ArmorType.Unknown;

        private static bool Functional(ItemDrop.ItemData item) => item is not null && item.m_shared is not null && (!item.m_shared.m_useDurability || item.m_durability > 0f);
    }
}
