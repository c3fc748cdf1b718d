// Stand-in for part of the Unity engine: the serializer's defaults for a new component. As in Unity, serialized
// fields (public, or [SerializeField]) of a new component are never null: strings become "", lists and arrays
// empty, and curves, events and [Serializable] classes new instances.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedDefaults
    {
        /// <summary>
        /// Nested classes are filled no deeper than this, where Unity's serializer stops at a depth
        /// of ten.
        /// </summary>
        private const int MaxDepth = 7;
        private static readonly Dictionary<Type, List<FieldInfo>> cache = new Dictionary<Type, List<FieldInfo>>();

        internal static void Fill(object target)
        {
            Fill(target, 0);
        }

        private static void Fill(object target, int depth)
        {
            if (depth > MaxDepth)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null)
                {
                    continue;
                }
                object value = DefaultFor(f.FieldType, depth);
                if (value != null)
                {
                    f.SetValue(target, value);
                }
            }
        }

        private static object DefaultFor(Type type, int depth)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 ? Array.CreateInstance(type.GetElementType(), 0) : null;
            }
            if (typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                return null;
            }
            bool serializable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)
                || type == typeof(AnimationCurve)
                || typeof(Events.UnityEventBase).IsAssignableFrom(type)
                || (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Namespace != "System" && !type.FullName.StartsWith("System."));
            if (!serializable || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                return null;
            }
            object value;
            try
            {
                value = Activator.CreateInstance(type, true);
            }
            catch (Exception)
            {
                return null;
            }
            if (!(value is System.Collections.IEnumerable) && !(value is AnimationCurve) && !(value is Events.UnityEventBase))
            {
                Fill(value, depth + 1);
            }
            return value;
        }

        private static List<FieldInfo> SerializedFields(Type type)
        {
            List<FieldInfo> list;
            if (cache.TryGetValue(type, out list))
            {
                return list;
            }
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.FieldType.IsValueType)
                    {
                        continue;
                    }
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
                    {
                        list.Add(f);
                    }
                }
            }
            cache[type] = list;
            return list;
        }
    }
}
