/*
 * Adds a long press to a palette button. Holding the pointer down for holdTime on a
 * CustomPalette-type button selects it, stores it in AppContext.selectedCustomPaletteButton,
 * invokes onLongPress and raises ShowColorPicker. ColorPickerController.Show then reads its colour
 * from this button's first child. A release or exit before holdTime cancels the scheduled call.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.UI.ProceduralImage;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using DG.Tweening;
using pEventBus;
using ColoringBelvinix.Event;

public class CustomPaletteButton : PaletteButton, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
   private float holdTime = 0.125f;
   public UnityEvent onLongPress = new UnityEvent();

   void Start()
   {
     base.Start();

     //custom palette의 경우 text가 있으면 안돼서 따로 빼놓음
     var label = GetComponentInChildren<Text>();
     label.enabled = false;
   }

   
   public void OnPointerDown(PointerEventData eventData)
   {
       // Other button types neither schedule nor cancel the long press.
       if (type != PaletteButton.Type.CustomPalette) {return;}
       Invoke("OnLongPress", holdTime);
   }

   public void OnPointerUp(PointerEventData eventData)
   {
       if (type != PaletteButton.Type.CustomPalette) {return;}
       CancelInvoke("OnLongPress");
   }

   public void OnPointerExit(PointerEventData eventData)
   {
        if (type != PaletteButton.Type.CustomPalette) {return;}

        CancelInvoke("OnLongPress");
   }

   private void OnLongPress()
   {
     if (type == PaletteButton.Type.CustomPalette) {
        OnSelected();
     }

     // Stored before the UI event is raised, because the picker's Show reads the colour from this
     // button.
     AppContext.selectedCustomPaletteButton = this;
     onLongPress.Invoke();

     EventBus<UIEvent>.Raise(new UIEvent {
       action = UIEvent.Action.ShowColorPicker
     });
   }
}
