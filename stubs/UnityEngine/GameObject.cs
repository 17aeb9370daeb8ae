// Stand-in for the Unity engine: GameObject (active state, tag, layer, components, Find, messages).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal Transform _transform;
        internal bool activeSelf_ = true, inScene, dontDestroy;
        /// <summary>
        /// Any int is accepted here; Unity rejects layers outside 0 to 31 with an error.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted as a tag here; Unity fails on tags not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            inScene = EngineLoop.templating == 0;
            if (inScene) EngineLoop.objects.Add(this);
            _transform = (Transform)Attach(new Transform());
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy => activeSelf_ && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy);
        public bool active { get => activeInHierarchy; set => SetActive(value); }
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            bool was = activeInHierarchy;
            activeSelf_ = value;
            if (inScene && was != activeInHierarchy) EngineLoop.ActiveChanged(this, !was);
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            comps.Add(c);
            Serialization.CopyFields(c, c, null);
            if (c is Collider col && inScene) EngineLoop.colliders.Add(col);
            if (c is Rigidbody body && inScene) Physics.bodies.Add(body);
            if (c is MonoBehaviour b && inScene)
            {
                EngineLoop.Register(b);
                if (activeInHierarchy) EngineLoop.Activate(b);
            }
            return c;
        }
        public Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type, true));
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => comps.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() { foreach (Component c in comps) if (c is T t && !c.destroyed) return t; return default; }
        public Component GetComponent(string type) => comps.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        public T[] GetComponents<T>() => comps.Where(c => !c.destroyed).OfType<T>().ToArray();

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform ch in _transform.children.ToArray())
                foreach (GameObject g in ch.gameObject.Tree(includeInactive)) yield return g;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t._parent)
                if (t.gameObject.activeInHierarchy) { T c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default;
        }

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            if (!activeInHierarchy) return;
            if (!Receive(methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        internal bool Receive(string methodName, object value)
        {
            bool got = false;
            foreach (MonoBehaviour b in comps.OfType<MonoBehaviour>().ToArray())
                if (!b.destroyed && EngineLoop.Call(b, methodName, value)) got = true;
            return got;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] p = name.Trim('/').Split(new[] { '/' }, 2);
                foreach (GameObject g in EngineLoop.objects)
                    if (!g.destroyed && g._transform._parent == null && g.name == p[0] && g.activeInHierarchy)
                    {
                        Transform t = g._transform.Find(p[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            return EngineLoop.objects.FirstOrDefault(g => !g.destroyed && g.name == name && g.activeInHierarchy);
        }
        /// <summary>
        /// An undefined tag simply matches nothing here, unlike Unity, which throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineLoop.objects.Where(g => !g.destroyed && g.tag == tag && g.activeInHierarchy).ToArray();
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
    }
}
