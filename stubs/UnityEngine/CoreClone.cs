// Stand-in for UnityEngine.Object.Instantiate: copies a GameObject tree with its components and
// their serialized field values (Unity's rules: public or [SerializeField]; the engine's own
// components copy all but [NonSerialized] state); references into the copied tree point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class CloneUtility
    {
        private static readonly Assembly engineAssembly = typeof(Object).Assembly;

        public static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation = null)
        {
            if (original is ScriptableObject so)
            {
                ScriptableObject copy = (ScriptableObject)so.ShallowCopy();
                copy.NewInstanceId();
                copy.name = so.name + "(Clone)";
                FixFields(copy, new Dictionary<object, object> { { so, copy } });
                return copy;
            }
            GameObject sourceRoot = original is Component component ? component.gameObject : (GameObject)original;
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject clone = null;
            Engine.BuildDeferred(() =>
            {
                clone = CopyTree(sourceRoot, map);
                clone.name = sourceRoot.name + "(Clone)";
                foreach (object copy in map.Values.ToList())
                {
                    if (copy is Component c)
                    {
                        FixFields(c, map);
                    }
                }
                Transform t = clone.transform;
                Vector3 worldPosition = sourceRoot.transform.position;
                t.parentRef = null;
                if (parent != null)
                {
                    t.parentRef = parent;
                    parent.children.Add(t);
                }
                else
                {
                    clone.sceneHandle = SceneManagement.SceneManager.ActiveHandle;
                }
                if (position.HasValue)
                {
                    t.position = position.Value;
                }
                else if (worldSpace)
                {
                    t.position = worldPosition;
                }
                if (rotation.HasValue)
                {
                    t.rotation = rotation.Value;
                }
                foreach (Component c in Engine.Descendants(clone).SelectMany(g => g.components))
                {
                    Engine.OnComponentAdded(c);
                }
            });
            return original is Component ? (Object)map[original] : clone;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name, true);
            copy.activeSelfValue = source.activeSelfValue;
            copy.tag = source.tag;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                if (c.isDestroyed)
                {
                    continue;
                }
                Component cc = (Component)c.ShallowCopy();
                cc.NewInstanceId();
                cc.gameObjectRef = copy;
                map[c] = cc;
                copy.components.Add(cc);
                if (cc is RectTransform rt)
                {
                    copy.SetTransform(rt);
                    rt.children = new List<Transform>();
                }
            }
            foreach (Transform child in source.transform.children)
            {
                if (child.gameObject.isDestroyed)
                {
                    continue;
                }
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.parentRef = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        private static IEnumerable<FieldInfo> InstanceFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return f;
                }
            }
        }

        private static bool IsSerialized(FieldInfo f)
        {
            if (f.IsDefined(typeof(NonSerializedAttribute), false))
            {
                return false;
            }
            if (f.DeclaringType.Assembly == engineAssembly)
            {
                return true;
            }
            return f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
        }

        private static void FixFields(object target, Dictionary<object, object> map)
        {
            object fresh = null;
            foreach (FieldInfo f in InstanceFields(target.GetType()))
            {
                if (f.FieldType == typeof(GameObject) && f.Name == "gameObjectRef" || target is Transform && (f.Name == "parentRef" || f.Name == "children"))
                {
                    continue;
                }
                if (IsSerialized(f))
                {
                    f.SetValue(target, Remap(f.GetValue(target), map));
                }
                else
                {
                    fresh ??= CreateFresh(target.GetType());
                    if (fresh != null)
                    {
                        f.SetValue(target, f.GetValue(fresh));
                    }
                }
            }
        }

        private static object CreateFresh(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static object Remap(object value, Dictionary<object, object> map)
        {
            // A null field of a plain [Serializable] class stays null in the copy here, whereas
            // Unity's serializer fills such a field with a new instance.
            if (value == null || value is string || value is Type || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return value;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out object copy) ? copy : value;
            }
            // References shared between plain serializable objects stay shared in the copy through
            // this map; Unity, short of [SerializeReference], gives each field its own copy.
            if (map.TryGetValue(value, out object known) && !value.GetType().IsValueType)
            {
                return known;
            }
            Type type = value.GetType();
            // Public delegate fields are copied here, with their targets moved to the copies;
            // Unity does not serialize delegates, so its clone holds the field's initial value
            // instead.
            if (value is Delegate del)
            {
                Delegate result = null;
                foreach (Delegate d in del.GetInvocationList())
                {
                    Delegate mapped = d;
                    if (d.Target is Object target && map.TryGetValue(target, out object newTarget))
                    {
                        mapped = Delegate.CreateDelegate(d.GetType(), newTarget, d.Method);
                    }
                    result = Delegate.Combine(result, mapped);
                }
                return result;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            // Public Dictionary fields are deep-copied here, though Unity's serializer skips
            // dictionaries and leaves the clone's field at its initial value.
            if (value is IDictionary dict && type.IsGenericType)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (DictionaryEntry e in dict)
                {
                    copy[e.Key] = Remap(e.Value, map);
                }
                return copy;
            }
            if (type.IsValueType)
            {
                if (type.IsPrimitive || type.Namespace == "UnityEngine" && type.Assembly == engineAssembly && !InstanceFields(type).Any(f => !f.FieldType.IsValueType))
                {
                    return value;
                }
                object boxed = value;
                FixFields(boxed, map);
                return boxed;
            }
            if (type.GetCustomAttribute<SerializableAttribute>() != null || type.Assembly == engineAssembly)
            {
                object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
                map[value] = copy;
                FixFields(copy, map);
                return copy;
            }
            // A field whose class lacks [Serializable] keeps the original's reference here, so
            // both objects share it; Unity does not serialize such a field, so its clone gets the
            // initial value.
            return value;
        }
    }
}
