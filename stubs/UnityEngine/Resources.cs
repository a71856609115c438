// Stand-in for UnityEngine.Resources (Unity engine): loads the Resources folder of the output; .png -> Texture2D/Sprite, .json with "$type" -> ScriptableObject asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        // One instance per asset path (textures and ScriptableObjects), one Sprite per PNG path.
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        private static readonly Dictionary<string, Type> typesByName = new Dictionary<string, Type>();

        private static string Root
        {
            // Only the Resources folder beside the test output is read, whereas Unity merges every
            // Resources folder under Assets into one.
            get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = path.Replace('\\', '/').Trim('/');
            // Only .json and .png files are found here, the .json tried first; Unity loads any
            // imported asset type by the same extensionless path.
            foreach (string extension in new[] { ".json", ".png" })
            {
                string file = Path.Combine(Root, key + extension);
                if (File.Exists(file))
                {
                    Object asset = LoadFile(file, key, systemTypeInstance);
                    if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
                    {
                        return asset;
                    }
                }
            }
            return null;
        }

        // A folder loads every asset under it, subfolders included.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = Path.Combine(Root, path.Replace('\\', '/').Trim('/'));
            List<Object> result = new List<Object>();
            if (!Directory.Exists(folder))
            {
                return result.ToArray();
            }
            string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string file in files)
            {
                string extension = Path.GetExtension(file);
                if (extension != ".json" && extension != ".png")
                {
                    continue;
                }
                string key = Path.ChangeExtension(Path.GetRelativePath(Root, file), null).Replace('\\', '/');
                Object asset = LoadFile(file, key, systemTypeInstance);
                if (asset != null && systemTypeInstance.IsInstanceOfType(asset))
                {
                    result.Add(asset);
                }
            }
            return result.ToArray();
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return LoadAll(path, typeof(T)).Cast<T>().ToArray();
        }

        // Forgets the loaded assets so the next load reads the files again (engine reset between tests).
        internal static void ClearCache()
        {
            assets.Clear();
            sprites.Clear();
        }

        private static Object LoadFile(string file, string key, Type requested)
        {
            if (file.EndsWith(".png"))
            {
                if (!assets.TryGetValue(key, out Object texture) || texture == null)
                {
                    texture = Texture2D.FromPng(file);
                    assets[key] = texture;
                }
                if (requested != typeof(Sprite))
                {
                    return texture;
                }
                if (!sprites.TryGetValue(key, out Sprite sprite) || sprite == null)
                {
                    sprite = new Sprite((Texture2D)texture);
                    sprites[key] = sprite;
                }
                return sprite;
            }
            if (assets.TryGetValue(key, out Object cached) && cached != null)
            {
                return cached;
            }
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
            {
                JsonElement root = document.RootElement;
                if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("$type", out JsonElement typeName))
                {
                    return null;
                }
                ScriptableObject asset = ScriptableObject.CreateInstance(FindType(typeName.GetString()));
                asset.name = Path.GetFileNameWithoutExtension(file);
                // Cached before its fields are read, so assets that point at each other resolve.
                assets[key] = asset;
                SerializedFields.Fill(asset, root, ResolveAsset, 0);
                return asset;
            }
        }

        private static Object ResolveAsset(string path, Type type)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            Object asset = Load(path, type);
            if (asset == null)
            {
                Debug.LogError($"Asset not found in Resources: {path} ({type.Name})");
            }
            return asset;
        }

        private static Type FindType(string name)
        {
            if (typesByName.TryGetValue(name, out Type found))
            {
                return found;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    if ((type.Name == name || type.FullName == name) && typeof(ScriptableObject).IsAssignableFrom(type))
                    {
                        typesByName[name] = type;
                        return type;
                    }
                }
            }
            throw new InvalidOperationException("No ScriptableObject type named " + name);
        }
    }
}
