// Stand-in for UnityEngine.Resources: assets are read from the project's Resources/ folders.
// A TextAsset is any text file; a ScriptableObject is a JSON file naming its "$type" and the
// fields it sets; a prefab is a JSON file with "components" and "children". Art, sounds and
// other media load as blank placeholders named after the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        static List<string> s_Roots;
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

        /// <summary>The Resources folders searched, in order. By default the "Resources" folder beside the
        /// nearest Game.csproj above the working folder or the program, then every "*/Resources" folder
        /// in that folder.</summary>
        public static List<string> Roots
        {
            get
            {
                if (s_Roots == null)
                {
                    s_Roots = new List<string>();
                    var env = Environment.GetEnvironmentVariable("STANDIN_RESOURCES");
                    if (!string.IsNullOrEmpty(env)) s_Roots.AddRange(env.Split(Path.PathSeparator));
                    else
                    {
                        string dir = FindProjectRoot(Directory.GetCurrentDirectory()) ?? FindProjectRoot(AppContext.BaseDirectory);
                        if (dir != null)
                            foreach (var part in Directory.GetDirectories(dir).OrderBy(d => d, StringComparer.Ordinal).Prepend(dir))
                                if (Directory.Exists(Path.Combine(part, "Resources"))) s_Roots.Add(Path.Combine(part, "Resources"));
                    }
                }
                return s_Roots;
            }
        }

        static string FindProjectRoot(string start)
        {
            for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "Game.csproj"))) return d.FullName;
            return null;
        }

        internal static void ClearCache() => s_Cache.Clear();

        static IEnumerable<string> Candidates(string path)
        {
            path = path.Replace('\\', '/').TrimStart('/');
            foreach (var root in Roots)
            {
                string full = Path.Combine(root, path);
                string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
                if (!Directory.Exists(dir)) continue;
                foreach (var f in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (f.EndsWith(".meta")) continue;
                    var n = Path.GetFileName(f);
                    if (n == file || Path.GetFileNameWithoutExtension(n) == file) yield return f;
                }
            }
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (path == null) return null;
            if (s_Cache.TryGetValue((path, type), out var cached) && Object.IsAlive(cached)) return cached;
            foreach (var file in Candidates(path))
            {
                var asset = AssetFiles.Read(file, type);
                if (asset != null)
                {
                    s_Cache[(path, type)] = asset;
                    return asset;
                }
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type type)
        {
            var list = new List<Object>();
            path = (path ?? "").Replace('\\', '/').Trim('/');
            foreach (var root in Roots)
            {
                string dir = Path.Combine(root, path);
                if (!Directory.Exists(dir)) continue;
                foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    if (f.EndsWith(".meta")) continue;
                    string rel = Path.GetRelativePath(root, f).Replace('\\', '/');
                    rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                    var a = Load(rel, type);
                    if (a != null && !list.Contains(a)) list.Add(a);
                }
            }
            return list.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        /// <summary>
        /// The asset is loaded synchronously, before this returns, rather than in the background as
        /// in Unity.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest { asset = Load(path, type) };
        /// <summary>
        /// The body is empty, so nothing is released and a cached asset stays in the cache; Unity
        /// unloads the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// Nothing is unloaded and the cache is not cleared; the returned operation is only
        /// created, where Unity frees assets that nothing references.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)GetBuiltinResource(typeof(T), path);
        public static Object GetBuiltinResource(Type type, string path) => Placeholders.Blank(type, path);
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);
    }
}
