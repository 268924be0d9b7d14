/*
 * Acts as either a finish or a reset button. A click raises a sandbox GameEvent whose state,
 * Completed or Init, follows the current mode, and SetInitMode/SetCompleteMode switch the mode
 * together with a sprite loaded from Resources. Holding the pointer down for holdTime fades the
 * button out; releasing it or leaving the button earlier cancels the fade.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using ColoringBelvinix.Event;
using DG.Tweening;
using pEventBus;

public class CompleteButton : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public enum Mode
    {
        Complete,
        Init
    }

    public Mode mode;

    private float holdTime = 0.1f;
    public UnityEvent onLongPress = new UnityEvent();

    public void OnPointerClick(PointerEventData eventData) {
      if (mode == Mode.Complete) {
          EventBus<GameEvent>.Raise(new GameEvent
          {
              state = GameEvent.State.Completed,
              isSandbox = true
          });
      } else {
          EventBus<GameEvent>.Raise(new GameEvent
          {
              state = GameEvent.State.Init,
              isSandbox = true
          });
      }
    }

    public void SetInitMode()
    {
        mode = Mode.Init;
        GetComponent<Image>().sprite = Resources.Load<Sprite>("btn_reset");
    }

    public void SetCompleteMode()
    {
        mode = Mode.Complete;
        GetComponent<Image>().sprite = Resources.Load<Sprite>("btn_finish");
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Scheduled by method name, so renaming OnLongPress must be matched in these strings.
        Invoke("OnLongPress", holdTime);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        CancelInvoke("OnLongPress");
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CancelInvoke("OnLongPress");
    }

   void OnLongPress()
   {
     // Fades the image's alpha to zero over half a second.
     GetComponent<Image>().DOFade(0.0f, 0.5f);
   }
}
