// Stand-in for part of the Unity engine: Object.Instantiate, which copies a template with its hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceRoot = original as GameObject;
            if (ReferenceEquals(sourceRoot, null) && original is Component comp)
            {
                sourceRoot = comp.gameObject;
            }
            if (ReferenceEquals(sourceRoot, null))
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<GameObject> sources = new List<GameObject>();
            GameObject cloneRoot = CloneHierarchy(sourceRoot, map, sources);
            cloneRoot.name = sourceRoot.name + "(Clone)";

            // Copy field values, remapping references inside the template onto the clone.
            foreach (GameObject src in sources)
            {
                foreach (Component c in src.components)
                {
                    Object target;
                    if (c.isDestroyed || !map.TryGetValue(c, out target))
                    {
                        continue;
                    }
                    if (c is Transform t)
                    {
                        CopyPlacement(t, (Transform)target);
                        continue;
                    }
                    if (c is Behaviour b)
                    {
                        ((Behaviour)target).enabledFlag = b.enabledFlag;
                    }
                    CopyFields(c, target, map);
                }
            }

            // Place the clone.
            Transform rootTransform = cloneRoot.transform;
            Vector3 worldPos = sourceRoot.transform.position;
            Quaternion worldRot = sourceRoot.transform.rotation;
            if (!ReferenceEquals(parent, null))
            {
                rootTransform.parentTransform = parent;
                parent.children.Add(rootTransform);
                cloneRoot.sceneName = parent.gameObject.sceneName;
                if (worldPositionStays)
                {
                    rootTransform.position = worldPos;
                    rootTransform.rotation = worldRot;
                }
            }
            if (position.HasValue)
            {
                rootTransform.position = position.Value;
            }
            if (rotation.HasValue)
            {
                rootTransform.rotation = rotation.Value;
            }

            if (cloneRoot.activeInHierarchy)
            {
                EngineLoop.OnHierarchyActiveChanged(cloneRoot, true);
            }
            Object result;
            return map.TryGetValue(original, out result) ? result : cloneRoot;
        }

        private static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map, List<GameObject> sources)
        {
            GameObject clone = new GameObject(src.name);
            clone.activeFlag = src.activeFlag;
            map[src] = clone;
            sources.Add(src);
            foreach (Component c in src.components)
            {
                if (c.isDestroyed)
                {
                    continue;
                }
                if (c is Transform)
                {
                    map[c] = clone.transform;
                }
                else
                {
                    map[c] = clone.AddComponentSilently(c.GetType());
                }
            }
            foreach (Transform child in src.transform.children)
            {
                if (child.gameObject.isDestroyed)
                {
                    continue;
                }
                GameObject childClone = CloneHierarchy(child.gameObject, map, sources);
                childClone.transform.parentTransform = clone.transform;
                clone.transform.children.Add(childClone.transform);
            }
            return clone;
        }

        private static void CopyPlacement(Transform src, Transform dst)
        {
            dst.localPosition = src.localPosition;
            dst.localRotation = src.localRotation;
            dst.localScale = src.localScale;
            if (src is RectTransform s && dst is RectTransform d)
            {
                d.anchorMin = s.anchorMin;
                d.anchorMax = s.anchorMax;
                d.pivot = s.pivot;
                d.sizeDelta = s.sizeDelta;
            }
        }

        private static List<FieldInfo> FieldsOf(Type type)
        {
            List<FieldInfo> list;
            if (fieldCache.TryGetValue(type, out list))
            {
                return list;
            }
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                // Instance fields of every access level are copied here, private ones without
                // [SerializeField] too, whereas Unity copies only serialized fields, so in a Unity
                // clone a private plain field keeps the value the clone's own initializer gave it,
                // while here it takes the template's value.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // As Unity: read-only and [NonSerialized] fields and delegates keep the clone's own values.
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    list.Add(f);
                }
            }
            fieldCache[type] = list;
            return list;
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in FieldsOf(src.GetType()))
            {
                f.SetValue(dst, MapValue(f.GetValue(src), map));
            }
        }

        internal static object MapValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (value is Events.UnityEventBase ev)
            {
                return ev.CloneWith(target =>
                {
                    Object mappedTarget;
                    return target is Object to && map.TryGetValue(to, out mappedTarget) ? mappedTarget : target;
                });
            }
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                if (array.Rank == 1 && !array.GetType().GetElementType().IsPrimitive)
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        copy.SetValue(MapValue(copy.GetValue(i), map), i);
                    }
                }
                return copy;
            }
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(type, source.Count);
                foreach (object item in source)
                {
                    copy.Add(MapValue(item, map));
                }
                return copy;
            }
            // Dictionaries are copied into the clone here, though Unity does not serialize them
            // and leaves such a field of the clone at its own initial value.
            if (value is IDictionary dict && type.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry e in dict)
                {
                    copy[MapValue(e.Key, map)] = MapValue(e.Value, map);
                }
                return copy;
            }
            // Any other reference, such as an instance of a [Serializable] class, ends up shared
            // by template and clone here, whereas Unity gives the clone its own copy of a
            // serialized nested object.
            return value;
        }
    }
}
