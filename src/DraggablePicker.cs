/*
 * Makes this object a thumb that can be dragged inside parentObject's rectangle. Each drag
 * position is converted to parent-local space, each axis is clamped to threshold times half the
 * parent's size, and the result is applied on the axes direction allows. Start caches the target
 * textures that getColorByPos reads, so sampling works only after Start. AddWatermark blends one
 * texture onto another in place.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggablePicker : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

	public enum Direction { Horizontal, Vertical, Both }

	public Direction direction = Direction.Both;

	/// <summary>
	/// One threshold is shared by both axes. With a width of 400 and 0.8, x is held within
	/// -160..160.
	/// </summary>
	public float threshold = 0.8f;

	public GameObject parentObject;

	public GameObject topTarget;

	public GameObject bottomTarget;

	private Texture2D topTexture;

	private Texture2D bottomTexture;

	private void Start(){
		Debug.Log ("Start!!!");
		topTexture = topTarget.GetComponent<Image> ().sprite.texture;
		bottomTexture = bottomTarget.GetComponent<Image> ().sprite.texture;
	}

	public void OnBeginDrag(PointerEventData eventData) {

	}

	public void OnDrag(PointerEventData eventData) {
		RectTransform parentRect = (RectTransform) parentObject.transform;
		Vector3 pos = parentObject.transform.worldToLocalMatrix.MultiplyPoint (eventData.position);

		Vector2 rePosition = new Vector2 (pos.x, pos.y);
		if (pos.x > 0) {
			rePosition.x = Math.Min (pos.x, parentRect.GetWidth () * 0.5f * threshold);
		} else if (pos.x < 0) {
			rePosition.x = Math.Max (pos.x, parentRect.GetWidth () * -0.5f * threshold);
		}

		if (pos.y > 0) {
			rePosition.y = Math.Min (pos.y, parentRect.GetHeight () * 0.5f * threshold);
		} else if (pos.y < 0) {
			rePosition.y = Math.Max (pos.y, parentRect.GetHeight () * -0.5f * threshold);
		}

		// Horizontal and Vertical change a single axis of this object's position and keep the
		// other.
		if (direction == Direction.Both) {
			base.transform.position = parentObject.transform.TransformPoint (rePosition);
		} else if (direction == Direction.Horizontal) {
			Vector2 p = base.transform.position;
			p.x = parentObject.transform.TransformPoint (rePosition).x;
			base.transform.position = p;
		} else if (direction == Direction.Vertical) {
			Vector2 p = base.transform.position;
			p.y = parentObject.transform.TransformPoint (rePosition).y;
			base.transform.position = p;
		}
	}

	public void OnEndDrag(PointerEventData eventData) {
	}

	/// <summary>
	/// Shifts the centred position by half of topTarget's size into pixel coordinates. The top
	/// pixel is then blended over AppContext.pickerHBarColor by its own alpha, so alpha 0 gives the
	/// bar colour and 1 gives the pixel.
	/// </summary>
	public Color32 getColorByPos(Vector2 pos){
		pos.x += ((RectTransform)topTarget.transform).GetWidth()/2;
		pos.y += ((RectTransform)topTarget.transform).GetHeight()/2;
		Color top = topTexture.GetPixel ((int)pos.x, (int)pos.y);
		Color bottom = AppContext.pickerHBarColor;
		return Color.Lerp (bottom, top, top.a);
	}

	// return watermarked texture
	public Texture2D AddWatermark(Texture2D background, Texture2D watermark) {

		int pixelMarginX = 0;
		// The watermark sits at the top: a 512-high background with a 128-high watermark has rows
		// 384..511 blended. The background is changed in place and returned, and Apply pushes the
		// pixel changes.
		int pixelMarginY = background.height - watermark.height;

		for (int x = pixelMarginX; x < background.width; x++) {
			for (int y = pixelMarginY; y < background.height; y++) {
				Color background_color = background.GetPixel (x, y);
				Color watermark_color = watermark.GetPixel (x - pixelMarginX, y - pixelMarginY);
				Color watermarked_color = Color.Lerp (background_color, watermark_color, watermark_color.a);
				background.SetPixel (x, y, watermarked_color);
			}
		}

		background.Apply ();
		return background;
	}
}
