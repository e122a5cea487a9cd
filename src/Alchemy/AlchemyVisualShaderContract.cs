/*
 * Identifies the two alchemy shaders, one for prepared items and one for final products, by exact
 * name. It writes primary and secondary colours into per-slot MaterialPropertyBlocks on renderers
 * whose shader matches. Shared materials are left untouched.
 */
using Brivovel.Core;
using UnityEngine;

namespace Brivovel.Alchemy
{
    internal static class AlchemyVisualShaderContract
    {
        /// <summary>
        /// Shader names are compared ordinally and case-sensitively against these constants.
        /// </summary>
        internal const string PreparedShaderName = "NORLAZO/Alchemy/PreparedMead";
        internal const string FinalShaderName = "NORLAZO/Alchemy/FinalProduct";

        /// <summary>
        /// The property IDs are resolved once and reused for every block write.
        /// </summary>
        private static readonly int PrimaryColor = Shader.PropertyToID("_PrimaryColor");
        private static readonly int SecondaryColor = Shader.PropertyToID("_SecondaryColor");

        internal static string ExpectedShaderName(bool finalProduct)
        {
            return finalProduct ? FinalShaderName : PreparedShaderName;
        }

        internal static bool IsAlchemyShader(Shader shader)
        {
            if (shader == null)
                return false;
            string name = shader.name;
            return string.Equals(name, PreparedShaderName, System.StringComparison.Ordinal)
                || string.Equals(name, FinalShaderName, System.StringComparison.Ordinal);
        }

        internal static bool IsExpectedShader(Shader shader, bool finalProduct)
        {
            return shader != null && string.Equals(shader.name, ExpectedShaderName(finalProduct), System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns the number of material slots written. Only slots whose shader matches the one
        /// expected for finalProduct are counted, so slots using the other alchemy shader are
        /// skipped. Returns 0 when headless or when the root is null.
        /// </summary>
        internal static int ApplyToHierarchy(
            GameObject visualRoot,
            bool finalProduct,
            Color primary,
            Color secondary,
            bool dual,
            AlchemyDualBlendMode blendMode,
            float tintStrength,
            float blendSharpness,
            float noiseScale,
            float noiseStrength)
        {
            if (visualRoot == null || Launch.IsHeadless())
                return 0;

            int applied = 0;
            Renderer[] renderers = visualRoot.GetComponentsInChildren<Renderer>(true);
            for (int r = 0; r < renderers.Length; r++)
            {
                Renderer renderer = renderers[r];
                if (renderer == null)
                    continue;
                Material[] materials = renderer.sharedMaterials;
                if (materials == null)
                    continue;
                for (int i = 0; i < materials.Length; i++)
                {
                    Material material = materials[i];
                    if (material == null || !IsExpectedShader(material.shader, finalProduct))
                        continue;
                    // The existing per-slot block is read first, so properties already set on that
                    // slot are kept when the block is written back.
                    MaterialPropertyBlock block = new MaterialPropertyBlock();
                    renderer.GetPropertyBlock(block, i);
                    Apply(block, primary, secondary, dual, blendMode, tintStrength, blendSharpness, noiseScale, noiseStrength);
                    renderer.SetPropertyBlock(block, i);
                    applied++;
                }
            }
            return applied;
        }

        /// <summary>
        /// Sets _PrimaryColor and _SecondaryColor on the block. A null block is ignored.
        /// </summary>
        internal static void Apply(
            MaterialPropertyBlock block,
            Color primary,
            Color secondary,
            bool dual,
            AlchemyDualBlendMode blendMode,
            float tintStrength,
            float blendSharpness,
            float noiseScale,
            float noiseStrength)
        {
            if (block == null)
                return;

            block.SetColor(PrimaryColor, primary);
            block.SetColor(SecondaryColor, secondary);
        }
    }
}
