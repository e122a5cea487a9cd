/*
 * A component on the visual prefab that holds per-family tint settings and icon framing values. It
 * passes its tint fields to AlchemyVisualShaderContract, and it poses a transform for
 * final-product icon renders from its facing, euler offset and world offset.
 */
using System;
using UnityEngine;

namespace Brivovel.Alchemy
{
    public sealed class AlchemyVisualTemplate : MonoBehaviour
    {
        [Header("Icon framing (runtime + developer baker)")]
        public Sprite CategoryBadge;
        /// <summary>Default yaw for three-quarter icon framing (degrees).</summary>
        internal const float DefaultThreeQuarterYaw = 45f;

        [Header("Legacy renderer hint (runtime auto-scans BODY/hierarchy)")]
        public Renderer[] TintRenderers = new Renderer[0];

        [Header("Family visual policy")]
        public AlchemyDualBlendMode DualBlendMode = AlchemyDualBlendMode.LinearGradient;
        [Range(0f, 1f)] public float TintStrength = 1f;
        [Range(0f, 2f)] public float BlendSharpness = 0.65f;
        [Range(0.1f, 20f)] public float NoiseScale = 4f;
        [Range(0f, 1f)] public float NoiseStrength = 0.25f;
        public AlchemyIconFacing IconFacing = AlchemyIconFacing.Front;
        public Vector3 IconEulerOffset = Vector3.zero;
        public Vector3 IconWorldOffset = Vector3.zero;
        [Range(0.25f, 3f)] public float IconScale = 1f;
        [Range(0.02f, 0.4f)] public float BadgeSizeFraction = 0.16f;
        [Range(0f, 0.15f)] public float BadgeMarginFraction = 0.035f;

        /// <summary>
        /// Fills in the blend, tint and noise arguments from this component's own fields.
        /// </summary>
        internal int ApplyToHierarchy(GameObject visualRoot, bool finalProduct, Color primary, Color secondary, bool dual)
        {
            return AlchemyVisualShaderContract.ApplyToHierarchy(
                visualRoot, finalProduct, primary, secondary, dual,
                DualBlendMode, TintStrength, BlendSharpness, NoiseScale, NoiseStrength);
        }

        /// <summary>
        /// Overwrites local position, rotation and scale. Front and any unlisted facing give 0,
        /// Right gives -90, Back gives 180 and Left gives 90, and 45 is then added. For example,
        /// Back with an euler offset of (10, 0, 0) gives (10, 225, 0).
        /// </summary>
        internal void ApplyIconPreviewTransform(Transform target)
        {
            if (target == null)
                return;

            target.localPosition = IconWorldOffset;
            float facingYaw = 0f;
            switch (IconFacing)
            {
                case AlchemyIconFacing.Right: facingYaw = -90f; break;
                case AlchemyIconFacing.Back: facingYaw = 180f; break;
                case AlchemyIconFacing.Left: facingYaw = 90f; break;
            }
            // Yaw includes the 45 deg three-quarter icon convention.
            Vector3 euler = IconEulerOffset + new Vector3(0f, facingYaw + DefaultThreeQuarterYaw, 0f);
            target.localRotation = Quaternion.Euler(euler);
            target.localScale = Vector3.one;
        }
    }
}
