// Stand-in for Unity's UnityEngine.Transform and RectTransform (not Unity's code): hierarchy and TRS math, anchored UI rects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component, IEnumerable {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 _localPosition;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public virtual Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// The loop runs over a copy of the child list made when it starts, so adding or
        /// reparenting children inside a foreach does not change that loop. Unity's enumerator
        /// reads children by index as it goes and can skip some.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays) {
            if (ReferenceEquals(p, _parent)) return;
            for (var t = p; t != null; t = t._parent)
                if (t == this) { Debug.LogError("SetParent would make " + name + " its own ancestor"); return; }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            var before = gameObject.ActiveSet();
            _parent?.children.Remove(this);
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays) {
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                position = pos;
            }
            EngineHost.Activation(gameObject, before);
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);
        public void SetSiblingIndex(int index) {
            if (_parent == null) return;
            var l = _parent.children;
            l.Remove(this);
            l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
        }

        public Transform Find(string n) {
            var t = this;
            foreach (var part in n.Split('/')) {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public Matrix4x4 localToWorldMatrix {
            get {
                var m = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return _parent == null ? m : _parent.localToWorldMatrix * m;
            }
        }
        // Inverted per level and per scale axis, as Unity does: a zero scale axis maps to 0 and the others still map.
        public Matrix4x4 worldToLocalMatrix {
            get {
                var s = localScale;
                var m = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Div(1, s.x), Div(1, s.y), Div(1, s.z)))
                    * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(localRotation), Vector3.one)
                    * Matrix4x4.TRS(-localPosition, Quaternion.identity, Vector3.one);
                return _parent == null ? m : m * _parent.worldToLocalMatrix;
            }
        }
        public Vector3 position {
            get => _parent == null ? localPosition : _parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        /// <summary>
        /// Local scales are multiplied component by component and rotation is ignored. Unity
        /// derives lossyScale from the world matrix, so the two differ under a rotated parent with
        /// non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);

        internal virtual void CopyLocal(Transform to) {
            to._localPosition = _localPosition;
            to.localRotation = localRotation;
            to.localScale = localScale;
        }
    }

    // localPosition follows anchoredPosition from the anchors and pivot in the parent's rect, as in Unity.
    public class RectTransform : Transform {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        float z;

        Rect ParentRect => _parent is RectTransform p ? p.rect : default;
        Vector2 AnchorReference {
            get {
                var pr = ParentRect;
                return pr.min + Vector2.Scale(pr.size, anchorMin + Vector2.Scale(anchorMax - anchorMin, pivot));
            }
        }
        public Rect rect {
            get {
                var size = Vector2.Scale(ParentRect.size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
        public override Vector3 localPosition {
            get { var p = AnchorReference + anchoredPosition; return new Vector3(p.x, p.y, z); }
            set { anchoredPosition = (Vector2)value - AnchorReference; z = value.z; }
        }
        public Vector2 offsetMin {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set {
                var d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        internal override void CopyLocal(Transform to) {
            base.CopyLocal(to);
            if (!(to is RectTransform r)) return;
            r.anchorMin = anchorMin; r.anchorMax = anchorMax; r.pivot = pivot;
            r.anchoredPosition = anchoredPosition; r.sizeDelta = sizeDelta; r.z = z;
        }
    }
}
