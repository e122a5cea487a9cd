/*
 * Repairs how skinned armor meshes bind to a player's body skeleton at runtime. RepairArmorBones
 * is the main entry: it fingerprints the body skeleton and the chest and leg instances, and it
 * rescans only when a fingerprint changes. For each renderer, it first audits and, if it can,
 * repairs the bone weights in a cloned mesh. It then checks the bone bindings and remaps them by
 * unique name, by unique bindpose, or by matching index. RestoreTargetBones rebinds one specific
 * torso renderer directly. BeginScene and Shutdown destroy the cloned meshes and clear every
 * cache, so cached mesh IDs and per-equipment state last only for one scene.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Brivovel.Core.Configuration;
using RuntimeFeature = Brivovel.Core.Configuration.RuntimeFeature;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Equipment
{
    internal static class EquipmentVisualService
    {
        /// <summary>
        /// Computed once from a fixed prefab name; RestoreTargetBones acts only when the item hash
        /// it receives equals this value.
        /// </summary>
        private static readonly int DarksteelChestPrefabHash = "ArmorMercChest_bal".GetStableHashCode();
        /// <summary>
        /// Used twice in RestoreTargetBones: both the renderer's name and its shared mesh's name
        /// must equal this string exactly.
        /// </summary>
        private const string TargetTorsoRendererName = "Torso.019";

        /// <summary>
        /// Holds the last fingerprints seen for one VisEquipment; int.MinValue is a starting value
        /// that a computed fingerprint is unlikely to equal, so the first RepairArmorBones call
        /// normally scans.
        /// </summary>
        private sealed class VisualState
        {
            internal int ChestFingerprint = int.MinValue;
            internal int LegsFingerprint = int.MinValue;
            internal int SkeletonFingerprint = int.MinValue;
        }
        /// <summary>
        /// Keeps the source mesh next to its clone, so a cache hit is accepted only when the stored
        /// Source is the very object being looked up, not just an entry with the same instance ID.
        /// </summary>
        private sealed class MeshRepair
        {
            internal Mesh Source;
            internal Mesh Clone;
        }
        /// <summary>
        /// Entries are tied to the lifetime of their VisEquipment key; ReleaseRuntimeClones drops
        /// all state at once by replacing the whole table.
        /// </summary>
        private static ConditionalWeakTable<VisEquipment, VisualState> VisualStates = new ConditionalWeakTable<VisEquipment, VisualState>();
        /// <summary>
        /// Instance IDs of meshes already audited by ValidateMeshWeightsOnce, so each mesh is
        /// audited at most once per scene.
        /// </summary>
        private static readonly HashSet<int> AuditedMeshIds = new HashSet<int>();
        /// <summary>
        /// Instance IDs of meshes already inspected by TryRepairWeights; an ID is added before the
        /// inspection runs, so a mesh that was refused or that threw is not inspected again until
        /// the caches are released.
        /// </summary>
        private static readonly HashSet<int> WeightInspectedMeshIds = new HashSet<int>();
        /// <summary>
        /// Maps a source mesh's instance ID to its repaired clone; renderers are switched to the
        /// clone by TryRepairRenderer.
        /// </summary>
        private static readonly Dictionary<int, MeshRepair> RepairedMeshes = new Dictionary<int, MeshRepair>();
        private static ZNetScene _activeScene;

        internal static void BeginScene(ZNetScene scene)
        {
            // A null scene, or the scene that is already active, changes nothing, so calling this
            // repeatedly for the same scene keeps the caches.
            if (scene == null || ReferenceEquals(_activeScene, scene)) return;
            ReleaseRuntimeClones();
            _activeScene = scene;
        }

        internal static void Shutdown()
        {
            ReleaseRuntimeClones();
            _activeScene = null;
        }

        private static void ReleaseRuntimeClones()
        {
            // Only the clones are destroyed; the source meshes they were copied from are left
            // alone.
            foreach (MeshRepair repair in RepairedMeshes.Values) if (repair != null && repair.Clone != null) UnityEngine.Object.Destroy(repair.Clone);
            RepairedMeshes.Clear();
            AuditedMeshIds.Clear();
            WeightInspectedMeshIds.Clear();
            // Forgets all fingerprints, so the next RepairArmorBones call for any equipment scans
            // it again.
            VisualStates = new ConditionalWeakTable<VisEquipment, VisualState>();
        }
        /// <summary>
        /// Unlike TryRepairRenderer, this performs no name or bindpose mapping. Any matching torso
        /// renderer whose mesh has exactly as many bindposes as the body has bones is given the
        /// body's bone array and root in index order.
        /// </summary>
        internal static void RestoreTargetBones(VisEquipment equipment, int itemHash, bool changed)
        {
            if (Core.Launch.IsHeadless()
                || !FeatureGate.Enabled(RuntimeFeature.Equipment)
                || !changed
                || equipment == null
                || itemHash != DarksteelChestPrefabHash)
            {
                return;
            }

            SkinnedMeshRenderer body = equipment.m_bodyModel;
            Transform[] bodyBones = body == null ? null : body.bones;
            // A body with no root, no bones or any destroyed bone gives nothing valid to bind to,
            // so nothing is changed.
            if (body == null || body.rootBone == null || bodyBones == null || bodyBones.Length == 0 || ContainsNull(bodyBones))
            {
                return;
            }

            List<GameObject> instances = equipment.m_chestItemInstances;
            if (instances == null)
            {
                return;
            }

            for (int i = 0; i < instances.Count; i++)
            {
                GameObject instance = instances[i];
                if (instance == null)
                {
                    continue;
                }

                // The true argument includes renderers on inactive children as well.
                SkinnedMeshRenderer[] renderers = instance.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                for (int r = 0; r < renderers.Length; r++)
                {
                    SkinnedMeshRenderer renderer = renderers[r];
                    Mesh mesh = renderer == null ? null : renderer.sharedMesh;
                    if (renderer == null
                        || renderer.name != TargetTorsoRendererName
                        || mesh == null
                        || mesh.name != TargetTorsoRendererName
                        || mesh.bindposes.Length != bodyBones.Length)
                    {
                        continue;
                    }

                    renderer.rootBone = body.rootBone;
                    renderer.bones = bodyBones;
                }
            }
        }

        /// <summary>
        /// Runs only outside headless mode and with the equipment feature enabled. It returns early
        /// when both armor slots are empty, when the body skeleton is incomplete, or when nothing
        /// has changed since the last scan.
        /// </summary>
        internal static void RepairArmorBones(VisEquipment equipment)
        {
            if (Core.Launch.IsHeadless()) return;
            if (!FeatureGate.Enabled(RuntimeFeature.Equipment) || equipment == null) return;
            List<GameObject> chestInstances = equipment.m_chestItemInstances;
            List<GameObject> legsInstances = equipment.m_legItemInstances;
            if ((chestInstances == null || chestInstances.Count == 0) &&
                (legsInstances == null || legsInstances.Count == 0))
            {
                return;
            }

            SkinnedMeshRenderer body = equipment.m_bodyModel;
            if (body == null || body.rootBone == null) return;
            Transform[] bodyBones = body.bones;
            if (bodyBones == null || bodyBones.Length == 0 || ContainsNull(bodyBones)) return;

            VisualState state = VisualStates.GetOrCreateValue(equipment);
            int skeletonFingerprint = ComputeSkeletonFingerprint(body, bodyBones);
            int chestFingerprint = ComputeInstancesFingerprint(chestInstances);
            int legsFingerprint = ComputeInstancesFingerprint(legsInstances);
            // A hash collision would make a real change look unchanged; the code accepts equal
            // fingerprints as meaning no change.
            if (state.ChestFingerprint == chestFingerprint &&
                state.LegsFingerprint == legsFingerprint &&
                state.SkeletonFingerprint == skeletonFingerprint)
            {
                return;
            }

            // The fingerprints are stored before scanning, so a renderer that cannot be repaired
            // is not retried until the instances or the skeleton change.
            state.ChestFingerprint = chestFingerprint;
            state.LegsFingerprint = legsFingerprint;
            state.SkeletonFingerprint = skeletonFingerprint;

            ScanArmorInstances(chestInstances, body, bodyBones, "chest");
            ScanArmorInstances(legsInstances, body, bodyBones, "legs");
        }

        private static void ScanArmorInstances(List<GameObject> instances, SkinnedMeshRenderer body,
            Transform[] bodyBones, string slot)
        {
            if (instances == null) return;
            for (int i = 0; i < instances.Count; i++)
            {
                GameObject instance = instances[i];
                if (instance == null) continue;

                // Include inactive renderers.
                SkinnedMeshRenderer[] renderers = instance.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                for (int r = 0; r < renderers.Length; r++)
                    TryRepairRenderer(renderers[r], body, bodyBones, slot, instance.name);
            }
        }

        /// <summary>
        /// The steps run in order. The mesh's weights are audited and possibly replaced by a
        /// repaired clone. The bindings are then checked against the body, and if needed they are
        /// remapped by trying three strategies, most specific first. The renderer is skipped when
        /// it is the body itself or is driven by cloth simulation.
        /// </summary>
        private static void TryRepairRenderer(SkinnedMeshRenderer renderer, SkinnedMeshRenderer body,
            Transform[] bodyBones, string slot, string instanceName)
        {
            if (renderer == null || ReferenceEquals(renderer, body) || IsClothControlled(renderer)) return;
            Mesh sourceMesh = renderer.sharedMesh;
            if (sourceMesh == null) return;

            int bindCount = sourceMesh.bindposes.Length;
            // Audits the original mesh, before any clone is swapped in, so the diagnostics
            // describe the asset as it was loaded.
            ValidateMeshWeightsOnce(sourceMesh, renderer, instanceName, bindCount);
            Mesh mesh = TryRepairWeights(sourceMesh, bindCount, instanceName, renderer);
            if (mesh != null && !ReferenceEquals(mesh, sourceMesh))
            {
                renderer.sharedMesh = mesh;
                sourceMesh = mesh;
                // The bone count is re-read from the mesh that is now assigned, because the bone
                // array is checked against it next.
                bindCount = sourceMesh.bindposes.Length;
            }
            if (bindCount == 0) return;
            Transform[] currentBones = renderer.bones;
            // A binding needs repair if it has no root, if its root is neither the body's root nor
            // one of its bones, or if its bone count differs from the mesh's bindpose count.
            bool needsRepair = renderer.rootBone == null
                || !(ReferenceEquals(renderer.rootBone, body.rootBone)
                    || IsBodyBone(renderer.rootBone, bodyBones))
                || currentBones == null
                || currentBones.Length != bindCount;
            if (!needsRepair && currentBones != null)
            {
                for (int i = 0; i < currentBones.Length; i++)
                {
                    // Uses Unity's == so destroyed bones also count as null.
                    if (currentBones[i] == null) { needsRepair = true; break; }
                }
            }
            if (!needsRepair && currentBones != null)
            {
                for (int i = 0; i < currentBones.Length; i++)
                {
                    if (!IsBodyBone(currentBones[i], bodyBones)) { needsRepair = true; break; }
                }
            }
            if (!needsRepair) return;

            Transform[] repaired = null;
            // Name mapping is tried only when the current array is complete and the right length,
            // because it maps each current bone to a body bone one by one. For example, current
            // bones Hips, Spine, Chest, each named once in the body, map to those body transforms;
            // a second body bone named Spine makes it fail and fall through.
            if (currentBones != null && currentBones.Length == bindCount && !ContainsNull(currentBones))
                repaired = TryMapByName(currentBones, bodyBones);
            if (repaired == null) repaired = TryMapByBindpose(sourceMesh, body.sharedMesh, bodyBones);
            // This last strategy accepts only a mesh whose bindposes line up with the body's
            // bindposes index for index.
            if (repaired == null) repaired = TryMapSameIndex(currentBones, sourceMesh, body.sharedMesh, bodyBones);

            if (repaired == null)
            {
                Warn(renderer, instanceName, "invalid bones/bindposes with no provably safe player-skeleton mapping (slot " + slot + ")");
                return;
            }
            renderer.bones = repaired;
            // The root is recomputed from the renderer's current root name, falling back to the
            // body's root.
            renderer.rootBone = FindMappedRoot(renderer.rootBone, body.rootBone, bodyBones);
            ModLog.DebugOnce("armor-skinning-fixed:" + instanceName + ":" + renderer.name,
                "Equipment", "Rebound skinned armor '" + instanceName + "' renderer '" + renderer.name + "' to player skeleton.");
        }
        /// <summary>
        /// Returns true if a Cloth component is on this object or a parent, or if a component on
        /// the renderer's own object has one specific full type name, compared by ordinal string
        /// equality.
        /// </summary>
        private static bool IsClothControlled(SkinnedMeshRenderer renderer)
        {
            if (renderer == null) return false;
            if (renderer.GetComponentInParent<Cloth>() != null) return true;
            Component[] components = renderer.GetComponents<Component>();
            for (int i = 0; i < components.Length; i++)
            {
                Component component = components[i];
                if (component != null && string.Equals(component.GetType().FullName, "MagicaCloth2.MagicaCloth", StringComparison.Ordinal))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Each current bone must match exactly one body bone by ordinal name. A missing match or a
        /// duplicate name makes the whole mapping fail, so a partial result is never returned.
        /// </summary>
        private static Transform[] TryMapByName(Transform[] current, Transform[] bodyBones)
        {
            Transform[] mapped = new Transform[current.Length];
            for (int c = 0; c < current.Length; c++)
            {
                Transform match = null;
                for (int b = 0; b < bodyBones.Length; b++)
                {
                    if (!string.Equals(current[c].name, bodyBones[b].name, StringComparison.Ordinal)) continue;
                    if (match != null) return null; // ambiguous duplicate names
                    match = bodyBones[b];
                }
                if (match == null) return null;
                mapped[c] = match;
            }
            return mapped;
        }
        /// <summary>
        /// Each source bindpose must equal exactly one body bindpose within tolerance. The body
        /// mesh must also have one bindpose per body bone, so that index b can be used in
        /// bodyBones.
        /// </summary>
        private static Transform[] TryMapByBindpose(Mesh sourceMesh, Mesh bodyMesh, Transform[] bodyBones)
        {
            if (sourceMesh == null || bodyMesh == null || bodyBones == null) return null;
            Matrix4x4[] source = sourceMesh.bindposes;
            Matrix4x4[] body = bodyMesh.bindposes;
            if (source.Length == 0 || body.Length != bodyBones.Length) return null;

            Transform[] mapped = new Transform[source.Length];
            for (int s = 0; s < source.Length; s++)
            {
                int match = -1;
                for (int b = 0; b < body.Length; b++)
                {
                    if (!BindposesMatch(source[s], body[b])) continue;
                    if (match >= 0) return null; // not uniquely identifiable
                    match = b;
                }
                if (match < 0) return null;
                mapped[s] = bodyBones[match];
            }
            return mapped;
        }
        private static Transform[] TryMapSameIndex(Transform[] current, Mesh sourceMesh,
            Mesh bodyMesh, Transform[] bodyBones)
        {
            if (sourceMesh == null || bodyMesh == null || bodyBones == null) return null;
            Matrix4x4[] source = sourceMesh.bindposes;
            Matrix4x4[] body = bodyMesh.bindposes;
            // Requires the source mesh, the body mesh and the body bones to all have the same
            // count.
            if (source.Length != bodyBones.Length || body.Length != bodyBones.Length) return null;
            // The current bones may be null, empty or the same length; any other length rejects
            // this strategy.
            if (current != null && current.Length != source.Length && current.Length != 0) return null;

            for (int i = 0; i < source.Length; i++)
            {
                if (!BindposesMatch(source[i], body[i])) return null;
                // Null current bones are skipped, but any bone that is present must have the same
                // name as the body bone at that index.
                if (current != null && i < current.Length && current[i] != null &&
                    !string.Equals(current[i].name, bodyBones[i].name, StringComparison.Ordinal))
                    return null;
            }
            // Returns a fresh array rather than the body's own array.
            return (Transform[])bodyBones.Clone();
        }
        /// <summary>
        /// All 16 elements must be finite and each must differ by at most 0.001 in absolute terms,
        /// so a single NaN anywhere makes two matrices unequal.
        /// </summary>
        private static bool BindposesMatch(Matrix4x4 a, Matrix4x4 b)
        {
            for (int i = 0; i < 16; i++)
            {
                if (!IsFinite(a[i]) || !IsFinite(b[i]) || Mathf.Abs(a[i] - b[i]) > 0.001f) return false;
            }
            return true;
        }

        private static bool IsFinite(float value)
        {
            return !float.IsNaN(value) && !float.IsInfinity(value);
        }

        /// <summary>
        /// Returns the single body bone whose name matches the authored root. It falls back to the
        /// body's root if the authored root is null, has no match, or matches more than one body
        /// bone.
        /// </summary>
        private static Transform FindMappedRoot(Transform authoredRoot, Transform fallback, Transform[] bodyBones)
        {
            if (authoredRoot == null) return fallback;
            Transform match = null;
            for (int i = 0; i < bodyBones.Length; i++)
            {
                if (!string.Equals(bodyBones[i].name, authoredRoot.name, StringComparison.Ordinal)) continue;
                if (match != null) return fallback;
                match = bodyBones[i];
            }
            return match != null ? match : fallback;
        }

        /// <summary>
        /// Compares by object identity, not by name, so a bone with the same name on another
        /// skeleton does not count.
        /// </summary>
        private static bool IsBodyBone(Transform bone, Transform[] bodyBones)
        {
            for (int i = 0; i < bodyBones.Length; i++) if (ReferenceEquals(bone, bodyBones[i])) return true;
            return false;
        }

        /// <summary>
        /// Combines the body renderer, its root, the bone count and each bone's instance ID with
        /// multiplier 31. The unchecked block lets the arithmetic wrap around instead of throwing
        /// on overflow.
        /// </summary>
        private static int ComputeSkeletonFingerprint(SkinnedMeshRenderer body, Transform[] bones)
        {
            int hash = 17;
            unchecked
            {
                hash = hash * 31 + body.GetInstanceID();
                hash = hash * 31 + body.rootBone.GetInstanceID();
                hash = hash * 31 + bones.Length;
                for (int i = 0; i < bones.Length; i++)
                    hash = hash * 31 + (bones[i] != null ? bones[i].GetInstanceID() : 0);
            }
            return hash;
        }

        private static int ComputeInstancesFingerprint(List<GameObject> instances)
        {
            // A null list hashes to 0 and an empty list to 23, so the two are told apart.
            if (instances == null) return 0;
            int hash = 23;
            unchecked
            {
                for (int i = 0; i < instances.Count; i++)
                    hash = hash * 31 + (instances[i] != null ? instances[i].GetInstanceID() : 0);
            }
            return hash;
        }

        /// <summary>
        /// Returns either the source mesh unchanged or a clone with fixed weights. Unreadable
        /// meshes are left alone, meshes with more than 25000 vertices are skipped, and repairs
        /// touching too many vertices are refused. The repair also gives up if any unweighted
        /// vertex has no usable neighbor close enough.
        /// </summary>
        private static Mesh TryRepairWeights(Mesh source, int bindCount, string instanceName,
            SkinnedMeshRenderer renderer)
        {
            if (source == null || bindCount <= 0 || !source.isReadable) return source;
            MeshRepair cached;
            if (RepairedMeshes.TryGetValue(source.GetInstanceID(), out cached) && ReferenceEquals(cached.Source, source) && cached.Clone != null)
                return cached.Clone;
            // Add returns false when this mesh was inspected before and produced no clone, so the
            // earlier outcome is reused.
            if (!WeightInspectedMeshIds.Add(source.GetInstanceID())) return source;

            try
            {
                int vertexCount = source.vertexCount;
                if (vertexCount == 0 || vertexCount > 25000) return source;
                BoneWeight[] weights = source.boneWeights;
                if (weights == null || weights.Length != vertexCount) return source;
                bool anyInvalid = false;
                // A quick pass that stops at the first vertex needing any change, so a clean mesh
                // costs only one scan.
                for (int v = 0; v < vertexCount; v++)
                {
                    BoneWeight normalized;
                    bool changed;
                    if (!TryCleanWeight(weights[v], bindCount, out normalized, out changed) || changed) { anyInvalid = true; break; }
                }
                if (!anyInvalid) return source;

                int[] invalid = new int[vertexCount];
                bool[] usable = new bool[vertexCount];
                BoneWeight[] repaired = (BoneWeight[])weights.Clone();
                int invalidCount = 0;
                int usableCount = 0;
                // Sorts vertices into two groups. Usable vertices have their weights cleaned and
                // renormalized in place, and they are listed as invalid only if cleaning changed
                // them. Unusable vertices have no valid influence left and must copy a neighbor's
                // weights.
                for (int i = 0; i < vertexCount; i++)
                {
                    BoneWeight cleaned;
                    bool changed;
                    if (TryCleanWeight(weights[i], bindCount, out cleaned, out changed))
                    {
                        usable[i] = true;
                        usableCount++;
                        repaired[i] = cleaned;
                        if (changed) invalid[invalidCount++] = i;
                    }
                    else invalid[invalidCount++] = i;
                }
                if (invalidCount == 0 || usableCount == 0) return source;
                // The limit is at most 96 and otherwise the larger of 8 and 3 percent of the
                // vertex count, rounded up. For example, 1000 vertices allow 30, 200 vertices
                // allow 8 (since 6 is less than 8), and 5000 vertices allow only 96.
                if (invalidCount > 96 || invalidCount > Mathf.Max(8, Mathf.CeilToInt(vertexCount * 0.03f)))
                {
                    Warn(renderer, instanceName, "mesh '" + source.name + "' has " + invalidCount +
                         " suspicious vertices; automatic correction refused (too many)");
                    return source;
                }

                Vector3[] vertices = source.vertices;
                if (vertices == null || vertices.Length != vertexCount) return source;
                // A donor must lie within 8 percent of the bounds' extent length, but never less
                // than 0.005. For example, extents of length 0.5 give 0.04.
                float maxDistance = Mathf.Max(0.005f, source.bounds.extents.magnitude * 0.08f);
                float maxDistanceSquared = maxDistance * maxDistance;
                int[] topologyDonors = null;
                // Triangle adjacency is computed only if at least one unusable vertex exists,
                // because it is the only thing that needs a donor.
                for (int i = 0; i < invalidCount; i++)
                {
                    int v = invalid[i];
                    if (usable[v]) continue;
                    topologyDonors = FindTopologyDonors(source, vertices, usable, maxDistanceSquared);
                    break;
                }
                for (int i = 0; i < invalidCount; i++)
                {
                    int v = invalid[i];
                    if (usable[v]) continue;
                    int best = topologyDonors != null ? topologyDonors[v] : -1;
                    // Used when no triangle neighbor is usable and close enough: a linear search
                    // for the nearest usable vertex strictly inside the radius.
                    if (best < 0)
                    {
                        // Fallback is spatial only.
                        float bestDistance = maxDistanceSquared;
                        for (int c = 0; c < vertexCount; c++)
                        {
                            if (!usable[c]) continue;
                            float distance = (vertices[v] - vertices[c]).sqrMagnitude;
                            if (!IsFinite(distance) || distance >= bestDistance) continue;
                            bestDistance = distance;
                            best = c;
                        }
                    }
                    if (best < 0)
                    {
                        Warn(renderer, instanceName, "mesh '" + source.name + "' has an unweighted vertex without a trustworthy nearby reference");
                        // One vertex without a donor aborts the whole repair, so a partly fixed
                        // mesh is never produced.
                        return source;
                    }
                    // The donor is usable, so repaired[best] already holds its cleaned, normalized
                    // weights.
                    repaired[v] = repaired[best];
                }
                // Only the clone is given the new weights; the cache entry lets later renderers
                // using the same source reuse it.
                Mesh clone = UnityEngine.Object.Instantiate(source);
                clone.name = source.name + "_NORLAZO_SkinWeightsRepaired";
                clone.boneWeights = repaired;
                RepairedMeshes[source.GetInstanceID()] = new MeshRepair { Source = source, Clone = clone };
                if (UnboundConfig.FullDiagnosticsEnabled)
                    ModLog.WarningOnce("armor-skinning-weights-repaired:" + source.name,
                        "[Equipment/Skinning] Repaired " + invalidCount + " invalid bone-weight vertices in a runtime clone of '" + source.name + "'; original AssetBundle mesh left unchanged.");
                return clone;
            }
            catch (Exception ex)
            {
                if (UnboundConfig.FullDiagnosticsEnabled)
                    ModLog.WarningOnce("armor-skinning-weights-failed:" + source.name,
                        "[Equipment/Skinning] Could not safely inspect/correct '" + source.name + "': " + ex.Message);
                return source;
            }
        }

        /// <summary>
        /// For each unusable vertex, finds the nearest usable vertex that shares a triangle with
        /// it, strictly inside the radius; -1 means none was found. Submeshes that are not triangle
        /// lists are skipped.
        /// </summary>
        private static int[] FindTopologyDonors(Mesh source, Vector3[] vertices, bool[] usable,
            float maxDistanceSquared)
        {
            int count = vertices.Length;
            int[] donors = new int[count];
            float[] distances = new float[count];
            for (int i = 0; i < count; i++)
            {
                donors[i] = -1;
                distances[i] = maxDistanceSquared;
            }
            try
            {
                for (int s = 0; s < source.subMeshCount; s++)
                {
                    if (source.GetTopology(s) != MeshTopology.Triangles) continue;
                    int[] tris = source.GetTriangles(s);
                    // The t + 2 bound skips a trailing incomplete triple; each of the six calls
                    // tests one edge in one direction.
                    for (int t = 0; t + 2 < tris.Length; t += 3)
                    {
                        int a = tris[t];
                        int b = tris[t + 1];
                        int c = tris[t + 2];
                        TryTopologyDonor(a, b, vertices, usable, donors, distances);
                        TryTopologyDonor(a, c, vertices, usable, donors, distances);
                        TryTopologyDonor(b, a, vertices, usable, donors, distances);
                        TryTopologyDonor(b, c, vertices, usable, donors, distances);
                        TryTopologyDonor(c, a, vertices, usable, donors, distances);
                        TryTopologyDonor(c, b, vertices, usable, donors, distances);
                    }
                }
            }
            catch (Exception ex)
            {
                if (UnboundConfig.FullDiagnosticsEnabled)
                    ModLog.DebugOnce("armor-skin-topology:" + source.name, "Equipment",
                        "Unable to inspect triangle neighbors for '" + source.name + "': " + ex.Message);
            }
            return donors;
        }

        private static void TryTopologyDonor(int vertex, int candidate, Vector3[] vertices,
            bool[] usable, int[] donors, float[] distance)
        {
            // Out-of-range indices are ignored. Only an unusable vertex can receive a donor, and
            // only a usable vertex can be one.
            if (vertex < 0 || vertex >= vertices.Length || candidate < 0 || candidate >= vertices.Length || usable[vertex] || !usable[candidate]) return;
            float value = (vertices[vertex] - vertices[candidate]).sqrMagnitude;
            if (!IsFinite(value) || value >= distance[vertex]) return;
            distance[vertex] = value;
            donors[vertex] = candidate;
        }

        /// <summary>
        /// Influences that are non-finite, not positive or point outside the bone range are
        /// dropped, and the rest are renormalized. For example, weights 0.5, 0.3, NaN, 0 with
        /// indices 2, 5, 7, 0 and 6 bones leave a sum of 0.8, which normalizes to 0.625 and 0.375
        /// and marks the weight as changed. A sum at or below 0.001 means nothing usable is left.
        /// </summary>
        private static bool TryCleanWeight(BoneWeight weight, int boneCount, out BoneWeight cleaned, out bool changed)
        {
            cleaned = weight;
            changed = false;
            float w0 = CleanInfluence(weight.weight0, weight.boneIndex0, boneCount);
            float w1 = CleanInfluence(weight.weight1, weight.boneIndex1, boneCount);
            float w2 = CleanInfluence(weight.weight2, weight.boneIndex2, boneCount);
            float w3 = CleanInfluence(weight.weight3, weight.boneIndex3, boneCount);
            float sum = w0 + w1 + w2 + w3;
            if (!IsFinite(sum) || sum <= 0.001f) return false;
            // A weight counts as changed if any influence was dropped, or if the sum differs from
            // 1 by more than 0.01.
            if (w0 != weight.weight0 || w1 != weight.weight1 || w2 != weight.weight2 || w3 != weight.weight3 || Mathf.Abs(sum - 1f) > 0.01f)
                changed = true;
            cleaned.weight0 = w0 / sum;
            cleaned.weight1 = w1 / sum;
            cleaned.weight2 = w2 / sum;
            cleaned.weight3 = w3 / sum;
            // Influences whose weight is zero have their bone index reset to 0, so no out-of-range
            // index stays in the cleaned weight.
            if (w0 == 0f) cleaned.boneIndex0 = 0;
            if (w1 == 0f) cleaned.boneIndex1 = 0;
            if (w2 == 0f) cleaned.boneIndex2 = 0;
            if (w3 == 0f) cleaned.boneIndex3 = 0;
            return true;
        }

        private static float CleanInfluence(float value, int boneIndex, int boneCount)
        {
            if (!IsFinite(value) || value <= 0f || boneIndex < 0 || boneIndex >= boneCount) return 0f;
            return value;
        }
        private static void ValidateMeshWeightsOnce(Mesh mesh, SkinnedMeshRenderer renderer,
            string instanceName, int bindCount)
        {
            // Runs only with full diagnostics enabled and a readable mesh. It runs at most once
            // per mesh instance ID until the caches are released, and it only reports problems
            // without changing anything.
            if (!UnboundConfig.FullDiagnosticsEnabled || !mesh.isReadable || bindCount <= 0 || !AuditedMeshIds.Add(mesh.GetInstanceID())) return;
            try
            {
                BoneWeight[] weights = mesh.boneWeights;
                if (weights == null || weights.Length == 0) return;
                int zero = 0, bad = 0;
                for (int i = 0; i < weights.Length; i++)
                {
                    BoneWeight w = weights[i];
                    float sum = w.weight0 + w.weight1 + w.weight2 + w.weight3;
                    // This uses the raw sum, unlike TryCleanWeight, which drops invalid influences
                    // before summing.
                    if (float.IsNaN(sum) || float.IsInfinity(sum) || sum < 0.001f) zero++;
                    if ((w.weight0 > 0f && (w.boneIndex0 < 0 || w.boneIndex0 >= bindCount)) ||
                        (w.weight1 > 0f && (w.boneIndex1 < 0 || w.boneIndex1 >= bindCount)) ||
                        (w.weight2 > 0f && (w.boneIndex2 < 0 || w.boneIndex2 >= bindCount)) ||
                        (w.weight3 > 0f && (w.boneIndex3 < 0 || w.boneIndex3 >= bindCount))) bad++;
                }
                if (zero > 0 || bad > 0)
                    Warn(renderer, instanceName, "mesh '" + mesh.name + "' contains " + zero +
                         " unweighted vertices and " + bad + " vertices with out-of-range bone indices");
            }
            catch (Exception ex)
            {
                ModLog.DebugOnce("armor-skin-weight-audit:" + mesh.name, "Equipment",
                    "Weight inspection unavailable for '" + mesh.name + "': " + ex.Message);
            }
        }

        /// <summary>
        /// Reports only when full diagnostics are enabled. The once-key includes the reason, so
        /// different problems on the same renderer are each reported once.
        /// </summary>
        private static void Warn(SkinnedMeshRenderer renderer, string instanceName, string reason)
        {
            if (!UnboundConfig.FullDiagnosticsEnabled || renderer == null) return;
            ModLog.WarningOnce("armor-skinning:" + instanceName + ":" + renderer.name + ":" + reason,
                "[Equipment/Skinning] '" + instanceName + "' / '" + renderer.name + "': " + reason +
                ". If vertices have invalid or unassigned weights, repair the source mesh in Unity/Blender.");
        }

        /// <summary>
        /// Uses Unity's overloaded == so destroyed transforms count as null too.
        /// </summary>
        private static bool ContainsNull(Transform[] transforms)
        {
            for (int i = 0; i < transforms.Length; i++) if (transforms[i] == null) return true;
            return false;
        }
    }
}
