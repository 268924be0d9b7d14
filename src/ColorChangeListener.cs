/*
 * Copies the color from each ColorChangeEvent onto this object's Image, registering on the bus in
 * Start and leaving it in OnDestroy.
 */
using ColoringBelvinix.Event;
using pEventBus;
using UnityEngine;
using UnityEngine.UI;

public class ColorChangeListener : MonoBehaviour, IEventReceiver<ColorChangeEvent>
{
    public bool isApplyOnlyHue;

    void Start()
    {
        EventBus.Register(this);
    }

    void OnDestroy()
    {
        EventBus.UnRegister(this);
    }

    public void OnEvent(ColorChangeEvent e)
    {
        // With isApplyOnlyHue set, only non-ColorPicker events with colorBarIndex 0 apply, shown
        // as pure hue at full saturation and brightness.
        if (isApplyOnlyHue)
        {
            if (e.mode != ColorChangeEvent.Mode.ColorPicker)
            {
                if (e.colorBarIndex == 0)
                {
                    GetComponent<Image>().color = Color.HSVToRGB(e.h, 1, 1);
                }
            }
        }
        else
        {
            GetComponent<Image>().color = Color.HSVToRGB(e.h, e.s, e.v);
        }
    }
}
