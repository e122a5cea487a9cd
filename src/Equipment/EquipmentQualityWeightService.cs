/*
 * Sets how much an item's weight grows per quality level, picking a scale from configuration by
 * the item's classification and type. It zeroes the scale when the item cannot be upgraded or the
 * feature is switched off.
 */
using UnityEngine;

namespace Brivovel.Equipment {
internal static class EquipmentQualityWeightService {
internal static void Apply(GameObject go, string prefabId, EquipmentClassification classification) {
    if (go == null) return;
    var item = go.GetComponent<ItemDrop>();
    if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null) return;

    var shared = item.m_itemData.m_shared;
    // Items with at most one quality level never upgrade, so no per-quality weight growth applies.
    if (shared.m_maxQuality <= 1) { shared.m_scaleWeightByQuality = 0f; return; }
    // A missing config entry counts as enabled; only an explicit false turns scaling off.
    if (EquipmentQualityWeightConfig.Enabled != null && EquipmentQualityWeightConfig.Enabled.Value == false) { shared.m_scaleWeightByQuality = 0f; return; }

    // Shields are checked before armor so a shield classified as armor still gets the shield
    // scale.
    if (classification.Kind == EquipmentKind.Shield || shared.m_itemType == ItemDrop.ItemData.ItemType.Shield) {shared.m_scaleWeightByQuality = EquipmentQualityWeightConfig.GetArmorScale(ResistanceUtils.ArmorType.Shield);return;}
    // Armor whose prefab id maps to no armor type gets no weight growth.
    if (classification.Kind == EquipmentKind.Armor) {ResistanceUtils.ArmorType armorType;if (ResistanceUtils.TryGetArmorType(prefabId, out armorType)) shared.m_scaleWeightByQuality = EquipmentQualityWeightConfig.GetArmorScale(armorType); else shared.m_scaleWeightByQuality = 0f;return;}
    // Kinds other than shield, armor or weapon fall through and keep whatever scale the item
    // already had.
    if (classification.Kind == EquipmentKind.Weapon) {bool twoHanded = shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon || shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft;shared.m_scaleWeightByQuality = EquipmentQualityWeightConfig.GetWeaponScale(twoHanded);}
}
}
}
