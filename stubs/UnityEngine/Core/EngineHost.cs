// Stand-in host for the Unity engine loop (not Unity's code): tests and the example drive frames, input, scenes and prefabs here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public static class EngineHost {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
        static string pendingScene;
        internal static bool inFrame;
        internal static string activeScene = "";

        // Raised once per frame after Update, for library tickers; both events survive Reset().
        public static event Action FrameUpdate;
        public static event Action Resetting;
        public static bool QuitRequested { get; internal set; }
        public static readonly List<string> OpenedUrls = new List<string>();
        public static readonly List<Exception> Errors = new List<Exception>();

        public static void Reset() {
            foreach (var g in objects.ToArray()) DestroyNow(g, false);
            objects.Clear();
            pendingDestroy.Clear(); prefabs.Clear(); scenes.Clear(); loads.Clear();
            pendingScene = null; activeScene = ""; inFrame = false;
            QuitRequested = false; OpenedUrls.Clear(); Errors.Clear();
            Resources.Clear(); Input.Clear(); Time.Reset(); Screen.Reset();
            // After each reset the platform reads Android, a fixed value, unlike Unity, where it
            // reports the platform the player is running on.
            Application.platform = RuntimePlatform.Android;
            Resetting?.Invoke();
        }

        public static void RegisterScene(string name, Action builder) => scenes[name] = builder;

        // The prefab leaves the scene: not found, not active in hierarchy; only its copies run. Register it before
        // adding MonoBehaviours so that none of its own Awake/OnEnable run.
        public static void RegisterPrefab(string path, GameObject prefab) {
            if (prefab.transform.parent != null) prefab.transform.SetParent(null, false);
            prefab.prefab = true;
            prefabs[path] = prefab;
        }

        // Activates a scene now (outside a frame), as the player does with the first scene.
        public static void LoadScene(string name) => ActivateScene(name);

        public static void Run(float seconds) {
            int n = (int)Math.Ceiling(seconds / FrameTime - 1e-3);
            for (int i = 0; i < n; i++) Frame();
        }

        public static void Frame() {
            inFrame = true;
            try {
                Time.Advance();
                if (pendingScene != null) { var s = pendingScene; pendingScene = null; ActivateScene(s); }
                foreach (var op in loads.ToArray()) {
                    // Loading progress here moves in fixed steps of 0.3 a frame rather than
                    // following real loading work as in Unity: 0 becomes 0.3, 0.6, then 0.9, and
                    // on the next frame the scene activates if allowed, so an allowed load
                    // finishes on its fourth frame.
                    if (op.progress < 0.9f) op.progress = Math.Min(0.9f, op.progress + 0.3f);
                    else if (op.allowSceneActivation) { loads.Remove(op); ActivateScene(op.scene); op.progress = 1; op.isDone = true; }
                }
                foreach (var mb in Live())
                    if (!mb.started && mb.awoken && mb.isActiveAndEnabled) { mb.started = true; mb.Send("Start"); }
                foreach (var mb in Live()) if (mb.started && mb.isActiveAndEnabled) mb.Send("Update");
                foreach (var g in objects.ToArray())
                    foreach (var mb in g.components.OfType<MonoBehaviour>().Where(m => m.invokes.Count > 0).ToArray()) mb.RunInvokes();
                foreach (var mb in Live()) if (mb.routines.Count > 0) mb.RunCoroutines();
                if (FrameUpdate != null)
                    foreach (Action a in FrameUpdate.GetInvocationList()) {
                        try { a(); } catch (Exception e) { Debug.LogException(e); }
                    }
                foreach (var mb in Live()) if (mb.started && mb.isActiveAndEnabled) mb.Send("LateUpdate");
                while (pendingDestroy.Count > 0) {
                    var o = pendingDestroy[0];
                    pendingDestroy.RemoveAt(0);
                    DestroyNow(o, true);
                }
                Input.EndFrame();
            } finally { inFrame = false; }
        }

        static IEnumerable<MonoBehaviour> Live() => objects.ToArray().Where(g => g.activeInHierarchy)
            .SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray()).Where(m => !m.destroyed);

        public static void SetMousePosition(Vector2 position) => Input.mouse = position;
        public static void MouseDown(Vector2 position, int button = 0) {
            Input.mouse = position; Input.held[button] = true; Input.down[button] = true;
        }
        public static void MouseUp(Vector2 position, int button = 0) {
            Input.mouse = position; Input.held[button] = false; Input.up[button] = true;
        }
        // Touches stay until changed: after each frame Began/Moved become Stationary and Ended/Canceled go away.
        // The first touch also drives the mouse, as on a phone.
        public static void SetTouches(params Touch[] touches) {
            Input.touchList.Clear();
            Input.touchList.AddRange(touches);
            if (touches.Length == 0) return;
            var t = touches[0];
            if (t.phase == TouchPhase.Began) MouseDown(t.position);
            else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) MouseUp(t.position);
            else SetMousePosition(t.position);
        }
        public static void ClearTouches() => Input.touchList.Clear();
        public static void KeyDown(KeyCode key) { Input.keys.Add(key); Input.keysDown.Add(key); }
        public static void KeyUp(KeyCode key) { Input.keys.Remove(key); Input.keysUp.Add(key); }

        public static void SendPause(bool paused) => Broadcast("OnApplicationPause", paused);
        public static void SendFocus(bool focused) => Broadcast("OnApplicationFocus", focused);
        public static void SendQuit() => Broadcast("OnApplicationQuit");
        static void Broadcast(string message, params object[] args) {
            foreach (var mb in Live().ToList()) if (mb.awoken) mb.Send(message, args);
        }

        internal static void RequestLoad(string name) {
            if (inFrame) pendingScene = name; else ActivateScene(name);
        }
        internal static AsyncOperation LoadAsync(string name) {
            var op = new AsyncOperation { scene = name };
            loads.Add(op);
            return op;
        }
        static void ActivateScene(string name) {
            // The current scene's objects are destroyed before the name is looked up, so an
            // unregistered name leaves an empty scene, whereas Unity refuses to load a scene it
            // doesn't know and keeps the current one.
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.transform.parent == null && !g.prefab && !g.keep) DestroyNow(g, true);
            activeScene = name;
            if (scenes.TryGetValue(name, out var build)) build();
            else Debug.LogWarning("No scene named '" + name + "' is registered with EngineHost; it loads empty.");
        }

        internal static void Activation(GameObject root, HashSet<GameObject> before) {
            foreach (var g in root.Tree()) {
                bool now = g.activeInHierarchy;
                if (now == before.Contains(g)) continue;
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray()) {
                    if (g.activeInHierarchy != now) break;
                    if (now) mb.Activate(); else mb.Deactivate(true);
                }
            }
        }

        internal static void DestroyNow(Object o, bool callbacks) {
            if (o == null) return;
            if (o is Transform) { Debug.LogError("Can't destroy a Transform; destroy its GameObject instead."); return; }
            if (o is Component c) {
                if (c is MonoBehaviour m) {
                    if (callbacks) { m.Deactivate(true); if (m.awoken) m.Send("OnDestroy"); }
                    m.StopAllCoroutines(); m.invokes.Clear();
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                return;
            }
            if (o is GameObject go) {
                var tree = go.Tree();
                var behaviours = tree.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
                if (callbacks) {
                    foreach (var m in behaviours) m.Deactivate(true);
                    foreach (var m in behaviours) if (m.awoken && !m.destroyed) m.Send("OnDestroy");
                }
                go.transform._parent?.children.Remove(go.transform);
                go.transform._parent = null;
                foreach (var g in tree) {
                    foreach (var k in g.components) k.destroyed = true;
                    g.destroyed = true;
                    objects.Remove(g);
                }
                foreach (var m in behaviours) { m.StopAllCoroutines(); m.invokes.Clear(); }
                return;
            }
            o.destroyed = true;
        }
    }
}
