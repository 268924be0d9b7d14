/*
 * A click raises an InitReadyAd game event on the event bus. Show and Hide control three graphics:
 * the button's own Image, the Circle image and the Circle's Text. Both either fade all three over
 * one second or set their colours at once. The images use white and the label uses a fixed RGB
 * colour, with alpha set to 0 when hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using ColoringBelvinix.Event;

public class ResetButton : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        // Listeners on pEventBus.EventBus<GameEvent> decide what follows; the button itself
        // changes no state here.
        pEventBus.EventBus<GameEvent>.Raise(new GameEvent() { state = GameEvent.State.InitReadyAd });
    }

    public void Show(bool animation)
    {
        transform.gameObject.SetActive(true);
        if (animation)
        {
            GetComponent<Image>().DOFade(1.0f, 1.0f).SetEase(Ease.Flash);
            transform.Find("Circle").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().DOFade(1.0f, 1.0f).SetEase(Ease.Flash);
            transform.Find("Circle").Find("Text").GetComponent<Text>().DOFade(1.0f, 1.0f).SetEase(Ease.Flash);
        }
        else
        {
            GetComponent<Image>().color = Color.white;
            transform.Find("Circle").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = Color.white;
            transform.Find("Circle").Find("Text").GetComponent<Text>().color = new Color(244.0f / 255.0f, 86.0f / 255.0f, 120.0f / 255.0f);
        }
    }

    public void Hide(bool animation)
    {   
        transform.gameObject.SetActive(false);
        if (animation)
        {
            GetComponent<Image>().DOFade(0f, 1.0f).SetEase(Ease.Flash).OnComplete(() =>
            {
                this.transform.gameObject.SetActive(false);
            });
            transform.Find("Circle").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().DOFade(0f, 1.0f).SetEase(Ease.Flash);
            transform.Find("Circle").Find("Text").GetComponent<Text>().DOFade(0f, 1.0f).SetEase(Ease.Flash);
        }
        else
        {
            // The immediate path keeps each colour and only zeroes alpha, so Show(false) later
            // restores full opacity with the same colours.
            Color color = Color.white;
            color.a = 0.0f;
            GetComponent<Image>().color = color;
            transform.Find("Circle").GetComponent<UnityEngine.UI.ProceduralImage.ProceduralImage>().color = color;
            color = new Color(244.0f / 255.0f, 86.0f / 255.0f, 120.0f / 255.0f);
            color.a = 0.0f;
            transform.Find("Circle").Find("Text").GetComponent<Text>().color = color;
        }
    }
}
