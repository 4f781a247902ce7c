// The stand-in engine's copying of objects, as Instantiate does it: the serialized fields of each
// component are copied, and references into the copied hierarchy are pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    public static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;

        /// <summary>The fields the engine serializes for a type: public or [SerializeField], not static,
        /// readonly or [NonSerialized], of a serializable type. Stand-in types keep all their data.</summary>
        public static FieldInfo[] SerializedFields(Type type)
        {
            if (s_Fields.TryGetValue(type, out var f)) return f;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (fi.IsNotSerialized || fi.IsLiteral) continue;
                    if (fi.DeclaringType.Assembly == s_EngineAssembly && !fi.DeclaringType.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(fi.DeclaringType))
                        continue;
                    if (fi.DeclaringType.Assembly == s_EngineAssembly) { list.Add(fi); continue; }
                    if (fi.IsInitOnly) continue;
                    bool marked = fi.IsPublic || fi.IsDefined(typeof(SerializeField), true) || fi.IsDefined(typeof(SerializeReference), true);
                    if (marked && IsSerializable(fi.FieldType, fi.IsDefined(typeof(SerializeReference), true))) list.Add(fi);
                }
            return s_Fields[type] = list.ToArray();
        }

        public static bool IsSerializable(Type t, bool byReference = false)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsList(t.GetElementType()) && IsSerializable(t.GetElementType(), byReference);
            if (IsList(t)) { var e = t.GetGenericArguments()[0]; return !e.IsArray && !IsList(e) && IsSerializable(e, byReference); }
            if (byReference) return !t.IsValueType;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t == typeof(object)) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return false;
            if (t.Assembly == s_EngineAssembly && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static object NewInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        /// <summary>Copies a value as the engine's serialization would: collections and serializable
        /// classes are copied, references to engine objects are mapped (or kept when not mapped).</summary>
        internal static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                // A null field stays null in the copy, while the engine's serialization gives a
                // null field of a plain serializable class a new instance.
                case null: return null;
                case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (t.IsArray)
            {
                var src = (Array)v;
                var dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), map, depth + 1), i);
                return dst;
            }
            if (IsList(t))
            {
                var dst = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) dst.Add(CopyValue(e, map, depth + 1));
                return dst;
            }
            // Each occurrence is copied on its own, so two [SerializeReference] fields that share
            // one object end up holding two separate copies, while the engine keeps them shared.
            if (depth < 10 && (t.IsValueType ? t.Assembly != s_EngineAssembly && IsSerializable(t) : IsSerializable(t)))
            {
                var copy = NewInstance(t);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return v;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
        }
    }

    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, (Vector3 pos, Quaternion rot)? place)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return CloneGameObject(go, parent, worldSpace, place, out _);
                case Component c:
                    {
                        var clone = CloneGameObject(c.gameObject, parent, worldSpace, place, out var map);
                        return map[c];
                    }
                default:
                    return CloneAsset(original);
            }
        }

        internal static Object CloneAsset(Object original)
        {
            Object copy = (Object)Serializer.NewInstance(original.GetType());
            Serializer.CopyFields(original, copy, null, 0);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so) ScriptableObject.Created(so);
            return copy;
        }

        static GameObject CloneGameObject(GameObject original, Transform parent, bool worldSpace, (Vector3 pos, Quaternion rot)? place, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var created = new List<GameObject>();
            var root = CopyTree(original, null, map, created);
            root.m_Asset = true;
            foreach (var pair in map)
                if (pair.Key is Component sc && !(sc is Transform))
                    Serializer.CopyFields(sc, pair.Value, map, 0);
            root.name = original.name + "(Clone)";
            var rt = root.transform;
            if (place.HasValue)
            {
                if (parent != null) rt.SetParent(parent, false);
                rt.position = place.Value.pos;
                rt.rotation = place.Value.rot;
            }
            else if (parent != null)
            {
                if (worldSpace) { rt.localPosition = original.transform.position; rt.localRotation = original.transform.rotation; rt.localScale = original.transform.lossyScale; }
                rt.SetParent(parent, worldSpace);
            }
            foreach (var g in created) Engine.Register(g);
            if (parent == null) Engine.AddRoot(root);
            var before = created.Select(g => (g, false)).ToList();
            root.m_Asset = false;
            Lifecycle.ApplyActiveChanges(before);
            return root;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> created)
        {
            var go = new GameObject(src.name, false);
            created.Add(go);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            map[src] = go;
            var st = src.transform; var dt = go.transform;
            map[st] = dt;
            dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            if (st is RectTransform sr && dt is RectTransform dr)
            {
                dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.pivot = sr.pivot; dr.sizeDelta = sr.sizeDelta;
            }
            if (parent != null) { dt.m_Parent = parent; parent.m_Children.Add(dt); }
            foreach (var c in src.m_Components)
            {
                if (c is Transform || !Object.IsAlive(c)) continue;
                var nc = (Component)Serializer.NewInstance(c.GetType());
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                if (nc is MonoBehaviour mb) Engine.RegisterBehaviour(mb);
                map[c] = nc;
            }
            foreach (var child in st.m_Children.ToArray())
                CopyTree(child.gameObject, dt, map, created);
            return go;
        }
    }
}
