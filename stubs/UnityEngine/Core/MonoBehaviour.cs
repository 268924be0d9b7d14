// Stand-in for Unity's UnityEngine.MonoBehaviour, coroutines and yield instructions (not Unity's code): life cycle run by EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class MonoBehaviour : Behaviour {
        internal bool awoken, started, onEnabled;
        internal readonly List<Coroutine> routines = new List<Coroutine>();
        internal readonly List<(string name, float due, int frame)> invokes = new List<(string, float, int)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal void Activate() {
            if (destroyed) return;
            if (!awoken) { awoken = true; Send("Awake"); }
            if (_enabled && !onEnabled && !destroyed && gameObject.activeInHierarchy) { onEnabled = true; Send("OnEnable"); }
        }

        internal void Deactivate(bool stopRoutines) {
            if (onEnabled) { onEnabled = false; Send("OnDisable"); }
            if (stopRoutines) StopAllCoroutines();
        }

        // Calls a message by name (any access level, declared on this class or a base below MonoBehaviour).
        internal void Send(string message, params object[] args) {
            var key = (GetType(), message);
            if (!methods.TryGetValue(key, out var m)) {
                for (var t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length <= 1);
                methods[key] = m;
            }
            if (m == null) return;
            try {
                // Any message that returns an enumerator runs as a coroutine here, Update and
                // LateUpdate included, whereas Unity does not accept coroutine forms of messages
                // such as Update.
                if (m.Invoke(this, m.GetParameters().Length == 0 ? null : args) is IEnumerator e) StartCoroutine(e);
            } catch (TargetInvocationException ex) {
                Debug.LogException(ex.InnerException ?? ex);
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (!gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            routines.Add(c);
            c.Step();
            return c;
        }
        public void StopAllCoroutines() { foreach (var c in routines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time, Time.frameCount));
        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.name == methodName);

        internal void RunInvokes() {
            foreach (var i in invokes.Where(i => i.due <= Time.time + 1e-5f && i.frame < Time.frameCount).ToList())
                if (!destroyed && invokes.Remove(i)) Send(i.name);
        }

        internal void RunCoroutines() {
            foreach (var c in routines.ToArray()) if (!c.done && c.Ready) c.Step();
        }

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // As in Unity, a custom instruction is itself an enumerator that keeps going while keepWaiting.
    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class AsyncOperation : YieldInstruction {
        internal string scene;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction {
        readonly MonoBehaviour owner;
                readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        int frame;
        float until;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator root) { this.owner = owner; stack.Push(root); }

        internal bool Ready {
            get {
                if (wait is Coroutine co) return co.done;
                if (Time.frameCount <= frame) return false;
                if (wait is WaitForSeconds) return Time.time >= until - 1e-5f;
                if (wait is AsyncOperation op) return op.isDone;
                return true;
            }
        }

        internal void Step() {
            while (!done && stack.Count > 0) {
                var e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); } catch (Exception ex) { Debug.LogException(ex); Stop(); return; }
                if (done) return;
                if (!more) { stack.Pop(); continue; }
                if (e.Current is IEnumerator nested) { stack.Push(nested); continue; }
                wait = e.Current;
                frame = Time.frameCount;
                if (wait is WaitForSeconds w) until = Time.time + w.seconds;
                return;
            }
            Stop();
        }

        internal void Stop() { done = true; owner.routines.Remove(this); }
    }
}
