/*
 * Turns some game items into throwing content and gives the fishing rod a Fishing skill bonus that
 * grows with the rod's quality. It also adds the basic bait to the bait lists of fish, and records
 * every change so it can be undone. OnFeatureChanged and Apply run the content pass against
 * ObjectDB, and PrepareScene must run before ApplySinglePrefab so the bait prefab is known. Field
 * values on existing assets are snapshotted through CaptureFields before they are overwritten, and
 * RevertContent undoes the bait additions, the snapshots and the status-effect swap, then clears
 * the shared state. RefreshConfigDrivenContent pushes new config values into objects that are
 * already applied, without reapplying them. SE_FishingRodQuality multiplies the Fishing skill
 * modifier by the rod's item level.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core.Configuration;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using Brivovel.Fletcher;
using UnityEngine;

namespace Brivovel.Features.FishingThrowing;

/// <summary>
/// All state is static, so one applied database and one set of recorded mutations exist at a time.
/// </summary>
internal static class FishingThrowingContent
{
    internal const string FishingRodEffectName = "SetEffect_FishingRod_bal";
    /// <summary>
    /// Cast from ThrowingSkillId; because that is a const, the initializer works even though it is
    /// declared below.
    /// </summary>
    internal static readonly Skills.SkillType ThrowingSkill = (Skills.SkillType)ThrowingSkillId;
    internal const int ThrowingSkillId = 651247;
    /// <summary>
    /// Used when the config entry is null, and as the field default in SE_FishingRodQuality.
    /// </summary>
    internal const float DefaultFishingBonusPerQuality = 5f;
    /// <summary>
    /// Used when the config entry is null; it becomes the m_chance of each bait setting this class
    /// adds.
    /// </summary>
    internal const float DefaultBasicBaitSpecialChance = 0.075f;
 
    // Spears are included deliberately: they are genuine one-handed secondary
    // throwing weapons, not consumables.
    private static readonly HashSet<string> SpearPrefabs = new HashSet<string>(StringComparer.Ordinal)
    {
        "SpearFlint",
        "SpearBronze",
        "SpearElderbark",
        "SpearCarapace",
        "SpearChitin",
        "SpearSplitner",
        "SpearSplitner_Blood",
        "SpearSplitner_Lightning",
        "SpearSplitner_Nature",
        "SpearWolfFang",
        "SpearWood",
        "SpearSilver_bal",
        "SpearFrosteel_bal",
        "AbyssalHarpoon"
    };

    // Recoverable throwing materials intentionally include stones, flint stones,
    // and valuable high-tier consumables.
    private static readonly HashSet<string> RecoverableConsumables = new HashSet<string>(StringComparer.Ordinal)
    {
        "Stone",
        "Flint",
        "Grausten",
        "BlackMarble"
    };

    /// <summary>
    /// Looked up by exact prefab name in IsBomb, which feeds IsThrowingAction and
    /// SelectThrownPayload.
    /// </summary>
    private static readonly HashSet<string> BombPrefabs = new HashSet<string>(StringComparer.Ordinal)
    {
        "BombBile",
        "BombBlob_Frost",
        "BombBlob_Lava",
        "BombBlob_Poison",
        "BombBlob_PoisonElite",
        "BombBlob_Tar",
        "BombLava",
        "BombOoze",
        "BombSmoke"
    };
    /// <summary>
    /// Keyed by object identity, so each target object gets one snapshot even if its type overrides
    /// Equals.
    /// </summary>
    private static readonly Dictionary<object, FieldSnapshot> SnapshotByTarget = new Dictionary<object, FieldSnapshot>(ReferenceComparer.Instance);
    /// <summary>
    /// Holds the snapshots in capture order so RevertContent can restore them newest first.
    /// </summary>
    private static readonly List<FieldSnapshot> SnapshotOrder = new List<FieldSnapshot>();
    /// <summary>
    /// Each entry pairs a fish with the exact BaitSetting added to it, so revert removes that
    /// object and refresh updates its chance.
    /// </summary>
    private static readonly List<FishBaitMutation> FishBaitMutations = new List<FishBaitMutation>();

    /// <summary>
    /// Negative config values become 0, for example -3 gives 0; a null config entry falls back to
    /// 5.
    /// </summary>
    internal static float FishingBonusPerQuality =>
        FishingThrowingConfig.FishingRodBonusPerQuality != null
            ? Mathf.Max(0f, FishingThrowingConfig.FishingRodBonusPerQuality.Value)
            : DefaultFishingBonusPerQuality;

    /// <summary>
    /// The config value is clamped to 0..1, so 1.5 gives 1; a null entry falls back to 0.075.
    /// </summary>
    internal static float BasicBaitSpecialChance =>
        FishingThrowingConfig.BasicBaitSpecialChance != null
            ? Mathf.Clamp01(FishingThrowingConfig.BasicBaitSpecialChance.Value)
            : DefaultBasicBaitSpecialChance;

    /// <summary>
    /// Built once by EnsureThrowingSkill and kept through RevertContent; only Reset clears it.
    /// </summary>
    internal static Skills.SkillDef ThrowingSkillDef;
    private static ItemDrop _basicFishingBait;
    /// <summary>
    /// Compared by reference in Apply to decide between a refresh and a full revert and reapply.
    /// </summary>
    private static ObjectDB _appliedDb;
    private static bool _applied;
    private static StatusEffectMutation _statusEffectMutation;
    /// <summary>
    /// The rod effect whose bonus RefreshConfigDrivenContent rewrites when config changes.
    /// </summary>
    private static SE_FishingRodQuality _activeFishingRodEffect;

    /// <summary>
    /// When disabled, undoes everything. When enabled, applies to the ObjectDB if its lists exist,
    /// then resolves the bait and patches every scene prefab.
    /// </summary>
    internal static void OnFeatureChanged(bool enabled)
    {
        if (!enabled)
        {
            RevertContent();
            return;
        }

        var db = ObjectDB.instance;
        if (db != null && db.m_items != null && db.m_recipes != null)
            Apply(db);

        var scene = ZNetScene.instance;
        if (scene != null && scene.m_prefabs != null)
        {
            // Must run before the loop, because ApplySinglePrefab does nothing while the bait is
            // null.
            PrepareScene(scene);
            for (int i = 0; i < scene.m_prefabs.Count; i++)
                ApplySinglePrefab(scene.m_prefabs[i]);
        }
    }

    internal static void Apply(ObjectDB db, bool force = false)
    {
        // An empty item list also aborts, so nothing is applied or recorded before the database is
        // populated.
        if (!FeatureGate.Enabled(RuntimeFeature.FishingThrowing) || db == null || db.m_items == null || db.m_recipes == null || db.m_items.Count == 0)
            return;

        // Runs before the applied check, so it also runs on the refresh-only path.
        ContentResolver.PrepareObjectDb(db, force);

        if (_applied)
        {
            // The same database without force only gets the current config values, and no
            // snapshots are taken again.
            if (!force && ReferenceEquals(_appliedDb, db))
            {
                RefreshConfigDrivenContent();
                return;
            }

            // A different database or a forced run reverts first, so the new pass snapshots
            // unmodified values and no mutation is tracked twice.
            RevertContent();
        }

        _appliedDb = db;
        _applied = true;

        // The order is skill definition, fishing rod, spears, then throwable materials.
        try
        {
            EnsureThrowingSkill(db);
            ConfigureFishingRod(db);
            ConfigureSpears(db);
            ConfigureThrowableMaterials(db);
        }
        catch
        {
            // A partial pass is rolled back and its flags cleared before the exception goes on to
            // the caller.
            RevertContent();
            throw;
        }
    }

    internal static void Reset()
    {
        // Unlike RevertContent alone, this also drops the throwing skill definition so the next
        // Apply builds it again.
        RevertContent();
        ThrowingSkillDef = null;
    }

    internal static void PrepareScene(ZNetScene scene)
    {
        // Cleared first, so a disabled feature or a null scene leaves ApplySinglePrefab inert.
        _basicFishingBait = null;
        if (!FeatureGate.Enabled(RuntimeFeature.FishingThrowing) || scene == null)
            return;

        _basicFishingBait = ContentResolver.FindItemDrop("FishingBait");
    }

    /// <summary>
    /// Adds the basic bait to one fish prefab. Prefabs without a Fish component, or fish with a
    /// null or empty bait list, are left alone.
    /// </summary>
    internal static void ApplySinglePrefab(GameObject prefab)
    {
        if (!FeatureGate.Enabled(RuntimeFeature.FishingThrowing) || prefab == null || _basicFishingBait == null)
            return;

        Fish fish = prefab.GetComponent<Fish>();
        if (fish == null || fish.m_baits == null || fish.m_baits.Count == 0)
            return;

        // If any existing setting already uses the FishingBait prefab, the fish is skipped, so
        // repeated calls never add a duplicate.
        for (int i = 0; i < fish.m_baits.Count; i++)
        {
            Fish.BaitSetting candidate = fish.m_baits[i];
            if (candidate != null && candidate.m_bait != null && string.Equals(Utils.GetPrefabName(candidate.m_bait.gameObject), "FishingBait", StringComparison.Ordinal))
                return;
        }

        var setting = new Fish.BaitSetting
        {
            m_bait = _basicFishingBait,
            m_chance = BasicBaitSpecialChance
        };
        fish.m_baits.Add(setting);
        // Recorded so RevertContent can remove this exact setting and RefreshConfigDrivenContent
        // can update its chance.
        FishBaitMutations.Add(new FishBaitMutation(fish, setting));
    }

    internal static void RefreshConfigDrivenContent()
    {
        // Does nothing until Apply has run, so config changes before that only take effect at
        // Apply.
        if (!_applied || !FeatureGate.Enabled(RuntimeFeature.FishingThrowing))
            return;

        if (_activeFishingRodEffect != null)
        {
            float bonus = FishingBonusPerQuality;
            _activeFishingRodEffect.m_bonusPerQuality = bonus;
            _activeFishingRodEffect.m_skillLevel = Skills.SkillType.Fishing;
            // This is the flat per-quality bonus; SE_FishingRodQuality.SetLevel later replaces the
            // modifier with item level times m_bonusPerQuality.
            _activeFishingRodEffect.m_skillLevelModifier = bonus;
        }

        // Read once and written into every recorded bait setting, so all added baits share one
        // chance.
        float chance = BasicBaitSpecialChance;
        for (int i = 0; i < FishBaitMutations.Count; i++)
        {
            FishBaitMutation mutation = FishBaitMutations[i];
            if (mutation != null && mutation.Setting != null)
                mutation.Setting.m_chance = chance;
        }
    }

    internal static bool IsPermanentThrownWeapon(ItemDrop.ItemData item)
    {
        // Matches by drop-prefab name, so a null item or a missing drop prefab gives false.
        return item != null && IsPermanentThrownWeapon(GetPrefabId(item));
    }

    internal static bool IsPermanentThrownWeapon(string prefabId)
    {
        return !string.IsNullOrEmpty(prefabId) && SpearPrefabs.Contains(prefabId);
    }

    internal static bool IsRecoverableConsumable(ItemDrop.ItemData item)
    {
        return item != null && IsRecoverableConsumable(GetPrefabId(item));
    }

    internal static bool IsRecoverableConsumable(string prefabId)
    {
        return !string.IsNullOrEmpty(prefabId) && RecoverableConsumables.Contains(prefabId);
    }

    internal static bool IsBomb(ItemDrop.ItemData item)
    {
        return item != null && IsBomb(GetPrefabId(item));
    }

    internal static bool IsBomb(string prefabId)
    {
        return !string.IsNullOrEmpty(prefabId) && BombPrefabs.Contains(prefabId);
    }

    /// <summary>
    /// True for a prefab named like ArrowWood, with any letter case, or for any item whose ammo
    /// type is "arrow" in any case.
    /// </summary>
    internal static bool IsArrow(ItemDrop.ItemData item)
    {
        if (item == null || item.m_shared == null)
            return false;

        string prefabId = GetPrefabId(item);
        if (!string.IsNullOrEmpty(prefabId) && prefabId.StartsWith("Arrow", StringComparison.OrdinalIgnoreCase))
            return true;

        return !string.IsNullOrEmpty(item.m_shared.m_ammoType) &&
            string.Equals(item.m_shared.m_ammoType, "arrow", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// A null item needs no check here, because GetPrefabId returns an empty string and the method
    /// returns false.
    /// </summary>
    internal static bool IsFletcherAmmunition(ItemDrop.ItemData item)
    {
        string prefabId = GetPrefabId(item);
        if (string.IsNullOrEmpty(prefabId))
            return false;

        // A prefab unknown to FletcherCatalog gives a null definition and therefore false.
        AmmoDefinition definition = FletcherCatalog.Find(prefabId);
        // Only the Arrow and Bolt families count; other Fletcher families are not
        // recoverable.
        return definition != null && (definition.Family == AmmoFamily.Arrow || definition.Family == AmmoFamily.Bolt);
    }

    internal static bool IsRecoverableAmmunition(ItemDrop.ItemData item)
    {
        return IsArrow(item) || IsFletcherAmmunition(item);
    }

    /// <summary>
    /// Arrows and Fletcher ammunition are not part of this test, although SelectThrownPayload does
    /// consider them.
    /// </summary>
    internal static bool IsThrowingAction(ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        return IsPermanentThrownWeapon(item)
            || IsRecoverableConsumable(item)
            || IsRecoverableConsumable(ammo)
            || IsBomb(item)
            || IsBomb(ammo);
    }

    /// <summary>
    /// Selects the actual projectile for primary attacks. When the selected
    /// ammo is a throwable consumable, a bomb or recoverable ammunition, it is
    /// the launched payload; otherwise the equipped item is.
    /// </summary>
    internal static ItemDrop.ItemData SelectThrownPayload(ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        // Ammo is checked first, so a bomb selected as ammo wins over any equipped weapon.
        if (IsRecoverableConsumable(ammo) || IsBomb(ammo) || IsRecoverableAmmunition(ammo))
            return ammo;

        return item;
    }

    internal static string GetPrefabId(ItemDrop.ItemData item)
    {
        // The empty-string result makes every string overload of the checks return false.
        if (item == null || item.m_dropPrefab == null)
            return string.Empty;

        return Utils.GetPrefabName(item.m_dropPrefab);
    }

    internal static bool ShouldRecoverPermanentProjectile(Projectile projectile, ItemDrop.ItemData item)
    {
        // Only spear-list items qualify, and then only if the projectile either respawns its item
        // on hit or names an item to spawn.
        if (projectile == null || !IsPermanentThrownWeapon(item))
            return false;

        return projectile.m_respawnItemOnHit || projectile.m_spawnItem != null;
    }

    // ------------------------------------------------------------
    // Skill asset and Fishing Rod content
    // ------------------------------------------------------------

    internal static void EnsureThrowingSkill(ObjectDB db)
    {
        // Built once; later Apply calls reuse the same definition.
        if (ThrowingSkillDef != null)
            return;

        ThrowingSkillDef = new Skills.SkillDef
        {
            m_skill = ThrowingSkill,
            m_description = "$tag_skill_throwing_description_bal",
            m_increseStep = 1f
        };

        // The icon is borrowed from Stone; if Stone cannot be resolved, the skill has no icon.
        ItemDrop stone = ContentResolver.FindItemDrop("Stone");
        if (stone != null && stone.m_itemData != null)
            ThrowingSkillDef.m_icon = stone.m_itemData.GetIcon();
    }

    private static void ConfigureFishingRod(ObjectDB db)
    {
        ItemDrop rod = ContentResolver.FindItemDrop("FishingRod");
        if (rod == null || rod.m_itemData == null || rod.m_itemData.m_shared == null)
            return;

        ItemDrop.ItemData.SharedData shared = rod.m_itemData.m_shared;
        // Snapshotted before any write, so revert restores the rod's original quality, durability
        // and equip effect.
        CaptureFields(shared, nameof(shared.m_maxQuality), nameof(shared.m_durabilityPerLevel), nameof(shared.m_equipStatusEffect));

        // Expand quality support to four stars.
        shared.m_maxQuality = Mathf.Max(4, shared.m_maxQuality);
        // Only raises values: a rod that already allows 5 stars or 30 durability per level keeps
        // them.
        shared.m_durabilityPerLevel = Mathf.Max(25f, shared.m_durabilityPerLevel);

        // The effect is looked up by object name. An existing SE_FishingRodQuality is reused;
        // otherwise a new one either replaces the same-named entry or is appended.
        int statusEffectIndex = FindStatusEffectIndex(db, FishingRodEffectName);
        StatusEffect previousStatusEffect = statusEffectIndex >= 0 ? db.m_StatusEffects[statusEffectIndex] : null;
        SE_FishingRodQuality quality = previousStatusEffect as SE_FishingRodQuality;
        if (quality == null)
        {
            // Do not permanently mutate shared Valheim status effect assets;
            // the stock source effects remain untouched.
            quality = ScriptableObject.CreateInstance<SE_FishingRodQuality>();
            quality.name = FishingRodEffectName;
            quality.m_name = "$tag_status_fishingrodmastery_bal";
            quality.m_tooltip = "$tag_status_fishingrodmastery_tooltip_bal";
            // Message and category settings are copied from SetEffect_FishingHat when it exists;
            // otherwise they keep the new instance's defaults.
            StatusEffect equipTemplate = FindStatusEffect(db, "SetEffect_FishingHat");
            if (equipTemplate != null)
            {
                quality.m_category = equipTemplate.m_category;
                quality.m_startMessageType = equipTemplate.m_startMessageType;
                quality.m_stopMessageType = equipTemplate.m_stopMessageType;
                quality.m_attributes = equipTemplate.m_attributes;
            }

            if (db.m_StatusEffects == null)
                db.m_StatusEffects = new List<StatusEffect>();

            // Records the slot and the previous entry so Restore can put the original back, or
            // remove the new effect if there was none.
            _statusEffectMutation = new StatusEffectMutation(db, statusEffectIndex, previousStatusEffect, quality);
            if (statusEffectIndex >= 0)
                db.m_StatusEffects[statusEffectIndex] = quality;
            else
                db.m_StatusEffects.Add(quality);
        }
        else
        {
            // A reused instance gets only the four fields written below snapshotted.
            CaptureFields(quality, nameof(quality.m_icon), nameof(quality.m_bonusPerQuality), nameof(quality.m_skillLevel), nameof(quality.m_skillLevelModifier));
        }

        _activeFishingRodEffect = quality;
        quality.m_icon = rod.m_itemData.GetIcon();
        quality.m_bonusPerQuality = FishingBonusPerQuality;
        quality.m_skillLevel = Skills.SkillType.Fishing;
        quality.m_skillLevelModifier = FishingBonusPerQuality;
        // The rod now applies this effect on equip, so its level-scaled Fishing bonus follows the
        // rod's quality.
        shared.m_equipStatusEffect = quality;
    }

    /// <summary>
    /// Returns the index of the first effect whose object name matches, or -1 if none matches or
    /// the list is null.
    /// </summary>
    private static int FindStatusEffectIndex(ObjectDB db, string objectName)
    {
        if (db == null || db.m_StatusEffects == null)
            return -1;

        for (int i = 0; i < db.m_StatusEffects.Count; i++)
        {
            StatusEffect effect = db.m_StatusEffects[i];
            if (effect != null && effect.name == objectName)
                return i;
        }

        return -1;
    }

    private static StatusEffect FindStatusEffect(ObjectDB db, string objectName)
    {
        int index = FindStatusEffectIndex(db, objectName);
        return index >= 0 ? db.m_StatusEffects[index] : null;
    }

    // ------------------------------------------------------------
    // Spear modes
    // ------------------------------------------------------------

    private static void ConfigureSpears(ObjectDB db)
    {
        // Unresolved prefabs, and entries whose skill type is not Spears, are skipped;
        // AbyssalHarpoon is kept whatever its skill type.
        foreach (string prefabId in SpearPrefabs)
        {
            ItemDrop spear = ContentResolver.FindItemDrop(prefabId);
            GameObject spearPrefab = spear != null ? spear.gameObject : null;
            if (spear == null || spear.m_itemData == null || spear.m_itemData.m_shared == null)
                continue;

            ItemDrop.ItemData.SharedData shared = spear.m_itemData.m_shared;
            if (shared.m_skillType != Skills.SkillType.Spears && prefabId != "AbyssalHarpoon")
            {
                continue;
            }

            Attack primary = shared.m_attack;
            // Only melee primary attacks are widened; a primary attack that fires a projectile is
            // left as is.
            if (primary != null && primary.m_attackProjectile == null)
            {
                CaptureFields(primary, nameof(primary.m_attackRange), nameof(primary.m_attackHeight), nameof(primary.m_attackRayWidth), nameof(primary.m_maxYAngle));
                // Increases only; never reduce a value that was already
                // longer than this baseline.
                primary.m_attackRange = Mathf.Max(primary.m_attackRange, 2.15f);
                primary.m_attackHeight = Mathf.Max(primary.m_attackHeight, 1.25f);
                primary.m_attackRayWidth = Mathf.Max(primary.m_attackRayWidth, 0.12f);
                primary.m_maxYAngle = Mathf.Max(primary.m_maxYAngle, 25f);
            }
        }
    }

    // ------------------------------------------------------------
    // Throwable material modes
    // ------------------------------------------------------------

    private static void ConfigureThrowableMaterials(ObjectDB db)
    {
        // Templates come from the unarmed attack, the Greydwarf throw and the SpearFlint secondary
        // animation; if any is missing, no material is converted.
        ItemDrop unarmedItem = ContentResolver.FindItemDrop("PlayerUnarmed");
        ItemDrop throwItem = ContentResolver.FindItemDrop("Greydwarf_throw");
        ItemDrop spearItem = ContentResolver.FindItemDrop("SpearFlint");

        if (unarmedItem == null || throwItem == null || spearItem == null ||
            unarmedItem.m_itemData == null || throwItem.m_itemData == null || spearItem.m_itemData == null)
            return;

        ItemDrop.ItemData.SharedData unarmed = unarmedItem.m_itemData.m_shared;
        ItemDrop.ItemData.SharedData throwSource = throwItem.m_itemData.m_shared;
        ItemDrop.ItemData.SharedData spearSource = spearItem.m_itemData.m_shared;

        if (unarmed == null || throwSource == null || spearSource == null ||
            unarmed.m_attack == null || throwSource.m_attack == null ||
            spearSource.m_secondaryAttack == null)
            return;

        // Stone gets +3 blunt and a 1.05 throw multiplier, Flint gets +6 and 1.10.
        ConfigureThrowableMaterial("Stone", unarmed, throwSource, spearSource, 3f, 1.05f);
        ConfigureThrowableMaterial("Flint", unarmed, throwSource, spearSource, 6f, 1.10f);

        // Grausten and BlackMarble copy Stone's shared data, which is only complete after the
        // Stone conversion above has added a secondary attack.
        ItemDrop stoneSource = ContentResolver.FindItemDrop("Stone");
        ItemDrop.ItemData.SharedData stone = stoneSource != null && stoneSource.m_itemData != null ? stoneSource.m_itemData.m_shared : null;
        if (stone != null && stone.m_attack != null && stone.m_secondaryAttack != null)
        {
            ConfigureThrowableFromStone("Grausten", stone, 3f);
            ConfigureThrowableFromStone("BlackMarble", stone, 3f);
        }
    }

    /// <summary>
    /// Makes a material a one-handed unarmed weapon. The primary attack is a clone of the unarmed
    /// attack, and the secondary is a cloned thrown attack that uses up one item.
    /// </summary>
    private static void ConfigureThrowableMaterial(
        string prefabId,
        ItemDrop.ItemData.SharedData unarmedShared,
        ItemDrop.ItemData.SharedData throwShared,
        ItemDrop.ItemData.SharedData spearShared,
        float bonusBlunt,
        float throwDamageMultiplier)
    {
        ItemDrop material = ContentResolver.FindItemDrop(prefabId);
        if (material == null || material.m_itemData == null || material.m_itemData.m_shared == null)
            return;

        ItemDrop.ItemData.SharedData shared = material.m_itemData.m_shared;
        CaptureFields(shared, nameof(shared.m_itemType), nameof(shared.m_attachOverride), nameof(shared.m_animationState),
            nameof(shared.m_skillType), nameof(shared.m_maxStackSize), nameof(shared.m_maxQuality),
            nameof(shared.m_useDurability), nameof(shared.m_attackForce), nameof(shared.m_damages),
            nameof(shared.m_damagesPerLevel), nameof(shared.m_attack), nameof(shared.m_secondaryAttack),
            nameof(shared.m_hitEffect), nameof(shared.m_hitTerrainEffect));

        // A stack size of 0 or less becomes 1; larger values are kept.
        int stack = Mathf.Max(1, shared.m_maxStackSize);

        shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
        shared.m_attachOverride = ItemDrop.ItemData.ItemType.AmmoNonEquipable;
        shared.m_animationState = unarmedShared.m_animationState;
        shared.m_skillType = Skills.SkillType.Unarmed;

        shared.m_maxStackSize = stack;
        shared.m_maxQuality = 1;
        shared.m_useDurability = false;
        shared.m_attackForce = Mathf.Max(unarmedShared.m_attackForce, 5f);

        // The material hits with unarmed base damage plus the bonus. Per-level damage is zeroed,
        // since max quality is fixed at 1.
        shared.m_damages = unarmedShared.m_damages;
        shared.m_damages.m_blunt += bonusBlunt;
        shared.m_damagesPerLevel = default(HitData.DamageTypes);

        // After cloning, the effect references are copied explicitly from the unarmed attack so
        // they point at the same effects.
        shared.m_attack = unarmedShared.m_attack.Clone();
        if (shared.m_attack != null)
        {
            shared.m_attack.m_startEffect = unarmedShared.m_attack.m_startEffect;
            shared.m_attack.m_hitEffect = unarmedShared.m_attack.m_hitEffect;
            shared.m_attack.m_hitTerrainEffect = unarmedShared.m_attack.m_hitTerrainEffect;
            shared.m_attack.m_triggerEffect = unarmedShared.m_attack.m_triggerEffect;
            shared.m_attack.m_trailStartEffect = unarmedShared.m_attack.m_trailStartEffect;
        }
        shared.m_hitEffect = unarmedShared.m_hitEffect;
        shared.m_hitTerrainEffect = unarmedShared.m_hitTerrainEffect;

        shared.m_secondaryAttack = throwShared.m_attack.Clone();
        // If the throw template cannot be cloned, the material keeps its melee attack and has no
        // secondary attack.
        if (shared.m_secondaryAttack == null)
            return;
        shared.m_secondaryAttack.m_attackAnimation = spearShared.m_secondaryAttack.m_attackAnimation;
        shared.m_secondaryAttack.m_consumeItem = true;
        shared.m_secondaryAttack.m_raiseSkillAmount = 0f;
        // For example, a template multiplier of 1.0 becomes 1.05 for Stone and 1.10 for Flint.
        shared.m_secondaryAttack.m_damageMultiplier *= throwDamageMultiplier;
    }

    /// <summary>
    /// Copies Stone's converted setup onto another material. When Stone was converted just before,
    /// its blunt already carries +3, so the +3 here gives unarmed base plus 6.
    /// </summary>
    private static void ConfigureThrowableFromStone(string prefabId, ItemDrop.ItemData.SharedData stoneShared, float extraBlunt)
    {
        ItemDrop material = ContentResolver.FindItemDrop(prefabId);
        if (material == null || material.m_itemData == null || material.m_itemData.m_shared == null || stoneShared == null || stoneShared.m_attack == null || stoneShared.m_secondaryAttack == null)
            return;

        ItemDrop.ItemData.SharedData shared = material.m_itemData.m_shared;
        CaptureFields(shared, nameof(shared.m_itemType), nameof(shared.m_attachOverride), nameof(shared.m_animationState),
            nameof(shared.m_skillType), nameof(shared.m_maxStackSize), nameof(shared.m_maxQuality),
            nameof(shared.m_useDurability), nameof(shared.m_attackForce), nameof(shared.m_damages),
            nameof(shared.m_damagesPerLevel), nameof(shared.m_attack), nameof(shared.m_secondaryAttack),
            nameof(shared.m_hitEffect), nameof(shared.m_hitTerrainEffect));

        int stack = Mathf.Max(1, shared.m_maxStackSize);
        shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
        shared.m_attachOverride = ItemDrop.ItemData.ItemType.AmmoNonEquipable;
        shared.m_animationState = stoneShared.m_animationState;
        shared.m_skillType = stoneShared.m_skillType;
        shared.m_maxStackSize = stack;
        shared.m_maxQuality = 1;
        shared.m_useDurability = false;
        shared.m_attackForce = stoneShared.m_attackForce;
        shared.m_damages = stoneShared.m_damages;
        shared.m_damages.m_blunt += extraBlunt;
        shared.m_damagesPerLevel = default(HitData.DamageTypes);
        shared.m_hitEffect = stoneShared.m_hitEffect;
        shared.m_hitTerrainEffect = stoneShared.m_hitTerrainEffect;
        shared.m_attack = stoneShared.m_attack.Clone();
        shared.m_secondaryAttack = stoneShared.m_secondaryAttack.Clone();
    }


    /// <summary>
    /// Bait additions are removed newest first, then field snapshots are restored newest first,
    /// then the status-effect list is restored and all state is cleared.
    /// </summary>
    private static void RevertContent()
    {
        for (int i = FishBaitMutations.Count - 1; i >= 0; i--)
        {
            FishBaitMutation mutation = FishBaitMutations[i];
            // Removal is by reference, so only the setting this class added is taken out of the
            // bait list.
            if (mutation != null && mutation.Fish != null && mutation.Fish.m_baits != null && mutation.Setting != null)
                mutation.Fish.m_baits.Remove(mutation.Setting);
        }
        FishBaitMutations.Clear();

        // Each target has a single snapshot holding its earliest values, so this brings every
        // captured field back to its value before the first capture.
        for (int i = SnapshotOrder.Count - 1; i >= 0; i--)
            SnapshotOrder[i].Restore();
        SnapshotOrder.Clear();
        SnapshotByTarget.Clear();

        if (_statusEffectMutation != null)
            _statusEffectMutation.Restore();
        _statusEffectMutation = null;
        _activeFishingRodEffect = null;
        _basicFishingBait = null;
        _appliedDb = null;
        _applied = false;
        // Thrown-weapon recovery state is reset as part of every revert, including the one inside
        // Apply.
        ThrownWeaponRecovery.Reset();
    }

    /// <summary>
    /// Gives each object one snapshot, found by reference. Names that were already captured keep
    /// their first value, so later captures never record an already modified value.
    /// </summary>
    private static void CaptureFields(object target, params string[] fieldNames)
    {
        if (target == null || fieldNames == null || fieldNames.Length == 0)
            return;

        FieldSnapshot snapshot;
        if (!SnapshotByTarget.TryGetValue(target, out snapshot))
        {
            snapshot = new FieldSnapshot(target);
            SnapshotByTarget.Add(target, snapshot);
            SnapshotOrder.Add(snapshot);
        }

        snapshot.Capture(fieldNames);
    }

    private sealed class FieldSnapshot
    {
        private readonly object _target;
        private readonly Dictionary<FieldInfo, object> _values = new Dictionary<FieldInfo, object>();

        internal FieldSnapshot(object target)
        {
            _target = target;
        }

        internal void Capture(IEnumerable<string> fieldNames)
        {
            // Fields are resolved on the runtime type, so names declared on base classes are found
            // as well.
            Type type = _target.GetType();
            foreach (string fieldName in fieldNames)
            {
                FieldInfo field = FindField(type, fieldName);
                // Unknown names are ignored, and names already captured keep their earlier value.
                if (field == null || _values.ContainsKey(field))
                    continue;
                _values.Add(field, field.GetValue(_target));
            }
        }

        internal void Restore()
        {
            foreach (KeyValuePair<FieldInfo, object> pair in _values)
            {
                // A failed field logs one warning per field name and the remaining fields are
                // still restored.
                try { pair.Key.SetValue(_target, pair.Value); }
                catch (Exception ex) { ModLog.WarningOnce("FishingThrowing.RestoreField." + pair.Key.Name, "Fishing/Throwing could not restore field " + pair.Key.Name + ": " + ex.Message); }
            }
        }

        private static FieldInfo FindField(Type type, string fieldName)
        {
            // Walks up the base types, because GetField on a derived type does not return private
            // fields declared on a base type.
            while (type != null)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    return field;
                type = type.BaseType;
            }
            return null;
        }
    }

    private sealed class StatusEffectMutation
    {
        private readonly ObjectDB _db;
        private readonly int _originalIndex;
        private readonly StatusEffect _original;
        private readonly StatusEffect _created;

        internal StatusEffectMutation(ObjectDB db, int originalIndex, StatusEffect original, StatusEffect created)
        {
            _db = db;
            _originalIndex = originalIndex;
            _original = original;
            _created = created;
        }

        internal void Restore()
        {
            // Without a created effect there is nothing to undo, and a null list is left
            // untouched.
            if (_db == null || _db.m_StatusEffects == null || _created == null)
                return;

            // The effect is found by reference. If it was replaced meanwhile, the original goes
            // back to its recorded index, as long as that index is still in range.
            int index = _db.m_StatusEffects.IndexOf(_created);
            if (_original != null)
            {
                if (index >= 0)
                    _db.m_StatusEffects[index] = _original;
                else if (_originalIndex >= 0 && _originalIndex < _db.m_StatusEffects.Count)
                    _db.m_StatusEffects[_originalIndex] = _original;
            }
            else if (index >= 0)
            {
                // With no original, the appended effect is simply removed.
                _db.m_StatusEffects.RemoveAt(index);
            }

            // The created ScriptableObject is destroyed, and any failure while doing so is
            // ignored.
            try { UnityEngine.Object.Destroy(_created); } catch { }
        }
    }

    private sealed class FishBaitMutation
    {
        internal readonly Fish Fish;
        internal readonly Fish.BaitSetting Setting;

        internal FishBaitMutation(Fish fish, Fish.BaitSetting setting)
        {
            Fish = fish;
            Setting = setting;
        }
    }

    /// <summary>
    /// Compares by identity, and hashes with RuntimeHelpers.GetHashCode, which ignores any
    /// GetHashCode override, so objects with custom equality still map to one snapshot each.
    /// </summary>
    private sealed class ReferenceComparer : IEqualityComparer<object>
    {
        internal static readonly ReferenceComparer Instance = new ReferenceComparer();
        public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
        public int GetHashCode(object obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
    }
}

/// <summary>
/// Fishing skill bonus granted by the equipped fishing rod, scaled by the
/// rod's quality, with its generated tooltip.
/// </summary>
internal sealed class SE_FishingRodQuality : SE_Stats
{
    /// <summary>
    /// ConfigureFishingRod and RefreshConfigDrivenContent overwrite this with the configured value.
    /// </summary>
    internal float m_bonusPerQuality = FishingThrowingContent.DefaultFishingBonusPerQuality;
    private int _itemLevel = 1;

    /// <summary>
    /// Makes the Fishing modifier scale with rod quality: item level 3 with a bonus of 5 gives a
    /// modifier of 15.
    /// </summary>
    public override void SetLevel(int itemLevel, float skillLevel)
    {
        base.SetLevel(itemLevel, skillLevel);
        // Levels below 1 count as 1, so the bonus is never lower than one step.
        _itemLevel = Mathf.Max(1, itemLevel);
        m_skillLevel = Skills.SkillType.Fishing;
        m_skillLevelModifier = _itemLevel * m_bonusPerQuality;
    }

    public override string GetTooltipString()
    {
        // The localized text has "{0}" replaced with the bonus rounded to a whole number, for
        // example level 2 at 7.5 shows 15.
        float bonus = Mathf.Max(1, _itemLevel) * m_bonusPerQuality;
        string format = "$tag_fishing_bonus_bal";
        if (Localization.instance != null)
            format = Localization.instance.Localize(format);
        return format.Replace("{0}", bonus.ToString("0"));
    }
}
