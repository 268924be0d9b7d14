// Stand-in for Unity's UnityEngine.Object, GameObject, Component and Behaviour (not Unity's code): objects, hierarchy, components, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        internal bool destroyed;
        string _name = "";
        public virtual string name { get => _name; set => _name = value; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        public static void Destroy(Object obj) {
            if (Dead(obj)) return;
            // Outside a running frame the object is destroyed at once, with its callbacks, whereas
            // Unity always defers Destroy to the end of the current frame.
            if (EngineHost.inFrame) EngineHost.pendingDestroy.Add(obj); else EngineHost.DestroyNow(obj, true);
        }

        public static void DontDestroyOnLoad(Object target) {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null) Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects: " + go.name);
            else go.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Scan(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Scan(typeof(T)).Cast<T>().ToArray();
        static IEnumerable<Object> Scan(Type type) => EngineHost.objects.ToArray().Where(g => g.activeInHierarchy)
            .SelectMany(g => type.IsInstanceOfType(g) ? new Object[] { g } : g.components.Where(type.IsInstanceOfType).Cast<Object>());

        public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, null, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Copy(original, parent, worldPositionStays);

        static Object Copy(Object original, Transform parent, bool stays) {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null) {
                // A plain Object gets only a shallow member copy, so lists and arrays it holds
                // stay shared with the original, whereas Unity's Instantiate copies such an object
                // by serialization.
                var o = (Object)original.MemberwiseClone();
                o.name = original.name + "(Clone)";
                return o;
            }
            var map = new Dictionary<object, object>();
            var copy = CopyTree(go, map);
            copy.name = go.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            Transform tr = copy.transform, ot = go.transform;
            if (parent == null || stays) {
                tr.localRotation = ot.rotation;
                tr.localScale = ot.lossyScale;
                tr.localPosition = ot.position;
            }
            if (parent != null) tr.SetParent(parent, stays);
            foreach (var g in copy.Tree())
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                    if (g.activeInHierarchy) mb.Activate();
            return original is Component ? (Object)map[original] : copy;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map) {
            var g = new GameObject(src.name, src.transform is RectTransform);
            g._activeSelf = src._activeSelf;
            src.transform.CopyLocal(g.transform);
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (var c in src.components)
                if (!(c is Transform)) { var k = Component.Make(c.GetType(), g); g.components.Add(k); map[c] = k; }
            foreach (var ch in src.transform.children) {
                var cg = CopyTree(ch.gameObject, map);
                cg.transform._parent = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        // Every instance field of the class chain except the engine's own bookkeeping; references into the copied
        // hierarchy point at the copies, lists/arrays are new lists, events start without runtime listeners.
        static void CopyFields(Component from, object to, Dictionary<object, object> map) {
            // All instance fields are copied here, private unmarked ones too, whereas Unity's
            // Instantiate copies only serialized fields and leaves the others at the values a new
            // instance starts with.
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType) {
                if (t == typeof(MonoBehaviour)) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(to, Remap(f.GetValue(from), map));
            }
        }

        static object Remap(object v, Dictionary<object, object> map) {
            if (v == null || v is string) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : v;
            if (v is Array a) {
                var c = (Array)a.Clone();
                if (a.Rank == 1) for (int i = 0; i < a.Length; i++) c.SetValue(Remap(a.GetValue(i), map), i);
                return c;
            }
            var type = v.GetType();
            if (v is IList l && type.IsGenericType) {
                var c = (IList)Activator.CreateInstance(type);
                foreach (var e in l) c.Add(Remap(e, map));
                return c;
            }
            for (var t = type; t != null; t = t.BaseType)
                if (t.Namespace == "UnityEngine.Events") return Activator.CreateInstance(type);
            return v;
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true, keep, prefab;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) {
            Init(name, components.Any(t => typeof(RectTransform).IsAssignableFrom(t)));
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool rect) { Init(name, rect); }
        void Init(string n, bool rect) {
            name = n;
            _transform = (Transform)Component.Make(rect ? typeof(RectTransform) : typeof(Transform), this);
            components.Add(_transform);
            EngineHost.objects.Add(this);
        }

        public Transform transform => _transform;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy =>
            !destroyed && _activeSelf && (_transform._parent == null ? !prefab : _transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            if (_activeSelf == value || destroyed) return;
            var before = ActiveSet();
            _activeSelf = value;
            EngineHost.Activation(this, before);
        }

        internal List<GameObject> Tree() { var l = new List<GameObject>(); Collect(l); return l; }
        void Collect(List<GameObject> l) {
            l.Add(this);
            foreach (var c in _transform.children) c.gameObject.Collect(l);
        }
        internal HashSet<GameObject> ActiveSet() => new HashSet<GameObject>(Tree().Where(g => g.activeInHierarchy));

        public static GameObject Find(string name) {
            if (name == null) return null;
            bool rootOnly = name.StartsWith("/");
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var g in EngineHost.objects) {
                if (g.name != first || !g.activeInHierarchy || (rootOnly && g._transform._parent != null)) continue;
                if (slash < 0) return g;
                var t = g._transform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) {
            if (typeof(Transform).IsAssignableFrom(type)) {
                if (type == typeof(RectTransform)) MakeRect();
                return _transform;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in rc.types)
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);
            var c = Component.Make(type, this);
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
            return c;
        }

        void MakeRect() {
            var old = _transform;
            if (old is RectTransform) return;
            var rt = (RectTransform)Component.Make(typeof(RectTransform), this);
            rt._parent = old._parent;
            if (rt._parent != null) rt._parent.children[rt._parent.children.IndexOf(old)] = rt;
            rt.children.AddRange(old.children);
            foreach (var ch in rt.children) ch._parent = rt;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            components[components.IndexOf(old)] = rt;
            _transform = rt;
            old.destroyed = true;
            rt.localPosition = old.localPosition;
        }

        public T GetComponent<T>() {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        public T GetComponentInParent<T>() {
            // Inactive objects are searched as well, while Unity's GetComponentInParent skips
            // inactive GameObjects unless told to include them.
            for (var t = _transform; t != null; t = t._parent)
                foreach (var c in t.gameObject.components) if (c is T r) return r;
            return default;
        }
    }

    public class Component : Object {
        internal static GameObject creating;
        GameObject _go;
        public Component() { _go = creating; }
        internal static Component Make(Type type, GameObject owner) {
            creating = owner;
            try {
                var c = (Component)Activator.CreateInstance(type, true);
                c._go = owner;
                return c;
            } finally { creating = null; }
        }

        public GameObject gameObject => _go;
        public Transform transform => _go?._transform;
        public override string name { get => _go?.name; set { if (_go != null) _go.name = value; } }
        public T GetComponent<T>() => _go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component {
        internal bool _enabled = true;
        public bool enabled {
            get => _enabled;
            set {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && gameObject != null && gameObject.activeInHierarchy) {
                    if (value) mb.Activate(); else mb.Deactivate(false);
                }
            }
        }
        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy;
    }
}
