// Stand-in for the Unity engine: the serialized-field rules shared by Instantiate (copying a clone's
// fields) and Resources (filling prefab fields from JSON).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serialization
    {
        /// <summary>
        /// Copies stop at depth 7 here, counting array and list levels too, while Unity's
        /// serializer stops at ten levels of nesting.
        /// </summary>
        const int MaxDepth = 7;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// Public fields without [NonSerialized] and [SerializeField] private ones, of serializable kinds.
        internal static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fs)) return fs;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static bool Plain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && t.Namespace == "UnityEngine");
        internal static Type Element(Type t) =>
            t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        static bool Custom(Type t) =>
            (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsGenericType && !t.IsEnum && !t.IsPrimitive
            && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        static bool Serializable(Type t)
        {
            Type e = Element(t);
            if (e != null) return Element(e) == null && Serializable(e);
            return Plain(t) || typeof(Object).IsAssignableFrom(t) || Custom(t);
        }

        internal static object Create(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        /// Copies a serialized value; objects found in map (the cloned hierarchy) are replaced by their clones.
        /// Like the engine, a null string, list, array or serializable class comes back empty, not null.
        static object Copy(object v, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (v is Object o) return map != null && map.TryGetValue(o, out Object m) ? m : o;
            if (v == null)
            {
                if (declared == typeof(string)) return "";
                if (declared.IsArray) return Array.CreateInstance(declared.GetElementType(), 0);
                if (Element(declared) != null) return Activator.CreateInstance(declared);
                if (!Custom(declared) || depth >= MaxDepth) return null;
                v = Create(declared);
            }
            // A value of a derived class keeps its runtime type here, while Unity serializes a
            // plain class by the field's declared type, so a clone there gets the base class.
            Type t = v.GetType();
            if (Plain(t)) return v;
            Type e = Element(t);
            if (t.IsArray)
            {
                var a = (Array)v;
                Array r = Array.CreateInstance(e, a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), e, map, depth + 1), i);
                return r;
            }
            if (e != null)
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (object x in (IList)v) r.Add(Copy(x, e, map, depth + 1));
                return r;
            }
            if (!Custom(t) || depth >= MaxDepth) return null;
            object n = Create(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in Fields(dst.GetType())) f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, depth));
        }

        /// Instantiate: clones a GameObject (or a component's GameObject) with children and components.
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            EngineLoop.defer++;
            try
            {
                GameObject root = Tree(src, map);
                root.name = src.name + "(Clone)";
                root.transform.lp = position ?? src.transform.position;
                root.transform.lr = rotation ?? src.transform.rotation;
                foreach (var kv in map)
                    if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, map);
            }
            finally { EngineLoop.defer--; }
            EngineLoop.Flush();
            return map[original];
        }

        static GameObject Tree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            g.activeSelf_ = src.activeSelf_;
            Transform t = g.transform, st = src.transform;
            map[src] = g;
            map[st] = t;
            t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
            foreach (Component c in src.comps.ToArray())
                if (!(c is Transform) && !c.destroyed) map[c] = g.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform ch in st.children)
            {
                Transform ct = Tree(ch.gameObject, map).transform;
                ct._parent = t;
                t.children.Add(ct);
            }
            return g;
        }
    }
}
