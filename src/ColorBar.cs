/*
 * Drives one horizontal color slider whose channel is picked by index: in HSV mode 0 is hue, 1 is
 * saturation, and other values are brightness. A press or drag on the bar clamps the position,
 * moves the thumb, writes the matching component into AppContext and the text field, then raises a
 * ColorChangeEvent with the combined color. Events from the bus move the thumb and retint the
 * overlay. On Start the bar registers on the bus and rebuilds its gradient sprite over several
 * frames. The selection mode is read from ColorPickerCanvas each time it is needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ColoringBelvinix.Event;
using pEventBus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ColorBar : MonoBehaviour, IEventReceiver<ColorChangeEvent>, IPointerDownHandler, IBeginDragHandler,
    IDragHandler, IEndDragHandler
{
    /// <summary>
    /// Must carry a ColorPickerController, because isHsvMode reads its selectionMode on every call.
    /// </summary>
    public GameObject ColorPickerCanvas;
    /// <summary>
    /// UpdateBar tints this for the saturation and brightness bars; the hue bar leaves it
    /// unchanged.
    /// </summary>
    public Image overlayImage;
    public InputField txtField;
    public GameObject thumbObject;
    /// <summary>
    /// Dragging treats 0 as hue, 1 as saturation and any other value as brightness; UpdateThumb
    /// only reacts to 0, 1 or 2.
    /// </summary>
    public int index;


    void Start()
    {
        EventBus.Register(this);

        // UpdateBar runs one frame after _DrawBar starts, not after the gradient coroutine
        // finishes, so the overlay tint is set independently of the texture.
        StartCoroutine(_DrawBar(() =>
        {
            UpdateBar();
        }));
    }

    private void OnDestroy()
    {
        // Unregistering keeps the bus from delivering events to a destroyed component.
        EventBus.UnRegister(this);
    }

    /// <summary>
    /// A value of -1 tells UpdateThumb to skip that channel. ColorPicker events move only the S and
    /// V thumbs, and ColorHBar events move only the hue thumb. ColorBar events, such as those
    /// raised by CalculatePosition, leave all thumbs in place and only retint. Any other mode moves
    /// all three thumbs.
    /// </summary>
    public void OnEvent(ColorChangeEvent e)
    {
        if (e.mode == ColorChangeEvent.Mode.ColorPicker)
        {
            UpdateThumb(-1, e.s, e.v);
            UpdateBar();
        }
        else if (e.mode == ColorChangeEvent.Mode.ColorBar)
        {
            Color.RGBToHSV(e.color, out var h, out var s, out var v);
            UpdateBar();
        }
        else if (e.mode == ColorChangeEvent.Mode.ColorHBar)
        {
            UpdateThumb(e.h, -1, -1);
            UpdateBar();
        }
        else
        {
            UpdateThumb(e.h, e.s, e.v);
            UpdateBar();
        }
    }

    /// <summary>
    /// Pointer down, begin drag, drag and end drag all map the pointer position through
    /// worldToLocalMatrix and share CalculatePosition, so a tap and a drag set the value the same
    /// way.
    /// </summary>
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

    /// <summary>
    /// Example: bar width 200, thumb pivot.x 0.5 and thumb width 20 give an offset of 0.5 * 20 *
    /// 0.5 = 5, so minP = 5 and maxP = 205. A pointer at local x -3 becomes 5, one at 250 becomes
    /// 205, and 100 passes through unchanged.
    /// </summary>
    private void CalculatePosition(Vector2 pos)
    {
        // Shadows the inherited transform; the cast throws if this object has no RectTransform.
        RectTransform transform = (RectTransform)this.transform;
        Vector2 thumbPosition = new Vector2(pos.x, pos.y);

        float maxP = transform.GetWidth() + (float)((thumbObject.GetComponent<RectTransform>().pivot.x) * (thumbObject.GetComponent<RectTransform>().GetWidth() * .5));
        float minP = (float)((thumbObject.GetComponent<RectTransform>().pivot.x) * (thumbObject.GetComponent<RectTransform>().GetWidth() * .5));

        if (pos.x > transform.GetWidth() + (thumbObject.GetComponent<RectTransform>().pivot.x) * (thumbObject.GetComponent<RectTransform>().GetWidth() * .5))
        {
            thumbPosition.x = maxP;
        }
        else if (pos.x < 0 + (thumbObject.GetComponent<RectTransform>().pivot.x) * (thumbObject.GetComponent<RectTransform>().GetWidth() * .5))
        {
            thumbPosition.x = minP;
        }

        // Starts from the bar's world position and replaces only x, so the thumb stays at the
        // bar's world y whatever the pointer's height.
        Vector2 thumbPos = transform.position;
        thumbPos.x = this.transform.TransformPoint(thumbPosition).x;
        thumbObject.transform.position = thumbPos;

        // The clamped x goes to LerpRange with a range ending at 360 or 100. The result is stored
        // divided by that end, floored at 0.0000001, and shown as an integer. For hue, a = 180
        // gives currentH = 0.5 and the text 180.
        if (isHsvMode())
        {
            if (index == 0)
            {
                float a = (float)NumberUtils.LerpRange(thumbPosition.x, minP, maxP, 0.0000001, 360);
                AppContext.currentH = Mathf.Max(0.0000001f, a / 360f);
                txtField.text = Mathf.FloorToInt(a) + "";
            }
            else if (index == 1)
            {
                float a = (float)NumberUtils.LerpRange(thumbPosition.x, minP, maxP, 0.0000001, 100);
                AppContext.currentS = Mathf.Max(0.0000001f, a / 100f);
                txtField.text = Mathf.FloorToInt(a) + "";
            }
            else
            {
                float a = (float)NumberUtils.LerpRange(thumbPosition.x, minP, maxP, 0.0000001, 100);
                AppContext.currentV = Mathf.Max(0.0000001f, a / 100f);
                txtField.text = Mathf.FloorToInt(a) + "";
            }
        }
        else
        {
            // Outside HSV mode only the text changes, on a 0..255 range. AppContext keeps its
            // previous H, S and V, so the event below carries the previous color.
            txtField.text = Mathf
                .FloorToInt(NumberUtils.LerpRange(thumbPosition.x, minP, maxP, 0.0000001f, 255f)).ToString();
        }

        Debug.Log("index: " + index);

        // Built from all three shared AppContext values, so the color combines this bar's new
        // channel with the last values of the other bars.
        Color color = Color.HSVToRGB(AppContext.currentH, AppContext.currentS, AppContext.currentV);

        // Registered receivers, this bar included, get the event in ColorBar mode, which OnEvent
        // answers with UpdateBar only.
        EventBus<ColorChangeEvent>.Raise(new ColorChangeEvent()
        {
            mode = ColorChangeEvent.Mode.ColorBar, colorBarIndex = index, color = color, h = AppContext.currentH,
            s = AppContext.currentS, v = AppContext.currentV
        });
    }

    /// <summary>
    /// Synchronous counterpart of _DrawBar that builds the whole gradient in one call and swaps the
    /// sprite at once. Outside HSV mode it only allocates the output texture.
    /// </summary>
    void DrawBar()
    {
        // 비율에 따라서 텍스쳐 생성하기
        Texture2D texture = GetComponent<Image>().sprite.texture;
        // Only the source's size is used, since each Make method overwrites every pixel of the
        // array it reads.
        Texture2D outTexture = new Texture2D(texture.width, texture.height);

        // 해당 index에 따라서 텍스쳐 만들기
        
        if (isHsvMode())
        {
            if (index == 0)
            {
                MakeHue(texture, outTexture);
                // The new sprite uses pivot Vector2.zero and 1 pixel per unit, and replaces the
                // original sprite; the original texture is not written to.
                GetComponent<Image>().sprite = Sprite.Create(outTexture, new Rect(0, 0, outTexture.width, outTexture.height), Vector2.zero, 1f);
            }
            else if (index == 1)
            {
                MakeTransparentSaturation(texture, outTexture);
                GetComponent<Image>().sprite = Sprite.Create(outTexture, new Rect(0, 0, outTexture.width, outTexture.height), Vector2.zero, 1f);
            }
            else
            {
                MakeTransparentBrightness(texture, outTexture);
                GetComponent<Image>().sprite = Sprite.Create(outTexture, new Rect(0, 0, outTexture.width, outTexture.height), Vector2.zero, 1f);
            }

        }
    }

    /// <summary>
    /// Starts the row-by-row coroutine for this bar's channel, waits one frame, then calls
    /// callback. The callback can run while the gradient is still being built; the sprite is
    /// swapped by the inner coroutine's own callback once it finishes.
    /// </summary>
    IEnumerator _DrawBar(System.Action callback)
    {
        // 비율에 따라서 텍스쳐 생성하기
        Texture2D texture = GetComponent<Image>().sprite.texture;
        Texture2D outTexture = new Texture2D(texture.width, texture.height);

        // 해당 index에 따라서 텍스쳐 만들기

        if (isHsvMode())
        {
            if (index == 0)
            {
                StartCoroutine(_MakeHue(texture, outTexture, () =>
                {
                    GetComponent<Image>().sprite = Sprite.Create(outTexture, new Rect(0, 0, outTexture.width, outTexture.height), Vector2.zero, 1f);
                }));

            }
            else if (index == 1)
            {
                StartCoroutine(_MakeTransparentSaturation(texture, outTexture, () =>
                {
                    GetComponent<Image>().sprite = Sprite.Create(outTexture, new Rect(0, 0, outTexture.width, outTexture.height), Vector2.zero, 1f);
                }));
            }
            else
            {
                StartCoroutine(_MakeTransparentBrightness(texture, outTexture, () =>
                {
                    GetComponent<Image>().sprite = Sprite.Create(outTexture, new Rect(0, 0, outTexture.width, outTexture.height), Vector2.zero, 1f);
                }));
            }

        }

        yield return null;
        callback();
    }

    /// <summary>
    /// Places the thumb from a normalized 0..1 value, mapped by LerpRange from 0..1 to
    /// 0..GetWidth() in local space. A -1, or an index that does not match the channel, leaves the
    /// thumb and text alone. Example: h = 0.25 on the hue bar shows 90, and the text is clamped to
    /// 0..360 or 0..100.
    /// </summary>
    void UpdateThumb(float h, float s, float v)
    {
        RectTransform transform = (RectTransform)this.transform;

        if (isHsvMode())
        {
            if (index == 0 && h != -1)
            {
                Vector2 pos = new Vector2(0, 0);
                float xPos = NumberUtils.LerpRange(h, 0, 1, 0, transform.GetWidth());
                pos.x = xPos;

                // Keeps the bar's world y and takes only x from the local point, as
                // CalculatePosition does.
                Vector2 thumbPos = this.transform.position;
                thumbPos.x = this.transform.TransformPoint(pos).x;
                thumbObject.transform.position = thumbPos;

                txtField.text = Mathf.Min(360, Mathf.Max(0, Mathf.Floor(h * 360))) + "";
            }
            else if (index == 1 && s != -1)
            {
                Vector2 pos = new Vector2(0, 0);
                float xPos = NumberUtils.LerpRange(s, 0, 1, 0, transform.GetWidth());
                pos.x = xPos;

                Vector2 thumbPos = this.transform.position;
                thumbPos.x = this.transform.TransformPoint(pos).x;
                thumbObject.transform.position = thumbPos;

                txtField.text = Mathf.Min(100, Mathf.Max(0, Mathf.Floor(s * 100))) + "";
            }
            else if (index == 2 && v != -1)
            {
                Vector2 pos = new Vector2(0, 0);
                float xPos = NumberUtils.LerpRange(v, 0, 1, 0, transform.GetWidth());
                pos.x = xPos;

                Vector2 thumbPos = this.transform.position;
                thumbPos.x = this.transform.TransformPoint(pos).x;
                thumbObject.transform.position = thumbPos;

                txtField.text = Mathf.Min(100, Mathf.Max(0, Mathf.Floor(v * 100))) + "";
            }
        }
    }

    /// <summary>
    /// Retints the overlay from shared AppContext state. The saturation bar gets the current hue at
    /// full saturation with the current brightness. Any index other than 0 and 1 gets the current
    /// hue and saturation at full brightness. The hue bar's overlay is left alone.
    /// </summary>
    void UpdateBar()
    {
        if (isHsvMode())
        {
            if (index == 1)
            {
                Color color = Color.HSVToRGB(AppContext.currentH, 1, AppContext.currentV);
                overlayImage.color = color;
            }
            else if (index != 0)
            {
                Color color = Color.HSVToRGB(AppContext.currentH, AppContext.currentS, 1);
                overlayImage.color = color;
            }
        }
    }

    #region DrawMethods

    /// <summary>
    /// Fills each column with hue x / width at full saturation and brightness, so every row is one
    /// full spectrum. For example, width 360 puts hue 0.5 (cyan) at x = 180. The input pixels only
    /// size the array.
    /// </summary>
    void MakeHue(Texture2D inTex, Texture2D outTex)
    {
        Color[] colors = inTex.GetPixels(0, 0, inTex.width, inTex.height);

        for (int y = 0; y < inTex.height; y++)
        {
            for (int x = 0; x < inTex.width; x++)
            {
                Color color = Color.white;

                Color.RGBToHSV(color, out var h, out var s, out var v);

                h = (float)x / inTex.width;
                s = 1;
                v = 1;

                color = Color.HSVToRGB(h, s, v);

                colors[x + y * inTex.width] = color;

            }
        }

        outTex.SetPixels(colors);
        outTex.Apply();
    }

    /// <summary>
    /// Builds the same gradient as MakeHue but yields after each row, so a 256-row texture takes
    /// 256 frames. The callback runs after Apply, so the caller builds the sprite from finished
    /// pixels.
    /// </summary>
    IEnumerator _MakeHue(Texture2D inTex, Texture2D outTex, System.Action callback)
    {
        Color[] colors = inTex.GetPixels(0, 0, inTex.width, inTex.height);

        for (int y = 0; y < inTex.height; y++)
        {
            for (int x = 0; x < inTex.width; x++)
            {
                Color color = Color.white;

                Color.RGBToHSV(color, out var h, out var s, out var v);

                h = (float)x / inTex.width;
                s = 1;
                v = 1;

                color = Color.HSVToRGB(h, s, v);

                colors[x + y * inTex.width] = color;

            }
            yield return null;
        }

        outTex.SetPixels(colors);
        outTex.Apply();
        callback();
    }

    /// <summary>
    /// Builds a saturation ramp of x / width using the hue and brightness in AppContext at the time
    /// of the call.
    /// </summary>
    void MakeSaturation(Texture2D inTex, Texture2D outTex)
    {
        Color[] colors = inTex.GetPixels(0, 0, inTex.width, inTex.height);

        for (int y = 0; y < inTex.height; y++)
        {
            for (int x = 0; x < inTex.width; x++)
            {
                Color color = Color.white;

                Color.RGBToHSV(color, out var h, out var s, out var v);

                h = AppContext.currentH;
                s = (float)x / inTex.width;
                v = AppContext.currentV;

                color = Color.HSVToRGB(h, s, v);

                colors[x + y * inTex.width] = color;
            }
        }

        outTex.SetPixels(colors);
        outTex.Apply();
    }

    /// <summary>
    /// Builds a brightness ramp of x / width using the current hue and saturation from AppContext.
    /// </summary>
    void MakeBrightness(Texture2D inTex, Texture2D outTex)
    {
        Color[] colors = inTex.GetPixels(0, 0, inTex.width, inTex.height);

        for (int y = 0; y < inTex.height; y++)
        {
            for (int x = 0; x < inTex.width; x++)
            {
                Color color = Color.white;

                Color.RGBToHSV(color, out var h, out var s, out var v);

                h = AppContext.currentH;
                s = AppContext.currentS;
                v = (float)x / inTex.width;

                color = Color.HSVToRGB(h, s, v);

                colors[x + y * inTex.width] = color;
            }
        }

        outTex.SetPixels(colors);
        outTex.Apply();
    }

    #endregion

    #region RGB

    /// <summary>
    /// Writes white with alpha falling from 1 at x = 0 to 1 / width at the last column, rounded to
    /// five decimals. For example, width 100 ends at 0.01, so no pixel is fully transparent.
    /// </summary>
    void MakeTransparentSaturation(Texture2D inTex, Texture2D outTex)
    {
        Color[] colors = inTex.GetPixels(0, 0, inTex.width, inTex.height);

        for (int y = 0; y < inTex.height; y++)
        {
            for (int x = 0; x < inTex.width; x++)
            {
                Color color = Color.white;
                color.a = (float)Math.Round((1f - (float)x / inTex.width), 5);
                colors[x + y * inTex.width] = color;
            }
        }

        outTex.SetPixels(colors);
        outTex.Apply();
    }

    /// <summary>
    /// Does the same as MakeTransparentSaturation, spread over frames one row at a time, and calls
    /// callback after Apply.
    /// </summary>
    IEnumerator _MakeTransparentSaturation(Texture2D inTex, Texture2D outTex, System.Action callback)
    {
        Color[] colors = inTex.GetPixels(0, 0, inTex.width, inTex.height);

        for (int y = 0; y < inTex.height; y++)
        {
            for (int x = 0; x < inTex.width; x++)
            {
                Color color = Color.white;
                color.a = (float)Math.Round((1f - (float)x / inTex.width), 5);
                colors[x + y * inTex.width] = color;
            }
            yield return null;
        }

        outTex.SetPixels(colors);
        outTex.Apply();

        callback();
    }

    #endregion

    #region RGB

    /// <summary>
    /// Uses the same alpha ramp as MakeTransparentSaturation, but in black, so the opaque end is at
    /// the left.
    /// </summary>
    void MakeTransparentBrightness(Texture2D inTex, Texture2D outTex)
    {
        Color[] colors = inTex.GetPixels(0, 0, inTex.width, inTex.height);

        for (int y = 0; y < inTex.height; y++)
        {
            for (int x = 0; x < inTex.width; x++)
            {
                Color color = Color.black;
                color.a = (float)Math.Round((1f - (float)x / inTex.width), 5);
                colors[x + y * inTex.width] = color;
            }
        }

        outTex.SetPixels(colors);
        outTex.Apply();
    }

    /// <summary>
    /// The coroutine form of MakeTransparentBrightness, yielding once per row and calling callback
    /// after Apply.
    /// </summary>
    IEnumerator _MakeTransparentBrightness(Texture2D inTex, Texture2D outTex, System.Action callback)
    {
        Color[] colors = inTex.GetPixels(0, 0, inTex.width, inTex.height);

        for (int y = 0; y < inTex.height; y++)
        {
            for (int x = 0; x < inTex.width; x++)
            {
                Color color = Color.black;
                color.a = (float)Math.Round((1f - (float)x / inTex.width), 5);
                colors[x + y * inTex.width] = color;
            }
            yield return null;
        }

        outTex.SetPixels(colors);
        outTex.Apply();

        callback();
    }

    #endregion

    /// <summary>
    /// Looks up the controller with GetComponent on every call; if ColorPickerCanvas lacks a
    /// ColorPickerController, reading selectionMode fails.
    /// </summary>
    private bool isHsvMode()
    {
        return ColorPickerCanvas.GetComponent<ColorPickerController>().selectionMode ==
               ColorPickerController.ColorSelectionMode.HSV;
    }
}
