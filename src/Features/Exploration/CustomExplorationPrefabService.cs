/*
 * Turns two cloned prefabs, recognised by exact name, into the custom rune stone and vegvisir. The
 * vanilla behaviour component is removed and the custom one is added if absent. Materials that
 * render as transparent are replaced by opaque copies, and the result is checked against a
 * required component set. Each Apply call handles one prefab and ignores any other name.
 * References to the two prefabs are kept so RepairRegisteredPrefabMaterials can repeat the
 * material pass later; it skips a prefab that has not gone through Apply.
 */
using System;
using Brivovel.Core;
using Brivovel.Core.Diagnostics;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace Brivovel.Features.Exploration
{
    /// <summary>
    /// Finalizes the two cloned public prefabs. This class deliberately does not add ZNetView/Piece
    /// and does not register the prefabs.
    /// </summary>
    internal static class CustomExplorationPrefabService
    {
        internal const string RuneStonePrefab = "RuneStone_custom_bal";
        internal const string VegvisirPrefab = "Vegvisir_Custom_bal";

        /// <summary>
        /// Set by Apply and read by RepairRegisteredPrefabMaterials.
        /// </summary>
        private static GameObject _runeStonePrefab;
        private static GameObject _vegvisirPrefab;

        internal static void Apply(GameObject prefab)
        {
            if (prefab == null)
                return;

            if (string.Equals(prefab.name, RuneStonePrefab, StringComparison.Ordinal))
            {
                _runeStonePrefab = prefab;
                // Removed before the custom component is added; Validate flags it if it is still
                // present.
                RemoveComponent<RuneStone>(prefab);
                if (prefab.GetComponent<BrivovelCustomRuneStone>() == null)
                    prefab.AddComponent<BrivovelCustomRuneStone>();
                RepairOpaqueMaterials(prefab);
                Validate(prefab, true);
                return;
            }

            if (string.Equals(prefab.name, VegvisirPrefab, StringComparison.Ordinal))
            {
                _vegvisirPrefab = prefab;
                RemoveComponent<Vegvisir>(prefab);
                if (prefab.GetComponent<BrivovelCustomVegvisir>() == null)
                    prefab.AddComponent<BrivovelCustomVegvisir>();
                RepairOpaqueMaterials(prefab);
                Validate(prefab, false);
            }
        }

        internal static void RepairRegisteredPrefabMaterials()
        {
            if (_runeStonePrefab != null)
                RepairOpaqueMaterials(_runeStonePrefab);
            if (_vegvisirPrefab != null)
                RepairOpaqueMaterials(_vegvisirPrefab);
        }

        private static void RemoveComponent<T>(GameObject prefab) where T : Component
        {
            T component = prefab.GetComponent<T>();
            // DestroyImmediate removes the component at once, so the following Validate call no
            // longer sees it; a deferred Destroy would still leave it attached at that point.
            if (component != null)
                Object.DestroyImmediate(component);
        }

        private static void Validate(GameObject prefab, bool runestone)
        {
            bool hasPiece = prefab.GetComponent<Piece>() != null;
            bool hasNetView = prefab.GetComponent<ZNetView>() != null;
            // Colliders on inactive children count too.
            bool hasCollider = prefab.GetComponentsInChildren<Collider>(true).Length != 0;
            bool hasCustom = runestone ? prefab.GetComponent<BrivovelCustomRuneStone>() != null : prefab.GetComponent<BrivovelCustomVegvisir>() != null;
            bool hasForbiddenVanilla = runestone ? prefab.GetComponent<RuneStone>() != null : prefab.GetComponent<Vegvisir>() != null;
            // A broken contract is only logged; Apply does not stop or undo anything.
            if (!hasPiece || !hasNetView || !hasCollider || !hasCustom || hasForbiddenVanilla)
                ModLog.Error("[CustomExploration] Invalid prefab contract for " + prefab.name +
                             ": Piece=" + hasPiece + ", ZNetView=" + hasNetView + ", Collider=" + hasCollider +
                             ", Custom=" + hasCustom + ", ForbiddenVanilla=" + hasForbiddenVanilla + ".");
        }

        private static void RepairOpaqueMaterials(GameObject prefab)
        {
            // No material work happens on a headless instance.
            if (Launch.IsHeadless() || prefab == null)
                return;

            Renderer[] renderers = prefab.GetComponentsInChildren<Renderer>(true);
            for (int r = 0; r < renderers.Length; r++)
            {
                Renderer renderer = renderers[r];
                // Particle, trail and line renderers keep their blending untouched.
                if (renderer == null || renderer is ParticleSystemRenderer || renderer is TrailRenderer || renderer is LineRenderer)
                    continue;

                // sharedMaterials returns a copy of the array, so edits take effect only when it
                // is assigned back below.
                Material[] materials = renderer.sharedMaterials;
                bool changed = false;
                for (int m = 0; m < materials.Length; m++)
                {
                    Material source = materials[m];
                    if (!NeedsOpaqueRepair(source))
                        continue;

                    // The material is copied rather than edited, so other objects sharing the
                    // source keep their look.
                    Material replacement = new Material(source);
                    replacement.name = source.name + "_NORLAZO_Opaque";
                    // Resets surface, mode, blend and depth-write settings to opaque values; each
                    // one is written only if the shader declares that property.
                    SetFloatIfPresent(replacement, "_Surface", 0f);
                    SetFloatIfPresent(replacement, "_Mode", 0f);
                    SetFloatIfPresent(replacement, "_Blend", 0f);
                    SetFloatIfPresent(replacement, "_SrcBlend", 1f);
                    SetFloatIfPresent(replacement, "_DstBlend", 0f);
                    SetFloatIfPresent(replacement, "_ZWrite", 1f);
                    SetOpaqueAlpha(replacement, "_Color");
                    SetOpaqueAlpha(replacement, "_BaseColor");
                    replacement.DisableKeyword("_ALPHABLEND_ON");
                    replacement.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    replacement.DisableKeyword("_SURFACE_TYPE_TRANSPARENT");
                    // -1 makes the material use its shader's own render queue instead of the queue
                    // it had.
                    replacement.renderQueue = -1;
                    materials[m] = replacement;
                    changed = true;
                }

                if (changed)
                    renderer.sharedMaterials = materials;
            }
        }

        private static bool NeedsOpaqueRepair(Material material)
        {
            if (material == null || material.shader == null)
                return false;

            string shader = material.shader.name ?? string.Empty;
            // Project shaders and water, particle or transparent-named shaders are left alone,
            // whatever their settings.
            if (shader.StartsWith("Brivovel/", StringComparison.OrdinalIgnoreCase))
                return false;

            if (shader.IndexOf("Water", StringComparison.OrdinalIgnoreCase) >= 0 ||
                shader.IndexOf("Particle", StringComparison.OrdinalIgnoreCase) >= 0 ||
                shader.IndexOf("Transparent", StringComparison.OrdinalIgnoreCase) >= 0)
                return false;

            // Any one signal triggers a repair: a queue at or above Transparent (3000), _Surface
            // above 0.5, _Mode 2 or higher, or a color alpha below 0.995; e.g. a _Color alpha of
            // 0.99 qualifies, 0.996 does not.
            bool transparentQueue = material.renderQueue >= (int)RenderQueue.Transparent;
            bool fadeSurface = material.HasProperty("_Surface") && material.GetFloat("_Surface") > 0.5f;
            bool fadeMode = material.HasProperty("_Mode") && material.GetFloat("_Mode") >= 2f;
            bool subOpaqueColor = HasSubOpaqueAlpha(material, "_Color") || HasSubOpaqueAlpha(material, "_BaseColor");
            return transparentQueue || fadeSurface || fadeMode || subOpaqueColor;
        }

        private static bool HasSubOpaqueAlpha(Material material, string property)
        {
            return material.HasProperty(property) && material.GetColor(property).a < 0.995f;
        }

        private static void SetOpaqueAlpha(Material material, string property)
        {
            if (!material.HasProperty(property))
                return;
            Color color = material.GetColor(property);
            // Uses the same 0.995 threshold as HasSubOpaqueAlpha, so nearly opaque colors are left
            // unchanged.
            if (color.a >= 0.995f)
                return;
            color.a = 1f;
            material.SetColor(property, color);
        }

        private static void SetFloatIfPresent(Material material, string property, float value)
        {
            if (material.HasProperty(property))
                material.SetFloat(property, value);
        }
    }
}
