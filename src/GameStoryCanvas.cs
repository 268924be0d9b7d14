using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// The stage's story after a clear. GameController.InitStory fills StoryPanel/Content/GameStoryText
/// with it, transparent.
/// </summary>
public class GameStoryCanvas : MonoBehaviour
{
    public Button closeButton;

    void Start()
    {
        closeButton.onClick.AddListener(Close);
    }

    public void Show()
    {
        GetComponent<Canvas>().enabled = true;
        StoryText().DOFade(1f, 0.75f).SetEase(Ease.Flash);
    }

    // The text goes back to transparent so the next Show fades it in again.
    public void Close()
    {
        Text text = StoryText();
        Color color = text.color;
        color.a = 0f;
        text.color = color;
        GetComponent<Canvas>().enabled = false;
    }

    Text StoryText()
    {
        return transform.Find("StoryPanel").Find("Content").Find("GameStoryText").GetComponent<Text>();
    }
}
