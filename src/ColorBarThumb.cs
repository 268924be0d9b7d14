/*
 * Lets the thumb be dragged on its own. Each drag maps the pointer into the parent's local space,
 * clamps x to 0..parent GetWidth(), and moves only the thumb's world x, keeping its y. Begin and
 * end drag do nothing, and no color value or event comes from here.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ColorBarThumb : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
        GameObject parent = this.transform.parent.gameObject;
        RectTransform parentRect = (RectTransform)parent.transform;

        Vector2 pos = parent.transform.worldToLocalMatrix.MultiplyPoint(eventData.position);

        Vector2 thumbPosition = new Vector2(pos.x, pos.y);

        if (pos.x < 0)
        {
            thumbPosition.x = 0;
        }
        else if (pos.x > parentRect.GetWidth())
        {
            thumbPosition.x = parentRect.GetWidth();
        }

        Vector2 thumbPos = this.transform.position;
        thumbPos.x = parent.transform.TransformPoint(thumbPosition).x;
        this.transform.position = thumbPos;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }
}
