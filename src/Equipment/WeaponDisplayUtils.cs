/*
 * Turns a prefab id, or an item instance resolved to one through EquipmentRuntime.TryGetPrefabId,
 * into localized subtype text and a display tier. The instance overloads delegate to the id
 * overloads. Any missing data or failed lookup gives the None subtype text or tier 0.
 */
using UnityEngine;

namespace Brivovel.Equipment;

public static class WeaponDisplayUtils
{
    public static string GetSubtypeText(string prefabId)
    {
        if (string.IsNullOrEmpty(prefabId))
            return EquipmentDisplayLocalization.WeaponSubtype(WeaponUtils.WeaponSubtype.None);

        if (WeaponTierIndex.TryGet(prefabId, out var t))
            return EquipmentDisplayLocalization.WeaponSubtype(t.Subtype);

        return EquipmentDisplayLocalization.WeaponSubtype(WeaponUtils.WeaponSubtype.None);
    }

    public static float GetTier(string prefabId)
    {
        if (string.IsNullOrEmpty(prefabId)) return 0f;
        float tier = WeaponTierIndex.GetAverageTier(prefabId);
        // Rounds to the nearest half using Mathf.Round, which sends exact halves to the even
        // integer: 2.3 → 4.6 → 5 → 2.5, but 2.25 → 4.5 → 4 → 2.0.
        return Mathf.Round(tier * 2f) / 2f;
    }

    public static string GetSubtypeText(ItemDrop.ItemData data)
    {
        if (data == null)
            return EquipmentDisplayLocalization.WeaponSubtype(WeaponUtils.WeaponSubtype.None);

        if (!EquipmentRuntime.TryGetPrefabId(data, out var prefabId))
            return EquipmentDisplayLocalization.WeaponSubtype(WeaponUtils.WeaponSubtype.None);

        return GetSubtypeText(prefabId);
    }

    public static float GetTier(ItemDrop.ItemData data)
    {
        if (data == null) return 0f;
        if (!EquipmentRuntime.TryGetPrefabId(data, out var prefabId)) return 0f;
        return GetTier(prefabId);
    }
}
