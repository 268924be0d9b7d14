/*
 * A click raises a Completed GameEvent, leaving isSandbox at its default, only while
 * AppContext.gameMode is Custom.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using pEventBus;
using ColoringBelvinix.Event;

public class CustomFinishButton : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        if (AppContext.gameMode == GameModeEvent.Mode.Custom) {
            EventBus<GameEvent>.Raise(new GameEvent
            {
               state = GameEvent.State.Completed
            });
        }
    }
}
