/*
 * Moves a handle inside parentObject as it is dragged and records the colour under it. The pointer
 * position is converted into the parent's local space, clamped to threshold times the parent's
 * half-width and half-height, and then applied on both axes or only one, depending on direction.
 * getColorByPos samples colorTargetObject's sprite texture at that clamped local position and
 * stores the result in AppContext.pickerHBarColor. For example, with a 200-wide parent and
 * threshold 0.8, x stays within −80 to 80.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class DraggableHbar : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public enum Direction
    {
        Horizontal,
        Vertical,
        Both
    };

    public Direction direction = Direction.Both;
    public GameObject parentObject;
    public float threshold = 0.8f;
    public GameObject colorTargetObject;

    private void Start()
    {
        Debug.Log("Start!!!");
    }

    //드래그 시작 
    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    //드래그 중 
    public void OnDrag(PointerEventData eventData)
    {
        RectTransform rectParent = (RectTransform)parentObject.transform;
        // The pointer's screen position is passed through the parent's world-to-local matrix.
        Vector2 MousePos = parentObject.transform.worldToLocalMatrix.MultiplyPoint(eventData.position);

        Vector2 IconPos = new Vector2(MousePos.x, MousePos.y);

        //부모 R - T 의 : 반지름, 반높이 로 충돌영역을 확정해놓음.
        if (MousePos.x > 0f)
        {
            IconPos.x = Math.Min(MousePos.x, rectParent.GetWidth() * 0.5f * threshold);
        }
        else if (MousePos.x < 0f)
        {
            IconPos.x = Math.Max(MousePos.x, rectParent.GetWidth() * -0.5f * threshold);
        }

        if (MousePos.y > 0f)
        {
            IconPos.y = Math.Min(MousePos.y, rectParent.GetHeight() * 0.5f * threshold);
        }
        else if (MousePos.y < 0f)
        {
            IconPos.y = Math.Max(MousePos.y, rectParent.GetHeight() * -0.5f * threshold);
        }

        if (direction == Direction.Both)
        {
            this.transform.position = parentObject.transform.TransformPoint(IconPos);
        }
        else if (direction == Direction.Horizontal)
        {
            // Keeps the handle's current y; casting to Vector2 also sets the position's z to zero.
            var newPos = (Vector2)this.transform.position;
            newPos.x = parentObject.transform.TransformPoint(IconPos).x;
            this.transform.position = newPos;
        }
        else if (direction == Direction.Vertical)
        {
            var newPos = (Vector2)this.transform.position;
            newPos.y = parentObject.transform.TransformPoint(IconPos).y;
            this.transform.position = newPos;
        }

        // Samples the clamped local position, not the handle's, so for a one-axis direction the
        // other coordinate is still the pointer's clamped value.
        AppContext.pickerHBarColor = getColorByPos(IconPos);
    }

    //드래그 끝 
    public void OnEndDrag(PointerEventData eventData)
    {
    }

    public Color32 getColorByPos(Vector2 pos)
    {
        // A vertical bar samples the middle column. Positions are shifted by half the size, because
        // GetPixel counts from the bottom-left while local coordinates count from the centre.
        if(direction == Direction.Vertical) {
            // For a 20 by 200 target, local pos (3, −50) is sampled at pixel (10, 50).
            pos.x = colorTargetObject.transform.GetComponent<RectTransform>().GetWidth() / 2;
            pos.y += colorTargetObject.transform.GetComponent<RectTransform>().GetHeight() / 2;
        } else {
            pos.x += colorTargetObject.transform.GetComponent<RectTransform>().GetWidth() / 2;
            pos.y += colorTargetObject.transform.GetComponent<RectTransform>().GetHeight() / 2;
        }

        Debug.Log("pos: " + pos);
        // Local units are used directly as texture pixel indices, and GetPixel needs a readable
        // texture.
        Color col = colorTargetObject.GetComponent<Image>().sprite.texture.GetPixel((int)pos.x, (int)pos.y);
        Debug.Log("col: " + col);
        return col;
    }
}
