/*
 * Shows and hides the completion canvas with a stage label. The label is shown as a Roman numeral
 * built from AppContext.currentGameIdx − 7 when the index is above zero, and hidden otherwise.
 * Show(true) fades every child Image and the enabled label to full alpha over 0.75 s, while
 * Show(false) refreshes the label and sets all colours to opaque white at once. Close turns the
 * canvas and raycast blocking off before starting a fade out.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CompleteCanvas : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
      Text stageText = GameObject.Find("StageText").GetComponent<Text>();

      if (AppContext.currentGameIdx > 0) { //튜토리얼 상태에서는 Stage text가 업데이트가 안됨
        stageText.enabled = true;
        // A game index of 10 passes 3 to ToRomanNumber.
        stageText.text = NumberUtils.ToRomanNumber(AppContext.currentGameIdx - 7); 
      } else {
        stageText.enabled = false;
      }
    }

    public bool IsShow()
    {
      return GetComponent<Canvas>().enabled;
    }

    private void FadeInAll()
    {
        Image[] images = GetComponentsInChildren<Image>();

        foreach (var img in images)
        {
          img.DOFade(1.0f, 0.75f).SetEase(Ease.InOutSine);
        }

        Text stageText = GameObject.Find("StageText").GetComponent<Text>();
        if (stageText.enabled) {
          stageText.DOFade(1.0f, 0.75f).SetEase(Ease.InOutSine);
        }
    }

    private void FadeOutAll()
    {
        Image[] images = GetComponentsInChildren<Image>();

        foreach (var img in images)
        {
          img.DOFade(0.0f, 0.75f).SetEase(Ease.InOutSine);
        }

        Text stageText = GameObject.Find("StageText").GetComponent<Text>();
        if (stageText.enabled) {
          stageText.DOFade(0.0f, 0.75f).SetEase(Ease.InOutSine);
        }
    }

    /// <summary>
    /// The animated path does not refresh the label's text or enabled state; it fades whatever
    /// Start or an earlier Show left.
    /// </summary>
    public void Show(bool animation)
    {
        GetComponent<Canvas>().enabled = true;
        GetComponent<CanvasGroup>().blocksRaycasts = true;

        if (animation) {
          FadeInAll();
        } else {
          Text stageText = GameObject.Find("StageText").GetComponent<Text>();
          if (AppContext.currentGameIdx > 0) { //튜토리얼 상태에서는 Stage text가 업데이트가 안됨
            stageText.enabled = true;
            stageText.text = NumberUtils.ToRomanNumber(AppContext.currentGameIdx - 7); 
          } else {
            stageText.enabled = false;
          }

            Image[] images = GetComponentsInChildren<Image>();

            foreach (var img in images)
            {
              // Sets every image to opaque white, replacing any tint as well as the alpha.
              img.color = Color.white;
            }

            if(stageText.enabled) {
              stageText.color = Color.white;
            }
        }
    }

    public void Close()
    {
        GetComponent<Canvas>().enabled = false;
        GetComponent<CanvasGroup>().blocksRaycasts = false;

        // The canvas is already disabled, so this fade is not seen; it leaves alpha at zero for
        // the next FadeInAll.
        FadeOutAll();
    }
}
