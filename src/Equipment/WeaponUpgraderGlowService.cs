/*
 * Copies the upgrade glow object from a template weapon in ObjectDB into each weapon prefab in a
 * given list. ApplyToPrefabs first validates the whole template chain: SwordIron, its attach
 * transform, the UpgraderGlow below it, and a component named ParticleIntensityScaler. If any link
 * is missing, it returns an untouched result. Otherwise it clones the glow under every weapon's
 * own attach transform, skips weapons that already have one, and tallies each outcome in
 * ApplyResult. Logging goes only through the optional callbacks, so passing null silences that
 * level.
 */
using BepInEx.Logging;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using Brivovel.Core.Diagnostics;

namespace Brivovel.Equipment
{
    public static class WeaponUpgraderGlowService
    {
        /// <summary>
        /// These names must match the template prefab's hierarchy exactly, since every lookup uses
        /// an ordinal, case-sensitive comparison.
        /// </summary>
        public const string TemplateWeaponPrefabName = "SwordIron";
        public const string AttachObjectName = "attach";
        public const string UpgraderGlowObjectName = "UpgraderGlow";
        public const string RequiredScalerTypeName = "ParticleIntensityScaler";

        /// <summary>
        /// Running this twice on the same prefabs adds nothing the second time, because glows from
        /// the first run are found and counted as AlreadyPresent.
        /// </summary>
        public static ApplyResult ApplyToPrefabs(
            ObjectDB objectDb,
            System.Collections.Generic.IReadOnlyList<GameObject> prefabs,
            System.Action<string> logInfo = null,
            System.Action<string> logWarning = null,
            System.Action<string> logError = null)
        {
            ApplyResult result = new ApplyResult();
            if (objectDb == null)
            {
                Log(logError, "WeaponUpgraderGlowService: ObjectDB is null.");
                return result;
            }
            if (prefabs == null)
            {
                Log(logError, "WeaponUpgraderGlowService: prefab list is null.");
                return result;
            }

            GameObject sourceWeapon = FindItemPrefab(objectDb, TemplateWeaponPrefabName);
            if (sourceWeapon == null)
            {
                Log(logError, "WeaponUpgraderGlowService: template weapon '" + TemplateWeaponPrefabName + "' was not found in ObjectDB.");
                return result;
            }

            ItemDrop sourceItemDrop;
            if (!TryGetWeaponItemDrop(sourceWeapon, out sourceItemDrop))
            {
                Log(logError, "WeaponUpgraderGlowService: template '" + TemplateWeaponPrefabName + "' is not a valid weapon ItemDrop.");
                return result;
            }

            Transform sourceAttach = FindDescendantByName(sourceWeapon.transform, AttachObjectName);
            if (sourceAttach == null)
            {
                Log(logError, "WeaponUpgraderGlowService: template '" + TemplateWeaponPrefabName + "' has no '" + AttachObjectName + "' transform.");
                return result;
            }

            Transform sourceGlow = FindDescendantByName(sourceAttach, UpgraderGlowObjectName);
            if (sourceGlow == null)
            {
                Log(logError, "WeaponUpgraderGlowService: template path '" + TemplateWeaponPrefabName + "/" + AttachObjectName + "/" + UpgraderGlowObjectName + "' was not found.");
                return result;
            }
            // This check runs on the template only, before any prefab is touched, so a missing
            // scaler leaves every prefab unchanged.
            if (!HasComponentTypeNamed(sourceGlow.gameObject, RequiredScalerTypeName))
            {
                Log(logError, "WeaponUpgraderGlowService: canonical '" + UpgraderGlowObjectName + "' is missing " + RequiredScalerTypeName + ". No prefabs were modified.");
                return result;
            }

            // SourceReady becomes true only from here on; every earlier return leaves all fields
            // at their default values.
            result.SourceReady = true;
            for (int i = 0; i < prefabs.Count; i++)
            {
                GameObject prefab = prefabs[i];
                result.Examined++;

                ItemDrop itemDrop;
                if (!TryGetWeaponItemDrop(prefab, out itemDrop))
                {
                    // A null prefab, or one without an ItemDrop, counts as invalid. A prefab with
                    // an ItemDrop whose item data is missing or is not a weapon counts as a
                    // skipped non-weapon.
                    if (prefab == null || prefab.GetComponent<ItemDrop>() == null) result.InvalidPrefabs++;
                    else result.SkippedNonWeapons++;
                    continue;
                }

                result.Weapons++;
                Transform attach = FindDescendantByName(prefab.transform, AttachObjectName);
                if (attach == null)
                {
                    result.MissingAttach++;
                    Log(logWarning, "WeaponUpgraderGlowService: weapon '" + prefab.name + "' has no '" + AttachObjectName + "' transform; upgrade glow was not added.");
                    continue;
                }

                Transform existingGlow = FindDescendantByName(attach, UpgraderGlowObjectName);
                if (existingGlow != null)
                {
                    result.AlreadyPresent++;
                    continue;
                }

                // The clone is made from the template's glow child itself, so it carries that
                // object's components and children, not the whole template weapon.
                GameObject clonedGlow = UnityEngine.Object.Instantiate(sourceGlow.gameObject);
                if (clonedGlow == null)
                {
                    result.InvalidPrefabs++;
                    Log(logWarning, "WeaponUpgraderGlowService: failed to clone upgrade glow for '" + prefab.name + "'.");
                    continue;
                }

                clonedGlow.name = UpgraderGlowObjectName;
                // SetParent with false keeps local values rather than world placement.
                // CopyLocalTransform then sets position, rotation and scale to the template glow's
                // local values relative to its parent.
                clonedGlow.transform.SetParent(attach, false);
                // If parenting did not take, the loose clone is destroyed at once so no orphan
                // object remains, and the prefab counts as invalid.
                if (clonedGlow.transform.parent != attach)
                {
                    result.InvalidPrefabs++;
                    Log(logWarning, "WeaponUpgraderGlowService: cloned " + UpgraderGlowObjectName + " for '" + prefab.name + "' could not be attached below the weapon's " + AttachObjectName + " transform.");
                    UnityEngine.Object.DestroyImmediate(clonedGlow);
                    continue;
                }

                CopyLocalTransform(sourceGlow, clonedGlow.transform);
                result.Added++;
            }

            Log(logInfo, "WeaponUpgraderGlowService: " + result.ToString());
            return result;
        }

        public static bool IsWeaponPrefab(GameObject prefab)
        {
            ItemDrop itemDrop;
            return TryGetWeaponItemDrop(prefab, out itemDrop);
        }

        /// <summary>
        /// The null checks on item data run before IsWeapon, so IsWeapon never runs on a missing
        /// SharedData. For a non-weapon, the out ItemDrop stays set even though false is returned.
        /// </summary>
        private static bool TryGetWeaponItemDrop(GameObject prefab, out ItemDrop itemDrop)
        {
            itemDrop = null;
            if (prefab == null) return false;
            itemDrop = prefab.GetComponent<ItemDrop>();
            if (itemDrop == null || itemDrop.m_itemData == null || itemDrop.m_itemData.m_shared == null)
            {
                itemDrop = null;
                return false;
            }
            return itemDrop.m_itemData.IsWeapon();
        }

        /// <summary>
        /// Accepts ObjectDB's own lookup only on an exact ordinal name match. Otherwise it scans
        /// m_items in order and returns the first prefab with that exact name, or null.
        /// </summary>
        private static GameObject FindItemPrefab(ObjectDB objectDb, string prefabName)
        {
            if (objectDb == null || string.IsNullOrEmpty(prefabName)) return null;
            GameObject direct = objectDb.GetItemPrefab(prefabName);
            if (direct != null && string.Equals(direct.name, prefabName, System.StringComparison.Ordinal)) return direct;
            if (objectDb.m_items == null) return null;
            for (int i = 0; i < objectDb.m_items.Count; i++)
            {
                GameObject candidate = objectDb.m_items[i];
                if (candidate != null && string.Equals(candidate.name, prefabName, System.StringComparison.Ordinal)) return candidate;
            }
            return null;
        }

        /// <summary>
        /// Checks all direct children before any deeper level, then searches each child's subtree
        /// depth-first in order. A direct child therefore always wins, but deeper levels are not
        /// searched shallowest-first. For example, a match three levels down under the first child
        /// beats a match two levels down under the second child.
        /// </summary>
        private static Transform FindDescendantByName(Transform root, string name)
        {
            if (root == null || string.IsNullOrEmpty(name)) return null;
            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                if (child != null && string.Equals(child.name, name, System.StringComparison.Ordinal)) return child;
            }
            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                Transform found = FindDescendantByName(child, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Compares only the short type name, without namespace or assembly, so any component type
        /// with that name passes.
        /// </summary>
        private static bool HasComponentTypeNamed(GameObject gameObject, string typeName)
        {
            if (gameObject == null || string.IsNullOrEmpty(typeName)) return false;
            Component[] components = gameObject.GetComponents<Component>();
            for (int i = 0; i < components.Length; i++)
            {
                Component component = components[i];
                if (component != null && string.Equals(component.GetType().Name, typeName, System.StringComparison.Ordinal)) return true;
            }
            return false;
        }

        private static void CopyLocalTransform(Transform source, Transform target)
        {
            if (source == null || target == null) return;
            target.localPosition = source.localPosition;
            target.localRotation = source.localRotation;
            target.localScale = source.localScale;
        }

        private static void Log(System.Action<string> logger, string message)
        {
            if (logger != null) logger(message);
        }

        /// <summary>
        /// For each weapon reached in the loop, exactly one of Added, AlreadyPresent, MissingAttach
        /// or InvalidPrefabs rises. InvalidPrefabs also counts entries that failed before being
        /// recognised as weapons.
        /// </summary>
        public struct ApplyResult
        {
            public bool SourceReady;
            public int Examined;
            public int Weapons;
            public int Added;
            public int AlreadyPresent;
            public int SkippedNonWeapons;
            public int MissingAttach;
            public int InvalidPrefabs;

            public override string ToString()
            {
                return "sourceReady=" + SourceReady +
                    ", examined=" + Examined +
                    ", weapons=" + Weapons +
                    ", added=" + Added +
                    ", alreadyPresent=" + AlreadyPresent +
                    ", skippedNonWeapons=" + SkippedNonWeapons +
                    ", missingAttach=" + MissingAttach +
                    ", invalid=" + InvalidPrefabs;
            }
        }
    }
}
