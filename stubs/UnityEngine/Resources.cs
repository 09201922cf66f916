// Stand-in for the Unity engine (UnityEngine): Resources. Text assets are the files under Resources/ beside the
// program; other assets have no file here and come back as blank placeholders named after their path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Caches each loaded object by path and type, and makes a new one once it is destroyed. A text
    /// asset gets its bytes from the first matching file, while other types become new blank
    /// objects. A component request returns or adds that component on the cached prefab.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<(string, Type), Object> _loaded = new Dictionary<(string, Type), Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        // An untyped load of a path without a file is taken as a prefab. A prefab is one object at
        // its path, whether it is asked for as an object, a game object or one of its components.
        public static Object Load(string path, Type systemTypeInstance)
        {
            bool component = typeof(Component).IsAssignableFrom(systemTypeInstance);
            bool prefab = (component || systemTypeInstance.IsAssignableFrom(typeof(GameObject))) && FindFile(path) == null;
            var key = (path, prefab ? typeof(GameObject) : systemTypeInstance);
            if (!_loaded.TryGetValue(key, out Object found) || !Object.IsAlive(found))
            {
                found = Create(path, prefab ? typeof(GameObject) : systemTypeInstance);
                if (found != null)
                {
                    _loaded[key] = found;
                }
            }
            return component && found is GameObject go ? go.GetComponent(systemTypeInstance) ?? go.AddComponent(systemTypeInstance) : found;
        }

        private static Object Create(string path, Type type)
        {
            string file = FindFile(path);
            if (file != null && type.IsAssignableFrom(typeof(TextAsset)))
            {
                return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            if (type == typeof(TextAsset) || type.IsAbstract && !type.IsAssignableFrom(typeof(GameObject)))
            {
                return null;
            }
            string name = Path.GetFileName(path);
            if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type))
            {
                var prefab = new GameObject(name, true);
                return typeof(Component).IsAssignableFrom(type) ? prefab.AddComponent(type) : prefab;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                so.name = name;
                return so;
            }
            if (type == typeof(Texture2D))
            {
                return new Texture2D(4, 4) { name = name };
            }
            if (type == typeof(Sprite))
            {
                Sprite sprite = Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            if (type == typeof(Material))
            {
                return new Material(Shader.Find("Standard")) { name = name };
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        private static string FindFile(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f).FirstOrDefault() : null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return new ResourceRequest { _asset = Load<T>(path) };
        }

        public static ResourceRequest LoadAsync(string path)
        {
            return new ResourceRequest { _asset = Load(path) };
        }

        /// <summary>
        /// Does nothing here, so the cache keeps returning the same object, whereas Unity frees the
        /// asset.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation();
        }

        internal static void Reset()
        {
            _loaded.Clear();
        }
    }
}
