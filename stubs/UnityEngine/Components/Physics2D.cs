// Stand-in for Unity's 2D colliders and Physics2D queries (not Unity's code): a query hits the boxes that hold the point.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Collider2D : Behaviour {
        public Vector2 offset;

        // The collider's world box holds the point (the base collider has no area).
        internal virtual bool OverlapPoint(Vector2 point) { return false; }
    }

    public class BoxCollider2D : Collider2D {
        public Vector2 size = Vector2.one;

        // Axis-aligned box around the world positions of the box's four corners.
        internal override bool OverlapPoint(Vector2 point) {
            Vector2 h = size * 0.5f;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (var corner in new[] { new Vector2(-h.x, -h.y), new Vector2(-h.x, h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y) }) {
                Vector3 p = transform.TransformPoint(offset + corner);
                minX = Math.Min(minX, p.x); maxX = Math.Max(maxX, p.x);
                minY = Math.Min(minY, p.y); maxY = Math.Max(maxY, p.y);
            }
            return point.x >= minX && point.x <= maxX && point.y >= minY && point.y <= maxY;
        }
    }

    public struct RaycastHit2D {
        public Collider2D collider;
        public Vector2 point;
    }

    public struct Ray {
    }

    public struct RaycastHit {
    }

    public static class Physics2D {
        // A point query (the callers cast with a zero direction): enabled colliders of active
        // objects whose box holds the origin, nearest the camera (smallest z) first.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) {
            return Object.FindObjectsOfType<Collider2D>()
                .Where(c => c.enabled && c.gameObject.activeInHierarchy && c.OverlapPoint(origin))
                .OrderBy(c => c.transform.position.z)
                .Select(c => new RaycastHit2D { collider = c, point = origin })
                .ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) {
            var hits = RaycastAll(origin, direction);
            return hits.Length > 0 ? hits[0] : new RaycastHit2D();
        }
    }
}
