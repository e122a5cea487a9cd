/*
 * Converts the legacy Unity Cloth components on the mod's own prefabs into MagicaCloth components
 * by copying settings from MagicaCloth components found on the game's prefabs. MagicaCloth is
 * reached only through reflection, so ResolveMagicaApi must succeed before any other helper runs,
 * because they all use the cached type and members it fills. Prepare profiles every usable
 * reference from the scene and ObjectDB. For each legacy Cloth in the AssetRegistry prefabs, it
 * sorts the cloth into a category by Classify and picks the closest reference of that category.
 * InstallReplacement then imports the reference settings, points them at the target renderer, and
 * rebuilds fixed and moving vertices from the legacy cloth coefficients. The legacy Cloth is
 * disabled only after a conversion succeeds or when the object already has a MagicaCloth.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Brivovel.Core.Assets;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Core.Compatibility
{
    internal static class MagicaClothCompatibilityService
    {
        /// <summary>
        /// Full type name searched across every loaded assembly by ResolveMagicaApi.
        /// </summary>
        private const string MagicaClothTypeName = "MagicaCloth2.MagicaCloth";
        /// <summary>
        /// Threshold used for two checks: a legacy maxDistance at or below it marks a vertex Fixed,
        /// and a reference diagonal must exceed it before its connection distance is scaled.
        /// </summary>
        private const float FixedVertexEpsilon = 0.0001f;

        /// <summary>
        /// Includes non-public members, because the MagicaCloth members read here are looked up by
        /// name whatever their access level.
        /// </summary>
        private static readonly BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly BindingFlags StaticFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Reflection cache shared by all methods; a non-null type means all three members below
        /// were also resolved.
        /// </summary>
        private static Type _magicaClothType;
        private static PropertyInfo _serializeDataProperty;
        private static MethodInfo _getSerializeData2Method;
        private static MethodInfo _serializeDataImportMethod;

        /// <summary>
        /// Entry point. The scene supplies the reference prefabs, and a null scene does nothing.
        /// Each candidate lands in exactly one counter, and the counters are only used in the
        /// closing summary log.
        /// </summary>
        internal static void Prepare(ZNetScene scene)
        {
            if (scene == null)
            {
                return;
            }

            // Every later step dereferences the cached reflection members, so the whole pass stops
            // here if they cannot be resolved.
            if (!ResolveMagicaApi())
            {
                ModLog.Warning("RalneZo: MagicaCloth compatibility skipped - MagicaCloth2.MagicaCloth is not available at runtime.");
                return;
            }

            // References come from the game's prefabs, while targets come only from AssetRegistry,
            // so a prefab can serve as a template without being converted.
            List<GameObject> referenceRoots = CollectReferenceRoots(scene);
            List<ReferenceProfile> references = CollectReferenceProfiles(referenceRoots);
            List<GameObject> customRoots = CollectCustomTargetRoots();

            int converted = 0;
            int alreadyModern = 0;
            int skippedUnknown = 0;
            int skippedNoReference = 0;
            int failed = 0;

            for (int i = 0; i < customRoots.Count; i++)
            {
                GameObject root = customRoots[i];
                if (root == null)
                {
                    continue;
                }

                // Passing true includes inactive children, so cloth on disabled sub-objects is
                // converted too.
                Cloth[] legacyCloths = root.GetComponentsInChildren<Cloth>(true);
                for (int c = 0; c < legacyCloths.Length; c++)
                {
                    Cloth legacyCloth = legacyCloths[c];
                    if (legacyCloth == null)
                    {
                        continue;
                    }

                    GameObject clothObject = legacyCloth.gameObject;
                    // An object that already carries a MagicaCloth is counted as modern and its
                    // legacy Cloth is switched off, so two simulations never run on it.
                    Component existing = clothObject.GetComponent(_magicaClothType);
                    if (existing != null)
                    {
                        legacyCloth.enabled = false;
                        alreadyModern++;
                        continue;
                    }

                    // Every rejection path from here on leaves the legacy Cloth enabled, so a
                    // skipped object keeps working cloth.
                    Renderer targetRenderer = ResolveTargetRenderer(legacyCloth);
                    if (targetRenderer == null)
                    {
                        failed++;
                        ModLog.Warning("RalneZo: MagicaCloth compatibility could not resolve renderer for " + Describe(root, clothObject) + ". Legacy Cloth was left enabled.");
                        continue;
                    }

                    ClothCategory category = Classify(root, clothObject);
                    if (category == ClothCategory.Unknown)
                    {
                        skippedUnknown++;
                        ModLog.Warning("RalneZo: MagicaCloth compatibility skipped unclassified cloth target " + Describe(root, clothObject) + ".");
                        continue;
                    }

                    int targetVertexCount = GetVertexCount(targetRenderer);
                    // Returns null when no reference shares the category, so the reference's
                    // vertex count and size only rank candidates and never exclude one.
                    ReferenceProfile source = FindBestReference(references, category, targetVertexCount, targetRenderer);
                    if (source == null)
                    {
                        skippedNoReference++;
                        ModLog.Warning("RalneZo: MagicaCloth compatibility found no working " + category + " reference for " + Describe(root, clothObject) + ". Legacy Cloth was left enabled.");
                        continue;
                    }

                    // InstallReplacement removes its added component before rethrowing, so this
                    // catch only has to count the failure and log it.
                    try
                    {
                        if (InstallReplacement(root, legacyCloth, targetRenderer, source))
                        {
                            // The legacy Cloth is disabled only after the replacement is fully
                            // configured.
                            legacyCloth.enabled = false;
                            converted++;
                            ModLog.DiagnosticInfo("MagicaClothCompat", root.name + " -> " + category + " template " + source.Root.name + ".");
                        }
                        else
                        {
                            failed++;
                        }
                    }
                    catch (Exception ex)
                    {
                        failed++;
                        ModLog.Warning("RalneZo: MagicaCloth compatibility failed for " + Describe(root, clothObject) + "; legacy Cloth remains available for this object. " + ex);
                    }
                }
            }

            ModLog.DiagnosticInfo("MagicaClothCompat", "compatibility completed. references=" + references.Count + ", converted=" + converted + ", alreadyModern=" + alreadyModern + ", skippedUnknown=" + skippedUnknown + ", skippedNoReference=" + skippedNoReference + ", failed=" + failed + ".");
        }

        /// <summary>
        /// Returns true at once when the type is already cached. Otherwise it scans the loaded
        /// assemblies and resolves SerializeData, GetSerializeData2 and the Import overload. If any
        /// of them is missing, the type is cleared again, so the next call repeats the full scan
        /// and a partial cache is never reported as success.
        /// </summary>
        private static bool ResolveMagicaApi()
        {
            if (_magicaClothType != null)
            {
                return true;
            }

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
            {
                Type candidate = null;
                // Exceptions from an individual assembly are swallowed so that one bad assembly
                // does not abort the search; the first assembly that defines the type wins.
                try
                {
                    candidate = assemblies[i].GetType(MagicaClothTypeName, false);
                }
                catch
                {
                }

                if (candidate == null)
                {
                    continue;
                }

                _magicaClothType = candidate;
                break;
            }

            if (_magicaClothType == null)
            {
                return false;
            }

            _serializeDataProperty = _magicaClothType.GetProperty("SerializeData", InstanceFlags);
            _getSerializeData2Method = _magicaClothType.GetMethod("GetSerializeData2", InstanceFlags);
            if (_serializeDataProperty == null || _getSerializeData2Method == null)
            {
                _magicaClothType = null;
                return false;
            }

            Type serializeDataType = _serializeDataProperty.PropertyType;
            // Matches only Import(SerializeDataType, bool) with these exact parameter types, which
            // is the form InstallReplacement invokes.
            _serializeDataImportMethod = serializeDataType.GetMethod("Import", InstanceFlags, null, new Type[] { serializeDataType, typeof(bool) }, null);
            if (_serializeDataImportMethod == null)
            {
                _magicaClothType = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scene prefabs are added before ObjectDB items. A prefab present in both is kept once, at
        /// its first position, because both calls share the same seen set.
        /// </summary>
        private static List<GameObject> CollectReferenceRoots(ZNetScene scene)
        {
            List<GameObject> roots = new List<GameObject>();
            HashSet<int> seen = new HashSet<int>();
            AddRoots(scene.m_prefabs, roots, seen);

            ObjectDB objectDb = ObjectDB.instance;
            if (objectDb != null)
            {
                AddRoots(objectDb.m_items, roots, seen);
            }

            return roots;
        }

        /// <summary>
        /// Gathers the target prefabs from the Items, BuildPieces and Other lists of AssetRegistry,
        /// in that order, deduplicated across all three.
        /// </summary>
        private static List<GameObject> CollectCustomTargetRoots()
        {
            List<GameObject> roots = new List<GameObject>();
            HashSet<int> seen = new HashSet<int>();
            AddRoots(AssetRegistry.Items, roots, seen);
            AddRoots(AssetRegistry.BuildPieces, roots, seen);
            AddRoots(AssetRegistry.Other, roots, seen);
            return roots;
        }

        /// <summary>
        /// Appends each non-null prefab whose instance ID has not been seen before. A null source
        /// is treated as empty.
        /// </summary>
        private static void AddRoots(IEnumerable<GameObject> source, List<GameObject> target, HashSet<int> seen)
        {
            if (source == null)
            {
                return;
            }

            foreach (GameObject prefab in source)
            {
                if (prefab == null)
                {
                    continue;
                }

                int id = prefab.GetInstanceID();
                // HashSet.Add returns false for an ID that is already present, which skips
                // duplicates while keeping the original order.
                if (!seen.Add(id))
                {
                    continue;
                }

                target.Add(prefab);
            }
        }

        /// <summary>
        /// Builds one profile per MeshCloth reference that has a renderer and a known category.
        /// Vertex count and mesh diagonal are measured once here, so that FindBestReference only
        /// compares numbers.
        /// </summary>
        private static List<ReferenceProfile> CollectReferenceProfiles(List<GameObject> roots)
        {
            List<ReferenceProfile> profiles = new List<ReferenceProfile>();
            for (int r = 0; r < roots.Count; r++)
            {
                GameObject root = roots[r];
                if (root == null)
                {
                    continue;
                }

                Component[] magicaCloths;
                try
                {
                    // Components are searched by the reflected type, including inactive children.
                    // A root that throws is skipped instead of ending the collection.
                    magicaCloths = root.GetComponentsInChildren(_magicaClothType, true);
                }
                catch
                {
                    continue;
                }

                for (int m = 0; magicaCloths != null && m < magicaCloths.Length; m++)
                {
                    Component magicaCloth = magicaCloths[m];
                    // Only MeshCloth references are profiled, because the target is always
                    // configured as MeshCloth.
                    if (magicaCloth == null || !IsMeshCloth(magicaCloth))
                    {
                        continue;
                    }

                    Renderer renderer = ResolveMagicaRenderer(magicaCloth);
                    if (renderer == null)
                    {
                        continue;
                    }

                    ClothCategory category = Classify(root, magicaCloth.gameObject);
                    if (category == ClothCategory.Unknown)
                    {
                        continue;
                    }

                    profiles.Add(new ReferenceProfile
                    {
                        Root = root,
                        Cloth = magicaCloth,
                        Renderer = renderer,
                        Category = category,
                        VertexCount = GetVertexCount(renderer),
                        MeshDiagonal = GetMeshDiagonal(renderer)
                    });
                }
            }

            return profiles;
        }

        /// <summary>
        /// Reads SerializeData.clothType through reflection. A missing object or a missing field
        /// counts as not MeshCloth.
        /// </summary>
        private static bool IsMeshCloth(Component magicaCloth)
        {
            object serializeData = _serializeDataProperty.GetValue(magicaCloth, null);
            if (serializeData == null)
            {
                return false;
            }

            FieldInfo clothTypeField = serializeData.GetType().GetField("clothType", InstanceFlags);
            if (clothTypeField == null)
            {
                return false;
            }

            object clothType = clothTypeField.GetValue(serializeData);
            // Compares the enum's name by ordinal comparison, so no compile-time reference to the
            // MagicaCloth enum is needed.
            return clothType != null && string.Equals(clothType.ToString(), "MeshCloth", StringComparison.Ordinal);
        }

        /// <summary>
        /// Prefers the first live renderer in SerializeData.sourceRenderers. The Unity null check
        /// skips destroyed entries. If that list is missing or holds nothing usable, it falls back
        /// to a renderer on the component's own object.
        /// </summary>
        private static Renderer ResolveMagicaRenderer(Component magicaCloth)
        {
            object serializeData = _serializeDataProperty.GetValue(magicaCloth, null);
            if (serializeData != null)
            {
                FieldInfo sourceRenderersField = serializeData.GetType().GetField("sourceRenderers", InstanceFlags);
                IList sources = sourceRenderersField != null ? sourceRenderersField.GetValue(serializeData) as IList : null;
                if (sources != null)
                {
                    for (int i = 0; i < sources.Count; i++)
                    {
                        Renderer renderer = sources[i] as Renderer;
                        if (renderer != null)
                        {
                            return renderer;
                        }
                    }
                }
            }

            return magicaCloth.GetComponent<Renderer>();
        }

        /// <summary>
        /// Prefers a SkinnedMeshRenderer. The fallback to any Renderer lets the object get past
        /// this point, but ConfigureTargetSelection throws for a renderer that is not skinned, so
        /// such an object ends up counted as failed.
        /// </summary>
        private static Renderer ResolveTargetRenderer(Cloth legacyCloth)
        {
            if (legacyCloth == null)
            {
                return null;
            }

            SkinnedMeshRenderer skinned = legacyCloth.GetComponent<SkinnedMeshRenderer>();
            if (skinned != null)
            {
                return skinned;
            }

            return legacyCloth.GetComponent<Renderer>();
        }

        /// <summary>
        /// Keeps the same-category reference with the smallest vertex-count difference, and breaks
        /// ties by the smaller mesh-diagonal difference; on a full tie the earlier reference stays.
        /// For example, with a target of 500 vertices and a diagonal of 2.0: a reference with 480
        /// vertices and diagonal 1.0 and one with 520 vertices and diagonal 2.1 both differ by 20
        /// vertices, so the second wins with a diagonal difference of 0.1.
        /// </summary>
        private static ReferenceProfile FindBestReference(List<ReferenceProfile> references, ClothCategory category, int targetVertexCount, Renderer targetRenderer)
        {
            ReferenceProfile best = null;
            long bestVertexDelta = long.MaxValue;
            float bestDiagonalDelta = float.MaxValue;
            float targetDiagonal = GetMeshDiagonal(targetRenderer);

            for (int i = 0; i < references.Count; i++)
            {
                ReferenceProfile candidate = references[i];
                if (candidate == null || candidate.Category != category)
                {
                    continue;
                }

                // Subtracting as long means the absolute value cannot overflow, even for extreme
                // int vertex counts.
                long vertexDelta = Math.Abs((long)candidate.VertexCount - targetVertexCount);
                float diagonalDelta = Math.Abs(candidate.MeshDiagonal - targetDiagonal);
                if (best != null && (vertexDelta > bestVertexDelta || (vertexDelta == bestVertexDelta && diagonalDelta >= bestDiagonalDelta)))
                {
                    continue;
                }

                best = candidate;
                bestVertexDelta = vertexDelta;
                bestDiagonalDelta = diagonalDelta;
            }

            return best;
        }

        /// <summary>
        /// Returns false for the soft rejections, which are null inputs or an unreadable skinned
        /// mesh, and throws for failures during configuration. In every failure case no MagicaCloth
        /// is left on the object.
        /// </summary>
        private static bool InstallReplacement(GameObject root, Cloth legacyCloth, Renderer renderer, ReferenceProfile source)
        {
            if (root == null || legacyCloth == null || renderer == null || source == null || source.Cloth == null)
            {
                return false;
            }

            SkinnedMeshRenderer skinned = renderer as SkinnedMeshRenderer;
            Mesh mesh = skinned != null ? skinned.sharedMesh : null;
            // The check runs before the component is added, so an unreadable mesh leaves nothing
            // behind. A renderer without a skinned mesh passes here and is rejected later.
            if (mesh != null && !mesh.isReadable)
            {
                ModLog.Warning("RalneZo: MagicaCloth requires a rebuilt readable mesh: " + Describe(root, legacyCloth.gameObject) + " [" + mesh.name + "]. Enable Read/Write in Unity and rebuild the bundle; legacy Cloth retained.");
                return false;
            }

            Component target = legacyCloth.gameObject.AddComponent(_magicaClothType);
            if (target == null)
            {
                return false;
            }

            try
            {
                object sourceSerialize = _serializeDataProperty.GetValue(source.Cloth, null);
                object targetSerialize = _serializeDataProperty.GetValue(target, null);
                if (sourceSerialize == null || targetSerialize == null)
                {
                    throw new InvalidOperationException("MagicaCloth SerializeData is unavailable.");
                }

                // Import copies the reference settings onto the new component's data first. The
                // two configure calls that follow then overwrite the fields that must describe
                // this target and not the reference.
                _serializeDataImportMethod.Invoke(targetSerialize, new object[] { sourceSerialize, false });
                ConfigureTargetSerializeData(targetSerialize, renderer);
                ConfigureTargetSelection(target, legacyCloth, renderer, source);

                Behaviour behaviour = target as Behaviour;
                if (behaviour != null)
                {
                    behaviour.enabled = true;
                }

                return true;
            }
            catch
            {
                // Removes the half-configured component before rethrowing, so the caller's catch
                // can leave the legacy Cloth as the only simulation on the object.
                UnityEngine.Object.DestroyImmediate(target);
                throw;
            }
        }

        /// <summary>
        /// Forces MeshCloth with manual painting and makes the target renderer the only source
        /// renderer. It also empties paint maps, root bones and the collider list, and clears the
        /// self-collision sync partner, so the target keeps none of the entries these fields hold
        /// after the import. Only sourceRenderers is mandatory; any other field that is missing is
        /// skipped.
        /// </summary>
        private static void ConfigureTargetSerializeData(object targetData, Renderer renderer)
        {
            Type type = targetData.GetType();
            // SetEnumField quietly skips a missing field, but Enum.Parse throws if the name is not
            // defined, and that exception reaches InstallReplacement.
            SetEnumField(type, targetData, "clothType", "MeshCloth");
            SetEnumField(type, targetData, "paintMode", "Manual");

            IList sources = GetListField(type, targetData, "sourceRenderers");
            if (sources == null)
            {
                throw new InvalidOperationException("MagicaCloth sourceRenderers field is unavailable.");
            }

            sources.Clear();
            sources.Add(renderer);

            IList maps = GetListField(type, targetData, "paintMaps");
            if (maps != null)
            {
                maps.Clear();
            }

            IList roots = GetListField(type, targetData, "rootBones");
            if (roots != null)
            {
                roots.Clear();
            }

            FieldInfo colliderConstraintField = type.GetField("colliderCollisionConstraint", InstanceFlags);
            object colliderConstraint = colliderConstraintField != null ? colliderConstraintField.GetValue(targetData) : null;
            if (colliderConstraint != null)
            {
                IList colliders = GetListField(colliderConstraint.GetType(), colliderConstraint, "colliderList");
                if (colliders != null)
                {
                    colliders.Clear();
                }
            }

            FieldInfo selfConstraintField = type.GetField("selfCollisionConstraint", InstanceFlags);
            object selfConstraint = selfConstraintField != null ? selfConstraintField.GetValue(targetData) : null;
            if (selfConstraint != null)
            {
                FieldInfo syncPartnerField = selfConstraint.GetType().GetField("syncPartner", InstanceFlags);
                if (syncPartnerField != null)
                {
                    syncPartnerField.SetValue(selfConstraint, null);
                }
            }
        }

        /// <summary>
        /// Rebuilds MagicaCloth's selection data from the legacy cloth. There is one position per
        /// simulation vertex, and each vertex is Fixed or Move according to its skinning
        /// coefficient. It throws whenever positions and coefficients cannot be paired one to one.
        /// </summary>
        private static void ConfigureTargetSelection(Component target, Cloth legacyCloth, Renderer renderer, ReferenceProfile source)
        {
            SkinnedMeshRenderer skinned = renderer as SkinnedMeshRenderer;
            Mesh targetMesh = skinned != null ? skinned.sharedMesh : null;
            if (targetMesh == null)
            {
                throw new InvalidOperationException("Legacy Unity Cloth has no SkinnedMeshRenderer/sharedMesh.");
            }

            // Mesh vertices are tried first. If their count differs from the coefficient count,
            // Cloth.vertices is used instead, and the check below still requires the two counts to
            // match.
            ClothSkinningCoefficient[] coefficients = legacyCloth.coefficients;
            Vector3[] positions = targetMesh.vertices;
            if (coefficients != null && coefficients.Length != positions.Length)
            {
                positions = legacyCloth.vertices;
            }

            if (positions == null || positions.Length == 0)
            {
                throw new InvalidOperationException("Legacy Unity Cloth has no simulation vertices; author the cloth in Unity.");
            }

            if (coefficients == null || coefficients.Length != positions.Length)
            {
                throw new InvalidOperationException("Legacy Unity Cloth coefficient count does not match simulation vertex count (" + (coefficients != null ? coefficients.Length : 0) + " != " + positions.Length + ").");
            }

            // Selection data lives on the object returned by GetSerializeData2, not on the
            // SerializeData object configured earlier.
            object targetSerialize = _getSerializeData2Method.Invoke(target, null);
            if (targetSerialize == null)
            {
                throw new InvalidOperationException("MagicaCloth SerializeData2 is unavailable.");
            }

            FieldInfo selectionField = targetSerialize.GetType().GetField("selectionData", InstanceFlags);
            if (selectionField == null)
            {
                throw new InvalidOperationException("MagicaCloth selectionData field is unavailable.");
            }

            Type selectionType = selectionField.FieldType;
            // A fresh instance replaces any selection data that came from the reference, so no
            // vertex data of the reference survives.
            object selection = Activator.CreateInstance(selectionType);
            FieldInfo positionsField = selectionType.GetField("positions", InstanceFlags);
            FieldInfo attributesField = selectionType.GetField("attributes", InstanceFlags);
            FieldInfo connectionDistanceField = selectionType.GetField("maxConnectionDistance", InstanceFlags);
            FieldInfo userEditField = selectionType.GetField("userEdit", InstanceFlags);
            if (positionsField == null || attributesField == null)
            {
                throw new InvalidOperationException("MagicaCloth SelectionData layout is unsupported.");
            }

            // Both fields must be arrays; GetElementType returns null for any other field type,
            // which is rejected below.
            Type positionElementType = positionsField.FieldType.GetElementType();
            Type attributeElementType = attributesField.FieldType.GetElementType();
            if (positionElementType == null || attributeElementType == null)
            {
                throw new InvalidOperationException("MagicaCloth SelectionData array types are unsupported.");
            }

            // The position element type is built with a three-float constructor, and the attribute
            // values come from its static Fixed and Move fields, so no MagicaCloth or math-library
            // type is referenced at compile time.
            ConstructorInfo float3Constructor = positionElementType.GetConstructor(new Type[] { typeof(float), typeof(float), typeof(float) });
            FieldInfo fixedField = attributeElementType.GetField("Fixed", StaticFlags);
            FieldInfo moveField = attributeElementType.GetField("Move", StaticFlags);
            if (float3Constructor == null || fixedField == null || moveField == null)
            {
                throw new InvalidOperationException("MagicaCloth vertex attribute/float3 API is unsupported.");
            }

            object fixedValue = fixedField.GetValue(null);
            object moveValue = moveField.GetValue(null);
            Array nextPositions = Array.CreateInstance(positionElementType, positions.Length);
            Array nextAttributes = Array.CreateInstance(attributeElementType, positions.Length);

            for (int i = 0; i < positions.Length; i++)
            {
                Vector3 position = positions[i];
                nextPositions.SetValue(float3Constructor.Invoke(new object[] { position.x, position.y, position.z }), i);

                // A maxDistance of 0 means fixed; infinity is not fixed and counts as a move vertex.
                float maxDistance = coefficients[i].maxDistance;
                // For example, a maxDistance of 0.00005 gives Fixed and 0.5 gives Move. NaN also
                // gives Move, because the comparison is false.
                bool isFixed = !float.IsPositiveInfinity(maxDistance) && maxDistance <= FixedVertexEpsilon;
                nextAttributes.SetValue(isFixed ? fixedValue : moveValue, i);
            }

            positionsField.SetValue(selection, nextPositions);
            attributesField.SetValue(selection, nextAttributes);
            // The connection distance and userEdit are set only when the selection type defines
            // them; a missing field is not an error.
            if (connectionDistanceField != null)
            {
                connectionDistanceField.SetValue(selection, EstimateConnectionDistance(targetMesh, source));
            }

            if (userEditField != null)
            {
                userEditField.SetValue(selection, true);
            }

            selectionField.SetValue(targetSerialize, selection);
            // The per-vertex attribute list is emptied so that only the new selectionData
            // describes the vertices.
            FieldInfo attributeListField = targetSerialize.GetType().GetField("vertexAttributeList", InstanceFlags);
            IList vertexAttributes = attributeListField != null ? attributeListField.GetValue(targetSerialize) as IList : null;
            if (vertexAttributes != null)
            {
                vertexAttributes.Clear();
            }
        }

        /// <summary>
        /// Scales the reference's connection distance by the ratio of mesh diagonals. For example,
        /// 0.1 with a reference diagonal of 2 and a target diagonal of 3 gives 0.15. Without a
        /// usable reference distance or size it falls back to 5% of the target diagonal, with a
        /// floor of 0.001: a diagonal of 4 gives 0.2, and a diagonal of 0 gives 0.001.
        /// </summary>
        private static float EstimateConnectionDistance(Mesh targetMesh, ReferenceProfile source)
        {
            float targetDiagonal = targetMesh != null ? targetMesh.bounds.size.magnitude : 0f;
            float sourceDistance = GetReferenceConnectionDistance(source);

            // Preserve the reference's connection distance, scaled to this mesh.
            if (sourceDistance > 0f && source != null && source.MeshDiagonal > FixedVertexEpsilon && targetDiagonal > 0f)
            {
                return sourceDistance * (targetDiagonal / source.MeshDiagonal);
            }

            return Mathf.Max(targetDiagonal * 0.05f, 0.001f);
        }

        /// <summary>
        /// Reads the reference's selectionData.maxConnectionDistance. A missing link, a value that
        /// is not a float, or any exception yields 0, which makes EstimateConnectionDistance use
        /// its fallback.
        /// </summary>
        private static float GetReferenceConnectionDistance(ReferenceProfile source)
        {
            if (source == null || source.Cloth == null)
            {
                return 0f;
            }

            try
            {
                object serializeData2 = _getSerializeData2Method.Invoke(source.Cloth, null);
                FieldInfo selectionField = serializeData2 != null ? serializeData2.GetType().GetField("selectionData", InstanceFlags) : null;
                object selection = selectionField != null ? selectionField.GetValue(serializeData2) : null;
                FieldInfo distanceField = selection != null ? selection.GetType().GetField("maxConnectionDistance", InstanceFlags) : null;
                object distance = distanceField != null ? distanceField.GetValue(selection) : null;
                return distance is float ? (float)distance : 0f;
            }
            catch
            {
                return 0f;
            }
        }

        /// <summary>
        /// Game components are checked before names: an ItemDrop of item type Shoulder is a Cape,
        /// and a Ship is a Sail. After that, name keywords decide in the fixed order cape or cloak,
        /// then sail or mast, then banner or flag. For example, a root named Flag_Cape becomes
        /// Cape, because cape is checked first. Any other name is Unknown and is never converted.
        /// </summary>
        private static ClothCategory Classify(GameObject root, GameObject clothObject)
        {
            if (root == null || clothObject == null)
            {
                return ClothCategory.Unknown;
            }

            ItemDrop item = root.GetComponent<ItemDrop>();
            if (item != null && item.m_itemData != null && item.m_itemData.m_shared != null && item.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shoulder)
            {
                return ClothCategory.Cape;
            }

            if (root.GetComponent<Ship>() != null)
            {
                return ClothCategory.Sail;
            }

            // BuildTransformPath already starts with the root's name, so the root name appears
            // twice. This only affects matching, and keyword hits are unchanged.
            string path = (root.name + "/" + BuildTransformPath(clothObject.transform, root.transform)).ToLowerInvariant();
            if (path.Contains("cape") || path.Contains("cloak"))
            {
                return ClothCategory.Cape;
            }

            if (path.Contains("sail") || path.Contains("mast"))
            {
                return ClothCategory.Sail;
            }

            if (path.Contains("banner") || path.Contains("flag"))
            {
                return ClothCategory.Banner;
            }

            return ClothCategory.Unknown;
        }

        /// <summary>
        /// Walks from the transform up to and including stopAt, then reverses the names. For
        /// example, root R with child A and grandchild B gives "R/A/B". If stopAt is null or not an
        /// ancestor, the walk continues up to the hierarchy's top.
        /// </summary>
        private static string BuildTransformPath(Transform transform, Transform stopAt)
        {
            if (transform == null)
            {
                return string.Empty;
            }

            List<string> parts = new List<string>();
            Transform current = transform;
            while (current != null)
            {
                parts.Add(current.name);
                if (current == stopAt)
                {
                    break;
                }

                current = current.parent;
            }

            parts.Reverse();
            return string.Join("/", parts.ToArray());
        }


        /// <summary>
        /// Yields 0 for a renderer without a resolvable mesh, which FindBestReference then compares
        /// like any other count.
        /// </summary>
        private static int GetVertexCount(Renderer renderer)
        {
            Mesh mesh = GetRendererMesh(renderer);
            return mesh != null ? mesh.vertexCount : 0;
        }

        /// <summary>
        /// Length of the bounds' size vector, meaning the diagonal of the mesh's bounding box; 0
        /// when there is no mesh.
        /// </summary>
        private static float GetMeshDiagonal(Renderer renderer)
        {
            Mesh mesh = GetRendererMesh(renderer);
            return mesh != null ? mesh.bounds.size.magnitude : 0f;
        }

        /// <summary>
        /// Supports skinned renderers and MeshRenderers with a MeshFilter. Any other renderer type
        /// yields null.
        /// </summary>
        private static Mesh GetRendererMesh(Renderer renderer)
        {
            SkinnedMeshRenderer skinned = renderer as SkinnedMeshRenderer;
            if (skinned != null)
            {
                return skinned.sharedMesh;
            }

            MeshRenderer meshRenderer = renderer as MeshRenderer;
            if (meshRenderer != null)
            {
                MeshFilter filter = meshRenderer.GetComponent<MeshFilter>();
                return filter != null ? filter.sharedMesh : null;
            }

            return null;
        }

        /// <summary>
        /// Returns null if the field is missing or its value is not an IList, so callers decide
        /// whether that matters.
        /// </summary>
        private static IList GetListField(Type type, object instance, string fieldName)
        {
            FieldInfo field = type.GetField(fieldName, InstanceFlags);
            return field != null
                ? field.GetValue(instance) as IList
                : null;
        }

        private static void SetEnumField(Type type, object instance, string fieldName, string enumName)
        {
            FieldInfo field = type.GetField(fieldName, InstanceFlags);
            if (field == null || !field.FieldType.IsEnum)
            {
                return;
            }

            object value = Enum.Parse(field.FieldType, enumName, false);
            field.SetValue(instance, value);
        }

        /// <summary>
        /// Builds log text only. Null root or cloth is rendered as a placeholder instead of
        /// throwing.
        /// </summary>
        private static string Describe(GameObject root, GameObject clothObject)
        {
            return (root != null ? root.name : "<null-root>") + "/" + (clothObject != null ? BuildTransformPath(clothObject.transform, root != null ? root.transform : null) : "<null-cloth>");
        }

        /// <summary>
        /// Snapshot taken when references are collected; the measured values are not refreshed if
        /// the meshes change later.
        /// </summary>
        private sealed class ReferenceProfile
        {
            internal GameObject Root;
            internal Component Cloth;
            internal Renderer Renderer;
            internal ClothCategory Category;
            internal int VertexCount;
            internal float MeshDiagonal;
        }

        /// <summary>
        /// Unknown is the default value and marks objects that are skipped, both as references and
        /// as targets.
        /// </summary>
        private enum ClothCategory
        {
            Unknown,
            Cape,
            Banner,
            Sail
        }
    }
}
