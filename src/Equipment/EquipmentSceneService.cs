/*
 * Hooks equipment content into the scene lifecycle: it registers friendly minion prefabs, swaps
 * effects on equipment assets, edits single prefabs as they are processed and runs a material fix
 * at the end. Every entry point except Reset does nothing unless the Equipment feature is enabled.
 * The four cached minion prefabs are shared state: RegisterRuntimePrefabs fills them and
 * ApplySingle reads them to retarget staff spawn abilities. If registration has not run before the
 * per-prefab pass, the staves keep their original spawns. Reset clears this cache along with the
 * two-handed handling state.
 */
using Brivovel.Core;
using Brivovel.Core.Assets;
using Brivovel.Core.Configuration;
using Brivovel.Core.Runtime;
using UnityEngine;
using AssetRegistry = Brivovel.Core.Assets.AssetRegistry;

namespace Brivovel.Equipment {
internal static class EquipmentSceneService {
    /// <summary>
    /// Cached minion prefabs, kept across calls so a later registration reuses a built minion
    /// instead of creating another.
    /// </summary>
    private static GameObject _friendlyUlv;
    private static GameObject _friendlyTentacle;
    private static GameObject _friendlyCharred;
    private static GameObject _swampSkeleton;

    internal static void RegisterRuntimePrefabs(ZNetScene scene, PrefabRegistrationService.Session registration) {
        if (scene == null || !FeatureGate.Enabled(RuntimeFeature.Equipment)) return;

        // Without a caller-supplied session, a fresh one is opened on this scene.
        if (registration == null) registration = PrefabRegistrationService.Begin(scene);

        // Each minion resolves in this order: an existing prefab with that name, then the cached
        // one, then a newly built one from the factory.
        _friendlyUlv = ContentResolver.FindPrefab("Ulv_minion") ?? (_friendlyUlv != null ? _friendlyUlv : EquipmentMinionFactory.CreateUlvMinion());
        _friendlyTentacle = ContentResolver.FindPrefab("tentacle_minion") ?? (_friendlyTentacle != null ? _friendlyTentacle : EquipmentMinionFactory.CreateTentacleMinion());
        _friendlyCharred = ContentResolver.FindPrefab("Charred_Twitcher_minion") ?? (_friendlyCharred != null ? _friendlyCharred : EquipmentMinionFactory.CreateCharredMinion());
        // The swamp skeleton is only looked up, never built or registered here, so it stays null
        // when the prefab is absent.
        _swampSkeleton = ContentResolver.FindPrefab("NORLAZO_Skelett_Swamp");

        // Single turns a missing prefab into an empty range, so a null minion registers nothing.
        registration.RegisterRange(Single(_friendlyUlv), "Equipment.Minion.Ulv");
        registration.RegisterRange(Single(_friendlyTentacle), "Equipment.Minion.Tentacle");
        registration.RegisterRange(Single(_friendlyCharred), "Equipment.Minion.Charred");
    }

    internal static void Prepare(ZNetScene scene) {
        // Effect replacement needs the shared replacer, so without it the whole step is skipped.
        if (!FeatureGate.Enabled(RuntimeFeature.Equipment) || scene == null || Launch.fxReplacment == null) return;
        Launch.fxReplacment.Prepare(scene);

        foreach (var prefab in AssetRegistry.EquipmentItems)
            Launch.fxReplacment.ReplaceOnItem(prefab, scene);
        for (var index = 0; index < AssetRegistry.Other.Count; index++)
            Launch.fxReplacment.ReplaceOnObject(AssetRegistry.Other[index], scene);

        // Runs after every item and object so missing effects are summarised once per pass.
        Launch.fxReplacment.FlushMissingEffectSummary();
    }

    internal static void ApplySingle(PrefabEditContext context) {
        if (!FeatureGate.Enabled(RuntimeFeature.Equipment) || context == null || context.Prefab == null) return;

        // The name test is case-sensitive, so "Sledge" must match exactly; names containing
        // "Anchor" are excluded. The Battleaxe prefab is the source copied into the sledge, and
        // nothing happens if it cannot be found.
        if (EquipmentItemPipeline.IsManaged(context.Name) && context.Name.IndexOf("Sledge", System.StringComparison.Ordinal) >= 0 &&
            context.Name.IndexOf("Anchor", System.StringComparison.Ordinal) < 0) {
            var source = context.Find("Battleaxe");
            if (source != null) {
                SledgeSetter.EditSledge(context.Prefab, source);
                TwoHandedHandlingService.ApplySledgeAfterConversion(context.Prefab);
            }
        }

        // Unlike the sledge test this match ignores case. A managed sledge whose name also
        // contains "battleaxe" gets both treatments, sledge first.
        if (EquipmentItemPipeline.IsManaged(context.Name) &&
            (context.Name.IndexOf("Battleaxe", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
             context.Name.IndexOf("BattleAxe", System.StringComparison.OrdinalIgnoreCase) >= 0))
            TwoHandedHandlingService.ApplyBattleaxe(context.Prefab);

        // The charred minion serves two staff names; each case depends on the cached prefab filled
        // during registration.
        switch (context.Name) {
        case "staff_ulv_spawn_bal":
            SetSpawnerPrefab(context, _friendlyUlv);
            break;
        case "staff_tentacle_spawn_bal":
            SetSpawnerPrefab(context, _friendlyTentacle);
            break;
        case "staff_chared_spawn_bal":
        case "norlazo_staff_charredraiser_spawn":
            SetSpawnerPrefab(context, _friendlyCharred);
            break;
        case "norlazo_staff_skeleton_swamp_spawn":
            SetSpawnerPrefab(context, _swampSkeleton);
            break;
        }
    }

    /// <summary>
    /// Runs the material fix, which is only applied when equipment is enabled.
    /// </summary>
    internal static void FinalizeSetup() {
        if (FeatureGate.Enabled(RuntimeFeature.Equipment))
            ShaderReplacment.RunMaterialFix(applyFix: true);
    }

    internal static void Reset() {
        TwoHandedHandlingService.Reset();
        _friendlyUlv = null;
        _friendlyTentacle = null;
        _friendlyCharred = null;
        _swampSkeleton = null;
    }

    /// <summary>
    /// Only the first spawn slot is replaced. A null replacement or a spawn ability with an empty
    /// or missing list leaves the staff unchanged.
    /// </summary>
    private static void SetSpawnerPrefab(PrefabEditContext context, GameObject spawnPrefab) {
        if (spawnPrefab == null) return;
        var spawnAbility = context.Get<SpawnAbility>();
        if (spawnAbility == null || spawnAbility.m_spawnPrefab == null || spawnAbility.m_spawnPrefab.Length == 0) return;
        spawnAbility.m_spawnPrefab[0] = spawnPrefab;
    }

    private static GameObject[] Single(GameObject prefab) => prefab == null ? new GameObject[0] : new [] {prefab};
}
}
