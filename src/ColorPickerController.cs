/*
 * Keeps the picker panel's three input fields, H, S and V, in step with the draggable hue bar and
 * the saturation/value picker, using ColorChangeEvent on the event bus in both directions. Show
 * reads the selected custom palette button's colour into AppContext.currentH/S/V, enables the
 * canvas, and positions the bar and picker after a short timer. On the first Show that timer also
 * registers the field listeners and raises Init; on later Shows Init is raised at once. Typing in
 * a focused field rebuilds the colour from all three cached texts and raises Init again, which
 * OnEvent turns back into field text.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

using pEventBus;
using ColoringBelvinix.Event;

public class ColorPickerController : MonoBehaviour, IEventReceiver<ColorChangeEvent> {
    public enum ColorSelectionMode
    {
        HSV,
        RGB
    };

    public ColorSelectionMode selectionMode;

    /// <summary>
    /// Last text seen in each field, recorded even for programmatic changes, so ChangeHexField can
    /// combine all three while only one is being typed in.
    /// </summary>
    private string hText;
    private string sText;
    private string vText;

    /// <summary>
    /// Set inside the first Show's timer callback; until then Show raises no Init itself and leaves
    /// that to the callback.
    /// </summary>
    private bool isInit = false;
    private bool _isShow = false;

    void Start() {
        EventBus.Register(this);
    }

    /// <summary>
    /// Undoes the registration made in Start, so a destroyed controller no longer receives events.
    /// </summary>
    void OnDestroy() {
        EventBus.UnRegister(this);
    }

    /// <summary>
    /// Dispatches on mode: ColorPicker writes S and V, ColorHBar writes H, Init writes all three
    /// from e.h/e.s/e.v, and ColorBar moves the bar and picker instead of touching the fields.
    /// </summary>
    public void OnEvent(ColorChangeEvent e) {
        if (e.mode == ColorChangeEvent.Mode.ColorPicker) {
          float h;
          float s;
          float v;
          Color.RGBToHSV(e.color, out h, out s, out v);
          // Rounds to hundredths before scaling and truncating, e.g. s = 0.504 becomes 0.5 and is
          // shown as 50.
          s = (float)System.Math.Round(s, 2); 
          v = (float)System.Math.Round(v, 2); 
          
          transform.Find("Panel").Find("Panel2").Find("SField").GetComponent<InputField>().text = ((int)(s * 100)).ToString();
          transform.Find("Panel").Find("Panel3").Find("VField").GetComponent<InputField>().text = ((int)(v * 100)).ToString();
        } else if (e.mode == ColorChangeEvent.Mode.ColorHBar) {
          float h;
          float s;
          float v;
          Color.RGBToHSV(e.color, out h, out s, out v);
          // Hue is rounded to hundredths, so the field moves in steps of 3.6 degrees: 0.5 shows
          // 180, 0.51 shows 183.
          h = (float)System.Math.Round(h, 2); 
          
          transform.Find("Panel").Find("Panel1").Find("HField").GetComponent<InputField>().text = ((int)(h * 360)).ToString();
        } else if(e.mode == ColorChangeEvent.Mode.Init) {
          // The fields show the colour the picker opens with, but are left as typed while the user types in one.
          InputField hField = transform.Find("Panel").Find("Panel1").Find("HField").GetComponent<InputField>();
          InputField sField = transform.Find("Panel").Find("Panel2").Find("SField").GetComponent<InputField>();
          InputField vField = transform.Find("Panel").Find("Panel3").Find("VField").GetComponent<InputField>();
          if (hField.isFocused || sField.isFocused || vField.isFocused) {
            return;
          }
          // Unlike the other modes this rounds rather than truncates, e.g. e.v = 0.999 gives 99.9
          // and shows 100.
          hField.text = ((int)System.Math.Round(e.h * 360)).ToString();
          sField.text = ((int)System.Math.Round(e.s * 100)).ToString();
          vField.text = ((int)System.Math.Round(e.v * 100)).ToString();
        } else if(e.mode == ColorChangeEvent.Mode.ColorBar) {
          // Only bar index 0 moves the hue bar; every ColorBar event repositions the picker from s
          // and v.
          if (e.colorBarIndex == 0) {
            GameObject.Find("PickerHBar").GetComponent<DraggableHbarContainer>().CalculatePositionLinear(e.h);
          }
          GameObject.Find("PickerBorder").GetComponent<DraggablePickerContainer>().CalculatePosition(e.s, e.v); //채도, 명도바는 팔레트 컬러 유지
        }

      return;
    }

    public bool IsShow()
    {
      return _isShow;
    }

    /// <summary>
    /// AppContext is updated before any Init is raised, because the event carries those values.
    /// </summary>
    public void Show()
    {
      _isShow = true;
      GetComponent<Canvas>().enabled = true;
      ProceduralImage selectedColor = AppContext.selectedCustomPaletteButton.transform.GetChild(0).GetComponent<ProceduralImage>();
      Color currentColor = selectedColor.color;
      
      // White takes these start values without RGBToHSV; any other colour overwrites them. The
      // timer lambda captures h, s and v, so it positions the bar and picker from this call's
      // values.
      float h = 0.00f;
      float s = 0.0001f;
      float v = 1.00f;
      if (currentColor == Color.white) {
        AppContext.currentH = h;
        AppContext.currentS = s;
        AppContext.currentV = v;
      } else {
        Color.RGBToHSV(currentColor, out h, out s, out v);
        AppContext.currentH = h;
        AppContext.currentS = s;
        AppContext.currentV = v;
      }
      
      // From the second Show on, the fields are refreshed immediately; the first Show leaves this
      // to the timer callback.
      if (isInit) {
        EventBus<ColorChangeEvent>.Raise(new ColorChangeEvent {
            mode = ColorChangeEvent.Mode.Init,
            color = currentColor,
            h = AppContext.currentH,
            s = AppContext.currentS,
            v = AppContext.currentV
        });
      }

      Timer.Register(0.05f, //정확하게 새로고침을 하려면 DraggablePickerContainer의 OnEnable()이 실행되기 1프레임 전에 하면 되는데, 정확한 주기를 알 수 없어서 0.05로 했음.
      () =>
      {
          GameObject.Find("PickerHBar").GetComponent<DraggableHbarContainer>().CalculatePosition(h);
          GameObject.Find("PickerBorder").GetComponent<DraggablePickerContainer>().CalculatePosition(s, v);
          
          if(!isInit) {
            AddHexChangeEvent(); //초기화될 때마다 이 이벤트가 등록돼버림. 그걸 방지하기 위함.
            // Raised after AddHexChangeEvent, so the Init text writes pass through the new
            // listeners and fill hText, sText and vText; the fields are not focused, so this does
            // not loop back into ChangeHexField.
            EventBus<ColorChangeEvent>.Raise(new ColorChangeEvent {
              mode = ColorChangeEvent.Mode.Init,
              color = currentColor,
              h = AppContext.currentH,
              s = AppContext.currentS,
              v = AppContext.currentV
            });
          }
          isInit = true;
      }
      );
      
      return;
    }

    /// <summary>
    /// Only hides the canvas; field text, cached texts and AppContext keep their values for the
    /// next Show.
    /// </summary>
    public void Hide()
    {
      _isShow = false;
      GetComponent<Canvas>().enabled = false;
    }

    /// <summary>
    /// Each delegate captures its own field, so each channel's handler records that field's text;
    /// every call adds one more listener per field.
    /// </summary>
    private void AddHexChangeEvent()
    {
        InputField hField = transform.Find("Panel").Find("Panel1").Find("HField").GetComponent<InputField>();
        hField.onValueChanged.AddListener(delegate {
            OnHValueChange(hField);
        });
        InputField sField = transform.Find("Panel").Find("Panel2").Find("SField").GetComponent<InputField>();
        sField.onValueChanged.AddListener(delegate {
            OnSValueChange(sField);
        });
        InputField vField = transform.Find("Panel").Find("Panel3").Find("VField").GetComponent<InputField>();
        vField.onValueChanged.AddListener(delegate {
            OnVValueChange(vField);
        });

        return;
    }

    /// <summary>
    /// Acts only while the field has focus and passes the raw text on as a hex colour.
    /// </summary>
    private void OnHexValueChange(InputField field)
    {
        if (!field.isFocused)
        {
            return;
        }

        ChangeHSVField(field.text);

        return;
    }

    private void OnHValueChange(InputField field)
    {
        // Cached before the focus check, so text set by OnEvent is still remembered for the next
        // ChangeHexField.
        hText = field.text;

        if (!field.isFocused)
        {
            return;
        }

        // An emptied field does not rebuild the colour; the other fields' cached values stay as
        // they were.
        if (hText.Length > 0)
        {
            ChangeHexField();
        }

        return;
    }

    private void OnSValueChange(InputField field)
    {
        sText = field.text;

        if (!field.isFocused)
        {
            return;
        }

        if (sText.Length > 0)
        {
            ChangeHexField();
        }

        return;
    }

    private void OnVValueChange(InputField field)
    {
        vText = field.text;

        if (!field.isFocused)
        {
            return;
        }

        if (vText.Length > 0)
        {
            ChangeHexField();
        }

        return;
    }

    private void ChangeHexField()
    {
        Debug.Log("hText: " + hText);
        Debug.Log("sText: " + sText);
        Debug.Log("vText: " + vText);
        // A field that does not hold a whole number yet (a lone minus sign) leaves the colour as it
        // is. H is in 0..360 and S and V are in 0..100, so 180/50/100 maps to 0.5/0.5/1.
        int hValue, sValue, vValue;
        // Values outside those ranges are divided as they are, with no clamping.
        if (!int.TryParse(hText, out hValue) || !int.TryParse(sText, out sValue) || !int.TryParse(vText, out vValue))
        {
            return;
        }
        float h = hValue / 360f;
        float s = sValue / 100f;
        float v = vValue / 100f;
        Color color = Color.HSVToRGB(h, s, v);
        // The hue bar is placed with the linear method, as in ColorBar events.
        GameObject.Find("PickerHBar").GetComponent<DraggableHbarContainer>().CalculatePositionLinear(h);
        GameObject.Find("PickerBorder").GetComponent<DraggablePickerContainer>().CalculatePosition(s, v);
        // The typed colour is handed on as the picker's colour, by the Init event that Show raises too.
        AppContext.currentH = h; AppContext.currentS = s; AppContext.currentV = v;
        EventBus<ColorChangeEvent>.Raise(new ColorChangeEvent { mode = ColorChangeEvent.Mode.Init, color = color, h = h, s = s, v = v });

        return;
    }

    private void ChangeHSVField(string text)
    {
        Color currentColor = GameObject.Find("SelectedColor").GetComponent<Image>().color;
        Color color; //out

        // A '#' is prefixed so text such as FF8000 is read as an HTML hex colour.
        ColorUtility.TryParseHtmlString("#" + text, out color);

        float h, s, v;
        Color.RGBToHSV(color, out h, out s, out v);
        // Only the hue is rounded, to hundredths, before the bar moves; s and v go to the picker
        // unrounded.
        h = (float)System.Math.Round(h, 2); 
        GameObject.Find("PickerHBar").GetComponent<DraggableHbarContainer>().CalculatePositionLinear(h);
        GameObject.Find("PickerBorder").GetComponent<DraggablePickerContainer>().CalculatePosition(s, v);

        return;
    }
}
