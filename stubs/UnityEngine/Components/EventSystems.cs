// Stand-in for Unity's UnityEngine.EventSystems (not Unity's code): pointer data, handler interfaces, UI raycasts.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems {
    public class UIBehaviour : MonoBehaviour {
    }

    public class BaseEventData {
        /// <summary>
        /// The event system argument is dropped here; Unity keeps it on the event data.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult {
        public GameObject gameObject;
        public Vector2 screenPosition;
    }

    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class EventSystem : UIBehaviour {
        static EventSystem() { EngineHost.Resetting += () => current = null; }

        public static EventSystem current { get; set; }

        GameObject selected;
        public GameObject currentSelectedGameObject { get { return selected; } }

        public void SetSelectedGameObject(GameObject go) { selected = go; }

        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (current == this) current = null; }

        // Graphics that take raycasts under the pointer, front-most first (higher canvas sorting
        // order, then later in the hierarchy).
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) {
            raycastResults.Clear();
            var hits = new List<Graphic>();
            foreach (var g in Object.FindObjectsOfType<Graphic>()) {
                if (g.enabled && g.raycastTarget && g.HitByScreenPoint(eventData.position)) hits.Add(g);
            }
            hits.Sort((a, b) => {
                int s = Graphic.SortingOrder(b).CompareTo(Graphic.SortingOrder(a));
                return s != 0 ? s : CompareHierarchy(b.transform, a.transform);
            });
            foreach (var g in hits) raycastResults.Add(new RaycastResult { gameObject = g.gameObject, screenPosition = eventData.position });
        }

        static int CompareHierarchy(Transform a, Transform b) {
            var pa = Path(a);
            var pb = Path(b);
            for (int i = 0; i < Math.Min(pa.Count, pb.Count); i++) {
                if (pa[i] != pb[i]) return pa[i].CompareTo(pb[i]);
            }
            return pa.Count.CompareTo(pb.Count);
        }

        static List<int> Path(Transform t) {
            var path = new List<int>();
            for (; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
            return path;
        }
    }
}
