// Stand-in for the Unity engine: MonoBehaviour (script base: coroutines, Invoke) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal string methodName;
        internal object wait;
        internal int waitFrame;
        internal double waitUntil;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled, pendingWake, busy;
        internal System.Reflection.MethodInfo[] updateMethods;
        internal readonly List<Coroutine> routines = new List<Coroutine>();
        internal readonly List<(string method, double due, float repeat)> invokes = new List<(string, double, float)>();

        public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value) =>
            StartCoroutine(EngineLoop.Invoke(this, methodName, value) as IEnumerator, methodName);
        Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { methodName = methodName };
            c.stack.Push(routine);
            routines.Add(c);
            EngineLoop.Busy(this);
            EngineLoop.Advance(this, c);
            return c;
        }
        public void StopCoroutine(string methodName) { foreach (Coroutine c in routines) if (c.methodName == methodName) c.done = true; }
        public void StopAllCoroutines() { foreach (Coroutine c in routines) c.done = true; }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invokes.Add((methodName, Time.timeAsDouble + time, repeatRate));
            EngineLoop.Busy(this);
        }
    }
}
