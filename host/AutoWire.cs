using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Localization;

namespace Host
{
    /// <summary>
    /// Fills the serialized references a scene leaves unassigned, as the inspector would hold them:
    /// a project component gets the scene's instance of its type, any other component a new child
    /// named after the field; a GameObject field a new child; a [Serializable] class an instance;
    /// a LocalizedString the "Game" table's entry named after the field; an ASO_/ISO_/MNSO_ field
    /// the Resources asset of that name; another ScriptableObject field the only asset of its type.
    /// </summary>
    public static class AutoWire
    {
        private static readonly Assembly gameAssembly = typeof(Main).Assembly;
        private static readonly Dictionary<string, string> assetFolders = new Dictionary<string, string>
        {
            { "ASO_", "ArtifactSO" }, { "ISO_", "ItemSO" }, { "MNSO_", "MapNodeSO" },
        };

        /// <summary>Wires every component under the given roots (prefabs: no links to scene objects).</summary>
        public static void Wire(IEnumerable<GameObject> roots, bool isPrefab = false)
        {
            HashSet<Component> done = new HashSet<Component>();
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (GameObject root in roots.ToList())
                {
                    foreach (Component c in root.GetComponentsInChildren<Component>(true))
                    {
                        if (c is MonoBehaviour && c.GetType().Assembly == gameAssembly && done.Add(c))
                        {
                            WireComponent(c, isPrefab ? root : null);
                            changed = true;
                        }
                    }
                }
            }
        }

        public static void WireComponent(Component component, GameObject prefabRoot)
        {
            for (Type t = component.GetType(); t != null && t.Assembly == gameAssembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Hidden fields are run-time state: the inspector never set them.
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(HideInInspector)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    {
                        continue;
                    }
                    object value = f.GetValue(component);
                    object filled = Fill(f.FieldType, f.Name, value, component, prefabRoot);
                    if (!ReferenceEquals(filled, value))
                    {
                        f.SetValue(component, filled);
                    }
                }
            }
        }

        private static object Fill(Type type, string name, object value, Component owner, GameObject prefabRoot)
        {
            if (type == typeof(LocalizedString))
            {
                LocalizedString ls = value as LocalizedString;
                return ls == null || ls.IsEmpty ? new LocalizedString("Game", name) : value;
            }
            if (type == typeof(LocalizedString[]) && value is LocalizedString[] array)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    if (array[i] == null || array[i].IsEmpty)
                    {
                        array[i] = new LocalizedString("Game", name + "_" + i);
                    }
                }
                return array;
            }
            bool assigned = value is UnityEngine.Object existing ? (bool)existing : value != null;
            if (assigned)
            {
                return value;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return LoadAsset(type, name);
            }
            // An empty navigation target stays empty: a made-up selectable would take the gamepad focus.
            if (type == typeof(UnityEngine.UI.Selectable))
            {
                return value;
            }
            if (type == typeof(GameObject))
            {
                return NewChild(owner, name).gameObject;
            }
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                return NewChild(owner, name);
            }
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                if (type.Assembly == gameAssembly && prefabRoot == null)
                {
                    UnityEngine.Object inScene = Engine.FindAll(type).FirstOrDefault();
                    if (inScene != null)
                    {
                        return inScene;
                    }
                }
                if (type.Assembly == gameAssembly && prefabRoot != null)
                {
                    Component inPrefab = prefabRoot.GetComponentsInChildren<Component>(true).FirstOrDefault(type.IsInstanceOfType);
                    if (inPrefab != null)
                    {
                        return inPrefab;
                    }
                }
                return SceneKit.Add(NewChild(owner, name).gameObject, type);
            }
            if (type.IsClass && type != typeof(string) && !type.IsArray && !typeof(Delegate).IsAssignableFrom(type)
                && type.IsDefined(typeof(SerializableAttribute)) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(type);
            }
            return value;
        }

        private static Transform NewChild(Component owner, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(owner.transform, false);
            return go.transform;
        }

        /// <summary>An ASO_/ISO_/MNSO_ field names its asset; another field gets the only asset of its type.</summary>
        public static UnityEngine.Object LoadAsset(Type type, string fieldName)
        {
            foreach (KeyValuePair<string, string> prefix in assetFolders)
            {
                if (fieldName.StartsWith(prefix.Key))
                {
                    string assetName = fieldName.Substring(prefix.Key.Length);
                    return Resources.LoadAll(prefix.Value, type).FirstOrDefault(a => a.name == assetName);
                }
            }
            UnityEngine.Object[] all = Resources.LoadAll("", type);
            return all.Length == 1 ? all[0] : null;
        }
    }
}
