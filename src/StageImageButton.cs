/*
 * A click waits 0.2 seconds through Timer.Register and then raises a SelectViewEvent with state
 * ClickStage on the EventBus; StageCanvasController sets index to the image's position.
 */
using ColoringBelvinix.Event;
using pEventBus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class StageImageButton : MonoBehaviour, IPointerClickHandler
{
    public int index;

    public void OnPointerClick(PointerEventData eventData)
    {
        Timer.Register(0.2f, () =>
        {
            SelectViewEvent selectEvent = new SelectViewEvent();
            selectEvent.state = SelectViewEvent.State.ClickStage;
            EventBus<SelectViewEvent>.Raise(selectEvent);
        });
    }
}
