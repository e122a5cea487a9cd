/*
 * Adds combat conveniences for the local player: it blocks unarmed swings at build pieces,
 * containers, doors and item stands, and it keeps ranged attackers from staggering when their hit
 * is blocked. It also re-adds a status effect while a lantern is in the off hand and re-equips the
 * last used shield. Equip callbacks remember the last shield's prefab name and search the
 * inventory for it when a one-handed weapon is equipped, or when a torch or lantern is removed
 * beside one. _autoEquipGuard stops the service's own EquipItem call from re-entering those
 * callbacks. BeginRangedBlock and EndRangedBlock work as a pair around one block.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Configuration;
using Brivovel.Core.Compatibility;
using BepInEx.Configuration;
using UnityEngine;

namespace Brivovel.Features.Combat;

internal static class CombatQoLService
{
    /// <summary>
    /// Prefab name of the most recently equipped or captured shield; while it is empty, auto-equip
    /// does nothing.
    /// </summary>
    private static string _lastShieldPrefab = string.Empty;
    private static float _nextUtilityCheck;
    private static bool _autoEquipGuard;

    /// <summary>
    /// Carries the attacker and its original flag from BeginRangedBlock to EndRangedBlock; a
    /// default value means nothing was changed.
    /// </summary>
    internal struct RangedParryState
    {
        internal Character Attacker;
        internal bool OriginalStaggerWhenBlocked;
    }

    /// <summary>
    /// Cancels, by returning false and setting result to false, an untargeted unarmed attack by the
    /// local player when the hovered object or a parent has a Piece, Container, Door or ItemStand.
    /// Every other case returns true and leaves result untouched. If GetHoverObject throws,
    /// m_hovering is read instead.
    /// </summary>
    internal static bool ShouldAllowStartAttack(Humanoid humanoid, Character target, ref bool result)
    {
        Player player = humanoid as Player;
        if (player == null || player != Player.m_localPlayer || target != null) return true;
        if (CombatConfig.PreventUnarmedObjectAttacks == null || !CombatConfig.PreventUnarmedObjectAttacks.Value ||
            ZenCombatCompatibility.IsLoaded()) return true;
        if (!IsEffectivelyUnarmed(player)) return true;

        GameObject target3D = null;
        try { target3D = player.GetHoverObject(); }
        catch
        {
            try { target3D = player.m_hovering; }
            catch { }
        }
        if (target3D == null) return true;
        if (target3D.GetComponentInParent<Piece>() == null &&
            target3D.GetComponentInParent<Container>() == null &&
            target3D.GetComponentInParent<Door>() == null &&
            target3D.GetComponentInParent<ItemStand>() == null) return true;

        result = false;
        return false;
    }

    internal static void BeginRangedBlock(HitData hit, Character attacker, out RangedParryState state)
    {
        state = default;
        if (CombatConfig.NoRangedAttackerStaggerOnParry == null || !CombatConfig.NoRangedAttackerStaggerOnParry.Value ||
            ZenCombatCompatibility.IsLoaded() || attacker == null || hit == null) return;
        // The flag is cleared only when it was set and the hit counts as ranged; otherwise state
        // stays default.
        if (!attacker.m_staggerWhenBlocked || !IsRangedHit(hit, attacker)) return;

        state = new RangedParryState { Attacker = attacker, OriginalStaggerWhenBlocked = attacker.m_staggerWhenBlocked };
        attacker.m_staggerWhenBlocked = false;
    }

    /// <summary>
    /// Clearing state first means a second call restores nothing. The saved value is written back
    /// only while the flag is still false, so a change made in between is kept.
    /// </summary>
    internal static void EndRangedBlock(ref RangedParryState state)
    {
        Character attacker = state.Attacker;
        bool original = state.OriginalStaggerWhenBlocked;
        state = default;
        if (attacker != null && !attacker.m_staggerWhenBlocked) attacker.m_staggerWhenBlocked = original;
    }

    internal static void TickUtilityOffhand()
    {
        if (Time.unscaledTime < _nextUtilityCheck) return;
        // The 0.75 s throttle advances before the option and player checks, so a failed check
        // still waits for the next slot.
        _nextUtilityCheck = Time.unscaledTime + 0.75f;
        if (QualityOfLifeConfig.LanternOffhandEitr == null || !QualityOfLifeConfig.LanternOffhandEitr.Value) return;

        Player player = Player.m_localPlayer;
        if (player == null || player.IsDead() || player.m_leftItem == null) return;
        string prefab = GetPrefabId(player.m_leftItem);
        if (!string.Equals(prefab, "Lantern", StringComparison.Ordinal)) return;
        SEMan manager = player.GetSEMan();
        if (manager != null) manager.AddStatusEffect(BrivovelHashCompat.StableHash("SE_LanternEitr_bal"), true);
    }
    /// <summary>
    /// Equipping a shield remembers its prefab, and equipping a one-handed weapon tries to put that
    /// shield back in an empty off hand.
    /// </summary>
    internal static void OnItemEquipped(Humanoid humanoid, ItemDrop.ItemData item)
    {
        Player player = humanoid as Player;
        if (player == null || player != Player.m_localPlayer || item == null || item.m_shared == null || _autoEquipGuard) return;
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield)
            _lastShieldPrefab = GetPrefabId(item);
        else if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon)
            TryAutoEquipRecentShield(player, item);
    }

    /// <summary>
    /// Removing a torch or lantern while a one-handed weapon stays in the right hand brings the
    /// remembered shield back.
    /// </summary>
    internal static void OnItemUnequipped(Humanoid humanoid, ItemDrop.ItemData item)
    {
        Player player = humanoid as Player;
        if (player == null || player != Player.m_localPlayer || item == null || item.m_shared == null || _autoEquipGuard) return;
        if (!IsUtilityOffhand(item)) return;
        ItemDrop.ItemData right = player.m_rightItem;
        if (right?.m_shared != null && right.m_shared.m_itemType == ItemDrop.ItemData.ItemType.OneHandedWeapon)
            TryAutoEquipRecentShield(player, right);
    }
    internal static void CaptureCurrentShield(Humanoid humanoid)
    {
        Player player = humanoid as Player;
        if (player == null || player != Player.m_localPlayer || player.m_leftItem == null ||
            player.m_leftItem.m_shared == null ||
            player.m_leftItem.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield) return;
        _lastShieldPrefab = GetPrefabId(player.m_leftItem);
    }
    /// <summary>
    /// Equips the first inventory shield whose prefab name matches the remembered one. This happens
    /// only when the left hand is empty, the trigger weapon is not ignored, and both compatibility
    /// checks return false. The guard is cleared in finally, so an exception cannot leave the equip
    /// callbacks suppressed.
    /// </summary>
    private static void TryAutoEquipRecentShield(Player player, ItemDrop.ItemData triggerItem)
    {
        if (player == null || triggerItem == null || triggerItem.m_shared == null) return;
        if (CombatConfig.AutoEquipRecentShield == null || !CombatConfig.AutoEquipRecentShield.Value ||
            ZenCombatCompatibility.IsLoaded() ||
            BrivovelModRegistry.IsLoaded(BrivovelModId.DualMastery)) return;
        if (string.IsNullOrEmpty(_lastShieldPrefab) || IsAutoShieldIgnored(triggerItem)) return;
        if (player.m_leftItem != null) return;
        Inventory inventory = player.GetInventory();
        List<ItemDrop.ItemData> items = inventory != null ? inventory.GetAllItems() : null;
        if (items == null) return;
        for (int index = 0; index < items.Count; index++)
        {
            ItemDrop.ItemData candidate = items[index];
            if (candidate == null || candidate.m_shared == null ||
                candidate.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield) continue;
            if (!string.Equals(GetPrefabId(candidate), _lastShieldPrefab, StringComparison.Ordinal)) continue;
            try { _autoEquipGuard = true; player.EquipItem(candidate, true); }
            finally { _autoEquipGuard = false; }
            return;
        }
    }

    private static bool IsUtilityOffhand(ItemDrop.ItemData item)
    {
        if (item == null || item.m_shared == null) return false;
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Torch) return true;
        return string.Equals(GetPrefabId(item), "Lantern", StringComparison.Ordinal);
    }

    /// <summary>
    /// The setting is a comma-separated list compared exactly after trimming; for example, " A ,B"
    /// matches prefab A or B. An empty or whitespace setting ignores nothing.
    /// </summary>
    private static bool IsAutoShieldIgnored(ItemDrop.ItemData item)
    {
        string ignored = CombatConfig.AutoShieldIgnoredPrefabs != null ? CombatConfig.AutoShieldIgnoredPrefabs.Value : string.Empty;
        if (string.IsNullOrWhiteSpace(ignored)) return false;
        string prefab = GetPrefabId(item);
        string[] prefabs = ignored.Split(',');
        for (int index = 0; index < prefabs.Length; index++)
            if (string.Equals(prefabs[index].Trim(), prefab, StringComparison.Ordinal)) return true;
        return false;
    }

    internal static void Reset()
    {
        _nextUtilityCheck = 0f;
        _lastShieldPrefab = string.Empty;
        _autoEquipGuard = false;
    }
    private static bool IsEffectivelyUnarmed(Player player)
    {
        if (player == null) return false;
        // Any item in either hand means armed; otherwise unarmed means no current weapon, or one
        // using the Unarmed skill.
        if (player.m_rightItem != null || player.m_leftItem != null) return false;
        ItemDrop.ItemData current = player.GetCurrentWeapon();
        return current == null || current.m_shared == null || current.m_shared.m_skillType == Skills.SkillType.Unarmed;
    }

    /// <summary>
    /// A hit is ranged when it is flagged so, or when a humanoid attacker holds a bow-type item or
    /// a weapon with a bow, crossbow or magic skill.
    /// </summary>
    private static bool IsRangedHit(HitData hit, Character attacker)
    {
        if (hit.m_ranged) return true;
        Humanoid humanoid = attacker as Humanoid;
        ItemDrop.ItemData weapon = humanoid != null ? humanoid.GetCurrentWeapon() : null;
        if (weapon == null || weapon.m_shared == null) return false;
        var type = weapon.m_shared.m_itemType;
        var skill = weapon.m_shared.m_skillType;
        return type == ItemDrop.ItemData.ItemType.Bow || skill == Skills.SkillType.Bows ||
               skill == Skills.SkillType.Crossbows || skill == Skills.SkillType.ElementalMagic ||
               skill == Skills.SkillType.BloodMagic;
    }


    /// <summary>
    /// An empty name for a missing item or drop prefab never matches the "Lantern" check or a
    /// remembered shield, because both require a non-empty name.
    /// </summary>
    private static string GetPrefabId(ItemDrop.ItemData item) =>
        item != null && item.m_dropPrefab != null ? Utils.GetPrefabName(item.m_dropPrefab) : string.Empty;
}
