// Stand-in for Unity's UnityEngine.UI components (not Unity's code): graphics, buttons, toggles, fields, scroll and grid.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public class Graphic : UIBehaviour {
        Color m_Color = Color.white;
        public bool raycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        // The outermost enabled canvas above this graphic, or null when a disabled canvas or a
        // CanvasGroup that blocks raycasts is on the way.
        internal Canvas RaycastCanvas() {
            Canvas canvas = null;
            for (var t = transform; t != null; t = t.parent) {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts) return null;
                var c = t.GetComponent<Canvas>();
                if (c != null) {
                    if (!c.enabled) return null;
                    canvas = c;
                }
            }
            return canvas;
        }

        internal bool HitByScreenPoint(Vector2 screen) {
            var rt = transform as RectTransform;
            var canvas = RaycastCanvas();
            if (rt == null || canvas == null) return false;
            Vector3 world = canvas.renderMode != RenderMode.ScreenSpaceOverlay && canvas.worldCamera != null
                ? canvas.worldCamera.ScreenToWorldPoint(screen) : (Vector3)screen;
            return rt.rect.Contains(rt.InverseTransformPoint(world));
        }

        internal static int SortingOrder(Graphic g) {
            var c = g.RaycastCanvas();
            return c != null ? c.sortingOrder : 0;
        }
    }

    public class MaskableGraphic : Graphic {
    }

    public class Image : MaskableGraphic {
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic {
        public Texture texture;
    }

    public class Text : MaskableGraphic {
        string m_Text = "";
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    /// <summary>
    /// This Mask has an empty body: it clips neither the drawing nor the hit testing of child
    /// graphics, unlike Unity's Mask, which does both.
    /// </summary>
    public class Mask : UIBehaviour {
    }

    public class Selectable : UIBehaviour {
        public bool interactable = true;

        // As Unity: a CanvasGroup above with interactable off makes the control non-interactable.
        public bool IsInteractable() {
            if (!interactable || !enabled || !gameObject.activeInHierarchy) return false;
            for (var t = transform; t != null; t = t.parent) {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>
        /// The event's button is ignored, so any pointer button clicks it here, whereas Unity's
        /// Button reacts only to the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) {
            if (IsInteractable()) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler {
        public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn {
            get { return m_IsOn; }
            set {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// As with Button, any pointer button flips the toggle here, while Unity's Toggle answers
        /// only the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) {
            if (IsInteractable()) isOn = !isOn;
        }
    }

    public class InputField : Selectable, IPointerClickHandler {
        public class OnChangeEvent : UnityEvent<string> { }

        string m_Text = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text {
            get { return m_Text; }
            set {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }

        // Focused while it is the event system's selected object (a click selects it).
        public bool isFocused {
            get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject; }
        }

        public virtual void OnPointerClick(PointerEventData eventData) {
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class ScrollRect : UIBehaviour {
        public RectTransform content;
    }

    public class GridLayoutGroup : UIBehaviour {
        public Vector2 cellSize = new Vector2(100, 100);
    }
}
