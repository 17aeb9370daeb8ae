// Stand-in for the Unity engine: the frame loop that plays the engine's part (stand-in only API: Step, Run,
// Reset, see the README): lifecycle messages, the physics step (contacts and moving bodies, see Physics),
// coroutines, Invoke timers, end-of-frame destruction, scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        public static float frameTime = 1f / 60f;
        public static event Action onReset;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        // behaviours not started yet, those with FixedUpdate / Update / LateUpdate, those with coroutines or Invokes
        static readonly List<MonoBehaviour> unstarted = new List<MonoBehaviour>(), busy = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour>[] updaters = { new List<MonoBehaviour>(), new List<MonoBehaviour>(), new List<MonoBehaviour>() };
        internal static int templating, defer;
        internal static readonly List<(string name, bool additive, AsyncOperation op)> loads = new List<(string, bool, AsyncOperation)>();
        static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        static readonly List<(Object obj, double due)> destroyQueue = new List<(Object, double)>();
        static readonly List<Action> callbacks = new List<Action>();

        public static void addFrameCallback(Action callback) => callbacks.Add(callback);

        public static void Run(float seconds)
        {
            double start = Time.unscaledTimeAsDouble;
            while (!Application.quitting && (seconds <= 0 || Time.unscaledTimeAsDouble - start < seconds - 1e-6)) Step();
        }

        public static void Step()
        {
            LoadScenes();
            // Time always advances by exactly frameTime per step here, while Unity measures each
            // real frame, so delta time never varies.
            Time.Advance(frameTime);
            for (int i = 0; i < unstarted.Count; i++)
            {
                MonoBehaviour b = unstarted[i];
                if (!b.started && b.awoken && !b.destroyed && b.isActiveAndEnabled) { b.started = true; Call(b, "Start", null); }
            }
            unstarted.RemoveAll(b => b.started || b.destroyed);
            // FixedUpdate and the physics step run exactly once per frame here; Unity runs them
            // zero or several times per frame to keep a fixed timestep.
            Each(0);
            Physics.Step(Time.deltaTime);
            Each(1);
            Routines();
            int n = busy.Count;
            for (int i = 0; i < n; i++) Invokes(busy[i]);
            foreach (Action cb in callbacks.ToArray())
            {
                try { cb(); } catch (Exception e) { Debug.LogException(e); }
            }
            Each(2);
            for (var due = DueDestroys(); due.Count > 0; due = DueDestroys()) foreach (Object o in due) DestroyNow(o);
            LoadScenes();
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            foreach (List<MonoBehaviour> l in updaters) l.RemoveAll(b => b.destroyed);
            busy.RemoveAll(b => !(b.busy = !b.destroyed && (b.routines.Count > 0 || b.invokes.Count > 0)));
            colliders.RemoveAll(c => c.destroyed);
            Physics.bodies.RemoveAll(r => r.destroyed);
        }

        public static void Reset()
        {
            foreach (GameObject g in objects)
            {
                g.destroyed = true;
                foreach (Component c in g.comps) c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); colliders.Clear(); pending.Clear(); destroyQueue.Clear(); loads.Clear();
            unstarted.Clear(); busy.Clear(); foreach (List<MonoBehaviour> l in updaters) l.Clear();
            Physics.Reset(); Shader.globals.Clear();
            defer = templating = 0;
            Time.Reset(); Input.Reset(); Resources.Reset(); PlayerPrefs.Load(); Application.Reset(); Screen.Reset();
            onReset?.Invoke();
        }

        static readonly string[] updateMessages = { "FixedUpdate", "Update", "LateUpdate" };
        static readonly Dictionary<Type, MethodInfo[]> updateMethodsByType = new Dictionary<Type, MethodInfo[]>();

        internal static void Register(MonoBehaviour b)
        {
            behaviours.Add(b);
            unstarted.Add(b);
            if (!updateMethodsByType.TryGetValue(b.GetType(), out b.updateMethods))
                updateMethodsByType[b.GetType()] = b.updateMethods = Array.ConvertAll(updateMessages, message => Pick(b.GetType(), message, null, out bool arg) is MethodInfo m && !arg ? m : null);
            for (int k = 0; k < 3; k++) if (b.updateMethods[k] != null) updaters[k].Add(b);
        }
        internal static void Busy(MonoBehaviour b)
        {
            if (!b.busy && b.gameObject.inScene) { b.busy = true; busy.Add(b); }
        }

        /// Sends FixedUpdate (0), Update (1) or LateUpdate (2) to the started, active and enabled behaviours that have it.
        static void Each(int message)
        {
            List<MonoBehaviour> list = updaters[message];
            int n = list.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour b = list[i];
                if (b.started && !b.destroyed && b.isActiveAndEnabled) Run(b, b.updateMethods[message], false, null);
            }
        }

        // ---- lifecycle ----
        internal static void Activate(MonoBehaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (defer > 0)
            {
                if (!b.pendingWake) { b.pendingWake = true; pending.Add(b); }
                return;
            }
            if (!b.awoken) { b.awoken = true; Call(b, "Awake", null); }
            if (b.enabled && !b.onEnabled && !b.destroyed && b.gameObject.activeInHierarchy) { b.onEnabled = true; Call(b, "OnEnable", null); }
        }

        internal static void Deactivate(MonoBehaviour b, bool stopRoutines)
        {
            if (b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable", null); }
            if (stopRoutines) foreach (Coroutine c in b.routines) c.done = true;
        }

        internal static void Flush()
        {
            if (defer > 0) return;
            while (pending.Count > 0)
            {
                MonoBehaviour[] list = pending.ToArray();
                pending.Clear();
                foreach (MonoBehaviour b in list) { b.pendingWake = false; Activate(b); }
            }
        }

        static IEnumerable<GameObject> Changing(GameObject g)
        {
            yield return g;
            foreach (Transform c in g.transform.children.ToArray())
                if (c.gameObject.activeSelf_) foreach (GameObject x in Changing(c.gameObject)) yield return x;
        }
        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (GameObject g in Changing(go).ToList())
                foreach (MonoBehaviour b in g.comps.OfType<MonoBehaviour>().ToArray())
                {
                    if (nowActive) Activate(b); else Deactivate(b, true);
                }
        }

        // ---- destruction ----
        internal static void QueueDestroy(Object o, float t) => destroyQueue.Add((o, t > 0 ? Time.timeAsDouble + t : double.MinValue));
        static List<Object> DueDestroys()
        {
            var due = destroyQueue.Where(d => d.due <= Time.timeAsDouble).Select(d => d.obj).ToList();
            destroyQueue.RemoveAll(d => d.due <= Time.timeAsDouble);
            return due;
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                if (!g.inScene) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
                Transform t = g.transform;
                t._parent?.children.Remove(t);
                t._parent = null;
                List<GameObject> tree = g.Tree(true).ToList();
                foreach (GameObject x in tree) foreach (MonoBehaviour b in x.comps.OfType<MonoBehaviour>().ToArray()) Deactivate(b, true);
                foreach (GameObject x in tree)
                    foreach (MonoBehaviour b in x.comps.OfType<MonoBehaviour>().ToArray())
                        if (b.awoken) Call(b, "OnDestroy", null);
                foreach (GameObject x in tree)
                {
                    x.destroyed = true;
                    foreach (Component c in x.comps) Gone(c);
                }
            }
            else if (o is Component c)
            {
                // A Transform is skipped without any message here; Unity logs an error and leaves
                // it in place.
                if (c is Transform) return;
                if (!c.gameObject.inScene) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
                if (c is MonoBehaviour b)
                {
                    Deactivate(b, true);
                    if (b.awoken) Call(b, "OnDestroy", null);
                }
                Gone(c);
                c.gameObject.comps.Remove(c);
            }
            else o.destroyed = true;
        }
        static void Gone(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour b) { foreach (Coroutine r in b.routines) r.done = true; b.invokes.Clear(); }
        }

        // ---- scenes ----
        static void LoadScenes()
        {
            while (loads.Count > 0)
            {
                var l = loads[0];
                loads.RemoveAt(0);
                if (!l.additive)
                {
                    foreach (GameObject g in objects.ToArray())
                        if (!g.destroyed && g.transform._parent == null && !g.dontDestroy) DestroyNow(g);
                    Application.loadedLevelName = l.name;
                }
                defer++;
                try { Application.sceneBuilder?.Invoke(l.name, l.additive); }
                catch (Exception e) { Debug.LogException(e); }
                finally { defer--; }
                Flush();
                Console.WriteLine("[engine] loaded scene " + l.name);
                // Asynchronous loads finish in the same step as synchronous ones here; Unity loads
                // them in the background over later frames.
                if (l.op != null) l.op.isDone = true;
            }
        }

        // ---- coroutines and timers ----
        static void Routines()
        {
            int n = busy.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour b = busy[i];
                if (b.destroyed || b.routines.Count == 0) continue;
                foreach (Coroutine c in b.routines.ToArray())
                    if (!c.done && Ready(c)) Advance(b, c);
                b.routines.RemoveAll(c => c.done);
            }
        }

        static bool Ready(Coroutine c)
        {
            object w = c.wait;
            if (w is Coroutine co) return co.done;
            if (w is AsyncOperation op) return op.isDone;
            // Apart from coroutines, AsyncOperation and WaitForSeconds, every yielded value, null
            // included, resumes on the next frame here, whereas Unity resumes WaitForEndOfFrame at
            // the end of the same frame and WaitForFixedUpdate after the next physics step.
            if (c.waitFrame >= Time.frameCount) return false;
            return !(w is WaitForSeconds) || Time.timeAsDouble >= c.waitUntil - 1e-9;
        }

        internal static void Advance(MonoBehaviour b, Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count > 0) continue;
                    c.done = true;
                    // A coroutine waiting on this one resumes in the same frame, as in the engine.
                    foreach (MonoBehaviour o in busy.ToArray())
                        foreach (Coroutine r in o.routines.ToArray())
                            if (!r.done && r.wait == c) Advance(o, r);
                    return;
                }
                object y = e.Current;
                if (y is IEnumerator inner) { c.stack.Push(inner); continue; }
                c.wait = y;
                c.waitFrame = Time.frameCount;
                c.waitUntil = y is WaitForSeconds w ? Time.timeAsDouble + w.seconds : 0;
                return;
            }
        }

        static void Invokes(MonoBehaviour b)
        {
            if (b.destroyed || b.invokes.Count == 0) return;
            foreach (var iv in b.invokes.Where(i => i.due <= Time.timeAsDouble + 1e-9).ToList())
            {
                int k = b.invokes.IndexOf(iv);
                if (k < 0 || b.destroyed) continue;
                if (iv.repeat > 0) b.invokes[k] = (iv.method, iv.due + iv.repeat, iv.repeat);
                else b.invokes.RemoveAt(k);
                if (!Call(b, iv.method, null)) Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + iv.method + " couldn't be called.");
            }
        }

        // ---- script methods by name ----
        static readonly Dictionary<(Type, string), (MethodInfo m, Type p)[]> methods = new Dictionary<(Type, string), (MethodInfo, Type)[]>();

        static MethodInfo Pick(Type type, string name, object value, out bool withArg)
        {
            if (!methods.TryGetValue((type, name), out var ms))
            {
                ms = new (MethodInfo, Type)[0];
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    ms = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1)
                        .Select(m => (m, m.GetParameters().Select(p => p.ParameterType).FirstOrDefault())).ToArray();
                    if (ms.Length > 0) break;
                }
                methods[(type, name)] = ms;
            }
            withArg = true;
            if (value != null) foreach (var x in ms) if (x.p != null && x.p.IsInstanceOfType(value)) return x.m;
            withArg = false;
            foreach (var x in ms) if (x.p == null) return x.m;
            withArg = true;
            if (value == null) foreach (var x in ms) if (!x.p.IsValueType) return x.m;
            return null;
        }

        /// Calls a script method by name; a returned IEnumerator runs as a coroutine. False when there is no such method.
        internal static bool Call(MonoBehaviour b, string name, object value)
        {
            MethodInfo m = Pick(b.GetType(), name, value, out bool withArg);
            if (m == null) return false;
            if (Run(b, m, withArg, value) is IEnumerator e) b.StartCoroutine(e);
            return true;
        }
        internal static object Invoke(MonoBehaviour b, string name, object value)
        {
            MethodInfo m = Pick(b.GetType(), name, value, out bool withArg);
            return m == null ? null : Run(b, m, withArg, value);
        }
        static object Run(MonoBehaviour b, MethodInfo m, bool withArg, object value)
        {
            try { return m.Invoke(b, withArg ? new[] { value } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }
    }
}
