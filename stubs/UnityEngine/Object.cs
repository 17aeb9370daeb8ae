// Stand-in for the Unity engine: Object, the base of engine objects (identity, a destroyed object
// equals null, Instantiate, Destroy, DontDestroyOnLoad, FindObjectsOfType).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        internal bool destroyed;
        string _name = "";

        public virtual string name { get => _name; set => _name = value; }
        public override int GetHashCode() => id;
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        /// <summary>
        /// Unity writes the full type name here, as in "Cube (UnityEngine.GameObject)", but this
        /// stub writes only the short name, as in "Cube (GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool dead(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => dead(a) || dead(b) ? dead(a) && dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !dead(o);

        public static Object Instantiate(Object original) => Serialization.Clone(original, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Serialization.Clone(original, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Serialization.Clone(original, null, null);
        internal Object CloneAsset() { var o = (Object)MemberwiseClone(); o.name = name + "(Clone)"; return o; }

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if ((object)obj != null) EngineLoop.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if ((object)obj != null) EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // When the target is not a root object, Unity logs a warning that DontDestroyOnLoad
            // only works on roots; this stub logs nothing and marks the root of the target's
            // hierarchy.
            if (go) go.transform.root.gameObject.dontDestroy = true;
        }

        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            foreach (GameObject go in EngineLoop.objects)
            {
                if (go.destroyed || !includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.comps) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
    }
}
