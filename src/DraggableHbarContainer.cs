/*
 * Drives the thumb of a hue bar. Pointer events on the bar are turned into local coordinates,
 * clamped, snapped to whole units, and used to move thumbObject and sample the bar's sprite
 * texture. The sampled hue goes into AppContext.currentH and is combined with AppContext's current
 * saturation and value, then raised as a ColorChangeEvent on the EventBus.
 * CalculatePosition(float) and CalculatePositionLinear work the other way: they place the thumb
 * from a given hue and refresh AppContext without raising an event. getColorByPos is shared by
 * every path and writes AppContext.currentH as a side effect, so anything reading AppContext must
 * run after it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ColoringBelvinix.Event;
using pEventBus;

public class DraggableHbarContainer : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler {

	public enum Direction { Horizontal, Vertical, Both }

	/// <summary>
	/// These bound the hue span the bar texture covers. Sampled hues are mapped from this span onto
	/// 0..1, and requested hues are mapped back into it.
	/// </summary>
	private const float hueRangeStart = 0.01388889f;
	private const float hueRangeEnd = 0.9798712f;

	public Direction direction = Direction.Both;

	/// <summary>
	/// These are fractions of half the bar height that the thumb may travel above and below the
	/// centre. With a height of 600 and 0.8, y stays within -240..240.
	/// </summary>
	public float thresholdTop = 0.8f;
	public float thresholdBottom = 0.8f;

	public GameObject thumbObject;

	public Vector2 originalSize;

	public void OnBeginDrag(PointerEventData eventData) {
		Vector3 pos = transform.worldToLocalMatrix.MultiplyPoint (eventData.position);
		CalculatePosition (pos);
	}

	public void OnDrag(PointerEventData eventData) {
		Vector3 pos = transform.worldToLocalMatrix.MultiplyPoint (eventData.position);
		CalculatePosition (pos);
	}

	public void OnEndDrag(PointerEventData eventData) {
		Vector3 pos = transform.worldToLocalMatrix.MultiplyPoint (eventData.position);
		CalculatePosition (pos);
	}

	/// <summary>
	/// All four handlers convert the pointer position the same way and delegate. Handling pointer
	/// down as well means a single tap moves the thumb without a drag.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData) {
		Vector3 pos = transform.worldToLocalMatrix.MultiplyPoint (eventData.position);
		CalculatePosition (pos);
	}

	/// <summary>
	/// The hue is mapped into the texture's hue span, and getPosByColor finds the texture row
	/// holding that hue. That row is passed through LerpRange with 29..622 and -297..297 to give a
	/// local y; x stays 0.
	/// </summary>
	public void CalculatePosition(float hue){
		float position = NumberUtils.LerpRange (hue, 0f, 1f, DraggableHbarContainer.hueRangeStart, DraggableHbarContainer.hueRangeEnd);
		float row = this.getPosByColor (position);
		Vector2 pos = new Vector2 (0, NumberUtils.LerpRange (row, 29, 622, -297, 297));
		// A row of -1 means no texture row matched the hue. In that case y comes straight from the
		// hue's place in the span instead.
		if (row < 0f) {
			pos = new Vector2(0, NumberUtils.LerpRange (position, DraggableHbarContainer.hueRangeStart, DraggableHbarContainer.hueRangeEnd, -297, 297));
		}
		// Both puts the thumb at pos. Horizontal keeps the thumb's y and takes x, and Vertical
		// keeps its x and takes y.
		if (direction == Direction.Both) {
			thumbObject.transform.position = transform.TransformPoint (pos);
		} else if (direction == Direction.Horizontal) {
			Vector2 p = transform.position;
			p.x = transform.TransformPoint (pos).x;
			p.y = thumbObject.transform.position.y;
			thumbObject.transform.position = p;
		} else if (direction == Direction.Vertical) {
			Vector2 p = transform.position;
			p.x = thumbObject.transform.position.x;
			p.y = transform.TransformPoint (pos).y;
			thumbObject.transform.position = p;
		}
		// Sampling also writes currentH. The RGBToHSV result then overwrites all three AppContext
		// values.
		Color sampleColor = getColorByPos (pos);
		float t_h, t_s, t_v;
		Color.RGBToHSV (sampleColor, out t_h, out t_s, out t_v);
		AppContext.currentH = t_h;
		AppContext.currentS = t_s;
		AppContext.currentV = t_v;
		t_s = t_v = 1;
	}

	public void CalculatePositionLinear(float hue){
		// This mapping needs no texture search. For example, hue 0 gives y -300, 0.5 gives 0 and 1
		// gives 300.
		Vector2 pos = new Vector2(0, 600*hue-300);
		if (direction == Direction.Both) {
			thumbObject.transform.position = transform.TransformPoint (pos);
		} else if (direction == Direction.Horizontal) {
			Vector2 p = transform.position;
			p.x = transform.TransformPoint (pos).x;
			p.y = thumbObject.transform.position.y;
			thumbObject.transform.position = p;
		} else if (direction == Direction.Vertical) {
			Vector2 p = transform.position;
			p.x = thumbObject.transform.position.x;
			p.y = transform.TransformPoint (pos).y;
			thumbObject.transform.position = p;
		}


		Color sampleColor = getColorByPos (pos);
		float t_h, t_s, t_v;
		Color.RGBToHSV (sampleColor, out t_h, out t_s, out t_v);
		AppContext.currentH = t_h;
		AppContext.currentS = t_s;
		AppContext.currentV = t_v;
		t_s = t_v = 1;
	}
	
	private void CalculatePosition(Vector2 pos) {
		// The local named transform is this object's own transform cast to RectTransform, so
		// GetHeight is available.
		RectTransform transform = (RectTransform) gameObject.transform;
		Vector2 rePosition = new Vector2 (pos.x, pos.y);

		// Positive y is capped and negative y floored to the threshold share of half the height,
		// and y of exactly 0 is kept. For example, with a height of 600 and thresholdTop 0.8, y
		// 290 becomes 240.
		if (pos.y > 0) {
			rePosition.y = Math.Min (pos.y, transform.GetHeight () * 0.5f * thresholdTop);
		} else if (pos.y < 0) {
			rePosition.y = Math.Max (pos.y, transform.GetHeight () * -0.5f * thresholdBottom);
		}
		// This rounds away from zero, so -12.3 becomes -13 and 12.3 becomes 13.
		if(rePosition.y<0)
			rePosition.y = Mathf.Floor(rePosition.y);
		else
			rePosition.y = Mathf.Ceil(rePosition.y);
		Debug.Log("-rePosition: "+rePosition);

		// Only y is moved here. The thumb keeps its x whatever direction is set.
		Vector2 p = transform.position;
		p.x = thumbObject.transform.position.x;
		p.y = transform.TransformPoint (rePosition).y;
		thumbObject.transform.position = p;

		// This call has to come before the event is built, because it sets AppContext.currentH,
		// which the event reads.
		Color color = getColorByPos (rePosition);
	    float h,s,v;
		Color.RGBToHSV (color, out h, out s, out v);
		ColorChangeEvent colorChangeEvent = new ColorChangeEvent {
			mode = ColorChangeEvent.Mode.ColorHBar,
			color = color,
			h = AppContext.currentH,
			s = AppContext.currentS,
			v = AppContext.currentV
		};
        EventBus<ColorChangeEvent>.Raise (colorChangeEvent);
	}

	private Color getColorByPos(Vector2 pos) {
		// Local coordinates are centred on the pivot. Shifting by half of originalSize turns them
		// into texture pixels from the bottom-left corner; a vertical bar fixes x at the centre
		// column.
		if (direction == Direction.Vertical) {
			pos.x = originalSize.x/2;
			pos.y = pos.y+originalSize.y/2;
		} else {
			pos.x = pos.x+originalSize.x/2;
			pos.y = pos.y+originalSize.y/2;
		}
		float h, s, v;
		Color.RGBToHSV (gameObject.GetComponent<Image> ().sprite.texture.GetPixel((int)pos.x, (int)pos.y), out h, out s, out v);
		Debug.Log("getColorByPos_h: "+h);
		// The pixel's hue is mapped from the texture span onto 0..1. Saturation and value come
		// from AppContext rather than from the pixel.
		h = NumberUtils.LerpRange(h, hueRangeStart, hueRangeEnd, 0f, 1f);
		AppContext.currentH = h;
		s = AppContext.currentS;
		v = AppContext.currentV;
		return Color.HSVToRGB (h, s, v);
	}

	/// <summary>
	/// Scans column 50 from row 0 upward and returns the first row whose hue is within 0.001 of the
	/// target, or -1 if none matches. The scan reads pixels one at a time on every call.
	/// </summary>
	private float getPosByColor(float hue){
		Texture2D tex = gameObject.GetComponent<Image> ().sprite.texture;
		float h, s, v;
		float result = -1f;
		for (int y = 0; y < tex.height; y++) {
			Color.RGBToHSV (tex.GetPixel(50, y), out h, out s, out v);
			if (Math.Abs (h - hue) <= 0.001f) {
				result = y;
		    	break;
			}
		}
		return result;
	}
}
