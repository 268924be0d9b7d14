using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using pEventBus;
using ColoringBelvinix.Event;

/// <summary>
/// Shows the hints left (or "AD"); GameController spends them on ClickHint.
/// </summary>
public class HintButton : MonoBehaviour, IPointerClickHandler
{
    public int life;

    public void OnPointerClick(PointerEventData eventData)
    {
        // A hidden button (picture finished) takes no taps.
        if (!GetComponent<Image>().enabled) return;
        EventBus<UIEvent>.Raise(new UIEvent { action = UIEvent.Action.ClickHint });
    }

    public void SetHintText(string text)
    {
        GetComponentInChildren<Text>().text = text;
    }

    public void Active()
    {
        SetShown(true);
    }

    public void Inactive()
    {
        SetShown(false);
    }

    // The object stays active so GameObject.Find still reaches it.
    void SetShown(bool shown)
    {
        GetComponent<Image>().enabled = shown;
        GetComponentInChildren<Text>().enabled = shown;
    }
}
