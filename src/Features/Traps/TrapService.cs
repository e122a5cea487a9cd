/*
 * Adds hidden traps to networked containers and doors and decides, for each world object, whether
 * a trap is armed. Definitions come from TrapCatalog on first use and are indexed by id and by
 * target prefab name; ApplySingle attaches a TrapComponent carrying the definition id to each
 * matching prefab. At runtime, the trap state is derived from a seed built from the definition id
 * and the ZDO uid, and the ZDO owner writes the result into ZDO keys, which later reads prefer.
 * The Harmony patches route container and door interaction into RequestTrigger and hover text into
 * AppendVisibleWarning, while TryMarkTriggered lets only the owner set the one-shot triggered
 * flag.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core.Diagnostics;
using Brivovel.Core.Runtime;
using UnityEngine;

namespace Brivovel.Features.Traps
{
    internal static class TrapService
    {
        /// <summary>
        /// Register fills both maps together, so a definition is either in both or in neither.
        /// </summary>
        private static readonly Dictionary<string, TrapDefinition> DefinitionsById =
            new Dictionary<string, TrapDefinition>(System.StringComparer.Ordinal);
        private static readonly Dictionary<string, TrapDefinition> DefinitionsByTarget =
            new Dictionary<string, TrapDefinition>(System.StringComparer.Ordinal);
        /// <summary>
        /// Definition-and-payload pairs already warned about, so each missing payload is reported
        /// once.
        /// </summary>
        private static readonly HashSet<string> MissingPayloadWarnings =
            new HashSet<string>(System.StringComparer.Ordinal);

        /// <summary>
        /// ZDO keys holding the persisted resolution; once ResolvedKey is true, the other keys are
        /// read instead of resolving again.
        /// </summary>
        private const string ResolvedKey = "norlazo_trap_resolved";
        private const string DefinitionKey = "norlazo_trap_definition";
        private const string VersionKey = "norlazo_trap_version";
        private const string HasTrapKey = "norlazo_trap_has";
        private const string VisibleKey = "norlazo_trap_visible";
        private const string VariantKey = "norlazo_trap_variant";
        private const string TriggeredKey = "norlazo_trap_triggered";
        private static bool _catalogRegistered;

        /// <summary>
        /// Runs for each prefab: looks up a definition by prefab name, checks that the prefab can
        /// host it, then adds or reuses a TrapComponent and stores the definition id on it.
        /// </summary>
        internal static void ApplySingle(PrefabEditContext context)
        {
            EnsureCatalog();
            if (context == null || context.Prefab == null || string.IsNullOrEmpty(context.Name))
                return;

            TrapDefinition definition;
            if (!DefinitionsByTarget.TryGetValue(context.Name, out definition))
                return;
            if (!ValidateTarget(context.Prefab, definition))
                return;

            TrapComponent component = context.Prefab.GetComponent<TrapComponent>();
            if (component == null)
                component = context.Prefab.AddComponent<TrapComponent>();
            component.DefinitionId = definition.Id;
        }

        internal static bool IsEnabled()
        {
            // A missing config entry counts as enabled.
            return TrapConfig.Enabled == null || TrapConfig.Enabled.Value;
        }

        internal static bool TryGetDefinition(string id, out TrapDefinition definition)
        {
            EnsureCatalog();
            // A null id is looked up as the empty string, which Register never stores, so the
            // lookup fails.
            return DefinitionsById.TryGetValue(id ?? string.Empty, out definition);
        }

        internal static TrapResolvedState GetState(TrapComponent component)
        {
            TrapResolvedState state = new TrapResolvedState();
            if (!IsEnabled() || component == null)
                return state;

            TrapDefinition definition;
            ZNetView nview;
            ZDO zdo;
            if (!TryGetRuntime(component, out definition, out nview, out zdo))
                return state;

            // Already resolved: the stored values are returned as they are, with Visible forced
            // false when there is no trap.
            if (zdo.GetBool(ResolvedKey, false))
            {
                state.HasTrap = zdo.GetBool(HasTrapKey, false);
                state.Visible = state.HasTrap && zdo.GetBool(VisibleKey, false);
                state.Triggered = zdo.GetBool(TriggeredKey, false);
                state.VariantId = zdo.GetString(VariantKey, string.Empty);
                return state;
            }

            // Unresolved: every peer computes the same result from the seed, but only the owner
            // writes it, so non-owners recompute on each call until the ZDO shows it as resolved.
            state = ResolveDeterministic(definition, zdo);
            if (nview.IsOwner())
                PersistResolution(zdo, definition, state);
            return state;
        }

        internal static string AppendVisibleWarning(GameObject target, string text)
        {
            if (!IsEnabled() || target == null)
                return text;
            TrapComponent component = target.GetComponent<TrapComponent>();
            if (component == null)
                return text;
            TrapResolvedState state = GetState(component);
            // Only armed, untriggered, visible traps add the warning; an empty hover text gets the
            // bare tag without colour markup.
            if (!state.HasTrap || state.Triggered || !state.Visible)
                return text;
            return string.IsNullOrEmpty(text) ? "[Trap detected]" : text + "\n<color=orange>[Trap detected]</color>";
        }

        internal static void RequestTrigger(GameObject target, Humanoid user, TrapTriggerType triggerType)
        {
            if (!IsEnabled() || target == null || user == null)
                return;
            TrapComponent component = target.GetComponent<TrapComponent>();
            // The component's trigger type must match the interaction, so a door interaction
            // cannot fire a container trap and vice versa.
            if (component == null || component.TriggerType != triggerType)
                return;
            component.RequestTrigger(user);
        }

        internal static bool TryResolvePayload(
            string definitionId,
            string variantId,
            out GameObject prefab,
            out TrapVariant variant)
        {
            prefab = null;
            variant = null;
            TrapDefinition definition;
            if (!TryGetDefinition(definitionId, out definition))
                return false;
            // Returns on the first variant whose id matches, even when its payload is missing, so
            // later variants with the same id are never tried.
            for (int i = 0; i < definition.Variants.Count; i++)
            {
                TrapVariant candidate = definition.Variants[i];
                // Besides exact ids, the "skeleton" variant also answers for the legacy ids
                // accepted by IsLegacySkeletonVariant.
                if (candidate == null || (candidate.Id != variantId &&
                    !(candidate.Id == "skeleton" && IsLegacySkeletonVariant(definition, variantId))))
                    continue;
                variant = candidate;
                prefab = ResolvePrefab(candidate.PayloadPrefabId);
                // The payload needs a ZNetView to count as resolved.
                if (prefab != null && prefab.GetComponent<ZNetView>() != null)
                    return true;
                WarnMissingPayload(definition, candidate);
                return false;
            }
            return false;
        }

        private static bool IsLegacySkeletonVariant(TrapDefinition definition, string variantId)
        {
            // Maps the stored ids "poison_skeleton" and "elite_skeleton" onto the "skeleton"
            // variant, only for the two treasure-trap definitions named here.
            return (definition.Id == "blackforest_treasure_trap" || definition.Id == "forestcrypt_treasure_trap") &&
                (variantId == "poison_skeleton" || variantId == "elite_skeleton");
        }

        /// <summary>
        /// Resolves eagerly on the owner side: does nothing unless this peer owns the ZDO and the
        /// trap is still unresolved.
        /// </summary>
        internal static void ResolveAndPersistIfOwner(TrapComponent component)
        {
            if (!IsEnabled() || component == null)
                return;
            TrapDefinition definition;
            ZNetView nview;
            ZDO zdo;
            if (!TryGetRuntime(component, out definition, out nview, out zdo) || !nview.IsOwner() ||
                zdo.GetBool(ResolvedKey, false))
                return;
            PersistResolution(zdo, definition, ResolveDeterministic(definition, zdo));
        }

        internal static bool TryMarkTriggered(TrapComponent component, out TrapDefinition definition, out TrapResolvedState state)
        {
            definition = null;
            state = new TrapResolvedState();
            ZNetView nview;
            ZDO zdo;
            if (!IsEnabled() || component == null || !TryGetRuntime(component, out definition, out nview, out zdo))
                return false;

            // Only the authoritative ZDO owner may decide and persist the trap.
            if (!nview.IsOwner())
                return false;

            // Resolves first if needed, then reads everything back from the ZDO, so the decision
            // uses the persisted values.
            if (!zdo.GetBool(ResolvedKey, false))
                PersistResolution(zdo, definition, ResolveDeterministic(definition, zdo));

            state.HasTrap = zdo.GetBool(HasTrapKey, false);
            state.Visible = state.HasTrap && zdo.GetBool(VisibleKey, false);
            state.Triggered = zdo.GetBool(TriggeredKey, false);
            state.VariantId = zdo.GetString(VariantKey, string.Empty);
            // With no trap, an earlier trigger or no variant id, there is nothing to fire.
            if (!state.HasTrap || state.Triggered || string.IsNullOrEmpty(state.VariantId))
                return false;

            // Setting the flag makes the trigger one-shot; later calls see Triggered and return
            // false.
            zdo.Set(TriggeredKey, true);
            state.Triggered = true;
            return true;
        }

        internal static Vector3 GetSpawnPosition(TrapComponent component, TrapDefinition definition, TrapVariant variant)
        {
            // A variant's own offset wins over the definition default; TransformPoint turns the
            // local offset into a world position, e.g. (0,1,0) on an unrotated, unscaled object at
            // (10,0,5) gives (10,1,5).
            Vector3 offset = variant != null && variant.LocalSpawnOffset != null
                ? variant.LocalSpawnOffset.Value : definition.DefaultLocalSpawnOffset;
            return component.transform.TransformPoint(offset);
        }

        internal static Quaternion GetSpawnRotation(TrapComponent component, TrapVariant variant)
        {
            // Identity mode ignores the object's facing; otherwise the object's rotation is used,
            // and the variant's Euler offset is applied on top in local space.
            Quaternion baseRotation = variant != null && variant.RotationMode == TrapSpawnRotation.Identity
                ? Quaternion.identity : component.transform.rotation;
            Vector3 offset = variant != null ? variant.LocalRotationOffset : Vector3.zero;
            return baseRotation * Quaternion.Euler(offset);
        }

        internal static void Register(TrapDefinition definition)
        {
            // Definitions without an id or a target are dropped silently.
            if (definition == null || string.IsNullOrEmpty(definition.Id) || string.IsNullOrEmpty(definition.TargetPrefabId))
                return;
            // The first registration wins: a repeated id or target is ignored with a one-time
            // warning, and neither map is touched.
            if (DefinitionsById.ContainsKey(definition.Id))
            {
                ModLog.WarningOnce(
                    "trap-definition-id-duplicate:" + definition.Id,
                    "[TrapService] Duplicate trap definition ID ignored: " + definition.Id);
            }
            else if (DefinitionsByTarget.ContainsKey(definition.TargetPrefabId))
            {
                ModLog.WarningOnce(
                    "trap-definition-target-duplicate:" + definition.TargetPrefabId,
                    "[TrapService] Duplicate trap target ignored: " + definition.TargetPrefabId);
            }
            else
            {
                DefinitionsById.Add(definition.Id, definition);
                DefinitionsByTarget.Add(definition.TargetPrefabId, definition);
            }
        }

        private static void EnsureCatalog()
        {
            // The flag is set before RegisterAll runs, so the catalog is registered at most once,
            // even if RegisterAll throws.
            if (_catalogRegistered)
                return;
            _catalogRegistered = true;
            TrapCatalog.RegisterAll();
        }

        /// <summary>
        /// A target needs a ZNetView for ZDO storage, plus a Container or Door when the trigger
        /// type calls for one; each failure warns once per target.
        /// </summary>
        private static bool ValidateTarget(GameObject prefab, TrapDefinition definition)
        {
            if (prefab.GetComponent<ZNetView>() == null)
            {
                ModLog.WarningOnce(
                    "trap-target-no-znetview:" + definition.TargetPrefabId,
                    "[TrapService] Target has no ZNetView and cannot host a persistent trap: " +
                    definition.TargetPrefabId);
                return false;
            }
            if (definition.TriggerType == TrapTriggerType.ContainerInteract && prefab.GetComponent<Container>() == null)
            {
                ModLog.WarningOnce(
                    "trap-target-no-container:" + definition.TargetPrefabId,
                    "[TrapService] Container trap target has no Container component: " +
                    definition.TargetPrefabId);
                return false;
            }
            if (definition.TriggerType == TrapTriggerType.DoorInteract && prefab.GetComponent<Door>() == null)
            {
                ModLog.WarningOnce(
                    "trap-target-no-door:" + definition.TargetPrefabId,
                    "[TrapService] Door trap target has no Door component: " +
                    definition.TargetPrefabId);
                return false;
            }
            return true;
        }

        private static bool TryGetRuntime(
            TrapComponent component,
            out TrapDefinition definition,
            out ZNetView nview,
            out ZDO zdo)
        {
            definition = null;
            nview = null;
            zdo = null;
            // Resolves the definition, a valid net view and its ZDO; if any is missing, it returns
            // false.
            if (component == null || !TryGetDefinition(component.DefinitionId, out definition))
                return false;
            nview = component.NetView;
            if (nview == null || !nview.IsValid())
                return false;
            zdo = nview.GetZDO();
            if (zdo == null)
                return false;
            // Pieces with a non-zero creator are rejected, so only objects with no creator, or
            // with no Piece at all, can carry a trap.
            Piece piece = component.GetComponent<Piece>();
            if (piece == null) piece = component.GetComponentInParent<Piece>();
            return piece == null || piece.GetCreator() == 0L;
        }

        private static TrapResolvedState ResolveDeterministic(TrapDefinition definition, ZDO zdo)
        {
            TrapResolvedState state = new TrapResolvedState();
            if (definition == null || zdo == null)
                return state;

            // Only variants with positive weight and a networked payload enter the draw; if none
            // qualify, there is no trap.
            List<TrapVariant> valid = new List<TrapVariant>();
            float totalWeight = 0f;
            for (int i = 0; i < definition.Variants.Count; i++)
            {
                TrapVariant variant = definition.Variants[i];
                if (variant == null || variant.Weight <= 0f || string.IsNullOrEmpty(variant.PayloadPrefabId))
                    continue;
                GameObject payloadPrefab = ResolvePrefab(variant.PayloadPrefabId);
                if (payloadPrefab == null || payloadPrefab.GetComponent<ZNetView>() == null)
                {
                    WarnMissingPayload(definition, variant);
                    continue;
                }
                valid.Add(variant);
                totalWeight += variant.Weight;
            }
            if (valid.Count == 0 || totalWeight <= 0f)
                return state;

            // The draw order is fixed (trap chance, then variant, then visibility), so every peer
            // gets the same outcome for the same seed and set of valid variants.
            DeterministicTrapRandom random = new DeterministicTrapRandom(BuildSeed(definition, zdo));
            state.HasTrap = random.Next01() < definition.TrapChance;
            if (!state.HasTrap)
                return state;

            // Weighted pick example: with weights 1 and 3 (total 4) and cursor 2.5, the cursor
            // passes the first sum of 1 but falls below the second sum of 4, so the second variant
            // is selected.
            float cursor = random.Next01() * totalWeight;
            float sum = 0f;
            // The last variant is the default in case rounding leaves the cursor at or above the
            // final sum.
            TrapVariant selected = valid[valid.Count - 1];
            for (int i = 0; i < valid.Count; i++)
            {
                sum += valid[i].Weight;
                if (cursor >= sum)
                    continue;
                selected = valid[i];
                break;
            }

            state.VariantId = selected.Id;
            state.Visible = random.Next01() < definition.VisibleChance;
            state.Triggered = false;
            return state;
        }

        private static void PersistResolution(ZDO zdo, TrapDefinition definition, TrapResolvedState state)
        {
            // Writes every field in one pass; ResolvedKey makes later reads use these values
            // instead of resolving again.
            zdo.Set(ResolvedKey, true);
            zdo.Set(DefinitionKey, definition.Id);
            zdo.Set(VersionKey, definition.Version);
            zdo.Set(HasTrapKey, state.HasTrap);
            zdo.Set(VisibleKey, state.Visible);
            zdo.Set(VariantKey, state.VariantId ?? string.Empty);
            zdo.Set(TriggeredKey, state.Triggered);
        }

        private static GameObject ResolvePrefab(string prefabId)
        {
            if (string.IsNullOrEmpty(prefabId))
                return null;
            // Runtime-registered prefabs take precedence over the scene's prefab table.
            GameObject runtime = RuntimeRegistry.Prefabs.Find(prefabId);
            if (runtime != null)
                return runtime;
            return ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabId) : null;
        }

        private static void WarnMissingPayload(TrapDefinition definition, TrapVariant variant)
        {
            if (definition == null || variant == null)
                return;
            // Deduplicated here per definition and payload id, and again by the WarningOnce key.
            string key = definition.Id + ":" + variant.PayloadPrefabId;
            if (!MissingPayloadWarnings.Add(key))
                return;
            ModLog.WarningOnce(
                "trap-payload-missing:" + key,
                "[TrapService] Trap payload prefab is missing or is not networked and was excluded: " +
                variant.PayloadPrefabId + " (definition=" + definition.Id + ")");
        }

        private static uint BuildSeed(TrapDefinition definition, ZDO zdo)
        {
            // FNV-1a hash of "definitionId|uid": each char is xored in and the hash multiplied by
            // the prime; a zero result is replaced, because the generator below would stay at
            // zero.
            uint hash = 2166136261u;
            string key = definition.Id + "|" + zdo.m_uid.ToString();
            for (int i = 0; i < key.Length; i++)
            {
                hash ^= key[i];
                hash *= 16777619u;
            }
            return hash == 0u ? 0x9E3779B9u : hash;
        }

        /// <summary>
        /// Xorshift generator with shifts 13, 17 and 5; a zero state would produce zeros forever,
        /// hence the replacement in the constructor.
        /// </summary>
        private struct DeterministicTrapRandom
        {
            private uint _state;

            internal DeterministicTrapRandom(uint seed)
            {
                _state = seed == 0u ? 0x9E3779B9u : seed;
            }

            internal float Next01()
            {
                uint value = _state;
                value ^= value << 13;
                value ^= value >> 17;
                value ^= value << 5;
                _state = value;
                // Takes the low 24 bits and divides by 2^24, giving a value in [0, 1); the
                // largest, 16777215, maps to about 0.99999994.
                return (value & 0x00FFFFFFu) / 16777216f;
            }
        }
    }

    /// <summary>
    /// Harmony hooks that connect the game's Container and Door interaction and hover text to
    /// TrapService.
    /// </summary>
    internal static class TrapInteractionPatches
    {
        [HarmonyLib.HarmonyPatch(typeof(Container), "Interact")]
        private static class ContainerInteractPatch
        {
            private static void Prefix(Container __instance, Humanoid character, bool hold)
            {
                // The prefix runs before the game's Interact; only non-hold interactions request a
                // trigger.
                if (!hold && __instance != null)
                    TrapService.RequestTrigger(__instance.gameObject, character, TrapTriggerType.ContainerInteract);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Door), "Interact")]
        private static class DoorInteractPatch
        {
            private static void Prefix(Door __instance, Humanoid character, bool hold)
            {
                if (!hold && __instance != null)
                    TrapService.RequestTrigger(__instance.gameObject, character, TrapTriggerType.DoorInteract);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Container), "GetHoverText")]
        private static class ContainerHoverPatch
        {
            /// <summary>
            /// The postfix rewrites the finished hover text, adding the warning when a visible trap
            /// is armed.
            /// </summary>
            private static void Postfix(Container __instance, ref string __result)
            {
                if (__instance != null)
                    __result = TrapService.AppendVisibleWarning(__instance.gameObject, __result);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(Door), "GetHoverText")]
        private static class DoorHoverPatch
        {
            private static void Postfix(Door __instance, ref string __result)
            {
                if (__instance != null)
                    __result = TrapService.AppendVisibleWarning(__instance.gameObject, __result);
            }
        }
    }
}
