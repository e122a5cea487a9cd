// Stand-in for the Unity engine, written from this plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // What Instantiate copies of a script (a MonoBehaviour or ScriptableObject declared outside the
    // engine), as the engine's serializer does: the script's fields start as in a new object (its
    // constructor and field initialisers), then each serialized field (public or [SerializeField],
    // neither readonly nor [NonSerialized], of a type the engine serializes) takes the original's value.
    // Such values are copied by value: [Serializable] plain classes and structs field by field, lists
    // and arrays element by element, down to the engine's depth limit; object references stay as they
    // are (Instantiate then points those inside the copied hierarchy at their copies).
    internal static class Serialization
    {
        private const int MaxDepth = 10;
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static bool IsEngineType(Type type)
        {
            return type.Assembly == typeof(Object).Assembly;
        }

        internal static void CopyScriptFields(Object original, Object copy)
        {
            Type type = original.GetType();
            if (IsEngineType(type))
            {
                return;
            }
            // A new object of the type, only read from: it never joins the live objects.
            Object fresh = (Object)Activator.CreateInstance(type, true);
            Object.s_live.RemoveAt(Object.s_live.LastIndexOf(fresh));
            fresh.m_destroyed = true;
            for (Type t = type; !IsEngineType(t); t = t.BaseType)
            {
                CopyFields(t, original, copy, fresh, 0);
            }
        }

        // Sets each field that type declares on target: the source's value copied when serialized,
        // otherwise the value that a new object holds.
        private static void CopyFields(Type type, object source, object target, object fresh, int depth)
        {
            foreach (FieldInfo field in type.GetFields(Fields))
            {
                if (IsSerialized(field))
                {
                    field.SetValue(target, Copy(field.GetValue(source), depth));
                }
                else if (fresh != null)
                {
                    field.SetValue(target, field.GetValue(fresh));
                }
            }
        }

        private static bool IsSerialized(FieldInfo field)
        {
            return !field.IsInitOnly && !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                && IsSerializable(field.FieldType);
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || IsEngineType(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            return type.IsSerializable && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type)
                && (type.Namespace == null || !type.Namespace.StartsWith("System", StringComparison.Ordinal));
        }

        private static object Copy(object value, int depth)
        {
            if (value == null || value is string || value is Object)
            {
                return value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum)
            {
                return value;
            }
            if (IsEngineType(type))
            {
                // The engine's own value types and classes (colours, vectors, gradients) as they are.
                return type.IsValueType ? value : s_memberwiseClone.Invoke(value, null);
            }
            if (value is Array array)
            {
                Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    arrayCopy.SetValue(Copy(array.GetValue(i), depth), i);
                }
                return arrayCopy;
            }
            if (value is IList list)
            {
                IList listCopy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                {
                    listCopy.Add(Copy(item, depth));
                }
                return listCopy;
            }
            object copy = New(type);
            if (depth < MaxDepth)
            {
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    CopyFields(t, value, copy, null, depth + 1);
                }
            }
            return copy;
        }

        // A plain object as the engine makes one: through its parameterless constructor when it has
        // one, otherwise with its fields cleared.
        private static object New(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
