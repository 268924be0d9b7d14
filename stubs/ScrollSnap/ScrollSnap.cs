// Stand-in for the ScrollSnap UI component (not its code): pages are the content's children, one view width apart; it moves the content so the chosen page is centred.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollSnap : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        const float LerpSpeed = 10f;

        public class IndexEvent : UnityEvent<int> { }

        public RectTransform content;
        public IndexEvent onRelease = new IndexEvent();
        public UnityEvent onLerpComplete = new UnityEvent();

        int index;
        bool lerping;
        float dragStartX, contentStartX;

        public int CurrentIndex => index;

        RectTransform Content => content != null ? content : transform.childCount > 0 ? (RectTransform)transform.GetChild(0) : null;

        float PageWidth => ((RectTransform)transform).rect.width;

        int Clamp(int i) => Math.Max(0, Math.Min(i, (Content != null ? Content.childCount : 0) - 1));

        float XOf(int i) => -i * PageWidth;

        void SetX(float x)
        {
            var p = Content.anchoredPosition;
            p.x = x;
            Content.anchoredPosition = p;
        }

        public void MoveToIndex(int i)
        {
            index = Clamp(i);
            lerping = false;
            if (Content != null) SetX(XOf(index));
        }

        public void SnapToIndex(int i)
        {
            index = Clamp(i);
            lerping = Content != null;
        }

        public void SnapToNext() => SnapToIndex(index + 1);

        public void SnapToPrev() => SnapToIndex(index - 1);

        public void OnBeginDrag(PointerEventData eventData)
        {
            lerping = false;
            dragStartX = eventData.position.x;
            contentStartX = Content != null ? Content.anchoredPosition.x : 0;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (Content != null) SetX(contentStartX + eventData.position.x - dragStartX);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (Content == null) return;
            float w = PageWidth;
            SnapToIndex(w > 0 ? (int)Math.Round(-Content.anchoredPosition.x / w) : index);
            onRelease.Invoke(index);
        }

        void Update()
        {
            if (!lerping) return;
            float x = Content.anchoredPosition.x, goal = XOf(index);
            if (Math.Abs(goal - x) < 0.5f) {
                SetX(goal);
                lerping = false;
                onLerpComplete.Invoke();
            } else {
                SetX(x + (goal - x) * Math.Min(1f, LerpSpeed * Time.deltaTime));
            }
        }
    }
}
