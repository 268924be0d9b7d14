/*
 * Moves the thumb to wherever this container is pressed or dragged, using the same clamping as
 * ColorBar. Local x is held between the thumb's pivot-scaled half width and GetWidth() plus that
 * amount. Only the thumb moves; no color value, text or event is written.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ColorBarThumbContainer : MonoBehaviour, IPointerDownHandler, IBeginDragHandler, IDragHandler,
    IEndDragHandler
{
    public InputField txtField;
    public GameObject thumbObject;

    public void OnBeginDrag(PointerEventData eventData)
    {
        Vector2 pos = transform.worldToLocalMatrix.MultiplyPoint(eventData.position);

        CalculatePosition(pos);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 pos = transform.worldToLocalMatrix.MultiplyPoint(eventData.position);

        CalculatePosition(pos);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Vector2 pos = transform.worldToLocalMatrix.MultiplyPoint(eventData.position);

        CalculatePosition(pos);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Vector2 pos = transform.worldToLocalMatrix.MultiplyPoint(eventData.position);

        CalculatePosition(pos);
    }

    private void CalculatePosition(Vector2 pos)
    {
        RectTransform transform = (RectTransform)this.transform;
        Vector2 thumbPosition = new Vector2(pos.x, pos.y);

        // Example: width 200, thumb pivot.x 1 and thumb width 40 give an offset of 20, so x is
        // kept within 20..220.
        if (pos.x > transform.GetWidth() + (thumbObject.GetComponent<RectTransform>().pivot.x) * (thumbObject.GetComponent<RectTransform>().GetWidth() * .5))
        {
            thumbPosition.x = transform.GetWidth() + (float)((thumbObject.GetComponent<RectTransform>().pivot.x) * (thumbObject.GetComponent<RectTransform>().GetWidth() * .5));
        }
        else if (pos.x < 0 + (thumbObject.GetComponent<RectTransform>().pivot.x) * (thumbObject.GetComponent<RectTransform>().GetWidth() * .5))
        {
            thumbPosition.x = (float)((thumbObject.GetComponent<RectTransform>().pivot.x) * (thumbObject.GetComponent<RectTransform>().GetWidth() * .5));
        }

        // Only x is taken from the clamped local point; y comes from this container's world
        // position.
        Vector2 thumbPos = this.transform.position;
        thumbPos.x = transform.TransformPoint(thumbPosition).x;
        thumbObject.transform.position = thumbPos;
    }
}
