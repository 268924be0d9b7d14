/*
 * Passes a click on either mode button to the StageModeButtonHandler found by name, which toggles
 * the mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class StageModeButton : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        //버튼을 클릭하면 StageModeButtonHandler의 SwitchMode가 실행되도록
        GameObject.Find("StageModeButtonHandler").GetComponentInParent<StageModeButtonHandler>().SwitchMode();
    }
}
