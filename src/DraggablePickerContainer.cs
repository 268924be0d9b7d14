/*
 * A saturation/value picker. Pointer events become parentObject-local positions, which are clamped
 * per axis, used to place thumbObject and sampled, and the colour is raised as a ColorChangeEvent
 * in ColorPicker mode. Sampling blends the top target's pixel over the full-saturation colour of
 * AppContext.currentH and sets currentS and currentV from the pixel position, so every picked
 * colour follows the hue bar's last hue. CalculatePosition(float, float) only places the thumb
 * from given values. Start caches the textures that sampling needs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ColoringBelvinix.Event;
using pEventBus;

public class DraggablePickerContainer : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler {

	public enum Direction { Horizontal, Vertical, Both }

	public Direction direction = Direction.Both;

	/// <summary>
	/// These are per-axis fractions of half the parent's width and height. Vector2.one lets the
	/// thumb reach the edges.
	/// </summary>
	public Vector2 threshold = Vector2.one;

	public GameObject parentObject;

	public GameObject topTarget;

	public GameObject bottomTarget;

	public GameObject thumbObject;

	private Color topSpriteColor;

	private Texture2D topTexture;

	private Texture2D bottomTexture;

	private void Start(){
		topSpriteColor = topTarget.GetComponent<Image> ().color;
		topTexture = topTarget.GetComponent<Image> ().sprite.texture;
		bottomTexture = bottomTarget.GetComponent<Image> ().sprite.texture;
	}

	public void OnBeginDrag(PointerEventData eventData) {
		Vector3 pos = parentObject.transform.worldToLocalMatrix.MultiplyPoint (eventData.position);
		CalculatePosition (pos);
	}

	public void OnDrag(PointerEventData eventData) {
		Vector3 pos = parentObject.transform.worldToLocalMatrix.MultiplyPoint (eventData.position);
		CalculatePosition (pos);
	}

	public void OnEndDrag(PointerEventData eventData) {
		Vector3 pos = parentObject.transform.worldToLocalMatrix.MultiplyPoint (eventData.position);
		CalculatePosition (pos);
	}

	/// <summary>
	/// Pointer down is handled as well as dragging, so a tap picks a colour.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData) {
		Vector3 pos = parentObject.transform.worldToLocalMatrix.MultiplyPoint (eventData.position);
		CalculatePosition (pos);
	}

	/// <summary>
	/// Maps 0..1 onto -315..315, so 0 gives -315, 0.5 gives 0 and 1 gives 315. The result is placed
	/// relative to this object's transform, not parentObject.
	/// </summary>
	public void CalculatePosition(float s,float v){
		float x = 630*s-315;
		float y = 630*v-315;
		Vector2 pos = new Vector2 (x, y);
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
	}

	private void CalculatePosition(Vector2 pos) {
		RectTransform parentRect = (RectTransform) parentObject.transform;
		Vector2 rePosition = new Vector2 (pos.x, pos.y);

		if (pos.x > 0) {
			rePosition.x = Math.Min (pos.x, parentRect.GetWidth () * 0.5f * threshold.x);
		} else if (pos.x < 0) {
			rePosition.x = Math.Max (pos.x, parentRect.GetWidth () * -0.5f * threshold.x);
		}

		if (pos.y > 0) {
			rePosition.y = Math.Min (pos.y, parentRect.GetHeight () * 0.5f * threshold.y);
		} else if (pos.y < 0) {
			rePosition.y = Math.Max (pos.y, parentRect.GetHeight () * -0.5f * threshold.y);
		}

		// Horizontal and Vertical keep the thumb's full Vector3, including z, and change only one
		// axis.
		if (direction == Direction.Both) {
			thumbObject.transform.position = parentObject.transform.TransformPoint (rePosition);
		} else if (direction == Direction.Horizontal) {
			Vector3 p = thumbObject.transform.position;
			p.x = parentObject.transform.TransformPoint (rePosition).x;
			thumbObject.transform.position = p;
		} else if (direction == Direction.Vertical) {
			Vector3 p = thumbObject.transform.position;
			p.y = parentObject.transform.TransformPoint (rePosition).y;
			thumbObject.transform.position = p;
		}
		// Sampling has to run before the event is built, because it updates currentS and currentV,
		// which the event reads.
		Color color = getColorByPos (rePosition);
		ColorChangeEvent colorChangeEvent = new ColorChangeEvent {
			mode = ColorChangeEvent.Mode.ColorPicker,
			color = color,
			h = AppContext.currentH,
			s = AppContext.currentS,
			v = AppContext.currentV
		};

	    EventBus<ColorChangeEvent>.Raise (colorChangeEvent);
	}

	private Color getColorByPos(Vector2 pos) {
		pos.x += ((RectTransform)topTarget.transform).GetWidth()/2f;
		pos.y += ((RectTransform)topTarget.transform).GetHeight()/2f;
		
		Color top = topTexture.GetPixel ((int)pos.x, (int)pos.y);
		// The alpha is clamped to 0..1. Transparent pixels show the pure hue, and opaque ones show
		// the texture pixel.
		Color result = Color.Lerp (Color.HSVToRGB(AppContext.currentH,1,1), top, Mathf.Min(1,Mathf.Max(0,top.a)));
		// Saturation and value follow the pixel position across 0..450 rather than the pixel
		// colour. The low end is 0.0001, not zero.
		AppContext.currentS = NumberUtils.LerpRange(pos.x,0,450,0.0001f,1);
		AppContext.currentV = NumberUtils.LerpRange(pos.y,0,450,0.0001f,1);

		return result;
	}
}
