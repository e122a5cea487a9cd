/*
 * Turns off triplanar mapping on two goblin cloth materials, then reapplies alpha-cutout render
 * settings to materials authored as cutout. The helpers only change keywords that the shader
 * declares and properties that the material has.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Brivovel.Core.Assets
{

/// <summary>
/// Acts only on materials whose source shader was "Brivovel/Piece" and which now use
/// "Custom/Piece". Anything else is returned untouched.
/// </summary>
internal static class PieceMaterialCutoutService
{
    internal static void Restore(Material material,
        string sourceShader,
        string authoredName,
        bool authoredCutout,
        bool authoredQueueOverride)
    {
        if (sourceShader != "Brivovel/Piece" || material == null || material.shader == null
            || material.shader.name != "Custom/Piece") return;

        // A null name becomes empty; a trailing " (Instance)" is stripped, so "GoblinVillage_Cloth
        // (Instance)" is matched as "GoblinVillage_Cloth".
        string name = authoredName ?? string.Empty;
        const string suffix = " (Instance)";
        if (name.EndsWith(suffix, System.StringComparison.Ordinal))
            name = name.Substring(0, name.Length - suffix.Length);
        // Only these two names get triplanar mapping switched off; it does not depend on
        // authoredCutout.
        if (name == "GoblinVillage_Cloth" || name == "GoblinVillage_Cloth3")
        {
            SetIfPresent(material, "_TriplanarMap", 0f);
            SetIfPresent(material, "_TriplanarLocalPos", 0f);
            DisableIfDeclared(material, "_TRIPLANARMAP_ON");
            DisableIfDeclared(material, "_TRIPLANARLOCALPOS_ON");
        }

        // Cutout setup runs only if the material was authored as cutout and the shader declares
        // _ALPHATEST_ON.
        if (!authoredCutout) return;
        LocalKeyword cutout = material.shader.keywordSpace.FindKeyword("_ALPHATEST_ON");
        if (!cutout.isValid) return;
        material.SetKeyword(in cutout, true);
        DisableIfDeclared(material, "_ALPHABLEND_ON");
        DisableIfDeclared(material, "_ALPHAPREMULTIPLY_ON");
        // Uses opaque blending (One, Zero) with depth writes, as alpha testing expects.
        SetIfPresent(material, "_Mode", 1f);
        SetIfPresent(material, "_SrcBlend", (float)BlendMode.One);
        SetIfPresent(material, "_DstBlend", (float)BlendMode.Zero);
        SetIfPresent(material, "_ZWrite", 1f);
        material.SetOverrideTag("RenderType", "TransparentCutout");
        // Keeps any authored render queue; otherwise the queue is set to the AlphaTest queue.
        if (!authoredQueueOverride) material.renderQueue = (int)RenderQueue.AlphaTest;
    }

    /// <summary>
    /// Skips keywords the shader does not declare.
    /// </summary>
    private static void DisableIfDeclared(Material material, string name)
    {
        LocalKeyword keyword = material.shader.keywordSpace.FindKeyword(name);
        if (keyword.isValid) material.SetKeyword(in keyword, false);
    }

    /// <summary>
    /// Skips properties the material lacks.
    /// </summary>
    private static void SetIfPresent(Material material, string name, float value)
    {
        if (material.HasProperty(name)) material.SetFloat(name, value);
    }
}

}
