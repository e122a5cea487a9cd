/*
 * Renders a 128×128 sprite icon of a generated prefab at runtime. It clones the prefab's
 * presentation subtree under a hidden stage object, strips its behaviours and physics, and moves
 * it to layer 31. A disabled orthographic camera and lights that affect only that layer then
 * render it into a RenderTexture, which is read back into a Texture2D. Final products and prepared
 * items differ in how the model and camera are posed, how tightly the icon is framed, and whether
 * an extra point light is used. Every failure is recorded through AlchemyGeneratedAssetState and
 * returns null, while success clears the recorded failure. The texture and sprite go to the
 * caller's ownership list, and every other object created here is destroyed in the finally block.
 */
using System;
using System.Collections.Generic;
using Brivovel.Core;
using UnityEngine;

namespace Brivovel.Alchemy
{
    internal static class AlchemyRuntimeIconFactory
    {
        /// <summary>
        /// Icon edge length in pixels. It is shared by the render texture, the read-back texture
        /// and the sprite rect.
        /// </summary>
        private const int Size = 128;
        /// <summary>
        /// The camera sits this many max-extents from the bounds centre, but never closer than 1
        /// unit. For example, an extent of 0.4 gives 1.1 units and an extent of 0.2 gives 1.
        /// </summary>
        private const float CameraDistanceMultiplier = 2.75f;
        /// <summary>
        /// The preview, camera and lights are all put on this layer, and every culling mask is 1
        /// &lt;&lt; 31. Only the preview is therefore drawn and lit.
        /// </summary>
        private const int PreviewLayer = 31;

        /// <summary>
        /// Returns null without doing anything when headless, when the prefab is null or when the
        /// id is empty. On success, the texture and sprite are appended to the ownership list, if
        /// one is given, and nothing here destroys them afterwards.
        /// </summary>
        internal static Sprite TryCreate(GameObject sourcePrefab, string prefabId, List<UnityEngine.Object> ownership)
        {
            if (Launch.IsHeadless() || sourcePrefab == null || string.IsNullOrEmpty(prefabId))
                return null;

            // These are declared outside the try so that the finally block can destroy whatever
            // was created before an early return or an exception.
            GameObject stage = null;
            GameObject preview = null;
            GameObject cameraObject = null;
            GameObject keyLight = null;
            GameObject fillLight = null;
            GameObject preparedLight = null;
            RenderTexture target = null;
            Texture2D texture = null;
            try
            {
                stage = new GameObject("_NORLAZO_AlchemyRuntimeIconStage");
                stage.hideFlags = HideFlags.HideAndDontSave;
                // The stage stays inactive while the clone is prepared, so the clone is inactive
                // in the hierarchy until the stage is activated after framing.
                stage.SetActive(false);

                GameObject presentationSource = FindPresentationSource(sourcePrefab);
                if (presentationSource == null)
                {
                    AlchemyGeneratedAssetState.RecordIconFailure(prefabId, "generated prefab has no presentation subtree");
                    return null;
                }

                // SetActive(true) below sets only the clone's own flag. The clone stays inactive
                // in the hierarchy until the stage itself is activated.
                preview = UnityEngine.Object.Instantiate(presentationSource, stage.transform);
                preview.name = prefabId + "_IconPreview";
                preview.SetActive(true);
                // AlchemyVisualTemplate survives stripping, so the lookup below still finds it.
                StripPreviewRuntimeComponents(preview);
                SetLayerRecursive(preview, PreviewLayer);

                AlchemyVisualTemplate visual = preview.GetComponentInChildren<AlchemyVisualTemplate>(true);
                if (visual == null)
                {
                    AlchemyGeneratedAssetState.RecordIconFailure(prefabId, "generated preview has no AlchemyVisualTemplate metadata");
                    return null;
                }
                if (!AlchemyGeneratedPrefabFactory.ReapplyGeneratedVisualState(preview, prefabId))
                {
                    AlchemyGeneratedAssetState.RecordIconFailure(prefabId, "generated preview color state could not be reapplied");
                    return null;
                }

                AlchemyGeneratedItemDefinition definition;
                bool knownDefinition = AlchemyGeneratedPrefabCatalog.TryGet(prefabId, out definition);
                // Ids missing from the catalog, or with a null definition, are framed as prepared
                // items.
                bool finalProduct = knownDefinition && definition != null && definition.IsProduct;
                ConfigurePreviewTransform(preview.transform, visual, finalProduct);
                // The stage is activated after the pose is set and before bounds are measured, so
                // the bounds reflect the framed pose.
                stage.SetActive(true);

                Bounds bounds;
                if (!TryCalculateBounds(preview, out bounds))
                {
                    AlchemyGeneratedAssetState.RecordIconFailure(prefabId, "generated preview has no enabled renderer bounds");
                    return null;
                }

                cameraObject = new GameObject("Camera");
                cameraObject.transform.SetParent(stage.transform, false);
                cameraObject.layer = PreviewLayer;
                Camera camera = cameraObject.AddComponent<Camera>();
                // The camera is kept disabled so it renders only on the explicit Render calls
                // below.
                camera.enabled = false;
                camera.clearFlags = CameraClearFlags.SolidColor;
                // The clear colour has zero alpha, so empty space stays transparent.
                // HasVisiblePixels depends on this.
                camera.backgroundColor = new Color(0f, 0f, 0f, 0f);
                camera.orthographic = true;
                camera.allowHDR = false;
                camera.allowMSAA = true;
                camera.nearClipPlane = 0.01f;
                camera.farClipPlane = 100f;
                camera.cullingMask = 1 << PreviewLayer;
                float maxExtent = Mathf.Max(bounds.extents.x, Mathf.Max(bounds.extents.y, bounds.extents.z));
                // Example: with a max extent of 0.5 and an IconScale of 1, a prepared item gets
                // 0.5 × 1.28 = 0.64. An IconScale of 2 halves that to 0.32, which zooms in.
                // IconScale is floored at 0.25 and the result at 0.05.
                camera.orthographicSize = Mathf.Max(0.05f, maxExtent * (finalProduct ? 1.18f : 1.28f) / Mathf.Max(0.25f, visual.IconScale));
                ConfigurePreviewCamera(camera, bounds, maxExtent, finalProduct);

                keyLight = new GameObject("KeyLight");
                keyLight.transform.SetParent(stage.transform, false);
                keyLight.layer = PreviewLayer;
                Light keyLightComponent = keyLight.AddComponent<Light>();
                keyLightComponent.type = LightType.Directional;
                keyLightComponent.intensity = 1.15f;
                keyLightComponent.cullingMask = 1 << PreviewLayer;
                keyLightComponent.transform.rotation = Quaternion.Euler(40f, -35f, 0f);

                fillLight = new GameObject("FillLight");
                fillLight.transform.SetParent(stage.transform, false);
                fillLight.layer = PreviewLayer;
                Light fillLightComponent = fillLight.AddComponent<Light>();
                fillLightComponent.type = LightType.Directional;
                fillLightComponent.intensity = 0.45f;
                fillLightComponent.cullingMask = 1 << PreviewLayer;
                fillLightComponent.transform.rotation = Quaternion.Euler(320f, 145f, 0f);

                // Only prepared items get a point light, placed at the camera with a range of
                // max(2.5, 7 × extent).
                if (!finalProduct)
                {
                    preparedLight = new GameObject("PreparedPreviewLight");
                    preparedLight.transform.SetParent(stage.transform, false);
                    preparedLight.layer = PreviewLayer;
                    preparedLight.transform.position = camera.transform.position;
                    Light previewLight = preparedLight.AddComponent<Light>();
                    previewLight.type = LightType.Point;
                    previewLight.intensity = 1.55f;
                    previewLight.range = Mathf.Max(2.5f, maxExtent * 7f);
                    previewLight.cullingMask = 1 << PreviewLayer;
                }

                // The texture has a 16-bit depth buffer and 4× MSAA.
                target = new RenderTexture(Size, Size, 16, RenderTextureFormat.ARGB32);
                target.antiAliasing = 4;
                camera.targetTexture = target;
                // The previous active render texture is restored in the finally block, even if
                // rendering or reading throws.
                RenderTexture previous = RenderTexture.active;
                try
                {
                    camera.Render();
                    // ReadPixels copies from RenderTexture.active, so it must point at the target
                    // after rendering.
                    RenderTexture.active = target;
                    texture = new Texture2D(Size, Size, TextureFormat.RGBA32, false, false);
                    texture.name = prefabId + "_runtime_icon_texture";
                    texture.ReadPixels(new Rect(0f, 0f, Size, Size), 0, 0, false);
                    texture.Apply(false, false);

                    // A prepared render with too few opaque pixels is retried once, from the
                    // mirrored diagonal (x = -1 instead of 1), with the point light moved along
                    // with the camera. Final products are never retried.
                    if (!finalProduct && !HasVisiblePixels(texture))
                    {
                        float distance = Mathf.Max(1.0f, maxExtent * CameraDistanceMultiplier);
                        Vector3 fallbackDirection = new Vector3(-1f, 0.72f, -1f).normalized;
                        camera.transform.position = bounds.center + fallbackDirection * distance;
                        camera.transform.rotation = Quaternion.LookRotation(bounds.center - camera.transform.position, Vector3.up);
                        if (preparedLight != null)
                            preparedLight.transform.position = camera.transform.position;
                        camera.Render();
                        RenderTexture.active = target;
                        texture.ReadPixels(new Rect(0f, 0f, Size, Size), 0, 0, false);
                        texture.Apply(false, false);
                    }
                }
                finally
                {
                    RenderTexture.active = previous;
                }

                // The sprite pivot is at the centre, at 100 pixels per unit.
                Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, Size, Size), new Vector2(0.5f, 0.5f), 100f);
                sprite.name = prefabId + "_runtime_icon";
                if (ownership != null)
                {
                    ownership.Add(texture);
                    ownership.Add(sprite);
                }
                // Nulling the texture hands it to the caller, so the finally block does not
                // destroy it.
                texture = null;
                AlchemyGeneratedAssetState.ClearIconFailure(prefabId);
                return sprite;
            }
            catch (Exception ex)
            {
                // A null exception message is recorded as empty.
                AlchemyGeneratedAssetState.RecordIconFailure(prefabId, ex.GetType().Name + ": " + (ex.Message ?? string.Empty));
                return null;
            }
            finally
            {
                // The stage is deactivated first, and the camera's target is detached before the
                // render texture is released and destroyed.
                if (stage != null)
                    stage.SetActive(false);
                if (cameraObject != null)
                {
                    Camera camera = cameraObject.GetComponent<Camera>();
                    if (camera != null)
                        camera.targetTexture = null;
                }
                if (target != null)
                {
                    target.Release();
                    UnityEngine.Object.Destroy(target);
                }
                if (texture != null)
                    UnityEngine.Object.Destroy(texture);
                if (preview != null)
                    UnityEngine.Object.Destroy(preview);
                if (cameraObject != null)
                    UnityEngine.Object.Destroy(cameraObject);
                if (keyLight != null)
                    UnityEngine.Object.Destroy(keyLight);
                if (fillLight != null)
                    UnityEngine.Object.Destroy(fillLight);
                if (preparedLight != null)
                    UnityEngine.Object.Destroy(preparedLight);
                if (stage != null)
                    UnityEngine.Object.Destroy(stage);
            }
        }

        /// <summary>
        /// For final products, the template sets position, rotation and scale, and then
        /// DefaultThreeQuarterYaw is added to the resulting local Y angle. Prepared items keep the
        /// prefab's rotation and scale and are only shifted by IconWorldOffset.
        /// </summary>
        private static void ConfigurePreviewTransform(Transform target, AlchemyVisualTemplate visual, bool finalProduct)
        {
            if (target == null || visual == null)
                return;

            if (finalProduct)
            {
                visual.ApplyIconPreviewTransform(target);
                Vector3 final = target.localEulerAngles;
                final.y += AlchemyVisualTemplate.DefaultThreeQuarterYaw;
                target.localRotation = Quaternion.Euler(final);
            }
            else
            {
                target.localPosition += visual.IconWorldOffset;
            }
        }

        /// <summary>
        /// Final products are viewed straight on from -Z with identity rotation. Prepared items are
        /// viewed from the normalized (1, 0.72, -1) diagonal, looking at the bounds centre.
        /// Example: a max extent of 0.5 gives a distance of max(1, 1.375) = 1.375.
        /// </summary>
        private static void ConfigurePreviewCamera(Camera camera, Bounds bounds, float maxExtent, bool finalProduct)
        {
            if (camera == null)
                return;

            float distance = Mathf.Max(1f, maxExtent * CameraDistanceMultiplier);
            if (finalProduct)
            {
                camera.transform.position = bounds.center + new Vector3(0f, 0f, -distance);
                camera.transform.rotation = Quaternion.identity;
            }
            else
            {
                Vector3 direction = new Vector3(1f, 0.72f, -1f).normalized;
                camera.transform.position = bounds.center + direction * distance;
                camera.transform.rotation = Quaternion.LookRotation(bounds.center - camera.transform.position, Vector3.up);
            }
        }

        /// <summary>
        /// Uses the first descendant named "visual" (compared case-insensitively, root included),
        /// or else the whole prefab.
        /// </summary>
        private static GameObject FindPresentationSource(GameObject sourcePrefab)
        {
            if (sourcePrefab == null)
                return null;
            Transform visual = FindChildRecursive(sourcePrefab.transform, "visual");
            return visual != null ? visual.gameObject : sourcePrefab;
        }

        /// <summary>
        /// The search is depth-first pre-order and returns the first match. It returns null for a
        /// null root or an empty name.
        /// </summary>
        private static Transform FindChildRecursive(Transform root, string name)
        {
            if (root == null || string.IsNullOrEmpty(name))
                return null;
            if (string.Equals(root.name, name, StringComparison.OrdinalIgnoreCase))
                return root;

            for (int i = 0; i < root.childCount; i++)
            {
                Transform result = FindChildRecursive(root.GetChild(i), name);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Removes every MonoBehaviour except AlchemyVisualTemplate, then every Rigidbody and
        /// Collider, including those on inactive children. DestroyImmediate makes the removal take
        /// effect before the template lookup and bounds steps run.
        /// </summary>
        private static void StripPreviewRuntimeComponents(GameObject root)
        {
            if (root == null)
                return;

            MonoBehaviour[] behaviours = root.GetComponentsInChildren<MonoBehaviour>(true);
            for (int i = behaviours.Length - 1; i >= 0; i--)
            {
                MonoBehaviour behaviour = behaviours[i];
                if (behaviour == null || behaviour is AlchemyVisualTemplate)
                    continue;
                UnityEngine.Object.DestroyImmediate(behaviour);
            }

            Rigidbody[] bodies = root.GetComponentsInChildren<Rigidbody>(true);
            for (int i = bodies.Length - 1; i >= 0; i--)
            {
                if (bodies[i] != null)
                    UnityEngine.Object.DestroyImmediate(bodies[i]);
            }

            Collider[] colliders = root.GetComponentsInChildren<Collider>(true);
            for (int i = colliders.Length - 1; i >= 0; i--)
            {
                if (colliders[i] != null)
                    UnityEngine.Object.DestroyImmediate(colliders[i]);
            }
        }

        /// <summary>
        /// Counts pixels with alpha of at least 12 and needs max(8, pixelCount / 1000) of them. For
        /// 128×128 = 16384 pixels, that is 16. The scan stops as soon as the count is reached.
        /// </summary>
        private static bool HasVisiblePixels(Texture2D texture)
        {
            if (texture == null)
                return false;
            Color32[] pixels = texture.GetPixels32();
            int visible = 0;
            int required = Mathf.Max(8, pixels.Length / 1000);
            for (int i = 0; i < pixels.Length; i++)
            {
                if (pixels[i].a < 12)
                    continue;
                if (++visible >= required)
                    return true;
            }
            return false;
        }

        private static void SetLayerRecursive(GameObject root, int layer)
        {
            if (root == null)
                return;
            root.layer = layer;
            Transform transform = root.transform;
            for (int i = 0; i < transform.childCount; i++)
                SetLayerRecursive(transform.GetChild(i).gameObject, layer);
        }

        /// <summary>
        /// Takes the union of the world bounds of every enabled renderer, including those on
        /// inactive children. It fails when no renderer qualifies, or when the squared size is at
        /// most 1e-6 (a size under about 0.001). On failure, bounds are left as a zero-size box at
        /// the root.
        /// </summary>
        private static bool TryCalculateBounds(GameObject root, out Bounds bounds)
        {
            bounds = new Bounds(root.transform.position, Vector3.zero);
            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            bool any = false;
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer == null || !renderer.enabled)
                    continue;
                if (!any)
                {
                    bounds = renderer.bounds;
                    any = true;
                }
                else
                {
                    bounds.Encapsulate(renderer.bounds);
                }
            }
            return any && bounds.size.sqrMagnitude > 0.000001f;
        }
    }
}
