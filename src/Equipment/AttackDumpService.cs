/*
 * Looks up an item prefab by ID, turns its primary and secondary Attack objects into trees of Node
 * records by reflection, and writes the result as indented JSON to a diagnostic report file. Write
 * checks the ID, finds the prefab through ObjectDB and then ZNetScene, and calls Capture once per
 * attack. It then hashes each tree with SHA-256 and lists the Attack fields that Capture skipped.
 * Capture recurses only through non-static, non-[NonSerialized] fields that are public or carry
 * [SerializeField]. It records Unity objects as symbolic name, scope and path entries instead of
 * following them, and stops at depth 16, at 2048 list items or at a reference cycle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Brivovel.Core.Diagnostics;
using UnityEngine;

namespace Brivovel.Equipment
{
    /// <summary>Exports complete runtime AttackData for the NORLAZO asset importer.</summary>
    internal static class AttackDumpService
    {
        /// <summary>
        /// Root record handed to JsonUtility by Write; each public field becomes one JSON key.
        /// </summary>
        [Serializable]
        private sealed class Dump
        {
            public string format = "NORLAZO_ATTACK_DUMP";
            public int version = 2;
            /// <summary>
            /// Filled with the round-trip "o" format in invariant culture, so it carries the UTC
            /// offset marker and full fraction digits.
            /// </summary>
            public string exportedUtc;
            /// <summary>
            /// Lowercase hex SHA-256 of the compact JSON of the matching tree; it is taken before
            /// the timestamp and runtime lists are filled, so identical attack data yields the same
            /// hash on every export.
            /// </summary>
            public string primarySha256;
            public string secondarySha256;
            public string sourcePrefab;
            /// <summary>
            /// Write always sets this to the literal "Runtime".
            /// </summary>
            public string valheimVersion;
            public string note = "Unity object references are symbolic. Import requires exact prefab/asset/component matches in the editor; inspect the importer validation report.";
            public Node primary;
            public Node secondary;
            /// <summary>
            /// One "name : fullTypeName = display" line per Attack field that the structured tree
            /// omits; it stays empty when the attack is null.
            /// </summary>
            public List<string> primaryRuntimeOnly = new List<string>();
            public List<string> secondaryRuntimeOnly = new List<string>();
        }

        /// <summary>
        /// One entry of the captured tree. kind is "null", "unity", "enum", "string", "scalar",
        /// "array", "object" or "unsupported". For "unsupported", value holds the reason:
        /// "depth-limit", "reference-cycle", "array-limit" or "unreadable". JsonUtility only writes
        /// nested class fields whose type is [Serializable], so the attribute is required here.
        /// </summary>
        [Serializable]
        private sealed class Node
        {
            public string name;
            public string type;
            public string kind;
            public string value;
            /// <summary>
            /// "source" when the referenced GameObject is the prefab root or lies beneath it,
            /// otherwise "asset"; only set for kind "unity".
            /// </summary>
            public string scope;
            public string objectName;
            public string componentType;
            /// <summary>
            /// Slash-joined names from below the prefab root down to the object; empty when the
            /// object is the root itself.
            /// </summary>
            public string hierarchyPath;
            /// <summary>
            /// Field nodes for objects, or index-named nodes ("0", "1", ...) for lists.
            /// </summary>
            public List<Node> children = new List<Node>();
        }

        /// <summary>
        /// Identity comparison for the cycle set, so types that override Equals or GetHashCode
        /// cannot make two distinct instances look like the same object or hide a real cycle.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
            public int GetHashCode(object a) { return RuntimeHelpers.GetHashCode(a); }
        }

        /// <summary>
        /// Returns true with path set on success; otherwise returns false with reason set and path
        /// null. Failures inside the try, including lookup and file write errors, are reported
        /// through reason instead of being thrown.
        /// </summary>
        internal static bool Write(string prefabId, out string path, out string reason)
        {
            path = null; reason = null;
            // The ID becomes part of the output file name below, so path separators, wildcard and
            // reserved characters, "..", empty input and IDs longer than 128 characters are all
            // rejected before any lookup.
            if (string.IsNullOrEmpty(prefabId) || prefabId.Length > 128 || prefabId.IndexOfAny(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }) >= 0 || prefabId.Contains("..")) { reason = "Invalid prefab ID."; return false; }
            try
            {
                // ObjectDB item prefabs take precedence; ZNetScene is only consulted when the
                // first lookup finds nothing or ObjectDB is not up.
                GameObject go = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefabId) : null;
                if (go == null && ZNetScene.instance != null) go = ZNetScene.instance.GetPrefab(prefabId);
                // The name must match exactly (ordinal), so a lookup that resolves a differently
                // cased name is still refused.
                if (go == null || !string.Equals(go.name, prefabId, StringComparison.Ordinal)) { reason = "Prefab not registered in ObjectDB/ZNetScene: " + prefabId; return false; }
                ItemDrop item = go.GetComponent<ItemDrop>();
                if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null) { reason = "Prefab has no ItemDrop shared attack data: " + prefabId; return false; }
                Dump dump = new Dump { sourcePrefab = prefabId, valheimVersion = "Runtime" };
                // The declared type is passed explicitly because the attack may be null. Each
                // capture starts with its own empty identity set, and Capture removes entries on
                // the way back out.
                dump.primary = Capture("primary", item.m_itemData.m_shared.m_attack, typeof(Attack), go.transform, new HashSet<object>(ReferenceComparer.Instance), 0);
                dump.secondary = Capture("secondary", item.m_itemData.m_shared.m_secondaryAttack, typeof(Attack), go.transform, new HashSet<object>(ReferenceComparer.Instance), 0);
                dump.exportedUtc = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                dump.primarySha256 = Fingerprint(dump.primary); dump.secondarySha256 = Fingerprint(dump.secondary);
                // JsonUtility omits these extensible Valheim members. The editor
                // importer can therefore report runtime-only state precisely
                // instead of silently pretending the structured dump was complete.
                CollectRuntimeFields(item.m_itemData.m_shared.m_attack, dump.primaryRuntimeOnly);
                CollectRuntimeFields(item.m_itemData.m_shared.m_secondaryAttack, dump.secondaryRuntimeOnly);
                DiagnosticReportPaths.EnsureDirectory();
                path = DiagnosticReportPaths.GetPath("NORLAZO_Attack_" + prefabId + ".txt");
                // Indented JSON is written even though the extension is .txt; any existing file
                // for the same ID is overwritten.
                File.WriteAllText(path, JsonUtility.ToJson(dump, true));
                return true;
            }
            catch (Exception ex) { reason = ex.GetType().Name + ": " + ex.Message; return false; }
        }

        /// <summary>
        /// Serializes the node as compact JSON, encodes it as UTF-8, hashes it with SHA-256 and
        /// renders the 32 hash bytes as 64 lowercase hex characters.
        /// </summary>
        private static string Fingerprint(Node node)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(JsonUtility.ToJson(node));
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(bytes);
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                for (int i = 0; i < hash.Length; i++) sb.Append(hash[i].ToString("x2", CultureInfo.InvariantCulture));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Inverse of the field filter in Capture: it lists each instance field of Attack and its
        /// base types that is [NonSerialized], or neither public nor marked [SerializeField].
        /// </summary>
        private static void CollectRuntimeFields(Attack attack, List<string> output)
        {
            if (attack == null) return;
            foreach (FieldInfo field in GetFields(typeof(Attack)))
            {
                // Operator precedence groups this as static OR (not NonSerialized AND (public OR
                // SerializeField)); both cases are skipped, so only fields left out of the JSON
                // reach the output.
                if (field.IsStatic || !field.IsNotSerialized && (field.IsPublic || Attribute.IsDefined(field, typeof(SerializeField)))) continue;
                try
                {
                    object value = field.GetValue(attack);
                    UnityEngine.Object unityValue = value as UnityEngine.Object;
                    // Unity objects are shown by name, other values by ToString, and a null
                    // reference as the text "null".
                    string display = unityValue != null ? unityValue.name : value != null ? value.ToString() : "null";
                    output.Add(field.Name + " : " + field.FieldType.FullName + " = " + display);
                }
                catch { output.Add(field.Name + " : <unavailable>"); }
            }
        }

        /// <summary>
        /// Builds a Node for source using the declared type, not the runtime type, so only fields
        /// declared on that type and its bases are visited. Unity objects are never descended into,
        /// and scalars end the recursion.
        /// </summary>
        private static Node Capture(string name, object source, Type type, Transform root, HashSet<object> visiting, int depth)
        {
            Node result = new Node { name = name, type = type.AssemblyQualifiedName };
            // Unity's bool conversion treats a destroyed object as false, so destroyed references
            // are reported as "null" just like real nulls.
            if (source == null || source is UnityEngine.Object && !(source as UnityEngine.Object)) { result.kind = "null"; return result; }
            if (source is UnityEngine.Object unity)
            {
                result.kind = "unity"; result.objectName = unity.name;
                Component component = unity as Component; GameObject go = unity as GameObject;
                // For a component, the owning GameObject decides scope and path, and componentType
                // records the component's runtime type.
                if (component != null) { go = component.gameObject; result.componentType = component.GetType().AssemblyQualifiedName; }
                if (go != null) { result.scope = root != null && (go.transform == root || go.transform.IsChildOf(root)) ? "source" : "asset"; result.objectName = go.name; if (result.scope == "source") result.hierarchyPath = GetRelativePath(root, go.transform); }
                else result.scope = "asset";
                return result;
            }
            // Enums are stored as their numeric value widened to Int64; an enum member with value
            // 3 becomes "3", not its name.
            if (type.IsEnum) { result.kind = "enum"; result.value = Convert.ToInt64(source, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture); return result; }
            if (type == typeof(string)) { result.kind = "string"; result.value = (string)source; return result; }
            // Invariant formatting keeps output independent of the machine locale; 1.5f is written
            // as "1.5", never "1,5".
            if (type.IsPrimitive || type == typeof(decimal)) { result.kind = "scalar"; result.value = source is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : source.ToString(); return result; }
            // This check comes after the scalar cases, so leaves at depth 16 are still recorded,
            // and only containers that deep are cut off.
            if (depth >= 16) { result.kind = "unsupported"; result.value = "depth-limit"; return result; }
            bool reference = !type.IsValueType;
            // Only reference types are tracked. The set holds just the current ancestor chain, so
            // an object reached again beneath itself is marked as a cycle.
            if (reference && !visiting.Add(source)) { result.kind = "unsupported"; result.value = "reference-cycle"; return result; }
            try
            {
                if (source is IList list && type != typeof(string))
                {
                    // Covers arrays and List<T>. The element type comes from the array, or from
                    // the first generic argument (List<Foo> gives Foo), and falls back to object.
                    result.kind = "array"; Type et = type.IsArray ? type.GetElementType() : type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                    int count = Mathf.Min(list.Count, 2048);
                    for (int i = 0; i < count; i++) result.children.Add(Capture(i.ToString(CultureInfo.InvariantCulture), list[i], et, root, visiting, depth + 1));
                    // After truncation the node keeps its first 2048 children but its kind changes
                    // to "unsupported" with value "array-limit".
                    if (count != list.Count) { result.kind = "unsupported"; result.value = "array-limit"; }
                    return result;
                }
                result.kind = "object";
                foreach (FieldInfo field in GetFields(type))
                {
                    // The same rule Unity's serializer uses: skip static and [NonSerialized]
                    // fields, and keep public fields or those marked [SerializeField].
                    if (field.IsStatic || field.IsNotSerialized || !field.IsPublic && !Attribute.IsDefined(field, typeof(SerializeField))) continue;
                    object value;
                    try { value = field.GetValue(source); }
                    catch { result.children.Add(new Node { name = field.Name, type = field.FieldType.AssemblyQualifiedName, kind = "unsupported", value = "unreadable" }); continue; }
                    result.children.Add(Capture(field.Name, value, field.FieldType, root, visiting, depth + 1));
                }
                return result;
            }
            finally { if (reference) visiting.Remove(source); }
        }

        /// <summary>
        /// Walks from the type up through its base classes, stopping before object, and yields the
        /// derived fields first. DeclaredOnly lists each field once, at its declaring class, and it
        /// also picks up private fields of base classes.
        /// </summary>
        private static IEnumerable<FieldInfo> GetFields(Type type)
        {
            for (Type cursor = type; cursor != null && cursor != typeof(object); cursor = cursor.BaseType)
                foreach (FieldInfo field in cursor.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) yield return field;
        }

        /// <summary>
        /// Collects names from target upward until reaching root, then reverses them. For
        /// root/attach/trail the list ["trail", "attach"] becomes "attach/trail". The root's own
        /// name is never included.
        /// </summary>
        private static string GetRelativePath(Transform root, Transform target)
        {
            if (root == target) return string.Empty;
            List<string> names = new List<string>(); Transform t = target;
            while (t != null && t != root) { names.Add(t.name); t = t.parent; }
            names.Reverse(); return string.Join("/", names.ToArray());
        }
    }
}
