/*
 * Deep-copies an object graph by reflection: Copy<T> opens one visited map for the whole call, and
 * the private Copy shallow-clones each object, records it, then swaps array elements and fields
 * for their own copies. Because each object is recorded before recursing, one reached twice or
 * through a cycle maps to a single copy.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DeepCopy
{
    /// <summary>
    /// Copies an object graph: every object reached through fields (public or not, inherited ones
    /// too) and array elements is copied once, so shared and circular references stay shared and
    /// circular in the copy. Strings, primitives and delegates are kept as they are.
    /// </summary>
    public static class DeepCopy
    {
        /// <summary>
        /// MemberwiseClone is protected, so it is invoked by reflection; its shallow clone already
        /// holds every field's value.
        /// </summary>
        private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);

        public static T Copy<T>(T original)
        {
            return (T)Copy((object)original, new Dictionary<object, object>(new ReferenceEqualityComparer()));
        }

        private static bool IsKeptAsIs(Type type)
        {
            return type.IsPrimitive || type == typeof(string) || type.IsEnum || typeof(Delegate).IsAssignableFrom(type);
        }

        private static object Copy(object original, IDictionary<object, object> visited)
        {
            if (original == null)
                return null;
            Type type = original.GetType();
            // The runtime type decides, so a string held in an object-typed field is kept too.
            if (IsKeptAsIs(type))
                return original;
            object copy;
            if (visited.TryGetValue(original, out copy))
                return copy;
            copy = CloneMethod.Invoke(original, null);
            // Recorded before recursing: for A pointing to B pointing back to A, copying B finds A
            // mapped and links B's copy to A's copy instead of looping.
            visited.Add(original, copy);
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                if (!IsKeptAsIs(elementType))
                {
                    Array array = (Array)copy;
                    array.ForEach((a, indices) => a.SetValue(Copy(a.GetValue(indices), visited), indices));
                }
            }
            CopyFields(original, copy, visited, type);
            return copy;
        }

        private static void CopyFields(object original, object copy, IDictionary<object, object> visited, Type type)
        {
            // Walking BaseType with DeclaredOnly reaches the private fields of base classes, which
            // GetFields on the derived type omits.
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsKeptAsIs(field.FieldType))
                        continue;
                    field.SetValue(copy, Copy(field.GetValue(original), visited));
                }
            }
        }
    }
}
