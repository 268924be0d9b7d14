/*
 * Fades a tutorial overlay in and out. When it is closed, it sets the gameData flag that matches
 * its tutorialType to true. Hide writes the whole game data to persistent storage as JSON before
 * the fade-out starts, so the flag is saved at once.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour
{
    public Image maskOverlay;
    public Image tutorialLayer;
    public Image handImage;
    public Text tutorialText;
    public Button closeButton;

    private float _duration = 0.75f;

    public enum TutorialType
    {
        CustomModeTutorial,
        CustomPaletteTutorial
    }

    public TutorialType tutorialType;

    void Start()
    {
        closeButton.onClick.AddListener(Hide);
    }

    public void Show()
    {
        GetComponent<Canvas>().enabled = true;

        // All five graphics fade to full alpha together over _duration, 0.75 s.
        maskOverlay.DOFade(1f, _duration).SetEase(Ease.Flash);
        tutorialLayer.DOFade(1f, _duration).SetEase(Ease.Flash);
        handImage.DOFade(1f, _duration).SetEase(Ease.Flash);
        tutorialText.DOFade(1f, _duration).SetEase(Ease.Flash);
        closeButton.GetComponent<Image>().DOFade(1f, _duration).SetEase(Ease.Flash);
    }

    public void Hide()
    {
        if(tutorialType == TutorialType.CustomModeTutorial)
        {
            GameHelper.gameData.IsShowTutorial = true;
        }
        else if(tutorialType == TutorialType.CustomPaletteTutorial)
        {
            GameHelper.gameData.IsShowCustomPaletteTutorial = true;
        }

        GameHelper.WriteJsonData(Application.persistentDataPath + "/" + AppContext.gameDataPath, GameDataType.Serialize.ToJson(GameHelper.gameData));

        // Only the mask fade disables the canvas on completion, so the overlay stays active
        // through the 0.75 s fade-out.
        maskOverlay.DOFade(0f, _duration).SetEase(Ease.Flash).OnComplete(()=> {
            GetComponent<Canvas>().enabled = false;
        });
        tutorialLayer.DOFade(0f, _duration).SetEase(Ease.Flash);
        handImage.DOFade(0f, _duration).SetEase(Ease.Flash);
        tutorialText.DOFade(0f, _duration).SetEase(Ease.Flash);
        closeButton.GetComponent<Image>().DOFade(0f, _duration).SetEase(Ease.Flash);
    }
}
