// Stand-in for UnityEngine.Resources (the engine is not available here): objects the host registers by path, and text assets read from the Resources folder beside the build.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly List<KeyValuePair<string, Object>> registered = new List<KeyValuePair<string, Object>>();
        private static readonly string[] TextExtensions = { ".txt", ".csv", ".json", ".bytes" };

        // A registered GameObject becomes an asset (a prefab): it is outside the scene and gets no engine messages.
        public static void Register(string path, Object obj)
        {
            var go = obj as GameObject;
            if (go != null)
                go.MarkAsset();
            registered.Add(new KeyValuePair<string, Object>(Normalize(path), obj));
        }

        public static T Load<T>(string path) where T : Object
        {
            string key = Normalize(path);
            foreach (KeyValuePair<string, Object> entry in registered)
            {
                if (entry.Key != key || !entry.Value)
                    continue;
                if (entry.Value is T)
                    return (T)entry.Value;
                var go = entry.Value as GameObject;
                T component = go != null ? go.GetComponent<T>() : null;
                if (component != null)
                    return component;
            }
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset)))
                return null;
            foreach (string extension in TextExtensions)
            {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", key + extension);
                if (File.Exists(file))
                {
                    var asset = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(key) };
                    registered.Add(new KeyValuePair<string, Object>(key, asset));
                    return (T)(Object)asset;
                }
            }
            return null;
        }

        public static Object[] LoadAll(string path)
        {
            string key = Normalize(path);
            return registered.FindAll(e => e.Value && (e.Key == key || key.Length == 0 || e.Key.StartsWith(key + "/"))).ConvertAll(e => e.Value).ToArray();
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            return EngineHost.Find(type, true);
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is freed here, and the operation comes back already finished; Unity's call
            // unloads assets that nothing references and completes over later frames.
            return new AsyncOperation { isDone = true, progress = 1f };
        }

        internal static IEnumerable<Object> All
        {
            get
            {
                foreach (KeyValuePair<string, Object> entry in registered)
                    yield return entry.Value;
            }
        }

        internal static void Clear()
        {
            registered.Clear();
        }

        private static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim('/');
        }
    }
}
