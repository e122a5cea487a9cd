/*
 * Gives ShadowPerson characters the player shader in place of the Standard shader. Both the
 * Character.Awake postfix and the VisEquipment.UpdateEquipmentVisuals prefix route ShadowPerson
 * objects into Repair. Repair walks every renderer, inactive ones included, and swaps the shader
 * on matching materials. The shader comes from GetPlayerShader and is cached once found. Nothing
 * runs on a headless instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;

namespace Brivovel.Features;

[HarmonyPatch]
internal static class ShadowPersonPlayerShaderPatches
{
    /// <summary>
    /// These scratch lists are shared by every Repair call, so Repair must not run on two threads
    /// at once.
    /// </summary>
    private static readonly List<Renderer> RepairRenderers = new(16);
    private static readonly List<Material> RepairMaterials = new(4);
    /// <summary>
    /// The table is weakly keyed by VisEquipment, so a cached owner does not keep the component
    /// alive, and the entry goes away with it.
    /// </summary>
    private static readonly ConditionalWeakTable<VisEquipment, CharacterOwnerCache> Owners = new();
    private sealed class CharacterOwnerCache
    {
        internal Character Character;
    }
    private static Shader _playerShader;

    [HarmonyPatch(typeof(Character), "Awake")]
    [HarmonyPostfix]
    private static void AfterCharacterAwake(Character __instance)
    {
        if (!Brivovel.Core.Launch.IsHeadless() && __instance != null)
            Repair(__instance.gameObject);
    }

    [HarmonyPatch(typeof(VisEquipment), "UpdateEquipmentVisuals")]
    [HarmonyPrefix]
    private static void BeforeVisualEquipment(VisEquipment __instance)
    {
        if (Brivovel.Core.Launch.IsHeadless() || __instance == null) return;
        // Resolve the owner once per component.
        CharacterOwnerCache cache = Owners.GetOrCreateValue(__instance);
        Character character = cache.Character;
        // Unity's null check also treats a destroyed Character as null, so a stale cache entry is
        // looked up again from the parents.
        if (character == null)
        {
            character = __instance.GetComponentInParent<Character>();
            if (character == null) return;
            cache.Character = character;
        }
        if (character.name.StartsWith("ShadowPerson", StringComparison.Ordinal))
            Repair(character.gameObject);
    }

    private static void Repair(GameObject character)
    {
        // Awake reaches here for every character, so this name test filters out everything that
        // isn't a ShadowPerson.
        if (character == null || !character.name.StartsWith("ShadowPerson", StringComparison.Ordinal)) return;
        Shader shader = GetPlayerShader();
        if (shader == null) return;
        try
        {
            character.GetComponentsInChildren(true, RepairRenderers);
            for (int i = 0; i < RepairRenderers.Count; i++)
            {
                Renderer renderer = RepairRenderers[i];
                if (renderer == null) continue;
                RepairMaterials.Clear();
                renderer.GetSharedMaterials(RepairMaterials);
                for (int j = 0; j < RepairMaterials.Count; j++)
                {
                    Material material = RepairMaterials[j];
                    if (material == null) continue;
                    Shader current = material.shader;
                    // Only Standard-shaded materials named with the ShadowPerson prefix are
                    // changed. Already converted ones are skipped, so repeat calls change nothing.
                    if (current == shader || current == null || current.name != "Standard" ||
                        !material.name.StartsWith("ShadowPerson", StringComparison.Ordinal)) continue;
                    // This edits the shared material, so every renderer using it picks up the new
                    // shader.
                    material.shader = shader;
                }
            }
        }
        finally
        {
            // The lists are cleared in finally, so they hold no renderer or material references
            // after a call, even one that throws.
            RepairMaterials.Clear();
            RepairRenderers.Clear();
        }
    }

    private static Shader GetPlayerShader()
    {
        // Only a found shader is cached. While none is found, each call searches again and returns
        // null.
        if (_playerShader != null) return _playerShader;
        if (ZNetScene.instance != null)
        {
            GameObject player = ZNetScene.instance.GetPrefab("Player");
            if (player != null)
            {
                Renderer[] renderers = player.GetComponentsInChildren<Renderer>(true);
                for (int i = 0; i < renderers.Length; i++)
                {
                    Renderer renderer = renderers[i];
                    if (renderer == null) continue;
                    Material[] materials = renderer.sharedMaterials;
                    for (int j = 0; j < materials.Length; j++)
                    {
                        Material material = materials[j];
                        // A Custom/Player material is accepted only if it has both _LegsTex and
                        // _ChestTex; for example, one lacking _ChestTex is passed over.
                        if (material != null && material.shader != null &&
                            material.shader.name == "Custom/Player" &&
                            material.HasProperty("_LegsTex") && material.HasProperty("_ChestTex"))
                            return _playerShader = material.shader;
                    }
                }
            }
        }
        Shader found = Shader.Find("Custom/Player");
        if (found != null) _playerShader = found;
        return _playerShader;
    }
}
