using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;
using UnityEngine.EventSystems;
using pEventBus;
using ColoringBelvinix.Event;

/// <summary>
/// One palette slot. Children: InnerCircle (the colour), Text (the number), AddImage, InfoTextBg
/// and InfoText (the add slot's badge); the button's own ProceduralImage is the selection ring.
/// </summary>
public class PaletteButton : MonoBehaviour, IPointerClickHandler
{
    public enum Type
    {
        Palette,
        CustomPalette,
        CustomPaletteAdd
    }

    public Type type;
    public Color32 color = Color.white;
    public int idx;
    public string clsName;

    // The containers set color after Instantiate, so the circle is painted here, one frame later.
    protected virtual void Start()
    {
        transform.Find("InnerCircle").GetComponent<ProceduralImage>().color = color;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (type == Type.CustomPaletteAdd)
        {
            EventBus<UIEvent>.Raise(new UIEvent { action = UIEvent.Action.ClickPaletteAdd });
            return;
        }

        OnSelected();
        if (type == Type.CustomPalette)
        {
            AppContext.currentCustomColor = color;
            return;
        }

        AppContext.currentClsName = clsName;
        AppContext.currentColor = color;
        EventBus<PaletteButtonEvent>.Raise(new PaletteButtonEvent { state = PaletteButtonEvent.State.Press, selectedClass = clsName });
    }

    /// <summary>
    /// Marks this button as the selected one of its mode and unselects the one before it.
    /// </summary>
    public void OnSelected()
    {
        if (type == Type.CustomPalette)
        {
            if (AppContext.selectedCustomPaletteButton && AppContext.selectedCustomPaletteButton != this)
                AppContext.selectedCustomPaletteButton.OnUnselected();
            AppContext.selectedCustomPaletteButton = this;
        }
        else
        {
            if (AppContext.selectedPaletteButton && AppContext.selectedPaletteButton != this)
                AppContext.selectedPaletteButton.OnUnselected();
            AppContext.selectedPaletteButton = this;
        }
        GetComponent<ProceduralImage>().color = Color.black;
    }

    public void OnUnselected()
    {
        GetComponent<ProceduralImage>().color = Color.white;
    }

    // A finished number hides its label and fades its colour.
    public void CompletePalette()
    {
        transform.Find("Text").GetComponent<Text>().enabled = false;
        Color faded = color;
        faded.a = 0.3f;
        transform.Find("InnerCircle").GetComponent<ProceduralImage>().color = faded;
    }

    public void InitPalette()
    {
        transform.Find("Text").GetComponent<Text>().enabled = true;
        transform.Find("InnerCircle").GetComponent<ProceduralImage>().color = color;
    }
}
