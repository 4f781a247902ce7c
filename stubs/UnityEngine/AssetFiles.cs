// The stand-in engine's asset files: how a file under Resources/ becomes an object, and the
// blank placeholders that stand for art and for scene-wired references that no file sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine.StandIn
{
    public static class AssetFiles
    {
        static readonly HashSet<string> s_Images = new HashSet<string> { ".png", ".jpg", ".jpeg", ".psd", ".tga", ".tif", ".bmp", ".exr" };
        static readonly HashSet<string> s_Sounds = new HashSet<string> { ".wav", ".mp3", ".ogg", ".aif", ".aiff" };

        /// <summary>Reads one file as the requested type, or null where the file is not of that type.</summary>
        public static Object Read(string file, Type requested)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            if (requested == typeof(TextAsset)) return Named(new TextAsset(File.ReadAllBytes(file)), name);
            if (s_Images.Contains(ext))
            {
                // An image file becomes a blank 4x4 Texture2D or a blank Sprite named after the
                // file, and none of its pixels are read. Unity imports the image's pixels and size
                // instead.
                if (requested.IsAssignableFrom(typeof(Texture2D))) return Named(new Texture2D(), name);
                if (requested == typeof(Sprite)) return Named(new Sprite(), name);
                return null;
            }
            // A sound file becomes a one-second, single-channel AudioClip named after the file,
            // and no samples are read. Unity imports the audio data instead.
            if (s_Sounds.Contains(ext)) return requested.IsAssignableFrom(typeof(AudioClip)) ? Named(new AudioClip(), name) : null;
            if (ext == ".json" || ext == ".prefab" || ext == ".asset")
            {
                JObject j;
                try { j = JObject.Parse(File.ReadAllText(file)); }
                catch (Newtonsoft.Json.JsonException) { j = null; }
                if (j != null && j["$type"] != null)
                {
                    var t = Types.Find((string)j["$type"]);
                    if (t == null) { Debug.LogError($"{file}: no type named {(string)j["$type"]}"); return null; }
                    if (!requested.IsAssignableFrom(t)) return requested == typeof(Object) ? null : null;
                    // A file naming a component type is a prefab of that one component.
                    if (typeof(Component).IsAssignableFrom(t))
                        return Prefabs.Build(new JObject { ["name"] = (string)j["name"] ?? name, ["components"] = new JArray(j) }, name).GetComponent(t);
                    var obj = (Object)Serializer.NewInstance(t);
                    obj.name = (string)j["name"] ?? name;
                    JsonFields.Apply(obj, j, null);
                    Placeholders.FillSerialized(obj, null, 0);
                    if (obj is ScriptableObject so) ScriptableObject.Created(so);
                    else Engine.s_Assets.Add(obj);
                    return obj;
                }
                if (j != null && (j["components"] != null || j["children"] != null))
                {
                    if (!requested.IsAssignableFrom(typeof(GameObject)) && !typeof(Component).IsAssignableFrom(requested)) return null;
                    var root = Prefabs.Build(j, name);
                    if (typeof(Component).IsAssignableFrom(requested)) return root.GetComponent(requested);
                    return root;
                }
            }
            if (requested == typeof(Object) || requested.IsAssignableFrom(typeof(TextAsset)))
                return Named(new TextAsset(File.ReadAllBytes(file)), name);
            return null;
        }

        static Object Named(Object o, string name) { o.name = name; return o; }
    }

    /// <summary>Prefab files: a GameObject tree with components and their field values.</summary>
    public static class Prefabs
    {
        public static GameObject Build(JObject j, string name)
        {
            var pending = new List<(Component, JObject)>();
            var root = BuildNode(j, null, name, pending);
            root.m_Asset = true;
            foreach (var (c, cj) in pending) JsonFields.Apply(c, cj, root);
            foreach (var (c, _) in pending) Placeholders.FillSerialized(c, c.transform, 0);
            return root;
        }

        static GameObject BuildNode(JObject j, Transform parent, string defaultName, List<(Component, JObject)> pending)
        {
            var go = new GameObject((string)j["name"] ?? defaultName, false);
            if (parent == null) go.m_Asset = true;
            else { go.transform.m_Parent = parent; parent.m_Children.Add(go.transform); }
            if (j["active"] != null) go.m_ActiveSelf = (bool)j["active"];
            if (j["tag"] != null) go.tag = (string)j["tag"];
            if (j["layer"] != null) go.layer = (int)j["layer"];
            if (j["transform"] is JObject tj) JsonFields.Apply(go.transform, tj, null);
            if (j["components"] is JArray comps)
                foreach (JObject cj in comps)
                {
                    var t = Types.Find((string)cj["$type"]);
                    if (t == null) { Debug.LogError($"Prefab {go.name}: no component type named {(string)cj["$type"]}"); continue; }
                    var c = go.GetComponent(t) is Component have && t == typeof(Transform) ? have : Lifecycle.AddComponent(go, t, false);
                    if (c != null) pending.Add((c, cj));
                }
            if (j["children"] is JArray children)
                foreach (JObject cj in children) BuildNode(cj, go.transform, "GameObject", pending);
            return go;
        }
    }

    /// <summary>Sets an object's fields (or settable properties) from a JSON object.</summary>
    public static class JsonFields
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static void Apply(object target, JObject j, GameObject root)
        {
            foreach (var p in j.Properties())
            {
                if (p.Name.StartsWith("$") || (target is Object && p.Name == "name" && !(target is Component))) continue;
                var f = FindField(target.GetType(), p.Name);
                if (f != null)
                {
                    f.SetValue(target, Convert(p.Value, f.FieldType, root));
                    // A reference the file sets to null stays empty, as an unassigned one in a scene.
                    if (p.Value.Type == JTokenType.Null) Placeholders.s_LeftNull.GetOrCreateValue(target).Add(f.Name);
                    continue;
                }
                var prop = FindProperty(target.GetType(), p.Name);
                if (prop != null) { prop.SetValue(target, Convert(p.Value, prop.PropertyType, root)); continue; }
                Debug.LogWarning($"{target.GetType().Name} has no field named {p.Name}");
            }
        }

        static FieldInfo FindField(Type t, string n)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
            {
                var f = t.GetField(n, All | BindingFlags.DeclaredOnly);
                if (f != null && !f.IsInitOnly) return f;
            }
            return null;
        }

        static PropertyInfo FindProperty(Type t, string n)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
            {
                var p = t.GetProperty(n, All | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static float[] Floats(JToken tok, params string[] keys)
        {
            if (tok is JArray a) return a.Select(x => (float)x).ToArray();
            return keys.Select(k => tok[k] != null ? (float)tok[k] : float.NaN).ToArray();
        }

        public static object Convert(JToken tok, Type t, GameObject root)
        {
            if (tok == null || tok.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return tok.Type == JTokenType.String ? (string)tok : tok.ToString(Newtonsoft.Json.Formatting.None);
            if (t.IsEnum)
                return tok.Type == JTokenType.String ? Enum.Parse(t, (string)tok, true) : Enum.ToObject(t, (long)tok);
            if (t.IsPrimitive || t == typeof(decimal)) return tok.ToObject(t);
            if (t == typeof(Vector2)) { var f = Floats(tok, "x", "y"); return new Vector2(f[0], f[1]); }
            if (t == typeof(Vector3)) { var f = Floats(tok, "x", "y", "z"); return new Vector3(f[0], f[1], f.Length > 2 && !float.IsNaN(f[2]) ? f[2] : 0); }
            if (t == typeof(Vector4)) { var f = Floats(tok, "x", "y", "z", "w"); return new Vector4(f[0], f[1], f[2], f[3]); }
            if (t == typeof(Vector2Int)) { var f = Floats(tok, "x", "y"); return new Vector2Int((int)f[0], (int)f[1]); }
            if (t == typeof(Quaternion))
            {
                var f = Floats(tok, "x", "y", "z", "w");
                return f.Length == 3 || float.IsNaN(f[3]) ? Quaternion.Euler(f[0], f[1], f[2]) : new Quaternion(f[0], f[1], f[2], f[3]);
            }
            if (t == typeof(Color) || t == typeof(Color32))
            {
                Color c;
                if (tok.Type == JTokenType.String) ColorUtility.TryParseHtmlString((string)tok, out c);
                else { var f = Floats(tok, "r", "g", "b", "a"); c = new Color(f[0], f[1], f[2], f.Length > 3 && !float.IsNaN(f[3]) ? f[3] : 1f); }
                return t == typeof(Color) ? (object)c : (Color32)c;
            }
            if (t == typeof(Rect)) { var f = Floats(tok, "x", "y", "width", "height"); return new Rect(f[0], f[1], f[2], f[3]); }
            if (typeof(Object).IsAssignableFrom(t)) return Reference((string)tok, t, root);
            if (t.IsArray && tok is JArray arr)
            {
                var e = t.GetElementType();
                var a = Array.CreateInstance(e, arr.Count);
                for (int i = 0; i < arr.Count; i++) a.SetValue(Convert(arr[i], e, root), i);
                return a;
            }
            if (Serializer.IsList(t) && tok is JArray larr)
            {
                var e = t.GetGenericArguments()[0];
                var l = (IList)Activator.CreateInstance(t);
                foreach (var x in larr) l.Add(Convert(x, e, root));
                return l;
            }
            if (tok is JObject jo && !t.IsGenericType && !t.IsInterface && !t.IsAbstract)
            {
                var o = Serializer.NewInstance(t);
                Apply(o, jo, root);
                return o;
            }
            return tok.ToObject(t);
        }

        /// <summary>An asset reference: "#Child/Path" inside the prefab being read, else a Resources path.</summary>
        static Object Reference(string path, Type t, GameObject root)
        {
            if (string.IsNullOrEmpty(path)) return null;
            if (path.StartsWith("#"))
            {
                if (root == null) return null;
                string rel = path.Substring(1).Trim('/');
                var tr = rel.Length == 0 ? root.transform : root.transform.Find(rel);
                if (tr == null) { Debug.LogWarning($"Prefab {root.name}: no child {rel}"); return null; }
                if (t == typeof(GameObject) || t == typeof(Object)) return tr.gameObject;
                return tr.gameObject.GetComponent(t);
            }
            if (typeof(Component).IsAssignableFrom(t)) return Resources.Load(path, t);
            return Resources.Load(path, t) ?? (Placeholders.IsArt(t) ? Placeholders.Blank(t, Path.GetFileName(path)) : null);
        }
    }

    /// <summary>Blank placeholders: missing art, and scene-wired references that nothing sets.</summary>
    public static class Placeholders
    {
        internal static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>> s_LeftNull = new System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>>();
        static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>
        {
            [typeof(Collider)] = typeof(BoxCollider),
            [typeof(Collider2D)] = typeof(BoxCollider2D),
            [typeof(Renderer)] = typeof(MeshRenderer),
            [typeof(Texture)] = typeof(Texture2D),
        };

        public static bool IsArt(Type t) => typeof(Texture).IsAssignableFrom(t) || t == typeof(Sprite) || t == typeof(AudioClip)
            || t == typeof(Material) || t == typeof(Font) || t == typeof(Mesh) || t == typeof(Shader) || t == typeof(TextAsset);

        public static Object Blank(Type t, string name)
        {
            if (s_Concrete.TryGetValue(t, out var c)) t = c;
            Object o;
            if (t == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else if (t == typeof(Texture2D)) o = new Texture2D();
            else if (typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract) o = ScriptableObject.CreateInstance(t);
            else if (t.IsAbstract || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject)) return null;
            else o = (Object)Serializer.NewInstance(t);
            o.name = name;
            return o;
        }

        /// <summary>Fills the serialized fields that hold nothing: strings are empty, collections and
        /// serializable classes get empty instances; engine-object references get a blank placeholder (a child object named
        /// after the field with that component, when a parent is given; a blank asset otherwise).</summary>
        public static void FillSerialized(object target, Transform parent, int depth)
        {
            foreach (var f in Serializer.SerializedFields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == typeof(Object).Assembly) continue;
                var v = f.GetValue(target);
                var t = f.FieldType;
                if (v is Object uo && Object.IsAlive(uo)) continue;
                if (v == null && s_LeftNull.TryGetValue(target, out var left) && left.Contains(f.Name)) continue;
                if (v != null && !(v is Object))
                {
                    // Values a file set: their own unset fields, and those of their elements, are
                    // filled the same way.
                    if (depth < 5) foreach (var e in v is IList list ? list.Cast<object>() : new[] { v }) FillValue(e, parent, depth + 1);
                    continue;
                }
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (Serializer.IsList(t)) f.SetValue(target, Activator.CreateInstance(t));
                else if (typeof(Object).IsAssignableFrom(t)) f.SetValue(target, Wire(t, f.Name, parent, depth));
                else if (!t.IsValueType && depth < 5)
                {
                    var o = Serializer.NewInstance(t);
                    FillSerialized(o, parent, depth + 1);
                    f.SetValue(target, o);
                }
            }
        }

        static void FillValue(object v, Transform parent, int depth)
        {
            if (v == null || v is Object || v is string) return;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t.IsValueType || !Serializer.IsSerializable(t)) return;
            FillSerialized(v, parent, depth);
        }

        static Object Wire(Type t, string name, Transform parent, int depth)
        {
            if (s_Concrete.TryGetValue(t, out var c)) t = c;
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                if (parent == null || depth > 2 || t.IsAbstract) return null;
                var existing = parent.Find(name);
                GameObject go;
                if (existing != null) go = existing.gameObject;
                else
                {
                    go = new GameObject(name, false);
                    go.transform.m_Parent = parent; parent.m_Children.Add(go.transform);
                    if (!parent.root.gameObject.m_Asset) Engine.Register(go);
                }
                if (t == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(t)) return go.transform;
                var comp = go.GetComponent(t) ?? Lifecycle.AddComponent(go, t, !parent.root.gameObject.m_Asset);
                if (comp != null && comp.GetType().Assembly != typeof(Object).Assembly) FillSerialized(comp, go.transform, depth + 1);
                return comp;
            }
            return Blank(t, name);
        }
    }
}
