// Stand-in for Unity's cameras, canvases, renderers and meshes (not Unity's code): state plus one orthographic screen mapping.

namespace UnityEngine {
    public enum RenderMode { ScreenSpaceOverlay }

    public class Camera : Behaviour {
        public float orthographicSize = 5f;

        // The enabled camera on the object named "Main Camera", else the first enabled camera.
        public static Camera main {
            get {
                Camera first = null;
                // Unity picks the camera tagged MainCamera; this stub goes by the object's name
                // instead.
                foreach (var c in Object.FindObjectsOfType<Camera>()) {
                    if (!c.enabled) continue;
                    if (c.gameObject.name == "Main Camera") return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        /// <summary>
        /// Only an orthographic mapping is done here: camera rotation is ignored and there is no
        /// perspective projection, unlike Unity.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p) {
            var c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p) {
            var c = transform.position;
            return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z);
        }
    }

    public class Canvas : Behaviour {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public int sortingOrder;
    }

    public class CanvasGroup : Behaviour {
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Renderer : Component {
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite;
    }

    public class MeshFilter : Component {
        Mesh m_Mesh;

        // As Unity: reading mesh gives this filter its own copy of a mesh it shares (e.g. after
        // Instantiate), creating an empty one when there is none.
        public Mesh mesh {
            get {
                if (m_Mesh == null) m_Mesh = new Mesh { owner = this };
                else if (m_Mesh.owner != this) m_Mesh = m_Mesh.Copy(this);
                return m_Mesh;
            }
            set { m_Mesh = value; if (value != null) value.owner = this; }
        }
    }

    public struct Bounds {
        public Vector3 center;
        public Vector3 extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
    }

    public class Mesh : Object {
        internal MeshFilter owner;
        Vector3[] m_Vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Color32[] colors32 = new Color32[0];
        public Bounds bounds;

        // Setting the vertices recalculates the bounds, as Unity does.
        public Vector3[] vertices { get { return m_Vertices; } set { m_Vertices = value ?? new Vector3[0]; RecalculateBounds(); } }

        public void Clear() {
            m_Vertices = new Vector3[0];
            triangles = new int[0];
            colors32 = new Color32[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds() {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 lo = m_Vertices[0], hi = m_Vertices[0];
            foreach (var v in m_Vertices) {
                lo = Vector3.Min(lo, v);
                hi = Vector3.Max(hi, v);
            }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        internal Mesh Copy(MeshFilter newOwner) {
            return new Mesh {
                owner = newOwner, name = name, m_Vertices = (Vector3[])m_Vertices.Clone(), triangles = (int[])triangles.Clone(),
                colors32 = (Color32[])colors32.Clone(), bounds = bounds
            };
        }
    }
}
