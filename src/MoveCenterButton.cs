/*
 * Raises a UIEvent asking for a move to center whenever this object is clicked.
 */
using ColoringBelvinix.Event;
using UnityEngine;
using UnityEngine.EventSystems;
using pEventBus;

public class MoveCenterButton : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        EventBus<UIEvent>.Raise(new UIEvent() { action = UIEvent.Action.ClickMoveToCenter });
    }
}
